/*
 * Describes the battlefield, which places units in cells by side and position, lists them, and has
 * a view attached.
 */
namespace Veltelix.BattleLogic
{
    using System.Collections.ObjectModel;

    public interface IBattlefield
    {
        IBattlefieldView View { get; }

        /// <summary>
        /// Returns a bool, so callers learn whether placing or moving the unit worked.
        /// </summary>
        bool AddUnit(IUnit unit, UnitPos position);
        bool ChangeUnitPosition(IUnit unit, UnitPos newPosition);
        /// <summary>
        /// UnitSide has two values and UnitPos has three, so six side and position pairs can be
        /// looked up.
        /// </summary>
        ICell GetCell(UnitSide side, UnitPos position);

        ReadOnlyCollection<ICell> GetAllCells();
        ReadOnlyCollection<IUnit> GetAllUnits();
        ReadOnlyCollection<IUnit> GetAllUnits(UnitSide side);
        ReadOnlyCollection<IUnit> GetAliveUnits();
        ReadOnlyCollection<IUnit> GetAliveUnits(UnitSide side);
        ReadOnlyCollection<IUnit> GetActiveUnits(UnitSide side);

        void Dispose();
    }
}
