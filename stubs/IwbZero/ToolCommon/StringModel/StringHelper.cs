// Stands in for the IwbZero framework: string helpers (also usable as extensions).
using System;

namespace IwbZero.ToolCommon.StringModel
{
    public static class StringHelper
    {
        public static bool IsEmpty(this string value) => string.IsNullOrEmpty(value);

        public static bool IsNotEmpty(this string value) => !string.IsNullOrEmpty(value);

        /// <summary>The text ending with <paramref name="end"/> (appended when missing).</summary>
        public static string Ew(this string value, string end) =>
            value == null || value.EndsWith(end) ? value : value + end;

        /// <summary>Upper case and trimmed ("" for null).</summary>
        public static string UAndT(this string value) => (value ?? "").Trim().ToUpperInvariant();

        /// <summary>Minutes from <paramref name="start"/> to <paramref name="end"/>, to two decimals.</summary>
        public static decimal GetTimeSpanMinute(DateTime start, DateTime end) =>
            Math.Round((decimal)(end - start).TotalMinutes, 2);
    }
}
