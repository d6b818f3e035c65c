/*
 * The Win32 SYSTEMTIME layout: eight ushort fields from year to milliseconds, in that order, so it
 * crosses COM as the native struct. Timestamps leave the bridge through FromDateTime, and
 * HistoricalRequest turns StartDate and EndDate back into DateTime with ToDateTime.
 */
using System;
using System.Runtime.InteropServices;

namespace DDFPBridge
{
    [ComVisible(true)]
    [StructLayout(LayoutKind.Sequential)]
    public struct SYSTEMTIME
    {
        public ushort wYear;
        public ushort wMonth;
        public ushort wDayOfWeek;
        public ushort wDay;
        public ushort wHour;
        public ushort wMinute;
        public ushort wSecond;
        public ushort wMilliseconds;

        public void FromDateTime(DateTime dateTime)
        {
            wYear = (ushort)dateTime.Year;
            wMonth = (ushort)dateTime.Month;
            wDayOfWeek = (ushort)dateTime.DayOfWeek;
            wDay = (ushort)dateTime.Day;
            wHour = (ushort)dateTime.Hour;
            wMinute = (ushort)dateTime.Minute;
            wSecond = (ushort)dateTime.Second;
            wMilliseconds = (ushort)dateTime.Millisecond;
        }

        /// <summary>
        /// wDayOfWeek is not read: the date fields fix the day. A zeroed struct has no valid date
        /// and throws ArgumentOutOfRangeException.
        /// </summary>
        public static DateTime ToDateTime(SYSTEMTIME st)
        {
            return new DateTime(st.wYear, st.wMonth, st.wDay, st.wHour, st.wMinute, st.wSecond, st.wMilliseconds);
        }
    }
}
