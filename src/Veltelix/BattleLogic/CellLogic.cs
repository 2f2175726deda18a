/*
 * Holds one battlefield cell's side, position, optional unit and optional glyph, and creates its
 * view on construction. Placing a unit takes both sides: the unit must accept the cell through
 * SetCell before the cell records it. The callback passed in runs after each successful set or
 * remove.
 */
using System;

namespace Veltelix.BattleLogic
{
	public class CellLogic : ICell
	{
		private IUnit m_unit;
		private UnitSide m_side;
		private UnitPos m_position;
		private IGlyph m_glyph;
		private ICellView m_view;
		private Action m_unitChanged;

		public CellLogic( UnitSide side, UnitPos position, Action unitChanged )
		{
			m_side = side;
			m_position = position;
			m_unitChanged = unitChanged;

			m_view = BattleViewContainer.GetCell( this );
		}

		public IUnit Unit { get { return m_unit; } }
		public UnitSide Side { get { return m_side; } }
		public UnitPos Position { get { return m_position; } }

		public Boolean IsEmpty { get { return m_unit == null; } }
		public Boolean HasGlyph { get { return m_glyph != null; } }

		public IGlyph Glyph { get { return m_glyph; } }
		public ICellView View { get { return m_view; } }

		/// <summary>
		/// Throws if the cell is occupied or the unit is already on a cell. If the unit refuses
		/// SetCell, the cell stays empty and no callback runs.
		/// </summary>
		public void SetUnit( IUnit unit )
		{
			if( m_unit != null )
				throw new ArgumentException( "Cell not empty" );

			if( unit.Cell != null )
				throw new ArgumentException( "Unit already on cell" );

			if( unit.SetCell( this ) )
			{
				m_unit = unit;

				if( m_unitChanged != null ) m_unitChanged();
			}
		}

		/// <summary>
		/// Does nothing on an empty cell; throws if the unit points at another cell.
		/// </summary>
		public void RemoveUnit()
		{
			if( m_unit == null ) return;

			if( m_unit.Cell != this )
				throw new ArgumentException( "Unit on another cell" );

			if( m_unit.SetCell( null ) )
			{
				m_unit = null;

				if( m_unitChanged != null ) m_unitChanged();
			}
		}

		/// <summary>
		/// Both units are read and both cells emptied before reassigning, because SetUnit throws
		/// for an occupied cell or for a unit still on a cell. With one cell empty, this simply
		/// moves the unit.
		/// </summary>
		public void SwapUnits( ICell other )
		{
			var thisUnit = m_unit;
			var otherUnit = other.Unit;

			this.RemoveUnit();
			other.RemoveUnit();

			if( otherUnit != null ) this.SetUnit( otherUnit );
			if( thisUnit != null ) other.SetUnit( thisUnit );
		}

		/// <summary>
		/// Any previous glyph is disposed first. The new glyph must not be null, since its view is
		/// used at once.
		/// </summary>
		public void SetGlyph( IGlyph glyph )
		{
			if( m_glyph != null )
				RemoveGlyph();

			m_glyph = glyph;
			m_glyph.View.CreateEffect( this );
			m_glyph.View.ShowEffect();
		}

		public void RemoveGlyph()
		{
			if( m_glyph != null )
			{
				m_glyph.Dispose();
				m_glyph = null;
			}
		}

		/// <summary>
		/// The unit, if any, stays in the cell.
		/// </summary>
		public void Dispose()
		{
			RemoveGlyph();

			if( m_view != null )
			{
				m_view.Dispose();
				m_view = null;
			}
		}
	}
}
