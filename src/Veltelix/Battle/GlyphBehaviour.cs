/*
 * Drives a glyph's visuals on a battle cell: an idle effect plus activation, charge, remove and
 * destroy child effects, each switched with SetActive. Awake caches mesh renderers, instantiates
 * the destroy effect as a child and switches every effect off. Appear starts a delayed coroutine
 * that turns on the idle effect aligned to the glyph's yaw. The Show methods swap effects and
 * record their start times, and DestroyWhenEffectFinished uses those times and the configured
 * lifetimes to delay destroying the object until the longest running effect has ended. Mesh
 * visibility follows the static GlobalVisible every frame.
 */
using UnityEngine;

namespace Veltelix.Battle
{
	public class GlyphBehaviour : MonoBehaviour
	{
		[SerializeField]
		private GameObject	m_effect = null;

		[SerializeField]
		private GameObject	m_activationEffect = null;

		[SerializeField]
		private GameObject	m_chargeEffect = null;

		[SerializeField]
		private GameObject	m_removeEffect = null;

		/// <summary>
		/// This is a prefab; Awake instantiates it and keeps the instance in m_destroyEffect.
		/// </summary>
		[SerializeField]
		private GameObject	m_destroyEffectPrefab = null;
		private GameObject	m_destroyEffect = null;

		[SerializeField]
		private float		m_activationEffectLifeTime = 1f;

		[SerializeField]
		private float		m_removeEffectLifeTime = 1f;

		[SerializeField]
		private float		m_destroyEffectLifeTime = 1f;
		
		[SerializeField]
		private float		m_appearDelay = 0.8f;
		
		[SerializeField]
		private GameObject	m_meshEffect = null;
		
		[SerializeField]
		private float		m_meshEffectDelay;
		
		/// <summary>
		/// Cached once in Awake, including renderers that are currently inactive.
		/// </summary>
		private MeshRenderer[] m_meshRenderers;
		private bool m_visible = true;

		static GlyphBehaviour()
		{
			// Glyphs start visible unless some code turns the static flag off.
			GlobalVisible = true;
		}
		public static bool GlobalVisible
		{
			get;
			set;
		}

		public void Awake()
		{
			// includeInactive is true, so renderers under effects that are switched off are also
			// toggled.
			m_meshRenderers = GetComponentsInChildren<MeshRenderer>(true);
			
			if( m_destroyEffectPrefab != null )
			{
				m_destroyEffect = Instantiate( m_destroyEffectPrefab ) as GameObject;
				// Parenting the instance means it moves with the glyph and is destroyed along with
				// it.
				m_destroyEffect.transform.parent = transform;
				m_destroyEffect.transform.localPosition = Vector3.zero;
			}

			SetActiveAll( false );
		}
		
		public void SetVisible( bool visible )
		{
			// m_visible starts true, so the first call with true does nothing and the renderers
			// keep their current state.
			if (m_visible == visible)
				return;
			{
				if (m_meshRenderers != null)
				{
					foreach (var meshRenderer in m_meshRenderers)
						meshRenderer.enabled = visible;
				}
			}
			m_visible = visible;
		}

		private void Update()
		{
			// Polled every frame, so a single change to GlobalVisible reaches every glyph on its
			// next Update.
			if (GlobalVisible != m_visible)
				SetVisible(GlobalVisible);
		}
		
		private MyCoroutine m_appearCoroutine = MyCoroutine.empty;
		private System.Collections.IEnumerator AppearCoroutine()
		{
			yield return new WaitForSeconds( m_appearDelay );

			if( m_effect != null )
			{
				// set yaw
				float yaw = m_effect.transform.rotation.eulerAngles.y * Mathf.Deg2Rad;
				ParticleSystem[] particles = m_effect.GetComponentsInChildren<ParticleSystem>( true );
				foreach( ParticleSystem p in particles )
					p.startRotation = yaw;
				
				m_effect.SetActive( true );
			}
			
			if( m_activationEffect != null )
			{
				// set yaw
				float yaw = m_activationEffect.transform.rotation.eulerAngles.y * Mathf.Deg2Rad;
				ParticleSystem[] particles = m_activationEffect.GetComponentsInChildren<ParticleSystem>( true );
				foreach( ParticleSystem p in particles )
					p.startRotation = yaw;
				
				// Receives the same yaw, but stays off until ShowActivationEffect turns it on.
				m_activationEffect.SetActive( false );
			}
			
			if( m_chargeEffect != null )
				m_chargeEffect.SetActive( false );
			
			if( m_removeEffect != null )
				m_removeEffect.SetActive( false );
			
			if( m_destroyEffect != null )
				m_destroyEffect.SetActive( false );

			// The delayed reveal only runs for a positive delay; otherwise the mesh effect is left
			// in whatever state it already has.
			if( m_meshEffect != null && m_meshEffectDelay > 0.00001f )
			{
				m_meshEffect.SetActive( false );
				
				yield return new WaitForSeconds( m_meshEffectDelay );
				m_meshEffect.SetActive( true );
				
			}
		}
		
		public void Appear()
		{
			// The handle is kept so that Disappear and ShowActivationEffect can cancel an
			// appearance that has not happened yet.
			m_appearCoroutine = this.StartCoroutineExt( AppearCoroutine() );
		}
		
		public void Disappear()
		{
			m_appearCoroutine.stopCoroutine();
			SetActiveAll( false );
		}

		private float	m_activationTime;
		public void ShowActivationEffect()
		{
			// Stopping the coroutine keeps a pending Appear from switching the idle effect back on
			// after activation.
			m_appearCoroutine.stopCoroutine();
			
			if( m_effect != null )
				m_effect.SetActive( false );
			
			if( m_activationEffect != null )
				m_activationEffect.SetActive( true );

			// DestroyWhenEffectFinished reads this time, and likewise the remove and destroy
			// times.
			m_activationTime = Time.time;
		}

		public void ShowChargeEffect()
		{
			if( m_chargeEffect != null )
				m_chargeEffect.SetActive( true );
		}

		private float	m_removeTime;
		public void ShowRemoveEffect()
		{
			if( m_effect != null )
				m_effect.SetActive( false );

			if( m_removeEffect != null )
				m_removeEffect.SetActive( true );

			m_removeTime = Time.time;
		}

		private float	m_destroyTime;
		public void ShowDestroyEffect()
		{
			if( m_effect != null )
				m_effect.SetActive( false );
			
			if( m_destroyEffect != null )
				m_destroyEffect.SetActive( true );

			m_destroyTime = Time.time;
		}

		public void DestroyWhenEffectFinished()
		{
			float activationRemaining = 0f;
			float removeRemaining = 0f;
			float destroyRemaining = 0f;

			// Only effects still active count toward the wait. Example: activation started at t=10
			// with a lifetime of 1 and this is called at t=10.4, so 0.6 remains; if nothing else
			// is active, the object is destroyed 0.6 seconds later.
			if( (m_activationEffect != null) && m_activationEffect.activeInHierarchy )
				activationRemaining = (m_activationTime + m_activationEffectLifeTime) - Time.time;

			if( (m_removeEffect != null) && m_removeEffect.activeInHierarchy )
				removeRemaining = (m_removeTime + m_removeEffectLifeTime) - Time.time;

			if( (m_destroyEffect != null) && m_destroyEffect.activeInHierarchy )
				destroyRemaining = (m_destroyTime + m_destroyEffectLifeTime) - Time.time;

			float lifetime = Mathf.Max( activationRemaining, removeRemaining );
			lifetime = Mathf.Max( lifetime, destroyRemaining );
			
			// An effect that has already expired gives a negative remainder, which is raised to 0
			// for immediate destruction.
			if( lifetime < 0f )
				lifetime = 0f;

			Destroy( gameObject, lifetime );
		}

		/// <summary>
		/// Covers the destroy effect instance but not the mesh effect.
		/// </summary>
		private void SetActiveAll( bool active )
		{
			if( m_effect != null )
				m_effect.SetActive( active );

			if( m_activationEffect != null )
				m_activationEffect.SetActive( active );
			
			if( m_chargeEffect != null )
				m_chargeEffect.SetActive( active );
			
			if( m_removeEffect != null )
				m_removeEffect.SetActive( active );
			
			if( m_destroyEffect != null )
				m_destroyEffect.SetActive( active );
		}
	}
}
