/*
 * Window that replays a set of roll animations each time it is shown and can report when the
 * longest of them should be finished.
 */
using UnityEngine;

public class SpinnerWindow : UIWindow
{
    [SerializeField] private Animation[] rollAnimations;
    [SerializeField] private UILabel label;

    public bool showLabel;

    public void Roll(System.Action onCompleteRoll = null)
    {
        var delay = 0.0f;

        foreach (var anim in rollAnimations)
        {
            anim.Rewind();
            anim.Play();
            // The delay ends up as the longest clip length, and a missing clip counts as 0. With
            // clips of 0.8 and 1.2 seconds, the callback fires after 1.2 seconds.
            delay = Mathf.Max(delay, anim.clip != null ? anim.clip.length : 0.0f);
        }
        
        System.Action oncomplete = () =>
        {
            if (onCompleteRoll != null)
                onCompleteRoll();
        };

        // A tween as long as the longest roll animation, used only to invoke the completion callback
        // through the tween system.
        TgTween.Custom(TgTween.GetRandomId(), delay, 0.0f, false, null, null, oncomplete);
    }

    protected override void onWindowShow()
    {
        UIForm.ui_setActiveRec(label, showLabel);
        Roll();
    }

    protected override void onAwake()
    {
        foreach (var anim in rollAnimations)
        {
            // These settings make the animations play only through Roll, and only once per call.
            anim.playAutomatically = false;
            anim.wrapMode = WrapMode.Once;
        }
    }
}
