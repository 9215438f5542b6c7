using GalaSoft.MvvmLight;
using LogitraceUnfoldCore;
using System;

namespace CysaDex
{
    /// <summary>
    /// Settings for an elliptical hole; width and height are sent as two separate diameter
    /// parameters.
    /// </summary>
    public class ViewModelEllipticalHole : ViewModelBase
    {
        private ViewModelHoles _VMMainSettings;
        private static ViewModelEllipticalHole _SingleInstance = null;

        /// <summary>
        /// Shared instance rebound to the latest holes view model on every call.
        /// </summary>
        public static ViewModelBase GetInstance(ViewModelHoles vm)
        {
            if (_SingleInstance == null)
            {
                _SingleInstance = new ViewModelEllipticalHole();
            }
            _SingleInstance.SetVMMain(vm);
            return _SingleInstance;
        }

        /// <summary>
        /// The <see cref="Width" /> property's name.
        /// </summary>
        public const string WidthPropertyName = "Width";

        private double _Width = 20;

        /// <summary>
        /// Sets and gets the Width property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public double Width
        {
            get
            {
                return _Width;
            }
            set
            {
                if (_Width == value)
                {
                    return;
                }
                RaisePropertyChanging(WidthPropertyName);
                _Width = value;
                RaisePropertyChanged(WidthPropertyName);

                // Width maps to DIAMETER2, not DIAMETER1.
                this.CoreObjectSetParameter(HoleParameterType.DIAMETER2, _Width);
            }
        }

        /// <summary>
        /// The <see cref="Height" /> property's name.
        /// </summary>
        public const string HeightPropertyName = "Height";

        private double _Height = 10;

        /// <summary>
        /// Sets and gets the Height property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public double Height
        {
            get
            {
                return _Height;
            }
            set
            {
                if (_Height == value)
                {
                    return;
                }
                RaisePropertyChanging(HeightPropertyName);
                _Height = value;
                RaisePropertyChanged(HeightPropertyName);

                // Height maps to DIAMETER3.
                this.CoreObjectSetParameter(HoleParameterType.DIAMETER3, _Height);
            }
        }

        public ViewModelEllipticalHole()
        {
        }

        protected void SetVMMain(ViewModelHoles vm)
        {
            _VMMainSettings = vm;
        }

        /// <summary>
        /// The <see cref="Angle" /> property's name.
        /// </summary>
        public const string AnglePropertyName = "Angle";

        private double _Angle = 0.0;

        /// <summary>
        /// Sets and gets the Angle property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public double Angle
        {
            get
            {
                return _Angle;
            }
            set
            {
                if (_Angle == value)
                {
                    return;
                }
                RaisePropertyChanging(AnglePropertyName);
                _Angle = value;
                RaisePropertyChanged(AnglePropertyName);
                // The Angle property here feeds ORIENTATION_ANGLE, unlike the slot hole where
                // Angle feeds ANGLE.
                this.CoreObjectSetParameter(HoleParameterType.ORIENTATION_ANGLE, _Angle);
            }
        }

        /// <summary>
        /// No-op until a holes view model with a current control is attached.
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
