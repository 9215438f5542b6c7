// Stand-in for the MouseKeyboardActivityMonitor library: the hook on this application's own thread that a
// KeyboardHookListener listens through.
namespace MouseKeyboardActivityMonitor.WinApi
{
    public class AppHooker
    {
    }
}
