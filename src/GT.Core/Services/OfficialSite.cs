namespace GT.Core.Services
{
    /// <summary>An official website or notice an exam's rules come from.</summary>
    public class OfficialSite
    {
        public string Url { get; set; }
        public string Name { get; set; }
    }
}
