namespace GT.Core.Learn
{
    /// <summary>One key press of a typed unit: the key id to press, the physical key and its Shift key.</summary>
    public class KeyStep
    {
        public string Id;
        public string Code;
        public string ShiftCode;
        public bool Shift;
    }
}
