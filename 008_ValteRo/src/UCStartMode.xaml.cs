/*
 * Shows a start-mode panel whose import label switches between a full caption and a demo caption.
 * The first Load logs, builds the XAML, subscribes to ApplicationContext.Import3DDemo and picks
 * the caption from SettingsManager.LevelType. Later changes arrive through that event, whose flag
 * alone chooses the caption.
 */
using System.Windows;
using System.Windows.Controls;
using UnfoldSettings;
using CysaDex;
using ViewModelLocator = CysaDex.ViewModelLocator;
using ViewModelLogic = CysaDex.ViewModelLogic;
using ZalnoBex;

namespace ValteRo
{
    /// <summary>
    /// Interaction logic for UCStartMode.xaml
    /// </summary>
    public partial class UCStartMode : UserControl
    {
        private bool _isLoaded;

        public void Load()
        {
            if (_isLoaded)
            {
                return;
            }
            LogCustomManager.WriteLog("UCStartMode: Load()", true);

            InitializeComponent();

            // Subscribing inside the guarded Load attaches one handler per control instance,
            // however often Load is called.
            ApplicationContext.Import3DDemo += Import3DModeChanged;

            var viewModelLocator = new ViewModelLocator();
            this.DataContext = viewModelLocator.ViewModelLogicSettings;                     // Required in UC

            ViewModelLogic MainVM = DataContext as ViewModelLogic;
            if (MainVM != null)
            {
                // Only the two rocrr_ap_net level types get the full import caption; any other
                // type gets the demo caption, and the label keeps its XAML text if the data
                // context is not a ViewModelLogic.
                Import3DLabel.Text = SettingsManager.LevelType == LType.rocrr_ap_net ||
                SettingsManager.LevelType == LType.rocrr_ap_net_demo ? LocalizationResources.ImportButton : LocalizationResources.ImportButtonDemo;
            }
            LogCustomManager.WriteLog("UCStartMode: " + Import3DLabel.Text, true);

            _isLoaded = true;
        }

        public UCStartMode()
        {
            _isLoaded = false;
            // empty constructor
        }

        /// <summary>
        /// Mode Demo/Import 3D changed
        /// </summary>
        /// <param name="args"></param>
        private void Import3DModeChanged(BoolEventArgs args)
        {
            // True selects the full import caption and false the demo caption, without consulting
            // LevelType.
            Import3DLabel.Text = args._bValue ? LocalizationResources.ImportButton : LocalizationResources.ImportButtonDemo;
        }
    }
}
