using UnityEngine;
using System.Collections.Generic;

// A second copy of FocusEffectType, held out of the build: the one built is in FocusEffectType.cs.
#if FOCUS_EFFECT_TYPE_SECOND_COPY
/// <summary>
/// Shared is never returned by GetEffect; it returns null for that type.
/// </summary>
public enum FocusEffectType
{
	Shared = 0,
	Stored,
	Reincarnation,
}
#endif

/// <summary>
/// Routes button events to whichever listed focus effects are currently active.
/// </summary>
public class FocusEffectController : MonoBehaviour
{
	[SerializeField]
	private List<EffectByType> m_effects = new List<EffectByType>();
	public static readonly FocusEffectType[] EffectTypes = (FocusEffectType[])System.Enum.GetValues(typeof(FocusEffectType));

	private List<FocusEffect> m_focusEffects = new List<FocusEffect>();
	private Dictionary<FocusEffectType, GameObject> m_effectsByType = new Dictionary<FocusEffectType, GameObject>();

	private void Awake()
	{
		foreach (var efByType in m_effects)
		{
			// If a type is listed twice, the last entry wins in the lookup, but both effects still
			// receive events.
			m_effectsByType[efByType.Type] = efByType.Effect;
			if (efByType.Effect)
			{
				FocusEffect focus = efByType.Effect.GetComponent<FocusEffect>();
				if (focus)
				{
					m_focusEffects.Add(focus);
				}
			}
		}
	}

	public void OnButtonPress(GameObject go, bool state)
	{
		for (int i = 0; i < m_focusEffects.Count; i++)
		{
			if (m_focusEffects[i].gameObject.activeSelf)
			{
				m_focusEffects[i].OnButtonPress(go, state);
			}
		}
	}

	public void OnButtonClick(GameObject go)
	{
		for (int i = 0; i < m_focusEffects.Count; i++)
		{
			if (m_focusEffects[i].gameObject.activeSelf)
			{
				m_focusEffects[i].OnButtonClick(go);
			}
		}
	}

	public bool EmulateButtonPress(bool state)
	{
		bool isStateChanged = false;
		for (int i = 0; i < m_focusEffects.Count; i++)
		{
			if (m_focusEffects[i].gameObject.activeSelf)
			{
				// True if any active effect accepted the press.
				isStateChanged |= m_focusEffects[i].EmulatePress(state);
			}
		}
		return isStateChanged;
	}

	public void EmulateButtonClick()
	{
		for (int i = 0; i < m_focusEffects.Count; i++)
		{
			if (m_focusEffects[i].gameObject.activeSelf)
			{
				m_focusEffects[i].EmulateClick();
			}
		}
	}

	public FocusEffect GetEffect(FocusEffectType type)
	{
		if (type == FocusEffectType.Invalid)
		{
			return null;
		}

		GameObject effect = null;
		if (!m_effectsByType.TryGetValue(type, out effect))
		{
			// The error is logged only for a type with no entry; an entry whose object is null
			// returns null silently.
			Debug.LogError(string.Format("Get focus effect '{0}' failed", type));
		}

		return effect != null ? effect.GetComponent<FocusEffect>() : null;
	}

	public void SetActive(FocusEffectType type, bool active)
	{
		GameObject effect = null;
		m_effectsByType.TryGetValue(type, out effect);
		if (effect != null)
		{
			effect.SetActive(active);
		}
	}

	public bool IsAnyEffectActive()
	{
		foreach (var e in m_effectsByType)
		{
			// An entry with no object assigned is skipped here.
			if (e.Value != null && e.Value.activeSelf)
			{
				return true;
			}
		}
		return false;
	}

	public void HideAll()
	{
		foreach (var type in EffectTypes)
		{
			SetActive(type, false);
		}
	}

	[System.Serializable]
	private class EffectByType
	{
		[SerializeField]
		private FocusEffectType m_type;
		[SerializeField]
		private GameObject m_effect;

		public FocusEffectType Type { get { return m_type; } }
		public GameObject Effect { get { return m_effect; } }
	}
}
