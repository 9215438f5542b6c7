using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

using UnfoldFileFormat;
using UnfoldSettings;
using ZalnoBex;

namespace RalnefenUnfoldCore
{
    /// <summary>
    /// Design viewport: the sheet metal design of 001's ProcSurfaceObjectList drawn in an Eyeshot
    /// model. The mode buttons make a mode current and raise the visibility events the view model
    /// listens to; file, undo/redo, radius and hole commands go through ProcSurfaceObjectList.
    /// </summary>
    public partial class UCFDesign : UCFViewport
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The design the object selection converts into and the batch and quotation modes open.
        /// </summary>
        internal static UCFDesign Current;

        /// <summary>
        /// The flat sheet (.dxf) last opened as the design, which the unfold does not write over.
        /// </summary>
        internal static string OpenedDXFFileName;

        private ModeType _eCurrentMode = ModeType.Nothing;

        #region Events
        public event ToolbarVisibilityEventHandler LTRToolbarIconsVisibilityChanged;
        public event FoldProcessEventHandler FoldProcess;
        public event ButtonEventHandler _ButtonChanged;
        public event ResetEventHandler resetProcess;
        public event ResetEventHandler LTRProfilModeESCClicked;
        public event Import3DFileEventHandler Import3DFileChanged;
        public event Import3DFileListEventHandler Import3DFileListChanged;
        public event VoidEventHandler Import3DProfilesChanged;
        public event VoidEventHandler ProcessUnfold;
        public event SettingsModifiedEventHandler SettingsModified;
        public event ExecuteComputeEditRadiusSuggestedEventHandler ComputeEditRadiusSuggestedChanged;
        public event ParameterCompatibilityChangedEventHandler ParametersCompatibilityChanged;
        public event VisibilityEventHandler LTRToolBarVisibilityChanged;
        public event VisibilityEventHandler LTRStartModeVisibilityChanged;
        public event VisibilityEventHandler LTRDesignModeVisibilityChanged;
        public event VisibilityEventHandler LTRProfilModeVisibilityChanged;
        public event VisibilityEventHandler LTREditModeVisibilityChanged;
        public event VisibilityEventHandler LTRTrimModeVisibilityChanged;
        public event EditRadiusEventHandler EditRadiusChanged;
        public event EditRadiusItemChangedEventHandler EditRadiusItemChanged;
        public event WarningBordMiniEventHandler WarningBordMiniChanged;
        public event ObjectWidthEventHandler LTRObjectWidthChanged;
        #endregion

        public UCFDesign()
        {
            _viewport.Layers.Add(new Layer("main_layer"));
            Display.Init(_viewport);
            EdgeSelectionManager.Init();
            Current = this;
            HookMouse();
        }

        #region Properties
        public bool HasFocus
        {
            get { return ContainsFocus; }
        }

        public string CoreComponentVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        public bool BCtrlKey { get; set; }

        public Settings CurrentSettings
        {
            get { return SettingsManager._settings; }
        }
        #endregion

        #region Modes
        /// <summary>
        /// Makes eMode current: the previous mode is left first, then the button of the new mode
        /// lights up and the start panel gives way to the toolbar.
        /// </summary>
        private void SetMode(ModeType eMode, string sButtonName)
        {
            DisableCurrentMode(eMode, false);
            _eCurrentMode = eMode;
            // The clicks of an outline or a measure left unfinished are dropped at the next click.
            _eClickedMode = ModeType.Nothing;
            UserMode.EDesignMode = eMode;
            RaiseVisibility(LTRStartModeVisibilityChanged, false);
            RaiseVisibility(LTRToolBarVisibilityChanged, true);
            if (sButtonName != null)
                _ButtonChanged?.Invoke(sButtonName, true);
        }

        private static void RaiseVisibility(VisibilityEventHandler handler, bool bVisible)
        {
            handler?.Invoke(new VisibilityEventArgs(bVisible));
        }

        private static string GetButtonName(ModeType eMode)
        {
            switch (eMode)
            {
                case ModeType.PullMode: return "Pull";
                case ModeType.EditMode: return "Edit";
                case ModeType.SmoothCornerMode:
                case ModeType.ChamferMode:
                case ModeType.GrugeageMode: return "CornersEditing";
                case ModeType.NotchMode: return "Notch";
                case ModeType.TrimMode: return "Trim";
                case ModeType.HoleFaceSelectionMode:
                case ModeType.HoleCreateMode: return "Hole";
                case ModeType.DeleteMode: return "Delete";
                case ModeType.MeshMeasureMode: return "UCDMeshMeasure";
                case ModeType.ProtectiveFilmMode: return "ProtectiveFilm_UCD";
            }
            return null;
        }

        /// <summary>
        /// Leaves the current mode: its button goes off and its panel (profile, edit or trim) is
        /// hidden unless bKeepPanel. eNextMode is the mode the caller is about to enter.
        /// </summary>
        public void DisableCurrentMode(ModeType eNextMode, bool bKeepPanel)
        {
            ModeType ePrevious = _eCurrentMode;
            _eCurrentMode = ModeType.Nothing;
            if (ePrevious == ModeType.Nothing)
                return;

            string sButtonName = GetButtonName(ePrevious);
            if (sButtonName != null)
                _ButtonChanged?.Invoke(sButtonName, false);

            if (!bKeepPanel)
            {
                if (ePrevious == ModeType.ProfilMode)
                    RaiseVisibility(LTRProfilModeVisibilityChanged, false);
                else if (ePrevious == ModeType.EditMode)
                    RaiseVisibility(LTREditModeVisibilityChanged, false);
                else if (ePrevious == ModeType.TrimMode)
                {
                    TrimMode.SetTrimMode(false);
                    RaiseVisibility(LTRTrimModeVisibilityChanged, false);
                }
                else if (ePrevious == ModeType.HoleFaceSelectionMode || ePrevious == ModeType.HoleCreateMode)
                {
                    _sHoleObjectName = null;
                    _holeObserver?.SendMessage("HOLE_CREATE_EXITED", null);
                }
            }
        }

        public void StartModeButton()
        {
            DisableCurrentMode(ModeType.StartMode, false);
            RaiseResetProcess();
            ResetViewport();
            _eCurrentMode = ModeType.StartMode;
            RaiseVisibility(LTRDesignModeVisibilityChanged, false);
            RaiseVisibility(LTRToolBarVisibilityChanged, false);
            RaiseVisibility(LTRStartModeVisibilityChanged, true);
        }

        public void CreateModeButton()
        {
            SetMode(ModeType.CreateMode, null);
            RaiseVisibility(LTRDesignModeVisibilityChanged, false);
            LTRObjectWidthChanged?.Invoke(new ObjectWidthEventArgs() { width = StringProcess.GetString(UserMode.ProfilModeSet.Width) });
        }

        public void ProfilModeButton()
        {
            SetMode(ModeType.ProfilMode, null);
            RaiseVisibility(LTRDesignModeVisibilityChanged, false);
            RaiseVisibility(LTRProfilModeVisibilityChanged, true);
            LTRObjectWidthChanged?.Invoke(new ObjectWidthEventArgs() { width = StringProcess.GetString(UserMode.ProfilModeSet.Width) });
        }

        public void ExitProfileModeButton()
        {
            DisableCurrentMode(ModeType.PullMode, false);
            PullModeButton();
        }

        public void PullModeButton() { SetMode(ModeType.PullMode, "Pull"); }
        public void SmoothCornerModeButton() { SetMode(ModeType.SmoothCornerMode, "CornersEditing"); }
        public void ChamferModeButton() { SetMode(ModeType.ChamferMode, "CornersEditing"); }
        public void GrugeageModeButton() { SetMode(ModeType.GrugeageMode, "CornersEditing"); }
        public void NotchModeButton() { SetMode(ModeType.NotchMode, "Notch"); }
        public void DeleteModeButton() { SetMode(ModeType.DeleteMode, "Delete"); }
        public void MeasureModeButton() { SetMode(ModeType.MeshMeasureMode, "UCDMeshMeasure"); }
        public void ProtectiveFilmButton() { SetMode(ModeType.ProtectiveFilmMode, "ProtectiveFilm_UCD"); }

        public void TrimModeButton()
        {
            SetMode(ModeType.TrimMode, "Trim");
            TrimMode.SetTrimMode(true);
            RaiseVisibility(LTRTrimModeVisibilityChanged, true);
        }

        public void EditModeButton(bool bKeepSelection)
        {
            SetMode(ModeType.EditMode, "Edit");
            RaiseVisibility(LTREditModeVisibilityChanged, true);
            InitEditRadiusWindow();
            // Option 1 of the radius list: the suggested radii are applied at once.
            if (UserMode.UseSuggestedRadius == 1)
                ComputeEditRadiusSuggestedChanged?.Invoke();
        }

        public void HoleButton(IModeTaskObserver observer)
        {
            SetMode(ModeType.HoleFaceSelectionMode, "Hole");
            _holeObserver = observer;
        }

        /// <summary>
        /// Escape leaves the current mode; in profile mode the width text box gets its value back.
        /// </summary>
        public void OnESCKey()
        {
            if (_eCurrentMode == ModeType.ProfilMode)
                LTRProfilModeESCClicked?.Invoke(new ResetEventArgs() { bReset = true });
            DisableCurrentMode(ModeType.Nothing, false);
        }

        public bool EscapePressed()
        {
            bool bHandled = _eCurrentMode != ModeType.Nothing && _eCurrentMode != ModeType.StartMode;
            OnESCKey();
            return bHandled;
        }

        public bool TabPressed(bool bForward)
        {
            return false;
        }

        public bool ArrowKey(int iKeyValue)
        {
            return false;
        }

        public bool CommandKeyPressed(string sKey, string sModifier)
        {
            if (sModifier != "CTRL")
                return false;
            switch (sKey)
            {
                case "Z": UndoButton(); return true;
                case "Y": RedoButton(); return true;
                case "S": SaveButton(); return true;
                case "N": StartModeButton(); return true;
                case "O": OpenButton(-1, false); return true;
                case "D": DisplayModeToolbarButtonClick(null, null); return true;
            }
            return false;
        }

        public void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
                e.Handled = EscapePressed();
        }
        #endregion

        #region File
        /// <summary>
        /// Empties the design: model, surface objects, undo history and file name.
        /// </summary>
        public void ResetViewport()
        {
            _viewport.Clear();
            _viewport.Layers.Add(new Layer("main_layer"));
            ProcSurfaceObjectList.Reset(_viewport);
            ViewportManager._viewportDesign_FileName.Reset();
            ViewportManager.BSceneChanges = false;
            ResetMeasures();
            _eClickedMode = ModeType.Nothing;
            _viewport.Invalidate();
            UpdateToolbarIcons();
        }

        /// <summary>
        /// The whole process starts again (a design opened, New): the host erases every viewport,
        /// the unfold one too, after keeping the current design in the autosave file.
        /// </summary>
        private void RaiseResetProcess()
        {
            resetProcess?.Invoke(new ResetEventArgs() { bReset = true });
        }

        /// <summary>
        /// Keeps the current design in the autosave file before the viewports are erased.
        /// </summary>
        public void SaveViewport()
        {
            if (ProcSurfaceObjectList.ProcSurfObj != null && ProcSurfaceObjectList.ProcSurfObj.Count > 0)
                AutoLUFSaveManager.AutoSave(false);
        }

        public void Reinit(bool initCreateMode)
        {
            if (initCreateMode)
            {
                ResetViewport();
                CreateModeButton();
            }
            else
                StartModeButton();
        }

        /// <summary>
        /// iFileType -1: any file the program reads, 3: 3D files only. bPreview opens without
        /// adding the file to the recent list. Only a file that could be read goes to the recent
        /// list.
        /// </summary>
        public void OpenButton(int iFileType, bool bPreview)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Filter = iFileType == 3 ? "STEP/IGES/STL|*.stp;*.step;*.igs;*.iges;*.stl" : "Ralnefen Unfold|*.luf|STEP/IGES/STL|*.stp;*.step;*.igs;*.iges;*.stl|DXF|*.dxf|*.*|*.*";
                dlg.Multiselect = iFileType == 3;
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    List<string> lRead = ImportFiles(dlg.FileNames.ToList(), false, bPreview, false, false);
                    if (!bPreview)
                    {
                        foreach (string sFile in lRead)
                            RecentFiles.AddToRecentFiles(sFile);
                    }
                }
            }
        }

        /// <summary>
        /// Opens recent file iIndex (1 is the newest). In object selection, a file that is not a
        /// design nor a batch list goes to the import. A file that cannot be read keeps its place.
        /// </summary>
        public void Open(int iIndex, bool bObjectSelection)
        {
            List<string> lRecent = RecentFiles.SRecentFiles;
            string sFile = lRecent[lRecent.Count - iIndex];
            if (bObjectSelection && !IsDesignFile(sFile) && !IsBatchList(sFile))
            {
                RecentFiles.AddToRecentFiles(sFile);
                Import3DFileChanged?.Invoke(new StringEventArgs(sFile));
            }
            else if (ImportFiles(new List<string>() { sFile }, false, false, false, false).Count > 0)
                RecentFiles.AddToRecentFiles(sFile);
        }

        internal static bool IsDesignFile(string sFile)
        {
            return Path.GetExtension(sFile).Equals(".luf", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>A list of files for the batch (.ulf), whatever its length.</summary>
        internal static bool IsBatchList(string sFile)
        {
            return Path.GetExtension(sFile).Equals(".ulf", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Routes files by type: a .luf is opened as the design, a .dxf becomes a flat sheet of
        /// the design, anything else goes to the object selection import. bInsert adds a .dxf to
        /// the design instead of replacing it; bPreview shows a design without naming it after
        /// its file, so that a save does not write over it; bBatch hands the whole list to the
        /// batch, as does a list of more than one file or one holding a .ulf; bQuotation loads it
        /// as the current file of the quotation.
        /// </summary>
        public void LauchImportFromFileType(List<string> lFileNames, bool bInsert, bool bPreview, bool bBatch, bool bQuotation)
        {
            ImportFiles(lFileNames, bInsert, bPreview, bBatch, bQuotation);
        }

        /// <summary>
        /// LauchImportFromFileType: returns the files read or handed on.
        /// </summary>
        private List<string> ImportFiles(List<string> lFileNames, bool bInsert, bool bPreview, bool bBatch, bool bQuotation)
        {
            if (bBatch || lFileNames.Count > 1 || lFileNames.Any(IsBatchList))
            {
                Import3DFileListChanged?.Invoke(new ListStringEventArgs(lFileNames));
                return lFileNames;
            }
            List<string> lRead = new List<string>();
            if (bQuotation)
                UserMode.IsLoadingQuotationPreviousOrNextFile = true;
            foreach (string sFile in lFileNames)
            {
                if (OpenFile(sFile, bInsert, bPreview) == 0)
                    lRead.Add(sFile);
            }
            if (bQuotation)
                UserMode.IsLoadingQuotationPreviousOrNextFile = false;
            return lRead;
        }

        /// <summary>
        /// One file of LauchImportFromFileType; a 3D file is handed to the object selection.
        /// Returns 0, or -1 when the file cannot be read (the design is then kept).
        /// </summary>
        internal int OpenFile(string sFile, bool bInsert, bool bPreview)
        {
            string sExt = Path.GetExtension(sFile).ToLowerInvariant();
            int iError = 0;
            if (sExt == ".luf")
                iError = OpenDesign(sFile);
            else if (sExt == ".dxf")
                iError = ImportDXF(sFile, bInsert);
            else
            {
                Import3DFileChanged?.Invoke(new StringEventArgs(sFile));
                return 0;
            }
            if (iError == 0 && bPreview)
                ViewportManager._viewportDesign_FileName.SetViewportFileName(LocalizationResources.NoName + ".luf", false, true);
            return iError;
        }

        /// <summary>
        /// Reads a .luf into the design. Returns the error code of DeSerializeFromXMLFile; when the
        /// file cannot be read the design stays as it was and the host is not told to reset.
        /// </summary>
        internal int OpenDesign(string sFileName)
        {
            DisableCurrentMode(ModeType.Nothing, false);
            KeepDesign();
            ResetViewport();
            int iError = ProcSurfaceObjectList.DeSerializeFromXMLFile(sFileName);
            if (iError != 0)
            {
                log.Error("Cannot read " + sFileName);
                RestoreDesign();
                return iError;
            }
            // Not for the autosave file: the host would first keep the current design in it. The
            // host keeps the current design and erases the viewports, then the file's design is
            // shown.
            if (sFileName != AutoLUFSaveManager.FilePath)
            {
                List<ProcSurfaceObject> lRead = ProcSurfaceObjectList.ProcSurfObj.Select(obj => new ProcSurfaceObject(obj)).ToList();
                RestoreDesign();
                RaiseResetProcess();
                ShowObjects(lRead);
            }
            ViewportManager._viewportDesign_FileName.SetViewportFileName(sFileName, true, true);
            DesignLoaded();
            return iError;
        }

        /// <summary>
        /// Reads the outline of a .dxf as a flat sheet: it replaces the design, or with bInsert is
        /// added to it. Returns -1, the design kept, when the file holds no outline.
        /// </summary>
        internal int ImportDXF(string sFileName, bool bInsert)
        {
            ICurve extContour;
            List<ICurve> intContour;
            ProcSurfaceObjectList.LoadDXF(sFileName, Vector3D.AxisZ, out extContour, out intContour);
            if (extContour == null)
            {
                log.Error("Cannot read " + sFileName);
                return -1;
            }
            if (!bInsert)
            {
                DisableCurrentMode(ModeType.Nothing, false);
                ResetViewport();
            }
            // addProcSurfObj records the Create action itself.
            ProcSurfaceObjectList.addProcSurfObj(extContour, intContour, Vector3D.AxisZ);
            ProcSurfaceObjectList.RefreshGeometry(false);
            if (!bInsert)
            {
                ViewportManager._viewportDesign_FileName.SetViewportFileName(Path.ChangeExtension(sFileName, ".luf"), false, true);
                OpenedDXFFileName = sFileName;
            }
            ViewportManager.BSceneChanges = true;
            DesignLoaded();
            return 0;
        }

        private List<ProcSurfaceObject> _lKeptDesign;
        private string _sKeptFileName;
        private bool _bKeptFileSaved;
        private bool _bKeptSceneChanges;

        /// <summary>
        /// Keeps a copy of the current design (its objects, file name and changed flag), which
        /// RestoreDesign puts back when a read or a conversion fails.
        /// </summary>
        internal void KeepDesign()
        {
            _lKeptDesign = ProcSurfaceObjectList.ProcSurfObj.Select(obj => new ProcSurfaceObject(obj)).ToList();
            _sKeptFileName = ViewportManager._viewportDesign_FileName.FullFileName;
            _bKeptFileSaved = ViewportManager._viewportDesign_FileName.FileSaved;
            _bKeptSceneChanges = ViewportManager.BSceneChanges;
        }

        /// <summary>
        /// The design kept by KeepDesign replaces what is in the viewport; the undo history starts
        /// again from it.
        /// </summary>
        internal void RestoreDesign()
        {
            if (_lKeptDesign == null)
                return;
            ShowObjects(_lKeptDesign);
            ViewportManager._viewportDesign_FileName.SetViewportFileName(_sKeptFileName, _bKeptFileSaved, true);
            ViewportManager.BSceneChanges = _bKeptSceneChanges;
            _viewport.Invalidate();
            UpdateToolbarIcons();
            _lKeptDesign = null;
        }

        /// <summary>
        /// The design becomes lObjects, as a file read gives it.
        /// </summary>
        private void ShowObjects(List<ProcSurfaceObject> lObjects)
        {
            ResetViewport();
            ProcSurfaceObjectList.Load(lObjects);
            foreach (ProcSurfaceObject obj in ProcSurfaceObjectList.ProcSurfObj)
                ProcSurfaceObjectList.AddObjectToActionsList(obj, ActionType.Create);
            if (ProcSurfaceObjectList.ProcSurfObj.Count > 0)
                ProcSurfaceObjectList.RefreshGeometry(true);
        }

        /// <summary>
        /// The object selection converted an object into the design, named after it.
        /// </summary>
        internal void DesignConverted(string sFileName)
        {
            ViewportManager._viewportDesign_FileName.SetViewportFileName(sFileName, false, true);
            ViewportManager.BSceneChanges = true;
            DesignLoaded();
        }

        private void DesignLoaded()
        {
            _viewport.ZoomFit();
            _viewport.Invalidate();
            PullModeButton();
            UpdateToolbarIcons();
            ParametersCompatibilityChanged?.Invoke(new ParameterCompatibilityChangedEventArgs() { bAreParametersCompatible = AreParametersCompatible() });
            FoldProcess?.Invoke(new BoolEventArgs(true));
        }

        /// <summary>
        /// 1: every design tool, 2: unfold, delete and measure only (imported geometry), 0: none.
        /// </summary>
        private void UpdateToolbarIcons()
        {
            int iVisibility = 0;
            if (ProcSurfaceObjectList.ProcSurfObj != null && ProcSurfaceObjectList.ProcSurfObj.Count > 0)
                iVisibility = ProcSurfaceObjectList.IsInImport3D_DEMO() ? 2 : 1;
            LTRToolbarIconsVisibilityChanged?.Invoke(new ToolbarVisibilityEventArgs() { visibility = iVisibility });
        }

        public bool CanExecuteExport()
        {
            return ProcSurfaceObjectList.ProcSurfObj != null && ProcSurfaceObjectList.ProcSurfObj.Count > 0;
        }

        public void SaveButton()
        {
            string sFileName = ViewportManager._viewportDesign_FileName.FullFileName;
            if (string.IsNullOrEmpty(sFileName) || !IsDesignFile(sFileName))
                SaveAs();
            else
                SaveDesign(sFileName);
        }

        public void SaveAs()
        {
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Filter = "Ralnefen Unfold|*.luf";
                dlg.FileName = ViewportManager._viewportDesign_FileName.ShortFileName;
                if (dlg.ShowDialog() == DialogResult.OK)
                    SaveDesign(dlg.FileName);
            }
        }

        private void SaveDesign(string sFileName)
        {
            ProcSurfaceObjectList.SerializeToXMLFile(sFileName);
            ViewportManager._viewportDesign_FileName.SetViewportFileName(sFileName, true, true);
            ViewportManager.BSceneChanges = false;
            RecentFiles.AddToRecentFiles(sFileName);
        }

        public void UndoButton()
        {
            if (Actions.Undo() == 0)
                DesignChanged();
        }

        public void RedoButton()
        {
            if (Actions.Redo() == 0)
                DesignChanged();
        }

        /// <summary>
        /// Redraws the design after its object list was replaced or edited.
        /// </summary>
        private void DesignChanged()
        {
            ProcSurfaceObjectList.RefreshGeometry(true);
            ViewportManager.BSceneChanges = true;
            _viewport.Invalidate();
            UpdateToolbarIcons();
            if (_eCurrentMode == ModeType.EditMode)
                InitEditRadiusWindow();
        }

        /// <summary>
        /// Offers the autosave file of the previous session when there is one.
        /// </summary>
        public void CheckAutosave()
        {
            if (AutoLUFSaveManager.IsAutoSaveAvailable)
                CustomMessageBox.Show(LocalizationResources.QuestionAutosave, MessageBoxType.eYesNoCancel);
        }

        /// <summary>
        /// While the ActiveX control's IsCheckAutoSaveAutomatic is set, the autosave file is offered
        /// as soon as the design control loads.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (UserMode.IsCheckAutoSaveAutomatic)
                CheckAutosave();
        }

        /// <summary>
        /// Yes restores the autosave file, No discards it, Cancel keeps it for later.
        /// </summary>
        public void AutoSaveAnswer(DialogResult answer)
        {
            CustomMessageBox.Close(answer);
            if (answer == DialogResult.Yes)
            {
                if (OpenDesign(AutoLUFSaveManager.FilePath) == 0)
                {
                    // Restored, not saved: named as a new design (Save goes through Save As) and changed.
                    ViewportManager._viewportDesign_FileName.Reset();
                    ViewportManager._viewportDesign_FileName.UpdateDisplay();
                    ViewportManager.BSceneChanges = true;
                }
            }
            else if (answer == DialogResult.No)
                FileManagement.Delete(AutoLUFSaveManager.FilePath);
        }

        /// <summary>
        /// Returns -1 when the user cancels the exit, 0 otherwise.
        /// </summary>
        public int ExitButton(UCFDesign design, UCFObjectSelection objectSelection, UCFUnfold unfold)
        {
            if (ViewportManager.BSceneChanges && CanExecuteExport())
            {
                DialogResult answer = MessageBox.Show(LocalizationResources.QuestionSave, LocalizationResources.AppTitle, MessageBoxButtons.YesNoCancel);
                if (answer == DialogResult.Cancel)
                    return -1;
                if (answer == DialogResult.Yes)
                    SaveButton();
            }
            if (AutoLUFSaveManager.IsAutoSaveAvailable)
                FileManagement.Delete(AutoLUFSaveManager.FilePath);
            return 0;
        }

        public void AboutButton()
        {
            MessageBox.Show(LocalizationResources.AppTitle + " " + CoreComponentVersion, LocalizationResources.About);
        }
        #endregion

        #region Settings
        /// <summary>
        /// Opens the parameters window on its page (iPage: 8 design, 9 quick measure); after OK
        /// the stored parameters are the design's and the listeners read them again. Cancel
        /// changes nothing.
        /// </summary>
        public void SettingsButton(int iPage)
        {
            using (WParameters window = new WParameters(iPage))
            {
                if (window.ShowDialog() == DialogResult.OK)
                    OnSettingsModified();
            }
        }

        private void OnSettingsModified()
        {
            SettingsModified?.Invoke();
            ParametersCompatibilityChanged?.Invoke(new ParameterCompatibilityChangedEventArgs() { bAreParametersCompatible = AreParametersCompatible() });
        }

        /// <summary>
        /// The open design keeps the sheet thickness and material of its objects (every object
        /// takes the first one's thickness): they must be those of the current parameters. An
        /// empty design fits any.
        /// </summary>
        private static bool AreParametersCompatible()
        {
            ProcSurfaceObject first = ProcSurfaceObjectList.ProcSurfObj?.FirstOrDefault();
            Settings settings = SettingsManager._settings;
            return first == null
                || (Math.Abs(first.SheetThickness - settings.Ep) <= UserMode._dTolerance && first.MaterialType == settings.iMaterialType);
        }

        /// <summary>
        /// Back to the stored parameters.
        /// </summary>
        public void ResetParameters()
        {
            SettingsManager.ReadSettings(true);
            OnSettingsModified();
        }

        /// <summary>
        /// Back to the stored defaults of the user options (UseSuggestedRadius 1, UseAutoRepair,
        /// grid step 10).
        /// </summary>
        public void ResetUserSettings()
        {
            UserMode.UseSuggestedRadius = 1;
            UserMode.UseAutoRepair = true;
            OnGridStepChange(10);
            OnSettingsModified();
        }

        /// <summary>
        /// Quick measure presets: the iCota_endFace values the view model reads back.
        /// </summary>
        public void SetCotation(QuickMeasureType eType)
        {
            Settings settings = SettingsManager._settings;
            switch (eType)
            {
                case QuickMeasureType.AB: settings.iCota_endFace0 = 1; settings.iCota_endFace1 = 8; break;
                case QuickMeasureType.AV: settings.iCota_endFace0 = 1; settings.iCota_endFace1 = 11; break;
                case QuickMeasureType.AR: settings.iCota_endFace0 = 1; settings.iCota_endFace1 = 10; break;
                case QuickMeasureType.CD: settings.iCota_endFace0 = 0; settings.iCota_endFace1 = 14; settings.iCota_endFace2 = 19; break;
                case QuickMeasureType.GD: settings.iCota_endFace0 = 0; settings.iCota_endFace1 = 15; settings.iCota_endFace2 = 16; break;
            }
            OnSettingsModified();
        }

        public void SetObjectWidth(string sWidth, bool bUpdateTextBox)
        {
            double dWidth = StringProcess.GetDouble(sWidth);
            if (dWidth > 0)
                UserMode.ProfilModeSet.Width = dWidth;
            if (bUpdateTextBox)
                LTRObjectWidthChanged?.Invoke(new ObjectWidthEventArgs() { width = StringProcess.GetString(UserMode.ProfilModeSet.Width) });
        }

        public void SetProfilRectangleLength(string sLength)
        {
            double dLength = StringProcess.GetDouble(sLength);
            if (dLength > 0)
                UserMode.ProfilModeSet.RectangleLength = dLength;
        }

        public void SetProfilBasePattern(int iPattern)
        {
            UserMode.ProfilModeSet.ProfilBasePattern = iPattern;
        }

        public void AdaptationModeChecked(bool bChecked) { UserMode.AdaptationModeEnable = bChecked; }

        public void OnGridStepChange(int iStep)
        {
            UserMode.SetGridStep(iStep);
            _viewport.Invalidate();
        }

        public void EditGeometry(bool bEnable) { }

        /// <summary>
        /// Removes the measures drawn on the design.
        /// </summary>
        public void ResetMeasures()
        {
            foreach (Entity measure in _lMeasures)
                _viewport.Entities.Remove(measure);
            _lMeasures.Clear();
            _viewport.Invalidate();
        }
        private readonly List<Entity> _lMeasures = new List<Entity>();

        public void SetTrimTextboxesUnvisible()
        {
            TrimMode.SetTrimSceneMode(false);
        }

        /// <summary>
        /// Profile pattern text boxes changed: the profile mode takes the new pattern values.
        /// </summary>
        public void DrawProfilPattern()
        {
            LTRObjectWidthChanged?.Invoke(new ObjectWidthEventArgs() { width = StringProcess.GetString(UserMode.ProfilModeSet.Width) });
            _viewport.Invalidate();
        }

        #endregion

        #region Bend radius
        /// <summary>
        /// Fills the radius grid with one row per folding object: its radius and the radii the VE
        /// settings suggest for its sheet thickness.
        /// </summary>
        public void InitEditRadiusWindow()
        {
            List<EditRadius> lEditRadius = new List<EditRadius>();
            foreach (ProcSurfaceObject obj in ProcSurfaceObjectList.ProcSurfObj.Where(o => o.FoldingObject))
            {
                double dRadius = obj.ModifiedRadius > 0 ? obj.ModifiedRadius : ProcSurfaceObjectList.getProcSurfObjInteriorRadius(obj.ObjectName);
                EditRadius row = new EditRadius(obj.ObjectName, StringProcess.GetString(dRadius));
                foreach (VELineSettings ve in SettingsManager.GetVESettings(false, obj.SheetThickness, true))
                    row.LSuggestedRadius.Add(new SuggestedRadius(StringProcess.GetString(ve._dIR), StringProcess.GetString(ve._dVE)));
                row.SelectedSuggestedRadius = row.LSuggestedRadius.FirstOrDefault(s => s.SSuggestedRadius == row.SRadiusValue)
                    ?? row.LSuggestedRadius.FirstOrDefault() ?? row.SelectedSuggestedRadius;
                lEditRadius.Add(row);
            }
            EditRadiusChanged?.Invoke(new EditRadiusEventArgs(lEditRadius));
            WarningBordMiniChanged?.Invoke(new StringEventArgs(StringProcess.GetString(ProcSurfaceObjectList.GetMaxBordMini())));
        }

        /// <summary>
        /// Gives each folding object of the list its radius (and the arc length that goes with it)
        /// and rebuilds the design once: each fold notches its parent again and the face after it
        /// follows its new end.
        /// </summary>
        public void ComputeEditRadiusButton(List<EditRadius> lEditRadius)
        {
            string sLastChanged = null;
            foreach (EditRadius row in lEditRadius)
            {
                ProcSurfaceObject obj = ProcSurfaceObjectList.getProcSurObjByName(row.SRadiusName);
                double dRadius = StringProcess.GetDouble(row.SRadiusValue.Replace(",", "."));
                if (obj != null && obj.FoldingObject && dRadius >= UserMode._dMinFoldRadius && dRadius != obj.ModifiedRadius)
                {
                    obj.ModifiedRadius = dRadius;
                    obj.Radius = dRadius;
                    obj.Direction.Length = dRadius * obj.GetCylindricalRadAngle();
                    sLastChanged = obj.ObjectName;
                }
            }
            if (sLastChanged != null)
            {
                ProcSurfaceObjectList.RefreshGeometry(false);
                CarryMovedFaces();
                ProcSurfaceObjectList.AddObjectToActionsList(sLastChanged, ActionType.Edit);
                ViewportManager.BSceneChanges = true;
                _viewport.Invalidate();
                InitEditRadiusWindow();
            }
        }

        /// <summary>
        /// The rebuild puts the face after a fold on the fold's new end (its OrigEdgeP1/P2) but
        /// keeps the start the face was built from (parentEdgeSelectedP1/P2), from which the next
        /// rebuild starts it again and the folds standing on it keep their place: a chain of folds
        /// and faces came apart after its first face. Each moved face is set on its new start
        /// through 001's updateProcSurfObj (its holes go with it), the folds on it are moved as far,
        /// and the design is rebuilt again until no face moves.
        /// </summary>
        private static void CarryMovedFaces()
        {
            IList<ProcSurfaceObject> lObjects = ProcSurfaceObjectList.ProcSurfObj;
            for (int iPass = 0; iPass < lObjects.Count; iPass++)
            {
                bool bMoved = false;
                for (int i = 0; i < lObjects.Count; i++)
                {
                    ProcSurfaceObject face = lObjects[i], fold = ProcSurfaceObjectList.getProcSurObjByName(face.ParentBlockName);
                    Vector3D vMove = new Vector3D(face.parentEdgeSelectedP1, face.OrigEdgeP1);
                    if (face.FoldingObject || fold == null || !fold.FoldingObject || vMove.Length <= UserMode._dTolerance)
                        continue;
                    Point3D pFoldEnd1, pFoldEnd2;
                    fold.getEndSurfaceFolding(out pFoldEnd1, out pFoldEnd2);
                    if (pFoldEnd1 == null || pFoldEnd1.DistanceTo(face.OrigEdgeP1) > UserMode._dTolerance)
                        continue;
                    Point3D p1 = face.OrigEdgeP1.Clone() as Point3D, p2 = face.OrigEdgeP2.Clone() as Point3D;
                    // Back on its old start first, so that updateProcSurfObj moves the holes by the same step.
                    face.OrigEdgeP1 = face.parentEdgeSelectedP1;
                    face.OrigEdgeP2 = face.parentEdgeSelectedP2;
                    Point3D pEnd1, pEnd2;
                    ProcSurfaceObjectList.updateProcSurfObj(i, p1, p2, out pEnd1, out pEnd2, false);
                    foreach (ProcSurfaceObject child in lObjects.Where(o => o.FoldingObject && o.ParentBlockName == face.ObjectName))
                    {
                        child.parentEdgeSelectedP1 = child.parentEdgeSelectedP1 + vMove;
                        child.parentEdgeSelectedP2 = child.parentEdgeSelectedP2 + vMove;
                    }
                    bMoved = true;
                }
                if (!bMoved)
                    return;
                ProcSurfaceObjectList.RefreshGeometry(false);
            }
        }

        public void EditRadiusObjectSelected(string sObjectName)
        {
            Display.SetColor(sObjectName, Color.Orange, true);
            _viewport.Invalidate();
            EditRadiusItemChanged?.Invoke(new StringEventArgs(sObjectName));
        }

        /// <summary>
        /// Splits a fold into iNbParts flat parts joined by folds of radius dRadius, as 001's
        /// GetSplitNbParts, GetBorder and GetUnFoldedLengthTheo lay it out: the parts are the
        /// chords of the fold's arc, one per iNbParts-th of its angle, with a whole part angle
        /// folded between two parts and a half one at each end. The folds and parts are built
        /// from the fold's start as the design builds any fold and face, each part ending on the
        /// next corner of the chords; they take the fold's place in the list, and its children
        /// are moved onto the last fold's end, the faces and folds beyond them with them
        /// (CarryMovedFaces). Nothing is split when GetBorder leaves no flat
        /// between two folds, and the design is given back when a fold cannot be built.
        /// </summary>
        public void ComputeSplitRadius(string sObjectName, double dRadius, int iNbParts, UCFObjectSelection objectSelection)
        {
            IList<ProcSurfaceObject> lObjects = ProcSurfaceObjectList.ProcSurfObj;
            int iFold = ProcSurfaceObjectList.getProcSurfObjIndex(sObjectName);
            if (iFold < 0 || !lObjects[iFold].FoldingObject || iNbParts < 1 || dRadius < UserMode._dMinFoldRadius
                || ProcSurfaceObjectList.GetBorder(sObjectName, dRadius, iNbParts) <= 0)
                return;

            List<ProcSurfaceObject> lBefore = lObjects.Select(o => new ProcSurfaceObject(o)).ToList();
            ProcSurfaceObject fold = lObjects[iFold];
            double dPartAngle = fold.GetCylindricalRadAngle() * 180 / Math.PI / iNbParts;
            double dChord = 2 * fold.Radius * Math.Sin(dPartAngle / 2 * Math.PI / 180);
            lObjects.RemoveAt(iFold);
            int iFirstNew = lObjects.Count;
            // c1-c2: the corner of the chords the next fold is put on.
            Point3D c1 = fold.OrigEdgeP1.Clone() as Point3D, c2 = fold.OrigEdgeP2.Clone() as Point3D;
            Point3D p1 = c1.Clone() as Point3D, p2 = c2.Clone() as Point3D;
            Vector3D vDirection = fold.Direction.Clone() as Vector3D;
            Vector3D vDepth = ProcSurfaceObjectList.getProcSurfObjDepthDirection(fold.ParentBlockName).Clone() as Vector3D;
            vDirection.Normalize();
            string sParent = fold.ParentBlockName, sLastFold = null;
            for (int i = 0; i <= iNbParts && sParent != null; i++)
            {
                double dAngle = (i == 0 || i == iNbParts) ? dPartAngle / 2 : dPartAngle;
                sLastFold = ProcSurfaceObjectList.addProcSurfObj(ref p1, ref p2, vDirection, vDepth, 180 - dAngle, 0, sParent, true, dRadius);
                sParent = null;
                if (sLastFold != null && i < iNbParts)
                {
                    // The part after a fold runs along the fold's direction and depth turned by
                    // it, from the fold's end to the next corner.
                    Point3D pEnd1, pEnd2;
                    Rotation rotation = ProcSurfaceObjectList.getProcSurObjByName(sLastFold).getEndSurfaceFolding(out pEnd1, out pEnd2);
                    vDirection.TransformBy(rotation);
                    vDepth.TransformBy(rotation);
                    c1 = c1 + vDirection * dChord;
                    c2 = c2 + vDirection * dChord;
                    double dLength = Vector3D.Dot(new Vector3D(p1, c1), vDirection);
                    sParent = ProcSurfaceObjectList.addProcSurfObj(ref p1, ref p2, vDirection * dLength, vDepth, 0, 1, sLastFold, true);
                    p1 = p1 + vDirection * dLength;
                    p2 = p2 + vDirection * dLength;
                }
            }
            if (sLastFold == null)
            {
                ProcSurfaceObjectList.Load(lBefore);
                ProcSurfaceObjectList.RefreshGeometry(true);
                return;
            }

            // Each new object comes after its parent and before the fold's children.
            List<ProcSurfaceObject> lNew = lObjects.Skip(iFirstNew).ToList();
            while (lObjects.Count > iFirstNew)
                lObjects.RemoveAt(lObjects.Count - 1);
            for (int i = 0; i < lNew.Count; i++)
                lObjects.Insert(iFold + i, lNew[i]);
            fold.DisposeGeometry(false);
            fold.Dispose();
            // Each child is given the last fold's end as its new start; CarryMovedFaces moves it there
            // and the faces and folds beyond it with it.
            foreach (ProcSurfaceObject child in lObjects.Where(o => o.ParentBlockName == sObjectName))
            {
                child.ParentBlockName = sLastFold;
                child.OrigEdgeP1 = p1;
                child.OrigEdgeP2 = p2;
            }
            CarryMovedFaces();

            ProcSurfaceObjectList.RefreshGeometry(true);
            ProcSurfaceObjectList.AddObjectToActionsList(sLastFold, ActionType.Create);
            ViewportManager.BSceneChanges = true;
            _viewport.Invalidate();
            InitEditRadiusWindow();
        }

        internal void OnProcessUnfold()
        {
            ProcessUnfold?.Invoke();
        }
        #endregion
    }
}
