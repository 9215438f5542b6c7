// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>
    /// A trimmed surface. Plain data holder: it keeps its frame (Plane), its NURBS data when given and
    /// its boundary curves. Evaluation is that of its plane; the kernel work (trimming, intersection,
    /// offsetting other than planar, tessellation) does nothing and reports so.
    /// </summary>
    public class Surface : Entity
    {
        private List<ICurve> _edges = new List<ICurve>();

        public Surface() { }

        public Surface(int degreeU, double[] knotVectorU, int degreeV, double[] knotVectorV, Point4D[,] controlPoints)
        {
            DegreeU = degreeU;
            KnotVectorU = knotVectorU;
            DegreeV = degreeV;
            KnotVectorV = knotVectorV;
            ControlPoints = controlPoints;
        }

        /// <summary>Frame of the surface; its AxisZ is the normal.</summary>
        public Plane Plane { get; set; } = Plane.XY;

        public int DegreeU { get; set; }
        public int DegreeV { get; set; }
        public double[] KnotVectorU { get; set; }
        public double[] KnotVectorV { get; set; }
        public Point4D[,] ControlPoints { get; set; }

        /// <summary>Tessellation triangles: none are made.</summary>
        public IndexTriangle[] Triangles { get; set; } = new IndexTriangle[0];

        public bool IsTrimmed => _edges.Count > 0;

        /// <summary>Boundary curves kept with the surface (first loop first).</summary>
        internal List<ICurve> Edges
        {
            get { return _edges; }
            set { _edges = value ?? new List<ICurve>(); }
        }

        public Vector3D Normal(double u, double v)
        {
            return new Vector3D(Plane.AxisZ.X, Plane.AxisZ.Y, Plane.AxisZ.Z);
        }

        public Vector3D Normal(Point2D uv)
        {
            return Normal(uv.X, uv.Y);
        }

        public bool Project(Point3D point, out Point2D uv)
        {
            uv = Plane.Project(point);
            return true;
        }

        public Point3D PointAt(Point2D uv)
        {
            return Plane.PointAt(uv);
        }

        public Point3D PointAt(double u, double v)
        {
            return Plane.PointAt(u, v);
        }

        public bool ClosestPointTo(Point3D point, out Point3D closest)
        {
            double u, v;
            ClosestPointTo(point, out u, out v);
            closest = Plane.PointAt(u, v);
            return true;
        }

        public bool ClosestPointTo(Point3D point, out double u, out double v)
        {
            Point2D uv = Plane.Project(point);
            u = uv.X;
            v = uv.Y;
            // The surface spans the box of its edges in its plane: a point beyond it comes back to its border.
            if (_edges.Count > 0)
            {
                List<Point2D> box = _edges.SelectMany(c => ((Entity)c).Tessellate(1e-3)).Select(p => Plane.Project(p)).ToList();
                u = Math.Max(box.Min(p => p.X), Math.Min(box.Max(p => p.X), u));
                v = Math.Max(box.Min(p => p.Y), Math.Min(box.Max(p => p.Y), v));
            }
            return true;
        }

        public virtual bool IsPlanar(double tolerance, out Plane plane)
        {
            plane = null;
            return false;
        }

        /// <summary>The pieces of all the boundary loops (copies).</summary>
        public ICurve[] ExtractEdges()
        {
            return _edges.SelectMany(c => c.GetIndividualCurves()).Select(c => (ICurve)((Entity)c).Clone()).ToArray();
        }

        /// <summary>Piece <paramref name="index"/> of boundary loop <paramref name="loop"/> (a copy), or null.</summary>
        public ICurve ExtractEdge(int loop, int index)
        {
            if (loop < 0 || loop >= _edges.Count)
                return null;
            ICurve[] pieces = _edges[loop].GetIndividualCurves();
            return index >= 0 && index < pieces.Length ? (ICurve)((Entity)pieces[index]).Clone() : null;
        }

        public void RebuildEdges(double tolerance) { }

        /// <summary>Reverses the U direction, which turns the normal over.</summary>
        public void ReverseU()
        {
            Plane = new Plane(Plane.Origin, Plane.AxisX, -1 * Plane.AxisY);
        }

        public void ReverseV()
        {
            Plane = new Plane(Plane.Origin, -1 * Plane.AxisX, Plane.AxisY);
        }

        /// <summary>Turns the normal over (the U direction is reversed).</summary>
        public void FlipNormal()
        {
            ReverseU();
        }

        /// <summary>The surface as its most particular kind: it already is.</summary>
        public Surface Promote()
        {
            return this;
        }

        public bool TryGetPlanar(out PlanarSurface planar)
        {
            planar = this as PlanarSurface;
            return planar != null;
        }

        public bool TryGetRevolved(out RevolvedSurface revolved)
        {
            revolved = this as RevolvedSurface;
            return revolved != null;
        }

        public bool TryGetTabulated(out TabulatedSurface tabulated)
        {
            tabulated = this as TabulatedSurface;
            return tabulated != null;
        }

        /// <summary>
        /// Cuts the surface by the plane as Trim does, keeping what lies behind it (in front of it when
        /// keepOtherSide): signal when it was cut, NoIntersection when the plane misses it.
        /// </summary>
        public ssiFailureType TrimBy(Plane plane, double tolerance, bool keepOtherSide)
        {
            if (keepOtherSide)
            {
                plane = (Plane)plane.Clone();
                plane.Flip();
            }
            return Trim(new[] { this }, plane, tolerance) == ssiFailureType.NoFailure ? ssiFailureType.signal : ssiFailureType.NoIntersection;
        }

        public ssiFailureType TrimBy(Plane plane, double tolerance, out Surface[] pieces)
        {
            pieces = new Surface[0];
            return ssiFailureType.Failed;
        }

        public ssiFailureType TrimBy(ICurve curve, bool keepOtherSide)
        {
            return ssiFailureType.Failed;
        }

        public ssiFailureType IntersectWith(Surface other, double tolerance, ref ICurve[] intersections)
        {
            intersections = new ICurve[0];
            return ssiFailureType.NoIntersection;
        }

        /// <summary>
        /// For a planar surface: the pieces of the planes' common line that lie inside its outer
        /// boundary (between the crossings of the boundary, paired along the line); none otherwise.
        /// </summary>
        public ICurve[] IntersectWith(Plane plane, double tolerance)
        {
            Segment3D line;
            if (_edges.Count == 0 || Plane.Intersection(Plane, plane, out line) != planeIntersectionType.Intersection)
                return new ICurve[0];
            Vector3D dir = new Vector3D(line.P0, line.P1);
            List<Point3D> crossings = new List<Point3D>();
            foreach (ICurve piece in _edges[0].GetIndividualCurves())
            {
                Point3D p = CrossingWith(piece, plane, tolerance);
                if (p != null && !crossings.Any(q => q.DistanceTo(p) < tolerance))
                    crossings.Add(p);
            }
            crossings = crossings.OrderBy(p => Vector3D.Dot(new Vector3D(line.P0, p), dir)).ToList();
            List<ICurve> result = new List<ICurve>();
            for (int i = 0; i + 1 < crossings.Count; i += 2)
                result.Add(new Line(crossings[i], crossings[i + 1]));
            return result.ToArray();
        }

        /// <summary>Where the piece goes from one side of the plane to the other (by bisection of its parameter), or null.</summary>
        private static Point3D CrossingWith(ICurve piece, Plane plane, double tolerance)
        {
            double t0 = piece.Domain.t0, t1 = piece.Domain.t1;
            double d0 = plane.DistanceTo(piece.PointAt(t0)), d1 = plane.DistanceTo(piece.PointAt(t1));
            if (Math.Abs(d0) <= tolerance)
                return piece.PointAt(t0);
            if (Math.Abs(d1) <= tolerance || (d0 < 0) == (d1 < 0))
                return null;
            for (int i = 0; i < 60; i++)
            {
                double tm = (t0 + t1) / 2, dm = plane.DistanceTo(piece.PointAt(tm));
                if ((dm < 0) == (d0 < 0)) { t0 = tm; d0 = dm; } else t1 = tm;
            }
            return piece.PointAt((t0 + t1) / 2);
        }

        /// <summary>Copy moved along the normal by amount (exact for a planar surface).</summary>
        public bool Offset(double amount, double tolerance, ref Surface offset)
        {
            offset = (Surface)Clone();
            offset.Translate(Normal(0, 0) * amount);
            return true;
        }

        /// <summary>Ruled surface between two curves: kept as a plain holder bounded by them.</summary>
        public static Surface Ruled(ICurve first, ICurve second)
        {
            if (first == null || second == null)
                return null;
            Surface s = new Surface();
            ICurve back = (ICurve)((Entity)second).Clone();
            back.Reverse();
            s.Edges = new List<ICurve> { new CompositeCurve(new List<ICurve> { first, new Line(first.EndPoint, second.EndPoint), back, new Line(second.StartPoint, first.StartPoint) }, false) };
            Vector3D u = new Vector3D(first.StartPoint, first.EndPoint);
            Vector3D v = new Vector3D(first.StartPoint, second.StartPoint);
            if (!Vector3D.Cross(u, v).IsZero)
                s.Plane = new Plane(first.StartPoint, u, v);
            return s;
        }

        /// <summary>
        /// Cuts each surface by the plane: of its boundary loops only what lies behind the plane (against
        /// its normal) stays, a cut loop being closed along the plane; loops wholly in front go. NoIntersection
        /// when no loop crosses the plane (nothing is changed then).
        /// </summary>
        public static ssiFailureType Trim(IList<Surface> surfaces, Plane plane, double tolerance)
        {
            ssiFailureType result = ssiFailureType.NoIntersection;
            foreach (Surface surface in surfaces)
            {
                List<ICurve> loops = new List<ICurve>();
                bool bCut = false;
                foreach (ICurve loop in surface._edges)
                {
                    ICurve[] pieces = loop.GetIndividualCurves();
                    if (pieces.All(c => plane.DistanceTo(c.PointAt(c.Domain.Mid)) < 0 && plane.DistanceTo(c.StartPoint) <= tolerance))
                    {
                        loops.Add(loop);
                        continue;
                    }
                    bCut = true;
                    // Start the walk on a piece that begins behind the plane; none: the loop goes.
                    int iStart = Array.FindIndex(pieces, c => plane.DistanceTo(c.StartPoint) < -tolerance);
                    if (iStart < 0)
                        continue;
                    List<ICurve> kept = new List<ICurve>();
                    Point3D exit = null;
                    for (int k = 0; k < pieces.Length; k++)
                    {
                        ICurve piece = (ICurve)((Entity)pieces[(iStart + k) % pieces.Length]).Clone();
                        Point3D crossing = CrossingWith(piece, plane, tolerance);
                        bool bStartBehind = plane.DistanceTo(piece.StartPoint) < -tolerance;
                        double t;
                        if (crossing != null && crossing.DistanceTo(piece.StartPoint) > tolerance && piece.ClosestPointTo(crossing, out t))
                        {
                            ICurve lower, upper;
                            if (!piece.SplitAt(t, out lower, out upper))
                                continue;
                            if (bStartBehind)
                            {
                                kept.Add(lower);
                                exit = lower.EndPoint;
                            }
                            else
                            {
                                if (exit != null)
                                    kept.Add(new Line(exit, upper.StartPoint));
                                exit = null;
                                kept.Add(upper);
                            }
                        }
                        else if (bStartBehind || plane.DistanceTo(piece.EndPoint) < -tolerance)
                        {
                            if (exit != null)
                            {
                                kept.Add(new Line(exit, piece.StartPoint));
                                exit = null;
                            }
                            kept.Add(piece);
                        }
                        else if (exit == null)
                            exit = piece.StartPoint;
                    }
                    if (exit != null && kept.Count > 0)
                        kept.Add(new Line(exit, kept[0].StartPoint));
                    if (kept.Count > 1)
                        loops.Add(new CompositeCurve(kept, false));
                }
                if (bCut && loops.Count > 0)
                {
                    surface.Edges = loops;
                    result = ssiFailureType.NoFailure;
                }
            }
            return result;
        }

        internal override Point3D[] Tessellate(double chordalErr)
        {
            List<Point3D> points = new List<Point3D>();
            foreach (ICurve c in _edges)
            {
                points.Add(c.StartPoint);
                points.Add(c.PointAt(c.Domain.Mid));
                points.Add(c.EndPoint);
            }
            return points.Count > 0 ? points.ToArray() : Vertices;
        }

        public override void TransformBy(Transformation transform)
        {
            Plane p = (Plane)Plane.Clone();
            p.TransformBy(transform);
            Plane = p;
            foreach (ICurve c in _edges)
                ((Entity)c).TransformBy(transform);
            base.TransformBy(transform);
        }

        public override object Clone()
        {
            Surface s = (Surface)MemberwiseClone();
            s.Plane = (Plane)Plane.Clone();
            s._edges = _edges.Select(c => (ICurve)((Entity)c).Clone()).ToList();
            return s;
        }
    }
}
