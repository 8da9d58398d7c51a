using System;
using System.Collections.Generic;

namespace GT.Core.Models
{
    /// <summary>The upcoming typing-test calendar, in India time.</summary>
    public static class NextTests
    {
        public static List<Exam> ExamsWithUpcoming(IEnumerable<Exam> exams)
        {
            throw new NotImplementedException();
        }

        public static string Urgency(int days)
        {
            throw new NotImplementedException();
        }

        public static (string upper, string day, string month) CalendarTile(NextTest test, bool hi)
        {
            throw new NotImplementedException();
        }

        public static DateTime TodayIST()
        {
            throw new NotImplementedException();
        }

        public static int DaysUntil(NextTest test, DateTime today)
        {
            throw new NotImplementedException();
        }

        public static int Span(NextTest test)
        {
            throw new NotImplementedException();
        }

        public static string FormatDates(NextTest test, bool hi)
        {
            throw new NotImplementedException();
        }
    }
}
