/*
 * Declares the delegate types and enums used across the application, plus the static UserMode
 * class that holds process-wide settings. Most UserMode members are in-memory static fields or
 * pass-through properties; UseSuggestedRadius, UseAutoRepair and the grid step are the ones tied
 * to RegistryMgr. The two registry-backed properties reread the stored text on every get, so their
 * backing fields only mirror the last read or write. The grid step is loaded once by Init and kept
 * in memory, with SetGridStep saving each change. OnComputingChanges keeps a nesting counter so
 * listeners see a busy state until every start has its matching stop.
 */
using Common.RegistryManager;
using System;
using System.Drawing;

namespace UnfoldSettings
{
    public delegate void VoidEventHandler();
    /// <summary>
    /// These delegate types fix the handler signatures for events, so changing a parameter list
    /// breaks every handler bound to it.
    /// </summary>
    public delegate void StatusBarEventHandler(StatusBarEventArgs args);
    public delegate void VisibilityEventHandler(VisibilityEventArgs args);
    public delegate void ResetEventHandler(ResetEventArgs args);
    public delegate void ParameterCompatibilityChangedEventHandler(ParameterCompatibilityChangedEventArgs args);
    public delegate void RecentFilesListChangedHandler(EventArgs args);
    public delegate void SettingsModifiedEventHandler();
    public delegate void LauchUnfoldEventHandler(bool args);
    public delegate void Export3DFileEventHandler();
    public delegate void Import3DFileEventHandler(StringEventArgs args);
    public delegate void Import3DFileListEventHandler(ListStringEventArgs args);
    public delegate void ObjectWidthEventHandler(ObjectWidthEventArgs args);
    public delegate void ButtonEventHandler(string sBoutonName, bool bEnable);
    public delegate void EditRadiusItemChangedEventHandler(StringEventArgs args);
    public delegate void ExecuteComputeEditRadiusSuggestedEventHandler();
    public delegate void ComputingEventHandler(BoolEventArgs args);
    public delegate void FoldProcessEventHandler(BoolEventArgs args);
    public delegate void WarningBordMiniEventHandler(StringEventArgs args);
    public delegate void ToolbarVisibilityEventHandler(ToolbarVisibilityEventArgs args);

    #region Type Enum

    /// <summary>
    /// Values are implicit and count from 0 in declaration order, so COUPE is 0 and Surface is 13;
    /// inserting or reordering members changes the integer of every later member.
    /// </summary>
    public enum eLineType
    {
        COUPE,
        CONSTRUCTION,
        CONTOUR_OUVERT,
        MARQUAGE,
        FRAISURAGE,
        PLIAGE,
        GRAVURE,
        COUPE_ANTI_HORAIRE,
        CHANFREINAGE,
        TARAUDAGE,
        QUATRE_VUES,
        VE_CONTACT,
        Hatching,
        Surface,
    };

    /// <summary>
    /// DEFAULT is 0, so a LufMode field never assigned holds DEFAULT.
    /// </summary>
    public enum LufMode
    {
        DEFAULT,
        DEVIS_V,
        DEVIS_D,
        DEVIS_B,
        DEVIS_T,
        TEST,
        MULTI_3D_FILES,
        BatchMode,
        ReadULF,
        AutoprocessMode,
        QuotationMode,
        PrimaryAssembly,
        KeepPartsTogether,
        KeepOutlinePartsFlattened,
        TPC,
        Profirst,
        Tube,
        UCW,
        FablayautMetallerie,
        FablayautPlieuse,
        EachPlaque,
        M_4V,
        THE_3D_AXON
    };

    public enum ViewType
    {
        UNFOLD,
        PERSPECTIVE,
        CURRENT,
        RIGHT,
        LEFT,
        TOP,
        BOTTOM,
        FRONT,
        BACK,
        European,
        American,
        EuropeanHidden,
        AmericanHidden,
    };

    public enum HoleInFoldProcess
    {
        DO_NOTHING,
        DELETE_HOLE,
        DRAW_CRACK,
        SMALLER_HOLE,
        MARKING
    };

    public enum EditingType
    {
        None,
        Explode,
        Join,
        AutoRepair,
        PREVIEW,
        TRUE
    }

    /// <summary>
    /// Nothing is 0, the value both mode fields below start from.
    /// </summary>
    public enum ModeType
    {
        Nothing,
        PullMode,
        CreateMode,
        EditMode,
        DeleteMode,
        SmoothCornerMode,
        ChamferMode,
        HoleFaceSelectionMode,
        HoleCreateMode,
        HoleDeleteMode,
        TrimMode,
        GrugeageMode,
        MeshMeasureMode,
        ProfilMode,
        NotchMode,
        ObjectSelection,
        StartMode,
        DesignMode,
        MessageBox,
        ObjectTransformation,
        OneSide,
        Preview,
        ProtectiveFilmMode,
        WeldingMode,
        From_PDM,
        PONT3P,
        OptimMode,
        OnlyInsideByGlobalToleranceGrip,
        Ezero,
        FOLDING,
        BATCH,
    };

    public enum ObjectSelectionDisplayMode
    {
        PARTS_DETECT_VIEW,
        TREE_VIEW,
    };

    public enum LType
    {
        DEMO,
        N1,
        N2,
        N3,
        N1DEMO,
        N2DEMO,
        N3DEMO,
        N7,
        Hollow,
        Tube,
        rocrr_ap_net,
        rocrr_ap_net_demo,
        SizingOutput,
        ExactOutput
    }
    #endregion

    /// <summary>
    /// UserMode, static class containing miscellaneous parameters.
    /// </summary>
    public static class UserMode
    {
        private static bool _IsCheckAutoSaveAutomatic = false;
        private static bool _IsUnfoldTabVisible = false;
        private static ModeType _eDesignMode = ModeType.Nothing;
        private static ModeType _eImport3DMode = ModeType.Nothing;
        /// <summary>
        /// Public static fields holding one shared instance each for the whole process; assigning a
        /// new instance replaces it for every reader.
        /// </summary>
        public static ProfilModeSettings ProfilModeSet = new ProfilModeSettings();
        public static TrimModeSettings TrimModeSet = new TrimModeSettings();

        private static int _iUseSuggestedRadius = 0;
        private static bool _bUseAutoRepair = false;

        private static bool _bImport3D_InProgress = false;
        public static Color _defaultColor = Color.LightCyan;
        /// <summary>
        /// Static initializers run in declaration order, so _dTolerance must stay above the fields
        /// derived from it. _dTolerance3DModeling is 0.001 × 10 = 0.01 and _dMinRadius is 0.001 /
        /// 50 = 0.00002; both are fixed at type initialization and do not follow later changes to
        /// _dTolerance.
        /// </summary>
        public static double _dTolerance = 0.001;
        public static double _dTolerance3DModeling = _dTolerance * 10;
        public static double _dDisplayTolerance = 0.1;

        /// <summary>
        /// Stays 0 until Init loads the stored grid step.
        /// </summary>
        private static int _iGridStep;
        private static bool _bIsLoadingQuotationPreviousOrNextFile = false;

        private static bool bAdaptationModeEnable = false;
        private static bool bTemporaryObject = false;

        /// <summary>
        /// Plain static defaults with no bounds checks; in this group only the sheet thickness is
        /// reached through a property.
        /// </summary>
        private static double _dMaxSheetThickness = 820;
        public static double _dMinRadius = _dTolerance / 50.0;
        public static double _dMaxRadius = 10000;
        public static double _dMaxArcDimensionRadius = 1000;
        public static double _dMinFoldRadius = 0.01;
        public static double _dChamferTolerance = 0.5;
        public static double _dFoldMinWidth = 1;
        public static double _dMinArea = 0.1;
        
        /// <summary>
        /// Is IsLoadingQuotationPreviousOrNextFile		
        /// </summary>
        public static bool IsLoadingQuotationPreviousOrNextFile
        {
            get { return _bIsLoadingQuotationPreviousOrNextFile; }
            set { _bIsLoadingQuotationPreviousOrNextFile = value; }
        }

        /// <summary>
        /// Permet de detecté si Import3D est en cours
        /// </summary>
        /// <returns>Retourne Import3D_InProgress</returns>
        public static bool Import3D_InProgress
        {
            get { return _bImport3D_InProgress; }
            set { _bImport3D_InProgress = value; }
        }

        /// <summary>
        /// Getter and setter of the member _eDesignMode
        /// </summary>
        /// <returns>Member value of _eDesignMode</returns>
        public static ModeType EDesignMode
        {
            get { return _eDesignMode; }
            set { _eDesignMode = value; }
        }

        /// <summary>
        /// Getter and setter of the member _eImport3DMode
        /// </summary>
        /// <returns>Member value of _eImport3DMode</returns>
        public static ModeType EImport3DMode
        {
            get { return _eImport3DMode; }
            set { _eImport3DMode = value; }
        }


        /// <summary>
        /// Getter of the member MaxSheetThickness
        /// </summary>
        /// <returns>Member value of MaxSheetThickness</returns>
        public static double MaxSheetThickness
        {
            get { return _dMaxSheetThickness; }
            set { _dMaxSheetThickness = value; }
        }

        /// <summary>
        /// Permet de détecter si l'option radius suggestion est coché
        /// </summary>
        /// <returns>Retourne UseSuggestionRadius</returns>
        public static int UseSuggestedRadius
        {
            get
            {
                int bValue = 0;
                // Reread on every get with default text "1" and the current culture, and
                // unparsable text gives 0. The field is overwritten here and is never used as a
                // cache.
                int.TryParse(RegistryMgr.GetParameter("UseSuggestedRadius", "1"), out bValue);
                _iUseSuggestedRadius = bValue;
                return _iUseSuggestedRadius;
            }
            set
            {
                _iUseSuggestedRadius = value;
                // Both field and registry are updated, but the getter returns the registry's
                // value, not the field.
                RegistryMgr.SaveParameter("UseSuggestedRadius", value.ToString());
            }
        }

        /// <summary>
        /// Permet de détecter si l'option réparation automatique est cochée
        /// </summary>
        /// <returns>Retourne UseAutoRepair</returns>
        public static bool UseAutoRepair
        {
            get
            {
                int bValue = 0;
                int.TryParse(RegistryMgr.GetParameter("UseAutoRepair", "1"), out bValue);
                // Only the exact value 1 reads as true, so "2" or unparsable text give false; the
                // setter writes "1" or "0" to match.
                _bUseAutoRepair = bValue == 1;
                return _bUseAutoRepair;
            }
            set
            {
                _bUseAutoRepair = value;
                RegistryMgr.SaveParameter("UseAutoRepair", value ? "1" : "0");
            }
        }

        /// <summary>
        /// Permet de détecter si l'on est en mode pliage automatique profil
        /// </summary>
        /// <returns>true si en mode pliage automatique profil</returns>
        public static bool AdaptationModeEnable
        {
            get { return bAdaptationModeEnable; }
            set { bAdaptationModeEnable = value; }
        }

        /// <summary>
        /// Permet de détecter si l'on est en mode pliage automatique temporaire profil
        /// </summary>
        /// <returns>true si en mode objet profil temporaire</returns>
        public static bool TemporaryObject
        {
            get { return bTemporaryObject; }
            set { bTemporaryObject = value; }
        }

        /// <summary>
        /// Saves immediately, while GetGridStep only returns the value held in memory.
        /// </summary>
        public static void SetGridStep(int iValue)
        {
            _iGridStep = iValue;
            RegistryMgr.SaveParameter("GridStep", _iGridStep.ToString());
        }

        public static int GetGridStep()
        {
            return _iGridStep;
        }

        #region BatchModeIsRunning
        /// <summary>
        /// Listeners receive BoolEventArgs whose _bValue is true while any computation is counted
        /// as running.
        /// </summary>
        public static event ComputingEventHandler _ComputingEH;
        public static void OnComputingChanges(bool bComputing)
        {
            // iCalls counts overlapping computations: the sequence true, true, false moves it to
            // 1, 2, 1, and listeners get true each time. Only the matching false that brings it
            // back to 0 reports false, so calls must be paired. The event fires on every call,
            // even when the reported state does not change.
            iCalls += bComputing ? 1 : -1;
            BoolEventArgs eventArgs = new BoolEventArgs();
            eventArgs._bValue = iCalls > 0;
            if (_ComputingEH != null)
            {
                _ComputingEH(eventArgs);
            }
        }
        /// <summary>
        /// Public field; writing it directly changes what the next OnComputingChanges reports
        /// without raising the event.
        /// </summary>
        public static int iCalls = 0;

        private static bool _bBatchModeIsRunning = false;
        public static bool BatchModeIsRunning
        {
            get { return _bBatchModeIsRunning; }
            set
            {
                // Only changes are forwarded, so setting true twice adds a single count and the
                // later false removes it.
                if (value != _bBatchModeIsRunning)
                {
                    _bBatchModeIsRunning = value;
                    OnComputingChanges(value);
                }
            }
        }

        public static bool IsCheckAutoSaveAutomatic
        {
            get { return _IsCheckAutoSaveAutomatic; }
            set { _IsCheckAutoSaveAutomatic = value; }
        }
        public static bool IsUnfoldTabVisible
        {
            get { return _IsUnfoldTabVisible; }
            set { _IsUnfoldTabVisible = value; }
        }
        #endregion

        public static void Init()
        {
            int iStep;
            // Must run before GetGridStep returns a stored value; the default text is "10", and a
            // parse failure gives 0.
            int.TryParse(RegistryMgr.GetParameter("GridStep", "10"), out iStep);
            _iGridStep = iStep;
        }
    }
}
