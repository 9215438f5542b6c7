/*
 * Simplifies and orders the 2D contour curves used by the unfold output. It fits point runs as
 * arcs or lines, starts a contour loop at the curve beside a reference segment, closes open
 * sub-curves, and tests for circles, closure and points on a segment. Convert tries ConvertToArc
 * first and falls back to ConvertToLine. Both regenerate missing vertices and then test every
 * vertex against the fitted shape within a tolerance. Several methods read the class-level
 * _dTolerance rather than a parameter, and OrderContour reverses and regenerates the caller's
 * curve objects in place.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using ZalnoBex;
using System;
using System.Collections.Generic;
using System.Linq;
using UnfoldSettings;

namespace UnfoldFileFormat
{
    public static partial class CustomLib2D
    {
        /// <summary>
        /// Order all curves in the contour from lInputCurves. startSeg will point the starting point
        /// </summary>
        /// <param name="lInputCurves"></param>
        /// <param name="startSeg"></param>
        /// <returns></returns>
        public static List<ICurve> OrderContour(List<ICurve> lInputCurves, Segment3D startSeg)
        {
            // nStart is the index the output loop starts from; it stays 0 unless one of the
            // neighbour tests below moves it.
            Point3D p3DTemp, p3DTemp2;
            int nStart = 0;
            // The reference direction runs from P1 back to P0, the reverse of the segment's own
            // direction, so a curve that projects onto startSeg in that direction counts as
            // already oriented.
            Vector3D vBref = new Vector3D(startSeg.P1, startSeg.P0);
            vBref.Normalize();
            bool bArcOrdered = false;

            // lCurves is the caller's own list, not a copy, so the Reverse and Regen calls below
            // change the input curves themselves.
            List<ICurve> lCurves = lInputCurves;
            List<ICurve> lCurvesOrdered = new List<ICurve>();

            #region find the curve with the smallest distance between the mid point and the segment
            Segment3D segTemp;
            // The loop keeps the curve whose chord midpoint is nearest its projection on startSeg;
            // with dMin starting at 100000, a list where every midpoint is farther than that keeps
            // index 0.
            int nSmallestDistCurve = 0;
            double dMin = 100000.0;
            double dDist;
            for (int i = 0; i < lCurves.Count(); i++)
            {
                p3DTemp = lCurves[i].StartPoint.ProjectTo(startSeg);
                p3DTemp2 = lCurves[i].EndPoint.ProjectTo(startSeg);
                segTemp = new Segment3D(lCurves[i].StartPoint, lCurves[i].EndPoint);
                dDist = segTemp.MidPoint.DistanceTo(segTemp.MidPoint.ProjectTo(startSeg));
                if (dDist < dMin)
                {
                    dMin = dDist;
                    nSmallestDistCurve = i;
                }
            }
            // Projecting the chosen curve's endpoints onto startSeg gives the direction in which
            // it runs along the segment.
            p3DTemp = lCurves[nSmallestDistCurve].StartPoint.ProjectTo(startSeg);
            p3DTemp2 = lCurves[nSmallestDistCurve].EndPoint.ProjectTo(startSeg);
            #endregion

            //Do it for the first curves
            Vector3D vTemp = new Vector3D(p3DTemp, p3DTemp2);
            vTemp.Normalize();
            // 1st case vTemp = vBref
            if (CustomLib3D.DistanceTo(vTemp, vBref) < _dTolerance)
            {
                // The neighbour is the next curve, wrapping around; with 5 curves and the nearest
                // at index 4, idx is 0, and the idx > 0 test then rules that wrap out.
                int idx = nSmallestDistCurve == lCurves.Count() - 1 ? 0 : nSmallestDistCurve + 1;

                // Have to test the distance between the next segment and the start segment. If someone links two contours, we shouldn't reorder
                p3DTemp = lCurves[idx].StartPoint.ProjectTo(startSeg);
                p3DTemp2 = lCurves[idx].EndPoint.ProjectTo(startSeg);

                // The start only moves to idx when that curve begins on startSeg (within 10 times
                // the tolerance), leaves it at its end, and starts nearer P0 than the current
                // start curve does.
                if (p3DTemp.DistanceTo(lCurves[idx].StartPoint) < 10.0 * _dTolerance && p3DTemp2.DistanceTo(lCurves[idx].EndPoint) > 10.0 * _dTolerance && idx > 0)
                {
                    if (startSeg.P0.DistanceTo(lCurves[idx].StartPoint) < startSeg.P0.DistanceTo(lCurves[nStart].StartPoint))
                        nStart = idx;
                }
            }
            else
            {
                // A nearest curve running against vBref means the whole loop has to be emitted in
                // reverse.
                bArcOrdered = true;

                // This is the mirror of the forward case: it takes the previous curve, wrapping to
                // the last, and tests its end rather than its start, using 1 times the tolerance
                // instead of 10.
                int idx = nSmallestDistCurve == 0 ? lCurves.Count() - 1 : nSmallestDistCurve - 1;

                p3DTemp = lCurves[idx].StartPoint.ProjectTo(startSeg);
                p3DTemp2 = lCurves[idx].EndPoint.ProjectTo(startSeg);
                if (p3DTemp2.DistanceTo(lCurves[idx].EndPoint) < _dTolerance && p3DTemp.DistanceTo(lCurves[idx].StartPoint) > _dTolerance && idx > 0)
                {
                    if (startSeg.P0.DistanceTo(lCurves[idx].EndPoint) <= startSeg.P0.DistanceTo(lCurves[nStart].EndPoint))
                        nStart = idx;
                }
            }

            //Re order the arc in lCurvesOrdered
            if (bArcOrdered)
            {
                // Reversed output walks from nStart down to 0 and then from the last index down to
                // nStart + 1; with 4 curves and nStart 2 the order is 2, 1, 0, 3, and each curve
                // is flipped in place.
                for (int i = nStart; i > -1; i--)
                {
                    lCurves[i].Reverse();
                    (lCurves[i] as Entity).Regen(_dTolerance);
                    lCurvesOrdered.Add(lCurves[i]);

                }
                for (int i = lCurves.Count() - 1; i > nStart; i--)
                {
                    lCurves[i].Reverse();
                    (lCurves[i] as Entity).Regen(_dTolerance);
                    lCurvesOrdered.Add(lCurves[i]);

                }
            }
            else
            {
                // Forward output rotates the list to start at nStart; with 4 curves and nStart 2
                // the order is 2, 3, 0, 1, and with nStart 0 the order is unchanged.
                for (int i = nStart; i < lCurves.Count(); i++)
                {
                    lCurvesOrdered.Add(lCurves[i]);
                }
                for (int i = 0; i < nStart; i++)
                {
                    lCurvesOrdered.Add(lCurves[i]);
                }
            }

            // The list is new, but it holds the same curve objects as the input.
            return lCurvesOrdered;
        }

        /// <summary>
        /// Try to find if input curve could be an arc
        /// </summary>
        /// <param name="curve">input curve</param>
        /// <param name="dTolerance"></param>
        /// <returns></returns>
        public static Arc ConvertToArc(Curve curve, double dTolerance)
        {
            Arc arc = null;
            // A null curve gives null; otherwise the curve's tessellated vertices, generated on
            // demand, are fitted by the point-list overload.
            if (curve != null)
            {
                if (curve.Vertices == null)
                    curve.Regen(dTolerance);
                arc = ConvertToArc(curve.Vertices.ToList(), dTolerance);
            }
            return arc;
        }

        /// <summary>
        /// Try to find if input poionts could be an arc
        /// </summary>
        /// <param name="lpVertices">input list of points</param>
        /// <param name="dTolerance"></param>
        /// <returns></returns>
        public static Arc ConvertToArc(List<Point3D> lpVertices, double dTolerance)
        {
            Arc arc = null;
            // At least three points are needed to define an arc; fewer, or null, give null.
            if (lpVertices != null && lpVertices.Count() > 2)
            {
                Arc arcTemp = null;
                // When the first and last points coincide, a three-point arc through start, middle
                // and end cannot be built, so the run is split at the quarter points into two half
                // arcs; with 9 vertices they use indices 0, 2, 4 and 4, 6, 8.
                if (lpVertices[0].DistanceTo(lpVertices.Last()) < dTolerance)
                {
                    Arc arcTemp1 = null;
                    Arc arcTemp2 = null;
                    // The three-point Arc constructor can throw, for example on collinear points;
                    // any exception leaves the half arc null and no circle is formed.
                    try
                    {
                        arcTemp1 = new Arc(lpVertices[0], lpVertices[lpVertices.Count() / 4], lpVertices[lpVertices.Count() / 2], false);
                    }
                    catch
                    { }
                    if (arcTemp1 != null)
                    {
                        try
                        {
                            arcTemp2 = new Arc(lpVertices[lpVertices.Count() / 2], lpVertices[(lpVertices.Count() / 4) * 3], lpVertices.Last(), false);
                        }
                        catch
                        { }
                    }
                    if (arcTemp1 != null && arcTemp2 != null)
                    {
                        // The full circle takes the plane, centre and radius of the first half
                        // only; the second half just has to exist, and the vertex test below
                        // decides whether the circle fits.
                        arcTemp = new Arc(arcTemp1.Plane, arcTemp1.Center, arcTemp1.Radius, 2.0 * Math.PI);
                    }
                }
                else
                {
                    try
                    {
                        // An open run is fitted through its first, middle and last vertices, for
                        // example indices 0, 5 and 10 of 11 points.
                        arcTemp = new Arc(lpVertices[0], lpVertices[lpVertices.Count() / 2], lpVertices.Last(), false);
                    }
                    catch
                    {
                        arcTemp = null;
                    }
                }
                // Arcs whose radius is at or above UserMode._dMaxRadius are rejected, which leaves
                // near-straight runs for ConvertToLine when called from Convert.
                if (arcTemp != null && arcTemp.Radius < UserMode._dMaxRadius)
                {
                    // The flag becomes true as soon as a vertex lies farther than dTolerance from
                    // the arc; the arc is returned only if it stays false, that is, if every
                    // vertex is within dTolerance.
                    bool bIsArc = false;
                    //try to find arc with more than 3 vertices
                    try
                    {
                        arcTemp.Regen(dTolerance);
                        double dTemp = 0.0;
                        foreach (Point3D p3DTemp in lpVertices)
                        {
                            // ClosestPointTo yields the curve parameter of the nearest point, and
                            // PointAt turns it back into a point so the gap can be measured.
                            arcTemp.ClosestPointTo(p3DTemp, out dTemp);
                            if (arcTemp.PointAt(dTemp).DistanceTo(p3DTemp) > dTolerance)
                            {
                                bIsArc = true;
                                break;
                            }
                        }
                        if (!bIsArc)
                            arc = arcTemp;

                    }
                    catch (System.OutOfMemoryException)
                    {

                    }

                }
            }
            return arc;
        }

        /// <summary>
        /// Try to find if input curve could be an arc
        /// </summary>
        /// <param name="curve">input curve</param>
        /// <param name="dTolerance"></param>
        /// <returns></returns>
        public static Arc ConvertToArcNew(Curve curve, double dTolerance)
        {
            // Uses the same start, quarter and middle fitting as ConvertToArc, but accepts the arc
            // when its start, mid and end points lie within dTolerance of the first, middle and
            // last vertices, rather than checking every vertex, and it has no maximum-radius
            // limit.
            Arc arc = null;
            if (curve != null)
            {
                if (curve.Vertices == null)
                    curve.Regen(dTolerance);
                if (curve.Vertices.Count() > 2)
                {
                    Arc arcTemp = null;
                    if (curve.Vertices[0].DistanceTo(curve.Vertices.Last()) < dTolerance)
                    {
                        Arc arcTemp1 = null;
                        Arc arcTemp2 = null;
                        try
                        {
                            arcTemp1 = new Arc(curve.Vertices[0], curve.Vertices[curve.Vertices.Count() / 4], curve.Vertices[curve.Vertices.Count() / 2], false);
                        }
                        catch { }
                        if (arcTemp1 != null)
                        {
                            try
                            {
                                arcTemp2 = new Arc(curve.Vertices[curve.Vertices.Count() / 2], curve.Vertices[(curve.Vertices.Count() / 4) * 3], curve.Vertices.Last(), false);
                            }
                            catch { }
                        }
                        if (arcTemp1 != null && arcTemp2 != null)
                        {
                            arcTemp = new Arc(arcTemp1.Plane, arcTemp1.Center, arcTemp1.Radius, 2.0 * Math.PI);
                        }
                    }
                    else
                    {
                        try
                        {
                            arcTemp = new Arc(curve.Vertices[0], curve.Vertices[curve.Vertices.Count() / 2], curve.Vertices.Last(), false);
                        }
                        catch
                        {
                            arcTemp = null;
                        }
                    }
                    // Only three points are compared, so vertices between them may stray from the
                    // arc by more than dTolerance and the arc is still returned.
                    if (arcTemp != null && arcTemp.StartPoint.DistanceTo(curve.Vertices[0]) < dTolerance &&
                        arcTemp.MidPoint.DistanceTo(curve.Vertices[curve.Vertices.Count() / 2]) < dTolerance &&
                        arcTemp.EndPoint.DistanceTo(curve.Vertices.Last()) < dTolerance)
                    {
                        arc = arcTemp;
                    }

                }
            }

            return arc;
        }
        /// <summary>
        /// Try to find if input curve could be an line
        /// </summary>
        /// <param name="curveRef">input curve</param>
        /// <param name="dTolerance"></param>
        /// <returns></returns>
        public static Line ConvertToLine(ICurve curveRef, double dTolerance)
        {
            // Returns a chord line when every vertex of the curve lies within dTolerance of the
            // segment from its first vertex to its last vertex; otherwise it returns null.
            Line l = null;
            if (curveRef != null)
            {
                Entity eTemp = null;
                // Matching is on the exact runtime type name, so only Curve, Arc and Line are
                // accepted; any other type leaves eTemp null and the result null.
                if (curveRef.GetType().Name == "Curve")
                    eTemp = curveRef as Curve;

                else if (curveRef.GetType().Name == "Arc")
                    eTemp = curveRef as Arc;

                else if (curveRef.GetType().Name == "Line")
                    eTemp = curveRef as Line;

                if (eTemp != null)
                {
                    if (eTemp.Vertices == null)
                        eTemp.Regen(dTolerance);
                    // Two vertices are the minimum needed to form the chord segment.
                    if (eTemp.Vertices.Count() > 1)
                    {
                        Segment3D seg = null;
                        try
                        {
                            seg = new Segment3D(eTemp.Vertices[0], eTemp.Vertices.Last());
                        }
                        catch
                        {
                            seg = null;
                        }
                        if (seg != null)
                        {
                            Point3D p3DTemp = null;
                            bool bIsLine = false;
                            // Each vertex is projected onto the chord; for example, vertices
                            // (0,0), (5,0.0005) and (10,0) with tolerance 0.001 all lie within
                            // tolerance, so the line (0,0)-(10,0) is returned.
                            foreach (Point3D p3DRef in eTemp.Vertices)
                            {
                                p3DTemp = p3DRef.ProjectTo(seg);
                                if (p3DTemp.DistanceTo(p3DRef) > dTolerance)
                                {
                                    bIsLine = true;
                                    break;
                                }
                            }
                            if (!bIsLine)
                                l = new Line(eTemp.Vertices[0], eTemp.Vertices.Last());
                        }

                    }
                }
            }
            return l;
        }

        /// <summary>
        /// Try to convert input curve into more simple segment if its possible
        /// </summary>
        /// <param name="curve"></param>
        /// <param name="dTolerance"></param>
        /// <returns></returns>
        public static ICurve Convert(ICurve curve, double dTolerance)
        {
            // Only exact Curve instances are simplified, with an arc preferred over a line; other
            // types, null, or a Curve that fits neither are returned as passed in.
            ICurve convertCurve = curve;
            if (curve != null && curve.GetType().Name == "Curve")
            {
                Arc a = ConvertToArc(curve as Curve, dTolerance);
                if (a != null)
                    convertCurve = a;
                else
                {
                    Line l = ConvertToLine(curve, dTolerance);
                    if (l != null)
                        convertCurve = l;
                }
            }
            return convertCurve;
        }
        /// <summary>
        /// Force curve to be closed
        /// </summary>
        /// <param name="inCurve"></param>
        /// <param name="dTolerance"></param>
        /// <returns></returns>
        static private List<ICurve> ForceCurveClose(List<ICurve> inCurve, double dTolerance)
        {
            // A null input gives null, and a single curve is returned unchecked; if every curve is
            // already closed, the same list instance is returned.
            bool bCurveOpened = false;
            if (inCurve == null)
                return null;

            if (inCurve.Count() == 1)
                return inCurve;
            foreach (ICurve curveRef in inCurve)
            {
                if (!IsClosedCurve(curveRef))
                {
                    bCurveOpened = true;
                    break;
                }
            }
            if (bCurveOpened)
            {
                List<ICurve> correctedCurves = new List<ICurve>();

                // Closed curves pass straight through; each open curve i is first paired with a
                // partner curve and, failing that, has its own internal gaps snapped.
                for (int i = 0; i < inCurve.Count; i++)
                {
                    //if sub curves are not closed
                    if (!IsClosedCurve(inCurve[i]))
                    {
                        bool isFound = false;
                        //Try to aggregate with a shorter dangling segment sharing both ends
                        for (int j = 0; j < inCurve.Count; j++)
                        {
                            // A partner must be a different open curve strictly shorter than i, so
                            // two open curves of equal length never pair and both fall to the
                            // gap-snapping path.
                            if (j != i && !IsClosedCurve(inCurve[j]) && inCurve[j].Length() < inCurve[i].Length())
                            {
                                // bConnectToEnd means j starts at i's end and ends at i's start,
                                // continuing the loop; bConnectToStart means j shares i's start
                                // and end and so runs the opposite way round.
                                bool bConnectToEnd = (inCurve[i].EndPoint.DistanceTo(inCurve[j].StartPoint) < dTolerance && inCurve[i].StartPoint.DistanceTo(inCurve[j].EndPoint) < dTolerance);
                                bool bConnectToStart = (inCurve[i].EndPoint.DistanceTo(inCurve[j].EndPoint) < dTolerance && inCurve[i].StartPoint.DistanceTo(inCurve[j].StartPoint) < dTolerance);
                                if (bConnectToEnd || bConnectToStart)
                                {
                                    // The partner's pieces are snapped onto i's endpoints: a
                                    // single piece gets both ends, the first piece its start and
                                    // the last piece its end. Each call passes Modify a new start
                                    // and end, with null for the end not set.
                                    ICurve[] individualCurves = inCurve[j].GetIndividualCurves();
                                    List<ICurve> curvesList = new List<ICurve>();
                                    curvesList.AddRange(inCurve[i].GetIndividualCurves());

                                    for (int k = 0; k < individualCurves.Count(); k++)
                                    {
                                        if (individualCurves.Length == 1)
                                            curvesList.Add(bConnectToEnd ? Modify(individualCurves[k], inCurve[i].EndPoint, inCurve[i].StartPoint) :
                                               Modify(individualCurves[k], inCurve[i].StartPoint, inCurve[i].EndPoint));
                                        else if (k == 0)
                                            curvesList.Add(bConnectToEnd ? Modify(individualCurves[k], inCurve[i].EndPoint, null) :
                                               Modify(individualCurves[k], inCurve[i].StartPoint, null));
                                        else if (k == individualCurves.Length - 1)
                                            curvesList.Add(bConnectToEnd ? Modify(individualCurves[k], null, inCurve[i].StartPoint) :
                                               Modify(individualCurves[k], null, inCurve[i].EndPoint));
                                        else
                                        {
                                            // Middle pieces are kept as they are when j continues
                                            // the loop; otherwise they are passed to Modify with
                                            // their own endpoints swapped.
                                            if (bConnectToEnd)
                                                curvesList.Add(individualCurves[k]);
                                            else
                                                curvesList.Add(Modify(individualCurves[k], individualCurves[k].EndPoint, individualCurves[k].StartPoint));
                                        }
                                    }

                                    // Sorted and oriented, since with bConnectToStart the
                                    // partner runs the other way round.
                                    correctedCurves.Add(new CompositeCurve(curvesList, true));
                                    // Only the first matching partner is used for curve i.
                                    isFound = true;
                                    break;
                                }
                            }
                        }
                        
                        if (!isFound)
                        {
                            // Without a partner, each piece's start is snapped to the previous
                            // piece's end, wrapping so piece 0 follows the last. A gap of 0.0005
                            // with tolerance 0.001 is snapped, while a gap of 0.5 is left as it
                            // is.
                            ICurve[] individualCurves = inCurve[i].GetIndividualCurves();
                            List<ICurve> curvesList = new List<ICurve>();
                            double dDistTemp = 0.0;
                            int nIdxPrev;

                            for (int j = 0; j < individualCurves.Count(); j++)
                            {
                                nIdxPrev = j == 0 ? individualCurves.Count() - 1 : j - 1;

                                dDistTemp = individualCurves[j].StartPoint.DistanceTo(individualCurves[nIdxPrev].EndPoint);
                                curvesList.Add(dDistTemp > dTolerance ? individualCurves[j] : Modify(individualCurves[j], individualCurves[nIdxPrev].EndPoint, null));
                            }
                            CompositeCurve compIndiv = CreateCompositeCurve(curvesList);
                            // check if composite curve if effectively closed
                            if (IsClosedCurve(compIndiv))
                                correctedCurves.Add(compIndiv);
                            else
                            {
                                // If the rebuilt composite is still not closed, its pieces are
                                // checked again; it is kept only when no gap between neighbours
                                // exceeds dTolerance, otherwise curve i is left out of the result.
                                individualCurves = compIndiv.GetIndividualCurves();
                                // check if individuals curves gets closed
                                bool bIsCorrected = false;
                                for (int j = 0; j < individualCurves.Count(); j++)
                                {
                                    nIdxPrev = j == 0 ? individualCurves.Count() - 1 : j - 1;

                                    dDistTemp = individualCurves[j].StartPoint.DistanceTo(individualCurves[nIdxPrev].EndPoint);
                                    if (dDistTemp > dTolerance)
                                    {
                                        bIsCorrected = true;
                                        break;
                                    }
                                }
                                if (!bIsCorrected)
                                    correctedCurves.Add(compIndiv);
                            }
                        }
                    }
                    //if subCurve is closed
                    else
                    {
                        correctedCurves.Add(inCurve[i]);
                    }

                }
                // The corrected list can hold fewer curves than the input, because open curves
                // that could not be closed are dropped.
                return correctedCurves;
            }

            return inCurve;
        }

        /// <summary>
        /// Verify if input composite curve is close to being a circle within the tolerance.
        /// </summary>
        /// <param name="cc">the composite curve.</param>
        /// <param name="dDegreeTolerance">angle tolerance to a circle</param>
        public static bool IsCircle(CompositeCurve cc, double dDegreeTolerance = 0.0)
        {
            // There are three accepting cases: a single Circle; several arcs in a closed composite
            // that all share the first arc's centre and radius within _dTolerance; or, only when
            // dDegreeTolerance is positive, a single arc whose sweep falls short of 360 degrees by
            // less than that tolerance.
            bool bCC = false;

            if (cc != null && cc.CurveList.Count > 0)
            {
                if (cc.CurveList.Count == 1 && cc.CurveList[0].GetType().Name == "Circle")
                {
                    bCC = true;
                }
                else if (cc.CurveList.Count > 1 && cc.IsClosed && cc.CurveList[0].GetType().Name == "Arc")
                {
                    Arc a1 = cc.CurveList[0] as Arc;

                    bCC = true;

                    // Any piece that is not an Arc, or that lies on a different circle, ends the
                    // loop with false.
                    for (int i = 1; i < cc.CurveList.Count; i++)
                    {
                        if (cc.CurveList[i].GetType().Name == "Arc")
                        {
                            Arc a2 = cc.CurveList[i] as Arc;

                            if (a2.Center.DistanceTo(a1.Center) <= _dTolerance && Math.Abs(a2.Radius - a1.Radius) <= _dTolerance)
                            {
                                continue;
                            }
                        }
                        bCC = false;
                        break;
                    }
                }
                else if (cc.CurveList.Count == 1 && cc.CurveList[0].GetType().Name == "Arc"&&  dDegreeTolerance>0.0)
                {
                    Arc a1 = cc.CurveList[0] as Arc;
                    // For example, a 359.5 degree arc with a tolerance of 1 gives 0.5 < 1, so the
                    // result is true.
                    bCC = (360.0 - a1.AngleInDegrees) < dDegreeTolerance;
                    
                }
            }
            return bCC;
        }

        /// <summary>
        /// Verify if input curve is close to being a circle within the tolerance.
        /// </summary>
        /// <param name="lCurves">the list  of curves.</param>
        /// <param name="pCenter">returned center of the circle</param>
        /// <param name="dRadius">returned radius of the circle</param>
        public static bool IsCircle(List<ICurve> lCurves, out Point3D pCenter, out double dRadius)
        {
            // The out values are reset first, so a false result always comes with a null centre
            // and zero radius.
            pCenter = null;
            dRadius = 0.0;
            bool bCircle = false;

            if (lCurves != null && lCurves.Count > 0)
            {
                //case one arc forming a whole circle
                if (lCurves.Count == 1 && lCurves[0].GetType().Name == "Circle")
                {
                    bCircle = true;
                    Circle cTemp = lCurves[0] as Circle;
                    pCenter = cTemp.Center.Clone() as Point3D;
                    dRadius = cTemp.Radius;
                }
                //case two arcs forming a whole circle
                else if (lCurves.Count == 2 &&
                    lCurves[0].StartPoint.DistanceTo(lCurves[1].EndPoint) < _dTolerance &&
                    lCurves[1].StartPoint.DistanceTo(lCurves[0].EndPoint) < _dTolerance && lCurves[0].GetType().Name == "Arc" && lCurves[1].GetType().Name == "Arc")
                {
                    Arc a1 = lCurves[0] as Arc;
                    Arc a2 = lCurves[1] as Arc;

                    // Two arcs whose ends meet crosswise and lie on one circle either complete it
                    // or retrace the same stretch in opposite directions; differing midpoints rule
                    // out the retraced case.
                    if (a1.Center.DistanceTo(a2.Center) < _dTolerance && Math.Abs(a1.Radius - a2.Radius) < _dTolerance &&
                        a1.MidPoint.DistanceTo(a2.MidPoint) > _dTolerance)
                    {
                        bCircle = true;
                        pCenter = a1.Center.Clone() as Point3D;
                        dRadius = a1.Radius;
                    }
                }
                //case several arcs sharing the same center and radius forming a closed loop
                else if (lCurves.Count > 2 &&
                    lCurves[0].StartPoint.DistanceTo(lCurves.Last().EndPoint) < _dTolerance && lCurves[0].GetType().Name == "Arc")
                {
                    Arc a1 = lCurves[0] as Arc;

                    bCircle = true;

                    for (int i = 1; i < lCurves.Count; i++)
                    {
                        if (lCurves[i].GetType().Name == "Arc")
                        {
                            Arc a2 = lCurves[i] as Arc;

                            if (a2.Center.DistanceTo(a1.Center) <= _dTolerance && Math.Abs(a2.Radius - a1.Radius) <= _dTolerance)
                            {
                                continue;
                            }
                        }
                        bCircle = false;
                        break;
                    }

                    if (bCircle)
                    {
                        Arc aFirst = lCurves[0] as Arc;
                        // The returned centre is a clone, so the caller can change it without
                        // moving the arc.
                        pCenter = aFirst.Center.Clone() as Point3D;
                        dRadius = aFirst.Radius;
                    }
                }

            }
            return bCircle;
        }

        /// <summary>
        /// Check if input curve is closed
        /// </summary>
        /// <param name="curve">curve tested </param>
        /// <returns></returns>
        public static bool IsClosedCurve(ICurve curve)
        {
            // Null curves and point-like curves are never closed.
            if (curve == null || curve.IsPoint)
                return false;
            bool bClosed = false;

            // The curve must be an Entity, since the cast result is used directly to regenerate
            // vertices with _dTolerance.
            Entity eTemp = curve as Entity;
            if (eTemp.Vertices == null)
                eTemp.Regen(_dTolerance);
            if (eTemp.Vertices.Count() < 3) //case line: only start and end point; if there are less than 3 it is not closed
            {
                return false;
            }
            else
            {
                bClosed = true;
                // The end gap may be up to 10 times _dTolerance; with a tolerance of 0.001, a gap
                // of 0.008 still counts as closed but 0.02 does not.
                if (curve.EndPoint.DistanceTo(curve.StartPoint) > _dTolerance * 10.0)
                    bClosed = false;
            }

            return bClosed;
        }

        /// <summary>
        /// Check if intput point is inside the segment with a little tolerance
        /// </summary>
        /// <param name="point">the point</param>
        /// <param name="segRef">the segment</param>
        /// <param name="dTolerance">tolerance</param>
        /// <returns></returns>
        public static bool IsInsideSeg(Point3D point, Segment3D segRef, double dTolerance = 0.001)
        {
            bool bIsInside = false;
            // The point must first lie within dTolerance of its projection on segRef; a point
            // beyond that distance is reported as outside.
            Point3D pProj = point.ProjectTo(segRef);
            //if intersection is on line
            if (pProj.DistanceTo(point) < dTolerance)
            {
                Vector3D vec1 = new Vector3D(pProj, segRef.P0);
                Vector3D vec2 = new Vector3D(pProj, segRef.P1);

                //Check if one of two vecteur's length is too small
                if (vec1.Length < dTolerance || vec2.Length < dTolerance)
                {
                    bIsInside = true;
                }
                else
                {
                    vec1.Normalize();
                    vec2.Normalize();
                    //if projected is in the middle of the line
                    if (CustomLib3D.DistanceTo(vec1, vec2) > dTolerance)
                        bIsInside = true;
                }

            }
            return bIsInside;
        }
    }
}
