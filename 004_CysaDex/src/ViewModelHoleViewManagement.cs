/*
 * Exposes four view commands that forward straight to the design control held by the owning
 * ViewModelHoles: RotateViewRight, RotateViewLeft, SymViewX and SymViewY. Each command is created
 * on the first read of its property, the same instance is returned afterwards, and all four can
 * always execute.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;

namespace CysaDex
{
    public class ViewModelHoleViewManagement : ViewModelBase
    {
        private ViewModelHoles _VMMainSettings;
        #region Constructor
        /// <summary>
        /// The owner is the only route to the design control, so the commands depend on this
        /// constructor; the parameterless one leaves _VMMainSettings null.
        /// </summary>
        public ViewModelHoleViewManagement(ViewModelHoles vm)
        {
            _VMMainSettings = vm;
        }
        public ViewModelHoleViewManagement()
        {
        }
        #endregion

     

        private RelayCommand _CMDRotateRight;
        public RelayCommand CMDRotateRight
        {
            get
            {
                // The ?? keeps one RelayCommand per property, so bindings that read it repeatedly
                // get the same object.
                return _CMDRotateRight
                    ?? (_CMDRotateRight = new RelayCommand(ExecuteCMDRotateRight, CanExecuteCMDRotateRight));
            }
        }

        private void ExecuteCMDRotateRight()
        {
            // currentUC is read when the command runs, so it acts on whatever control the owner
            // holds at that moment, not the one present at construction.
            _VMMainSettings.currentUC.RotateViewRight();
        }

        private bool CanExecuteCMDRotateRight()
        {
            // Always true, so a control bound to this command is never disabled by it.
            return true;
        }
        private RelayCommand _CMDRotateLeft;
        public RelayCommand CMDRotateLeft
        {
            get
            {
                return _CMDRotateLeft
                    ?? (_CMDRotateLeft = new RelayCommand(ExecuteCMDRotateLeft, CanExecuteCMDRotateLeft));
            }
        }

        private void ExecuteCMDRotateLeft()
        {

            _VMMainSettings.currentUC.RotateViewLeft();
        }

        private bool CanExecuteCMDRotateLeft()
        {
            return true;
        }
        private RelayCommand _CMDSymX;
        public RelayCommand CMDSymX
        {
            get
            {
                return _CMDSymX
                    ?? (_CMDSymX = new RelayCommand(ExecuteCMDSymX, CanExecuteCMDSymX));
            }
        }

        private void ExecuteCMDSymX()
        {
            _VMMainSettings.currentUC.SymViewX();
        }

        private bool CanExecuteCMDSymX()
        {
            return true;
        }
        private RelayCommand _CMDSymY;
        public RelayCommand CMDSymY
        {
            get
            {
                return _CMDSymY
                    ?? (_CMDSymY = new RelayCommand(ExecuteCMDSymY, CanExecuteCMDSymY));
            }
        }

        private void ExecuteCMDSymY()
        {
            _VMMainSettings.currentUC.SymViewY();
        }

        private bool CanExecuteCMDSymY()
        {
            return true;
        }
    }
}
