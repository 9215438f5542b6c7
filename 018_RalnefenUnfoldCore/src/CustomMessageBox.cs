using System.Windows.Forms;

namespace RalnefenUnfoldCore
{
    /// <summary>
    /// Message box shown by the main window (UCMessageBox) on behalf of the core; the answer
    /// comes back through UCFDesign.AutoSaveAnswer.
    /// </summary>
    public static class CustomMessageBox
    {
        public static event MessageBoxEventHandler MessageBoxChanged;
        public static event MessageBoxEventHandler MessageBoxClosed;

        internal static void Show(string sMessage, MessageBoxType eType)
        {
            MessageBoxChanged?.Invoke(new MessageBoxEventArgs() { _sMessage = sMessage, _eType = eType });
        }

        internal static void Close(DialogResult answer)
        {
            MessageBoxClosed?.Invoke(new MessageBoxEventArgs());
        }
    }
}
