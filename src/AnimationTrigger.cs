/*
 * Watches one Animation component and, when one of its clips starts or finishes, plays configured
 * clips on other GameObjects. AnimationObserver polls the source every frame and compares what is
 * playing now, and at what time, with the previous frame to raise start and end callbacks. Those
 * callbacks fan out to every TriggerData entry. Each entry filters on its trigger type and clip
 * name, then asks the owning component to play its clip on its target. The target's Animation
 * component is found or added lazily on the first event that passes the type check, and any
 * component added that way is destroyed again in OnDestroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AnimationTrigger : MonoBehaviour
{

	#region Private Types 

	[Serializable]
	private class TriggerData: IDisposable
	{
		#region Private Values

		
		[SerializeField]
		private GameObject m_target;
		[SerializeField]
		private AnimationClip m_animationClip;
		[SerializeField]
		private TriggerType m_triggerType;
		[SerializeField]
		private string m_animationName = string.Empty;

		private UnityEngine.Animation m_targetAnimComponent;
		/// <summary>
		/// Remembers whether EnsureTargetAnimComponentExist created the component, so Dispose
		/// removes only components this entry added and leaves existing ones in place.
		/// </summary>
		private bool m_targetAnimComponentAdded = false;

		#endregion


		#region Methods

		/// <summary>
		/// Only entries set to WhenAnimationStart react. The target component is resolved before
		/// the name check, so any start event can add it, even for an unrelated clip.
		/// </summary>
		public void OnAnimationStart(AnimationTrigger animPlayer, string animName)
		{
			if (m_triggerType != TriggerType.WhenAnimationStart || string.IsNullOrEmpty(animName))
				return;
			EnsureTargetAnimComponentExist();
			if (animName == m_animationName)
				animPlayer.Play(m_animationClip, m_targetAnimComponent);
		}

		public void OnAnimationEnd(AnimationTrigger animPlayer, string animName)
		{
			if (m_triggerType != TriggerType.WhenAnimationEnd || string.IsNullOrEmpty(animName))
				return;
			EnsureTargetAnimComponentExist();
			if (animName == m_animationName)
				animPlayer.Play(m_animationClip, m_targetAnimComponent);
		}

		/// <summary>
		/// Uses an Animation already on the target if there is one; otherwise adds one and records
		/// that it did. Does nothing while no target is assigned.
		/// </summary>
		private void EnsureTargetAnimComponentExist()
		{
			if (m_targetAnimComponent != null)
				return;
			if (m_target == null || m_target.gameObject == null)
				return;
			m_targetAnimComponent = m_target.GetComponent<UnityEngine.Animation>();

			if (m_targetAnimComponent == null)
			{
				m_targetAnimComponent = m_target.AddComponent<UnityEngine.Animation>();
				m_targetAnimComponentAdded = true;
			}
		}

		public void Dispose()
		{
			if (m_targetAnimComponent == null)
				return;
			if (m_targetAnimComponentAdded)
			{
				UnityEngine.Object.Destroy(m_targetAnimComponent);
				m_targetAnimComponent = null;
				m_targetAnimComponentAdded = false;
			}
		}
		#endregion
	}


	/// <summary>
	/// Turns polling of an Animation component into start and end events, keeping the last seen
	/// clip name and playback time between Update calls.
	/// </summary>
	private class AnimationObserver
	{
		private UnityEngine.Animation m_animationComponent;
		private string[] m_animationNames;

		private string m_previousAnimName = string.Empty;
		private float m_previousAnimTime;

		private Action<string> m_onStart;
		private Action<string> m_onEnd;

		public AnimationObserver(UnityEngine.Animation animationComponent, Action<string> onStart, Action<string> onEnd)
		{
			if (animationComponent == null)
				return;

			m_animationComponent = animationComponent;
			m_onStart = onStart;
			m_onEnd = onEnd;

			// Clip names are copied once here, so clips added to the source later are never
			// scanned by Update.
			int count = animationComponent.GetClipCount();
			m_animationNames = new string[count];

			int i = 0;
			foreach (AnimationState state in animationComponent)
				m_animationNames[i++] = state.name;
		}



  
		/// <summary>
		/// The end callback fires when the component stops playing entirely, or when a different
		/// clip takes over. An empty previous name means nothing was playing, so no end is raised.
		/// </summary>
		public void Update()
		{
			if (m_animationComponent == null || m_animationComponent.gameObject == null)
				return;

			if (!m_animationComponent.isPlaying)
			{
				if (m_previousAnimName != string.Empty)
				{
					if (m_onEnd != null)
						m_onEnd(m_previousAnimName);
					m_previousAnimName = string.Empty;
				}

				return;
			}

			// If the same clip is still playing, its time going backwards (for example 0.9 then
			// 0.1 on a loop wrap or replay) counts as a new start. No end is raised for that
			// restart.
			if (m_animationComponent.IsPlaying(m_previousAnimName))
			{
				float currentTime = m_animationComponent[m_previousAnimName].time;
				if (currentTime < m_previousAnimTime && m_onStart != null)
					m_onStart(m_previousAnimName);
				m_previousAnimTime = currentTime;
			}
			else
			{
				// The first playing clip in stored order becomes the tracked clip. If several play
				// at once, only that one is reported.
				foreach (string animName in m_animationNames)
				{
					if (m_animationComponent.IsPlaying(animName))
					{
						if (m_previousAnimName != animName)
						{
							if (m_onEnd != null && m_previousAnimName != string.Empty)
								m_onEnd(m_previousAnimName);
							if (m_onStart != null)
								m_onStart(animName);
						}
						m_previousAnimName = animName;
						m_previousAnimTime = m_animationComponent[animName].time;
						break;
					}
				}
			}
		}
	}
	#endregion

	#region Private Enums

	private enum TriggerType
	{
		WhenAnimationStart,
		WhenAnimationEnd,
	}
	#endregion

	#region Private Values

	[SerializeField]
	private UnityEngine.Animation m_triggerSource;
	[SerializeField]
	private List<TriggerData> m_triggerTargets = new List<TriggerData>();

	private AnimationObserver m_animationStartTrigger;
	#endregion

	#region Unity Methods
	/// <summary>
	/// The observer exists only when a source is assigned in the inspector, so Update is a no-op
	/// otherwise.
	/// </summary>
	private void Awake()
	{
		if (m_triggerSource != null)
			m_animationStartTrigger = new AnimationObserver(m_triggerSource, OnAnimationStart, OnAnimationEnd);
	}


	private void Update()
	{
		if (m_animationStartTrigger == null)
			return;
		m_animationStartTrigger.Update();
	}



	/// <summary>
	/// Removes the Animation components that trigger entries added to their targets.
	/// </summary>
	private void OnDestroy()
	{
		foreach (TriggerData data in m_triggerTargets)
			data.Dispose();
	}

	#endregion

	#region Non Static Methods

	private void OnAnimationStart(string animName)
	{
		foreach (TriggerData data in m_triggerTargets)
			data.OnAnimationStart(this, animName);
	}

	private void OnAnimationEnd(string animName)
	{
		foreach (TriggerData data in m_triggerTargets)
			data.OnAnimationEnd(this, animName);
	}

	/// <summary>
	/// Adds the clip to the target under the clip's own name the first time, then plays it by that
	/// name. A null clip or target is ignored.
	/// </summary>
	private void Play(AnimationClip clip, UnityEngine.Animation target)
	{
		if (clip == null || target == null || target.gameObject == null)
			return;

		string name = clip.name;
		if (target[name] == null)
			target.AddClip(clip, name);
		target.Play(name);
	}
	#endregion
}
