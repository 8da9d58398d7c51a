namespace GT.Core.Typing
{
    /// <summary>One keyboard custom practice offers, with its names, note and language.</summary>
    public class PracticeKeyboard
    {
        public string Id;
        public string En;
        public string Hi;
        public string NoteEn;
        public string NoteHi;
        public string Language;
    }
}
