using System;
using System.Windows;
using System.Windows.Controls;

namespace GT.Windows.Views.Games
{
    // A stage's view and its per-frame update.
    public interface IRoad
    {
        FrameworkElement View { get; }
        /// <summary>
        /// Called each frame. StageTick is a struct, so each call gets its own copy.
        /// </summary>
        void Tick(StageTick t);
    }

    // The state handed to a road each frame.
    public struct StageTick
    {
        public double Progress;
        public double Ms;
        public bool Started;
        public double? DoneMs;
    }
}
