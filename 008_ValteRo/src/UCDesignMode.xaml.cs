/*
 * Builds this user control's XAML content lazily: the constructor only clears the loaded flag, and
 * the first Load call runs InitializeComponent while any later call returns at once.
 */
using System.Windows.Controls;
using RalnefenUnfoldCore;
using CysaDex;
using ViewModelLocator = CysaDex.ViewModelLocator;
using ViewModelLogic = CysaDex.ViewModelLogic;

namespace ValteRo
{
    public partial class UCDesignMode : UserControl
    {
        private bool _isLoaded;

        public void Load()
        {
            if (_isLoaded)
            {
                return;
            }

            InitializeComponent();

            // set is loaded
            _isLoaded = true;
        }

        public UCDesignMode()
        {
            _isLoaded = false;
            // empty constructor
        }
    }
}
