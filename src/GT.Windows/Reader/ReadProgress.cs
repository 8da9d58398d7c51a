namespace GT.Windows.Reader
{
    /// <summary>How far reading a file has got: the step and the page out of the pages.</summary>
    public sealed class ReadProgress
    {
        public ReadProgress(string step, int page, int pages)
        {
            Step = step;
            Page = page;
            Pages = pages;
        }

        public string Step { get; }
        public int Page { get; }
        public int Pages { get; }
    }
}
