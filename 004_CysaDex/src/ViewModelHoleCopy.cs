/*
 * Chooses how holes are copied and keeps the matching settings object in step with that choice.
 * Setting CopyType swaps CopySettings to the shared linear, circular or matrix settings instance.
 * RefreshCore then pushes the copy type, the copy count and the chosen settings' values to the
 * current control of the holes view model. Copies is also sent on its own whenever it changes.
 * Because the settings objects are shared, every instance of this class sees the same per-type
 * values.
 */
using GalaSoft.MvvmLight;
using System;
using LogitraceUnfoldCore;

namespace CysaDex
{
    public class ViewModelHoleCopy : ViewModelBase
    {

        private ViewModelHoles _VMMainSettings;

        /// <summary>
        /// This constructor leaves the link null. A later read of CopyType then selects the linear
        /// settings with a null link, which also clears the link on the shared linear instance.
        /// </summary>
        public ViewModelHoleCopy()
        {
        }

        public ViewModelHoleCopy(ViewModelHoles vm)
        {
            // The link must be stored before CopyType is set, because the setter passes it to
            // GetInstance and RefreshCore sends through it.
            _VMMainSettings = vm;
            // Copy type.
            CopyType = HoleCopyType.LINEAR;
            // _Copies already holds 1 here, so this assignment returns early and sends nothing.
            // The count was already sent by RefreshCore during the CopyType assignment.
            Copies = 1;

        }

        /// <summary>
        /// The <see cref="Copies" /> property's name.
        /// </summary>
        public const string CopiesPropertyName = "Copies";

        private int _Copies = 1;

        /// <summary>
        /// Sets and gets the Copies property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public int Copies
        {
            get
            {
                return _Copies;
            }
            set
            {
                if (_Copies == value)
                {
                    return;
                }

                RaisePropertyChanging(CopiesPropertyName);
                _Copies = value;
                RaisePropertyChanged(CopiesPropertyName);
                this.CoreObjectSetParameter(HoleParameterType.COPIES, _Copies);
            }
        }

        /// <summary>
        /// The <see cref="CopyType" /> property's name.
        /// </summary>
        public const string CopyTypePropertyName = "CopyType";

        private HoleCopyType _CopyType = HoleCopyType.NONE;

        /// <summary>
        /// Sets and gets the CopyType property.
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public HoleCopyType CopyType
        {
            get
            {
                // Reading while the type is NONE runs the setter with LINEAR. A plain read can
                // therefore change CopySettings, raise events and push values to the control.
                if (_CopyType == HoleCopyType.NONE)
                {
                    CopyType = HoleCopyType.LINEAR;
                }
                return _CopyType;
            }
            set
            {
                if (_CopyType == value)
                {
                    return;
                }

                // Set the copy parameters object
                switch (value)
                {
                    case HoleCopyType.LINEAR:
                        CopySettings = ViewModelHoleLinearCopy.GetInstance(_VMMainSettings);
                        break;
                    case HoleCopyType.CIRCULAR:
                        CopySettings = ViewModelHoleCircularCopy.GetInstance(_VMMainSettings);
                        break;
                    case HoleCopyType.MATRIX:
                        CopySettings = ViewModelHoleMatrixCopy.GetInstance(_VMMainSettings);
                        break;
                }

                // CopySettings is replaced before _CopyType changes, so listeners already see the
                // new object when CopyType's notification fires. A value outside the three cases,
                // such as NONE, leaves the previous CopySettings in place.
                RaisePropertyChanging(CopyTypePropertyName);
                _CopyType = value;
                RaisePropertyChanged(CopyTypePropertyName);
                RefreshCore();
            }
        }

        /// <summary>
        /// The <see cref="CopySettings" /> property's name.
        /// </summary>
        public const string CopySettingsPropertyName = "CopySettings";

        private ViewModelBase _CopySettings = null;

        /// <summary>
        /// Sets and gets the CopySettings property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ViewModelBase CopySettings
        {
            get
            {
                return _CopySettings;
            }
            set
            {
                // Equality here is by reference, so assigning the same shared instance again
                // raises nothing.
                if (_CopySettings == value)
                {
                    return;
                }

                RaisePropertyChanging(CopySettingsPropertyName);
                _CopySettings = value;
                RaisePropertyChanged(CopySettingsPropertyName);
            }
        }

        //********************************************************************************
        // Core functions to set parameters
        //********************************************************************************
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

        /// <summary>
        /// Resends the whole state: the type and count first, then the fields of the settings
        /// object that matches _CopyType. With linear defaults this sends LINEAR, 1, direction 0
        /// and distance 100. For NONE, only the first two are sent.
        /// </summary>
        public void RefreshCore()
        {
            CoreObjectSetParameter(HoleParameterType.COPY_TYPE, _CopyType);
            CoreObjectSetParameter(HoleParameterType.COPIES, _Copies);
            switch(this._CopyType)
            {
                case HoleCopyType.LINEAR:
                    // The as-cast relies on CopySettings matching _CopyType, which the CopyType
                    // setter keeps by switching both together. If they do not match, the cast
                    // yields null.
                    CoreObjectSetParameter(HoleParameterType.COPY_DIRECTION, (CopySettings as ViewModelHoleLinearCopy).DirectionAngle);
                    CoreObjectSetParameter(HoleParameterType.COPY_DISTANCE, (CopySettings as ViewModelHoleLinearCopy).Distance);
                    break;
                case HoleCopyType.CIRCULAR:
                    CoreObjectSetParameter(HoleParameterType.COPY_ANGLE, (CopySettings as ViewModelHoleCircularCopy).CopyAngle);
                    CoreObjectSetParameter(HoleParameterType.COPY_CENTER_X, (CopySettings as ViewModelHoleCircularCopy).CopyCenterX);
                    CoreObjectSetParameter(HoleParameterType.COPY_CENTER_Y, (CopySettings as ViewModelHoleCircularCopy).CopyCenterY);
                    break;
                case HoleCopyType.MATRIX:
                    // The matrix case sends COPY_DIRECTION and COPY_DISTANCE, the same keys as the
                    // linear case, and adds COPY_DISTANCE_2 and HOLES_PER_LINE. With defaults it
                    // sends 0, 50, 50 and 2.
                    CoreObjectSetParameter(HoleParameterType.COPY_DIRECTION, (CopySettings as ViewModelHoleMatrixCopy).DirectionAngle);
                    CoreObjectSetParameter(HoleParameterType.COPY_DISTANCE, (CopySettings as ViewModelHoleMatrixCopy).DistanceOnLine);
                    CoreObjectSetParameter(HoleParameterType.COPY_DISTANCE_2, (CopySettings as ViewModelHoleMatrixCopy).DistanceOnColumn);
                    CoreObjectSetParameter(HoleParameterType.HOLES_PER_LINE, (CopySettings as ViewModelHoleMatrixCopy).HolesPerLine);
                    break;
            }
        }
    }
}
