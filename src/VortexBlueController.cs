/*
 * Plays a looping idle sound for a portal; the sound fades in whenever the object is enabled.
 * play() stops the loop, plays a one-shot spawn sound, then restarts the idle loop. Because play()
 * leaves _autoPlaySound false, enabling the object again no longer restarts the idle loop by
 * itself.
 */
using UnityEngine;
using System.Collections;
using Logic;
using Audio;

public class VortexBlueController : MonoBehaviour
{
	private AudioSource _idleSoundPlayer;
	private bool _autoPlaySound = true;
	
	private void _playIdleSound()
	{
		var vortexSound = GameConst.GetSound(MgSound.AGRESSOR_PORTAL_IDLE);
		if (vortexSound != null)
		{
			_idleSoundPlayer.volume = 0f;
			_idleSoundPlayer.clip = vortexSound.AudioClip;
			_idleSoundPlayer.loop = true;
			_idleSoundPlayer.Play();
			// The volume starts at 0 and is tweened up to the configured volume over
			// FadeInDuration.
			TgTween.ValueTo(_idleSoundPlayer, "volume", vortexSound.Volume, vortexSound.FadeInDuration, 0f);
		}
	}
	
	private IEnumerator _playSounds()
	{
		_autoPlaySound = false;
		_idleSoundPlayer.Stop();
		
		Sound vortexSound = GameConst.GetSound(MgSound.AGRESSOR_PORTAL_SPAWN);
		if (vortexSound != null && vortexSound.AudioClip != null)
		{
			SoundManager.Singleton.PlaySoundOneShot(vortexSound);
			// Waits one frame after the spawn sound; without a spawn clip, the idle loop restarts
			// in the same frame.
			yield return null;
		}
		_playIdleSound();
	}
	
	public void play()
	{
		StartCoroutine(_playSounds());
	}
	
	private void OnEnable()
	{
		if (_autoPlaySound)
		{
			_playIdleSound();
		}
	}
	
	private void Awake()
	{
		_idleSoundPlayer = GetComponent<AudioSource>();
		if (_idleSoundPlayer == null)
		{
			_idleSoundPlayer = gameObject.AddComponent<AudioSource>();
		}
		_idleSoundPlayer.playOnAwake = false;
	}
}
