/*
 * Draws a sheet part and then paints its holes on top. Each override first lets the base writer
 * draw the part, then walks the sheet's holes. For each hole it builds one transformation per
 * head, fills the transformed hole contour with the hole brush, optionally strokes its outline,
 * and strokes the hole model's outer cuts with pens chosen by contour type. The two overrides draw
 * the same shapes: one builds a GraphicsPath and Region, the optimized one passes point arrays
 * straight to the graphics object.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using CAMData.CAMGeometry;
using CAMData.Data.Model;
using CAMData.Data.Model.Sheet;
using CAMData.Geometry.Classes;
using devDept.Geometry;

namespace CAMData.VectorGraphics
{
    public class EMFSheetWriter : EMFWriter
    {

        public EMFSheetWriter(string FilePath, PartGeometry geometry, EMFWriterOptions Options) : base(FilePath, geometry, Options)
        {
            
        }

        /// <summary>
        /// Calls the base drawing first, so holes are painted over whatever the base wrote for the
        /// part.
        /// </summary>
        protected override void DrawPart(DrawingContext drc)
        {
            base.DrawPart(drc);
            if (this._Geometry is SheetGeometry)
            {
                SheetGeometry ps = (SheetGeometry)this._Geometry;
                // A null or empty hole list leaves only the base output.
                if (ps != null && ps.Holes != null && ps.Holes.Count > 0)
                {
                    foreach (SheetHole sh in ps.Holes)
                    {
                        // Each head gives one copy of the hole, and Heads of 0 still draws a
                        // single copy. For example, Heads = 3 draws copies at Y offsets 0, Pitch
                        // and 2·Pitch.
                        for (int i = 1; i <= sh.Heads || (sh.Heads == 0.0d && i <= 1); i++)
                        {
                            // Order is scale, then rotate, then translate, the order in which
                            // NTransformationUtility splits a position, so scaling and rotation
                            // act about the hole's own origin.
                            Transformation t = new Transformation();
                            t.Identity();
                            // Angles within angular tolerance keep the identity. Otherwise the
                            // identity is replaced by a Z rotation, with the angle converted from
                            // degrees to radians.
                            if (Math.Abs(sh.Position.Angle) > NTolerance.AngularTolerance)
                                t = new Rotation(Utility.DegToRad(sh.Position.Angle), Vector3D.AxisZ);
                            // Scaling is added only when either factor differs from 1 beyond
                            // tolerance, and it is multiplied on the right of the rotation.
                            if (Math.Abs(sh.Position.Sx - 1.0d) > NTolerance.Tolerance
                                || Math.Abs(sh.Position.Sy - 1.0d) > NTolerance.Tolerance)
                                t = t * new Scaling(sh.Position.Sx, sh.Position.Sy, 1.0d);
                            // The translation is multiplied on the left, so it is applied last.
                            // For example, Ty = 5, Pitch = 20 and i = 3 place the copy at Y offset
                            // 45.
                            t = new Translation(sh.Position.Tx, sh.Position.Ty + (i - 1) * sh.Pitch, 0.0d) * t;

                            // TransformBy's result is not used, so it changes the contour itself.
                            // Cloning keeps the shared hole model untransformed, so each head
                            // starts from the original.
                            NCContour hole = sh.HoleModel.Hole.Clone() as NCContour;
                            hole.TransformBy(t);
                            // The contour is regenerated with the writer's parameters before it is
                            // turned into drawing points.
                            hole.Regen(RegenParameters);
                            using (GraphicsPath path = new GraphicsPath())
                            {
                                path.AddLines(GetDrawingContour(hole, drc));
                                // The Region made from the closed path gives the filled interior
                                // of the hole.
                                using (Region rgn = new Region(path))
                                {
                                    drc.mg.FillRegion(drc.HoleBrush, rgn);
                                    rgn.Dispose();
                                }
                                // When DrawOutline is set, the outline is stroked over the fill,
                                // with a pen that depends on the contour type.
                                if (this._Options.DrawOutline)
                                    drc.mg.DrawPath(drc.GetPen(hole.Type), path);
                            }

                            // Outer cuts reuse the hole's transformation so they stay aligned with
                            // it. They are only stroked, never filled, and are drawn whether or
                            // not DrawOutline is set.
                            if (sh.HoleModel.OuterCuts != null && sh.HoleModel.OuterCuts.Count > 0)
                            {
                                foreach (NCContour ct in sh.HoleModel.OuterCuts)
                                {
                                    hole = ct.Clone() as NCContour;
                                    hole.TransformBy(t);
                                    using (GraphicsPath path = new GraphicsPath())
                                    {
                                        path.AddLines(GetDrawingContour(hole, drc));
                                        drc.mg.DrawPath(drc.GetPen(hole.Type), path);
                                    }
                                }
                            }


                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same loop and transformation as DrawPart, but skips the GraphicsPath and Region
        /// objects.
        /// </summary>
        protected override void DrawPartOptimized(DrawingContext drc)
        {
            base.DrawPartOptimized(drc);
            if (this._Geometry is SheetGeometry)
            {
                SheetGeometry ps = (SheetGeometry)this._Geometry;
                if (ps != null && ps.Holes != null && ps.Holes.Count > 0)
                {
                    foreach (SheetHole sh in ps.Holes)
                    {
                        for (int i = 1; i <= sh.Heads || (sh.Heads == 0.0d && i <= 1); i++)
                        {
                            Transformation t = new Transformation();
                            t.Identity();
                            if (Math.Abs(sh.Position.Angle) > NTolerance.AngularTolerance)
                                t = new Rotation(Utility.DegToRad(sh.Position.Angle), Vector3D.AxisZ);
                            if (Math.Abs(sh.Position.Sx - 1.0d) > NTolerance.Tolerance
                                || Math.Abs(sh.Position.Sy - 1.0d) > NTolerance.Tolerance)
                                t = t * new Scaling(sh.Position.Sx, sh.Position.Sy, 1.0d);
                            t = new Translation(sh.Position.Tx, sh.Position.Ty + (i - 1) * sh.Pitch, 0.0d) * t;

                            NCContour hole = sh.HoleModel.Hole.Clone() as NCContour;
                            hole.TransformBy(t);
                            hole.Regen(RegenParameters);
                            // A single point array serves both the polygon fill and the outline
                            // lines.
                            PointF[] outline = GetDrawingContour(hole, drc);
                            drc.mg.FillPolygon(drc.HoleBrush, outline);
                            if (this._Options.DrawOutline)
                                drc.mg.DrawLines(drc.GetPen(hole.Type), outline);

                            if (sh.HoleModel.OuterCuts != null && sh.HoleModel.OuterCuts.Count > 0)
                            {
                                foreach (NCContour ct in sh.HoleModel.OuterCuts)
                                {
                                    hole = ct.Clone() as NCContour;
                                    hole.TransformBy(t);
                                    outline = GetDrawingContour(hole, drc);
                                    drc.mg.DrawLines(drc.GetPen(hole.Type), outline);
                                }
                            }


                        }
                    }
                }
            }
        }
    }
}
