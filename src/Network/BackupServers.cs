using System.Collections.Generic;

/// <summary>
/// The web server's address from the settings and the backup addresses to move to when the
/// server answers that the client is newer than it. Each backup is handed out once, in order.
/// </summary>
public class BackupServers
{
    private readonly List<string> _backups = new List<string>();
    private int _next;

    public string BaseURL { get; set; }

    public void Add(string address)
    {
        _backups.Add(address);
    }

    /// <summary>
    /// True when the request that was answered went to the address in use now, so moving on is not
    /// done twice for one server.
    /// </summary>
    public bool NeedBackup(string requestAddress)
    {
        return requestAddress == RemoteWebServerConfig.BaseUrl;
    }

    /// <summary>
    /// The next backup address, or the current one when none is left.
    /// </summary>
    public string GetBackup()
    {
        if (_next < _backups.Count)
            return _backups[_next++];
        return RemoteWebServerConfig.BaseUrl.Substring("http://".Length).TrimEnd('/');
    }
}
