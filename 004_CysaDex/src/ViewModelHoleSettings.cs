/*
 * Holds which hole shape the user has picked and the settings view model for that shape, and
 * pushes both to the design control. Setting ShapeType fetches the matching per-shape view model
 * through its GetInstance, publishes it as ShapeSettings, stores the type and then calls
 * RefreshCore. RefreshCore sends the shape type first and then that shape's dimensions through
 * CoreObjectSetParameter, which reaches the design control through the owning ViewModelHoles and
 * drops the call when either link is null. The casts in RefreshCore depend on ShapeSettings
 * holding the view model that the setter picked for the current type.
 */
using RalnefenUnfoldCore;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;

namespace CysaDex
{
    public class ViewModelHoleSettings : ViewModelBase
    {
        #region Fields
        /// <summary>
        /// These names are passed to the change notifications and must match the property names for
        /// bindings to update.
        /// </summary>
        public const string ShapeTypePropertyName = "ShapeType";
        public const string ShapeSettingsPropertyName = "ShapeSettings";
        private ViewModelHoles _VMMainSettings;

        /// <summary>
        /// NONE marks the type as not yet chosen, and the getter replaces it with CIRCLE on first
        /// read.
        /// </summary>
        private HoleShapeType _ShapeType = HoleShapeType.NONE;

        /// <summary>
        /// Typed as the base class because it holds a different view model class for each shape;
        /// RefreshCore casts it back to the class that matches _ShapeType.
        /// </summary>
        private ViewModelBase _ShapeSettings;

        #endregion
        #region Constructor
        /// <summary>
        /// With this constructor there is no owner, so parameters sent by RefreshCore are dropped,
        /// and ShapeSettings stays null until ShapeType is first read or set.
        /// </summary>
        public ViewModelHoleSettings()
        {

        }
        /// <summary>
        /// The owner is stored before ShapeType is set because the setter hands it to GetInstance
        /// and RefreshCore uses it to reach the design control; in the other order the initial
        /// circle's parameters would be dropped.
        /// </summary>
        public ViewModelHoleSettings(ViewModelHoles vm)
        {
            _VMMainSettings = vm;
            this.ShapeType = HoleShapeType.CIRCLE;

        }
        #endregion
        #region Proprietes

        public HoleShapeType ShapeType
        {
            get
            {
                // Reading the property can change state: the assignment goes through the setter,
                // which loads the circle settings, raises notifications and calls RefreshCore
                // before the value is returned.
                if (_ShapeType == HoleShapeType.NONE)
                {
                    ShapeType = HoleShapeType.CIRCLE;
                }
                    return _ShapeType;
            }
            set
            {
                // Re-selecting the current shape returns here, so ShapeSettings is not replaced
                // and nothing is resent to the design control.
                if (_ShapeType == value)
                {
                    return;
                }
                // ShapeSettings is replaced before _ShapeType changes, so listeners see
                // ShapeSettings change before ShapeType. DXF and DXFTUBE share one view model, and
                // any other value, NONE included, falls back to the circle settings while
                // _ShapeType still takes the given value.
                switch (value)
                {
                    case HoleShapeType.CIRCLE:
                        ShapeSettings = ViewModelCircularHole.GetInstance(_VMMainSettings);
    
                        break;
                    case HoleShapeType.OVAL:
                        ShapeSettings = ViewModelOvalHole.GetInstance(_VMMainSettings);
                  
                        break;
                    case HoleShapeType.RECTANGLE:
                        ShapeSettings = ViewModelRectangleHole.GetInstance(_VMMainSettings);
                        break;
                    case HoleShapeType.SLOT:
                        ShapeSettings = ViewModelCircularSlotHole.GetInstance(_VMMainSettings);
                        break;
                    case HoleShapeType.POLYGON:
                        ShapeSettings = ViewModelPolygonHole.GetInstance(_VMMainSettings);
                        break;
                    case HoleShapeType.ELLIPTICAL:
                        ShapeSettings = ViewModelEllipticalHole.GetInstance(_VMMainSettings);
                        break;
                    case HoleShapeType.DXF:
                    case HoleShapeType.DXFTUBE:
                        ShapeSettings = ViewModelDXFHole.GetInstance(_VMMainSettings);
                        break;
                    default:
                        ShapeSettings = ViewModelCircularHole.GetInstance(_VMMainSettings);
                        break;
                }
                RaisePropertyChanging(ShapeTypePropertyName);
                _ShapeType = value;
                RaisePropertyChanged(ShapeTypePropertyName);
                // Called after the field is stored because RefreshCore reads _ShapeType directly
                // rather than through the getter.
                this.RefreshCore();

            }
        }


        public ViewModelBase ShapeSettings
        {
            get
            {
                return _ShapeSettings;
            }
            set
            {
                // A value equal to the current one raises no notification.
                if (_ShapeSettings == value)
                {
                    return;
                }

                RaisePropertyChanging(ShapeSettingsPropertyName);
                _ShapeSettings = value;
                RaisePropertyChanged(ShapeSettingsPropertyName);
                
            }
        }

        #endregion
        #region Methodes
        /// <summary>
        /// Parameters go to the design control held by the owning ViewModelHoles; if there is no
        /// owner, or the owner has no control, the call does nothing and reports nothing.
        /// </summary>
        void CoreObjectSetParameter(HoleParameterType ParameterType, object  value)
        {


           if( _VMMainSettings != null)
           {
                if ((_VMMainSettings.currentUC != null))
                {
                    _VMMainSettings.currentUC.SetHoleParameter(ParameterType,value);

                }
           }
        }

        /// <summary>
        /// Sends CreateShapeType first and then only the parameters of the current shape; for
        /// example OVAL yields four calls: shape type, angle, length and diameter. Because it reads
        /// _ShapeType rather than the property, a NONE value is not replaced here and falls into
        /// the default branch.
        /// </summary>
        public void RefreshCore()
        {
            CoreObjectSetParameter(HoleParameterType.CreateShapeType,_ShapeType);
            switch (_ShapeType)
            {
                case HoleShapeType.CIRCLE:
                    CoreObjectSetParameter(HoleParameterType.CreateDiameter, (ShapeSettings as ViewModelCircularHole).Diameter);                
                    break;
                case HoleShapeType.OVAL:
                    CoreObjectSetParameter(HoleParameterType.CreateAngle, (ShapeSettings as ViewModelOvalHole).Angle);
                    CoreObjectSetParameter(HoleParameterType.CreateLength, (ShapeSettings as ViewModelOvalHole).Length);
                    CoreObjectSetParameter(HoleParameterType.CreateDiameter, (ShapeSettings as ViewModelOvalHole).Diameter);
                    break;
                case HoleShapeType.RECTANGLE:
                    CoreObjectSetParameter(HoleParameterType.CreateAngle, (ShapeSettings as ViewModelRectangleHole).Angle);
                    CoreObjectSetParameter(HoleParameterType.CreateWidth, (ShapeSettings as ViewModelRectangleHole).Width);
                    CoreObjectSetParameter(HoleParameterType.CreateHeight, (ShapeSettings as ViewModelRectangleHole).Height);                    
                    break;
                case HoleShapeType.SLOT:
                    // For a slot, CreateAngle carries OrientationAngle while CreateHoleAngle
                    // carries the Angle property.
                    CoreObjectSetParameter(HoleParameterType.CreateAngle, (ShapeSettings as ViewModelCircularSlotHole).OrientationAngle);
                    CoreObjectSetParameter(HoleParameterType.CreateRadius, (ShapeSettings as ViewModelCircularSlotHole).Radius);                   
                    CoreObjectSetParameter(HoleParameterType.CreateDiameter, (ShapeSettings as ViewModelCircularSlotHole).Diameter);
                    CoreObjectSetParameter(HoleParameterType.CreateHoleAngle, (ShapeSettings as ViewModelCircularSlotHole).Angle);
                    break;
                case HoleShapeType.POLYGON:
                    CoreObjectSetParameter(HoleParameterType.CreateAngle, (ShapeSettings as ViewModelPolygonHole).Angle);
                    CoreObjectSetParameter(HoleParameterType.CreateSides, (ShapeSettings as ViewModelPolygonHole).Sides);
                    CoreObjectSetParameter(HoleParameterType.CreateDiameter, (ShapeSettings as ViewModelPolygonHole).Diameter);
                    break;
                case HoleShapeType.ELLIPTICAL:
                    CoreObjectSetParameter(HoleParameterType.CreateAngle, (ShapeSettings as ViewModelEllipticalHole).Angle);
                    CoreObjectSetParameter(HoleParameterType.CreateWidth, (ShapeSettings as ViewModelEllipticalHole).Width);
                    CoreObjectSetParameter(HoleParameterType.CreateHeight, (ShapeSettings as ViewModelEllipticalHole).Height);
                    break;
                case HoleShapeType.DXF:
                case HoleShapeType.DXFTUBE:
                    CoreObjectSetParameter(HoleParameterType.CreateAngle, (ShapeSettings as ViewModelDXFHole).Angle); 
                    break;
                // Mirrors the setter's fallback, which loads the circle settings for any type not
                // listed.
                default:
                    CoreObjectSetParameter(HoleParameterType.CreateDiameter, (ShapeSettings as ViewModelCircularHole).Diameter);
                    break;
            }
        }
        #endregion
    }

  
}
