/*
 * Drives a profile-mode settings panel. Load builds the XAML once, binds a view model from a new
 * locator and restores the base pattern and the inverted original-size checkbox from
 * UserMode.ProfilModeSet. Each time the grid becomes visible, the VE table from SettingsManager is
 * loaded in reverse and tied to a scrollbar, whose position writes a row's radius into the radius
 * text box. Editing that box stores the parsed radius in SettingsManager._settings and shows the
 * matching VE value or "-". Pattern and checkbox handlers update ProfilModeSet and ask the view
 * model's current design control to redraw.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using UnfoldSettings;
using StringProcess = UnfoldSettings.StringProcess;
using ViewModelLocator = CysaDex.ViewModelLocator;
using ViewModelLogic = CysaDex.ViewModelLogic;
using System.Globalization;
using System.Windows.Data;
using System.Collections.Generic;
using RalnefenUnfoldCore;

namespace ValteRo
{
    public partial class UCProfilMode : UserControl
    {
        private ViewModelLogic _MainVM;
        /// <summary>
        /// Holds the VE rows in reverse of the order GetVESettings returns, so scrollbar position i
        /// selects _VElines[i]; it stays null until the grid first becomes visible, and the scroll
        /// and VE lookups check for that.
        /// </summary>
        private List<VELineSettings> _VElines;
        private NumberStyles _styleDouble;
        /// <summary>
        /// Radius text is parsed with the invariant culture after commas are replaced, so "2,5" and
        /// "2.5" both give 2.5 whatever the system locale.
        /// </summary>
        private IFormatProvider _provider;
        private bool _isLoaded;

        public void Load()
        {
            if (_isLoaded)
            {
                // A repeated Load only resyncs the combo box with the stored pattern index;
                // everything else was set up on the first call.
                CBProfilBasePattern.SelectedIndex = UserMode.ProfilModeSet.ProfilBasePattern;
                return;
            }

            InitializeComponent();
            _styleDouble = NumberStyles.Float;                                              // float value
            _provider = CultureInfo.InvariantCulture;

            // The default brush is read from TbWidth's XAML background, so this must follow
            // InitializeComponent; the text handlers restore it after a commit or revert.
            defBr = TbWidth.Background;

            var viewModelLocator = new ViewModelLocator();
            this.DataContext = viewModelLocator.ViewModelLogicSettings;                     // Required in UC

            // get view model reference
            _MainVM = DataContext as ViewModelLogic;

            CBProfilBasePattern.SelectedIndex = UserMode.ProfilModeSet.ProfilBasePattern;
            // The checkbox shows the inverse of ProfileRectangleUseOrig; if this assignment raises
            // Checked or Unchecked, the handler inverts it back and stores the same value.
            ProfileRectangleOrigCB.IsChecked = !UserMode.ProfilModeSet.ProfileRectangleUseOrig;

            // set is loaded
            _isLoaded = true;
        }

        public UCProfilMode()
        {
            _isLoaded = false;
            // empty constructor
        }

        /// <summary>
        /// White is used only until Load replaces it with TbWidth's background.
        /// </summary>
        Brush defBr = Brushes.White;

        #region Text

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Return pushes the typed text into the bound source and clears the highlight; Escape
            // reloads the text from the source, which discards the edit.
            if (e.Key == Key.Return || e.Key == Key.Return)
            {
                try
                {
                    // With no Text binding, be is null and the resulting exception is swallowed by
                    // the empty catch, so the background stays as it was.
                    BindingExpression be = ((TextBox)sender).GetBindingExpression(TextBox.TextProperty);
                    be.UpdateSource();

                    ((TextBox)sender).Background = defBr;
                }
                catch
                {
                }
            }
            else if (e.Key == Key.Escape)
            {
                try
                {
                    BindingExpression be = ((TextBox)sender).GetBindingExpression(TextBox.TextProperty);
                    be.UpdateTarget();

                    ((TextBox)sender).Background = defBr;
                }
                catch
                {
                }
            }
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                BindingExpression be = ((TextBox)sender).GetBindingExpression(TextBox.TextProperty);
                // Leaving the box without pressing Return reloads the text from the source, so an
                // uncommitted edit is lost.
                be.UpdateTarget();

                ((TextBox)sender).Background = defBr;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Set green background if text is not equal to binding source
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                BindingExpression be = ((TextBox)sender).GetBindingExpression(TextBox.TextProperty);
                // Reads the bound value by reflection using the binding path as a single property
                // name; a dotted path or a null value throws and is swallowed.
                object o = be.DataItem.GetType().GetProperty(be.ParentBinding.Path.Path).GetValue(be.DataItem, null);
                // Compares as strings: a source value of 2.5 with the text "2.50" turns the box
                // green even though the numbers are equal.
                if (o.ToString() != ((TextBox)sender).Text)
                {
                    ((TextBox)sender).Background = Brushes.LightGreen;
                }
                else
                {
                    ((TextBox)sender).Background = defBr;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Set the radius value and update the VE-Information
        /// </summary>
        private void TBProfilRadiusValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            double tmpD;
            string tempS = TBProfilRadiusValue.Text.Replace(",", ".");
            // The TryParse result is ignored; on failure tmpD is 0, so empty or invalid text
            // stores a radius of 0 and looks up the VE for 0.
            double.TryParse(tempS, _styleDouble, _provider, out tmpD);

            SettingsManager._settings.dInteriorRadius = tmpD;

            // Runs on every text change, including those made by SetRadiusValue, which is how the
            // scrollbar updates the VE field.
            UpdateVEInformation(tmpD);
        }

        #endregion Text

        /// <summary>
        /// VE-Scrollbar was changed
        /// </summary>
        private void SB_VeValue_Scroll(object sender, ScrollEventArgs e)
        {
            if (_VElines != null)
            {
                int nIndex = (int)e.NewValue;

                // The value is truncated to an int and range-checked, which also covers an empty
                // list, where Maximum is -1.
                if ((nIndex > -1) && (nIndex < _VElines.Count))
                {
                    SetRadiusValue(_VElines[nIndex]._dIR);
                }
            }
        }

        #region R-VE

        /// <summary>
        /// Init Radius and VE after visibility changed
        /// </summary>
        private void InitRadiusAndVE()
        {
            List<VELineSettings> _tempVElines;                                                        // VE list from resources

            _tempVElines = SettingsManager.GetVESettings(false, SettingsManager._settings.Ep, true);

            _VElines = new List<VELineSettings>();

            // Reverses the order; for example, rows A, B, C become C, B, A, so scrollbar position
            // 0 selects the last row returned.
            for (int i = _tempVElines.Count - 1; i > -1; i--)
            {
                _VElines.Add(_tempVElines[i]);
            }

            SB_VeValue.Minimum = 0;
            SB_VeValue.Maximum = _VElines.Count - 1;
            SB_VeValue.SmallChange = 1;

            // Rewriting the stored radius raises TextChanged when the text actually changes, which
            // refreshes the VE field against the newly loaded list.
            SetRadiusValue(SettingsManager._settings.dInteriorRadius);
        }

        /// <summary>
        /// Set the rounded radius into the radius text box
        /// </summary>
        private void SetRadiusValue(double dInteriorRadius)
        {
            // Negative radii are ignored and the text box keeps its current text.
            if (dInteriorRadius >= 0)
            {
                // Rounds to two decimals, for example 3.14159 becomes 3.14, before StringProcess
                // formats it.
                double roundedR = Math.Round(dInteriorRadius, 2);

                TBProfilRadiusValue.Text = StringProcess.GetString(roundedR);
            }
        }

        /// <summary>
        /// Set the VE value for the given radius
        /// </summary>
        private void UpdateVEInformation(double dInteriorRadius)
        {
            if (_VElines != null)
            {
                int nMin = -1;

                for (int i = 0; i < _VElines.Count; i++)
                {
                    // Takes the first row whose radius is strictly within 0.01, for example 2.5
                    // matches a row radius of 2.505 but not 2.52; the two-decimal rounding in
                    // SetRadiusValue stays within this tolerance.
                    if (Math.Abs(_VElines[i]._dIR - dInteriorRadius) < 0.01)
                    {
                        nMin = i;
                        break;
                    }
                }

                if (nMin > -1)
                {
                    TBProfilVeValue.Text = StringProcess.GetString(_VElines[nMin]._dVE);
                }
                else
                {
                    TBProfilVeValue.Text = "-";
                }
            }
        }

        /// <summary>
        /// Init Radius and VE after visibility changed
        /// </summary>
        private void Grid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                // Reloads only when the grid turns visible, so each showing picks up the current
                // Ep setting.
                if (((bool?)e.NewValue).GetValueOrDefault(false))
                {
                    InitRadiusAndVE();
                }
            }
        }

        #endregion R-VE


        private void ProfilBasePattern_Single_Selected(object sender, RoutedEventArgs e)
        {
            // Stores 0 for a single pattern and hides the rectangle length boxes; Hidden keeps
            // their layout space.
            UserMode.ProfilModeSet.ProfilBasePattern = 0;

            ProfilRectangleLengthTB1.Visibility = Visibility.Hidden;
            ProfilRectangleLengthTB2.Visibility = Visibility.Hidden;
            ProfilRectangleLengthTB3.Visibility = Visibility.Hidden;

            // Redraws only when the view model and its current design control exist.
            if ((_MainVM != null) &&
                (_MainVM.currentUC != null))
            {
                _MainVM.currentUC.DrawProfilPattern();
            }
        }

        private void ProfilBasePattern_Rectangle_Selected(object sender, RoutedEventArgs e)
        {
            UserMode.ProfilModeSet.ProfilBasePattern = 1;

            ProfilRectangleLengthTB1.Visibility = Visibility.Visible;
            ProfilRectangleLengthTB2.Visibility = Visibility.Visible;
            ProfilRectangleLengthTB3.Visibility = Visibility.Visible;

            if ((_MainVM != null) &&
                (_MainVM.currentUC != null))
            {
                _MainVM.currentUC.DrawProfilPattern();
            }
        }

        private void ProfileRectangleOrigCB_Checked(object sender, RoutedEventArgs e)
        {
            ProfileRectangleOrigCB_Changed(true);
        }

        private void ProfileRectangleOrigCB_Unchecked(object sender, RoutedEventArgs e)
        {
            ProfileRectangleOrigCB_Changed(false);
        }

        private void ProfileRectangleOrigCB_Changed(bool bValue)
        {
            // Stored inverted: a checked box means the original rectangle is not used.
            UserMode.ProfilModeSet.ProfileRectangleUseOrig = !bValue;

            if ((_MainVM != null) &&
                (_MainVM.currentUC != null))
            {
                _MainVM.currentUC.DrawProfilPattern();
            }
        }
    }
}
