using System.Collections.Generic;

/// <summary>
/// A request to the game's web server or its bundle host: the address, the method, the body (its
/// first length bytes are sent) and the headers. GetResponse sends it.
/// </summary>
public class UnityWebRequest
{
    public enum Method
    {
        POST,
        HEAD
    }

    public string url { get; private set; }
    public Method method { get; private set; }
    public byte[] body { get; set; }
    public int length { get; set; }
    public Dictionary<string, string> headers { get; private set; }

    /// <summary>
    /// A call to the web server: its arguments go in the body, so it is posted.
    /// </summary>
    public UnityWebRequest(string url)
        : this(url, Method.POST)
    {
    }

    public UnityWebRequest(string url, Method method)
    {
        this.url = url;
        this.method = method;
        headers = new Dictionary<string, string>();
    }

    public UnityWebResponse GetResponse()
    {
        return new UnityWebResponse(this);
    }
}
