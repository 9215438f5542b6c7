// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;

namespace devDept.Geometry
{
    /// <summary>A direction in the plane; Vector3D derives from it.</summary>
    [Serializable]
    public class Vector2D : Point2D
    {
        public Vector2D() { }
        public Vector2D(double x, double y) : base(x, y) { }
        public Vector2D(Vector2D another) : base(another) { }
        public Vector2D(Point2D from, Point2D to) : base(to.X - from.X, to.Y - from.Y) { }

        public double Length => Math.Sqrt(X * X + Y * Y);

        public bool Normalize()
        {
            double l = Length;
            if (l == 0) return false;
            X /= l; Y /= l;
            return true;
        }

        public void Negate() { X = -X; Y = -Y; }

        /// <summary>Turns the vector as a direction: translations do not move it.</summary>
        public override void TransformBy(Transformation transform)
        {
            Vector3D v = transform.ApplyToVector(new Vector3D(X, Y, 0));
            X = v.X; Y = v.Y;
        }

        public override object Clone() { return new Vector2D(X, Y); }

        public static Vector2D operator +(Vector2D a, Vector2D b) { return new Vector2D(a.X + b.X, a.Y + b.Y); }
        public static Vector2D operator -(Vector2D a, Vector2D b) { return new Vector2D(a.X - b.X, a.Y - b.Y); }
        public static Vector2D operator -(Vector2D a) { return new Vector2D(-a.X, -a.Y); }
        public static Vector2D operator *(Vector2D a, double d) { return new Vector2D(a.X * d, a.Y * d); }
        public static Vector2D operator *(double d, Vector2D a) { return new Vector2D(a.X * d, a.Y * d); }
        public static Vector2D operator /(Vector2D a, double d) { return new Vector2D(a.X / d, a.Y / d); }
    }
}
