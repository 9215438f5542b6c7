using Microsoft.Win32;
using System;

namespace Common.RegistryManager
{
    /// <summary>
    /// Reads and writes string values of the registry from full key paths
    /// (HKEY_CURRENT_USER\..., HKEY_LOCAL_MACHINE\...), and the program's own parameters under ParametersRoot.
    /// </summary>
    public static class RegistryMgr
    {
        /// <summary>Key of the program's own parameters (GetParameter/SaveParameter).</summary>
        public const string ParametersRoot = @"HKEY_CURRENT_USER\Software\bralerix\RalnefenUnfold\Parameters";

        /// <summary>
        /// Returns the value, or sDefault when the key or the value is missing or unreadable.
        /// bRegistry64 opens the hive in its 64-bit view, as the HKEY_LOCAL_MACHINE keys of the install are read.
        /// </summary>
        public static string GetRegistryStrValue(string sKey, string sName, string sDefault, bool bRegistry64 = false)
        {
            try
            {
                string sSubKey;
                using (RegistryKey root = OpenHive(sKey, bRegistry64, out sSubKey))
                using (RegistryKey key = root.OpenSubKey(sSubKey))
                {
                    object value = key?.GetValue(sName);
                    return value == null ? sDefault : value.ToString();
                }
            }
            catch (Exception)
            {
                return sDefault;
            }
        }

        /// <summary>Writes the value, creating the key when missing; returns false when the registry refuses it.</summary>
        public static bool SaveRegistryStrValue(string sKey, string sName, string sValue, bool bRegistry64 = false)
        {
            try
            {
                string sSubKey;
                using (RegistryKey root = OpenHive(sKey, bRegistry64, out sSubKey))
                using (RegistryKey key = root.CreateSubKey(sSubKey))
                {
                    key.SetValue(sName, sValue ?? "");
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>A parameter of the program; sName may hold a sub key ("RecentFiles\0").</summary>
        public static string GetParameter(string sName, string sDefault, bool bRegistry64 = true)
        {
            string sSubKey;
            string sValueName = SplitName(sName, out sSubKey);
            return GetRegistryStrValue(ParametersRoot + sSubKey, sValueName, sDefault, bRegistry64);
        }

        public static bool SaveParameter(string sName, string sValue, bool bRegistry64 = true)
        {
            string sSubKey;
            string sValueName = SplitName(sName, out sSubKey);
            return SaveRegistryStrValue(ParametersRoot + sSubKey, sValueName, sValue, bRegistry64);
        }

        private static string SplitName(string sName, out string sSubKey)
        {
            int i = sName.LastIndexOf('\\');
            sSubKey = i < 0 ? "" : "\\" + sName.Substring(0, i);
            return sName.Substring(i + 1);
        }

        private static RegistryKey OpenHive(string sKey, bool bRegistry64, out string sSubKey)
        {
            string sPath = sKey.Trim('\\');
            int i = sPath.IndexOf('\\');
            string sHive = (i < 0 ? sPath : sPath.Substring(0, i)).ToUpperInvariant();
            sSubKey = i < 0 ? "" : sPath.Substring(i + 1).TrimEnd('\\');
            RegistryHive hive;
            switch (sHive)
            {
                case "HKEY_LOCAL_MACHINE": case "HKLM": hive = RegistryHive.LocalMachine; break;
                case "HKEY_CLASSES_ROOT": case "HKCR": hive = RegistryHive.ClassesRoot; break;
                case "HKEY_USERS": case "HKU": hive = RegistryHive.Users; break;
                case "HKEY_CURRENT_USER": case "HKCU": hive = RegistryHive.CurrentUser; break;
                default: throw new ArgumentException("Unknown registry hive: " + sHive);
            }
            return RegistryKey.OpenBaseKey(hive, bRegistry64 ? RegistryView.Registry64 : RegistryView.Default);
        }
    }
}
