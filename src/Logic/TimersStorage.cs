using UnityEngine;

/// <summary>
/// Moments kept on the device (Unix time) from which something may happen again, e.g. when the
/// Facebook connect reward may be offered; 0 while none was kept.
/// </summary>
public class TimersStorage
{
    public enum Timer
    {
        FACEBOOK_REWARD
    }

    private static TimersStorage s_instance;

    public static TimersStorage Instance
    {
        get
        {
            if (s_instance == null) s_instance = new TimersStorage();
            return s_instance;
        }
    }

    public int GetTimer(Timer timer)
    {
        return PlayerPrefs.GetInt("Timer_" + timer, 0);
    }
}
