/*
 * Plays a list of animation clips one after another on a child object. Awake creates a child
 * holding an Animation component, moves the existing children under it, and registers each
 * non-null clip by its name. Play queues every non-null clip in list order, either plainly or with
 * a crossfade as queuedType selects. OnEnable calls Play when playAutomatically is set, and this
 * relies on Awake having already created m_animation.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimationList : MonoBehaviour {
	
	
	public enum QueuedType {
		Normal,
		CrossFade,
	}
	
	
	
	public QueuedType queuedType;
	public bool playAutomatically;
	public List<AnimationClip> animations = new List<AnimationClip>();
	public bool debugGui;
	
	private Animation m_animation;
	
	private GameObject animParent;
	
	void Awake() {
		animParent = new GameObject("Animation List");
		animParent.transform.position = Vector3.zero;
		animParent.transform.rotation = Quaternion.identity;
		animParent.transform.parent = transform;
		
		m_animation = animParent.AddComponent<Animation>();
		
		// Children are collected first so that the loop below re-parents them without changing the
		// hierarchy it is enumerating.
		List<Transform> children = new List<Transform>();
		foreach (Transform trans in transform) {
			children.Add(trans);
		}
		
		foreach (Transform child in children) {
			child.parent = animParent.transform;
		}
		
		foreach (AnimationClip clip in animations) {
			if (clip != null) {
				m_animation.AddClip(clip, clip.name);
			}
		}
	}
	
	void OnEnable() {
		if (playAutomatically) {
			Play ();
		}
	}
	
	public void Play() {
		// Stopping first clears the earlier queue, so a repeated Play restarts the sequence
		// instead of adding clips behind one still running.
		m_animation.Stop();
		foreach (AnimationClip animation in animations) {
			if (animation == null) {
				continue;
			}
			// Clips are added again here when missing, since clips changed after Awake were never
			// registered.
			if (m_animation.GetClip(animation.name) == null) {
				m_animation.AddClip(animation, animation.name);
			}
			
			switch (queuedType) {
				case QueuedType.Normal:
					m_animation.PlayQueued(animation.name);
					break;
				
				case QueuedType.CrossFade:
					m_animation.CrossFadeQueued(animation.name);
					break;
				
				default:
					Debug.LogWarning(string.Format("Case for {0} not implemented", queuedType));
					break;
			}
		}
	}
	
	public void Stop() {
		m_animation.Stop();
	}


}
