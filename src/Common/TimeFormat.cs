/*
 * Turns a TimeSpan into localized text of weeks or days, hours, minutes and seconds joined by
 * single spaces. It uses TextStorage format keys with separate singular and plural entries.
 */
using System;
using System.Text;

using Veltelix.Common;

namespace Common
{
    public static class TimeFormat
    {
        #region --- CUSTOM PRIMITIVES ---
        // ========================= //
        // CUSTOM PRIMITIVE TYPES
        // ========================= //

        public const int DAYS_PER_WEEK = 7;


        #endregion

        #region --- Methodes Public ---
        // ========================== //
        // METHODES PUBLIC
        // ========================== //

        public static string round(TimeSpan time)
        {
            // in days
            StringBuilder text = new StringBuilder(64);

            // Whole weeks are shown only when the day count divides by seven: 14 days gives 2
            // weeks, while 10 days stays 10 days. Zero days also lands here and is then skipped.
            if (time.Days % DAYS_PER_WEEK == 0)
            {
                _appendStrTimeFormat(text, (int)(time.Days / DAYS_PER_WEEK), "TIME_FORMAT_ONE_WEEK", "TIME_FORMAT_FEW_WEEKS");
            }
            else
            {
                _appendStrTimeFormat(text, (int)(time.Days), "TIME_FORMAT_ONE_DAY", "TIME_FORMAT_FEW_DAYS");
            }

            _appendStrTimeFormat(text, (int)(time.Hours), "TIME_FORMAT_ONE_HOUR", "TIME_FORMAT_FEW_HOURS");
            _appendStrTimeFormat(text, (int)(time.Minutes), "TIME_FORMAT_ONE_MINUTE", "TIME_FORMAT_FEW_MINUTES");
            _appendStrTimeFormat(text, (int)(time.Seconds), "TIME_FORMAT_ONE_SECOND", "TIME_FORMAT_FEW_SECONDS");

            return text.ToString();
        }

        /// <summary>
        /// Zero units are left out, so a zero TimeSpan yields an empty string; a value of exactly 1
        /// takes the singular key.
        /// </summary>
        private static void _appendStrTimeFormat(StringBuilder sb, int value, string strSingle, string strMulti)
        {
            if (value == 0)
                return;
            
            if (sb.Length != 0)
                sb.Append(" ");
    
            if (value == 1)
                sb.Append(TextStorage.ParseAndFormat(strSingle, 1));
            else
                sb.Append(TextStorage.ParseAndFormat(strMulti, value));
        }

        #endregion
    }
}
