/*
 * Shares one diameter-editing view model across callers. GetInstance creates the object on its
 * first call and re-points it at the given holes view model on every call. Setting Diameter raises
 * change notifications and then forwards the value as DIAMETER1 to the current control of that
 * holes view model.
 */
using GalaSoft.MvvmLight;
using LogitraceUnfoldCore;
using System;

namespace CysaDex
{
    public class ViewModelCircularHole : ViewModelBase
    {
        private ViewModelHoles _VMMainSettings;
        private static ViewModelCircularHole _SingleInstance = null;

        public static ViewModelBase GetInstance(ViewModelHoles vm)
        {
            if (_SingleInstance == null)
            {
                _SingleInstance = new ViewModelCircularHole();
            }
            // This runs on every call, so the last caller's view model receives later parameter
            // changes, including those made through instances handed to earlier callers.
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

                this.CoreObjectSetParameter(HoleParameterType.DIAMETER1, _Diameter);
            }
        }

        public ViewModelCircularHole()
        {
        }

        protected void SetVMMain(ViewModelHoles vm)
        {
            _VMMainSettings = vm;
        }

        /// <summary>
        /// The value is dropped when either the holes view model or its currentUC is null, though
        /// the Diameter field still keeps it.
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
