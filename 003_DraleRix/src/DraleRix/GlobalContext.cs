/*
 * Holds process-wide paths and the product database connection string as static state, set up once
 * by the static constructor. InitPaths copies folder locations from SettingsManager.
 * GetPFConnectionString then builds a connection string from per-user registry settings and caches
 * the result. To get the password it uses, it runs an external helper program on the stored value.
 * BDDTYP records which of the two connection kinds was built.
 */
using System;
using Microsoft.Win32;
using System.IO;
using UnfoldSettings;
using System.Security.AccessControl;

namespace DraleRix
{
	public static class GlobalContext
	{
		public static string PathUser = "";

		public static string DrivePath = "";
		public static string PathUserTemp = "";

		public static byte BDDTYP
		{
			get;
			set;
		}
		public static string PathAllUsers = "";
		public static string PathAllUsersDocs = "";

		public static string InstallDir = "";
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
		/// InitPaths must run first because the Access connection string is built from
		/// PathAllUsersDocs; reversing the calls would leave that folder empty in the string.
		/// </summary>
		static GlobalContext()
		{
			InitPaths();
			GetPFConnectionString();
		}
		
		public static void InitPaths()
		{
			PathUser = SettingsManager.PathUser;
			DrivePath = SettingsManager.PFDrivePath;
			PathUserTemp = SettingsManager.PFTempUserPath;
			PathAllUsers = SettingsManager.PFAllUsersPath;
			PathAllUsersDocs = SettingsManager.PFAllUsersDocsPath;
			InstallDir = SettingsManager.GetGalvaliaInstallPath();
		}

		/// <summary>
		/// Runs the helper program from InstallDir with the given arguments and reads its answer
		/// back from a registry value. The value is cleared first so an answer left by an earlier
		/// call is not taken for this one. The wait is capped at 10 seconds, and whatever the value
		/// holds at that point is returned.
		/// </summary>
		private static String AppelCpltVB(string Parametres)
		{
			String sRes = "";

			Registry.SetValue(@"HKEY_CURRENT_USER\Software\VB And VBA Program Settings\Galvalia\Settings", "CpltVB_Ret", "");
			System.Diagnostics.Process test = new System.Diagnostics.Process();
			test.StartInfo.FileName = Path.Combine(InstallDir, @"cpltvb.exe");
			test.StartInfo.Arguments = Parametres;
			test.Start();
			test.WaitForExit(10000);
			sRes = (String)Registry.GetValue(@"HKEY_CURRENT_USER\Software\VB And VBA Program Settings\Galvalia\Settings", "CpltVB_Ret", "");

			return sRes;
		}

		/// <summary>
		/// Cached connection string; empty means not built yet, and once built it is returned
		/// unchanged for the rest of the process.
		/// </summary>
		private static string _memConnectionString = "";
		private static string _LanguageCode = "e";

		public static String GetPFConnectionString()
		{
			String connectionString = "";

			if (_memConnectionString != "")
				return _memConnectionString;

			String Utilisateur = (String)Registry.GetValue(@"HKEY_CURRENT_USER\Software\VB And VBA Program Settings\Galvalia\Settings\base", "Utilisateur", null);
			String Password = (String)Registry.GetValue(@"HKEY_CURRENT_USER\Software\VB And VBA Program Settings\Galvalia\Settings\base", "Password", null);
			String Serveur = (String)Registry.GetValue(@"HKEY_CURRENT_USER\Software\VB And VBA Program Settings\Galvalia\Settings\base", "Serveur", null);
			String BDDName = (String)Registry.GetValue(@"HKEY_CURRENT_USER\Software\VB And VBA Program Settings\Galvalia\Settings\base", "BDDName", null);
			String ChoixBase = (String)Registry.GetValue(@"HKEY_CURRENT_USER\Software\VB And VBA Program Settings\Galvalia\Settings\base", "ChoixBase", null);
			String Access = (String)Registry.GetValue(@"HKEY_CURRENT_USER\Software\VB And VBA Program Settings\Galvalia\Settings\base", "Access", null);

			// Both helper calls run on every build, whichever database kind is chosen below.
			String sDecryptedPassword = AppelCpltVB("decrypte " + Password);
			String sSQLVersion = AppelCpltVB("versionsql");

			// ChoixBase "4" selects the Access file under PathAllUsersDocs and sets BDDTYP to 1;
			// any other value, including a missing one, builds a SQL Server string and sets BDDTYP
			// to 2.
			if (ChoixBase == "4")
			{
				BDDTYP = 1;
				connectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + PathAllUsersDocs + @"DB\DividedDB\PFDB_FRAC.MDB;";
			}
			else
			{
				BDDTYP = 2;
				// A missing Authentification value counts as "2", which uses the stored user name
				// and the helper-returned password; any other value switches to integrated login
				// through Trusted_Connection.
				String Authentification = (String)Registry.GetValue(@"HKEY_CURRENT_USER\Software\VB And VBA Program Settings\Galvalia\Settings\base", "Authentification", "2");

				if (Authentification == "2")
					connectionString = "Data Source=" + Serveur + "; " + "Initial Catalog=" + BDDName + ";" + "User Id=" + Utilisateur + ";" + "Password=" + sDecryptedPassword;
				else
					connectionString = "Data Source=" + Serveur + ";" + "Initial Catalog=" + BDDName + ";" + "Trusted_Connection=yes;";
			}
			_memConnectionString = connectionString;

			return connectionString;
		}

		/// <summary>
		/// Returns the highest ACE OLE DB provider version from 12.0 to 19.0 whose class key
		/// exists. Registry.GetValue returns null only when the key is missing and returns the "-1"
		/// default when the key exists without a CLSID value, so an existing key counts either way.
		/// With keys for 12.0 and 16.0 the result is "16.0", and with none it stays "12.0".
		/// </summary>
		public static String GetHigherOLEVersion()
		{
			String sVersion = "12.0"; // default retro compatibility
			{
				for (int i = 12; i < 20; i++)
				{
					String sVersionIteration = i + ".0";
					String sOuput = (String)Registry.GetValue(@"HKEY_CLASSES_ROOT\Microsoft.ACE.OLEDB." + sVersionIteration, "CLSID", "-1");
					if (sOuput != null)
						sVersion = sVersionIteration;
				}
			}
			return sVersion;
		}
	}
}
