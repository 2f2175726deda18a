/*
 * Keeps a window's show clip, hide clip and named custom clips, and plays, samples or measures
 * them on the Animation component for a given UIForm.Event. Every operation goes through
 * AnimEvent.addAnimState, which registers a clip, or a time range of it, as an AnimationState
 * under a derived name the first time and returns the existing state afterwards. An event resolves
 * to the show slot, the hide slot, or the first custom entry whose name equals the event's
 * serializedName. Sampling stops playback, poses a single moment of a clip and disables the state
 * again.
 */
using UnityEngine;
using Common;
using Common.Logger;
using System;
using System.Collections.Generic;

[RequireComponent(typeof(Animation))]
public class UIWindowAnimation : IgnoreTimeScale
{
#region Nested types

	/// <summary>
	/// A clip plus how to play it: whole or between two timestamps, forward or backwards, and at
	/// what speed. The name matches custom events to their entries.
	/// </summary>
	[Serializable]
	public class AnimEvent
	{
#region Properties

		[SerializeField]
		private AnimationClip _clip;

		public AnimationClip clip
		{
			get { return _clip; }
			set { _clip = value; }
		}

		[SerializeField]
		private string _name = string.Empty;

		public String name
		{
			get { return _name; }
			set { _name = value; }
		}

		[SerializeField]
		private bool _playWholeClip = true;

		public bool playWholeClip
		{
			get { return _playWholeClip; }
			set { _playWholeClip = value; }
		}

		[SerializeField]
		private float _firstTimestamp;

		public float firstTimestamp
		{
			get { return _firstTimestamp; }
			set { _firstTimestamp = value; }
		}

		[SerializeField]
		private float _lastTimestamp;

		public float lastTimestamp
		{
			get { return _lastTimestamp; }
			set { _lastTimestamp = value; }
		}

		[SerializeField]
		private bool _backwards;

		public bool backwards
		{
			get { return _backwards; }
			set { _backwards = value; }
		}

		[SerializeField]
		private float _speed = 1f;

		public float speed
		{
			get { return _speed; }
			set { _speed = value; }
		}
#endregion

		public AnimEvent()
		{
			playWholeClip = true;
		}

		/// <summary>
		/// The frame arguments are stored unchanged as firstTimestamp and lastTimestamp, which
		/// addAnimState later multiplies by the clip's frame rate.
		/// </summary>
		public AnimEvent(string name, AnimationClip clip, bool playWholeClip, int firstFrame, int lastFrame)
		{
			this.name = name;
			this.clip = clip;
			this.playWholeClip = playWholeClip;
			firstTimestamp = firstFrame;
			lastTimestamp = lastFrame;
		}

		public AnimEvent(AnimationClip clip, bool playWholeClip, int firstFrame, int lastFrame)
			: this(string.Empty, clip, playWholeClip, firstFrame, lastFrame)
		{ }

		/// <summary>
		/// Linear search by state name; returns null when the Animation has no state with that
		/// name.
		/// </summary>
		private static AnimationState _getAnimState(Animation animation, string name)
		{
			foreach(AnimationState animState in animation)
				if(animState.name == name)
					return animState;

			return null;
		}

		public AnimationState addAnimState(Animation animation)
		{
			_log.Assert(animation != null, "Assert!");

			if(clip == null)
				return null;

			// Clamping writes back into the timestamps. For a 2-second clip with values 1.5 and 3,
			// the last becomes 2 and the first stays 1.5, so the range lies inside the clip and
			// first never comes after last.
			if(!playWholeClip)
			{
				lastTimestamp = Mathf.Clamp(lastTimestamp, 0, clip.length);
				firstTimestamp = Mathf.Clamp(firstTimestamp, 0, lastTimestamp);
			}

			// A partial range gets a name built from the clip name and both timestamps. Different
			// ranges of one clip therefore become separate states, and a repeated range reuses the
			// existing state.
			string clipName = playWholeClip
				? clip.name
					: string.Format("{0}_time_{1}_to_{2}", clip.name, firstTimestamp,
                        lastTimestamp);

			AnimationState animState = _getAnimState(animation, clipName);

			if(animState != null)
				return animState;

			if(playWholeClip)
				animation.AddClip(clip, clipName);
			else
				animation.AddClip(clip, clipName, (int)(clip.frameRate * firstTimestamp),
					(int)(clip.frameRate * lastTimestamp));
            return _getAnimState(animation, clipName);
        }
	}
	#endregion
	[SerializeField]
	private AnimEvent           _onShowClip;
	[SerializeField]
	private AnimEvent           _onHideClip;
	[SerializeField]
	private List<AnimEvent>     _customEventClips = new List<AnimEvent>();

	private static readonly     Logger _log = Logger.@get(typeof(UIWindowAnimation));

	/// <summary>
	/// Assigning a non-null event registers its animation state immediately.
	/// </summary>
	public AnimEvent            onShowClip
	{
		get { return _onShowClip; }
		set
		{ 
			_onShowClip = value;
			if (value != null)
				_onShowClip.addAnimState(animation);
		}
	}
	public AnimEvent            onHideClip 
	{
		get { return _onHideClip; }
		set 
		{ 
			_onHideClip = value;
			if (value != null)
				_onHideClip.addAnimState(animation);
		}
	}
	public List<AnimEvent>      customEventClips { get { return _customEventClips; } }

	/// <summary>
	/// Unnamed custom entries are left out, and duplicate names collapse into one.
	/// </summary>
	public HashSet<string>      getCustomEventNames()
	{
		HashSet<string> result = new HashSet<string>();
		foreach (AnimEvent evt in _customEventClips)
			if (!string.IsNullOrEmpty(evt.name))
				result.Add(evt.name);
		return result;
	}

	/// <summary>
	/// Returns the play duration from _playClip, or 0 for an invalid event, an unknown custom name
	/// or a missing clip.
	/// </summary>
	public float                onEvent(UIForm.Event e)
	{
		if (e.Equals(UIForm.Event.invalid))
		{
			_log.Error("Invalid event: " + e);
		}
		else
			if (e.Equals(UIForm.Event.showEvent))
			{
				return _playClip(onShowClip);
			}
			else
				if (e.Equals(UIForm.Event.hideEvent))
				{
					return _playClip(onHideClip);
				}
				else
				{
					var animEvent = string.IsNullOrEmpty(e.serializedName)
						? null
							: _customEventClips.Find(item => item.name == e.serializedName);
					return _playClip(animEvent);
				}

		return 0;
	}

	/// <summary>
	/// normalizedTime runs from 0 at the clip start to 1 at its end; _sampleClip flips it for
	/// backwards events.
	/// </summary>
	public void                 sampleEvent(UIForm.Event e, float normalizedTime)
	{
		if (e.Equals(UIForm.Event.invalid))
		{
			_log.Error("Invalid event: " + e);
		}
		else
			if (e.Equals(UIForm.Event.showEvent))
			{
				_sampleClip(onShowClip, normalizedTime);
			}
			else
				if (e.Equals(UIForm.Event.hideEvent))
				{
					_sampleClip(onHideClip, normalizedTime);
				}
				else
				{
					var animEvent = string.IsNullOrEmpty(e.serializedName)
						? null
							: _customEventClips.Find(item => item.name == e.serializedName);
					_sampleClip(animEvent, normalizedTime);
				}
	}

	public void                 onSkip()
	{
		// Poses the show animation at its end by sampling at normalized time 1; for a backwards
		// event that is the clip's first frame.
		sampleEvent(UIForm.Event.showEvent, 1);
	}

	public bool                 isPlaying()
	{
		// True only when the GameObject and this component are active and the Animation reports
		// that it is playing.
		return gameObject.active && enabled && animation.isPlaying;
	}

	public AnimationClip        getClip(UIForm.Event e)
	{
		if (e.Equals(UIForm.Event.invalid))
		{
			_log.Error("Invalid event: " + e);
		}
		else
		{
			if (e.Equals(UIForm.Event.showEvent))
			{
				// An empty show or hide slot yields null, like the custom lookup.
				return onShowClip != null ? onShowClip.clip : null;
			}
			else
			{
				if (e.Equals(UIForm.Event.hideEvent))
				{
					return onHideClip != null ? onHideClip.clip : null;
				}
				else
				{
					var animEvent = string.IsNullOrEmpty(e.serializedName)
						? null
						: _customEventClips.Find(item => item.name == e.serializedName);
					if (animEvent != null)
					{
						return animEvent.clip;
					}
				}
			}
		}

		return null;
	}

	public void                 setClip(UIForm.Event e, AnimationClip clip)
	{
		if (e.Equals(UIForm.Event.invalid))
		{
			_log.Error("Invalid event: " + e);
		}
		else
			if (e.Equals(UIForm.Event.showEvent))
			{
				// Events set here always play the whole clip, forward, at the default speed of 1.
				// The zero frame arguments have no effect because playWholeClip is true.
				onShowClip = new AnimEvent(e.serializedName, clip, true, 0, 0);
			}
			else
				if (e.Equals(UIForm.Event.hideEvent))
				{
					onHideClip = new AnimEvent(e.serializedName, clip, true, 0, 0);
				}
				else
				{
					// A custom event replaces the first entry with the same name, or is appended
					// when there is none.
					int animEventIndex = _customEventClips.FindIndex(item => item.name == e.serializedName);
					if (animEventIndex == -1)
					{
						_customEventClips.Add(new AnimEvent(e.serializedName, clip, true, 0, 0));
					}
					else
					{
						_customEventClips[animEventIndex] = new AnimEvent(e.serializedName, clip, true, 0, 0);
					}
				}
	}

	/// <summary>
	/// Registers the animation state of each event that has a clip while collecting it. Custom
	/// entries are keyed by a new Event built from their name.
	/// </summary>
	public Dictionary<UIForm.Event, AnimEvent> getClips()
	{
		Dictionary<UIForm.Event, AnimEvent> result = new Dictionary<UIForm.Event, AnimEvent>();
		
		if (onShowClip != null && onShowClip.clip != null)
		{
            onShowClip.addAnimState(animation);
            result.Add(UIForm.Event.showEvent, onShowClip);
		}
		
		if (onHideClip != null && onHideClip.clip != null)
		{
            onHideClip.addAnimState(animation);
            result.Add(UIForm.Event.hideEvent, onHideClip);
		}

        foreach (AnimEvent animEvent in customEventClips)
			if (animEvent != null && animEvent.clip != null)
			{
                animEvent.addAnimState(animation);
                result.Add(new UIForm.Event(animEvent.name), animEvent);
			}

		return result;
	}
	
	public float                getAnimationDuration(UIForm.Event e)
	{
		if (e.Equals(UIForm.Event.invalid))
		{
			_log.Error("Invalid event: " + e);
		}
		else
			if (e.Equals(UIForm.Event.showEvent))
			{
				return _getClipDuration(onShowClip);
			}
			else
				if (e.Equals(UIForm.Event.hideEvent))
				{
					return _getClipDuration(onHideClip);
				}
				else
				{
					var animEvent = string.IsNullOrEmpty(e.serializedName)
						? null
							: _customEventClips.Find(item => item.name == e.serializedName);
					if (animEvent != null)
					{
						return _getClipDuration(animEvent);
					}
				}
		
		return 0;
	}

	public void                 clear()
	{
		onShowClip = null;
		onHideClip = null;
		customEventClips.Clear();
	}

	private float               _playClip(AnimEvent evt)
	{
		// Nothing plays while this component is not UI-active, and the returned duration is then
		// 0.
		if (!GoHelper.ui_isActive(this))
			return 0;

		if (evt != null && evt.clip != null)
		{
			// Posing the start first shows the first frame, or the last frame for a backwards
			// event, before playback begins.
			_sampleClip(evt, 0);
			AnimationState animState = evt.addAnimState(animation);
			// Backwards is done with a negative speed. The returned length is the clip state
			// length over the speed, the time the clip plays.
			animState.speed = evt.backwards ? -evt.speed : evt.speed;
			animState.wrapMode = WrapMode.Once;
            // StopSameLayer stops any other state on the same layer. A 0.5-second state at speed 2
            // makes this method return 0.25.
            animation.Play(animState.name, PlayMode.StopSameLayer);
            return animState.length / evt.speed;
		}

		return 0;
	}

	private float               _getClipDuration(AnimEvent evt)
	{
		if (evt != null && evt.clip != null)
		{
			AnimationState animState = evt.addAnimState(animation);
			// Same duration formula as _playClip, but nothing plays, so the duration can be asked
			// for before an event runs.
			return animState.length / evt.speed;
		}

		return 0;
	}

	private void                _sampleClip(AnimEvent evt, float normalizedTime)
	{
		if (evt != null && evt.clip != null)
		{
			// Playback is stopped so the sample poses only this clip.
			if (animation.isPlaying)
				animation.Stop();
			AnimationState animState = evt.addAnimState(animation);
			// The state is enabled with full weight only for the Sample call and disabled right
			// after, so it does not go on driving the pose.
			animState.enabled = true;
			animState.weight = 1;
			animState.normalizedTime = evt.backwards ? 1 - normalizedTime : normalizedTime;
			animation.Sample();
			animState.enabled = false;
		}
	}

    void Update()
    {
        UpdateRealTimeDelta();
    }

	void Awake()
	{
		// Only in play mode, autoplay is turned off, every event's state is registered up front
		// and any playback is stopped, so nothing moves until onEvent plays a clip.
		if(animation != null && Application.isPlaying)
		{
			animation.playAutomatically = false;
			onShowClip.addAnimState(animation);
			onHideClip.addAnimState(animation);
			foreach(AnimEvent animEvent in customEventClips)
			{
                animEvent.addAnimState(animation);
			}
			animation.Stop();
		}
	}

	/// <summary>
	/// Switches this component and the Animation together; isPlaying checks this component's
	/// enabled flag.
	/// </summary>
	public void SetEnabled(bool enabled)
	{
		this.enabled = enabled;
		this.animation.enabled = enabled;
	}
}
