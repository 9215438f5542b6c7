// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Globalization;

namespace devDept.Geometry
{
    /// <summary>A point in space; Vector3D derives from it.</summary>
    [Serializable]
    public class Point3D : IComparable<Point3D>, ICloneable
    {
        public double X;
        public double Y;
        public double Z;

        public Point3D() { }
        public Point3D(double x, double y) { X = x; Y = y; }
        public Point3D(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Point3D(double[] coords)
        {
            if (coords.Length > 0) X = coords[0];
            if (coords.Length > 1) Y = coords[1];
            if (coords.Length > 2) Z = coords[2];
        }
        public Point3D(Point3D another) { X = another.X; Y = another.Y; Z = another.Z; }

        public static Point3D Origin => new Point3D(0, 0, 0);

        public double this[int index]
        {
            get { return index == 0 ? X : index == 1 ? Y : Z; }
            set { if (index == 0) X = value; else if (index == 1) Y = value; else Z = value; }
        }

        public double DistanceTo(Point3D other)
        {
            return Distance(this, other);
        }

        public static double Distance(Point3D a, Point3D b)
        {
            double dx = a.X - b.X, dy = a.Y - b.Y, dz = a.Z - b.Z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        public static bool AreEqual(Point3D a, Point3D b, double tolerance = 1e-9)
        {
            return Distance(a, b) <= tolerance;
        }

        public static Point3D MidPoint(Point3D a, Point3D b)
        {
            return new Point3D((a.X + b.X) / 2, (a.Y + b.Y) / 2, (a.Z + b.Z) / 2);
        }

        public Vector3D AsVector => new Vector3D(X, Y, Z);

        public double[] ToArray() { return new[] { X, Y, Z }; }

        public virtual void TransformBy(Transformation transform)
        {
            Point3D p = transform.Apply(this);
            X = p.X; Y = p.Y; Z = p.Z;
        }

        public virtual object Clone() { return new Point3D(X, Y, Z); }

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
        public static Vector3D operator -(Point3D a, Point3D b) { return new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Point3D operator -(Point3D a) { return new Point3D(-a.X, -a.Y, -a.Z); }
        public static Point3D operator *(Point3D a, double d) { return new Point3D(a.X * d, a.Y * d, a.Z * d); }
        public static Point3D operator *(double d, Point3D a) { return new Point3D(a.X * d, a.Y * d, a.Z * d); }
        public static Point3D operator /(Point3D a, double d) { return new Point3D(a.X / d, a.Y / d, a.Z / d); }
    }
}
