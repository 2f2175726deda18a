/*
 * Describes one battlefield cell: its side and position, one unit slot, an optional glyph, and a
 * view.
 */
namespace Veltelix.BattleLogic
{
    using UnityEngine;

    public interface ICell
    {
        IUnit Unit { get; }
        UnitSide Side { get; }
        UnitPos Position { get; }

        bool IsEmpty { get; }
        bool HasGlyph { get; }

        IGlyph Glyph { get; }
        ICellView View { get; }

        void SetUnit(IUnit unit);
        void RemoveUnit();
        /// <summary>
        /// Takes another cell, so the two cells trade their units in one call.
        /// </summary>
        void SwapUnits(ICell other);

        void SetGlyph(IGlyph glyph);
        void RemoveGlyph();

        void Dispose();
    }
}
