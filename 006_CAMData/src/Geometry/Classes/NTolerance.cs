/*
 * Holds process-wide tolerances as static read-write properties, so a change made anywhere applies
 * to every later comparison that reads them; NSegment, for instance, uses Tolerance to match
 * points and lengths. Defaults are 0.0001 for Tolerance, 0.00001 for AngularTolerance, and 0.1 and
 * 0.01 for the two chordal errors.
 */
using ProtoBuf;

namespace CAMData.Geometry.Classes
{
    public class NTolerance
    {
        /// <summary>
        /// Setters store any value as given, including zero or negatives.
        /// </summary>
        static private double _Tolerance = 0.0001;
        static public double Tolerance
        {
            get
            {
                return _Tolerance;
            }
            set
            {
                _Tolerance = value;
            }
        }
        static private double _AngularTolerance = 0.00001;
        static public double AngularTolerance
        {
            get
            {
                return _AngularTolerance;
            }
            set
            {
                _AngularTolerance = value;
            }
        }
        static private double _LargeChordalErr = 0.1;
        static public double LargeChordalErr
        {
            get
            {
                return _LargeChordalErr;
            }
            set
            {
                _LargeChordalErr = value;
            }
        }
        static private double _LowChordalErr = 0.01;
        static public double LowChordalErr
        {
            get
            {
                return _LowChordalErr;
            }
            set
            {
                _LowChordalErr = value;
            }
        }
    }
}
