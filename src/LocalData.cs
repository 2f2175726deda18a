/*
 * Holds device-local settings and caches in one lazily created instance that persists to local.bin
 * under GameCore.persistentDataPath. Instance loads the file on first access and falls back to
 * defaults when it is missing or unreadable. Save writes the current instance back, and the fields
 * tagged with Spark.Member numbers make up the saved form. No setter writes the file, so callers
 * must call Save after changing values.
 */
using System;
using System.Collections.Generic;
using SharedTypes;
using UnityEngine;
using static SharedConsts;
using IO    = System.IO;

public class LocalData
{
    private static readonly string s_fileName = "local.bin";
    private static LocalData s_instance;

    [Spark.Member(1)]
    private bool m_isSoundEnabled = true;

    [Spark.Member(2)]
    private ArmyDescription m_apvpEnemyData;

    [Spark.Member(3)]
    private SettingType m_missionMapAmbientSoundType;

    [Spark.Member(4)]
    private Dictionary<string, DateTime> m_notificationsPushTimeByTag = new Dictionary<string, DateTime>();

    [Spark.Member(6)]
    private string m_cachedGameDataUrl = string.Empty;

    [Spark.Member(7)]
    private int m_cachedGameDataBundleVersion = -1; // No cached data

    [Spark.Member(8)]
    private List<int> m_missionsToRestart = new List<int>();

    [Spark.Member(9)]
    private GameCoefficients m_offlineGameCoeff;

    /// <summary>
    /// Starts with no test group and no test running until a value is assigned.
    /// </summary>
    [Spark.Member(10)]
    private ABGroupInfo m_abTestGroupInfo = new ABGroupInfo() { group = ABTestGroup.NONE, testInProgress = false };

    public GameCoefficients OfflineGameCoeff
    {
        get { return m_offlineGameCoeff; }
        set { m_offlineGameCoeff = value; }
    }

    public ABGroupInfo ABTestGroupInfo
    {
        get { return m_abTestGroupInfo; }
        set { m_abTestGroupInfo = value; }
    }

    private static string FullDataPath
    {
        get
        {
            return string.Format("{0}/{1}", GameCore.persistentDataPath, s_fileName);
        }
    }

    /// <summary>
    /// Every failure path returns a new default instance: no file, a null deserialize result, a
    /// deserialize exception or a read exception.
    /// </summary>
    private static LocalData LoadOrCreate()
    {
        if (!IO.File.Exists(FullDataPath))
        {
            return new LocalData();
        }

        try
        {
        using (IO.FileStream fs = IO.File.OpenRead(FullDataPath))
        {
            byte[] serData = new byte[fs.Length];
            fs.Read(serData, 0, serData.Length);
            try
            {
                LocalData data = Spark.Deserialize<LocalData>(serData);
                if (data != null)
                {
                    return data;
                }
                else
                {
                    Debug.LogWarning("Deserializer returned null. Creating new instance");
                }
            }
            catch (Exception e)
            {
                Debug.LogError(string.Format("Deserialize [{0}] failed: {1}. creating new instance", s_fileName, e.Message));
            }
            return new LocalData();
        }
        }
        catch (Exception ex)
        {
            Debug.LogError(string.Format("Read [{0}] failed: {1}. creating new instance", s_fileName, ex.Message));
            return new LocalData();
        }
    }

    /// <summary>
    /// Does nothing before Instance has been used or when Spark returns null; an empty result is
    /// logged but still written, which leaves an empty file.
    /// </summary>
    public static void Save()
    {
        if (s_instance == null)
            return;

        byte[] serData = Spark.Serialize(s_instance);
        if (serData == null)
        {
            return;
        }

        if (serData.Length == 0)
        {
            Debug.LogWarning(string.Format("Save [{0}] - Length 0", s_fileName));
        }

        using (IO.FileStream fs = IO.File.Create(FullDataPath))
        {
            fs.Write(serData, 0, serData.Length);
        }
    }

    /// <summary>
    /// Created on first access; later calls return the same object, so changes from any caller are
    /// shared until Save persists them.
    /// </summary>
    public static LocalData Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = LoadOrCreate();
            }

            return s_instance;
        }
    }

    public ArmyDescription ApvpEnemyData
    {
        get
        {
            return m_apvpEnemyData;
        }
        // Each unit of a non-null deck is validated on assignment; assigning null clears the
        // stored enemy.
        set
        {
            m_apvpEnemyData = value;

            if (m_apvpEnemyData != null)
            {
                foreach (var item in m_apvpEnemyData.deck)
                {
                    item.Validate();
                }
            }
        }
    }

    public bool IsSoundEnabled
    {
        get { return m_isSoundEnabled; }
        set { m_isSoundEnabled = value; }
    }

    /// <summary>
    ///  Задает тип фоновой звуковой обстановки карты мира
    /// </summary>
    public SettingType MissionMapAmbientSoundType
    {
        get { return m_missionMapAmbientSoundType; }
        set { m_missionMapAmbientSoundType = value; }
    }

    public string CachedGameDataUrl
    {
        get { return m_cachedGameDataUrl; }
        set { m_cachedGameDataUrl = value; }
    }

    /// <summary>
    /// Задает версию бандла с игровыми данными.
    /// </summary>
    public int CachedGameDataBundleVersion
    {
        get { return m_cachedGameDataBundleVersion; }
        set { m_cachedGameDataBundleVersion = value; }
    }

    public List<int> MissionsToRestart
    {
        get { return m_missionsToRestart; }
        set { m_missionsToRestart = value; }
    }

    /// <summary>
    /// Returns the time elapsed since the stored moment for the tag, so a stored 10:00 read at
    /// 10:30 gives 30 minutes. An empty or unknown tag returns false with a zero span.
    /// </summary>
    public bool TryGetNotificationTimeSpan(string tag, out TimeSpan timeSpan)
    {
        timeSpan = new TimeSpan();
        DateTime oldTime = DateTime.Now;
        if (string.IsNullOrEmpty(tag) || !m_notificationsPushTimeByTag.TryGetValue(tag, out oldTime))
            return false;

        timeSpan = DateTime.Now - oldTime;
        return true;
    }

    public void SetNotificationTime(string tag, DateTime time)
    {
        // Adds the time for the tag or overwrites it; a null tag makes the dictionary throw
        // ArgumentNullException.
        m_notificationsPushTimeByTag[tag] = time;
    }
}
