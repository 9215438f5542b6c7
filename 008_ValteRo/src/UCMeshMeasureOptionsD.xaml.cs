/*
 * Mesh measurement options panel shared by two hosts that set Tag to "FoldTab" or "OSTab". Each
 * handler uses the Tag to choose both the settings field in UnfoldSettings.SettingsManager and the
 * view model control, currentUC or currentUC_OS, and does nothing for any other Tag. Load must run
 * first: it builds the XAML, sets MainVM and restores the checkbox and radio state, while the
 * handlers write changes back to the settings and apply them to the view.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ValteRo
{
    public partial class UCMeshMeasureOptionsD : UserControl
    {
        /// <summary>
        /// Assigned only by Load outside design mode; handlers that touch the view check it for
        /// null.
        /// </summary>
        private CysaDex.ViewModelLogic MainVM;
        /// <summary>
        /// Set once Load completes, so repeated Load calls are ignored.
        /// </summary>
        private bool _isLoaded;                
        /// <summary>
        /// Same deferred setup as the other panels. The keep flag is restored from the OS settings
        /// when the Tag is "OSTab" and from the fold-tab (D) settings otherwise; the mode always
        /// comes from the fold-tab (D) settings.
        /// </summary>
        public void Load()
        {
            if (_isLoaded) 
                return;
            InitializeComponent();
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                var locator = new CysaDex.ViewModelLocator();
                this.DataContext = locator.ViewModelLogicSettings;
                MainVM = this.DataContext as CysaDex.ViewModelLogic;
            }
            this.Visibility = Visibility.Hidden;
            CheckBoxKeepMeasures.IsChecked = (Tag as string) == "OSTab"
                ? UnfoldSettings.SettingsManager.MeshMeasureOSKeep
                : UnfoldSettings.SettingsManager.MeshMeasureDKeep;
            // Mode 0 selects the distance button and any other value selects angle, matching the
            // codes 0 and 1 that the radio handlers pass to ChangeMeshMeasureMode.
            if (UnfoldSettings.SettingsManager.MeshMeasureDMode == 0)
                RBDistance.IsChecked = true;
            else
                RBAngle.IsChecked = true;
            _isLoaded = true;
        }

        /// <summary>
        /// InitializeComponent is deferred to Load, so named elements such as CheckBoxKeepMeasures
        /// are null until then.
        /// </summary>
        public UCMeshMeasureOptionsD()
        {            
            _isLoaded = false;
        }

        private void CheckBoxKeepMeasures_Checked(object sender, RoutedEventArgs e)
        {
            SetValue(true);
        }
        private void CheckBoxKeepMeasures_Unchecked(object sender, RoutedEventArgs e)
        {
            SetValue(false);
        }
        /// <summary>
        /// Saves the keep flag only; with a null or unrecognised Tag nothing is stored. It does not
        /// need MainVM, so it also works in design mode.
        /// </summary>
        private void SetValue(bool bValue)
        {
            if (Tag != null)
            {
                if ((Tag as string) == "FoldTab")
                    UnfoldSettings.SettingsManager.MeshMeasureDKeep = bValue;
                else if ((Tag as string) == "OSTab")
                    UnfoldSettings.SettingsManager.MeshMeasureOSKeep = bValue;
            }
        }

        /// <summary>
        /// Clears the measures on the control for this panel's tab; before Load, MainVM is null and
        /// nothing happens.
        /// </summary>
        private void ButtonMMClear_Click(object sender, RoutedEventArgs e)
        {
            if (Tag != null && MainVM != null)
            {
                if ((Tag as string) == "FoldTab")
                    MainVM.currentUC.ResetMeasures();
                else if ((Tag as string) == "OSTab")
                    MainVM.currentUC_OS.ResetMeasures();
            }
        }

        /// <summary>
        /// Distance mode is sent as code 0.
        /// </summary>
        private void RBDistChecked(object sender, RoutedEventArgs e)
        {
            if (Tag != null && MainVM != null)
            {
                if ((Tag as string) == "FoldTab")
                    MainVM.currentUC.ChangeMeshMeasureMode(0);
                else if ((Tag as string) == "OSTab")
                    MainVM.currentUC_OS.ChangeMeshMeasureMode(0);
            }
        }

        /// <summary>
        /// Angle mode is sent as code 1.
        /// </summary>
        private void RBAngleChecked(object sender, RoutedEventArgs e)
        {
            if (Tag != null && MainVM != null)
            {
                if ((Tag as string) == "FoldTab")
                    MainVM.currentUC.ChangeMeshMeasureMode(1);
                else if ((Tag as string) == "OSTab")
                    MainVM.currentUC_OS.ChangeMeshMeasureMode(1);
            }
        }

        /// <summary>
        /// Saves the bounding-box flag for the tab and shows the box at once; without MainVM the
        /// setting is not saved either.
        /// </summary>
        private void CheckBoxShowBoundingBox_Checked(object sender, RoutedEventArgs e)
        {
            if (Tag != null && MainVM != null)
            {
                if ((Tag as string) == "FoldTab")
                {
                    // The FoldTab panel stores its flag in the Design bounding-box setting.
                    UnfoldSettings.SettingsManager.MeshMeasureDesignShowBoundingBox = true;
                    MainVM.currentUC.ShowBoundingBox(true);
                }
                else if ((Tag as string) == "OSTab")
                {
                    UnfoldSettings.SettingsManager.MeshMeasureOSShowBoundingBox = true;
                    MainVM.currentUC_OS.ShowBoundingBox(true);
                }
            }
        }

        /// <summary>
        /// Mirror of the Checked handler: clears the same tab's setting and hides the box, again
        /// only once MainVM is set.
        /// </summary>
        private void CheckBoxShowBoundingBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (Tag != null && MainVM != null)
            {
                if ((Tag as string) == "FoldTab")
                {
                    UnfoldSettings.SettingsManager.MeshMeasureDesignShowBoundingBox = false;
                    MainVM.currentUC.ShowBoundingBox(false);
                }
                else if ((Tag as string) == "OSTab")
                {
                    UnfoldSettings.SettingsManager.MeshMeasureOSShowBoundingBox = false;
                    MainVM.currentUC_OS.ShowBoundingBox(false);
                }
            }
        }

    }
}
