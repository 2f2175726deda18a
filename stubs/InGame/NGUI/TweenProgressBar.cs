// Stand-in for the UI kit's progress bar tween (TweenProgressBar): moves the value of the game's
// UISlicedProgressBar from one fraction to another. Compiled into the game's assembly, as it
// drives the game's UISlicedProgressBar.
using UnityEngine;

public class TweenProgressBar : UITweener
{
    public float from;
    public float to = 1f;

    public static TweenProgressBar Begin(UISlicedProgressBar bar, float duration, float from, float to)
    {
        TweenProgressBar tween = Begin<TweenProgressBar>(bar.gameObject, duration);
        tween.from = from;
        tween.to = to;
        bar.setValue(from);
        return tween;
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        UISlicedProgressBar bar = GetComponent<UISlicedProgressBar>();
        if (bar != null)
            bar.setValue(isFinished ? to : Mathf.Lerp(from, to, factor));
    }
}
