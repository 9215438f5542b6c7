// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Collections.Generic;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>
    /// An ellipse in its Plane (centre at Plane.Origin), semi-axes RadiusX along Plane.AxisX and
    /// RadiusY along Plane.AxisY. The parameter t gives Center + RadiusX cos t X + RadiusY sin t Y;
    /// Domain = [0, 2pi]. EllipticalArc derives from it with a narrower Domain.
    /// </summary>
    [Serializable]
    public class Ellipse : Entity, ICurve
    {
        protected double t0;
        protected double t1 = 2 * Math.PI;

        public Plane Plane { get; set; }
        public double RadiusX { get; set; }
        public double RadiusY { get; set; }

        public Point3D Center
        {
            get { return Plane.Origin; }
            set { Plane = new Plane(value, Plane.AxisX, Plane.AxisY); }
        }

        public Ellipse(Plane plane, Point3D center, double radiusX, double radiusY)
        {
            Plane = new Plane(center, plane.AxisX, plane.AxisY);
            RadiusX = radiusX;
            RadiusY = radiusY;
        }

        public Ellipse(double x, double y, double z, double radiusX, double radiusY)
            : this(Plane.XY, new Point3D(x, y, z), radiusX, radiusY) { }

        public Ellipse(Ellipse another) : base(another)
        {
            Plane = (Plane)another.Plane.Clone();
            RadiusX = another.RadiusX;
            RadiusY = another.RadiusY;
            t0 = another.t0;
            t1 = another.t1;
        }

        /// <summary>The parameter of the direction of point seen from the centre, in [t0, t0 + 2pi).</summary>
        protected double ParameterOf(Point3D point)
        {
            Vector3D d = new Vector3D(Plane.Origin, point);
            double a = Math.Atan2(Vector3D.Dot(d, Plane.AxisY) / RadiusY, Vector3D.Dot(d, Plane.AxisX) / RadiusX);
            while (a < t0 - 1e-12) a += 2 * Math.PI;
            while (a >= t0 + 2 * Math.PI - 1e-12) a -= 2 * Math.PI;
            return a;
        }

        public Interval Domain => new Interval(t0, t1);
        public virtual bool IsClosed => Math.Abs(t1 - t0 - 2 * Math.PI) < 1e-10;
        public bool IsLinear(double tolerance, out Segment3D segment) { return CurveTools.IsLinear(this, tolerance, out segment); }

        public bool IsPlanar(double tolerance, out Plane plane) { return CurveTools.IsPlanar(this, tolerance, out plane); }

        public bool IsPoint => Length() <= CurveTools.PointTolerance;
        public Point3D StartPoint => PointAt(t0);
        public Point3D EndPoint => PointAt(t1);
        public Vector3D StartTangent => TangentAt(t0);
        public Vector3D EndTangent => TangentAt(t1);

        public Point3D PointAt(double t)
        {
            return Plane.PointAt(RadiusX * Math.Cos(t), RadiusY * Math.Sin(t));
        }

        public Vector3D TangentAt(double t)
        {
            Vector3D v = Plane.AxisX * (-RadiusX * Math.Sin(t)) + Plane.AxisY * (RadiusY * Math.Cos(t));
            v.Normalize();
            return v;
        }

        /// <summary>Unit principal normal (toward the inside of the ellipse).</summary>
        public Vector3D NormalAt(double t)
        {
            Vector3D tan = TangentAt(t);
            Vector3D n = Vector3D.Cross(Plane.AxisZ, tan);
            n.Normalize();
            return n;
        }

        public double Length() { return CurveTools.LengthBetween(this, t0, t1); }

        public void Reverse()
        {
            Plane = new Plane(Plane.Origin, Plane.AxisX, -Plane.AxisY);
            double n0 = -t1, n1 = -t0;
            if (n0 < 0) { double k = Math.Ceiling(-n0 / (2 * Math.PI)) * 2 * Math.PI; n0 += k; n1 += k; }
            t0 = n0; t1 = n1;
            RegenMode = regenType.RegenAndCompile;
        }

        public bool Project(Point3D point, out double t)
        {
            return CurveTools.Project(this, point, out t);
        }

        public bool ClosestPointTo(Point3D point, out double t)
        {
            t = CurveTools.ClosestParam(this, point, t0, t1);
            return true;
        }

        public bool GetParamFromLength(double length, ref double t)
        {
            bool ok = CurveTools.ParamFromLength(this, length, out double r);
            t = r;
            return ok;
        }

        public bool GetLengthFromParam(double t, ref double length)
        {
            length = CurveTools.LengthBetween(this, t0, t);
            return t >= t0 - CurveTools.ParamTolerance && t <= t1 + CurveTools.ParamTolerance;
        }

        public virtual bool SubCurve(double startParam, double endParam, out ICurve sub)
        {
            sub = null;
            if (endParam - startParam <= CurveTools.ParamTolerance) return false;
            EllipticalArc a = new EllipticalArc(Plane, Plane.Origin, RadiusX, RadiusY, startParam, endParam);
            a.CopyAttributesFrom(this);
            sub = a;
            return true;
        }

        public virtual bool SubCurve(Point3D startPt, Point3D endPt, out ICurve sub)
        {
            double a = ParameterOf(startPt), b = ParameterOf(endPt);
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

        /// <summary>The offset of an ellipse is no ellipse: a polyline curve through offset samples.</summary>
        public ICurve[] Offset(double amount, Vector3D planeNormal, double tolerance, bool trim)
        {
            return GetNurbsForm().Offset(amount, planeNormal, tolerance, trim);
        }

        public Point3D[] IntersectWith(ICurve other) { return CurveTools.Intersect(this, other); }

        public ICurve[] GetIndividualCurves() { return new ICurve[] { this }; }

        /// <summary>The unit-circle NURBS form scaled to the two radii.</summary>
        public Curve GetNurbsForm()
        {
            Circle unit = new Arc(Plane.XY, Point3D.Origin, 1, t0, t1);
            Curve c = unit.GetNurbsForm();
            c.TransformBy(new Scaling(RadiusX, RadiusY, 1));
            c.TransformBy(new Transformation(Plane.Origin, Plane.AxisX, Plane.AxisY, Plane.AxisZ));
            return c;
        }

        /// <summary>
        /// This stub never trims: it leaves the ellipse unchanged and always returns false, whereas
        /// Eyeshot's TrimBy on a curve trims it at the given point.
        /// </summary>
        public virtual bool TrimBy(Point3D point, bool startOrEnd) { return false; }

        internal override Point3D[] Tessellate(double chordalErr) { return CurveTools.Tessellate(this, chordalErr); }

        public override void TransformBy(Transformation transform)
        {
            Point3D c = transform * Plane.Origin;
            Vector3D x = transform * Plane.AxisX, y = transform * Plane.AxisY;
            RadiusX *= x.Length;
            RadiusY *= y.Length;
            Plane = new Plane(c, x, y);
            base.TransformBy(transform);
        }

        public override object Clone() { return new Ellipse(this); }
    }
}
