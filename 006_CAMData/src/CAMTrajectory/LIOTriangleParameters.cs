/*
 * Reads and writes triangle lead-in settings stored as "BaseWidth/Height/External/Internal". The
 * last two fields are integer flags, in invariant culture.
 */
using System;
using System.Globalization;

namespace CAMData.CAMTrajectory
{
    public class LIOTriangleParameters
    {
        public LIOTriangleParameters(string EncodedParameters)
        {
            DecodeFromString(EncodedParameters);
        }

        public double BaseWidth { get; set; }
        public double Height { get; set; }
        public bool DoTriangleOnExternalContour { get; set; }
        public bool DoTriangleOnInternalContour { get; set; }

        /// <summary>
        /// Fields are read in order, and any missing trailing field keeps its current value. A null
        /// or empty string changes nothing. A field that does not parse throws, after the earlier
        /// fields have been set.
        /// </summary>
        public void DecodeFromString(string Parameters)
        {
            if (!string.IsNullOrEmpty(Parameters))
            {
                var p = Parameters.Split('/');
                if (p.Length > 0)
                    this.BaseWidth = double.Parse(p[0], CultureInfo.InvariantCulture);
                if (p.Length > 1)
                    this.Height = double.Parse(p[1], CultureInfo.InvariantCulture);
                // Only exactly 1 gives true. Values such as 0, 2 or -1 all give false.
                if (p.Length > 2)
                    this.DoTriangleOnExternalContour = int.Parse(p[2], CultureInfo.InvariantCulture) == 1 ? true : false;
                if (p.Length > 3)
                    this.DoTriangleOnInternalContour = int.Parse(p[3], CultureInfo.InvariantCulture) == 1 ? true : false;
            }
        }

        public override string ToString()
        {
            // The flags are written as 1 or 0 so the string parses back the same way. For example,
            // width 3, height 1.5, external on and internal off give "3.00/1.50/1/0".
            return string.Format(CultureInfo.InvariantCulture.NumberFormat, "{0:f}/{1:f}/{2:d}/{3:d}", BaseWidth, Height, Convert.ToInt32 (DoTriangleOnExternalContour), Convert.ToInt32(DoTriangleOnInternalContour));
        }
    }
}
