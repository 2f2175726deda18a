using System;
using UnityEngine;

/// <summary>
/// Tweens a plain number from one value to another and hands every step to a callback, for
/// values that no component holds (a list row's height).
/// </summary>
public class TweenValue : UITweener
{
	public float from;
	public float to;
	public Action<float> onValueChanged;

	public float value { get; private set; }

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = from + (to - from) * factor;
		if (onValueChanged != null)
			onValueChanged(value);
	}

	/// <summary>
	/// Starts the tween on go; a zero duration sets the end value at once.
	/// </summary>
	public static TweenValue Begin(GameObject go, float duration, float from, float to, Action<float> onValueChanged)
	{
		TweenValue comp = UITweener.Begin<TweenValue>(go, duration);
		comp.from = from;
		comp.to = to;
		comp.onValueChanged = onValueChanged;

		if (duration <= 0f)
		{
			comp.OnUpdate(1f, true);
			comp.enabled = false;
		}
		return comp;
	}
}
