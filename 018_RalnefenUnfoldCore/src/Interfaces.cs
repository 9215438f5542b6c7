using System;

namespace RalnefenUnfoldCore
{
    /// <summary>
    /// Observer of a mode task (hole creation): its errors and the messages of the mode.
    /// </summary>
    public interface IModeTaskObserver
    {
        void NotifyError(Exception ex);
        bool SendMessage(string Message, object[] Data);
    }

    /// <summary>
    /// Observer of a text box of the core; nothing of the core calls it yet, so it has no members.
    /// </summary>
    public interface ITextBoxObserver
    {
    }
}
