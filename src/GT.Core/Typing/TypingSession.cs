using System;

namespace GT.Core.Typing
{
    /// <summary>The typing engine of one test: clock, keys, rules, pauses and the finished attempt.</summary>
    public class TypingSession
    {
        public TypingSession(SessionOptions opts, ITypingBox box)
        {
            throw new NotImplementedException();
        }

        public event Action Click;

        public SessionOptions Opts { get; }

        public bool SoundOn { get; set; }

        public string TypedText => throw new NotImplementedException();

        public int PassageWords => throw new NotImplementedException();

        public bool IsPaused => throw new NotImplementedException();

        public void Tick()
        {
            throw new NotImplementedException();
        }

        public SessionView Snapshot()
        {
            throw new NotImplementedException();
        }

        public void Pause()
        {
            throw new NotImplementedException();
        }

        public void Resume()
        {
            throw new NotImplementedException();
        }

        public void Finish()
        {
            throw new NotImplementedException();
        }

        public void Discard()
        {
            throw new NotImplementedException();
        }
    }
}
