using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace BrideVel.Example
{
    /// <summary>
    /// Does what the COM container does with the ActiveX control: creates UCAXRalnefenUnfold in a
    /// window, sets an observer that prints what the control reports, calls SetCulture, then runs
    /// the actions named on the command line, each as Action or Action=Parameter, in order. The
    /// asynchronous actions go through StartAsyncAction, the others through ExecuteAction; the
    /// parameter of Unfold is the destination folder (UnfoldDestFolder).
    /// </summary>
    internal static class Program
    {
        // The actions StartAsyncAction takes; ExecuteAction takes the others.
        private static readonly ActionTypeEnum[] AsyncActions =
        {
            ActionTypeEnum.Unfold, ActionTypeEnum.Import, ActionTypeEnum.CheckAutosave, ActionTypeEnum.SaveAs, ActionTypeEnum.ExecuteScript
        };

        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: BrideVel.Example Action[=Parameter] ...  (e.g. Import=part.luf Unfold=outfolder)");
                return 2;
            }

            ConsoleObserver observer = new ConsoleObserver();
            using (Form form = new Form { ClientSize = new Size(900, 560), Text = "BrideVel host" })
            {
                UCAXRalnefenUnfold control = new UCAXRalnefenUnfold { Dock = DockStyle.Fill };
                form.Controls.Add(control);
                control.Observer = observer;
                control.SetCulture("");

                form.Shown += (sender, e) => form.BeginInvoke(new Action(() =>
                {
                    Pump(() => false, 1);
                    foreach (string arg in args)
                    {
                        RunAction(control, observer, arg);
                    }
                    form.Close();
                }));
                Application.Run(form);
            }
            return observer.Errors == 0 ? 0 : 1;
        }

        private static void RunAction(UCAXRalnefenUnfold control, ConsoleObserver observer, string arg)
        {
            int iEqual = arg.IndexOf('=');
            string sName = iEqual < 0 ? arg : arg.Substring(0, iEqual);
            string sParameter = iEqual < 0 ? "" : arg.Substring(iEqual + 1);
            ActionTypeEnum action;
            if (!Enum.TryParse(sName, true, out action))
            {
                Console.WriteLine("Unknown action: " + sName);
                observer.Errors++;
                return;
            }

            Console.WriteLine("{0} {1}", action, sParameter);
            if (Array.IndexOf(AsyncActions, action) < 0)
            {
                string sOutput;
                control.ExecuteAction(action, sParameter, out sOutput);
                Console.WriteLine("  " + sOutput);
                Pump(() => false, 1);
                return;
            }

            if (action == ActionTypeEnum.Unfold)
            {
                control.UnfoldDestFolder = sParameter;
                sParameter = "";
            }
            int iEnds = observer.Ends, iErrors = observer.Errors;
            control.StartAsyncAction(action, sParameter);
            // The unfold and the script tell their end to the observer (60 s at most).
            if (action == ActionTypeEnum.Unfold || action == ActionTypeEnum.ExecuteScript)
            {
                if (!Pump(() => observer.Ends > iEnds || observer.Errors > iErrors, 60))
                {
                    Console.WriteLine("  no end reported");
                    observer.Errors++;
                }
            }
            else
            {
                Pump(() => false, 1);
            }
        }

        // Lets the window and the control handle their messages until done() or the time is up.
        private static bool Pump(Func<bool> done, double dSeconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                if (watch.Elapsed.TotalSeconds > dSeconds)
                {
                    return false;
                }
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }
    }

    /// <summary>
    /// Prints what the control reports to its host.
    /// </summary>
    internal class ConsoleObserver : IRalnefenUnfoldObserver
    {
        public int Ends;
        public int Errors;

        public bool IsBusy { get; set; }

        public void Progress(double PercentDone, ActionTypeEnum CurrentAction)
        {
            Console.WriteLine("  Progress {0}: {1} %", CurrentAction, PercentDone);
        }

        public void NotifyError(string ErrorMessage)
        {
            Errors++;
            Console.WriteLine("  NotifyError: " + ErrorMessage);
        }

        public void NotifyAsyncActionEnd(ActionTypeEnum CurrentAction, string OutPut)
        {
            Ends++;
            Console.WriteLine("  NotifyAsyncActionEnd {0}: {1}", CurrentAction, OutPut);
        }
    }
}
