namespace Veltelix.BattleLogic
{
    /// <summary>
    /// Handlers receive the new value first and the old value second.
    /// </summary>
    public delegate void ValueChangedDelegate<T>(T currentValue, T previousValue);

    /// <summary>
    /// Delegate for determination changed of a total value.(with Sender)
    /// </summary>
    public delegate void ValueChangedDelegate<TSender, T>(TSender sender, T currentValue, T previousValue);

    /// <summary>
    /// Killed and Wounded share this shape: the unit plus the Damage that caused the event.
    /// </summary>
    public delegate void UnitKilledEventHandler(IUnit unit, Damage damageInfo);
    public delegate void UnitWoundedEventHandler(IUnit unit, Damage damageInfo);
}
