/*
 * Implements IGlyphView for a single logic glyph by driving a GlyphBehaviour spawned on its cell.
 * CreateEffect instantiates a prefab chosen by the glyph's type and race, rotated for the cell's
 * side, and most other calls are forwarded to that behaviour only when it exists. Charge effects
 * for the Agressor side appear in the ability panel UI instead of next to the glyph. Dispose
 * passes the behaviour to delayed destruction and drops both references.
 */
using Veltelix.BattleLogic;
using UnityEngine;

namespace Veltelix.Battle
{
	public class GlyphView : IGlyphView
	{
		private GlyphBehaviour	m_behaviour;
		private IGlyph			m_glyph;

		public GlyphView( IGlyph glyph )
		{
			m_glyph = glyph;
		}

		public void CreateEffect( ICell cell )
		{
			GlyphBehaviour prefab = GetEffectPrefab();
			
			// Only one behaviour is allowed per view; a second call logs an error and keeps the
			// first one.
			if( m_behaviour != null )
			{
				Debug.LogError( "Glyph effect already exist" );
				return;
			}

			// Cells that are not on the Agressor side get a 180 degree turn about Y, and
			// AppearCoroutine later reads this yaw for the particles.
			Quaternion rotation = (cell.Side == UnitSide.Agressor) ? Quaternion.identity : Quaternion.Euler( 0f, 180f, 0f );
			
			if( prefab != null )
				m_behaviour = Object.Instantiate( prefab, cell.View.WorldPosition, rotation ) as GlyphBehaviour;
		}

		public void OnActivate( IUnit unit )
		{
			Unit u = unit as Unit;

			// Logs only when the activating unit's race matches the glyph's race.
			if( unit.UnitData.Race == m_glyph.Race )
				Kontagent.BattleActionLog.OnGlyphUsed( u );
		}
		
		public void ShowChargeEffect( UnitSide side, UnitPos position )
		{
			if( side == UnitSide.Agressor )
			{
				// show in panel if player side
				GameObject prefab = BattleSettings.Glyph.GetChargeEffect( m_glyph.Race );
				
				if( prefab != null )
				{
					// Each call spawns a new panel effect, separate from the glyph's own
					// behaviour.
					GameObject eff = Object.Instantiate( prefab, Vector3.zero, Quaternion.identity ) as GameObject;
					eff.gameObject.AddComponent<EffectPlayOnce>();
					
					EoUIRoot.get<AbilityPanel>().showGlyphEffect( eff, position );
				}
			}
			else
			{
				// show near glyph if enemy side
				if( m_behaviour != null )
					m_behaviour.ShowChargeEffect();
			}
		}
		
		public void ShowActivationEffect()
		{
			if( m_behaviour != null )
				m_behaviour.ShowActivationEffect();
		}

		public void ShowRemoveEffect()
		{
			if( m_behaviour != null )
				m_behaviour.ShowRemoveEffect();
		}

		public void ShowDestroyEffect()
		{
			if( m_behaviour != null )
				m_behaviour.ShowDestroyEffect();
		}
		
		public void ShowEffect()
		{
			// Unity's overloaded null check also catches a behaviour whose object has already been
			// destroyed.
			if( (m_behaviour != null) && (m_behaviour.gameObject != null) )
				m_behaviour.Appear();
		}
		
		public void HideEffect()
		{
			if( (m_behaviour != null) && (m_behaviour.gameObject != null) )
				m_behaviour.Disappear();
		}

		private GlyphBehaviour GetEffectPrefab()
		{
			System.Type type = m_glyph.GetType();

			// Compares the exact type, so only ChargeGlyph itself gets a prefab; any other type
			// logs an error and leaves CreateEffect without a behaviour.
			if( type == typeof( ChargeGlyph ) )
				return BattleSettings.Glyph.GetChargePrefab( m_glyph.Race );

			Debug.LogError( string.Format( "Case for {0} not implemented", type ) );
			return null;
		}

		public void Dispose()
		{
			if( m_behaviour != null )
			{
				if( m_behaviour.gameObject != null )
					m_behaviour.DestroyWhenEffectFinished();
				
				m_behaviour = null;
			}
			
			m_glyph = null;
		}
	}
}
