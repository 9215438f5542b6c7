// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;

namespace devDept.Eyeshot
{
    public class WorkCompletedEventArgs : EventArgs
    {
        public WorkUnit WorkUnit { get; }

        public WorkCompletedEventArgs(WorkUnit workUnit) { WorkUnit = workUnit; }
    }
}
