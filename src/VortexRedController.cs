/*
 * Drives a portal effect made of child Animations and ParticleSystems, cached in Awake, plus an
 * idle sound. playWithDelay starts the spawn sound at once and the visuals after the delay. Unlike
 * the blue portal, _playSounds sets _autoPlaySound back to true, so enabling the object later
 * still restarts the idle loop.
 */
using UnityEngine;
using System.Collections;
using Audio;
using Logic;

public class VortexRedController : MonoBehaviour
{
	private Animation[] _animationList;
	private ParticleSystem[] _psList;
	private AudioSource _idleSoundPlayer;
	private bool _autoPlaySound = true;
	
	public void play()
	{
		// Stops everything first so effects that are already playing start over from the
		// beginning.
		stop();
		
		foreach (var animation in _animationList)
		{
			animation.Play();
		}
		
		foreach (var ps in _psList)
		{
			ps.Play();
		}
	}
	
	public void stop()
	{
		foreach (var animation in _animationList)
		{
			animation.Stop();
		}
		
		foreach (var ps in _psList)
		{
			ps.Stop();
		}
	}
	
	private IEnumerator _playWithDelay(float delay)
	{
		yield return new WaitForSeconds(delay);
		play();
	}
	
	private IEnumerator _playSounds()
	{
		_autoPlaySound = false;
		_idleSoundPlayer.Stop();
		
		var aSound = GameConst.GetSound(MgSound.DEFENDER_PORTAL_SPAWN);
		if (aSound != null && aSound.AudioClip != null)
		{
			SoundManager.Singleton.PlaySoundOneShot(aSound);
			yield return null;
		}
		
		_autoPlaySound = true;
		_playIdleSound();
	}
	
	private void _playIdleSound()
	{
		var vortexSound = GameConst.GetSound(MgSound.DEFENDER_PORTAL_IDLE);
		if (vortexSound != null)
		{
			_idleSoundPlayer.volume = 0f;
			_idleSoundPlayer.clip = vortexSound.AudioClip;
			_idleSoundPlayer.loop = true;
			_idleSoundPlayer.Play();
			TgTween.ValueTo(_idleSoundPlayer, "volume", vortexSound.Volume, vortexSound.FadeInDuration, 0f);
		}
	}
	
	public void playWithDelay(float delay)
	{
		StartCoroutine(_playWithDelay(delay));
		// Both coroutines start together: the sound plays now and the visuals after the delay.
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
		// Includes inactive children and is cached once, so children added later are not driven.
		_animationList = GetComponentsInChildren<Animation>(true);
		_psList = GetComponentsInChildren<ParticleSystem>(true);
		
		_idleSoundPlayer = gameObject.GetComponent<AudioSource>();
		if (_idleSoundPlayer == null)
		{
			_idleSoundPlayer = gameObject.AddComponent<AudioSource>();
		}
		_idleSoundPlayer.playOnAwake = false;
	}
}
