// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>
    /// A chain of curves (CurveList). Its parameter runs through the pieces one after the other:
    /// piece i takes the stretch of the Domain as long as its own Domain.
    /// </summary>
    [Serializable]
    public class CompositeCurve : Entity, ICurve
    {
        public List<ICurve> CurveList { get; set; } = new List<ICurve>();

        public CompositeCurve() { }

        /// <summary>With sortAndOrient true the pieces are put end to end (reordered and reversed where needed).</summary>
        public CompositeCurve(IEnumerable<ICurve> curves, bool sortAndOrient) : this(curves, CurveTools.PointTolerance, sortAndOrient) { }

        public CompositeCurve(IEnumerable<ICurve> curves) : this(curves, true) { }

        /// <summary>closureTol: the gap under which two piece ends count as joined when the pieces are chained.</summary>
        public CompositeCurve(IEnumerable<ICurve> curves, double closureTol) : this(curves, closureTol, true) { }

        public CompositeCurve(IEnumerable<ICurve> curves, double closureTol, bool sortAndOrient)
        {
            CurveList = curves.ToList();
            if (sortAndOrient) SortCurves(closureTol);
        }

        public CompositeCurve(params ICurve[] curves) : this(curves, true) { }

        public CompositeCurve(CompositeCurve another) : base(another)
        {
            CurveList = another.CurveList.Select(c => (ICurve)((Entity)c).Clone()).ToList();
        }

        /// <summary>Puts the pieces end to end, reordering and reversing them where needed.</summary>
        /// <summary>Whether every point of the chain lies within tolerance of the plane.</summary>
        public bool IsInPlane(Plane plane, double tolerance)
        {
            return Tessellate(tolerance / 10).All(p => Math.Abs(plane.DistanceTo(p)) <= tolerance);
        }

        /// <summary>The pieces as entities (nested chains flattened when flatten is true).</summary>
        public Entity[] Explode(bool flatten)
        {
            IEnumerable<ICurve> pieces = flatten ? GetIndividualCurves() : CurveList;
            return pieces.Select(c => { Entity e = (Entity)((Entity)c).Clone(); if (e.ColorMethod == colorMethodType.byParent) { e.Color = Color; e.ColorMethod = colorMethodType.byEntity; } return e; }).ToArray();
        }

        /// <summary>
        /// A closed rectangle on XY, counter-clockwise, from corner (x, y) (or centred on it with
        /// centered true), its corners rounded by filletRadius when above 0.
        /// </summary>
        public static CompositeCurve CreateRectangle(double x, double y, double width, double height, double filletRadius, bool centered)
        {
            if (centered) { x -= width / 2; y -= height / 2; }
            double r = Math.Max(0, Math.Min(filletRadius, Math.Min(width, height) / 2));
            List<ICurve> c = new List<ICurve>();
            Point3D P(double px, double py) => new Point3D(px, py, 0);
            c.Add(new Line(P(x + r, y), P(x + width - r, y)));
            if (r > 0) c.Add(new Arc(P(x + width - r, y + r), r, -Math.PI / 2, 0));
            c.Add(new Line(P(x + width, y + r), P(x + width, y + height - r)));
            if (r > 0) c.Add(new Arc(P(x + width - r, y + height - r), r, 0, Math.PI / 2));
            c.Add(new Line(P(x + width - r, y + height), P(x + r, y + height)));
            if (r > 0) c.Add(new Arc(P(x + r, y + height - r), r, Math.PI / 2, Math.PI));
            c.Add(new Line(P(x, y + height - r), P(x, y + r)));
            if (r > 0) c.Add(new Arc(P(x + r, y + r), r, Math.PI, 3 * Math.PI / 2));
            return new CompositeCurve(c.Where(k => k.Length() > 0), false);
        }

        /// <summary>Chains the pieces from the first one: each next piece is the one touching the chain end.</summary>
        private void SortCurves(double tolerance)
        {
            if (CurveList.Count < 2) return;
            bool chained = true;
            for (int i = 1; i < CurveList.Count && chained; i++)
                chained = CurveList[i - 1].EndPoint.DistanceTo(CurveList[i].StartPoint) <= tolerance;
            if (chained) return;
            List<ICurve> left = new List<ICurve>(CurveList);
            List<ICurve> chain = new List<ICurve> { left[0] };
            left.RemoveAt(0);
            while (left.Count > 0)
            {
                Point3D end = chain[chain.Count - 1].EndPoint, start = chain[0].StartPoint;
                int best = -1; int how = 0; double bestD = double.MaxValue;
                for (int i = 0; i < left.Count; i++)
                {
                    double[] d = { end.DistanceTo(left[i].StartPoint), end.DistanceTo(left[i].EndPoint),
                                   start.DistanceTo(left[i].EndPoint), start.DistanceTo(left[i].StartPoint) };
                    for (int k = 0; k < 4; k++)
                        if (d[k] < bestD) { bestD = d[k]; best = i; how = k; }
                }
                ICurve c = left[best];
                left.RemoveAt(best);
                if (how == 1 || how == 3) c.Reverse();
                if (how <= 1) chain.Add(c); else chain.Insert(0, c);
            }
            CurveList = chain;
        }

        private double[] Starts()
        {
            double[] s = new double[CurveList.Count + 1];
            for (int i = 0; i < CurveList.Count; i++) s[i + 1] = s[i] + CurveList[i].Domain.Length;
            return s;
        }

        /// <summary>Piece index and its own parameter for a parameter of the chain.</summary>
        private int Locate(double t, out double local)
        {
            double[] s = Starts();
            int i = 0;
            while (i < CurveList.Count - 1 && t > s[i + 1]) i++;
            local = CurveList[i].Domain.t0 + (t - s[i]);
            return i;
        }

        private double ToGlobal(int index, double local)
        {
            return Starts()[index] + (local - CurveList[index].Domain.t0);
        }

        public Interval Domain => new Interval(0, Starts()[CurveList.Count]);

        public Point3D StartPoint => CurveList[0].StartPoint;
        public Point3D EndPoint => CurveList[CurveList.Count - 1].EndPoint;
        public Vector3D StartTangent => CurveList[0].StartTangent;
        public Vector3D EndTangent => CurveList[CurveList.Count - 1].EndTangent;

        public bool IsClosed => CurveList.Count > 0 && CurveTools.SamePoint(StartPoint, EndPoint);

        public bool IsLinear(double tolerance, out Segment3D segment) { return CurveTools.IsLinear(this, tolerance, out segment); }

        public bool IsPlanar(double tolerance, out Plane plane) { return CurveTools.IsPlanar(this, tolerance, out plane); }

        public bool IsPoint => Length() <= CurveTools.PointTolerance;

        public double Length() { return CurveList.Sum(c => c.Length()); }

        public Point3D PointAt(double t)
        {
            int i = Locate(t, out double local);
            return CurveList[i].PointAt(local);
        }

        public Vector3D TangentAt(double t)
        {
            int i = Locate(t, out double local);
            return CurveList[i].TangentAt(local);
        }

        public Vector3D NormalAt(double t)
        {
            int i = Locate(t, out double local);
            return CurveList[i].NormalAt(local);
        }

        /// <summary>
        /// The chain cut where the pieces do not meet, and, with tangency true, also where the
        /// direction turns at a joint. Each result is a piece or a chain of pieces.
        /// </summary>
        public ICurve[] SplitAtDiscontinuities(bool tangency)
        {
            List<ICurve> result = new List<ICurve>();
            List<ICurve> current = new List<ICurve>();
            ICurve[] all = GetIndividualCurves();
            for (int i = 0; i < all.Length; i++)
            {
                if (current.Count > 0)
                {
                    ICurve prev = current[current.Count - 1];
                    bool broken = !CurveTools.SamePoint(prev.EndPoint, all[i].StartPoint)
                        || (tangency && Vector3D.AngleBetween(prev.EndTangent, all[i].StartTangent) > 1e-6);
                    if (broken)
                    {
                        result.Add(current.Count == 1 ? current[0] : new CompositeCurve(current, false));
                        current = new List<ICurve>();
                    }
                }
                current.Add((ICurve)((Entity)all[i]).Clone());
            }
            if (current.Count > 0) result.Add(current.Count == 1 ? current[0] : new CompositeCurve(current, false));
            return result.ToArray();
        }

        public void Reverse()
        {
            CurveList.Reverse();
            foreach (ICurve c in CurveList) c.Reverse();
            RegenMode = regenType.RegenAndCompile;
        }

        /// <summary>Parameter of the nearest point over all pieces; false when it lies beyond an end of an open chain.</summary>
        public bool Project(Point3D point, out double t)
        {
            return CurveTools.Project(this, point, out t);
        }

        public bool ClosestPointTo(Point3D point, out double t)
        {
            t = 0;
            double best = double.MaxValue;
            for (int i = 0; i < CurveList.Count; i++)
            {
                CurveList[i].ClosestPointTo(point, out double local);
                double d = CurveList[i].PointAt(local).DistanceTo(point);
                if (d < best) { best = d; t = ToGlobal(i, local); }
            }
            return CurveList.Count > 0;
        }

        public bool GetParamFromLength(double length, ref double t)
        {
            double acc = 0;
            for (int i = 0; i < CurveList.Count; i++)
            {
                double l = CurveList[i].Length();
                if (length <= acc + l || i == CurveList.Count - 1)
                {
                    double local = 0;
                    bool ok = CurveList[i].GetParamFromLength(length - acc, ref local);
                    t = ToGlobal(i, local);
                    return ok && length >= -CurveTools.PointTolerance;
                }
                acc += l;
            }
            return false;
        }

        public bool GetLengthFromParam(double t, ref double length)
        {
            int i = Locate(t, out double local);
            double acc = 0;
            for (int k = 0; k < i; k++) acc += CurveList[k].Length();
            double part = 0;
            bool ok = CurveList[i].GetLengthFromParam(local, ref part);
            length = acc + part;
            return ok;
        }

        public virtual bool SubCurve(double startParam, double endParam, out ICurve sub)
        {
            sub = null;
            if (endParam - startParam <= CurveTools.ParamTolerance) return false;
            List<ICurve> pieces = new List<ICurve>();
            double[] s = Starts();
            for (int i = 0; i < CurveList.Count; i++)
            {
                double a = Math.Max(startParam, s[i]), b = Math.Min(endParam, s[i + 1]);
                if (b - a <= CurveTools.ParamTolerance) continue;
                double d0 = CurveList[i].Domain.t0;
                if (a <= s[i] + CurveTools.ParamTolerance && b >= s[i + 1] - CurveTools.ParamTolerance)
                    pieces.Add((ICurve)((Entity)CurveList[i]).Clone());
                else if (CurveList[i].SubCurve(d0 + a - s[i], d0 + b - s[i], out ICurve part))
                    pieces.Add(part);
            }
            if (pieces.Count == 0) return false;
            CompositeCurve cc = new CompositeCurve(pieces, false);
            cc.CopyAttributesFrom(this);
            sub = cc;
            return true;
        }

        public virtual bool SubCurve(Point3D startPt, Point3D endPt, out ICurve sub)
        {
            ClosestPointTo(startPt, out double a);
            ClosestPointTo(endPt, out double b);
            if (b < a && IsClosed)
            {
                // Across the seam of a closed chain: the end of the chain then its start.
                bool ok1 = SubCurve(a, Domain.t1, out ICurve first);
                bool ok2 = SubCurve(0, b, out ICurve second);
                List<ICurve> all = new List<ICurve>();
                if (ok1) all.AddRange(((CompositeCurve)first).CurveList);
                if (ok2) all.AddRange(((CompositeCurve)second).CurveList);
                sub = all.Count > 0 ? new CompositeCurve(all, false) : null;
                if (sub != null) ((Entity)sub).CopyAttributesFrom(this);
                return sub != null;
            }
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

        /// <summary>Offsets each piece, then joins neighbours by cutting at their intersection or bridging the gap with a line.</summary>
        public ICurve[] Offset(double amount, Vector3D planeNormal, double tolerance, bool trim)
        {
            List<ICurve> pieces = new List<ICurve>();
            foreach (ICurve c in CurveList)
                pieces.AddRange(c.Offset(amount, planeNormal, tolerance, trim));
            if (pieces.Count == 0) return new ICurve[0];
            List<ICurve> joined = new List<ICurve>();
            int n = pieces.Count;
            bool closed = IsClosed;
            for (int i = 0; i < n; i++) joined.Add(pieces[i]);
            for (int i = 0; i < (closed ? n : n - 1); i++)
            {
                ICurve a = joined[i], b = joined[(i + 1) % n];
                if (CurveTools.SamePoint(a.EndPoint, b.StartPoint)) continue;
                Line la = a as Line, lb = b as Line;
                if (la != null && lb != null &&
                    Segment3D.IntersectionLine(new Segment3D(la.StartPoint, la.EndPoint), new Segment3D(lb.StartPoint, lb.EndPoint), out Point3D x, tolerance > 0 ? tolerance : 1e-6))
                {
                    la.EndPoint = x;
                    lb.StartPoint = x;
                    continue;
                }
                Point3D[] xs = a.IntersectWith(b);
                if (xs.Length > 0)
                {
                    Point3D x2 = xs.OrderBy(p => p.DistanceTo(a.EndPoint)).First();
                    a.TrimBy(x2, false);
                    b.TrimBy(x2, true);
                }
            }
            List<ICurve> result = new List<ICurve>();
            for (int i = 0; i < n; i++)
            {
                result.Add(joined[i]);
                if (i < n - 1 || closed)
                {
                    ICurve next = joined[(i + 1) % n];
                    if (!CurveTools.SamePoint(joined[i].EndPoint, next.StartPoint))
                        result.Add(new Line(joined[i].EndPoint, next.StartPoint));
                }
            }
            CompositeCurve cc = new CompositeCurve(result, false);
            cc.CopyAttributesFrom(this);
            return new ICurve[] { cc };
        }

        public Point3D[] IntersectWith(ICurve other)
        {
            List<Point3D> result = new List<Point3D>();
            foreach (ICurve c in CurveList)
                foreach (Point3D p in c.IntersectWith(other))
                    if (result.All(r => r.DistanceTo(p) > CurveTools.PointTolerance)) result.Add(p);
            return result.ToArray();
        }

        /// <summary>The pieces, with nested chains flattened.</summary>
        public ICurve[] GetIndividualCurves()
        {
            return CurveList.SelectMany(c => c.GetIndividualCurves()).ToArray();
        }

        /// <summary>A polyline (degree 1) curve through the tessellation; the exact joined NURBS is not built.</summary>
        public Curve GetNurbsForm()
        {
            // The chordal error is fixed at 1e-3 in model units whatever the size of the chain, so
            // the polyline stays only an approximation, unlike Eyeshot, which returns the NURBS
            // form of the chain.
            return new Curve(1, Tessellate(1e-3));
        }

        public bool TrimBy(Point3D point, bool startOrEnd)
        {
            ClosestPointTo(point, out double t);
            bool ok = startOrEnd ? SubCurve(t, Domain.t1, out ICurve sub) : SubCurve(Domain.t0, t, out sub);
            if (!ok) return false;
            CurveList = ((CompositeCurve)sub).CurveList;
            RegenMode = regenType.RegenAndCompile;
            return true;
        }

        internal override Point3D[] Tessellate(double chordalErr)
        {
            List<Point3D> pts = new List<Point3D>();
            foreach (ICurve c in CurveList)
            {
                Point3D[] v = ((Entity)c).Tessellate(chordalErr) ?? new Point3D[0];
                foreach (Point3D p in v)
                    if (pts.Count == 0 || !CurveTools.SamePoint(pts[pts.Count - 1], p)) pts.Add(p);
            }
            return pts.ToArray();
        }

        internal override void UpdateBoundingBox(double chordalErr)
        {
            List<Point3D> pts = new List<Point3D>();
            foreach (ICurve c in CurveList)
            {
                Entity e = (Entity)c;
                e.Regen(chordalErr);
                if (e.BoxMin != null) { pts.Add(e.BoxMin); pts.Add(e.BoxMax); }
            }
            if (pts.Count == 0) { BoxMin = BoxMax = null; return; }
            Utility.ComputeBoundingBox(pts, out Point3D min, out Point3D max);
            BoxMin = min; BoxMax = max;
        }

        public override void TransformBy(Transformation transform)
        {
            foreach (ICurve c in CurveList) ((Entity)c).TransformBy(transform);
            base.TransformBy(transform);
        }

        public override object Clone() { return new CompositeCurve(this); }
    
        /// <summary>Surface swept by the curve along the vector: a plain holder bounded by the curve and its moved copy (see Surface).</summary>
        public Surface[] ExtrudeAsSurface(Vector3D amount)
        {
            CompositeCurve moved = (CompositeCurve)Clone();
            moved.Translate(amount);
            TabulatedSurface s = new TabulatedSurface { Directrix = (ICurve)Clone(), Generatrix = amount };
            s.Edges = new List<ICurve> { (ICurve)Clone(), moved };
            return new Surface[] { s };
        }
}
}
