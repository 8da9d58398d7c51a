using System.Collections.Generic;
using Newtonsoft.Json;

namespace GT.Core.Learn
{
    /// <summary>The learner's saved progress in every course, with the XP earned per day.</summary>
    public class LearnProgress
    {
        [JsonProperty("v")] public int V = 1;
        [JsonProperty("courses")] public Dictionary<string, CourseState> Courses;
        [JsonProperty("days")] public Dictionary<string, double> Days;

        public LearnProgress()
        {
            Courses = new Dictionary<string, CourseState>();
            Days = new Dictionary<string, double>();
        }
    }

    /// <summary>The saved progress in one course: stars, best runs, key counts and certificates.</summary>
    public class CourseState
    {
        [JsonProperty("stars")] public Dictionary<string, int> Stars;
        [JsonProperty("best")] public Dictionary<string, double[]> Best;
        [JsonProperty("keys")] public Dictionary<string, double[]> Keys;
        [JsonProperty("cert")] public Certificate Cert;
        [JsonProperty("pro")] public Certificate Pro;

        public CourseState()
        {
            Stars = new Dictionary<string, int>();
            Best = new Dictionary<string, double[]>();
            Keys = new Dictionary<string, double[]>();
        }
    }

    /// <summary>A practice certificate earned by passing a final test.</summary>
    public class Certificate
    {
        [JsonProperty("id")] public string Id;
        [JsonProperty("date")] public string Date;
        [JsonProperty("wpm")] public double Wpm;
        [JsonProperty("acc")] public double Acc;
        [JsonProperty("name")] public string Name;
    }

    /// <summary>One finished lesson, as it is added to the saved progress.</summary>
    public class LessonRecord
    {
        public string Course;
        public string Lesson;
        public int Stars;
        public double Wpm;
        public double Accuracy;
        public double Xp;
        public Dictionary<string, KeyStat> Keys;
    }
}
