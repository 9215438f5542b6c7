/*
 * Holds the current document's short name, full path and saved flag, and derives from them the
 * output folders and file names used when exporting DXF results. Reset falls back to a localized
 * no-name file in the user path or, for the PROFIRST caller with an existing unfold destination,
 * in that folder. SetViewportFileName splits a new path into its short name and can raise
 * _currentFileNameChanged through UpdateDisplay. GetXDDirectory chooses the 2D or 3D output folder
 * from the LUF mode and output settings, adding a per-file subfolder depending on how many parts
 * GetNbPartDetected counts, and the name builders append part or four-view names to these folders.
 * Path splitting treats only backslashes as separators.
 */
using System;
using UnfoldSettings;
using ZalnoBex;
using devDept.Eyeshot.Entities;
using System.IO;

namespace UnfoldFileFormat
{
    public class ViewportFileName
    {
        private string _sShortFileName;
        private string _sFullFileName;
        private bool _bFileSaved;
        /// <summary>
        /// Raised only from UpdateDisplay, and only when a handler is attached.
        /// </summary>
        public event CurrentFileNameEventHandler _currentFileNameChanged;

        public string ShortFileName
        {
            get { return _sShortFileName; }
            set { _sShortFileName = value; }
        }

        public string FullFileName
        {
            get { return _sFullFileName; }
            set { _sFullFileName = value; }
        }

        public bool FileSaved
        {
            get { return _bFileSaved; }
            set { _bFileSaved = value; }
        }
        
        public ViewportFileName()
        {
            Reset();
        }

        public void Reset()
        {
            _sShortFileName = LocalizationResources.NoName;
            string sDefaultDirectory = SettingsManager.GetRalnefenUserPath();

            // The unfold destination folder replaces the user path only for the PROFIRST caller
            // and only if that folder exists on disk.
            if (ApplicationContext.CallerApp == "PROFIRST")
            {
                if (Directory.Exists(ApplicationContext.UnfoldDestFolder))
                {
                    sDefaultDirectory = ApplicationContext.UnfoldDestFolder;
                }
            }
            // After a reset the full name is the chosen folder, a backslash and the localized
            // placeholder, so it has a directory part even though no file exists yet.
            _sFullFileName = sDefaultDirectory + @"\" + _sShortFileName;
            _bFileSaved = false;
        }

        /// <summary>
        /// Set the current file name.
        /// </summary>
        /// <param name="sCurrentFullFileName">The complete path of the file.</param>
        /// <param name="bFileSaved">Value of the saved boolean.</param>
        /// <param name="bUpdateDisplay">Update the main window and the print preview window.</param>
        public void SetViewportFileName(string sCurrentFullFileName, bool bFileSaved, bool bUpdateDisplay)
        {
            _bFileSaved = bFileSaved;

            // For C:\parts\a.luf the short name becomes a.luf; a name with no backslash, or whose
            // only backslash is its first character, is kept whole as the short name.
            int iPathLength = (sCurrentFullFileName.LastIndexOf(@"\"));

            if (iPathLength > 0)
            {
                string sFileName = sCurrentFullFileName.Substring(iPathLength + 1);
                _sShortFileName = sFileName;
            }
            else
            {
                _sShortFileName = sCurrentFullFileName;
            }
            _sFullFileName = sCurrentFullFileName;

            // Update mainwindow title
            if (bUpdateDisplay)
            {
                UpdateDisplay();
            }
        }

        public void UpdateDisplay()
        {
            if (_currentFileNameChanged != null)
            {
                CurrentFileNameEventArgs args = new CurrentFileNameEventArgs();
                // The extension test is case-sensitive; for a .dxf file in four-view mode the
                // displayed name is the four-view output name from GetFullFileNames, and its other
                // outputs are discarded.
                if (_sShortFileName.EndsWith(".dxf") && ViewportManager.Process4viewsModeOnCurrentPart())
                {
                    string sOutputUnfoldFileName, sOutputFourViewsFileName, sOutputUnfoldShortFileName, sOutputFourViewsShortFileName;
                    GetFullFileNames(out sOutputUnfoldFileName, out sOutputFourViewsFileName, out sOutputUnfoldShortFileName, out sOutputFourViewsShortFileName);
                    args.sFileName = sOutputFourViewsShortFileName;
                }
                else
                {
                    args.sFileName = _sShortFileName;
                }

                // Notify the event.
                _currentFileNameChanged(args);
            }
        }
        /// <summary>
        /// Return the file name without its extension.
        /// </summary>
        /// <returns></returns>
        public string GetFilenameWithoutDirectoryAndExtension()
        {
            // A dot at position 0 is not taken as an extension start, so .cfg is returned whole,
            // while a.b.dxf gives a.b.
            int iPos = ShortFileName.LastIndexOf('.');
            if (iPos > 0)
            {
                return ShortFileName.Substring(0, iPos);
            }
            else
            {
                return ShortFileName;
            }
        }

        /// <summary>
        /// Return a directory path for "XD" directory (select the final output directory according to various parameters).
        /// </summary>
        /// <returns>The output directory path.</returns>
        public string GetXDDirectory(bool b2DDirectory = true)
        {
            // Only the PROFIRST branch uses this suffix; the standalone branch returns a _2D
            // folder whatever b2DDirectory is.
            string sDirTypeCreated = b2DDirectory ? @"_2D\" : @"_3D\";

            if (ApplicationContext.CallerApp == "PROFIRST")
            {
                // Checking not specific to blocks

                string sOutputDirectory;
                int iPos;
                // In the M_4V and THE_3D_AXON modes the test file's DXF result folder is used when
                // CheckDirectory accepts it, taking precedence over the custom output directory.
                if(SettingsManager._eLufMode == LufMode.M_4V || SettingsManager._eLufMode == LufMode.THE_3D_AXON)
                {
                    if (FileManagement.CheckDirectory(SettingsManager._testFile._sDXFResultFolderName, true))
                    {
                        sOutputDirectory = SettingsManager._testFile._sDXFResultFolderName;
                    }
                    else
                    {
                        // No valid folder exists, take the 2D file path
                        iPos = FullFileName.LastIndexOf('\\');
                        // Cutting after the last backslash keeps the trailing separator; with no
                        // backslash iPos is -1 and the folder is empty.
                        sOutputDirectory = FullFileName.Substring(0, iPos + 1);
                    }
                }
                else if (SettingsManager.CustomOutputDirectory)
                {
                    // Output directory where to move the DXF files.
                    sOutputDirectory = SettingsManager.OutputDirectory;

                    if (!sOutputDirectory.EndsWith(@"\"))
                    {
                        sOutputDirectory += @"\";
                    }
                }
                else
                {
                    // Output hardcoded directory where to move the DXF files.
                    iPos = FullFileName.LastIndexOf('\\');
                    sOutputDirectory = FullFileName.Substring(0, iPos + 1);
                }

                // Fewer than two detected parts, including zero, counts as a single-part file.
                bool bOnlyOnePartInTheFile = GetNbPartDetected() < 2;

                // A setting of 1 always adds a subfolder named after the file, 2 adds it only for
                // multi-part files, other values add none: for D:\out\parts.luf with two parts and
                // setting 2, the 2D result is D:\out\parts_2D\.
                if (SettingsManager.CreateOutputSubDirectories == 1 ||
                   (SettingsManager.CreateOutputSubDirectories == 2 && !bOnlyOnePartInTheFile))
                {
                    string sShortFileNameNoExtension = ShortFileName;
                    int iExtensionPos = sShortFileNameNoExtension.LastIndexOf('.');

                    string sfilenameWithoutDirectoryAndExtension = sShortFileNameNoExtension;
                    if (iExtensionPos > 0)
                    {
                        sfilenameWithoutDirectoryAndExtension = sShortFileNameNoExtension.Substring(0, iExtensionPos);

                    }
                    else
                    {
                        sfilenameWithoutDirectoryAndExtension = sShortFileNameNoExtension;
                    }

                    if (sOutputDirectory.EndsWith(@"\"))
                    {
                        sOutputDirectory = sOutputDirectory + sfilenameWithoutDirectoryAndExtension + sDirTypeCreated;
                    }
                    else
                    {
                        sOutputDirectory = sOutputDirectory + @"\" + sfilenameWithoutDirectoryAndExtension + sDirTypeCreated;
                    }
                }

                // Ensures the trailing backslash that name builders rely on when appending a file
                // name directly, since the test-file and custom folders may lack one.
                if (!sOutputDirectory.EndsWith(@"\"))
                {
                    sOutputDirectory += @"\";
                }
                return sOutputDirectory;
            }
            else
            {
                // In standalone only 2D is specified
                return Get2DDirectoryOLD();
            }
        }

        /// <summary>
        /// Returns the file's own folder when it already ends in _2D\, otherwise a sibling folder
        /// named after the file: D:\a\part.stp gives D:\a\part_2D\.
        /// </summary>
        public string Get2DDirectoryOLD()
        {
            int iPos = FullFileName.LastIndexOf('\\');
            String sCurrentFilePath = FullFileName.Substring(0, iPos + 1);

            if (sCurrentFilePath.EndsWith(@"_2D\"))
            {
                // Check if the current file is already stored in a folder named XXX_2D
                return sCurrentFilePath;
            }
            
            
            string sShortFileNameNoExtension = ShortFileName;
            int iExtensionPos = sShortFileNameNoExtension.LastIndexOf('.');

            string sfilenameWithoutDirectoryAndExtension = sShortFileNameNoExtension;
            if (iExtensionPos > 0)
            {
                sfilenameWithoutDirectoryAndExtension = sShortFileNameNoExtension.Substring(0, iExtensionPos);

            }
            else
            {
                sfilenameWithoutDirectoryAndExtension = sShortFileNameNoExtension;
            }
            return sCurrentFilePath + sfilenameWithoutDirectoryAndExtension + @"_2D\";
        }
        // Get Current working directory
        public string GetDirectory()
        {
            // Returns the folder with its trailing backslash, or an empty string when FullFileName
            // contains no backslash.
            int iPos = FullFileName.LastIndexOf('\\');
            return FullFileName.Substring(0, iPos + 1);
        }

        /// <summary>
        /// Builds the unfold DXF name from the current folder and file name, plus a four-view name
        /// prefixed with _4v_ in the same folder; the returned flag is what ValidFullFileName
        /// reports for the plain name.
        /// </summary>
        public bool GetFullFileNames(out string sOutputUnfoldFileName, out string sOutputFourViewsFileName, out string sOutputUnfoldShortFileName, out string sOutputFourViewsShortFileName)
        {
			bool bUnfoldFilenameIsFree = true;
            sOutputUnfoldFileName = null;
            sOutputFourViewsFileName = null;
            sOutputUnfoldShortFileName = null;
            sOutputFourViewsShortFileName = null;

            string sOutputDirectory = GetDirectory();

            string sShortFileNameNoExtension = GetFilenameWithoutDirectoryAndExtension();
            // When either part is null, every output stays null and true is returned.
            if (sOutputDirectory != null && sShortFileNameNoExtension != null)
            {
                string sInputFileName = sOutputDirectory + sShortFileNameNoExtension + ".dxf";
                bUnfoldFilenameIsFree = FileManagement.ValidFullFileName(sInputFileName, out sOutputUnfoldFileName, 4);

                if (bUnfoldFilenameIsFree)
                {
                    sOutputUnfoldShortFileName = sShortFileNameNoExtension + ".dxf";
                    sOutputFourViewsShortFileName = "_4v_" + sOutputUnfoldShortFileName;
                    sOutputFourViewsFileName = sOutputDirectory + sOutputFourViewsShortFileName;
                }
                else
                {
                    int iPos = sOutputUnfoldFileName.LastIndexOf('\\');
                    // When ValidFullFileName reports false, the short and four-view names are
                    // rebuilt from the full name it output; a name without a backslash gives an
                    // empty path and is kept whole as the short name.
                    string sPath = iPos < 0 ? "" : sOutputUnfoldFileName.Substring(0, iPos + 1);
                    // File name without path
                    sOutputUnfoldShortFileName = sOutputUnfoldFileName.Substring(iPos + 1, sOutputUnfoldFileName.Length - iPos - 1);
                    sOutputFourViewsShortFileName = "_4v_" + sOutputUnfoldShortFileName;
                    sOutputFourViewsFileName = sPath + sOutputFourViewsShortFileName;
                }
            }
            return bUnfoldFilenameIsFree;
        }
        public string GetFullCurrentAliasNameWithoutExtension()
        {
            // ALIAS FILENAME
            string sCurrentBlockName = null;
            // The 2D output folder already ends in a backslash, so the cleaned part name is
            // appended directly; null is returned when no alias is selected.
            string sOutputDirectory = GetXDDirectory();
            string sfilenameWithoutDirectoryAndExtension = GetFilenameWithoutDirectoryAndExtension();
            if (sOutputDirectory != null && sfilenameWithoutDirectoryAndExtension != null && ObjectSelection.CurrentAliasName != null)
            {
                bool bOnlyOnePartInTheFile = GetNbPartDetected() < 2;

                string sCurrentBlockNameNoExt = GetFullCurrentBlockNameWithoutExtensionSub(sfilenameWithoutDirectoryAndExtension, ObjectSelection.CurrentAliasName, bOnlyOnePartInTheFile);

                sCurrentBlockNameNoExt = StringProcess.CleanFileName(sCurrentBlockNameNoExt);
                sCurrentBlockName = sOutputDirectory + sCurrentBlockNameNoExt;
            }
            return sCurrentBlockName;
        }
        /// <summary>
        /// Counts root items of the part-detection tree whose selected model has a designation
        /// other than -, or, without that tree, takes the largest child count found at any single
        /// node under ObjectSelection.Root.
        /// </summary>
        public static int GetNbPartDetected()
        {
            int iNb = 0;
            if (ObjectSelection._PartDetection != null && ObjectSelection._PartDetection._lPartDetectionRoot != null)
            {
                foreach (PartDetectionTreeItem pdti in ObjectSelection._PartDetection._lPartDetectionRoot)
                {
                    if (pdti.SelectedModel != null && pdti.SelectedModel.Designation != "-")
                    {
                        iNb++;
                    }
                }
            }
            else
            {
                if (ObjectSelection.Root != null)
                {
                    iNb = GetNbBlockReferencesAtLowLevelSub(ObjectSelection.Root);
                }
            }
            return iNb;
        }
        /// <summary>
        /// Returns the largest child count of this item or any descendant: a root with three
        /// children, one of which has five, yields 5; a null item or one without Items yields 0.
        /// </summary>
        private static int GetNbBlockReferencesAtLowLevelSub(TreeItem item)
        {
            int iNb = 0;
            if (item != null && item.Items != null)
            {
                iNb = item.Items.Count;
                int iNbSub;
                foreach (TreeItem treeItem in item.Items)
                {
                    iNbSub = GetNbBlockReferencesAtLowLevelSub(treeItem);
                    if (iNbSub > iNb)
                    {
                        iNb = iNbSub;
                    }
                }
            }
            return iNb;
        }
        /// <summary>
        /// Single-part files use the file name alone when DXFFileNameOnlyOnePart is 0, multi-part
        /// files use the alias alone when DXFFileNameAssemblyParts is 0; any other setting, or
        /// bGUIExample, joins file name, separator and alias, so bracket, _ and LEFT give
        /// bracket_LEFT.
        /// </summary>
        public static string GetFullCurrentBlockNameWithoutExtensionSub(string sFilenameWithoutDirectoryAndExtension, string CurrentAliasName, bool bOnlyOnePartInTheFile, bool bGUIExample = false)
        {
            string sCurrentBlockName;
            if (bOnlyOnePartInTheFile)
            {
                if (!bGUIExample && SettingsManager.DXFFileNameOnlyOnePart == 0)
                {
                    sCurrentBlockName = sFilenameWithoutDirectoryAndExtension;
                }
                else
                {
                    sCurrentBlockName = sFilenameWithoutDirectoryAndExtension + SettingsManager.DXFFileNameSeparator + CurrentAliasName; ;
                }
            }
            else
            {
                if (!bGUIExample && SettingsManager.DXFFileNameAssemblyParts == 0)
                {
                    sCurrentBlockName = CurrentAliasName;
                }
                else
                {
                    sCurrentBlockName = sFilenameWithoutDirectoryAndExtension + SettingsManager.DXFFileNameSeparator + CurrentAliasName; ;
                }
            }
            return sCurrentBlockName;
        }
        public string GetFullFilenameWithoutExtension()
        {
            int iPos = _sFullFileName.LastIndexOf('.');
            int iPos2;
            if (iPos > 0)
            {
                string sExtension = _sFullFileName.Substring(iPos + 1).ToLower();
                // Only luf, step, stp, iges and igs extensions, in any letter case, are stripped;
                // any other extension such as dxf leaves the full name unchanged.
                iPos2 = (sExtension.Equals("luf") || sExtension.Equals("step") || sExtension.Equals("stp") || sExtension.Equals("iges") || sExtension.Equals("igs")) ? iPos : 0;
            }
            else
            {
                iPos2 = 0;
            }
            int iPos3 = _sFullFileName.LastIndexOf('\\');
            // The dot must follow the last backslash, so a dot inside a folder name is never taken
            // for an extension.
            if (iPos2 > 0 && iPos3 < iPos2)
            {
                return _sFullFileName.Substring(0, iPos2);
            }
            else
            {
                return _sFullFileName;
            }
        }
    }
}
