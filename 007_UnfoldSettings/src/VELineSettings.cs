/*
 * Holds one line of numeric settings and derives a K factor from it and the sheet thickness. A
 * list of 6 or 7 values fills the fields; a null list or any other length leaves every field at
 * zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnfoldSettings
{
    public class VELineSettings
    {
        public double _dVE;
        public double _dIR;
        public double _dMF;
        public double _dForceT;
        public double _dPerte;
        public bool _bChoice;
        public double _dKFactor;

        public VELineSettings()
        {
            _dVE = 0;
            _dIR = 0;
            _dMF = 0;
            _dForceT = 0;
            _dPerte = 0;
            _bChoice = false;
            _dKFactor = 0;
        }

        public VELineSettings(List<double> dValues, double dSheetThickness)
        {
            if (dValues == null || (dValues.Count() != 6 && dValues.Count() != 7))
            {
                _dVE = 0;
                _dIR = 0;
                _dMF = 0;
                _dForceT = 0;
                _dPerte = 0;
                _bChoice = false;
                _dKFactor = 0;
            }
            else
            {
                if (dValues.Count() == 6)
                {
                    _dVE = dValues[0];
                    _dIR = dValues[1];
                    _dMF = dValues[2];
                    _dForceT = dValues[3];
                    _dPerte = dValues[4];
                    // _bChoice is true only when the value is exactly 1.
                    _bChoice = dValues[5] == 1 ? true : false;
                    UpdateKFactor(dSheetThickness);
                }
                else if (dValues.Count() == 7)
                {
                    _dVE = dValues[0];
                    _dIR = dValues[2];
                    _dMF = dValues[3];
                    _dForceT = dValues[4];
                    _dPerte = dValues[5];
                    _bChoice = dValues[6] == 1 ? true : false;
                    UpdateKFactor(dSheetThickness);
                }
            }
        }

        private void UpdateKFactor(double dSheetThickness)
        {
            double _kFactor;

            // K = (2·(_dIR + T) − _dPerte − _dIR·π/2) / (T·π/2), where T is the sheet thickness.
            // With _dIR 2, T 2 and _dPerte 3 this gives (8 − 3 − π) / π ≈ 0.592. A thickness of 0
            // gives infinity or NaN, because double division does not throw.
            _kFactor = ((_dIR + dSheetThickness) * 2 - _dPerte - _dIR * Math.PI / 2) / ((dSheetThickness * Math.PI) / 2);

            _dKFactor = _kFactor;
        }
    }
}
