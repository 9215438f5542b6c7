/*
 * Builds the list of detected parts for the currently imported model and classifies 2D section
 * outlines into profile shapes. The constructor refreshes the material settings and loads the
 * product template entries. It can also read saved per-part settings from a .qlu file beside the
 * imported file. It then walks the ObjectSelection tree to make one PartDetectionTreeItem per base
 * name and copies state across from the instance held in ObjectSelection._PartDetection.
 * UpdateWelding adds welding rows from AIManager, and AddInfos turns a row into XML tag lines. The
 * Has...Shape methods test curve loops by comparing lengths and angles within
 * UserMode._dTolerance, and they share the static beam profile tables.
 */
using System;
using System.Collections.Generic;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot;
using UnfoldSettings;
using log4net;
using DraleRix;
using System.Linq;
using ZalnoBex;
using UnfoldFileFormat.AI;

namespace UnfoldFileFormat
{
    /// <summary>
    /// Each instance holds one row per distinct part base name, plus any welding rows, in
    /// _lPartDetectionRoot. The static members (_lModelEntries and the HEA/HEB tables) are shared
    /// by every instance and by the static shape tests.
    /// </summary>
    public class PartDetection
    {
        /// <summary>
        /// Set to true only as the constructor's last step, so it stays false while the row list is
        /// still being built.
        /// </summary>
        public bool _bEnable = false;
        /// <summary>
        /// Rows are matched by PartName, which holds the base name from StringProcess.GetBase, in
        /// GetItem, SetMaterialConfiguration and PutPreviousInformations.
        /// </summary>
        public List<PartDetectionTreeItem> _lPartDetectionRoot;
        private static readonly ILog log = LogManager.GetLogger(typeof(PartDetection));

        /// <summary>
        /// Together with _sMaterialToneNameSaved this holds the global material choice captured by
        /// SaveMaterialConfiguration; -1 and null mean nothing is saved, and
        /// RestoreMaterialConfiguration then does nothing.
        /// </summary>
        private int _iMaterialBaseSaved = -1;
        private string _sMaterialToneNameSaved = null;
        private BlockKeyedCollection _viewportBlocks = null;

        /// <summary>
        /// Rebuilt from scratch by every InitModelEntries call, so the latest constructed instance
        /// sets the list that all instances see.
        /// </summary>
        public static List<ProductTemplateEntry> _lModelEntries = null;

        /// <summary>
        /// Filled once, the first time the constructor finds _lHEAProfiles null, and read by the
        /// static GetBeamProfile lookup.
        /// </summary>
        public static List<BeamProfile> _lHEAProfiles = null, _lHEBProfiles = null;

        // Lower-case keywords (comma separated) that name each kind of standard part in a part name.
        public const string Screw = "screw,vis,schraube,vite";
        public const string Nut = "nut,ecrou,écrou,mutter,dado";
        public const string Washer = "washer,rondelle,scheibe,unterlegscheibe,rondella";
        public const string Beam = "beam,poutre,poutrelle,träger,trave";
        public const string Weld = "weld,soudure,schweissnaht,schweißnaht,saldatura";
        public const string Bolt = "bolt,boulon,bolzen,bullone";
        public const string Spring = "spring,ressort,feder,molla";

        /// <summary>
        /// The order of steps matters: the profile tables and model entries must exist before rows
        /// are built, and PutPreviousInformations runs last. While this constructor runs,
        /// ObjectSelection._PartDetection cannot yet be this object, so it still refers to whatever
        /// instance was stored there before, whose rows supply the carried-over state.
        /// </summary>
        public PartDetection(BlockKeyedCollection viewportBlocks, bool bUpdateMainComboboxes = true)
        {
            // Only the HEA list is tested because InitBeamProfiles always fills both lists
            // together.
            if (_lHEAProfiles == null)
            {
                InitBeamProfiles();
            }

            // Either way a material-settings-changed event is raised. With false, the event
            // carries a fresh empty MaterialEntry as the selection, and with true it carries
            // default event args.
            if (bUpdateMainComboboxes)
            {
                UnfoldSettings.MaterialSettingsEventArgs eventArgs = new UnfoldSettings.MaterialSettingsEventArgs();
                SettingsManager.On_PD_Main_MaterialSettingsChanged(eventArgs);
            }
            else
            {
                SettingsManager.On_PD_Main_MaterialSettingsChanged(new MaterialSettingsEventArgs() { selectedMaterialEntry = new MaterialEntry() });
            }

            _viewportBlocks = viewportBlocks;

            InitModelEntries();

            List<PartDetectionTreeItem> lSavedData = null;

            // Saved data is looked for only when automatic reading is enabled and the selection
            // root has a title, so lSavedData stays null otherwise, and the later steps use that
            // null to choose their counting and naming.
            if (SettingsManager.UseAutoQLUReading && ObjectSelection.Root.Title != null)
            {
                List<string> lFileNames = new List<string>();
                List<List<PartDetectionTreeItem>> lPartDection = new List<List<PartDetectionTreeItem>>();
                // The .qlu path is the import file name with its extension swapped, for example
                // frame.step becomes frame.qlu in the same folder.
                string sXMLFilename = StringProcess.ChangeFileNameExtension(ViewportManager._viewportImport3D_FileName.FullFileName, ".qlu");
                ExportManager.ReadQLU(sXMLFilename, out lFileNames, out lPartDection);
                // Only the first file entry of the .qlu is used. It must name the current import
                // file (compared case-insensitively), so a .qlu written for a different model is
                // ignored and lSavedData stays null.
                if (lFileNames.Count > 0 && lFileNames[0].ToLower() == ViewportManager._viewportImport3D_FileName.FullFileName.ToLower()
                    && lPartDection.Count > 0)
                {
                    lSavedData = lPartDection[0];
                    // Saved rows have their ComputeUnfold flags brought in line with the current
                    // quotation settings before they are reused as rows.
                    CheckQuotationConfig(ref lSavedData);
                }
            }

            _lPartDetectionRoot = new List<PartDetectionTreeItem>();
            // A file with fewer than two detected parts lets InitPartDetectionSub give its single
            // row the import file name as its alias.
            bool bOnlyOnePartInTheFile = ViewportFileName.GetNbPartDetected() < 2;
            InitPartDetectionSub(ObjectSelection.Root, ref _lPartDetectionRoot, lSavedData, bOnlyOnePartInTheFile);

            PutPreviousInformations(ref _lPartDetectionRoot);

            // Clearing the saved material means a RestoreMaterialConfiguration call before the
            // next SaveMaterialConfiguration leaves the settings untouched.
            _iMaterialBaseSaved = -1;
            _sMaterialToneNameSaved = null;

            _bEnable = true;
        }

        /// <summary>
        /// Existing rows whose model designation is "Welding" are replaced by one fresh row per
        /// welding type, and then ObjectSelection is notified. With bInit true nothing is removed
        /// first, so any existing welding rows stay beside the newly added ones.
        /// </summary>
        public void UpdateWelding(Model viewport, bool bInit = false)
        {
            List<PartDetectionTreeItem> lToRemove;

            // Delete Weldings
            if (!bInit)
            {
                // The rows to drop are collected first because removing from _lPartDetectionRoot
                // while enumerating it would throw an InvalidOperationException.
                lToRemove = new List<PartDetectionTreeItem>();
                foreach (PartDetectionTreeItem pdti in _lPartDetectionRoot)
                {
                    if (pdti.SelectedModel != null && pdti.SelectedModel.Designation == "Welding")
                    {
                        lToRemove.Add(pdti);
                    }
                }
                foreach (PartDetectionTreeItem pdti in lToRemove)
                {
                    _lPartDetectionRoot.Remove(pdti);
                }
            }

            // Add Weldings
            if (AIManager.Welding.Count > 0)
            {
                // Each welding type becomes a row whose only model entry is a "Welding" template
                // carrying the thickness as text. That entry is also preselected, so AddInfos
                // writes it as the row's template.
                List<WeldingType> lWeldingTypes = AIManager.GetWeldingTypes();
                foreach (WeldingType wt in lWeldingTypes)
                {
                    // double.ToString uses the current culture, so a thickness of 3.5 may be
                    // stored as "3,5" depending on the machine settings.
                    ProductTemplateEntry pte = new ProductTemplateEntry("Welding", wt._dWeldingThickness.ToString());
                    PartDetectionTreeItem pdti = new PartDetectionTreeItem(wt._sName);
                    pdti.ModelEntries = new List<ProductTemplateEntry> { pte };
                    pdti.SelectedModel = pte;
                    pdti.ProductLength = wt._dLength;
                    pdti.Quantity = wt._iNbStartWelding;
                    // The row's entity is looked up in the given viewport by the welding type's
                    // name, which is also used as the row's part name.
                    pdti.Entity = ViewportManager.GetWeldingBlockReference(viewport, wt._sName);
                    _lPartDetectionRoot.Add(pdti);
                }
            }

            // Listeners are told about the change even when no welding was removed or added.
            ObjectSelection.OnPartDetectionChanged();
        }


        /// <summary>
        /// Fills two ordered tables. GetBeamProfile returns the first entry within tolerance and
        /// searches HEA before HEB, so where entries of both tables are close, the earlier HEA
        /// entry wins.
        /// </summary>
        private void InitBeamProfiles()
        {
            _lHEAProfiles = new List<BeamProfile>();
            _lHEAProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEA, 96, 100, 5));
            _lHEAProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEA, 114, 120, 5));
            _lHEAProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEA, 133, 140, 5.5));
            _lHEAProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEA, 152, 160, 6));
            _lHEAProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEA, 171, 180, 6));
            _lHEAProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEA, 190, 200, 6.5));
            _lHEAProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEA, 210, 220, 7));
            _lHEAProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEA, 230, 240, 7.5));
            _lHEAProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEA, 250, 260, 7.5));
            _lHEAProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEA, 270, 280, 8));
            _lHEAProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEA, 290, 300, 8.5));
            _lHEAProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEA, 310, 300, 9));
            _lHEAProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEA, 330, 300, 9.5));
            _lHEAProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEA, 350, 300, 10));
            _lHEAProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEA, 390, 300, 11));
            _lHEAProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEA, 440, 300, 11.5));
            _lHEAProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEA, 490, 300, 12));
            _lHEAProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEA, 540, 300, 12.5));
            _lHEAProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEA, 590, 300, 13));
            _lHEAProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEA, 640, 300, 13.5));
            _lHEAProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEA, 690, 300, 14.5));
            _lHEAProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEA, 790, 300, 15));
            _lHEAProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEA, 890, 300, 16));
            _lHEAProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEA, 990, 300, 16.5));

            // The HEB table is only reached in GetBeamProfile when no HEA entry matched.
            _lHEBProfiles = new List<BeamProfile>();
            _lHEBProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEB, 100, 100, 6));
            _lHEBProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEB, 120, 120, 6.5));
            _lHEBProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEB, 140, 140, 7));
            _lHEBProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEB, 160, 160, 8));
            _lHEBProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEB, 180, 180, 8.5));
            _lHEBProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEB, 200, 200, 9));
            _lHEBProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEB, 220, 220, 9.5));
            _lHEBProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEB, 240, 240, 10));
            _lHEBProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEB, 260, 260, 10));
            _lHEBProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEB, 280, 280, 10.5));
            _lHEBProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEB, 300, 300, 11));
            _lHEBProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEB, 320, 300, 11.5));
            _lHEBProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEB, 340, 300, 12));
            _lHEBProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEB, 360, 300, 12.5));
            _lHEBProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEB, 400, 300, 13.5));
            _lHEBProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEB, 450, 300, 14));
            _lHEBProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEB, 500, 300, 14.5));
            _lHEBProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEB, 550, 300, 15));
            _lHEBProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEB, 600, 300, 15.5));
            _lHEBProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEB, 650, 300, 15.5));
            _lHEBProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEB, 700, 300, 17));
            _lHEBProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEB, 800, 300, 17.5));
            _lHEBProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEB, 900, 300, 18.5));
            _lHEBProfiles.Add(new BeamProfile(SECTION_ANALYSIS_RESULT.HEB, 1000, 300, 19));
        }

        private static BeamProfile GetBeamProfile(double dC, double dD, double dB)
        {
            double dTolerance = UserMode._dTolerance;
            if (_lHEAProfiles != null)
            {
                foreach (BeamProfile profile in _lHEAProfiles)
                {
                    if (Math.Abs(dC - profile._dMeasureC) < dTolerance)
                    {
                        return profile;
                    }
                }
            }
            if (_lHEBProfiles != null)
            {
                foreach (BeamProfile profile in _lHEBProfiles)
                {
                    if (Math.Abs(dC - profile._dMeasureC) < dTolerance)
                    {
                        return profile;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Sheet metal rows are aligned first and tube rows second. Each check only changes rows of
        /// its own template kind, so the order does not change the result.
        /// </summary>
        public void CheckQuotationConfig(ref List<PartDetectionTreeItem> lSavedData)
        {
            CheckQuotationSheetMetalConfig(ref lSavedData);
            CheckQuotationTubeConfig(ref lSavedData);
        }

        /// <summary>
        /// The target value here is always false. If any tube row already has ComputeUnfold false,
        /// the list is left untouched; otherwise every tube row is set to false. For example, three
        /// tube rows all true all become false, while one false and two true stay as they are.
        /// Every row is expected to have a SelectedModel.
        /// </summary>
        public void CheckQuotationTubeConfig(ref List<PartDetectionTreeItem> lSavedData)
        {
            bool bComputeUnfold = false;
            foreach (PartDetectionTreeItem pdti in lSavedData)
            {
                // A row counts as a tube when its template id equals the id of the round, square
                // or rectangular tube product.
                if (pdti.ComputeUnfold == bComputeUnfold 
                    && (pdti.SelectedModel.IdProductTemplate == DraleRix.GetInfos.GetIDProductTemplate(PRODUCT_NAME.TUBE_ROND)
                        || pdti.SelectedModel.IdProductTemplate == DraleRix.GetInfos.GetIDProductTemplate(PRODUCT_NAME.TUBE_CARRE)
                        || pdti.SelectedModel.IdProductTemplate == DraleRix.GetInfos.GetIDProductTemplate(PRODUCT_NAME.TUBE_RECTANGULAIRE)))
                {
                    return;
                }
            }
            foreach (PartDetectionTreeItem pdti in lSavedData)
            {
                if (pdti.SelectedModel.IdProductTemplate == DraleRix.GetInfos.GetIDProductTemplate(PRODUCT_NAME.TUBE_ROND)
                    || pdti.SelectedModel.IdProductTemplate == DraleRix.GetInfos.GetIDProductTemplate(PRODUCT_NAME.TUBE_CARRE)
                    || pdti.SelectedModel.IdProductTemplate == DraleRix.GetInfos.GetIDProductTemplate(PRODUCT_NAME.TUBE_RECTANGULAIRE))
                {
                    pdti.ComputeUnfold = bComputeUnfold;
                }
            }
        }

        /// <summary>
        /// Follows the same rule as the tube check, but the target comes from the sheet metal
        /// export setting and sheet metal rows are those with template id 1. That is the same id
        /// InitModelEntries gives its fallback sheet metal entry. If any sheet metal row already
        /// matches the setting, no row is changed.
        /// </summary>
        public void CheckQuotationSheetMetalConfig(ref List<PartDetectionTreeItem> lSavedData)
        {
            bool bComputeUnfold = SettingsManager.UseQuotationExportSheetMetalProduct;
            foreach (PartDetectionTreeItem pdti in lSavedData)
            {
                if (pdti.ComputeUnfold == bComputeUnfold && pdti.SelectedModel.IdProductTemplate == 1)
                {
                    return;
                }
            }
            foreach (PartDetectionTreeItem pdti in lSavedData)
            {
                if (pdti.SelectedModel.IdProductTemplate == 1)
                {
                    pdti.ComputeUnfold = bComputeUnfold;
                }
            }
        }

        /// <summary>
        /// The list is built from the "-" placeholder, the known templates (or a single sheet metal
        /// fallback with id 1), the unfold entries derived from those, and "Tapping". It is then
        /// sorted by Designation, so the final position of "-" depends on sort order rather than
        /// insertion order.
        /// </summary>
        public void InitModelEntries()
        {
            _lModelEntries = new List<ProductTemplateEntry>();
            _lModelEntries.Add(new ProductTemplateEntry("-", "-"));
            if (DraleRix.GetInfos.ProductTemplateEntries != null)
            {
                _lModelEntries.AddRange(DraleRix.GetInfos.ProductTemplateEntries);
            }
            else
            {
                ProductTemplateEntry pte = new ProductTemplateEntry(ZalnoBex.LocalizationResources.SheetMetal, "");
                pte.IdProductTemplate = 1;
                _lModelEntries.Add(pte);
            }
            // The list built so far is passed in, so the derived unfold entries are computed from
            // the placeholder and the templates before being appended.
            _lModelEntries.AddRange(PartDetectionUtilities.GetUnfoldProductTemplateEntries(_lModelEntries));
            _lModelEntries.Add(new ProductTemplateEntry("Tapping", "-"));
            _lModelEntries = _lModelEntries.OrderBy(x => x.Designation).ToList();
        }

        /// <summary>
        /// Returns the first row whose PartName equals sPartName, or null when there is no list or
        /// no match. When the list holds exactly one row, that row is returned whatever name is
        /// asked for.
        /// </summary>
        public PartDetectionTreeItem GetItem(string sPartName)
        {
            PartDetectionTreeItem pdti = null;
            if (_lPartDetectionRoot != null)
            {
                foreach (PartDetectionTreeItem p in _lPartDetectionRoot)
                {
                    // Temporary fix to avoid main part configuration pb
                    if (_lPartDetectionRoot.Count == 1 || p.PartName == sPartName)
                    {
                        pdti = p;
                        break;
                    }
                }
            }
            return pdti;
        }

        /// <summary>
        /// Copies user choices from the previous instance's rows onto the freshly built rows, and
        /// does nothing when either side is missing.
        /// </summary>
        private void PutPreviousInformations(ref List<PartDetectionTreeItem> lNewPDTI)
        {
            if (lNewPDTI != null && ObjectSelection._PartDetection != null && ObjectSelection._PartDetection._lPartDetectionRoot != null)
            {
                // In the three listed LUF modes, while a previous or next quotation file is
                // loading, only the material of the old first row is spread to every new row,
                // whatever its name.
                if ((SettingsManager._eLufMode == LufMode.FablayautMetallerie || SettingsManager._eLufMode == LufMode.FablayautPlieuse || SettingsManager._eLufMode == LufMode.EachPlaque)
                    && UserMode.IsLoadingQuotationPreviousOrNextFile && ObjectSelection._PartDetection._lPartDetectionRoot.Count > 0)
                {
                    PartDetectionTreeItem pdtiBase = ObjectSelection._PartDetection._lPartDetectionRoot[0];
                    foreach (PartDetectionTreeItem pdti in lNewPDTI)
                    {
                        pdti.MaterialEntries = pdtiBase.MaterialEntries;
                        pdti.SelectedMaterialType = pdtiBase.SelectedMaterialType;
                        pdti.SelectedMaterialToneIndex = pdtiBase.SelectedMaterialToneIndex;
                    }
                }
                else
                {
                    // Otherwise rows are matched by PartName, and unfold flag, selection, process
                    // state, quantity and material are carried over. The inner loop does not stop
                    // at a match, so if old names repeat, the last matching old row wins.
                    foreach (PartDetectionTreeItem pdtiNew in lNewPDTI)
                    {
                        foreach (PartDetectionTreeItem pdtiOld in ObjectSelection._PartDetection._lPartDetectionRoot)
                        {
                            if (pdtiNew.PartName == pdtiOld.PartName)
                            {
                                pdtiNew.ComputeUnfold = pdtiOld.ComputeUnfold;
                                pdtiNew.IsSelected = pdtiOld.IsSelected;
                                pdtiNew.ProcessState = pdtiOld.ProcessState;
                                pdtiNew.Quantity = pdtiOld.Quantity;
                                pdtiNew.MaterialEntries = pdtiOld.MaterialEntries;
                                pdtiNew.SelectedMaterialType = pdtiOld.SelectedMaterialType;
                                pdtiNew.SelectedMaterialToneIndex = pdtiOld.SelectedMaterialToneIndex;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first walk of the selection tree: nodes with children are only descended, and each
        /// leaf becomes or extends a row. A node with a null Title is skipped together with its
        /// whole subtree, and the walk stops adding once the list holds more than 2000 rows.
        /// </summary>
        private void InitPartDetectionSub(TreeItem item, ref List<PartDetectionTreeItem> lPDTItem, List<PartDetectionTreeItem> lSavedData, bool bOnlyOnePartInTheFile)
        {
            if (item != null && item.Title != null)
            {
                if (lPDTItem.Count > 2000)
                    return;
                if (item.Items != null && item.Items.Count > 0)
                {
                    foreach (TreeItem subItem in item.Items)
                    {
                        InitPartDetectionSub(subItem, ref lPDTItem, lSavedData, bOnlyOnePartInTheFile);
                    }
                }
                else
                {
                    // Leaves are grouped by base name, so several instances whose titles share a
                    // base produce one row rather than one row each.
                    string sBase = StringProcess.GetBase(item.Title);
                    // Leaves whose base name is a key in AIManager.lTapping get no row.
                    if (AIManager.lTapping.ContainsKey(sBase))
                        return;
                    var previousList = from x in lPDTItem
                                       where x.PartName == sBase
                                       select x;

                    // Only the first leaf with a given base name creates a row; later leaves go to
                    // the quantity branch below.
                    if (previousList.Count() == 0)
                    {
                        IEnumerable<PartDetectionTreeItem> weldingConfigs = null;
                        if (lSavedData != null && lSavedData.Count > 0)
                        {
                            weldingConfigs = from x in lSavedData where x.PartName == sBase select x;
                        }

                        PartDetectionTreeItem pd;
                        // A saved row with the same name is reused as the row itself. It keeps its
                        // saved settings but gets the current entity, parent node and process
                        // state.
                        if (weldingConfigs != null && weldingConfigs.Count() > 0)
                        {
                            pd = weldingConfigs.First();
                            pd.Entity = item.Entity;
                            pd.ParentItem = item;
                            pd.ProcessState = item.ProcessState;
                        }
                        else
                        {
                            pd = new PartDetectionTreeItem(sBase, item.Entity, item, false, 0);
                            if (lSavedData == null)
                            {
                                // The file name becomes the alias only for a fresh model without
                                // saved data, when the file holds a single part and
                                // DXFFileNameOnlyOnePart is 0.
                                if (bOnlyOnePartInTheFile && SettingsManager.DXFFileNameOnlyOnePart == 0)
                                {//List their is only one Add the case for the name when the part is Unfolded.
                                    pd.AliasName = ViewportManager._viewportImport3D_FileName.GetFilenameWithoutDirectoryAndExtension();
                                }
                            }
                        }

                        lPDTItem.Add(pd);
                    }
                    else
                    {
                        // Repeated leaves raise the quantity only when there is no saved data;
                        // with saved data, the quantity read from the .qlu stands.
                        if (lSavedData == null)
                        {
                            previousList.First().Quantity += 1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pushes the material of the first row with the block's base name into the global material
        /// settings. Rows without a selected material are passed over, and nothing changes if no
        /// row qualifies.
        /// </summary>
        public void SetMaterialConfiguration(string sBlockname)
        {
            string sBase = StringProcess.GetBase(sBlockname);
            foreach (PartDetectionTreeItem pdti in _lPartDetectionRoot)
            {
                if (sBase.Equals(pdti.PartName) && pdti.SelectedMaterialType != null)
                {
                    MaterialUtilities.UpdateMaterialSettings(pdti.SelectedMaterialType._iMaterialBase, pdti.SelectedMaterialType.MaterialTones[pdti.SelectedMaterialToneIndex]._sMaterialToneName);
                    break;
                }
            }
        }

        /// <summary>
        /// Captures the global material type and tone so that RestoreMaterialConfiguration can put
        /// them back after SetMaterialConfiguration has changed them for a given block.
        /// </summary>
        public void SaveMaterialConfiguration()
        {
            Settings settings = SettingsManager._settings;
            _iMaterialBaseSaved = settings.iMaterialType;
            _sMaterialToneNameSaved = settings.sMaterialTone;
        }

        /// <summary>
        /// Restores only when both values were saved since the constructor reset them.
        /// </summary>
        public void RestoreMaterialConfiguration()
        {
            if (_iMaterialBaseSaved > -1 && _sMaterialToneNameSaved != null)
            {
                MaterialUtilities.UpdateMaterialSettings(_iMaterialBaseSaved, _sMaterialToneNameSaved);
            }
        }

        /// <summary>
        /// Builds one XML fragment as a list of lines, from an opening Part tag to a closing one. A
        /// null row gives an empty list. Strings are escaped through StringToXML and numbers are
        /// written with two decimals through DoubleToXML.
        /// </summary>
        public static List<string> AddInfos(PartDetectionTreeItem pdti, string sDXFFileName)
        {
            List<string> lCppPartXMLTags = new List<string>();
            if (pdti != null)
            {
                lCppPartXMLTags.Add("<Part>");
                lCppPartXMLTags.Add("<BlockName>" + StringProcess.StringToXML(pdti.PartName) + "</BlockName>");
                lCppPartXMLTags.Add("<PartName>" + StringProcess.StringToXML(pdti.AliasName) + "</PartName>");
                // The unfolded file name is written only for rows marked for unfolding, and the
                // same flag is written again as COMPUTEUNFOLD further down.
                if (pdti.ComputeUnfold)
                {
                    lCppPartXMLTags.Add("<UnfoldedFilename>" + StringProcess.StringToXML(sDXFFileName) + "</UnfoldedFilename>");
                }
                lCppPartXMLTags.Add("<Quantity>" + pdti.Quantity + "</Quantity>");
                lCppPartXMLTags.Add("<Thickness>" + StringProcess.DoubleToXML(pdti.SheetThickness, 2) + "</Thickness>");
                // The material type id and the tone id come from the selected tone index within
                // the selected material's tone list.
                if (pdti.SelectedMaterialType != null)
                {
                    lCppPartXMLTags.Add("<IdMaterial>" + pdti.SelectedMaterialType._iMaterialBase + "</IdMaterial>");
                    int idMaterialType = pdti.SelectedMaterialType.MaterialTones[pdti.SelectedMaterialToneIndex]._iMaterialToneBase;
                    lCppPartXMLTags.Add("<IdMaterialType>" + idMaterialType + "</IdMaterialType>");
                }
                // All template, profile, length and unfold tags depend on a selected model. A row
                // without one writes only names, quantity, thickness and material.
                if (pdti.SelectedModel != null)
                {
                    lCppPartXMLTags.Add("<IdProductTemplate>" + pdti.SelectedModel.IdProductTemplate + "</IdProductTemplate>");
                    lCppPartXMLTags.Add("<PTDesignation>" + StringProcess.StringToXML(pdti.SelectedModel.Designation) + "</PTDesignation>");
                    if (pdti.SelectedType != null)
                    {
                        lCppPartXMLTags.Add("<IdProductProfile>" + pdti.SelectedType.IdProductProfile + "</IdProductProfile>");
                        lCppPartXMLTags.Add("<PPType>" + StringProcess.StringToXML(pdti.SelectedType.Type) + "</PPType>");
                        // Cut and hole statistics are added for three groups: tube templates when
                        // tube unfolding is allowed, the corner, gutter, flat bar and grid
                        // templates when unfolding of other products is allowed, and the five
                        // profile templates always.
                        if ((SettingsManager.CanQuotationUnfoldTube()
                                && (pdti.SelectedModel.IdProductTemplate == DraleRix.GetInfos.GetIDProductTemplate(PRODUCT_NAME.TUBE_ROND)
                                    || pdti.SelectedModel.IdProductTemplate == DraleRix.GetInfos.GetIDProductTemplate(PRODUCT_NAME.TUBE_CARRE)
                                    || pdti.SelectedModel.IdProductTemplate == DraleRix.GetInfos.GetIDProductTemplate(PRODUCT_NAME.TUBE_RECTANGULAIRE)))
                            || (SettingsManager.CanQuotationUnfoldOthersProducts()
                                && (pdti.SelectedModel.IdProductTemplate == DraleRix.GetInfos.GetIDProductTemplate(PRODUCT_NAME.RECTCORNER)
                                    || pdti.SelectedModel.IdProductTemplate == DraleRix.GetInfos.GetIDProductTemplate(PRODUCT_NAME.FOLDINGCORNER)
                                    || pdti.SelectedModel.IdProductTemplate == DraleRix.GetInfos.GetIDProductTemplate(PRODUCT_NAME.GUTTER)
                                    || pdti.SelectedModel.IdProductTemplate == DraleRix.GetInfos.GetIDProductTemplate(PRODUCT_NAME.GUTTERCURVED)
                                    || pdti.SelectedModel.IdProductTemplate == DraleRix.GetInfos.GetIDProductTemplate(PRODUCT_NAME.FLATBAR)
                                    || pdti.SelectedModel.IdProductTemplate == DraleRix.GetInfos.GetIDProductTemplate(PRODUCT_NAME.GRID)))
                            || (pdti.SelectedModel.IdProductTemplate == DraleRix.GetInfos.GetIDProductTemplate(PRODUCT_NAME.TLIPROFILE)
                                || pdti.SelectedModel.IdProductTemplate == DraleRix.GetInfos.GetIDProductTemplate(PRODUCT_NAME.CHANNELTUBE)
                                || pdti.SelectedModel.IdProductTemplate == DraleRix.GetInfos.GetIDProductTemplate(PRODUCT_NAME.CEEPROFILE)
                                || pdti.SelectedModel.IdProductTemplate == DraleRix.GetInfos.GetIDProductTemplate(PRODUCT_NAME.ZPROFILE)
                                || pdti.SelectedModel.IdProductTemplate == DraleRix.GetInfos.GetIDProductTemplate(PRODUCT_NAME.UPROFILE)))
                        {
                            // DetectCutAndHoles runs before any of the getters so the cut lengths,
                            // areas and hole lists are computed from the current part. A part
                            // without stats gets no statistics tags.
                            PartStatistics stats = AIManager.GetStats(pdti.PartName, false);
                            if (stats != null)
                            {
                                stats.DetectCutAndHoles();
                                lCppPartXMLTags.Add("<BottomCutPerimeter>" + StringProcess.DoubleToXML(stats.GetBottomCutLength(), 2) + "</BottomCutPerimeter>");
                                lCppPartXMLTags.Add("<TopCutPerimeter>" + StringProcess.DoubleToXML(stats.GetTopCutLength(), 2) + "</TopCutPerimeter>");
                                // One HolePerimeter tag is written per hole, so the XML repeats
                                // the tag rather than using a list element; HoleArea and
                                // HoleDiameter follow the same rule.
                                foreach (double p1 in stats.GetHolePerimeter())
                                {
                                    double p = (double)p1;
                                    lCppPartXMLTags.Add("<HolePerimeter>" + StringProcess.DoubleToXML(p, 2) + "</HolePerimeter>");
                                }
                                lCppPartXMLTags.Add("<BottomCutArea>" + StringProcess.DoubleToXML(stats.GetBottomCutArea(), 2) + "</BottomCutArea>");
                                lCppPartXMLTags.Add("<TopCutArea>" + StringProcess.DoubleToXML(stats.GetTopCutArea(), 2) + "</TopCutArea>");
                                foreach (double a1 in stats.GetHoleArea())
                                {
                                    double a = (double)a1;
                                    lCppPartXMLTags.Add("<HoleArea>" + StringProcess.DoubleToXML(a, 2) + "</HoleArea>");
                                }
                                foreach (double d1 in stats.GetHoleDiameter())
                                {
                                    double d = (double)d1;
                                    lCppPartXMLTags.Add("<HoleDiameter>" + StringProcess.DoubleToXML(d, 2) + "</HoleDiameter>");
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without a selected profile type, free text from TypeInformations is
                        // written instead, with -1 as the profile id. Nothing is written when that
                        // text is empty too.
                        if (!string.IsNullOrEmpty(pdti.TypeInformations))
                        {
                            lCppPartXMLTags.Add("<IdProductProfile>" + (-1) + "</IdProductProfile>");
                            lCppPartXMLTags.Add("<PPType>" + StringProcess.StringToXML(pdti.TypeInformations) + "</PPType>");
                        }
                    }
                    // The profile length is written only when the row reports that its template
                    // needs one.
                    if (pdti.NeedProfileLength())
                    {
                        lCppPartXMLTags.Add("<LENGTH>" + StringProcess.DoubleToXML(pdti.ProductLength, 2) + "</LENGTH>");
                    }
                    // Written as lower-case literals rather than through bool.ToString, which
                    // would give "True" or "False".
                    string sTrueOrFalseComputeUnfold = pdti.ComputeUnfold ? "true" : "false";
                    lCppPartXMLTags.Add("<COMPUTEUNFOLD>" + sTrueOrFalseComputeUnfold + "</COMPUTEUNFOLD>");
                }
                lCppPartXMLTags.Add("</Part>");
            }
            return lCppPartXMLTags;
        }

        /// <summary>
        /// Walks the curves in order and checks each line against the last kept line direction,
        /// skipping curves of other types. A right angle is counted, a straight continuation is
        /// accepted, and any other angle ends the walk with false. For example, four lines of a
        /// closed rectangle give three right angles (1 to 2, 2 to 3, 3 to 4) and return true, while
        /// a null or empty list returns false.
        /// </summary>
        public static bool HasRectangularShape(List<ICurve> lCurves)
        {
            bool bHasRectangularShape = false;
            double dTolerance = UserMode._dTolerance;
            if (lCurves != null)
            {
                Vector3D vPreviousLine = null;
                int iNbRight = 0, iNbWrong = 0;
                for (int i = 0; i < lCurves.Count; i++)
                {
                    if (lCurves[i].GetType().Name == "Line")
                    {
                        if (vPreviousLine == null)
                        {
                            vPreviousLine = new Vector3D(lCurves[i].StartPoint, lCurves[i].EndPoint);
                        }
                        else
                        {
                            Vector3D vNewLine = new Vector3D(lCurves[i].StartPoint, lCurves[i].EndPoint);
                            double dAngle = CustomLib3D.AngleBetween(vPreviousLine, vNewLine);
                            if (Math.Abs(dAngle - Math.PI / 2) < dTolerance) // If Right Angle
                            {
                                iNbRight++;
                                vPreviousLine = vNewLine;
                            }
                            else if (Math.Abs(dAngle - Math.PI) < dTolerance || Math.Abs(dAngle) < dTolerance) // If Straight Line
                            {
                                vPreviousLine = vNewLine;
                            }
                            else // If Wrong Angle...
                            {
                                iNbWrong++;
                                break;
                            }
                        }
                    }
                }
                // At least one right angle is needed, so a list of only collinear lines is not
                // rectangular.
                if (iNbWrong == 0 && iNbRight > 0)
                {
                    bHasRectangularShape = true;
                }
            }
            return bHasRectangularShape;
        }

        /// <summary>
        /// Works like HasRectangularShape, but the walk also stops at the first line whose length
        /// differs from the first line's, and exactly three right angles are needed. Four equal
        /// lines give three right angles and return true. A 100 by 50 rectangle stops at its second
        /// line with one right angle and returns false.
        /// </summary>
        public static bool HasSquareShape(List<ICurve> lCurves)
        {
            bool bHasSquareShape = false;
            double dTolerance = UserMode._dTolerance;
            if (lCurves != null)
            {
                Vector3D vPreviousLine = null;
                int iNbRight = 0, iNbWrong = 0;
                double dFirstLength = 0;
                for (int i = 0; i < lCurves.Count; i++)
                {
                    if (lCurves[i].GetType().Name == "Line")
                    {
                        if (vPreviousLine == null)
                        {
                            vPreviousLine = new Vector3D(lCurves[i].StartPoint, lCurves[i].EndPoint);
                            dFirstLength = lCurves[i].Length();
                        }
                        else
                        {
                            Vector3D vNewLine = new Vector3D(lCurves[i].StartPoint, lCurves[i].EndPoint);
                            double dAngle = CustomLib3D.AngleBetween(vPreviousLine, vNewLine);
                            if (Math.Abs(dAngle - Math.PI / 2) < dTolerance) // If Right Angle
                            {
                                iNbRight++;
                                vPreviousLine = vNewLine;
                            }
                            else if (Math.Abs(dAngle - Math.PI) < dTolerance || Math.Abs(dAngle) < dTolerance) // If Straight Line
                            {
                                vPreviousLine = vNewLine;
                            }
                            else // If Wrong Angle...
                            {
                                iNbWrong++;
                                break;
                            }
                            // The length test runs after the angle has been counted, so a right
                            // angle met on a line of the wrong length is already included in
                            // iNbRight when the walk stops.
                            if (Math.Abs(lCurves[i].Length() - dFirstLength) > dTolerance)
                            {
                                break;
                            }
                        }
                    }
                }
                if (iNbWrong == 0 && iNbRight == 3)
                {
                    bHasSquareShape = true;
                }
            }
            return bHasSquareShape;
        }

        /// <summary>
        /// Needs more than seven curves. The longest line is taken as the web, and its two cyclic
        /// neighbours must be lines of equal length, each at a right angle to it. On success UPN is
        /// reported with dH as the web length and dB as the flange length. Inner lines may then
        /// switch the result to UAP.
        /// </summary>
        public static bool HasUShape(List<ICurve> lCurves, out double dH, out double dB, out SECTION_ANALYSIS_RESULT eProfileDetected)
        {
            bool bHasUShape = false;
            dH = 0;
            dB = 0;
            eProfileDetected = SECTION_ANALYSIS_RESULT.UNKNOWN;
            double dTolerance = UserMode._dTolerance;
            if (lCurves != null && lCurves.Count > 7)
            {
                int iIndexLongestLine = -1;
                double dLongestLine = 0;
                double dCurveLength;
                int iNbArcs = 0;
                for (int i = 0; i < lCurves.Count; i++)
                {
                    if (lCurves[i].GetType().Name == "Line")
                    {
                        dCurveLength = lCurves[i].Length();
                        if (dCurveLength > dLongestLine)
                        {
                            iIndexLongestLine = i;
                            dLongestLine = dCurveLength;
                        }
                    }
                    else if (lCurves[i].GetType().Name == "Arc")
                    {
                        iNbArcs++;
                    }
                }
                if (iIndexLongestLine > -1)
                {
                    // Indices wrap around the closed loop, so the curve before index 0 is the last
                    // curve and the curve after the last is index 0.
                    int iIndexPrev = iIndexLongestLine > 0 ? iIndexLongestLine - 1 : lCurves.Count() - 1;
                    int iIndexNext = iIndexLongestLine < lCurves.Count() - 1 ? iIndexLongestLine + 1 : 0;
                    if (lCurves[iIndexPrev].GetType().Name == "Line" && lCurves[iIndexNext].GetType().Name == "Line"
                        && Math.Abs(lCurves[iIndexPrev].Length() - lCurves[iIndexNext].Length()) < dTolerance)
                    {
                        Vector3D vLongest = new Vector3D(lCurves[iIndexLongestLine].StartPoint, lCurves[iIndexLongestLine].EndPoint);
                        Vector3D vPrevLine = new Vector3D(lCurves[iIndexPrev].StartPoint, lCurves[iIndexPrev].EndPoint);
                        Vector3D vNextLine = new Vector3D(lCurves[iIndexNext].StartPoint, lCurves[iIndexNext].EndPoint);
                        double dAngle = CustomLib3D.AngleBetween(vPrevLine, vLongest);
                        double dAngle2 = CustomLib3D.AngleBetween(vLongest, vNextLine);
                        if (Math.Abs(dAngle - dAngle2) < dTolerance && Math.Abs(dAngle - Math.PI / 2) < dTolerance && Math.Abs(dAngle2 - Math.PI / 2) < dTolerance)
                        {
                            eProfileDetected = SECTION_ANALYSIS_RESULT.UPN;
                            bHasUShape = true;
                            dH = dLongestLine;
                            dB = lCurves[iIndexPrev].Length();
                            List<double> lLInnerLines = new List<double>();
                            // Inner lines are all other lines that CustomLib3D.AreSimilarOrOp
                            // accepts against the flange direction. The fillet test below is
                            // applied only when exactly two are found and their lengths match
                            // within tolerance.
                            for (int i = 0; i < lCurves.Count; i++)
                            {
                                if (lCurves[i].GetType().Name == "Line"
                                    && i != iIndexPrev && i != iIndexLongestLine && i != iIndexNext)
                                {
                                    Vector3D v = new Vector3D(lCurves[i].StartPoint, lCurves[i].EndPoint);
                                    if (CustomLib3D.AreSimilarOrOp(v, vPrevLine))
                                    {
                                        lLInnerLines.Add(lCurves[i].Length());
                                    }
                                }
                            }
                            if (lLInnerLines.Count == 2 && Math.Abs(lLInnerLines[0] - lLInnerLines[1]) < dTolerance)
                            {
                                // The fillet variant is chosen when the inner lines are more than
                                // half the web. For example, a web of 100 with inner lines of 60
                                // gives UPN, and inner lines of 40 give
                                // UAP.
                                eProfileDetected = lLInnerLines[0] > dLongestLine * 0.5 ? SECTION_ANALYSIS_RESULT.UPN : SECTION_ANALYSIS_RESULT.UAP;
                            }
                        }
                    }
                }
            }
            return bHasUShape;
        }

        /// <summary>
        /// Needs more than seven curves, and all of them must be lines, since any other curve type
        /// returns false at once. Starting from the longest line, HasTShapeSub steps outward four
        /// times in both directions, and the lengths found must fit an equal-wing tee that closes
        /// on a single bottom line. On success dH and dB are both set to the longest line's length.
        /// </summary>
        public static bool HasTShape(List<ICurve> lCurves, out double dH, out double dB, out SECTION_ANALYSIS_RESULT eProfileDetected)
        {
            bool bHasTShape = false;
            dH = 0;
            dB = 0;
            eProfileDetected = SECTION_ANALYSIS_RESULT.UNKNOWN;
            double dTolerance = UserMode._dTolerance;
            if (lCurves != null && lCurves.Count > 7)
            {
                int iIndexLongestLine = -1;
                double dLongestLine = 0;
                for (int i = 0; i < lCurves.Count; i++)
                {
                    if (lCurves[i].GetType().Name == "Line")
                    {
                        double dCurveLength = lCurves[i].Length();
                        if (dCurveLength > dLongestLine)
                        {
                            iIndexLongestLine = i;
                            dLongestLine = dCurveLength;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                if (iIndexLongestLine > -1)
                {
                    int iIndexPrevLine = iIndexLongestLine, iIndexNextLine = iIndexLongestLine;
                    double dA, dWing, dC, dD;
                    // Example with eight lines: top 100, end faces 10 (dA), undersides 45 (dWing),
                    // stem sides 90 (dC) and bottom 10 (dD). The checks pass because 100 - 2*45 -
                    // 10 = 0, 100 - 90 - 10 = 0 and dD equals dA. The fourth step lands both walks
                    // on the same bottom line, so the two indices end up equal.
                    if (HasTShapeSub(ref iIndexPrevLine, ref iIndexNextLine, lCurves, dTolerance, out dA)
                        && HasTShapeSub(ref iIndexPrevLine, ref iIndexNextLine, lCurves, dTolerance, out dWing)
                        && Math.Abs(dLongestLine - 2 * dWing - dA) < dTolerance
                        && HasTShapeSub(ref iIndexPrevLine, ref iIndexNextLine, lCurves, dTolerance, out dC)
                        && Math.Abs(dLongestLine - dC - dA) < dTolerance
                        && HasTShapeSub(ref iIndexPrevLine, ref iIndexNextLine, lCurves, dTolerance, out dD)
                        && Math.Abs(dD - dA) < dTolerance
                        && iIndexPrevLine == iIndexNextLine)
                    {
                        bHasTShape = true;
                        eProfileDetected = SECTION_ANALYSIS_RESULT.TEE_EQUAL_WINGS;
                        dH = dLongestLine;
                        dB = dLongestLine;
                    }
                }
            }
            return bHasTShape;
        }

        /// <summary>
        /// Given the current ends of the walk, looks at the curve before iPrevLine and the curve
        /// after iNextLine, wrapping around the loop. They must have equal lengths and meet their
        /// neighbours at right angles. Only then are the refs moved onto them and true returned; on
        /// failure the refs are unchanged, though dLength may already hold the length of the curve
        /// before.
        /// </summary>
        public static bool HasTShapeSub(ref int iPrevLine, ref int iNextLine, List<ICurve> lCurves, double dTolerance, out double dLength)
        {
            bool bHasTShapeSub = false;
            dLength = 0;

            if (iPrevLine > -1)
            {
                int iIndexPrev = iPrevLine > 0 ? iPrevLine - 1 : lCurves.Count() - 1;
                int iIndexNext = iNextLine < lCurves.Count() - 1 ? iNextLine + 1 : 0;
                if (Math.Abs(lCurves[iIndexPrev].Length() - lCurves[iIndexNext].Length()) < dTolerance)
                {
                    dLength = lCurves[iIndexPrev].Length();
                    Vector3D vPrevLine = new Vector3D(lCurves[iPrevLine].StartPoint, lCurves[iPrevLine].EndPoint);
                    Vector3D vNextLine = new Vector3D(lCurves[iNextLine].StartPoint, lCurves[iNextLine].EndPoint);
                    Vector3D vLineToInverse = new Vector3D(lCurves[iIndexPrev].StartPoint, lCurves[iIndexPrev].EndPoint);
                    Vector3D vLineToInverse2 = new Vector3D(lCurves[iIndexNext].StartPoint, lCurves[iIndexNext].EndPoint);
                    double dAngle = CustomLib3D.AngleBetween(vLineToInverse, vPrevLine);
                    double dAngle2 = CustomLib3D.AngleBetween(vNextLine, vLineToInverse2);
                    if (Math.Abs(dAngle - dAngle2) < dTolerance && Math.Abs(dAngle - Math.PI / 2) < dTolerance && Math.Abs(dAngle2 - Math.PI / 2) < dTolerance)
                    {
                        iPrevLine = iIndexPrev;
                        iNextLine = iIndexNext;
                        bHasTShapeSub = true;
                    }
                }
            }

            return bHasTShapeSub;
        }

        /// <summary>
        /// Needs more than fifteen curves. Sorted by length, the four longest must form two pairs
        /// of equal-length lines, each pair parallel or opposite, with the pairs perpendicular and
        /// their midpoints centred on the same point. dC is the larger gap between pair midpoints,
        /// and dD is the length of the lines in the pair with that larger gap.
        /// </summary>
        public static bool HasHorIShape(List<ICurve> lCurves, out double dC, out double dD, out SECTION_ANALYSIS_RESULT eProfileDetected)
        {
            bool bHasIShape = false;
            double dB = 0;
            dC = 0;
            dD = 0;
            eProfileDetected = SECTION_ANALYSIS_RESULT.UNKNOWN;
            double dTolerance = UserMode._dTolerance;
            if (lCurves != null && lCurves.Count > 15)
            {
                // Sorting by length descending makes the indices below refer to the longest
                // curves, not to positions in the loop.
                List<ICurve> lNewCurves = lCurves.OrderByDescending(x => x.Length()).ToList();

                bool b1 = lNewCurves[0].GetType().Name == "Line" && lNewCurves[1].GetType().Name == "Line" && Math.Abs(lNewCurves[0].Length() - lNewCurves[1].Length()) < dTolerance;
                bool b2 = lNewCurves[2].GetType().Name == "Line" && lNewCurves[3].GetType().Name == "Line" && Math.Abs(lNewCurves[2].Length() - lNewCurves[3].Length()) < dTolerance;

                if (b1 && b2)
                {
                    Vector3D v1 = new Vector3D(lNewCurves[0].StartPoint, lNewCurves[0].EndPoint);
                    Vector3D v2 = new Vector3D(lNewCurves[1].StartPoint, lNewCurves[1].EndPoint);
                    Vector3D v3 = new Vector3D(lNewCurves[2].StartPoint, lNewCurves[2].EndPoint);
                    Vector3D v4 = new Vector3D(lNewCurves[3].StartPoint, lNewCurves[3].EndPoint);

                    if (CustomLib3D.AreSimilarOrOp(v1, v2) && CustomLib3D.AreSimilarOrOp(v3, v4))
                    {
                        double dAngle = CustomLib3D.AngleBetween(v1, v3);
                        if (Math.Abs(dAngle - Math.PI / 2) < dTolerance)
                        {
                            // The casts to Line rely on b1 and b2 having checked that these four
                            // curves have the type name "Line".
                            Point3D l1MidPoint = (lNewCurves[0] as Line).MidPoint;
                            Point3D l2MidPoint = (lNewCurves[1] as Line).MidPoint;
                            Segment3D s1 = new Segment3D(l1MidPoint, l2MidPoint);

                            Point3D l3MidPoint = (lNewCurves[2] as Line).MidPoint;
                            Point3D l4MidPoint = (lNewCurves[3] as Line).MidPoint;
                            Segment3D s2 = new Segment3D(l3MidPoint, l4MidPoint);

                            Point3D p1 = s1.MidPoint;
                            Point3D p2 = s2.MidPoint;

                            // The two midpoint segments must cross at their centres within
                            // tolerance, so the four longest lines are placed symmetrically about
                            // one point.
                            if (p1.DistanceTo(p2) < dTolerance)
                            {
                                bool bS1BiggerThanS2 = s1.Length > s2.Length;
                                if (bS1BiggerThanS2)
                                {
                                    dB = s2.Length;
                                    dD = v1.Length;
                                    dC = s1.Length;
                                }
                                else
                                {
                                    dB = s1.Length;
                                    dD = v3.Length;
                                    dC = s2.Length;
                                }

                                // A dD below 0.66 of dC reports an IPN or IPE. For example dC 200
                                // and dD 100 gives 100 < 132. With dC 190 and dD 200, the HEA/HEB
                                // lookup runs instead.
                                if (dD < 0.66 * dC)
                                {
                                    // The fifth to eighth longest curves are used here; more than
                                    // fifteen curves guarantees that these indices exist.
                                    Vector3D v1_2 = new Vector3D(lNewCurves[4].StartPoint, lNewCurves[4].EndPoint);
                                    Vector3D v2_2 = new Vector3D(lNewCurves[5].StartPoint, lNewCurves[5].EndPoint);
                                    Vector3D v3_2 = new Vector3D(lNewCurves[6].StartPoint, lNewCurves[6].EndPoint);
                                    Vector3D v4_2 = new Vector3D(lNewCurves[7].StartPoint, lNewCurves[7].EndPoint);

                                    eProfileDetected = SECTION_ANALYSIS_RESULT.IPN;
                                    bHasIShape = true;

                                    // IPE replaces IPN only when the next four curves all share
                                    // one direction and that direction matches the lines of the
                                    // pair with the larger gap.
                                    if (CustomLib3D.AreSimilarOrOp(v1_2, v2_2) && CustomLib3D.AreSimilarOrOp(v3_2, v4_2) && CustomLib3D.AreSimilarOrOp(v1_2, v3_2))
                                    {
                                        v1_2.Normalize();
                                        Vector3D v1_3 = bS1BiggerThanS2 ? v1 : v3;
                                        v1_3.Normalize();
                                        if (CustomLib3D.AreSimilarOrOp(v1_2, v1_3))
                                        {
                                            eProfileDetected = SECTION_ANALYSIS_RESULT.IPE;
                                        }
                                    }
                                }
                                else
                                {
                                    // H, D, C Listed

                                    BeamProfile b = GetBeamProfile(dC, dD, dB);
                                    // When the lookup finds no profile, false is returned, even
                                    // though dC and dD have already been filled.
                                    if (b != null)
                                    {
                                        eProfileDetected = b._productType;
                                        bHasIShape = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return bHasIShape;
        }

        /// <summary>
        /// Needs more than five curves. The loop is rotated so the longest line comes first, and a
        /// corner is accepted when each leg has a parallel inner line longer than half its length.
        /// The leg joined to the first curve must meet it at a right angle, and both legs must give
        /// the same wall thickness. dH is the first leg's length, dB the second leg's, and
        /// dSheetThickness the shared distance.
        /// </summary>
        public static bool HasCornerShape(List<ICurve> lCurves, out double dH, out double dB, out double dSheetThickness)
        {
            bool bHasCornerShape = false;
            dH = 0;
            dB = 0;
            dSheetThickness = 0;
            double dTolerance = UserMode._dTolerance;
            if (lCurves != null && lCurves.Count > 5)
            {
                int iIndexLongestLine = -1;
                double dLongestLine = 0;
                double dCurveLength;
                int iNbArcs = 0;
                for (int i = 0; i < lCurves.Count; i++)
                {
                    if (lCurves[i].GetType().Name == "Line")
                    {
                        dCurveLength = lCurves[i].Length();
                        if (dCurveLength > dLongestLine)
                        {
                            iIndexLongestLine = i;
                            dLongestLine = dCurveLength;
                        }
                    }
                    else if (lCurves[i].GetType().Name == "Arc")
                    {
                        iNbArcs++;
                    }
                }
                if (iIndexLongestLine > -1)
                {
                    List<ICurve> lNewCurves = new List<ICurve>();

                    int i;
                    // Rotating keeps the cyclic order. For example, six curves with the longest at
                    // index 4 become the order 4, 5, 0, 1, 2, 3, so the neighbours of the longest
                    // line are the last and second entries.
                    for (i = iIndexLongestLine; i < lCurves.Count; i++)
                    {
                        lNewCurves.Add(lCurves[i]);
                    }
                    for (i = 0; i < iIndexLongestLine; i++)
                    {
                        lNewCurves.Add(lCurves[i]);
                    }

                    int iIndexLargestColinear = DetectLargestColinearLine(lNewCurves, 0);

                    if (iIndexLargestColinear > -1)
                    {
                        dH = lNewCurves[0].Length();

                        // The inner line must be longer than half of dH, so a short parallel edge
                        // such as an end face cannot stand in for the inner face.
                        if (lNewCurves[iIndexLargestColinear].Length() / dH > 0.5)
                        {
                            ICurve lastCurve = lNewCurves[lNewCurves.Count() - 1];
                            ICurve secondCurve = lNewCurves[1];

                            bool b1 = lastCurve.GetType().Name == "Line" && lastCurve.Length() > secondCurve.Length();
                            bool b2 = secondCurve.GetType().Name == "Line" && secondCurve.Length() > lastCurve.Length();

                            // Exactly one of the two neighbours must be a line longer than the
                            // other one. If both are lines of equal length, or neither qualifies,
                            // no corner is detected.
                            if (b1 ^ b2)
                            {
                                int iNewIndex = b1 ? lNewCurves.Count() - 1 : 1;
                                Vector3D vFirst = new Vector3D(lNewCurves[0].StartPoint, lNewCurves[0].EndPoint);
                                Vector3D vNew = new Vector3D(lNewCurves[iNewIndex].StartPoint, lNewCurves[iNewIndex].EndPoint);
                                // The argument order follows the loop: the last curve comes before
                                // the first, and the second curve comes after it.
                                double dAngle = b1 ? CustomLib3D.AngleBetween(vNew, vFirst) : CustomLib3D.AngleBetween(vFirst, vNew);

                                int iIndexLargestColinear2 = DetectLargestColinearLine(lNewCurves, iNewIndex);

                                if (iIndexLargestColinear2 > -1 && Math.Abs(dAngle - Math.PI / 2) < dTolerance)
                                {
                                    dB = lNewCurves[iNewIndex].Length();
                                    if (lNewCurves[iIndexLargestColinear2].Length() / dB > 0.5)
                                    {
                                        Segment3D s = new Segment3D(lNewCurves[0].StartPoint, lNewCurves[0].EndPoint);
                                        // The thickness is the distance from the start of each
                                        // inner line to the segment of its outer leg. Both legs
                                        // must agree within tolerance for the shape to count as
                                        // one sheet thickness.
                                        double dDistance = lNewCurves[iIndexLargestColinear].StartPoint.DistanceTo(s);

                                        Segment3D s2 = new Segment3D(lNewCurves[iNewIndex].StartPoint, lNewCurves[iNewIndex].EndPoint);
                                        double dDistance2 = lNewCurves[iIndexLargestColinear2].StartPoint.DistanceTo(s2);

                                        if (Math.Abs(dDistance - dDistance2) < dTolerance)
                                        {
                                            dSheetThickness = dDistance;
                                            bHasCornerShape = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return bHasCornerShape;
        }

        /// <summary>
        /// Returns the index of the longest curve, other than iRef, whose direction
        /// CustomLib3D.AreSimilarOrOp accepts against iRef's normalised direction. It returns -1
        /// when iRef is out of range, the list is null or nothing qualifies. Curves of any type are
        /// tested by their start-to-end chord.
        /// </summary>
        private static int DetectLargestColinearLine(List<ICurve> lNewCurves, int iRef)
        {
            int iIndexLargestColinear = -1;

            if (iRef > -1 && lNewCurves != null && lNewCurves.Count > iRef)
            {
                Vector3D vRef = new Vector3D(lNewCurves[iRef].StartPoint, lNewCurves[iRef].EndPoint);
                vRef.Normalize();

                Vector3D v;
                double dBestLength = 0;
                for (int i = 0; i < lNewCurves.Count; i++)
                {
                    if (i != iRef)
                    {
                        v = new Vector3D(lNewCurves[i].StartPoint, lNewCurves[i].EndPoint);
                        v.Normalize();

                        if (CustomLib3D.AreSimilarOrOp(vRef, v) && lNewCurves[i].Length() > dBestLength)
                        {
                            iIndexLargestColinear = i;
                            dBestLength = lNewCurves[i].Length();
                        }
                    }
                }
            }

            return iIndexLargestColinear;
        }

        /// <summary>
        /// Detects a corner from the longest line and its two cyclic neighbours, which must both be
        /// perpendicular to it. The longer neighbour gives dB and the shorter gives
        /// dSheetThickness, and dH is the longest line's length. The curves one step further out
        /// are then checked for perpendicular end tangents, and the one beyond the longer neighbour
        /// must match the thickness.
        /// </summary>
        public static bool HasCornerShapeOLD(List<ICurve> lCurves, out double dH, out double dB, out double dSheetThickness)
        {
            bool bHasCornerShape = false;
            dH = 0;
            dB = 0;
            dSheetThickness = 0;
            double dTolerance = UserMode._dTolerance;
            if (lCurves != null && lCurves.Count > 5)
            {
                int iIndexLongestLine = -1;
                double dLongestLine = 0;
                double dCurveLength;
                int iNbArcs = 0;
                for (int i = 0; i < lCurves.Count; i++)
                {
                    if (lCurves[i].GetType().Name == "Line")
                    {
                        dCurveLength = lCurves[i].Length();
                        if (dCurveLength > dLongestLine)
                        {
                            iIndexLongestLine = i;
                            dLongestLine = dCurveLength;
                        }
                    }
                    else if (lCurves[i].GetType().Name == "Arc")
                    {
                        iNbArcs++;
                    }
                }
                if (iIndexLongestLine > -1)
                {
                    int iIndexPrev = iIndexLongestLine > 0 ? iIndexLongestLine - 1 : lCurves.Count() - 1;
                    int iIndexNext = iIndexLongestLine < lCurves.Count() - 1 ? iIndexLongestLine + 1 : 0;
                    Vector3D vLongest = new Vector3D(lCurves[iIndexLongestLine].StartPoint, lCurves[iIndexLongestLine].EndPoint);
                    if (lCurves[iIndexPrev].GetType().Name == "Line" && lCurves[iIndexNext].GetType().Name == "Line")
                    {
                        Vector3D vPrevLine = new Vector3D(lCurves[iIndexPrev].StartPoint, lCurves[iIndexPrev].EndPoint);
                        Vector3D vNextLine = new Vector3D(lCurves[iIndexNext].StartPoint, lCurves[iIndexNext].EndPoint);
                        double dAngle = CustomLib3D.AngleBetween(vPrevLine, vLongest);
                        double dAngle2 = CustomLib3D.AngleBetween(vLongest, vNextLine);
                        if (Math.Abs(dAngle - dAngle2) < dTolerance && Math.Abs(dAngle - Math.PI / 2) < dTolerance && Math.Abs(dAngle2 - Math.PI / 2) < dTolerance)
                        {
                            int iNextIndex, iPrevIndex;
                            if (iIndexPrev > 0)
                            {
                                iPrevIndex = iIndexPrev - 1;
                            }
                            else
                            {
                                iPrevIndex = lCurves.Count() - 1;
                            }

                            if (iIndexNext < lCurves.Count() - 1)
                            {
                                iNextIndex = iIndexNext + 1;
                            }
                            else
                            {
                                iNextIndex = 0;
                            }
                            double dSheetLength, dOtherLength;
                            int iBestIndex;
                            // The longer neighbour is taken as the leg and the shorter one as the
                            // sheet edge, and iBestIndex is the curve beyond the leg, whose length
                            // must match that edge.
                            if (lCurves[iIndexPrev].Length() > lCurves[iIndexNext].Length())
                            {
                                dSheetLength = lCurves[iIndexPrev].Length();
                                dOtherLength = lCurves[iIndexNext].Length();
                                iBestIndex = iPrevIndex;
                            }
                            else
                            {
                                dSheetLength = lCurves[iIndexNext].Length();
                                dOtherLength = lCurves[iIndexPrev].Length();
                                iBestIndex = iNextIndex;
                            }

                            // End tangents are used here rather than start-to-end chords, so an
                            // arc at these positions is judged by its tangent at the end.
                            Vector3D vPrevLine2 = lCurves[iPrevIndex].EndTangent;
                            Vector3D vNextLine2 = lCurves[iNextIndex].EndTangent;
                            dAngle = CustomLib3D.AngleBetween(vPrevLine2, vPrevLine);
                            dAngle2 = CustomLib3D.AngleBetween(vNextLine, vNextLine2);

                            if (Math.Abs(dAngle - dAngle2) < dTolerance && Math.Abs(dAngle - Math.PI / 2) < dTolerance && Math.Abs(dAngle2 - Math.PI / 2) < dTolerance
                                && Math.Abs(dOtherLength - lCurves[iBestIndex].Length()) < dTolerance)
                            {
                                bHasCornerShape = true;
                                dH = dLongestLine;
                                dB = dSheetLength;
                                dSheetThickness = dOtherLength;
                            }
                        }
                    }
                }
            }
            return bHasCornerShape;
        }
    }
}
