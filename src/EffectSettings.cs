/*
 * Holds per-effect timing options and delays an effect's appearance. When enabled with a start
 * delay above 0.05 seconds, the object turns itself off and a coroutine re-enables it after the
 * delay. The coroutine runs on a shared hidden helper because the effect's own object is inactive.
 * Two ignore flags stop the OnEnable and OnDisable calls caused by these self-toggles from
 * re-triggering the delay. Default supplies fixed values for effects without this component.
 */
using System.Collections;
using UnityEngine;

public class EffectSettings : MonoBehaviour, IEffectSettings
{
	/// <summary>
	/// Fallback values: no delay, lifetime derived from the effect, wait for particles, and pooling
	/// allowed.
	/// </summary>
	private class DefaultSettings: IEffectSettings
	{
		public float StartDelay { get { return 0; } }
		public bool ExplicitLifeTime { get { return false; } }
		public float LifeTime { get { return 1f; } }
		public bool WaitParticlesEnd {get { return true;}}
		public bool AlwaysDestroy {get { return false;}}
	}


	private static readonly IEffectSettings s_default = new DefaultSettings();
	public static IEffectSettings Default {
		get {
			return s_default;
		}
	}

	private static EffectSettings s_helper = null;
	/// <summary>
	/// Created lazily on first use. It only hosts coroutines, because an inactive object cannot run
	/// them.
	/// </summary>
	private static EffectSettings Helper {
		get {
			if (s_helper == null)
			{
				s_helper = new GameObject("Effect Settings Helper").AddComponent<EffectSettings>();
				s_helper.hideFlags = HideFlags.HideInHierarchy;
            }
			return s_helper;
		}
	}

	[SerializeField]
	private float m_startDelay = 0;
	public float StartDelay {
		get {
			return m_startDelay >= 0 ? m_startDelay : 0;
		}
	}

	[SerializeField]
	private bool m_explicitLifeTime = false;
	public bool ExplicitLifeTime {
		get {
			return m_explicitLifeTime;
        }
	}

	[SerializeField]
	private float m_lifeTime = 0;
	public float LifeTime {
		get {
			return m_lifeTime >= 0 ? m_lifeTime : 0;
		}
	}

	[SerializeField]
	private bool m_waitParticlesEnd = true;
	public bool WaitParticlesEnd {
		get {
			return m_waitParticlesEnd;
		}
	}


    [SerializeField]
    private bool m_alwaysDestroy = false;
    public bool AlwaysDestroy
    {
        get
        {
            return m_alwaysDestroy;
        }
    }


    private bool m_active = true;
	public bool Active {
		get {
			return m_active && gameObject.activeInHierarchy;
		}
		// Setting true re-enables after the start delay. Setting false deactivates at once and
		// marks the resulting OnDisable to be skipped.
		set {
			m_active = value;
			if (m_active) {
				Helper.StartCoroutine (SetActiveTimed (m_startDelay));
			} else {
				if (gameObject != null) {
					m_ignoreNextOnDisable = true;
					gameObject.SetActive (false);
				}
			}

		}
	}

	/// <summary>
	/// Set just before this component toggles its own GameObject, so the next matching callback is
	/// consumed instead of acting again.
	/// </summary>
	private bool m_ignoreNextOnEnable = false;
	private bool m_ignoreNextOnDisable = false;

	private void OnEnable ()
	{
		if (m_ignoreNextOnEnable) {
			m_ignoreNextOnEnable = false;
			return;
		}

		if (m_startDelay < 0)
		{
			Debug.LogError(string.Format("Effect '{0}': Start delay = {1}", name, m_startDelay));
			m_startDelay = 0;
		}
		// Delays of 0.05 seconds or less are ignored, and the object stays active.
		if (m_startDelay > 0.05f)
		{
			m_ignoreNextOnDisable = true;
			gameObject.SetActive(false);
			Helper.StartCoroutine(SetActiveTimed(m_startDelay));
		}
		
	}


	private void OnDisable ()
	{
		if (m_ignoreNextOnDisable) {
			m_ignoreNextOnDisable = false;
			return;
		}
	}



	/// <summary>
	/// The Active value is captured at the start. If it changed during the wait, the reactivation
	/// is dropped, so a later toggle overrides an earlier pending one.
	/// </summary>
	private IEnumerator SetActiveTimed (float time)
	{
		bool active = m_active;
		if (time > 0)
        {
			yield return new WaitForSeconds(time);
		}
		if (active != m_active) {
			yield break;
		}

		if (gameObject != null) {
			m_ignoreNextOnEnable = true;
			gameObject.SetActive (true);
		}
	}
}
