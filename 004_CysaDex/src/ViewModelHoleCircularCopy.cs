/*
 * Holds the settings for a circular pattern of hole copies: a copy angle (default 90) and a center
 * point (default 0, 0). GetInstance hands out one shared object and re-points it at the caller's
 * holes view model each time, so the values survive switches between copy types. Each setter
 * raises change notifications and then sends its value to the current control.
 * ViewModelHoleCopy.RefreshCore reads the same three properties to resend them all at once.
 */
using GalaSoft.MvvmLight;
using LogitraceUnfoldCore;
using System;

namespace CysaDex
{
    public class ViewModelHoleCircularCopy : ViewModelBase
    {
        private ViewModelHoles _VMMainSettings;
        /// <summary>
        /// This is the single shared object, so every ViewModelHoleCopy that selects the circular
        /// type gets this instance and its stored values.
        /// </summary>
        private static ViewModelHoleCircularCopy _SingleInstance = null;

        public static ViewModelBase GetInstance(ViewModelHoles vm)
        {
            if (_SingleInstance == null)
            {
                _SingleInstance = new ViewModelHoleCircularCopy();
            }
            // This is called on every request, so the link belongs to the most recent caller.
            // Passing null stops forwarding for every holder of the instance.
            _SingleInstance.SetVMMain(vm);
            return _SingleInstance;
        }

        public ViewModelHoleCircularCopy()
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
        /// The <see cref="CopyAngle" /> property's name.
        /// </summary>
        public const string CopyAnglePropertyName = "CopyAngle";

        private double _CopyAngle = 90;

        /// <summary>
        /// Sets and gets the CopyAngle property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public double CopyAngle
        {
            get
            {
                return _CopyAngle;
            }
            set
            {
                // The comparison uses double equality. Setting the current value does nothing, but
                // NaN never equals itself, so each NaN assignment is raised and sent again.
                if (_CopyAngle == value)
                {
                    return;
                }
                RaisePropertyChanging(CopyAnglePropertyName);
                _CopyAngle = value;
                RaisePropertyChanged(CopyAnglePropertyName);
                this.CoreObjectSetParameter(HoleParameterType.COPY_ANGLE, _CopyAngle);
            }
        }
        /// <summary>
        /// The <see cref="CopyCenterX" /> property's name.
        /// </summary>
        public const string CopyCenterXPropertyName = "CopyCenterX";

        private double _CopyCenterX = 0;

        /// <summary>
        /// Sets and gets the CopyCenterX property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public double CopyCenterX
        {
            get
            {
                return _CopyCenterX;
            }
            set
            {
                if (_CopyCenterX == value)
                {
                    return;
                }
                RaisePropertyChanging(CopyCenterXPropertyName);
                _CopyCenterX = value;
                RaisePropertyChanged(CopyCenterXPropertyName);
                // Center X and Y go to the control as separate parameters. For example, moving the
                // center from (0, 0) to (10, 5) through both properties sends COPY_CENTER_X 10 and
                // then COPY_CENTER_Y 5.
                this.CoreObjectSetParameter(HoleParameterType.COPY_CENTER_X, _CopyCenterX);
            }
        }
        /// <summary>
        /// The <see cref="CopyCenterY" /> property's name.
        /// </summary>
        public const string CopyCenterYPropertyName = "CopyCenterY";

        private double _CopyCenterY = 0;

        /// <summary>
        /// Sets and gets the CopyCenterY property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public double CopyCenterY
        {
            get
            {
                return _CopyCenterY;
            }
            set
            {
                if (_CopyCenterY == value)
                {
                    return;
                }
                RaisePropertyChanging(CopyCenterYPropertyName);
                _CopyCenterY = value;
                RaisePropertyChanged(CopyCenterYPropertyName);
                this.CoreObjectSetParameter(HoleParameterType.COPY_CENTER_Y, _CopyCenterY);
            }
        }

        /// <summary>
        /// The value is dropped when there is no link or no currentUC. The field still holds it, so
        /// a later RefreshCore in ViewModelHoleCopy can send it.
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
