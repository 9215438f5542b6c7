// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>A NURBS curve: Degree, weighted ControlPoints and a clamped KnotVector, evaluated by de Boor.</summary>
    [Serializable]
    public class Curve : Entity, ICurve
    {
        public int Degree { get; set; }
        public Point4D[] ControlPoints { get; set; }
        public double[] KnotVector { get; set; }

        /// <summary>Non-rational curve on the given control points, clamped uniform knots over [0, 1].</summary>
        public Curve(int degree, IList<Point3D> controlPoints)
        {
            int n = controlPoints.Count;
            Degree = Math.Min(degree, n - 1);
            ControlPoints = controlPoints.Select(p => new Point4D(p, 1)).ToArray();
            KnotVector = UniformKnots(Degree, n);
        }

        public Curve(int degree, double[] knotVector, Point4D[] controlPoints)
        {
            Degree = degree;
            KnotVector = (double[])knotVector.Clone();
            ControlPoints = controlPoints.Select(p => new Point4D(p)).ToArray();
        }

        public Curve(Curve another) : base(another)
        {
            Degree = another.Degree;
            KnotVector = (double[])another.KnotVector.Clone();
            ControlPoints = another.ControlPoints.Select(p => new Point4D(p)).ToArray();
        }

        private static double[] UniformKnots(int degree, int count)
        {
            double[] k = new double[count + degree + 1];
            int inner = count - degree - 1;
            for (int i = 0; i < k.Length; i++)
            {
                if (i <= degree) k[i] = 0;
                else if (i >= count) k[i] = 1;
                else k[i] = (double)(i - degree) / (inner + 1);
            }
            return k;
        }

        public Interval Domain => new Interval(KnotVector[Degree], KnotVector[KnotVector.Length - Degree - 1]);

        public Point3D StartPoint => PointAt(Domain.t0);
        public Point3D EndPoint => PointAt(Domain.t1);
        public bool IsClosed => CurveTools.SamePoint(StartPoint, EndPoint);
        public Vector3D StartTangent => TangentAt(Domain.t0);
        public Vector3D EndTangent => TangentAt(Domain.t1);

        private int FindSpan(double t)
        {
            int n = ControlPoints.Length - 1;
            if (t >= KnotVector[n + 1]) return n;
            if (t <= KnotVector[Degree]) return Degree;
            int lo = Degree, hi = n + 1;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (t < KnotVector[mid]) hi = mid; else lo = mid;
            }
            return lo;
        }

        /// <summary>de Boor's algorithm on the homogeneous control points.</summary>
        public Point3D PointAt(double t)
        {
            Interval d = Domain;
            t = Math.Max(d.t0, Math.Min(d.t1, t));
            int p = Degree, k = FindSpan(t);
            double[,] h = new double[p + 1, 4];
            for (int j = 0; j <= p; j++)
            {
                Point4D cp = ControlPoints[k - p + j];
                h[j, 0] = cp.X * cp.W; h[j, 1] = cp.Y * cp.W; h[j, 2] = cp.Z * cp.W; h[j, 3] = cp.W;
            }
            for (int r = 1; r <= p; r++)
                for (int j = p; j >= r; j--)
                {
                    int i = k - p + j;
                    double den = KnotVector[i + p - r + 1] - KnotVector[i];
                    double a = den == 0 ? 0 : (t - KnotVector[i]) / den;
                    for (int c = 0; c < 4; c++) h[j, c] = (1 - a) * h[j - 1, c] + a * h[j, c];
                }
            double w = h[p, 3];
            return new Point3D(h[p, 0] / w, h[p, 1] / w, h[p, 2] / w);
        }

        /// <summary>Unit tangent, by central difference inside the domain.</summary>
        public Vector3D TangentAt(double t)
        {
            Interval d = Domain;
            double e = (d.t1 - d.t0) * 1e-6;
            double a = Math.Max(d.t0, t - e), b = Math.Min(d.t1, t + e);
            Vector3D v = new Vector3D(PointAt(a), PointAt(b));
            v.Normalize();
            return v;
        }

        /// <summary>Unit principal normal (toward the centre of curvature), by differences; zero where straight.</summary>
        public Vector3D NormalAt(double t)
        {
            Interval d = Domain;
            double e = (d.t1 - d.t0) * 1e-4;
            double a = Math.Max(d.t0, t - e), b = Math.Min(d.t1, t + e);
            Vector3D dt = TangentAt(b) - TangentAt(a);
            if (dt.Length < 1e-9) return new Vector3D();
            dt.Normalize();
            return dt;
        }

        public bool IsLinear(double tolerance, out Segment3D segment) { return CurveTools.IsLinear(this, tolerance, out segment); }

        public bool IsPlanar(double tolerance, out Plane plane) { return CurveTools.IsPlanar(this, tolerance, out plane); }

        public bool IsPoint => Length() <= CurveTools.PointTolerance;

        public double Length() { return CurveTools.LengthBetween(this, Domain.t0, Domain.t1); }

        public void Reverse()
        {
            double a = KnotVector[0], b = KnotVector[KnotVector.Length - 1];
            KnotVector = KnotVector.Reverse().Select(k => a + b - k).ToArray();
            ControlPoints = ControlPoints.Reverse().ToArray();
            RegenMode = regenType.RegenAndCompile;
        }

        public bool Project(Point3D point, out double t) { return CurveTools.Project(this, point, out t); }

        public bool ClosestPointTo(Point3D point, out double t)
        {
            t = CurveTools.ClosestParam(this, point, Domain.t0, Domain.t1);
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
            length = CurveTools.LengthBetween(this, Domain.t0, t);
            return Domain.Includes(t);
        }

        /// <summary>Inserts knot t (Boehm) until its multiplicity reaches the degree; returns the index of the control point at t.</summary>
        private int InsertKnotFull(double t)
        {
            int p = Degree;
            for (; ; )
            {
                int mult = KnotVector.Count(k => Math.Abs(k - t) < 1e-14);
                if (mult >= p) break;
                int k = FindSpan(t);
                List<Point4D> np = new List<Point4D>();
                for (int i = 0; i <= ControlPoints.Length; i++)
                {
                    if (i <= k - p) np.Add(new Point4D(ControlPoints[i]));
                    else if (i > k) np.Add(new Point4D(ControlPoints[i - 1]));
                    else
                    {
                        double a = (t - KnotVector[i]) / (KnotVector[i + p] - KnotVector[i]);
                        Point4D q0 = ControlPoints[i - 1], q1 = ControlPoints[i];
                        double w = (1 - a) * q0.W + a * q1.W;
                        np.Add(new Point4D(((1 - a) * q0.X * q0.W + a * q1.X * q1.W) / w,
                                           ((1 - a) * q0.Y * q0.W + a * q1.Y * q1.W) / w,
                                           ((1 - a) * q0.Z * q0.W + a * q1.Z * q1.W) / w, w));
                    }
                }
                List<double> nk = KnotVector.ToList();
                nk.Insert(k + 1, t);
                KnotVector = nk.ToArray();
                ControlPoints = np.ToArray();
            }
            int last = -1;
            for (int i = 0; i < KnotVector.Length; i++) if (Math.Abs(KnotVector[i] - t) < 1e-14) last = i;
            return last - p;
        }

        public virtual bool SubCurve(double startParam, double endParam, out ICurve sub)
        {
            sub = null;
            Interval d = Domain;
            startParam = Math.Max(d.t0, startParam);
            endParam = Math.Min(d.t1, endParam);
            if (endParam - startParam <= CurveTools.ParamTolerance) return false;
            Curve c = new Curve(this);
            int p = Degree;
            if (startParam > d.t0 + CurveTools.ParamTolerance)
            {
                int i = c.InsertKnotFull(startParam);
                int firstKnot = i;
                c.ControlPoints = c.ControlPoints.Skip(i).ToArray();
                c.KnotVector = new[] { startParam }.Concat(c.KnotVector.Skip(firstKnot + 1)).ToArray();
            }
            if (endParam < d.t1 - CurveTools.ParamTolerance)
            {
                int i = c.InsertKnotFull(endParam);
                c.ControlPoints = c.ControlPoints.Take(i + 1).ToArray();
                c.KnotVector = c.KnotVector.Take(i + p + 1).Concat(new[] { endParam }).ToArray();
            }
            sub = c;
            return true;
        }

        public virtual bool SubCurve(Point3D startPt, Point3D endPt, out ICurve sub)
        {
            Project(startPt, out double a);
            Project(endPt, out double b);
            return SubCurve(a, b, out sub);
        }

        public virtual bool SplitAt(double t, out ICurve lower, out ICurve upper)
        {
            return CurveTools.SplitAt(this, t, out lower, out upper);
        }

        public virtual bool SplitBy(Point3D pt, out ICurve lower, out ICurve upper)
        {
            Project(pt, out double t);
            return SplitAt(t, out lower, out upper);
        }

        public virtual bool SplitBy(IList<Point3D> points, out ICurve[] segments)
        {
            return CurveTools.SplitByPoints(this, points, out segments);
        }

        /// <summary>Offset approximated by a polyline curve (degree 1) through offset samples.</summary>
        public ICurve[] Offset(double amount, Vector3D planeNormal, double tolerance, bool trim)
        {
            // The tolerance and trim arguments are ignored here. The result is always one degree-1
            // curve through 129 evenly spaced offset samples, whereas Eyeshot uses the tolerance
            // to approximate the offset.
            Interval d = Domain;
            int n = 128;
            List<Point3D> pts = new List<Point3D>();
            for (int i = 0; i <= n; i++)
            {
                double t = d.t0 + (d.t1 - d.t0) * i / n;
                Vector3D side = Vector3D.Cross(TangentAt(t), planeNormal);
                side.Normalize();
                pts.Add(PointAt(t) + side * amount);
            }
            Curve c = new Curve(1, pts);
            c.CopyAttributesFrom(this);
            return new ICurve[] { c };
        }

        public Point3D[] IntersectWith(ICurve other) { return CurveTools.Intersect(this, other); }

        /// <summary>Points where the curve crosses the plane (sign changes of the distance, refined by bisection),
        /// and both ends of a piece lying in it.</summary>
        public Point3D[] IntersectWith(Plane plane, double tolerance)
        {
            Interval d = Domain;
            int n = 512;
            List<Point3D> result = new List<Point3D>();
            double prevT = d.t0, prevD = plane.DistanceTo(PointAt(d.t0));
            if (Math.Abs(prevD) <= tolerance) result.Add(PointAt(d.t0));
            for (int i = 1; i <= n; i++)
            {
                double t = d.t0 + (d.t1 - d.t0) * i / n, dist = plane.DistanceTo(PointAt(t));
                if (Math.Abs(dist) <= tolerance && Math.Abs(prevD) > tolerance) result.Add(PointAt(t));
                else if (Math.Abs(dist) > tolerance && Math.Abs(prevD) <= tolerance)
                {
                    // The curve leaves the plane: the end of the piece lying in it.
                    double a = prevT, b = t;
                    for (int k = 0; k < 60; k++)
                    {
                        double m = (a + b) / 2;
                        if (Math.Abs(plane.DistanceTo(PointAt(m))) <= tolerance) a = m; else b = m;
                    }
                    if (result.Count == 0 || result[result.Count - 1].DistanceTo(PointAt(a)) > tolerance) result.Add(PointAt(a));
                }
                else if (prevD * dist < 0 && Math.Abs(dist) > tolerance)
                {
                    double a = prevT, b = t, da = prevD;
                    for (int k = 0; k < 60; k++)
                    {
                        double m = (a + b) / 2, dm = plane.DistanceTo(PointAt(m));
                        if (da * dm <= 0) b = m; else { a = m; da = dm; }
                    }
                    result.Add(PointAt((a + b) / 2));
                }
                prevT = t; prevD = dist;
            }
            return result.ToArray();
        }

        /// <summary>Intersection points of two curves.</summary>
        public static Point3D[] Intersection(ICurve first, ICurve second, double tolerance = 1e-6)
        {
            return CurveTools.Intersect(first, second, tolerance);
        }

        public ICurve[] GetIndividualCurves() { return new ICurve[] { this }; }

        public Curve GetNurbsForm() { return this; }

        /// <summary>True when the curve is straight (within 1e-6).</summary>
        public bool IsLine => IsLinear(1e-6, out Segment3D s);

        /// <summary>
        /// The same geometry as a simpler entity when it is one (within 1e-6): a Line, a Circle or
        /// an Arc; null otherwise.
        /// </summary>
        public ICurve Promote()
        {
            const double tol = 1e-6;
            ICurve result = null;
            if (IsLinear(tol, out Segment3D seg))
                result = new Line(seg.P0, seg.P1);
            else
            {
                Interval d = Domain;
                Point3D a = StartPoint, m = PointAt(d.Mid), q = PointAt(d.t0 + d.Length / 4);
                try
                {
                    Circle probe = IsClosed ? new Circle(a, q, m) : (Circle)new Arc(a, m, EndPoint);
                    bool round = true;
                    for (int i = 0; i <= 64 && round; i++)
                    {
                        Point3D p = PointAt(d.t0 + d.Length * i / 64);
                        round = Math.Abs(p.DistanceTo(probe.Center) - probe.Radius) <= tol && Math.Abs(probe.Plane.DistanceTo(p)) <= tol;
                    }
                    if (round) result = probe;
                }
                catch (ArgumentException) { }
            }
            if (result != null) ((Entity)result).CopyAttributesFrom(this);
            return result;
        }

        public bool TrimBy(Point3D point, bool startOrEnd)
        {
            Project(point, out double t);
            bool ok = startOrEnd ? SubCurve(t, Domain.t1, out ICurve sub) : SubCurve(Domain.t0, t, out sub);
            if (!ok) return false;
            Curve c = (Curve)sub;
            ControlPoints = c.ControlPoints;
            KnotVector = c.KnotVector;
            RegenMode = regenType.RegenAndCompile;
            return true;
        }

        internal override Point3D[] Tessellate(double chordalErr) { return CurveTools.Tessellate(this, chordalErr); }

        public override void TransformBy(Transformation transform)
        {
            for (int i = 0; i < ControlPoints.Length; i++)
                ControlPoints[i] = new Point4D(transform * (Point3D)ControlPoints[i], ControlPoints[i].W);
            base.TransformBy(transform);
        }

        public override object Clone() { return new Curve(this); }
    }
}
