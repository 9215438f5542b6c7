namespace ZalnoBex {
    using System;
    
    
    /// <summary>
    ///   Une classe de ressource fortement typée pour la recherche des chaînes localisées, etc.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
    // avec l'option /str ou régénérez votre projet VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class LocalizationResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal LocalizationResources() {
        }
        
        /// <summary>
        ///   Retourne l'instance ResourceManager, mise en cache, utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ZalnoBex.LocalizationResources", typeof(LocalizationResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Remplace la propriété CurrentCulture du thread actuel pour toutes
        ///   les recherches de ressources à l'aide de cette classe de ressource fortement typée.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AbortBatchMode {
            get {
                return ResourceManager.GetString("AbortBatchMode", resourceCulture);
            }
        }
        
        public static string About {
            get {
                return ResourceManager.GetString("About", resourceCulture);
            }
        }
        
        public static string AdaptationMode {
            get {
                return ResourceManager.GetString("AdaptationMode", resourceCulture);
            }
        }

        public static string AddMatterMode {
            get {
                return ResourceManager.GetString("AddMatterMode", resourceCulture);
            }
        }
        
        public static string AlertParametersIncompatible {
            get {
                return ResourceManager.GetString("AlertParametersIncompatible", resourceCulture);
            }
        }
        
        public static string AlignToFaceTooltip {
            get {
                return ResourceManager.GetString("AlignToFaceTooltip", resourceCulture);
            }
        }
        
        public static string Aluminium {
            get {
                return ResourceManager.GetString("Aluminium", resourceCulture);
            }
        }
        
        public static string AngleBTCopies {
            get {
                return ResourceManager.GetString("AngleBTCopies", resourceCulture);
            }
        }
        
        public static string AppTitle {
            get {
                return ResourceManager.GetString("AppTitle", resourceCulture);
            }
        }
        
        public static string AutoRepairBtn {
            get {
                return ResourceManager.GetString("AutoRepairBtn", resourceCulture);
            }
        }
        
        public static string BACK {
            get {
                return ResourceManager.GetString("BACK", resourceCulture);
            }
        }
        
        public static string BatchModeIsRunning {
            get {
                return ResourceManager.GetString("BatchModeIsRunning", resourceCulture);
            }
        }
        
        public static string BatchStopButtonToolTip {
            get {
                return ResourceManager.GetString("BatchStopButtonToolTip", resourceCulture);
            }
        }
        
        public static string BlockColorization {
            get {
                return ResourceManager.GetString("BlockColorization", resourceCulture);
            }
        }
        
        public static string BOTTOM {
            get {
                return ResourceManager.GetString("BOTTOM", resourceCulture);
            }
        }
        
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        public static string Chamfer {
            get {
                return ResourceManager.GetString("Chamfer", resourceCulture);
            }
        }
        
        public static string ClippingPlane {
            get {
                return ResourceManager.GetString("ClippingPlane", resourceCulture);
            }
        }
        
        public static string Convert {
            get {
                return ResourceManager.GetString("Convert", resourceCulture);
            }
        }
        
        public static string Converting {
            get {
                return ResourceManager.GetString("Converting", resourceCulture);
            }
        }
        
        public static string Copies {
            get {
                return ResourceManager.GetString("Copies", resourceCulture);
            }
        }
        
        public static string CopyCenterX {
            get {
                return ResourceManager.GetString("CopyCenterX", resourceCulture);
            }
        }
        
        public static string CopyCenterY {
            get {
                return ResourceManager.GetString("CopyCenterY", resourceCulture);
            }
        }
        
        public static string CopyCircular {
            get {
                return ResourceManager.GetString("CopyCircular", resourceCulture);
            }
        }
        
        public static string CopyLinear {
            get {
                return ResourceManager.GetString("CopyLinear", resourceCulture);
            }
        }
        
        public static string CopyMatrix {
            get {
                return ResourceManager.GetString("CopyMatrix", resourceCulture);
            }
        }
        
        public static string CornersEditing {
            get {
                return ResourceManager.GetString("CornersEditing", resourceCulture);
            }
        }
        
        public static string CreateFold {
            get {
                return ResourceManager.GetString("CreateFold", resourceCulture);
            }
        }
        
        public static string CreateHoles {
            get {
                return ResourceManager.GetString("CreateHoles", resourceCulture);
            }
        }
        
        public static string Delete {
            get {
                return ResourceManager.GetString("Delete", resourceCulture);
            }
        }
        
        public static string DeleteFold {
            get {
                return ResourceManager.GetString("DeleteFold", resourceCulture);
            }
        }
        
        public static string DemlogInfo {
            get {
                return ResourceManager.GetString("DemlogInfo", resourceCulture);
            }
        }
        
        public static string DesignButton {
            get {
                return ResourceManager.GetString("DesignButton", resourceCulture);
            }
        }
        
        public static string DesignTab {
            get {
                return ResourceManager.GetString("DesignTab", resourceCulture);
            }
        }
        
        public static string DEVISD_NextFile {
            get {
                return ResourceManager.GetString("DEVISD_NextFile", resourceCulture);
            }
        }
        
        public static string DEVISD_PreviousFile {
            get {
                return ResourceManager.GetString("DEVISD_PreviousFile", resourceCulture);
            }
        }
        
        public static string DEVISD_ProcessCurrentAndNext {
            get {
                return ResourceManager.GetString("DEVISD_ProcessCurrentAndNext", resourceCulture);
            }
        }
        
        public static string DEVISD_ProcessCurrentAndNext_Tooltip {
            get {
                return ResourceManager.GetString("DEVISD_ProcessCurrentAndNext_Tooltip", resourceCulture);
            }
        }
        
        public static string Diameter {
            get {
                return ResourceManager.GetString("Diameter", resourceCulture);
            }
        }
        
        public static string Direction {
            get {
                return ResourceManager.GetString("Direction", resourceCulture);
            }
        }
        
        public static string DisableEmbeddedWindow {
            get {
                return ResourceManager.GetString("DisableEmbeddedWindow", resourceCulture);
            }
        }
        
        public static string DisableHardwareAcceleration {
            get {
                return ResourceManager.GetString("DisableHardwareAcceleration", resourceCulture);
            }
        }
        
        public static string Display2DModeTooltip {
            get {
                return ResourceManager.GetString("Display2DModeTooltip", resourceCulture);
            }
        }
        
        public static string DisplayMenu {
            get {
                return ResourceManager.GetString("DisplayMenu", resourceCulture);
            }
        }
        
        public static string DisplayModeTooltip {
            get {
                return ResourceManager.GetString("DisplayModeTooltip", resourceCulture);
            }
        }
        
        public static string DisplaySelectedEntityOnly {
            get {
                return ResourceManager.GetString("DisplaySelectedEntityOnly", resourceCulture);
            }
        }
        
        public static string DisplaySelectedProductOnly {
            get {
                return ResourceManager.GetString("DisplaySelectedProductOnly", resourceCulture);
            }
        }
        
        public static string DisplaySelectedProductOnlyToolTip {
            get {
                return ResourceManager.GetString("DisplaySelectedProductOnlyToolTip", resourceCulture);
            }
        }
        
        public static string Distance {
            get {
                return ResourceManager.GetString("Distance", resourceCulture);
            }
        }
        
        public static string DistanceX {
            get {
                return ResourceManager.GetString("DistanceX", resourceCulture);
            }
        }
        
        public static string DistanceY {
            get {
                return ResourceManager.GetString("DistanceY", resourceCulture);
            }
        }
        
        public static string Edit {
            get {
                return ResourceManager.GetString("Edit", resourceCulture);
            }
        }
        
        public static string EditGeometry {
            get {
                return ResourceManager.GetString("EditGeometry", resourceCulture);
            }
        }
        
        public static string EditMenu {
            get {
                return ResourceManager.GetString("EditMenu", resourceCulture);
            }
        }
        
        public static string EditRadiusComputeBtn {
            get {
                return ResourceManager.GetString("EditRadiusComputeBtn", resourceCulture);
            }
        }
        
        public static string EditRadiusComputeSuggestedBtn0 {
            get {
                return ResourceManager.GetString("EditRadiusComputeSuggestedBtn0", resourceCulture);
            }
        }
        
        public static string EditRadiusComputeSuggestedBtn1 {
            get {
                return ResourceManager.GetString("EditRadiusComputeSuggestedBtn1", resourceCulture);
            }
        }
        
        public static string EditRadiusListName {
            get {
                return ResourceManager.GetString("EditRadiusListName", resourceCulture);
            }
        }
        
        public static string EditRadiusListSuggested {
            get {
                return ResourceManager.GetString("EditRadiusListSuggested", resourceCulture);
            }
        }
        
        public static string EditRadiusListSuggestedCommentary {
            get {
                return ResourceManager.GetString("EditRadiusListSuggestedCommentary", resourceCulture);
            }
        }
        
        public static string EditRadiusListSuggestedVe {
            get {
                return ResourceManager.GetString("EditRadiusListSuggestedVe", resourceCulture);
            }
        }
        
        public static string EditRadiusListValue {
            get {
                return ResourceManager.GetString("EditRadiusListValue", resourceCulture);
            }
        }
        
        public static string EditRadiusMainTitle {
            get {
                return ResourceManager.GetString("EditRadiusMainTitle", resourceCulture);
            }
        }
        
        public static string EditRadiusReplace {
            get {
                return ResourceManager.GetString("EditRadiusReplace", resourceCulture);
            }
        }
        
        public static string EditRadiusReplaceBtn {
            get {
                return ResourceManager.GetString("EditRadiusReplaceBtn", resourceCulture);
            }
        }
        
        public static string EditRadiusReplaceTitle {
            get {
                return ResourceManager.GetString("EditRadiusReplaceTitle", resourceCulture);
            }
        }
        
        public static string EditRadiusSearch {
            get {
                return ResourceManager.GetString("EditRadiusSearch", resourceCulture);
            }
        }
        
        public static string EnableEmbeddedWindow {
            get {
                return ResourceManager.GetString("EnableEmbeddedWindow", resourceCulture);
            }
        }
        
        public static string EnableHardwareAcceleration {
            get {
                return ResourceManager.GetString("EnableHardwareAcceleration", resourceCulture);
            }
        }
        
        public static string EngravingTwoSides {
            get {
                return ResourceManager.GetString("EngravingTwoSides", resourceCulture);
            }
        }
        
        public static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        public static string Exit {
            get {
                return ResourceManager.GetString("Exit", resourceCulture);
            }
        }
        
        public static string ExitProfileMode {
            get {
                return ResourceManager.GetString("ExitProfileMode", resourceCulture);
            }
        }
        
        public static string Expired {
            get {
                return ResourceManager.GetString("Expired", resourceCulture);
            }
        }
        
        public static string Export {
            get {
                return ResourceManager.GetString("Export", resourceCulture);
            }
        }
        
        public static string Exterior {
            get {
                return ResourceManager.GetString("Exterior", resourceCulture);
            }
        }
        
        public static string File {
            get {
                return ResourceManager.GetString("File", resourceCulture);
            }
        }
        
        public static string FileInfo_Material {
            get {
                return ResourceManager.GetString("FileInfo_Material", resourceCulture);
            }
        }
        
        public static string FileInfo_MaterialType {
            get {
                return ResourceManager.GetString("FileInfo_MaterialType", resourceCulture);
            }
        }
        
        public static string FileInfo_Quantity {
            get {
                return ResourceManager.GetString("FileInfo_Quantity", resourceCulture);
            }
        }
        
        public static string FileInfo_Thickness {
            get {
                return ResourceManager.GetString("FileInfo_Thickness", resourceCulture);
            }
        }
        
        public static string FileNotExist {
            get {
                return ResourceManager.GetString("FileNotExist", resourceCulture);
            }
        }
        
        public static string FRONT {
            get {
                return ResourceManager.GetString("FRONT", resourceCulture);
            }
        }
        
        public static string FullCycle {
            get {
                return ResourceManager.GetString("FullCycle", resourceCulture);
            }
        }
        
        public static string GridStep {
            get {
                return ResourceManager.GetString("GridStep", resourceCulture);
            }
        }
        
        public static string Grugeage {
            get {
                return ResourceManager.GetString("Grugeage", resourceCulture);
            }
        }
        
        public static string Height {
            get {
                return ResourceManager.GetString("Height", resourceCulture);
            }
        }
        
        public static string Hole {
            get {
                return ResourceManager.GetString("Hole", resourceCulture);
            }
        }
        
        public static string HoleCircle {
            get {
                return ResourceManager.GetString("HoleCircle", resourceCulture);
            }
        }

        public static string HoleCircularSlot {
            get {
                return ResourceManager.GetString("HoleCircularSlot", resourceCulture);
            }
        }
        
        public static string HoleCustom {
            get {
                return ResourceManager.GetString("HoleCustom", resourceCulture);
            }
        }
        
        public static string HoleDXF {
            get {
                return ResourceManager.GetString("HoleDXF", resourceCulture);
            }
        }
        
        public static string HoleEllipse {
            get {
                return ResourceManager.GetString("HoleEllipse", resourceCulture);
            }
        }
        
        public static string HoleOval {
            get {
                return ResourceManager.GetString("HoleOval", resourceCulture);
            }
        }
        
        public static string HolePolygon {
            get {
                return ResourceManager.GetString("HolePolygon", resourceCulture);
            }
        }
        
        public static string HoleRectangle {
            get {
                return ResourceManager.GetString("HoleRectangle", resourceCulture);
            }
        }
        
        public static string HolesPerLine {
            get {
                return ResourceManager.GetString("HolesPerLine", resourceCulture);
            }
        }
        
        public static string Import {
            get {
                return ResourceManager.GetString("Import", resourceCulture);
            }
        }
        
        public static string Import2DEntry {
            get {
                return ResourceManager.GetString("Import2DEntry", resourceCulture);
            }
        }
        
        public static string Import3D162DemoEntry {
            get {
                return ResourceManager.GetString("Import3D162DemoEntry", resourceCulture);
            }
        }
        
        public static string Import3D162Entry {
            get {
                return ResourceManager.GetString("Import3D162Entry", resourceCulture);
            }
        }
        
        public static string ImportButton {
            get {
                return ResourceManager.GetString("ImportButton", resourceCulture);
            }
        }

        public static string ImportButtonDemo {
            get {
                return ResourceManager.GetString("ImportButtonDemo", resourceCulture);
            }
        }
        
        public static string InfoHoleProcessedInVeContactArea {
            get {
                return ResourceManager.GetString("InfoHoleProcessedInVeContactArea", resourceCulture);
            }
        }
        
        public static string InsertEntry {
            get {
                return ResourceManager.GetString("InsertEntry", resourceCulture);
            }
        }
        
        public static string Interior {
            get {
                return ResourceManager.GetString("Interior", resourceCulture);
            }
        }
        
        public static string JoinBtn {
            get {
                return ResourceManager.GetString("JoinBtn", resourceCulture);
            }
        }
        
        public static string JoinTitle {
            get {
                return ResourceManager.GetString("JoinTitle", resourceCulture);
            }
        }
        
        public static string JoinToolTip {
            get {
                return ResourceManager.GetString("JoinToolTip", resourceCulture);
            }
        }
        
        public static string LEFT {
            get {
                return ResourceManager.GetString("LEFT", resourceCulture);
            }
        }
        
        public static string Length {
            get {
                return ResourceManager.GetString("Length", resourceCulture);
            }
        }
        
        public static string LicenseInfo0 {
            get {
                return ResourceManager.GetString("LicenseInfo0", resourceCulture);
            }
        }
        
        public static string Loading {
            get {
                return ResourceManager.GetString("Loading", resourceCulture);
            }
        }
        
        public static string MagneticMode {
            get {
                return ResourceManager.GetString("MagneticMode", resourceCulture);
            }
        }
        
        public static string Maintenance {
            get {
                return ResourceManager.GetString("Maintenance", resourceCulture);
            }
        }
        
        public static string Materials {
            get {
                return ResourceManager.GetString("Materials", resourceCulture);
            }
        }
        
        public static string MaterialType {
            get {
                return ResourceManager.GetString("MaterialType", resourceCulture);
            }
        }
        
        public static string Measure {
            get {
                return ResourceManager.GetString("Measure", resourceCulture);
            }
        }
        
        public static string MeasureMode0 {
            get {
                return ResourceManager.GetString("MeasureMode0", resourceCulture);
            }
        }
        
        public static string MenuItemDisplay {
            get {
                return ResourceManager.GetString("MenuItemDisplay", resourceCulture);
            }
        }
        
        public static string MeshMeasureClearAll {
            get {
                return ResourceManager.GetString("MeshMeasureClearAll", resourceCulture);
            }
        }
        
        public static string MeshMeasureKeep {
            get {
                return ResourceManager.GetString("MeshMeasureKeep", resourceCulture);
            }
        }
        
        public static string MeshMeasureShowBoundingBox {
            get {
                return ResourceManager.GetString("MeshMeasureShowBoundingBox", resourceCulture);
            }
        }
        
        public static string NetViewer {
            get {
                return ResourceManager.GetString("NetViewer", resourceCulture);
            }
        }
        
        public static string New {
            get {
                return ResourceManager.GetString("New", resourceCulture);
            }
        }
        
        public static string NextViewTooltip {
            get {
                return ResourceManager.GetString("NextViewTooltip", resourceCulture);
            }
        }
        
        public static string No {
            get {
                return ResourceManager.GetString("No", resourceCulture);
            }
        }
        
        public static string NoName {
            get {
                return ResourceManager.GetString("NoName", resourceCulture);
            }
        }
        
        public static string Notch {
            get {
                return ResourceManager.GetString("Notch", resourceCulture);
            }
        }
        
        public static string ObjectSelection0 {
            get {
                return ResourceManager.GetString("ObjectSelection0", resourceCulture);
            }
        }
        
        public static string ObjectSelectionMainTitle {
            get {
                return ResourceManager.GetString("ObjectSelectionMainTitle", resourceCulture);
            }
        }
        
        public static string ObjectSelectionTab {
            get {
                return ResourceManager.GetString("ObjectSelectionTab", resourceCulture);
            }
        }
        
        public static string ObjectTrans {
            get {
                return ResourceManager.GetString("ObjectTrans", resourceCulture);
            }
        }
        
        public static string ObjectTransRotation {
            get {
                return ResourceManager.GetString("ObjectTransRotation", resourceCulture);
            }
        }
        
        public static string ObjectTransScale {
            get {
                return ResourceManager.GetString("ObjectTransScale", resourceCulture);
            }
        }
        
        public static string ObjectTransTranslation {
            get {
                return ResourceManager.GetString("ObjectTransTranslation", resourceCulture);
            }
        }
        
        public static string ObjectTransX {
            get {
                return ResourceManager.GetString("ObjectTransX", resourceCulture);
            }
        }
        
        public static string ObjectTransY {
            get {
                return ResourceManager.GetString("ObjectTransY", resourceCulture);
            }
        }
        
        public static string ObjectTransZ {
            get {
                return ResourceManager.GetString("ObjectTransZ", resourceCulture);
            }
        }
        
        public static string ObjectWidth {
            get {
                return ResourceManager.GetString("ObjectWidth", resourceCulture);
            }
        }
        
        public static string ObjectWidthToolTip {
            get {
                return ResourceManager.GetString("ObjectWidthToolTip", resourceCulture);
            }
        }
        
        public static string OK {
            get {
                return ResourceManager.GetString("OK", resourceCulture);
            }
        }
        
        public static string OneSide_Auto {
            get {
                return ResourceManager.GetString("OneSide_Auto", resourceCulture);
            }
        }
        
        public static string OneSide_AutoRepair {
            get {
                return ResourceManager.GetString("OneSide_AutoRepair", resourceCulture);
            }
        }
        
        public static string OneSide_DisplayNormals {
            get {
                return ResourceManager.GetString("OneSide_DisplayNormals", resourceCulture);
            }
        }
        
        public static string OneSide_EditFoldLocation {
            get {
                return ResourceManager.GetString("OneSide_EditFoldLocation", resourceCulture);
            }
        }
        
        public static string OneSide_EditGeometry {
            get {
                return ResourceManager.GetString("OneSide_EditGeometry", resourceCulture);
            }
        }
        
        public static string OneSide_InvertDesignOnSelection {
            get {
                return ResourceManager.GetString("OneSide_InvertDesignOnSelection", resourceCulture);
            }
        }
        
        public static string OneSide_Middle {
            get {
                return ResourceManager.GetString("OneSide_Middle", resourceCulture);
            }
        }
        
        public static string OneSide_Mode {
            get {
                return ResourceManager.GetString("OneSide_Mode", resourceCulture);
            }
        }
        
        public static string OneSide_Opposite {
            get {
                return ResourceManager.GetString("OneSide_Opposite", resourceCulture);
            }
        }
        
        public static string OneSide_SheetThickness {
            get {
                return ResourceManager.GetString("OneSide_SheetThickness", resourceCulture);
            }
        }
        
        public static string OneSide_ValidateSelection {
            get {
                return ResourceManager.GetString("OneSide_ValidateSelection", resourceCulture);
            }
        }
        
        public static string Open {
            get {
                return ResourceManager.GetString("Open", resourceCulture);
            }
        }

        public static string OpenForPreview {
            get {
                return ResourceManager.GetString("OpenForPreview", resourceCulture);
            }
        }

        public static string OpenWithPreview {
            get {
                return ResourceManager.GetString("OpenWithPreview", resourceCulture);
            }
        }
        
        public static string Options {
            get {
                return ResourceManager.GetString("Options", resourceCulture);
            }
        }
        
        public static string Orientation {
            get {
                return ResourceManager.GetString("Orientation", resourceCulture);
            }
        }
        
        public static string OSConvertTab {
            get {
                return ResourceManager.GetString("OSConvertTab", resourceCulture);
            }
        }
        
        public static string OSEditGeometryTab {
            get {
                return ResourceManager.GetString("OSEditGeometryTab", resourceCulture);
            }
        }
        
        public static string PanToolTip {
            get {
                return ResourceManager.GetString("PanToolTip", resourceCulture);
            }
        }
        
        public static string PD_Beam {
            get {
                return ResourceManager.GetString("PD_Beam", resourceCulture);
            }
        }
        
        public static string PD_Bolt {
            get {
                return ResourceManager.GetString("PD_Bolt", resourceCulture);
            }
        }
        
        public static string PD_ComputeUnfold {
            get {
                return ResourceManager.GetString("PD_ComputeUnfold", resourceCulture);
            }
        }
        
        public static string PD_Model {
            get {
                return ResourceManager.GetString("PD_Model", resourceCulture);
            }
        }
        
        public static string PD_Nut {
            get {
                return ResourceManager.GetString("PD_Nut", resourceCulture);
            }
        }
        
        public static string PD_PartName {
            get {
                return ResourceManager.GetString("PD_PartName", resourceCulture);
            }
        }
        
        public static string PD_Profile {
            get {
                return ResourceManager.GetString("PD_Profile", resourceCulture);
            }
        }
        
        public static string PD_Quantity {
            get {
                return ResourceManager.GetString("PD_Quantity", resourceCulture);
            }
        }
        
        public static string PD_Screw {
            get {
                return ResourceManager.GetString("PD_Screw", resourceCulture);
            }
        }
        
        public static string PD_Spring {
            get {
                return ResourceManager.GetString("PD_Spring", resourceCulture);
            }
        }
        
        public static string PD_Tube {
            get {
                return ResourceManager.GetString("PD_Tube", resourceCulture);
            }
        }
        
        public static string PD_Type {
            get {
                return ResourceManager.GetString("PD_Type", resourceCulture);
            }
        }
        
        public static string PD_Washer {
            get {
                return ResourceManager.GetString("PD_Washer", resourceCulture);
            }
        }
        
        public static string PD_Weld {
            get {
                return ResourceManager.GetString("PD_Weld", resourceCulture);
            }
        }
        
        public static string PreviousViewTooltip {
            get {
                return ResourceManager.GetString("PreviousViewTooltip", resourceCulture);
            }
        }
        
        public static string ProductProfile_EntryCreated {
            get {
                return ResourceManager.GetString("ProductProfile_EntryCreated", resourceCulture);
            }
        }
        
        public static string ProductProfile_EntryNotCreated {
            get {
                return ResourceManager.GetString("ProductProfile_EntryNotCreated", resourceCulture);
            }
        }
        
        public static string ProfilFailed1 {
            get {
                return ResourceManager.GetString("ProfilFailed1", resourceCulture);
            }
        }
        
        public static string ProfilFailed2 {
            get {
                return ResourceManager.GetString("ProfilFailed2", resourceCulture);
            }
        }
        
        public static string ProfilFailed3 {
            get {
                return ResourceManager.GetString("ProfilFailed3", resourceCulture);
            }
        }
        
        public static string ProfilFailed4 {
            get {
                return ResourceManager.GetString("ProfilFailed4", resourceCulture);
            }
        }
        
        public static string ProtectiveFilm {
            get {
                return ResourceManager.GetString("ProtectiveFilm", resourceCulture);
            }
        }
        
        public static string Pull {
            get {
                return ResourceManager.GetString("Pull", resourceCulture);
            }
        }
        
        public static string QuestionAutosave {
            get {
                return ResourceManager.GetString("QuestionAutosave", resourceCulture);
            }
        }
        
        public static string QuestionErase {
            get {
                return ResourceManager.GetString("QuestionErase", resourceCulture);
            }
        }
        
        public static string QuestionExit {
            get {
                return ResourceManager.GetString("QuestionExit", resourceCulture);
            }
        }
        
        public static string QuestionHardwareAcceleration {
            get {
                return ResourceManager.GetString("QuestionHardwareAcceleration", resourceCulture);
            }
        }
        
        public static string QuestionSave {
            get {
                return ResourceManager.GetString("QuestionSave", resourceCulture);
            }
        }
        
        public static string QuestionSheetThickness {
            get {
                return ResourceManager.GetString("QuestionSheetThickness", resourceCulture);
            }
        }
        
        public static string Radius {
            get {
                return ResourceManager.GetString("Radius", resourceCulture);
            }
        }
        
        public static string Redo {
            get {
                return ResourceManager.GetString("Redo", resourceCulture);
            }
        }
        
        public static string RepairTitle {
            get {
                return ResourceManager.GetString("RepairTitle", resourceCulture);
            }
        }
        
        public static string ResetParameters {
            get {
                return ResourceManager.GetString("ResetParameters", resourceCulture);
            }
        }
        
        public static string ResetUserSettings {
            get {
                return ResourceManager.GetString("ResetUserSettings", resourceCulture);
            }
        }
        
        public static string ReturnToCAD {
            get {
                return ResourceManager.GetString("ReturnToCAD", resourceCulture);
            }
        }
        
        public static string ReturnToDesignView {
            get {
                return ResourceManager.GetString("ReturnToDesignView", resourceCulture);
            }
        }
        
        public static string ReturnToQuotation {
            get {
                return ResourceManager.GetString("ReturnToQuotation", resourceCulture);
            }
        }
        
        public static string RIGHT {
            get {
                return ResourceManager.GetString("RIGHT", resourceCulture);
            }
        }
        
        public static string RotateLeft {
            get {
                return ResourceManager.GetString("RotateLeft", resourceCulture);
            }
        }
        
        public static string RotateRight {
            get {
                return ResourceManager.GetString("RotateRight", resourceCulture);
            }
        }
        
        public static string RotateToolTip {
            get {
                return ResourceManager.GetString("RotateToolTip", resourceCulture);
            }
        }
        
        public static string Save {
            get {
                return ResourceManager.GetString("Save", resourceCulture);
            }
        }
        
        public static string SaveAs {
            get {
                return ResourceManager.GetString("SaveAs", resourceCulture);
            }
        }
        
        public static string Settings {
            get {
                return ResourceManager.GetString("Settings", resourceCulture);
            }
        }
        
        public static string SheetMetal {
            get {
                return ResourceManager.GetString("SheetMetal", resourceCulture);
            }
        }
        
        public static string Sides {
            get {
                return ResourceManager.GetString("Sides", resourceCulture);
            }
        }
        
        public static string SlotAngle {
            get {
                return ResourceManager.GetString("SlotAngle", resourceCulture);
            }
        }
        
        public static string SlotRadius {
            get {
                return ResourceManager.GetString("SlotRadius", resourceCulture);
            }
        }

        public static string SMFolding {
            get {
                return ResourceManager.GetString("SMFolding", resourceCulture);
            }
        }
        
        public static string SmoothCorner {
            get {
                return ResourceManager.GetString("SmoothCorner", resourceCulture);
            }
        }
        
        public static string SMPgUpDownReference {
            get {
                return ResourceManager.GetString("SMPgUpDownReference", resourceCulture);
            }
        }
        
        public static string SplitFold_MinEdgeValue {
            get {
                return ResourceManager.GetString("SplitFold_MinEdgeValue", resourceCulture);
            }
        }
        
        public static string SplitFold_NbPartsValue {
            get {
                return ResourceManager.GetString("SplitFold_NbPartsValue", resourceCulture);
            }
        }
        
        public static string SplitFold_RadiusValue {
            get {
                return ResourceManager.GetString("SplitFold_RadiusValue", resourceCulture);
            }
        }
        
        public static string SplitFold_Split {
            get {
                return ResourceManager.GetString("SplitFold_Split", resourceCulture);
            }
        }
        
        public static string SplitFold_Title {
            get {
                return ResourceManager.GetString("SplitFold_Title", resourceCulture);
            }
        }
        
        public static string SplitFold_VeValue {
            get {
                return ResourceManager.GetString("SplitFold_VeValue", resourceCulture);
            }
        }
        
        public static string SplitUpBtn {
            get {
                return ResourceManager.GetString("SplitUpBtn", resourceCulture);
            }
        }
        
        public static string SplitUpToFoldParts {
            get {
                return ResourceManager.GetString("SplitUpToFoldParts", resourceCulture);
            }
        }
        
        public static string SplitUpToFolds {
            get {
                return ResourceManager.GetString("SplitUpToFolds", resourceCulture);
            }
        }
        
        public static string SplitUpToObjects {
            get {
                return ResourceManager.GetString("SplitUpToObjects", resourceCulture);
            }
        }
        
        public static string SplitUpToolTip {
            get {
                return ResourceManager.GetString("SplitUpToolTip", resourceCulture);
            }
        }
        
        public static string SplitUpToParts {
            get {
                return ResourceManager.GetString("SplitUpToParts", resourceCulture);
            }
        }
        
        public static string SplitUpToSurfaces {
            get {
                return ResourceManager.GetString("SplitUpToSurfaces", resourceCulture);
            }
        }
        
        public static string StainlessSteel {
            get {
                return ResourceManager.GetString("StainlessSteel", resourceCulture);
            }
        }
        
        public static string StartBox {
            get {
                return ResourceManager.GetString("StartBox", resourceCulture);
            }
        }
        
        public static string StartProfile {
            get {
                return ResourceManager.GetString("StartProfile", resourceCulture);
            }
        }
        
        public static string Status {
            get {
                return ResourceManager.GetString("Status", resourceCulture);
            }
        }
        
        public static string Steel {
            get {
                return ResourceManager.GetString("Steel", resourceCulture);
            }
        }
        
        public static string SymetryX {
            get {
                return ResourceManager.GetString("SymetryX", resourceCulture);
            }
        }
        
        public static string SymetryY {
            get {
                return ResourceManager.GetString("SymetryY", resourceCulture);
            }
        }
        
        public static string TBCotaAExt {
            get {
                return ResourceManager.GetString("TBCotaAExt", resourceCulture);
            }
        }
        
        public static string TBCotaAInt {
            get {
                return ResourceManager.GetString("TBCotaAInt", resourceCulture);
            }
        }
        
        public static string TBCotaARad {
            get {
                return ResourceManager.GetString("TBCotaARad", resourceCulture);
            }
        }
        
        public static string TBCotaCustom {
            get {
                return ResourceManager.GetString("TBCotaCustom", resourceCulture);
            }
        }
        
        public static string TBCotaXYExt {
            get {
                return ResourceManager.GetString("TBCotaXYExt", resourceCulture);
            }
        }
        
        public static string TBCotaXYInt {
            get {
                return ResourceManager.GetString("TBCotaXYInt", resourceCulture);
            }
        }
        
        public static string TeamViewer {
            get {
                return ResourceManager.GetString("TeamViewer", resourceCulture);
            }
        }
        
        public static string ToolTip_PartsDetection {
            get {
                return ResourceManager.GetString("ToolTip_PartsDetection", resourceCulture);
            }
        }
        
        public static string ToolTip_TreeView {
            get {
                return ResourceManager.GetString("ToolTip_TreeView", resourceCulture);
            }
        }
        
        public static string TOP {
            get {
                return ResourceManager.GetString("TOP", resourceCulture);
            }
        }
        
        public static string Trim {
            get {
                return ResourceManager.GetString("Trim", resourceCulture);
            }
        }
        
        public static string TrimAllObjectsCheckBox {
            get {
                return ResourceManager.GetString("TrimAllObjectsCheckBox", resourceCulture);
            }
        }
        
        public static string TrimFlipPlaneButton {
            get {
                return ResourceManager.GetString("TrimFlipPlaneButton", resourceCulture);
            }
        }
        
        public static string TrimPlaneModeCheckBox {
            get {
                return ResourceManager.GetString("TrimPlaneModeCheckBox", resourceCulture);
            }
        }
        
        public static string TypeInformations_RightClick {
            get {
                return ResourceManager.GetString("TypeInformations_RightClick", resourceCulture);
            }
        }
        
        public static string UCProfile_PatternMode {
            get {
                return ResourceManager.GetString("UCProfile_PatternMode", resourceCulture);
            }
        }
        
        public static string UCProfile_RectangleLength {
            get {
                return ResourceManager.GetString("UCProfile_RectangleLength", resourceCulture);
            }
        }
        
        public static string UCProfile_RectangleOrig {
            get {
                return ResourceManager.GetString("UCProfile_RectangleOrig", resourceCulture);
            }
        }
        
        public static string UCProfile_RectanglePattern {
            get {
                return ResourceManager.GetString("UCProfile_RectanglePattern", resourceCulture);
            }
        }
        
        public static string UCProfile_StandardPattern {
            get {
                return ResourceManager.GetString("UCProfile_StandardPattern", resourceCulture);
            }
        }
        
        public static string Undo {
            get {
                return ResourceManager.GetString("Undo", resourceCulture);
            }
        }
        
        public static string Unfold {
            get {
                return ResourceManager.GetString("Unfold", resourceCulture);
            }
        }
        
        public static string UnFoldingInfoRadius {
            get {
                return ResourceManager.GetString("UnFoldingInfoRadius", resourceCulture);
            }
        }
        
        public static string UnFoldingInfoVe {
            get {
                return ResourceManager.GetString("UnFoldingInfoVe", resourceCulture);
            }
        }
        
        public static string UnfoldTab {
            get {
                return ResourceManager.GetString("UnfoldTab", resourceCulture);
            }
        }
        
        public static string UnknownSheetThickness01 {
            get {
                return ResourceManager.GetString("UnknownSheetThickness01", resourceCulture);
            }
        }
        
        public static string UnknownSheetThickness02 {
            get {
                return ResourceManager.GetString("UnknownSheetThickness02", resourceCulture);
            }
        }
        
        public static string UseAutoRepair {
            get {
                return ResourceManager.GetString("UseAutoRepair", resourceCulture);
            }
        }
        
        public static string UseBatch {
            get {
                return ResourceManager.GetString("UseBatch", resourceCulture);
            }
        }
        
        public static string UserInfoChamferMode0 {
            get {
                return ResourceManager.GetString("UserInfoChamferMode0", resourceCulture);
            }
        }
        
        public static string UserInfoDeleteMode0 {
            get {
                return ResourceManager.GetString("UserInfoDeleteMode0", resourceCulture);
            }
        }
        
        public static string UserInfoDragAndDrop {
            get {
                return ResourceManager.GetString("UserInfoDragAndDrop", resourceCulture);
            }
        }
        
        public static string UserInfoErrorCreateDirectory {
            get {
                return ResourceManager.GetString("UserInfoErrorCreateDirectory", resourceCulture);
            }
        }
        
        public static string UserInfoExplodeListOfSurfacesToObjects {
            get {
                return ResourceManager.GetString("UserInfoExplodeListOfSurfacesToObjects", resourceCulture);
            }
        }
        
        public static string UserInfoHoleFaceSelection0 {
            get {
                return ResourceManager.GetString("UserInfoHoleFaceSelection0", resourceCulture);
            }
        }
        
        public static string UserInfoImport0 {
            get {
                return ResourceManager.GetString("UserInfoImport0", resourceCulture);
            }
        }
        
        public static string UserInfoImport1 {
            get {
                return ResourceManager.GetString("UserInfoImport1", resourceCulture);
            }
        }
        
        public static string UserInfoLayerBadCharacter {
            get {
                return ResourceManager.GetString("UserInfoLayerBadCharacter", resourceCulture);
            }
        }
        
        public static string UserInfoMeasureMode0 {
            get {
                return ResourceManager.GetString("UserInfoMeasureMode0", resourceCulture);
            }
        }
        
        public static string UserInfoNotchMode0 {
            get {
                return ResourceManager.GetString("UserInfoNotchMode0", resourceCulture);
            }
        }
        
        public static string UserInfoObjectSelection0 {
            get {
                return ResourceManager.GetString("UserInfoObjectSelection0", resourceCulture);
            }
        }
        
        public static string UserInfoObjectSelection10 {
            get {
                return ResourceManager.GetString("UserInfoObjectSelection10", resourceCulture);
            }
        }
        
        public static string UserInfoObjectSelection11 {
            get {
                return ResourceManager.GetString("UserInfoObjectSelection11", resourceCulture);
            }
        }
        
        public static string UserInfoObjectSelection12 {
            get {
                return ResourceManager.GetString("UserInfoObjectSelection12", resourceCulture);
            }
        }
        
        public static string UserInfoObjectSelectionMeasure1 {
            get {
                return ResourceManager.GetString("UserInfoObjectSelectionMeasure1", resourceCulture);
            }
        }
        
        public static string UserInfoObjectSelectionMeasure2 {
            get {
                return ResourceManager.GetString("UserInfoObjectSelectionMeasure2", resourceCulture);
            }
        }
        
        public static string UserInfoObjectSelectionMeasureAngle {
            get {
                return ResourceManager.GetString("UserInfoObjectSelectionMeasureAngle", resourceCulture);
            }
        }
        
        public static string UserInfoObjectSelectionMeasureAngle1 {
            get {
                return ResourceManager.GetString("UserInfoObjectSelectionMeasureAngle1", resourceCulture);
            }
        }
        
        public static string UserInfoObjectSelectionMeasureDistance {
            get {
                return ResourceManager.GetString("UserInfoObjectSelectionMeasureDistance", resourceCulture);
            }
        }
        
        public static string UserInfoOneSide01 {
            get {
                return ResourceManager.GetString("UserInfoOneSide01", resourceCulture);
            }
        }
        
        public static string UserInfoOneSide02 {
            get {
                return ResourceManager.GetString("UserInfoOneSide02", resourceCulture);
            }
        }
        
        public static string UserInfoOneSide03 {
            get {
                return ResourceManager.GetString("UserInfoOneSide03", resourceCulture);
            }
        }
        
        public static string UserInfoOneSide04 {
            get {
                return ResourceManager.GetString("UserInfoOneSide04", resourceCulture);
            }
        }
        
        public static string UserInfoProfil0 {
            get {
                return ResourceManager.GetString("UserInfoProfil0", resourceCulture);
            }
        }
        
        public static string UserInfoProfil10 {
            get {
                return ResourceManager.GetString("UserInfoProfil10", resourceCulture);
            }
        }
        
        public static string UserInfoProfil11 {
            get {
                return ResourceManager.GetString("UserInfoProfil11", resourceCulture);
            }
        }
        
        public static string UserInfoProfil12 {
            get {
                return ResourceManager.GetString("UserInfoProfil12", resourceCulture);
            }
        }
        
        public static string UserInfoProtectiveFilm {
            get {
                return ResourceManager.GetString("UserInfoProtectiveFilm", resourceCulture);
            }
        }
        
        public static string UserInfoPullMode0 {
            get {
                return ResourceManager.GetString("UserInfoPullMode0", resourceCulture);
            }
        }
        
        public static string UserInfoPullMode1 {
            get {
                return ResourceManager.GetString("UserInfoPullMode1", resourceCulture);
            }
        }
        
        public static string UserInfoPullMode2 {
            get {
                return ResourceManager.GetString("UserInfoPullMode2", resourceCulture);
            }
        }
        
        public static string UserInfoSmoothCorner {
            get {
                return ResourceManager.GetString("UserInfoSmoothCorner", resourceCulture);
            }
        }
        
        public static string UserInfoTrim10 {
            get {
                return ResourceManager.GetString("UserInfoTrim10", resourceCulture);
            }
        }
        
        public static string UserInfoTrim11 {
            get {
                return ResourceManager.GetString("UserInfoTrim11", resourceCulture);
            }
        }
        
        public static string UserInfoTrim21 {
            get {
                return ResourceManager.GetString("UserInfoTrim21", resourceCulture);
            }
        }
        
        public static string UserInfoTrim22 {
            get {
                return ResourceManager.GetString("UserInfoTrim22", resourceCulture);
            }
        }
        
        public static string UserInfoUnableToDeleteFile {
            get {
                return ResourceManager.GetString("UserInfoUnableToDeleteFile", resourceCulture);
            }
        }
        
        public static string UseSuggestedRadius0 {
            get {
                return ResourceManager.GetString("UseSuggestedRadius0", resourceCulture);
            }
        }
        
        public static string UseSuggestedRadius1 {
            get {
                return ResourceManager.GetString("UseSuggestedRadius1", resourceCulture);
            }
        }
        
        public static string UseSuggestedRadius1A {
            get {
                return ResourceManager.GetString("UseSuggestedRadius1A", resourceCulture);
            }
        }
        
        public static string UseSuggestedRadius2 {
            get {
                return ResourceManager.GetString("UseSuggestedRadius2", resourceCulture);
            }
        }
        
        public static string UseSuggestedRadius2A {
            get {
                return ResourceManager.GetString("UseSuggestedRadius2A", resourceCulture);
            }
        }
        
        public static string W3DExport_ModelingType {
            get {
                return ResourceManager.GetString("W3DExport_ModelingType", resourceCulture);
            }
        }
        
        public static string W3DExport_Solid {
            get {
                return ResourceManager.GetString("W3DExport_Solid", resourceCulture);
            }
        }
        
        public static string W3DExport_Surfaces {
            get {
                return ResourceManager.GetString("W3DExport_Surfaces", resourceCulture);
            }
        }
        
        public static string Warning {
            get {
                return ResourceManager.GetString("Warning", resourceCulture);
            }
        }
        
        public static string WarningBordMini {
            get {
                return ResourceManager.GetString("WarningBordMini", resourceCulture);
            }
        }
        
        public static string WarningHoleInVeContactArea {
            get {
                return ResourceManager.GetString("WarningHoleInVeContactArea", resourceCulture);
            }
        }
        
        public static string WarningHoleNotCutInVeContactArea {
            get {
                return ResourceManager.GetString("WarningHoleNotCutInVeContactArea", resourceCulture);
            }
        }
        
        public static string WarningTryToModifySheetThicknessInPartWithFold {
            get {
                return ResourceManager.GetString("WarningTryToModifySheetThicknessInPartWithFold", resourceCulture);
            }
        }
        
        public static string WCheckOutputFileNames_TooLongOutputFileNames {
            get {
                return ResourceManager.GetString("WCheckOutputFileNames_TooLongOutputFileNames", resourceCulture);
            }
        }
        
        public static string WeditPartName_HelpAssembly {
            get {
                return ResourceManager.GetString("WeditPartName_HelpAssembly", resourceCulture);
            }
        }
        
        public static string WeditPartName_InvalidMaskFormat {
            get {
                return ResourceManager.GetString("WeditPartName_InvalidMaskFormat", resourceCulture);
            }
        }
        
        public static string WeditPartName_Mask {
            get {
                return ResourceManager.GetString("WeditPartName_Mask", resourceCulture);
            }
        }
        
        public static string WeditPartName_Process {
            get {
                return ResourceManager.GetString("WeditPartName_Process", resourceCulture);
            }
        }
        
        public static string WeditPartName_RenameAssembly {
            get {
                return ResourceManager.GetString("WeditPartName_RenameAssembly", resourceCulture);
            }
        }
        
        public static string WeditPartName_Replace {
            get {
                return ResourceManager.GetString("WeditPartName_Replace", resourceCulture);
            }
        }
        
        public static string WeditPartName_ReplaceCharacters {
            get {
                return ResourceManager.GetString("WeditPartName_ReplaceCharacters", resourceCulture);
            }
        }
        
        public static string WeditPartName_Result {
            get {
                return ResourceManager.GetString("WeditPartName_Result", resourceCulture);
            }
        }
        
        public static string WEditPartName_Title {
            get {
                return ResourceManager.GetString("WEditPartName_Title", resourceCulture);
            }
        }
        
        public static string WeditPartName_With {
            get {
                return ResourceManager.GetString("WeditPartName_With", resourceCulture);
            }
        }
        
        public static string Welding_ChainElement {
            get {
                return ResourceManager.GetString("Welding_ChainElement", resourceCulture);
            }
        }
        
        public static string Welding_Creation {
            get {
                return ResourceManager.GetString("Welding_Creation", resourceCulture);
            }
        }
        
        public static string Welding_Deletion {
            get {
                return ResourceManager.GetString("Welding_Deletion", resourceCulture);
            }
        }
        
        public static string Welding_FullChain {
            get {
                return ResourceManager.GetString("Welding_FullChain", resourceCulture);
            }
        }

        public static string Welding_Infos {
            get {
                return ResourceManager.GetString("Welding_Infos", resourceCulture);
            }
        }
        
        public static string Welding_Length {
            get {
                return ResourceManager.GetString("Welding_Length", resourceCulture);
            }
        }
        
        public static string Welding_Manual {
            get {
                return ResourceManager.GetString("Welding_Manual", resourceCulture);
            }
        }
        
        public static string Welding_Quotation {
            get {
                return ResourceManager.GetString("Welding_Quotation", resourceCulture);
            }
        }

        public static string Welding_SemiAuto {
            get {
                return ResourceManager.GetString("Welding_SemiAuto", resourceCulture);
            }
        }
        
        public static string Welding_Spacing {
            get {
                return ResourceManager.GetString("Welding_Spacing", resourceCulture);
            }
        }
        
        public static string Welding_Thickness {
            get {
                return ResourceManager.GetString("Welding_Thickness", resourceCulture);
            }
        }

        public static string Welding_UserInfos1 {
            get {
                return ResourceManager.GetString("Welding_UserInfos1", resourceCulture);
            }
        }
        
        public static string WExport_3DExport {
            get {
                return ResourceManager.GetString("WExport_3DExport", resourceCulture);
            }
        }
        
        public static string WExport_3DExportWriteQuantityInFileName {
            get {
                return ResourceManager.GetString("WExport_3DExportWriteQuantityInFileName", resourceCulture);
            }
        }
        
        public static string WExport_CSVExportOptions {
            get {
                return ResourceManager.GetString("WExport_CSVExportOptions", resourceCulture);
            }
        }
        
        public static string WExport_GlossaryExport {
            get {
                return ResourceManager.GetString("WExport_GlossaryExport", resourceCulture);
            }
        }
        
        public static string WExport_PartsToStepFiles {
            get {
                return ResourceManager.GetString("WExport_PartsToStepFiles", resourceCulture);
            }
        }
        
        public static string WExport_SemiColon {
            get {
                return ResourceManager.GetString("WExport_SemiColon", resourceCulture);
            }
        }
        
        public static string WExport_Tabulation {
            get {
                return ResourceManager.GetString("WExport_Tabulation", resourceCulture);
            }
        }

        public static string Width {
            get {
                return ResourceManager.GetString("Width", resourceCulture);
            }
        }
        
        public static string WOptions_3DConversion {
            get {
                return ResourceManager.GetString("WOptions_3DConversion", resourceCulture);
            }
        }
        
        public static string WOptions_3DFileDirectory {
            get {
                return ResourceManager.GetString("WOptions_3DFileDirectory", resourceCulture);
            }
        }
        
        public static string WOptions_4viewsDocument {
            get {
                return ResourceManager.GetString("WOptions_4viewsDocument", resourceCulture);
            }
        }
        
        public static string WOptions_AddDetectedPartsToLogFile {
            get {
                return ResourceManager.GetString("WOptions_AddDetectedPartsToLogFile", resourceCulture);
            }
        }
        
        public static string WOptions_AddNotUnfoldedPartsToLogFile {
            get {
                return ResourceManager.GetString("WOptions_AddNotUnfoldedPartsToLogFile", resourceCulture);
            }
        }
        
        public static string WOptions_ArticialIntelligence {
            get {
                return ResourceManager.GetString("WOptions_ArticialIntelligence", resourceCulture);
            }
        }
        
        public static string Woptions_BiggestSurface {
            get {
                return ResourceManager.GetString("Woptions_BiggestSurface", resourceCulture);
            }
        }
        
        public static string WOptions_CB_DXF_UsePartName {
            get {
                return ResourceManager.GetString("WOptions_CB_DXF_UsePartName", resourceCulture);
            }
        }
        
        public static string WOptions_CB_DXF_UseSTEPName {
            get {
                return ResourceManager.GetString("WOptions_CB_DXF_UseSTEPName", resourceCulture);
            }
        }
        
        public static string WOptions_CBNoSubDirectories {
            get {
                return ResourceManager.GetString("WOptions_CBNoSubDirectories", resourceCulture);
            }
        }
        
        public static string WOptions_ChangeDirectory {
            get {
                return ResourceManager.GetString("WOptions_ChangeDirectory", resourceCulture);
            }
        }
        
        public static string WOptions_Contains {
            get {
                return ResourceManager.GetString("WOptions_Contains", resourceCulture);
            }
        }
        
        public static string WOptions_CreateQLUAtLoadingOfBigFiles {
            get {
                return ResourceManager.GetString("WOptions_CreateQLUAtLoadingOfBigFiles", resourceCulture);
            }
        }
        
        public static string WOptions_CreateSubDirectories {
            get {
                return ResourceManager.GetString("WOptions_CreateSubDirectories", resourceCulture);
            }
        }
        
        public static string WOptions_CreateSubDirectoriesAF {
            get {
                return ResourceManager.GetString("WOptions_CreateSubDirectoriesAF", resourceCulture);
            }
        }
        
        public static string WOptions_CurrentView {
            get {
                return ResourceManager.GetString("WOptions_CurrentView", resourceCulture);
            }
        }
        
        public static string WOptions_CustomDirectory {
            get {
                return ResourceManager.GetString("WOptions_CustomDirectory", resourceCulture);
            }
        }
        
        public static string WOptions_DisplayWarningMessageHolesInVeContactArea {
            get {
                return ResourceManager.GetString("WOptions_DisplayWarningMessageHolesInVeContactArea", resourceCulture);
            }
        }
        
        public static string WOptions_DXFFileNameAssemblyParts {
            get {
                return ResourceManager.GetString("WOptions_DXFFileNameAssemblyParts", resourceCulture);
            }
        }
        
        public static string WOptions_DXFFileNameOnlyOnePart {
            get {
                return ResourceManager.GetString("WOptions_DXFFileNameOnlyOnePart", resourceCulture);
            }
        }
        
        public static string WOptions_DXFFileNameSeparator {
            get {
                return ResourceManager.GetString("WOptions_DXFFileNameSeparator", resourceCulture);
            }
        }
        
        public static string WOptions_EditDatabaseConfiguration {
            get {
                return ResourceManager.GetString("WOptions_EditDatabaseConfiguration", resourceCulture);
            }
        }
        
        public static string WOptions_File_DrawBoundingRectangle {
            get {
                return ResourceManager.GetString("WOptions_File_DrawBoundingRectangle", resourceCulture);
            }
        }
        
        public static string WOptions_File_DrawBuildingLines {
            get {
                return ResourceManager.GetString("WOptions_File_DrawBuildingLines", resourceCulture);
            }
        }
        
        public static string WOptions_File_DrawCartouche {
            get {
                return ResourceManager.GetString("WOptions_File_DrawCartouche", resourceCulture);
            }
        }
        
        public static string WOptions_File_DrawCirclesAndArcsInfos {
            get {
                return ResourceManager.GetString("WOptions_File_DrawCirclesAndArcsInfos", resourceCulture);
            }
        }
        
        public static string WOptions_File_DrawDimensions {
            get {
                return ResourceManager.GetString("WOptions_File_DrawDimensions", resourceCulture);
            }
        }
        
        public static string WOptions_File_DrawFoldingLines {
            get {
                return ResourceManager.GetString("WOptions_File_DrawFoldingLines", resourceCulture);
            }
        }
        
        public static string WOptions_File_DrawVeContactLines {
            get {
                return ResourceManager.GetString("WOptions_File_DrawVeContactLines", resourceCulture);
            }
        }
        
        public static string WOptions_FilesSettingsForDetection {
            get {
                return ResourceManager.GetString("WOptions_FilesSettingsForDetection", resourceCulture);
            }
        }
        
        public static string WOptions_General {
            get {
                return ResourceManager.GetString("WOptions_General", resourceCulture);
            }
        }
        
        public static string WOptions_General_CheckStepFileUnits {
            get {
                return ResourceManager.GetString("WOptions_General_CheckStepFileUnits", resourceCulture);
            }
        }
        
        public static string WOptions_General_Import3DFiles {
            get {
                return ResourceManager.GetString("WOptions_General_Import3DFiles", resourceCulture);
            }
        }
        
        public static string WOptions_General_MouseWheel {
            get {
                return ResourceManager.GetString("WOptions_General_MouseWheel", resourceCulture);
            }
        }
        
        public static string WOptions_General_MouseWheel_Invert {
            get {
                return ResourceManager.GetString("WOptions_General_MouseWheel_Invert", resourceCulture);
            }
        }
        
        public static string WOptions_General_OpenFileDialog {
            get {
                return ResourceManager.GetString("WOptions_General_OpenFileDialog", resourceCulture);
            }
        }
        
        public static string WOptions_General_RepairHoles {
            get {
                return ResourceManager.GetString("WOptions_General_RepairHoles", resourceCulture);
            }
        }
        
        public static string WOptions_GeneratedFile {
            get {
                return ResourceManager.GetString("WOptions_GeneratedFile", resourceCulture);
            }
        }
        
        public static string WOptions_HoleInFold_CrackSheetThicknessMax {
            get {
                return ResourceManager.GetString("WOptions_HoleInFold_CrackSheetThicknessMax", resourceCulture);
            }
        }
        
        public static string WOptions_HoleInFold_DoNothing {
            get {
                return ResourceManager.GetString("WOptions_HoleInFold_DoNothing", resourceCulture);
            }
        }
        
        public static string WOptions_HoleInFold_DrawCrack {
            get {
                return ResourceManager.GetString("WOptions_HoleInFold_DrawCrack", resourceCulture);
            }
        }
        
        public static string WOptions_HoleInFold_Marking {
            get {
                return ResourceManager.GetString("WOptions_HoleInFold_Marking", resourceCulture);
            }
        }
        
        public static string WOptions_HoleInFold_RemoveHole {
            get {
                return ResourceManager.GetString("WOptions_HoleInFold_RemoveHole", resourceCulture);
            }
        }
        
        public static string WOptions_HoleInFold_ScalingHole {
            get {
                return ResourceManager.GetString("WOptions_HoleInFold_ScalingHole", resourceCulture);
            }
        }
        
        public static string WOptions_HoleInFold_SmallerHole {
            get {
                return ResourceManager.GetString("WOptions_HoleInFold_SmallerHole", resourceCulture);
            }
        }
        
        public static string WOptions_HoleInFoldProcessing {
            get {
                return ResourceManager.GetString("WOptions_HoleInFoldProcessing", resourceCulture);
            }
        }
        
        public static string WOptions_KeyWordsDetection {
            get {
                return ResourceManager.GetString("WOptions_KeyWordsDetection", resourceCulture);
            }
        }
        
        public static string WOptions_LayOutTypeFourViews {
            get {
                return ResourceManager.GetString("WOptions_LayOutTypeFourViews", resourceCulture);
            }
        }
        
        public static string WOptions_LayOutTypeUnfoldingOnly {
            get {
                return ResourceManager.GetString("WOptions_LayOutTypeUnfoldingOnly", resourceCulture);
            }
        }
        
        public static string WOptions_LogFile {
            get {
                return ResourceManager.GetString("WOptions_LogFile", resourceCulture);
            }
        }
        
        public static string WOptions_OutputDirectory {
            get {
                return ResourceManager.GetString("WOptions_OutputDirectory", resourceCulture);
            }
        }
        
        public static string WOptions_OutputFileName {
            get {
                return ResourceManager.GetString("WOptions_OutputFileName", resourceCulture);
            }
        }
        
        public static string WOptions_PartsDetection {
            get {
                return ResourceManager.GetString("WOptions_PartsDetection", resourceCulture);
            }
        }
        
        public static string WOptions_PerspectiveView {
            get {
                return ResourceManager.GetString("WOptions_PerspectiveView", resourceCulture);
            }
        }
        
        public static string WOptions_ProjectionType {
            get {
                return ResourceManager.GetString("WOptions_ProjectionType", resourceCulture);
            }
        }
        
        public static string WOptions_PutAutoProtectiveFilmSide {
            get {
                return ResourceManager.GetString("WOptions_PutAutoProtectiveFilmSide", resourceCulture);
            }
        }
        
        public static string WOptions_Quotation {
            get {
                return ResourceManager.GetString("WOptions_Quotation", resourceCulture);
            }
        }
        
        public static string WOptions_QuotationExporOthersProducts {
            get {
                return ResourceManager.GetString("WOptions_QuotationExporOthersProducts", resourceCulture);
            }
        }
        
        public static string WOptions_QuotationExportSheetMetal {
            get {
                return ResourceManager.GetString("WOptions_QuotationExportSheetMetal", resourceCulture);
            }
        }
        
        public static string WOptions_QuotationExportTube {
            get {
                return ResourceManager.GetString("WOptions_QuotationExportTube", resourceCulture);
            }
        }
        
        public static string WOptions_QuotationSettings {
            get {
                return ResourceManager.GetString("WOptions_QuotationSettings", resourceCulture);
            }
        }
        
        public static string WOptions_SmallestSurface {
            get {
                return ResourceManager.GetString("WOptions_SmallestSurface", resourceCulture);
            }
        }
        
        public static string WOptions_UnfoldFileHoleInFoldCrackSetOblongWidthToUnfoldedLength {
            get {
                return ResourceManager.GetString("WOptions_UnfoldFileHoleInFoldCrackSetOblongWidthToUnfoldedLength", resourceCulture);
            }
        }
        
        public static string WOptions_UnfoldView {
            get {
                return ResourceManager.GetString("WOptions_UnfoldView", resourceCulture);
            }
        }
        
        public static string WOptions_UseAdvancedSectionAnalysis {
            get {
                return ResourceManager.GetString("WOptions_UseAdvancedSectionAnalysis", resourceCulture);
            }
        }
        
        public static string WOptions_UseArtificialIntelligenceDetection {
            get {
                return ResourceManager.GetString("WOptions_UseArtificialIntelligenceDetection", resourceCulture);
            }
        }
        
        public static string WOptions_UseArtificialIntelligenceQuantity {
            get {
                return ResourceManager.GetString("WOptions_UseArtificialIntelligenceQuantity", resourceCulture);
            }
        }
        
        public static string WOptions_UseAutoQLUReading {
            get {
                return ResourceManager.GetString("WOptions_UseAutoQLUReading", resourceCulture);
            }
        }
        
        public static string WOptions_UseAutoSaveForDetection {
            get {
                return ResourceManager.GetString("WOptions_UseAutoSaveForDetection", resourceCulture);
            }
        }
        
        public static string WOptions_UseKeyWordsDetection {
            get {
                return ResourceManager.GetString("WOptions_UseKeyWordsDetection", resourceCulture);
            }
        }
        
        public static string WOptions_UsePartVolumeCheck {
            get {
                return ResourceManager.GetString("WOptions_UsePartVolumeCheck", resourceCulture);
            }
        }
        
        public static string WOptions_UseProtectiveFilm {
            get {
                return ResourceManager.GetString("WOptions_UseProtectiveFilm", resourceCulture);
            }
        }
        
        public static string WOptions_VolumeCheckAuthorizedTolerance {
            get {
                return ResourceManager.GetString("WOptions_VolumeCheckAuthorizedTolerance", resourceCulture);
            }
        }
        
        public static string WOptionsCheck {
            get {
                return ResourceManager.GetString("WOptionsCheck", resourceCulture);
            }
        }
        
        public static string WOS_BatchMinSize {
            get {
                return ResourceManager.GetString("WOS_BatchMinSize", resourceCulture);
            }
        }
        
        public static string WOS_BatchMinSize_ToolTip {
            get {
                return ResourceManager.GetString("WOS_BatchMinSize_ToolTip", resourceCulture);
            }
        }
        
        public static string WPartDetection_EqualLegAngle {
            get {
                return ResourceManager.GetString("WPartDetection_EqualLegAngle", resourceCulture);
            }
        }
        
        public static string WPartDetection_EqualTeeProfile {
            get {
                return ResourceManager.GetString("WPartDetection_EqualTeeProfile", resourceCulture);
            }
        }
        
        public static string WPartDetection_HEA {
            get {
                return ResourceManager.GetString("WPartDetection_HEA", resourceCulture);
            }
        }
        
        public static string WPartDetection_HEB {
            get {
                return ResourceManager.GetString("WPartDetection_HEB", resourceCulture);
            }
        }
        
        public static string WPartDetection_IPE {
            get {
                return ResourceManager.GetString("WPartDetection_IPE", resourceCulture);
            }
        }
        
        public static string WPartDetection_IPN {
            get {
                return ResourceManager.GetString("WPartDetection_IPN", resourceCulture);
            }
        }
        
        public static string WPartDetection_ProductDetection {
            get {
                return ResourceManager.GetString("WPartDetection_ProductDetection", resourceCulture);
            }
        }
        
        public static string WPartDetection_ProductInDatabase {
            get {
                return ResourceManager.GetString("WPartDetection_ProductInDatabase", resourceCulture);
            }
        }
        
        public static string WPartDetection_RectangularPipe {
            get {
                return ResourceManager.GetString("WPartDetection_RectangularPipe", resourceCulture);
            }
        }
        
        public static string WPartDetection_Round {
            get {
                return ResourceManager.GetString("WPartDetection_Round", resourceCulture);
            }
        }
        
        public static string WPartDetection_RoundPipe {
            get {
                return ResourceManager.GetString("WPartDetection_RoundPipe", resourceCulture);
            }
        }
        
        public static string WPartDetection_SquareBar {
            get {
                return ResourceManager.GetString("WPartDetection_SquareBar", resourceCulture);
            }
        }
        
        public static string WPartDetection_SquarePipe {
            get {
                return ResourceManager.GetString("WPartDetection_SquarePipe", resourceCulture);
            }
        }
        
        public static string WPartDetection_UAPBeam {
            get {
                return ResourceManager.GetString("WPartDetection_UAPBeam", resourceCulture);
            }
        }
        
        public static string WPartDetection_UnequalLegAngle {
            get {
                return ResourceManager.GetString("WPartDetection_UnequalLegAngle", resourceCulture);
            }
        }
        
        public static string WPartDetection_UPNBeam {
            get {
                return ResourceManager.GetString("WPartDetection_UPNBeam", resourceCulture);
            }
        }
        
        public static string WPrinting_Bitmap {
            get {
                return ResourceManager.GetString("WPrinting_Bitmap", resourceCulture);
            }
        }
        
        public static string WPrinting_CBDisplay3DBorder {
            get {
                return ResourceManager.GetString("WPrinting_CBDisplay3DBorder", resourceCulture);
            }
        }
        
        public static string WPrinting_CBDisplayTitle {
            get {
                return ResourceManager.GetString("WPrinting_CBDisplayTitle", resourceCulture);
            }
        }
        
        public static string WPrinting_FileExport {
            get {
                return ResourceManager.GetString("WPrinting_FileExport", resourceCulture);
            }
        }
        
        public static string WPrinting_GBContentDisplay {
            get {
                return ResourceManager.GetString("WPrinting_GBContentDisplay", resourceCulture);
            }
        }
        
        public static string WPrinting_GBPageSetup {
            get {
                return ResourceManager.GetString("WPrinting_GBPageSetup", resourceCulture);
            }
        }
        
        public static string WPrinting_GBSize {
            get {
                return ResourceManager.GetString("WPrinting_GBSize", resourceCulture);
            }
        }
        
        public static string WPrinting_GBTypeOfRendering {
            get {
                return ResourceManager.GetString("WPrinting_GBTypeOfRendering", resourceCulture);
            }
        }
        
        public static string Wprinting_Height {
            get {
                return ResourceManager.GetString("Wprinting_Height", resourceCulture);
            }
        }
        
        public static string WPrinting_MenuItem {
            get {
                return ResourceManager.GetString("WPrinting_MenuItem", resourceCulture);
            }
        }
        
        public static string WPrinting_PageSetup {
            get {
                return ResourceManager.GetString("WPrinting_PageSetup", resourceCulture);
            }
        }
        
        public static string WPrinting_Print {
            get {
                return ResourceManager.GetString("WPrinting_Print", resourceCulture);
            }
        }
        
        public static string WPrinting_ScreenCapture {
            get {
                return ResourceManager.GetString("WPrinting_ScreenCapture", resourceCulture);
            }
        }
        
        public static string WPrinting_Title {
            get {
                return ResourceManager.GetString("WPrinting_Title", resourceCulture);
            }
        }
        
        public static string WPrinting_Vectorized {
            get {
                return ResourceManager.GetString("WPrinting_Vectorized", resourceCulture);
            }
        }
        
        public static string WPrinting_Width {
            get {
                return ResourceManager.GetString("WPrinting_Width", resourceCulture);
            }
        }

        public static string Yes {
            get {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }
        
        public static string ZoomFitToolTip {
            get {
                return ResourceManager.GetString("ZoomFitToolTip", resourceCulture);
            }
        }
        
        public static string ZoomToolTip {
            get {
                return ResourceManager.GetString("ZoomToolTip", resourceCulture);
            }
        }
        
        public static string ZoomWindowToolTip {
            get {
                return ResourceManager.GetString("ZoomWindowToolTip", resourceCulture);
            }
        }
    }
}
