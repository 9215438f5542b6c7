/*
 * Backs an options window that copies the values held in UnfoldSettings.SettingsManager into its
 * checkboxes, radio buttons, combo boxes and text boxes, and writes each change back to
 * SettingsManager from that control's event handler. The constructor calls Load, which fills the
 * controls, shows the generated-file and output-directory sections only for one caller
 * application, and sets _bIsLoaded last. Because most handlers store their value as soon as it
 * changes, the OK button saves only the layout type and the two projection views, and only when
 * the generated-file section is enabled. OK closes the window unless a custom output directory
 * fails its check. A few changes also reach the main view model held in _MainVM: the mouse-wheel
 * direction and the sheet-metal quotation export.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CysaDex;

namespace ValteRo
{
    public partial class WOptions
    {
        #region Variables
        /// <summary>
        /// Full view list from GetViewList. Load indexes it by casting ViewType values to int, so
        /// each view's position in this list must match its enum value. View1 and View4 bind to the
        /// whole list, and View2 and View3 bind to two-entry sublists taken from it.
        /// </summary>
        private List<UnfoldSettings.ViewEntry> _lViews;

        /// <summary>
        /// Layout chosen in this window: 0 for unfolding only, 1 for four views. The layout
        /// handlers change it, and only BtnOKClick writes it back to SettingsManager.
        /// </summary>
        private int _iLayoutType;

        /// <summary>
        /// True only when the caller application matches the name compared in Load. It decides
        /// whether the generated-file tab is shown and whether BtnOKClick stores the layout and
        /// projection views.
        /// </summary>
        private bool _bGeneratedFileIsEnable;

        /// <summary>
        /// Main view model taken from the DataContext. The "as" cast gives null when the locator's
        /// object is not a ViewModelLogic, so every method that uses this field checks it first.
        /// </summary>
        private ViewModelLogic _MainVM;

        /// <summary>
        /// Set at the very end of Load. Setting radio buttons during Load raises their Checked
        /// handlers. The sheet-metal and tube quotation setters return early while this is false,
        /// so loading neither writes those settings back nor pushes them to the view model.
        /// </summary>
        private bool _bIsLoaded;

        #endregion

        #region Init

        /// <summary>
        /// Builds the XAML tree first, because every statement after it reads or writes named
        /// controls. It then copies each stored setting into its control, and only after all of
        /// them are set does it mark the window as loaded.
        /// </summary>
        private void Load()
        {
            InitializeComponent();

            // A new locator is created for each window, and its ViewModelLogicSettings object
            // becomes the DataContext for the XAML bindings.
            ViewModelLocator viewLocator = new ViewModelLocator();
            
           
                
                this.DataContext = viewLocator.ViewModelLogicSettings;
                _MainVM = this.DataContext as ViewModelLogic;

                // The same caller-application comparison is made again in the Output region. Here
                // the result is kept for BtnOKClick.
                _bGeneratedFileIsEnable = UnfoldSettings.ApplicationContext.CallerApp == "PROFIRST";

                // The tab and its grid collapse together. When they are hidden, the General tab is
                // selected so the window does not open on a collapsed tab.
                TabGeneratedFile.Visibility = _bGeneratedFileIsEnable ? Visibility.Visible : Visibility.Collapsed;
                GridGeneratedFile.Visibility = _bGeneratedFileIsEnable ? Visibility.Visible : Visibility.Collapsed;
                TabGeneral.IsSelected = !_bGeneratedFileIsEnable;

                #region Draw unfolding info parts
                CBUnfoldFileDrawBuildingLines.IsChecked = UnfoldSettings.SettingsManager.UnfoldFileDrawBuildingLines;
                CBUnfoldFileDrawFoldingLines.IsChecked = UnfoldSettings.SettingsManager.UnfoldFileDrawFoldingLines;
                CBUnfoldFileDrawVeContactLines.IsChecked = UnfoldSettings.SettingsManager.UnfoldFileDrawVeContactLines;
                CBUnfoldFileDrawBoundingRectangle.IsChecked = UnfoldSettings.SettingsManager.UnfoldFileDrawBoundingRectangle;
                CBUnfoldFileDrawDimensions.IsChecked = UnfoldSettings.SettingsManager.UnfoldFileDrawDimensions;
                CBUnfoldFileDrawCartouche.IsChecked = UnfoldSettings.SettingsManager.UnfoldFileDrawCartouche;
                CBUnfoldFileDrawCirclesAndArcsInfos.IsChecked = UnfoldSettings.SettingsManager.UnfoldFileDrawCirclesAndArcsInfos;

                #endregion

                #region Hole in fold processing
                // The stored index selects the hole-in-fold process. UpdateHoleInFoldGUI is then
                // called directly to show or hide the crack controls for that starting index, and
                // it writes the same index back to the settings.
                CBHoleInFoldProcessing.SelectedIndex = UnfoldSettings.SettingsManager.UnfoldFileHoleInFoldProcess;
                TBHoleInFold_CrackSheetThicknessMax.Text = UnfoldSettings.SettingsManager.UnfoldFileHoleInFoldCrackSheetThicknessMax;
                CBUnfoldFileHoleInFoldCrackSetOblongWidthToUnfoldedLength.IsChecked = UnfoldSettings.SettingsManager.UnfoldFileHoleInFoldCrackSetOblongWidthToUnfoldedLength;
                UpdateHoleInFoldGUI(CBHoleInFoldProcessing.SelectedIndex);

                #endregion
                
                #region Generated plans

                // The layout is kept both in the local field and as the combo index. BtnOKClick
                // saves the local copy, which the two layout handlers keep up to date.
                _iLayoutType = UnfoldSettings.SettingsManager.LayOutType;
                LayOutType.SelectedIndex = _iLayoutType;

                _lViews = UnfoldSettings.SettingsManager.GetViewList();

                View1.ItemsSource = _lViews;
                // View1 is fixed on the unfold entry and disabled, so the user cannot change it.
                // View4 is handled the same way with the perspective entry.
                View1.SelectedItem = UnfoldSettings.SettingsManager.GetViewEntry(_lViews, UnfoldSettings.ViewType.UNFOLD);
                View1.IsEnabled = false;
                
                // View2 offers only two entries, picked from the full list by enum index: index 0
                // is European, index 1 is American. Any stored LayoutView2 other than European
                // selects index 1.
                View2.ItemsSource = new List<UnfoldSettings.ViewEntry>
                {
                    _lViews[(int) UnfoldSettings.ViewType.European], _lViews[(int) UnfoldSettings.ViewType.American]
                };
                View2.SelectedIndex = UnfoldSettings.SettingsManager.LayoutView2 == UnfoldSettings.ViewType.European
                    ? 0
                    : 1;
                View2.IsEnabled = false;

                // View3 uses the same two-entry scheme with the hidden variants: index 0 is
                // EuropeanHidden, and any other stored value selects index 1, AmericanHidden.
                View3.ItemsSource = new List<UnfoldSettings.ViewEntry>
                {
                    _lViews[(int) UnfoldSettings.ViewType.EuropeanHidden],
                    _lViews[(int) UnfoldSettings.ViewType.AmericanHidden]
                };
                View3.SelectedIndex = UnfoldSettings.SettingsManager.LayoutView3 ==
                                      UnfoldSettings.ViewType.EuropeanHidden
                    ? 0
                    : 1;
                View3.IsEnabled = false;
                
                View4.ItemsSource = _lViews;
                View4.SelectedItem = UnfoldSettings.SettingsManager.GetViewEntry(_lViews, UnfoldSettings.ViewType.PERSPECTIVE);
                View4.IsEnabled = false;

                // The radio buttons follow View2 only. European_Checked and American_Checked set
                // View2 and View3 together, so the user's choice moves both views to the same
                // convention.
                RBEuropean.IsChecked = View2.SelectedIndex == 0;
                RBAmerican.IsChecked = View2.SelectedIndex == 1;

                #endregion

                #region Output

                // The output-directory group is shown only for this caller application. For any
                // other caller the group is collapsed and its stored settings are left untouched.
                if (UnfoldSettings.ApplicationContext.CallerApp == "PROFIRST")
                {
                    GBOutputDirectory.Visibility = Visibility.Visible;
                    TBCustomDirectory.Text = UnfoldSettings.SettingsManager.OutputDirectory;
                    
                    // CBOutput index 1 means a custom directory and shows its path grid, while
                    // index 0 hides the grid. The two CBOutput handlers below use the same mapping
                    // when they write the flag.
                    if (UnfoldSettings.SettingsManager.CustomOutputDirectory)
                    {
                        CBOutput.SelectedIndex = 1;
                        GridCustomDirectory.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        CBOutput.SelectedIndex = 0;
                        GridCustomDirectory.Visibility = Visibility.Collapsed;
                    }

                    // Holds 0, 1 or 2, the same values the three sub-directory handlers store.
                    CBSubDirectories.SelectedIndex = UnfoldSettings.SettingsManager.CreateOutputSubDirectories;
                }
                else
                {
                    GBOutputDirectory.Visibility = Visibility.Collapsed;
                }

                TBDXFFileNameSeparator.Text = UnfoldSettings.SettingsManager.DXFFileNameSeparator;
                CBDXFFileNameOnlyOnePart.SelectedIndex = UnfoldSettings.SettingsManager.DXFFileNameOnlyOnePart;
                CBDXFFileNameAssemblyParts.SelectedIndex = UnfoldSettings.SettingsManager.DXFFileNameAssemblyParts;
                // Builds the file-name previews directly, so they are filled even if setting the
                // separator text above raised no TextChanged.
                UpdateGUIWithDXFSeparator();
                #endregion

                #region General

                CBMouseWheel.IsChecked = UnfoldSettings.SettingsManager.AskForReverseMouseWheel;
                CBPreviewHandlers.IsChecked = UnfoldSettings.SettingsManager.AskForPreviewHandlers;

                CBCheckStepFileUnits.IsChecked = UnfoldSettings.SettingsManager.UseSTEPFileCheckUnits;

                CBRepairHoles.IsChecked = UnfoldSettings.SettingsManager.UseAutoRepairHolesRepair;
                // CSVSeparator 0 checks the semicolon button and 1 checks the tab button. Any
                // other value leaves both unchecked. PutProtectiveFilmBatch below follows the same
                // 0/1 scheme.
                RBCSVSeparatorSemiColon.IsChecked = UnfoldSettings.SettingsManager.CSVSeparator == 0;
                RBCSVSeparatorTabulation.IsChecked = UnfoldSettings.SettingsManager.CSVSeparator == 1;

                RBSmallestSurface.IsChecked = UnfoldSettings.SettingsManager.PutProtectiveFilmBatch == 0;
                RBBiggestSurface.IsChecked = UnfoldSettings.SettingsManager.PutProtectiveFilmBatch == 1;

                CBExport3DWriteQuantityInFileName.IsChecked = UnfoldSettings.SettingsManager.Export3DWriteQuantityInFileName;

                #endregion

                #region Parts detection

                CBUseKeyWordsDetection.IsChecked = UnfoldSettings.SettingsManager.AskForKeyWordsDetection;
                CBUseArtificialIntelligenceQuantity.IsChecked = UnfoldSettings.SettingsManager.AskForArtificialIntelligenceQuantity;
                CBUseArtificialIntelligenceDetection.IsChecked = UnfoldSettings.SettingsManager.AskForArtificialIntelligenceDetection;
                CBUseAdvancedSectionAnalysis.IsChecked = UnfoldSettings.SettingsManager.AskForAdvancedSectionAnalysis;

                CBUseAutoQLUReading.IsChecked = UnfoldSettings.SettingsManager.UseAutoQLUReading;
                CBCreateQLUAtLoadingOfBigFiles.IsChecked = UnfoldSettings.SettingsManager.CreateQLUAtLoadingOfBigFiles;

                CBUseAutoSaveForDetection.IsChecked = UnfoldSettings.SettingsManager.UseAutoSaveForDetection;
                #endregion

                #region Check

                CBCheckPartVolume.IsChecked = UnfoldSettings.SettingsManager.CheckPartVolumeAfterConversion;
                // Setting this text raises TextChanged, which runs the range check in
                // TbVolumeCheckAuthorizedTolerance_TextChanged. A stored value outside 0 to 50
                // therefore shows a red background as soon as the window opens.
                TbVolumeCheckAuthorizedTolerance.Text = UnfoldSettings.SettingsManager.VolumeCheckAuthorizedTolerance.ToString();

                CBDisplayWarningMessageHolesInVeContactArea.IsChecked = UnfoldSettings.SettingsManager.DisplayWarningMessageHolesInVeContactArea;

                CBAddDetectedPartsToLogFile.IsChecked = UnfoldSettings.SettingsManager.AddDetectedPartsToLogFile;
                CBAddNotUnfoldedPartsToLogFile.IsChecked = UnfoldSettings.SettingsManager.AddNotUnfoldedPartsToLogFile;

                #endregion

                #region Quotation

                RBQuotationExportSheetMetalYes.IsChecked = UnfoldSettings.SettingsManager.UseQuotationExportSheetMetalProduct;
                RBQuotationExportTubeYes.IsChecked = UnfoldSettings.SettingsManager.UseQuotationExportTubeProduct;
                RBQuotationExportOthersProductsYes.IsChecked = UnfoldSettings.SettingsManager.UseQuotationExportOthersProducts;
                // Disables the tube and other-products quotation choices unless the licence level
                // is Tube. It runs after the radio buttons are set, so their stored values stay
                // visible even when disabled.
                UpdateQuotationLicenceVisibility();
                #endregion
                // From here on, the guarded quotation setters react to user clicks.
                _bIsLoaded = true;
               
        }
        
        /// <summary>
        /// Clears the loaded flag before Load, so the quotation handlers raised while controls are
        /// being filled stay inert.
        /// </summary>
        public WOptions()
        {
            _bIsLoaded = false;
            Load();
        }
        #endregion

        #region Projections and generated file
        /// <summary>
        /// Layout 0 shows only the unfolded view, so the projection-type choice is hidden. The
        /// value reaches the settings only through BtnOKClick.
        /// </summary>
        private void LayOutTypeUnfoldingOnlySelected(object sender, RoutedEventArgs e)
        {
            _iLayoutType = 0;
            GroupBoxProjectionType.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Layout 1 uses four views, so the projection-type choice is shown.
        /// </summary>
        private void LayOutTypeFourViewsSelected(object sender, RoutedEventArgs e)
        {
            _iLayoutType = 1;
            GroupBoxProjectionType.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Index 0 in both sublists built in Load is the European entry, so both views switch to
        /// European and EuropeanHidden together.
        /// </summary>
        private void European_Checked(object sender, RoutedEventArgs e)
        {
            View2.SelectedIndex = 0;
            View3.SelectedIndex = 0;
        }

        /// <summary>
        /// Index 1 in both sublists is the American entry, so both views switch to American and
        /// AmericanHidden together.
        /// </summary>
        private void American_Checked(object sender, RoutedEventArgs e)
        {
            View2.SelectedIndex = 1;
            View3.SelectedIndex = 1;
        }
        #endregion

        /// <summary>
        /// Other settings were already stored by their handlers, so this method saves only the
        /// locally held layout and projection choices, and only when the generated-file section is
        /// enabled. If a custom directory is selected and CheckDirectory returns false for the
        /// stored OutputDirectory, it returns without closing, and the user can pick another
        /// folder.
        /// </summary>
        private void BtnOKClick(object sender, RoutedEventArgs e)
        {
            if (_bGeneratedFileIsEnable)
            {
                UnfoldSettings.SettingsManager.LayOutType = _iLayoutType;
                // This reverses the mapping in Load. Index 0 becomes European or EuropeanHidden,
                // and any other index becomes American or AmericanHidden.
                UnfoldSettings.SettingsManager.LayoutView2 = View2.SelectedIndex == 0 ? UnfoldSettings.ViewType.European : UnfoldSettings.ViewType.American;
                UnfoldSettings.SettingsManager.LayoutView3 = View3.SelectedIndex == 0 ? UnfoldSettings.ViewType.EuropeanHidden : UnfoldSettings.ViewType.AmericanHidden;
            }
            if (UnfoldSettings.SettingsManager.CustomOutputDirectory && !UnfoldSettings.FileManagement.CheckDirectory(UnfoldSettings.SettingsManager.OutputDirectory, true))
            {
                return;
            }
            Close();
        }

        private void View2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void View3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        #region Output
        /// <summary>
        /// Choosing the 3D-file directory hides the custom path and clears the flag. The stored
        /// OutputDirectory itself is kept, so switching back shows the previous path.
        /// </summary>
        private void CBOutput_3DFileDirectory(object sender, RoutedEventArgs e)
        {
            GridCustomDirectory.Visibility = Visibility.Collapsed;
            UnfoldSettings.SettingsManager.CustomOutputDirectory = false;
        }

        /// <summary>
        /// Choosing a custom directory shows the path grid and sets the flag, which makes
        /// BtnOKClick check the stored path before closing.
        /// </summary>
        private void CBOutput_CustomDirectory(object sender, RoutedEventArgs e)
        {
            GridCustomDirectory.Visibility = Visibility.Visible;
            UnfoldSettings.SettingsManager.CustomOutputDirectory = true;
        }

        /// <summary>
        /// The Windows Forms folder browser is created inside a using block, so it is disposed
        /// after the dialog closes. Only OK with a non-blank path updates both the setting and the
        /// text box. Cancelling keeps the previous directory.
        /// </summary>
        private void BtnCustomDirectory_Click(object sender, RoutedEventArgs e)
        {
            using (var fbd = new System.Windows.Forms.FolderBrowserDialog())
            {
                var result = fbd.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK
                    && !string.IsNullOrWhiteSpace(fbd.SelectedPath))
                {
                    UnfoldSettings.SettingsManager.OutputDirectory = fbd.SelectedPath;
                    TBCustomDirectory.Text = fbd.SelectedPath;
                }
            }
        }

        /// <summary>
        /// The three sub-directory choices store 0, 1 and 2. Load uses these same values as the
        /// CBSubDirectories index.
        /// </summary>
        private void CBNoSubDirectories_Selected(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.CreateOutputSubDirectories = 0;
        }

        private void CBCreateSubDirectories_Selected(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.CreateOutputSubDirectories = 1;
        }

        private void CBCreateSubDirectoriesAF_Selected(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.CreateOutputSubDirectories = 2;
        }

        #endregion
        #region General
        /// <summary>
        /// The new wheel direction is stored and applied at once to the open views, without waiting
        /// for OK.
        /// </summary>
        private void CBMouseWheel_Checked(object sender, RoutedEventArgs e)
        { 
            UnfoldSettings.SettingsManager.AskForReverseMouseWheel = true;
            SetZoomMouseWheel(true);
           
        }

        private void CBMouseWheel_Unchecked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.AskForReverseMouseWheel = false;
            SetZoomMouseWheel(false);
        }
       
        /// <summary>
        /// Forwards the wheel direction to the three user controls held by the main view model.
        /// Only _MainVM is checked for null, so currentUC, currentUC_OS and currentUF must all be
        /// set when this runs.
        /// </summary>
        private void SetZoomMouseWheel(bool bRevert)
        {
            if (_MainVM != null)
            {
                _MainVM.currentUC.SetZoomMouseWheel(bRevert);
                _MainVM.currentUC_OS.SetZoomMouseWheel(bRevert);
                _MainVM.currentUF.SetZoomMouseWheel(bRevert);
            }
        }

        /// <summary>
        /// Each Checked/Unchecked pair from here on writes its flag to SettingsManager at once,
        /// without waiting for OK. Load reads the same properties when it sets each box.
        /// </summary>
        private void CBUseKeyWordsDetection_Checked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.AskForKeyWordsDetection = true;
        }

        private void CBUseKeyWordsDetection_Unchecked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.AskForKeyWordsDetection = false;
        }

        private void CBUseArtificialIntelligenceDetection_Checked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.AskForArtificialIntelligenceDetection = true;
        }

        private void CBUseArtificialIntelligenceDetection_Unchecked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.AskForArtificialIntelligenceDetection = false;
        }

        private void CBPreviewHandlers_Checked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.AskForPreviewHandlers = true;
        }

        private void CBPreviewHandlers_Unchecked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.AskForPreviewHandlers = false;
        }

        private void CBRepairHoles_Checked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.UseAutoRepairHolesRepair = true;
        }

        private void CBRepairHoles_Unchecked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.UseAutoRepairHolesRepair = false;
        }

        private void CBUseArtificialIntelligenceQuantity_Checked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.AskForArtificialIntelligenceQuantity = true;
        }

        private void CBUseArtificialIntelligenceQuantity_Unchecked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.AskForArtificialIntelligenceQuantity = false;
        }

        /// <summary>
        /// The protective-film choice stores 0 for the smallest surface and 1 for the biggest.
        /// These match the values Load tests.
        /// </summary>
        private void PutOnTheSmallestSurface_Checked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.PutProtectiveFilmBatch = 0;
        }

        private void PutOnTheBiggestSurface_Checked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.PutProtectiveFilmBatch = 1;
        }
        /// <summary>
        /// The CSV separator stores 0 for semicolon and 1 for tabulation. Load maps these same
        /// values back to the two radio buttons.
        /// </summary>
        private void RBCSVSeparatorSemiColon_Checked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.CSVSeparator = 0;
        }

        private void RBCSVSeparatorTabulation_Checked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.CSVSeparator = 1;
        }
        private void CBUseAdvancedSectionAnalysis_Checked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.AskForAdvancedSectionAnalysis = true;
        }

        private void CBUseAdvancedSectionAnalysis_Unchecked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.AskForAdvancedSectionAnalysis = false;
        }

        private void CBCheckPartVolume_Checked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.CheckPartVolumeAfterConversion = true;
        }

        private void CBCheckPartVolume_Unchecked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.CheckPartVolumeAfterConversion = false;
        }

        private void CBAddDetectedPartsToLogFile_Checked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.AddDetectedPartsToLogFile = true;
        }

        private void CBAddDetectedPartsToLogFile_Unchecked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.AddDetectedPartsToLogFile = false;
        }

        private void CBAddNotUnfoldedPartsToLogFile_Checked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.AddNotUnfoldedPartsToLogFile = true;
        }

        private void CBAddNotUnfoldedPartsToLogFile_Unchecked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.AddNotUnfoldedPartsToLogFile = false;
        }

        private void CBUseAutoSaveForDetection_Checked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.UseAutoSaveForDetection = true;
        }

        private void CBUseAutoSaveForDetection_Unchecked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.UseAutoSaveForDetection = false;
        }

        private void CBUseAutoQLUReading_Checked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.UseAutoQLUReading = true;
        }

        private void CBUseAutoQLUReading_Unchecked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.UseAutoQLUReading = false;
        }

        private void CBCreateQLUAtLoadingOfBigFiles_Checked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.CreateQLUAtLoadingOfBigFiles = true;
        }

        private void CBCreateQLUAtLoadingOfBigFiles_Unchecked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.CreateQLUAtLoadingOfBigFiles = false;
        }

        /// <summary>
        /// The assembly-part naming choice stores 0 or 1, which is also the
        /// CBDXFFileNameAssemblyParts index that Load restores.
        /// </summary>
        private void DXF_UsePartName_Selected(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.DXFFileNameAssemblyParts = 0;
        }
        private void DXF_UseSTEPAndPartName(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.DXFFileNameAssemblyParts = 1;
        }

        /// <summary>
        /// The single-part naming choice stores 0 or 1, which is also the CBDXFFileNameOnlyOnePart
        /// index that Load restores.
        /// </summary>
        private void DXF_UseOnlyOnePart0_Selected(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.DXFFileNameOnlyOnePart = 0;
        }

        private void DXF_UseOnlyOnePart1_Selected(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.DXFFileNameOnlyOnePart = 1;
        }

        /// <summary>
        /// Fills the preview labels of both DXF naming combos from localized sample STEP and part
        /// names. Option 0 of each combo shows one sample name plus ".dxf". Option 1 shows the name
        /// built by GetFullCurrentBlockNameWithoutExtensionSub. Its two calls differ only in the
        /// third argument: true for the single-part preview, false for the assembly-part preview.
        /// </summary>
        private void UpdateGUIWithDXFSeparator()
        {
            string sFileName = UnfoldFileFormat.ViewportFileName.GetFullCurrentBlockNameWithoutExtensionSub(
                ZalnoBex.LocalizationResources.WOptions_CB_DXF_UseSTEPName,
                ZalnoBex.LocalizationResources.WOptions_CB_DXF_UsePartName,
                true,
                true);
            string sFileNamePartsOnly = UnfoldFileFormat.ViewportFileName.GetFullCurrentBlockNameWithoutExtensionSub(
                ZalnoBex.LocalizationResources.WOptions_CB_DXF_UseSTEPName,
                ZalnoBex.LocalizationResources.WOptions_CB_DXF_UsePartName,
                false,
                true);

            TB_UseOnlyOnePart0.Text = ZalnoBex.LocalizationResources.WOptions_CB_DXF_UseSTEPName + ".dxf";
            TB_UseOnlyOnePart1.Text = sFileName + ".dxf";
            TB_UseAssemblyParts0.Text = ZalnoBex.LocalizationResources.WOptions_CB_DXF_UsePartName + ".dxf";
            TB_UseAssemblyParts1.Text = sFileNamePartsOnly + ".dxf";
        }
        /// <summary>
        /// Runs on every keystroke. It stores the raw separator text, including an empty one, and
        /// rebuilds the previews.
        /// </summary>
        private void TBDXFFileNameSeparator_TextChanged(object sender, TextChangedEventArgs e)
        {
            UnfoldSettings.SettingsManager.DXFFileNameSeparator = TBDXFFileNameSeparator.Text;
            UpdateGUIWithDXFSeparator();
        }
        #endregion
        #region Draw Unfolding items
        /// <summary>
        /// Each drawing toggle below stores its flag immediately. Load reads the same properties to
        /// set the boxes when the window opens.
        /// </summary>
        private void CBUnfoldFileDrawBuildingLines_Checked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.UnfoldFileDrawBuildingLines = true;
        }

        private void CBUnfoldFileDrawBuildingLines_Unchecked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.UnfoldFileDrawBuildingLines = false;
        }

        private void CBUnfoldFileDrawFoldingLines_Checked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.UnfoldFileDrawFoldingLines = true;
        }

        private void CBUnfoldFileDrawFoldingLines_Unchecked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.UnfoldFileDrawFoldingLines = false;
        }

        private void CBUnfoldFileDrawVeContactLines_Checked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.UnfoldFileDrawVeContactLines = true;
        }

        private void CBUnfoldFileDrawVeContactLines_Unchecked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.UnfoldFileDrawVeContactLines = false;
        }

        private void CBUnfoldFileDrawBoundingRectangle_Checked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.UnfoldFileDrawBoundingRectangle = true;
        }

        private void CBUnfoldFileDrawBoundingRectangle_Unchecked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.UnfoldFileDrawBoundingRectangle = false;
        }

        private void CBUnfoldFileDrawDimensions_Checked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.UnfoldFileDrawDimensions = true;
        }

        private void CBUnfoldFileDrawDimensions_Unchecked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.UnfoldFileDrawDimensions = false;
        }

        private void CBUnfoldFileDrawCartouche_Checked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.UnfoldFileDrawCartouche = true;
        }

        private void CBUnfoldFileDrawCartouche_Unchecked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.UnfoldFileDrawCartouche = false;
        }

        private void CBUnfoldFileDrawCirclesAndArcsInfos_Checked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.UnfoldFileDrawCirclesAndArcsInfos = true;
        }

        private void CBUnfoldFileDrawCirclesAndArcsInfos_Unchecked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.UnfoldFileDrawCirclesAndArcsInfos = false;
        }
        

        #endregion
        #region Quotation

        /// <summary>
        /// Both Yes and No route through SetQuotationExportSheetMetal, so the loaded-flag guard
        /// covers both.
        /// </summary>
        private void RBQuotationExportSheetMetalYes_Checked(object sender, RoutedEventArgs e)
        {
            SetQuotationExportSheetMetal(true);
        }

        private void RBQuotationExportSheetMetalNo_Checked(object sender, RoutedEventArgs e)
        {
            SetQuotationExportSheetMetal(false);
        }

        /// <summary>
        /// Does nothing until Load has finished. After that it stores the flag, and when a main
        /// view model exists, forwards the choice only for the four LufMode values tested. Any
        /// other mode changes the setting alone.
        /// </summary>
        private void SetQuotationExportSheetMetal(bool bEnable)
        {
            if (!_bIsLoaded)
            {
                return;
            }
            UnfoldSettings.SettingsManager.UseQuotationExportSheetMetalProduct = bEnable;
            if (_MainVM != null)
            {
                if (UnfoldSettings.SettingsManager._eLufMode == UnfoldSettings.LufMode.TPC
                    || UnfoldSettings.SettingsManager._eLufMode == UnfoldSettings.LufMode.Profirst
                    || UnfoldSettings.SettingsManager._eLufMode == UnfoldSettings.LufMode.Tube
                    || UnfoldSettings.SettingsManager._eLufMode == UnfoldSettings.LufMode.UCW)
                {
                    _MainVM.SetExportSheetMetal(bEnable);
                }
            }
        }

        private void RBQuotationExportTubeYes_Checked(object sender, RoutedEventArgs e)
        {
            SetQuotationExportTube(true);
        }

        private void RBQuotationExportTubeNo_Checked(object sender, RoutedEventArgs e)
        {
            SetQuotationExportTube(false);
        }

        /// <summary>
        /// Does nothing until Load has finished. After that it stores the tube export flag and
        /// reruns the licence check. Unlike the sheet-metal setter, it does not call the view
        /// model.
        /// </summary>
        private void SetQuotationExportTube(bool bEnable)
        {
            if (!_bIsLoaded)
            {
                return;
            }
            UnfoldSettings.SettingsManager.UseQuotationExportTubeProduct = bEnable;
            
           
            UpdateQuotationLicenceVisibility();
        }

        /// <summary>
        /// These two handlers have no loaded-flag guard. When Load sets the Yes button, they write
        /// the value that was just read from the settings.
        /// </summary>
        private void RBQuotationExportOthersProductsYes_Checked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.UseQuotationExportOthersProducts = true;
        }

        private void RBQuotationExportOthersProductsNo_Checked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.UseQuotationExportOthersProducts = false;
        }

        /// <summary>
        /// Only ever disables the tube and other-products controls when the level is not Tube.
        /// Nothing here re-enables them, so a later call with a Tube level leaves them as they are.
        /// </summary>
        private void UpdateQuotationLicenceVisibility()
        {
            if (UnfoldSettings.SettingsManager.LevelType != UnfoldSettings.LType.Tube)
            {
                LabelQuotationExportTube.IsEnabled = false;
                RBQuotationExportTubeYes.IsEnabled = false;
                RBQuotationExportTubeNo.IsEnabled = false;
                LabelQuotationExportOthersProducts.IsEnabled = false;
                RBQuotationExportOthersProductsYes.IsEnabled = false;
                RBQuotationExportOthersProductsNo.IsEnabled = false;
            }
        }
        #endregion

        /// <summary>
        /// Opens the part-detection window modally. This options window waits until it closes.
        /// </summary>
        private void BtnEditDatabaseConfiguration_Click(object sender, RoutedEventArgs e)
        {
            WPartDetection part = new WPartDetection();
            if (part != null)
            {
                part.ShowDialog();
            }
        }

       
        /// <summary>
        /// These warning and export toggles are stored immediately, the same way as the
        /// General-region flags.
        /// </summary>
        private void CBDisplayWarningMessageHolesInVeContactArea_Checked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.DisplayWarningMessageHolesInVeContactArea = true;
        }

        private void CBDisplayWarningMessageHolesInVeContactArea_Unchecked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.DisplayWarningMessageHolesInVeContactArea = false;
        }

        private void CBExport3DWriteQuantityInFileName_Checked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.Export3DWriteQuantityInFileName = true;
        }

        private void CBExport3DWriteQuantityInFileName_Unchecked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.Export3DWriteQuantityInFileName = false;
        }

        /// <summary>
        /// The five hole-in-fold combo items map to processes 0 to 4. Each goes through
        /// UpdateHoleInFoldGUI, which also stores the index.
        /// </summary>
        private void WOptions_HoleInFold0_Selected(object sender, RoutedEventArgs e)
        {
            UpdateHoleInFoldGUI(0);
        }

        private void WOptions_HoleInFold1_Selected(object sender, RoutedEventArgs e)
        {
            UpdateHoleInFoldGUI(1);
        }

        private void WOptions_HoleInFold2_Selected(object sender, RoutedEventArgs e)
        {
            UpdateHoleInFoldGUI(2);
        }

        private void WOptions_HoleInFold3_Selected(object sender, RoutedEventArgs e)
        {
            UpdateHoleInFoldGUI(3);
        }

        private void WOptions_HoleInFold4_Selected(object sender, RoutedEventArgs e)
        {
            UpdateHoleInFoldGUI(4);
        }

        /// <summary>
        /// Stores the crack thickness as raw text. No parsing or range check is done here, unlike
        /// the volume tolerance box.
        /// </summary>
        private void TBHoleInFold_CrackSheetThicknessMax_TextChanged(object sender, TextChangedEventArgs e)
        {
            UnfoldSettings.SettingsManager.UnfoldFileHoleInFoldCrackSheetThicknessMax = TBHoleInFold_CrackSheetThicknessMax.Text;
        }
        /// <summary>
        /// Stores the process index and shows the three crack-related controls only for process 2.
        /// For example, 2 makes them Visible, while 0, 1, 3 and 4 collapse them. Hidden controls
        /// keep their values and their stored settings.
        /// </summary>
        private void UpdateHoleInFoldGUI(int iProcess)
        {
            UnfoldSettings.SettingsManager.UnfoldFileHoleInFoldProcess = iProcess;
            Visibility visibility = iProcess == 2 ? Visibility.Visible : Visibility.Collapsed;
            TBHoleInFold_CrackSheetThicknessMaxText.Visibility = visibility;
            TBHoleInFold_CrackSheetThicknessMax.Visibility = visibility;
            CBUnfoldFileHoleInFoldCrackSetOblongWidthToUnfoldedLength.Visibility = visibility;
        }

        /// <summary>
        /// STEP unit checking is stored immediately, like the other General flags.
        /// </summary>
        private void CBCheckStepFileUnits_Checked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.UseSTEPFileCheckUnits  = true;
        }

        private void CBCheckStepFileUnits_Unchecked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.UseSTEPFileCheckUnits = false;
        }

        /// <summary>
        /// This flag belongs to the crack option and is visible only for process 2, but it is
        /// stored whenever it is toggled.
        /// </summary>
        private void CBUnfoldFileHoleInFoldCrackSetOblongWidthToUnfoldedLength_Checked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.UnfoldFileHoleInFoldCrackSetOblongWidthToUnfoldedLength = true;
        }

        private void CBUnfoldFileHoleInFoldCrackSetOblongWidthToUnfoldedLength_Unchecked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.UnfoldFileHoleInFoldCrackSetOblongWidthToUnfoldedLength = false;
        }

        /// <summary>
        /// Runs on each keystroke. StringProcess.GetDouble parses the text, and values from 0 up to
        /// but not including 50 are accepted. For example, "12.5" is saved and the background is
        /// reset to TabCheck's background. "50" or "-1" turns the box red and leaves the last
        /// accepted value in the settings.
        /// </summary>
        private void TbVolumeCheckAuthorizedTolerance_TextChanged(object sender, TextChangedEventArgs e)
        {
            string sText = TbVolumeCheckAuthorizedTolerance.Text;
            double dVal = UnfoldSettings.StringProcess.GetDouble(sText);
            if (dVal >= 0 && dVal < 50)
            {
                TbVolumeCheckAuthorizedTolerance.Background = TabCheck.Background;
                UnfoldSettings.SettingsManager.VolumeCheckAuthorizedTolerance = dVal;
            }
            else
            {
                TbVolumeCheckAuthorizedTolerance.Background = Brushes.Red;
            }
        }
    }
}
