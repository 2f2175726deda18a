using System;
using UnityEngine;
using Data;

using SoundManager = Audio.SoundManager;

/// <summary>
/// The booster on screen: the sphere with three rings a new creature comes out of, and its
/// background. CreateBooster makes it, ActivateBooster shows it and waits for the player to spin
/// the rings open, StartDeactivateEffects stills the background once the creature's card is up,
/// clear takes all of it away when the card closes. IsActive holds from ActivateBooster to clear.
/// </summary>
public class BoosterController
{
    private static BoosterController s_instance;

    private BoosterBehaviour _booster;
    private BoosterBackgroundBehaviour _background;

    public static BoosterController Instance
    {
        get
        {
            if (s_instance == null)
                s_instance = new BoosterController();
            return s_instance;
        }
    }

    public static bool IsActive { get; private set; }

    /// <summary>
    /// The booster of the creature, at a world point in the booster camera's view; it stays under
    /// the camera. The caller sets its skin before ActivateBooster.
    /// </summary>
    public BoosterBehaviour CreateBooster(Vector3 position, Quaternion rotation, UnitInstance unitInstance, Camera camera)
    {
        _booster = CommonResources.instance.boosterPrefab.instantiate<BoosterBehaviour>(position, rotation);
        _booster.transform.parent = camera.transform;
        _booster.unitInstance = unitInstance;
        return _booster;
    }

    /// <summary>
    /// Shows the booster with the background of its skin and calls onShown; once the three rings
    /// have stopped, the sphere bursts and onOpened is called.
    /// </summary>
    public void ActivateBooster(Action onShown, Action onOpened, Camera camera)
    {
        IsActive = true;
        SoundManager.Singleton.PlaySoundOneShot(MgSound.BOOSTER_SHOW);

        var background = (GameObject)UnityEngine.Object.Instantiate(_booster.skin.GetBackgroundPrefab(), _booster.transform.position, camera.transform.rotation);
        background.transform.parent = camera.transform;
        _background = background.GetComponent<BoosterBackgroundBehaviour>();
        _background.ActivateBgr();
        _background.ActivateParticles();

        var booster = _booster;
        booster.onRingsStopped = () =>
        {
            booster.BoomEffectStart();
            if (onOpened != null)
                onOpened();
        };

        if (onShown != null)
            onShown();
    }

    public void StartDeactivateEffects()
    {
        if (_background != null)
            _background.DeactivateBgr();
    }

    /// <summary>
    /// Fades the background out and removes the booster.
    /// </summary>
    public void clear()
    {
        if (_background != null)
            _background.DisableBgr();
        if (_booster != null)
            UnityEngine.Object.Destroy(_booster.gameObject);
        _background = null;
        _booster = null;
        IsActive = false;
    }
}
