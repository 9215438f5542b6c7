// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;

namespace devDept.Geometry
{
    /// <summary>A direction in space; a Point3D, so it goes where a point is taken.</summary>
    [Serializable]
    public class Vector3D : Point3D
    {
        public Vector3D() { }
        public Vector3D(double x, double y) : base(x, y) { }
        public Vector3D(double x, double y, double z) : base(x, y, z) { }
        public Vector3D(double[] coords) : base(coords) { }
        public Vector3D(Vector3D another) : base(another) { }
        public Vector3D(Point3D from, Point3D to) : base(to.X - from.X, to.Y - from.Y, to.Z - from.Z) { }

        public static Vector3D AxisX => new Vector3D(1, 0, 0);
        public static Vector3D AxisY => new Vector3D(0, 1, 0);
        public static Vector3D AxisZ => new Vector3D(0, 0, 1);
        public static Vector3D AxisMinusX => new Vector3D(-1, 0, 0);
        public static Vector3D AxisMinusY => new Vector3D(0, -1, 0);
        public static Vector3D AxisMinusZ => new Vector3D(0, 0, -1);
        public static new Vector3D Origin => new Vector3D(0, 0, 0);

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        public bool IsZero => X == 0 && Y == 0 && Z == 0;

        /// <summary>Angle of the projection on the XY plane, from the X axis, in radians (-pi..pi].</summary>
        public double AngleInXY => Math.Atan2(Y, X);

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

        /// <summary>Unsigned angle between two vectors, in radians [0..pi].</summary>
        public static double AngleBetween(Vector3D a, Vector3D b)
        {
            double la = a.Length, lb = b.Length;
            if (la == 0 || lb == 0) return 0;
            return Math.Atan2(Cross(a, b).Length, Dot(a, b));
        }

        /// <summary>Signed angle from a to b around axis, in radians [0..2pi).</summary>
        public static double AngleFromTo(Vector3D a, Vector3D b, Vector3D axis)
        {
            double ang = AngleBetween(a, b);
            if (Dot(Cross(a, b), axis) < 0) ang = 2 * Math.PI - ang;
            return ang;
        }

        public static bool AreParallel(Vector3D a, Vector3D b, double angularTolerance = 1e-6)
        {
            double ang = AngleBetween(a, b);
            return ang <= angularTolerance || Math.PI - ang <= angularTolerance;
        }

        public static bool AreOrthogonal(Vector3D a, Vector3D b, double angularTolerance = 1e-6)
        {
            return Math.Abs(AngleBetween(a, b) - Math.PI / 2) <= angularTolerance;
        }

        public static bool AreEqual(Vector3D a, Vector3D b, double tolerance = 1e-9)
        {
            return Distance(a, b) <= tolerance;
        }

        public static Vector3D Subtract(Point3D a, Point3D b) { return new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }

        /// <summary>Projection of this vector on a plane (the normal component removed).</summary>
        public Vector3D ProjectOnPlane(Plane plane)
        {
            Vector3D n = plane.AxisZ;
            double d = Dot(this, n);
            return new Vector3D(X - d * n.X, Y - d * n.Y, Z - d * n.Z);
        }

        public Vector3D Perpendicular()
        {
            Vector3D other = Math.Abs(X) < 0.9 ? AxisX : AxisY;
            Vector3D p = Cross(this, other);
            p.Normalize();
            return p;
        }

        public override void TransformBy(Transformation transform)
        {
            Vector3D v = transform.ApplyToVector(this);
            X = v.X; Y = v.Y; Z = v.Z;
        }

        public override object Clone() { return new Vector3D(X, Y, Z); }

        public static Vector3D operator +(Vector3D a, Vector3D b) { return new Vector3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3D operator -(Vector3D a, Vector3D b) { return new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3D operator -(Vector3D a) { return new Vector3D(-a.X, -a.Y, -a.Z); }
        public static Vector3D operator *(Vector3D a, double d) { return new Vector3D(a.X * d, a.Y * d, a.Z * d); }
        public static Vector3D operator *(double d, Vector3D a) { return new Vector3D(a.X * d, a.Y * d, a.Z * d); }
        public static Vector3D operator /(Vector3D a, double d) { return new Vector3D(a.X / d, a.Y / d, a.Z / d); }
    }
}
