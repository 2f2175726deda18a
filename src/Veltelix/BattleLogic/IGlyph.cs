/*
 * Describes a glyph that has a race and a view and that a unit can activate.
 */
namespace Veltelix.BattleLogic
{
    public interface IGlyph
    {
        bool Activated { get; }
        UnitRace Race { get; }
        IGlyphView View { get; }

        void Activate(IUnit unit);
        void Dispose();
    }
}
