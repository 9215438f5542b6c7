// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Collections.Generic;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>A straight segment; its parameter is the distance from StartPoint (Domain = [0, Length]).</summary>
    [Serializable]
    public class Line : Entity, ICurve
    {
        public Point3D StartPoint { get; set; }
        public Point3D EndPoint { get; set; }

        /// <summary>For deserializers that build the object first (006 CAMSerializer).</summary>
        private Line() { }

        public Line(Point3D start, Point3D end)
        {
            StartPoint = new Point3D(start.X, start.Y, start.Z);
            EndPoint = new Point3D(end.X, end.Y, end.Z);
        }

        public Line(double x1, double y1, double x2, double y2) : this(new Point3D(x1, y1), new Point3D(x2, y2)) { }

        public Line(double x1, double y1, double z1, double x2, double y2, double z2)
            : this(new Point3D(x1, y1, z1), new Point3D(x2, y2, z2)) { }

        public Line(Segment3D segment) : this(segment.P0, segment.P1) { }

        public Line(Line another) : base(another)
        {
            StartPoint = (Point3D)another.StartPoint.Clone();
            EndPoint = (Point3D)another.EndPoint.Clone();
        }

        public Interval Domain => new Interval(0, Length());
        public bool IsClosed => false;

        /// <summary>Unit vector from StartPoint to EndPoint (zero for a zero-length line).</summary>
        public Vector3D Direction
        {
            get { Vector3D v = new Vector3D(StartPoint, EndPoint); v.Normalize(); return v; }
        }

        public Point3D MidPoint => Point3D.MidPoint(StartPoint, EndPoint);
        public Vector3D StartTangent => Direction;
        public Vector3D EndTangent => Direction;

        public bool IsLinear(double tolerance, out Segment3D segment) { return CurveTools.IsLinear(this, tolerance, out segment); }

        public bool IsPlanar(double tolerance, out Plane plane) { return CurveTools.IsPlanar(this, tolerance, out plane); }

        public bool IsPoint => Length() <= CurveTools.PointTolerance;

        public double Length() { return StartPoint.DistanceTo(EndPoint); }

        public Point3D PointAt(double t)
        {
            Vector3D d = Direction;
            return new Point3D(StartPoint.X + t * d.X, StartPoint.Y + t * d.Y, StartPoint.Z + t * d.Z);
        }

        public Vector3D TangentAt(double t) { return Direction; }

        /// <summary>Same as Direction.</summary>
        public Vector3D Tangent => Direction;

        /// <summary>A straight line has no curvature: the zero vector.</summary>
        public Vector3D NormalAt(double t) { return new Vector3D(); }

        public void Reverse()
        {
            Point3D s = StartPoint;
            StartPoint = EndPoint;
            EndPoint = s;
            RegenMode = regenType.RegenAndCompile;
        }

        /// <summary>Parameter of the closest point of the segment; false when the orthogonal projection falls beyond its ends.</summary>
        public bool Project(Point3D point, out double t)
        {
            return CurveTools.Project(this, point, out t);
        }

        public bool ClosestPointTo(Point3D point, out double t)
        {
            t = Math.Max(0, Math.Min(Length(), Vector3D.Dot(new Vector3D(StartPoint, point), Direction)));
            return true;
        }

        public bool GetParamFromLength(double length, ref double t)
        {
            t = length;
            return length >= -CurveTools.PointTolerance && length <= Length() + CurveTools.PointTolerance;
        }

        public bool GetLengthFromParam(double t, ref double length)
        {
            length = t;
            return t >= -CurveTools.PointTolerance && t <= Length() + CurveTools.PointTolerance;
        }

        public virtual bool SubCurve(double startParam, double endParam, out ICurve sub)
        {
            sub = null;
            if (Math.Abs(endParam - startParam) <= CurveTools.ParamTolerance) return false;
            Line l = (Line)Clone();
            l.StartPoint = PointAt(startParam);
            l.EndPoint = PointAt(endParam);
            sub = l;
            return true;
        }

        public virtual bool SubCurve(Point3D startPt, Point3D endPt, out ICurve sub)
        {
            Project(startPt, out double t0);
            Project(endPt, out double t1);
            return SubCurve(t0, t1, out sub);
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

        /// <summary>Parallel copy at amount to the right of the direction seen from planeNormal.</summary>
        public ICurve[] Offset(double amount, Vector3D planeNormal, double tolerance, bool trim)
        {
            Vector3D side = Vector3D.Cross(Direction, planeNormal);
            side.Normalize();
            Line l = (Line)Clone();
            l.StartPoint = StartPoint + side * amount;
            l.EndPoint = EndPoint + side * amount;
            return new ICurve[] { l };
        }

        public Point3D[] IntersectWith(ICurve other)
        {
            Line ol = other as Line;
            if (ol != null)
            {
                if (Segment3D.Intersection(new Segment3D(StartPoint, EndPoint), new Segment3D(ol.StartPoint, ol.EndPoint), out Point3D x, CurveTools.PointTolerance))
                    return new[] { x };
                return new Point3D[0];
            }
            return CurveTools.Intersect(this, other);
        }

        /// <summary>Whether two lines lie on the same infinite line.</summary>
        public static bool AreCollinear(Line a, Line b, double tolerance = 1e-6)
        {
            Segment3D s = new Segment3D(a.StartPoint, a.EndPoint);
            return s.ProjectOnLine(b.StartPoint).DistanceTo(b.StartPoint) <= tolerance
                && s.ProjectOnLine(b.EndPoint).DistanceTo(b.EndPoint) <= tolerance;
        }

        public ICurve[] GetIndividualCurves() { return new ICurve[] { this }; }

        public Curve GetNurbsForm() { return new Curve(1, new[] { StartPoint, EndPoint }); }

        /// <summary>Moves the start (startOrEnd true) or the end to the projection of point on the line.</summary>
        public bool TrimBy(Point3D point, bool startOrEnd)
        {
            Project(point, out double t);
            Point3D p = PointAt(t);
            if (startOrEnd) StartPoint = p; else EndPoint = p;
            RegenMode = regenType.RegenAndCompile;
            return true;
        }

        internal override Point3D[] Tessellate(double chordalErr)
        {
            return new[] { (Point3D)StartPoint.Clone(), (Point3D)EndPoint.Clone() };
        }

        public override void TransformBy(Transformation transform)
        {
            StartPoint = transform * StartPoint;
            EndPoint = transform * EndPoint;
            base.TransformBy(transform);
        }

        public override object Clone() { return new Line(this); }
    
        /// <summary>Surface swept by the line turning about the axis: a plain holder (see Surface).</summary>
        public Surface[] RevolveAsSurface(double startAngle, double angle, Point3D axisStart, Point3D axisEnd)
        {
            Vector3D axis = new Vector3D(axisStart, axisEnd);
            return new Surface[] { new RevolvedSurface { Plane = new Plane(axisStart, axis), Axis = axis, Center = axisStart, Generatrix = (ICurve)Clone() } };
        }
}
}
