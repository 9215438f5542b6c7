using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace GalviLia.FileIO
{
    public static class FilePathHelper
    {
        private static readonly ILog log =
               LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [FlagsAttribute]
        private enum FileSystemFeature : UInt32
        {
            /// <summary>
            /// The file system supports case-sensitive file names.
            /// </summary>
            CaseSensitiveSearch = 1,
            /// <summary>
            /// The file system preserves the case of file names when it places a name on disk.
            /// </summary>
            CasePreservedNames = 2,
            /// <summary>
            /// The file system supports Unicode in file names.
            /// </summary>
            UnicodeOnDisk = 4,
            /// <summary>
            /// The file system preserves and enforces ACLs. For example, NTFS preserves and enforces ACLs, and FAT32 does not.
            /// </summary>
            PersistentACLS = 8,
            /// <summary>
            /// The file system supports file-based compression.
            /// </summary>
            FileCompression = 0x10,
            /// <summary>
            /// The file system supports disk quotas.
            /// </summary>
            VolumeQuotas = 0x20,
            /// <summary>
            /// The file system supports sparse files.
            /// </summary>
            SupportsSparseFiles = 0x40,
            /// <summary>
            /// The file system supports re-parse points.
            /// </summary>
            SupportsReparsePoints = 0x80,
            /// <summary>
            /// The specified volume is a compressed volume, for example, a DoubleSpace volume.
            /// </summary>
            VolumeIsCompressed = 0x8000,
            /// <summary>
            /// The file system supports object identifiers.
            /// </summary>
            SupportsObjectIDs = 0x10000,
            /// <summary>
            /// The file system supports the Encrypted File System (EFS).
            /// </summary>
            SupportsEncryption = 0x20000,
            /// <summary>
            /// The file system supports named streams.
            /// </summary>
            NamedStreams = 0x40000,
            /// <summary>
            /// The specified volume is read-only.
            /// </summary>
            ReadOnlyVolume = 0x80000,
            /// <summary>
            /// The specified volume supports a single sequential write.
            /// </summary>
            SequentialWriteOnce = 0x100000,
            /// <summary>
            /// The specified volume supports transactions.
            /// </summary>
            SupportsTransactions = 0x200000,
        }

        [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool GetVolumeInformation(
            string RootPathName,
            StringBuilder VolumeNameBuffer,
            Int32 VolumeNameSize,
            out UInt32 VolumeSerialNumber,
            out UInt32 MaximumComponentLength,
            out FileSystemFeature FileSystemFlags,
            StringBuilder FileSystemNameBuffer,
            Int32 nFileSystemNameSize);

        public enum SymbolicLink
        {
            File = 0,
            Directory = 1
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern bool CreateSymbolicLink(string lpSymlinkFileName, string lpTargetFileName, SymbolicLink dwFlags);

        [DllImport("Kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern bool CreateHardLink(
          string lpFileName,
          string lpExistingFileName,
          IntPtr lpSecurityAttributes
        );

        [DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern int GetLongPathName(//antal tecken i den långa sökvägen,
            [MarshalAs(UnmanagedType.LPTStr)]string path,
            [MarshalAs(UnmanagedType.LPTStr)]StringBuilder longPath,
            int longPathLength);

        [DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern int GetShortPathName(
             [MarshalAs(UnmanagedType.LPTStr)]String path,
             [MarshalAs(UnmanagedType.LPTStr)]System.Text.StringBuilder longPath,
             int longPathLength);

        public static string ToLongPathName(string path)
        {
            // A path longer than 255 characters does not fit in the buffer. The call then fails
            // and an empty string is returned.
            StringBuilder longPath = new StringBuilder(255); //Long pathname name may be at most 255 chars long.
            GetLongPathName(path, longPath, longPath.Capacity);
            return longPath.ToString();
        }

        public static string ToShortPathName(string path)
        {
            StringBuilder shortPath = new StringBuilder(255); //Long pathname name may be at most 255 chars long.
            // Also returns an empty string when the path does not exist or short names are not
            // available.
            GetShortPathName(path, shortPath, shortPath.Capacity);
            return shortPath.ToString();
        }

        public static string ConvertToShortPathName(string path)
        {
            return ToShortPathName(path);
        }

        /// <summary>
        /// Appends _1, _2 and so on before the extension until an unused name is found. For
        /// example, a.dxf becomes a_1.dxf. The original path is returned when it does not exist.
        /// The check and the later use are not atomic.
        /// </summary>
        public static string FindAlternativePath(string OriginalFilePath)
        {
            log.Debug(String.Format("FindAlternativePath {0} ?", OriginalFilePath));

            string FileName = OriginalFilePath;
            int count = 1;

            string fileNameOnly = Path.GetFileNameWithoutExtension(OriginalFilePath);
            string extension = Path.GetExtension(OriginalFilePath);
            string path = Path.GetDirectoryName(OriginalFilePath);
            while (File.Exists(FileName))
            {
                string tempFileName = string.Format("{0}_{1}", fileNameOnly, count++);
                FileName = Path.Combine(path, tempFileName + extension);
            }

            log.Debug(String.Format("AlternativePath = {0} ?", FileName));

            return FileName;
        }

        public static bool DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            bool result = false;
            try
            {
                DirectoryInfo dir = new DirectoryInfo(sourceDirName);
                // GetDirectories runs before the Exists check, so a missing source throws from
                // here. It is logged by the catch and reported as false.
                DirectoryInfo[] dirs = dir.GetDirectories();

                if (!dir.Exists)
                {
                    throw new DirectoryNotFoundException(
                        "Source directory does not exist or could not be found: "
                        + sourceDirName);
                }

                if (!Directory.Exists(destDirName))
                {
                    Directory.CreateDirectory(destDirName);
                }

                // Get the file contents of the directory to copy.
                FileInfo[] files = dir.GetFiles();

                foreach (FileInfo file in files)
                {
                    // Create the path to the new copy of the file.
                    string temppath = Path.Combine(destDirName, file.Name);
                    // Copy the file.
                    file.CopyTo(temppath, false);
                }

                // Success is set before subdirectories are copied. A failing subdirectory turns it
                // back to false, and the && then skips every later one.
                result = true;
                // If copySubDirs is true, copy the subdirectories.
                if (copySubDirs)
                {

                    foreach (DirectoryInfo subdir in dirs)
                    {
                        // Create the subdirectory.
                        string temppath = Path.Combine(destDirName, subdir.Name);

                        // Copy the subdirectories.
                        result = result && DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }

            return result;
        }

        public static bool CreateFolder(string FolderPath)
        {
            bool Result = false;
            try
            {
                if (!Directory.Exists(FolderPath))
                {
                    Directory.CreateDirectory(FolderPath);
                }
                Result = true;
            }
            catch (Exception ex)
            {
                log.Error("Error creating folder " + FolderPath, ex);
            }
            return Result;
        }

        public static bool RemoveFolder(string FolderPath)
        {
            bool result = false;
            try
            {
                if (Directory.Exists(FolderPath))
                {
                    // The non-recursive Delete throws when the folder is not empty. That case is
                    // logged and returns false. A folder that is already missing also returns
                    // false.
                    Directory.Delete(FolderPath);
                    if (!Directory.Exists(FolderPath))
                    {
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Error creating folder " + FolderPath, ex);
            }
            return result;
        }

        public static string GetFileSystemType(string FileOrFolderPath)
        {
            string result = "";
            try
            {
                log.Debug("Get FS type for " + FileOrFolderPath);
                // new Uri needs an absolute path. A relative path throws, and the method returns
                // an empty string.
                Uri uri = new Uri(FileOrFolderPath);

                if (uri.IsUnc)
                {
                    log.Debug("UNC Path detected");

                    StringBuilder VolumeName = new StringBuilder(261);
                    StringBuilder FileSystemName = new StringBuilder(261);
                    UInt32 VolumeSerialNumber, MaximumComponentLength;
                    FileSystemFeature FileSystemFlags;
                    // For UNC paths the volume root needs a trailing backslash for
                    // GetVolumeInformation. 261 characters are allocated for each buffer.
                    if (!GetVolumeInformation(Path.GetPathRoot(FileOrFolderPath) + @"\",
                        VolumeName, VolumeName.Capacity, out VolumeSerialNumber, out MaximumComponentLength,
                        out FileSystemFlags, FileSystemName, FileSystemName.Capacity))
                    {
                        // Normaly this will not throw an exception
                        Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
                    }

                    string VolumeNameStr = VolumeName.ToString();
                    string FileSystemNameStr = FileSystemName.ToString();

                    log.Debug(String.Format("Drive {0} fileSystem {1}", VolumeNameStr, FileSystemNameStr));
                    result = FileSystemNameStr;
                }
                else
                {
                    FileInfo finfo = new FileInfo(FileOrFolderPath);
                    DriveInfo Drive = new DriveInfo(finfo.Directory.Root.FullName);
                    result = Drive.DriveFormat;
                    log.Debug(String.Format("Drive {0} fileSystem {1}", Drive.Name, Drive.DriveFormat));
                }

            }
            catch (Exception ex)
            {
                log.Error(String.Format("Error getting File System Name for {0} : {1}", FileOrFolderPath, ex.Message));
            }

            return result;
        }

        public static string GetANSIPath(string originalPath)
        {
            // Each non-ASCII character becomes one underscore, so the length in characters is
            // kept.
            return Regex.Replace(originalPath, @"[^\u0000-\u007F]", "_");
        }

        /// <summary>
        /// check temporary files
        /// </summary>
        /// <param name="Path"></param>
        /// <returns></returns>
        public static bool IsTemporaryFile(string Path)
        {
            if (!string.IsNullOrEmpty(Path))
            {
                bool IsTemp = false;
                // Both the long and the 8.3 short form of the temp folder are checked, since a
                // path may arrive in either form. The comparison is case-sensitive.
                IsTemp = Path.StartsWith(System.IO.Path.GetTempPath());
                if (!IsTemp)
                {
                    string shortTempPath = ToShortPathName(System.IO.Path.GetTempPath());
                    IsTemp = shortTempPath.Length > 0 && Path.StartsWith(shortTempPath);
                }
                if (!IsTemp)
                {
                    // Paths under the internet cache folder also count as temporary.
                    IsTemp = Path.ToLower().Contains("inetcache");
                }
                return IsTemp;
            }
            return false;
        }
    }
}
