/*
 * Draws a focus highlight over one target (a UI form, a UI widget or a world GameObject) and dims
 * the rest of the screen through a blackout material whose centre, length and darkness are set as
 * shader floats. A SetUIForm, SetUIWidget or SetGameObject call picks the target, sizes the click
 * collider and places the effect. LateUpdate then keeps the effect on a moving target and hides it
 * once the target is gone. Button events arrive through OnButtonPress and OnButtonClick or the
 * Emulate methods. They fire the target's own handlers or the onPress and onClick delegates, then
 * hide the effect unless a hide condition keeps it. Every setter and each enable clear both
 * delegates, so callers assign them after Show and after choosing the target.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class FocusEffect : MonoBehaviour
{
	private const float SQUARE_DIAG_MULTIPLIER = 1.41f;

	[SerializeField]
	private GameObject m_effect;
	[SerializeField]
	private BoxCollider m_collider;
	[SerializeField]
	private UITexture m_blackout;
	[SerializeField]
	private bool m_symmetric = true;
	[SerializeField]
	private float m_matLengthX = 1.0f;
	[SerializeField]
	private float m_matLengthY = 1.0f;
	[SerializeField]
	private float m_fadeTime = 0.2f;
	[SerializeField]
	private float m_fadeValue = 0.31764707f;
	/// <summary>
	/// Set once an enable that finds a UIRoot has cached the aspect, scale and renderer data; later
	/// enables skip that work.
	/// </summary>
	private bool m_isInit;
	private UIForm m_focusedForm;
	private UIWidget m_focusedWidget;
	private GameObject m_focusedGameObject;
	private Func<bool> m_hideCondition;
	private Vector3 m_focusOffset = Vector3.zero;
	/// <summary>
	/// Vector3.one * 1000 is a place no target sits at, so the next update always moves the effect
	/// onto a new target.
	/// </summary>
	private Vector3 m_lastFocusedObjectPos = Vector3.one * 1000;

	/// <summary>
	/// Each FocusEffect has a tween id of its own, so a new fade replaces only this instance's
	/// running fade.
	/// </summary>
	private int m_tgTweenId = TgTween.GetRandomId();
	private MeshRenderer[] m_meshRenderers;
	private Vector3 m_focusEffectStartScale = Vector3.zero;
	private float m_materialScaleMultiplier = 1.0f;
	/// <summary>
	/// NaN means no press is held; a real time means a press began then and LateUpdate is still
	/// waiting for the tap delay.
	/// </summary>
	private float m_pressStartTime = float.NaN;
	/// <summary>
	/// These are only defaults; OnEnable replaces both with the UIRoot height and a width derived
	/// from the rounded screen aspect.
	/// </summary>
	private float m_activeHeight = 960.0f;
	private float m_activeWidth = 640.0f;

	public Action onPress;
	public Action onClick;

	public bool ClickEnabled { get; set; }
	public bool ClickColliderOnly { get; set; }
	public Collider Collider { get { return m_collider; } }
	/// <summary>
	/// Reads false when no blackout texture is assigned, and the setter does nothing in that case.
	/// </summary>
	public bool BlackoutEnabled
	{
		get
		{
			return m_blackout && m_blackout.enabled;
		}
		set
		{
			if (m_blackout)
			{
				m_blackout.enabled = value;

				// Coroutines can't start on an inactive GameObject, so the fade widget reset is
				// only scheduled while this object is active.
				if (value && this.gameObject.activeSelf)
				{
					StartCoroutine(ResetFadeWidget());
				}
			}
		}
	}
	private Vector3 FocusEffectScale
	{
		get
		{
			return m_effect.transform.localScale;
		}
		set
		{
			m_effect.transform.localScale = value;
		}
	}

	private IEnumerator ResetFadeWidget()
	{
		// Waits one frame before resetting the shared FadeWidget.
		yield return null;

		EoUIRoot.get<FadeWidget>().Reset();
	}

	private void OnEnable()
	{
		// With no UIRoot the whole enable is skipped, including the fade in and the delegate
		// reset, and initialisation waits for a later enable.
		if (UIRoot.list.Count == 0)
		{
			return;
		}

		if (!m_isInit)
		{
			// Store some data
			UIRoot uiRoot = UIRoot.list[0];
			// Example: a 1080 by 1920 screen gives 1920/1080 = 1.777..., rounded to 1.78; with an
			// active height of 960 the active width becomes 960 / 1.78 ≈ 539.3.
			float screenAspect = (float)Math.Round((float)Screen.height / Screen.width, 2);
			m_activeHeight = uiRoot.activeHeight;
			m_activeWidth = m_activeHeight / screenAspect;
			float effectWidgetHeight = m_effect.GetComponent<UIWidget>().height;
			float effectWidgetWidth = m_effect.GetComponent<UIWidget>().width;
			float effectSize = effectWidgetHeight / m_activeHeight;
			
			// Initialize blackout material
			SetBlackoutParam("_Aspect", screenAspect);
			// Example: a 240-high effect widget on a 960 active height gives effectSize 0.25, so
			// the multiplier is 0.25 * 1.78 * 1.41 ≈ 0.627, which is the symmetric _Length at
			// scale 1.
			m_materialScaleMultiplier = effectSize * screenAspect * SQUARE_DIAG_MULTIPLIER;

			// Initialize scale animation
			m_focusEffectStartScale = m_effect.transform.localScale;

			// Initialize render components
			List<MeshRenderer> meshRenderers = new List<MeshRenderer>();
			MeshRenderer effectRenderer = m_effect.gameObject.GetComponent<MeshRenderer>();
			if (effectRenderer)
			{
				meshRenderers.Add(effectRenderer);
			}
			// The array feeds Show and Hide, which switch every renderer in it on or off.
			meshRenderers.AddRange(m_effect.gameObject.GetComponentsInChildren<MeshRenderer>());

			m_meshRenderers = meshRenderers.ToArray();
			m_isInit = true;
		}

		// The fade target is recomputed on every enable from the shared focusBlackout parameter,
		// replacing the serialized value; a focusBlackout of 0.3 gives a _Dark target of 0.7.
		m_fadeValue = 1.0f - GameParamStorage.uiParam.focusBlackout;
		FadeIn();
		SetScaleToLengthParam(1.0f);

		ClickEnabled = true;
		ClickColliderOnly = true;
		BlackoutEnabled = true;
		// Because this clears onPress and onClick, any delegates set before Show re-enables the
		// component are lost.
		ResetInputDelegates();
	}

	private void FadeIn()
	{
		if (!m_blackout || !m_blackout.enabled)
		{
			return;
		}

		// Starting from the current _Dark value lets a fade in that interrupts a fade out continue
		// from wherever the shader is.
		float startValue = GetBlackoutParam("_Dark");
		TgTween.Custom(m_tgTweenId, m_fadeTime, 0, false, null, null, 
			(float currentTime, float easeTypeCurveValue) =>
			{
				// Blends linearly along the eased curve: going from 1.0 toward 0.68, a curve value
				// of 0.5 gives 0.84.
				float value = startValue + (m_fadeValue - startValue) * easeTypeCurveValue;
				SetBlackoutParam("_Dark", value);
			}, 
			null);
	}

	private void FadeOut(Action onComplete)
	{
		// Without an enabled blackout there is nothing to fade, so the callback runs at once; Hide
		// relies on this to deactivate the object.
		if (!m_blackout || !m_blackout.enabled)
		{
			if (onComplete != null)
			{
				onComplete();
			}
			return;
		}

		float startValue = GetBlackoutParam("_Dark");
		TgTween.Custom(m_tgTweenId, m_fadeTime, 0, false, null, null, 
			(float currentTime, float easeTypeCurveValue) =>
			{
				// Always tweens toward 1, whatever m_fadeValue holds.
				float value = startValue + (1 - startValue) * easeTypeCurveValue;
				SetBlackoutParam("_Dark", value);
			},
			onComplete);
	}

	private void OnDisable()
	{
		// Disabling blocks clicks, and OnEnable turns them back on.
		ClickEnabled = false;
	}

	public void Show()
	{
		// OnEnable runs once the component is both enabled and active, which reruns the fade in
		// and resets the click flags and delegates.
		this.enabled = true;
		this.gameObject.SetActive(true);

		foreach (MeshRenderer meshRenderer in m_meshRenderers)
		{
			meshRenderer.enabled = true;
		}
	}

	public void Hide()
	{
		// The component is disabled first so LateUpdate stops at once, while the GameObject stays
		// active until FadeOut finishes and its callback deactivates it.
		this.enabled = false;

		foreach (MeshRenderer meshRenderer in m_meshRenderers)
		{
			meshRenderer.enabled = false;
		}
		FadeOut(() => { this.gameObject.SetActive(false); });
	}

	/// <summary>
	/// Runs each frame after the regular updates. It hides the effect when the target has been
	/// cleared or destroyed, follows the target, and turns a press held long enough into an onPress
	/// call.
	/// </summary>
	private void LateUpdate()
	{
		// hide if object become empty
		if (m_focusedForm == null && m_focusedWidget == null && m_focusedGameObject == null)
			Hide();

		// update position if anything is focused
		UpdatePosition();

		// Emulate button press onPress
		if (!float.IsNaN(m_pressStartTime) && Time.time - m_pressStartTime > GameParamStorage.uiParam.unitWindowTapDelay)
		{
			// Clearing the start time first makes a held press fire onPress only once.
			m_pressStartTime = float.NaN;
			
			if (onPress != null)
			{
				onPress();

				// With no hide condition the effect hides right after onPress; with one, it stays
				// until the condition returns true.
				if (m_hideCondition == null || m_hideCondition())
				{
					SetGameObject(null);
					Hide();
				}
			}
		}
		else if (onClick != null && m_hideCondition != null && m_hideCondition())
		{
			// While an onClick is pending, a hide condition that turns true on its own clears
			// every target and hides the effect without any click.
			SetUIForm(null);
			SetUIWidget(null);
			SetGameObject(null);
			Hide();
		}
	}

	public void SetUIForm(UIForm uiForm)
	{
		SetUIForm(uiForm, Vector3.zero);
	}

	public void SetUIForm(UIForm uiForm, Vector3 offset)
	{
		m_focusedForm = uiForm;
		m_focusedWidget = null;
		m_focusedGameObject = null;
		m_focusOffset = offset;
		m_hideCondition = null;
		m_lastFocusedObjectPos = Vector3.one * 1000;
		ResetInputDelegates();

		if (m_focusedForm == null)
			return;

		UpdatePosition();

		// change size if needed
		BoxCollider bc = uiForm.gameObject.GetComponent<BoxCollider>();
		// Pads the footprint by 5 units per axis, so a 200 by 80 BoxCollider gives a 205 by 85
		// click area; without a collider the form's bounds are used instead.
		Vector3 size = bc != null ? bc.size + new Vector3(5f, 5f, 0f) : uiForm.getBounds().size + new Vector3(5f, 5f, 0f);
		SetColiderSize(size.x, size.y);
	}

	public void SetUIWidget(UIWidget uiWidget)
	{
		SetUIWidget(uiWidget, Vector3.zero);
	}

	public void SetUIWidget(UIWidget uiWidget, Vector3 offset)
	{
		m_focusedForm = null;
		m_focusedWidget = uiWidget;
		m_focusedGameObject = null;
		m_focusOffset = offset;
		m_hideCondition = null;
		m_lastFocusedObjectPos = Vector3.one * 1000;
		ResetInputDelegates();

		if (m_focusedWidget == null)
			return;

		UpdatePosition();

		// change size if needed
		Vector3 size = uiWidget.localSize;
		// The widget's local size is used without the padding the form case adds.
		SetColiderSize(size.x, size.y);
	}

	public void SetGameObject(GameObject go, Func<bool> hideCondition = null)
	{
		SetGameObject(go, Vector3.zero, hideCondition);
	}

	public void SetGameObject(GameObject go, Vector3 offset, Func<bool> hideCondition = null)
	{
		m_focusedGameObject = go;
		m_focusedForm = null;
		m_focusedWidget = null;
		m_focusOffset = offset;
		m_lastFocusedObjectPos = Vector3.one * 1000;
		ResetInputDelegates();

		if (m_focusedGameObject == null)
			return;

		// Only this setter keeps a hide condition; the form and widget setters clear it.
		m_hideCondition = hideCondition;
		// The world point is projected through the main camera into UI units and applied as a
		// local position, whereas forms and widgets are placed in world space.
		Vector3 pos = WorldToScreenPoint(go.transform.position + offset);
		SetPosition(pos, Space.Self);
		// The click area is 100 units per axis times the effect's current scale, for example 150
		// by 150 at scale 1.5.
		SetColiderSize(100f * m_effect.transform.localScale.x, 100f * m_effect.transform.localScale.y);
    }

	public void SetScale(float scale)
	{
		// The collider footprint is read with the old effect scale, before FocusEffectScale
		// changes, so the collider keeps that footprint.
		float x = m_collider.size.x * FocusEffectScale.x;
		float y = m_collider.size.y * FocusEffectScale.y;

		FocusEffectScale = m_focusEffectStartScale * scale;
		SetColiderSize(x, y);

		if (m_blackout)
		{
			// Sets enabled directly rather than through BlackoutEnabled, so no fade widget reset
			// is scheduled.
			m_blackout.enabled = false;
			SetScaleToLengthParam(scale);
			m_blackout.enabled = true;
		}
	}

	private void SetPosition(Vector3 position, Space space = Space.World)
	{
		// The effect's local z is saved and restored so positioning moves it only in x and y.
		float z = m_effect.transform.localPosition.z;
		if (space == Space.World)
		{
			m_effect.transform.position = position;
		}
		else
		{
			m_effect.transform.localPosition = position;
		}

		position = m_effect.transform.localPosition;
		position.z = z;
		m_effect.transform.localPosition = position;

		// The UI camera's screen point divided by the screen size gives 0 to 1 coordinates for the
		// shader's centre; the middle of the screen sends 0.5 to both _CentX and _CentZ.
		Vector3 uvPos = EoUIRoot.uiCamera.WorldToScreenPoint(m_effect.transform.position);
		uvPos.x = uvPos.x / Screen.width;
		uvPos.y = uvPos.y / Screen.height;

		SetBlackoutParam("_CentX", uvPos.x);
		SetBlackoutParam("_CentZ", uvPos.y);
	}

	private void SetColiderSize(float width, float height)
	{
		Vector3 size = m_collider.size;
		// Dividing by the collider's own scale turns the wanted size into local units, so 205 wide
		// at x scale 2 stores 102.5.
		size.x = width / m_collider.transform.localScale.x;
		size.y = height / m_collider.transform.localScale.y;
		m_collider.size = size;
	}

	private void UpdatePosition()
	{
		if (m_focusedForm != null || m_focusedWidget != null)
		{
			// A form wins over a widget if both are set, though the setters keep only one.
			Transform widget = m_focusedForm != null ? m_focusedForm.transform : m_focusedWidget.transform;
			Vector3 oldPos = widget.localPosition;

			// The transform is shifted by the collider centre and the offset, read in world space,
			// then restored, so the target itself stays where it was.
			BoxCollider collider = widget.GetComponent<BoxCollider>();
			if (collider != null)
			{
				widget.localPosition += collider.center;
			}

			widget.localPosition += m_focusOffset;
			Vector3 pos = widget.position;
			widget.localPosition = oldPos;

			// Skipping unchanged positions avoids rewriting the shader centre every frame.
			if (m_lastFocusedObjectPos == pos)
				return;

			SetPosition(pos, Space.World);
			m_lastFocusedObjectPos = pos;
		}
		else if (m_focusedGameObject != null)
		{
			Vector3 worldPos = m_focusedGameObject.transform.position;
			// The check uses the object's own world position without the offset, so the projected
			// point is recomputed only when the object moves.
			if (m_lastFocusedObjectPos == worldPos)
				return;

			Vector3 pos = WorldToScreenPoint(m_focusedGameObject.transform.position + m_focusOffset);
			SetPosition(pos, Space.Self);
			m_lastFocusedObjectPos = worldPos;
		}
	}

	private void SetScaleToLengthParam(float scale)
	{
		if (m_symmetric)
		{
			SetBlackoutParam("_Length", m_materialScaleMultiplier * scale);
		}
		else
		{
			// Lengths are normalised against a 640 by 960 layout: with an active width of 539.3,
			// m_matLengthX 1 and scale 1, _LengthX is about 1.19.
			SetBlackoutParam("_LengthX", m_matLengthX * scale * 640 / m_activeWidth);
			SetBlackoutParam("_LengthY", m_matLengthY * scale * 960 / m_activeHeight);
		}
	}

	private float GetBlackoutParam(string name)
	{
		UIDrawCall drawCall = null;
		// The panel's draw call holds the material that is actually rendered, so reads and writes
		// go there when it exists and fall back to the widget's material before the panel has
		// built one.
		if (m_blackout.panel != null)
		{
			drawCall = m_blackout.panel.FindDrawCall(m_blackout);
		}

		return drawCall != null
			? drawCall.dynamicMaterial.GetFloat(name)
			: m_blackout.material.GetFloat(name);
	}

	private void SetBlackoutParam(string name, float value)
	{
		if (!m_blackout)
		{
			return;
		}

		UIDrawCall drawCall = null;
		if (m_blackout.panel != null)
		{
			drawCall = m_blackout.panel.FindDrawCall(m_blackout);
		}

		if (drawCall != null)
		{
			drawCall.dynamicMaterial.SetFloat(name, value);
		}
		else
		{
			m_blackout.material.SetFloat(name, value);
		}
	}

	public void EmulateClick()
	{
		// Bot runs click the effects named Finger_Tap or Finger_LongTap without checking the
		// pointer.
		if (Testing.BotControl.BotEnabled && (this.name.Equals("Finger_Tap") || this.name.Equals("Finger_LongTap")))
		{
			OnButtonClick(m_collider.gameObject);
		}
		else if (m_focusedWidget != null || (m_focusedForm != null && !ClickColliderOnly))
		{
			// Widgets, and forms when clicks aren't limited to the collider, are clicked without a
			// pointer test.
			OnButtonClick(m_collider.gameObject);
		}
		else
		{
			// Otherwise the click counts only if a ray from the mouse through the UI camera hits
			// this collider within 100 units.
			Ray ray = EoUIRoot.uiCamera.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit;
			if (m_collider.Raycast(ray, out hit, 100f))
			{
				OnButtonClick(m_collider.gameObject);
			}
		}
	}

	public bool EmulatePress(bool state)
	{
		if (m_focusedWidget != null)
		{
			OnButtonPress(m_collider.gameObject, state);
			// Returns true when the press reached this effect; FocusEffectController ORs these
			// results across its active effects.
			return true;
		}
		else
		{
			Ray ray = EoUIRoot.uiCamera.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit;
			if (m_collider.Raycast(ray, out hit, 100f))
			{
				OnButtonPress(m_collider.gameObject, state);
				return true;
			}
			return false;
		}
	}

	public void OnButtonPress(GameObject go, bool state)
	{
		// Presses on other objects are ignored, whatever ClickColliderOnly says.
		if (go != m_collider.gameObject)
			return;

		// A press stores the time for LateUpdate to compare with the tap delay, and a release
		// clears it, so a short tap never fires onPress.
		m_pressStartTime = state ? Time.time : float.NaN;
	}

	public void OnButtonClick(GameObject go)
	{
		// With ClickColliderOnly off, a click on any object is accepted.
		if (go != m_collider.gameObject && ClickColliderOnly)
			return;

		if (!ClickEnabled)
			return;

		if (m_focusedForm != null)
		{
			UIFormEventListener linkedEventListener = m_focusedForm.GetComponent<UIFormEventListener>();
			if (linkedEventListener == null)
			{
				// Try to find a child widget with an event listener attached to it.
				linkedEventListener = m_focusedForm.GetComponentInChildren<UIFormEventListener>();
			}

			if (linkedEventListener != null)
			{
				// onClick takes priority; a listener with only onPress gets a press followed by a
				// release.
				if (linkedEventListener.onClick != null)
				{
					linkedEventListener.onClick(m_focusedForm.gameObject);
				}
				else if (linkedEventListener.onPress != null)
				{
					// Runner button does not provide onClick message. It can be activated with a press-release sequence.
					linkedEventListener.onPress(m_focusedForm.gameObject, true);
					linkedEventListener.onPress(m_focusedForm.gameObject, false);
				}
			}

			// The old button type does not use eo ui manager control ui system.
			if (m_focusedForm is UIButton_new)
			{
				m_focusedForm.SendMessage("OnPress", true);
				m_focusedForm.SendMessage("OnPress", false);
			}
			// The fusion root slot does broadcast OnClick message via a press-release sequence contrary to the rule of using onClick callback.
			else if (m_focusedForm is FusionCreatureSlot)
			{
				m_focusedForm.SendMessage("OnClick");
			}
            else if (m_focusedForm is UICheckbox)
            {
                m_focusedForm.SendMessage("OnPress", true);
                m_focusedForm.SendMessage("OnPress", false);
            }
			
			// SetUIForm clears m_hideCondition and the other setters clear the form, so the
			// condition is null here and a form target is always hidden after a click.
			if (m_hideCondition == null || m_hideCondition())
			{
				SetUIForm(null);
				Hide();
			}
		}
		else if (m_focusedWidget != null || m_focusedGameObject != null)
		{
			if (onClick != null)
			{
				onClick();

				if (m_hideCondition == null || m_hideCondition())
				{
					SetUIWidget(null);
					SetGameObject(null);
					Hide();
				}
			}
			else if (onPress == null)
			{
				// With neither delegate set, a click simply dismisses the effect; with only
				// onPress set, the click does nothing and the held press decides.
				SetUIWidget(null);
				SetGameObject(null);
				Hide();
			}
		}
	}

	private Vector3 WorldToScreenPoint(Vector3 worldPoint)
	{
		// Moves the origin to the screen centre and rescales pixels to UI units. Example on a 1080
		// by 1920 screen with active height 960: the viewport width is 1080/1920 * 960 = 540, and
		// pixel (1080, 1920) becomes (540, 960) after centring and (270, 480) in UI units.
		Vector3 pos = Camera.main.WorldToScreenPoint(worldPoint);
		pos.x = pos.x - (Screen.width / 2f);
		pos.y = pos.y - (Screen.height / 2f);
		float viewportHeight = UIRoot.list[0].activeHeight;
		float viewportWidth = (Screen.width / (float)Screen.height) * viewportHeight;
		pos.x = pos.x * (viewportWidth / Screen.width);
		pos.y = pos.y * (viewportHeight / Screen.height);
		return pos;
	}

	private void ResetInputDelegates()
	{
		// Every target setter and each enable call this, so onClick and onPress must be assigned
		// after the target is chosen.
		onClick = null;
		onPress = null;
		m_pressStartTime = float.NaN;
	}
}
