/*
 * Keeps one shared angle setting for DXF holes. Edits to it are forwarded to the current control
 * of the holes view model it was last given. GetInstance creates the single object lazily and
 * re-points its link on every call.
 */
using GalaSoft.MvvmLight;
using LogitraceUnfoldCore;
using System;

namespace CysaDex
{
    public class ViewModelDXFHole : ViewModelBase
    {
        private ViewModelHoles _VMMainSettings;
        private static ViewModelDXFHole _SingleInstance = null;

        public static ViewModelBase GetInstance(ViewModelHoles vm)
        {
            if (_SingleInstance == null)
            {
                _SingleInstance = new ViewModelDXFHole();
            }
            _SingleInstance.SetVMMain(vm);
            return _SingleInstance;
        }

        public ViewModelDXFHole()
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
                // An equal value returns before any event or forwarding, so setting the same angle
                // again sends nothing to the control.
                if (_Angle == value)
                {
                    return;
                }
                RaisePropertyChanging(AnglePropertyName);
                _Angle = value;
                RaisePropertyChanged(AnglePropertyName);
                // The angle is sent under ORIENTATION_ANGLE, after the PropertyChanged
                // notification.
                this.CoreObjectSetParameter(HoleParameterType.ORIENTATION_ANGLE, _Angle);
            }
        }

        /// <summary>
        /// Nothing is sent while the link or its currentUC is null, and this class does not resend
        /// the value later.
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
