/*
 * Visual effect of a buff building: on disable it plays a clip on a serialized Animation and stops
 * every listed particle system.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuffBuildingEffect : BuildingEffectBase {
    [SerializeField]
    private Animation _disableAnimation;

    [SerializeField]
    private AnimationClip _disableAnimationClip;

    [SerializeField]
    private List<ParticleSystem> _turnParticlesOffOnDisable;

    public void playDisable() {
        // The clip is added under its own name before playing, so Play can find it by that name.
        _disableAnimation.AddClip(_disableAnimationClip, _disableAnimationClip.name);
        _disableAnimation.Play(_disableAnimationClip.name);

        foreach (ParticleSystem particleSystem in _turnParticlesOffOnDisable) {
            particleSystem.Stop();
        }
    }
}
