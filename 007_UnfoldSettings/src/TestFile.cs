/*
 * Reads a test description, one <tag>value</tag> per line, and applies it partly to its own fields
 * and partly to global settings. Init first snapshots UserMode's auto-repair and suggested-radius
 * values. The file constructor then sends ApplicationContext's unfold output to a dxf_result
 * folder beside the test file, resets layout and suggested radius, and lets each recognised tag
 * override these or fill a field. Because the UserMode setters save through RegistryMgr, Recovery
 * should be called when the test ends to write the two snapshotted values back.
 */
using System;
using System.Text;
using System.IO;

namespace UnfoldSettings
{
    public class TestFile
    {
        /// <summary>
        /// Ends in a backslash because it comes from GetFolder, so the paths below are formed by
        /// plain concatenation.
        /// </summary>
        private string _sBaseDirectory;
        private string _sTestName;
        public string _sComputeUnfold;
        private bool _bCompareDXF;
        private bool _bCompareProcObj;
        public string _s3DFolderName;
        public string _sDXFResultFolderName;
        private bool _b3DtoProcObj;
        public string _sOSDisplayMode;
        /// <summary>
        /// Snapshot taken by Init before the file can change UserMode, and written back by
        /// Recovery.
        /// </summary>
        private int _iRecoveryUseSuggestedRadius;
        private bool _bRecoveryUseAutoRepair;
        public string _sQLFfilename;

        private void Init()
        {
            _bRecoveryUseAutoRepair = UserMode.UseAutoRepair;
            _iRecoveryUseSuggestedRadius = UserMode.UseSuggestedRadius;
            _sBaseDirectory = null;
            _sTestName = null;
            _sComputeUnfold = null;
            _bCompareDXF = false;
            _bCompareProcObj = false;
            _s3DFolderName = null;
            _sDXFResultFolderName = null;
            _b3DtoProcObj = false;
            _sOSDisplayMode = null;
            _sQLFfilename = null;
        }

        public TestFile()
        {
            Init();
        }

        public TestFile(string sTestFileName)
        {
            Init();
            // If the file does not exist, only Init has run: fields stay null or false and no
            // global setting is touched.
            if (File.Exists(sTestFileName))
            {
                _sBaseDirectory = StringProcess.GetFolder(sTestFileName);
                // For a test file at C:\t\case.xml, output goes to C:\t\dxf_result\ under the
                // fixed name PFLUFOUT.
                _sDXFResultFolderName = _sBaseDirectory + "dxf_result\\";
                ApplicationContext.UnfoldDestFolder = _sDXFResultFolderName;
                ApplicationContext.UnfoldDestFileName = "PFLUFOUT";

                StreamReader sr = new StreamReader(sTestFileName, Encoding.Default);
                if (sr != null)
                {
                    SettingsManager.LayOutType = (int)enumLayoutType.SingleView;
                    // Resets the suggested radius to 0 and the layout to single view before any
                    // tag is read. Since the UserMode setter saves to the registry, the 0 persists
                    // until Recovery or a later tag changes it.
                    UserMode.UseSuggestedRadius = 0;

                    string sData;
                    string sTag, sValue;
                    using (sr)
                    {
                        while (!sr.EndOfStream)
                        {
                            sData = sr.ReadLine();
                            // Each line must hold one complete <tag>value</tag> pair. Lines that
                            // fail ParseXML and unknown tags are ignored, and a repeated tag
                            // overwrites the earlier value.
                            if (StringProcess.ParseXML(sData, out sTag, out sValue) > -1)
                            {
                                if (sTag == "Name")
                                {
                                    _sTestName = sValue;
                                    continue;
                                }
                                if (sTag == "3DtoProcObj")
                                {
                                    // Boolean tags are true only for the exact lowercase text
                                    // "true"; "True" or "1" give false.
                                    _b3DtoProcObj = sValue == "true";
                                    continue;
                                }
                                if (sTag == "UseAutoRepair")
                                {
                                    UserMode.UseAutoRepair = sValue == "true";
                                    continue;
                                }
                                if (sTag == "ComputeUnfold")
                                {
                                    _sComputeUnfold = sValue;
                                    continue;
                                }
                                if (sTag == "CompareDXF")
                                {
                                    _bCompareDXF = sValue == "true";
                                    continue;
                                }
                                if (sTag == "CompareProcObj")
                                {
                                    _bCompareProcObj = sValue == "true";
                                    continue;
                                }
                                if (sTag == "3DFolderName")
                                {
                                    // A leading backslash makes the path relative to the test
                                    // file's folder, so "\models" becomes C:\t\models; any other
                                    // value is used as given.
                                    if (sValue.StartsWith("\\"))
                                    {
                                        sValue = sValue.Substring(1);
                                        _s3DFolderName = _sBaseDirectory + sValue;
                                    }
                                    else
                                    {
                                        _s3DFolderName = sValue;
                                    }
                                    continue;
                                }
                                if (sTag == "OSDisplayMode")
                                {
                                    _sOSDisplayMode = sValue;
                                    continue;
                                }
                                if (sTag == "QLFFileName")
                                {
                                    // Same relative-path rule as 3DFolderName.
                                    if (sValue.StartsWith("\\"))
                                    {
                                        sValue = sValue.Substring(1);
                                        _sQLFfilename = _sBaseDirectory + sValue;
                                    }
                                    else
                                    {
                                        _sQLFfilename = sValue;
                                    }
                                    continue;
                                }
                                if (sTag == "UseSuggestedRadius")
                                {
                                    // An unparsable value gives 0 through GetInteger.
                                    UserMode.UseSuggestedRadius = StringProcess.GetInteger(sValue);
                                    continue;
                                }
                                if (sTag == "FourViewsMode")
                                {
                                    // Any value other than "true" selects single view.
                                    SettingsManager.LayOutType = sValue == "true"
                                    ? (int)enumLayoutType.FourView
                                    : (int)enumLayoutType.SingleView;
                                    continue;
                                }
                            }
                        }
                    }
                    sr.Close();
                }
            }
        }

        public void Recovery()
        {
            // Restores only the two snapshotted settings; the layout type and the
            // ApplicationContext output paths keep what the constructor set.
            UserMode.UseAutoRepair = _bRecoveryUseAutoRepair;
            UserMode.UseSuggestedRadius = _iRecoveryUseSuggestedRadius;
        }
    }
}
