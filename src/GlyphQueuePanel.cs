/*
 * Drives a row of glyph queue slots. Index-checked wrappers pass race and state changes on to
 * single slots, and a flip-over effect plays when a slot first becomes Used. The panel also runs
 * three kinds of feedback. A change animation shows or hides the per-slot transition objects. A
 * flash panel is placed on a slot and given a material by its race. A race-specific effect object
 * moves from a slot toward a world position over m_effectDuration seconds, and onUpdate advances
 * it each frame. onAwake gives every slot its sprite lookups and shared settings, and onEnable
 * hides all effect objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Veltelix.BattleLogic;
using UnityEngine;

public class GlyphQueuePanel : UIForm
{
	[SerializeField] private string m_vitalSprite; 
	[SerializeField] private string m_vitalInactiveSprite; 
	[SerializeField] private string m_kinetSprite; 
	[SerializeField] private string m_kinetInactiveSprite; 
	[SerializeField] private string m_chaotSprite; 
	[SerializeField] private string m_chaotInactiveSprite; 

	[SerializeField] private GameObject m_vitalEffect; 
	[SerializeField] private GameObject m_kinetEffect; 
	[SerializeField] private GameObject m_chaotEffect; 
	[SerializeField] private bool m_controlledByAnimations;
	[SerializeField] private GlyphQueueSlotFlipOverEffect m_flipOverEffect;
	
	/// <summary>
	/// The order of this list sets the index that every public method takes; an out-of-range index
	/// or a null entry makes the method do nothing.
	/// </summary>
	[SerializeField] private List<GlyphQueueSlot> m_slots = new List<GlyphQueueSlot>();
	[SerializeField] private float m_effectDuration = 0.8f;

	[SerializeField] private List<GameObject> m_transitionEffects;
	[SerializeField] private float m_transitionDelay = 1.1f;	

	[SerializeField] private GameObject m_glyphFlashPanel;
	[SerializeField] private ParticleSystem m_glyphFlash;
	[SerializeField] private Material m_glyphFlashVital;
	[SerializeField] private Material m_glyphFlashChaot;
	[SerializeField] private Material m_glyphFlashKinet;

	/// <summary>
	/// Counts down from m_effectDuration. While it is positive, onUpdate moves m_effectObject; when
	/// it drops to zero or below, the object is hidden.
	/// </summary>
	private float m_effectTimeLeft;
	private GameObject m_effectObject;
	private Vector3 m_effectStartPos = Vector3.zero;
	private Vector3 m_effectEndWorldPos = Vector3.zero;
	
	public static readonly Event EVT_GLYPH_SPAWN = Event.get("EVT_GLYPH_SPAWN");	
	public static readonly Event EVT_GLYPH_SKIP = Event.get("EVT_GLYPH_SKIP");	
	
	/// <summary>
	/// Registered in onInitEvents and fired by PlayChangeEffect, either at once or after
	/// m_transitionDelay.
	/// </summary>
	private static readonly Event EVT_GLYPH_CHANGE = Event.get("GLYPH_CHANGE");

	public ReadOnlyCollection<GlyphQueueSlot> Slots  {
		get { return m_slots.AsReadOnly(); }
	}
	
	// --------------------------------------------------------------------------------------------
	public void Reset()
		{
			foreach ( GlyphQueueSlot slot in m_slots )
				slot.SetState(GlyphQueueSlot.State.None, true, false);
		} // reset
	
	public void SetRace( int index, UnitRace race, bool delayed )
		{
			if ( index < 0 || index >= m_slots.Count || m_slots[index] == null )
				return;
			
			m_slots[index].SetRace(race, delayed);
		} // SetRace
		
	public void SetState( int index, GlyphQueueSlot.State state, bool delayed  )
		{
			if ( index < 0 || index >= m_slots.Count || m_slots[index] == null )
				return;

				// The old state is read first, so the flip-over effect plays only when a slot
				// changes into Used, not when Used is set again.
				var prevState = m_slots[index].state;
				m_slots[index].SetState(state, false, delayed);
				if (prevState != GlyphQueueSlot.State.Used && state == GlyphQueueSlot.State.Used)
						m_flipOverEffect.play(m_slots[index]);
		} // SetState
		
	public GlyphQueueSlot.State GetState( int index )
		{
			if ( index < 0 || index >= m_slots.Count || m_slots[index] == null )
				return GlyphQueueSlot.State.None;
			
			return m_slots[index].state;
		} // GetState

	IEnumerator PlayChangeEffectCoroutine()
		{
			yield return new WaitForSeconds(m_transitionDelay);
			playAnimation(EVT_GLYPH_CHANGE, true, true);
		} // PlayChangeEffectCoroutine

	public void PlayChangeEffect( int index, bool delayed )
		{
		if ( index < 0 || index >= m_slots.Count || m_slots[index] == null )
				return;
		
			// Pads the effect list with nulls so that every slot index can be used below without
			// going out of range.
			while ( m_transitionEffects.Count < m_slots.Count )
				m_transitionEffects.Add(null);
			
			// Holds the lowest slot at or after index whose state is None. It is updated before
			// the check, so a None slot hides its own effect. Example: with 4 slots, index 1 and
			// slot 3 None, the effects of slots 1 and 2 are shown, and those of slots 0 and 3 are
			// hidden.
			int firstInactive = int.MaxValue;
			for ( int i = 0; i < m_slots.Count; i++ )
				{
					if ( i < index )
						{
							if ( m_transitionEffects[i] != null )
								m_transitionEffects[i].gameObject.SetActive( false );
						} // past
					else 
						{
							if ( m_slots[i].state == GlyphQueueSlot.State.None )
								firstInactive = Mathf.Min( firstInactive, i )
;
							if ( m_transitionEffects[i] != null )
								m_transitionEffects[i].gameObject.SetActive( i < firstInactive );
							
						} // future
				} // for i
			
			
			// With delayed set, the animation waits m_transitionDelay, the same delay the slots
			// get in onAwake.
			if ( delayed )
			StartCoroutine( PlayChangeEffectCoroutine() );
		else
			playAnimation( EVT_GLYPH_CHANGE, true, true );
		} // PlayChangeEffect
	
	IEnumerator PlayFlashEffectCoroutine(bool delayed)
	{
		// The panel is switched off and then on again. With delayed set, it comes back only after
		// m_transitionDelay.
		m_glyphFlashPanel.SetActive(false);
		if (delayed)
			yield return new WaitForSeconds(m_transitionDelay);
		m_glyphFlashPanel.SetActive(true);
	}
	
	
	public void PlayFlashEffect( int index, bool delayed )
		{
		if ( index < 0 || index >= m_slots.Count || m_slots[index] == null )
				return;
		
			m_glyphFlashPanel.transform.position = m_slots[index].transform.position;
			// A race other than these three keeps whatever material was set last.
			switch (m_slots[index].race)
			{
				case UnitRace.Vital:
					m_glyphFlash.renderer.sharedMaterial = m_glyphFlashVital;
				break;
				case UnitRace.Kinet:
					m_glyphFlash.renderer.sharedMaterial = m_glyphFlashKinet;
				break;
				case UnitRace.Chaot:
					m_glyphFlash.renderer.sharedMaterial = m_glyphFlashChaot;
				break;
			}
			StartCoroutine( PlayFlashEffectCoroutine(delayed) );
		} // PlayFlashEffect
	
	public void ShowEffect(UnitRace race, int index, Vector3 worldPos)
		{
		if ( index < 0 || index >= m_slots.Count || m_slots[index] == null )
				return;
		
			m_effectEndWorldPos = worldPos;
			m_effectTimeLeft = m_effectDuration;
			// The start point is 10 local units behind the slot, converted to world space. It is
			// fixed when this runs, while the end point is worked out again every frame.
			m_effectStartPos = m_slots[index].transform.TransformPoint(10.0f * Vector3.back);
	
			m_effectObject = GetEffect(race);
			m_effectObject.SetActive(true);
		} // ShowEffect
	
	protected override void onUpdate()
		{
			if (m_effectTimeLeft > 0.0f)
				{
					m_effectTimeLeft -= Time.deltaTime;
					if (m_effectTimeLeft <= 0.0f)
				m_effectObject.SetActive(false);
			else
				{
					// Each frame the target is projected to a main-camera screen point. Its z is
					// replaced with -1, and the UI camera turns the result into a position in UI
					// space, so the effect follows the target if the main camera moves.
					if ( Camera.main != null && EoUIRoot.uiCamera != null && m_effectObject != null )
						{
							var mainPos = Camera.main.WorldToScreenPoint(m_effectEndWorldPos);
							var uiPos = EoUIRoot.uiCamera.ScreenToWorldPoint(Vector3.Scale(mainPos, Vector3.right + Vector3.up) + Vector3.back);

							// delta goes from 0 to 1 over the duration, and sin(delta·π/2) eases
							// the motion out. Halfway through (delta 0.5), the object has covered
							// about 71% of the distance.
							var delta = (m_effectDuration - m_effectTimeLeft) / m_effectDuration;
							m_effectObject.transform.position = m_effectStartPos + (uiPos - m_effectStartPos) * Mathf.Sin(delta * Mathf.PI / 2);
						} // if
				} // else
				} // if
	} // onUpdate
	
	protected override void onEnable()
		{
			m_vitalEffect.SetActive(false);	
			m_kinetEffect.SetActive(false);	
			m_chaotEffect.SetActive(false);	
			m_glyphFlashPanel.SetActive(false);
		} // onEnable
	
	private GameObject GetEffect(UnitRace race)
		{
			switch (race)
				{
				case UnitRace.Vital: return m_vitalEffect;
				case UnitRace.Kinet: return m_kinetEffect;
				case UnitRace.Chaot: return m_chaotEffect;
				default: return null;
			} // switch
	} // GetEffect
	
	
	/// <summary>
	/// Each slot gets the panel-wide animation flag, lookups from race to sprite name (an empty
	/// string for any other race) and the transition delay.
	/// </summary>
	protected override void onAwake()
		{
			foreach ( GlyphQueueSlot slot in m_slots )
				{
					slot.controlledByAnimations = m_controlledByAnimations;
					slot.getActiveIcon = race => { switch ( race ) { case UnitRace.Vital : return m_vitalSprite; case UnitRace.Kinet : return m_kinetSprite; case UnitRace.Chaot : return m_chaotSprite; } return string.Empty; };
					slot.getInactiveIcon = race => { switch ( race ) { case UnitRace.Vital : return m_vitalInactiveSprite; case UnitRace.Kinet : return m_kinetInactiveSprite; case UnitRace.Chaot : return m_chaotInactiveSprite; } return string.Empty; };
					slot.transitionDelay = m_transitionDelay;
				} // foreach
		} // onAwake
	
	/// <summary>
	/// Registers the change event that PlayChangeEffect and its coroutine play.
	/// </summary>
	protected override void onInitEvents()
		{
			registerEvent(EVT_GLYPH_CHANGE);
		} // onInitEvents
} // GlyphQueuePanel
