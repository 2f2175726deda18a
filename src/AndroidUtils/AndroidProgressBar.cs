/*
 * Static helpers for the native Android progress indicator; each one forwards to the AndroidBridge
 * singleton, so each call is dropped when no activity is available.
 */
using AndroidUtils;
using UnityEngine;

namespace AndroidUtils
{
    class AndroidProgressBar
    {
        public static void setVisibility(bool visibility)
        {
            AndroidBridge.Instance().setProgressBarVisible(visibility);
        }
        
        //x and y values in range [0, 1]
        public static void setRelativePosition(float x, float y)
        {
            // Both coordinates are packed into one object array, which the params parameter of
            // Call forwards unchanged as two arguments.
            AndroidBridge.Instance().Call("setProgressBarRelativePos", new object[] {x, y});
        }
        
        public static bool isVisible()
        {
            return AndroidBridge.Instance().isProgressBarVisible();
        }
        
        public static void setLarge()
        {
            // Large and small styles are the same bridge call with true or false.
            AndroidBridge.Instance().setProgressBarStyleLarge(true);
        }
        
        public static void setSmall()
        {
            AndroidBridge.Instance().setProgressBarStyleLarge(false);
        }
    }
}
