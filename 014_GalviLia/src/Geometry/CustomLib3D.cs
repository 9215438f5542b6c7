/*
 * Static geometry helpers built on Eyeshot, with CustomLib2D supplying the 2D intersections,
 * sub-curves, barycenters and normals. They cover several jobs: thickening a non-planar surface by
 * offsetting it and joining the original and offset faces; finding where lines and curves cross
 * contours; choosing a start edge for a hole-trimming walk; building planar and cylindrical
 * surfaces from contours; scaling a planar surface in a frame tied to a segment; comparing planes
 * and base contours; and measuring area from contour vertices or surface triangles. The public
 * GetSurfaces tries a ruled Brep first and falls back to the private overload that builds ruled
 * strips edge by edge. GetStartEdge runs DetectInter once per exterior edge. Nearly every distance
 * and direction comparison reads the shared static _dTolerance, so changing it changes the results
 * of every method here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Point3D = devDept.Geometry.Point3D;

namespace GalviLia.Geometry
{
    /// <summary>
    /// Holds no instance state. Its only shared state is the static fields below, which any caller
    /// can change, and that change applies to every later call from any thread.
    /// </summary>
    public static class CustomLib3D
    {

        /// <summary>
        /// Shared threshold used for point-coincidence tests, tangent and normal comparisons (as
        /// distances between vectors) and as the tessellation tolerance passed to RebuildEdges and
        /// Regen. With the default 0.01, two points 0.005 apart count as one point.
        /// </summary>
        public static double _dTolerance = 0.01;
        public static double _dDisplayTolerance = 0.1; // if you wanna reduce the default tolerance, precise view rendering, but cost more computating resources
        private static int _iSamplingResolution = 50;
        /// <summary>
        /// The property passes values straight through with no range check, so zero or negative
        /// resolutions are stored as given.
        /// </summary>
        public static int ISamplingResolution
        {
            get { return _iSamplingResolution; }
            set { _iSamplingResolution = value; }
        }

        /// <summary>
        /// Builds a separate Point3D with the same coordinates, so later changes to the result
        /// don't touch the argument. A null argument throws on the first read of point.X.
        /// </summary>
        public static Point3D Copy(Point3D point)
        {   // => this function is for quick fix;
            Point3D p = new Point3D();
            p.X = point.X;
            p.Y = point.Y;
            p.Z = point.Z;
            return p;
        }
        /// <summary>
        /// PreOffset, offset and approximate the surface which is no planar.
        /// </summary>
        /// <param name="dSheetThickness">The thickness of the calculating sheet surface.</param>
        /// <param name="surfINT"> The non planar surface which will be calculated, the surface is assumed having only one loop, and no hole.</param>
        public static List<Surface> GetSurfaces(double dSheetThickness, Surface surfINT)
        {
            // Stays empty and is returned as-is when surfINT is null, when no offset is produced,
            // or when the Brep conversion gives nothing.
            List<Surface> lSurfaces = new List<Surface>();

            double dTol = _dTolerance;
            Surface surfacetemp = null;
            Brep brep = null;
            if (surfINT != null)
            {


                // Edges are rebuilt before Offset, which writes its result into surfacetemp by
                // ref. If Offset throws IndexOutOfRangeException, surfacetemp stays null and the
                // method returns the empty list.
                try
                {
                    surfINT.RebuildEdges(dTol);
                    surfINT.Offset(dSheetThickness, dTol, ref surfacetemp);
                }
                catch (IndexOutOfRangeException ex)
                {
                    // nothing to do
                }

                if (surfacetemp != null)
                {
                    surfacetemp.RebuildEdges(dTol);
                    // Regenerates surfINT at dTol when it has no vertices yet, so it is
                    // tessellated before it is paired with the offset face.
                    if (surfINT.Vertices == null)
                    {
                        surfINT.Regen(dTol);
                    }
                    if (surfINT.GetType().Name != "ConicalSurface")
                    {
                        try
                        {
                            // Joins the offset and the original into a Brep with a fixed tolerance
                            // of 0.001. Any of the four caught exception types leaves brep null,
                            // which selects the fallback path below.
                            brep = Brep.Ruled(surfacetemp, surfINT, 0.001);
                        }
                        catch (AggregateException ex)
                        {
                            // only planar surface supported
                        }
                        catch (EyeshotException ex)
                        {
                            // contour not flat
                        }
                        catch (ArgumentException ex)
                        {
                            // contour not flat
                        }
                        catch (IndexOutOfRangeException ex)
                        {
                            // can not intersect
                        }
                    }


                    if (brep == null)
                    {
                        // The fallback receives the original face first and the offset second.
                        // That order decides which face keeps its orientation and which is
                        // flipped.
                        lSurfaces.AddRange(GetSurfaces(surfINT, surfacetemp));
                    }
                    else
                    {
                        try
                        {
                            // Converts the Brep faces at tolerance 0.1. The list is replaced, not
                            // appended to. If conversion gives null, an empty result or
                            // IndexOutOfRangeException, the result is an empty list, and this
                            // branch does not retry with the fallback.
                            var surfsss = brep.ConvertToSurfaces(0.1);
                            if (surfsss != null && (surfsss.Count() > 0))
                            {
                                lSurfaces = surfsss.ToList();
                            }
                        }
                        catch (IndexOutOfRangeException ex)
                        {

                        }
                    }


                }
            }

            return lSurfaces;
        }


        /// <summary>
        /// Builds a closed set of faces from two matching surfaces: cyl1 unchanged, one ruled side
        /// strip per pair of edges, then cyl2 with its U direction reversed. For two four-edged
        /// faces the result holds up to six surfaces. If the edge counts differ, no strips are made
        /// and only the two faces are returned. cyl2 is changed in place, so the caller's offset
        /// surface is reversed too.
        /// </summary>
        private static List<Surface> GetSurfaces(Surface cyl1, Surface cyl2)
        {
            List<Surface> lSurfaces = new List<Surface>();
            if ((cyl1 != null) && (cyl2 != null))
            {
                lSurfaces.Add(cyl1);

                ICurve[] contour1 = cyl1.ExtractEdges();    // It's documented that outputs points[0], edges[0,1], points[1], edges[1,2]... points[n-1], edges[n-1,0]. thus it's best to use a for-to-loop to construct contours
                ICurve[] contour2 = cyl2.ExtractEdges();

                // create new ruled surface by using them 2
                if (contour1.Count() == contour2.Count())
                {
                    // Strip i joins edge i of cyl1 with edge i of cyl2. A strip lines up with the
                    // walls only when both edge lists start at corresponding corners and run in
                    // the same direction.
                    for (int i = 0; i < contour1.Count(); i++)
                    {
                        // A null ruled surface is skipped silently, so the wall can have fewer
                        // strips than edges.
                        Surface surf = Surface.Ruled(contour1[i], contour2[i]);
                        if (surf != null)
                        {
                            lSurfaces.Add(surf);
                        }
                    }

                }

                // Reversing U flips the surface normal of the offset face, so the two faces of the
                // shell point opposite ways. Its edges are rebuilt after the flip so they follow
                // the reversed parametrization.
                cyl2.ReverseU();
                cyl2.RebuildEdges(_dTolerance);
                lSurfaces.Add(cyl2);
            }

            return lSurfaces;
        }

        /// <summary>
        /// Stretches P0–P1 by its own length past both ends, so the test line runs from P1+v to
        /// P0−v and is three times as long. It intersects that line with the contour, then picks
        /// the hit nearest P0 and the hit nearest P1 independently. Example: P0=(0,0), P1=(1,0),
        /// with crossings at x=−0.5 and x=1.5, gives the segment (−0.5,0)–(1.5,0). A single
        /// crossing makes both ends the same point. No crossing returns null.
        /// </summary>
        public static Segment3D getNearestIntersectedSegment3D(CompositeCurve contour, Point3D P0, Point3D P1)
        {
            Segment3D segTemp = null;
            Vector3D vSeg = new devDept.Geometry.Vector3D(P0, P1);

            Line line = new devDept.Eyeshot.Entities.Line(P1 + vSeg, P0 - vSeg);

            Point3D[] points = CustomLib2D.Intersection(contour, line);
            if ((points != null) && (points.Count() > 0))
            {
                double dDistancetemp;
                Point3D Pp0 = null;
                Point3D Pp1 = null;
                // These are the starting minima. Only intersections closer than 10000 to P0 or P1
                // can be picked; otherwise the matching end stays null and the method returns
                // null.
                double dMinDistan0 = 10000;
                double dMinDistan1 = 10000;
                foreach (var item in points)
                {
                    dDistancetemp = item.DistanceTo(P0);
                    if (dDistancetemp < dMinDistan0)
                    {
                        dMinDistan0 = dDistancetemp; ;
                        Pp0 = item;
                    }
                    dDistancetemp = item.DistanceTo(P1);
                    if (dDistancetemp < dMinDistan1)
                    {
                        dMinDistan1 = dDistancetemp; ;
                        Pp1 = item;
                    }
                }

                if ((Pp0 != null) && (Pp1 != null))
                {
                    segTemp = new Segment3D(Pp0, Pp1);
                }
            }

            return segTemp;
        }

        /// <summary>
        /// Collects the curves of cc running from point0 to point1. The curve holding point0
        /// contributes its piece after point0, later whole curves are added, and the curve holding
        /// point1 contributes its piece up to point1. When point1 is met before point0 in list
        /// order, the path wraps past the end of the list, and that piece is appended after the
        /// loop. Null inputs give an empty list.
        /// </summary>
        private static List<ICurve> GetEntitiesBetween(Point3D point0, Point3D point1, CompositeCurve cc)
        {
            List<ICurve> lentities = new List<ICurve>();
            if ((cc != null) && (point0 != null) && (point1 != null))
            {
                double dParam;
                bool Pfirst, Psecond;
                ICurve curvetemp;
                ICurve alternative = null; // curve close to P
                int iAlternative = -1;
                foreach (var item in cc.CurveList)
                {
                    Pfirst = false;
                    Psecond = false;

                    // A curve whose end point is point0 does not count as holding point0. The next
                    // curve, which starts there, is the one that opens the collection.
                    if (item.EndPoint.DistanceTo(point0) > _dTolerance)
                    {
                        item.Project(point0, out dParam);
                        if (item.PointAt(dParam).DistanceTo(point0) < _dTolerance)
                        {
                            Pfirst = true;
                        }
                    }

                    item.Project(point1, out dParam);

                    // A curve already in the result cannot be marked as holding point1 a second
                    // time.
                    if (item.PointAt(dParam).DistanceTo(point1) < _dTolerance && !lentities.Contains(item))
                    {
                        Psecond = true;
                    }

                    if (Pfirst && Psecond)
                    {

                        // Both points lie on this curve, so the piece between them is the whole
                        // answer and the loop stops. If the sub-curve fails, the search continues
                        // with the next curve.
                        curvetemp = CustomLib2D.SubCurve(item, point0, point1);

                        if (curvetemp != null)
                        {
                            lentities.Add(curvetemp);
                            break;
                        }
                        else
                        {
                            continue;
                        }

                    }
                    else if (Pfirst)
                    {
                        // Collection starts here with the part of the curve from point0 onward.
                        // From now on, lentities.Count > 0 makes later curves be added whole.
                        curvetemp = CustomLib2D.SubICurve(item, point0);
                        if (curvetemp != null)
                        {
                            lentities.Add(curvetemp);
                        }
                    }
                    else if (Psecond)
                    {

                        curvetemp = CustomLib2D.SubCurve(item, point0, point1);
                        if (curvetemp != null)
                        {
                            // point1 reached after point0, so the path ends here. Reached before
                            // point0, the piece is kept aside with its index, for joining after a
                            // wrap-around.
                            if (lentities.Count > 0)
                            {
                                lentities.Add(curvetemp);
                                break;
                            }
                            else
                            {
                                alternative = curvetemp;
                                iAlternative = cc.CurveList.IndexOf(item);
                            }
                        }
                    }
                    else if (lentities.Count > 0)
                    {
                        lentities.Add(item);
                    }
                }


                if (alternative != null && lentities.Count > 0)
                {
                    // Wraps around: adds curves 0 to iAlternative−1, then the held-back piece.
                    // Example with six curves, point1 on curve 1 and point0 on curve 4: the loop
                    // gives piece of 4, then curve 5; this step adds curve 0, then a bridging line
                    // if needed, then the piece of curve 1.
                    for (int k = 0; k < iAlternative; k++)
                    {
                        lentities.Add(cc.CurveList[k]);
                    }
                    // A straight Line closes any gap wider than the tolerance between the last
                    // collected end and the held-back piece's start, so the result stays
                    // continuous.
                    if (alternative.StartPoint.DistanceTo(lentities.Last().EndPoint) > _dTolerance)
                    {
                        lentities.Add(new Line(lentities.Last().EndPoint, alternative.StartPoint));
                    }

                    lentities.Add(alternative);
                }
            }

            return lentities;
        }

        /// <summary>
        /// Tests curve0 against every edge of candidate and keeps at most one intersection point
        /// per edge. It fills liCurves with edge indices and lpInter with one-point lists, and
        /// returns whether any edge matched. A single hit is accepted by the loop-closing and
        /// overlap rules or by tangent tests. For several hits on one edge, the one nearest
        /// curve0's start but beyond the tolerance is taken.
        /// </summary>
        private static bool DetectInterOLD(ICurve curve0, CompositeCurve candidate, ICurve nextCurveAfterCurve0, int iCurrentEdgeCandidate, Vector3D vNormalRef, List<ICurve> lNewCurves, out List<List<Point3D>> lpInter, out List<int> liCurves, bool bKeepInside)
        {
            // gather the data
            liCurves = new List<int>();
            lpInter = new List<List<Point3D>>();
            List<ICurve> allCandidateEdges = candidate.CurveList;
            ICurve candidateCurve;
            Vector3D v0, v1;
            bool bOverlapping;
            if (nextCurveAfterCurve0 != null)
            {
                // curve0 and the next curve have the same start and end within tolerance, meaning
                // the walk runs over a doubled edge.
                bOverlapping = (curve0.StartPoint.DistanceTo(nextCurveAfterCurve0.StartPoint) < _dTolerance) && (curve0.EndPoint.DistanceTo(nextCurveAfterCurve0.EndPoint) < _dTolerance);
            }
            else
            {
                bOverlapping = false;
            }

            for (int i = 0; i < allCandidateEdges.Count; i++)
            {
                candidateCurve = allCandidateEdges[i];
                var pointsInter = CustomLib2D.Intersection(curve0, candidateCurve);
                if (pointsInter != null && pointsInter.Count() > 0)
                {
                    Point3D valivfPoint = null;
                    if (pointsInter.Count() == 1)
                    {


                        // A hit at the start of the first new curve closes the loop, but only once
                        // more than one new curve exists.
                        if (lNewCurves.Count > 1 && pointsInter[0].DistanceTo(lNewCurves.First().StartPoint) < _dTolerance)
                        {
                            valivfPoint = pointsInter[0];

                        }
                        else if (bOverlapping && (pointsInter[0].DistanceTo(curve0.EndPoint) < _dTolerance))
                        {
                            valivfPoint = pointsInter[0];
                        }
                        else if (bKeepInside || pointsInter[0].DistanceTo(curve0.StartPoint) > _dTolerance)
                        {
                            double dParam;
                            curve0.Project(pointsInter[0], out dParam);
                            v0 = curve0.TangentAt(dParam);


                            candidateCurve.Project(pointsInter[0], out dParam);
                            v1 = candidateCurve.TangentAt(dParam);
                            // Skipped when the hit is at the candidate edge's end and the raw,
                            // unnormalized tangents match within tolerance.
                            if (candidateCurve.EndPoint.DistanceTo(pointsInter[0]) < _dTolerance && Vector3DExtension.DistanceTo(v0, v1) < _dTolerance)
                            {
                                continue;
                            }

                            if (v0.Length > _dTolerance && v1.Length > _dTolerance)
                            {
                                Vector3D v0b = v0.Clone() as Vector3D;
                                Vector3D v1b = v1.Clone() as Vector3D;
                                v0b.Normalize();
                                v1b.Normalize();

                                // detect options for overlapping edges
                                bool bAddingCurveOnEdge = false;
                                // The hit is at curve0's end, a following curve exists, and the
                                // candidate is neither parallel nor antiparallel to curve0. The
                                // choice then depends on how the following curve turns.
                                if (nextCurveAfterCurve0 != null && (pointsInter[0].DistanceTo(curve0.EndPoint) < _dTolerance) && (Vector3DExtension.DistanceTo(v0b, v1b) > _dTolerance && Vector3DExtension.DistanceTo(v0b, -1 * v1b) > _dTolerance)) // if there's a edge after the overlap
                                {
                                    nextCurveAfterCurve0.Project(pointsInter[0], out dParam);
                                    Vector3D v2 = nextCurveAfterCurve0.TangentAt(dParam);
                                    v2.Normalize();
                                    // If the candidate is not parallel to the following curve, the
                                    // hit is taken when the candidate makes a smaller angle with
                                    // reversed v0 than the following curve does. If it is
                                    // parallel, the turn direction must match vNormalRef.
                                    if (Vector3DExtension.DistanceTo(v1b, v2) > _dTolerance / 10 && Vector3DExtension.DistanceTo(v1b, -1 * v2) > _dTolerance / 10)
                                    { // caculating line continuity between the first overlapping edges and the second one
                                      // compare angles
                                        double dAngle = Vector3D.AngleBetween(-1 * v0, v2);
                                        double dAngleb = Vector3D.AngleBetween(-1 * v0, v1);
                                        if (dAngleb < dAngle)
                                        {
                                            valivfPoint = pointsInter[0];
                                        }
                                    }
                                    else
                                    {
                                        Vector3D vv = Vector3D.Cross(v0b, v1b);
                                        vv.Normalize();
                                        if (Vector3DExtension.DistanceTo(vv, vNormalRef) < _dTolerance)
                                        {
                                            valivfPoint = pointsInter[0];
                                        }
                                    }
                                }
                                else
                                {
                                    // Tangents in the same direction mean overlapping edges. The
                                    // hit is kept when the candidate's length remaining from the
                                    // hit to its end is shorter than curve0's remaining length.
                                    // Example: curve0 has 5 left and the candidate has 3, so the
                                    // flag is set.
                                    if (Vector3DExtension.DistanceTo(v0b, v1b) < _dTolerance)
                                    {
                                        double dParam0;
                                        double dParam1;
                                        curve0.Project(pointsInter[0], out dParam0);
                                        curve0.Project(curve0.EndPoint, out dParam1);
                                        double dLengthOfCurve0_0 = 0;
                                        double dLengthOfCurve0_1 = 0;
                                        curve0.GetLengthFromParam(dParam0, ref dLengthOfCurve0_0);
                                        curve0.GetLengthFromParam(dParam1, ref dLengthOfCurve0_1);
                                        double dLengthCurve0Overlap = dLengthOfCurve0_1 - dLengthOfCurve0_0;
                                        candidateCurve.Project(pointsInter[0], out dParam);

                                        double dParam2;
                                        candidateCurve.Project(candidateCurve.EndPoint, out dParam2);

                                        double dLengthcandidateCurve0_0 = 0;
                                        double dLengthcandidateCurve0_1 = 0;
                                        candidateCurve.GetLengthFromParam(dParam, ref dLengthcandidateCurve0_0);
                                        candidateCurve.GetLengthFromParam(dParam2, ref dLengthcandidateCurve0_1);


                                        if ((dLengthcandidateCurve0_1 - dLengthcandidateCurve0_0) < dLengthCurve0Overlap)
                                        {
                                            bAddingCurveOnEdge = true;
                                        }
                                    }

                                    Vector3D vv = Vector3D.Cross(v0b, v1b);
                                    vv.Normalize();
                                    // Accepted when the normalized cross product of the two
                                    // tangents points along vNormalRef, meaning the turn is in the
                                    // reference sense, or when the overlap test above passed.
                                    if (Vector3DExtension.DistanceTo(vv, vNormalRef) < _dTolerance | bAddingCurveOnEdge)
                                    {
                                        valivfPoint = pointsInter[0];
                                    }
                                }

                            }
                        }
                    }
                    else
                    {
                        // find the closest one
                        double dDistance = 100000;
                        double dDistTemp;
                        foreach (var item in pointsInter)
                        {
                            dDistTemp = item.DistanceTo(curve0.StartPoint);
                            // Hits within tolerance of curve0's start are ignored. If every hit is
                            // there, no point is kept for this edge.
                            if (dDistTemp < dDistance && dDistTemp > _dTolerance)
                            {
                                dDistance = dDistTemp;
                                valivfPoint = item;
                            }
                        }
                    }
                    if (valivfPoint != null)
                    {
                        liCurves.Add(i);
                        lpInter.Add(new List<Point3D>() { valivfPoint });
                    }
                }
            }

            return (liCurves.Count > 0);
        }
        /// <summary>
        /// Tests curve0 against every edge of candidate and keeps at most one accepted point per
        /// edge. It returns edge indices in liCurves and one-point lists in lpInter, and returns
        /// whether any edge matched. A hit is taken when it closes the loop, or when it ends curve0
        /// over a doubled edge. Otherwise the crossing must turn in the vNormalRef sense, with
        /// extra rules at curve0's end and for overlapping edges.
        /// </summary>
        private static bool DetectInter(ICurve curve0, CompositeCurve candidate, ICurve nextCurveAfterCurve0, int iCurrentEdgeCandidate, Vector3D vNormalRef, List<ICurve> lNewCurves, out List<List<Point3D>> lpInter, out List<int> liCurves)
        {
            // gather the data
            liCurves = new List<int>();
            lpInter = new List<List<Point3D>>();

            List<ICurve> allCandidateEdges = candidate.CurveList;
            ICurve candidateCurve;
            Vector3D v0, v1, n;
            bool bOverlapping;
            if (nextCurveAfterCurve0 != null)
            {
                bOverlapping = (curve0.StartPoint.DistanceTo(nextCurveAfterCurve0.StartPoint) < _dTolerance) && (curve0.EndPoint.DistanceTo(nextCurveAfterCurve0.EndPoint) < _dTolerance);
            }
            else
            {
                bOverlapping = false;
            }

            for (int i = 0; i < allCandidateEdges.Count; i++)
            {
                candidateCurve = allCandidateEdges[i];
                var pointsInter = CustomLib2D.Intersection(curve0, candidateCurve);
                if (pointsInter != null && pointsInter.Count() > 0)
                {
                    Point3D pCorner = null;

                    Point3D pTemp = null;
                    // With several hits, the one nearest curve0's start but farther than twice the
                    // tolerance is taken. If none qualifies, or there is only one hit, the first
                    // hit in the returned order is used.
                    if (pointsInter.Count() > 1)
                    {
                        double dDistance = 100000;
                        double dDistTemp;
                        foreach (var item in pointsInter)
                        {
                            dDistTemp = item.DistanceTo(curve0.StartPoint);
                            if (dDistTemp < dDistance && dDistTemp > 2 * _dTolerance)
                            {
                                dDistance = dDistTemp;
                                pTemp = item;
                            }
                        }
                    }

                    if (pTemp == null)
                    {
                        pTemp = pointsInter[0];
                    }

                    if (pTemp != null)
                    {
                        // Loop-closing hit: it lies on the first new curve's start, and more than
                        // one new curve already exists.
                        if (lNewCurves.Count > 1 && pTemp.DistanceTo(lNewCurves.First().StartPoint) < _dTolerance)
                        {
                            pCorner = pTemp;

                        }
                        else if (bOverlapping && (pTemp.DistanceTo(curve0.EndPoint) < _dTolerance))
                        {
                            pCorner = pTemp;
                        }
                        else
                        {
                            double dParam;
                            // Class names are compared as strings. For an Arc whose start
                            // coincides with the hit, the tangent is taken at parameter 0.25
                            // rather than at the projected parameter.
                            if (curve0.GetType().Name == "Arc")
                            {
                                if (curve0.StartPoint.DistanceTo(pTemp) < _dTolerance)
                                {
                                    dParam = 0.25;
                                }
                                else
                                {
                                    curve0.Project(pTemp, out dParam);
                                }
                            }
                            else
                            {
                                curve0.Project(pTemp, out dParam);
                            }
                            v0 = curve0.TangentAt(dParam);

                            if (candidateCurve.GetType().Name == "Arc")
                            {
                                if (candidateCurve.StartPoint.DistanceTo(pTemp) < _dTolerance)
                                {
                                    dParam = 0.25;
                                }
                                else
                                {
                                    candidateCurve.Project(pTemp, out dParam);
                                }
                            }
                            else
                            {
                                candidateCurve.Project(pTemp, out dParam);
                            }
                            v1 = candidateCurve.TangentAt(dParam);

                            // A hit at the candidate edge's end is never counted for that edge.
                            // Only the following edge, which starts at that point, can report it.
                            if (candidateCurve.EndPoint.DistanceTo(pTemp) < _dTolerance)
                            {
                                continue;
                            }


                            // Runs only if no earlier rule has taken the point and both tangents
                            // have length above the tolerance.
                            if (pCorner == null && v0.Length > _dTolerance && v1.Length > _dTolerance)
                            {
                                Vector3D v0b = v0.Clone() as Vector3D;
                                Vector3D v1b = v1.Clone() as Vector3D;
                                v0b.Normalize();
                                v1b.Normalize();

                                n = Vector3D.Cross(v0b, v1b);
                                // Nearly parallel tangents give a short cross product and are
                                // rejected. With the default tolerance, any cross length up to
                                // 0.0001 fails.
                                if (n.Length > (_dTolerance / 100))
                                {
                                    n.Normalize();
                                    // n is a unit vector, so vNormalRef must be unit length as
                                    // well for this test to ever pass.
                                    if (Vector3DExtension.DistanceTo(n, vNormalRef) < _dTolerance) // with approximation
                                    {
                                        // detection of interfering exterior

                                        // detect options for overlapping edges
                                        if (nextCurveAfterCurve0 != null && (pTemp.DistanceTo(curve0.EndPoint) < _dTolerance) && (Vector3DExtension.DistanceTo(v0b, v1b) > _dTolerance && Vector3DExtension.DistanceTo(v0b, -1 * v1b) > _dTolerance)) // if there's a edge after the overlap
                                        {
                                            // The hit ends curve0 and is neither parallel nor
                                            // antiparallel to it, so the following curve's tangent
                                            // v2 is checked. If curve0 and v2 also turn in the
                                            // reference sense, the hit is taken only when the
                                            // candidate's angle from reversed v0 equals v2's
                                            // within tolerance, in radians. Otherwise it is taken
                                            // outright.
                                            nextCurveAfterCurve0.Project(pTemp, out dParam);
                                            Vector3D v2 = nextCurveAfterCurve0.TangentAt(dParam);
                                            v2.Normalize();
                                            n = Vector3D.Cross(v0b, v2);
                                            n.Normalize();

                                            if (Vector3DExtension.DistanceTo(n, vNormalRef) < _dTolerance)
                                            { // caculating line continuity between the first overlapping edges and the second one
                                              // compare angles
                                                double dAngle = Vector3D.AngleBetween(-1 * v0, v2);
                                                double dAnglebis = Vector3D.AngleBetween(-1 * v0, v1);
                                                if (Math.Abs(dAngle - dAnglebis) < _dTolerance)
                                                {
                                                    pCorner = pTemp;
                                                }
                                            }
                                            else
                                            {
                                                pCorner = pTemp;
                                            }
                                        }
                                        else if (Vector3DExtension.DistanceTo(v0b, v1b) < _dTolerance)
                                        {
                                            double dParam0;
                                            double dParam1;
                                            curve0.Project(pTemp, out dParam0);
                                            curve0.Project(curve0.EndPoint, out dParam1);
                                            double dLengthOfCurve0_0 = 0;
                                            double dLengthOfCurve0_1 = 0;
                                            curve0.GetLengthFromParam(dParam0, ref dLengthOfCurve0_0);
                                            curve0.GetLengthFromParam(dParam1, ref dLengthOfCurve0_1);
                                            double dLengthCurve0Overlap = dLengthOfCurve0_1 - dLengthOfCurve0_0;
                                            candidateCurve.Project(pTemp, out dParam1);

                                            double dParam2;
                                            candidateCurve.Project(candidateCurve.EndPoint, out dParam2);

                                            double dLengthcandidateCurve0_0 = 0;
                                            double dLengthcandidateCurve0_1 = 0;
                                            candidateCurve.GetLengthFromParam(dParam1, ref dLengthcandidateCurve0_0);
                                            candidateCurve.GetLengthFromParam(dParam2, ref dLengthcandidateCurve0_1);


                                            // Overlapping edges in the same direction are kept
                                            // only if the candidate ends before curve0 does,
                                            // measured along arc length from the hit point.
                                            if ((dLengthcandidateCurve0_1 - dLengthcandidateCurve0_0) < dLengthCurve0Overlap)
                                            {
                                                pCorner = pTemp;
                                            }
                                        }
                                        else
                                        {
                                            pCorner = pTemp;
                                        }
                                    }

                                }
                            }
                        }
                    }

                    if (pCorner != null)
                    {
                        liCurves.Add(i);
                        lpInter.Add(new List<Point3D>() { pCorner });
                    }
                }
            }

            return (liCurves.Count > 0);
        }

        /// <summary>
        /// Picks the index of the exterior edge where a hole-trimming walk starts, and returns its
        /// starting point in pFirstPoint. With null contours it returns 0 and a null point. In
        /// keep-inside mode it also returns 0 with a null point when no edge crosses the hole.
        /// </summary>
        private static int GetStartEdge(CompositeCurve ccEXT, CompositeCurve ccTrimHole, bool bKeepInside, Vector3D vNormalRef, out Point3D pFirstPoint, Vector3D vKeepDirection = null)
        {
            int iEdgeStartHole = 0;
            pFirstPoint = null;

            if ((ccEXT != null) && (ccTrimHole != null))
            {
                var baryCenterHole = CustomLib2D.GetBaryCenter(ccTrimHole);
                if (bKeepInside)
                {
                    var lNewCurvesTemp = new List<ICurve>();
                    List<List<Point3D>> lpIntersections;
                    List<int> liCurveMatching;

                    double dMinDist = 100000;
                    double dDistanceTemp;

                    for (int i = 0; i < ccEXT.CurveList.Count; i++)
                    {
                        // No following curve and an empty new-curve list, so only the tangent
                        // tests apply. Only the first matching hole edge's point is ranked against
                        // the hole barycenter, and the closest one wins.
                        if (DetectInter(ccEXT.CurveList[i], ccTrimHole, null, -1, vNormalRef, lNewCurvesTemp, out lpIntersections, out liCurveMatching))
                        {
                            dDistanceTemp = lpIntersections[0][0].DistanceTo(baryCenterHole);
                            if (dDistanceTemp < dMinDist)
                            {
                                dMinDist = dDistanceTemp;
                                pFirstPoint = lpIntersections[0][0];
                                iEdgeStartHole = i;
                            }
                        }
                    }
                }
                else
                {
                    List<List<Point3D>> lpIntersections;
                    List<int> liCurveMatching;

                    bool bValue = false;

                    var baryCenterExt = CustomLib2D.GetBaryCenter(ccEXT);

                    // The default keep direction points from the hole's barycenter toward the
                    // exterior contour's barycenter.
                    if (vKeepDirection == null) vKeepDirection = new Vector3D(baryCenterHole, baryCenterExt);
                    Vector3D vKeepDirectionb = vKeepDirection.Clone() as Vector3D;
                    vKeepDirectionb.Normalize();

                    Segment3D segRef = new Segment3D(baryCenterHole, baryCenterHole + vKeepDirection);

                    var lNewCurvesTemp = new List<ICurve>();
                    double dMinDist = 0;
                    double dDistanceTemp;
                    for (int i = 0; i < ccEXT.CurveList.Count; i++)
                    {
                        if (DetectInter(ccEXT.CurveList[i], ccTrimHole, null, -1, vNormalRef, lNewCurvesTemp, out lpIntersections, out liCurveMatching))
                        { // intersection on vector
                            bValue = true;

                        }

                        // Each edge's start point is projected onto the reference segment. The
                        // edge whose projection lies farthest from the hole barycenter, on the
                        // keep-direction side, becomes the start edge.
                        var pStart = ccEXT.CurveList[i].StartPoint;
                        var pProj = pStart.ProjectTo(segRef);
                        dDistanceTemp = baryCenterHole.DistanceTo(pProj);
                        Vector3D sss = new Vector3D(baryCenterHole, pProj);
                        sss.Normalize();
                        // The unit vector to the projection must match the keep direction, so
                        // points behind the barycenter are never chosen. A projection exactly at
                        // the barycenter is ruled out by the strict > against a starting value of
                        // 0.
                        if (dDistanceTemp > dMinDist && Vector3DExtension.DistanceTo(sss, vKeepDirectionb) < _dTolerance)
                        {
                            dMinDist = dDistanceTemp;
                            pFirstPoint = pStart;
                            iEdgeStartHole = i;
                        }
                    }

                    // Without a single crossing between the contours, the selection is discarded
                    // and −1 with a null point is returned.
                    if (!bValue)
                    {
                        pFirstPoint = null;
                        return -1;
                    }
                }
            }

            return iEdgeStartHole;
        }
        public static List<Surface> Offset(List<Surface> lSurfaces, double dAmount)
        {
            List<Surface> output = new List<Surface>();


            return output;
        }
        /// <summary>
        /// Builds a PlanarSurface from the same degrees, knot vectors and control-point array. It
        /// reuses the plane when its Z axis has length, and otherwise builds a plane from the
        /// control grid: origin at [0,0], X axis toward [0,1], Y axis toward [1,0]. It returns null
        /// if the surface, its plane or its control points are null.
        /// </summary>
        private static PlanarSurface Copy(PlanarSurface refSurf)
        {

            PlanarSurface resultingSurface = null;
            if ((refSurf != null) && (refSurf.Plane != null) && (refSurf.ControlPoints != null))
            {
                Plane plane;
                if (refSurf.Plane.AxisZ.Length > _dTolerance)
                {
                    plane = refSurf.Plane;
                }
                else
                {
                    Vector3D axeX = new Vector3D(Copy(refSurf.ControlPoints[0, 0]), Copy(refSurf.ControlPoints[0, 1]));
                    Vector3D axeY = new Vector3D(Copy(refSurf.ControlPoints[0, 0]), Copy(refSurf.ControlPoints[1, 0]));

                    plane = new Plane(Copy(refSurf.ControlPoints[0, 0]), axeX, axeY);// checking for plane assigned
                }
                resultingSurface = new PlanarSurface(refSurf.DegreeU, refSurf.KnotVectorU, refSurf.DegreeV, refSurf.KnotVectorV, refSurf.ControlPoints, plane);
            }

            return resultingSurface;
        }
        /// <summary>
        /// Drops the W coordinate of a Point4D. Null gives null.
        /// </summary>
        private static devDept.Geometry.Point3D Copy(Point4D point)
        {
            Point3D p = null;
            if (point != null)
            {
                p = new Point3D(point.X, point.Y, point.Z);
            }
            return p;
        }
        /// <summary>
        /// Builds a Region from the contours, on currentPlane when one is given. It returns the
        /// converted surface only when its runtime class is exactly PlanarSurface, since the name
        /// comparison rejects subclasses. An empty list, or a first contour that is a point, gives
        /// null.
        /// </summary>
        public static PlanarSurface CreatePlanarSurface(List<ICurve> lContours, Plane currentPlane = null)
        {
            PlanarSurface pNormalizedSurface = null;
            if (lContours != null && lContours.Count > 0 && !lContours[0].IsPoint)
            {
                Region region;
                if (currentPlane == null)
                {
                    region = new Region(lContours); // creating region
                }
                else
                {
                    region = new Region(lContours, currentPlane);
                }


                if (region != null)
                {
                    Surface simpleSurface = region.ConvertToSurface();
                    if (simpleSurface != null && simpleSurface.GetType().Name == "PlanarSurface")
                    {
                        pNormalizedSurface = simpleSurface as PlanarSurface;
                    }
                }
            }
            return pNormalizedSurface;
        }
        /// <summary>
        /// Same as the list overload but for one contour. It also requires the region's first
        /// contour to exist before converting.
        /// </summary>
        public static PlanarSurface CreatePlanarSurface(ICurve contour, Plane currentPlane = null)
        {
            PlanarSurface pNormalizedSurface = null;
            Region region = null;
            if (contour != null)
            {
                if (currentPlane == null)
                {
                    region = new Region(contour); // creating region
                }
                else
                {
                    region = new Region(contour, currentPlane);
                }


                if (region != null && region.ContourList != null && region.ContourList.Count > 0 && region.ContourList[0] != null)
                {
                    Surface simpleSurface = region.ConvertToSurface();

                    if (simpleSurface != null && simpleSurface.GetType().Name == "PlanarSurface")
                    {
                        pNormalizedSurface = region.ConvertToSurface() as PlanarSurface;
                    }
                }
            }
            return pNormalizedSurface;
        }
        /// <summary>
        /// Scales surf in a local frame fixed to startSeg. The origin is P1, X points toward P0, Y
        /// is X crossed with the surface normal, and Z lies along the surface normal. Matrix
        /// products apply right to left, so points are aligned to XY, scaled, then aligned back. P1
        /// stays fixed, and with dScaleX=2 a point 3 units from P1 along the segment ends up 6
        /// units away. The combined transform is returned so it can be applied elsewhere.
        /// </summary>
        public static Surface Scale(PlanarSurface surf, Segment3D startSeg, double dScaleX, double dScaleY, double dScaleZ, out Transformation fullTrans)
        {
            Surface sRet = null;
            fullTrans = null;
            if (surf != null)
            {

                double dTol = _dTolerance;

                Vector3D vec = new Vector3D(startSeg.P1, startSeg.P0);
                Vector3D normalvec = surf.Plane.AxisZ;
                Plane planeTemp = new Plane(startSeg.P1, vec, Vector3D.Cross(vec, normalvec));
                Align3D align3D = new Align3D(planeTemp, Plane.XY);
                Scaling scalingT = new Scaling(dScaleX, dScaleY, dScaleZ);

                Transformation invAling3d = align3D.Clone() as Transformation;
                invAling3d.Invert();
                {
                    fullTrans = invAling3d * scalingT * align3D;
                    sRet = surf.GetGeneric();
                    sRet.TransformBy(fullTrans);
                    sRet.RebuildEdges(dTol);


                }
            }
            return sRet;
        }

        /// <summary>
        /// True only when the hole plane's origin projects back onto itself through refPlane within
        /// tolerance, and the Z axes are equal or opposite within tolerance. Example with XY
        /// planes: a flipped plane offset 0.005 in Z matches, one offset 0.02 does not. Axes are
        /// compared as raw vectors, so they must have the same length.
        /// </summary>
        public static bool PlanesCoincide(Plane refPlane, Plane holePlane)
        {
            double distance = Vector3DExtension.DistanceTo(refPlane.AxisZ, holePlane.AxisZ);
            double distanceBis = Vector3DExtension.DistanceTo(refPlane.AxisZ, -1 * holePlane.AxisZ);
            Point2D point = refPlane.Project(holePlane.Origin);
            if (holePlane.Origin.DistanceTo(refPlane.PointAt(point)) < _dTolerance)
            {
                if (distance < _dTolerance || distanceBis < _dTolerance)
                {
                    return true;
                }
            }

            return false;
        }

        // for cylinser sim
        public static bool AreBaseContours(ICurve curve0, ICurve curve1, Segment3D segCylAxisRef, out Segment3D segCenter) // way to compute : distance closest point, compare lengths, are projectlocation on the axis.BB
        {
            // Uses its own fixed threshold of 0.5, much looser than the shared tolerance. Both
            // curves must be Entity instances so their bounding boxes can be read, and they are
            // regenerated when the box is missing. The test compares box diagonals projected onto
            // the plane perpendicular to the axis, and checks that both box centers lie near the
            // axis.
            double dTolerance = 0.5;
            bool bValue = false;
            segCenter = null;
            // first check at bounding boxes, and compare the distance on that vector
            if (curve0 != null && curve1 != null && segCylAxisRef != null)
            {
                Entity contour = curve0 as Entity;
                Entity innerContour = curve1 as Entity;
                if (contour.BoxMax == null)
                {
                    contour.Regen(_dTolerance);
                }
                if (innerContour.BoxMax == null)
                {
                    innerContour.Regen(_dTolerance);
                }

                Plane planeTemp = new Plane(segCylAxisRef.MidPoint, new Vector3D(segCylAxisRef.P0, segCylAxisRef.P1));
                // Each box corner is projected onto the plane through the axis midpoint, so the
                // diagonal's length across the axis is measured and its length along the axis is
                // removed.
                Segment3D seg0 = new Segment3D(planeTemp.PointAt(planeTemp.Project(contour.BoxMin)), planeTemp.PointAt(planeTemp.Project(contour.BoxMax)));
                Segment3D seg1 = new Segment3D(planeTemp.PointAt(planeTemp.Project(innerContour.BoxMin)), planeTemp.PointAt(planeTemp.Project(innerContour.BoxMax)));

                Point3D pBBC0 = new Segment3D(contour.BoxMin, contour.BoxMax).MidPoint;
                Point3D pBBC1 = new Segment3D(innerContour.BoxMin, innerContour.BoxMax).MidPoint;


                // Matches when the projected diagonals differ by under 0.5 and each box center is
                // within 0.5 of its projection onto the axis segment. segCenter then joins the two
                // box centers.
                if (Math.Abs(seg0.Length - seg1.Length) < dTolerance && pBBC0.ProjectTo(segCylAxisRef).DistanceTo(pBBC0) < dTolerance && pBBC1.ProjectTo(segCylAxisRef).DistanceTo(pBBC1) < dTolerance)
                {
                    bValue = true;
                    segCenter = new Segment3D(pBBC0, pBBC1);
                }
            }

            return bValue;
        }
        /// <summary>
        /// Centers the cylinder at the projection onto the axis of the first trim contour's start,
        /// so lTrimCC needs at least one contour. Without vRefDir, the reference direction points
        /// from the axis to that start point. The trim sense is then chosen from the contour's
        /// normal there. With vRefDir given, the first attempt uses bReverse = false.
        /// </summary>
        public static CylindricalSurface CreateCylindricalSurface(Segment3D segAxis, double dRadius, List<CompositeCurve> lTrimCC, Vector3D vRefDir = null)
        {

            CylindricalSurface csOutput = null;

            // construct the Cylinder by axe
            Point3D p0 = lTrimCC[0].StartPoint;

            Point3D pCenter = p0.ProjectTo(segAxis);
            Vector3D vAxis = new Vector3D(segAxis.P0, segAxis.P1);
            vAxis.Normalize();
            bool bReverse = false;
            if (vRefDir == null)
            {
                vRefDir = new Vector3D(p0.ProjectTo(segAxis), p0);
                vRefDir.Normalize();
                Vector3D vNormalCandidate = CustomLib2D.NormalAt(lTrimCC[0], lTrimCC[0].StartPoint);
                if (vNormalCandidate != null)
                {
                    // bReverse is true when the contour's normal lies closer to −vRefDir than to
                    // vRefDir.
                    bReverse = Vector3DExtension.DistanceTo(vRefDir, vNormalCandidate) > Vector3DExtension.DistanceTo(vRefDir, -1 * vNormalCandidate);
                }
            }

            try
            {
                CylindricalSurf cS3D = new CylindricalSurf(pCenter, vAxis, vRefDir, dRadius, 0);
                if (cS3D != null)
                {

                    try
                    {
                        var candidates = cS3D.GetSurface(lTrimCC.ToArray(), bReverse);
                        // The first attempt needs exactly one candidate of class
                        // CylindricalSurface. Otherwise GetSurface is retried with the opposite
                        // sense, and a single candidate is cast with as, which gives null if it is
                        // not cylindrical.
                        if (candidates != null && candidates.Count() == 1 && candidates[0].GetType().Name == "CylindricalSurface")
                        {
                            csOutput = candidates[0] as CylindricalSurface;
                        }
                        else
                        {
                            candidates = cS3D.GetSurface(lTrimCC.ToArray(), !bReverse);
                            if (candidates != null && candidates.Count() == 1)
                            {
                                csOutput = candidates[0] as CylindricalSurface;
                            }
                        }
                    }
                    catch (IndexOutOfRangeException ex)
                    {

                    }
                    catch (NullReferenceException ex)
                    {

                    }
                }
            }
            catch (ArgumentException ex)
            {
            }
            // Edges and tessellation of the result are rebuilt at the shared tolerance before it
            // is returned. A null result is returned unchanged.
            if (csOutput != null)
            {
                csOutput.RebuildEdges(_dTolerance);
                csOutput.Regen(_dTolerance);
            }
            // output surface

            return csOutput;
        }

        /// <summary>
        /// Created a new cylindrical surface assuming than external contour is enough to know its shape.
        /// </summary>
        /// <param name="segAxis">The reference axis of the cylinder.</param>
        /// <param name="ccEXT">The external contour of the surface.</param>
        /// <param name="lccINT">The internal contours trimming the surface.</param>
        /// <returns></returns>
        public static CylindricalSurface CreateCylindricalSurfaceNew(Segment3D segAxis, CompositeCurve ccEXT, List<CompositeCurve> lccINT)
        {
            // Forms the cylinder by revolving one straight exterior edge around the axis. The
            // sweep angle is measured from the first Line's start to the end of a later Line that
            // does not intersect it. The revolved surface is then trimmed by the exterior contour
            // and by each interior contour.
            if (ccEXT == null) return null;

            CylindricalSurface csOutput = null;

            Line lineTemp0 = null;
            Line lineTemp1 = null;
            List<Arc> larcTemp = new List<Arc>();

            foreach (var item in ccEXT.CurveList)
            {
                if (item.GetType().Name == "Line")
                {
                    if (lineTemp0 == null)
                    {
                        lineTemp0 = (item as Line).Clone() as Line; // first line
                    }
                    else
                    {
                        var pInterts = CustomLib2D.Intersection(lineTemp0, item); // compute intersection
                        if (pInterts == null || (pInterts.Length == 0))
                        {
                            // Every later Line that misses the first one overwrites lineTemp1, so
                            // the last such Line in list order sets the sweep end.
                            lineTemp1 = (item as Line).Clone() as Line; // proceed to cylindrical csOutput
                        }
                    }
                }
                else if (item.GetType().Name == "Arc")
                {
                    larcTemp.Add(item as Arc);
                }
            }

            // determining the angle size, by supposing there's only rotation like revolving a profile on a cylinder
            double dAngleSize = 0;
            if (lineTemp0 != null && lineTemp1 != null)
            {
                var v0 = new Vector3D(lineTemp0.StartPoint.ProjectTo(segAxis), lineTemp0.StartPoint);
                v0.Normalize();
                var v1 = new Vector3D(lineTemp1.EndPoint.ProjectTo(segAxis), lineTemp1.EndPoint);
                v1.Normalize();

                // AngleBetween gives a value in [0, π]. Example: v0=(1,0,0), v1=(0,−1,0) with the
                // first line along +Z gives a cross of (0,0,−1). The dot product is negative, so
                // the sweep becomes 2π − π/2 = 3π/2.
                dAngleSize = Vector3D.AngleBetween(v0, v1);
                // The profile is revolved positively about the first line's direction, so when v1
                // lies on the negative side of it the sweep runs past half a turn.
                if (Vector3D.Dot(Vector3D.Cross(v0, v1), new Vector3D(lineTemp0.StartPoint, lineTemp0.EndPoint)) < 0) dAngleSize = 2 * Math.PI - dAngleSize;
            }

            // The angle stays 0 when no second Line was found, or is nearly 0 when the two
            // directions coincide. Both cases give a full 2π revolution.
            if (Math.Abs(dAngleSize) < _dTolerance) dAngleSize = 2 * Math.PI; // case is in a full revolution

            if (lineTemp0 != null)
            {
                var axeNormalized = new Vector3D(segAxis.P0, segAxis.P1);
                axeNormalized.Normalize();

                var lineTestV = new Vector3D(lineTemp0.StartPoint, lineTemp0.EndPoint);
                lineTestV.Normalize();
                Segment3D segRef;
                // The revolution axis is oriented to match the first line's direction, so the
                // positive sweep sense agrees with the sign test above.
                if (Vector3DExtension.DistanceTo(axeNormalized, lineTestV) < _dTolerance)
                {
                    segRef = segAxis;
                }
                else
                {
                    segRef = new Segment3D(segAxis.P1, segAxis.P0);
                }
                Surface[] lsurfCS = lineTemp0.RevolveAsSurface(0, dAngleSize, segRef.P0, segRef.P1);
                Surface surfTemp = null;
                if (lsurfCS != null && (lsurfCS.Count() == 1))
                {
                    surfTemp = lsurfCS[0];
                }

                try
                {
                    // The exterior contour is applied first with true, then each interior contour
                    // with false. If the trimmed surface is not a CylindricalSurface, csOutput
                    // stays null.
                    surfTemp.TrimBy(ccEXT, true);
                    foreach (var item in lccINT)
                    {
                        surfTemp.TrimBy(item, false);
                    }

                    csOutput = surfTemp as CylindricalSurface;
                }
                catch (EyeshotException ex)
                {
                }
            }

            if (csOutput != null)
            {
                csOutput.RebuildEdges(_dTolerance);
                csOutput.Regen(_dTolerance);
            }

            return csOutput;
        }

        /// <summary>
        /// Counts coincident pairs within tolerance, not distinct points. A candidate vertex near
        /// two reference vertices counts twice. Example: ref {(0,0),(0.005,0)} and candidate
        /// {(0,0)} gives 2. Either list being null gives 0.
        /// </summary>
        public static int DetectCommonVertices(List<Point3D> pVerticesRef, List<Point3D> pVerticesCandidate)
        {
            int iCounter = 0;

            if (pVerticesRef != null && pVerticesCandidate != null)
            {
                List<Point3D> pCommon = new List<Point3D>();
                foreach (var item in pVerticesCandidate)
                {
                    foreach (var item2 in pVerticesRef)
                    {
                        if (item.DistanceTo(item2) < _dTolerance)
                        {
                            pCommon.Add(item);
                            iCounter++;

                        }
                    }
                }

            }

            return iCounter;
        }

        /// <summary>
        /// Builds a vertex ring from the tessellated curves and returns the planar polygon area.
        /// The ring starts at the first Line. Curves from there on contribute all vertices, and the
        /// curves before it are appended afterwards. Without any Line, every curve goes through the
        /// second loop. Fewer than three vertices give 0.
        /// </summary>
        public static double ComputeArea(CompositeCurve contourEXT)
        {
            double dArea = 0;



            // Used only in the second loop: a vertex within 5 units of the previously added one is
            // dropped.
            double dTol = 5;

            List<Point3D> vertices = new List<Point3D>();

            Entity entTemp;

            int iParaStopLines = -1;
            for (int i = 0; i < contourEXT.CurveList.Count; i++)
            {
                entTemp = contourEXT.CurveList[i] as Entity;
                if (iParaStopLines == -1)
                {
                    if (entTemp.GetType().Name == "Line")
                    {
                        iParaStopLines = i;
                    }
                }

                if (iParaStopLines > -1)
                {
                    entTemp.Regen(_dTolerance);
                    // The last vertex of each curve is left out, since it repeats the first vertex
                    // of the next curve.
                    for (int j = 0; j < entTemp.Vertices.Count() - 1; j++)
                    { // not the edge case
                        vertices.Add(entTemp.Vertices[j]);
                    }
                }
            }
            if (iParaStopLines == -1)
            {
                iParaStopLines = contourEXT.CurveList.Count;
            }
            for (int i = 0; i < iParaStopLines; i++)
            {
                entTemp = contourEXT.CurveList[i] as Entity;
                entTemp.Regen(_dTolerance);

                for (int j = 0; j < entTemp.Vertices.Count() - 1; j++)
                { // not the edge case
                    if (vertices.Count == 0 || (vertices.Last().DistanceTo(entTemp.Vertices[j]) > dTol)) // compare distance with one already added
                    {
                        vertices.Add(entTemp.Vertices[j]);
                    }

                }
            }


            var pointsTemp = vertices;

            // Example with the square (0,0),(1,0),(1,1),(0,1). The first step adds the cross of
            // (1,0) and (0,1), which is (0,0,1). The second, from (0,1), adds the cross of (1,−1)
            // and (1,0), which is (0,0,1). The third adds zero, and the indices meet at 2. The sum
            // is (0,0,2), so the area is 1.
            if (pointsTemp.Count > 2)
            {

                int iIndicatorStart = 1;
                int iIndicatorEnd = pointsTemp.Count;
                bool bDirectionStart = true;

                Point3D pP0 = pointsTemp[0];
                Point3D pPCurrentStart = pointsTemp[iIndicatorStart];
                Point3D pPCurrentEnd;
                Vector3D vAreaSum = new Vector3D(0, 0, 0);
                int iCounter = 0;
                // Fan walk from both ends of the vertex list: each step adds the triangle's signed
                // area vector (cross product of its sides), then moves either the start corner
                // or the end index inward, alternating, until the two indices meet.
                while (iIndicatorStart < iIndicatorEnd)
                {
                    if (bDirectionStart)
                    {
                        iIndicatorEnd = iIndicatorEnd - 1;
                        pPCurrentEnd = pointsTemp[iIndicatorEnd];
                    }
                    else
                    {
                        iIndicatorStart = iIndicatorStart + 1;
                        pPCurrentEnd = pointsTemp[iIndicatorStart];
                    }

                    vAreaSum = vAreaSum + Vector3D.Cross(new Vector3D(pP0, pPCurrentStart), new Vector3D(pP0, pPCurrentEnd));

                    if (bDirectionStart)
                    {
                        pP0 = pPCurrentEnd;
                    }
                    else
                    {
                        pPCurrentStart = pPCurrentEnd;
                    }

                    bDirectionStart = !bDirectionStart;
                    iCounter++;

                }
                // Half the length of the summed cross products is the area of a planar loop,
                // whichever way it winds.
                dArea = vAreaSum.Length / 2;

            }

            return dArea;
        }

        /// <summary>
        /// Sums the tessellated triangle areas, regenerating at the shared tolerance when triangles
        /// or vertices are missing. A null surface gives 0.
        /// </summary>
        public static double ComputeArea(Surface surf)
        {
            double dArea = 0;

            if (surf != null)
            {

                IndexTriangle[] triangles = surf.Triangles; // computing if null
                if (triangles == null || surf.Vertices == null)
                {
                    surf.Regen(_dTolerance);
                    triangles = surf.Triangles;
                }
                for (int j = 0; j < triangles.Count(); j++)
                { // not the edge case
                    Point3D v0 = surf.Vertices[triangles[j].V1];
                    Point3D v1 = surf.Vertices[triangles[j].V2];
                    Point3D v2 = surf.Vertices[triangles[j].V3];
                    {
                        Segment3D segTemp = new Segment3D(v0, v1);
                        // The triangle height runs from v2 to its projection on the base v0–v1,
                        // and base × height / 2 gives the area. Example: (0,0),(2,0),(1,3) gives 2
                        // × 3 / 2 = 3.
                        Segment3D segDown = new Segment3D(v2.ProjectTo(segTemp), v2);
                        dArea = dArea + (segTemp.Length * segDown.Length) / 2;
                    }

                }

            }
            return dArea;
        }
    }
}
