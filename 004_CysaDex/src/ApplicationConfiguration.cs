/*
 * Reads two install-related paths from the registry once, on the first read of Instance, and
 * writes both to the log. Instance builds the single object through the private constructor and
 * then calls Initialize. Initialize looks up Trace_PathExe and Trace_PathMyDoc under the Settings
 * key of the root path returned by the settings manager.
 */
using log4net;
using System.IO;

namespace CysaDex
{
    public class ApplicationConfiguration
    {
        private static readonly ILog log = log4net.LogManager.GetLogger(typeof(ApplicationConfiguration));

        public static string GALVALIA_MCH_ROOT = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\bralerix\GalvaLia";

        private static ApplicationConfiguration _Instance = null;

        public static ApplicationConfiguration Instance
        {
            get
            {
                // Only the first read builds and initializes the object. Later reads return the
                // same object, so registry changes made after that are not seen.
                if (_Instance == null)
                {
                    _Instance = new ApplicationConfiguration();
                    _Instance.Initialize();
                }
                return _Instance;
            }
        }

        private ApplicationConfiguration()
        {
            // nothing to do here!
        }

        public string InstallPath { get; set; }

        public string MyDocPath { get; set; }

        private void Initialize()
        {
            string rootPath = UnfoldSettings.SettingsManager.GetLogitraceRoot();

            this.InstallPath = Common.RegistryManager.RegistryMgr.GetRegistryStrValue(Path.Combine(rootPath, @"Settings"), "Trace_PathExe", "", true);

            this.MyDocPath = Common.RegistryManager.RegistryMgr.GetRegistryStrValue(Path.Combine(rootPath, @"Settings"), "Trace_PathMyDoc", "", true);

            UnfoldSettings.LogCustomManager.WriteLog("LTR InstallPath = " + this.InstallPath, true);
            UnfoldSettings.LogCustomManager.WriteLog("LTR MyDocPath   = " + this.MyDocPath, true);

        }
    }
}
