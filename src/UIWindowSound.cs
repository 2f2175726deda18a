/*
 * Plays configured sounds in response to UI form events: one for show, one for hide, and a list
 * keyed by custom event name. Each matched sound is played once through the sound manager after
 * its delay, in a coroutine on this component. Nothing plays while the object is inactive.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;
using Common.Logger;
using Audio;

[ExecuteInEditMode]
public class UIWindowSound : MonoBehaviour {
	private static readonly Logger _log	= Logger.get(typeof(UIWindowSound), false);

	[System.Serializable]
	public class SoundEvent {
		[SerializeField]
		MgSound _sound;
		[SerializeField]
		float _delay;
		[SerializeField]
		string _name = string.Empty;
		
		public SoundEvent(string name, MgSound sound, float delay) {
			this.name = name;
			this.sound = sound;
			this.delay = delay;
		}
		public SoundEvent(MgSound sound, float delay) : this(string.Empty, sound, delay) {}

		public MgSound sound {
			get { return _sound; }
			private set { _sound = value; }
		}

		public string name {
			get { return _name; }
			private set { _name = value; }
		}

		public float delay {
			get { return _delay; }
			// Negative delays are clamped to 0, so a delay of -1 plays at once.
			private set { _delay = Mathf.Clamp(value, 0, float.MaxValue); }
		}
	}

	[SerializeField]
	SoundEvent _onShowSound = null;
	[SerializeField]
	SoundEvent _onHideSound = null;
	[SerializeField]
	List<SoundEvent> _customEventSounds = new List<SoundEvent>();

	public SoundEvent onShowSound			 { get { return _onShowSound; } set { _onShowSound = value; } }
	public SoundEvent onHideSound			 { get { return _onHideSound; } set { _onHideSound = value; } }
	public List<SoundEvent> customEventSounds { get { return _customEventSounds; } }

	/// <summary>
	/// Collects the names of the custom entries, skipping empty ones; duplicate names collapse into
	/// one.
	/// </summary>
	public HashSet<string> getCustomEventNames() {
		var res = new HashSet<string>();

		foreach(var item in _customEventSounds) {
			if(!string.IsNullOrEmpty(item.name)) {
				res.Add(item.name);
			}
		}

		return res;
	}

	public void onEvent(UIForm.Event e) {
		if(e.Equals(UIForm.Event.invalid)) {
			_log.Error("Invalid event: " + e);
		}
		else if(e.Equals(UIForm.Event.showEvent)) {
			_playSound(onShowSound);
		}
		else if(e.Equals(UIForm.Event.hideEvent)) {
			_playSound(onHideSound);
		}
		else {
			// An event without a serialized name matches nothing. Otherwise the first entry with
			// that name is used, and a miss passes null, which plays nothing.
			var evt = string.IsNullOrEmpty(e.serializedName)? null : _customEventSounds.Find(item => item.name == e.serializedName);
			_playSound(evt);
		}
	}

	void _playSound(SoundEvent evt) {
		if(!gameObject.active) {
			return;
		}

		// Entries whose sound is left as UNKNOWN are skipped.
		if(evt != null  &&  evt.sound != MgSound.UNKNOWN) {
			StartCoroutine(_playSoundCt(evt.sound, evt.delay));
		}
	}

	IEnumerator _playSoundCt(MgSound sound, float delay) {
		// A zero delay skips the wait, so the sound starts in the same frame the coroutine begins.
		if(delay > 0) {
			yield return new WaitForSeconds(delay);
		}

		SoundManager.Singleton.PlaySoundOneShot(sound);
	}




}
