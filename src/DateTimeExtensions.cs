/*
 * Extension methods that clamp a DateTime to the first or last millisecond of its calendar day.
 */
using System;

public static class DateTimeExtensions
{
    public static DateTime EndOfDay(this DateTime date)
    {
        return new DateTime(date.Year,date.Month,date.Day,23,59,59,999);
    }
    public static DateTime StartOfDay(this DateTime date)
    {
		return new DateTime(date.Year,date.Month,date.Day,0,0,0,0);
    }
}
