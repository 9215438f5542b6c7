// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Globalization;

namespace devDept.Geometry
{
    /// <summary>A point in space: a Point2D with a Z; Vector3D derives from it.</summary>
    [Serializable]
    public class Point3D : Point2D, IComparable<Point3D>
    {
        public double Z;

        public Point3D() { }
        public Point3D(double x, double y) : base(x, y) { }
        public Point3D(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Point3D(double[] coords) : base(coords)
        {
            if (coords.Length > 2) Z = coords[2];
        }
        public Point3D(Point3D another) { X = another.X; Y = another.Y; Z = another.Z; }

        public static new Point3D Origin => new Point3D(0, 0, 0);

        public double DistanceTo(Point3D other)
        {
            return Distance(this, other);
        }

        /// <summary>Distance to the plane (not signed).</summary>
        public double DistanceTo(Plane plane)
        {
            return Math.Abs(plane.DistanceTo(this));
        }

        /// <summary>Distance to the nearest point of the segment.</summary>
        public double DistanceTo(Segment3D segment)
        {
            return segment.DistanceTo(this);
        }

        public static double Distance(Point3D a, Point3D b)
        {
            return Math.Sqrt(DistanceSquared(a, b));
        }

        public static double DistanceSquared(Point3D a, Point3D b)
        {
            double dx = a.X - b.X, dy = a.Y - b.Y, dz = a.Z - b.Z;
            return dx * dx + dy * dy + dz * dz;
        }

        public static bool AreEqual(Point3D a, Point3D b, double tolerance = 1e-9)
        {
            return Distance(a, b) <= tolerance;
        }

        /// <summary>The orthogonal projection of this point on the infinite line of the segment.</summary>
        public Point3D ProjectTo(Segment3D segment)
        {
            return segment.ProjectOnLine(this);
        }

        internal static Point3D MidPoint(Point3D a, Point3D b)
        {
            return new Point3D((a.X + b.X) / 2, (a.Y + b.Y) / 2, (a.Z + b.Z) / 2);
        }

        /// <summary>False when a coordinate is not a number or infinite.</summary>
        public bool IsValid()
        {
            return !(double.IsNaN(X) || double.IsNaN(Y) || double.IsNaN(Z) || double.IsInfinity(X) || double.IsInfinity(Y) || double.IsInfinity(Z));
        }

        /// <summary>A copy (the same as Clone, typed).</summary>
        public Point3D Copy() { return (Point3D)Clone(); }

        public override void TransformBy(Transformation transform)
        {
            Point3D p = transform.Apply(this);
            X = p.X; Y = p.Y; Z = p.Z;
        }

        public override object Clone() { return new Point3D(X, Y, Z); }

        public int CompareTo(Point3D other)
        {
            int c = X.CompareTo(other.X);
            if (c != 0) return c;
            c = Y.CompareTo(other.Y);
            return c != 0 ? c : Z.CompareTo(other.Z);
        }

        public override bool Equals(object obj)
        {
            Point3D p = obj as Point3D;
            return p != null && p.X == X && p.Y == Y && p.Z == Z;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}", X, Y, Z);
        }

        public static Point3D operator +(Point3D a, Point3D b) { return new Point3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Point3D operator +(Point3D a, Vector3D b) { return new Point3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Point3D operator -(Point3D a, Vector3D b) { return new Point3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3D operator -(Point3D a, Point3D b) { return new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Point3D operator *(double d, Point3D a) { return new Point3D(a.X * d, a.Y * d, a.Z * d); }
        public static Point3D operator /(Point3D a, double d) { return new Point3D(a.X / d, a.Y / d, a.Z / d); }
    
        /// <summary>True when the point lies on the segment (between its ends) within the tolerance.</summary>
        public bool IsInsideSeg(Segment3D segment, double tolerance)
        {
            return DistanceTo(segment.P0) + DistanceTo(segment.P1) <= segment.P0.DistanceTo(segment.P1) + tolerance;
        }
}
}
