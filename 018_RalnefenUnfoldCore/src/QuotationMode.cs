using System.Collections.Generic;
using System.Linq;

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

        /// <summary>
        /// The parts of each file of the list as the quotation list gives them (materials, types,
        /// quantities, unfold ticks), in the order of the files.
        /// </summary>
        public static List<List<PartDetectionTreeItem>> _llPartLists = new List<List<PartDetectionTreeItem>>();

        private static UCFDesign _design;
        private static UCFObjectSelection _viewport;

        public static void Init(string sQuotationFileName, UCFDesign design, UCFObjectSelection viewport)
        {
            _design = design;
            _viewport = viewport;
            ExportManager.ReadQLU(sQuotationFileName, out _lFileNames, out _llPartLists);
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
        /// A 3D file goes to the object selection, where part detection takes the parts of the
        /// list for it; a design (.luf, .dxf) goes to the design viewport.
        /// </summary>
        public static void Load(string sFileName)
        {
            if (sFileName == null)
                return;
            UserMode.IsLoadingQuotationPreviousOrNextFile = true;
            if (UCFObjectSelection.Is3DFile(sFileName))
            {
                _viewport.Import3DFile(sFileName, true);
                int iIndex = _iCurrentFileIndex >= 0 && _iCurrentFileIndex < _lFileNames.Count && _lFileNames[_iCurrentFileIndex] == sFileName ? _iCurrentFileIndex : _lFileNames.IndexOf(sFileName);
                if (iIndex >= 0 && iIndex < _llPartLists.Count)
                    ApplyPartList(_llPartLists[iIndex]);
            }
            else
                _design.OpenFile(sFileName, false, false);
            UserMode.IsLoadingQuotationPreviousOrNextFile = false;
            _viewport.OnQuotationCounterChanged();
        }

        /// <summary>
        /// Part detection is started if it is off; each detected part takes the material, type,
        /// quantity and unfold tick of the part of the same name in lParts.
        /// </summary>
        private static void ApplyPartList(List<PartDetectionTreeItem> lParts)
        {
            if (ObjectSelection._PartDetection == null || !ObjectSelection._PartDetection._bEnable)
                _viewport.OSDisplayModeButton(0);
            foreach (PartDetectionTreeItem pdti in ObjectSelection._PartDetection._lPartDetectionRoot)
            {
                PartDetectionTreeItem saved = lParts.FirstOrDefault(part => part.PartName == pdti.PartName);
                if (saved == null)
                    continue;
                if (saved.SelectedModel != null)
                {
                    pdti.ModelEntries = saved.ModelEntries;
                    pdti.SelectedModel = saved.SelectedModel;
                    pdti.SelectedType = saved.SelectedType;
                }
                if (saved.SelectedMaterialType != null)
                {
                    pdti.MaterialEntries = saved.MaterialEntries;
                    pdti.SelectedMaterialType = saved.SelectedMaterialType;
                    pdti.SelectedMaterialToneIndex = saved.SelectedMaterialToneIndex;
                }
                pdti.Quantity = saved.Quantity;
                pdti.ComputeUnfold = saved.ComputeUnfold;
            }
            ObjectSelection.OnPartDetectionChanged();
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
            if (!UCFObjectSelection.Is3DFile(sFileName))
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
