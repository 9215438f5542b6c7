/*
 * Renders a part's cut geometry into a Windows enhanced metafile (EMF) on disk, as a background
 * work unit whose DoWork reports success as a bool result. WriteEMF first finds the drawing extent
 * from the external contour plus any optional open, lead and machining contours. It then derives a
 * scale that grows with the square root of part size and records into a millimetre-based GDI+
 * metafile centred on the origin. One of two drawing passes, DrawPart or DrawPartOptimized, paints
 * fill, holes, markings, text and tool-path contours in a fixed back-to-front order. Both passes
 * draw through a DrawingContext that carries the scale and offset and creates one pen or brush per
 * colour group on first use. The finished metafile is copied to the output path through gdi32, and
 * its handles are then freed.
 */
using CAMData.CAMGeometry;
using CAMData.Data.Model;
using devDept;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Point = System.Drawing.Point;
using DrPoint = devDept.Geometry.Point3D;

namespace CAMData.VectorGraphics
{
    /// <summary>
    /// Export unit built from an output path, geometry and options. Subclasses can change what is
    /// painted by overriding DrawPart or DrawPartOptimized, which are protected virtual and receive
    /// the shared DrawingContext.
    /// </summary>
    public class EMFWriter : WorkUnit
    {
        /// <summary>
        /// Target file. Any existing file at this path is deleted before the metafile is written,
        /// so a run that fails after that point leaves no file there.
        /// </summary>
        private string _OutputPath;
        /// <summary>
        /// Geometry read by every drawing pass. WriteEMF returns false if it is null, has no
        /// Contours or has no External contour.
        /// </summary>
        protected PartGeometry _Geometry;
        /// <summary>
        /// Selects which groups are drawn, their colours and fonts, and which of the two drawing
        /// passes runs.
        /// </summary>
        protected EMFWriterOptions _Options;
        private BackgroundWorker _Worker;
        private DoWorkEventArgs _DoWorkEventArgs;

        #region External Method
        /// <summary>
        /// Win32 call that writes an in-memory enhanced metafile to a file and returns a new handle
        /// to the copy, or zero on failure. WriteEMF uses the zero test as its success flag.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern IntPtr CopyEnhMetaFile(IntPtr hemfSrc, string lpszFile);
        /// <summary>
        /// Frees a metafile handle. It releases memory only and leaves the written file in place.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern bool DeleteEnhMetaFile(IntPtr hemf);
        #endregion

        /// <summary>
        /// Near/Near alignment makes DrawString treat the anchor point as the top-left corner of
        /// the text layout. The text methods rely on this when they raise the anchor by one text
        /// height.
        /// </summary>
        private StringFormat _StdStringFmt = new StringFormat() { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Near };

        public RegenParams RegenParameters { get; set; } = null;

        #region Constructors
        /// <summary>
        /// Only stores the references. Nothing is validated or drawn until DoWork runs.
        /// </summary>
        public EMFWriter(string FilePath, PartGeometry geometry, EMFWriterOptions Options)
        {
            _OutputPath = FilePath;
            _Geometry = geometry;
            _Options = Options;
        }
        #endregion Constructors

        /// <summary>
        /// Entry point called by the WorkUnit. It puts the bool from WriteEMF into
        /// doWorkEventArgs.Result; when the args are null, the result is simply discarded.
        /// </summary>
        protected override void DoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            _Worker = worker;

            var retVal = false;
            _DoWorkEventArgs = doWorkEventArgs;

            retVal = WriteEMF();

            if (doWorkEventArgs != null)
                doWorkEventArgs.Result = retVal;
        }


        /// <summary>
        /// Grows the running box in place, axis by axis, to include one contour's BoxMin and
        /// BoxMax. A contour whose box already lies inside leaves both points unchanged. Example: a
        /// running X range of 0..100 and a contour X range of -5..40 give -5..100.
        /// </summary>
        private void CheckContourBox(NCContour contour, ref DrPoint BoxMin, ref DrPoint BoxMax)
        {
            if (contour.BoxMin.X < BoxMin.X)
                BoxMin.X = contour.BoxMin.X;

            if (contour.BoxMin.Y < BoxMin.Y)
                BoxMin.Y = contour.BoxMin.Y;

            if (contour.BoxMin.Z < BoxMin.Z)
                BoxMin.Z = contour.BoxMin.Z;

            if (contour.BoxMax.X > BoxMax.X)
                BoxMax.X = contour.BoxMax.X;

            if (contour.BoxMax.Y > BoxMax.Y)
                BoxMax.Y = contour.BoxMax.Y;

            if (contour.BoxMax.Z > BoxMax.Z)
                BoxMax.Z = contour.BoxMax.Z;
        }

        /// <summary>
        /// Starts from the External contour's box and widens it only with geometry drawn beyond the
        /// outline: open-open contours always, forced lead-ins and lead-outs when DrawLeadIn is
        /// set, and machining fragments of cut contours when DrawMachining is set. Holes, marking
        /// contours and text are not added. Any of them lying outside the result can reach past the
        /// 5% frame margin.
        /// </summary>
        private void ComputeBoundingBox(out DrPoint BoxMin, out DrPoint BoxMax)
        {
            // New points copy the coordinates, so the later in-place growth leaves the External
            // contour's own box values unchanged.
            BoxMin = new DrPoint(_Geometry.External.BoxMin.X, _Geometry.External.BoxMin.Y, _Geometry.External.BoxMin.Z);
            BoxMax = new DrPoint(_Geometry.External.BoxMax.X, _Geometry.External.BoxMax.Y, _Geometry.External.BoxMax.Z);

            // OpenOpen is null-checked. Contours is used without a check here because WriteEMF has
            // already read its Count.
            if (_Geometry.OpenOpen != null)
                foreach (var contour in _Geometry.OpenOpen)
                    CheckContourBox(contour, ref BoxMin, ref BoxMax);

            // Leads are taken from every contour here, without the IsCutted and type filter that
            // the drawing passes apply to them.
            if (_Options.DrawLeadIn)
            {
                foreach (var contour in _Geometry.Contours)
                {
                    if (contour.ForcedLeadIn != null)
                        CheckContourBox(contour.ForcedLeadIn, ref BoxMin, ref BoxMax);

                    if (contour.ForcedLeadOut != null)
                        CheckContourBox(contour.ForcedLeadOut, ref BoxMin, ref BoxMax);
                }
            }

            if (_Options.DrawMachining)
            {
                // Only contours flagged IsCutted that have a Fragments list contribute, the same
                // filter the drawing passes use for machining.
                foreach (var fragments in _Geometry.Contours.Where(x => x.IsCutted && x.Fragments != null).Select(x => x.Fragments))
                    foreach (var fragment in fragments)
                        CheckContourBox(fragment, ref BoxMin, ref BoxMax);
            }
        }

        /// <summary>
        /// Fast pass, used when OptimizeDrawing is on and HoleFillColor is fully opaque. It fills
        /// the outer polygon with the part brush, then paints each hole over it with the hole
        /// brush, so the opaque hole colour covers the part fill. Every outline is an open polyline
        /// from DrawLines: the segment from the last vertex back to the first appears only if the
        /// vertex list repeats its start. Groups are painted in the order listed, so later ones lie
        /// on top.
        /// </summary>
        protected virtual void DrawPartOptimized(DrawingContext drc)
        {
            // Hole outline threshold. At -1, every hole is outlined when part and hole colours
            // match. When they differ, a hole whose box diagonal is at most 3% of RefSize is
            // filled but not stroked. Example: RefSize 200 gives 6, so a hole with a box diagonal
            // of 5 gets no outline.
            var defaultPenSize = -1.0d;

            // ToArgb compares only the colour value, not named-colour identity.
            if (_Options.PartFillColor.ToArgb() != _Options.HoleFillColor.ToArgb())
            {
                defaultPenSize = drc.RefSize * 0.03;
            }

            PointF[] gd = GetDrawingContour(_Geometry.External, drc);
            drc.mg.FillPolygon(drc.PartBrush, gd);

            // External and Internal share CutPen in GetPen, so outer and hole outlines both use
            // the cut colour.
            if (_Options.DrawOutline)
                drc.mg.DrawLines(drc.GetPen(ContourType.External), gd);

            foreach (var ctr in _Geometry.InternalContours)
            {
                gd = GetDrawingContour(ctr, drc);
                drc.mg.FillPolygon(drc.HoleBrush, gd);

                // With defaultPenSize at -1, any hole with a non-negative diagonal passes this
                // test.
                if (_Options.DrawOutline && ctr.BoxSize.Diagonal > defaultPenSize)
                    drc.mg.DrawLines(drc.GetPen(ContourType.External), gd);
            }

            // Marking contours are drawn whatever DrawMarking says. That flag gates only the cut
            // marking-area contours and the text below.
            foreach (var ctr in _Geometry.Marking)
            {
                gd = GetDrawingContour(ctr, drc);
                drc.mg.DrawLines(drc.GetPen(ctr.Type), gd);
            }

            if (_Options.DrawMarking)
            {
                // Marking area and reference contours are taken from Contours, filtered to
                // IsCutted, and share the MarkingAera pen.
                foreach (var ctr in _Geometry.Contours.Where(x => x.IsCutted && (x.Type == ContourType.MarkingAera || x.Type == ContourType.MarkingReference)))
                {
                    gd = GetDrawingContour(ctr, drc);
                    drc.mg.DrawLines(drc.GetPen(ctr.Type), gd);
                }

                if (_Geometry.AlphaNumSimple != null)
                {
                    foreach (Text txt in _Geometry.AlphaNumSimple)
                        this.DrawSimpleTextMarking(txt, drc);
                }

                if (_Geometry.AlphaNumMulti != null)
                {
                    foreach (var txt in _Geometry.AlphaNumMulti)
                        this.DrawMultilineTextMarking(txt, drc);
                }
            }

            // Comments are drawn only when the option is set and the list exists.
            if (_Options.DrawComments && _Geometry.Comments != null)
            {
                foreach (Text txt in _Geometry.Comments)
                {
                    this.DrawComments(txt, drc);
                }
            }

            // Open, open-closed and common-cut contours share the open pen.
            foreach (var ctr in _Geometry.Contours.Where(x => x.IsCutted &&
                    (x.Type == ContourType.OpenClosed ||
                     x.Type == ContourType.OpenOpen ||
                     x.Type == ContourType.CommonCut)))
            {
                gd = GetDrawingContour(ctr, drc);
                drc.mg.DrawLines(drc.GetPen(ctr.Type), gd);
            }

            // Evt600, Evt610, Welding and the Preselection groups are drawn regardless of options.
            // Each contour's own Type picks the pen, so a contour whose Type has no case in GetPen
            // gets the default colour.
            foreach (var ctr in _Geometry.Evt600)
            {
                gd = GetDrawingContour(ctr, drc);
                drc.mg.DrawLines(drc.GetPen(ctr.Type), gd);
            }

            foreach (var ctr in _Geometry.Evt610)
            {
                gd = GetDrawingContour(ctr, drc);
                drc.mg.DrawLines(drc.GetPen(ctr.Type), gd);
            }

            foreach (var ctr in _Geometry.Welding)
            {
                gd = GetDrawingContour(ctr, drc);
                drc.mg.DrawLines(drc.GetPen(ctr.Type), gd);
            }

            foreach (var ctr in _Geometry.Preselection6)
            {
                gd = GetDrawingContour(ctr, drc);
                drc.mg.DrawLines(drc.GetPen(ctr.Type), gd);
            }

            foreach (var ctr in _Geometry.Preselection7)
            {
                gd = GetDrawingContour(ctr, drc);
                drc.mg.DrawLines(drc.GetPen(ctr.Type), gd);
            }

            foreach (var ctr in _Geometry.Preselection11)
            {
                gd = GetDrawingContour(ctr, drc);
                drc.mg.DrawLines(drc.GetPen(ctr.Type), gd);
            }

            foreach (var ctr in _Geometry.Preselection12)
            {
                gd = GetDrawingContour(ctr, drc);
                drc.mg.DrawLines(drc.GetPen(ctr.Type), gd);
            }

            if (_Options.DrawBevel)
            {
                throw new NotImplementedException("Bevel drawing not implemented");
            }

            // Bending lines come after the other tool contours, so they paint over them.
            foreach (var ctr in _Geometry.Contours.Where(x => x.IsCutted && x.Type == ContourType.Bending))
            {
                gd = GetDrawingContour(ctr, drc);
                drc.mg.DrawLines(drc.GetPen(ctr.Type), gd);
            }

            // For each cut outer or hole contour, a forced lead-in is drawn as a polyline. Without
            // one, its StartPosition is marked with a small circle in the lead-in colour. Forced
            // lead-outs follow. Lead polylines take their pen from the lead contour's own Type.
            if (_Options.DrawLeadIn)
            {
                foreach (var ctr in _Geometry.Contours
                                                .Where(x => x.IsCutted && 
                                                        ((x.Type == ContourType.Internal || x.Type == ContourType.External) && x.ForcedLeadIn != null))
                                                .Select(x => x.ForcedLeadIn))
                {
                    gd = GetDrawingContour(ctr, drc);
                    drc.mg.DrawLines(drc.GetPen(ctr.Type), gd);
                }

                // A StartPosition circle is drawn only where no forced lead-in exists, so each cut
                // contour shows either the lead-in path or the circle, not both.
                foreach (var pt in _Geometry.Contours
                                                .Where(x => x.IsCutted && (x.Type == ContourType.Internal || x.Type == ContourType.External) &&
                                                            x.ForcedLeadIn == null && x.StartPosition != null)
                                                .Select(x => x.StartPosition))
                    DrawPoint(pt, drc.GetPen(ContourType.LeadIn), drc);

                foreach (var ctr in _Geometry.Contours
                                                .Where(x => x.IsCutted && (x.Type == ContourType.Internal || x.Type == ContourType.External) && x.ForcedLeadOut != null)
                                                .Select(x => x.ForcedLeadOut))
                {
                    gd = GetDrawingContour(ctr, drc);
                    drc.mg.DrawLines(drc.GetPen(ctr.Type), gd);
                }
            }

            // Each fragment's own Type selects its pen.
            if (_Options.DrawMachining)
            {
                foreach (var fragments in _Geometry.Contours
                                                    .Where(x => x.IsCutted && x.Fragments != null)
                                                    .Select(x => x.Fragments))
                {
                    foreach (var ctr in fragments)
                    {
                        gd = GetDrawingContour(ctr, drc);
                        drc.mg.DrawLines(drc.GetPen(ctr.Type), gd);
                    }
                }
            }

        }

        /// <summary>
        /// Default pass, used when OptimizeDrawing is off or HoleFillColor has any transparency;
        /// the default Transparent hole colour selects it. Outer and hole fills go through regions,
        /// so holes can be left truly empty instead of painted over. The other groups match the
        /// optimized pass, except that Evt600 and Evt610 are closed polygons and the Welding and
        /// Preselection groups are not drawn. Each GraphicsPath and Region is disposed right after
        /// use.
        /// </summary>
        protected virtual void DrawPart(DrawingContext drc)
        {
            // With a transparent background, the holes join the outer polygon in one path. The
            // path's default alternate fill mode leaves each hole unfilled in the region, so
            // whatever lies beneath the EMF shows through.
            var gp = new GraphicsPath();
            gp.AddPolygon(GetDrawingContour(_Geometry.External, drc));
            // Color equality also compares named-colour identity. Only Color.Transparent itself,
            // not another zero-alpha colour, counts as transparent here and at the later check.
            if(_Options.BackgroundColor == Color.Transparent)
            {
                foreach (var ctr in _Geometry.InternalContours)
                    gp.AddPolygon(GetDrawingContour(ctr, drc));
            }
           
            var r = new System.Drawing.Region(gp);
            drc.mg.FillRegion(drc.PartBrush, r);
            r.Dispose();
            
            // The outline strokes the whole path. With a transparent background this includes the
            // hole borders; otherwise holes are stroked in the loop below.
            if (_Options.DrawOutline)
                drc.mg.DrawPath(drc.GetPen(ContourType.External), gp);
            gp.Dispose();

            // With an opaque background, each hole is filled separately with the hole brush over
            // the part fill and outlined on its own.
            if (_Options.BackgroundColor != Color.Transparent)
            {
                foreach (var ctr in _Geometry.InternalContours)
                {
                    var gpi = new GraphicsPath();
                    gpi.AddPolygon(GetDrawingContour(ctr, drc));
                    var ri = new System.Drawing.Region(gpi);
                    drc.mg.FillRegion(drc.HoleBrush, ri);
                    ri.Dispose();

                    if (_Options.DrawOutline)
                        drc.mg.DrawPath(drc.GetPen(ContourType.External), gpi);
                    gpi.Dispose();
                }
            }

            // Marking contours are drawn as open lines via AddLines, independent of DrawMarking.
            foreach (var ctr in _Geometry.Marking)
            {
                var gm = new GraphicsPath();
                gm.AddLines(GetDrawingContour(ctr, drc));
                drc.mg.DrawPath(drc.GetPen(ctr.Type), gm);
                gm.Dispose();
            }

            if (_Options.DrawMarking)
            {
                foreach (var ctr in _Geometry.Contours.Where(x => x.IsCutted && (x.Type == ContourType.MarkingAera || x.Type == ContourType.MarkingReference)))
                {
                    var gct = new GraphicsPath();
                    gct.AddLines(GetDrawingContour(ctr, drc));
                    drc.mg.DrawPath(drc.GetPen(ctr.Type), gct);
                    gct.Dispose();
                }

                if (_Geometry.AlphaNumSimple != null)
                {
                    foreach (Text txt in _Geometry.AlphaNumSimple)
                        this.DrawSimpleTextMarking(txt, drc);
                }

                if (_Geometry.AlphaNumMulti != null)
                {
                    foreach (var txt in _Geometry.AlphaNumMulti)
                        this.DrawMultilineTextMarking(txt, drc);
                }
            }

            if (_Options.DrawComments && _Geometry.Comments != null)
            {
                foreach (Text txt in _Geometry.Comments)
                    this.DrawComments(txt, drc);
            }

            foreach (var ctr in _Geometry.Contours
                .Where(x => x.IsCutted &&
                    (x.Type == ContourType.OpenClosed ||
                     x.Type == ContourType.OpenOpen ||
                     x.Type == ContourType.CommonCut)))
            {
                var gct = new GraphicsPath();
                gct.AddLines(GetDrawingContour(ctr, drc));
                drc.mg.DrawPath(drc.GetPen(ctr.Type), gct);
                gct.Dispose();
            }

            // Evt600 and Evt610 use AddPolygon, which closes each figure, unlike the open AddLines
            // paths of the other groups.
            foreach (var ctr in _Geometry.Evt600)
            {
                var gct = new GraphicsPath();
                gct.AddPolygon(GetDrawingContour(ctr, drc));
                drc.mg.DrawPath(drc.GetPen(ctr.Type), gct);
                gct.Dispose();
            }

            foreach (var ctr in _Geometry.Evt610)
            {
                var gct = new GraphicsPath();
                gct.AddPolygon(GetDrawingContour(ctr, drc));
                drc.mg.DrawPath(drc.GetPen(ctr.Type), gct);
                gct.Dispose();
            }

            if (_Options.DrawBevel)
            {
                throw new NotImplementedException("Bevel drawing not implemented");
            }

            foreach (var ctr in _Geometry.Contours.Where(x => x.IsCutted && x.Type == ContourType.Bending))
            {
                var gct = new GraphicsPath();
                gct.AddLines(GetDrawingContour(ctr, drc));
                drc.mg.DrawPath(drc.GetPen(ctr.Type), gct);
                gct.Dispose();
            }

            // Same lead-in, start-point and lead-out rules as in the optimized pass, drawn through
            // paths.
            if (_Options.DrawLeadIn)
            {
                foreach (var ctr in _Geometry.Contours
                                                .Where(x => x.IsCutted &&
                                                        ((x.Type == ContourType.Internal || x.Type == ContourType.External) && x.ForcedLeadIn != null))
                                                .Select(x => x.ForcedLeadIn))
                {
                    var gct = new GraphicsPath();
                    gct.AddLines(GetDrawingContour(ctr, drc));
                    drc.mg.DrawPath(drc.GetPen(ctr.Type), gct);
                    gct.Dispose();
                }

                foreach (var pt in _Geometry.Contours
                                                .Where(x => x.IsCutted && (x.Type == ContourType.Internal || x.Type == ContourType.External) &&
                                                            x.ForcedLeadIn == null && x.StartPosition != null)
                                                .Select(x => x.StartPosition))
                    DrawPoint(pt, drc.GetPen(ContourType.LeadIn), drc);

                foreach (var ctr in _Geometry.Contours
                                                .Where(x => x.IsCutted && (x.Type == ContourType.Internal || x.Type == ContourType.External) && x.ForcedLeadOut != null)
                                                .Select(x => x.ForcedLeadOut))
                {
                    var gct = new GraphicsPath();
                    gct.AddLines(GetDrawingContour(ctr, drc));
                    drc.mg.DrawPath(drc.GetPen(ctr.Type), gct);
                    gct.Dispose();
                }
            }

            // Machining fragments of cut contours, each drawn with the pen for its own Type.
            if (_Options.DrawMachining)
            {
                foreach (var fragments in _Geometry.Contours
                                                    .Where(x => x.IsCutted && x.Fragments != null)
                                                    .Select(x => x.Fragments))
                {
                    foreach (var ctr in fragments)
                    {
                        var gct = new GraphicsPath();
                        gct.AddLines(GetDrawingContour(ctr, drc));
                        drc.mg.DrawPath(drc.GetPen(ctr.Type), gct);
                        gct.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Maps model vertices into page millimetres as x' = x*Scale + CenterDeltaPos.X and y' =
        /// -y*Scale - CenterDeltaPos.Y. This flips Y, because page Y grows downward, and moves the
        /// box centre to the origin of the metafile frame. Example: Scale 2 and box centre (10, 5)
        /// give CenterDeltaPos (-20, -10), so vertex (10, 5) maps to (0, 0) and (15, 5) maps to
        /// (10, 0). A null Vertices list yields an empty array.
        /// </summary>
        protected PointF[] GetDrawingContour(NCContour ctr, DrawingContext drc)
        {
            List<PointF> retArr = new List<PointF>();

            if (ctr.Vertices != null)
            {
                foreach (var pt in ctr.Vertices)
                {
                    retArr.Add(new PointF((float)(pt.X * drc.Scale) + drc.CenterDeltaPos.X,
                                          (float)(-pt.Y * drc.Scale) - drc.CenterDeltaPos.Y));

                }
            }

            return retArr.ToArray();
        }

        /// <summary>
        /// Marks a point with a circle whose diameter d is 2.5% of RefSize in model units. The
        /// ellipse's top-left corner is taken at (x - d/2, y + d/2) before the Y flip, so the
        /// circle is centred on the point. Example: RefSize 200 gives d = 5, which becomes a
        /// 5*Scale mm circle.
        /// </summary>
        private void DrawPoint(DrPoint pt, Pen pen, DrawingContext drc)
        {
            var ptSize = 0.025 * drc.RefSize;
            var drawPt = new System.Drawing.PointF((float)((pt.X - (ptSize / 2.0)) * drc.Scale) + drc.CenterDeltaPos.X,
                                                   (float)(-(pt.Y + (ptSize / 2.0)) * drc.Scale) - drc.CenterDeltaPos.Y);


            drc.mg.DrawEllipse(pen, drawPt.X, drawPt.Y, (float)(ptSize * drc.Scale), (float)(ptSize * drc.Scale));
        }

        /// <summary>
        /// Draws single-line marking text at its plane's orientation. The angle is negated because
        /// the Y flip reverses the sense of rotation, and rotations under half a degree are
        /// skipped. The anchor is raised one Height along the plane's Y axis; with Near/Near
        /// alignment that point is the layout's top-left, so the text extends back toward the
        /// insertion point. Font size is Height*Scale in millimetres, matching the page unit.
        /// </summary>
        private void DrawSimpleTextMarking(Text txt, DrawingContext drc)
        {
            double txtAng = -(txt.Plane.AxisX.AngleInXY * 180.0 / Math.PI);
            DrPoint txtLower = txt.InsertionPoint + txt.Height * txt.Plane.AxisY;
            PointF txtLowerPoint = new PointF((float)(txtLower.X * drc.Scale) + drc.CenterDeltaPos.X,
                                              (float)(-txtLower.Y * drc.Scale) - drc.CenterDeltaPos.Y);

            if (Math.Abs(txtAng) >= 0.5)
            {
                // Translating, rotating and translating back rotates about the anchor point
                // instead of the page origin.
                drc.mg.TranslateTransform(txtLowerPoint.X, txtLowerPoint.Y);
                drc.mg.RotateTransform((float)txtAng);
                drc.mg.TranslateTransform(-txtLowerPoint.X, -txtLowerPoint.Y);
            }
            Font txtTextFont = new Font(_Options.MarkingFontFamilyName, (float)(txt.Height * drc.Scale), GraphicsUnit.Millimeter);
            SizeF txtTextSize = drc.mg.MeasureString(txt.TextString, txtTextFont);

            drc.mg.DrawString(txt.TextString, txtTextFont, drc.MarkingBrush, txtLowerPoint, _StdStringFmt);
            // ResetTransform returns to identity rather than to any earlier transform, which
            // matches the identity transform the Graphics has during these passes.
            if (Math.Abs(txtAng) >= 0.5)
                drc.mg.ResetTransform();

            txtTextFont.Dispose();
        }

        /// <summary>
        /// Uses the same placement and rotation rules as DrawSimpleTextMarking, but with the
        /// comments font family and CommentsBrush.
        /// </summary>
        private void DrawComments(Text txt, DrawingContext drc)
        {
            double txtAng = -(txt.Plane.AxisX.AngleInXY * 180.0 / Math.PI);
            DrPoint txtLower = txt.InsertionPoint + txt.Height * txt.Plane.AxisY;
            PointF txtLowerPoint = new PointF((float)(txtLower.X * drc.Scale) + drc.CenterDeltaPos.X,
                                              (float)(-txtLower.Y * drc.Scale) - drc.CenterDeltaPos.Y);

            if (Math.Abs(txtAng) >= 0.5)
            {
                drc.mg.TranslateTransform(txtLowerPoint.X, txtLowerPoint.Y);
                drc.mg.RotateTransform((float)txtAng);
                drc.mg.TranslateTransform(-txtLowerPoint.X, -txtLowerPoint.Y);
            }
            Font txtTextFont = new Font(_Options.CommentsFontFamilyName, (float)(txt.Height * drc.Scale), GraphicsUnit.Millimeter);
            SizeF txtTextSize = drc.mg.MeasureString(txt.TextString, txtTextFont);

            drc.mg.DrawString(txt.TextString, txtTextFont, drc.CommentsBrush, txtLowerPoint, _StdStringFmt);
            if (Math.Abs(txtAng) >= 0.5)
                drc.mg.ResetTransform();

            txtTextFont.Dispose();
        }

        /// <summary>
        /// Uses the same placement and rotation as single-line text, with
        /// MultilineMarkingFontFamilyName and the marking brush. DrawString lays out any line
        /// breaks in TextString downward from the top-left anchor.
        /// </summary>
        private void DrawMultilineTextMarking(MultilineText txt, DrawingContext drc)
        {
            double txtAng = -(txt.Plane.AxisX.AngleInXY * 180.0 / Math.PI);
            DrPoint txtLower = txt.InsertionPoint + txt.Height * txt.Plane.AxisY;
            PointF txtLowerPoint = new PointF((float)(txtLower.X * drc.Scale) + drc.CenterDeltaPos.X,
                                              (float)(-txtLower.Y * drc.Scale) - drc.CenterDeltaPos.Y);

            if (Math.Abs(txtAng) >= 0.5)
            {
                drc.mg.TranslateTransform(txtLowerPoint.X, txtLowerPoint.Y);
                drc.mg.RotateTransform((float)txtAng);
                drc.mg.TranslateTransform(-txtLowerPoint.X, -txtLowerPoint.Y);
            }
            Font txtTextFont = new Font(_Options.MultilineMarkingFontFamilyName, (float)(txt.Height * drc.Scale), GraphicsUnit.Millimeter);
            SizeF txtTextSize = drc.mg.MeasureString(txt.TextString, txtTextFont);

            drc.mg.DrawString(txt.TextString, txtTextFont, drc.MarkingBrush, txtLowerPoint, _StdStringFmt);
            if (Math.Abs(txtAng) >= 0.5)
                drc.mg.ResetTransform();

            txtTextFont.Dispose();
        }

        /// <summary>
        /// Builds and saves the metafile. It returns true only when the gdi32 copy to the output
        /// path yields a handle. It returns false, leaving any existing file untouched, when the
        /// geometry is missing or the drawing extent is under 0.01.
        /// </summary>
        private bool WriteEMF()
        {
            var retValue = false;

            if (_Geometry == null || _Geometry.Contours.Count == 0 || _Geometry.External == null)
                return retValue;

            DrPoint BoxMin;
            DrPoint BoxMax;

            //Bounding Box di pezzo
            this.ComputeBoundingBox(out BoxMin, out BoxMax);

            // Pads X and Y on both sides by the first comment's height only. Example: an X range
            // of 0..100 with a first comment height of 5 becomes -5..105.
            if (_Options.DrawComments && _Geometry.Comments != null && _Geometry.Comments.Count > 0)
            {
                double txtSize = _Geometry.Comments[0].Height;
                BoxMin.X -= txtSize;
                BoxMin.Y -= txtSize;

                BoxMax.X += txtSize;
                BoxMax.Y += txtSize;
            }

            var factor = 1.0;

            // refSize is the larger of width and height. Z is tracked in the box but plays no part
            // in scaling.
            var refSize = Math.Max(BoxMax.X - BoxMin.X, BoxMax.Y - BoxMin.Y);
            if (refSize < 0.01)
                return retValue;

            // This factor makes the scaled extent refSize*factor equal sqrt(3000*refSize/1.05), so
            // page size grows with the square root of part size. Example: refSize 100 gives factor
            // ≈ 5.345 and an extent of ≈ 534.5 mm; refSize 1000 gives factor ≈ 1.690 and an extent
            // of ≈ 1690 mm.
            factor = Math.Sqrt(3.0 * 1000 * refSize / 1.05) / refSize;

            if (File.Exists(_OutputPath))
                File.Delete(_OutputPath);

            // The screen device context, from a null window handle, is the reference device for
            // the metafile. Its HDC is released only after the metafile is disposed.
            using (var gctx = Graphics.FromHwnd(IntPtr.Zero))
            {
                // The frame is a square with side 1.1 times the scaled extent, centred on the
                // origin, leaving a 5% margin on each side of the centred part. Example: an extent
                // of 534.5 gives a frame from about -294 to +294 mm.
                var mtfRect = new System.Drawing.RectangleF(
                    (float)(-0.55 * refSize * factor), (float)(-0.55 * refSize * factor),
                    (float)(1.1 * refSize * factor), (float)(1.1 * refSize * factor));

                using (var mtf = new Metafile(gctx.GetHdc(), mtfRect, MetafileFrameUnit.Millimeter, EmfType.EmfOnly))
                {
                    IntPtr hemf;
                    // Recording into the metafile ends when this Graphics is disposed, which
                    // happens before the handle is taken below.
                    using (Graphics g = Graphics.FromImage(mtf))
                    {
                        // The millimetre page unit matches the frame unit, so one drawing unit is
                        // one millimetre and Scale converts model units straight to millimetres.
                        g.PageUnit = GraphicsUnit.Millimeter;

                        var drc = new DrawingContext(g, _Options);
                        drc.BoxMin = BoxMin;
                        drc.BoxMax = BoxMax;
                        drc.Scale = factor;
                        drc.RefSize = refSize;
                        // The offset is the negative scaled box centre, truncated to whole
                        // millimetres by the Point conversion, so the part can sit up to just
                        // under 1 mm off centre.
                        drc.CenterDeltaPos = new System.Drawing.Point((int)(-factor * (BoxMin.X + BoxMax.X) / 2.0), (int)(-factor * (BoxMin.Y + BoxMax.Y) / 2.0));
                        // The context is disposed before the Graphics, which frees the pens and
                        // brushes it created; it does not dispose mg.
                        using (drc)
                        {
                            // The background fills the whole frame rectangle first, so everything
                            // drawn later paints over it.
                            if (_Options.BackgroundColor != Color.Transparent)
                                drc.mg.FillRectangle(drc.BackgroundBrush, mtfRect);

                            // Draws two one-unit white strokes, one down from the frame's top-left
                            // corner and one up from its bottom-right corner, so drawn content
                            // reaches both extremes of the frame.
                            Pen testPen = new Pen(Color.White);
                            Point tp1 = new Point((int)mtfRect.X, (int)mtfRect.Y);
                            Point tp2 = new Point((int)mtfRect.X, (int)mtfRect.Y + 1);
                            drc.mg.DrawLine(testPen, tp1, tp2);

                            tp1.X = (int)mtfRect.X + ((int)mtfRect.Width);
                            tp1.Y = (int)mtfRect.Y + (int)mtfRect.Height;
                            tp2.X = (int)mtfRect.X + ((int)mtfRect.Width);
                            tp2.Y = (int)mtfRect.Y + ((int)mtfRect.Height) - 1;
                            drc.mg.DrawLine(testPen, tp1, tp2);
                            testPen.Dispose();

                            // The optimized pass paints the part fill under every hole, so a hole
                            // colour with alpha below 255 sends drawing to the region-based pass
                            // instead.
                            if (!_Options.OptimizeDrawing || _Options.HoleFillColor.A < 255)
                                DrawPart(drc);
                            else
                                DrawPartOptimized(drc);
                        }
                    }

                    // The handle is taken from the finished metafile. CopyEnhMetaFile writes it to
                    // _OutputPath, and both handles are then freed.
                    hemf = mtf.GetHenhmetafile();

                    var newPath = CopyEnhMetaFile(hemf, _OutputPath);
                    retValue = newPath != IntPtr.Zero;

                    DeleteEnhMetaFile(hemf);
                    DeleteEnhMetaFile(newPath);
                }
                gctx.ReleaseHdc();
            }

            return retValue;
        }

        /// <summary>
        /// Drawing switches, colours and font names. The defaults turn OptimizeDrawing on but set a
        /// Transparent hole colour, which routes drawing to DrawPart until HoleFillColor is made
        /// opaque.
        /// </summary>
        public class EMFWriterOptions
        {
            public bool OptimizeDrawing { get; set; } = true;
            public bool DrawMachining { get; set; }
            public bool DrawOutline { get; set; } = true;

            public bool DrawMarking { get; set; } = true;
            public bool DrawBevel { get; set; }
            public bool DrawLeadIn { get; set; }
            public bool DrawComments { get; set; }

            public System.Drawing.Color PartFillColor { get; set; } = System.Drawing.Color.LightSteelBlue;
            public System.Drawing.Color HoleFillColor { get; set; } = System.Drawing.Color.Transparent;
            public System.Drawing.Color BackgroundColor { get; set; } = System.Drawing.Color.Transparent;

            public System.Drawing.Color CutColor { get; set; } = System.Drawing.Color.ForestGreen;
            public System.Drawing.Color MarkingColor { get; set; } = System.Drawing.Color.Red;
            public System.Drawing.Color OpenColor { get; set; } = System.Drawing.Color.Cyan;

            public System.Drawing.Color BendColor { get; set; } = System.Drawing.Color.Gold;
            public System.Drawing.Color LeadInColor { get; set; } = System.Drawing.Color.Orange;
            public System.Drawing.Color LeadOutColor { get; set; } = System.Drawing.Color.LightPink;
            public System.Drawing.Color Evt600Color { get; set; } = System.Drawing.Color.OrangeRed;
            public System.Drawing.Color Evt610Color { get; set; } = System.Drawing.Color.Firebrick;
            public System.Drawing.Color MarkingAeraColor { get; set; } = System.Drawing.Color.DarkRed;

            public System.Drawing.Color CommentsColor { get; set; } = System.Drawing.Color.Black;

            public System.Drawing.Color DefaultColor { get; set; } = System.Drawing.Color.Blue;

            public System.Drawing.Color WeldingColor { get; set; } = System.Drawing.Color.Yellow;

            public System.Drawing.Color Preselection6Color { get; set; } = System.Drawing.Color.LightGreen;
            public System.Drawing.Color Preselection7Color { get; set; } = System.Drawing.Color.DarkGreen;
            public System.Drawing.Color Preselection11Color { get; set; } = System.Drawing.Color.LightSkyBlue;
            public System.Drawing.Color Preselection12Color { get; set; } = System.Drawing.Color.DeepSkyBlue;

            public string MarkingFontFamilyName { get; set; } = "Arial";
            public string CommentsFontFamilyName { get; set; } = "Arial";
            public string MultilineMarkingFontFamilyName { get; set; } = "Dotrice";

        }

        /// <summary>
        /// Per-run drawing state: the target Graphics, the model-to-page Scale and CenterDeltaPos,
        /// and the box and RefSize used for size thresholds. It also holds pens and brushes,
        /// created on first request and freed in Dispose. It does not own mg.
        /// </summary>
        protected class DrawingContext : IDisposable
        {
            private Pen CutPen;
            private Pen MarkingPen;
            private Pen OpenPen;
            private Pen LeadInPen;
            private Pen LeadOutPen;
            private Pen Evt600Pen;
            private Pen Evt610Pen;
            private Pen DefaultPen;
            private Pen BendingPen;
            private Pen MarkingAeraPen;

            private Pen Preselection6Pen;
            private Pen Preselection7Pen;
            private Pen Preselection11Pen;
            private Pen Preselection12Pen;
            /// <summary>
            /// Pen used for Welding contours, despite its name.
            /// </summary>
            private Pen WeldingColor;


            private EMFWriterOptions _options;
            public DrPoint BoxMin { get; set; }
            public DrPoint BoxMax { get; set; }
            /// <summary>
            /// Scale, RefSize, the box and CenterDeltaPos are set by WriteEMF before any drawing
            /// call reads them.
            /// </summary>
            public double Scale { get; set; } = 1;
            public double RefSize { get; set; }

            public Point CenterDeltaPos { get; set; } = new Point(0, 0);

            public Graphics mg { get; private set; }

            private SolidBrush _PartBrush;
            private SolidBrush _HoleBrush;
            private SolidBrush _BackgroundBrush;
            private SolidBrush _MarkingBrush;
            private SolidBrush _CommentsBrush;

            /// <summary>
            /// Each brush is built from the options on first use, so a colour changed in the
            /// options afterwards has no effect on this context.
            /// </summary>
            public SolidBrush PartBrush
            {
                get
                {
                    if (_PartBrush == null)
                        _PartBrush = new SolidBrush(_options.PartFillColor);
                    return _PartBrush;
                }
            }

            public SolidBrush HoleBrush
            {
                get
                {
                    if (_HoleBrush == null)
                        _HoleBrush = new SolidBrush(_options.HoleFillColor);
                    return _HoleBrush;
                }
            }

            public SolidBrush BackgroundBrush
            {
                get
                {
                    if (_BackgroundBrush == null)
                        _BackgroundBrush = new SolidBrush(_options.BackgroundColor);
                    return _BackgroundBrush;
                }
            }

            public SolidBrush MarkingBrush
            {
                get
                {
                    if (_MarkingBrush == null)
                        _MarkingBrush = new SolidBrush(_options.MarkingColor);
                    return _MarkingBrush;
                }
            }

            public SolidBrush CommentsBrush
            {
                get
                {
                    if (_CommentsBrush == null)
                        _CommentsBrush = new SolidBrush(_options.CommentsColor);
                    return _CommentsBrush;
                }
            }


            public DrawingContext(Graphics g, EMFWriterOptions options)
            {
                _options = options;
                mg = g;
            }

            /// <summary>
            /// Maps a contour type to a pen in its group's option colour, creating each pen once
            /// and then reusing it. The pen is one unit wide, which is one millimetre at the
            /// millimetre page unit. Several types share a pen: External and Internal, the three
            /// open kinds, MarkingReference and MarkingAera, and Evt610 and Milling. Any other type
            /// gets DefaultColor.
            /// </summary>
            public Pen GetPen(ContourType strType)
            {
                Pen gp = null;
                switch (strType)
                {
                    case ContourType.External:
                    case ContourType.Internal:
                        if (CutPen == null)
                            CutPen = new Pen(_options.CutColor);
                        gp = CutPen;
                        break;

                    case ContourType.Marking:
                        if (MarkingPen == null)
                            MarkingPen = new Pen(_options.MarkingColor);
                        gp = MarkingPen;
                        break;

                    case ContourType.OpenOpen:
                    case ContourType.OpenClosed:
                    case ContourType.CommonCut:

                        if (OpenPen == null)
                            OpenPen = new Pen(_options.OpenColor);
                        gp = OpenPen;
                        break;

                    case ContourType.LeadIn:
                        if (LeadInPen == null)
                            LeadInPen = new Pen(_options.LeadInColor);
                        gp = LeadInPen;
                        break;

                    case ContourType.LeadOut:
                        if (LeadOutPen == null)
                            LeadOutPen = new Pen(_options.LeadOutColor);
                        gp = LeadOutPen;
                        break;

                    case ContourType.MarkingReference:
                    case ContourType.MarkingAera:
                        if (MarkingAeraPen == null)
                            MarkingAeraPen = new Pen(_options.MarkingAeraColor);
                        gp = MarkingAeraPen;
                        break;
                    case ContourType.Evt600:
                        if (Evt600Pen == null)
                            Evt600Pen = new Pen(_options.Evt600Color);
                        gp = Evt600Pen;
                        break;

                    case ContourType.Evt610:
                    case ContourType.Milling:
                        if (Evt610Pen == null)
                            Evt610Pen = new Pen(_options.Evt610Color);
                        gp = Evt610Pen;
                        break;

                    case ContourType.Bending:
                        if (BendingPen == null)
                            BendingPen = new Pen(_options.BendColor);
                        gp = BendingPen;
                        break;

                    case ContourType.Welding:
                        if (WeldingColor == null)
                            WeldingColor = new Pen(_options.WeldingColor);
                        gp = WeldingColor;
                        break;

                    case ContourType.Preselection6:
                        if (Preselection6Pen == null)
                            Preselection6Pen = new Pen(_options.Preselection6Color);
                        gp = Preselection6Pen;
                        break;

                    case ContourType.Preselection7:
                        if (Preselection7Pen == null)
                            Preselection7Pen = new Pen(_options.Preselection7Color);
                        gp = Preselection7Pen;
                        break;

                    case ContourType.Preselection11:
                        if (Preselection11Pen == null)
                            Preselection11Pen = new Pen(_options.Preselection11Color);
                        gp = Preselection11Pen;
                        break;

                    case ContourType.PReselection12:
                        if (Preselection12Pen == null)
                            Preselection12Pen = new Pen(_options.Preselection12Color);
                        gp = Preselection12Pen;
                        break;

                    default:
                        if (DefaultPen == null)
                            DefaultPen = new Pen(_options.DefaultColor);
                        gp = DefaultPen;
                        break;
                }

                return gp;
            }

            /// <summary>
            /// Disposes each pen and brush that was created. The Graphics passed in stays with its
            /// owner.
            /// </summary>
            public void Dispose()
            {
                if (CutPen != null)
                    CutPen.Dispose();

                if (MarkingPen != null)
                    MarkingPen.Dispose();

                if (OpenPen != null)
                    OpenPen.Dispose();

                if (LeadInPen != null)
                    LeadInPen.Dispose();

                if (LeadOutPen != null)
                    LeadOutPen.Dispose();

                if (Evt600Pen != null)
                    Evt600Pen.Dispose();

                if (Evt610Pen != null)
                    Evt610Pen.Dispose();

                if (DefaultPen != null)
                    DefaultPen.Dispose();

                if (BendingPen != null)
                    BendingPen.Dispose();

                if (MarkingAeraPen != null)
                    MarkingAeraPen.Dispose();

                if (WeldingColor != null)
                    WeldingColor.Dispose();

                if (Preselection6Pen != null)
                    Preselection6Pen.Dispose();

                if (Preselection7Pen != null)
                    Preselection7Pen.Dispose();

                if (Preselection11Pen != null)
                    Preselection11Pen.Dispose();

                if (Preselection12Pen != null)
                    Preselection12Pen.Dispose();

                if (_PartBrush != null)
                    _PartBrush.Dispose();

                if (_HoleBrush != null)
                    _HoleBrush.Dispose();

                if (_BackgroundBrush != null)
                    _BackgroundBrush.Dispose();

                if (_MarkingBrush != null)
                    _MarkingBrush.Dispose();

                if (_CommentsBrush != null)
                    _CommentsBrush.Dispose();
            }
        }
    }
}
