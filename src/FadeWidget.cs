/*
 * Fades the window's alpha in or out through TgTween, showing the window without animation before
 * each fade. The shorter overloads fill in the configured times and the targets 1 and 0. The
 * four-argument forms clamp time to zero or more and the target to 0..1. m_isPlaying and
 * m_canBreak together let an unbreakable fade block any new fade until its completion callback
 * runs.
 */
using System;
using UnityEngine;

public class FadeWidget : UIWindow
{
	[SerializeField]
	private UISprite m_sprite;

	private bool m_isPlaying;

	[SerializeField]
	private float m_fadeInTime = 0.3f;

	[SerializeField]
	private float m_fadeOutTime = 0.3f;

	private bool m_canBreak = true;

	protected override void onEnable()
	{
		// Each enable starts fully transparent, with the background collider off and no fade
		// marked as running.
		this.backgroundCollider.SetActive(false);
		this.SetAlpha(0f);
		this.m_isPlaying = false;
	}

	protected override void onLateUpdate()
	{
	}

	public void FadeIn(Action onComplete = null)
	{
		this.FadeIn(this.m_fadeInTime, onComplete, true);
	}

	public void FadeIn(float time, Action onComplete = null, bool canBreak = true)
	{
		this.FadeIn(time, 1f, onComplete, canBreak);
	}

	public void FadeIn(float time, float value01, Action onComplete = null, bool canBreak = true)
	{
		// Example: a fade started with canBreak false sets m_canBreak to false, so a second FadeIn
		// or FadeOut before it finishes returns here and its onComplete never runs.
		if (!this.m_canBreak && this.m_isPlaying)
		{
			return;
		}
		if (time < 0f)
		{
			time = 0f;
		}
		value01 = Mathf.Clamp01(value01);
		this.show(UIWindow.WindowMode.NotAnimated, null);
		this.m_isPlaying = true;
		this.m_canBreak = canBreak;
		TgTween.ValueTo(this, "color.a", value01, time, 0f, false, null, null, null, delegate
		{
			this.m_isPlaying = false;
			if (onComplete != null)
			{
				onComplete();
			}
		});
	}

	public void FadeOut(Action onComplete = null)
	{
		this.FadeOut(this.m_fadeOutTime, onComplete, true);
	}

	public void FadeOut(float time, Action onComplete = null, bool canBreak = true)
	{
		this.FadeOut(time, 0f, onComplete, canBreak);
	}

	public void FadeOut(float time, float value01, Action onComplete = null, bool canBreak = true)
	{
		if (!this.m_canBreak && this.m_isPlaying)
		{
			return;
		}
		if (time < 0f)
		{
			time = 0f;
		}
		value01 = Mathf.Clamp01(value01);
		this.show(UIWindow.WindowMode.NotAnimated, null);
		this.m_isPlaying = true;
		this.m_canBreak = canBreak;
		TgTween.ValueTo(this, "color.a", value01, time, 0f, false, null, null, null, delegate
		{
			this.m_isPlaying = false;
			if (onComplete != null)
			{
				onComplete();
			}
		});
	}

	public void Reset()
	{
		// Stops ValueTo tweens on this transform, zeroes alpha and clears m_isPlaying, so a later
		// fade is accepted even after an unbreakable one.
		TgTween.Stop(base.transform, TgTween.Type.ValueTo);
		this.SetAlpha(0f);
		this.m_isPlaying = false;
	}

	private void SetAlpha(float a)
	{
		Color color = this.color;
		color.a = a;
		this.color = color;
	}
}
