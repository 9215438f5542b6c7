/*
 * Keeps application-wide settings in static properties shared by all code in the process, and
 * turns each assignment to Options into an Import3DDemo notification. The Options setter stores
 * the value first and then raises the event, so handlers that read Options see the new value.
 * Handlers must be attached before Options is set to receive the call.
 */
namespace UnfoldSettings
{
    using System.Collections.Generic;
    using Common;
    
    public static class ApplicationContext
    {
        public delegate void Import3DModeEventHandler(BoolEventArgs args);
        public static event Import3DModeEventHandler Import3DDemo;
        public static void OnImport3DMode(BoolEventArgs args)
        {
            // With no subscribers the event is null and the call does nothing.
            Import3DDemo?.Invoke(args);
        }
        
        private static string _Options;
         
        public static string InitLanguage
        {
            get;
            set;
        }

        public static string Options
        {
            get
            {
                return _Options;
            }
            set
            {
                _Options = value;
                BoolEventArgs args = new BoolEventArgs();
                // This is an ordinal string match: "3" gives true, while "03", " 3" or null give
                // false. The event fires on every set, even when the value is unchanged.
                if (_Options == "3")
                {
                    args._bValue = true;
                    ApplicationContext.OnImport3DMode(args);
                }
                else
                {
                    args._bValue = false;
                    ApplicationContext.OnImport3DMode(args);
                } // End If
            }
        }
        public static string UnfoldDestFolder
        {
            get;
            set;
        }
        public static string UnfoldDestFileName
        {
            get;
            set;
        }
        public static bool ShutDownAfterUnfold
        {
            get;
            set;
        }
        public static string CallerApp
        {
            get;
            set;
        }
        public static bool ComputeOptimizedRectangle
        {
            get;
            set;
        }
        public static bool AddUnfoldBoundingRectangleMeasure
        {
            get;
            set;
        }
        public static bool AddMaterialAttributes
        {
            get;
            set;
        }
        public static string InputFilePath
        {
            get;
            set;
        }
        public static List<string> lArgs
        {
            get;
            set;
        }
    }
}
