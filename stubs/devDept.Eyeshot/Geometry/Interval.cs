// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace devDept.Geometry
{
    /// <summary>A closed range of real numbers [Min, Max].</summary>
    [Serializable]
    public class Interval : ICloneable
    {
        public double Min;
        public double Max;

        public Interval() { }
        public Interval(double t0, double t1) { Min = Math.Min(t0, t1); Max = Math.Max(t0, t1); }
        public Interval(Interval another) { Min = another.Min; Max = another.Max; }

        public double Length => Max - Min;
        public double Mid => (Min + Max) / 2;

        public double ParameterAt(double normalized) { return Min + normalized * (Max - Min); }
        public double NormalizedParameterAt(double t) { return Length == 0 ? 0 : (t - Min) / Length; }

        public bool Contains(double t, double tolerance = 0) { return t >= Min - tolerance && t <= Max + tolerance; }

        public bool Overlaps(Interval other, double tolerance = 0)
        {
            return other.Min <= Max + tolerance && other.Max >= Min - tolerance;
        }

        public static Interval Intersection(Interval a, Interval b)
        {
            double lo = Math.Max(a.Min, b.Min), hi = Math.Min(a.Max, b.Max);
            return lo <= hi ? new Interval(lo, hi) : null;
        }

        /// <summary>Joins the intervals that overlap (within tolerance); returns the disjoint result sorted by Min.</summary>
        public static Interval[] Merge(IList<Interval> intervals, double tolerance)
        {
            List<Interval> sorted = intervals.Where(i => i != null).OrderBy(i => i.Min).ToList();
            List<Interval> result = new List<Interval>();
            foreach (Interval i in sorted)
            {
                if (result.Count > 0 && i.Min <= result[result.Count - 1].Max + tolerance)
                {
                    Interval last = result[result.Count - 1];
                    last.Max = Math.Max(last.Max, i.Max);
                }
                else
                    result.Add(new Interval(i.Min, i.Max));
            }
            return result.ToArray();
        }

        public object Clone() { return new Interval(Min, Max); }

        public override string ToString() { return "[" + Min + ", " + Max + "]"; }
    }
}
