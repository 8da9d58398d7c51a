/*
 * Turns a new result and the user's earlier results into one progress message, in English and
 * Hindi, plus a kind code that ResultPose maps to a mascot pose. Compare checks the cases in a
 * fixed order: first test, speed record, accuracy record, then the gap from the recent average. So
 * a test that beats both records reports only the speed record. Every figure is printed through
 * Show, which rounds to two decimals the way the website does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GT.Core.Text;

namespace GT.Core.Scoring
{
    /// <summary>How an attempt compares with earlier attempts at the same exam and language.</summary>
    public class Progress
    {
        public string Kind;
        public string Message;
        public string MessageHi;

        /// <summary>Compares with the earlier attempts (newest first): a speed record, an accuracy record, or against the recent average.</summary>
        public static Progress Compare(List<(double W, double A)> prior, double netWpm, double accuracy)
        {
            if (prior == null || prior.Count == 0)
                return new Progress
                {
                    Kind = "first",
                    Message = "Your first test of this exam. Take more to see your progress here.",
                    MessageHi = "इस परीक्षा का आपका पहला टेस्ट। अपनी प्रगति देखने के लिए और टेस्ट दें।",
                };
            // Records need a strictly higher value, so tying the best speed falls through to the
            // accuracy check.
            double best = prior.Max(p => p.W);
            if (netWpm > best)
                return new Progress
                {
                    Kind = "record",
                    Message = "New personal best: " + Show(netWpm) + " wpm net, up from " + Show(best) + ".",
                    MessageHi = "नया पर्सनल बेस्ट: नेट " + Show(netWpm) + " wpm, पहले " + Show(best) + " था।",
                };
            double bestAccuracy = prior.Max(p => p.A);
            if (accuracy > bestAccuracy)
                return new Progress
                {
                    Kind = "accuracy",
                    Message = "Your most accurate test yet: " + Show(accuracy) + "%, up from " + Show(bestAccuracy) + "%.",
                    MessageHi = "अब तक का सबसे शुद्ध टेस्ट: " + Show(accuracy) + "%, पहले " + Show(bestAccuracy) + "% था।",
                };
            // The recent average uses up to the first five entries, which the caller passes newest
            // first. With fewer than five, all are used. Example: W of 40, 44 and 38 gives an
            // average of 40.67, so a net 42 that breaks no record gives change 1.33 and "better".
            double average = prior.Take(5).Average(p => p.W);
            double change = netWpm - average;
            if (change > 0)
                return new Progress
                {
                    Kind = "better",
                    Message = Show(change) + " wpm above your recent average of " + Show(average) + ".",
                    MessageHi = "आपके हाल के औसत " + Show(average) + " से " + Show(change) + " wpm ज़्यादा।",
                };
            // Only an exact match with the average reaches "same".
            if (change < 0)
                return new Progress
                {
                    Kind = "slower",
                    Message = Show(-change) + " wpm below your recent average of " + Show(average) + ". One slow test is normal; keep going.",
                    MessageHi = "आपके हाल के औसत " + Show(average) + " से " + Show(-change) + " wpm कम। एक धीमा टेस्ट आम बात है; लगे रहें।",
                };
            return new Progress
            {
                Kind = "same",
                Message = "Right on your recent average of " + Show(average) + " wpm.",
                MessageHi = "ठीक आपके हाल के औसत " + Show(average) + " wpm पर।",
            };
        }

        /// <summary>The mascot's pose for the result: cheering a record or a pass, comforting otherwise.</summary>
        public static string ResultPose(bool qualified, string kind)
        {
            // A speed record gets "wow" even when the test was not qualified, because this check
            // runs before the qualified check.
            if (kind == "record") return "wow";
            if (qualified) return kind == "accuracy" ? "joy" : "cheer";
            if (kind == "better" || kind == "accuracy") return "wink";
            if (kind == "slower") return "sad";
            return "hug";
        }

        /// <summary>
        /// Rounds to two decimals with halves going up, then prints in JavaScript's shortest form.
        /// Example: 41.666 becomes 4166.6, then 4167, then "41.67". 40.5 prints as "40.5", not
        /// "40.50".
        /// </summary>
        private static string Show(double x) => Js.ToJsString(Js.Round(x * 100) / 100);
    }
}
