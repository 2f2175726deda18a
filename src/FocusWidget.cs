/*
 * Wraps a FocusEffectController that it clones from a prefab and parents under this window, and
 * forwards calls to it. The Set* methods attach a target to the effect of a given type and show
 * that effect. ClickEnabled and BlackoutEnabled copy their flags to every effect the controller
 * returns. Press and click events from the window's background collider and from each effect's
 * collider are routed to the controller, which also handles the emulated press and click. Showing
 * the window turns blackout back on and hides all effects. On each late update the window hides
 * itself without animation once no effect is active, so an effect must be activated before the
 * next late update after showing.
 */
using UnityEngine;
using System.Collections;

public class FocusWidget : UIWindow
{
	[SerializeField]
	private FocusEffectController m_focusEffectControllerPrefab = null;

	private FocusEffectController m_focusEffectController = null;

	private bool m_clickEnabled = true;
	public bool ClickEnabled
	{
		// Stores the flag and copies it to each effect type the controller exposes, skipping types
		// that have no effect. It needs the controller created in onAwake.
		set
		{
			m_clickEnabled = value;
			foreach(var type in FocusEffectController.EffectTypes)
			{
				var effect = m_focusEffectController.GetEffect(type);
				if(effect != null)
				{
					effect.ClickEnabled = value;
				}
			}
		}
		get
		{
			return m_clickEnabled;
		}
	}

	private bool m_blackoutEnabled = true;
	public bool BlackoutEnabled
	{
		set
		{
			m_blackoutEnabled = value;
			foreach(var type in FocusEffectController.EffectTypes)
			{
				var effect = m_focusEffectController.GetEffect(type);
				if(effect != null)
				{
					effect.BlackoutEnabled = value;
				}
			}
		}
		get
		{
			return m_blackoutEnabled;
		}
	}

	/// <summary>
	/// Coroutine that waits one frame (yield null) and then resets the FadeWidget found through
	/// EoUIRoot.
	/// </summary>
	private IEnumerator ResetFadeWidget()
	{
		yield return null;
		EoUIRoot.get<FadeWidget>().Reset();
	}

	public object tempBuffer;

	/// <summary>
	/// Runs only when a prefab is assigned. It clones the prefab, reparents it here and resets its
	/// local position, rotation and scale so it sits at the window's origin. The background
	/// collider and every existing effect's collider then forward press and click to the
	/// controller, so a tap on any of them reaches it.
	/// </summary>
	protected override void onAwake()
	{
		if(m_focusEffectControllerPrefab != null)
		{
			m_focusEffectController = Instantiate(m_focusEffectControllerPrefab) as FocusEffectController;
			m_focusEffectController.transform.parent = transform;
			m_focusEffectController.transform.localPosition = Vector3.zero;
			m_focusEffectController.transform.localRotation = Quaternion.identity;
			m_focusEffectController.transform.localScale = Vector3.one;

			getEventListener(backgroundCollider).onPress += m_focusEffectController.OnButtonPress;
			getEventListener(backgroundCollider).onClick += m_focusEffectController.OnButtonClick;

			foreach(var type in FocusEffectController.EffectTypes)
			{
				var effect = m_focusEffectController.GetEffect(type);
				if(effect != null)
				{
					getEventListener(effect.Collider.gameObject).onPress += m_focusEffectController.OnButtonPress;
					getEventListener(effect.Collider.gameObject).onClick += m_focusEffectController.OnButtonClick;
				}
			}
		}
	}

	protected override void onWindowShow()
	{
		// Goes through the property so that each effect gets blackout back, even if an earlier
		// showing turned it off.
		BlackoutEnabled = true;

		if(m_focusEffectController != null)
		{
			// Every showing starts with no effect visible. Callers then activate the effects they
			// need with SetUIForm, SetUIWidget, SetGameObject or SetActive.
			m_focusEffectController.HideAll();
		}

		MetagamePanel gui = EoUIRoot.get<MetagamePanel>();
		// The finger tap hint is hidden only when the metagame panel is both enabled and active.
		if(gui.enabled && gui.isActive())
		{
			gui.HideFingerTapHint();
		}
	}

	protected override void onWindowHide()
	{
		if(m_focusEffectController != null)
		{
			m_focusEffectController.HideAll();
		}
	}

	protected override void onWindowHidden()
	{
		base.onWindowHidden ();

		// The implicit bool check on the Unity object skips the refresh event when the panel is
		// missing or destroyed.
		var metaGamePanel = EoUIRoot.get<MetagamePanel>();
		if(metaGamePanel)
		{
			metaGamePanel.fireEvent(UIForm.Event.updateGUIEvent);
		}
	}

	public void SetActive(FocusEffectType type, bool active)
	{
		if(m_focusEffectController != null)
		{
			m_focusEffectController.SetActive(type, active);
		}
	}

	protected override void onLateUpdate ()
	{
		// Closes the overlay automatically: once the controller reports no active effect, for
		// example after all effects were hidden, the window hides without animation.
		if(!m_focusEffectController.IsAnyEffectActive())
		{
			hide(UIWindow.WindowMode.NotAnimated);
		}
	}

	public FocusEffect SetUIForm(UIForm uiForm, FocusEffectType type)
	{
		return SetUIForm(uiForm, type, Vector3.zero);
	}

	/// <summary>
	/// Returns the effect for the type, or null when the controller has none. Only a non-null
	/// effect is bound to the form at the offset and shown. The overloads without an offset pass
	/// Vector3.zero.
	/// </summary>
	public FocusEffect SetUIForm(UIForm uiForm, FocusEffectType type, Vector3 offset)
	{
		var effect = m_focusEffectController.GetEffect(type);
		if(effect != null)
		{
			effect.SetUIForm(uiForm, offset);
			effect.Show();
		}

		return effect;
	}

	public FocusEffect SetUIWidget(UIWidget uiWidget, FocusEffectType type)
	{
		return SetUIWidget(uiWidget, type, Vector3.zero);
	}

	/// <summary>
	/// Same lookup, bind and show pattern as SetUIForm, with a UIWidget as the target.
	/// </summary>
	public FocusEffect SetUIWidget(UIWidget uiWidget, FocusEffectType type, Vector3 offset)
	{
		var effect = m_focusEffectController.GetEffect(type);
		if(effect != null)
		{
			effect.SetUIWidget(uiWidget, offset);
			effect.Show();
		}
		
		return effect;
	}

	public FocusEffect SetGameObject(GameObject go, FocusEffectType type, System.Func<bool> hideCondition = null)
	{
		return SetGameObject(go, type, Vector3.zero, hideCondition);
	}

	/// <summary>
	/// hideCondition is passed to the effect together with the target and offset, and it may stay
	/// null.
	/// </summary>
	public FocusEffect SetGameObject(GameObject go, FocusEffectType type, Vector3 offset, System.Func<bool> hideCondition = null)
	{
		var effect = m_focusEffectController.GetEffect(type);
		if(effect != null)
		{
			effect.SetGameObject(go, offset, hideCondition);
			effect.Show();
		}

		return effect;
	}

	public void EmulateButtonClick()
	{
		m_focusEffectController.EmulateButtonClick();
	}

	/// <summary>
	/// Returns whatever the controller's EmulateButtonPress reports for the given pressed state.
	/// </summary>
	public bool EmulatePress(bool state)
	{
		return m_focusEffectController.EmulateButtonPress(state);
	}
}
