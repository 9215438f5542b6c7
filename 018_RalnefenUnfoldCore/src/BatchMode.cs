using System.Collections.Generic;
using System.IO;
using System.Linq;

using devDept.Eyeshot.Entities;

using UnfoldFileFormat;
using UnfoldFileFormat.AI;
using UnfoldSettings;

namespace RalnefenUnfoldCore
{
    /// <summary>
    /// Batch processing: a list of files, or the objects of the object selection tree, converted
    /// (and with the full cycle unfolded) one after the other, with the progress in the main
    /// status bar.
    /// </summary>
    public static class BatchMode
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(BatchMode));

        public static event StatusBarEventHandler _MainStatusBarEH;

        private static UCFObjectSelection _viewport;
        private static bool _bImport;
        private static bool _bAbort;

        /// <summary>
        /// bImport: the batch imports files (every object of each file is processed).
        /// </summary>
        public static void Init(UCFObjectSelection viewport, bool bImport)
        {
            _viewport = viewport;
            _bImport = bImport;
            _bAbort = false;
        }

        /// <summary>
        /// A design (.luf) or a flat sheet (.dxf) is opened and unfolded; a list (.ulf) gives its
        /// files; a 3D file (STEP, IGES, STL) is imported and its parts go through the full cycle.
        /// A file of any other kind, or one that cannot be read, is skipped.
        /// </summary>
        public static void ImportMultiFiles(List<string> lFileNames, UCFDesign design)
        {
            List<string> lFiles = new List<string>(lFileNames);
            Start();
            for (int i = 0; i < lFiles.Count && !_bAbort; i++)
            {
                OnProgress(i, lFiles.Count);
                string sFileName = lFiles[i];
                string sExt = Path.GetExtension(sFileName).ToLowerInvariant();
                if (sExt == ".ulf")
                {
                    lFiles.InsertRange(i + 1, FileManagement.ReadULF(sFileName));
                }
                else if (sExt == ".luf" || sExt == ".dxf")
                {
                    if (design.OpenFile(sFileName, false, false) == 0)
                        design.OnProcessUnfold();
                }
                else if (UCFObjectSelection.Is3DFile(sFileName))
                {
                    _viewport.Import3DFile(sFileName, true);
                    UCFObjectSelection.FullCycle = true;
                    ProcessItems();
                }
                else
                    log.Error("Batch: not a file to unfold: " + sFileName);
            }
            Stop();
        }

        /// <summary>
        /// Converts the selected objects of the tree, or all of them (ProcessAllObjects or an
        /// import batch).
        /// </summary>
        public static void Process(UCFObjectSelection viewport)
        {
            _viewport = viewport;
            Start();
            ProcessItems();
            Stop();
        }

        /// <summary>
        /// The parts (the blocks at the leaves of the tree) of the selection or of the whole tree,
        /// less those whose unfold is not ticked in part detection and those smaller than the
        /// batch minimum size on all three sides.
        /// </summary>
        private static void ProcessItems()
        {
            if (ObjectSelection.Root == null || ObjectSelection.Root.Items == null)
                return;
            List<string> lBlockNames = new List<string>();
            if (_bImport || UCFObjectSelection.ProcessAllObjects)
                AddParts(ObjectSelection.Root, lBlockNames);
            else
                lBlockNames = ObjectSelection.GetLastSelectedItems().Select(item => item.Item as BlockReference ?? item.Parents.FirstOrDefault()).Where(br => br != null).Select(br => br.BlockName).Distinct().ToList();
            lBlockNames = lBlockNames.Where(sBlockName => IsToUnfold(sBlockName)).ToList();
            for (int i = 0; i < lBlockNames.Count && !_bAbort; i++)
            {
                OnProgress(i, lBlockNames.Count);
                _viewport.ConvertBlock(lBlockNames[i]);
            }
        }

        private static void AddParts(TreeItem item, List<string> lBlockNames)
        {
            BlockReference br = item.Entity as BlockReference;
            if (item.Items.Count > 0)
            {
                foreach (TreeItem child in item.Items)
                    AddParts(child, lBlockNames);
            }
            else if (br != null && br.LayerName != ViewportManager._sWeldingLayerName && !lBlockNames.Contains(br.BlockName))
                lBlockNames.Add(br.BlockName);
        }

        private static bool IsToUnfold(string sBlockName)
        {
            PartDetectionTreeItem pdti = ObjectSelection.GetTreeItem(sBlockName);
            if (pdti != null && !pdti.ComputeUnfold)
                return false;
            string sBase = StringProcess.GetBase(sBlockName);
            if (!AIManager.Contains(sBase))
                AIManager.Add(sBase);
            PartStatistics stats = AIManager.GetStats(sBase, true);
            double dMinSize = SettingsManager.BatchMinSize;
            return stats == null || stats.MainBB == null || stats.MainBB._dBoxSizeX >= dMinSize || stats.MainBB._dBoxSizeY >= dMinSize || stats.MainBB._dBoxSizeZ >= dMinSize;
        }

        public static void AbortProcess()
        {
            _bAbort = true;
        }

        private static void Start()
        {
            UserMode.BatchModeIsRunning = true;
            UserMode.EImport3DMode = ModeType.BATCH;
            _viewport.OnBatchModeVisibilityChanged(true);
        }

        private static void Stop()
        {
            UserMode.BatchModeIsRunning = false;
            UserMode.EImport3DMode = ModeType.Nothing;
            _viewport.OnBatchModeVisibilityChanged(false);
            _MainStatusBarEH?.Invoke(new StatusBarEventArgs() { iComputing = 0 });
        }

        private static void OnProgress(int iIndex, int iCount)
        {
            _MainStatusBarEH?.Invoke(new StatusBarEventArgs() { MessageName = "BatchModeIsRunning", iComputing = 1 + iIndex * 100 / iCount });
        }
    }
}
