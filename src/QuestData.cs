/*
 * Holds one quest's serialized definition: category, mission index range, allowed-setting mask,
 * goals, rewards, gifts and briefing/debriefing dialog options. Each localized text is read from a
 * text table by id on every access. Static Get and Exist consult the shared StorageBase<QuestData>
 * instance. GetRandomValidTerrain picks a setting the mask allows. getInstance builds a runtime
 * copy with cloned goals. TryParseAndFormat expands bracketed goal placeholders inside a text.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using Ether;
using SharedTypes;

[Serializable]
public class QuestData : IStorageData
{
    [SerializeField]
    int m_id;
    public int Id { get { return m_id; } }

    public string Icon
    {
        get
        {
            // Only the Building and Battle categories map to a UI icon; any other category yields
            // an empty string.
            switch (m_category)
            {
                case QuestCategory.Building:
                    return GameParamStorage.uiParam.questBuildingIcon;
                case QuestCategory.Battle:
                    return GameParamStorage.uiParam.questBattleIcon;
            }

            return string.Empty;
        }
    }

    [SerializeField]
    string m_charIcon = "metagame/mgame_quest_header_icon";
    public string CharIcon { get { return m_charIcon; } }

    [SerializeField]
    QuestCategory m_category;
    public QuestCategory Category { get { return m_category; } }

    [SerializeField]
    bool m_useAsRandom = true;
    public bool UseAsRandom { get { return m_useAsRandom; } }

    [SerializeField]
    int m_firstMissionIndex;
    public int FirstMissionIndex { get { return m_firstMissionIndex; } }

    [SerializeField]
    int m_lastMissionIndex;
    public int LastMissionIndex { get { return m_lastMissionIndex; } }

    [SerializeField]
    SettingTypeMask m_settingMask;
    public SettingTypeMask SettingMask { get { return m_settingMask; } }

    [SerializeField]
    List<QuestGoal> m_goals = new List<QuestGoal>();
    [SerializeField]
    List<QuestReward> m_rewards = new List<QuestReward>();
    [SerializeField]
    List<QuestReward> m_gifts = new List<QuestReward>();
    [SerializeField]
    QuestPatternGoal m_patternGoal = new QuestPatternGoal();
    [SerializeField]
    bool m_showBriefing = true;
    [SerializeField]
    bool m_dialogBlackout = true;
    [SerializeField]
    bool m_showTapToContinueLabel = true;
    [SerializeField]
    List<string> m_briefingIcons = new List<string>();
    [SerializeField]
    List<string> m_debriefingIcons = new List<string>();
    [SerializeField]
    List<bool> m_brifiengLRPositions = new List<bool>();
    [SerializeField]
    List<bool> m_debriefingLRPositions = new List<bool>();
    [SerializeField]
    List<DialogDataEntry> m_briefingData = new List<DialogDataEntry>();
    [SerializeField]
    List<DialogDataEntry> m_debriefingData = new List<DialogDataEntry>();

    public ReadOnlyCollection<DialogDataEntry> BriefingData { get { return m_briefingData.AsReadOnly(); } }
    public ReadOnlyCollection<DialogDataEntry> DebriefingData { get { return m_debriefingData.AsReadOnly(); } }

    /// <summary>
    /// Each text property indexes the quest text table by m_id on every read; nothing is cached
    /// here.
    /// </summary>
    public string Name { get { return Veltelix.Common.TextStorage.Quests[m_id].Name; } }
    public string Description { get { return Veltelix.Common.TextStorage.Quests[m_id].StatusText; } }
    public string CompletionDesc { get { return Veltelix.Common.TextStorage.Quests[m_id].CompletionText; } }
    public string CharName { get { return Veltelix.Common.TextStorage.Quests[m_id].CharName; } }
    public string Hint { get { return Veltelix.Common.TextStorage.Quests[m_id].Hint; } }
    //Briefing
    public ReadOnlyCollection<string> BriefingTexts { get { return Veltelix.Common.TextStorage.Quests[m_id].BriefingTexts; } }
    public ReadOnlyCollection<string> BriefingNames { get { return Veltelix.Common.TextStorage.Quests[m_id].BriefingNames; } }
    //Debriefing
    public ReadOnlyCollection<string> DebriefingTexts { get { return Veltelix.Common.TextStorage.Quests[m_id].DebriefingTexts; } }
    public ReadOnlyCollection<string> DebriefingNames { get { return Veltelix.Common.TextStorage.Quests[m_id].DebriefingNames; } }

    /// <summary>
    /// These return the live lists, unlike the read-only briefing collections, so changes made
    /// through them alter the stored definition.
    /// </summary>
    public List<QuestGoal> Goals { get { return m_goals; } }
    public List<QuestReward> Rewards { get { return m_rewards; } }
    public List<QuestReward> Gifts { get { return m_gifts; } }

    public QuestPatternGoal PatternGoal { get { return m_patternGoal; } }

    public bool ShowBriefing { get { return m_showBriefing; } }
    public bool DialogBlackout { get { return m_dialogBlackout; } }
    public bool ShowTapToContinueLabel { get { return m_showTapToContinueLabel; } }

    /// <summary>
    /// m_id stays -1 until serialized data fills it.
    /// </summary>
    public QuestData()
    {
        m_id = -1;
    }

    public static QuestData Get(int id)
    {
        return StorageBase<QuestData>.Instance.Get(id);
    }

    public static bool Exist(int id)
    {
        return StorageBase<QuestData>.Instance.Contains(id);
    }

    public SettingType GetRandomValidTerrain()
    {
        List<SettingType> validTerrain = new List<SettingType>();

        // Each SettingType value is matched to the SettingTypeMask member of the same name. A
        // value without one makes Enum.Parse throw and is skipped. A value counts when all of its
        // mask bits are set in SettingMask.
        foreach (SettingType val in Enum.GetValues(typeof(SettingType)))
        {
            SettingTypeMask mask = (SettingTypeMask)0;
            try
            {
                mask = (SettingTypeMask)Enum.Parse(typeof(SettingTypeMask), val.ToString());
                if ((SettingMask & mask) == mask)
                    validTerrain.Add(val);
            }
            catch (Exception) {}
        }

        // With no allowed setting, MAX_VAL is returned in place of a random pick.
        return validTerrain.Count <= 0 ? SettingType.MAX_VAL : validTerrain[RandomStatic.Next(validTerrain.Count)];
    }

    /// <summary>
    /// Only the id and cloned goals are copied, so progress on an instance does not touch the
    /// shared definition's goals.
    /// </summary>
    public QuestInstance getInstance()
    {
        QuestInstance instance = new QuestInstance();
        instance.Id = Id;
        instance.Goals = new List<QuestGoal>();
        foreach (QuestGoal goal in Goals)
            instance.Goals.Add(goal.Clone());
        return instance;
    }

    /// <summary>
    /// Text outside brackets is copied as is. Each [n:param] is replaced using goal n-1, since n
    /// counts from 1: "count" gives its goalValue and "value" gives its first eqGtConditions entry.
    /// For example, with goal 0 having goalValue 5, "Kill [1:count]" becomes "Kill 5". An unknown
    /// param, a bad or out-of-range index, or a missing colon returns false, with result set to the
    /// pattern text. Null or empty input gives an empty result and true.
    /// </summary>
    public bool TryParseAndFormat(string str, out string result)
    {
        if (string.IsNullOrEmpty(str))
        {
            result = string.Empty;
            return true;
        }

        // Cоздаем размер StringBuilder для str, дабы не было преаллокаций памяти при вызове Append
        StringBuilder resultString = new StringBuilder(str.Length);
        // Кэшируем StringBuilder для patternString, дабы не делать выделения памяти при разборе каждого шаблона
        StringBuilder patternString = new StringBuilder();
        StringBuilder curString = resultString;
        foreach (var c in str)
        {
            if (c == '[')
            {
                // Characters now collect in the pattern buffer until ']'. Text after a '[' that is
                // never closed does not reach the result.
                curString = patternString;
                continue;
            }
            else if (c == ']')
            {
                string[] res = patternString.ToString().Split(':');

                try
                {
                    int idx = int.Parse(res[0]) - 1;
                    string param = res[1];
                    if (param == "count")
                        resultString.Append(m_goals[idx].goalValue);
                    else if (param == "value")
                        resultString.Append(m_goals[idx].eqGtConditions[0]);
                    else
                    {
                        result = patternString.ToString();
                        return false;
                    }
                }
                catch
                {
                    result = patternString.ToString();
                    return false;
                }

                // Вместо того, чтобы создавать новый объект перед каждым разборкой patternString, очищаем уже созданный,
                // дабы не делать выделения памяти при разборе каждого шаблона
                patternString.Length = 0;
                // Switching back to the result buffer resumes plain copying after the placeholder.
                curString = resultString;
            }
            else
            {
                curString.Append(c);
            }
        }

        result = resultString.ToString();
        return true;
    }
}
