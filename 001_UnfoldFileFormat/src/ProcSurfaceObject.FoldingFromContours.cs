/*
 * Maps planar contour edges back onto a cylindrical surface by folding them. Each point is
 * projected onto startSeg, its distance to that projection is taken as an arc length, and the
 * projected point is rotated about axis by minus that length over Radius. Two methods first
 * regroup a contour's edges into composite curves, merging Arc-Line-Curve and Curve-Line-Arc runs,
 * then sample each composite and join the folded samples with straight lines; one of them also
 * sorts the results into lateral and hole indices through ProcessFoldSurface. The trimmed variant
 * folds edge by edge, drops near-duplicate points and simplifies each result to a line, arc or
 * curve. Sample spacing is segV length over iResolution, never below the user tolerance.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Collections.Generic;
using System.Linq;

namespace UnfoldFileFormat
{
    public partial class ProcSurfaceObject
    {
        /// <summary>
        /// Create the transform lines after detection of contours
        /// </summary>
        /// <param name="contour">Contour which contains a list of <see cref="CustomEdge"/></param>
        /// <param name="startSeg">the segment start of the circle on surface</param>
        /// <param name="Ri">the inner radius</param>
        /// <param name="axis">the segment axis of surface</param>
        /// <param name="segV">The unitary segment vector of the surface (orthogonal of axis)</param>
        /// <param name="iResolution">The resolution for only projected lines length</param>
        /// <returns>Returns a list of unfolded lines</returns>
        private List<CompositeCurve> CreateSurfaceFoldingFromContours(CustomContour contour, Segment3D startSeg, double Ri, Segment3D axis, Segment3D segV, int iResolution)
        {
            Point3D pStartProj, pEndProj;
            // Tolerance from the user settings; it is also the lower bound for the sample spacing
            // below.
            double dTol = UnfoldSettings.UserMode._dTolerance;
            // Target spacing of samples measured along segV. Example: segV 100 long and
            // iResolution 50 give 2; with tolerance 0.01 and iResolution 20000 the quotient 0.005
            // is replaced by 0.01.
            double dProjLength = segV.Length / iResolution < dTol ? dTol : segV.Length / iResolution;
            double angle;
            List<CompositeCurve> lOutCurves = new List<CompositeCurve>();
            Rotation rot;
            Point3D pStart, pEnd;
            //first regroup points to creat composite curves
            List<CompositeCurve> lCCStructure = new List<CompositeCurve>();
            // Grouping pass: three edges in a row typed Arc, Line, Curve or Curve, Line, Arc
            // become one composite; every other edge becomes a composite of its own, and an edge
            // of any other type adds nothing.
            for (int i = 0; i < contour.Edges.Count(); i++)
            {
                // A triple is tested only when two more edges follow, so the last two edges always
                // go through the single-edge branch below.
                if (i + 2 < contour.Edges.Count())
                {
                    bool isN1A1N2 = contour.Edges[i].IEdgeType == (int)EdgeType.Arc
                        && contour.Edges[i + 1].IEdgeType == (int)EdgeType.Line
                        && contour.Edges[i + 2].IEdgeType == (int)EdgeType.Curve;
                    bool isN1C1L2 = contour.Edges[i].IEdgeType == (int)EdgeType.Curve
                        && contour.Edges[i + 1].IEdgeType == (int)EdgeType.Line
                        && contour.Edges[i + 2].IEdgeType == (int)EdgeType.Arc;
                    if (isN1A1N2 || isN1C1L2)
                    {
                        Arc arc = null;
                        devDept.Eyeshot.Entities.Line line = null;
                        Curve curve = null;
                        CompositeCurve compoCurve = null;
                        // Each of the three edges fills the local that matches its type; the
                        // pattern checks above guarantee one Arc, one Line and one Curve, so none
                        // stays null.
                        for (int j = i; j < i + 3; j++)
                        {
                            if (contour.Edges[j].IEdgeType == (int)EdgeType.Line)
                            {
                                line = new devDept.Eyeshot.Entities.Line(contour.Edges[j].P0, contour.Edges[j].P1);
                            }
                            else if (contour.Edges[j].IEdgeType == (int)EdgeType.Arc)
                            {
                                arc = new Arc(contour.Edges[j].P0, contour.Edges[j].PM, contour.Edges[j].P1);
                            }
                            else if (contour.Edges[j].IEdgeType == (int)EdgeType.Curve)
                            {
                                // Curve edges are rebuilt as a degree-2 Curve from their stored
                                // Points.
                                curve = new Curve(2, contour.Edges[j].Points);
                            }
                        }
                        // The pieces are ordered as they appear in the contour.
                        compoCurve = isN1A1N2 ?
                            CustomLib2D.CreateCompositeCurve(new List<ICurve>() { arc, line, curve }) :
                            CustomLib2D.CreateCompositeCurve(new List<ICurve>() { curve, line, arc });
                        lCCStructure.Add(compoCurve);
                        // With the loop's own increment this skips all three merged edges; a match
                        // at i = 4 resumes at i = 7.
                        i = i + 2;
                    }
                    else
                    {
                        if (contour.Edges[i].IEdgeType == (int)EdgeType.Line)
                        {
                            lCCStructure.Add(CustomLib2D.CreateCompositeCurve(new devDept.Eyeshot.Entities.Line(contour.Edges[i].P0, contour.Edges[i].P1)));
                        }
                        else if (contour.Edges[i].IEdgeType == (int)EdgeType.Arc)
                        {
                            lCCStructure.Add(CustomLib2D.CreateCompositeCurve(new Arc(contour.Edges[i].P0, contour.Edges[i].PM, contour.Edges[i].P1)));
                        }
                        else if (contour.Edges[i].IEdgeType == (int)EdgeType.Curve)
                        {
                            lCCStructure.Add(CustomLib2D.CreateCompositeCurve(new Curve(2, contour.Edges[i].Points)));
                        }
                    }
                }
                else
                {
                    if (contour.Edges[i].IEdgeType == (int)EdgeType.Line)
                    {
                        lCCStructure.Add(CustomLib2D.CreateCompositeCurve(new devDept.Eyeshot.Entities.Line(contour.Edges[i].P0, contour.Edges[i].P1)));
                    }
                    else if (contour.Edges[i].IEdgeType == (int)EdgeType.Arc)
                    {
                        lCCStructure.Add(CustomLib2D.CreateCompositeCurve(new Arc(contour.Edges[i].P0, contour.Edges[i].PM, contour.Edges[i].P1)));
                    }
                    else if (contour.Edges[i].IEdgeType == (int)EdgeType.Curve)
                    {
                        lCCStructure.Add(CustomLib2D.CreateCompositeCurve(new Curve(2, contour.Edges[i].Points)));
                    }
                }
            }
            // transform contour with life properties
            double dparam = 0;
            // Folding pass: each composite yields one output composite, in the same order, made of
            // straight lines between folded samples.
            foreach (var item in lCCStructure)
            {
                List<ICurve> lICurves = new List<ICurve>();
                pStart = ((Point2D)item.StartPoint).Clone() as Point3D;
                pEnd = ((Point2D)item.EndPoint).Clone() as Point3D;
                // Only the spread of the end points along segV sets the sample count, not the
                // curve's length or shape.
                pStartProj = pStart.ProjectTo(segV);
                pEndProj = pEnd.ProjectTo(segV);
                // Floor of the projected span over dProjLength. Example: span 9 with spacing 2
                // gives 4; a span under twice the spacing gives 0 or 1, and the else branch draws
                // a single line.
                int iPointNbProj = (int)(pStartProj.DistanceTo(pEndProj) / dProjLength);
                // The step along the curve is its length over the count above, so the samples
                // spread over the whole curve, and the last segment is closed at pEnd.
                var dLengthToParam = item.Length() / iPointNbProj;
                // Folds pStart: the distance from the point to its projection on startSeg becomes
                // the rotation, minus that distance over Radius about axis, applied to the
                // projected point. Example: distance 10 with Radius 5 turns by -2 radians.
                Point3D posStart = pStart.ProjectTo(startSeg);
                Point3D posEnd = ((Point2D)pStart).Clone() as Point3D;
                angle = posStart.DistanceTo(posEnd);
                posEnd = posEnd.ProjectTo(startSeg);
                rot = new Rotation(-angle / Radius, axis.P0, axis.P1);
                posEnd.TransformBy(rot);
                // pTemp1 holds the previous folded point, so consecutive lines share their ends.
                var pTemp1 = ((Point2D)posEnd).Clone() as Point3D;
                if (iPointNbProj > 1)
                {
                    // Draws iPointNbProj - 1 lines to folded samples at equal length steps; with
                    // length 12 and a count of 4 the samples sit at lengths 3, 6 and 9.
                    for (int j = 1; j < iPointNbProj; j++)
                    {
                        // dparam is declared once for all composites and passed by ref; the
                        // parameter it holds afterwards is evaluated with PointAt.
                        item.GetParamFromLength(j * dLengthToParam, ref dparam);
                        posEnd = item.PointAt(dparam);
                        posStart = posEnd.ProjectTo(startSeg);
                        angle = posStart.DistanceTo(posEnd);
                        posEnd = posEnd.ProjectTo(startSeg);
                        rot = new Rotation(-angle / Radius, axis.P0, axis.P1);
                        posEnd.TransformBy(rot);
                        lICurves.Add(new devDept.Eyeshot.Entities.Line(pTemp1, posEnd));
                        pTemp1 = ((Point2D)posEnd).Clone() as Point3D;
                    }
                    // The last line goes to the folded exact end point instead of a sample, giving
                    // iPointNbProj lines in all.
                    posEnd = ((Point2D)pEnd).Clone() as Point3D;
                    posStart = posEnd.ProjectTo(startSeg);
                    angle = posStart.DistanceTo(posEnd);
                    posEnd = posEnd.ProjectTo(startSeg);
                    rot = new Rotation(-angle / Radius, axis.P0, axis.P1);
                    posEnd.TransformBy(rot);
                    lICurves.Add(new devDept.Eyeshot.Entities.Line(pTemp1, posEnd));
                }
                else
                {
                    // With a count of 0 or 1 the composite becomes one line from its folded start
                    // to its folded end, and dLengthToParam is not used.
                    posStart = pEnd.ProjectTo(startSeg);
                    posEnd = ((Point2D)pEnd).Clone() as Point3D;
                    angle = posStart.DistanceTo(posEnd);
                    posEnd = posEnd.ProjectTo(startSeg);
                    rot = new Rotation(-angle / Radius, axis.P0, axis.P1);
                    posEnd.TransformBy(rot);
                    lICurves.Add(new devDept.Eyeshot.Entities.Line(pTemp1, posEnd));
                }

                lOutCurves.Add(CustomLib2D.CreateCompositeCurve(lICurves));
            }
            return lOutCurves;
        }

        /// <summary>
        /// Create the transform lines after detection of contours
        /// </summary>
        /// <param name="lContours">Contours which contain a list of <see cref="CustomEdge"/></param>
        /// <param name="startSeg">the segment start of the circle on surface</param>
        /// <param name="Ri">the inner radius</param>
        /// <param name="axis">the segment axis of surface</param>
        /// <param name="segV">The unitary segment vector of the surface (orthogonal of axis)</param>
        /// <param name="iResolution">The resolution for only projected lines length</param>
        /// <param name="lOutCurves">list of curves generated for the mesh (output)</param>
        /// <param name="lOutCC">list of unfolded curves generated (output)</param>
        private void CreateSurfaceTrimedFoldingFromContours(List<CustomContour> lContours, Segment3D startSeg, double Ri, Segment3D axis, Segment3D segV, int iResolution, out List<ICurve> lOutCurves, out List<CompositeCurve> lOutCC)
        {
            //to get param on curve
            double param = default;
            Point3D pStartProj;
            Point3D pEndProj;
            double dTol = UnfoldSettings.UserMode._dTolerance;
            // Same spacing as in the other methods: segV length over iResolution, at least the
            // tolerance.
            double dProjLength = segV.Length / iResolution < dTol ? dTol : segV.Length / iResolution;
            lOutCurves = new List<ICurve>();
            lOutCC = new List<CompositeCurve>();
            double angle;
            Rotation rot;
            Point3D pStart, pEnd;
            Point3D posStart;
            Point3D posEnd;
            bool bIsPolyLine = false;
            // Each contour is folded edge by edge, without the triple grouping, and each edge
            // yields at most one unfolded curve.
            foreach (var contour in lContours)
            {
                List<ICurve> lInnerUnfoldedCurves = new List<ICurve>();
                foreach (var edge in contour.Edges)
                {
                    pStart = ((Point2D)edge.P0).Clone() as Point3D;
                    pEnd = ((Point2D)edge.P1).Clone() as Point3D;
                    pStartProj = pStart.ProjectTo(segV);
                    pEndProj = pEnd.ProjectTo(segV);
                    // Folds the edge's P0 with the same fold as elsewhere, to seed listpoints.
                    posStart = pStart.ProjectTo(startSeg);
                    posEnd = ((Point2D)pStart).Clone() as Point3D;

                    angle = posStart.DistanceTo(posEnd);
                    posEnd = posEnd.ProjectTo(startSeg);
                    rot = new Rotation(-angle / Radius, axis.P0, axis.P1);
                    posEnd.TransformBy(rot);

                    var pTemp1 = ((Point2D)posEnd).Clone() as Point3D;
                    // listpoints collects this edge's folded points, starting with folded P0.
                    var listpoints = new List<Point3D>
                    {
                        pTemp1
                    };
                    // Set only when the Line/Arc sampling runs; otherwise the edge's own Points
                    // list is folded instead.
                    bool bSampled = false;
                    if (edge.IEdgeType == (int)EdgeType.Line || edge.IEdgeType == (int)EdgeType.Arc)
                    {
                        // make unfold line with casual segments (x0 --> x1) on surface
                        // make unfold line with n segments if casual segment is lot longer than segment'0 projection on axis
                        if (edge.P0.DistanceTo(edge.P1) > dTol)
                        {
                            // Wraps the single line or three-point arc in a composite so
                            // length-based sampling works the same for both.
                            CompositeCurve tempListCC = edge.IEdgeType == (int)EdgeType.Line ?
                                CustomLib2D.CreateCompositeCurve(new devDept.Eyeshot.Entities.Line(edge.P0, edge.P1)) :
                                CustomLib2D.CreateCompositeCurve(new Arc(edge.P0, edge.PM, edge.P1));

                            //to avoid resolution problem on a small segment
                            double dprojLength = pStartProj.DistanceTo(pEndProj);
                            var dLengthToParam = dProjLength;
                            int iPointNbProj;
                            // When the edge barely moves along segV, a count of 2 gives one step
                            // straight to the end point and dLengthToParam is not used.
                            if (dprojLength < dTol)
                            {
                                iPointNbProj = 2;
                            }
                            else
                            {
                                int iMin = edge.IEdgeType == (int)EdgeType.Line ? 2 : 9;
                                // One sample per dProjLength of length plus the end; lines need at
                                // least 2 points and arcs at least 9, and a raised count spreads
                                // steps evenly. Example: an arc of length 5 with spacing 2 gives
                                // 3, raised to 9 with steps of 0.625; a line of length 7 gives 4,
                                // sampled at 2 and 4, then the end.
                                iPointNbProj = (int)(tempListCC.Length() / dLengthToParam) + 1;
                                if (iPointNbProj < iMin)
                                {
                                    iPointNbProj = iMin;
                                    dLengthToParam = tempListCC.Length() / (iPointNbProj - 1);
                                }
                            }
                            for (int j = 1; j < iPointNbProj; j++)
                            {
                                // The last step uses the edge's exact end point P1 rather than a
                                // sample.
                                if (j == iPointNbProj - 1)
                                {
                                    posEnd = ((Point2D)pEnd).Clone() as Point3D;
                                }
                                else
                                {
                                    tempListCC.GetParamFromLength(j * dLengthToParam, ref param);
                                    posEnd = tempListCC.PointAt(param);
                                }
                                posStart = posEnd.ProjectTo(startSeg);
                                angle = posStart.DistanceTo(posEnd);
                                posEnd = posEnd.ProjectTo(startSeg);
                                rot = new Rotation(-angle / Radius, axis.P0, axis.P1);
                                posEnd.TransformBy(rot);
                                // Folded points within the tolerance of the last kept point are
                                // dropped, so listpoints holds no near duplicates.
                                if (pTemp1.DistanceTo(posEnd) > dTol)
                                {
                                    listpoints.Add(posEnd);
                                    pTemp1 = ((Point2D)posEnd).Clone() as Point3D;
                                }
                            }
                            bSampled = true;
                        }
                    }
                    // Curve edges, other types, and lines or arcs no longer than the tolerance
                    // fold their stored Points from index 1, since P0 is already in listpoints;
                    // with Points null only the first point remains and the edge yields nothing.
                    if (!bSampled && edge.Points != null)
                    {
                        //to check correct size of segments
                        for (int j = 1; j < edge.Points.Count; j++)
                        {
                            posEnd = edge.Points[j];
                            posStart = posEnd.ProjectTo(startSeg);
                            angle = posStart.DistanceTo(posEnd);
                            posEnd = posEnd.ProjectTo(startSeg);
                            rot = new Rotation(-angle / Radius, axis.P0, axis.P1);
                            posEnd.TransformBy(rot);
                            if (pTemp1.DistanceTo(posEnd) > dTol)
                            {
                                listpoints.Add(posEnd);
                                pTemp1 = ((Point2D)posEnd).Clone() as Point3D;
                            }
                        }
                    }
                    // Fewer than two kept points means nothing was sampled or every folded point
                    // lay within the tolerance of the first, so the edge is skipped.
                    if (listpoints.Count > 1)
                    {
                        ICurve unfoldedCurve;
                        // Two points become a Line; more become a degree-2 Curve, replaced by a
                        // Line or else an Arc when CustomLib2D converts it within the tolerance.
                        if (listpoints.Count == 2)
                        {
                            // bIsPolyLine is declared before the contour loop and is only ever set
                            // to true, here and when a curve converts to a line.
                            bIsPolyLine = true;
                            unfoldedCurve = new devDept.Eyeshot.Entities.Line(listpoints.First(), listpoints.Last());
                        }
                        else
                        {
                            var tempCurve = new Curve(2, listpoints);
                            var tempLine = CustomLib2D.ConvertToLine(tempCurve, dTol);
                            if (tempLine != null)
                            {
                                bIsPolyLine = true;
                                unfoldedCurve = tempLine;
                            }
                            else
                            {
                                var tempArc = CustomLib2D.ConvertToArc(tempCurve, dTol);
                                if(tempArc != null)
                                {
                                    unfoldedCurve = tempArc;
                                }
                                else
                                {
                                    unfoldedCurve = tempCurve;
                                }
                            }
                        }
                        // Every unfolded edge goes to lOutCurves; lInnerUnfoldedCurves collects
                        // the same curves for this contour only.
                        lOutCurves.Add(unfoldedCurve);
                        lInnerUnfoldedCurves.Add(unfoldedCurve);
                    }
                }
                if (lInnerUnfoldedCurves.Count > 0)
                {
                    // The contour becomes a composite in lOutCC only while bIsPolyLine is true, so
                    // until some edge has become a Line, contours whose edges all became arcs or
                    // curves add nothing to lOutCC.
                    if (bIsPolyLine)
                    {
                        lOutCC.Add(CustomLib2D.CreateCompositeCurve(lInnerUnfoldedCurves));
                    }
                }
            }
        }

        /// <summary>
        /// Create the transform lines after detection of contours
        /// </summary>
        /// <param name="contour">Contour which contains a list of <see cref="CustomEdge"/></param>
        /// <param name="startSeg">the segment start of the circle on surface</param>
        /// <param name="Ri">the inner radius</param>
        /// <param name="axis">the segment axis of surface</param>
        /// <param name="segV">The unitary segment vector of the surface (orthogonal of axis)</param>
        /// <param name="iResolution">The resolution for only projected lines length</param>
        /// <param name="lIndexLateralCurve">list of index of loaded holes on lateral surface</param>
        /// <param name="lIndexHoleCurve">list of index of holes</param>
        /// <returns>Returns a list of unfolded lines</returns>
        private List<CompositeCurve> CreateSurfaceFoldingWHFromContours(CustomContour contour, Segment3D startSeg, double Ri, Segment3D axis, Segment3D segV, int iResolution, out List<int> lIndexLateralCurve, out List<int> lIndexHoleCurve)
        {
            // Both lists hold positions in the returned list, taken as lOutCurves.Count just
            // before the matching curve is added.
            lIndexLateralCurve = new List<int>();
            lIndexHoleCurve = new List<int>();
            double dTol = UnfoldSettings.UserMode._dTolerance;
            double dProjLength = segV.Length / iResolution < dTol ? dTol : segV.Length / iResolution;
            List<CompositeCurve> lOutCurves = new List<CompositeCurve>();
            List<CompositeCurve> lCCStructure = new List<CompositeCurve>();
            //first regroup points to create composite curves
            for (int i = 0; i < contour.Edges.Count(); i++)
            {
                // Same grouping as in CreateSurfaceFoldingFromContours: matching triples merge,
                // other edges stay single, edges of other types are dropped.
                if (i + 2 < contour.Edges.Count())
                {
                    bool isN1A1N2 = contour.Edges[i].IEdgeType == (int)EdgeType.Arc
                        && contour.Edges[i + 1].IEdgeType == (int)EdgeType.Line
                        && contour.Edges[i + 2].IEdgeType == (int)EdgeType.Curve;
                    bool isN1C1L2 = contour.Edges[i].IEdgeType == (int)EdgeType.Curve
                        && contour.Edges[i + 1].IEdgeType == (int)EdgeType.Line
                        && contour.Edges[i + 2].IEdgeType == (int)EdgeType.Arc;
                    if (isN1A1N2 || isN1C1L2)
                    {
                        Arc arc = null;
                        devDept.Eyeshot.Entities.Line line = null;
                        Curve curve = null;
                        CompositeCurve compoCurve = null;
                        for (int j = i; j < i + 3; j++)
                        {
                            if (contour.Edges[j].IEdgeType == (int)EdgeType.Line)
                            {
                                line = new devDept.Eyeshot.Entities.Line(contour.Edges[j].P0, contour.Edges[j].P1);
                            }
                            else if (contour.Edges[j].IEdgeType == (int)EdgeType.Arc)
                            {
                                arc = new Arc(contour.Edges[j].P0, contour.Edges[j].PM, contour.Edges[j].P1);
                            }
                            else if (contour.Edges[j].IEdgeType == (int)EdgeType.Curve)
                            {
                                curve = new Curve(2, contour.Edges[j].Points);
                            }
                        }
                        compoCurve = isN1A1N2 ?
                            CustomLib2D.CreateCompositeCurve(new List<ICurve>() { arc, line, curve }) :
                            CustomLib2D.CreateCompositeCurve(new List<ICurve>() { curve, line, arc });
                        lCCStructure.Add(compoCurve);
                        i = i + 2;
                    }
                    else
                    {
                        if (contour.Edges[i].IEdgeType == (int)EdgeType.Line)
                        {
                            lCCStructure.Add(CustomLib2D.CreateCompositeCurve(new devDept.Eyeshot.Entities.Line(contour.Edges[i].P0, contour.Edges[i].P1)));
                        }
                        else if (contour.Edges[i].IEdgeType == (int)EdgeType.Arc)
                        {
                            lCCStructure.Add(CustomLib2D.CreateCompositeCurve(new Arc(contour.Edges[i].P0, contour.Edges[i].PM, contour.Edges[i].P1)));
                        }
                        else if (contour.Edges[i].IEdgeType == (int)EdgeType.Curve)
                        {
                            lCCStructure.Add(CustomLib2D.CreateCompositeCurve(new Curve(2, contour.Edges[i].Points)));
                        }
                    }
                }
                else
                {
                    if (contour.Edges[i].IEdgeType == (int)EdgeType.Line)
                    {
                        lCCStructure.Add(CustomLib2D.CreateCompositeCurve(new devDept.Eyeshot.Entities.Line(contour.Edges[i].P0, contour.Edges[i].P1)));
                    }
                    else if (contour.Edges[i].IEdgeType == (int)EdgeType.Arc)
                    {
                        lCCStructure.Add(CustomLib2D.CreateCompositeCurve(new Arc(contour.Edges[i].P0, contour.Edges[i].PM, contour.Edges[i].P1)));
                    }
                    else if (contour.Edges[i].IEdgeType == (int)EdgeType.Curve)
                    {
                        lCCStructure.Add(CustomLib2D.CreateCompositeCurve(new Curve(2, contour.Edges[i].Points)));
                    }
                }
            }
            foreach (var item in lCCStructure)
            {
                // A Ratio of 1.0 folds with the plain distance, as the other methods do.
                double it = 1.0;
                int iPoints;
                List<ICurve> list = ProcessFoldSurface(item, startSeg, axis, segV, dProjLength, iResolution, it, out iPoints);
                // A sample count above iResolution - 2 means the composite spans nearly all of
                // segV. Example: segV 100, iResolution 50, spacing 2: a projected span of 98 gives
                // 49 and passes, while 97 gives 48 and is treated as a hole.
                if (iPoints > (iResolution - 2))
                {
                    CompositeCurve cc = CustomLib2D.CreateCompositeCurve(list);
                    Plane plan = null;
                    // If the folded lines are not planar within the tolerance, the original
                    // composite goes to ProcessExtremityHole with the output lists by ref, and
                    // nothing is added here for it.
                    if (!cc.IsPlanar(dTol, out plan))
                    {
                        ProcessExtremityHole(item, startSeg, axis, segV, dProjLength, iResolution, it, ref lOutCurves, ref lIndexLateralCurve, ref lIndexHoleCurve);
                        list = null;
                    }
                    else
                    {
                        // Planar: the index of the curve about to be added is recorded as lateral.
                        lIndexLateralCurve.Add(lOutCurves.Count);
                    }
                }
                else if (iPoints > 0)
                {
                    // Smaller spans with at least one sample are recorded as holes; a count of 0
                    // is still added below, but with no index.
                    lIndexHoleCurve.Add(lOutCurves.Count);
                }
                if (list != null)
                {
                    lOutCurves.Add(CustomLib2D.CreateCompositeCurve(list));
                }
            }
            return lOutCurves;
        }
        /// <summary>
        /// Processes and factories the list of lines on the curve surface unfolded with resolution
        /// </summary>
        /// <param name="edgeInput">The composite curve to unfold</param>
        /// <param name="startSeg">the segment start of the circle on surface</param>
        /// <param name="axis">the segment axis of surface</param>
        /// <param name="segV">The unitary segment vector of the surface (orthogonal of axis)</param>
        /// <param name="dLengthProj">The resolution for only projected lines length</param>
        /// <param name="iResolution">The number of sampling steps along the curve</param>
        /// <param name="Ratio">The factor applied to the distance before rotation</param>
        /// <param name="iNbPoints">The number of projected points (output)</param>
        /// <returns>Returns a list of unfolded lines</returns>
        private List<ICurve> ProcessFoldSurface(CompositeCurve edgeInput, Segment3D startSeg, Segment3D axis, Segment3D segV, double dLengthProj, int iResolution, double Ratio, out int iNbPoints)
        {
            List<ICurve> lValues = new List<ICurve>();
            // A composite without a start or end point yields no lines and a count of 0.
            if (edgeInput.StartPoint == null || edgeInput.EndPoint == null)
            {
                iNbPoints = 0;
                return lValues;
            }
            Point3D pStart = ((Point2D)edgeInput.StartPoint).Clone() as Point3D;
            Point3D pEnd = ((Point2D)edgeInput.EndPoint).Clone() as Point3D;
            Point3D pProjStart = pStart.ProjectTo(segV);
            Point3D pProjEnd = pEnd.ProjectTo(segV);
            // Floor of the projected span on segV over dLengthProj; it sets how many lines are
            // drawn and is the value the caller compares with iResolution.
            iNbPoints = (int)(pProjStart.DistanceTo(pProjEnd) / dLengthProj);
            double angle;
            // Arc-length step between samples; with a count of 0 or 1 it is not used.
            var dLengthToParam = edgeInput.Length() / iNbPoints;
            Point3D posStart = pStart.ProjectTo(startSeg);
            Point3D posEnd = ((Point2D)pStart).Clone() as Point3D;
            // Ratio scales the distance from startSeg before it becomes a rotation of minus the
            // scaled distance over Radius; distance 6, Ratio 1.0 and Radius 3 give -2 radians.
            angle = posStart.DistanceTo(posEnd) * Ratio;
            posEnd = posEnd.ProjectTo(startSeg);
            Rotation rot = new Rotation(-angle / Radius, axis.P0, axis.P1);
            posEnd.TransformBy(rot);
            var pTemp1 = ((Point2D)posEnd).Clone() as Point3D;
            double dparam = 0;
            // Same sampling as in CreateSurfaceFoldingFromContours: count - 1 lines to equally
            // spaced samples, then a last line to the folded exact end.
            if (iNbPoints > 1)
            {
                for (int j = 1; j < iNbPoints; j++)
                {
                    edgeInput.GetParamFromLength(j * dLengthToParam, ref dparam);
                    posEnd = edgeInput.PointAt(dparam);
                    posStart = posEnd.ProjectTo(startSeg);
                    angle = posStart.DistanceTo(posEnd) * Ratio;
                    posEnd = posEnd.ProjectTo(startSeg);
                    rot = new Rotation(-angle / Radius, axis.P0, axis.P1);
                    posEnd.TransformBy(rot);
                    lValues.Add(new devDept.Eyeshot.Entities.Line(pTemp1, posEnd));
                    pTemp1 = ((Point2D)posEnd).Clone() as Point3D;
                }
                posEnd = ((Point2D)pEnd).Clone() as Point3D;
                posStart = posEnd.ProjectTo(startSeg);
                angle = posStart.DistanceTo(posEnd) * Ratio;
                posEnd = posEnd.ProjectTo(startSeg);
                rot = new Rotation(-angle / Radius, axis.P0, axis.P1);
                posEnd.TransformBy(rot);
                lValues.Add(new devDept.Eyeshot.Entities.Line(pTemp1, posEnd));
            }
            else
            {
                // Count 0 or 1: a single line from the folded start to the folded end.
                posStart = pEnd.ProjectTo(startSeg);
                posEnd = ((Point2D)pEnd).Clone() as Point3D;
                angle = posStart.DistanceTo(posEnd) * Ratio;
                posEnd = posEnd.ProjectTo(startSeg);
                rot = new Rotation(-angle / Radius, axis.P0, axis.P1);
                posEnd.TransformBy(rot);
                lValues.Add(new devDept.Eyeshot.Entities.Line(pTemp1, posEnd));
            }
            return lValues;
        }
    }
}
