/*
 * Schedules local notifications through an Android system-utils object: login reminders, a
 * reminder for when ether reaches its cap, and a daily reward reminder. Start registers the
 * singleton and finishes initialization after localization, filling the linked text fields. Until
 * then, and until DataSync has a working copy, every push is skipped. OnPause and OnQuit push
 * login and max-ether reminders. Each push goes through TryPush, which either replaces an existing
 * notification with the same tag or applies a cooldown check, then schedules the message and
 * records its time in LocalData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Veltelix.Common;
using UnityEngine;

public class NotificationsCore : MonoBehaviour {
  private ISystemUtils m_systemUtils;

  private bool m_isInit;

  public bool TestMode { get; set; }
  public bool DebugLog { get; set; }

  private static string Day1Tag = "DAY_1";
  private static string Day2Tag = "DAY_2";
  private static string Week1Tag = "WEEK_1";
  private static string Week2Tag = "WEEK_2";
  private static string MaxEtherTag = "MAX_ETHER";
  private static string DailyRewardTag = "DAILY_REWARD";

  /// <summary>
  /// 1440 minutes; multiplied by a day count to get a delay in minutes.
  /// </summary>
  private const int MinutesPerDay = 60 * 24;

  [TextStorage.Link("push_notification_text_1day")]
  private static string Day1Text;

  [TextStorage.Link("push_notification_text_2day")]
  private static string Day2Text;

  [TextStorage.Link("push_notification_text_1week")]
  private static string Week1Text;

  [TextStorage.Link("push_notification_text_2week")]
  private static string Week2Text;

  [TextStorage.Link("push_notification_maxEther")]
  private static string MaxEtherText;

  [TextStorage.Link("push_notification_dailyReward")]
  private static string DailyRewardText;

  private static NotificationsCore s_instance;
  public static NotificationsCore Singleton { get { return s_instance; } }

  /// <summary>
  /// Every push requires the singleton, its completed Start, and DataSync initialized with a
  /// working copy of user stats.
  /// </summary>
  private static bool IsValid {
    get { return s_instance != null && s_instance.m_isInit && DataSync.IsInit && DataSync.UserStats.HasWorkingCopy; }
  }

  /// <summary>
  /// The singleton is registered at once, but m_isInit is set only after localization is ready and
  /// the text links are filled, so earlier pushes are skipped.
  /// </summary>
  public IEnumerator Start() {
    s_instance = this;

    m_systemUtils = new AndroidSystemUtils();

    while (!Localization._isInit) {
      yield return null;
    }

    TextStorage.CreateLinks(GetType());
    m_isInit = true;
  }

  public static void OnPause(bool pause) {
    if (IsValid) {
      s_instance.PushLoginNotifications();
    }
    // Called outside the IsValid check because PushMaxEtherNotification checks validity itself.
    PushMaxEtherNotification();
  }

  public static void OnQuit() {
    if (IsValid) {
      s_instance.PushLoginNotifications();
    }
    PushMaxEtherNotification();
  }

  public static void PushMaxEtherNotification() {
    if (!IsValid) {
      return;
    }

    var maxEther = GameParamStorage.mgCommonParam.etherWindCap;

    if (UserData.EtherWindTimer.IsActive && UserData.Stats.EtherWind < maxEther) {
      var ethersToMax = maxEther - UserData.Stats.EtherWind;

      // The current unit finishes after TimeLeft and each remaining unit takes TimeLimit. For
      // example, cap 100, ether 97, TimeLimit 600 and TimeLeft 120 give 3 units to go and
      // 600*2+120 = 1320 seconds. 1320/60 = 22, plus 1 gives 23 minutes, rounding up past the cap
      // time.
      var secondsLeft = UserData.EtherWindTimer.TimeLimit * (ethersToMax - 1) + UserData.EtherWindTimer.TimeLeft;
      int minutesLeft = secondsLeft / 60 + 1;
      bool res = s_instance.TryPush(MaxEtherText, (int)minutesLeft, MaxEtherTag, GameParamStorage.notificationParam.MaxEtherTime);

      if (Singleton.DebugLog) {
        Debug.Log($"Delta ether {ethersToMax}, secondsLeft {secondsLeft}, minutesLeft {minutesLeft}");
        Debug.Log($"PUSH-NOTIFICATION {(!res ? "Fail" : "Success")}: Max Ether. Test mode {s_instance.TestMode}. Time {(int)minutesLeft}. " +
                  $"Tag {MaxEtherTag}. Cooldown {GameParamStorage.notificationParam.MaxEtherTime}.");
      }
    }
  }

  public static void PushDailyRewardNotification() {
    if (!IsValid) {
      return;
    }

    // In test mode the delay is 1 minute instead of 1440.
    int multi = s_instance.TestMode ? 1 : MinutesPerDay;

    bool res = s_instance.TryPush(DailyRewardText, 1 * multi, DailyRewardTag, GameParamStorage.notificationParam.DailyRewardTime);

    if (Singleton.DebugLog) {
      Debug.Log($"PUSH-NOTIFICATION {(!res ? "Fail" : "Success")}: Daily reward. Test mode {s_instance.TestMode}. Time {1 * multi}. " +
                $"Tag {DailyRewardTag}. Cooldown {GameParamStorage.notificationParam.DailyRewardTime}.");
    }
  }

  void PushLoginNotifications() {
    if (!IsValid) {
      return;
    }

    // Reminders at 1, 2, 7 and 14 days (minutes in test mode), each with zero cooldown, so the
    // cooldown check never blocks them. For example, the two-week reminder is 14*1440 = 20160
    // minutes away normally, or 14 minutes in test mode.
    int multi = TestMode ? 1 : MinutesPerDay;

    bool res = false;
    res = TryPush(Day1Text, 1 * multi, Day1Tag, TimeSpan.Zero);
    if (DebugLog) {
      Debug.Log($"PUSH-NOTIFICATION {(!res ? "Fail" : "Success")}: Login. Test mode {s_instance.TestMode}. Time {1 * multi}. Tag {Day1Tag}. Cooldown {TimeSpan.Zero}.");
    }

    res = TryPush(Day2Text, 2 * multi, Day2Tag, TimeSpan.Zero);
    if (DebugLog) {
      Debug.Log($"PUSH-NOTIFICATION {(!res ? "Fail" : "Success")}: Login. Test mode {s_instance.TestMode}. Time {2 * multi}. Tag {Day2Tag}. Cooldown {TimeSpan.Zero}.");
    }

    res = TryPush(Week1Text, 7 * multi, Week1Tag, TimeSpan.Zero);
    if (DebugLog) {
      Debug.Log($"PUSH-NOTIFICATION {(!res ? "Fail" : "Success")}: Login. Test mode {s_instance.TestMode}. Time {7 * multi}. Tag {Week1Tag}. Cooldown {TimeSpan.Zero}.");
    }

    res = TryPush(Week2Text, 14 * multi, Week2Tag, TimeSpan.Zero);
    if (DebugLog) {
      Debug.Log($"PUSH-NOTIFICATION {(!res ? "Fail" : "Success")}: Login. Test mode {s_instance.TestMode}. Time {14 * multi}. Tag {Week2Tag}. Cooldown {TimeSpan.Zero}.");
    }
  }

  /// <summary>
  /// Returns false for an empty tag or message. When a notification with the same tag and message
  /// is cancelled, the new one is scheduled without a cooldown check. Otherwise the stored span for
  /// the tag decides availability. On success the time is saved to LocalData immediately.
  /// </summary>
  bool TryPush(string message, int minutes, string tag, TimeSpan cooldown) {
    if (string.IsNullOrEmpty(tag) || string.IsNullOrEmpty(message)) {
      return false;
    }

    bool wasCanceled = m_systemUtils.CancelLocalNotifications(tag, message) > 0; // iOS doesn't support canceling by tag
    bool isAvailable = wasCanceled;
    if (!wasCanceled) {      
      TimeSpan lastTime;
      // Allowed when nothing is stored for the tag, when the span exceeds a positive cooldown,
      // when the cooldown is zero, or when the span is negative (also logged as an error).
      if (!LocalData.Instance.TryGetNotificationTimeSpan(tag, out lastTime) || (lastTime > cooldown && cooldown > TimeSpan.Zero) || (cooldown == TimeSpan.Zero || lastTime < TimeSpan.Zero)) {
        if (DebugLog) {
          Debug.Log($"NEW PUSH MSG: Tag {tag}. Minutes {minutes}. Delta time {lastTime}");
        }
        if (lastTime < TimeSpan.Zero && DebugLog) {
          Debug.LogError($"PUSH MSG not canceled. Tag {tag}. Minutes {minutes}. Delta time {lastTime}");
        }

        isAvailable = true;
      }
    }
    else if (DebugLog) {
      Debug.Log($"CANCEL AND PUSH MSG: Tag {tag}. Minutes {minutes}.");
    }

    if (isAvailable) {
      // The notification time uses local time, and that same moment is stored under the tag.
      DateTime dateTime = DateTime.Now.AddMinutes(minutes);
      m_systemUtils.ScheduleLocalNotification(message, dateTime, tag);

      if (!string.IsNullOrEmpty(tag)) {
        LocalData.Instance.SetNotificationTime(tag, dateTime);
        LocalData.Save();
        if (DebugLog) {
          Debug.Log($"Set notification time {tag} {dateTime}");
        }
      }
    }

    return isAvailable;
  }

}
