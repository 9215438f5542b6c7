using System.Collections.Generic;
using System.Linq;

using devDept.Eyeshot.Entities;

using UnfoldFileFormat;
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
        /// A design (.luf) is opened and unfolded; any other file is imported and its objects go
        /// through the full cycle.
        /// </summary>
        public static void ImportMultiFiles(List<string> lFileNames, UCFDesign design)
        {
            Start();
            for (int i = 0; i < lFileNames.Count && !_bAbort; i++)
            {
                OnProgress(i, lFileNames.Count);
                string sFileName = lFileNames[i];
                if (UCFDesign.IsDesignFile(sFileName))
                {
                    if (design.OpenDesign(sFileName) == 0)
                        design.OnProcessUnfold();
                }
                else
                {
                    _viewport.Import3DFile(sFileName, true);
                    UCFObjectSelection.FullCycle = true;
                    ProcessItems();
                }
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

        private static void ProcessItems()
        {
            if (ObjectSelection.Root == null || ObjectSelection.Root.Items == null)
                return;
            IEnumerable<BlockReference> lItems = _bImport || UCFObjectSelection.ProcessAllObjects
                ? ObjectSelection.Root.Items.Select(item => item.Entity as BlockReference)
                : ObjectSelection.GetLastSelectedItems().Select(item => item.Item as BlockReference);
            List<string> lBlockNames = lItems.Where(br => br != null).Select(br => br.BlockName).Distinct().ToList();
            for (int i = 0; i < lBlockNames.Count && !_bAbort; i++)
            {
                OnProgress(i, lBlockNames.Count);
                _viewport.ConvertBlock(lBlockNames[i]);
            }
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
