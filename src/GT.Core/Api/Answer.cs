namespace GT.Core.Api
{
    /// <summary>A server answer: the value on success, else an error code.</summary>
    public class Answer<T>
    {
        public bool Ok { get; set; }
        public string Error { get; set; }
        public T Value { get; set; }
    }
}
