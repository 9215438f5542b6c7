// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace devDept.Geometry
{
    /// <summary>A range of real numbers from t0 to t1 (t1 may be below t0).</summary>
    [Serializable]
    public class Interval : ICloneable
    {
        public double t0;
        public double t1;

        public Interval() { }
        public Interval(double t0, double t1) { this.t0 = t0; this.t1 = t1; }

        public double Min => Math.Min(t0, t1);
        public double Max => Math.Max(t0, t1);
        public double Length => t1 - t0;
        public double Mid => (t0 + t1) / 2;
        public bool IsIncreasing => t1 > t0;

        /// <summary>Whether t lies in the range; with includeEnds false the two ends are left out.</summary>
        public bool Includes(double t, bool includeEnds = true)
        {
            return includeEnds ? t >= Min && t <= Max : t > Min && t < Max;
        }

        /// <summary>Joins the intervals that overlap (within tolerance); returns the disjoint increasing result sorted by start.</summary>
        public static Interval[] Merge(IList<Interval> intervals, double tolerance)
        {
            List<Interval> sorted = intervals.Where(i => i != null).OrderBy(i => i.Min).ToList();
            List<Interval> result = new List<Interval>();
            foreach (Interval i in sorted)
            {
                if (result.Count > 0 && i.Min <= result[result.Count - 1].t1 + tolerance)
                {
                    Interval last = result[result.Count - 1];
                    last.t1 = Math.Max(last.t1, i.Max);
                }
                else
                    result.Add(new Interval(i.Min, i.Max));
            }
            return result.ToArray();
        }

        public object Clone() { return new Interval(t0, t1); }

        public override string ToString() { return "[" + t0 + ", " + t1 + "]"; }
    }
}
