using System;
using UnityEngine;

/// <summary>
/// How long after one of each kind of local notification the next may be sent.
/// </summary>
[Serializable]
public class NotificationParam : GameParamBase
{
    /// <summary>
    /// Minutes; the asset keeps whole minutes, which the getters give as TimeSpans.
    /// </summary>
    [SerializeField] private int _maxEtherMinutes;
    [SerializeField] private int _dailyRewardMinutes;

    /// <summary>
    /// For the notice that the ether wind is full.
    /// </summary>
    public TimeSpan MaxEtherTime { get { return TimeSpan.FromMinutes(_maxEtherMinutes); } }

    public TimeSpan DailyRewardTime { get { return TimeSpan.FromMinutes(_dailyRewardMinutes); } }

    public override void tryValidate()
    {
        clampL(ref _maxEtherMinutes, 0);
        clampL(ref _dailyRewardMinutes, 0);
    }
}
