using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;

using UnfoldFileFormat;
using UnfoldSettings;

namespace RalnefenUnfoldCore
{
    /// <summary>
    /// Object selection viewport: the imported 3D file, its tree (001's ObjectSelection), part
    /// detection, and the conversion of the selected object into the design through
    /// GeometryUtils.
    /// </summary>
    public class UCFObjectSelection : UCFViewport
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// A conversion is followed by the unfold of the design.
        /// </summary>
        public static bool FullCycle { get; set; }

        /// <summary>
        /// The full cycle goes over every object of the tree, not only the selected ones.
        /// </summary>
        public static bool ProcessAllObjects { get; set; }

        private bool _bEditGeometryMode;
        private string _sCurrentButton;

        public CustomObjectManipulatorWithSurfaces _ObjectManipulator;
        public OneSideMode _OneSideMode;
        public ProtectiveFilmMode _protectiveFilmMode;
        public WeldingMode _weldingMode;

        #region Events
        public event FoldProcessEventHandler FoldProcess;
        public event TabOSEventHandler TabEnable;
        public event ButtonEventHandler _ButtonChanged;
        public event EventHandler _QuotationCounterChanged;
        public event EventHandler PartDetectionNextItemAfterDeleteChanged;
        public event VisibilityEventHandler _Multi3DFilesVisibilityChanged;
        public event VisibilityEventHandler _BatchModeVisibilityChanged;
        public event VisibilityEventHandler LTRObjectSelectionVisibilityChanged;
        public event VisibilityEventHandler SetTreeViewAndTitleVisibility;
        public event ObjectSelectionTreeEventHandler ObjectSelectionTreeChanged;
        public event ViewportSelectionEventHandler ViewportSelectionChanged;
        public event BoolEventHandler DisplaySelectedEntityOnlyChanged;
        #endregion

        /// <summary>Pixels the mouse may move between press and release for a click.</summary>
        private const int ClickPixels = 4;

        public UCFObjectSelection()
        {
            _viewport.Layers.Add(new Layer("main_layer"));
            _viewport.MouseDown += ViewportMouseDown;
            _viewport.MouseUp += ViewportMouseUp;
        }

        #region Mouse
        /// <summary>
        /// A click (not a drag) acts on what is under the mouse: in one side's fold-location
        /// editing it picks the fold location, in manual welding the face, otherwise it selects
        /// the part.
        /// </summary>
        private void ViewportMouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left || !_bMouseDown)
                return;
            _bMouseDown = false;
            if (Math.Abs(e.X - _mouseDownPos.X) > ClickPixels || Math.Abs(e.Y - _mouseDownPos.Y) > ClickPixels)
                return;
            SelectedItem item = ObjectSelection.GetItemUnderMouseCursor(_viewport, e.Location);
            BlockReference part = item != null && item.Parents.Count > 0 ? item.Parents.First() : null;
            Surface face = item != null ? item.Item as Surface : null;
            if (_OneSideMode != null && _OneSideMode.EditFoldLocation)
            {
                Point3D point = null;
                Plane plane;
                if (part != null && face != null && face.IsPlanar(UserMode._dTolerance, out plane))
                {
                    Transformation toWorld = MathUtils.GetFullTransformation(part, _viewport.Entities.ToArray(), _viewport.Blocks);
                    Plane worldPlane = (Plane)plane.Clone();
                    worldPlane.TransformBy(toWorld);
                    if (_viewport.ScreenToPlane(e.Location, worldPlane, out point))
                    {
                        Transformation toPart = (Transformation)toWorld.Clone();
                        toPart.Invert();
                        point = toPart.Apply(point);
                    }
                }
                _OneSideMode.SelectFoldLocation(point);
            }
            else if (_weldingMode != null)
            {
                if (part != null && face != null)
                    _weldingMode.SelectFace(part, ObjectSelection.GetEntities(part.BlockName).OfType<Surface>().ToList().IndexOf(face));
            }
            else
                SelectInViewport(item);
        }

        /// <summary>
        /// The part of item (null: none) becomes the selection, in the tree and in part
        /// detection; the rows of the selected parts are raised.
        /// </summary>
        private void SelectInViewport(SelectedItem item)
        {
            ObjectSelection.SelectItem(item);
            ObjectSelection.CurrentBlockName = null;
            GetSelectedBlockName();
            List<string> lBlockNames = ObjectSelection.GetLastSelectedItems()
                .Select(selected => selected.Item is BlockReference ? ((BlockReference)selected.Item).BlockName : (selected.Parents.Count > 0 ? selected.Parents.First().BlockName : null))
                .Where(sName => sName != null).Distinct().ToList();
            ViewportSelectionChanged?.Invoke(new ListStringEventArgs(lBlockNames));
        }
        #endregion

        #region Import
        /// <summary>
        /// Reads a STEP, IGES or STL file into the viewport and builds its tree. bReset empties the
        /// viewport first; otherwise the file is inserted beside what is there.
        /// </summary>
        public void Import3DFile(string sFileName, bool bReset)
        {
            if (bReset)
                ResetViewport();

            string sExt = Path.GetExtension(sFileName).ToLowerInvariant();
            ReadFileAsync reader;
            if (sExt == ".igs" || sExt == ".iges")
                reader = new ReadIGES(sFileName, false);
            else if (sExt == ".stl")
                reader = new ReadSTL(sFileName);
            else
                reader = new ReadSTEP(sFileName);

            OnStatusBar(new StatusBarEventArgs() { MessageName = "Loading", iComputing = 1 });
            reader.DoWork();
            reader.AddToScene(_viewport);
            OnStatusBar(new StatusBarEventArgs() { iComputing = 0 });

            if (bReset)
            {
                ViewportManager._viewportImport3D_FileName.SetViewportFileName(sFileName, true, true);
                // The part-detection list is saved beside the file just imported (.qlu).
                if (SettingsManager.UseAutoSaveForDetection)
                    AutoQLUSaveManger.Init();
                else
                    AutoQLUSaveManger.Reset();
            }
            InitTree();
            _viewport.ZoomFit();
            _viewport.Invalidate();

            LTRObjectSelectionVisibilityChanged?.Invoke(new VisibilityEventArgs(true));
            SetTreeViewAndTitleVisibility?.Invoke(new VisibilityEventArgs(true));
            TabEnable?.Invoke(new BoolEventArgs(true));
        }

        /// <summary>
        /// A file Import3DFile reads: STEP, IGES or STL.
        /// </summary>
        internal static bool Is3DFile(string sFileName)
        {
            string sExt = Path.GetExtension(sFileName).ToLowerInvariant();
            return sExt == ".stp" || sExt == ".step" || sExt == ".igs" || sExt == ".iges" || sExt == ".stl";
        }

        /// <summary>
        /// Adds a file of the same kind to the current import.
        /// </summary>
        public void InsertFile()
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Filter = "STEP/IGES/STL|*.stp;*.step;*.igs;*.iges;*.stl";
                if (dlg.ShowDialog() == DialogResult.OK)
                    Import3DFile(dlg.FileName, false);
            }
        }

        /// <summary>
        /// Imports the profiles of a 3D file (beams, tubes): the file is read, then part detection
        /// sorts its objects.
        /// </summary>
        public void Import3DProfiles()
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Filter = "STEP/IGES|*.stp;*.step;*.igs;*.iges";
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    Import3DFile(dlg.FileName, true);
                    OSDisplayModeButton(0);
                }
            }
        }

        private void InitTree()
        {
            ObjectSelection.Init(_viewport);
            ObjectSelectionTreeChanged?.Invoke(ObjectSelection.Root);
            if (ObjectSelection._PartDetection != null && ObjectSelection._PartDetection._bEnable)
            {
                ObjectSelection._PartDetection = new PartDetection(_viewport.Blocks);
                ObjectSelection.OnPartDetectionChanged();
            }
        }

        public void Reinit()
        {
            ResetViewport();
        }

        public void ResetViewport()
        {
            _viewport.Clear();
            ViewportManager.InitLayers(_viewport);
            _viewport.Layers.Add(new Layer("main_layer"));
            _ObjectManipulator = null;
            ObjectSelection.Root = null;
            ViewportManager._viewportImport3D_FileName.Reset();
            _viewport.Invalidate();
            ObjectSelectionTreeChanged?.Invoke(null);
        }
        #endregion

        #region Conversion
        /// <summary>
        /// Converts the selected object into the design (GeometryUtils detection); with
        /// FullCycle the design is then unfolded.
        /// </summary>
        public void ConvertButton()
        {
            ConvertBlock(GetSelectedBlockName());
        }

        /// <summary>
        /// The block of the last item selected in the tree or the viewport; it becomes
        /// ObjectSelection's current block.
        /// </summary>
        private static string GetSelectedBlockName()
        {
            List<SelectedItem> lSelected = ObjectSelection.GetLastSelectedItems();
            if (lSelected != null && lSelected.Count > 0)
            {
                SelectedItem item = lSelected[lSelected.Count - 1];
                BlockReference br = item.Item as BlockReference;
                ObjectSelection.CurrentBlockName = br != null ? br.BlockName : (item.Parents.Count > 0 ? item.Parents.First().BlockName : null);
            }
            return ObjectSelection.CurrentBlockName;
        }

        /// <summary>
        /// Converts one block, or the whole scene when sBlockName is null.
        /// </summary>
        internal void ConvertBlock(string sBlockName)
        {
            ObjectSelection.CurrentBlockName = sBlockName;
            List<Entity> lEntities = sBlockName != null ? ObjectSelection.GetEntities(sBlockName) : _viewport.Entities.ToList();
            ConvertEntities(lEntities, sBlockName);
        }

        /// <summary>
        /// Detects the sheet in lEntities into an emptied design: its first face, then each object
        /// joined to what is already detected (folds first), as GeometryUtils finds them. On a
        /// failure the design is put back as it was and no success is raised.
        /// </summary>
        private bool ConvertEntities(List<Entity> lEntities, string sName)
        {
            OnStatusBar(new StatusBarEventArgs() { MessageName = "Converting", iComputing = 1 });
            UserMode.OnComputingChanges(true);
            UserMode.Import3D_InProgress = true;
            bool bConverted = false;
            try
            {
                UCFDesign.Current.KeepDesign();
                GeometryUtils gu = new GeometryUtils(lEntities, UserMode._dDisplayTolerance, ProcessType.LUF_FORMAT);
                if (UserMode.UseAutoRepair)
                    gu.AutoRepair();
                int iFirstSurface = gu.GetFirstSurface();
                if (iFirstSurface > -1)
                {
                    UCFDesign.Current.ResetViewport();
                    bConverted = !string.IsNullOrEmpty(gu.DetectObject(iFirstSurface, new CustomIntersection()));
                    // Each pass takes the next face joined to the detected objects; it ends when
                    // none is found or the detection adds nothing. 001 takes only the visible
                    // faces: those of the object just detected are hidden, so that each is taken
                    // once, and shown again at the end (they are the part's own faces).
                    while (bConverted)
                    {
                        foreach (int i in gu._objectIndexFoldingPartList.Concat(gu._objectIndexExtrudedPartList))
                            gu.Entities[i].IsVisible = false;
                        CustomIntersection ci;
                        gu.GetNextFoldingObject(out ci, true, false);
                        if (ci.EntityIndex < 0 || ci.ProcSurfaceObjectIndex < 0)
                            gu.GetNextFoldingObject(out ci, false, false);
                        int iCount = ProcSurfaceObjectList.ProcSurfObj.Count;
                        if (ci.EntityIndex < 0 || ci.ProcSurfaceObjectIndex < 0 || string.IsNullOrEmpty(gu.DetectObject(ci.EntityIndex, ci)) || ProcSurfaceObjectList.ProcSurfObj.Count == iCount)
                            break;
                    }
                    gu.Entities.ForEach(ce => ce.IsVisible = true);
                    bConverted = bConverted && ProcSurfaceObjectList.ProcSurfObj.Count > 0;
                }
                if (bConverted)
                {
                    ProcSurfaceObjectList.RefreshGeometry(true);
                    string sImportName = ViewportManager._viewportImport3D_FileName.FullFileName;
                    UCFDesign.Current.DesignConverted(Path.Combine(Path.GetDirectoryName(sImportName) ?? "", (sName ?? Path.GetFileNameWithoutExtension(sImportName)) + ".luf"));
                    ObjectSelection.SetConvertState(1);
                }
                else
                    log.Error("Conversion failed: no sheet found in " + sName);
            }
            catch (Exception ex)
            {
                bConverted = false;
                log.Error("Conversion failed", ex);
            }
            finally
            {
                if (!bConverted)
                    UCFDesign.Current.RestoreDesign();
                UserMode.Import3D_InProgress = false;
                UserMode.OnComputingChanges(false);
                OnStatusBar(new StatusBarEventArgs() { iComputing = 0 });
            }

            if (!bConverted)
                return false;
            FoldProcess?.Invoke(new BoolEventArgs(true));
            if (FullCycle && UCFDesign.Current != null)
                UCFDesign.Current.OnProcessUnfold();
            return true;
        }

        /// <summary>
        /// Splits, joins or repairs the surfaces of the selected objects (GeometryUtils).
        /// </summary>
        public void EditSelectedObjects(EditingType eEditingType, EntityLevelType eLevel)
        {
            string sBlockName = GetSelectedBlockName();
            if (sBlockName == null)
                return;
            GeometryUtils gu = new GeometryUtils(ObjectSelection.GetEntities(sBlockName), UserMode._dDisplayTolerance, ProcessType.EXPLODE_GEOMETRY);
            gu.UpdateMainBlock();
            if (eEditingType == EditingType.Explode)
            {
                bool bProcessEnd;
                List<int> lRemainingSurfaces = new List<int>();
                gu.ExplodeSelectionInObjects(eLevel, out bProcessEnd, ref lRemainingSurfaces);
            }
            else if (eEditingType == EditingType.Join)
                gu.JoinSurfaces();
            else if (eEditingType == EditingType.AutoRepair)
                gu.AutoRepair();
            InitTree();
            _viewport.Invalidate();
        }

        /// <summary>
        /// Deletes the selected blocks; part detection moves on to the next item.
        /// </summary>
        public bool DeleteSelectedBlocks()
        {
            string sBlockName = GetSelectedBlockName();
            if (sBlockName == null || !_viewport.Blocks.Contains(sBlockName))
                return false;
            ObjectSelection.DeleteBlock(sBlockName, _viewport.Blocks, _viewport.Entities);
            // DeleteBlock detaches the references held by blocks; those placed in the root go here.
            foreach (BlockReference br in _viewport.Entities.OfType<BlockReference>().Where(br => !_viewport.Blocks.Contains(br.BlockName)).ToList())
                _viewport.Entities.Remove(br);
            ObjectSelection.CurrentBlockName = null;
            ObjectSelection.SetLastSelectedItems(new List<SelectedItem>());
            InitTree();
            _viewport.Invalidate();
            PartDetectionNextItemAfterDeleteChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// 0: part detection on or off; any other value goes back to the tree view.
        /// </summary>
        public void OSDisplayModeButton(int iMode)
        {
            bool bEnable = iMode == 0 && (ObjectSelection._PartDetection == null || !ObjectSelection._PartDetection._bEnable);
            if (bEnable)
            {
                ObjectSelection._PartDetection = new PartDetection(_viewport.Blocks);
                ObjectSelection.OnPartDetectionChanged();
            }
            else if (ObjectSelection._PartDetection != null)
                ObjectSelection._PartDetection._bEnable = false;
            SettingsManager.OSDisplayMode = bEnable ? ObjectSelectionDisplayMode.PARTS_DETECT_VIEW : ObjectSelectionDisplayMode.TREE_VIEW;
            _ButtonChanged?.Invoke("PartDetection", bEnable);
            SetTreeViewAndTitleVisibility?.Invoke(new VisibilityEventArgs(!bEnable));
        }
        #endregion

        #region Export
        /// <summary>
        /// Writes the imported objects as STEP.
        /// </summary>
        public void Export()
        {
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Filter = "STEP|*.stp";
                dlg.FileName = ViewportManager._viewportImport3D_FileName.GetFilenameWithoutDirectoryAndExtension();
                if (dlg.ShowDialog() == DialogResult.OK)
                    new WriteSTEP(new WriteParamsWithUnits(_viewport.Entities, _viewport.Layers, _viewport.Blocks, ViewportManager.Units, false), dlg.FileName).DoWork();
            }
        }

        /// <summary>
        /// One STEP file per block, beside the imported file.
        /// </summary>
        public void ExportPartsToStepFiles()
        {
            string sDirectory = Path.GetDirectoryName(ViewportManager._viewportImport3D_FileName.FullFileName);
            foreach (Block block in _viewport.Blocks)
            {
                List<Entity> lEntities = new List<Entity>() { new BlockReference(block.Name) };
                new WriteSTEP(new WriteParamsWithUnits(lEntities, _viewport.Layers, _viewport.Blocks, ViewportManager.Units, false), Path.Combine(sDirectory, StringProcess.CleanFileName(block.Name) + ".stp")).DoWork();
            }
        }

        /// <summary>
        /// The list of parts as CSV, XML and QLU (for the quotation) in sDirectory.
        /// </summary>
        public void ExportListOfParts(List<List<PartDetectionTreeItem>> llpdti, string sDirectory, string sFileName)
        {
            string sBase = Path.Combine(sDirectory, sFileName);
            ExportManager.ExportToCSV(sBase + ".csv", llpdti);
            ExportManager.ExportToXML(sBase + ".xml", llpdti);
            ExportManager.ExportToQLU(sBase + ".qlu", llpdti);
        }
        #endregion

        #region Modes
        /// <summary>
        /// Turns the mode button sButtonName on (leaving the current one) or off.
        /// </summary>
        private bool ToggleButton(string sButtonName)
        {
            bool bEnable = _sCurrentButton != sButtonName;
            if (_sCurrentButton != null)
                _ButtonChanged?.Invoke(_sCurrentButton, false);
            _sCurrentButton = bEnable ? sButtonName : null;
            if (bEnable)
                _ButtonChanged?.Invoke(sButtonName, true);
            return bEnable;
        }

        public void MeasureModeButton()
        {
            ToggleButton("UCOSMeshMeasure");
        }

        public void ProtectiveFilmButton()
        {
            _protectiveFilmMode = ToggleButton("ProtectiveFilm_UCOS") ? new ProtectiveFilmMode(_viewport) : null;
            if (_protectiveFilmMode != null && GetSelectedBlockName() != null)
                _protectiveFilmMode.Add(ObjectSelection.CurrentBlockName);
        }

        public void WeldingModeButton()
        {
            _weldingMode = ToggleButton("WeldingMode") ? new WeldingMode(_viewport) : null;
        }

        public void OneSideModeButton()
        {
            _OneSideMode = ToggleButton("OneSide") ? new OneSideMode(_viewport) : null;
        }

        public bool EscapePressed()
        {
            if (_sCurrentButton == null)
                return false;
            ToggleButton(_sCurrentButton);
            _OneSideMode = null;
            _weldingMode = null;
            _protectiveFilmMode = null;
            return true;
        }

        public void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
                e.Handled = DeleteSelectedBlocks();
            else if (e.KeyCode == Keys.Escape)
                e.Handled = EscapePressed();
        }

        public bool EditGeometryMode
        {
            get { return _bEditGeometryMode; }
            set
            {
                _bEditGeometryMode = value;
                _ObjectManipulator = null;
                ObjectTransformationMode.Enable(null);
                if (value && GetSelectedBlockName() != null)
                {
                    _ObjectManipulator = new CustomObjectManipulatorWithSurfaces(_viewport, GetSelectedReferences());
                    ObjectTransformationMode.Enable(this);
                }
            }
        }

        /// <summary>
        /// The placements of the current block that are selected, at any depth of the tree; without
        /// any, all its placements (in the root and in the assemblies).
        /// </summary>
        private List<BlockReference> GetSelectedReferences()
        {
            string sBlockName = ObjectSelection.CurrentBlockName;
            List<BlockReference> lReferences = ObjectSelection.GetLastSelectedItems()
                .Select(item => item.Item as BlockReference ?? item.Parents.FirstOrDefault())
                .Where(br => br != null && br.BlockName == sBlockName).Distinct().ToList();
            if (lReferences.Count == 0)
                lReferences = _viewport.Entities.Concat(_viewport.Blocks.SelectMany(block => block.Entities)).OfType<BlockReference>().Where(br => br.BlockName == sBlockName).ToList();
            return lReferences;
        }

        /// <summary>
        /// The typed transformation is kept; the text boxes start again from zero.
        /// </summary>
        public void SaveTransformation()
        {
            if (_ObjectManipulator != null)
            {
                _ObjectManipulator.Apply();
                ViewportManager.BSceneChanges = true;
            }
        }
        #endregion

        #region One side
        public int OneSideModeValidateSelection(out double dSheetThickness)
        {
            dSheetThickness = SettingsManager._settings.Ep;
            if (_OneSideMode == null || GetSelectedBlockName() == null)
                return -1;
            return _OneSideMode.ValidateSelection(ObjectSelection.GetEntities(ObjectSelection.CurrentBlockName), dSheetThickness);
        }

        public void SetSheetThickness(double dSheetThickness)
        {
            if (_OneSideMode != null)
                _OneSideMode.SheetThickness = dSheetThickness;
        }

        public void UpdateObject()
        {
            _viewport.Invalidate();
        }

        /// <summary>
        /// The selected surfaces and their offset by the sheet thickness become a sheet, then go
        /// through the conversion.
        /// </summary>
        public void OneSideModeConvert()
        {
            if (_OneSideMode != null)
                ConvertEntities(_OneSideMode.GetSheetEntities(), ObjectSelection.CurrentBlockName);
        }

        public void InvertNormalsOnSelection()
        {
            if (_OneSideMode != null)
                _OneSideMode.InvertNormalsOnSelection();
        }

        public bool NormalsAreShowed()
        {
            return _viewport.ShowNormals;
        }

        public bool DisplayNormals(bool bShow)
        {
            _viewport.ShowNormals = bShow;
            _viewport.Invalidate();
            return true;
        }

        public void ButtonOneSideEditFoldLocation(bool bEnable)
        {
            if (_OneSideMode != null)
                _OneSideMode.SetEditFoldLocation(bEnable);
        }

        public void OneSideEditFold(bool bCreate)
        {
            if (_OneSideMode != null)
                _OneSideMode.EditFold(bCreate);
        }
        #endregion

        #region Display
        public void InitObjectSelectionWindow(bool bResetSelection)
        {
            if (bResetSelection)
                ObjectSelection.ResetSelectState();
            InitTree();
        }

        public void DisplayBlocks()
        {
            _viewport.Entities.Regen();
            _viewport.Invalidate();
        }

        public void SetDisplaySelectedEntityOnly(bool bEnable)
        {
            ViewportManager.DisplaySelectedEntityOnly = bEnable;
            DisplaySelectedEntityOnlyChanged?.Invoke(new BoolEventArgs(bEnable));
            DisplayBlocks();
        }

        public void SetDisplaySelectedProductOnly(bool bEnable)
        {
            ViewportManager.DisplaySelectedProductOnly = bEnable;
            DisplayBlocks();
        }

        public void LaunchColorization(bool bEnable)
        {
            GeometryUtils.SetBlockColorization(_viewport, bEnable);
            _viewport.Invalidate();
        }

        /// <summary>
        /// Clipping plane toggle: the viewport is drawn again.
        /// </summary>
        public void ClipPlaneButton(bool bEnable)
        {
            _ButtonChanged?.Invoke("ClipPlane", bEnable);
            _viewport.Invalidate();
        }

        public void ResetMeasures()
        {
            _viewport.Invalidate();
        }

        internal void OnBatchModeVisibilityChanged(bool bVisible)
        {
            _BatchModeVisibilityChanged?.Invoke(new VisibilityEventArgs(bVisible));
            _Multi3DFilesVisibilityChanged?.Invoke(new VisibilityEventArgs(bVisible));
        }

        internal void OnQuotationCounterChanged()
        {
            _QuotationCounterChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
