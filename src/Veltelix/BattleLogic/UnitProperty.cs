namespace Veltelix.BattleLogic
{
    /// <summary>
    /// None is 0, the default for a unit without either property.
    /// </summary>
    public enum UnitProperty
    {
        None = 0,
        Ethernal = 1,        // after death stand still and show state == Killed
        Feeder = 2      // manage siblings states
    }
} 
