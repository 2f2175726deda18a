/*
 * Drives one clickable swap arrow, made of an arrow animation, a shadow animation and a collider,
 * through appear, disappear, saturate and push animations. Awake finds the clips by name suffix.
 * Each frame, Update raycasts the mouse against the collider, raises mouse events for listeners,
 * then advances a small state machine. The state becomes Active or Inactive once the arrow and
 * shadow clips stop playing. Appear enables the collider and Disappear and SaturateAndDisappear
 * disable it, so the arrow is clickable only while shown.
 */
using UnityEngine;
using System;

public class SwapArrowWidget : MonoBehaviour
{
    /// <summary>
    /// Appear() moves the state from Inactive to Appear. UpdateState then moves Appear to Active,
    /// and Disappear to Inactive, once both the arrow and shadow animations stop.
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
    /// Push moves the arrow 1.5 local units down over 0.05 seconds.
    /// </summary>
    const float PushDistance = 1.5f;
    const float PushTime = 0.05f;
	
	//The names of animation of arrow and shadow that plays when the arrow or shadow appearing
	const string AppearAnimNameEndsWith = "start";
	
	//The names of animation of arrow and shadow that plays when the arrow or shadow disappearing
	const string DisappearAnimNameEndsWith = "end";
	
	//The names of animation of arrow and shadow that plays when the arrow or shadow disappear and saturating at the same time
	const string SaturateAnimNameEndsWith = "saturate";
	
	//The names of animation of widget that should be played when we clicked the arrow
	const string PushAnimNameEndsWith = "push";
	
    [SerializeField]
    private Animation m_arrow;
    [SerializeField]
    private Animation m_shadow;
    [SerializeField]
    private Collider m_collider;
    
    /// <summary>
    /// Re-read every frame in Update, using the battle camera if there is one and Camera.main
    /// otherwise.
    /// </summary>
    private Camera m_camera;
    private Animation m_animation;
	
	//Start position of arrow of swapping
	private Vector3 m_arrowStartPosition = Vector3.zero;
	
	/// <summary>
	///   <para>Arrow appear status.</para>
	/// </summary>
	private State m_state = State.Inactive;
	
	/// <summary>
	///   <para>Arrow appear status.</para>
	/// </summary>
	private string m_arrowAppear = null;
	
	/// <summary>
	///   <para>Arrow disappear status.</para>
	/// </summary>
	private string m_arrowDisappear = null;
	
	private string m_arrowSaturate = null;
	
	/// <summary>
	///   <para>Shadow appear status.</para>
	/// </summary>
	private string m_shadowAppear = null;
	
	/// <summary>
	///   <para>Shadow disappear status.</para>
	/// </summary>
	private string m_shadowDisappear = null;
	
	/// <summary>
	///   <para>Shadow saturate status.</para>
	/// </summary>
	private string m_shadowSaturate = null;
	/// <summary>
	/// Push clip and default clip of the widget's own Animation. While appearing, the default clip
	/// is replayed whenever that animation goes idle.
	/// </summary>
	private string m_pushWidget = null;
	private string m_idleWidget = null;
	
    /// <summary>
    /// Is the mouse over this button.
    /// </summary>
    public bool IsMouseOver { get; private set; }
    
    public event Action<SwapArrowWidget> MouseUpEvent;
    public event Action<SwapArrowWidget> MouseDownEvent;
    public event Action<SwapArrowWidget> MouseEnterEvent;
    public event Action<SwapArrowWidget> MouseExitEvent;
    
    
	
	
	
    private void Awake()
    {
        m_animation = GetComponent<Animation>();
		
		if (m_animation.clip != null)
		{
			m_idleWidget = m_animation.clip.name;
		}
		
		// Clip names are matched by suffix without regard to case. If several clips share a
		// suffix, the last one enumerated wins. A missing clip leaves its field null, and the
		// matching Play call is then skipped.
		foreach (AnimationState item in m_animation)
		{
			string name = item.name.ToLower();
			
			if (name.EndsWith(PushAnimNameEndsWith))
			{
				m_pushWidget = item.name;
			}
		}
		
		
		// The suffixes are tested in the order start, end, saturate, so each name is assigned to
		// the first one it matches.
		foreach (AnimationState item in m_arrow)
		{
			string name = item.name.ToLower();
			
			if (name.EndsWith(AppearAnimNameEndsWith))
			{
				m_arrowAppear = item.name;
			}
			else if (name.EndsWith(DisappearAnimNameEndsWith))
			{
				m_arrowDisappear = item.name;
			}
			else if (name.EndsWith(SaturateAnimNameEndsWith))
			{
				m_arrowSaturate = item.name;
			}
		}
		
		foreach (AnimationState item in m_shadow)
		{
			string name = item.name.ToLower();
			
			if (name.EndsWith(AppearAnimNameEndsWith))
			{
				m_shadowAppear = item.name;
			}
			else if (name.EndsWith(DisappearAnimNameEndsWith))
			{
				m_shadowDisappear = item.name;
			}
			else if (name.EndsWith(SaturateAnimNameEndsWith))
			{
				m_shadowSaturate = item.name;
			}
		}
		
		m_arrowStartPosition = m_arrow.transform.localPosition;
        // The collider starts disabled, so the arrow cannot be clicked until Appear.
        m_collider.enabled = false;
    }

    private void Update()
    {
        m_camera = CameraController.BattleCamera != null ? CameraController.BattleCamera : Camera.main;

        if (m_camera == null || m_collider == null)
        {
            return;
        }
        
        // Collider.Raycast tests only this widget's own collider, so other geometry in front does
        // not block it. Within one frame mouse-up is raised before mouse-down. Enter fires only on
        // the frame the pointer first hits. Exit fires when the pointer leaves or the collider is
        // disabled.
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
    /// Puts the arrow back at its start position and the widget at its local origin at unit scale,
    /// which undoes any push offset. It then enables clicks and rewinds the default clip to time 0.
    /// </summary>
    public void Appear()
    {
		m_arrow.transform.localPosition = m_arrowStartPosition;
		
		transform.localPosition = Vector3.zero;
		transform.localScale = Vector3.one;
		
		if (m_arrowAppear != null)
		{
			m_arrow.Play(m_arrowAppear);
		}
		
		if (m_shadowAppear != null)
		{
			m_shadow.Play(m_shadowAppear);
		}
		
        m_collider.enabled = true;
        m_state = State.Appear;
		
		if (m_idleWidget != null)
		{
			m_animation[m_idleWidget].normalizedTime = 0.0f;
		}
    }
    
    /// <summary>
    /// Acts only from Appear or Active, so repeated calls do nothing. With instantly, both clips
    /// jump to normalized time 1, their last frame, instead of playing through.
    /// </summary>
    public void Disappear(bool instantly = false)
    {
        if (m_state != State.Appear && m_state != State.Active)
        {
            return;
        }
		
		if (m_arrowDisappear != null)
		{
			m_arrow.Play(m_arrowDisappear);
			
			if (instantly)
			{
				m_arrow[m_arrowDisappear].normalizedTime = 1.0f;
			}
		}
		
		if (m_shadowDisappear != null)
		{
			m_shadow.Play(m_shadowDisappear);
			
			if (instantly)
			{
				m_shadow[m_shadowDisappear].normalizedTime = 1.0f;
			}
		}
		
        m_collider.enabled = false;
        m_state = State.Disappear;
    }
	
	/// <summary>
	/// Works like Disappear but plays the saturate clips, and has no instant option.
	/// </summary>
	public void SaturateAndDisappear()
	{
		if (m_state != State.Appear && m_state != State.Active)
        {
            return;
        }
		
		if (m_arrowSaturate != null)
		{
			m_arrow.Play(m_arrowSaturate);
		}
		
		if (m_shadowSaturate != null)
		{
			m_shadow.Play(m_shadowSaturate);
		}
		
        m_collider.enabled = false;
        m_state = State.Disappear;
	}
	
	/// <summary>
	/// Resetting the position before the tween means repeated pushes always start from the same
	/// place instead of drifting lower.
	/// </summary>
	public void Push()
	{
		m_animation.Play(m_pushWidget);
		
		m_arrow.transform.localPosition = m_arrowStartPosition;
		TgTween.MoveTo(this.m_arrow.transform, m_arrowStartPosition + Vector3.down * PushDistance, PushTime);
	}
	
	/// <summary>
	/// Active and Inactive need no work each frame. While appearing, the default clip restarts
	/// whenever the widget's own animation is idle.
	/// </summary>
	private void UpdateState()
	{
		switch(m_state)
		{
			case State.Inactive:
			case State.Active:
			default:
			{
				break;
			}
			
			case State.Appear:
			{
				if (!m_arrow.isPlaying && !m_shadow.isPlaying)
				{
					m_state = State.Active;
				}
				
				if (m_idleWidget != null && !m_animation.isPlaying)
				{
					m_animation.Play(m_idleWidget);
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
    
    /// <summary>
    /// Casts a ray from the camera through the mouse position, reaching up to 100 units.
    /// </summary>
    private bool Raycast()
    {
        Ray r = m_camera.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        return m_collider.Raycast(r, out hit, RaycastDistance);
    }
}
