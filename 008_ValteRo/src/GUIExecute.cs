/*
 * Routes actions to the UI thread: until InitializeWithDispatcher runs, OnUIThread calls each
 * action inline on the caller's thread; afterwards it calls it at once on the captured
 * dispatcher's thread and queues it asynchronously from any other thread.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace ValteRo
{
    public static class GUIExecute
    {
        public static void InitializeWithDispatcher()
        {
            // Captures the dispatcher of the calling thread, so this must be called on the UI
            // thread for queued actions to land there.
            var dispatcher = Dispatcher.CurrentDispatcher;
            executor = (System.Action action) =>
            {
                if (dispatcher.CheckAccess())
                    action();
                else
                    dispatcher.BeginInvoke(action);
            };
            Initialized = true;                        
        }

        private static Action<System.Action> executor = (System.Action action) =>
        {            
            action();
        };
        public static bool Initialized = false;
        public static void OnUIThread(this System.Action action)
        {
            executor(action);
        }
    }

}
