/*
 * Panel with a single edit-geometry button, built lazily by Load rather than the constructor; the
 * button asks the view model's current control to enter geometry editing.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ValteRo
{
    public partial class UCEditGeometry : UserControl
    {
        private CysaDex.ViewModelLogic MainVM;
        private bool _isLoaded;

        public void Load()
        {
            // Guards against building the XAML twice; every call after the first returns at once.
            if (_isLoaded) 
                return;
            InitializeComponent();
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                var locator = new CysaDex.ViewModelLocator();
                this.DataContext = locator.ViewModelLogicSettings;
                MainVM = this.DataContext as CysaDex.ViewModelLogic;
            }
            // The panel starts hidden, so whoever hosts it must make it visible.
            this.Visibility = Visibility.Hidden;
            _isLoaded = true;
        }
        public UCEditGeometry()
        {
            _isLoaded = false;
        }

        private void ButtonEditGeometry_Click(object sender, RoutedEventArgs e)
        {            
            // MainVM is only assigned in Load outside design mode, so this relies on Load having
            // run.
            MainVM.currentUC.EditGeometry(true);                        
        }
    }
}
