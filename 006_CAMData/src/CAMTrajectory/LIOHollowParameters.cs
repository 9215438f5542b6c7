/*
 * Reads and writes hollow lead-in/lead-out settings stored as the string
 * "Depth/Radius/ConnectionRadius", with numbers in invariant culture.
 */
using System;
using System.Globalization;

namespace CAMData.CAMTrajectory
{
    public class LIOHollowParameters
    {
        public LIOHollowParameters(string EncodedParameters)
        {
            DecodeFromString(EncodedParameters);
        }

        public double Depth { get; set; }
        public double Radius { get; set; }
        public double ConnectionRadius { get; set; }

        /// <summary>
        /// Fields are read in order, and any missing trailing field keeps its current value. For
        /// example, "2.5/1" sets Depth to 2.5 and Radius to 1 and leaves ConnectionRadius
        /// unchanged. A null or empty string changes nothing. A field that is not a number throws,
        /// after the earlier fields have already been set.
        /// </summary>
        public void DecodeFromString(string Parameters)
        {
            if (!string.IsNullOrEmpty(Parameters))
            {
                var p = Parameters.Split('/');
                if (p.Length > 0)
                    this.Depth = double.Parse(p[0], CultureInfo.InvariantCulture);
                if (p.Length > 1)
                    this.Radius = double.Parse(p[1], CultureInfo.InvariantCulture);
                if (p.Length > 2)
                    this.ConnectionRadius = double.Parse(p[2], CultureInfo.InvariantCulture);
            }
        }

        public override string ToString()
        {
            // The f format writes two decimals, so a Depth of 1.234 is stored as "1.23".
            return string.Format(CultureInfo.InvariantCulture.NumberFormat, "{0:f}/{1:f}/{2:f}", Depth, Radius, ConnectionRadius);
        }

    }
}
