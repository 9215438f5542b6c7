using GalaSoft.MvvmLight;
using LogitraceUnfoldCore;
using System;

namespace CysaDex
{
    /// <summary>
    /// Settings for a regular polygon hole: size, side count and rotation.
    /// </summary>
    public class ViewModelPolygonHole : ViewModelBase
    {
        private ViewModelHoles _VMMainSettings;
        private static ViewModelPolygonHole _SingleInstance = null;

        /// <summary>
        /// Shared instance, rebound to the given holes view model on each call.
        /// </summary>
        public static ViewModelBase GetInstance(ViewModelHoles vm)
        {
            if (_SingleInstance == null)
            {
                _SingleInstance = new ViewModelPolygonHole();
            }
            _SingleInstance.SetVMMain(vm);
            return _SingleInstance;
        }

        /// <summary>
        /// The <see cref="Diameter" /> property's name.
        /// </summary>
        public const string DiameterPropertyName = "Diameter";

        private double _Diameter = 10;

        /// <summary>
        /// Sets and gets the Diameter property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public double Diameter
        {
            get
            {
                return _Diameter;
            }
            set
            {
                if (_Diameter == value)
                {
                    return;
                }
                RaisePropertyChanging(DiameterPropertyName);
                _Diameter = value;
                RaisePropertyChanged(DiameterPropertyName);

                // Diameter goes to DIAMETER1, as for the circular hole.
                this.CoreObjectSetParameter(HoleParameterType.DIAMETER1, _Diameter);
            }
        }

        /// <summary>
        /// The <see cref="Sides" /> property's name.
        /// </summary>
        public const string SidesPropertyName = "Sides";

        private int _Sides = 6;

        /// <summary>
        /// Sets and gets the Sides property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public int Sides
        {
            get
            {
                return _Sides;
            }
            set
            {
                if (_Sides == value)
                {
                    return;
                }
                RaisePropertyChanging(SidesPropertyName);
                // No range check: zero or negative side counts are stored and forwarded as given.
                _Sides = value;
                RaisePropertyChanged(SidesPropertyName);

                // Sides is boxed as an int, while the other parameters here are sent as doubles.
                this.CoreObjectSetParameter(HoleParameterType.SIDES, _Sides);
            }
        }

        public ViewModelPolygonHole()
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
                this.CoreObjectSetParameter(HoleParameterType.ORIENTATION_ANGLE, _Angle);
            }
        }

        /// <summary>
        /// Forwards only when a holes view model and its current control are both present.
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
