// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Globalization;

namespace devDept.Geometry
{
    /// <summary>A direction in space: a Vector2D with a Z (not a Point3D; AsPoint gives one).</summary>
    [Serializable]
    public class Vector3D : Vector2D
    {
        public double Z;

        public Vector3D() { }
        public Vector3D(double x, double y) : base(x, y) { }
        public Vector3D(double x, double y, double z) : base(x, y) { Z = z; }
        public Vector3D(double[] coords)
        {
            if (coords.Length > 0) X = coords[0];
            if (coords.Length > 1) Y = coords[1];
            if (coords.Length > 2) Z = coords[2];
        }
        public Vector3D(Vector3D another) : base(another) { Z = another.Z; }
        public Vector3D(Point3D from, Point3D to) : base(to.X - from.X, to.Y - from.Y) { Z = to.Z - from.Z; }

        public static Vector3D AxisX => new Vector3D(1, 0, 0);
        public static Vector3D AxisY => new Vector3D(0, 1, 0);
        public static Vector3D AxisZ => new Vector3D(0, 0, 1);

        public double this[int index]
        {
            get { return index == 0 ? X : index == 1 ? Y : Z; }
            set { if (index == 0) X = value; else if (index == 1) Y = value; else Z = value; }
        }

        /// <summary>The norm; setting it scales the vector to that length (a zero vector stays zero).</summary>
        public double Length
        {
            get { return Math.Sqrt(X * X + Y * Y + Z * Z); }
            set
            {
                double l = Length;
                if (l == 0) return;
                X *= value / l; Y *= value / l; Z *= value / l;
            }
        }

        public bool IsZero => X == 0 && Y == 0 && Z == 0;

        /// <summary>Angle of the projection on the XY plane, from the X axis, in radians (-pi..pi].</summary>
        public double AngleInXY => Math.Atan2(Y, X);

        /// <summary>The point with the same coordinates.</summary>
        public Point3D AsPoint => new Point3D(X, Y, Z);

        public bool Normalize()
        {
            double l = Length;
            if (l == 0) return false;
            X /= l; Y /= l; Z /= l;
            return true;
        }

        public void Negate() { X = -X; Y = -Y; Z = -Z; }

        public static double Dot(Vector3D a, Vector3D b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }

        public static Vector3D Cross(Vector3D a, Vector3D b)
        {
            return new Vector3D(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        public static Vector3D Subtract(Point3D a, Point3D b) { return new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }

        /// <summary>Unsigned angle between two vectors, in radians [0..pi].</summary>
        public static double AngleBetween(Vector3D a, Vector3D b)
        {
            if (a.Length == 0 || b.Length == 0) return 0;
            return Math.Atan2(Cross(a, b).Length, Dot(a, b));
        }

        public static bool AreParallel(Vector3D a, Vector3D b, double angularTolerance = 1e-6)
        {
            double ang = AngleBetween(a, b);
            return ang <= angularTolerance || Math.PI - ang <= angularTolerance;
        }

        /// <summary>
        /// Turns this vector perpendicular to u, keeping its length: the part along u is taken out,
        /// or, when this lies along u, it becomes Z x u (turned a quarter in the XY plane for u in XY).
        /// </summary>
        public void PerpendicularTo(Vector3D u)
        {
            double len = Length;
            Vector3D n = new Vector3D(u.X, u.Y, u.Z);
            if (!n.Normalize()) return;
            Vector3D r = this - n * Dot(this, n);
            if (r.Length < 1e-12 * Math.Max(1, len))
            {
                r = Cross(AxisZ, n);
                if (r.Length < 1e-12) r = Cross(AxisX, n);
            }
            r.Normalize();
            X = r.X * len; Y = r.Y * len; Z = r.Z * len;
        }

        public override void TransformBy(Transformation transform)
        {
            Vector3D v = transform.ApplyToVector(this);
            X = v.X; Y = v.Y; Z = v.Z;
        }

        public override object Clone() { return new Vector3D(X, Y, Z); }

        public override bool Equals(object obj)
        {
            Vector3D v = obj as Vector3D;
            return v != null && v.X == X && v.Y == Y && v.Z == Z;
        }

        public override int GetHashCode() { return X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919); }

        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}", X, Y, Z); }

        public static Vector3D operator +(Vector3D a, Vector3D b) { return new Vector3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3D operator -(Vector3D a, Vector3D b) { return new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3D operator -(Vector3D a) { return new Vector3D(-a.X, -a.Y, -a.Z); }
        public static Vector3D operator *(Vector3D a, double d) { return new Vector3D(a.X * d, a.Y * d, a.Z * d); }
        public static Vector3D operator *(double d, Vector3D a) { return new Vector3D(a.X * d, a.Y * d, a.Z * d); }
        public static Vector3D operator /(Vector3D a, double d) { return new Vector3D(a.X / d, a.Y / d, a.Z / d); }
    }
}
