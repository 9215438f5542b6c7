/*
 * Coordinates hole creation. It holds the design control, builds the shape settings, copy settings
 * and view-management child view models with itself as owner, and turns user edits into calls on
 * the control. The Xpos and Ypos setters move the hole on the control, while SetPosition only
 * updates what is shown. LaunchHoleCreate starts create mode with an observer and replays both
 * children's settings, and the return command messages that observer until DisableHoleCreate
 * clears it.
 */
using RalnefenUnfoldCore;
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using log4net;

namespace CysaDex
{
    public class ViewModelHoles : ViewModelBase
    {
        #region Fields
        public const string XposPropertyName = "Xpos";
        public const string YposPropertyName = "Ypos";

        public const string HoleCopySettingsPropertyName = "HoleCopySettings";
       
        public const string HoleSettingsPropertyName = "HoleSettings";
       

        public const string EditorViewManagementPropertyName = "EditorViewManagement";

        /// <summary>
        /// Set only by LaunchHoleCreate and cleared by DisableHoleCreate, so it is null outside
        /// create mode.
        /// </summary>
        IModeTaskObserver _CurrentObserver;

        private UCFDesign _currentUC;
        private double _Xpos;
        private double _Ypos;

        private ViewModelHoleCopy _VMHoleCopySettings;

        private ViewModelHoleSettings _VMHoleSettings;

        private ViewModelHoleViewManagement _VMViewMgt;
        #endregion
        #region Constructor
        /// <summary>
        /// The control is stored first because the HoleSettings constructor at once selects the
        /// circle shape, whose RefreshCore reaches the control through currentUC; creating the
        /// children earlier would drop those initial parameters.
        /// </summary>
        public ViewModelHoles(UCFDesign ucfd)
        {
            _currentUC = ucfd;
            HoleSettings = new ViewModelHoleSettings(this);
            HoleCopySettings = new ViewModelHoleCopy(this);
            EditorViewManagement = new ViewModelHoleViewManagement(this);
        }
        #endregion
        #region Proprietes
        /// <summary>
        /// Replacing the control raises no notification and resends no settings; the children read
        /// it on each call.
        /// </summary>
        public UCFDesign currentUC
        {
            get 
            {
                return _currentUC;
            }
            set
            {
                _currentUC = value;
            }
        }

        public double Xpos
        {
            get
            {
                return _Xpos;
            }
            set
            {
                // Doubles are compared exactly; an unchanged value skips both the notification and
                // the move on the control.
                if (_Xpos == value)
                {
                    return;
                }

                RaisePropertyChanging(XposPropertyName);
                _Xpos = value;
                RaisePropertyChanged(XposPropertyName);
                // The control receives the new coordinate after bindings are notified, and
                // HoleLockMouse is then called on it.
                currentUC.SetHoleParameter(HoleParameterType.MovePointX, value);
                currentUC.HoleLockMouse();
            }
        }


        public double Ypos
        {
            get
            {
                return _Ypos;
            }
            set
            {
                if (_Ypos == value)
                {
                    return;
                }

                RaisePropertyChanging(YposPropertyName);
                _Ypos = value;
                RaisePropertyChanged(YposPropertyName);
                currentUC.SetHoleParameter(HoleParameterType.MovePointY, value);
                currentUC.HoleLockMouse();
            }
        }
      
        /// <summary>
        /// Updates the shown coordinates without the setters' side effects: no SetHoleParameter, no
        /// HoleLockMouse and no PropertyChanging. Values are rounded to three decimals, so 12.34567
        /// is shown as 12.346.
        /// </summary>
        public void SetPosition(double X,double Y)
        {
            _Xpos    = Math.Round(X,3);
            _Ypos    = Math.Round(Y,3);
            RaisePropertyChanged(XposPropertyName);
            RaisePropertyChanged(YposPropertyName);
        }
      
 
         
        public ViewModelHoleCopy HoleCopySettings
        {
            get
            {
                return _VMHoleCopySettings;
            }
            set
            {
                if (_VMHoleCopySettings == value)
                {
                    return;
                }

                RaisePropertyChanging(HoleCopySettingsPropertyName);
                _VMHoleCopySettings = value;
                RaisePropertyChanged(HoleCopySettingsPropertyName);
            }
        }

        public ViewModelHoleSettings HoleSettings
        {
            get
            {
                return _VMHoleSettings;
            }
            set
            {
                if (_VMHoleSettings == value)
                {
                    return;
                }

                RaisePropertyChanging(HoleSettingsPropertyName);
                _VMHoleSettings = value;
                RaisePropertyChanged(HoleSettingsPropertyName);
            }
        }
       

    

        public ViewModelHoleViewManagement EditorViewManagement
        {
            get
            {
                return _VMViewMgt;
            }
            set
            {
                if (_VMViewMgt == value)
                {
                    return;
                }

                RaisePropertyChanging(EditorViewManagementPropertyName);
                _VMViewMgt = value;
                RaisePropertyChanged(EditorViewManagementPropertyName);
            }
        }

        private RelayCommand _CMDCreateHoles;
        public RelayCommand CMDCreateHoles
        {
            get
            {
                // Created once on first read; AddHolesButton runs on the control every time the
                // command executes, since CanExecute always returns true.
                return _CMDCreateHoles
                    ?? (_CMDCreateHoles = new RelayCommand(ExecuteCMDCreateHoles, CanExecuteCMDCreateHoles));
            }
        }
        private void ExecuteCMDCreateHoles()
        {
            currentUC.AddHolesButton();         
        }
        private bool CanExecuteCMDCreateHoles()
        {
            return true;
        }
        private RelayCommand _CMDReturnToDesignView;
        public RelayCommand CMDReturnToDesignView
        {
            get
            {
                return _CMDReturnToDesignView
                    ?? (_CMDReturnToDesignView = new RelayCommand(ExecuteCMDReturnToDesignView, CanExecuteCMDReturnToDesignView));
            }
        }
        private void ExecuteCMDReturnToDesignView()
        {
            // Outside create mode there is no observer, so the command does nothing.
            if (_CurrentObserver!=null)
            {
                _CurrentObserver.SendMessage("HOLE_CREATE_EXIT", null);
            }
        }
        private bool CanExecuteCMDReturnToDesignView()
        {
            return true;
        }
        #endregion
        #region Methodes
        /// <summary>
        /// The observer is stored before create mode starts so the return command can reach it; the
        /// two RefreshCore calls then send the current shape and copy settings to the control after
        /// HoleCreate.
        /// </summary>
        public void LaunchHoleCreate(object[] Params,IModeTaskObserver observer)
        {
            _CurrentObserver = observer;
            currentUC.HoleCreate(Params, observer);
            HoleSettings.RefreshCore();
            HoleCopySettings.RefreshCore();
        }
        public void DisableHoleCreate()
        {
            // Clearing the observer after leaving create mode makes CMDReturnToDesignView do
            // nothing until the next launch.
            currentUC.DisableHoleCreateMode();
            _CurrentObserver = null;
        }
        #endregion
    }
}
