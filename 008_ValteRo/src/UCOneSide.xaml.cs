/*
 * Drives the one-side conversion panel in two stages: first the user validates a selection, then a
 * creation panel lets them set sheet thickness, normals and folds, and produce the object. Load
 * builds the control once, wires it to the shared view model's object-selection viewport and
 * subscribes to fold-edit state changes from OneSideMode. On later Load calls it only resets the
 * invert-design radio button. Nearly every handler forwards to that viewport, and the output
 * method and auto-repair choices are written straight into SettingsManager.
 */
namespace ValteRo
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using RalnefenUnfoldCore;
    using CysaDex;
    using UnfoldSettings;
    using ZalnoBex;
    /// <summary>
    /// Logique d'interaction pour UCOneSide.xaml
    /// </summary>
    public partial class UCOneSide : UserControl
    {
        ///////////////////////////////////////////////////////////////////////////////////
        #region Attributes

        private UCFObjectSelection _OSViewport;

        #endregion

        ///////////////////////////////////////////////////////////////////////////////////
        #region Private

        // viewmodel
        private ViewModelLogic MainVM;

        // internal
          private bool _isLoaded;

        #endregion

        ///////////////////////////////////////////////////////////////////////////////////
        #region Load

        public void Load()
        {
            // A repeat Load only re-checks the invert-design option and keeps everything else,
            // including which panel is showing, as it was.
            if (_isLoaded)
            {
                RBInvertDesign.IsChecked = true;

                return;
            }

            // Unlike the message box control, InitializeComponent runs before the view model is
            // bound here.
            InitializeComponent();

            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // binding viewmodel 
                ViewModelLocator mainLocator = new ViewModelLocator();
                DataContext = mainLocator.ViewModelLogicSettings;  // default binding, can be overridden by use of VMview.Datacontext
                MainVM = DataContext as ViewModelLogic;

                if (MainVM != null)
                {
                    // Every GUI handler below goes through this viewport. The handlers without a
                    // null check assume Load ran outside design mode and found a view model.
                    _OSViewport = MainVM.currentUC_OS;

                    // OneSideMode reports which fold edit is allowed, and EditFoldChanged turns
                    // that into button states.
                    OneSideMode._OneSideEditFoldChanged += EditFoldChanged;
                }
            }

            // The control starts hidden, and Load never makes it visible itself.
            Visibility = Visibility.Collapsed;

            // The stored index follows the same mapping the three CBOutput handlers write: 0 auto,
            // 1 middle, 2 opposite fold.
            CBOutput.SelectedIndex = UnfoldSettings.SettingsManager.OneSideCreationMethod;

            _isLoaded = true;
        }

        #endregion

        ///////////////////////////////////////////////////////////////////////////////////
        #region Constructor

        public UCOneSide()
        {
            _isLoaded = false;
        }

        #endregion

        ///////////////////////////////////////////////////////////////////////////////////
        #region Internal functions

        public void ResetGUI()
        {
            SwitchGUI(true);
        }

        /// <summary>
        /// Exactly one of the two stages is visible: true shows the selection panel only, false
        /// shows the creation panel only.
        /// </summary>
        private void SwitchGUI(bool bOnlySelection)
        {
            SelectionPanel.Visibility = bOnlySelection ? Visibility.Visible : Visibility.Collapsed;
            CreatePanel.Visibility = bOnlySelection ? Visibility.Collapsed : Visibility.Visible;
        }

        #endregion

        ///////////////////////////////////////////////////////////////////////////////////
        #region GUI

        /////////////////////// SELECTION //////////////////////
        private void ButtonValidateSelection_Click(object sender, RoutedEventArgs e)
        {
            double _dSheetThickness;
            // A result of -1 or lower means the selection was rejected, so the control stays on
            // the selection stage and nothing is updated.
            if (_OSViewport.OneSideModeValidateSelection(out _dSheetThickness) > -1)
            {
                // Assigning Text raises the TextBox's TextChanged event, so if that event is wired
                // to TbSheetThickness_TextChanged, the detected thickness is also sent back to the
                // viewport.
                TbSheetThickness.Text = StringProcess.GetString(_dSheetThickness);
                SwitchGUI(false);
                UserInfo0.Content = LocalizationResources.UserInfoOneSide03;
            }
        }

        /// <summary>
        /// Each output choice saves its method index and asks the viewport to rebuild the preview
        /// with it.
        /// </summary>
        private void CBOutput_AutoSelected(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.OneSideCreationMethod = 0;  // 0 = auto
            _OSViewport.UpdateObject();
        }
        private void CBOutput_MiddleSelected(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.OneSideCreationMethod = 1;  // 1 = middle
            _OSViewport.UpdateObject();
        }
        private void CBOutput_OppositeSelected(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.OneSideCreationMethod = 2;  // 2 = opposite fold
            _OSViewport.UpdateObject();
        }

        private void ButtonCreateObject_Click(object sender, RoutedEventArgs e)
        {
          	_OSViewport.OneSideModeConvert();
        }

        #region Direction

        private void TbSheetThickness_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The text is parsed and sent to the viewport on every edit, including partial input
            // while the user is typing.
            double _dSheetThickness = StringProcess.GetDouble(TbSheetThickness.Text);
            _OSViewport.SetSheetThickness(_dSheetThickness);
        }

        private void DisplayNormalsUnChecked(object sender, RoutedEventArgs e)
        {
            _OSViewport.DisplayNormals(false);
        }
        private void DisplayNormalsChecked(object sender, RoutedEventArgs e)
        {
            _OSViewport.DisplayNormals(true);
        }

		private void ButtonInvertNormalsOnSelection_Click(object sender, RoutedEventArgs e)
        {
            _OSViewport.InvertNormalsOnSelection();
        }

        private void AutoRepairChecked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.OneSideAutoRepair = true;
        }
        private void AutorepairUnChecked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.OneSideAutoRepair = false;
        }

        private void RBEditNormals_Checked(object sender, RoutedEventArgs e)
        {
            SetEditFoldLocation(false);
        }

        private void RBEditFolds_Checked(object sender, RoutedEventArgs e)
        {
            SetEditFoldLocation(true);
        }

        /// <summary>
        /// True enters fold-location editing and false returns to normal editing, with the matching
        /// hint text and group box shown.
        /// </summary>
        private void SetEditFoldLocation(bool bEnable)
        {
            // set flag de sélection sur location fold
            if (_OSViewport != null)
            {
                _OSViewport.ButtonOneSideEditFoldLocation(bEnable);

                // Both fold buttons start disabled here and stay so until EditFoldChanged reports
                // what the current pick allows. Leaving the mode does not touch them.
                if (bEnable)
                {
                    ButtonCreateFold.IsEnabled = false;
                    ButtonDeleteFold.IsEnabled = false;

                    UserInfo0.Content = LocalizationResources.UserInfoOneSide04;
                    GBEditFoldLocation.Visibility = Visibility.Visible;
                }
                else
                {
                    UserInfo0.Content = LocalizationResources.UserInfoOneSide03;
                    GBEditFoldLocation.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Maps the reported state to buttons: 0 disables both, 1 enables create only, 2 enables
        /// delete only. Any other value leaves the buttons unchanged.
        /// </summary>
        private void EditFoldChanged(IntEventArgs args)
        {
            if (args._iValue == 0)
            {
                ButtonCreateFold.IsEnabled = false;
                ButtonDeleteFold.IsEnabled = false;
            }
            else if (args._iValue == 1)
            {
                ButtonCreateFold.IsEnabled = true;
                ButtonDeleteFold.IsEnabled = false;
            }
            else if (args._iValue == 2)
            {
                ButtonCreateFold.IsEnabled = false;
                ButtonDeleteFold.IsEnabled = true;
            }
        }

        private void ButtonCreateFold_Click(object sender, RoutedEventArgs e)
        {
            if (_OSViewport != null)
            {
                // True asks the viewport to create a fold at the picked location;
                // ButtonDeleteFold_Click passes false to delete one.
                _OSViewport.OneSideEditFold(true);
            }
        }

        private void ButtonDeleteFold_Click(object sender, RoutedEventArgs e)
        {
            if (_OSViewport != null)
            {
                _OSViewport.OneSideEditFold(false);
            }
        }
        #endregion

        #endregion
    }
}
