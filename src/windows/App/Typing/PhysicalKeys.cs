using System;
using System.Windows;

namespace GT.Windows.Typing
{
    /// <summary>Tracks the physical key last pressed in a window, as a DOM-style code whatever the OS layout.</summary>
    public sealed class PhysicalKeys
    {
        public string LastCode { get; private set; }

        public void Attach(Window window)
        {
            throw new NotImplementedException();
        }

        public void Detach()
        {
            throw new NotImplementedException();
        }
    }
}
