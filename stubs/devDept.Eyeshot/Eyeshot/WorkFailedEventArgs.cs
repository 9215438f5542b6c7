// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;

namespace devDept.Eyeshot
{
    public class WorkFailedEventArgs : EventArgs
    {
        public WorkUnit WorkUnit { get; }
        public Exception Exception { get; }
        public string Error => Exception?.Message;

        public WorkFailedEventArgs(WorkUnit workUnit, Exception exception)
        {
            WorkUnit = workUnit;
            Exception = exception;
        }
    }
}
