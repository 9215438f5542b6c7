/*
 * Writes timestamped lines to a log file under SettingsManager.PathUser, but only when
 * SettingsManager.AskForLogUnfold is non-empty; that one setting both switches logging on and
 * gives the file name. Both values are read once and cached in static fields, so later changes to
 * the setting are not seen.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace UnfoldSettings
{
    public static class LogCustomManager
    {
        private static string _sLogFile = null;
        private static string _sNeedLog = null;
        //*******************************
        public static bool NeedLog()
        {
            if (_sNeedLog == null) _sNeedLog = SettingsManager.AskForLogUnfold;
            return !string.IsNullOrEmpty(_sNeedLog);
        }
        /// <summary>
        /// Overwrites the file by default, and a single timestamp line comes before all the
        /// messages. Any I/O exception is swallowed, so logging never interrupts the caller.
        /// </summary>
        public static void WriteLog(List<string> lsMessage, bool append = false)
        {
            if (!NeedLog()) return;
            DateTime dt = DateTime.Now;

            if (_sLogFile == null) _sLogFile = SettingsManager.AskForLogUnfold;

            try
            {
                using (StreamWriter writer = new StreamWriter(Path.Combine(SettingsManager.PathUser, _sLogFile), append))
                {
                    writer.WriteLine(dt.Day + "/" + dt.Month + "/" + dt.Year + " " + dt.Hour + "h" + dt.Minute + "m" + dt.Second + "s");
                    foreach (string sMsg in lsMessage)
                    {
                        writer.WriteLine(sMsg);
                    }
                    writer.Close();
                }
            }
            catch (System.Exception) { }
        }
        /// <summary>
        /// Appends by default and puts the timestamp and message on one line; a null or empty
        /// message is skipped. Time fields are unpadded, so 09:05:07 prints as 9h5m7s.
        /// </summary>
        public static void WriteLog(string sMessage, bool append = true)
        {
            if (string.IsNullOrEmpty(sMessage) || !NeedLog()) return;
            DateTime dt = DateTime.Now;

            if (_sLogFile == null) _sLogFile = SettingsManager.AskForLogUnfold;

            try
            {
                using (StreamWriter writer = new StreamWriter(Path.Combine(SettingsManager.PathUser, _sLogFile), append))
                {
                    writer.WriteLine(dt.Day + "/" + dt.Month + "/" + dt.Year + " " + dt.Hour + "h" + dt.Minute + "m" + dt.Second + "s " + sMessage);
                    writer.Close();
                }
            }
            catch (System.Exception) { }
        }
    }
}
