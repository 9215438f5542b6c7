/*
 * Holds the settings for a grid of hole copies: a direction angle, a spacing along each line, a
 * spacing between lines and the number of holes per line. GetInstance hands out one shared object,
 * re-pointed at the caller's holes view model on each call, so values persist across copy-type
 * switches. Every setter raises change notifications and then sends its value to the current
 * control under its own parameter key. ViewModelHoleCopy.RefreshCore reads all four values to
 * resend them together.
 */
using GalaSoft.MvvmLight;
using LogitraceUnfoldCore;
using System;

namespace CysaDex
{
    public class ViewModelHoleMatrixCopy : ViewModelBase
    {
        private ViewModelHoles _VMMainSettings;
        /// <summary>
        /// This object is shared by every ViewModelHoleCopy that selects the matrix type.
        /// </summary>
        private static ViewModelHoleMatrixCopy _SingleInstance = null;

        public static ViewModelBase GetInstance(ViewModelHoles vm)
        {
            if (_SingleInstance == null)
            {
                _SingleInstance = new ViewModelHoleMatrixCopy();
            }
            // Every call replaces the link, so edits go to the most recent caller's control.
            _SingleInstance.SetVMMain(vm);
            return _SingleInstance;
        }

        public ViewModelHoleMatrixCopy()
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
                // The same value returns early with no events and nothing sent. NaN never compares
                // equal, so it is sent on each assignment.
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
        /// The <see cref="DistanceOnLine" /> property's name.
        /// </summary>
        public const string DistanceOnLinePropertyName = "DistanceOnLine";

        /// <summary>
        /// This is the default spacing along a line, sent as COPY_DISTANCE. A fresh object sends 50
        /// for both spacings when RefreshCore runs.
        /// </summary>
        private double _DistanceOnLine = 50;

        /// <summary>
        /// Sets and gets the DistanceOnLine property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public double DistanceOnLine
        {
            get
            {
                return _DistanceOnLine;
            }
            set
            {
                if (_DistanceOnLine == value)
                {
                    return;
                }
                RaisePropertyChanging(DistanceOnLinePropertyName);
                _DistanceOnLine = value;
                RaisePropertyChanged(DistanceOnLinePropertyName);
                // This uses COPY_DISTANCE, the key the linear settings send Distance under, so the
                // control holds whichever type's value was sent last.
                this.CoreObjectSetParameter(HoleParameterType.COPY_DISTANCE, _DistanceOnLine);
            }
        }

        /// <summary>
        /// The <see cref="DistanceOnColumn" /> property's name.
        /// </summary>
        public const string DistanceOnColumnPropertyName = "DistanceOnColumn";

        private double _DistanceOnColumn = 50;

        /// <summary>
        /// Sets and gets the DistanceOnColumn property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public double DistanceOnColumn
        {
            get
            {
                return _DistanceOnColumn;
            }
            set
            {
                if (_DistanceOnColumn == value)
                {
                    return;
                }
                RaisePropertyChanging(DistanceOnColumnPropertyName);
                _DistanceOnColumn = value;
                RaisePropertyChanged(DistanceOnColumnPropertyName);
                // The column spacing has its own key, COPY_DISTANCE_2, which only the matrix
                // settings send.
                this.CoreObjectSetParameter(HoleParameterType.COPY_DISTANCE_2, _DistanceOnColumn);
            }
        }
        /// <summary>
        /// The <see cref="HolesPerLine" /> property's name.
        /// </summary>
        public const string HolesPerLinePropertyName = "HolesPerLine";

        /// <summary>
        /// This is an integer count with default 2. The total number of copies is set separately
        /// through ViewModelHoleCopy.Copies and sent as COPIES.
        /// </summary>
        private int _HolesPerLine = 2;

        /// <summary>
        /// Sets and gets the HolesPerLine property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public int HolesPerLine
        {
            get
            {
                return _HolesPerLine;
            }
            set
            {
                // This is an int comparison, so setting the same count again does nothing. Any
                // int, including 0 or a negative value, is passed on to the control as given.
                if (_HolesPerLine == value)
                {
                    return;
                }
                RaisePropertyChanging(HolesPerLinePropertyName);
                _HolesPerLine = value;
                RaisePropertyChanged(HolesPerLinePropertyName);
                this.CoreObjectSetParameter(HoleParameterType.HOLES_PER_LINE, _HolesPerLine);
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
                // The command is created on first read and cached. CanExecuteCMDShowDirection
                // returns true, so the command is always enabled.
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
        /// The value is forwarded only when both the link and its currentUC exist. Otherwise it
        /// waits in its field for RefreshCore.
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
