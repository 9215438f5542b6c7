// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;

namespace devDept.Geometry
{
    [Serializable]
    public class Segment3D : ICloneable
    {
        public Point3D P0;
        public Point3D P1;

        public Segment3D() { P0 = new Point3D(); P1 = new Point3D(); }
        public Segment3D(Point3D p0, Point3D p1) { P0 = p0; P1 = p1; }

        public double Length => P0.DistanceTo(P1);
        public Point3D MidPoint => Point3D.MidPoint(P0, P1);

        public Point3D PointAt(double t)
        {
            return new Point3D(P0.X + t * (P1.X - P0.X), P0.Y + t * (P1.Y - P0.Y), P0.Z + t * (P1.Z - P0.Z));
        }

        /// <summary>Parameter (0 at P0, 1 at P1) of the projection of p on the infinite line.</summary>
        public double ParameterOf(Point3D p)
        {
            Vector3D d = new Vector3D(P0, P1);
            double l2 = Vector3D.Dot(d, d);
            return l2 == 0 ? 0 : Vector3D.Dot(new Vector3D(P0, p), d) / l2;
        }

        /// <summary>Parameter (0 at P0, 1 at P1) of the point of the segment nearest p.</summary>
        public double ClosestPointTo(Point3D p) { return Math.Max(0, Math.Min(1, ParameterOf(p))); }

        /// <summary>Lengthens the segment along its line so that it reaches the projection of p (it never shortens).</summary>
        public void ExtendTo(Point3D p)
        {
            double t = ParameterOf(p);
            Point3D q = PointAt(t);
            if (t < 0) P0 = q;
            else if (t > 1) P1 = q;
        }

        public Point3D ProjectOnLine(Point3D p) { return PointAt(ParameterOf(p)); }

        /// <summary>Parameter (0 at P0, 1 at P1) of the projection of p on the infinite line.</summary>
        public double Project(Point3D p) { return ParameterOf(p); }

        /// <summary>Where the segment crosses the plane; false when parallel or when the crossing lies outside the segment.</summary>
        public bool IntersectWith(Plane plane, out Point3D intersection)
        {
            intersection = null;
            double d0 = plane.DistanceTo(P0), d1 = plane.DistanceTo(P1);
            if (Math.Abs(d0 - d1) < 1e-15) return false;
            double t = d0 / (d0 - d1);
            if (t < -1e-10 || t > 1 + 1e-10) return false;
            intersection = PointAt(t);
            return true;
        }

        /// <summary>Whether the two segments lie on one line.</summary>
        public static bool AreCollinear(Segment3D a, Segment3D b, double tolerance = 1e-6)
        {
            return a.ProjectOnLine(b.P0).DistanceTo(b.P0) <= tolerance && a.ProjectOnLine(b.P1).DistanceTo(b.P1) <= tolerance;
        }

        /// <summary>
        /// Crossing of two segments (of their lines with infinite true). Collinear segments give the
        /// two ends of their overlap; a single crossing gives the same point twice.
        /// </summary>
        public static bool Intersection(Segment3D a, Segment3D b, bool infinite, out Point3D first, out Point3D second)
        {
            first = second = null;
            if (AreCollinear(a, b))
            {
                double t0 = a.ParameterOf(b.P0), t1 = a.ParameterOf(b.P1);
                double lo = Math.Max(0, Math.Min(t0, t1)), hi = Math.Min(1, Math.Max(t0, t1));
                if (infinite) { lo = Math.Min(t0, t1); hi = Math.Max(t0, t1); }
                if (lo > hi + 1e-10) return false;
                first = a.PointAt(lo);
                second = a.PointAt(hi);
                return true;
            }
            Point3D x;
            bool ok = infinite ? IntersectionLine(a, b, out x) : Intersection(a, b, out x);
            if (!ok) return false;
            first = x;
            second = (Point3D)x.Clone();
            return true;
        }

        /// <summary>The vector from P0 to P1.</summary>
        public static implicit operator Vector3D(Segment3D s) { return new Vector3D(s.P0, s.P1); }

        public double DistanceTo(Point3D p) { return PointAt(ClosestPointTo(p)).DistanceTo(p); }

        /// <summary>Intersection of the two segments (bounded, within tolerance), false when none.</summary>
        public static bool Intersection(Segment3D a, Segment3D b, out Point3D intersection, double tolerance = 1e-6)
        {
            intersection = null;
            if (!ClosestPoints(a, b, out double s, out double t)) return false;
            if (s < -1e-10 || s > 1 + 1e-10 || t < -1e-10 || t > 1 + 1e-10) return false;
            Point3D pa = a.PointAt(s), pb = b.PointAt(t);
            if (pa.DistanceTo(pb) > tolerance) return false;
            intersection = Point3D.MidPoint(pa, pb);
            return true;
        }

        /// <summary>Intersection of the two infinite lines (within tolerance), false when parallel or skew.</summary>
        public static bool IntersectionLine(Segment3D a, Segment3D b, out Point3D intersection, double tolerance = 1e-6)
        {
            intersection = null;
            if (!ClosestPoints(a, b, out double s, out double t)) return false;
            Point3D pa = a.PointAt(s), pb = b.PointAt(t);
            if (pa.DistanceTo(pb) > tolerance) return false;
            intersection = Point3D.MidPoint(pa, pb);
            return true;
        }

        internal static bool ClosestPoints(Segment3D a, Segment3D b, out double s, out double t)
        {
            Vector3D d1 = new Vector3D(a.P0, a.P1), d2 = new Vector3D(b.P0, b.P1), r = new Vector3D(b.P0, a.P0);
            double aa = Vector3D.Dot(d1, d1), bb = Vector3D.Dot(d1, d2), cc = Vector3D.Dot(d2, d2);
            double dd = Vector3D.Dot(d1, r), ee = Vector3D.Dot(d2, r);
            double den = aa * cc - bb * bb;
            s = t = 0;
            if (Math.Abs(den) < 1e-15 * Math.Max(1, aa * cc)) return false;
            s = (bb * ee - cc * dd) / den;
            t = (aa * ee - bb * dd) / den;
            return true;
        }

        public object Clone() { return new Segment3D((Point3D)P0.Clone(), (Point3D)P1.Clone()); }
    }
}
