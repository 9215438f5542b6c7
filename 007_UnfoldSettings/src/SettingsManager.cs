using Common.RegistryManager;
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using ZalnoBex;

namespace UnfoldSettings
{
    /// <summary>
    /// Layouts of the generated unfold file: the unfolding alone or the four views document.
    /// </summary>
    public enum enumLayoutType
    {
        SingleView,
        FourView
    };

    /// <summary>
    /// SettingsManager, static class holding the unfolding settings, the materials, the paths of the
    /// program and its options. Init must run first. The options are kept in the same store as
    /// UserMode's (RegistryMgr parameters) and are read again on every access.
    /// </summary>
    public static class SettingsManager
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SettingsManager));

        public delegate void MaterialSettingsEventHandler(MaterialSettingsEventArgs args);

        /// <summary>
        /// Raised each time a new material list is set in _lMaterialSettings.
        /// </summary>
        public static event MaterialSettingsEventHandler MaterialSettingsChanged;

        /// <summary>
        /// Raised by the parts detection to update the main material selection.
        /// </summary>
        public static event MaterialSettingsEventHandler PD_Main_MaterialSettingsChanged;

        /// <summary>
        /// Unfolding parameters of the current part.
        /// </summary>
        public static Settings _settings = new Settings();

        /// <summary>
        /// Mode of the unfolding, set by the caller; stand alone by default.
        /// </summary>
        public static LufMode _eLufMode = LufMode.DEFAULT;

        /// <summary>
        /// Test description, set only when a test file is run.
        /// </summary>
        public static TestFile _testFile = null;

        private static List<MaterialEntry> _lMaterials = new List<MaterialEntry>();
        private static List<VELineSettings> _lVESettings = null;
        private static double _dVESheetThickness = -1;

        private const string sSettingsKey = @"Settings\";

        #region Init

        /// <summary>
        /// Loads what the program needs before any control is created: the grid step of UserMode,
        /// the unfolding settings and the line types.
        /// </summary>
        /// <returns>0 on success, -1 on failure</returns>
        public static int Init()
        {
            try
            {
                UserMode.Init();
                ReadSettings(true);
                // No colour file: the line types come from the registry or from their defaults.
                LineTypesManager.InitLineTypesManager("");
                log.Info("SettingsManager.Init: done");
                return 0;
            }
            catch (Exception ex)
            {
                log.Error("SettingsManager.Init failed", ex);
                return -1;
            }
        }

        #endregion

        #region Paths

        /// <summary>
        /// Registry root of RalnefenUnfold; its Settings sub key holds LANGUAGE and the line colours.
        /// </summary>
        public static string GetRalnefenRoot()
        {
            return @"HKEY_CURRENT_USER\Software\bralerix\RalnefenUnfold";
        }

        /// <summary>
        /// Registry root of LogitraceUnfold; its Settings sub key holds Trace_PathExe and Trace_PathMyDoc.
        /// </summary>
        public static string GetLogitraceRoot()
        {
            return @"HKEY_CURRENT_USER\Software\bralerix\LogitraceUnfold";
        }

        /// <summary>
        /// Cache folder of the user (log, param_mat.txt, VE.txt).
        /// </summary>
        public static string GetPathUser()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Bralerix", "RalnefenUnfold");
        }

        public static string PathUser
        {
            get { return GetPathUser(); }
        }

        /// <summary>
        /// Folder of the program's dlls (where they were loaded from, even when shadow copied).
        /// </summary>
        public static string PathExe
        {
            get { return Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath); }
        }

        /// <summary>
        /// Default folder of the user's unfold files.
        /// </summary>
        public static string GetRalnefenUserPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }

        public static string GetRalnefenProgramDataPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Bralerix", "RalnefenUnfold");
        }

        public static string GetRalnefenCurrentVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.Major.ToString();
        }

        /// <summary>
        /// Install folder of GALVALIA, empty when it is not installed.
        /// </summary>
        public static string GetGalvaliaInstallPath()
        {
            return IxreZa.IxreZa.DefaultSettings.PFInstallPath;
        }

        public static string GetGalvaliaCurrentVersion()
        {
            return IxreZa.IxreZa.DefaultSettings.CurrentPFVersion;
        }

        /// <summary>
        /// User folder of GALVALIA (formerly PROFIRST), where LTEXP.txt is read; the user cache
        /// folder when GALVALIA is not installed.
        /// </summary>
        public static string GetProfirstPathUser()
        {
            string sPath = GetPROFIRST_VXXPathUser();
            return string.IsNullOrEmpty(sPath) ? GetPathUser() : sPath;
        }

        /// <summary>
        /// User folder of the current GALVALIA version (the logicad3.da* files).
        /// </summary>
        public static string GetPROFIRST_VXXPathUser()
        {
            return IxreZa.IxreZa.DefaultSettings.PFUserPath;
        }

        public static string PFDrivePath
        {
            get { return IxreZa.IxreZa.DefaultSettings.PFDrivePath; }
        }

        public static string PFTempUserPath
        {
            get { return IxreZa.IxreZa.DefaultSettings.PFTempUserPath; }
        }

        public static string PFAllUsersPath
        {
            get { return IxreZa.IxreZa.DefaultSettings.PFAllUsersPath; }
        }

        public static string PFAllUsersDocsPath
        {
            get { return IxreZa.IxreZa.DefaultSettings.PFAllUsersDocsPath; }
        }

        public static string GetLogitraceInstallPath()
        {
            return RegistryMgr.GetRegistryStrValue(Path.Combine(GetLogitraceRoot(), "Settings"), "Trace_PathExe", "", true);
        }

        /// <summary>
        /// Runs cpltvb.exe of the GALVALIA install folder with the given parameters, waiting at most
        /// 10 s for it when bWait is set.
        /// </summary>
        /// <returns>0 when the program was started, -1 otherwise</returns>
        public static int AppelExeWD(string sParameters, bool bWait)
        {
            try
            {
                using (Process process = new Process())
                {
                    process.StartInfo.FileName = Path.Combine(GetGalvaliaInstallPath(), "cpltvb.exe");
                    process.StartInfo.Arguments = sParameters;
                    process.Start();
                    if (bWait)
                        process.WaitForExit(10000);
                }
                return 0;
            }
            catch (Exception ex)
            {
                LogCustomManager.WriteLog("AppelExeWD(" + sParameters + "): " + ex.Message, true);
                return -1;
            }
        }

        #endregion

        #region Licence

        /// <summary>
        /// Licence level: DEMO. No store value sets it (a setting any user writes would unlock the
        /// levels), and the licence (012) grants none of these levels.
        /// </summary>
        public static LType LevelType
        {
            get { return LType.DEMO; }
        }

        /// <summary>
        /// Eyeshot licence key held by the store, null when it holds none.
        /// </summary>
        public static string EyeShotLic
        {
            get { return RegistryMgr.GetParameter("EyeShotLic", null); }
        }

        /// <summary>
        /// Tubes are unfolded in quotation only with the tube level and its export option.
        /// </summary>
        public static bool CanQuotationUnfoldTube()
        {
            return LevelType == LType.Tube && UseQuotationExportTubeProduct;
        }

        public static bool CanQuotationUnfoldOthersProducts()
        {
            return LevelType == LType.Tube && UseQuotationExportOthersProducts;
        }

        #endregion

        #region Settings

        /// <summary>
        /// With bFromStore, the unfolding settings are read again from the store into _settings.
        /// </summary>
        public static Settings ReadSettings(bool bFromStore)
        {
            if (bFromStore)
            {
                Settings settings = new Settings();
                // Ep first: setting it resets the interior radius and dBordMini.
                settings.Ep = GetDouble(sSettingsKey + "Ep", settings.Ep);
                settings.dInteriorRadius = GetDouble(sSettingsKey + "InteriorRadius", settings.dInteriorRadius);
                settings.dBordMini = GetDouble(sSettingsKey + "BordMini", settings.dBordMini);
                settings.iMaterialType = GetInt(sSettingsKey + "MaterialType", settings.iMaterialType);
                settings.sMaterialType = RegistryMgr.GetParameter(sSettingsKey + "MaterialName", settings.sMaterialType);
                settings.sMaterialTone = RegistryMgr.GetParameter(sSettingsKey + "MaterialTone", settings.sMaterialTone);
                settings.dMaterialToneCoeff = GetDouble(sSettingsKey + "MaterialToneCoeff", settings.dMaterialToneCoeff);
                settings.bCornerAdjustment = GetBool(sSettingsKey + "CornerAdjustment", settings.bCornerAdjustment);
                settings.dCornerAdjustmentRadius = GetDouble(sSettingsKey + "CornerAdjustmentRadius", settings.dCornerAdjustmentRadius);
                settings.overlap = GetDouble(sSettingsKey + "Overlap", settings.overlap);
                settings.typpli = GetInt(sSettingsKey + "TypPli", settings.typpli);
                settings.KFactor = GetDouble(sSettingsKey + "KFactor", settings.KFactor);
                settings.dNotchWidth = GetDouble(sSettingsKey + "NotchWidth", settings.dNotchWidth);
                settings.dNotchDepth = GetDouble(sSettingsKey + "NotchDepth", settings.dNotchDepth);
                settings.iForceValues = GetInt(sSettingsKey + "ForceValues", settings.iForceValues);
                settings.iCota_startFace = GetInt(sSettingsKey + "CotaStartFace", settings.iCota_startFace);
                settings.iCota_endFace0 = GetInt(sSettingsKey + "CotaEndFace0", settings.iCota_endFace0);
                settings.iCota_endFace1 = GetInt(sSettingsKey + "CotaEndFace1", settings.iCota_endFace1);
                settings.iCota_endFace2 = GetInt(sSettingsKey + "CotaEndFace2", settings.iCota_endFace2);
                _settings = settings;
            }
            return _settings;
        }

        /// <summary>
        /// Makes settings the current ones; with bToStore they are also saved in the store.
        /// </summary>
        public static void WriteSettings(Settings settings, bool bToStore)
        {
            _settings = settings;
            if (bToStore && settings != null)
            {
                SetDouble(sSettingsKey + "Ep", settings.Ep);
                SetDouble(sSettingsKey + "InteriorRadius", settings.dInteriorRadius);
                SetDouble(sSettingsKey + "BordMini", settings.dBordMini);
                SetInt(sSettingsKey + "MaterialType", settings.iMaterialType);
                RegistryMgr.SaveParameter(sSettingsKey + "MaterialName", settings.sMaterialType);
                RegistryMgr.SaveParameter(sSettingsKey + "MaterialTone", settings.sMaterialTone);
                SetDouble(sSettingsKey + "MaterialToneCoeff", settings.dMaterialToneCoeff);
                SetBool(sSettingsKey + "CornerAdjustment", settings.bCornerAdjustment);
                SetDouble(sSettingsKey + "CornerAdjustmentRadius", settings.dCornerAdjustmentRadius);
                SetDouble(sSettingsKey + "Overlap", settings.overlap);
                SetInt(sSettingsKey + "TypPli", settings.typpli);
                SetDouble(sSettingsKey + "KFactor", settings.KFactor);
                SetDouble(sSettingsKey + "NotchWidth", settings.dNotchWidth);
                SetDouble(sSettingsKey + "NotchDepth", settings.dNotchDepth);
                SetInt(sSettingsKey + "ForceValues", settings.iForceValues);
                SetInt(sSettingsKey + "CotaStartFace", settings.iCota_startFace);
                SetInt(sSettingsKey + "CotaEndFace0", settings.iCota_endFace0);
                SetInt(sSettingsKey + "CotaEndFace1", settings.iCota_endFace1);
                SetInt(sSettingsKey + "CotaEndFace2", settings.iCota_endFace2);
            }
        }

        /// <summary>
        /// Same value as UserMode's minimum radius.
        /// </summary>
        public static double _dMinRadius
        {
            get { return UserMode._dMinRadius; }
        }

        /// <summary>
        /// Bend lines (VE, interior radius, minimal border, force, loss, choice) for a sheet
        /// thickness, read from VE.txt in the user folder, else from the one beside the dlls. A line
        /// of 7 values gives the thickness as its second value and is kept only for that thickness;
        /// a line of 6 values applies to any thickness.
        /// </summary>
        /// <param name="bReload">read the file again even if the thickness has not changed</param>
        /// <param name="dSheetThickness">sheet thickness</param>
        /// <param name="bSortByRadius">sort the lines by interior radius</param>
        public static List<VELineSettings> GetVESettings(bool bReload, double dSheetThickness, bool bSortByRadius)
        {
            if (bReload || _lVESettings == null || Math.Abs(_dVESheetThickness - dSheetThickness) > UserMode._dTolerance)
            {
                List<VELineSettings> lVESettings = new List<VELineSettings>();
                string sFileName = Path.Combine(GetPathUser(), "VE.txt");
                if (!File.Exists(sFileName))
                    sFileName = Path.Combine(PathExe, "VE.txt");
                if (File.Exists(sFileName))
                {
                    foreach (string sLine in File.ReadAllLines(sFileName, Encoding.Default))
                    {
                        if (sLine.StartsWith("#"))
                            continue;
                        List<string> lsData = StringProcess.Parse(sLine, ';');
                        if (lsData.Count != 6 && lsData.Count != 7)
                            continue;
                        List<double> ldValues = lsData.Select(s => StringProcess.GetDouble(s)).ToList();
                        if (ldValues.Count == 7 && Math.Abs(ldValues[1] - dSheetThickness) > UserMode._dTolerance)
                            continue;
                        lVESettings.Add(new VELineSettings(ldValues, dSheetThickness));
                    }
                }
                else
                {
                    log.Info("GetVESettings: no VE.txt found");
                }
                _lVESettings = lVESettings;
                _dVESheetThickness = dSheetThickness;
            }

            List<VELineSettings> lResult = new List<VELineSettings>(_lVESettings);
            if (bSortByRadius)
                lResult = lResult.OrderBy(x => x._dIR).ToList();
            return lResult;
        }

        #endregion

        #region Materials

        /// <summary>
        /// Materials list; setting it tells the listeners of MaterialSettingsChanged.
        /// </summary>
        public static List<MaterialEntry> _lMaterialSettings
        {
            get { return _lMaterials; }
            set
            {
                _lMaterials = value ?? new List<MaterialEntry>();
                if (MaterialSettingsChanged != null)
                {
                    MaterialSettingsEventArgs args = new MaterialSettingsEventArgs();
                    args.lMaterialEntries = _lMaterials;
                    args.selectedMaterialEntry = GetMaterialEntry(_settings.iMaterialType) ?? _lMaterials.FirstOrDefault();
                    if (args.selectedMaterialEntry != null && args.selectedMaterialEntry.MaterialTones != null)
                    {
                        args.selectedMaterialToneEntry = args.selectedMaterialEntry.MaterialTones.FirstOrDefault(x => x._sMaterialToneName == _settings.sMaterialTone)
                            ?? args.selectedMaterialEntry.MaterialTones.FirstOrDefault();
                    }
                    MaterialSettingsChanged(args);
                }
            }
        }

        public static List<MaterialEntry> GetMaterialSettings()
        {
            return _lMaterialSettings;
        }

        public static void On_PD_Main_MaterialSettingsChanged(MaterialSettingsEventArgs args)
        {
            PD_Main_MaterialSettingsChanged?.Invoke(args);
        }

        /// <summary>
        /// Material of the given id in listMat, or in the materials list when listMat is null.
        /// </summary>
        public static MaterialEntry GetMaterialEntry(int iMaterialType, List<MaterialEntry> listMat = null)
        {
            if (listMat == null)
                listMat = _lMaterialSettings;
            return listMat.FirstOrDefault(x => x._iMaterialBase == iMaterialType);
        }

        /// <summary>
        /// Material of the given name (case ignored), or the first one when none has it and
        /// bIfDoesntExistReturnFirst is set.
        /// </summary>
        public static MaterialEntry GetMaterialEntry(string sMaterialName, bool bIfDoesntExistReturnFirst, List<MaterialEntry> listMat = null)
        {
            if (listMat == null)
                listMat = _lMaterialSettings;
            MaterialEntry matEntry = listMat.FirstOrDefault(x => string.Equals(x.MaterialName, sMaterialName, StringComparison.OrdinalIgnoreCase));
            if (matEntry == null && bIfDoesntExistReturnFirst)
                matEntry = listMat.FirstOrDefault();
            return matEntry;
        }

        /// <summary>
        /// Id of the tone of the given name in the material, 0 when it has none.
        /// </summary>
        public static int GetMaterialToneIndex(string sMaterialToneName, MaterialEntry matEntry)
        {
            if (matEntry != null && matEntry.MaterialTones != null)
            {
                MaterialToneEntry tone = matEntry.MaterialTones.FirstOrDefault(x => string.Equals(x._sMaterialToneName, sMaterialToneName, StringComparison.OrdinalIgnoreCase));
                if (tone != null)
                    return tone._iMaterialToneBase;
            }
            return 0;
        }

        /// <summary>
        /// Position of the tone of the given id in the tones of the material; 0 when it is not
        /// there and bIfDoesntExistReturnFirst is set, -1 otherwise.
        /// </summary>
        public static int GetMaterialToneEntryIndex(int iMaterialToneId, MaterialEntry matEntry, bool bIfDoesntExistReturnFirst)
        {
            int iIndex = -1;
            if (matEntry != null && matEntry.MaterialTones != null)
                iIndex = matEntry.MaterialTones.FindIndex(x => x._iMaterialToneBase == iMaterialToneId);
            return (iIndex < 0 && bIfDoesntExistReturnFirst) ? 0 : iIndex;
        }

        public static int GetMaterialToneEntryIndex(string sMaterialToneName, MaterialEntry matEntry, bool bIfDoesntExistReturnFirst)
        {
            int iIndex = -1;
            if (matEntry != null && matEntry.MaterialTones != null)
                iIndex = matEntry.MaterialTones.FindIndex(x => string.Equals(x._sMaterialToneName, sMaterialToneName, StringComparison.OrdinalIgnoreCase));
            return (iIndex < 0 && bIfDoesntExistReturnFirst) ? 0 : iIndex;
        }

        /// <summary>
        /// Material given by the calling application in param_mat.txt of the user folder
        /// (name;type;tone;toneId;quantity=N). Without that file, the material saved in the
        /// registry for the next session (else the one of the settings) is given.
        /// </summary>
        /// <param name="bMaterialFromFile">true when the material comes from param_mat.txt</param>
        /// <param name="iMaterialType">material id</param>
        /// <param name="sMaterialName">material name</param>
        /// <param name="sMaterialTone">tone name</param>
        /// <param name="dQuantity">quantity of parts</param>
        /// <param name="bUpdateSettings">copy the material into _settings</param>
        /// <returns>position of the material in the materials list, -1 when not given or not listed</returns>
        public static int GetMaterialInfo(out bool bMaterialFromFile, out int iMaterialType, out string sMaterialName, out string sMaterialTone, out double dQuantity, bool bUpdateSettings = false)
        {
            bMaterialFromFile = false;
            iMaterialType = _settings.iMaterialType;
            sMaterialName = null;
            sMaterialTone = null;
            dQuantity = 0;

            string sParamMat = Path.Combine(GetPathUser(), "param_mat.txt");
            string sLine = File.Exists(sParamMat) ? File.ReadLines(sParamMat, Encoding.Default).FirstOrDefault() : null;
            if (!string.IsNullOrEmpty(sLine))
            {
                // "|1|420" ends the lines written for a type alone
                List<string> lsData = StringProcess.GetData(sLine.Split('|')[0], ';');
                if (lsData.Count >= 3)
                {
                    bMaterialFromFile = true;
                    sMaterialName = lsData[0];
                    iMaterialType = StringProcess.GetInteger(lsData[1]);
                    sMaterialTone = lsData[2];
                    string sQuantity = lsData.FirstOrDefault(x => x.StartsWith("quantity="));
                    if (sQuantity != null)
                        dQuantity = StringProcess.GetDouble(sQuantity.Substring("quantity=".Length));
                }
            }
            else
            {
                string sValue = RegistryMgr.GetRegistryStrValue(@"HKEY_CURRENT_USER\Software\VB and VBA Program Settings\GALVALIA\GenFen2\Material", "Val", "", false);
                if (!string.IsNullOrEmpty(sValue))
                    iMaterialType = StringProcess.GetInteger(sValue);
            }

            int iMaterial = iMaterialType;
            int iIndex = _lMaterialSettings.FindIndex(x => x._iMaterialBase == iMaterial);
            if (iIndex > -1 && !bMaterialFromFile)
            {
                sMaterialName = _lMaterialSettings[iIndex].MaterialName;
                sMaterialTone = _lMaterialSettings[iIndex].MaterialTones.Select(x => x._sMaterialToneName).FirstOrDefault();
            }

            if (bUpdateSettings)
            {
                _settings.iMaterialType = iMaterialType;
                if (sMaterialName != null)
                    _settings.sMaterialType = sMaterialName;
                if (sMaterialTone != null)
                    _settings.sMaterialTone = sMaterialTone;
            }

            return bMaterialFromFile ? iIndex : -1;
        }

        #endregion

        #region Views

        /// <summary>
        /// One entry per ViewType, in the order of ViewType.
        /// </summary>
        public static List<ViewEntry> GetViewList()
        {
            List<ViewEntry> lViews = new List<ViewEntry>();
            foreach (ViewType view in Enum.GetValues(typeof(ViewType)))
            {
                string sName;
                switch (view)
                {
                    case ViewType.UNFOLD: sName = LocalizationResources.WOptions_UnfoldView; break;
                    case ViewType.PERSPECTIVE: sName = LocalizationResources.WOptions_PerspectiveView; break;
                    case ViewType.CURRENT: sName = LocalizationResources.WOptions_CurrentView; break;
                    default: sName = view.ToString(); break;
                }
                lViews.Add(new ViewEntry(sName, view));
            }
            return lViews;
        }

        public static ViewEntry GetViewEntry(List<ViewEntry> lViews, ViewType view)
        {
            return lViews.FirstOrDefault(x => x.View == view);
        }

        /// <summary>
        /// Layout of the generated file, an enumLayoutType value.
        /// </summary>
        public static int LayOutType
        {
            get { return GetInt("LayOutType", (int)enumLayoutType.SingleView); }
            set { SetInt("LayOutType", value); }
        }

        public static int LayOutTypeBatch
        {
            get { return GetInt("LayOutTypeBatch", 0); }
            set { SetInt("LayOutTypeBatch", value); }
        }

        public static bool Is4ViewsMode()
        {
            return LayOutType == (int)enumLayoutType.FourView;
        }

        /// <summary>
        /// Projection of the second view of the four views document.
        /// </summary>
        public static ViewType LayoutView2
        {
            get { return GetViewType("LayoutView2", ViewType.European); }
            set { RegistryMgr.SaveParameter("LayoutView2", value.ToString()); }
        }

        public static ViewType LayoutView3
        {
            get { return GetViewType("LayoutView3", ViewType.EuropeanHidden); }
            set { RegistryMgr.SaveParameter("LayoutView3", value.ToString()); }
        }

        public static ObjectSelectionDisplayMode OSDisplayMode
        {
            get
            {
                ObjectSelectionDisplayMode eMode;
                return Enum.TryParse(RegistryMgr.GetParameter("OSDisplayMode", ""), out eMode) ? eMode : ObjectSelectionDisplayMode.TREE_VIEW;
            }
            set { RegistryMgr.SaveParameter("OSDisplayMode", value.ToString()); }
        }

        #endregion

        #region Options

        public static int MaxNumberOfRecentFiles { get { return GetInt("MaxNumberOfRecentFiles", 8); } set { SetInt("MaxNumberOfRecentFiles", value); } }
        public static string PreviousLanguage { get { return RegistryMgr.GetParameter("PreviousLanguage", ""); } set { RegistryMgr.SaveParameter("PreviousLanguage", value); } }
        public static string DevelopmentOptions { get { return RegistryMgr.GetParameter("DevelopmentOptions", ""); } }

        /// <summary>
        /// Name of the log file in the user folder, empty for no log.
        /// </summary>
        public static string AskForLogUnfold { get { return RegistryMgr.GetParameter("AskForLogUnfold", ""); } }
        public static string AskForLogPreviewHandler { get { return RegistryMgr.GetParameter("AskForLogPreviewHandler", ""); } }

        public static bool AskForAntiAliasing { get { return GetBool("AskForAntiAliasing", true); } set { SetBool("AskForAntiAliasing", value); } }
        public static bool AskForDirect3DLevel9_3 { get { return GetBool("AskForDirect3DLevel9_3", true); } set { SetBool("AskForDirect3DLevel9_3", value); } }
        public static bool AskForHardwareAcceleration { get { return GetBool("AskForHardwareAcceleration", true); } set { SetBool("AskForHardwareAcceleration", value); } }
        public static bool AskForReverseMouseWheel { get { return GetBool("AskForReverseMouseWheel", false); } set { SetBool("AskForReverseMouseWheel", value); } }
        public static bool AskForPreviewHandlers { get { return GetBool("AskForPreviewHandlers", true); } set { SetBool("AskForPreviewHandlers", value); } }
        public static bool AskForKeyWordsDetection { get { return GetBool("AskForKeyWordsDetection", true); } set { SetBool("AskForKeyWordsDetection", value); } }
        public static bool AskForArtificialIntelligenceDetection { get { return GetBool("AskForArtificialIntelligenceDetection", false); } set { SetBool("AskForArtificialIntelligenceDetection", value); } }
        public static bool AskForArtificialIntelligenceQuantity { get { return GetBool("AskForArtificialIntelligenceQuantity", false); } set { SetBool("AskForArtificialIntelligenceQuantity", value); } }
        public static bool AskForAdvancedSectionAnalysis { get { return GetBool("AskForAdvancedSectionAnalysis", false); } set { SetBool("AskForAdvancedSectionAnalysis", value); } }
        public static int NumberOfSectionsUsedForAnalysis { get { return GetInt("NumberOfSectionsUsedForAnalysis", 10); } }

        /// <summary>
        /// Parts smaller than this size (mm) are not computed.
        /// </summary>
        public static double BatchMinSize { get { return GetDouble("BatchMinSize", 1); } set { SetDouble("BatchMinSize", value); } }
        /// <summary>
        /// Radii under this size are not split.
        /// </summary>
        public static double SplitRadiusMinSize { get { return GetDouble("SplitRadiusMinSize", 50); } }

        /// <summary>
        /// 0: semicolon, 1: tabulation.
        /// </summary>
        public static int CSVSeparator { get { return GetInt("CSVSeparator", 0); } set { SetInt("CSVSeparator", value); } }
        /// <summary>
        /// 0: smallest surface, 1: biggest surface.
        /// </summary>
        public static int PutProtectiveFilmBatch { get { return GetInt("PutProtectiveFilmBatch", 0); } set { SetInt("PutProtectiveFilmBatch", value); } }

        public static bool CustomOutputDirectory { get { return GetBool("CustomOutputDirectory", false); } set { SetBool("CustomOutputDirectory", value); } }
        public static string OutputDirectory { get { return RegistryMgr.GetParameter("OutputDirectory", ""); } set { RegistryMgr.SaveParameter("OutputDirectory", value); } }
        /// <summary>
        /// 0: none, 1: always, 2: only for files of several parts.
        /// </summary>
        public static int CreateOutputSubDirectories { get { return GetInt("CreateOutputSubDirectories", 0); } set { SetInt("CreateOutputSubDirectories", value); } }
        public static string DXFFileNameSeparator { get { return RegistryMgr.GetParameter("DXFFileNameSeparator", "_"); } set { RegistryMgr.SaveParameter("DXFFileNameSeparator", value); } }
        public static int DXFFileNameOnlyOnePart { get { return GetInt("DXFFileNameOnlyOnePart", 0); } set { SetInt("DXFFileNameOnlyOnePart", value); } }
        public static int DXFFileNameAssemblyParts { get { return GetInt("DXFFileNameAssemblyParts", 0); } set { SetInt("DXFFileNameAssemblyParts", value); } }
        public static bool Export3DWriteQuantityInFileName { get { return GetBool("Export3DWriteQuantityInFileName", false); } set { SetBool("Export3DWriteQuantityInFileName", value); } }

        public static bool UnfoldFileDrawBuildingLines { get { return GetBool("UnfoldFileDrawBuildingLines", true); } set { SetBool("UnfoldFileDrawBuildingLines", value); } }
        public static bool UnfoldFileDrawFoldingLines { get { return GetBool("UnfoldFileDrawFoldingLines", true); } set { SetBool("UnfoldFileDrawFoldingLines", value); } }
        public static bool UnfoldFileDrawVeContactLines { get { return GetBool("UnfoldFileDrawVeContactLines", false); } set { SetBool("UnfoldFileDrawVeContactLines", value); } }
        public static bool UnfoldFileDrawBoundingRectangle { get { return GetBool("UnfoldFileDrawBoundingRectangle", false); } set { SetBool("UnfoldFileDrawBoundingRectangle", value); } }
        public static bool UnfoldFileDrawDimensions { get { return GetBool("UnfoldFileDrawDimensions", false); } set { SetBool("UnfoldFileDrawDimensions", value); } }
        public static bool UnfoldFileDrawCartouche { get { return GetBool("UnfoldFileDrawCartouche", false); } set { SetBool("UnfoldFileDrawCartouche", value); } }
        public static bool UnfoldFileDrawCirclesAndArcsInfos { get { return GetBool("UnfoldFileDrawCirclesAndArcsInfos", false); } set { SetBool("UnfoldFileDrawCirclesAndArcsInfos", value); } }
        /// <summary>
        /// A HoleInFoldProcess value.
        /// </summary>
        public static int UnfoldFileHoleInFoldProcess { get { return GetInt("UnfoldFileHoleInFoldProcess", (int)HoleInFoldProcess.DO_NOTHING); } set { SetInt("UnfoldFileHoleInFoldProcess", value); } }
        public static string UnfoldFileHoleInFoldCrackSheetThicknessMax { get { return RegistryMgr.GetParameter("UnfoldFileHoleInFoldCrackSheetThicknessMax", "3"); } set { RegistryMgr.SaveParameter("UnfoldFileHoleInFoldCrackSheetThicknessMax", value); } }
        public static bool UnfoldFileHoleInFoldCrackSetOblongWidthToUnfoldedLength { get { return GetBool("UnfoldFileHoleInFoldCrackSetOblongWidthToUnfoldedLength", false); } set { SetBool("UnfoldFileHoleInFoldCrackSetOblongWidthToUnfoldedLength", value); } }

        public static bool UseSTEPFileCheckUnits { get { return GetBool("UseSTEPFileCheckUnits", true); } set { SetBool("UseSTEPFileCheckUnits", value); } }
        public static bool UseAutoRepairHolesRepair { get { return GetBool("UseAutoRepairHolesRepair", true); } set { SetBool("UseAutoRepairHolesRepair", value); } }
        public static bool UseAddMatterForHoles { get { return GetBool("UseAddMatterForHoles", false); } set { SetBool("UseAddMatterForHoles", value); } }
        public static bool UseAutoQLUReading { get { return GetBool("UseAutoQLUReading", false); } set { SetBool("UseAutoQLUReading", value); } }
        public static bool CreateQLUAtLoadingOfBigFiles { get { return GetBool("CreateQLUAtLoadingOfBigFiles", false); } set { SetBool("CreateQLUAtLoadingOfBigFiles", value); } }
        public static bool UseAutoSaveForDetection { get { return GetBool("UseAutoSaveForDetection", false); } set { SetBool("UseAutoSaveForDetection", value); } }
        public static bool CheckPartVolumeAfterConversion { get { return GetBool("CheckPartVolumeAfterConversion", false); } set { SetBool("CheckPartVolumeAfterConversion", value); } }
        public static double VolumeCheckAuthorizedTolerance { get { return GetDouble("VolumeCheckAuthorizedTolerance", 1); } set { SetDouble("VolumeCheckAuthorizedTolerance", value); } }
        public static bool DisplayWarningMessageHolesInVeContactArea { get { return GetBool("DisplayWarningMessageHolesInVeContactArea", true); } set { SetBool("DisplayWarningMessageHolesInVeContactArea", value); } }
        public static bool AddDetectedPartsToLogFile { get { return GetBool("AddDetectedPartsToLogFile", false); } set { SetBool("AddDetectedPartsToLogFile", value); } }
        public static bool AddNotUnfoldedPartsToLogFile { get { return GetBool("AddNotUnfoldedPartsToLogFile", false); } set { SetBool("AddNotUnfoldedPartsToLogFile", value); } }

        public static bool UseQuotationExportSheetMetalProduct { get { return GetBool("UseQuotationExportSheetMetalProduct", true); } set { SetBool("UseQuotationExportSheetMetalProduct", value); } }
        public static bool UseQuotationExportTubeProduct { get { return GetBool("UseQuotationExportTubeProduct", false); } set { SetBool("UseQuotationExportTubeProduct", value); } }
        public static bool UseQuotationExportOthersProducts { get { return GetBool("UseQuotationExportOthersProducts", false); } set { SetBool("UseQuotationExportOthersProducts", value); } }
        public static bool QuotationWeldingDeleteAllChain { get { return GetBool("QuotationWeldingDeleteAllChain", true); } set { SetBool("QuotationWeldingDeleteAllChain", value); } }

        public static string EditPartNameAssemblyMask { get { return RegistryMgr.GetParameter("EditPartNameAssemblyMask", ""); } set { RegistryMgr.SaveParameter("EditPartNameAssemblyMask", value); } }
        public static string EditPartNameReplace { get { return RegistryMgr.GetParameter("EditPartNameReplace", ""); } set { RegistryMgr.SaveParameter("EditPartNameReplace", value); } }
        public static string EditPartNameWith { get { return RegistryMgr.GetParameter("EditPartNameWith", ""); } set { RegistryMgr.SaveParameter("EditPartNameWith", value); } }

        /// <summary>
        /// 0: auto, 1: middle, 2: opposite fold.
        /// </summary>
        public static int OneSideCreationMethod { get { return GetInt("OneSideCreationMethod", 0); } set { SetInt("OneSideCreationMethod", value); } }
        public static bool OneSideAutoRepair { set { SetBool("OneSideAutoRepair", value); } }

        public static bool MeshMeasureDKeep { get { return GetBool("MeshMeasureDKeep", false); } set { SetBool("MeshMeasureDKeep", value); } }
        public static int MeshMeasureDMode { get { return GetInt("MeshMeasureDMode", 0); } }
        public static bool MeshMeasureOSKeep { get { return GetBool("MeshMeasureOSKeep", false); } set { SetBool("MeshMeasureOSKeep", value); } }
        public static bool MeshMeasureDesignShowBoundingBox { set { SetBool("MeshMeasureDesignShowBoundingBox", value); } }
        public static bool MeshMeasureOSShowBoundingBox { get { return GetBool("MeshMeasureOSShowBoundingBox", false); } set { SetBool("MeshMeasureOSShowBoundingBox", value); } }

        public static bool VectorizedPrinting { get { return GetBool("VectorizedPrinting", false); } set { SetBool("VectorizedPrinting", value); } }

        /// <summary>
        /// Background of the 2D preview (0 gray, 1 black, 2 white).
        /// </summary>
        public static int Display2DModeFromPH { get { return GetInt("Display2DModeFromPH", 0); } set { SetInt("Display2DModeFromPH", value); } }
        /// <summary>
        /// Display mode of the 3D preview, 0 to 4.
        /// </summary>
        public static int Display3DModeFromPH { get { return GetInt("Display3DModeFromPH", 0); } set { SetInt("Display3DModeFromPH", value); } }

        #endregion

        #region Store

        private static bool GetBool(string sName, bool bDefault)
        {
            return RegistryMgr.GetParameter(sName, bDefault ? "1" : "0") == "1";
        }

        private static void SetBool(string sName, bool bValue)
        {
            RegistryMgr.SaveParameter(sName, bValue ? "1" : "0");
        }

        private static int GetInt(string sName, int iDefault)
        {
            int iValue;
            return int.TryParse(RegistryMgr.GetParameter(sName, ""), NumberStyles.Integer, CultureInfo.InvariantCulture, out iValue) ? iValue : iDefault;
        }

        private static void SetInt(string sName, int iValue)
        {
            RegistryMgr.SaveParameter(sName, iValue.ToString(CultureInfo.InvariantCulture));
        }

        private static double GetDouble(string sName, double dDefault)
        {
            double dValue;
            return double.TryParse(RegistryMgr.GetParameter(sName, ""), NumberStyles.Float, CultureInfo.InvariantCulture, out dValue) ? dValue : dDefault;
        }

        private static void SetDouble(string sName, double dValue)
        {
            RegistryMgr.SaveParameter(sName, dValue.ToString("R", CultureInfo.InvariantCulture));
        }

        private static ViewType GetViewType(string sName, ViewType eDefault)
        {
            ViewType eView;
            return Enum.TryParse(RegistryMgr.GetParameter(sName, ""), out eView) ? eView : eDefault;
        }

        #endregion
    }
}
