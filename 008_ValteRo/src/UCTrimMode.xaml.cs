/*
 * Hosts the trim-mode controls and forwards their toggles to TrimMode. Load builds the XAML once
 * and, outside the designer, keeps the view model's current design control as _DesignViewport. The
 * plane toggle shows or hides the all-objects checkbox and the flip button, switches TrimMode's
 * plane mode and hides the design control's trim text boxes. The all-objects checkbox sets scene
 * mode, and the flip button flips the plane.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ViewModelLocator = CysaDex.ViewModelLocator;
using ViewModelLogic = CysaDex.ViewModelLogic;
using System.Windows.Media.Media3D;
using UnfoldSettings;
using RalnefenUnfoldCore;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Timers;

namespace ValteRo
{
    /// <summary>
    /// Interaction logic for UCTrimMode.xaml
    /// </summary>
    public partial class UCTrimMode : UserControl
    {
        private UCFDesign _DesignViewport;
        private ViewModelLogic MainVM;

        private bool _isLoaded;

        public void Load()
        {
            if (_isLoaded)
            {
                return;
            }

            // load the content
            InitializeComponent();

            // init view model
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                var viewModelLocator = new ViewModelLocator();
                this.DataContext = viewModelLocator.ViewModelLogicSettings;                     // Required in UC

                // get view model reference
                MainVM = DataContext as ViewModelLogic;

                if(MainVM != null)
                {
                    // The design control is read only once here, so a later change to currentUC is
                    // not picked up by this control.
                    _DesignViewport = MainVM.currentUC;
                }
            }

            // set is loaded
            _isLoaded = true;
        }

        public UCTrimMode()
        {
            _isLoaded = false;
            // empty constructor
        }

        private void PlaneModeChecked(object sender, RoutedEventArgs e)
        {
            // The null checks matter because a toggle checked in XAML can raise this handler
            // during InitializeComponent, before the elements named after it exist.
            if (TrimAllObjectsCheckBox != null)
            {
                TrimAllObjectsCheckBox.Visibility = Visibility.Visible;
            }
            if (TrimFlipPlaneButton != null)
            {
                TrimFlipPlaneButton.Visibility = Visibility.Visible;
            }

            // True selects plane mode; the unchecked handler passes false.
            TrimMode.SetTrimMode(true);

            // The trim text boxes are hidden whichever way the mode switches.
            SetTextboxesUnvisible();
        }

        private void PlaneModeUnchecked(object sender, RoutedEventArgs e)
        {
            if (TrimAllObjectsCheckBox != null)
            {
                TrimAllObjectsCheckBox.Visibility = Visibility.Hidden;
            }
            if (TrimFlipPlaneButton != null)
            {
                TrimFlipPlaneButton.Visibility = Visibility.Hidden;
            }

            TrimMode.SetTrimMode(false);

            SetTextboxesUnvisible();
        }

        private void SetTextboxesUnvisible()
        {
            // Does nothing when no design control was found at load time.
            if (_DesignViewport != null)
            {
                _DesignViewport.SetTrimTextboxesUnvisible();
            }
        }

        private void AllObjectsChecked(object sender, RoutedEventArgs e)
        {
            TrimMode.SetTrimSceneMode(true);
        }

        private void AllObjectsUnchecked(object sender, RoutedEventArgs e)
        {
            TrimMode.SetTrimSceneMode(false);
        }

        #region Button Flip Plane

        /// <summary>
        /// Mouse-down and Click each flip the plane on their own; which of them fires depends on
        /// the XAML wiring.
        /// </summary>
        private void FlipButtonMouseDown(object sender, MouseButtonEventArgs e)
        {
            TrimMode.FlipPlane();
        }

        private void FlipButtonClick(object sender, RoutedEventArgs e)
        {
            TrimMode.FlipPlane();
        }

        #endregion Button Flip Plane
    }
}
