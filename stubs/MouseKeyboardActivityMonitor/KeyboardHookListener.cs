// Stand-in for the MouseKeyboardActivityMonitor library: the application's keyboard listener. Plain: no
// system hook is installed, so KeyDown and KeyUp are never raised here.
using System;
using System.Windows.Forms;
using MouseKeyboardActivityMonitor.WinApi;

namespace MouseKeyboardActivityMonitor
{
    public class KeyboardHookListener : IDisposable
    {
        public KeyboardHookListener(AppHooker hooker)
        {
        }

        public bool Enabled { get; set; }

        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;

        public void Dispose()
        {
            Enabled = false;
        }
    }
}
