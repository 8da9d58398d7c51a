using System;
using System.Collections.Generic;
using System.Linq;

namespace GT.Core.Models
{
    /// <summary>The upcoming typing-test calendar, in India time.</summary>
    public static class NextTests
    {
        static readonly string[] MonthsEn = { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };
        static readonly string[] MonthsHi = { "जनवरी", "फ़रवरी", "मार्च", "अप्रैल", "मई", "जून", "जुलाई", "अगस्त", "सितंबर", "अक्टूबर", "नवंबर", "दिसंबर" };
        static readonly string[] DaysEn = { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };
        static readonly string[] DaysHi = { "रविवार", "सोमवार", "मंगलवार", "बुधवार", "गुरुवार", "शुक्रवार", "शनिवार" };
        static readonly string[] DaysHiShort = { "रवि", "सोम", "मंगल", "बुध", "गुरु", "शुक्र", "शनि" };

        /// <summary>The exams whose test window has not ended yet in India, soonest (or already under way) first.</summary>
        public static List<Exam> ExamsWithUpcoming(IEnumerable<Exam> exams)
        {
            var today = TodayIST();
            return exams.Where(e => e.NextTest != null && LastDay(e.NextTest) >= today)
                .OrderBy(e => e.NextTest.Start.Date)
                .ToList();
        }

        /// <summary>"live" on the day or while the window runs, "soon" within a week, else "later".</summary>
        public static string Urgency(int days)
        {
            if (days <= 0) return "live";
            return days <= 7 ? "soon" : "later";
        }

        /// <summary>A calendar leaf: the weekday(s) on top, the day(s) in the middle, month and year below.</summary>
        public static (string upper, string day, string month) CalendarTile(NextTest test, bool hi)
        {
            var start = test.Start.Date;
            var end = LastDay(test);
            string Weekday(DateTime d) => hi ? DaysHiShort[(int)d.DayOfWeek] : DaysEn[(int)d.DayOfWeek].Substring(0, 3).ToUpperInvariant();
            string Month(DateTime d) => hi ? MonthsHi[d.Month - 1] : MonthsEn[d.Month - 1].Substring(0, 3);
            if (end == start) return (Weekday(start), start.Day.ToString(), Month(start) + " " + start.Year);
            string upper = Weekday(start) + "–" + Weekday(end);
            string day = start.Day + "–" + end.Day;
            string month = start.Month == end.Month && start.Year == end.Year
                ? Month(start) + " " + start.Year
                : Month(start) + "–" + Month(end) + " " + end.Year;
            return (upper, day, month);
        }

        /// <summary>Today's date in India (UTC+5:30), whatever the computer's time zone.</summary>
        public static DateTime TodayIST()
        {
            return DateTime.UtcNow.AddMinutes(330).Date;
        }

        /// <summary>Days from today to the first test day: 0 on the day, negative while the window is under way.</summary>
        public static int DaysUntil(NextTest test, DateTime today)
        {
            return (int)(test.Start.Date - today.Date).TotalDays;
        }

        /// <summary>The number of test days in the window (1 for a single day).</summary>
        public static int Span(NextTest test)
        {
            return (int)(LastDay(test) - test.Start.Date).TotalDays + 1;
        }

        /// <summary>The dates in words: "Tuesday, 12 January 2027", "12–14 January 2027" or "28 January – 3 February 2027".</summary>
        public static string FormatDates(NextTest test, bool hi)
        {
            var months = hi ? MonthsHi : MonthsEn;
            var start = test.Start.Date;
            var end = LastDay(test);
            if (end == start) return (hi ? DaysHi : DaysEn)[(int)start.DayOfWeek] + ", " + start.Day + " " + months[start.Month - 1] + " " + start.Year;
            if (start.Year != end.Year)
                return start.Day + " " + months[start.Month - 1] + " " + start.Year + " – " + end.Day + " " + months[end.Month - 1] + " " + end.Year;
            if (start.Month != end.Month)
                return start.Day + " " + months[start.Month - 1] + " – " + end.Day + " " + months[end.Month - 1] + " " + end.Year;
            return start.Day + "–" + end.Day + " " + months[start.Month - 1] + " " + start.Year;
        }

        static DateTime LastDay(NextTest test)
        {
            var end = (test.End ?? test.Start).Date;
            return end < test.Start.Date ? test.Start.Date : end;
        }
    }
}
