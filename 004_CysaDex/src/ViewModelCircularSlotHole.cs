using GalaSoft.MvvmLight;
using LogitraceUnfoldCore;
using System;
using System.Runtime.CompilerServices;

namespace CysaDex
{
    /// <summary>
    /// Settings for a circular slot hole; each change is pushed to the current drawing control.
    /// </summary>
    public class ViewModelCircularSlotHole : ViewModelBase
    {
        private ViewModelHoles _VMMainSettings;
        private static ViewModelCircularSlotHole _SingleInstance = null;

        /// <summary>
        /// One shared instance per process; each call rebinds it to the given holes view model, so
        /// the last caller wins for every holder of the instance.
        /// </summary>
        public static ViewModelBase GetInstance(ViewModelHoles vm)
        {
            if (_SingleInstance == null)
            {
                _SingleInstance = new ViewModelCircularSlotHole();
            }
            _SingleInstance.SetVMMain(vm);
            return _SingleInstance;
        }

        /// <summary>
        /// The <see cref="Radius" /> property's name.
        /// </summary>
        public const string RadiusPropertyName = "Radius";

        private double _Radius = 30;

        /// <summary>
        /// Sets and gets the Radius property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public double Radius
        {
            get
            {
                return _Radius;
            }
            set
            {
                // Exact double comparison: assigning the same value sends nothing to the drawing
                // engine and raises no events.
                if (_Radius == value)
                {
                    return;
                }
                RaisePropertyChanging(RadiusPropertyName);
                _Radius = value;
                RaisePropertyChanged(RadiusPropertyName);

                // The engine is told after PropertyChanged, so bindings already show the new value
                // even if the engine call throws.
                this.CoreObjectSetParameter(HoleParameterType.RADIUS, _Radius);
            }
        }

        /// <summary>
        /// The <see cref="Angle" /> property's name.
        /// </summary>
        public const string AnglePropertyName = "Angle";

        private double _Angle = 20.0;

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

                this.CoreObjectSetParameter(HoleParameterType.ANGLE, _Angle);
            }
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

                // The slot diameter goes to DIAMETER1, the same parameter the circular and polygon
                // holes use for their diameter.
                this.CoreObjectSetParameter(HoleParameterType.DIAMETER1, _Diameter);
            }
        }

        public ViewModelCircularSlotHole()
        {
        }

        protected void SetVMMain(ViewModelHoles vm)
        {
            _VMMainSettings = vm;
        }

        /// <summary>
        /// The <see cref="OrientationAngle" /> property's name.
        /// </summary>
        public const string OrientationAnglePropertyName = "OrientationAngle";

        private double _OrientationAngle = 0.0;

        /// <summary>
        /// Sets and gets the OrientationAngle property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public double OrientationAngle
        {
            get
            {
                return _OrientationAngle;
            }
            set
            {
                if (_OrientationAngle == value)
                {
                    return;
                }
                RaisePropertyChanging(OrientationAnglePropertyName);
                _OrientationAngle = value;
                RaisePropertyChanged(OrientationAnglePropertyName);
                // Orientation goes to ORIENTATION_ANGLE, distinct from Angle, which goes to ANGLE.
                this.CoreObjectSetParameter(HoleParameterType.ORIENTATION_ANGLE, _OrientationAngle);
            }
        }

        /// <summary>
        /// Silently does nothing while no holes view model or no current control is set, so changes
        /// made before binding are kept only here.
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
