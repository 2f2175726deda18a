/*
 * Named auto-battle setting whose GetCopy returns a copy as an untyped object.
 */
namespace Veltelix.AutoBattle
{
    public interface IAutoBattleModeSetting
    {
        string Name { get; set; }
        object GetCopy();
    }
}
