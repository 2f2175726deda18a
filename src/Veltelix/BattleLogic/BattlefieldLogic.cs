/*
 * Models a 3 by 2 battlefield of six cells, three per side, and keeps cached unit lists in step
 * with it. Each CellLogic is given OnUnitChangePosition, so every successful SetUnit or RemoveUnit
 * rebuilds the all-units and per-side lists from the cells. Queries for alive or active units scan
 * the cells afresh on each call. GetAllUnits returns the cached lists, which still hold any dead
 * units left in cells.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace Veltelix.BattleLogic
{
	public class BattlefieldLogic : IBattlefield
	{
		public const Int32 Width = 3;
		public const Int32 Height = 2;
		public const Int32 CellCount = Width * Height;

		public static Boolean ShowLog;

		private IBattlefieldView m_view;
		private List<ICell> m_allCells = new List<ICell>( CellCount );
		private List<IUnit> m_allUnits = new List<IUnit>( CellCount );
		/// <summary>
		/// Indexed by the integer value of UnitSide, so side values must fall in 0..1.
		/// </summary>
		private List<IUnit>[] m_unitsBySide = new List<IUnit>[] { new List<IUnit>(), new List<IUnit>() };

		public BattlefieldLogic()
		{
			for( Int32 i = 0; i < CellCount; i++ )
			{
				// Cells 0 to 2 belong to the Defender and cells 3 to 5 to the Agressor. Within
				// each half the position is i % 3, so both rows run through positions 0, 1 and 2.
				var side = ( UnitSide )( i < CellCount / 2 ? UnitSide.Defender : UnitSide.Agressor );
				var unitPos = ( UnitPos )( i % (Width) );

				CellLogic cell = new CellLogic( side, unitPos, OnUnitChangePosition );

				m_allCells.Add( cell );
			}

			m_view = BattleViewContainer.GetBattlefield( this );
		}

		/// <summary>
		/// Builds new lists instead of clearing the old ones, so collections returned earlier by
		/// GetAllUnits keep their old contents. During SwapUnits this runs once per successful set
		/// or remove, up to four times.
		/// </summary>
		void OnUnitChangePosition()
		{
			m_allUnits = new List<IUnit>( CellCount );
			m_unitsBySide[( int )UnitSide.Defender] = new List<IUnit>( CellCount / 2 );
			m_unitsBySide[( int )UnitSide.Agressor] = new List<IUnit>( CellCount / 2 );

			for( Int32 i = 0; i < m_allCells.Count; i++ )
			{
				if( m_allCells[i].IsEmpty ) continue;
				IUnit unit = m_allCells[i].Unit;

				m_allUnits.Add( unit );
				m_unitsBySide[( int )unit.Side].Add( unit );
			}
		}

		public IBattlefieldView View
		{
			get { return m_view; }
		}

		/// <summary>
		/// Throws if the position is out of range, the unit is dead or the cell is taken. The
		/// return value is whatever the view reports for the new unit.
		/// </summary>
		public Boolean AddUnit( IUnit unit, UnitPos position )
		{
			var x = ( Int32 )position;
			var y = ( Int32 )(unit.Side == UnitSide.Defender ? UnitSide.Agressor : UnitSide.Defender);

			if( x < 0 || x >= Width ) throw new ArgumentException();
			if( y < 0 || y >= Height ) throw new ArgumentException();

			if( unit == null ) throw new ArgumentException();
			if( unit.IsDead ) throw new ArgumentException();

			var cell = GetCell( unit.Side, position );

			if( cell.IsEmpty == false ) throw new ArgumentException();

			cell.SetUnit( unit );

			return m_view.OnAddUnit( unit );
		}

		public Boolean ChangeUnitPosition( IUnit unit, UnitPos newPosition )
		{
			if( unit == null || unit.IsDead ) throw new ArgumentException();

			ICell currentCell = unit.Cell;

			if( currentCell.Position == newPosition )
				return false;

			ICell newCell = GetCell( unit.Side, newPosition );

			// The view is told before the swap, so it sees both cells with their old units. Moving
			// into an empty cell just moves the unit; moving into an occupied cell trades the two
			// units.
			m_view.OnChangeUnitPosition( currentCell, newCell );

			if( ShowLog )
				Debug.LogWarning( "Swap " + unit.Side + " " + unit.Cell.Position + " -> " + newPosition );

			currentCell.SwapUnits( newCell );

			return true;
		}

		public ReadOnlyCollection<ICell> GetAllCells()
		{
			return m_allCells.AsReadOnly();
		}

		public ICell GetCell( UnitSide side, UnitPos position )
		{
			var x = ( Int32 )position;
			// The row comes from the opposite side's enum value. A Defender therefore maps to
			// cells 0 to 2, as the constructor lays them out, only when Agressor's value is 0.
			// Example with that value: a Defender at position 2 gives y 0 and cell 2.
			var y = ( Int32 )(side == UnitSide.Defender ? UnitSide.Agressor : UnitSide.Defender);

			if( x < 0 || x >= Width ) throw new ArgumentException();
			if( y < 0 || y >= Height ) throw new ArgumentException();

			return m_allCells[( y * Width ) + x];
		}

		public ReadOnlyCollection<IUnit> GetAllUnits()
		{
			return m_allUnits.AsReadOnly();
		}

		public ReadOnlyCollection<IUnit> GetAllUnits( UnitSide side )
		{
			return m_unitsBySide[( int )side].AsReadOnly();
		}

		public ReadOnlyCollection<IUnit> GetAliveUnits()
		{
			List<IUnit> units = new List<IUnit>( CellCount );

			foreach( ICell cell in m_allCells )
				if( cell.IsEmpty == false && cell.Unit.IsDead == false )
					units.Add( cell.Unit );

			return units.AsReadOnly();
		}

		public ReadOnlyCollection<IUnit> GetAliveUnits( UnitSide side )
		{
			List<IUnit> units = new List<IUnit>( CellCount );

			foreach( ICell cell in m_allCells )
				if( cell.IsEmpty == false && cell.Unit.IsDead == false && cell.Unit.Side == side )
					units.Add( cell.Unit );

			return units.AsReadOnly();
		}

		/// <summary>
		/// Returns the side's alive units that have no Stun condition.
		/// </summary>
		public ReadOnlyCollection<IUnit> GetActiveUnits( UnitSide side )
		{
			List<IUnit> units = new List<IUnit>( CellCount );

			foreach( IUnit unit in GetAliveUnits( side ) )
				if( unit.HasCondition( UnitCondition.Stun ) == false )
					units.Add( unit );

			return units.AsReadOnly();
		}

		/// <summary>
		/// Disposes the view before the cells; the cached unit lists are left as they are.
		/// </summary>
		public void Dispose()
		{
			if( m_view != null )
			{
				m_view.Dispose();
				m_view = null;
			}

			foreach( ICell cell in m_allCells )
				cell.Dispose();

			m_allCells.Clear();
		}
	}
}
