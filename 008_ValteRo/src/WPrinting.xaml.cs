/*
 * Collects the options for printing or exporting the view on the selected tab, either the fold tab
 * or the OS tab, and passes them to that view's InitPrint. The width and height fields start at
 * the view's own size and keep its aspect ratio: leaving one field recomputes the other. The
 * layout choice is written straight into the settings on each change. The page setup dialog works
 * on the print layout's print document and stores it back when confirmed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media;
using System.Drawing;
using System.Drawing.Imaging;
using DraleRix;
using CysaDex;
using System.Globalization;
using ValteRo;

namespace ValteRo
{
    public partial class WPrinting : System.Windows.Window
    {
        #region Members
        ViewModelLogic _MainVM;

        /// <summary>
        /// Created in Load around the print layout's print document; BtnPageSetup_Click relies on
        /// Load having run outside design mode.
        /// </summary>
        System.Windows.Forms.PrintDialog _printDialog;

        /// <summary>
        /// Float style with the invariant culture makes a dot the decimal separator; the size
        /// handlers turn commas into dots before parsing.
        /// </summary>
        NumberStyles _styleDouble;
        IFormatProvider _provider;

        /// <summary>
        /// Width divided by height of the selected view at load time, e.g. 800 by 600 gives
        /// 1.333...; it stays 0 when neither tab is selected.
        /// </summary>
        double _dRatioWH;
        #endregion
        #region Construct/Destruct
        private void Load()
        {
            InitializeComponent();

            // In the designer, no view model or print dialog is set up and the members keep their
            // defaults.
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                ViewModelLocator d = new ViewModelLocator();
                this.DataContext = d.ViewModelLogicSettings;
                _MainVM = this.DataContext as ViewModelLogic;

                _printDialog = new System.Windows.Forms.PrintDialog();
                _printDialog.Document = RalnefenUnfoldCore.PrintLayout._printDocument;

                // Index 1 of the layout combo means vectorized printing and index 0 the other
                // mode, matching CBLayOutType_SelectionChanged.
                CBLayOutType.SelectedIndex = (UnfoldSettings.SettingsManager.VectorizedPrinting) ? 1 : 0;

                TBTitleToDisplay.Text = _MainVM.FileName;

                _styleDouble = System.Globalization.NumberStyles.Float;
                _provider = System.Globalization.CultureInfo.InvariantCulture;
                if (_MainVM.FoldTabIsSelected)
                {
                    _dRatioWH = (double)(_MainVM.currentUC.Width) / _MainVM.currentUC.Height;
                    TBWidth.Text = _MainVM.currentUC.Width.ToString();
                    TBHeight.Text = _MainVM.currentUC.Height.ToString();
                }
                else if (_MainVM.OSTabIsSelected)
                {
                    _dRatioWH = (double)(_MainVM.currentUC_OS.Width) / _MainVM.currentUC_OS.Height;
                    TBWidth.Text = _MainVM.currentUC_OS.Width.ToString();
                    TBHeight.Text = _MainVM.currentUC_OS.Height.ToString();
                }
            }
        }

        public WPrinting()
        {
            Load();
        }

        #endregion
        #region Event callback

        private void BtnPageSetup_Click(object sender, RoutedEventArgs e)
        {
            if (_printDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Stores the dialog's document back into the print layout, so later prints use the
                // settings confirmed here.
                RalnefenUnfoldCore.PrintLayout._printDocument = _printDialog.Document;
            }
        }

        private void CBLayOutType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UnfoldSettings.SettingsManager.VectorizedPrinting = (CBLayOutType.SelectedIndex == 1) ? true : false;
        }

        private void CBDisplayTitle_Checked(object sender, RoutedEventArgs e)
        {
            TBTitleToDisplay.IsEnabled = true;
        }

        private void CBDisplayTitle_Unchecked(object sender, RoutedEventArgs e)
        {
            TBTitleToDisplay.IsEnabled = false;
        }

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            Print(true);
        }

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            Print(false);
        }

        /// <summary>
        /// bFileExport selects export (true) or printing (false). The title is null when the title
        /// checkbox is unchecked, and the size comes from the two text fields.
        /// </summary>
        private void Print(bool bFileExport)
        {
            if (_MainVM != null)
            {
                string sTitle = ((bool)CBDisplayTitle.IsChecked) ? TBTitleToDisplay.Text : null;

                double d;
                // A comma is turned into a dot, so "1200,6" parses as 1200.6; text that fails to
                // parse gives 0.
                double.TryParse(TBWidth.Text.Replace(",", "."), _styleDouble, _provider, out d);
                double h;
                double.TryParse(TBHeight.Text.Replace(",", "."), _styleDouble, _provider, out h);

                // Math.Round rounds halves to even, so 1200.6 gives 1201 and 2.5 gives 2.
                int iWidth = (int)Math.Round(d);
                int iHeight = (int)Math.Round(h);

                if (_MainVM.FoldTabIsSelected)
                {
                    _MainVM.currentUC.InitPrint(UnfoldSettings.SettingsManager.VectorizedPrinting, sTitle, (bool)CBDisplay3DBorder.IsChecked, bFileExport, new System.Drawing.Size(iWidth, iHeight));
                }
                else if (_MainVM.OSTabIsSelected)
                {
                    _MainVM.currentUC_OS.InitPrint(UnfoldSettings.SettingsManager.VectorizedPrinting, sTitle, (bool)CBDisplay3DBorder.IsChecked, bFileExport, new System.Drawing.Size(iWidth, iHeight));
                }
            }
        }

        private void TBWidth_LostFocus(object sender, RoutedEventArgs e)
        {
            double d;
            double.TryParse(TBWidth.Text.Replace(",", "."), _styleDouble, _provider, out d);

            // Keeps the aspect ratio: with the ratio 800/600, a width of 1000 gives a height of
            // 750.
            double h = d / _dRatioWH;

            TBHeight.Text = UnfoldSettings.StringProcess.GetString(Math.Round(h));

        }

        private void TBHeight_LostFocus(object sender, RoutedEventArgs e)
        {
            double d;
            double h;
            double.TryParse(TBHeight.Text.Replace(",", "."), _styleDouble, _provider, out h);

            // Inverse of the width handler: a height of 750 with the ratio 800/600 gives a width
            // of 1000.
            d = h * _dRatioWH;

            TBWidth.Text = UnfoldSettings.StringProcess.GetString(Math.Round(d));

        }
        #endregion
    }
}
