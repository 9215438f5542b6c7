// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Globalization;

namespace devDept.Geometry
{
    /// <summary>A point in the plane; Vector2D derives from it.</summary>
    [Serializable]
    public class Point2D : IComparable<Point2D>, ICloneable
    {
        public double X;
        public double Y;

        public Point2D() { }
        public Point2D(double x, double y) { X = x; Y = y; }
        public Point2D(double[] coords)
        {
            if (coords.Length > 0) X = coords[0];
            if (coords.Length > 1) Y = coords[1];
        }
        public Point2D(Point2D another) { X = another.X; Y = another.Y; }

        public static Point2D Origin => new Point2D(0, 0);

        public double DistanceTo(Point2D other)
        {
            double dx = X - other.X, dy = Y - other.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }


        public virtual void TransformBy(Transformation transform)
        {
            Point3D p = transform.Apply(new Point3D(X, Y, 0));
            X = p.X; Y = p.Y;
        }

        public virtual object Clone() { return new Point2D(X, Y); }

        public int CompareTo(Point2D other)
        {
            int c = X.CompareTo(other.X);
            return c != 0 ? c : Y.CompareTo(other.Y);
        }

        public override bool Equals(object obj)
        {
            Point2D p = obj as Point2D;
            return p != null && p.X == X && p.Y == Y;
        }

        public override int GetHashCode() { return X.GetHashCode() ^ (Y.GetHashCode() * 397); }

        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "{0}, {1}", X, Y); }

    }
}
