/*
 * Keeps server settings in a ScriptableObject asset with four ServerConfig entries, each holding a
 * main address, backup addresses and a remote-log flag. Instance loads lazily. Load asks Resources
 * for the base and local config assets, and each asset registers itself in OnEnable, where a local
 * one takes precedence. IsLocal decides that precedence by the asset's name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Common.Logger;

public class NetConfig : ScriptableObject {
  [Serializable]
  public class ServerConfig {
    [SerializeField]
    private string m_address = string.Empty;

    [SerializeField]
    private List<string> m_backupAddress = new List<string>();

    [SerializeField]
    private bool m_remoteLog = true;

    public ServerConfig(string address, List<string> backupAddress, bool remoteLog) {
      m_address = address;
      m_backupAddress = backupAddress;
      m_remoteLog = remoteLog;
    }

    public string Address {
      get { return m_address; }
    }

    public List<string> BackupAddress {
      get { return m_backupAddress; }
    }

    public bool RemoteLog {
      get { return m_remoteLog; }
    }
  }

  /// <summary>
  /// Name of base Net Config
  /// </summary>
  static string s_netConfigName = "netConfig";

  /// <summary>
  /// Path to base Net Config relative to Unity Assets folder
  /// </summary>
  static string s_netConfigPath = string.Format("assets/resources/config/{0}.asset", s_netConfigName);

  /// <summary>
  /// Name of local Net Config
  /// </summary>
  static string s_localNetConfigName = "localNetConfig";

  /// <summary>
  /// Path to local Net Config relative to Unity Assets folder
  /// </summary>
  static string s_localNetConfigPath = string.Format("assets/resources/config/{0}.asset", s_localNetConfigName);

  static bool s_loaded = false;
  static NetConfig s_instance = null;
  public static NetConfig Instance {
    get {
      // Load runs again whenever no instance is registered, so if no asset was found, every access
      // repeats it.
      if ((s_instance == null) || (s_loaded != true)) {
        Load();
      }
      return s_instance;
    }
  }

  [SerializeField]
  private ServerConfig m_work = new ServerConfig("dev.game.example:8082", new List<string>(), true);
  public ServerConfig Work {
    get { return m_work; }
  }

  [SerializeField]
  private ServerConfig m_stable = new ServerConfig("stable.game.example:8082", new List<string>(), true);
  public ServerConfig Stable {
    get { return m_stable; }
  }

  [SerializeField]
  private ServerConfig m_prodLike = new ServerConfig("pre-prod.game.example:8082", new List<string>(), true);
  public ServerConfig ProdLike {
    get { return m_prodLike; }
  }

  [SerializeField]
  private ServerConfig m_prod = new ServerConfig("prod.game.example:8082", new List<string>(), true);
  public ServerConfig Prod {
    get { return m_prod; }
  }

  public bool IsLocal {
    get {
      // Compares the asset's name with "localNetConfig", ignoring case.
      return (string.Compare(name, s_localNetConfigName, StringComparison.OrdinalIgnoreCase) == 0);
    }
  }

  void OnEnable() {
    // The first enabled config becomes the instance, but a local config always replaces it, so
    // local settings win whatever the load order.
    if ((s_instance == null) || (IsLocal == true)) {
      s_instance = this;
    }
  }

  /// <summary>
  /// Loading an asset through Resources enables it, and its OnEnable registers it. Create receives
  /// the asset path for each config not found. s_loaded is set after both checks even when neither
  /// asset loaded.
  /// </summary>
  static void Load() {
    if (Resources.Load(string.Format("config/{0}", s_netConfigName)) == null) {
      Create(s_netConfigPath);
    }

    if (Resources.Load(string.Format("config/{0}", s_localNetConfigName)) == null) {
      Create(s_localNetConfigPath);
    }

    s_loaded = true;
  }

  public static void Create(string assetPath) {
  }
}
