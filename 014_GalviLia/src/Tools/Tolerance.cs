/*
 * Holds application-wide tolerances as static values with built-in defaults. InitTolerances
 * replaces two of them, ClosurePrecision and CurveAccuracy, with numbers read from the application
 * settings, keeping a fixed fallback when the text does not parse. The other values keep their
 * defaults unless a caller sets them. Nothing checks that a value is positive.
 */
using IxreZa;
using System;
using System.Globalization;
using System.Linq;

namespace GalviLia.Tools
{
    public static class Tolerance
    {


        private static double _ClosurePrecision = 0.1;
        public static double ClosurePrecision
        {
            get
            {
                return _ClosurePrecision;
            }
            set
            {
                _ClosurePrecision = value;
            }
        }

        private static double _CurveAccuracy = 0.001;
        public static double CurveAccuracy
        {
            get
            {
                return _CurveAccuracy;
            }
            set
            {
                _CurveAccuracy = value;
            }
        }


        private static double _RegenLowAccuracy = 0.1;
        public static double RegenLowAccuracy
        {
            get
            {
                return _RegenLowAccuracy;
            }
            set
            {
                _RegenLowAccuracy = value;
            }
        }

        private static double _RegenHighAccuracy = 0.01;
        public static double RegenHighAccuracy
        {
            get
            {
                return _RegenHighAccuracy;
            }
            set
            {
                _RegenHighAccuracy = value;
            }
        }

        private static double _HighAccuracy = 0.001;
        public static double HighAccuracy
        {
            get
            {
                return _HighAccuracy;
            }
            set
            {
                _HighAccuracy = value;
            }
        }

        /// <summary>
        /// These are constants, unlike the properties above, so they cannot change at run time;
        /// RegenTolerance also serves as the fallback for ClosurePrecision.
        /// </summary>
        public const double ComputingTolerance = 0.01;
        public const double RegenTolerance = 0.1;

        /// <summary>
        /// Valorizza i valori di tolleranza di default per gli stati dell'applicazione
        /// </summary>
        public static void InitTolerances()
        {
            //La precisione di chiusura deve essere letta dalle impostazioni.
            string sClosurePrecision = IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "PRECISION", "0.1");
            double clStdPrecision = Tolerance.RegenTolerance;
            // Settings must use a dot as decimal separator. TryParse writes 0 into the out
            // variable on failure, so its starting value is lost, and the else branch sets the
            // fallback explicitly.
            if (Double.TryParse(sClosurePrecision, NumberStyles.Any, CultureInfo.InvariantCulture, out clStdPrecision))
            {
                Tolerance.ClosurePrecision = clStdPrecision;
            }
            else
            {
                Tolerance.ClosurePrecision = Tolerance.RegenTolerance;
            }
            //CURVE ACCURACY LEGGO LA TOLLERANZA
            clStdPrecision = 0.001; ;
            // The fallback text passed here and the value set in the else branch are both 0.001.
            string sCurveaccuracy = IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "CFprecCA", "0.001");
            if (Double.TryParse(sCurveaccuracy, NumberStyles.Any, CultureInfo.InvariantCulture, out clStdPrecision))
            {
                Tolerance.CurveAccuracy = clStdPrecision;
            }
            else
            {
                Tolerance.CurveAccuracy = 0.001;
            }
        }



    }
}
