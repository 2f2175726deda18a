/*
 * Second swap-arrow widget, used by the panel: it appears and disappears through clips on its own
 * Animation and highlights by playing an activate clip on the arrow. Update raycasts the mouse
 * against the collider and raises mouse events, except while the global UI receiver reports a
 * press. It then advances Inactive, Appear, Active and Disappear. A highlight requested in Appear
 * plays only after appearing ends and a configured delay passes. Disappear waits longer when the
 * arrow was pushed recently, so the push can be seen before it hides.
 */
using UnityEngine;
using System.Collections;
using System;

public class SwapArrowWidget2 : MonoBehaviour
{
	/// <summary>
	/// Appear() moves the state from Inactive to Appear. UpdateState moves Appear to Active, and
	/// Disappear to Inactive, once the arrow and shadow animations stop.
	/// </summary>
	private enum State
	{
		Inactive,
		Appear,
		Active,		// Highlight
		Disappear
	}
	const float RaycastDistance = 100.0f;
	
	/// <summary>
	/// The leading underscore keeps the suffixes apart: "x_disappear" ends in "sappear", not
	/// "_appear", and "x_deactivate" does not end in "_activate".
	/// </summary>
	const string AppearAnimNameEndsWith = "_appear";
	const string DisappearAnimNameEndsWith = "_disappear";
	
	const string ActivateAnimNameEndsWith = "_activate";
	const string DeactivateAnimNameEndsWith = "_deactivate";
	
	[SerializeField]
	private Animation m_arrow;
	[SerializeField]
	private Animation m_shadow;
	[SerializeField]
	private Collider m_collider;
	
	private Camera m_camera;
	private Animation m_animation;
	/// <summary>
	/// Child renderers captured once in Awake; SetRendererEnabled affects only these.
	/// </summary>
	private Renderer[] m_renderers;
	
	//Start position of arrow of swapping
	private Vector3 m_arrowStartPosition = Vector3.zero;
	
	/// <summary>
	///   <para>Arrow appear status.</para>
	/// </summary>
	private State m_state = State.Inactive;
	/// <summary>
	/// Time.time of the last Push; Disappear uses it to hold back the hide clip.
	/// </summary>
	private float m_lastPushTime = 0;
	
	/// <summary>
	///   <para>Arrow appear status.</para>
	/// </summary>
	private string m_appearWidget = null;
	private string m_disappearWidget = null;
	
	private string m_arrowActivate = null;
	private string m_arrowDeactivate = null;
		
	/// <summary>
	/// m_highlight is the request made by Appear. When appearing ends it becomes m_highlightTime,
	/// the moment to play the activate clip. NaN means no highlight is pending.
	/// </summary>
	private bool m_highlight = false;
	private float m_highlightTime = float.NaN;
	
	
	/// <summary>
	///   <para>Is the mouse over this button.</para>
	/// </summary>
	public bool IsMouseOver { get; private set; }
    /// <summary>
    /// Reads and writes the collider's enabled flag, which gates every mouse event in Update.
    /// </summary>
    public bool ClickEnabled
    {
        get
        {
            return m_collider.enabled;
        }

        set
        {
            m_collider.enabled = value;
        }
    }
	
	public event Action<SwapArrowWidget2> MouseUpEvent;
	public event Action<SwapArrowWidget2> MouseDownEvent;
	public event Action<SwapArrowWidget2> MouseEnterEvent;
	public event Action<SwapArrowWidget2> MouseExitEvent;
	
	
	
	
	private void Awake()
	{
		m_animation = GetComponent<Animation>();
		m_renderers = GetComponentsInChildren<Renderer>();
		
		// Appear and disappear clips come from the widget's own Animation, activate and deactivate
		// clips from the arrow's. Suffixes are matched without regard to case, and the last match
		// wins.
		foreach (AnimationState item in m_animation)
		{
			string name = item.name.ToLower();
			
			if (name.EndsWith(AppearAnimNameEndsWith))
			{
				m_appearWidget = item.name;
			}
			else if (name.EndsWith(DisappearAnimNameEndsWith))
			{
				m_disappearWidget = item.name;
			}
		}
		
		
		foreach (AnimationState item in m_arrow)
		{
			string name = item.name.ToLower();
			
			if (name.EndsWith(ActivateAnimNameEndsWith))
			{
				m_arrowActivate = item.name;
			}
			else if (name.EndsWith(DeactivateAnimNameEndsWith))
			{
				m_arrowDeactivate = item.name;
			}
		}
		
		m_arrowStartPosition = m_arrow.transform.localPosition;
		m_collider.enabled = false;
        // ClickEnabled simply sets the collider, so clicks stay off until Appear.
        ClickEnabled = false;
	}
	
	private void Update()
	{
		m_camera = CameraController.BattleCamera != null ? CameraController.BattleCamera : Camera.main;
		
		if (m_camera == null || m_collider == null)
		{
			return;
		}

        // While the UI receiver reports a press, the whole frame is skipped, UpdateState included.
        // State changes and pending highlights wait until the press ends.
        if (UIGlobalEventReceiver.isPressed)
        {
            return;
        }
		
		// Collider.Raycast tests only this collider. Mouse-up is raised before mouse-down within a
		// frame, and enter and exit fire only when the hover state changes.
		if (m_collider.enabled && Raycast())
		{
			if (MouseUpEvent != null && Input.GetMouseButtonUp(0))
			{
				MouseUpEvent(this);
			}
			
			if (MouseDownEvent != null && Input.GetMouseButtonDown(0))
			{
				MouseDownEvent(this);
			}
			
			if (MouseEnterEvent != null && !IsMouseOver)
			{
				MouseEnterEvent(this);
			}
			
			IsMouseOver = true;
		}
		else
		{
			if (MouseExitEvent != null && IsMouseOver)
			{
				MouseExitEvent(this);
			}
			
			IsMouseOver = false;
		}
        
		UpdateState();
	}
	
	/// <summary>
	/// Rewinds the appear clip to its start, enables clicks, and records whether to highlight once
	/// appearing finishes.
	/// </summary>
	public void Appear(bool highlight)
	{	
		m_arrow.transform.localPosition = m_arrowStartPosition;
		
		if (m_appearWidget != null)
		{
			m_animation.Play(m_appearWidget);
			m_animation[m_appearWidget].normalizedTime = 0.0f;
		}
		
		m_highlight = highlight;
		
		m_collider.enabled = true;
		m_state = State.Appear;
	}
	
	/// <summary>
	/// The deactivate clip and the highlight reset happen even when the arrow is already hidden.
	/// The collider and state change at once, but the disappear clip starts later. The wait is
	/// ArrowHideDelay, or the rest of the ArrowHideDelayAfterPush window if the arrow was pushed
	/// recently. Example: a 0.5 s window and a push 0.2 s ago give 0.3 s.
	/// </summary>
	public void Disappear(bool instantly = false)
	{	
		Deactivate();
		
		m_highlight = false;
		m_highlightTime = float.NaN;
		
		if (m_state != State.Appear && m_state != State.Active)
		{
			return;
		}
		
		float delay = BattleSettings.Swap.ArrowHideDelay;
		
		if (Time.time - m_lastPushTime < BattleSettings.Swap.ArrowHideDelayAfterPush)
		{
			delay = m_lastPushTime - Time.time + BattleSettings.Swap.ArrowHideDelayAfterPush;
		}
		
		StartCoroutine(Delay(delay, () =>
		{
			if (m_disappearWidget != null)
			{
				m_animation.Play(m_disappearWidget);
				m_animation[m_disappearWidget].normalizedTime = 0.0f;
			}
		}));
		
		m_collider.enabled = false;
		m_state = State.Disappear;
	}
	
	/// <summary>
	/// Plays only in the Active state. UpdateState calls it once the scheduled highlight time
	/// passes.
	/// </summary>
	public void Activate()
	{	
		if (m_state != State.Active)
		{
			return;
		}
		
		if (m_arrowActivate != null)
		{
			m_arrow.Play(m_arrowActivate);
			m_arrow[m_arrowActivate].normalizedTime = 0.0f;
		}
	}
	
	public void Deactivate()
	{	
		if (m_arrowDeactivate != null)
		{
			m_arrow.Play(m_arrowDeactivate); 
			m_arrow[m_arrowDeactivate].normalizedTime = 0.0f;
		}
	}
	
	/// <summary>
	/// The downward tween runs only while the arena is in its Run state, but the push time is
	/// recorded either way.
	/// </summary>
	public void Push()
	{
		m_arrow.transform.localPosition = m_arrowStartPosition;
		
		if (Battle.arenaMain != null && Battle.arenaMain.ArenaState == ArenaMain.StateType.Run)
		{
			TgTween.MoveTo(this.m_arrow.transform, m_arrowStartPosition + Vector3.down * BattleSettings.Swap.ArrowPushDistance, BattleSettings.Swap.ArrowPushTime);
		}
		
		m_lastPushTime = Time.time;
	}
	
	public void SetRendererEnabled(bool enabled)
	{
		for (int i = 0; i < m_renderers.Length; ++i)
		{
			m_renderers[i].enabled = enabled;
		}
	}
	
    /// <summary>
    /// Raises mouse-down then mouse-up directly, whatever the collider state. A listener that pairs
    /// the two, as the panel does, sees a full click on this widget.
    /// </summary>
    public void EmulateClick()
    {
        if (MouseDownEvent != null)
            MouseDownEvent(this);
        if (MouseUpEvent != null)
            MouseUpEvent(this);
    }
	
	private void UpdateState()
	{
		switch(m_state)
		{
			case State.Inactive:
			{
				return;
			}
				
			case State.Active:
			{
				if (!float.IsNaN(m_highlightTime) && Time.time > m_highlightTime)
				{
					Activate();
					m_highlightTime = float.NaN;
				}
				
				break;
			}
			
			// The arrow and shadow animations, not the widget's own appear clip, decide when
			// appearing ends. A pending highlight is then scheduled ArrowHighlightDelay seconds
			// ahead.
			case State.Appear:
			{
				if (!m_arrow.isPlaying && !m_shadow.isPlaying)
				{
					if (m_highlight)
					{
						m_highlightTime = Time.time + BattleSettings.Swap.ArrowHighlightDelay;
						m_highlight = false;
					}
					
					m_state = State.Active;
				}
				
				break;
			}
				
			case State.Disappear:
			{
				if (!m_arrow.isPlaying && !m_shadow.isPlaying)
				{
					m_state = State.Inactive;
				}
				
				break;
			}
		}
	}
	
	private bool Raycast()
	{
		Ray r = m_camera.ScreenPointToRay(Input.mousePosition);
		RaycastHit hit;
		return m_collider.Raycast(r, out hit, RaycastDistance);
	}
	
	/// <summary>
	/// A delay of zero or less runs the action without yielding, so it runs inside the
	/// StartCoroutine call.
	/// </summary>
	private IEnumerator Delay(float delay, Action action)
	{
		if (delay > 0.0f)
		{
			yield return new WaitForSeconds(delay);
		}
		
		if (action != null)
		{
			action();
		}
	}
}
