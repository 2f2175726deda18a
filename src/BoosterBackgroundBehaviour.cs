/*
 * Shows and hides the backdrop behind a booster. It tweens the alpha of the background and light
 * materials up or down over times taken from the booster parameters, switches emission on two
 * particle systems, and plays a closing animation. Fading out ends by destroying the whole object.
 */
using UnityEngine;

class BoosterBackgroundBehaviour : MonoBehaviour
{
    [SerializeField]
    MeshRenderer Background;

    [SerializeField]
    MeshRenderer Light;

    [SerializeField]
    ParticleSystem BigParticles;

    [SerializeField]
    ParticleSystem SmallParticles;

    [SerializeField]
    Animation bgrAnimation;

    public void ActivateBgr()
    {
        TgTween.ValueTo(Background, "material.color.a", 1, GameParamStorage.boosterParam.boosterAppearanceTime);
        TgTween.ValueTo(Light, "material.color.a", 1, GameParamStorage.boosterParam.boosterAppearanceTime);
    }

    public void ActivateParticles()
    {
        BigParticles.enableEmission = true;
        SmallParticles.enableEmission = true;
    }

    public void DeactivateBgr()
    {
        BigParticles.enableEmission = false;
        SmallParticles.enableEmission = false;
        bgrAnimation.Play();
    }

    public void DisableBgr()
    {
        TgTween.ValueTo(Background, "material.color.a", 0, GameParamStorage.boosterParam.boosterDisappearanceTime);

        System.Action onCompleteAction = delegate
        {
            Destroy(gameObject);
        };

        // The destroy action is handed only to the light's tween. The background tween has the
        // same duration and starts in the same call, so both fades run side by side.
        TgTween.ValueTo(Light, "material.color.a", 0, GameParamStorage.boosterParam.boosterDisappearanceTime, 0, false, null, null, onCompleteAction);
    }
}
