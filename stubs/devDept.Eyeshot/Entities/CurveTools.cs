// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>Numeric helpers shared by the curve types (internal to the stand-in).</summary>
    internal static class CurveTools
    {
        internal const double ParamTolerance = 1e-9;
        internal const double PointTolerance = 1e-6;

        /// <summary>Parameter of the curve point nearest p, within [t0, t1]: sampling then golden-section refinement.</summary>
        internal static double ClosestParam(ICurve c, Point3D p, double t0, double t1, int samples = 64)
        {
            double best = t0, bestD = double.MaxValue;
            double step = (t1 - t0) / samples;
            for (int i = 0; i <= samples; i++)
            {
                double t = t0 + i * step;
                double d = c.PointAt(t).DistanceTo(p);
                if (d < bestD) { bestD = d; best = t; }
            }
            double a = Math.Max(t0, best - step), b = Math.Min(t1, best + step);
            const double g = 0.6180339887498949;
            double x1 = b - g * (b - a), x2 = a + g * (b - a);
            double f1 = c.PointAt(x1).DistanceTo(p), f2 = c.PointAt(x2).DistanceTo(p);
            for (int k = 0; k < 100 && b - a > 1e-13 * Math.Max(1, Math.Abs(b)); k++)
            {
                if (f1 < f2) { b = x2; x2 = x1; f2 = f1; x1 = b - g * (b - a); f1 = c.PointAt(x1).DistanceTo(p); }
                else { a = x1; x1 = x2; f1 = f2; x2 = a + g * (b - a); f2 = c.PointAt(x2).DistanceTo(p); }
            }
            double tm = (a + b) / 2;
            return c.PointAt(tm).DistanceTo(p) < bestD ? tm : best;
        }

        /// <summary>
        /// Project of the curves: the parameter of the point of the curve nearest p, within its
        /// domain; false when p lies beyond an end of an open curve (its foot is off the curve).
        /// </summary>
        internal static bool Project(ICurve c, Point3D p, out double t)
        {
            c.ClosestPointTo(p, out t);
            if (c.IsClosed) return true;
            Interval d = c.Domain;
            if (t <= d.t0 + ParamTolerance && Vector3D.Dot(new Vector3D(c.StartPoint, p), c.StartTangent) < -PointTolerance) return false;
            return t < d.t1 - ParamTolerance || Vector3D.Dot(new Vector3D(c.EndPoint, p), c.EndTangent) <= PointTolerance;
        }

        /// <summary>Length of the curve between two parameters, by adaptive Simpson on |C'(t)|.</summary>
        internal static double LengthBetween(ICurve c, double a, double b)
        {
            if (a == b) return 0;
            int n = 256;
            double h = (b - a) / n, sum = 0;
            Point3D prev = c.PointAt(a);
            for (int i = 1; i <= n; i++)
            {
                Point3D cur = c.PointAt(a + i * h);
                sum += prev.DistanceTo(cur);
                prev = cur;
            }
            return sum;
        }

        /// <summary>Parameter where the length from the domain start reaches length (bisection on the length).</summary>
        internal static bool ParamFromLength(ICurve c, double length, out double t)
        {
            Interval d = c.Domain;
            double total = c.Length();
            t = d.t0;
            if (length < -PointTolerance || length > total + PointTolerance) return false;
            double lo = d.t0, hi = d.t1;
            for (int i = 0; i < 60; i++)
            {
                double mid = (lo + hi) / 2;
                if (LengthBetween(c, d.t0, mid) < length) lo = mid; else hi = mid;
            }
            t = (lo + hi) / 2;
            return true;
        }

        /// <summary>Points along the curve so that no chord strays more than chordalErr (by sampling).</summary>
        internal static Point3D[] Tessellate(ICurve c, double chordalErr)
        {
            Interval d = c.Domain;
            int n = 16;
            Point3D[] pts;
            for (; ; )
            {
                pts = new Point3D[n + 1];
                for (int i = 0; i <= n; i++) pts[i] = c.PointAt(d.t0 + (d.t1 - d.t0) * i / n);
                double worst = 0;
                for (int i = 0; i < n; i++)
                {
                    Point3D m = c.PointAt(d.t0 + (d.t1 - d.t0) * (i + 0.5) / n);
                    worst = Math.Max(worst, new Segment3D(pts[i], pts[i + 1]).DistanceTo(m));
                }
                if (worst <= chordalErr || n >= 4096) break;
                n *= 2;
            }
            return pts;
        }

        /// <summary>The parts of the curve before and after t; false when t is not inside its domain.</summary>
        internal static bool SplitAt(ICurve c, double t, out ICurve lower, out ICurve upper)
        {
            lower = upper = null;
            Interval d = c.Domain;
            if (t <= d.t0 + ParamTolerance || t >= d.t1 - ParamTolerance) return false;
            return c.SubCurve(d.t0, t, out lower) & c.SubCurve(t, d.t1, out upper);
        }

        /// <summary>Sorts the parameters of points projected on the curve and splits it there.</summary>
        internal static bool SplitByPoints(ICurve c, IList<Point3D> points, out ICurve[] segments)
        {
            Interval d = c.Domain;
            List<double> ts = new List<double>();
            foreach (Point3D p in points)
            {
                if (!c.ClosestPointTo(p, out double t)) continue;
                if (c.PointAt(t).DistanceTo(p) > PointTolerance * 1000) continue;
                if (t - d.t0 <= ParamTolerance || d.t1 - t <= ParamTolerance) continue;
                ts.Add(t);
            }
            ts = ts.Distinct().OrderBy(x => x).ToList();
            if (ts.Count == 0) { segments = new[] { c }; return false; }
            List<ICurve> result = new List<ICurve>();
            double start = d.t0;
            foreach (double t in ts.Concat(new[] { d.t1 }))
            {
                if (t - start > ParamTolerance && c.SubCurve(start, t, out ICurve sub)) result.Add(sub);
                start = t;
            }
            segments = result.ToArray();
            return true;
        }

        /// <summary>Intersections of two curves in their common plane, from their tessellations refined on each curve.</summary>
        internal static Point3D[] Intersect(ICurve a, ICurve b, double tolerance = 1e-6)
        {
            Point3D[] pa = Tessellate(a, 1e-4), pb = Tessellate(b, 1e-4);
            List<Point3D> result = new List<Point3D>();
            for (int i = 0; i < pa.Length - 1; i++)
                for (int j = 0; j < pb.Length - 1; j++)
                {
                    Segment3D sa = new Segment3D(pa[i], pa[i + 1]), sb = new Segment3D(pb[j], pb[j + 1]);
                    if (!Segment3D.Intersection(sa, sb, out Point3D x, 1e-3)) continue;
                    // Refine by alternating projections on both curves.
                    for (int k = 0; k < 30; k++)
                    {
                        a.ClosestPointTo(x, out double ta);
                        Point3D xa = a.PointAt(ta);
                        b.ClosestPointTo(xa, out double tb);
                        Point3D xb = b.PointAt(tb);
                        Point3D nx = Point3D.MidPoint(xa, xb);
                        if (nx.DistanceTo(x) < 1e-12) { x = nx; break; }
                        x = nx;
                    }
                    if (result.All(r => r.DistanceTo(x) > Math.Max(tolerance, 1e-6)))
                        result.Add(x);
                }
            return result.ToArray();
        }

        /// <summary>True when no point of the curve strays more than tolerance from its chord; segment is the chord.</summary>
        internal static bool IsLinear(ICurve c, double tolerance, out Segment3D segment)
        {
            segment = null;
            Point3D a = c.StartPoint, b = c.EndPoint;
            if (a.DistanceTo(b) <= tolerance) return false;
            Segment3D chord = new Segment3D(a, b);
            Interval d = c.Domain;
            for (int i = 1; i < 64; i++)
                if (chord.ProjectOnLine(c.PointAt(d.t0 + (d.t1 - d.t0) * i / 64)).DistanceTo(c.PointAt(d.t0 + (d.t1 - d.t0) * i / 64)) > tolerance)
                    return false;
            segment = chord;
            return true;
        }

        /// <summary>True when the curve lies in one plane within tolerance (a straight curve: a plane through it).</summary>
        internal static bool IsPlanar(ICurve c, double tolerance, out Plane plane)
        {
            plane = null;
            Interval d = c.Domain;
            List<Point3D> pts = new List<Point3D>();
            for (int i = 0; i <= 64; i++) pts.Add(c.PointAt(d.t0 + (d.t1 - d.t0) * i / 64));
            Point3D o = pts[0];
            Point3D far = pts.OrderByDescending(p => p.DistanceTo(o)).First();
            Vector3D x = new Vector3D(o, far);
            if (x.Length <= tolerance) return false;
            Segment3D axis = new Segment3D(o, far);
            Point3D off = pts.OrderByDescending(p => axis.ProjectOnLine(p).DistanceTo(p)).First();
            if (axis.ProjectOnLine(off).DistanceTo(off) <= tolerance)
            {
                Vector3D n = Math.Abs(Vector3D.Dot(x, Vector3D.AxisZ)) < 0.9 * x.Length ? Vector3D.AxisZ : Vector3D.AxisX;
                plane = new Plane(o, x, Vector3D.Cross(n, x));
                return true;
            }
            Plane pl = new Plane(o, far, off);
            if (pts.Any(p => Math.Abs(pl.DistanceTo(p)) > tolerance)) return false;
            plane = pl;
            return true;
        }

        internal static bool SamePoint(Point3D a, Point3D b) { return a.DistanceTo(b) <= PointTolerance; }
    }
}
