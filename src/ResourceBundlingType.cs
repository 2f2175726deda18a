/// <summary>
/// Two bundling kinds, StartingBundle (the default zero) or AdditionalBundle.
/// </summary>
public enum ResourceBundlingType
{
    StartingBundle,
    AdditionalBundle
}
