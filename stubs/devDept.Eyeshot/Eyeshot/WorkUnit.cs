// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.ComponentModel;

namespace devDept.Eyeshot
{
    /// <summary>
    /// A job run by Workspace.StartWork (or directly by DoWork()): DoWork does the work, then
    /// WorkCompleted, WorkFailed or WorkCancelled is called with the document that ran it.
    /// </summary>
    public abstract class WorkUnit
    {
        /// <summary>The document running this unit (null when DoWork() is called directly).</summary>
        internal Control.Workspace Owner { get; set; }

        /// <summary>The work itself; worker and doWorkEventArgs carry progress and cancellation.</summary>
        protected virtual void DoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs) { }

        /// <summary>Runs the work here and now, without a document.</summary>
        public void DoWork()
        {
            BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            DoWork(worker, new DoWorkEventArgs(null));
        }

        internal void Run(BackgroundWorker worker, DoWorkEventArgs e) { DoWork(worker, e); }

        protected virtual void WorkCompleted(Environment viewportLayout) { }

        protected virtual void WorkFailed(Environment viewportLayout) { }

        protected virtual void WorkCancelled(Environment viewportLayout) { }

        internal void RaiseCompleted(Environment env) { WorkCompleted(env); }
        internal void RaiseFailed(Environment env) { WorkFailed(env); }
        internal void RaiseCancelled(Environment env) { WorkCancelled(env); }

        /// <summary>Reports the progress (value of max) through worker when given.</summary>
        public void UpdateProgress(int value, int max, string text, BackgroundWorker worker = null, bool forceUpdate = false)
        {
            if (worker != null && worker.WorkerReportsProgress)
                worker.ReportProgress(max > 0 ? Math.Max(0, Math.Min(100, (int)(100L * value / max))) : 0, text);
        }
    }
}
