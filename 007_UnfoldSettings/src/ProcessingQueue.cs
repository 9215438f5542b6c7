/*
 * Keeps a static first-in, first-out list of pending unfold operations. Callers add with
 * AddProcessing, call StartProcessing to mark and read the head, then call FinishProcessing to
 * drop it. Starting does not remove the entry, so calling it twice returns the same type.
 */
using System.Collections.Generic;

namespace UnfoldSettings
{
    public class UnfoldProcess
    {
        public EditingType _editingType;
        public bool _bInProgress;

        public UnfoldProcess(EditingType EType)
        {
            _editingType = EType;
            _bInProgress = false;
        }
    }

    public static class ProcessingQueue
    {
        private static List<UnfoldProcess> _lProcessingStack = new List<UnfoldProcess>();

        public static void AddProcessing(EditingType ed)
        {
            _lProcessingStack.Add(new UnfoldProcess(ed));
        }

        public static EditingType StartProcessing()
        {
            if (_lProcessingStack.Count > 0)
            {
                _lProcessingStack[0]._bInProgress = true;
                return _lProcessingStack[0]._editingType;
            }
            // An empty queue yields EditingType.None, and in that case GetCurrentProcessing
            // returns null.
            return (EditingType.None);
        }

        public static void FinishProcessing()
        {
            if (_lProcessingStack.Count > 0)
            {
                _lProcessingStack.RemoveAt(0);
            }
        }

        public static UnfoldProcess GetCurrentProcessing()
        {
            if (_lProcessingStack.Count > 0)
            {
                return (_lProcessingStack[0]);
            }
            return null;
        }
    }
}
