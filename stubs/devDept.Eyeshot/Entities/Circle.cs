// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Collections.Generic;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>
    /// A circle in its Plane (centre at Plane.Origin); the parameter is the angle in radians from
    /// Plane.AxisX toward Plane.AxisY, Domain = [0, 2pi]. Arc derives from it with a narrower Domain.
    /// </summary>
    [Serializable]
    public class Circle : Entity, ICurve
    {
        private Plane _plane = Plane.XY;
        protected double t0;
        protected double t1 = 2 * Math.PI;

        public double Radius { get; set; }

        public Plane Plane
        {
            get { return _plane; }
            set { _plane = value; RegenMode = regenType.RegenAndCompile; }
        }

        public Point3D Center
        {
            get { return _plane.Origin; }
            set { _plane = new Plane(value, _plane.AxisX, _plane.AxisY); }
        }

        public Circle(Plane plane, Point3D center, double radius)
        {
            _plane = new Plane(center, plane.AxisX, plane.AxisY);
            Radius = radius;
        }

        /// <summary>center given in the coordinates of plane.</summary>
        public Circle(Plane plane, Point2D center, double radius) : this(plane, plane.PointAt(center), radius) { }

        public Circle(Point3D center, double radius) : this(Plane.XY, center, radius) { }

        public Circle(double x, double y, double z, double radius) : this(Plane.XY, new Point3D(x, y, z), radius) { }

        /// <summary>The circle through three points (not aligned).</summary>
        public Circle(Point3D p1, Point3D p2, Point3D p3)
        {
            SetThroughPoints(p1, p2, p3);
        }

        public Circle(Circle another) : base(another)
        {
            _plane = (Plane)another._plane.Clone();
            Radius = another.Radius;
            t0 = another.t0;
            t1 = another.t1;
        }

        protected Circle() { }

        /// <summary>Sets plane, centre and radius from three points; the plane normal follows p1, p2, p3 counter-clockwise.</summary>
        protected void SetThroughPoints(Point3D p1, Point3D p2, Point3D p3)
        {
            Vector3D a = new Vector3D(p1, p2), b = new Vector3D(p1, p3);
            Vector3D n = Vector3D.Cross(a, b);
            double n2 = Vector3D.Dot(n, n);
            if (n2 < 1e-24)
                throw new ArgumentException("The three points are aligned.");
            // Circumcentre: p1 + ((|a|^2 b - |b|^2 a) x n) / (2 |n|^2)
            Point3D c = p1 + Vector3D.Cross(b * Vector3D.Dot(a, a) - a * Vector3D.Dot(b, b), n) / (2 * n2);
            Radius = c.DistanceTo(p1);
            Vector3D x = new Vector3D(c, p1);
            x.Normalize();
            n.Normalize();
            _plane = new Plane(c, x, Vector3D.Cross(n, x));
        }

        public Interval Domain
        {
            get { return new Interval(t0, t1); }
            set { t0 = value.t0; t1 = value.t1; RegenMode = regenType.RegenAndCompile; }
        }

        public virtual bool IsClosed => true;

        public Point3D StartPoint => PointAt(t0);
        public Point3D EndPoint => PointAt(t1);
        public Vector3D StartTangent => TangentAt(t0);
        public Vector3D EndTangent => TangentAt(t1);

        public double Diameter => 2 * Radius;

        public Point3D PointAt(double t)
        {
            double c = Math.Cos(t) * Radius, s = Math.Sin(t) * Radius;
            Point3D o = _plane.Origin;
            Vector3D x = _plane.AxisX, y = _plane.AxisY;
            return new Point3D(o.X + c * x.X + s * y.X, o.Y + c * x.Y + s * y.Y, o.Z + c * x.Z + s * y.Z);
        }

        public Vector3D TangentAt(double t)
        {
            double c = Math.Cos(t), s = Math.Sin(t);
            Vector3D x = _plane.AxisX, y = _plane.AxisY;
            return new Vector3D(-s * x.X + c * y.X, -s * x.Y + c * y.Y, -s * x.Z + c * y.Z);
        }

        /// <summary>Unit vector from the point at t toward the centre.</summary>
        public Vector3D NormalAt(double t)
        {
            Vector3D v = new Vector3D(PointAt(t), _plane.Origin);
            v.Normalize();
            return v;
        }

        public bool IsLinear(double tolerance, out Segment3D segment) { return CurveTools.IsLinear(this, tolerance, out segment); }

        public bool IsPlanar(double tolerance, out Plane plane) { return CurveTools.IsPlanar(this, tolerance, out plane); }

        public bool IsPoint => Length() <= CurveTools.PointTolerance;

        public double Length() { return Radius * (t1 - t0); }

        /// <summary>Angle of the closest point within Domain; false when point lies beyond an end of the arc.</summary>
        public bool Project(Point3D point, out double t)
        {
            return CurveTools.Project(this, point, out t);
        }

        protected double NormalizeAngle(double a)
        {
            const double twoPi = 2 * Math.PI;
            while (a < t0 - 1e-12) a += twoPi;
            while (a >= t0 + twoPi - 1e-12) a -= twoPi;
            return a;
        }

        /// <summary>Angle of point seen from the centre, brought into [t0, t0 + 2pi); outside Domain, the nearer end.</summary>
        public bool ClosestPointTo(Point3D point, out double t)
        {
            Vector3D d = new Vector3D(_plane.Origin, point);
            t = NormalizeAngle(Math.Atan2(Vector3D.Dot(d, _plane.AxisY), Vector3D.Dot(d, _plane.AxisX)));
            if (t > t1 + CurveTools.ParamTolerance)
            {
                // Outside the arc: the nearer end.
                t = PointAt(t0).DistanceTo(point) <= PointAt(t1).DistanceTo(point) ? t0 : t1;
            }
            return true;
        }

        public bool GetParamFromLength(double length, ref double t)
        {
            t = t0 + length / Radius;
            return length >= -CurveTools.PointTolerance && length <= Length() + CurveTools.PointTolerance;
        }

        public bool GetLengthFromParam(double t, ref double length)
        {
            length = (t - t0) * Radius;
            return t >= t0 - CurveTools.ParamTolerance && t <= t1 + CurveTools.ParamTolerance;
        }

        /// <summary>Runs the curve the other way: the plane is turned over (Y and Z negated), the angles become -t1..-t0.</summary>
        public virtual void Reverse()
        {
            _plane = new Plane(_plane.Origin, _plane.AxisX, -_plane.AxisY);
            double n0 = -t1, n1 = -t0;
            t0 = n0; t1 = n1;
            if (t0 < 0)
            {
                double k = Math.Ceiling(-t0 / (2 * Math.PI)) * 2 * Math.PI;
                t0 += k; t1 += k;
            }
            RegenMode = regenType.RegenAndCompile;
        }

        public virtual bool SubCurve(double startParam, double endParam, out ICurve sub)
        {
            sub = null;
            if (endParam - startParam <= CurveTools.ParamTolerance) return false;
            Arc a = new Arc(_plane, _plane.Origin, Radius, startParam, endParam);
            a.CopyAttributesFrom(this);
            sub = a;
            return true;
        }

        public virtual bool SubCurve(Point3D startPt, Point3D endPt, out ICurve sub)
        {
            Project(startPt, out double a);
            Project(endPt, out double b);
            if (b <= a) b += 2 * Math.PI;
            return SubCurve(a, b, out sub);
        }

        public virtual bool SplitAt(double t, out ICurve lower, out ICurve upper)
        {
            return CurveTools.SplitAt(this, t, out lower, out upper);
        }

        public virtual bool SplitBy(Point3D pt, out ICurve lower, out ICurve upper)
        {
            ClosestPointTo(pt, out double t);
            return SplitAt(t, out lower, out upper);
        }

        public virtual bool SplitBy(IList<Point3D> points, out ICurve[] segments)
        {
            return CurveTools.SplitByPoints(this, points, out segments);
        }

        /// <summary>Concentric copy: the radius grows by amount when the curve turns counter-clockwise about planeNormal.</summary>
        public ICurve[] Offset(double amount, Vector3D planeNormal, double tolerance, bool trim)
        {
            double sign = Vector3D.Dot(_plane.AxisZ, planeNormal) >= 0 ? 1 : -1;
            double r = Radius + sign * amount;
            if (r <= 0) return new ICurve[0];
            Circle c = (Circle)Clone();
            c.Radius = r;
            return new ICurve[] { c };
        }

        public Point3D[] IntersectWith(ICurve other) { return CurveTools.Intersect(this, other); }

        public ICurve[] GetIndividualCurves() { return new ICurve[] { this }; }

        /// <summary>Rational quadratic form: one piece per quarter turn (at most).</summary>
        public Curve GetNurbsForm()
        {
            double sweep = t1 - t0;
            int n = Math.Max(1, (int)Math.Ceiling(sweep / (Math.PI / 2) - 1e-9));
            double dt = sweep / n;
            double w = Math.Cos(dt / 2);
            Point4D[] cps = new Point4D[2 * n + 1];
            double[] knots = new double[2 * n + 4];
            for (int i = 0; i < n; i++)
            {
                double a = t0 + i * dt;
                Point3D p0 = PointAt(a), p2 = PointAt(a + dt);
                Point3D mid = PointAt(a + dt / 2);
                Point3D pm = _plane.Origin + (mid - _plane.Origin) / w;
                cps[2 * i] = new Point4D(p0, 1);
                cps[2 * i + 1] = new Point4D(pm, w);
                cps[2 * i + 2] = new Point4D(p2, 1);
            }
            knots[0] = knots[1] = knots[2] = t0;
            for (int i = 1; i < n; i++) { knots[2 * i + 1] = knots[2 * i + 2] = t0 + i * dt; }
            knots[2 * n + 1] = knots[2 * n + 2] = knots[2 * n + 3] = t1;
            return new Curve(2, knots, cps);
        }

        public virtual bool TrimBy(Point3D point, bool startOrEnd) { return false; }

        internal override Point3D[] Tessellate(double chordalErr)
        {
            double sweep = t1 - t0;
            double step = chordalErr >= Radius ? Math.PI / 2 : 2 * Math.Acos(1 - chordalErr / Radius);
            int n = Math.Max(2, (int)Math.Ceiling(sweep / Math.Max(step, 1e-4)));
            Point3D[] pts = new Point3D[n + 1];
            for (int i = 0; i <= n; i++) pts[i] = PointAt(t0 + sweep * i / n);
            return pts;
        }

        /// <summary>The exact box: the tessellation box widened by the extreme points of the circle inside Domain.</summary>
        internal override void UpdateBoundingBox(double chordalErr)
        {
            List<Point3D> pts = new List<Point3D>(Tessellate(Radius / 1000.0 + 1e-9));
            for (int axis = 0; axis < 3; axis++)
            {
                // Extremes of coordinate 'axis': d/dt (R cos t X[a] + R sin t Y[a]) = 0.
                double xa = _plane.AxisX[axis], ya = _plane.AxisY[axis];
                double a = Math.Atan2(ya, xa);
                foreach (double cand in new[] { a, a + Math.PI })
                {
                    double t = NormalizeAngle(cand);
                    if (t <= t1) pts.Add(PointAt(t));
                }
            }
            Utility.ComputeBoundingBox(pts, out Point3D min, out Point3D max);
            BoxMin = min; BoxMax = max;
        }

        public override void TransformBy(Transformation transform)
        {
            Point3D c = transform * _plane.Origin;
            Vector3D x = transform * _plane.AxisX;
            Vector3D y = transform * _plane.AxisY;
            double scale = x.Length;
            Radius *= scale;
            _plane = new Plane(c, x, y);
            // A mirror flips the normal: the plane is rebuilt right-handed from X and Y, so angles stay as they are.
            base.TransformBy(transform);
        }

        public override object Clone() { return new Circle(this); }
    }
}
