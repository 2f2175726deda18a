/*
 * Drives an ambient effect object. Awake caches child animations and particle systems according to
 * the flags, onActivate enables the object and loops or plays them, and onDeactivate stops or
 * disables them. Update counts down a positive lifeTime and then destroys the object.
 */
using System;
using UnityEngine;

public class MetagameAmbientEffect : MonoBehaviour
{
	private static readonly string ACT_ANIM_NAME = "onActivate";
	private static readonly string DACT_ANIM_NAME = "onDeactivate";

	public bool hasAnimations;
	public bool randomizeAnimationStartTime;
	public bool hasParticleSystems;
	public float lifeTime;
	public bool randomRotation;

	private bool _limitedLifeTime;
	private ParticleSystem[] _pSystems;
	private Animation[] _animations;

	public Vector2 activeAnimationTS = Vector2.zero;
	public Vector2 deactiveAnimationTS = Vector2.zero;

	void Awake()
	{
		// Without a session nothing is collected, so onActivate finds no animations to play
		// even if hasAnimations is set.
		if (GameCore.Session == null)
			return;

		if (lifeTime > 0.0f)
			_limitedLifeTime = true;

		if (hasAnimations)
		{
			_animations = GetComponentsInChildren<Animation>();

			foreach (var anim in _animations)
			{
				if (anim.clip == null)
					continue;
				anim.clip.wrapMode = WrapMode.Once;
			}
		}

		if (hasParticleSystems)
			_pSystems = GetComponentsInChildren<ParticleSystem>();
	}

	void Update()
	{
		if (GameCore.Session == null)
			return;

		// _limitedLifeTime is set only when lifeTime was positive at Awake. The object is
		// destroyed on the first frame after the countdown reaches zero; for example, 0.5 s at 60
		// fps takes about 30 frames.
		if (_limitedLifeTime)
		{
			if (lifeTime <= 0.0f)
				Destroy(this.gameObject);
			else
				lifeTime -= Time.deltaTime;
		}
	}

	public void onActivate()
	{
		gameObject.SetActiveRecursively(true);

		if (hasAnimations && _animations != null)
		{
			foreach (var anim in _animations)
			{
				if (anim.clip == null)
					continue;

				// Overrides the Once wrap mode set in Awake with Loop on both the component and
				// the clip's state, and may start the clip at a random point in its cycle.
				anim.wrapMode = WrapMode.Loop;

				var animState = anim[anim.clip.name];
				animState.wrapMode = WrapMode.Loop;

				if (randomizeAnimationStartTime)
					anim[anim.clip.name].normalizedTime = UnityEngine.Random.value;

				anim.Play(animState.name);
			}
		}

		if (hasParticleSystems && _pSystems != null)
		{
			foreach (ParticleSystem ps in _pSystems)
				ps.Play(true);
		}
	}

	public void onDeactivate()
	{
		// When animations are cached, the whole object is deactivated. Particle systems are
		// stopped along with their children, and with no animations the object stays active. With
		// neither flag set, the object is simply deactivated.
		if (hasAnimations || hasParticleSystems)
		{
			if (hasAnimations && _animations != null)
			{
				gameObject.SetActiveRecursively(false);
			}

			if (hasParticleSystems && _pSystems != null)
			{
				foreach (ParticleSystem ps in _pSystems)
					ps.Stop(true);
			}
		}
		else
		{
			gameObject.SetActiveRecursively(false);
		}
	}
}
