/*
 * Drives an intro around a camera animation on islandCameraHolder. Playing starts the camera clip
 * plus a coroutine that calls an update callback each frame until the clip stops, then a
 * completion callback; sampling poses the camera at a normalized time without playing. With
 * autoStart, Start also shows the arena after 2 seconds and the boss after 2.1 seconds via
 * DelayedInvoke.
 */
using System;
using System.Collections;
using UnityEngine;

public class IntroAnimator : MonoBehaviour
{
	public GameObject islandCameraHolder;
	public GameObject arenaHolder;
	public GameObject bossObject;

	public enum BOSS_INTRO_MESSAGES{
		ACTIVATE_ARENA,
		SLOW_MO,
		UI_TEXT,
	}
	public static readonly string ANIM_PATH = "Assets/effects_library/camera";
	
	public bool autoStart;
	private System.Collections.Generic.Dictionary<float, BOSS_INTRO_MESSAGES> timings;

	private void ActivateGameObjects() {
		arenaHolder.SetActive(true);
		EoUIRoot.fireEvent (EoUIRoot.EVT_BOSS_EMERGES);
	}

	/// <summary>
	/// Each call adds another AnimQueue to the boss and queues Idle, Attack, Attack2 and a final
	/// Idle, the only push passed true.
	/// </summary>
	private void ActBoss() {
		bossObject.SetActive (true);
		AnimQueue bossQueue = bossObject.AddComponent<AnimQueue> ();
		bossQueue.push (Veltelix.Battle.UnitAnim.Idle, false, null, 0f, null, 0f);
		bossQueue.push(Veltelix.Battle.UnitAnim.Attack, false, null,0f, null, 0f);
		bossQueue.push (Veltelix.Battle.UnitAnim.Attack2, false, null, 0f, null, 0f);
		bossQueue.push (Veltelix.Battle.UnitAnim.Idle, true, null, 0f, null, 0f);
	}
	public void Start()
	{
		if(autoStart)
		{
			PlayCameraAnimation(null, null, null);

			// ARENA VISIBILITY TIMESTAMP
			DelayedInvoke(()=>{
				ActivateGameObjects();
			}, 2f);

			// The boss is optional; without it only the arena is scheduled, and the 0.1 second gap
			// puts the boss after the arena event.
			if( bossObject != null ) {
				DelayedInvoke( () => {
						ActBoss();
				}, 2.1f );
			}

		}
	}

	public void OnApplicationQuit() {
		if (autoStart) {
			arenaHolder.SetActive(false);
			if( bossObject != null ) {
				bossObject.SetActive(false);
			}
		}
	}
	
	public void PlayCameraAnimation(Action onComplete = null, Action onUpdate = null, Action onBefore = null)
	{
		if (onBefore!=null) {
            onBefore();
		}

	    var animation = islandCameraHolder.GetComponent<Animation>();
	    animation.Play ();
		StartCoroutine(ProcessTimings(animation, onUpdate, onComplete));
	}

	/// <summary>
	/// Enables only the state whose clip is the default clip, at full weight and the given time,
	/// samples that pose, then disables it again so the camera does not keep animating; if no state
	/// matches, nothing is sampled.
	/// </summary>
	public void SampleCameraAnimation(float normalizedTime)
	{
		Animation anim = islandCameraHolder.GetComponent<Animation>();
        AnimationState sampleState = null;
        foreach (AnimationState state in anim)
        {
            if (state.clip == anim.clip)
            {
                state.enabled = true;
                state.weight = 1;
                state.normalizedTime = normalizedTime;
                sampleState = state;
            }
            else
            {
                state.enabled = false;
                state.weight = 0;
            }
        }
        if (sampleState)
        {
            anim.Sample();
            sampleState.enabled = false;
        }
	}
	
	public AnimationClip GetAnimClip()
	{
		return islandCameraHolder.GetComponent<Animation>().clip;
	}
	
	public void LoadAnimationClip(AnimationClip animClip, string animClipName)
	{
		islandCameraHolder.GetComponent<Animation>().AddClip(animClip, animClipName);
		islandCameraHolder.GetComponent<Animation>().clip = animClip;
	}
	
	public void RemoveAllAnimationClips()
	{
		islandCameraHolder.GetComponent<Animation>().clip = null;
		
		foreach (AnimationState clip in islandCameraHolder.GetComponent<Animation>())
		{
			islandCameraHolder.GetComponent<Animation>().RemoveClip(clip.name);
		}
	}
	
	/// <summary>
	/// StartCoroutine runs this at once up to the first yield, so if the animation is not playing
	/// at that point onComplete fires before PlayCameraAnimation returns and onUpdate never runs.
	/// </summary>
	private IEnumerator ProcessTimings(Animation anim, Action onUpdate, Action onComplete)
	{
		while (anim.isPlaying)
		{
			if (onUpdate!=null) {
					onUpdate();
			}

			yield return null;
		}

		if (onComplete!=null){
			onComplete();
		}

	}

	// delayed invocation of action after the given seconds
	public void DelayedInvoke(Action action, float seconds) {
		StartCoroutine(invAfter(action,seconds));
	}
	// calls before and afterTime with delay in time
	public void DelayedInvoke(Action before, Action afterTime, float time) {
		before();
		DelayedInvoke(afterTime,time);
	}

	IEnumerator invAfter(Action action, float seconds) {
		yield return new WaitForSeconds(seconds);
		action();
	}

	public void StopAll() {
		StopAllCoroutines();
	}
}
