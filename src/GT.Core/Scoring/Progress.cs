using System;
using System.Collections.Generic;

namespace GT.Core.Scoring
{
    /// <summary>How an attempt compares with earlier attempts at the same exam and language.</summary>
    public class Progress
    {
        public string Kind;
        public string Message;
        public string MessageHi;

        public static Progress Compare(List<(double W, double A)> prior, double netWpm, double accuracy)
        {
            throw new NotImplementedException();
        }

        public static string ResultPose(bool qualified, string kind)
        {
            throw new NotImplementedException();
        }
    }
}
