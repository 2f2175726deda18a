/*
 * Keeps a spawned effect alive for a computed or configured lifetime, then returns it to a pool or
 * hands it to the pooler for removal. OnEnable picks the settings, from a sibling EffectSettings
 * or a default. Start collects every ParticleSystem and Animation in the hierarchy and derives the
 * lifetime from them unless the settings give one explicitly. Update counts down, checks an
 * optional destroy predicate, and can wait for live particles to die out. SetPaused freezes or
 * resumes all collected systems and animations.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Particle systems effect only plays once
/// </summary>
public class EffectPlayOnce : MonoBehaviour
{


	#region Private Values


	private System.Func<bool> m_predicate;
	private float m_lifeTime = 1f;
	private float m_timeLeft = 1f;

	private bool m_paused = false;

	private List<ParticleSystem> m_particleSystems;
	private List<UnityEngine.Animation> m_animations;

	private IEffectSettings m_settings;
	#endregion


	#region Unity Methods

	private void Start()
	{
		m_particleSystems = new List<ParticleSystem>(4);
		m_animations = new List<UnityEngine.Animation>(4);
		GetParticeleSystemsAndAnimations(transform, m_particleSystems, m_animations);

		// Without an explicit lifetime, the longest component wins. A particle system with a delay
		// of 0.5, a duration of 2 and a start lifetime of 1 gives 3.5, unless a longer clip
		// exists.
		m_lifeTime = 0;
		if (m_settings.ExplicitLifeTime)
		{
            m_lifeTime = m_settings.LifeTime;
        }
		else
		{
			foreach (ParticleSystem particles in m_particleSystems)
			{
				if (particles.startDelay + particles.duration + particles.startLifetime > m_lifeTime)
					m_lifeTime = particles.startDelay + particles.duration + particles.startLifetime;
			}
			foreach (UnityEngine.Animation anim in m_animations)
			{
				if (anim.clip != null && anim.clip.length > m_lifeTime)
					m_lifeTime = anim.clip.length;
			}
		}

		if (m_lifeTime < 0)
			m_lifeTime = 0;
		m_timeLeft = m_lifeTime;
	}

	/// <summary>
	/// OnEnable runs before Start, so m_settings is already set when Start reads it. Re-enabling a
	/// pooled object restarts the countdown.
	/// </summary>
	private void OnEnable()
	{
		if (m_settings == null)
			m_settings = GetComponent<EffectSettings>();
		if (m_settings == null)
			m_settings = EffectSettings.Default;

		if (m_settings.ExplicitLifeTime)
			m_lifeTime = m_settings.LifeTime;
        m_timeLeft = m_lifeTime;
	}

	private void OnDisable()
	{

	}


	#endregion

	#region Non Static Methods 

	public void SetConditionToDestroy(System.Func<bool> predicate)
	{
		m_predicate = predicate;
	}

	/// <summary>
	/// Relies on the lists built in Start. A paused effect also stops counting down in Update.
	/// </summary>
	public void SetPaused(bool paused)
	{
		m_paused = paused;

		foreach (ParticleSystem particle in m_particleSystems)
		{
			if (m_paused)
				particle.Pause(true);
			else
				particle.Play(true);
		}

		float speed = paused ? 0 : 1;
		foreach (UnityEngine.Animation animation in m_animations)
		{
			foreach (AnimationState state in animation)
				state.speed = speed;
		}
	}

	private void Update()
	{
		if (m_paused)
			return;

		bool destroy = false;

		// A predicate that throws is treated as a request to destroy.
		if (m_predicate != null)
		{
			try
			{
                destroy = m_predicate();
            }
			catch
			{
				destroy = true;
			}
		}
		m_timeLeft -= Time.deltaTime;
		// When time runs out, the destroy flag is forced true and the predicate result is
		// discarded. With WaitParticlesEnd set, emitters are stopped and removal waits until every
		// active system reports zero particles.
		if (m_timeLeft <= 0)
		{
			destroy = true;
			if (m_settings.WaitParticlesEnd == true)
			{
				foreach (ParticleSystem particles in m_particleSystems)
				{
					if (particles == null || particles.gameObject == null)
						continue;

					if (particles.isStopped == false)
						particles.Stop();

					if (particles.gameObject.activeInHierarchy)
						destroy &= particles.particleCount == 0;
				}
			}
		}
		if (destroy)
		{
            // Objects from the ability effects pool go back to it unless AlwaysDestroy is set. All
            // others go to GameObjectPooler.
            if (EtherWorldCore.AbilityEffectsPool != null && !m_settings.AlwaysDestroy && EtherWorldCore.AbilityEffectsPool.IsFromPool(gameObject))
            {
                EtherWorldCore.AbilityEffectsPool.ReturnToPool(gameObject);
            }
            else
            {
                GameObjectPooler.instance.returnInstanceOrDestroy(gameObject);
            }
        }
			
	}


	/// <summary>
	/// Depth-first walk that adds components of this transform and then of every descendant,
	/// inactive ones included.
	/// </summary>
	private void GetParticeleSystemsAndAnimations(Transform transform, List<ParticleSystem> particleSystems, List<UnityEngine.Animation> animations)
	{
		if (transform == null)
			return;

		foreach (ParticleSystem particleSystem in transform.GetComponents<ParticleSystem>())
			particleSystems.Add(particleSystem);

		foreach (UnityEngine.Animation animation in transform.GetComponents<UnityEngine.Animation>())
			animations.Add(animation);

		foreach (Transform child in transform)
			GetParticeleSystemsAndAnimations(child, particleSystems, animations);
	}
	#endregion
}
