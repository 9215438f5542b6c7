// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;

namespace devDept.Geometry
{
    [Serializable]
    public class Segment2D : ICloneable
    {
        public Point2D P0;
        public Point2D P1;

        public Segment2D() { P0 = new Point2D(); P1 = new Point2D(); }
        public Segment2D(Point2D p0, Point2D p1) { P0 = p0; P1 = p1; }
        public Segment2D(double x0, double y0, double x1, double y1) { P0 = new Point2D(x0, y0); P1 = new Point2D(x1, y1); }

        public double Length => P0.DistanceTo(P1);
        public Point2D MidPoint => Point2D.MidPoint(P0, P1);
        public Vector2D Direction { get { Vector2D v = new Vector2D(P0, P1); v.Normalize(); return v; } }

        public Point2D PointAt(double t) { return new Point2D(P0.X + t * (P1.X - P0.X), P0.Y + t * (P1.Y - P0.Y)); }

        public Point2D ClosestPointTo(Point2D p)
        {
            double dx = P1.X - P0.X, dy = P1.Y - P0.Y, l2 = dx * dx + dy * dy;
            double t = l2 == 0 ? 0 : ((p.X - P0.X) * dx + (p.Y - P0.Y) * dy) / l2;
            return PointAt(Math.Max(0, Math.Min(1, t)));
        }

        public double DistanceTo(Point2D p) { return ClosestPointTo(p).DistanceTo(p); }

        /// <summary>Intersection of the two segments (bounded), null when none or parallel.</summary>
        public static bool Intersection(Segment2D a, Segment2D b, out Point2D intersection)
        {
            intersection = null;
            double d1x = a.P1.X - a.P0.X, d1y = a.P1.Y - a.P0.Y;
            double d2x = b.P1.X - b.P0.X, d2y = b.P1.Y - b.P0.Y;
            double den = d1x * d2y - d1y * d2x;
            if (Math.Abs(den) < 1e-15) return false;
            double ex = b.P0.X - a.P0.X, ey = b.P0.Y - a.P0.Y;
            double t = (ex * d2y - ey * d2x) / den;
            double u = (ex * d1y - ey * d1x) / den;
            const double eps = 1e-10;
            if (t < -eps || t > 1 + eps || u < -eps || u > 1 + eps) return false;
            intersection = a.PointAt(t);
            return true;
        }

        /// <summary>Intersection of the two infinite lines, null when parallel.</summary>
        public static bool IntersectionLine(Segment2D a, Segment2D b, out Point2D intersection)
        {
            intersection = null;
            double d1x = a.P1.X - a.P0.X, d1y = a.P1.Y - a.P0.Y;
            double d2x = b.P1.X - b.P0.X, d2y = b.P1.Y - b.P0.Y;
            double den = d1x * d2y - d1y * d2x;
            if (Math.Abs(den) < 1e-15) return false;
            double t = ((b.P0.X - a.P0.X) * d2y - (b.P0.Y - a.P0.Y) * d2x) / den;
            intersection = a.PointAt(t);
            return true;
        }

        public void Reverse() { Point2D t = P0; P0 = P1; P1 = t; }

        public object Clone() { return new Segment2D((Point2D)P0.Clone(), (Point2D)P1.Clone()); }
    }
}
