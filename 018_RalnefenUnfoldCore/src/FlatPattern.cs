using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

using devDept.Eyeshot.Entities;
using devDept.Geometry;

using UnfoldFileFormat;
using UnfoldSettings;

namespace RalnefenUnfoldCore
{
    /// <summary>
    /// The flat pattern of the design of 001 (ProcSurfaceObjectList.ProcSurfObj), in the plane XY: the root
    /// object as it lies, each fold replaced by its flat strip of developed length angle x (inner radius +
    /// K x thickness), and each object beyond a fold placed flat beyond its strip. It gives the outer outline
    /// (lines and arcs, in order), the inner contours and one bend line per fold.
    /// </summary>
    public class FlatPattern
    {
        private const double dTol = 1e-4;

        /// <summary>An edge in the flat plane: a line, or an arc through PM.</summary>
        private class Edge
        {
            public Point3D P0, P1, PM;
            public Edge(Point3D p0, Point3D p1, Point3D pm = null) { P0 = p0; P1 = p1; PM = pm; }
            public Edge Reversed() { return new Edge(P1, P0, PM); }
        }

        /// <summary>
        /// A laid object: its 3D frame (origin O, axes E1, E2) goes onto the flat frame (origin Q, axes F1, F2);
        /// a fold keeps the far edge of its strip (T1, T2) and the way out of it (D).
        /// </summary>
        private class Piece
        {
            public ProcSurfaceObject Obj;
            public Point3D O, Q;
            public Vector3D E1, E2, F1, F2;
            public List<Edge> Outline = new List<Edge>();
            public Point3D T1, T2;
            public Vector3D D;

            public Point3D Map(Point3D p)
            {
                Vector3D v = new Vector3D(O, p);
                return Q + Vector3D.Dot(v, E1) * F1 + Vector3D.Dot(v, E2) * F2;
            }

            public Edge Map(CustomEdge e)
            {
                return new Edge(Map(e.P0), Map(e.P1), e.IEdgeType == EdgeType.Arc && e.PM != null ? Map(e.PM) : null);
            }

            public Point3D Centroid()
            {
                return new Point3D(Outline.Average(e => e.P0.X), Outline.Average(e => e.P0.Y), 0);
            }
        }

        /// <summary>A fold as the bend file of 002 tells it: bend angle (negative the other way), radius, die.</summary>
        public class Fold
        {
            public Line BendLine;
            public bool Inner;
            public double Angle, Radius, VE;
        }

        public List<ICurve> Outline { get; } = new List<ICurve>();
        public List<ICurve> InnerContours { get; } = new List<ICurve>();
        public List<Fold> Folds { get; } = new List<Fold>();

        /// <summary>
        /// Developed length of a fold: angle x (inner radius + K x thickness); K from the bend table for that
        /// thickness and radius, else from 001's MathUtils.ComputeKFactor.
        /// </summary>
        private static double DevelopedLength(ProcSurfaceObject fold, out double dRadius, out VELineSettings veLine)
        {
            dRadius = fold.ModifiedRadius > 0 ? fold.ModifiedRadius : fold.Radius;
            double r = dRadius;
            veLine = SettingsManager.GetVESettings(false, fold.SheetThickness, true).FirstOrDefault(x => Math.Abs(x._dIR - r) < UserMode._dTolerance);
            double dKFactor = veLine != null ? veLine._dKFactor : MathUtils.ComputeKFactor(fold.MaterialType, fold.SheetThickness, dRadius);
            return fold.GetCylindricalRadAngle() * (dRadius + dKFactor * fold.SheetThickness);
        }

        public static FlatPattern Compute(IList<ProcSurfaceObject> objects)
        {
            FlatPattern flat = new FlatPattern();
            List<Piece> pieces = new List<Piece>();
            Queue<Piece> queue = new Queue<Piece>();
            foreach (ProcSurfaceObject obj in objects.Where(o => o != null && !o.FoldingObject
                && (string.IsNullOrEmpty(o.ParentBlockName) || !objects.Any(p => p != null && p.ObjectName == o.ParentBlockName))))
            {
                Piece root = LayRoot(obj);
                pieces.Add(root);
                queue.Enqueue(root);
            }
            while (queue.Count > 0)
            {
                Piece parent = queue.Dequeue();
                foreach (ProcSurfaceObject obj in objects.Where(o => o != null && o.ParentBlockName == parent.Obj.ObjectName))
                {
                    Piece piece = obj.FoldingObject ? flat.LayFold(obj, parent, objects) : LayFlat(obj, parent);
                    if (piece == null)
                        continue;
                    pieces.Add(piece);
                    queue.Enqueue(piece);
                }
            }

            flat.BuildOutline(pieces);
            foreach (Piece piece in pieces.Where(p => !p.Obj.FoldingObject))
                foreach (CustomContour hole in piece.Obj.IntContour)
                    flat.InnerContours.AddRange(ToCurves(hole.Edges.Select(e => piece.Map(e)).ToList(), true));
            return flat;
        }

        private static CustomContour ContourOf(ProcSurfaceObject obj)
        {
            return obj.ExtContourAdapt != null && obj.ExtContourAdapt.Edges.Count > 0 ? obj.ExtContourAdapt : obj.ExtContourOrig;
        }

        private static void MapOutline(Piece piece)
        {
            CustomContour contour = ContourOf(piece.Obj);
            if (contour != null)
                piece.Outline.AddRange(contour.Edges.Select(e => piece.Map(e)));
        }

        /// <summary>The root lies as it is, seen from the side its depth direction points away from.</summary>
        private static Piece LayRoot(ProcSurfaceObject obj)
        {
            Vector3D n = Unit(obj.DepthDirection) ?? Vector3D.AxisZ;
            Vector3D u = Unit(Vector3D.AxisX - Vector3D.Dot(Vector3D.AxisX, n) * n) ?? Unit(Vector3D.AxisY - Vector3D.Dot(Vector3D.AxisY, n) * n);
            Piece piece = new Piece() { Obj = obj, O = Point3D.Origin, E1 = u, E2 = Vector3D.Cross(n, u), Q = Point3D.Origin, F1 = Vector3D.AxisX, F2 = Vector3D.AxisY };
            MapOutline(piece);
            return piece;
        }

        /// <summary>
        /// The line of the parent where an edge (given in the flat plane) starts: the parent's outline edge
        /// parallel to it and nearest, and the way out of the parent across it.
        /// </summary>
        private static void GetAttachment(Piece parent, Point3D a1, Point3D a2, out Point3D s1, out Point3D s2, out Vector3D d)
        {
            Vector3D along = Unit(new Vector3D(a1, a2)) ?? Vector3D.AxisX;
            d = new Vector3D(-along.Y, along.X, 0);
            if (parent.Outline.Count > 0 && Vector3D.Dot(new Vector3D(a1, parent.Centroid()), d) > 0)
                d.Negate();
            double dOffset = 0, dBest = double.MaxValue;
            foreach (Edge e in parent.Outline.Where(e => e.PM == null))
            {
                Vector3D v = new Vector3D(e.P0, e.P1);
                if (v.Length < dTol || Math.Abs(Vector3D.Cross(v, along).Z) > dTol * v.Length)
                    continue;
                double dOff = Vector3D.Dot(new Vector3D(a1, e.P0), d);
                if (Math.Abs(dOff) < dBest)
                {
                    dBest = Math.Abs(dOff);
                    dOffset = dOff;
                }
            }
            s1 = a1 + dOffset * d;
            s2 = a2 + dOffset * d;
        }

        private Piece LayFold(ProcSurfaceObject fold, Piece parent, IList<ProcSurfaceObject> objects)
        {
            Point3D a1 = parent.Map(fold.OrigEdgeP1), a2 = parent.Map(fold.OrigEdgeP2);
            if (a1.DistanceTo(a2) < dTol)
                return null;
            GetAttachment(parent, a1, a2, out Point3D s1, out Point3D s2, out Vector3D d);
            double dLength = DevelopedLength(fold, out double dRadius, out VELineSettings veLine);
            Piece piece = new Piece() { Obj = fold, T1 = s1 + dLength * d, T2 = s2 + dLength * d, D = d };
            piece.Outline.AddRange(new[] { new Edge(s1, s2), new Edge(s2, piece.T2), new Edge(piece.T2, piece.T1), new Edge(piece.T1, s1) });

            // The fold turns toward the depth side of its parent when the object beyond it goes that way.
            ProcSurfaceObject next = objects.FirstOrDefault(o => o != null && o.ParentBlockName == fold.ObjectName);
            bool bInner = next == null || parent.Obj.DepthDirection == null || Vector3D.Dot(next.Direction, parent.Obj.DepthDirection) >= 0;
            double dAngle = fold.GetCylindricalRadAngle() * 180 / Math.PI;
            Folds.Add(new Fold()
            {
                BendLine = new Line(s1 + dLength / 2 * d, s2 + dLength / 2 * d),
                Inner = bInner,
                Angle = bInner ? dAngle : -dAngle,
                Radius = dRadius,
                VE = veLine != null ? veLine._dVE : 0
            });
            return piece;
        }

        /// <summary>
        /// A flat object goes on beyond the strip of its fold (or from the edge of its flat parent): its start
        /// edge on that line, the position along the edge kept, and its direction out of the parent.
        /// </summary>
        private static Piece LayFlat(ProcSurfaceObject obj, Piece parent)
        {
            Point3D b1, b2, e1, e2;
            Vector3D d;
            if (parent.Obj.FoldingObject)
            {
                b1 = parent.Obj.OrigEdgeP1; b2 = parent.Obj.OrigEdgeP2;
                e1 = parent.T1; e2 = parent.T2; d = parent.D;
            }
            else
            {
                b1 = obj.OrigEdgeP1; b2 = obj.OrigEdgeP2;
                GetAttachment(parent, parent.Map(b1), parent.Map(b2), out e1, out e2, out d);
            }
            Vector3D edge3D = Unit(new Vector3D(b1, b2));
            Vector3D edgeFlat = Unit(new Vector3D(e1, e2));
            Vector3D axis1 = Unit(new Vector3D(obj.OrigEdgeP1, obj.OrigEdgeP2));
            if (edge3D == null || edgeFlat == null || axis1 == null)
                return null;
            Vector3D axis2 = Unit(obj.Direction - Vector3D.Dot(obj.Direction, axis1) * axis1);
            if (axis2 == null)
            {
                // No direction: the side where the object's contour lies.
                CustomContour contour = ContourOf(obj);
                Point3D far = contour?.Edges.Select(x => x.P0).OrderByDescending(p => (new Vector3D(obj.OrigEdgeP1, p) - Vector3D.Dot(new Vector3D(obj.OrigEdgeP1, p), axis1) * axis1).Length).FirstOrDefault();
                axis2 = far == null ? null : Unit(new Vector3D(obj.OrigEdgeP1, far) - Vector3D.Dot(new Vector3D(obj.OrigEdgeP1, far), axis1) * axis1);
                if (axis2 == null)
                    return null;
            }
            double t = Vector3D.Dot(new Vector3D(b1, obj.OrigEdgeP1), edge3D);
            Piece piece = new Piece()
            {
                Obj = obj,
                O = obj.OrigEdgeP1,
                E1 = axis1,
                E2 = axis2,
                Q = e1 + t * edgeFlat,
                F1 = Vector3D.Dot(axis1, edge3D) >= 0 ? edgeFlat : -1 * edgeFlat,
                F2 = d
            };
            MapOutline(piece);
            return piece;
        }

        private static Vector3D Unit(Vector3D v)
        {
            if (v == null || v.Length < 1e-9)
                return null;
            Vector3D u = v.Clone() as Vector3D;
            u.Normalize();
            return u;
        }

        private static bool Same(Point3D a, Point3D b)
        {
            return a.DistanceTo(b) < 1e-3;
        }

        /// <summary>
        /// The outer outline: the edges of all laid pieces, less the parts where two pieces meet along a
        /// line, joined into loops; the loop of largest area is the outline, any other goes with the inner
        /// contours.
        /// </summary>
        private void BuildOutline(List<Piece> pieces)
        {
            List<Edge> edges = new List<Edge>();
            for (int i = 0; i < pieces.Count; i++)
            {
                foreach (Edge e in pieces[i].Outline)
                {
                    if (e.PM != null)
                    {
                        edges.Add(e);
                        continue;
                    }
                    Vector3D v = new Vector3D(e.P0, e.P1);
                    double dLength = v.Length;
                    if (dLength < dTol)
                        continue;
                    v.Normalize();
                    List<double[]> covered = new List<double[]>();
                    for (int j = 0; j < pieces.Count; j++)
                    {
                        if (j == i)
                            continue;
                        foreach (Edge o in pieces[j].Outline.Where(o => o.PM == null))
                        {
                            if (Math.Abs(Vector3D.Cross(v, new Vector3D(e.P0, o.P0)).Z) > 1e-3 || Math.Abs(Vector3D.Cross(v, new Vector3D(e.P0, o.P1)).Z) > 1e-3)
                                continue;
                            double t0 = Vector3D.Dot(v, new Vector3D(e.P0, o.P0)), t1 = Vector3D.Dot(v, new Vector3D(e.P0, o.P1));
                            covered.Add(new[] { Math.Max(0, Math.Min(t0, t1)), Math.Min(dLength, Math.Max(t0, t1)) });
                        }
                    }
                    double tStart = 0;
                    foreach (double[] c in covered.Where(c => c[1] - c[0] > dTol).OrderBy(c => c[0]))
                    {
                        if (c[0] - tStart > 1e-3)
                            edges.Add(new Edge(e.P0 + tStart * v, e.P0 + c[0] * v));
                        tStart = Math.Max(tStart, c[1]);
                    }
                    if (dLength - tStart > 1e-3)
                        edges.Add(new Edge(e.P0 + tStart * v, e.P1));
                }
            }

            List<List<Edge>> loops = new List<List<Edge>>();
            while (edges.Count > 0)
            {
                List<Edge> loop = new List<Edge>() { edges[0] };
                edges.RemoveAt(0);
                while (!Same(loop.Last().P1, loop[0].P0))
                {
                    int k = edges.FindIndex(x => Same(x.P0, loop.Last().P1) || Same(x.P1, loop.Last().P1));
                    if (k < 0)
                        break;
                    loop.Add(Same(edges[k].P0, loop.Last().P1) ? edges[k] : edges[k].Reversed());
                    edges.RemoveAt(k);
                }
                loops.Add(loop);
            }
            if (loops.Count == 0)
                return;
            List<Edge> outer = loops.OrderByDescending(l => Math.Abs(Area(l))).First();
            Outline.AddRange(ToCurves(outer, false));
            foreach (List<Edge> loop in loops.Where(l => l != outer))
                InnerContours.AddRange(ToCurves(loop, true));
        }

        private static double Area(List<Edge> loop)
        {
            List<Point3D> points = loop.SelectMany(e => e.PM != null ? new[] { e.P0, e.PM } : new[] { e.P0 }).ToList();
            double dArea = 0;
            for (int i = 0; i < points.Count; i++)
            {
                Point3D p = points[i], q = points[(i + 1) % points.Count];
                dArea += p.X * q.Y - q.X * p.Y;
            }
            return dArea / 2;
        }

        /// <summary>
        /// Lines and arcs of a loop, lines in one line merged; a closed loop of arcs of one centre and
        /// radius (a round hole) becomes one circle when bCircles.
        /// </summary>
        private static List<ICurve> ToCurves(List<Edge> loop, bool bCircles)
        {
            List<Edge> merged = new List<Edge>();
            foreach (Edge e in loop)
            {
                Edge last = merged.LastOrDefault();
                if (last != null && last.PM == null && e.PM == null && Collinear(last, e))
                    last.P1 = e.P1;
                else
                    merged.Add(new Edge(e.P0, e.P1, e.PM));
            }
            if (merged.Count > 1 && merged[0].PM == null && merged.Last().PM == null && Collinear(merged.Last(), merged[0]) && Same(merged.Last().P1, merged[0].P0))
            {
                merged[0].P0 = merged.Last().P0;
                merged.RemoveAt(merged.Count - 1);
            }

            List<Arc> arcs = merged.Where(e => e.PM != null).Select(e => MakeArc(e)).ToList();
            if (bCircles && arcs.Count == merged.Count && arcs.Count > 0 && Same(merged.Last().P1, merged[0].P0)
                && arcs.All(a => Same(a.Center, arcs[0].Center) && Math.Abs(a.Radius - arcs[0].Radius) < 1e-3))
                return new List<ICurve>() { new Circle(Plane.XY, arcs[0].Center, arcs[0].Radius) };
            return merged.Select(e => e.PM != null ? (ICurve)MakeArc(e) : new Line(e.P0, e.P1)).ToList();
        }

        private static bool Collinear(Edge a, Edge b)
        {
            Vector3D u = new Vector3D(a.P0, a.P1), v = new Vector3D(b.P0, b.P1);
            return Math.Abs(Vector3D.Cross(u, v).Z) <= 1e-6 * u.Length * v.Length && Vector3D.Dot(u, v) > 0;
        }

        /// <summary>The arc through the three points, in the plane XY (counter-clockwise).</summary>
        private static Arc MakeArc(Edge e)
        {
            Arc arc = new Arc(e.P0, e.PM, e.P1);
            double dTurn = Vector3D.Cross(new Vector3D(e.P0, e.PM), new Vector3D(e.PM, e.P1)).Z;
            return dTurn >= 0 ? new Arc(Plane.XY, arc.Center, arc.Radius, e.P0, e.P1) : new Arc(Plane.XY, arc.Center, arc.Radius, e.P1, e.P0);
        }

        /// <summary>
        /// The entities of the flat pattern: outline and inner contours in the cut line type, bend lines in the
        /// line type the settings name for an inner (cota_ob) or outer (cota_ai) bend, else the bend line type.
        /// </summary>
        public List<Entity> GetEntities()
        {
            List<Entity> entities = new List<Entity>();
            foreach (ICurve curve in Outline.Concat(InnerContours))
                entities.Add(Colored(curve as Entity, eLineType.COUPE));
            foreach (Fold fold in Folds)
                entities.Add(Colored(fold.BendLine, GetBendLineType(fold.Inner)));
            return entities;
        }

        public static eLineType GetBendLineType(bool bInner)
        {
            int iLineType = bInner ? SettingsManager._settings.cota_ob : SettingsManager._settings.cota_ai;
            return Enum.IsDefined(typeof(eLineType), iLineType) && iLineType < LineTypesManager._lineTypes.Count ? (eLineType)iLineType : eLineType.PLIAGE;
        }

        private static Entity Colored(Entity entity, eLineType lineType)
        {
            entity.ColorMethod = colorMethodType.byEntity;
            entity.Color = LineTypesManager.GetColor(lineType);
            return entity;
        }

        /// <summary>
        /// The bend file 002's UnfoldToPROfirst reads: one line per bend line in the bend line type, in the
        /// order of the entities, "angle R=radius V=die" (the die when the bend table has one).
        /// </summary>
        public void WriteBendFile(string sFileName)
        {
            List<string> lines = new List<string>();
            foreach (Fold fold in Folds.Where(f => GetBendLineType(f.Inner) == eLineType.PLIAGE))
            {
                string sLine = string.Format(CultureInfo.InvariantCulture, "{0:0.##} R={1:0.###}", fold.Angle, fold.Radius);
                if (fold.VE > 0)
                    sLine += string.Format(CultureInfo.InvariantCulture, " V={0:0.##}", fold.VE);
                lines.Add(sLine);
            }
            File.WriteAllLines(sFileName, lines);
        }
    }
}
