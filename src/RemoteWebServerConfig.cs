/// <summary>
/// Holds the server roots that all service proxies build their URLs from.
/// </summary>
public class RemoteWebServerConfig
{
    public const string TEST_CLUSTER_DNS = "testcluster.example:8082";

    private static string _baseurl = "http://localhost:8082/";
    private static string _balancerUrl = "http://localhost:8082/";

    public static string BaseUrl
    {
        get { return _baseurl; }
        set { _baseurl = "http://" + value + "/"; }
    }

    public static bool isBaseUrl(string toCmp)
    {
        // Compares in the stored form, so pass the bare host exactly as it was set.
        return _baseurl == "http://" + toCmp + "/";
    }

    public static string BalancerUrl
    {
        set { _balancerUrl = "http://" + value + "/"; }
    }

    /// <summary>
    /// Points the base back at the balancer address.
    /// </summary>
    public static void ResetBaseUrl()
    {
        _baseurl = _balancerUrl;
    }
}
