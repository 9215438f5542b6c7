/*
 * Works out which licensed feature flags are active and whether the program runs in demo mode. It
 * does this by launching an external helper executable that writes an encoded reply file, which is
 * then decoded and split on '|'. Initialize runs a first check and starts a one-minute timer that
 * keeps re-checking at random while the licence is valid, and IsEnabled can also trigger a
 * re-check when a USB key is in use. All state is static and guarded by a lock on checkLock.
 * Uninitialize stops the timer and, when no other process with the same name is running, tells the
 * helper to close the licence.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Timers;

namespace QuataRel
{
    /// <summary>
    /// LManager (Galvalia license manager) provides the functionality and entry point to check the validity and functionability of the Galvalia modules.
    /// </summary>
    static class LManager
    {
        /// <summary>
        /// Zero means no flags, so together with Demo being true, IsEnabled returns false for every
        /// option until a check succeeds.
        /// </summary>
        static private EOptions Features = EOptions.CADLITE;
        static private bool Demo = true;

        /// <summary>
        /// These random values are passed to the helper on read, and DecryptMsg derives its key
        /// from them, so they must still hold the values used for the run that produced the reply
        /// file.
        /// </summary>
        static private int arg1 = 0, arg2 = 0;

        /// <summary>
        /// Monitor locks are reentrant, so IsEnabled can call CheckLic and then CheckKey on the
        /// same thread, each taking this lock, without deadlocking.
        /// </summary>
        static private string checkLock = "Locked";
        static private DateTime LastCheckTime = DateTime.MinValue;
        /// <summary>
        /// Overwritten from field 8 of the reply; ReleaseLic adds it to the elapsed seconds.
        /// </summary>
        static private int Tps = 1800;
        /// <summary>
        /// Set when field 9 of the reply is "2"; it makes CheckLic re-check even when called from
        /// IsEnabled.
        /// </summary>
        static private bool USBKey = false;

        /// <summary>
        /// The key starts from the parity of arg1 and arg2 and then adds the last decimal digit of
        /// their sum. For example, arg1=4 and arg2=9 give 3 (even/odd), the sum 13 adds 3, so the
        /// key is 6.
        /// </summary>
        static private string DecryptMsg(byte[] message)
        {
            //// DECRYPT
            byte key = 0;
            if ((arg1 % 2) == 0)
            {
                if ((arg2 % 2) == 0) { key = 7; }
                else { key = 3; }
            }
            else
            {
                if ((arg2 % 2) == 0) { key = 8; }
                else { key = 5; }
            }
            string LastDigit = (arg1 + arg2).ToString(CultureInfo.InvariantCulture);
            // CheckKey draws both values from 1 to 999, so the sum is 2 to 1998 and its last
            // character is always a digit.
            key += byte.Parse(LastDigit.Substring(LastDigit.Length - 1));
            string res = "";
            for (int i = 0; i < message.Length; i++)
            {
                byte bch = message[i];
                // Zero bytes are dropped from the output, but i still advances, so the
                // per-position offset stays aligned with the byte position.
                if (bch > 0)
                {
                    // The cast to byte wraps the subtraction, so the result stays in 0..255. For
                    // example, 2 - 6 - 1 becomes 251.
                    int ints = (byte)(bch - key - ((i + 1) % 5));
                    if (ints > -1 && ints < 256)
                    {
                        res += ((char)ints).ToString();
                    }

                }
            }
            return res;
        }

        static private void CheckKey()
        {
            lock (checkLock)
            {
                // The AbortCheck setting is reset to "0" before every check.
                IxreZa.IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "AbortCheck", "0");
                var rnd = new Random();
                arg1 = rnd.Next(1, 1000);
                arg2 = rnd.Next(1, 1000);
                int arg3;
                // Unknown language codes fall back to 2, the same value as "e".
                switch (IxreZa.IxreZa.DefaultSettings.PFLanguage)
                {
                    case "d": arg3 = 1; break;
                    case "e": arg3 = 2; break;
                    case "f": arg3 = 3; break;
                    case "i": arg3 = 4; break;
                    case "n": arg3 = 5; break;
                    default: arg3 = 2; break;
                }
                string sfile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Bralerix", "PFPSW", "pfpas_Galvalia_V10.txt");
                // Deleting any earlier reply first ensures that a file found after the helper
                // exits was written by this run.
                if (File.Exists(sfile))
                {
                    File.Delete(sfile);
                }

                ProcessStartInfo pi = new ProcessStartInfo()
                {
                    FileName = Path.Combine(IxreZa.IxreZa.DefaultSettings.PFInstallPath, "PFPSW.exe"),
                    Arguments = $@"{arg3} read {arg1} {arg2} C10",
                    WindowStyle = ProcessWindowStyle.Hidden
                };
                // The wait is capped at 30 seconds; after that the code continues and only uses
                // the file if it exists.
                Process.Start(pi).WaitForExit(30000);

                // State is reset before reading, so a missing reply file leaves the program in
                // demo mode with no features.
                Features = EOptions.CADLITE;
                Demo = true;
                LastCheckTime = DateTime.Now;
                Tps = 1800;
                USBKey = false;

                if (File.Exists(sfile))
                {
                    try
                    {
                        byte[] _nfile = File.ReadAllBytes(sfile);
                        File.Delete(sfile);
                        string[] temp = DecryptMsg(_nfile).Split('|');
                        // "0" means licensed and any other non-empty value means demo; an empty or
                        // missing field leaves Demo true.
                        if (temp.Length > 0 && !string.IsNullOrEmpty(temp[0])) { Demo = (temp[0] != "0"); }
                        if (temp.Length > 1 && !string.IsNullOrEmpty(temp[1])) { _ = int.Parse(temp[1], NumberStyles.Integer, CultureInfo.InvariantCulture); }
                        if (temp.Length > 2 && !string.IsNullOrEmpty(temp[2])) { Features = (EOptions)int.Parse(temp[2], NumberStyles.Integer, CultureInfo.InvariantCulture); }
                        if (temp.Length > 7 && !string.IsNullOrEmpty(temp[7])) { _ = temp[7]; }
                        // If TryParse fails, it writes 0 into Tps.
                        if (temp.Length > 8 && !string.IsNullOrEmpty(temp[8])) { _ = int.TryParse(temp[8], NumberStyles.Any, CultureInfo.InvariantCulture, out Tps); }
                        if (temp.Length > 9 && !string.IsNullOrEmpty(temp[9]))
                        {
                            if (temp[9] == "2")
                            {
                                USBKey = true;
                            }
                        }
                        // CAMLITE is 2050, so HasFlag needs both the 2 and the 2048 bits.
                        if (!Demo)
                        {
                            // UPGRADE TO BITMAP
                            if (Features.HasFlag(EOptions.CADPRO) || Features.HasFlag(EOptions.CAMLITE) || Features.HasFlag(EOptions.LETTERING))
                            {
                                Features |= EOptions.BITMAP;
                            }
                        }
                        if (!Demo && Features.HasFlag(EOptions.CADPRO))
                        {
                            // UPGRADE TO GEO
                            Features |= EOptions.GEO;
                        }
                    }
                    catch
                    {
                        // Any read, decode or parse exception falls back to the demo state.
                        Demo = true;
                        Features = EOptions.CADLITE;
                    }
                }
                if (Demo)
                {
                    // The demo message is sent at the end of every check that ends in demo.
                    Messenger.Default.Send("##PFLIC:DEMO");
                }
            }
        }
        /// <summary>
        /// The helper gets Tps plus the seconds since the last check; with Tps 1800 and 600 seconds
        /// elapsed, arg1 is 2400. No reply file is read afterwards.
        /// </summary>
        static private void ReleaseLic()
        {
            lock (checkLock)
            {
                var rnd = new Random();
                DateTime n = DateTime.Now;
                int delta = int.MaxValue;
                try { delta = (int)(n - LastCheckTime).TotalSeconds; } catch { delta -= Tps; }
                arg1 = Tps + delta;
                arg2 = rnd.Next(1, 1000);
                int arg3 = 2;
                ProcessStartInfo pi = new ProcessStartInfo()
                {
                    FileName = Path.Combine(IxreZa.IxreZa.DefaultSettings.PFInstallPath, "PFPSW.exe"),
                    Arguments = $@"{arg3} close {arg1} {arg2} C10",
                    WindowStyle = ProcessWindowStyle.Hidden
                };
                Process.Start(pi).WaitForExit(30000);
            }


        }
        static private void CheckLic(bool CkeckStd)
        {
            lock (checkLock)
            {
                if (USBKey && !Demo)
                {
                    // RANDOM CHECK
                    var rnd = new Random();
                    // Next(0, 7) yields 0 to 6, and the four even values 0, 2, 4 and 6 trigger a
                    // check, a 4 in 7 chance.
                    if ((rnd.Next(0, 7) % 2) == 0)
                    {
                        CheckKey();
                        if (Demo)
                        {
                            // This adds a USB-specific message to the demo message CheckKey has
                            // already sent.
                            Messenger.Default.Send("##PFLIC:DEMO:USB");
                        }
                    }
                }
                else if (CkeckStd)
                {
                    // RANDOM CHECK
                    var rnd = new Random();
                    if ((rnd.Next(0, 7) % 2) == 0)
                    {
                        CheckKey();
                    }
                }
            }



        }

        static private Timer chkTimer = null;
        /// <summary>
        /// The handler runs on a thread pool thread, so the lock in CheckLic matters; once Demo is
        /// true, the timer no longer triggers checks.
        /// </summary>
        static private void ChkTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (!Demo)
            {
                CheckLic(true);
            }
        }

        /// <summary>
        /// Initializes the license library.
        /// </summary>
        static public void Initialize()
        {
            // The first check runs synchronously, so the licence state is set before Initialize
            // returns.
            CheckKey();
            chkTimer = new Timer
            {
                AutoReset = true,
                Interval = 60000,
            };
            chkTimer.Elapsed += ChkTimer_Elapsed;
            chkTimer.Enabled = true;
            chkTimer.Start();
        }

        static private bool IsOtherGalvaliaInstanceRunning()
        {
            var appName = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);

            // The count includes the current process, so a value above 1 means another process
            // with the same name is running.
            return (from process in Process.GetProcessesByName(appName)
                    where process.ProcessName == appName
                    select process).ToList().Count() > 1;
        }

        /// <summary>
        /// Releases all used resources.
        /// </summary>
        static public void Uninitialize()
        {
            if (chkTimer != null)
            {
                chkTimer.Enabled = false;
                chkTimer.Dispose();
            }

            if (!IsOtherGalvaliaInstanceRunning())
            {
                ReleaseLic();
            }


        }

        /// <summary>
        /// Checks if the current galvalia version is a demo version.
        /// </summary>
        /// <returns> True if it is a demo version.</returns>
        static public bool IsDemo()
        {
            // Reads the flag without taking the lock and without triggering a check.
            return Demo;
        }

        /// <summary>
        /// Checks if the option is enabled or not.
        /// </summary>
        /// <param name="option">The option to check.</param>
        /// <returns>True if it is enabled.</returns>
        static public bool IsEnabled(EOptions option)
        {
            lock (checkLock)
            {
                CheckLic(false);
                // A zero mask reports only the licence state, since HasFlag with zero is always
                // true.
                if ((ulong)option == 0)
                {
                    return !Demo;
                }

                // A composite option needs all of its bits; CAMPRO, which is 134, needs 2, 4 and
                // 128.
                return !Demo && Features.HasFlag(option);
            }
        }
    }
}
