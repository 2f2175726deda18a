using System;

/// <summary>
/// What the build says of itself: which servers it is signed for, its versions and where an update
/// is found. A build sets them through its environment (GAME_APP_SIGN, GAME_SERVER_VERSION,
/// GAME_CLIENT_VERSION, GAME_BUNDLES_VERSION, GAME_HTTP_BUNDLES_VERSION, GAME_ENTERPRISE,
/// GAME_UPDATE_URL); a build that sets none is a development build of version 1.
/// </summary>
public static class VersionNumber
{
    public enum AppSignType
    {
        Dev,
        Stable,
        ProdLike,
        Prod
    }

    public static readonly AppSignType AppSign = _setting("GAME_APP_SIGN", AppSignType.Dev);

    /// <summary>
    /// The protocol version sent with every request; the server answers a mismatch.
    /// </summary>
    public static readonly string ServerVersionString = _setting("GAME_SERVER_VERSION", "1");

    /// <summary>
    /// The version the build's asset bundles are cached under.
    /// </summary>
    public static readonly int ClientVersion = _setting("GAME_CLIENT_VERSION", 1);

    /// <summary>
    /// The version of the game data bundle built in.
    /// </summary>
    public static readonly int BundlesVersion = _setting("GAME_BUNDLES_VERSION", 1);

    /// <summary>
    /// The folder of the bundle host the build's downloadable bundles are in.
    /// </summary>
    public static readonly string HTTPBundlesVersionString = _setting("GAME_HTTP_BUNDLES_VERSION", ClientVersion.ToString());

    public static readonly bool Enterprise = _setting("GAME_ENTERPRISE", false);

    private static readonly string s_updateUrl = _setting("GAME_UPDATE_URL", string.Empty);

    public static string getUpdateUrl()
    {
        return s_updateUrl;
    }

    private static T _setting<T>(string variable, T otherwise)
    {
        string value = Environment.GetEnvironmentVariable(variable);
        if (string.IsNullOrEmpty(value))
            return otherwise;
        if (typeof(T).IsEnum)
            return (T)Enum.Parse(typeof(T), value, true);
        return (T)Convert.ChangeType(value, typeof(T));
    }
}
