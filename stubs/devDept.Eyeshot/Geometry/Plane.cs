// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;

namespace devDept.Geometry
{
    /// <summary>A plane with an orthonormal frame: Origin, AxisX, AxisY and the normal AxisZ.</summary>
    [Serializable]
    public class Plane : ICloneable
    {
        private Point3D _origin = new Point3D();
        private Vector3D _axisX = Vector3D.AxisX;
        private Vector3D _axisY = Vector3D.AxisY;
        private Vector3D _axisZ = Vector3D.AxisZ;

        public Plane() { }

        public Plane(Point3D origin, Vector3D xAxis, Vector3D yAxis)
        {
            SetFrame(origin, xAxis, yAxis);
        }

        /// <summary>Plane through origin with the given normal; the X axis is chosen.</summary>
        public Plane(Point3D origin, Vector3D normal)
        {
            Vector3D n = new Vector3D(normal.X, normal.Y, normal.Z);
            n.Normalize();
            Vector3D x = Math.Abs(n.Z) > 0.999999 ? Vector3D.AxisX : Vector3D.Cross(Vector3D.AxisZ, n);
            SetFrame(origin, x, Vector3D.Cross(n, x));
        }

        /// <summary>Plane through three points: X toward p1, Y in the plane of the three.</summary>
        public Plane(Point3D origin, Point3D p1, Point3D p2)
        {
            Vector3D x = new Vector3D(origin, p1);
            Vector3D v = new Vector3D(origin, p2);
            Vector3D n = Vector3D.Cross(x, v);
            SetFrame(origin, x, Vector3D.Cross(n, x));
        }

        public Plane(Plane another) : this(another.Origin, another.AxisX, another.AxisY) { }

        private void SetFrame(Point3D origin, Vector3D xAxis, Vector3D yAxis)
        {
            _origin = new Point3D(origin.X, origin.Y, origin.Z);
            Vector3D x = new Vector3D(xAxis.X, xAxis.Y, xAxis.Z);
            x.Normalize();
            Vector3D z = Vector3D.Cross(x, yAxis);
            z.Normalize();
            Vector3D y = Vector3D.Cross(z, x);
            _axisX = x; _axisY = y; _axisZ = z;
        }

        public static Plane XY => new Plane(Point3D.Origin, Vector3D.AxisX, Vector3D.AxisY);

        public Point3D Origin { get { return _origin; } set { _origin = value; } }
        public Vector3D AxisX { get { return _axisX; } set { _axisX = value; } }
        public Vector3D AxisY { get { return _axisY; } set { _axisY = value; } }
        public Vector3D AxisZ { get { return _axisZ; } set { _axisZ = value; } }

        public Point3D PointAt(double u, double v)
        {
            return new Point3D(_origin.X + u * _axisX.X + v * _axisY.X,
                               _origin.Y + u * _axisX.Y + v * _axisY.Y,
                               _origin.Z + u * _axisX.Z + v * _axisY.Z);
        }

        public Point3D PointAt(Point2D uv) { return PointAt(uv.X, uv.Y); }

        /// <summary>Plane coordinates of the projection of p.</summary>
        public Point2D Project(Point3D p)
        {
            Vector3D d = new Vector3D(_origin, p);
            return new Point2D(Vector3D.Dot(d, _axisX), Vector3D.Dot(d, _axisY));
        }

        public void Project(Point3D p, out double u, out double v)
        {
            Point2D uv = Project(p);
            u = uv.X;
            v = uv.Y;
        }

        /// <summary>Turns the plane by angle (radians) about axis through its origin.</summary>
        public void Rotate(double angle, Vector3D axis)
        {
            TransformBy(new Rotation(angle, axis, _origin));
        }

        /// <summary>Signed distance of p from the plane, along the normal.</summary>
        public double DistanceTo(Point3D p)
        {
            return Vector3D.Dot(new Vector3D(_origin, p), _axisZ);
        }

        /// <summary>A copy of this plane moved by amount along its normal.</summary>
        public Plane Offset(double amount)
        {
            Plane p = new Plane(this);
            p._origin = new Point3D(_origin.X + amount * _axisZ.X, _origin.Y + amount * _axisZ.Y, _origin.Z + amount * _axisZ.Z);
            return p;
        }

        /// <summary>False when the frame is degenerate (for example a plane through three aligned points).</summary>
        public bool IsValid()
        {
            double l = _axisZ.Length;
            return !double.IsNaN(l) && Math.Abs(l - 1) < 1e-6 && !double.IsNaN(_origin.X + _origin.Y + _origin.Z);
        }

        /// <summary>
        /// The line where two planes cross, as a unit segment starting at the point of the line
        /// nearest the origin of p1. Parallel or coincident planes give a null segment.
        /// </summary>
        public static planeIntersectionType Intersection(Plane p1, Plane p2, out Segment3D intersection)
        {
            intersection = null;
            Vector3D dir = Vector3D.Cross(p1.AxisZ, p2.AxisZ);
            double s = dir.Length;
            if (s < 1e-10)
                return Math.Abs(p1.DistanceTo(p2.Origin)) < 1e-10 ? planeIntersectionType.Coincident : planeIntersectionType.Parallel;
            dir.Normalize();
            // Point on both planes: p1.Origin moved inside p1 toward p2.
            Vector3D inP1 = Vector3D.Cross(dir, p1.AxisZ);
            double den = Vector3D.Dot(inP1, p2.AxisZ);
            double t = -p2.DistanceTo(p1.Origin) / den;
            Point3D q = p1.Origin + inP1 * t;
            // Bring it to the point of the line nearest p1.Origin.
            double u = Vector3D.Dot(new Vector3D(q, p1.Origin), dir);
            q = q + dir * u;
            intersection = new Segment3D(q, q + dir);
            return planeIntersectionType.Intersection;
        }

        public void Flip()
        {
            _axisY = -_axisY;
            _axisZ = -_axisZ;
        }

        public void TransformBy(Transformation t)
        {
            Point3D o = t * _origin;
            Vector3D x = t * _axisX;
            Vector3D y = t * _axisY;
            SetFrame(o, x, y);
        }

        public virtual object Clone() { return new Plane(this); }
    }
}
