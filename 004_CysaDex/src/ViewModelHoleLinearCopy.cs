/*
 * Holds the settings for a straight-line pattern of hole copies: a direction angle (default 0) and
 * a distance (default 100). GetInstance hands out one shared object and re-points it at the
 * caller's holes view model each time. Each setter raises change notifications and sends its value
 * to the current control. ViewModelHoleCopy.RefreshCore reads both properties to resend them.
 * CMDShowDirection exposes a bindable command.
 */
using GalaSoft.MvvmLight;
using LogitraceUnfoldCore;
using System;

namespace CysaDex
{
    public class ViewModelHoleLinearCopy : ViewModelBase
    {
        private ViewModelHoles _VMMainSettings;
        /// <summary>
        /// This is a single shared object, so direction and distance persist when the copy type is
        /// switched away and back.
        /// </summary>
        private static ViewModelHoleLinearCopy _SingleInstance = null;

        public static ViewModelBase GetInstance(ViewModelHoles vm)
        {
            if (_SingleInstance == null)
            {
                _SingleInstance = new ViewModelHoleLinearCopy();
            }
            // The link is re-pointed on every call, so the last caller's holes view model receives
            // all later edits.
            _SingleInstance.SetVMMain(vm);
            return _SingleInstance;
        }

        public ViewModelHoleLinearCopy()
        {
        }

        protected void SetVMMain(ViewModelHoles vm)
        {
            _VMMainSettings = vm;
        }

        public void CreateHolesCopies()
        {
        }

        public void LoadSettings()
        {
        }

        public void SaveSettings()
        {
        }

        /// <summary>
        /// The <see cref="DirectionAngle" /> property's name.
        /// </summary>
        public const string DirectionAnglePropertyName = "DirectionAngle";

        private double _DirectionAngle = 0;

        /// <summary>
        /// Sets and gets the DirectionAngle property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public double DirectionAngle
        {
            get
            {
                return _DirectionAngle;
            }
            set
            {
                // An equal value returns before notifying or sending. For example, setting 0 on a
                // fresh object sends nothing, so the control only gets the default through
                // RefreshCore.
                if (_DirectionAngle == value)
                {
                    return;
                }
                RaisePropertyChanging(DirectionAnglePropertyName);
                _DirectionAngle = value;
                RaisePropertyChanged(DirectionAnglePropertyName);
                this.CoreObjectSetParameter(HoleParameterType.COPY_DIRECTION, _DirectionAngle);
            }
        }
        /// <summary>
        /// The <see cref="Distance" /> property's name.
        /// </summary>
        public const string DistancePropertyName = "Distance";

        private double _Distance = 100;

        /// <summary>
        /// Sets and gets the Distance property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public double Distance
        {
            get
            {
                return _Distance;
            }
            set
            {
                if (_Distance == value)
                {
                    return;
                }
                RaisePropertyChanging(DistancePropertyName);
                _Distance = value;
                RaisePropertyChanged(DistancePropertyName);
                // The distance is sent under COPY_DISTANCE, the same key the matrix settings use
                // for DistanceOnLine.
                this.CoreObjectSetParameter(HoleParameterType.COPY_DISTANCE, _Distance);
            }
        }

        private GalaSoft.MvvmLight.CommandWpf.RelayCommand _CMDShowDirection;

        /// <summary>
        /// Gets the CMDShowDirection.
        /// </summary>
        public GalaSoft.MvvmLight.CommandWpf.RelayCommand CMDShowDirection
        {
            get
            {
                // The command is built on first read and cached, so bindings keep one command
                // object. CanExecuteCMDShowDirection returns true, so the command is always
                // enabled.
                return _CMDShowDirection
                    ?? (_CMDShowDirection = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(
                                          ExecuteCMDShowDirection,
                                          CanExecuteCMDShowDirection));
            }
        }

        private void ExecuteCMDShowDirection()
        {
            return;
        }

        private bool CanExecuteCMDShowDirection()
        {
            return true;
        }

        /// <summary>
        /// With no link or no currentUC, the value stays only in the field until RefreshCore
        /// resends it.
        /// </summary>
        private void CoreObjectSetParameter(HoleParameterType ParameterType, Object value)
        {
            if (_VMMainSettings != null)
            {
                if (_VMMainSettings.currentUC != null)
                {
                    _VMMainSettings.currentUC.SetHoleParameter(ParameterType, value);
                }
            }
        }
    }
}
