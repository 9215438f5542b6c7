/*
 * Holds an oval hole's diameter, length and angle for data binding and sends each changed value to
 * the current hole control of a ViewModelHoles. GetInstance hands out one shared instance and
 * rebinds it to whichever ViewModelHoles is passed, so the latest caller decides where later edits
 * go. Each setter raises PropertyChanging, stores the value, raises PropertyChanged, then forwards
 * the value to the core through CoreObjectSetParameter.
 */
using RalnefenUnfoldCore;
using GalaSoft.MvvmLight;

namespace CysaDex
{
    public class ViewModelOvalHole : ViewModelBase
    {
        public const string DiameterPropertyName = "Diameter"; 
        public const string LengthPropertyName = "Length";
        public const string AnglePropertyName = "Angle";
        ViewModelHoles _VMMainSettings;

        /// <summary>
        /// Builds the shared instance only on the first call and reuses it after that, so values
        /// entered earlier stay on it between calls; the constructor is public, so an instance made
        /// directly is separate from this shared one.
        /// </summary>
        public static ViewModelBase GetInstance(ViewModelHoles vm)
        {
            if (_SingleInstance == null)
            {
                _SingleInstance = new ViewModelOvalHole();
            }
            _SingleInstance.SetVMMain(vm);
            return _SingleInstance;
        }

        protected void SetVMMain(ViewModelHoles vm)
        {
            _VMMainSettings = vm;
        }

        static ViewModelOvalHole _SingleInstance = null;
        /// <summary>
        /// Start values before any edit: diameter 10, length 20, and angle 0 by the language
        /// default.
        /// </summary>
        double _Diameter = 10;
        double _Length = 20;
        double _Angle;

        /// <summary>
        /// Default constructor
        /// </summary>
        public ViewModelOvalHole()
        { }
 
 
        public double Diameter
        {
            get
            {
                return _Diameter;
            }
            set
            {
                // Setting the value it already holds returns here, so no change events are raised
                // and nothing is sent to the control.
                if (_Diameter == value)
                    return;
                RaisePropertyChanging(DiameterPropertyName);
                _Diameter = value;
                RaisePropertyChanged(DiameterPropertyName);
                CoreObjectSetParameter(HoleParameterType.HoleType_OvalDiameter, _Diameter);
            }
        }

        public double Length
        {
            get
            {
                return _Length;
            }
            set
            {
                if (_Length == value)
                    return;
                RaisePropertyChanging(LengthPropertyName);
                _Length = value;
                RaisePropertyChanged(LengthPropertyName);
                CoreObjectSetParameter(HoleParameterType.HoleType_OvalLength, _Length);
            }
        }

        public double Angle
        {
            get
            {
                return _Angle;
            }
            set
            {
                if (_Angle == value)
                    return;
                RaisePropertyChanging(AnglePropertyName);
                _Angle = value;
                RaisePropertyChanged(AnglePropertyName);
                CoreObjectSetParameter(HoleParameterType.HoleType_OvalAngle, _Angle);
            }
        }

        /// <summary>
        /// Drops the value without error when no main view model is bound (for example GetInstance
        /// was given null) or that view model has no current control yet.
        /// </summary>
        void CoreObjectSetParameter(HoleParameterType ParameterType, object value)
        {
            if (_VMMainSettings != null && _VMMainSettings.currentUC != null)
            {
                _VMMainSettings.currentUC.SetHoleParameter(ParameterType, value);
            }
        }

    }
}
