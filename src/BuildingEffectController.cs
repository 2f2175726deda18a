/*
 * Shared sign-and-feedback effect for buildings. Activation only plays a sound, while disable
 * hides the effect object and plays a sound, either at once or after a delay for dungeons.
 */
using UnityEngine;
using System.Collections;

public class BuildingEffectController : BuildingEffectBase {
    [SerializeField]
    private GameObject _effectObject;

    [SerializeField]
    private float _dungeonDisableDelay;

    MyCoroutine _disableWithDelayCoroutine;

    public void playDisable(bool playSound) {
        _effectObject.SetActive(false);
        if (playSound) {
            Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.BUILDING_DISABLE);
        }
    }

    private IEnumerator _playDisableWithDelay(bool playSound) {
        yield return new WaitForSeconds(_dungeonDisableDelay);
        playDisable(playSound);
    }
    public void playDisableWithDelay(bool playSound) {
        // Any pending delayed disable is stopped first, so repeated calls leave only the latest
        // one running.
        if (_disableWithDelayCoroutine != null) {
            _disableWithDelayCoroutine.stopCoroutine();
        }
        _disableWithDelayCoroutine = this.StartCoroutineExt(_playDisableWithDelay(playSound));
    }

    public void playActivate(bool playSound) {
        if (playSound) {
            Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.BUILDING_ACTIVATE);
        }
    }

    private void OnEnable() {

    }
}
