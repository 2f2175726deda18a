/// <summary>
/// Two booster kinds, Store (value 0, the default) or Chest.
/// </summary>
public enum BoosterType
{
    Store,
    Chest
}
