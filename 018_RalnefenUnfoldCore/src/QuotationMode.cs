using System.Collections.Generic;

using UnfoldFileFormat;
using UnfoldSettings;

namespace RalnefenUnfoldCore
{
    /// <summary>
    /// Quotation: the files listed in a quotation list (.qlu) are loaded one by one, the user
    /// moving through them or processing the current one before the next.
    /// </summary>
    public static class QuotationMode
    {
        public static event BoolEventHandler _QuotationPauseChanged;

        public static List<string> _lFileNames = new List<string>();
        public static int _iCurrentFileIndex = -1;

        private static UCFDesign _design;
        private static UCFObjectSelection _viewport;

        public static void Init(string sQuotationFileName, UCFDesign design, UCFObjectSelection viewport)
        {
            _design = design;
            _viewport = viewport;
            List<List<PartDetectionTreeItem>> llPdti;
            ExportManager.ReadQLU(sQuotationFileName, out _lFileNames, out llPdti);
            _iCurrentFileIndex = -1;
        }

        /// <summary>
        /// The next file of the list (the index moves on), or null after the last one.
        /// </summary>
        public static string NextFile()
        {
            if (_iCurrentFileIndex + 1 >= _lFileNames.Count)
                return null;
            return _lFileNames[++_iCurrentFileIndex];
        }

        /// <summary>
        /// A design goes to the design viewport, any other file to the object selection.
        /// </summary>
        public static void Load(string sFileName)
        {
            if (sFileName == null)
                return;
            UserMode.IsLoadingQuotationPreviousOrNextFile = true;
            if (UCFDesign.IsDesignFile(sFileName))
                _design.OpenDesign(sFileName);
            else
                _viewport.Import3DFile(sFileName, true);
            UserMode.IsLoadingQuotationPreviousOrNextFile = false;
            _viewport.OnQuotationCounterChanged();
        }

        private static void LoadAt(int iIndex)
        {
            if (iIndex < 0 || iIndex >= _lFileNames.Count)
                return;
            _iCurrentFileIndex = iIndex;
            Load(_lFileNames[iIndex]);
        }

        public static void LoadFirstFile() { LoadAt(0); }
        public static void LoadPreviousFile() { LoadAt(_iCurrentFileIndex - 1); }
        public static void LoadNextFile() { LoadAt(_iCurrentFileIndex + 1); }

        /// <summary>
        /// The current file goes through the full cycle, then the next one is loaded and the
        /// quotation waits for the user again.
        /// </summary>
        public static void ProcessCurrentAndNextFile()
        {
            _QuotationPauseChanged?.Invoke(new BoolEventArgs(false));
            string sFileName = _lFileNames[_iCurrentFileIndex];
            if (UCFDesign.IsDesignFile(sFileName))
                _design.OnProcessUnfold();
            else
            {
                UCFObjectSelection.FullCycle = true;
                BatchMode.Init(_viewport, true);
                BatchMode.Process(_viewport);
            }
            LoadNextFile();
            _QuotationPauseChanged?.Invoke(new BoolEventArgs(true));
        }
    }
}
