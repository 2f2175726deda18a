/*
 * Weather flags combined by bitwise OR, where All (-1) sets every bit and None clears all of them.
 */
using System;

[Flags]
public enum WeatherType
{
    None = 0,
    All = -1,
    Day = 1,
    Sunset = 2,
    Night = 4,
    Sunrise = 8,
    DayRain = 16
}
