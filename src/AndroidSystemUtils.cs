/*
 * Passes local notification scheduling and cancelling to the Android side through AndroidBridge
 * calls, converting fire times to milliseconds after TimeManager.originTime.
 */
using UnityEngine;
using System;
using AndroidUtils;
using SharedTypes;

public class AndroidSystemUtils : ISystemUtils
{
	public AndroidSystemUtils()
	{
	}
	
	public int CancelLocalNotifications(string tag, string message)
	{
		// Returns 0 when no tag is given and nothing is sent; otherwise it returns 1 right after
		// the bridge call.
		if (String.IsNullOrEmpty(tag)) 
			return 0;
		
		Debug.Log("Cancel notification " + tag);
		AndroidBridge.Instance().Call("cancelNotification", new object[] { tag });
		return 1;
	}
	public static long convertDateTimeToAndroidTime(DateTime dateTime)
	{
		// Rounds to whole seconds before scaling: 90.6 s after originTime becomes 91, then 91000
		// ms.
		return Convert.ToInt64((dateTime.ToUniversalTime() - TimeManager.originTime).TotalSeconds) * 1000;
	}
	
	public void ScheduleLocalNotification (string message, DateTime fireTime, string tag)
	{
		Debug.Log("schedule notification " + message + " [" + tag + "] at " + fireTime.ToString ());
		AndroidBridge.Instance().Call("setNotification", new object[]{tag, message, convertDateTimeToAndroidTime(fireTime)});
	}
}
