/*
 * Turns the seconds left before a limit into a display string. It caches the last week, day, hour,
 * minute and second values so text is rebuilt only when they change, and ClearTime resets that
 * cache. A week or more shows weeks, a day or more shows days and hours, and anything less shows
 * hh:mm:ss.
 */
using Data;
using Veltelix.Common;

public partial class TimeChecker
{
	private int _lastw = 0;
	private int _lastd = 0;
	private int _lasth = 0;
	private int _lastm = 0;
	private int _lasts = 0;
	private string lastTimeString = string.Empty;

	public void ClearTime()
	{
		_lastw = 0;
		_lastd = 0;
		_lasth = 0;
		_lastm = 0;
		_lasts = 0;
		lastTimeString = string.Empty;
	}

	public bool CheckAndSetTimer(int timeLimit, int currentTime, out string timeString)
	{
		timeString = lastTimeString;
		int timeLeft = timeLimit - currentTime;
		if(timeLeft < 0)
		{
			// An expired limit returns false without touching the cache.
			timeString = "00:00:00";
			return false;
		}
		// h counts total hours, so the day branch subtracts whole days: 90061 seconds give h 25, d
		// 1, m 1, s 1, which shows as 1 day 1 hour.
		int h = timeLeft / Time.SECONDS_IN_HOUR;
		int d = h / Time.HOURS_IN_DAY;
		int w = d / Time.DAYS_IN_WEEK;
		int m = (timeLeft - h * Time.SECONDS_IN_HOUR) / Time.SECONDS_IN_MINUTE;
		int s = timeLeft - h * Time.SECONDS_IN_HOUR - m * Time.SECONDS_IN_MINUTE;
		if(_lasth != h || _lastm != m || _lasts != s)
		{
			if(w > 0)
			{//在有周的情况下,只显示周
				if(_lastw != w)//只有变化时才重算
					timeString = TextStorage.ParseAndFormat("weeks_left", new object[] { w });
			}
			else if(d > 0)
			{//在有天数时,只显示天和小时
				if(_lastd != d || _lasth != h)
					timeString = TextStorage.ParseAndFormat("days_hours_left", new object[] { d, h - Time.HOURS_IN_DAY * d });
			}
			else if(s != _lasts || m != _lastm || h != _lasth)
			{
				timeString = string.Format("{0:00}:{1:00}:{2:00}", h, m, s);
			}
			_lasth = h;
			_lastm = m;
			_lasts = s;

			_lastw = w;
			_lastd = d;

			lastTimeString = timeString;
		}
		return true;
	}
}
