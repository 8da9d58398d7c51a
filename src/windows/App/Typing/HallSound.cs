using System;

namespace GT.Windows.Typing
{
    /// <summary>The synthesised sound of other candidates typing in an exam hall.</summary>
    public static class HallSound
    {
        public static bool On => throw new NotImplementedException();

        public static void SetOn(bool on)
        {
            throw new NotImplementedException();
        }

        public static void Switch(bool on, int candidates = 4)
        {
            throw new NotImplementedException();
        }

        public static void Playing(bool playing)
        {
            throw new NotImplementedException();
        }

        public static void RenderWav(string path)
        {
            throw new NotImplementedException();
        }
    }
}
