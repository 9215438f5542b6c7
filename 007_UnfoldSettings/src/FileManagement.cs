namespace UnfoldSettings
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Reflection;
    using System.IO;
    using System.Security.Principal;
    using System.Security.AccessControl;
    using System.Windows.Forms;
    using ZalnoBex;
    using log4net;
    using System.Security.Cryptography;

    /// <summary>
    /// File and folder helpers. Several of them show message boxes, so they expect to run where a
    /// UI is available.
    /// </summary>
    public static class FileManagement
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(FileManagement));

        /// <summary>
        /// This function checks if the directory sDirectoryName exists or not.
        /// If the directory doesn't exist, it tries to create it in the case
        /// where bCreateIfNotExists boolean flag has been set to true, 
        /// otherwise, nothing is done.
        /// </summary>
        /// <param name="sDirectoryName">(in) Directory to check.</param>
        /// <param name="bCreateIfNotExist">(in) If true and sDirectoryName doesn't already exist,
        /// sDirectoryName will be created. Otherwise, no creation.</param>
        /// <returns>True if sDirectoryName exists or has been created.
        /// False otherwise.</returns>
        public static bool CheckDirectory(string sDirectoryName, bool bCreateIfNotExist)
        {
            // Returns true when the directory already exists, whatever bCreateIfNotExist says. A
            // null or empty name gives false.
            bool bCheckDirectory = false;
            if (!String.IsNullOrEmpty(sDirectoryName))
            {
                if (!Directory.Exists(sDirectoryName))
                {
                    // sDirectoryName doesn't already exist.
                    if (bCreateIfNotExist)
                    {
                        try
                        {
                            // Creating sDirectoryName...
                            DirectoryInfo dInfo = Directory.CreateDirectory(sDirectoryName);

                            // Checking if direcory has been created.
                            bCheckDirectory = dInfo.Exists;
                        }
                        catch (UnauthorizedAccessException)
                        {
                            bCheckDirectory = false;
                        }
                        catch (TargetInvocationException)
                        {
                            bCheckDirectory = false;
                        }
                        catch (DirectoryNotFoundException)
                        {
                            bCheckDirectory = false;
                        }
                    }
                }
                else
                {
                    // The directory already exists.
                    bCheckDirectory = true;
                }
            }

            // The error box appears only when creation was requested, and an empty name also
            // triggers it.
            if (bCreateIfNotExist)
            {
                if (bCheckDirectory == false)
                {
                    log.Error("FileManagement - Unable to create directory: " + sDirectoryName);
                    System.Windows.Forms.MessageBox.Show(LocalizationResources.UserInfoErrorCreateDirectory +
                                ": " + sDirectoryName, LocalizationResources.Error, MessageBoxButtons.OK);
                }
            }
            return bCheckDirectory;
        } // End Function CheckDirectory

        /// <summary>
        /// This function deletes specified file.
        /// </summary>
        /// <param name="sFile">(in) File to delete.</param>
        /// <returns>0 if success. -1 otherwise.</returns>
        public static int Delete(string sFile)
        {
            int iDelete = -1;
            bool bFileExists = false;
            // Protection against null, or empty string.
            if (!String.IsNullOrEmpty(sFile))
            {
                try
                {
                    bFileExists = File.Exists(sFile);
                    if (bFileExists)
                    {
                        // Clears every attribute first, so read-only or hidden files can be
                        // deleted on the first try.
                        File.SetAttributes(sFile, FileAttributes.Normal);
                        File.Delete(sFile);
                        iDelete = 0;
                    }
                }
                catch (IOException)
                {
                    LogCustomManager.WriteLog("Unable to delete " + sFile, true);
                }
                catch (UnauthorizedAccessException)
                {
                    // Retry path after access is denied. It strips only the first matching flag
                    // among ReadOnly, NotContentIndexed and Archive, then tries once more. Even if
                    // the retry deletes the file, iDelete stays -1.
                    FileAttributes attributes = File.GetAttributes(sFile);

                    if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    {
                        attributes = attributes & ~FileAttributes.ReadOnly;
                        try
                        {
                            File.SetAttributes(sFile, attributes);
                            File.Delete(sFile);
                        }
                        catch (UnauthorizedAccessException)
                        {

                        }
                    }
                    else if ((attributes & FileAttributes.NotContentIndexed) == FileAttributes.NotContentIndexed)
                    {
                        attributes = attributes & ~FileAttributes.NotContentIndexed;
                        try
                        {
                            File.SetAttributes(sFile, attributes);
                            File.Delete(sFile);
                        }
                        catch (UnauthorizedAccessException)
                        {

                        }
                    }
                    else if ((attributes & FileAttributes.Archive) == FileAttributes.Archive)
                    {
                        attributes = attributes & ~FileAttributes.Archive;
                        try
                        {
                            File.SetAttributes(sFile, attributes);
                            File.Delete(sFile);
                        }
                        catch (UnauthorizedAccessException)
                        {

                        }
                    }
                    else
                    {
                        LogCustomManager.WriteLog("Unable to delete " + sFile, true);
                    }
                }
            }

            // The message is shown only for files that existed; a missing or empty path stays
            // silent.
            if (bFileExists && iDelete == -1)
            {
                MessageBox.Show(LocalizationResources.UserInfoUnableToDeleteFile +
                        sFile, "Error", MessageBoxButtons.OK);
            }

            return iDelete;

        } // End Function Delete

        /// <summary>
        /// This function returns if given directory ( sDirPath )
        /// meets user WRITE permissions.
        /// </summary>
        /// <param name="sDirPath">(in) Directory path to test for user
        /// write permissiono</param>
        /// <returns>True if successful test, false otherwise</returns>
        public static bool UserHasDirectoryWriteAccessRights(string sDirPath)
        {
            string sTestDir;
            string sTestFile;
            TextWriter writer;
            bool bRetValue;
            try
            {
                // Checks write access rights by creating
                // a directory followed by the suppression of 
                // the created directory
                sTestDir = @"__TESTDIR__";

                // Directory creation
                System.IO.Directory.CreateDirectory(string.Join(@"/", sDirPath, sTestDir));

                // Suppression of created directory
                System.IO.Directory.Delete(string.Join(@"/", sDirPath, sTestDir));

                // Checks writing access rights by creating a temporary
                // file in directory and by saving it to finally remove it.
                sTestFile = @"__TESTFILE__.txt";
                try
                {
                    // Directory file creation
                    writer = new StreamWriter(string.Join(@"/", sDirPath, sTestFile), false);
                    // File saving
                    writer.WriteLine(sTestFile);
                    writer.Close();
                    // Suppression of created file
                    System.IO.File.Delete(string.Join(@"/", sDirPath, sTestFile));

                    // All operations were succesful. Returning true
                    bRetValue = true;
                }
                catch (UnauthorizedAccessException)
                {
                    // Writing access right test has failed
                    bRetValue = false;
                }
            } // End Try
            catch (UnauthorizedAccessException)
            {
                // Creation access right test has failed
                bRetValue = false;
            } // End Catch

            return bRetValue;
        } // End Function UserHasDirectoryWriteAccessRights

        /// <summary>
        /// Grants Modify to the built-in Users group on the company folder. On the application
        /// folder it also does this, when bAllUsers is set, with an inherit-only rule, so it
        /// applies to children and not to the folder itself.
        /// </summary>
        public static void CheckFolders(string CompanyFolderPath, string ApplicationFolderPath, Boolean bAllUsers)
        {
            if (Directory.Exists(CompanyFolderPath))
            {
                DirectoryInfo dirInfo = new DirectoryInfo(CompanyFolderPath);
                DirectorySecurity dirSec = dirInfo.GetAccessControl();
                SecurityIdentifier sidUsers = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
                FileSystemAccessRule rule = new FileSystemAccessRule(sidUsers, FileSystemRights.Modify, AccessControlType.Allow);
                bool result;
                dirSec.ModifyAccessRule(AccessControlModification.Add, rule, out result);
                dirInfo.SetAccessControl(dirSec);
            }

            if (Directory.Exists(ApplicationFolderPath))
            {
                DirectoryInfo dInfo = new DirectoryInfo(ApplicationFolderPath);
                if (bAllUsers)
                {
                    SecurityIdentifier sidUsers = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
                    DirectorySecurity dSecurity = dInfo.GetAccessControl();
                    FileSystemAccessRule fsRule = new FileSystemAccessRule(sidUsers, FileSystemRights.Modify,
                                                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                                                    PropagationFlags.InheritOnly, AccessControlType.Allow
                                                    );
                    bool result;
                    dSecurity.ModifyAccessRule(AccessControlModification.Add, fsRule, out result);
                    dInfo.SetAccessControl(dSecurity);
                }
            }
        }

          /// <summary>
          /// Returns the hash as 32 uppercase hex characters, two per byte. Bytes below 16 are
          /// padded, so 0x0A becomes "0A".
          /// </summary>
          public static string MD5(string file)
        {
            if (File.Exists(file))
            {
                FileStream fs = null;
                try
                {

                    fs = System.IO.File.Open(file, FileMode.Open, FileAccess.Read);

                    System.Security.Cryptography.MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                    byte[] checkSum = md5.ComputeHash(fs);
                    String res = "";
                    foreach (byte b in checkSum)
                    {
                        if (b < 16) { res = res + "0" + b.ToString("X"); }
                        else { res += b.ToString("X"); }
                    }
                    return res;

                }
                catch
                {
                    throw;
                }
                finally
                {
                    if (fs != null)
                        fs.Close();
                }
            }
            else
            {
                // A missing file throws here rather than returning an empty value.
                throw new FileNotFoundException("File not found: ", file);
            }
        }

        /// <summary>
        /// This function checks the length of given file name (with full path). If the lenght with full
        /// path is over the maximum path length minus margin given, the beginning of output file
        /// name is replaced with '#1'. This is needed to avoid file overwriting if 2 files have
        /// the same file name at the end but different directories. T
        /// his function is useful for Unfolder because from within Unfolder context, the full path is not
        /// valid because all manipulations are done in PTC temp \\proemloc( for example ) directory.
        /// </summary>
        /// <param name="sInputFileName">(in) File name to check</param>
        /// <param name="sOutputFileName">(out) Output file name. Same as input (sInputFileName) file name if valid already, otherwise shortened with first part replaced with '#1'</param>
        /// <param name="iMargin">(in)(Optional) Security margin. By default to 0
        /// and if not specified. When using this function to compute shortened file with
        /// UNFOLDER replace string "tmp123456_" at the begining of file with '#1'.</param>
        /// <returns></returns>
        public static bool ValidFullFileName(string sInputFileName, out string sOutputFileName, int iMargin = 0)
        {
            bool bValid = false;
            // The output equals the input when no shortening is needed. The return value is true
            // only in that case, and false after shortening or for null.
            sOutputFileName = sInputFileName;
            if (sInputFileName != null)
            {
                // Example with a margin of 10: limit 240. A 300-character name whose last
                // backslash is at 50 keeps a 51-character path and the last 186 filename
                // characters after "#1", giving 51 + 188 = 239.
                int iMaxPathLength = 250 - iMargin;
                if (sInputFileName.Length > iMaxPathLength)
                {
                    int iIndex = sInputFileName.LastIndexOf('\\');
                    string sPath = iIndex < 0 ? "" : sInputFileName.Substring(0, iIndex + 1);
                    // The folder part is itself too long, so it is cut and marked with "#1\",
                    // keeping the separator, before the filename is handled.
                    if (iIndex >= iMaxPathLength - 5)
                    {
                        sPath = sPath.Substring(0, iMaxPathLength - 8) + "#1\\";
                    }
                    string sNewFileName = sInputFileName.Substring(iIndex + 1, sInputFileName.Length - iIndex - 1);

                    if ((sPath.Length + sNewFileName.Length) > iMaxPathLength)
                    {
                        int substringLength = iMaxPathLength - sPath.Length - 3;
                        sNewFileName = "#1" + sNewFileName.Substring(sNewFileName.Length - substringLength, substringLength);
                    }
                    sOutputFileName = sPath + sNewFileName;
                }
                else
                    bValid = true;
            }

            return bValid;
        } // End Function ValidFullFileName

        /// <summary>
        /// Always returns 0, whether or not the copy happened. Access-denied errors are swallowed
        /// silently.
        /// </summary>
        public static int CopyFile(string sOrigFile, string sDestFile, bool bOverWrite = true)
        {

            if (sOrigFile != null && File.Exists(sOrigFile))
            {
                if (sDestFile != null)
                {
                    try
                    {
                        // Deletes the destination first, so the file is replaced even when
                        // bOverWrite is false.
                        if (File.Exists(sDestFile))
                            System.IO.File.Delete(sDestFile);
                        System.IO.File.Copy(sOrigFile, sDestFile, bOverWrite);
                    }
                    catch (UnauthorizedAccessException)
                    {

                    }

                }
            }
            return 0;
        }

        public static List<string> ReadULF(string sFileName)
        {
            List<string> lFile = new List<string>();

            if (File.Exists(sFileName))
            {
                // Reads with the system ANSI code page. Blank lines and lines starting with '#'
                // are dropped as comments.
                using (StreamReader sr = new StreamReader(sFileName, Encoding.Default)) // conversion en unicode
                {
                    while (!sr.EndOfStream)
                    {
                        string sLine = sr.ReadLine();

                        if (!String.IsNullOrEmpty(sLine) && !sLine.StartsWith("#"))
                            lFile.Add(sLine);
                    }
                    sr.Close();
                }
            }
            return lFile;
        }

        /// <summary>
        /// Check if ULF file exists the beginning of unfoldation.
        /// </summary>
        /// <param name="sFileName"></param>
        /// <returns></returns>
        public static bool FileExists(string sFileName)
        {
            if (!File.Exists(sFileName))
            {
                MessageBox.Show(LocalizationResources.FileNotExist + ' ' + sFileName, LocalizationResources.Warning, MessageBoxButtons.OK);
                return false;
            }
            return true;
        }

    } // End Class
} // End Namespace
