using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Animation play list. Multiple animation clips are played back to back
/// </summary>
[RequireComponent(typeof(Animation))]
public class PlayList : MonoBehaviour 
{
	public List<AnimationClip> animationList;
	
	private int _currClipIndex;
	
	void Start()
	{
		// stop current animation first
		animation.playAutomatically = false;
		animation.Stop();
		
		// With a null or empty list nothing plays and no coroutine starts.
		if (animationList != null && animationList.Count > 0)
		{
			foreach (AnimationClip animClip in animationList)
			{
				// all animations in the play list must not wrap, in order to send back an AnimationDone event
				animClip.wrapMode = WrapMode.Clamp;
			}
			
			// play the first animation
			_helper(0);
		}
	}
	
	private System.Collections.IEnumerator _waitAndPlay(float waitTime)
	{
		yield return new WaitForSeconds(waitTime);
		
		_currClipIndex++;
		
		// Wraps back to the first clip, so the list loops indefinitely.
		if (_currClipIndex >= animationList.Count)
		{
			_currClipIndex = 0;
		}
		
		_helper(_currClipIndex);
	}
	
	private void _helper(int index)
	{
		AnimationClip clip = animationList[index];
		
		animation.clip = clip;
		animation.Play();
		
		// The next clip starts after this clip's length in seconds, measured in scaled time.
		StartCoroutine(_waitAndPlay(clip.length));
	}
}
