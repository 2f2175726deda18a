/*
 * Describes the battlefield's visual side, which is told when units are added or moved and is
 * disposed by side or by cell.
 */
namespace Veltelix.BattleLogic
{
    using System;

    public interface IBattlefieldView
    {
        bool DisappearAndDisposeUnit { get; }

        bool OnAddUnit(IUnit unit);
        void UpdateLookAtPosition(IUnit unit);
        void OnChangeUnitPosition(ICell currentCell, ICell newCell);

        void Dispose();
        void Dispose(UnitSide side);

        /// <summary>
        /// Takes two callbacks: one runs after cells are disposed and one after units are disposed.
        /// </summary>
        void DisappearAndDispose(ICell cell, Action afterCellsDispose, Action afterUnitsDispose);
        void DisappearAndDispose(UnitSide side, Action afterCellsDispose, Action afterUnitsDispose);
    }
}
