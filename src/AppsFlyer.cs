/*
 * Sends analytics events through the Android bridge method "TrackAppsFlyer". The static
 * constructor builds a table once, mapping each TrackingEvent to the text of its Display
 * attribute; the enum name is used when the attribute is absent. TrackEvent looks up that text by
 * the enum's integer value and sends it with an optional amount, but only while SEND_ENABLED is
 * true. TrackFirstEventOnlyAuto records each event name in PlayerPrefs, so it is sent once per
 * stored preferences.
 */
using System;
using System.Reflection;

using UnityEngine;

/// <summary>
/// Attribute holding the text sent for a TrackingEvent member.
/// </summary>
public class Display : System.Attribute
{
    public string desc;

    public Display(string name)
    {
        this.desc = name;
    }
}
	
public static class AppsFlyer {

    /// <summary>
    /// The sent names come from the Display strings exactly as written, not from the member names.
    /// </summary>
    public enum TrackingEvent
    {
        [Display("Splash Screen")]
        SplashScreen,
        [Display("Tutorial Started")]
        TutorialStarted,
        [Display("Tutorial Finished")]
        TutorialFinished,
        [Display("Facebook Connected")]
        FacebookConnected,
        [Display("First Payment")]
        FirstPayment,
        [Display("Payment")]
        Payment,
        [Display("Cuztom")]
        Custom,
    }

    const string PLAYER_PREFS_KEY_TRACKED_FIRST_PURCHASE = "FirstPurchaseTracked";
    static bool EDITOR_LOG_EVENTS = false;
    static public bool SEND_ENABLED = true;

    /// <summary>
    /// Indexed by the enum's integer value; this works because the members are implicit 0..6 and
    /// Enum.GetValues returns them in that order, so index i matches (int)evt.
    /// </summary>
    static string[] _evtEnumToNameMap;
	
    static AppsFlyer()
    {
        InitEnumMapper();
    }

    private static string GetNameFromAttribute(Enum enumVal)
    {
        Type type = enumVal.GetType();
        MemberInfo[] memInfo = type.GetMember(enumVal.ToString());
        // Uses the first Display attribute on the enum member; without one, the enum name itself
        // is sent.
        object[] attributes = memInfo[0].GetCustomAttributes(typeof(Display), false);
        return attributes.Length > 0
            ? ((Display)attributes[0]).desc
            : enumVal.ToString();
    }

    private static void InitEnumMapper()
    {
        var values = Enum.GetValues(typeof(TrackingEvent));
        int count = values.Length;
        _evtEnumToNameMap = new string[count];
        for(int i = 0; i < count; i++)
        {
            _evtEnumToNameMap[i] = GetNameFromAttribute((TrackingEvent)values.GetValue(i));
        }
    }

    public static void TrackFirstEventOnlyAuto(TrackingEvent evt, string amount = "")
    {
        // The PlayerPrefs key is the enum name, e.g. "FirstPayment", so any later call for that
        // event is skipped.
        if(!UnityEngine.PlayerPrefs.HasKey(evt.ToString()))
        {
            TrackEvent(evt, amount);
            // The flag is written and saved after sending; it is set even when SEND_ENABLED was
            // false and nothing was actually sent.
            UnityEngine.PlayerPrefs.SetInt(evt.ToString(), 1);
            UnityEngine.PlayerPrefs.Save();
        }
    }
	
    static void SendEvent(string evt, string amount)
    {
        if(SEND_ENABLED)
        {
            AndroidUtils.AndroidBridge.Instance().Call("TrackAppsFlyer", evt, amount);
        }
    }
	
    public static void TrackEvent(TrackingEvent evt)
    {
        TrackEvent(evt, string.Empty);
    }
    
    public static void TrackEvent(TrackingEvent evt, string amount)
    {
        var evtNameString = _evtEnumToNameMap[(int)evt];
        SendEvent(evtNameString, amount);
    }
}
