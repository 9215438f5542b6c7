/*
 * Edit-radius panel: picking an EditRadius row selects it in the design viewport and fills a split
 * group from the Ve lines of the current thickness setting. The radius, border and part-count text
 * boxes feed each other: a change in one recomputes the others through ProcSurfaceObjectList, and
 * CheckEntries then colours the boxes and decides whether a split may run. _bSplitValueChanging
 * keeps these cross updates from re-entering, while the Ve scrollbar drives the radius box by
 * index into _VElines. Setup runs only once the dispatcher is idle, so the named controls exist
 * only after Load.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using RalnefenUnfoldCore;
using CysaDex;
using UnfoldFileFormat;
using UnfoldSettings;

namespace ValteRo
{
    public partial class UCEditMode : UserControl
    {
        /// <summary>
        /// Design viewport taken from the view model in Load; stays null if the DataContext is not
        /// a ViewModelLogic.
        /// </summary>
        private UCFDesign _DesignViewport;
        private ViewModelLogic MainVM;
        /// <summary>
        /// Copy of the part-count box's starting background, used to restore any of the three split
        /// boxes after a red or orange warning.
        /// </summary>
        private SolidColorBrush _defaultBrush;
        /// <summary>
        /// Set while one split text-box handler writes the other boxes, so their TextChanged
        /// handlers return at once instead of recomputing back.
        /// </summary>
        private bool _bSplitValueChanging;
        /// <summary>
        /// Ve lines in reverse order of SettingsManager.GetVESettings; null until
        /// UpdateSplitInformation first gets past the minimum-radius check, possibly empty
        /// afterwards, and the scrollbar value is an index into it.
        /// </summary>
        private List<VELineSettings> _VElines;
        /// <summary>
        /// Invariant float parsing with a dot as decimal separator; callers replace commas first,
        /// so "2,5" and "2.5" both give 2.5.
        /// </summary>
        private NumberStyles _styleDouble;
        private IFormatProvider _provider;
        /// <summary>
        /// Guards the multi-row Ve copy, since assigning SelectedSuggestedRadius on other rows can
        /// raise the combo SelectionChanged again.
        /// </summary>
        private bool _bIsProcessingMultipleSelectionOnComboboxes;

        private void Load()
        {
            InitializeComponent();

            this._bSplitValueChanging = false;
            this._styleDouble = NumberStyles.Float;
            this._provider = CultureInfo.InvariantCulture;
            this._bIsProcessingMultipleSelectionOnComboboxes = false;

            // In the designer no view model or viewport is wired, and the split group keeps its
            // XAML state.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                ViewModelLocator VMLocator = new ViewModelLocator();
                this.DataContext = VMLocator.ViewModelLogicSettings;

                this.MainVM = this.DataContext as ViewModelLogic;
                if (this.MainVM != null)
                {
                    this._DesignViewport = this.MainVM.currentUC;
                    this._DesignViewport.WarningBordMiniChanged += this.WarningBordMiniChanged;
                }

                this.TBSplitNbPartsValue.Text = "2";
                // Cloned after the default text is set; this is the brush CheckEntries puts back
                // when a box is no longer flagged.
                this._defaultBrush = this.TBSplitNbPartsValue.Background.Clone() as SolidColorBrush;
                this._VElines = null;

                this.PD_CBSuggestedRadius.SelectedIndex = UserMode.UseSuggestedRadius;

                // Called explicitly because setting SelectedIndex raises SelectionChanged only
                // when the index really changes.
                this.UpdateEditRadiusState();
                
                // The split group stays disabled and faded until a row with a usable radius is
                // selected.
                this.GBSplitFold.IsEnabled = false;
                this.GBSplitFold.Opacity = 0.25;
            }
        }

        private void Init()
        {
            // Load, and so InitializeComponent, runs later at ApplicationIdle priority; until then
            // the named controls, MainVM and the viewport are null.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(delegate { this.Load(); }));
        }

        public UCEditMode()
        {
	        this.Init();
        }

        //**************************************************************
        private void ListView_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            bool bSplitIsEnable = false;
            // Only a newly added EditRadius item counts; deselecting everything, or any other item
            // type, disables the split group and resets the radius box to 0.
            if (this._DesignViewport != null && e.AddedItems.Count > 0 && e.AddedItems[0].GetType().Name == "EditRadius")
            {
                EditRadius param = e.AddedItems[0] as EditRadius;
                this._DesignViewport.EditRadiusObjectSelected(param.SRadiusName);

                bSplitIsEnable = this.UpdateSplitInformation(param);
            }

            this.GBSplitFold.IsEnabled = bSplitIsEnable;
            this.GBSplitFold.Opacity = bSplitIsEnable ? 1.0 : 0.25;

            if (!bSplitIsEnable)
            {
                this.TBSplitRadiusValue.Text = "0";
            }
        }

        //**************************************************************
        private void DataGrid_KeyDown(object sender, KeyEventArgs e)
        {
            if (sender != null)
            {
                DataGrid DtaGrid = (sender as DataGrid);
                // Any key pressed while an EditRadius row is selected re-enables both compute
                // buttons in the view model.
                if (DtaGrid != null && DtaGrid.SelectedItem != null && DtaGrid.SelectedItem.GetType().Name == "EditRadius")
                {
                    this.MainVM.BtnComputeEditRadiusIsEnable = true;
                    this.MainVM.BtnComputeEditRadiusSuggestedIsEnable = true;
                }
            }
        }

        //**************************************************************
        private void WarningBordMiniChanged(StringEventArgs args)
        {
            // Null arguments or values leave the previous warning text in place.
            if (args != null && args._sValue != null)
            {
                this.WarningBordMini.Text = args._sValue;
            }
        }

        //**************************************************************
        private bool UpdateSplitInformation(EditRadius param)
        {
            // Returns true only when the split group can be enabled: the row's radius reaches
            // SplitRadiusMinSize and the Ve list for the current thickness is not empty.
            bool bRes = false;
            if (param != null)
            {
                double dCurrentRadius;

                // update Ve information -----------------------------------
                Settings settings = SettingsManager.ReadSettings(true);

                // A value that fails to parse leaves 0, which is then checked against the minimum
                // like any other radius.
                string s = param.SRadiusValue.Replace(",", ".");
                double.TryParse(s, this._styleDouble, this._provider, out dCurrentRadius);

                // Check if we hit the minimum of a part radius
                if (dCurrentRadius < SettingsManager.SplitRadiusMinSize)
                {
                    return bRes;
                }

                List<VELineSettings> ves = SettingsManager.GetVESettings(false, settings.Ep, true);

                // Update VelineSetting with the radius value computed in radiale ratio
                this._VElines = new List<VELineSettings>();
                int iCurrentIndex = -1;
                // Walks ves backwards, so _VElines[0] is the last entry of ves; iCurrentIndex
                // marks the line whose inner radius, as text, equals the row's selected
                // suggestion, and if several match the one earliest in ves wins.
                for (int i = ves.Count - 1; i >= 0; --i)
                {
                    this._VElines.Add(ves[i]);
                    string sIR = StringProcess.GetString(ves[i]._dIR);
                    if (sIR == param.SelectedSuggestedRadius.SSuggestedRadius)
                    {
                        iCurrentIndex = this._VElines.Count - 1;
                    }
                }

                // No Ve lines for this thickness leaves splitting disabled.
                if (this._VElines.Count == 0)
                {
                    return bRes;
                }

                this.SB_VeValue.Minimum = 0;
                // The list is not empty here, so the maximum is at least 0 and entry 0 exists.
                this.SB_VeValue.Maximum = this._VElines.Count - 1;
                this.SB_VeValue.SmallChange = 1.0;
                // Writing the radius box raises its TextChanged, which fills Ve, scrollbar, border
                // and part count through UpdateTB when the view model has a selected row; without
                // a matching suggestion the first Ve line's radius is used.
                this.TBSplitRadiusValue.Text = (iCurrentIndex > -1) ? param.SelectedSuggestedRadius.SSuggestedRadius : StringProcess.GetString(this._VElines[0]._dIR);

                int iNbParts;
                // Used here only to recolour the boxes; its result and outputs are ignored and the
                // method reports true regardless.
                this.CheckEntries(out dCurrentRadius, out iNbParts);
                bRes = true;
            }

            return bRes;
        }

        //**************************************************************
        private bool CheckEntries(out double dRadius, out int iNbParts)
        {
            // Reads the three split boxes, colours them and returns whether a split may run: red
            // marks a blocking error (fewer than one part, or an unknown radius of 0 or less),
            // orange only a warning that still returns true. With _VElines null nothing is checked
            // and both outputs are 0.
            bool bRes;
            if (this._VElines != null)
            {
                bRes = true;
                double dBorder;
                NumberStyles style = NumberStyles.Float;
                IFormatProvider provider = CultureInfo.InvariantCulture;
                string s;

                s = this.TBSplitRadiusValue.Text.Replace(",", ".");
                double.TryParse(s, style, provider, out dRadius);
                s = this.TBSplitBorderValue.Text.Replace(",", ".");
                double.TryParse(s, style, provider, out dBorder);
                // Parsed with the current culture; text that is not an integer gives 0 and so the
                // red case.
                int.TryParse(this.TBSplitNbPartsValue.Text, out iNbParts);

                if (iNbParts < 1)
                {
                    this.TBSplitNbPartsValue.Background = Brushes.Red;
                    bRes = false;
                }
                else
                {
                    this.TBSplitNbPartsValue.Background = this._defaultBrush;
                }

                // Find index in the VELines array from the radius value
                int iIndex = -1;
                // Exact double comparison; if several lines share the radius the last index wins.
                for (int i = 0; i < this._VElines.Count; ++i)
                {
                    if (this._VElines[i]._dIR == dRadius)
                    {
                        iIndex = i;
                    }
                }

                // Selected item || first item
                double dMininumBorder;
                if (iIndex > -1)
                {
                    dMininumBorder = this._VElines[iIndex]._dMF;
                    this.TBSplitRadiusValue.Background = this._defaultBrush;
                }
                else
                {
                    // An unknown radius has no line-specific minimum border, so 10000 is used and
                    // any smaller border is flagged orange.
                    dMininumBorder = 10000;
                    if (dRadius <= 0)
                    {
                        this.TBSplitRadiusValue.Background = Brushes.Red;
                        bRes = false;
                    }
                    else
                    {
                        this.TBSplitRadiusValue.Background = Brushes.Orange;
                    }
                }

                // Example: a line with _dIR 2.5 and _dMF 8 and a border of 6 turns the border
                // orange, yet the method still returns true when the part count is at least 1.
                if (dBorder < dMininumBorder)
                {
                    this.TBSplitBorderValue.Background = Brushes.Orange;
                }
                else
                {
                    this.TBSplitBorderValue.Background = this._defaultBrush;
                }
            }
            else
            {
                bRes = false;
                dRadius = 0;
                iNbParts = 0;
            }

            return bRes;
        }

        //**************************************************************
        private void BtnDivideFold_Click(object sender, RoutedEventArgs e)
        {
            EditRadius item = this.MainVM.EditRadiusSelectedItem;
            if (item != null)
            {
                UCFObjectSelection ucos = this.MainVM.currentUC_OS;

                double dValue;
                int iValue;
                // Runs the split only when CheckEntries passes, with the radius and part count it
                // parsed; orange warnings do not block it.
                if (this.CheckEntries(out dValue, out iValue))
                {
                    this._DesignViewport.ComputeSplitRadius(item.SRadiusName, dValue, iValue, ucos);
                }
            }
        }

        private void TBSplitBorderValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            EditRadius item = this.MainVM.EditRadiusSelectedItem;
            if (item != null && !this._bSplitValueChanging)
            {
                // Recursion check
                this._bSplitValueChanging = true;

                double dValue;
                int iValue;
                double dBorder;
                int iBorder;

                string s;
                s = this.TBSplitRadiusValue.Text.Replace(",", ".");
                double.TryParse(s, this._styleDouble, this._provider, out dValue);
                s = this.TBSplitBorderValue.Text.Replace(",", ".");
                double.TryParse(s, this._styleDouble, this._provider, out dBorder);
                // Border edited: the part count is recomputed from radius and border. Writing the
                // count below raises that box's TextChanged, which sees the flag and returns, so
                // the border is not recomputed back.
                iBorder = ProcSurfaceObjectList.GetSplitNbParts(item.SRadiusName, dValue, dBorder);
                this.TBSplitNbPartsValue.Text = iBorder.ToString();

                this.CheckEntries(out dValue, out iValue);

                this._bSplitValueChanging = false;
            }
        }

        private void TBSplitNbFoldsValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            EditRadius item = this.MainVM.EditRadiusSelectedItem;
            if (item != null && !this._bSplitValueChanging)
            {
                // Recursion check
                this._bSplitValueChanging = true;

                double dValue;
                int iValue;

                string s = this.TBSplitRadiusValue.Text.Replace(",", ".");
                double.TryParse(s, this._styleDouble, this._provider, out dValue);
                int.TryParse(this.TBSplitNbPartsValue.Text, out iValue);

                // Part count edited: the border is derived from radius and count; a count that
                // does not parse is passed on as 0.
                this.TBSplitBorderValue.Text = StringProcess.GetString(ProcSurfaceObjectList.GetBorder(item.SRadiusName, dValue, iValue));

                this.CheckEntries(out dValue, out iValue);

                this._bSplitValueChanging = false;
            }
        }

        private void TBSplitRadiusValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            EditRadius item = this.MainVM.EditRadiusSelectedItem;
            if (item != null && !this._bSplitValueChanging)
            {
                // Recursion check
                this._bSplitValueChanging = true;

                double dValue;
                int iValue;

                string s = this.TBSplitRadiusValue.Text.Replace(",", ".");
                double.TryParse(s, this._styleDouble, this._provider, out dValue);

                // Radius edited: UpdateTB rewrites Ve, scrollbar, border and count while the flag
                // blocks the border and count handlers.
                this.UpdateTB(item.SRadiusName, dValue);
                this.CheckEntries(out dValue, out iValue);

                this._bSplitValueChanging = false;
            }
        }

        //**************************************************************
        private void UpdateTB(string sRadiusName, double dRadiusValue)
        {
            // Shows the Ve line whose inner radius equals dRadiusValue exactly: its Ve text,
            // scrollbar index and _dMF as border. A radius with no line shows "-" and the
            // settings' dBordMini as border. The part count is then derived from whichever border
            // was chosen.
            if (this._VElines != null)
            {
                // Find selected radius information
                int index = -1;
                for (int i = 0; i < this._VElines.Count; ++i)
                {
                    if (this._VElines[i]._dIR == dRadiusValue)
                    {
                        index = i;
                    }
                }

                // Show radius information
                double dMaxBorder;
                if (index > -1)
                {
                    this.TBSplitVeValue.Text = StringProcess.GetString(this._VElines[index]._dVE);
                    this.SB_VeValue.Value = index;
                    dMaxBorder = this._VElines[index]._dMF;
                }
                else
                {
                    this.TBSplitVeValue.Text = "-";
                    this.SB_VeValue.Value = -1;
                    Settings settings = SettingsManager.ReadSettings(true);
                    dMaxBorder = settings.dBordMini;
                }

                // Update informations about border and number of parts
                this.TBSplitBorderValue.Text = StringProcess.GetString(dMaxBorder);
                this.TBSplitNbPartsValue.Text = ProcSurfaceObjectList.GetSplitNbParts(sRadiusName, dRadiusValue, dMaxBorder).ToString();
            }
        }

        private void SB_VeValue_Scroll(object sender, ScrollEventArgs e)
        {
            if(this._VElines != null)
            {
                // The scroll position is truncated to an index into _VElines; setting the radius
                // text runs TBSplitRadiusValue_TextChanged, which updates the other boxes.
                int index = (int)e.NewValue;
                if (index > -1 && index < this._VElines.Count)
                {
                    this.TBSplitRadiusValue.Text = StringProcess.GetString(this._VElines[index]._dIR);
                }
            }
        }

        private void PD_CBSuggestedRadius_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            this.UpdateEditRadiusState();
        }

        private void UpdateEditRadiusState()
        {
            // The combo can raise SelectionChanged while InitializeComponent is still assigning
            // named elements, so either may be null here.
            if (this.PD_CBSuggestedRadius != null && this.GBEditRadius != null)
            {
                if (this.PD_CBSuggestedRadius.SelectedIndex == 0) // none
                {
                    this.GBEditRadius.IsEnabled = false;
                }
                else
                {
                    this.GBEditRadius.IsEnabled = true;

                    // Choosing index 1 runs the suggested-radius computation at once; higher
                    // indexes only enable the group.
                    if (this.PD_CBSuggestedRadius.SelectedIndex == 1) // compute
                    {
                        this.MainVM.ExecuteComputeEditRadiusSuggested();
                    }
                }
            }
        }

        private void PD_SuggesteVeCombo_KeyDown(object sender, KeyEventArgs e)
        {
            if (e != null)
            {
                ComboBox combo = sender as ComboBox;

                // Selects the first item whose SSuggestedVe starts with the pressed key's enum
                // name, ignoring case, so the A key matches "a..." or "A..."; no match leaves the
                // selection as is.
                var match = combo.Items.Cast<SuggestedRadius>()
                .FirstOrDefault(i => i.SSuggestedVe.StartsWith(e.Key.ToString(), true, CultureInfo.InvariantCulture));
                if (match != null)
                {
                    combo.SelectedItem = match;
                }
            }
        }

        private void PD_SuggesteVeCombo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // With more than one row selected, the Ve chosen on the current row is copied to every
            // other selected row that offers a suggestion with the same SSuggestedVe text; rows
            // without one keep theirs.
            if (this.DGEditRadius.SelectedItems != null && this.DGEditRadius.SelectedItems.Count > 1 && !this._bIsProcessingMultipleSelectionOnComboboxes)
            {
                // Set before other rows are assigned, so combo changes they cause that re-enter
                // this handler are ignored.
                this._bIsProcessingMultipleSelectionOnComboboxes = true;

                EditRadius item2Process = this.DGEditRadius.CurrentItem as EditRadius;
                if (item2Process != null)
                {
                    foreach (EditRadius item in this.DGEditRadius.SelectedItems)
                    {
                        if (item != null && item != item2Process)
                        {
                            foreach (SuggestedRadius suggestedRadius in item.LSuggestedRadius)
                            {
                                if (suggestedRadius.SSuggestedVe == item2Process.SelectedSuggestedRadius.SSuggestedVe)
                                {
                                    item.SelectedSuggestedRadius = suggestedRadius;
                                    break;
                                }
                            }
                        }
                    }
                }

                this._bIsProcessingMultipleSelectionOnComboboxes = false;
            }
        }
    }
}
