// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>A polyline through Vertices; the parameter is the distance along it (Domain = [0, Length]).</summary>
    [Serializable]
    public class LinearPath : Entity, ICurve
    {
        public LinearPath(IList<Point3D> vertices)
        {
            Vertices = vertices.Select(p => new Point3D(p.X, p.Y, p.Z)).ToArray();
        }

        public LinearPath(LinearPath another) : base(another)
        {
            Vertices = another.Vertices.Select(p => new Point3D(p.X, p.Y, p.Z)).ToArray();
        }

        private double[] Stations()
        {
            double[] s = new double[Vertices.Length];
            for (int i = 1; i < Vertices.Length; i++) s[i] = s[i - 1] + Vertices[i - 1].DistanceTo(Vertices[i]);
            return s;
        }

        private int Segment(double t, double[] s)
        {
            int i = 0;
            while (i < Vertices.Length - 2 && t > s[i + 1]) i++;
            return i;
        }

        public Interval Domain => new Interval(0, Length());
        public Point3D StartPoint => Vertices[0];
        public Point3D EndPoint => Vertices[Vertices.Length - 1];
        public bool IsClosed => Vertices.Length > 2 && CurveTools.SamePoint(StartPoint, EndPoint);
        public Vector3D StartTangent => TangentAt(0);
        public Vector3D EndTangent => TangentAt(Length());

        public bool IsLinear(double tolerance, out Segment3D segment) { return CurveTools.IsLinear(this, tolerance, out segment); }

        public bool IsPlanar(double tolerance, out Plane plane) { return CurveTools.IsPlanar(this, tolerance, out plane); }

        public bool IsPoint => Length() <= CurveTools.PointTolerance;

        public double Length()
        {
            double l = 0;
            for (int i = 1; i < Vertices.Length; i++) l += Vertices[i - 1].DistanceTo(Vertices[i]);
            return l;
        }

        public Point3D PointAt(double t)
        {
            double[] s = Stations();
            int i = Segment(t, s);
            double len = s[i + 1] - s[i];
            double u = len == 0 ? 0 : (t - s[i]) / len;
            Point3D a = Vertices[i], b = Vertices[i + 1];
            return new Point3D(a.X + u * (b.X - a.X), a.Y + u * (b.Y - a.Y), a.Z + u * (b.Z - a.Z));
        }

        public Vector3D TangentAt(double t)
        {
            int i = Segment(t, Stations());
            Vector3D v = new Vector3D(Vertices[i], Vertices[i + 1]);
            v.Normalize();
            return v;
        }

        /// <summary>Straight pieces have no curvature: the zero vector.</summary>
        public Vector3D NormalAt(double t) { return new Vector3D(); }

        public void Reverse()
        {
            Vertices = Vertices.Reverse().ToArray();
            RegenMode = regenType.RegenAndCompile;
        }

        public bool Project(Point3D point, out double t)
        {
            return CurveTools.Project(this, point, out t);
        }

        public bool ClosestPointTo(Point3D point, out double t)
        {
            double[] s = Stations();
            t = 0;
            double best = double.MaxValue;
            for (int i = 0; i < Vertices.Length - 1; i++)
            {
                Segment3D seg = new Segment3D(Vertices[i], Vertices[i + 1]);
                double u = Math.Max(0, Math.Min(1, seg.ParameterOf(point)));
                double d = seg.PointAt(u).DistanceTo(point);
                if (d < best) { best = d; t = s[i] + u * (s[i + 1] - s[i]); }
            }
            return true;
        }

        public bool GetParamFromLength(double length, ref double t) { t = length; return length >= 0 && length <= Length() + CurveTools.PointTolerance; }

        public bool GetLengthFromParam(double t, ref double length) { length = t; return t >= 0 && t <= Length() + CurveTools.PointTolerance; }

        public virtual bool SubCurve(double startParam, double endParam, out ICurve sub)
        {
            sub = null;
            if (endParam - startParam <= CurveTools.ParamTolerance) return false;
            double[] s = Stations();
            List<Point3D> pts = new List<Point3D> { PointAt(startParam) };
            for (int i = 0; i < Vertices.Length; i++)
                if (s[i] > startParam + CurveTools.ParamTolerance && s[i] < endParam - CurveTools.ParamTolerance) pts.Add((Point3D)Vertices[i].Clone());
            pts.Add(PointAt(endParam));
            LinearPath lp = new LinearPath(pts);
            lp.CopyAttributesFrom(this);
            sub = lp;
            return true;
        }

        public virtual bool SubCurve(Point3D startPt, Point3D endPt, out ICurve sub)
        {
            ClosestPointTo(startPt, out double a);
            ClosestPointTo(endPt, out double b);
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

        public ICurve[] Offset(double amount, Vector3D planeNormal, double tolerance, bool trim)
        {
            CompositeCurve cc = new CompositeCurve(GetIndividualCurves(), false);
            return cc.Offset(amount, planeNormal, tolerance, trim);
        }

        public Point3D[] IntersectWith(ICurve other)
        {
            return new CompositeCurve(GetIndividualCurves(), false).IntersectWith(other);
        }

        /// <summary>One Line per segment (zero-length segments left out).</summary>
        public ICurve[] GetIndividualCurves()
        {
            List<ICurve> lines = new List<ICurve>();
            for (int i = 0; i < Vertices.Length - 1; i++)
            {
                if (Vertices[i].DistanceTo(Vertices[i + 1]) == 0) continue;
                Line l = new Line(Vertices[i], Vertices[i + 1]);
                l.CopyAttributesFrom(this);
                lines.Add(l);
            }
            return lines.ToArray();
        }

        public Curve GetNurbsForm() { return new Curve(1, Vertices); }

        public Line[] ConvertToLines() { return GetIndividualCurves().Cast<Line>().ToArray(); }

        public bool TrimBy(Point3D point, bool startOrEnd)
        {
            ClosestPointTo(point, out double t);
            bool ok = startOrEnd ? SubCurve(t, Length(), out ICurve sub) : SubCurve(0, t, out sub);
            if (!ok) return false;
            Vertices = ((LinearPath)sub).Vertices;
            RegenMode = regenType.RegenAndCompile;
            return true;
        }

        public override object Clone() { return new LinearPath(this); }
    }
}
