/*
 * Holds a rectangular hole's width, height and angle for data binding and sends each changed value
 * to the current hole control of a ViewModelHoles. One static instance is shared, and every
 * GetInstance call points it at the ViewModelHoles passed in, replacing the earlier binding. Each
 * setter skips unchanged values, otherwise raises PropertyChanging, stores, raises PropertyChanged
 * and then forwards the value through CoreObjectSetParameter.
 */
using GalaSoft.MvvmLight;
using RalnefenUnfoldCore;


namespace CysaDex
{
    public class ViewModelRectangleHole : ViewModelBase
    {
        public const string WidthPropertyName = "Width";
        public const string HeightPropertyName = "Height";
        public const string AnglePropertyName = "Angle";
        ViewModelHoles _VMMainSettings;

        /// <summary>
        /// Creates the shared instance lazily on first use, then only rebinds it; objects made with
        /// the public constructor are not this shared instance.
        /// </summary>
        public static ViewModelBase GetInstance(ViewModelHoles vm)
        {
            if (_SingleInstance == null)
            {
                _SingleInstance = new ViewModelRectangleHole();
            }
            _SingleInstance.SetVMMain(vm);
            return _SingleInstance;
        }

        protected void SetVMMain(ViewModelHoles vm)
        {
            _VMMainSettings = vm;
        }

        static ViewModelRectangleHole _SingleInstance = null;
        /// <summary>
        /// Start values before any edit: width 10, height 10, and angle 0 by the language default.
        /// </summary>
        double _Width = 10;
        double _Height = 10;
        double _Angle;

        /// <summary>
        /// Default constructor
        /// </summary>
        public ViewModelRectangleHole()
        { }

        public double Width
        {
            get
            {
                return _Width;
            }
            set
            {
                // Assigning an equal value ends here, so bindings get no change events and the
                // control gets no repeat call.
                if (_Width == value)
                    return;
                RaisePropertyChanging(WidthPropertyName);
                _Width = value;
                RaisePropertyChanged(WidthPropertyName);
                CoreObjectSetParameter(HoleParameterType.HoleType_RectangleWidth, _Width);
            }
        }

        public double Height
        {
            get
            {
                return _Height;
            }
            set
            {
                if (_Height == value)
                    return;
                RaisePropertyChanging(HeightPropertyName);
                _Height = value;
                RaisePropertyChanged(HeightPropertyName);
                CoreObjectSetParameter(HoleParameterType.HoleType_RectangleHeight, _Height);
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
                CoreObjectSetParameter(HoleParameterType.HoleType_RectangleAngle, _Angle);
            }
        }

        /// <summary>
        /// Nothing is sent while the main view model is null or has no current control, so edits
        /// made then change only the stored value.
        /// </summary>
        void CoreObjectSetParameter(HoleParameterType ParameterType, object value)
        {
            if(_VMMainSettings != null && _VMMainSettings.currentUC != null)
            {
                _VMMainSettings.currentUC.SetHoleParameter(ParameterType, value);
            }
        }
    }
 }
