/*
 * Receives the ability clip event that AnimPlayer registers and reports the pending callback id to
 * AnimationCallbacks once, ignoring events whose time is not within 1e-4 s of the playing state's
 * action delay.
 */
using UnityEngine;
using Veltelix.Battle;

public class AnimEventReciever : MonoBehaviour
{
    public const string AbilityUsingFunctionName = "OnAbilityUsingEvent";

    [HideInInspector]
    public System.Func<string, float> GetActionDelay;

    [HideInInspector]
    public int AbilityUsingCallbackId { get; set; }

    void Start()
    {
        AbilityUsingCallbackId = -1;
    }

    void OnAbilityUsingEvent(AnimationEvent animEvent)
    {
        if (GetActionDelay == null)
            return;

        float actionTime = GetActionDelay(animEvent.animationState.name);
        // Events at other delays may sit on the same shared clip, so only the one matching this
        // state's delay counts.
        if (animEvent.time < actionTime - 1e-4f || animEvent.time > actionTime + 1e-4f)
            return;

        if (AbilityUsingCallbackId == -1)
            return;

        AnimationCallbacks.AbilityUsing(AbilityUsingCallbackId);
        AbilityUsingCallbackId = -1;
    }
}
