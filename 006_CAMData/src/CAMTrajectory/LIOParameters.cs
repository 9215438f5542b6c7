/*
 * Reads and writes lead-in and lead-out settings stored as six slash-separated fields in invariant
 * culture: lead-in type, two lead-in values, lead-out type, two lead-out values.
 */
using System;
using System.Globalization;

namespace CAMData.CAMTrajectory
{
    public class LIOParameters
    {
        public LIOParameters(string EncodedParameters)
        {
            DecodeFromString(EncodedParameters);
        }

        public LeadInType LIType { get; set; }
        public double LIParam1 { get; set; }
        public double LIParam2 { get; set; }
        public LeadOutType LOType { get; set; }
        public double LOParam1 { get; set; }
        public double LOParam2 { get; set; }
        /// <summary>
        /// Fields are read in order, and any missing trailing field keeps its current value. The
        /// type fields are parsed as int and cast straight to the enum. For example, "1/2.5/0" sets
        /// the lead-in and leaves all lead-out values as they were. A null or empty string changes
        /// nothing. A bad number throws, after the earlier fields have been set.
        /// </summary>
        public void DecodeFromString(string Parameters)
        {
            if (!string.IsNullOrEmpty(Parameters))
            {
                var p = Parameters.Split('/');
                if (p.Length > 0)
                    this.LIType = (LeadInType) int.Parse(p[0], CultureInfo.InvariantCulture);
                if (p.Length > 1)
                    this.LIParam1 = double.Parse(p[1], CultureInfo.InvariantCulture);
                if (p.Length > 2)
                    this.LIParam2 = double.Parse(p[2], CultureInfo.InvariantCulture);
                if (p.Length > 3)
                    this.LOType = (LeadOutType)int.Parse(p[3], CultureInfo.InvariantCulture);
                if (p.Length > 4)
                    this.LOParam1 = double.Parse(p[4], CultureInfo.InvariantCulture);
                if (p.Length > 5)
                    this.LOParam2 = double.Parse(p[5], CultureInfo.InvariantCulture);
            }
        }

        public override string ToString()
        {
            // The d format writes the enum's integer value, and f writes two decimals. So LIType 1
            // with values 2.5 and 0, and LOType 2 with values 3 and 0, give
            // "1/2.50/0.00/2/3.00/0.00".
            return string.Format (CultureInfo.InvariantCulture.NumberFormat, "{0:d}/{1:f}/{2:f}/{3:d}/{4:f}/{5:f}", (int)LIType, LIParam1, LIParam2, (int)LOType, LOParam1, LOParam2);
        }
    }
}
