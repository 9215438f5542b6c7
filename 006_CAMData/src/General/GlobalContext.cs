/*
 * Holds process-wide settings: user and install paths, the language code, the database kind and
 * the connection string. The static constructor picks a settings object, copies its paths in
 * InitPaths and then builds the connection string, in that order, because the database file path
 * uses PathAllUsersDocs and the helper executable is found through InstallDir. Any exception
 * thrown there surfaces as a TypeInitializationException at the first use of the class. The
 * connection string is built once from registry values and then cached.
 */
using Microsoft.Win32;
using IxreZa;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace CAMData.General
{
    /// <summary>
    /// Shared context for the connections to the whole program
    /// </summary>
    public static class GlobalContext
    {
        public static string PathUser = "";
        public static string DrivePath = "";
        public static string PathUserTemp = "";
        public static string PathAllUsers = "";
        public static string PathAllUsersDocs = "";
        public static string InstallDir = "";
        private static string _memConnectionString = "";
        private static string _LanguageCode = "e";
        private static IxreZa.IxreZa _Settings;
        public static string LanguageCode
        {
            get
            {
                return _LanguageCode;
            }
            set
            {
                _LanguageCode = value;
            }
        }
        /// <summary>
        /// 1 when the connection string targets the Access file, 2 for SQL Server.
        /// </summary>
        public static byte BDDTYP { get; set; }

        static GlobalContext()
        {
            _Settings = null;
            // Default settings are used when they already carry texts. Otherwise a fresh instance
            // is initialized with this assembly's major version, and if it yields no install path
            // the defaults are used after all.
            if (IxreZa.IxreZa.DefaultSettings.Texts != null && IxreZa.IxreZa.DefaultSettings.Texts.Length > 0)
            {
                _Settings = IxreZa.IxreZa.DefaultSettings;
            }
            else
            {
                _Settings = new IxreZa.IxreZa();
                _Settings.Initialize(System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Major);
                if( string.IsNullOrEmpty(_Settings.PFInstallPath))
                    _Settings = IxreZa.IxreZa.DefaultSettings;
            }

            InitPaths();
            GetPFConnectionString();
        }

        public static void InitPaths()
        {
            if(_Settings != null)
            {                
                PathUser = _Settings.PFUserPath;
                DrivePath = _Settings.PFDrivePath;
                PathUserTemp = _Settings.PFTempUserPath;
                PathAllUsers = _Settings.PFAllUsersPath;
                PathAllUsersDocs = _Settings.PFAllUsersDocsPath;
                InstallDir = _Settings.PFInstallPath;
                // All six paths must be non-empty; any empty one aborts initialization with an
                // exception.
                if (string.IsNullOrEmpty(PathUser) ||
                    string.IsNullOrEmpty(DrivePath) ||
                    string.IsNullOrEmpty(PathUserTemp) ||
                    string.IsNullOrEmpty(PathAllUsers) ||
                    string.IsNullOrEmpty(PathAllUsersDocs) ||
                    string.IsNullOrEmpty(InstallDir)
                    )
                    throw (new Exception("Error PROFIRST paths not initialized"));
            }
            else
            {
                throw (new Exception("Error PROFIRST settings not initialized"));
            }
        }

        /// <summary>
        /// Execute CPLTVB in order to get SQL Connection and passwords
        /// </summary>
        /// <param name="Parametres"></param>
        /// <returns></returns>
        static string AppelCpltVB(string Parametres)
        {
            // Clearing the return value first keeps a result left by an earlier call from being
            // read back as this call's answer.
            Microsoft.Win32.Registry.SetValue(
                        "HKEY_CURRENT_USER\\Software\\VB And VBA Program Settings\\Profirst\\Settings",
                        "CpltVB_Ret", "");            
            System.Diagnostics.Process cpltvbProc = new System.Diagnostics.Process();

            cpltvbProc.StartInfo.FileName = Path.Combine(InstallDir, "cpltvb.exe");
            cpltvbProc.StartInfo.Arguments = Parametres;
            cpltvbProc.Start();
            // Waits up to 10000 ms before reading CpltVB_Ret back; a missing value reads as an
            // empty string.
            cpltvbProc.WaitForExit(10000);
            return (string)Microsoft.Win32.Registry.GetValue(
                        "HKEY_CURRENT_USER\\Software\\VB And VBA Program Settings\\Profirst\\Settings",
                        "CpltVB_Ret", "");
        }

        /// <summary>
        /// Build the Connection string to the PROFIRST database
        /// </summary>
        /// <returns></returns>
        public static string GetPFConnectionString()
        {
            string strConnection = "";
            // Cached after the first build, so later registry changes are not picked up in this
            // process.
            if (_memConnectionString != "")
            {
                return _memConnectionString;
            }
            // Registry.GetValue returns null when the key or value is absent, so each of these
            // strings may be null.
            var base_Utilisateur = Registry.GetValue("HKEY_CURRENT_USER\\Software\\VB And VBA Program Settings\\Profirst\\Settings\\base", "Utilisateur", null);
            string Utilisateur = (string)base_Utilisateur;
            var base_Password = Registry.GetValue("HKEY_CURRENT_USER\\Software\\VB And VBA Program Settings\\Profirst\\Settings\\base", "Password", null);
            string Password = (string)base_Password;
            var base_Serveur = Registry.GetValue("HKEY_CURRENT_USER\\Software\\VB And VBA Program Settings\\Profirst\\Settings\\base", "Serveur", null);
            string Serveur = (string)base_Serveur;

            var base_BaseName = Registry.GetValue("HKEY_CURRENT_USER\\Software\\VB And VBA Program Settings\\Profirst\\Settings\\base", "BDDName", null);
            string BaseName = (string)base_BaseName;
            var base_ChoixBase = Registry.GetValue("HKEY_CURRENT_USER\\Software\\VB And VBA Program Settings\\Profirst\\Settings\\base", "ChoixBase", null);
            string ChoixBase = (string)base_ChoixBase;

            // ChoixBase "4" selects the Access database file; any other value, including a missing
            // one, selects SQL Server.
            if (ChoixBase == "4")
            {
                // Access //
                BDDTYP = 1;

                // PathAllUsersDocs is concatenated without a separator, so it must end with one.
                string Pathfile = PathAllUsersDocs + "DB\\DividedDB\\PFDB_FRAC.MDB";

                // The Jet 4.0 provider exists only for 32-bit processes, so 64-bit processes use
                // the ACE 12.0 provider instead.
                if (Environment.Is64BitProcess)
                {
                    strConnection = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" +
                                    Pathfile + ";";
                }
                else
                {
                    strConnection = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" +
                                    Pathfile + ";";
                }
            }
            else
            {
                // The helper is called with the stored password, and its answer becomes the login
                // password; the answer of the versionsql call is not used here.
                BDDTYP = 2;
                // SQLServer  //

                string BasePass = AppelCpltVB("decrypte " + Password);
                AppelCpltVB("versionsql");
                // Authentification defaults to "2" when absent, which selects a SQL login; any
                // other value uses Windows integrated security.
                string Authentification = (string)Registry.GetValue("HKEY_CURRENT_USER\\Software\\VB And VBA Program Settings\\Profirst\\Settings\\base", "Authentification", "2");
                if (Authentification == "2")
                    strConnection = "Data Source=" + Serveur + "; Initial Catalog=" + BaseName + ";User Id=" + Utilisateur + ";Password=" + BasePass;
                else
                    strConnection = "Data Source=" + Serveur + ";Initial Catalog=" + BaseName + ";Trusted_Connection=yes;";
            }
            
            // Stored before returning so the next call returns at the cache check.
            _memConnectionString = strConnection;
            return strConnection;
        }
    }
}
