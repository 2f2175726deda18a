/*
 * Shows a countdown on the attached label to a target time, using a server time sample advanced by
 * local real time since startup. Callers set the limit, the server-time request and an optional
 * prefix, and Update does nothing until the request is set. The countdown shows weeks, days with
 * hours, or hh:mm:ss, and at zero it calls onTimerCompleted.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class TimerBehaviour : MonoBehaviour
{
    [HideInInspector]
    public int currentTime;
    [HideInInspector]
    public int timeTo;
    [HideInInspector]
    public string beforeTimer = string.Empty;

    Logic.ServerTimeRequestTask serverTimeRequest;
    public System.Action onTimerCompleted;
    private UILabel cachedLabel;

    private UILabel timerLabel
    {
        get
        {
            if (cachedLabel == null)
            {
                cachedLabel = gameObject.GetComponent<UILabel>();
            }
            return cachedLabel;
        }
    }

    public int timeLimit { get; private set; }

    int _lastw;
    int _lastd;
    int _lasth;
    int _lastm;
    int _lasts;

    /// <summary>
    /// Returns false once no time remains. For example, 93784 seconds left gives h = 26, d = 1, w =
    /// 0, m = 3 and s = 4, so the label shows one day and 26 - 24 = 2 hours.
    /// </summary>
    bool _checkAndSetTimer()
    {
        int serverTime = serverTimeRequest.serverTime + (Mathf.RoundToInt(Time.realtimeSinceStartup) - serverTimeRequest.localTimeSinceStartup);
        // subHours shifts the server time by whole hours before it is compared with timeLimit.
        int timeRemain = timeLimit - (serverTime + UserData.subHours * 3600);

        if (timeRemain <= 0)
        {
            timerLabel.text = beforeTimer + "00:00:00";
            return false;
        }

        int h = timeRemain / 3600;
        int d = h / 24;
        int w = d / 7;

        int m = (timeRemain - h * 3600) / 60;
        int s = timeRemain - h * 3600 - m * 60;


        // The label is rewritten only when the value it shows would change. The weeks view
        // updates only when w changes, the days view when d or h change.
        if (_lasth != h || _lastm != m || _lasts != s)
        {

            if (w > 0)
            {
                if (_lastw != w)
                {
                    timerLabel.text = beforeTimer + Veltelix.Common.TextStorage.ParseAndFormat("weeks_left", w);
                }
            }
            else
            {
                if (d > 0)
                {
                    if (_lastd != d || _lasth != h)
                    {
                        timerLabel.text = beforeTimer + Veltelix.Common.TextStorage.ParseAndFormat("days_hours_left", d, h - 24 * d);
                    }
                }
                else
                {
                    if (s != _lasts || m != _lastm || h != _lasth)
                    {
                        timerLabel.text = beforeTimer + string.Format("{0:00}:{1:00}:{2:00}", h, m, s);
                    }
                }
            }

            _lasth = h;
            _lastm = m;
            _lasts = s;

            _lastw = w;
            _lastd = d;
        }

        return true;
    }

    public void setTimeTo(int timeTo)
    {
        timeLimit = timeTo;
    }

    public void setServerTime(Logic.ServerTimeRequestTask serverTimeRequest)
    {
        this.serverTimeRequest = serverTimeRequest;
    }

    public void setString(string str)
    {
        beforeTimer = str;
    }

    void Update()
    {
        // Nothing runs until setServerTime supplies a time sample.
        if (serverTimeRequest != null)
        {
            if (!_checkAndSetTimer())
            {
                if (onTimerCompleted != null)
                {
                    // When the countdown ends, the limit moves one day forward before the
                    // callback, so the next frame counts down again. Without a callback the label
                    // stays at zero and a warning is logged each frame.
                    timeLimit += 86400;
                    onTimerCompleted();
                }
                else
                {
                    Debug.LogWarning("onTimerCompleted is empty");
                }
            }
        }
    }
}
