using System;
using System.Collections.Generic;
using System.Linq;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;

using UnfoldFileFormat;
using UnfoldSettings;

namespace RalnefenUnfoldCore
{
    /// <summary>
    /// The views file of the four-view layout (WOptions' LayOutType and views), which 002's UnfoldToPROfirst
    /// inserts beside the unfold (View1): the outlines of the folded design projected in View2 (the front
    /// view), View3 (the side view the projection of the options gives: the left view for European, the
    /// right view for American) and View4 (an isometric view), side by side, each fold bent on its radius.
    /// Hidden lines are neither removed nor dashed: that is a renderer's work. 002's Insert4Views moves the
    /// views (its block's base point) so that their centre lies right of the unfold's, by 1.1 times their
    /// half width, the unfold's half width and two text heights; the views are laid with their centre on the
    /// unfold's (in X).
    /// </summary>
    public static class FourViews
    {
        public static void Write(IList<ProcSurfaceObject> objects, IList<Entity> unfold, string sFileName)
        {
            List<Point3D[]> segments = new List<Point3D[]>();
            foreach (ProcSurfaceObject obj in objects.Where(o => o != null))
            {
                CustomContour ext = obj.ExtContourAdapt != null && obj.ExtContourAdapt.Edges.Count > 0 ? obj.ExtContourAdapt : obj.ExtContourOrig;
                foreach (CustomContour contour in new[] { ext }.Concat(obj.IntContour).Where(c => c != null))
                    foreach (CustomEdge edge in contour.Edges)
                        segments.AddRange(obj.FoldingObject ? Segments(edge).SelectMany(s => Bent(obj, s)) : Segments(edge));
            }

            bool bAmerican = SettingsManager.LayoutView2 == ViewType.American;
            double dCos = Math.Cos(Math.PI / 6), dSin = Math.Sin(Math.PI / 6);
            List<Func<Point3D, Point3D>> views = new List<Func<Point3D, Point3D>>()
            {
                p => new Point3D(p.X, p.Z, 0),
                p => bAmerican ? new Point3D(p.Y, p.Z, 0) : new Point3D(-p.Y, p.Z, 0),
                p => new Point3D((p.X - p.Y) * dCos, (p.X + p.Y) * dSin + p.Z, 0)
            };

            List<Entity> entities = new List<Entity>();
            double dX = 0;
            foreach (Func<Point3D, Point3D> view in views)
            {
                List<Line> lines = segments.Select(s => new Line(view(s[0]), view(s[1]))).Where(l => l.Length() > 1e-6).ToList();
                if (lines.Count == 0)
                    continue;
                double dMinX = lines.Min(l => Math.Min(l.StartPoint.X, l.EndPoint.X)), dMaxX = lines.Max(l => Math.Max(l.StartPoint.X, l.EndPoint.X));
                double dGap = 0.1 * (dMaxX - dMinX) + 10;
                foreach (Line line in lines)
                {
                    line.Translate(dX - dMinX, 0, 0);
                    line.ColorMethod = colorMethodType.byEntity;
                    line.Color = LineTypesManager.GetColor(eLineType.QUATRE_VUES);
                    entities.Add(line);
                }
                dX += dMaxX - dMinX + dGap;
            }
            devDept.Eyeshot.Environment.EvaluateBoundingBox(unfold, out Point3D unfoldMin, out Point3D unfoldMax);
            devDept.Eyeshot.Environment.EvaluateBoundingBox(entities, out Point3D viewsMin, out Point3D viewsMax);
            if (unfoldMin != null && viewsMin != null)
                entities.ForEach(e => e.Translate((unfoldMin.X + unfoldMax.X - viewsMin.X - viewsMax.X) / 2, 0, 0));
            FileManagement.Delete(sFileName);
            new WriteAutodesk(new WriteAutodeskParams(entities, new LayerKeyedCollection(), new BlockKeyedCollection()), sFileName).DoWork();
        }

        /// <summary>
        /// A straight piece of a fold's flat strip in eight, bent as 001 bends the strip onto the fold's
        /// cylinder (ProcSurfaceObject.createSurfaceTrimedFolding): a point at distance s from the fold's edge
        /// turns by s / radius about the axis, which is the edge moved by the radius along the parent's depth
        /// (against it for a fold on the parent's base face).
        /// </summary>
        private static IEnumerable<Point3D[]> Bent(ProcSurfaceObject fold, Point3D[] piece)
        {
            Vector3D toAxis = ProcSurfaceObjectList.getProcSurfObjDepthDirection(fold.ParentBlockName);
            if (fold.IsInteriorParentOriented())
                toAxis.Negate();
            toAxis.Length = fold.Radius;
            Segment3D edge = new Segment3D(fold.OrigEdgeP1, fold.OrigEdgeP2);
            Func<Point3D, Point3D> bend = p =>
            {
                Point3D q = p.ProjectTo(edge);
                q.TransformBy(new Rotation(-q.DistanceTo(p) / fold.Radius, fold.OrigEdgeP1 + toAxis, fold.OrigEdgeP2 + toAxis));
                return q;
            };
            Vector3D step = new Vector3D(piece[0], piece[1]) / 8;
            for (int i = 0; i < 8; i++)
                yield return new[] { bend(piece[0] + i * step), bend(piece[0] + (i + 1) * step) };
        }

        /// <summary>An edge as straight pieces: a line, an arc in eight, a curve through its points.</summary>
        private static IEnumerable<Point3D[]> Segments(CustomEdge edge)
        {
            if (edge.IEdgeType == EdgeType.Arc && edge.PM != null)
            {
                Arc arc = new Arc(edge.P0, edge.PM, edge.P1);
                for (int i = 0; i < 8; i++)
                    yield return new[] { arc.PointAt(arc.Domain.t0 + arc.Domain.Length * i / 8), arc.PointAt(arc.Domain.t0 + arc.Domain.Length * (i + 1) / 8) };
            }
            else if (edge.IEdgeType == EdgeType.Curve && edge.Points != null && edge.Points.Count > 1)
            {
                for (int i = 0; i + 1 < edge.Points.Count; i++)
                    yield return new[] { edge.Points[i], edge.Points[i + 1] };
            }
            else if (edge.P0 != null && edge.P1 != null)
                yield return new[] { edge.P0, edge.P1 };
        }
    }
}
