/*
 * Holds the argument classes that the core's events pass to their handlers: the list of bend
 * radius rows, the result of an unfold, and the message box text and buttons.
 */
using System.Collections.Generic;

namespace RalnefenUnfoldCore
{
    public class EditRadiusEventArgs
    {
        public List<EditRadius> _value { get; set; }

        public EditRadiusEventArgs(List<EditRadius> value)
        {
            _value = value;
        }
    }

    /// <summary>
    /// Raised by UCFUnfold.Unfold once the flat pattern file is written.
    /// </summary>
    public class UnfoldEndEventArgs
    {
        public string FilePath { get; set; }
        public int ExternalContourEntitiesCount { get; set; }
    }

    public class MessageBoxEventArgs
    {
        public string _sMessage { get; set; }
        public MessageBoxType _eType { get; set; }
    }
}
