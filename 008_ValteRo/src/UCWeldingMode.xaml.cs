/*
 * Runs the welding settings panel and keeps its text boxes and the welding mode of the
 * object-selection viewport in sync in both directions. Values set by the core arrive through the
 * static WeldingMode events and are written into the text boxes, while user edits are parsed and
 * pushed back through the SetWelding…FromGUI methods. Load must run once first to build the XAML,
 * subscribe those events and restore the creation mode and delete-mode choices. Creation type and
 * delete mode are changed through the combo box and radio buttons, with the delete mode stored in
 * SettingsManager.
 */
using RalnefenUnfoldCore;
using CysaDex;
using ZalnoBex;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using UnfoldFileFormat;
using UnfoldSettings;

namespace ValteRo
{
    public partial class UCWeldingMode : UserControl
    {
        ///////////////////////////////////////////////////////////////////////////////////
        #region Attributes

        private UCFObjectSelection _OSViewport;

        #endregion

        ///////////////////////////////////////////////////////////////////////////////////
        #region Private

        // viewmodel
        private ViewModelLogic MainVM;

        /// <summary>
        /// Makes Load build the control and subscribe to the welding events only once.
        /// </summary>
        private bool _isLoaded;

        #endregion

        ///////////////////////////////////////////////////////////////////////////////////
        #region Load

        public void Load()
        {
            // A repeat Load only resets the creation-mode combo box to its first entry.
            if (_isLoaded)
            {
                CBWeldingCreationMode.SelectedIndex = 0;
                return;
            }

            InitializeComponent();

            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // binding viewmodel 
                ViewModelLocator mainLocator = new ViewModelLocator();
                DataContext = mainLocator.ViewModelLogicSettings;  // default binding, can be overridden by use of VMview.Datacontext
                MainVM = DataContext as ViewModelLogic;

                if (MainVM != null)
                {
                    _OSViewport = MainVM.currentUC_OS;

                    // These four subscriptions are static events on WeldingMode, so the control's
                    // handlers are called no matter which welding mode instance raises them.
                    RalnefenUnfoldCore.WeldingMode._WeldingMode_WeldingThicknessChanged += WeldingThicknessChanged;
                    RalnefenUnfoldCore.WeldingMode._WeldingMode_WeldingLengthChanged += WeldingLengthChanged;
                    RalnefenUnfoldCore.WeldingMode._WeldingMode_WeldingSpacingChanged += WeldingSpacingChanged;
                    RalnefenUnfoldCore.WeldingMode._WeldingMode_UserInfoChanged += WeldingUserInfoChanged;

                    CBWeldingCreationMode.SelectedIndex = 0;

                    // Exactly one of the two delete-mode radio buttons is checked, matching the
                    // stored setting.
                    RBWeldingDeleteChain.IsChecked = UnfoldSettings.SettingsManager.QuotationWeldingDeleteAllChain;
                    RBWeldingDeleteOneItem.IsChecked = (!UnfoldSettings.SettingsManager.QuotationWeldingDeleteAllChain);

                }
            }

            Visibility = Visibility.Collapsed;

            _isLoaded = true;
        }

        #endregion

        ///////////////////////////////////////////////////////////////////////////////////
        #region Constructor

        public UCWeldingMode()
        {
            _isLoaded = false;
        }

        #endregion

        ///////////////////////////////////////////////////////////////////////////////////
        #region Internal functions

        public void ResetGUI()
        {
        }

        #endregion

        ///////////////////////////////////////////////////////////////////////////////////
        #region GUI
		
		#region Welding settings
        /////////////////////// CALLBACKS //////////////////////

        private void WeldingThicknessChanged(DoubleEventArgs args)
        {
            // Writing Text here raises TextChanged too, so a value that comes from the core is
            // parsed and passed back to SetWeldingThicknessFromGUI.
            TbWeldingThickness.Text = args._dValue.ToString();
        }

        private void TbWeldingThickness_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every push back to the core needs both the viewport and its welding mode. Without
            // them the edit stays only in the text box.
            if (_OSViewport != null && _OSViewport._weldingMode != null)
            {
                double _dThickness = StringProcess.GetDouble(TbWeldingThickness.Text);
                _OSViewport._weldingMode.SetWeldingThicknessFromGUI(_dThickness);
            }
        }

        /// <summary>
        /// Length follows the same round trip as thickness: an event from the core fills the box,
        /// and TbWeldingLength_TextChanged sends the value back.
        /// </summary>
        private void WeldingLengthChanged(DoubleEventArgs args)
        {
            TbWeldingLength.Text = args._dValue.ToString();
        }

        private void TbWeldingLength_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_OSViewport != null && _OSViewport._weldingMode != null)
            {
                double _dLength = StringProcess.GetDouble(TbWeldingLength.Text);
                _OSViewport._weldingMode.SetWeldingLengthFromGUI(_dLength);
            }
        }

        /// <summary>
        /// Hint text from the welding mode replaces the control's user-info label directly.
        /// </summary>
        private void WeldingUserInfoChanged(StringEventArgs args)
        {
            UserInfo0.Content = args._sValue;
        }

        #endregion

        ///////////////////////////////////////////////////////////////////////////////////

        #region Welding delete settings

        /////////////////////// Welding Spacing //////////////////////

        private void TbWeldingSpacing_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Spacing is synchronised the same way as thickness and length, with
            // WeldingSpacingChanged below filling the box from the core.
            if (_OSViewport != null && _OSViewport._weldingMode != null)
            {
                double _dSpacing = StringProcess.GetDouble(TbWeldingSpacing.Text);
                _OSViewport._weldingMode.SetWeldingSpacingFromGUI(_dSpacing);
            }
        }

        private void WeldingSpacingChanged(DoubleEventArgs args)
        {
            TbWeldingSpacing.Text = args._dValue.ToString();
        }

        /////////////////////// DELETE MODE //////////////////////

        private void RBWeldingDeleteChain_Checked(object sender, RoutedEventArgs e)
        {
            // Checking a delete-mode radio button writes the choice to the setting straight away;
            // no viewport is needed.
            UnfoldSettings.SettingsManager.QuotationWeldingDeleteAllChain = true;
        }
        private void RBWeldingDeleteOneItem_Checked(object sender, RoutedEventArgs e)
        {
            UnfoldSettings.SettingsManager.QuotationWeldingDeleteAllChain = false;
        }

        #endregion

        ///////////////////////////////////////////////////////////////////////////////////

        #region Creation Type

        /////////////////////// SELECTION //////////////////////
        private void CBWeldingManualSelected(object sender, RoutedEventArgs e) { SetCreationType(WeldingCreationType.MANUAL); }
        /// <summary>
        /// Each combo-box item maps to one WeldingCreationType, and the matching change is made in
        /// SetCreationType.
        /// </summary>
        private void CBWeldingSemiAutoSelected(object sender, RoutedEventArgs e) { SetCreationType(WeldingCreationType.SEMIAUTO); }

        private void SetCreationType(WeldingCreationType creationType)
        {
            if (_OSViewport != null && _OSViewport._weldingMode != null)
            {
                // The semi-auto group is shown only for SEMIAUTO. Both the visibility and the
                // mode change are skipped when no welding mode is available.
                GBWeldingSemiAuto.Visibility = creationType == WeldingCreationType.SEMIAUTO
                                               ? Visibility.Visible
                                               : Visibility.Collapsed;

                _OSViewport._weldingMode.SetCreationType(creationType);
            }
        }

        /// <summary>
        /// Runs the semi-automatic welding process on the current welding mode; its settings group
        /// is visible only when SEMIAUTO is selected.
        /// </summary>
        private void Button_ProcessSemiAuto(object sender, RoutedEventArgs e)
        {
            if (_OSViewport != null && _OSViewport._weldingMode != null)
            {
                _OSViewport._weldingMode.ProcessSemiAuto();
            }
        }

        #endregion

        #endregion
    }
}
