using System;

namespace RalnefenUnfoldCore
{
    /// <summary>
    /// Observer of a mode task (hole creation): errors, progress and the messages of the mode.
    /// </summary>
    public interface IModeTaskObserver
    {
        void NotifyError(Exception ex);
        void SetActionProgressRange(double RangeMin, double RangeMax);
        void NotifyProgress(double Progress, out bool CancelAction);
        bool SendMessage(string Message, object[] Data);
    }

    public interface ITextBoxObserver
    {
        void SetIsVisible(bool NewValue);
    }
}
