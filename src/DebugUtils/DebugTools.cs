/*
 * Diagnostic helpers that write to the Unity log. Info reports memory use and elapsed time
 * relative to the previous call, and parses the iOS major version. DebugAlerts writes
 * pipe-separated time marks, and each mark also triggers a memory report. The static
 * previous-value fields in Info make every report a delta from the call before it.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace DebugUtils
{
    public class Info
    {
        const int CODE_SIZE_TWEAK_KB = 30000;//to form equal results with manual tracked

        private static uint _prevMemValue = 0;
        private static float _prevTime = 0;
        static bool pssAvailable = true;
        public static void LogTaskMemoryUsage(string scope)
        {
            uint value = 0;

            if (Application.platform == RuntimePlatform.Android)
            {
                AndroidJavaObject _nativeMemoryTools = new AndroidJavaObject("android.os.Debug");
                // getPss returns kilobytes, and 30000 / 1024 adds 29 by integer division. Other
                // platforms divide the profiler's byte count by 1024 to get kilobytes.
                value = (uint)_nativeMemoryTools.CallStatic<long>("getPss") + CODE_SIZE_TWEAK_KB / 1024;
            }
            else{
                value = UnityEngine.Profiler.GetTotalAllocatedMemory() / 1024;
            }

            // The unsigned subtraction wraps and the int cast restores the sign: a previous value
            // of 5000 and a new value of 4800 give -200. On the first call, the diff is the whole
            // value.
            int diff = (int)(value - _prevMemValue);
            _prevMemValue = value;

            float curTime = Time.realtimeSinceStartup;
            float diffTime = curTime - _prevTime;

            string msg = string.Format("TaskMemory(pss) for {0}: {1} kb({2} kb), {3}( {4}s )", scope, value, diff, Time.realtimeSinceStartup.ToString("f2"), diffTime.ToString("f2"));
            _prevTime = curTime;
            // Logs only on Android, until a logging failure clears pssAvailable, or in the Windows
            // editor. On other platforms the stored previous values still advance.
            if (Application.platform == RuntimePlatform.Android && pssAvailable)
            {
                try
                {
                    Debug.LogWarning(msg);
                }
                catch
                {
                    pssAvailable = false;
                }
            }
            else if(Application.platform == RuntimePlatform.WindowsEditor) {
                    Debug.LogWarning(msg);
            }
        }

        public static int iOSVersion
        {
            get
            {
                int ver = 0;
                string vertmp = SystemInfo.operatingSystem.Replace("iPhone OS ", string.Empty);
                int dot = vertmp.IndexOf('.');
                // After "iPhone OS " is removed, the text before the first dot is parsed as the
                // major number. If parsing fails, the result stays 0.
                int.TryParse(dot >= 0 ? vertmp.Substring(0, dot) : vertmp, out ver);
                return ver;
            }
        }
    }

    public class DebugAlerts
	{

        public static void LogDebugMark(string message)
        {
            // Fields are the tag, local time, message and seconds since startup, joined by "|".
            // The memory report that follows runs even when marks are off.
            if (ENABLE_MARKS)
                Debug.Log(DEBUG_TIME_MARK + SEPARATOR_FOR_MOBDIAG_MSG + DateTime.Now.ToString(DEBUG_TIME_MSG_FMT) + SEPARATOR_FOR_MOBDIAG_MSG + message + SEPARATOR_FOR_MOBDIAG_MSG + Time.realtimeSinceStartup);
		    Info.LogTaskMemoryUsage(message);
        }

        const string DEBUG_TIME_MARK = "[DEBUG_TIME_MARK]";
        const string SEPARATOR_FOR_MOBDIAG_MSG = "|";
        const string DEBUG_TIME_MSG_FMT = "MMM d HH:mm:ss";


		[DllImport("__Internal")]
		private static extern void NSLogging(string what);
		
		public static void LogToNSLog(string what, string stacktrace, LogType type)
		{
		}
		
		public static void FatalAnimError(string msg, GameObject forObject)
		{
			Debug.LogError("NO ANIMATION FATAL ERROR, REPORT TO ANIMATOR ASAP(WARN: using idle instead) : " + msg, forObject);
		}

		public static void PrintGCWatermark()
		{
			Debug.LogWarning("GC Watermark: " + System.GC.GetTotalMemory(false) + ", Heap : " + UnityEngine.Profiler.usedHeapSize);
		}

		private static bool ENABLE_MARKS = true;
	}
}
