/*
 * Static geometry helpers on Eyeshot entities for turning loose drawing entities into closed
 * contours, and for trimming, ordering, scaling and intersecting those contours. The main path
 * runs from getContours or getContoursV2, which clone and filter entities and turn sampled curves
 * into arcs or lines through ConvertToArc and ConvertToLine. It then goes to ExtractLoops3D, which
 * runs Simplify to merge or drop redundant pieces and chains edges into closed loops through
 * CreateContour and CreateContourSub. The longest loop is treated as the outer boundary. All
 * methods share the mutable _dTolerance, which sets most distance checks and sampling steps. Many
 * methods branch on the exact runtime type name, regenerate entities in place, or reverse and
 * remove curves in the lists they are given.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace GalviLia.Geometry
{
    public static class CustomLib2D
    {
        /// <summary>
        /// Shared distance tolerance (0.01) used directly, or scaled by 10 (0.1) or 100 (1.0),
        /// across the class and as the Regen sampling step; changing it changes every method that
        /// reads it.
        /// </summary>
        public static double _dTolerance = 0.01;

        /// <summary>
        /// Own fixed tolerance of 0.001, independent of _dTolerance. Each point is projected to the
        /// parameter of its closest point on segRef, and both points must lie within 0.001 of that
        /// projection; e.g. segment (0,0)-(10,0) with points (2,0.0005) and (7,0) gives true.
        /// </summary>
        public static bool AreIncluded(Segment3D segRef, Point3D point1, Point3D point2)
        {
            double dTolerance = 0.001;
            double dParam1 = segRef.ClosestPointTo(point1);
            double dParam2 = segRef.ClosestPointTo(point2);
            Point3D pPrjPt1 = segRef.PointAt(dParam1);
            Point3D pPrjPt2 = segRef.PointAt(dParam2);
            if ((point1.DistanceTo(pPrjPt1) < dTolerance) && (point2.DistanceTo(pPrjPt2) < dTolerance))
                return true;
            return false;
        }

        /// <summary>
        /// A Line is stretched by 1000 units past each end along its own direction, e.g.
        /// (0,0)-(10,0) becomes (-1000,0)-(1010,0). An Arc is replaced by its full circle through
        /// Circle(Arc). Any other type, including types whose runtime name differs from these two,
        /// is returned unchanged.
        /// </summary>
        public static ICurve Maximize(ICurve inputCurve)
        {
            if (inputCurve.GetType().Name == "Line")
            {
                Vector3D iVect = new Vector3D(inputCurve.StartPoint, inputCurve.EndPoint);
                // Setting Length rescales the start-to-end direction vector to exactly 1000 units,
                // so the extension does not depend on the line's own length.
                iVect.Length = 1000;
                Line oLine = new Line(inputCurve.StartPoint - iVect, inputCurve.EndPoint + iVect);
                return oLine;
            }
            else if (inputCurve.GetType().Name == "Arc")
            {
                Circle oCircle = Circle(inputCurve as Arc);
                return oCircle;
            }
            return inputCurve;
        }

        /// <summary>
        /// Find the longest segment among a list of points
        /// </summary>
        public static Segment3D MaximizeSeg(List<Point3D> lVertices)
        {
            // Greedy search: the first two points form the candidate, then each further point is
            // tried against both candidate ends and the longer of the two new segments replaces
            // the candidate only if it is longer still. For points 0, 10, 4, 15 on the x axis:
            // 0-10, then 4 loses (6 < 10), then 15 gives 0-15. Fewer than two points returns null.
            // The candidate's orientation can flip because the second trial segment runs from the
            // new point to P1.
            Segment3D sCandidate = null;

            if (lVertices.Count >1)
            {
                sCandidate = new Segment3D(lVertices[0], lVertices[1]);

                for (int i = 2; i < lVertices.Count; i++)
                {
                    Segment3D s1 = new Segment3D(sCandidate.P0, lVertices[i]);
                    Segment3D s2 = new Segment3D(lVertices[i], sCandidate.P1);
                    if (s1.Length > s2.Length)
                    {
                        if(s1.Length > sCandidate.Length)
                        {
                            sCandidate = s1;
                        }
                    }
                    else if (s2.Length > sCandidate.Length)
                    {
                        sCandidate = s2;
                    }
                }
            } // end if more than two points
            return sCandidate;
        }

        /// <summary>
        /// Determine if two curves are colinear and intersected, and provide all resulting segments
        /// </summary>
        public static bool AreColinearAndIntersected(Segment3D seg1, Segment3D seg2, out Segment3D segInter, out List<Segment3D> lRemainingSeg, double dTolerance)
        {
            // Result is true only when the directions agree or are opposite, at least two
            // endpoints lie on the other segment, and the overlap is longer than dTolerance. The
            // direction test uses unit vectors only; parallel but offset segments pass it and are
            // then rejected by IsInsideSeg, which works at _dTolerance rather than dTolerance.
            bool bCondition = false;
            segInter = null;
            lRemainingSeg = new List<Segment3D>();
            Vector3D vect1 = new Vector3D(seg1.P0, seg1.P1);
            Vector3D vect2 = new Vector3D(seg2.P0, seg2.P1);
            vect1.Normalize(); vect2.Normalize();
            // if same direction or opposite direction
            if (((vect1.DistanceTo(vect2) < dTolerance) || (vect1.DistanceTo(-1 * vect2) < dTolerance)))
            {
                List<Point3D> lPointInters = new List<Point3D>();
                List<Point3D> lPointOutter = new List<Point3D>();
                // Each of the four endpoints is tested against the opposite segment. For seg1
                // (0,0)-(10,0) and seg2 (5,0)-(15,0), the points 10 and 5 are on the overlap and 0
                // and 15 are outside.
                if (IsInsideSeg(seg1.P0, seg2))
                    lPointInters.Add(seg1.P0);
                else
                    lPointOutter.Add(seg1.P0);

                if (IsInsideSeg(seg1.P1, seg2))
                    lPointInters.Add(seg1.P1);
                else
                    lPointOutter.Add(seg1.P1);
                if (IsInsideSeg(seg2.P0, seg1))
                    lPointInters.Add(seg2.P0);
                else
                    lPointOutter.Add(seg2.P0);
                if (IsInsideSeg(seg2.P1, seg1))
                    lPointInters.Add(seg2.P1);
                else
                    lPointOutter.Add(seg2.P1);

                // Segments that only touch end to end, like (0,0)-(10,0) and (10,0)-(20,0), still
                // give two overlap points, but both are at (10,0), so the overlap length is 0 and
                // it is rejected below.
                if (lPointInters.Count > 1)
                {
                    Segment3D bInter1 = MaximizeSeg(lPointInters);
                    // MaximizeSeg over the overlap points gives the overlap with its extreme ends;
                    // in the example above this is the segment from 10 back to 5.
                    segInter = (bInter1 != null && bInter1.Length > dTolerance ) ? bInter1 : null;
                    if (segInter!=null)
                    {
                        bCondition = true;
                        // Register all the possible outter segments
                        if (lPointOutter.Count > 0)
                        {
                            // Each outside point is joined to the nearer overlap end. With overlap
                            // 10-5, point 0 is nearer 5 and gives (5,0)-(0,0), while point 15 is
                            // nearer 10 and gives (15,0)-(10,0). Pieces are directed either from
                            // the outside point to P0 or from P1 to the outside point.
                            foreach (Point3D pOut in lPointOutter)
                            {
                                if(pOut.DistanceTo(segInter.P0)< pOut.DistanceTo(segInter.P1))
                                    lRemainingSeg.Add(new Segment3D(pOut, segInter.P0));
                                else
                                    lRemainingSeg.Add(new Segment3D(segInter.P1, pOut));
                            }
                        }
                    }

                }
            }

            return bCondition;
        }

        public static ICurve SubICurve(ICurve refCurve, Point3D pNewStart)
        {
            // Returns the part of refCurve from pNewStart to its existing end, or null if either
            // argument is null. For a Line, pNewStart is used as given, with no projection onto
            // the line. A Curve is cut by the library's SubCurve. Other types are returned as the
            // same instance.
            ICurve subCurve = null;
            if (refCurve != null && pNewStart != null)
            {
                if (refCurve.GetType().Name == "Line") // then we can just modify the start point
                    subCurve = new Line(pNewStart, refCurve.EndPoint);
                else if (refCurve.GetType().Name == "Arc")
                {
                    Arc inArc = refCurve as Arc;
                    double tStart;
                    // ClosestPointTo gives the parameter of pNewStart's projection on the arc;
                    // only this parameter is used, to place the middle construction point.
                    inArc.ClosestPointTo(pNewStart, out tStart);
                    // Rebuilt through three points: the middle one lies halfway between pNewStart
                    // and the old end point, so it stays on the remaining part.
                    subCurve = new Arc(pNewStart, inArc.PointAt((tStart + inArc.Domain.t1) / 2.0), inArc.EndPoint, false); // no need to determine, the orientation is reversed
                }
                else if (refCurve.GetType().Name == "Curve")
                {
                    ((refCurve as Curve)).SubCurve(pNewStart, refCurve.EndPoint, out subCurve);
                }
                else
                    subCurve = refCurve;
            }
            return subCurve;
        }

        // Simplify the curves if possible : line of same orientation
        public static void Simplify(ref List<ICurve> lCurves)
        {
            // Runs two rounds until nothing changes. The first merges arc pairs and Curve pairs
            // that close onto each other. The second, which can then see the circles made in the
            // first round, joins chained collinear lines and removes coincident line and circle
            // pairs. Every change breaks out of both loops and restarts the scan, because Add,
            // Remove and RemoveAt shift the indices. The caller's list object is changed in place.
            bool bSimplify = true;
            while (bSimplify)
            {
                // Reset before each scan; a full scan with no change ends the round.
                bSimplify = false;
                for (int i = 0; i < lCurves.Count; i++)
                {
                    for (int j = 0; j < lCurves.Count; j++)
                    {
                        if (i != j)
                        {
                            if (lCurves[i].GetType().Name == "Arc" && lCurves[j].GetType().Name == "Arc")
                            {
                                Arc ai = lCurves[i] as Arc;
                                Arc aj = lCurves[j] as Arc;
                                // Two arcs on the same centre and radius, with matching or swapped
                                // end points but different midpoints, are the two sides of one
                                // circle. For example, (1,0)->(-1,0) through (0,1) and
                                // (-1,0)->(1,0) through (0,-1) become the unit circle. An
                                // identical duplicate arc has the same midpoint and is left alone.
                                if (ai.Center.DistanceTo(aj.Center) < _dTolerance &&
                                    (Math.Abs(ai.Radius - aj.Radius) < _dTolerance) &&
                                    (ai.MidPoint.DistanceTo(aj.MidPoint) > _dTolerance) &&
                                    ((ai.StartPoint.DistanceTo(aj.StartPoint) < _dTolerance && ai.EndPoint.DistanceTo(aj.EndPoint)< _dTolerance)||
                                    (ai.StartPoint.DistanceTo(aj.EndPoint) <_dTolerance && ai.EndPoint.DistanceTo(aj.StartPoint)<_dTolerance)))
                                {
                                    // Create new circle
                                    Circle cNew = Circle(ai);
                                    lCurves.Remove(ai);
                                    lCurves.Remove(aj);
                                    lCurves.Add(cNew);
                                    bSimplify = true;
                                    break;
                                }
                            }
                            else if (lCurves[i].GetType().Name == "Curve" && lCurves[j].GetType().Name == "Curve")
                            {
                                Curve c1 = lCurves[i] as Curve;
                                Curve c2 = lCurves[j] as Curve;
                                // Vertices stay null until Regen samples the curve at _dTolerance;
                                // the vertex lists are read below.
                                if (c1.Vertices == null)
                                    c1.Regen(_dTolerance);
                                if (c2.Vertices == null)
                                    c2.Regen(_dTolerance);
                                List<Point3D> lVertices = new List<Point3D>();
                                // The two curves form a closed loop end to start. A new Curve,
                                // built from both vertex lists with the higher degree, is added
                                // only when at least one of them has more than two sampled
                                // vertices. When both are two-vertex curves, both are removed and
                                // nothing replaces them.
                                if (c1.StartPoint.DistanceTo(c2.EndPoint) < _dTolerance &&
                                    c1.EndPoint.DistanceTo(c2.StartPoint) < _dTolerance)
                                {
                                    // Create new curve
                                    if(c1.Vertices.Count()!=2 || c2.Vertices.Count()!=2)
                                    {
                                        lVertices.AddRange(c1.Vertices);
                                        lVertices.AddRange(c2.Vertices);
                                        Curve cNew = new Curve(c1.Degree > c2.Degree ? c1.Degree : c2.Degree, lVertices.ToArray());
                                        lCurves.Add(cNew);
                                    }

                                    lCurves.Remove(c1);
                                    lCurves.Remove(c2);

                                    bSimplify = true;
                                    break;
                                }
                                else if (c1.StartPoint.DistanceTo(c2.StartPoint) < _dTolerance &&
                                    c1.EndPoint.DistanceTo(c2.EndPoint) < _dTolerance)
                                {
                                    // Create new curve
                                    lVertices.AddRange(c2.Vertices);
                                    // Both curves run between the same two points, so c2's
                                    // vertices are reversed to run back from the shared end to the
                                    // shared start, and c1 then continues forward, which gives one
                                    // closed vertex loop.
                                    lVertices.Reverse();
                                    lVertices.AddRange(c1.Vertices);
                                    Curve cNew = new Curve(c1.Degree > c2.Degree ? c1.Degree : c2.Degree, lVertices.ToArray());

                                    lCurves.Remove(c1);
                                    lCurves.Remove(c2);
                                    lCurves.Add(cNew);

                                    bSimplify = true;
                                    break;
                                }
                            }

                        }
                    }
                    // Leaving the outer loop too after a change restarts the scan from index 0
                    // with fresh indices.
                    if (bSimplify)
                        break;
                } // end of first for
            }

            // Second round, after arcs have become circles, so that circles created above can be
            // compared with each other.
            bSimplify = true;
            while (bSimplify)
            {
                bSimplify = false;
                for (int i = 0; i < lCurves.Count; i++)
                {
                    for (int j = 0; j < lCurves.Count; j++)
                    {
                        if (i != j)
                        {
                            if (lCurves[i].GetType().Name == "Line" && lCurves[j].GetType().Name == "Line")
                            {
                                // A pair of coincident lines is removed entirely, both curves. In
                                // the reversed case this happens only while more than two curves
                                // remain; in the same-direction case there is no such limit.
                                if ((lCurves[i].EndPoint.DistanceTo(lCurves[j].StartPoint) < _dTolerance && lCurves[i].StartPoint.DistanceTo(lCurves[j].EndPoint) < _dTolerance && lCurves.Count > 2) ||
                                    (lCurves[i].EndPoint.DistanceTo(lCurves[j].EndPoint) < _dTolerance && lCurves[i].StartPoint.DistanceTo(lCurves[j].StartPoint) < _dTolerance)
                                    )
                                {
                                    bSimplify = true;
                                    ICurve tmp = lCurves[i];
                                    // RemoveAt(j) runs before the removal of the curve at i by
                                    // reference, because removing j first may shift i's index and
                                    // removing by reference still finds the right curve.
                                    lCurves.RemoveAt(j); lCurves.Remove(tmp);
                                    break;
                                }

                                Vector3D v0 = new Vector3D(lCurves[i].StartPoint, lCurves[i].EndPoint);
                                Vector3D v1 = new Vector3D(lCurves[j].StartPoint, lCurves[j].EndPoint);
                                v0.Normalize(); v1.Normalize();

                                // Same direction and end of i meeting start of j: one line
                                // replaces both, e.g. (0,0)-(5,0) and (5,0)-(9,0) become
                                // (0,0)-(9,0). The shared end point together with the equal
                                // direction is what makes them collinear.
                                if (v0.DistanceTo(v1) < _dTolerance)
                                {
                                    if (lCurves[i].EndPoint.DistanceTo(lCurves[j].StartPoint) < _dTolerance)
                                    {
                                        bSimplify = true;
                                        lCurves[i] = new Line(lCurves[i].StartPoint, lCurves[j].EndPoint);
                                        lCurves.RemoveAt(j);
                                        break;
                                    }
                                    else if (lCurves[j].EndPoint.DistanceTo(lCurves[i].StartPoint) < _dTolerance)
                                    {
                                        bSimplify = true;
                                        lCurves[i] = new Line(lCurves[j].StartPoint, lCurves[i].EndPoint);
                                        lCurves.RemoveAt(j);
                                        break;
                                    }
                                }
                                else if (v0.DistanceTo(-1 * v1) < _dTolerance) //if oppositely oriented
                                {
                                    if (lCurves[i].StartPoint.DistanceTo(lCurves[j].StartPoint) < _dTolerance)
                                    {
                                        bSimplify = true;
                                        lCurves[i] = new Line(lCurves[j].EndPoint, lCurves[i].EndPoint);
                                        lCurves.RemoveAt(j);
                                        break;
                                    }
                                    else if (lCurves[i].EndPoint.DistanceTo(lCurves[j].EndPoint) < _dTolerance)
                                    {
                                        bSimplify = true;
                                        lCurves[i] = new Line(lCurves[i].StartPoint, lCurves[j].StartPoint);
                                        lCurves.RemoveAt(j);
                                        break;
                                    }
                                }

                            }
                            else if (lCurves[i].GetType().Name == "Circle" && lCurves[j].GetType().Name == "Circle")
                            {
                                Circle c1 = lCurves[i] as Circle;
                                Circle c2 = lCurves[j] as Circle;
                                // Two concentric circles of equal radius are both removed, not
                                // merged into one.
                                if (c1.Center.DistanceTo(c2.Center) < _dTolerance &&
                                    Math.Abs(c1.Radius - c2.Radius) < _dTolerance)
                                {
                                    lCurves.Remove(c1);
                                    lCurves.Remove(c2);
                                    bSimplify = true;
                                    break;
                                }
                            }
                        }
                    }
                    if (bSimplify)
                        break;
                }
            }
        }

        /// <summary>
        /// Creation of the chamfer contour from the determination of its vertical profile and its extruded low side
        /// </summary>
        public static List<CompositeCurve> CleanChamferContour(CompositeCurve ccChamfered, CompositeCurve ccOtherSideTranslated)
        {
            // Walks ccChamfered's curves in order. A curve that matches one of the other side is
            // dropped and closes the current run, and each run of non-matching curves becomes its
            // own open CompositeCurve. Both inputs must be non-null, otherwise the result is
            // empty.
            List<CompositeCurve> lCcNew = new List<CompositeCurve>();

            // End points are compared at 10 × _dTolerance = 0.1, while the collinear line test
            // below goes through IsInsideSeg at 0.01.
            double dTolerance = 10 * _dTolerance;

            if (ccChamfered != null && ccOtherSideTranslated != null)
            {
                List<ICurve> lCurves1 = ccChamfered.CurveList;
                List<ICurve> lCurves2 = ccOtherSideTranslated.CurveList;
                List<ICurve> lCurvesBuff = new List<ICurve>();

                foreach (ICurve c1 in lCurves1)
                {
                    bool bToClean = false;
                    foreach (ICurve c2 in lCurves2)
                    {
                        // A match needs the same two end points in either direction.
                        if ((c1.StartPoint.DistanceTo(c2.StartPoint) < dTolerance && c1.EndPoint.DistanceTo(c2.EndPoint) < dTolerance) ||
                            (c1.StartPoint.DistanceTo(c2.EndPoint) < dTolerance && c1.EndPoint.DistanceTo(c2.StartPoint) < dTolerance))
                        {
                            bToClean = true;
                            break;
                        }
                        else if (c1 is Line && c2 is Line)
                        {
                            Segment3D s2 = new Segment3D(c2.StartPoint, c2.EndPoint);
                            bool bStartInside = IsInsideSeg(c1.StartPoint, s2);
                            bool bEndInside = IsInsideSeg(c1.EndPoint, s2);
                            // A line of the chamfered side that lies entirely on a line of the
                            // other side also counts as a match; the non-short-circuit & evaluates
                            // both tests.
                            if (bStartInside & bEndInside) 
                            {
                                bToClean = true;
                                break;
                            }
                        }
                    }

                    if (bToClean)
                    {
                        if (lCurvesBuff.Count > 0)
                        {
                            // A dropped curve splits the output: the curves gathered before it
                            // become one composite, and the next run starts empty.
                            lCcNew.Add(CreateCompositeCurve(lCurvesBuff));
                            lCurvesBuff.Clear();
                        }
                    }
                    else // no match
                    {
                        lCurvesBuff.Add(c1);
                    }
                }

                // Store residual curves
                if (lCurvesBuff.Count > 0)
                {
                    // Curves after the last match form the final piece; a leading and a trailing
                    // run are not joined even when the contour is closed.
                    lCcNew.Add(CreateCompositeCurve(lCurvesBuff));
                }
            }

            return lCcNew;
        }

        private static ICurve Modify(ICurve inCurve, Point3D pStart, Point3D pEnd)
        {
            // Only a Line is rebuilt, with each given non-null point replacing that end; a null
            // keeps the existing end. Any other type, or a null curve, is returned as the same
            // instance. ForceCurveClose uses this to snap line ends.
            ICurve ic = inCurve;
            if (inCurve != null && inCurve.GetType().Name == "Line")
            {
                Point3D pS = (pStart != null) ? pStart : inCurve.StartPoint;
                Point3D pE = (pEnd!= null) ? pEnd : inCurve.EndPoint;
                ic = new Line(pS, pE);
            }
            return ic;
        }

        public static Vector3D NormalAt(CompositeCurve cc, Point3D point)
        {
            // The reference is the curve whose end point is nearest to point, not the curve that
            // contains it. Its end tangent is crossed with the start tangent of the next curve,
            // going on cyclically until the cross product is non-zero. For a square walked
            // (0,0)->(1,0)->(1,1), the vectors (1,0,0) × (0,1,0) give (0,0,1). A turn the other
            // way gives the opposite sign.
            Vector3D vNormal = null;
            if (cc != null && point!=null)
            {
                // Find the intersected segments
                int iSeg = -1;
                // Curves whose end points are all 10000 or more from point leave iSeg at -1, and
                // null is returned.
                double dMinDist = 10000;
                for(int i=0; i< cc.CurveList.Count; i++)
                {
                    double dist = cc.CurveList[i].EndPoint.DistanceTo(point);
                    if (dist < dMinDist)
                    {
                        iSeg = i;
                        dMinDist = dist;
                    }
                }

                Vector3D vOut = null;
                Vector3D vIn = null;
                if (iSeg > -1)
                {
                    vIn = cc.CurveList[iSeg].EndTangent;

                    // Starts at the curve after iSeg and wraps to 0 after the last. If every cross
                    // product is zero, the last zero vector is returned without normalizing.
                    int iIndice = (iSeg < cc.CurveList.Count - 1) ? iSeg + 1 : 0;
                    for (int j = 0; j < cc.CurveList.Count; j++)
                    {
                        vOut = cc.CurveList[iIndice].StartTangent;
                        vNormal = Vector3D.Cross(vIn, vOut);
                        if (vNormal!=null && !vNormal.IsZero)
                        {
                            vNormal.Normalize();
                            break;
                        }
                        iIndice = (iIndice < cc.CurveList.Count-1) ? iIndice + 1 : 0;
                    }
                }

                
            }

            return vNormal;
        }

        #region Order contour

        /// <summary>
        /// Start point of each contours will be provided according to a segment supplied by user
        /// This feature is mainly used to respect oder of profile for junction
        /// </summary>
        public static List<ICurve> OrderContour(List<ICurve> lInputCurves, Segment3D startSeg)
        {
            // Determine the starting point of each contour path
            Point3D pStartTmp , pEndTmp;
            // lCopy refers to the same list as lInputCurves, and the curves in it are reversed and
            // regenerated in place in the reversed case, so the caller's curves change. The
            // rotation start iIndiceRef1 is index 0 unless the neighbour tests below move it.
            int iIndiceRef1 = 0;
            // Reference direction runs from startSeg.P1 to startSeg.P0; a curve pointing that way
            // keeps the list's direction.
            Vector3D vRef1 = new Vector3D(startSeg.P1, startSeg.P0);
            vRef1.Normalize();
            bool bReverse = false;
            List<ICurve> lCopy = lInputCurves;
            List<ICurve> lCopyOrdered = new List<ICurve>();

            // Determine the closest segment to the input segment

            Segment3D sSeg;
            int iIndiceClosest = 0;
            double dDistMidPt;
            double dDistMidPtMin = 100000;
            // The curve whose chord midpoint lies nearest to its projection on startSeg is taken
            // as the curve lying along startSeg.
            for (int i = 0; i < lCopy.Count(); i++)
            {
                pStartTmp = lCopy[i].StartPoint.ProjectTo(startSeg);
                pEndTmp = lCopy[i].EndPoint.ProjectTo(startSeg);
                sSeg = new Segment3D(lCopy[i].StartPoint, lCopy[i].EndPoint);
                dDistMidPt= sSeg.MidPoint.DistanceTo(sSeg.MidPoint.ProjectTo(startSeg));
                if (dDistMidPt < dDistMidPtMin)
                {
                    dDistMidPtMin = dDistMidPt;
                    iIndiceClosest = i;
                }
            }
            pStartTmp = lCopy[iIndiceClosest].StartPoint.ProjectTo(startSeg);
            pEndTmp = lCopy[iIndiceClosest].EndPoint.ProjectTo(startSeg);
            Vector3D vDir = new Vector3D(pStartTmp, pEndTmp);
            vDir.Normalize();
            // Same direction as P1->P0 keeps the order; any other result, including
            // near-perpendicular chords, takes the reversed branch.
            if(vDir.DistanceTo(vRef1)<_dTolerance) // same direction
            {
                int iNext = (iIndiceClosest == lCopy.Count() - 1) ? 0 : iIndiceClosest + 1;
                pStartTmp = lCopy[iNext].StartPoint.ProjectTo(startSeg);
                pEndTmp = lCopy[iNext].EndPoint.ProjectTo(startSeg);

                // The next curve becomes the start only if its start lies on startSeg within 0.1,
                // its end is off it by more than 0.1, it is not index 0, and its start is nearer
                // to startSeg.P0 than curve 0's start is.
                if (pStartTmp.DistanceTo(lCopy[iNext].StartPoint) < 10 * _dTolerance && 
                    pEndTmp.DistanceTo(lCopy[iNext].EndPoint) > 10 * _dTolerance &&
                    iNext > 0 &&
                    startSeg.P0.DistanceTo(lCopy[iNext].StartPoint) < startSeg.P0.DistanceTo(lCopy[iIndiceRef1].StartPoint))
                    iIndiceRef1 = iNext;
            }
            else // opposite direction
            {
                bReverse = true;
                int iPrevious = (iIndiceClosest == 0) ? lCopy.Count() - 1 : iIndiceClosest - 1;
                pStartTmp = lCopy[iPrevious].StartPoint.ProjectTo(startSeg);
                pEndTmp = lCopy[iPrevious].EndPoint.ProjectTo(startSeg);
                // Mirror test on the previous curve, using the end point on startSeg and the start
                // point off it, with the tighter _dTolerance of 0.01 and a <= comparison on the
                // distance to P0.
                if (pEndTmp.DistanceTo(lCopy[iPrevious].EndPoint) < _dTolerance && 
                    pStartTmp.DistanceTo(lCopy[iPrevious].StartPoint) > _dTolerance && 
                    iPrevious > 0 &&
                    startSeg.P0.DistanceTo(lCopy[iPrevious].EndPoint) <= startSeg.P0.DistanceTo(lCopy[iIndiceRef1].EndPoint))
                    iIndiceRef1 = iPrevious;
            }

            if (bReverse)
            {
                // Backwards from the start index, then down from the last curve. With 5 curves and
                // start index 2, the order is 2,1,0,4,3 with each curve reversed; the forward
                // branch gives 2,3,4,0,1.
                for (int i = iIndiceRef1; i > -1; i--)
                {
                    lCopy[i].Reverse();
                    (lCopy[i] as Entity).Regen(_dTolerance);
                    lCopyOrdered.Add(lCopy[i]);
                }
                for (int i = lCopy.Count() - 1; i > iIndiceRef1; i--)
                {
                    lCopy[i].Reverse();
                    (lCopy[i] as Entity).Regen(_dTolerance);
                    lCopyOrdered.Add(lCopy[i]);
                }
            }
            else
            {
                for (int i = iIndiceRef1; i < lCopy.Count(); i++)
                {
                    lCopyOrdered.Add(lCopy[i]);
                }
                for (int i = 0; i < iIndiceRef1; i++)
                {
                    lCopyOrdered.Add(lCopy[i]);
                }
            }
            return lCopyOrdered;
        }

        /// <summary>
        /// Transform an ICurve containing arcs into a full arc (mainly used after creating arc by points)
        /// </summary>
        public static Arc ConvertToArc(Curve curve, double dTolerance)
        {
            // Needs more than two sampled vertices. The fitted arc is accepted only if every
            // vertex is within dTolerance of its closest point on the arc; otherwise the result is
            // null. If the curve has no vertices, it is regenerated in place first.
            Arc arcOut = null;
            if (curve != null)
            {
                if (curve.Vertices == null)
                    curve.Regen(dTolerance);
                if (curve.Vertices.Count() > 2)
                {
                    Arc arc1 = null;
                    // Closed curve: two three-point arcs are built, over the first and second
                    // halves. With 9 vertices, the indices are 0, 2, 4 and 4, 6, 8, since
                    // Count()/4*3 is (9/4)*3 = 6 in integer arithmetic. Both must build; the full
                    // 2π arc then uses only the first arc's plane, centre and radius.
                    if (curve.Vertices[0].DistanceTo(curve.Vertices.Last()) < dTolerance)
                    {
                        Arc ar2 = null;
                        Arc ar3 = null;
                        // Create one when start and end are the same
                        try
                        {
                            ar2 = new Arc(curve.Vertices[0], curve.Vertices[curve.Vertices.Count() / 4], curve.Vertices[curve.Vertices.Count() / 2], false);
                        }
                        catch
                        {

                        }
                        if (ar2 != null)
                        {
                            try
                            {
                                ar3 = new Arc(curve.Vertices[curve.Vertices.Count() / 2], curve.Vertices[curve.Vertices.Count() / 4 * 3], curve.Vertices.Last(), false);
                            }
                            catch
                            {
                            }
                        }
                        if ((ar2 != null) && (ar3 != null))
                            arc1 = new Arc(ar2.Plane, ar2.Center, ar2.Radius, 2 * Math.PI);
                    }
                    else
                    {
                        try
                        {
                            // Open curve: arc through the first, middle and last vertex.
                            arc1 = new Arc(curve.Vertices[0], curve.Vertices[curve.Vertices.Count() / 2], curve.Vertices.Last(), false);
                        }
                        catch
                        {
                            arc1 = null;
                        }
                    }

                    if (arc1 != null)
                    {
                        bool bFail = false;
                        try
                        {
                            arc1.Regen(dTolerance);
                            double dParam;
                            foreach (Point3D p in curve.Vertices)
                            {
                                // The arc is projected onto at each vertex; one vertex farther
                                // than dTolerance rejects the fit.
                                arc1.ClosestPointTo(p, out dParam);
                                if (arc1.PointAt(dParam).DistanceTo(p) > dTolerance)
                                {
                                    bFail = true;
                                    break;
                                }
                            }
                            if (!bFail)
                                arcOut = arc1;
                        }
                        catch (OutOfMemoryException e)
                        {
                            Console.WriteLine(e.Message);
                        }
                    }

                }
            }

            return arcOut;
        }

        public static Arc ConvertToArcNew(Curve curve, double dTolerance)
        {
            // Builds the arc the same way as ConvertToArc but checks only three points, arc start
            // against vertex 0, arc midpoint against the middle vertex and arc end against the
            // last vertex, instead of every vertex.
            Arc arcOut = null;
            if (curve != null)
            {
                if (curve.Vertices == null)
                    curve.Regen(dTolerance);
                if (curve.Vertices.Count() > 2)
                {
                    Arc arc1 = null;
                    if (curve.Vertices[0].DistanceTo(curve.Vertices.Last()) < dTolerance)
                    {
                        Arc ar2 = null;
                        Arc ar3 = null;
                        // Create one when start and end are the same
                        try
                        {
                            ar2 = new Arc(curve.Vertices[0], curve.Vertices[curve.Vertices.Count() / 4], curve.Vertices[curve.Vertices.Count() / 2], false);
                        }
                        catch
                        {

                        }
                        if (ar2 != null)
                        {
                            try
                            {
                                ar3 = new Arc(curve.Vertices[curve.Vertices.Count() / 2], curve.Vertices[curve.Vertices.Count() / 4 * 3], curve.Vertices.Last(), false);
                            }
                            catch
                            {
                            }
                        }
                        if ((ar2 != null) && (ar3 != null))
                            arc1 = new Arc(ar2.Plane, ar2.Center, ar2.Radius, 2 * Math.PI);
                    }
                    else
                    {
                        try
                        {
                            arc1 = new Arc(curve.Vertices[0], curve.Vertices[curve.Vertices.Count() / 2], curve.Vertices.Last(), false);
                        }
                        catch
                        {
                            arc1 = null;
                        }
                    }

                    if ((arc1 != null) && (arc1.StartPoint.DistanceTo(curve.Vertices[0])<dTolerance) && 
                        (arc1.MidPoint.DistanceTo(curve.Vertices[curve.Vertices.Count() / 2]) < dTolerance) &&
                        (arc1.EndPoint.DistanceTo(curve.Vertices.Last())<dTolerance)
                        )
                    {
                        arcOut = arc1;
                    }
                }
            }

            return arcOut;
        }

        public static Line ConvertToLine(ICurve curveRef, double dTolerance)
        {
            // Accepts Curve, Arc and Line by exact type name; other types give null. The chord
            // from the first to the last sampled vertex is kept only if every vertex is within
            // dTolerance of it, so a shallow arc can pass: a chord of 2 on radius 100 has a
            // sagitta of about 0.005, below 0.01.
            Line lOut = null;
            if (curveRef != null)
            {
                Entity eRef = null;
                if (curveRef.GetType().Name == "Curve")
                {
                    eRef = curveRef as Curve;
                }
                else if (curveRef.GetType().Name == "Arc")
                {
                    eRef = curveRef as Arc;
                }
                else if (curveRef.GetType().Name == "Line")
                {
                    eRef = curveRef as Line;
                }
                if (eRef != null)
                {
                    if (eRef.Vertices == null)
                        eRef.Regen(dTolerance);
                    if (eRef.Vertices.Count() > 1)
                    {
                        Line l1 = null;
                        try
                        {
                            // An exception from the Line constructor leaves the result null.
                            l1 = new Line(eRef.Vertices[0], eRef.Vertices.Last());
                        }
                        catch
                        {
                            l1 = null;
                        }
                        if (l1 != null)
                        {
                            double d;
                            bool bFail = false;
                            l1.Regen(dTolerance);
                            foreach (Point3D p in eRef.Vertices)
                            {
                                l1.ClosestPointTo(p, out d);
                                if (l1.PointAt(d).DistanceTo(p) > dTolerance)
                                {
                                    bFail = true;
                                    break;
                                }
                            }
                            if (!bFail)
                                lOut = l1;
                        }

                    }
                }
            }
            return lOut;
        }

        /// <summary>
        /// Conversion of curve containing arc into arc or line
        /// </summary>
        public static ICurve Convert(ICurve curve, double dTolerance)
        {
            // Only objects whose runtime type is named Curve are converted: first to an Arc, then
            // to a Line. If neither fits, or for any other type, the input is returned unchanged.
            ICurve iUpdatedCurve = curve;
            if (curve != null && curve.GetType().Name == "Curve")
            {
                // we try to convert into arc
                Arc ar1 = ConvertToArc((curve as Curve), dTolerance);
                if (ar1 != null)
                    iUpdatedCurve = ar1;
                else
                {
                    Line l1 = ConvertToLine(curve, dTolerance);
                    if (l1 != null)
                        iUpdatedCurve = l1;
                }
            }
            return iUpdatedCurve;
        }

        #endregion

        private static List<ICurve> ForceCurveClose(List<ICurve> inCurve, double dTolerance)
        {
            // Null returns null, and a single curve or a list with no open curve is returned as
            // the same list. Otherwise a new list is built: closed curves are copied across, each
            // open curve is joined with a shorter open partner that shares both ends, and an open
            // curve with no partner has its small internal gaps snapped shut.
            bool bModify = false;
            if (inCurve == null)
                return null;
            if (inCurve.Count() == 1)
                return inCurve;

            foreach (ICurve iCurve in inCurve)
            {
                if (!IsClosedCurve(iCurve))
                {
                    bModify = true;
                    break;
                }
            }

            if (bModify)
            {
                List<ICurve> lCorrectedCurve = new List<ICurve>();
                for (int i = 0; i < inCurve.Count; i++)
                {
                    if (!IsClosedCurve(inCurve[i]))
                    {
                        // try to find a match
                        bool bMatch = false;
                        for (int j = 0; j < inCurve.Count; j++)
                        {
                            if (j == i)
                                continue;
                            else if (!IsClosedCurve(inCurve[j]) &&
                                inCurve[j].Length() < inCurve[i].Length())
                            {
                                // bArrivalLast: the partner starts where i ends and ends where i
                                // starts. bArrivalFirst: both start together and end together.
                                bool bArrivalLast = inCurve[i].EndPoint.DistanceTo(inCurve[j].StartPoint) < dTolerance &&
                                    inCurve[i].StartPoint.DistanceTo(inCurve[j].EndPoint) < dTolerance;
                                bool bArrivalFirst = inCurve[i].EndPoint.DistanceTo(inCurve[j].EndPoint) < dTolerance &&
                                    inCurve[i].StartPoint.DistanceTo(inCurve[j].StartPoint) < dTolerance;
                                if (bArrivalLast || bArrivalFirst)
                                {
                                    // modify j curve
                                    ICurve[] lCurves = inCurve[j].GetIndividualCurves();
                                    List<ICurve> lNewCurve = new List<ICurve>();
                                    lNewCurve.AddRange(inCurve[i].GetIndividualCurves());
                                    for (int k = 0; k < lCurves.Count(); k++)
                                    {
                                        // A single-piece partner has both ends snapped to i's
                                        // ends. The first and last pieces of a multi-piece partner
                                        // get only their outer end snapped; Modify changes only
                                        // lines, so other pieces keep their own ends.
                                        if (lCurves.Length == 1)
                                        {
                                            lNewCurve.Add(bArrivalLast ? Modify(lCurves[k], inCurve[i].EndPoint, inCurve[i].StartPoint)
                                                : Modify(lCurves[k], inCurve[i].StartPoint, inCurve[i].EndPoint));
                                        }
                                        else if (k == 0)
                                        {
                                            lNewCurve.Add(bArrivalLast ? Modify(lCurves[k], inCurve[i].EndPoint, null)
                                                : Modify(lCurves[k], inCurve[i].StartPoint, null));
                                        }
                                        else if (k == lCurves.Length - 1)
                                        {
                                            lNewCurve.Add(bArrivalLast ? Modify(lCurves[k], null, inCurve[i].StartPoint)
                                                : Modify(lCurves[k], null, inCurve[i].EndPoint));
                                        }
                                        else
                                        {
                                            // Middle pieces keep their direction for bArrivalLast;
                                            // for bArrivalFirst, lines among them are rebuilt end
                                            // to start.
                                            lNewCurve.Add(bArrivalLast ? lCurves[k] : Modify(lCurves[k], lCurves[k].EndPoint, lCurves[k].StartPoint));
                                        }
                                    }
                                    // Sorted and oriented, since with bArrivalFirst the
                                    // partner is walked backwards.
                                    lCorrectedCurve.Add(new CompositeCurve(lNewCurve, true));
                                    bMatch = true;
                                    break;
                                }
                            }
                        }
                        if (!bMatch)
                        {
                            ICurve[] lCurves = inCurve[i].GetIndividualCurves();
                            List<ICurve> lNewCurve = new List<ICurve>();
                            for (int j = 0; j < lCurves.Count(); j++)
                            {
                                // The previous piece wraps to the last one, so the first piece is
                                // snapped to the last piece's end, which closes the loop. A gap is
                                // snapped only when it is within dTolerance; larger gaps are kept.
                                int iPrevious = (j == 0) ? lCurves.Count() - 1 : j - 1;
                                double dDist = lCurves[j].StartPoint.DistanceTo(lCurves[iPrevious].EndPoint);
                                lNewCurve.Add((dDist > dTolerance) ? lCurves[j] : Modify(lCurves[j], lCurves[iPrevious].EndPoint, null));
                            }
                            CompositeCurve ccNew = CreateCompositeCurve(lNewCurve);
                            // test if Ok
                            if (IsClosedCurve(ccNew))
                            {
                                lCorrectedCurve.Add(ccNew);
                            }
                            else
                            {
                                lCurves = ccNew.GetIndividualCurves();
                                // verify if ok
                                bool bOk = false;
                                // bOk becomes true when a gap larger than dTolerance remains, and
                                // in that case the curve is left out of the result.
                                for (int j = 0; j < lCurves.Count(); j++)
                                {
                                    int iPrevious = (j == 0) ? lCurves.Count() - 1 : j - 1;
                                    double dDist = lCurves[j].StartPoint.DistanceTo(lCurves[iPrevious].EndPoint);
                                    if (dDist > dTolerance)
                                    {
                                        bOk = true;
                                        break;
                                    }
                                }
                                if (!bOk)
                                    lCorrectedCurve.Add(ccNew);
                            }

                        }
                    }
                    else
                    {
                        lCorrectedCurve.Add(inCurve[i]);
                    }
                }
                return lCorrectedCurve;
            }
            return inCurve;
        }

        /// <summary>
        /// A curve is closed when it has at least three vertices and its ends meet
        /// </summary>
        public static bool IsClosedCurve(ICurve curve)
        {
            // The curve is cast to Entity and regenerated in place when it has no vertices. The
            // end gap is tested against 10 × _dTolerance = 0.1, so a two-vertex line is never
            // closed, while a circle with at least three samples is.
            if (curve == null)
                return false;
            bool bClosed;
            Entity eCurve = curve as Entity;
            if (eCurve.Vertices == null)
                eCurve.Regen(_dTolerance);
            if (eCurve.Vertices.Count() < 3)
            {
                bClosed = false;
            }
            else
            {
                bClosed = true;
                if (curve.EndPoint.DistanceTo(curve.StartPoint) > _dTolerance * 10)
                    bClosed = false;
            }
            return bClosed;
        }

        /// <summary>
        /// Determine if a point lies on a segment (ends included)
        /// </summary>
        public static bool IsInsideSeg(Point3D point, Segment3D segRef)
        {
            // The point must lie within _dTolerance of its projection on segRef. It then counts as
            // inside if the projection is at an end, or if the unit vectors to the two ends point
            // opposite ways. For (0,0)-(10,0) and point (4,0), these are (-1,0) and (1,0),
            // distance 2, so the point is inside. A projection past either end sees both ends in
            // the same direction, distance about 0, so it fails.
            bool bInside = false;
            Point3D pPrj = point.ProjectTo(segRef);
            if (pPrj.DistanceTo(point) < _dTolerance)
            {
                Vector3D vToP0 = new Vector3D(pPrj, segRef.P0);
                Vector3D vToP1 = new Vector3D(pPrj, segRef.P1);
                if (vToP0.Length < _dTolerance || vToP1.Length < _dTolerance)
                {
                    bInside = true;
                }
                else
                {
                    vToP0.Normalize(); vToP1.Normalize();
                    // the ends are on both sides of the point
                    if (vToP0.DistanceTo(vToP1) > _dTolerance)
                        bInside = true;
                }
            }
            return bInside;
        }

        #region  Extract Contours 3D

        /// <summary>
        /// Build a closed contour starting from a given edge, by linking the unused edges
        /// </summary>
        private static CompositeCurve CreateContour(int iStartContour, List<ICurve> lRefEdges, ref List<int> lRefUsedEdges, double dLinkTolerance, bool bOnlyArcs = false)
        {
            // Returns a closed CompositeCurve starting with edge iStartContour, or null for a bad
            // index, an empty list or a chain that does not close. Indices go into lRefUsedEdges
            // only once a loop closes, so edges from a failed chain stay available.
            if (lRefEdges != null && lRefEdges.Count() > 0 && iStartContour > -1 && iStartContour < lRefEdges.Count())
            {
                List<int> lUsedEdges = new List<int>() { iStartContour };
                List<ICurve> lEdges = new List<ICurve>() { lRefEdges[iStartContour] };
                if (bOnlyArcs)
                {
                    // Arc-only mode makes one pass in index order and never reverses an arc, so
                    // the chain can only grow through arcs found later in the list that start at
                    // the current end.
                    for (int i = 0; i < lRefEdges.Count(); i++)
                    {
                        if (lRefEdges[i].GetType().Name == "Arc" && !lUsedEdges.Contains(i) && !lRefUsedEdges.Contains(i) &&
                            lEdges.Last().EndPoint.DistanceTo(lRefEdges[i].StartPoint) < dLinkTolerance)
                        {
                            lEdges.Add(lRefEdges[i]);
                            lUsedEdges.Add(i);
                            if (lEdges.First().StartPoint.DistanceTo(lRefEdges[i].EndPoint) < dLinkTolerance)
                            {
                                lRefUsedEdges.AddRange(lUsedEdges);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // General mode: any edge type, either orientation, with the search restarted
                    // after each edge is added.
                    CreateContourSub(lRefEdges, ref lRefUsedEdges, ref lEdges, ref lUsedEdges, dLinkTolerance);
                }

                if (lEdges.First().StartPoint.DistanceTo(lEdges.Last().EndPoint) < dLinkTolerance)
                    return CreateCompositeCurve(lEdges);
            }
            return null;
        }

        private static void CreateContourSub(List<ICurve> lRefEdges, ref List<int> lRefUsedEdges, ref List<ICurve> lEdges, ref List<int> lUsedEdges, double dTolerance)
        {
            // Greedy chaining: the first unused edge whose start or end touches the current chain
            // end is taken, and an edge matched by its end is reversed in place in the caller's
            // list. There is no backtracking, so at a junction the lowest index wins. The loop
            // ends when a full scan adds nothing or the chain closes.
            int i = -1;
            while (i < lRefEdges.Count())
            {
                i++;
                // i reaches lRefEdges.Count() on the last step, so the bound is checked here
                // before indexing. The start edge is already in lUsedEdges, so it is never added
                // again.
                if (!lUsedEdges.Contains(i) && !lRefUsedEdges.Contains(i) && i < lRefEdges.Count())
                {
                    ICurve nextEdge = null;
                    if (lEdges.Last().EndPoint.DistanceTo(lRefEdges[i].StartPoint) < dTolerance)
                    {
                        nextEdge = lRefEdges[i];
                    }
                    else if (lEdges.Last().EndPoint.DistanceTo(lRefEdges[i].EndPoint) < dTolerance)
                    {
                        lRefEdges[i].Reverse();
                        nextEdge = lRefEdges[i];
                    }

                    if (nextEdge != null)
                    {
                        lEdges.Add(nextEdge);
                        lUsedEdges.Add(i);
                        if (lEdges.First().StartPoint.DistanceTo(lEdges.Last().EndPoint) < dTolerance)
                        {
                            lRefUsedEdges.AddRange(lUsedEdges);
                            return;
                        }
                        // restart the search from the new end point
                        i = -1;
                    }
                }
            }
        }

        /// <summary>
        /// Extraction of the loops from a list of edges : the longest one is the external loop, the others are internal
        /// </summary>
        public static void ExtractLoops3D(List<ICurve> lEdges, out CompositeCurve extEdges, out List<CompositeCurve> intEdges)
        {
            // Loops are collected in three passes with growing reach, and the longest by Length()
            // becomes extEdges. The remaining loops, longest first, go to intEdges. A null edge
            // list leaves extEdges null and intEdges empty.
            extEdges = null;
            intEdges = new List<CompositeCurve>();
            List<CompositeCurve> lLoops = new List<CompositeCurve>();

            if (lEdges != null)
            {
                // Simplify works on the list object the caller passed in, so merged or removed
                // edges change the caller's list too.
                Simplify(ref lEdges);

                ICurve edge;
                List<int> lUsedEdges = new List<int>();
                CompositeCurve ccLoop;

                // Full circles, closed curves and contours made of arcs only
                for (int i = 0; i < lEdges.Count(); i++)
                {
                    if (lUsedEdges.Contains(i))
                        continue;
                    edge = lEdges[i];
                    if (edge.GetType().Name == "Arc")
                    {
                        Arc arc = edge as Arc;
                        // An arc whose ends meet and whose radius exceeds _dTolerance is a full
                        // turn and becomes a circle loop; other arcs try to close with further
                        // arcs.
                        if (edge.StartPoint.DistanceTo(edge.EndPoint) < _dTolerance && arc.Radius > _dTolerance)
                        {
                            lLoops.Add(CreateCompositeCurve(Circle(arc)));
                            lUsedEdges.Add(i);
                        }
                        else
                        {
                            ccLoop = CreateContour(i, lEdges, ref lUsedEdges, _dTolerance, true);
                            if (ccLoop != null)
                                lLoops.Add(ccLoop);
                        }
                    }
                    else if (IsClosedCurve(edge))
                    {
                        lLoops.Add(CreateCompositeCurve(edge));
                        lUsedEdges.Add(i);
                    }
                }

                // Contours made of any kind of edges
                for (int i = 0; i < lEdges.Count(); i++)
                {
                    if (lUsedEdges.Contains(i))
                        continue;
                    ccLoop = CreateContour(i, lEdges, ref lUsedEdges, _dTolerance, false);
                    if (ccLoop != null)
                        lLoops.Add(ccLoop);
                }

                // Remaining edges are linked with a larger tolerance
                if (lUsedEdges.Count() != lEdges.Count())
                {
                    for (int i = 0; i < lEdges.Count(); i++)
                    {
                        if (lUsedEdges.Contains(i))
                            continue;
                        ccLoop = CreateContour(i, lEdges, ref lUsedEdges, 100 * _dTolerance, false);
                        if (ccLoop != null)
                            lLoops.Add(ccLoop);
                    }
                }

                if (lLoops.Count > 0)
                {
                    // With loops of length 40, 12.6 and 8, extEdges is the 40 loop and intEdges is
                    // [12.6, 8].
                    List<CompositeCurve> lSorted = lLoops.OrderByDescending(x => x.Length()).ToList();
                    extEdges = lSorted[0];
                    lSorted.RemoveAt(0);
                    intEdges = lSorted;
                }
            }
        }

        /// <summary>
        /// Extraction of loops from a surface
        /// </summary>
        public static void ExtractLoops3D(Surface surf, out CompositeCurve extEdges, out List<CompositeCurve> intEdges)
        {
            extEdges = null;
            intEdges = new List<CompositeCurve>();

            if (surf != null)
            {
                // Surface.ExtractEdges gives the boundary edges, which go through the list version
                // of ExtractLoops3D.
                ICurve[] curves = surf.ExtractEdges();
                if (curves != null)
                    ExtractLoops3D(curves.ToList(), out extEdges, out intEdges);
            }
        }

        public static List<ICurve> getContoursV2(List<Entity> entities, string ColorIntPart)
        {
            // Each entity whose Color.Name equals ColorIntPart (a case-sensitive string
            // comparison) is skipped. Circles, linear paths and composite curves are treated as
            // closed candidates. Lines, arcs, converted curves and sampled pieces of other types
            // are gathered as open edges to be linked into loops. Only results that pass
            // IsClosedCurve are returned.
            double dMiniLenght = 0.01;
            double dTolerance = 0.1;
            bool bReconstitution = false;

            List<ICurve> lClosedCurveCollected = new List<ICurve>();

            List<ICurve> lUnClosedCurveCollected = new List<ICurve>();
 

            foreach (Entity entity in entities)
            {
                string strType = entity.GetType().Name;

                switch (strType)
                {
                    case "Circle":
                        Circle circle = entity.Clone() as Circle;
                        if (circle.Color.Name.Equals(ColorIntPart))
                            break;
                        circle.Regen(dTolerance);
                        lClosedCurveCollected.Add(circle);
                        break;
                    case "Line":
                        Line line = entity.Clone() as Line;
                        // Lines of length 0.01 or less are dropped before linking.
                        if (line.Length() <= dMiniLenght)
                            break;
                        if (line.Color.Name.Equals(ColorIntPart))
                            break;
                        lUnClosedCurveCollected.Add(line);
                        bReconstitution = true;
                        break;
                    case "Arc":
                        Arc arc = entity.Clone() as Arc;
                        if (arc.Color.Name.Equals(ColorIntPart))
                            break;
                        arc.Regen(dTolerance);
                        lUnClosedCurveCollected.Add(arc);
                        bReconstitution = true;
                        break;
                    case "LinearPath":
                        LinearPath linearpath = entity.Clone() as LinearPath;
                        if (linearpath.Color.Name.Equals(ColorIntPart))
                            break;
                        linearpath.Regen(dTolerance);
                        lClosedCurveCollected.Add(linearpath);
                        break;
                    case "CompositeCurve":
                        CompositeCurve compocurve = entity.Clone() as CompositeCurve;
                        if (compocurve.Color.Name.Equals(ColorIntPart))
                            break;
                        compocurve.Regen(dTolerance);
                        lClosedCurveCollected.Add(compocurve);
                        break;
                    case "Curve":
                        Curve curve = entity.Clone() as Curve;
                        if (curve.Color.Name.Equals(ColorIntPart))
                            break;

                        bReconstitution = true;
                        curve.Regen(dTolerance);

                        // test if is a liimit case
                        Arc a1 = ConvertToArc(curve, dTolerance);
                        // A fit with radius 100000 or more is not kept as an arc; the curve then
                        // tries the chord test, and otherwise is split into one line per pair of
                        // consecutive sampled vertices.
                        if(a1!=null && a1.Radius < 100000)
                        {
                            lUnClosedCurveCollected.Add(a1);
                        }
                        else
                        {
                            Line l1 = ConvertToLine(curve, dTolerance);
                            if (l1 != null)
                            {
                                lUnClosedCurveCollected.Add(l1);
                            }
                            else
                            {
                                for (int i1 = 1; i1 < curve.Vertices.Count(); i1++)
                                    lUnClosedCurveCollected.Add(new Line(curve.Vertices[i1 - 1], curve.Vertices[i1]));
                            }
                        }

                        
                        
                        break;
                    default:
                        Color color = entity.Color;
                        if (color.Name.Equals(ColorIntPart))
                            break;
                        // This case regenerates the original entity, not a clone, so the caller's
                        // entity gets new vertices; each sampled segment longer than 0.01 becomes
                        // a line.
                        entity.Regen(dTolerance);
                        bReconstitution = true;

                        for (int i1 = 1; i1 < entity.Vertices.Count(); i1++)
                        {
                            Line l = new Line(entity.Vertices[i1 - 1], entity.Vertices[i1]);
                            if(l.Length()>dMiniLenght)
                                lUnClosedCurveCollected.Add(l);
                        }
                        break;
                }
            }

            if (bReconstitution)
            {
                List<CompositeCurve> lCampositeCurve = new List<CompositeCurve>();
                // ccExt is null when no loop formed; IsClosedCurve(null) returns false, so the
                // final filter drops it.
                ExtractLoops3D(lUnClosedCurveCollected, out CompositeCurve ccExt, out lCampositeCurve);
                lClosedCurveCollected.Add(ccExt);
                // Add only internal loops here
                lClosedCurveCollected.AddRange(lCampositeCurve);
            }

            List<ICurve> lClosedCurve = new List<ICurve>();
            // keep only closed countour
            foreach (ICurve curve in lClosedCurveCollected)
            {
                if (IsClosedCurve(curve))
                    lClosedCurve.Add(curve);
            }
            return lClosedCurve;
        }


        public static List<ICurve> getContours(List<Entity> entities, Vector3D vObjectDepthDirection, string ColorIntPart)
        {
            // Same collection path as getContoursV2 without Regen, length filtering or Curve
            // handling; entity types other than the five listed are ignored.
            bool bReconstitution = false;

            List<ICurve> lClosedCurveCollected = new List<ICurve>();

            List<ICurve> lUnClosedCurveCollected = new List<ICurve>();

            foreach (Entity entity in entities)
            {
                string strType = entity.GetType().Name;

                switch (strType)
                {
                    case "Circle":
                        Circle circle = entity.Clone() as Circle;
                        if (circle.Color.Name.Equals(ColorIntPart))
                            break;
                        lClosedCurveCollected.Add(circle);
                        break;
                    case "Line":
                        Line line = entity.Clone() as Line;
                        if (line.Color.Name.Equals(ColorIntPart))
                            break;
                        lUnClosedCurveCollected.Add(line);
                        bReconstitution = true;
                        break;
                    case "Arc":
                        Arc arc = entity.Clone() as Arc;
                        if (arc.Color.Name.Equals(ColorIntPart))
                            break;
                        lUnClosedCurveCollected.Add(arc);
                        bReconstitution = true;

                        break;
                    case "LinearPath":
                        LinearPath linearpath = entity.Clone() as LinearPath;
                        if (linearpath.Color.Name.Equals(ColorIntPart))
                            break;
                        lClosedCurveCollected.Add(linearpath);
                        break;
                    case "CompositeCurve":
                        CompositeCurve compocurve = entity.Clone() as CompositeCurve;
                        if (compocurve.Color.Name.Equals(ColorIntPart))
                            break;
                        lClosedCurveCollected.Add(compocurve);
                        break;

                }
            }

            if (bReconstitution)
            {
               
                List<CompositeCurve> lCampositeCurve = new List<CompositeCurve>();
                ExtractLoops3D(lUnClosedCurveCollected, out CompositeCurve ccExt, out lCampositeCurve);
                lClosedCurveCollected.Add(ccExt);
                lClosedCurveCollected.AddRange(lCampositeCurve);
            }

            List<ICurve> lClosedCurve = new List<ICurve>();
            foreach (ICurve curve in lClosedCurveCollected)
            {
                if (IsClosedCurve(curve))
                    lClosedCurve.Add(curve);
            }

            return lClosedCurve;
        }

        #endregion

        #region Subcurve

        /// <summary>
        /// Extract subcurves only from an entity
        /// </summary>
        public static ICurve SubCurve(Entity refCurve, Point3D pStart , Point3D pEnd , double dTolerance)
        {
            // Each end is placed at its nearest sampled vertex; that vertex is replaced by the
            // exact given point, and the vertices strictly between the two are kept. With vertices
            // 0..9, a start nearest 3 and an end nearest 7 give pStart, v4, v5, v6, pEnd. The
            // result is an Arc when ConvertToArc fits, otherwise a Curve of degree min(3, points -
            // 1).
            ICurve curveOut = null;
            if (refCurve != null)
            {
                if (refCurve.Vertices == null)
                    refCurve.Regen(dTolerance); // sample curve at a dTolerance distance

                int indiceMembStart = -1;
                int indiceMembEnd = -1;
                double dDist = 100000;
                double dDistEnd = 100000;

                for (int i = 0; i < refCurve.Vertices.Count(); i++)
                {
                    double distK = refCurve.Vertices[i].DistanceTo(pStart);
                    if (distK < dDist)
                    {
                        dDist = distK;
                        indiceMembStart = i;
                    }
                    distK = refCurve.Vertices[i].DistanceTo(pEnd);
                    if (distK < dDistEnd)
                    {
                        dDistEnd = distK;
                        indiceMembEnd = i;
                    }
                }

                List<Point3D> lVertices = new List<Point3D>();
                lVertices.Add(pStart);
                // Both points share the nearest vertex, so the path goes all the way round: from
                // after that vertex to the last vertex, then from vertex 0 up to just before it.
                if (indiceMembStart == indiceMembEnd) // On the same Edge, we take all curve !!
                {
                    for (int j = indiceMembStart + 1; j < refCurve.Vertices.Count(); j++)
                        lVertices.Add(refCurve.Vertices[j]);
                    for (int j = 0; j < indiceMembEnd; j++)
                        lVertices.Add(refCurve.Vertices[j]);
                }
                else if(indiceMembEnd < indiceMembStart)
                {
                    // Start at the last vertex and end at vertex 0: vertices 0 to count-2 are
                    // taken in forward order instead of wrapping.
                    if (indiceMembStart == refCurve.Vertices.Count() - 1 && indiceMembEnd == 0)
                    {
                        // Extract a proper subcurve
                        for (int j = indiceMembEnd; j < indiceMembStart; j++)
                            lVertices.Add(refCurve.Vertices[j]);
                    }
                    else
                    {
                        // End before start: wrap over the seam. A start at 7 and an end at 2 on 10
                        // vertices give pStart, v8, v9, v0, v1, pEnd.
                        for (int j = indiceMembStart + 1; j < refCurve.Vertices.Count(); j++)
                            lVertices.Add(refCurve.Vertices[j]);
                        for (int j = 0; j < indiceMembEnd; j++)
                            lVertices.Add(refCurve.Vertices[j]);
                    }
                }
                else
                {
                    for (int j = indiceMembStart + 1; j < indiceMembEnd ; j++)
                        lVertices.Add(refCurve.Vertices[j]);
                }
                lVertices.Add(pEnd);

                Curve exitCurve = new Curve(Math.Min(3, lVertices.Count - 1), lVertices);
                Arc arcTmp = ConvertToArc(exitCurve, dTolerance);
                if (arcTmp != null)
                {
                    curveOut = arcTmp;
                }
                else
                {
                    curveOut = exitCurve;
                }
            }
            return curveOut;
        }

        /// <summary>
        /// Used to extract subcurve from a composite curve
        /// </summary>
        public static ICurve SubCurve(ICurve refCurve, Point3D pStart, Point3D pEnd)
        {
            ICurve curveOut = null;
            if(refCurve!=null)
            {
                // On an open curve, coinciding points give a zero-length line. On a closed curve
                // they go on, and a full loop is extracted.
                if(!refCurve.IsClosed && pStart.DistanceTo(pEnd) < _dTolerance)
                {
                    return new Line(pStart, pStart); // return a fictive line with no length
                }
                if (refCurve.GetType().Name == "CompositeCurve")
                {
                    CompositeCurve cc = refCurve as CompositeCurve;
                    
                    cc.Project(pStart, out double dParamStart);
                    cc.Project(pEnd, out double dParamEnd);

                    // A start parameter beyond the end parameter means the requested part crosses
                    // the seam. For a closed composite with domain 0..4, start at 3.5 and end at
                    // 0.5, the result is 3.5..4 followed by 0..0.5.
                    if (dParamStart > dParamEnd)
                    {
                        // externalise this part
                        ICurve ic1, ic2;

                        cc.SubCurve(pStart, cc.EndPoint, out ic1);
                        // Dans le cas d'une courbe fermé, l'ordre des parametre est inversée, donc pStart derrière pEnd
                        cc.SubCurve(cc.StartPoint, pEnd, out ic2);
                        if(ic1== null || ic2 == null)
                        {
                            // If either half fails, the points are swapped, so the result then
                            // runs from pEnd to pStart.
                            return SubCurve(refCurve, pEnd, pStart);
                        }
                        else
                        {
                            List<ICurve> lCurves = new List<ICurve>();
                            if (ic1.GetType().Name == "CompositeCurve")
                                lCurves.AddRange((ic1 as CompositeCurve).CurveList);
                            else
                                lCurves.Add(ic1);
                            if (ic2.GetType().Name == "CompositeCurve")
                                lCurves.AddRange((ic2 as CompositeCurve).CurveList);
                            else
                                lCurves.Add(ic2);
                            
                            curveOut = CreateCompositeCurve(lCurves);
                        }
                    }
                    else
                    {
                        cc.SubCurve(pStart, pEnd, out curveOut);
                    }
                }
                else
                {
                    // Types other than Curve go through their NURBS form. p0 and pn are the input
                    // points projected onto that curve.
                    Curve curveRef = (refCurve.GetType().Name == "Curve") ? refCurve as Curve : refCurve.GetNurbsForm();

                    curveRef.Project(pStart, out double dParamStart);
                    curveRef.Project(pEnd, out double dParamEnd);
                    Point3D p0 = curveRef.PointAt(dParamStart);
                    Point3D pn = curveRef.PointAt(dParamEnd);
                    curveRef.Project(curveRef.StartPoint, out double dParamBeginRef);
                    curveRef.Project(curveRef.EndPoint, out double dParamEndRef);

                    // Equal parameters also take the seam path, which gives the whole loop from p0
                    // round to pn.
                    if (dParamStart >= dParamEnd)
                    {

                        ICurve ci1 = SubCurveSub(curveRef, p0, curveRef.EndPoint);
                        ICurve ci2 = SubCurveSub(curveRef, curveRef.StartPoint, pn);
                        if (ci1 == null && ci2 == null)
                            return null;
                        List<ICurve> lCurves = new List<ICurve>();
                        if (ci1 != null)
                            lCurves.Add(ci1);
                        if (ci2 != null)
                            lCurves.Add(ci2);
                        var s = CreateCompositeCurve(lCurves);
                        if (s != null)
                        {
                            s.Regen(_dTolerance);
                            // The two halves are joined, sampled and returned as a single NURBS
                            // Curve.
                            curveOut = s.GetNurbsForm();
                        }
                    }
                    else
                    {
                        curveRef.SubCurve(p0, pn, out curveOut);
                    }
                }
                    
            }
            return curveOut;
        }

        private static Curve SubCurveSub(Curve refCurve, Point3D pStart, Point3D pEnd)
        {
            // Vertex-based cut from the vertex nearest pStart to the vertex nearest pEnd, going
            // forward and wrapping past the last vertex to 0 when needed. On 10 vertices, a start
            // at 7 and an end at 2 give 7,8,9 then 0,1,2. An end point is added as its own point
            // only when it lies more than _dTolerance from its nearest vertex.
            Curve cOutput = null;
            if (refCurve != null)
            {
                bool bClosedCurve = (refCurve.StartPoint.DistanceTo(refCurve.EndPoint) < _dTolerance);
                if (refCurve.Vertices == null)
                    refCurve.Regen(_dTolerance);

                List<Point3D> lVertices1 = new List<Point3D>();
                    double dDist = 100000;
                double dDistEnd = 10000;
                int indiceStart = 0;
                int indiceEnd = 0;
                for(int i =0; i< refCurve.Vertices.Count(); i++)
                {
                    double distK = refCurve.Vertices[i].DistanceTo(pStart);
                    if (distK < dDist)
                    {
                        dDist = distK;
                        indiceStart = i;
                    }
                    distK = refCurve.Vertices[i].DistanceTo(pEnd);
                    if (distK < dDistEnd)
                    {
                        dDistEnd = distK;
                        indiceEnd = i;
                    }
                }
                if (dDist > _dTolerance)
                    lVertices1.Add(pStart);

                // On a closed curve, an end at the curve's start point is mapped to the last
                // vertex, so the path stops at the seam instead of wrapping back to vertex 0.
                if(bClosedCurve && (pEnd.DistanceTo(refCurve.StartPoint) < _dTolerance))
                    indiceEnd = refCurve.Vertices.Count() - 1;

                for (int i = indiceStart; i < refCurve.Vertices.Count(); i++)
                {
                    lVertices1.Add(refCurve.Vertices[i]);
                    if (i == indiceEnd)
                    {
                        // Reaching the end in the forward run sets indiceEnd to -1, so the wrap
                        // loop below runs zero times.
                        indiceEnd = -1;
                        break;
                    }
                }
                

                for (int i=0;i< indiceEnd+1; i++)
                {
                    lVertices1.Add(refCurve.Vertices[i]);
                    if (i == indiceStart)
                    {
                        // The wrap stops if it comes back to the start vertex.
                        break;
                    }
                }

                if (dDistEnd > _dTolerance)
                    lVertices1.Add(pEnd);
               

                
                if (lVertices1.Count > 0)
                {
                    // The degree is capped at 3 and at one less than the number of points.
                    cOutput = new Curve(Math.Min(3, lVertices1.Count - 1), lVertices1);
                    if (cOutput.Vertices == null)
                        cOutput.Regen(_dTolerance);
                }
            }

            return cOutput;
        }

        #endregion

        public static Circle Circle(Arc refArc)
        {
            // Three distinct points on the arc fix its circle: the start point and the points at
            // parameters 0.5 and 1, so the circle keeps the arc's centre and radius.
            if (refArc == null)
                return null;
            return new Circle(refArc.StartPoint, refArc.PointAt(0.5), refArc.PointAt(1));
        }

        public static Circle ConvertToCircle(List<ICurve> lCurves , double dTolerance)
        {
            // If the first curve is a Circle, a clone of it is returned. If it is an Arc, every
            // other curve must be an Arc with radius and centre within dTolerance of the first;
            // then the first arc's circle is returned. Any other combination gives null.
            Circle cOutput = null;
            if (lCurves != null)
            {
                if (lCurves[0].GetType().Name == "Circle")
                {
                    cOutput = (lCurves[0] as Circle).Clone() as Circle;
                }
                else if (lCurves[0].GetType().Name == "Arc")
                {
                    Arc refArc = lCurves[0] as Arc;
                    bool bFailed = false;
                    for (int i = 1; i < lCurves.Count; i++)
                    {
                        if(lCurves[i].GetType().Name == "Arc")
                        {
                            Arc arc2 = lCurves[i] as Arc;
                            if ( Math.Abs(arc2.Radius - refArc.Radius) <= dTolerance && arc2.Center.DistanceTo(refArc.Center) <= dTolerance)
                                continue;
                        }
                        bFailed = true;
                        break;
                    }
                    if(!bFailed)
                    {
                        cOutput = Circle(refArc);
                    }
                }
            }
            return cOutput;
        }


        #region Chamfer - Contour Allignement

        // Create concave contours for a cylinder or a cone with orthogonal intersecting surfaces
        public static CompositeCurve CreateOneContourForCylinderOrCone(CompositeCurve cc1, CompositeCurve cc2, Segment3D segCenter, double dWeld)
        {
            // With dWeld == 0, both contours become circles where possible and are returned side
            // by side in one composite, not joined. Otherwise cc1 is trimmed by dWeld at its end,
            // and two planes through the trimmed ends and the segCenter axis cut cc2. The trimmed
            // cc1, the piece of cc2 between the cuts and two connecting lines then form one closed
            // loop.
            double dTolerance = 0.01;
            // Création d'un contour unique
            if (dWeld == 0)
            {
  
                Circle c1 = ConvertToCircle(cc1.CurveList, dTolerance);
                Circle c2 = ConvertToCircle(cc2.CurveList, dTolerance);

                if (c1 != null && c2 != null)
                {
                    Point3D c1P0 = c1.PointAt(0);
                    Point3D c1P1 = c1.PointAt(0.25);
                    Point3D c1P2 = c1.PointAt(0.5);

                    // Points of c1 at parameters 0, 0.25 and 0.5 are projected onto c2's plane and
                    // c2 is rebuilt through them, so c2 takes c1's projected shape and its own
                    // radius is replaced.
                    Point3D p0 = c2.Plane.PointAt(c2.Plane.Project(c1P0));
                    Point3D p1 = c2.Plane.PointAt(c2.Plane.Project(c1P1));
                    Point3D p2 = c2.Plane.PointAt(c2.Plane.Project(c1P2));

                    c2 = new Circle(p0, p1, p2);
                }

                List<ICurve> lCurves = new List<ICurve>();
                // A contour that is not a circle is replaced by one degree-3 Curve through all its
                // sampled vertices, in curve-list order.
                if (c1 == null)
                {
                    // Need to recompose a Hull with all perimeters
                    List<Point3D> lP1 = new List<Point3D>();
                    foreach (ICurve c in cc1.CurveList)
                    {
                        Entity eTmp = c as Entity;
                        if (eTmp.Vertices == null)
                            eTmp.Regen(dTolerance);
                        lP1.AddRange(eTmp.Vertices);
                    }
                    lCurves.Add(new Curve(3, lP1));
                }
                else
                {
                    lCurves.Add(c1);
                }
                if (c2 == null)
                {
                    // Need to recompose a Hull with all perimeters
                    List<Point3D> lP2 = new List<Point3D>();
                    foreach (ICurve c in cc2.CurveList)
                    {
                        Entity eTmp = c as Entity;
                        if (eTmp.Vertices == null)
                            eTmp.Regen(dTolerance);
                        lP2.AddRange(eTmp.Vertices);
                    }
                    lCurves.Add(new Curve(3, lP2));
                }
                else
                {
                    lCurves.Add(c2);
                }
                
                return CreateCompositeCurve(lCurves);
            }
            else
            {
                // Curve análogous to a intersection of circle
                // 1 - Remove from dWeld distance to each side the main curve. Use this length to contruct a two separated plane at each side
                // 2 - Construct the intersection points at each side
                // 3 - Join

                // First side
                cc1.GetParamFromLength(cc1.Length()- dWeld, out double dParamEnd1);
                // GetParamFromLength gives the parameter at length - dWeld along cc1, so the trim
                // removes the last dWeld of length.
                Point3D pParamEnd1 = cc1.PointAt(dParamEnd1);
                ICurve curveTrim = SubCurve(cc1, cc1.StartPoint, pParamEnd1 , dTolerance); // ne plus utilser pour le moment le CC, car lui aussi essaye de prendre le chemin le plus court 

                // Find the normal directions - commander la normale pour avoir le chemin le plus court

                Vector3D vIn1 = new Vector3D(curveTrim.StartPoint.ProjectTo(segCenter), curveTrim.StartPoint);
                Vector3D vNorm = new Vector3D(segCenter.P0, segCenter.P1);
                vIn1.Normalize(); vNorm.Normalize();
                Plane p1;
                if (!vNorm.IsZero && vIn1.DistanceTo(vNorm)>dTolerance && vIn1.DistanceTo(-1*vNorm)>dTolerance)
                {
                    p1 = new Plane(curveTrim.StartPoint, vIn1, vNorm);
                }
                else
                {
                    return null;
                }

                // The second plane's in-plane direction is taken from segCenter.P0 to the trimmed
                // end, not from that point's foot on the axis.
                Vector3D vIn2 = new Vector3D(segCenter.P0, curveTrim.EndPoint);
                Plane p2 = new Plane(curveTrim.EndPoint, vIn2, vNorm);
                Point3D[] intersection = null;
                Point3D[] intersection2 = null ;
                // Only ArgumentOutOfRangeException from IntersectWith is caught; it leaves the
                // arrays null, so null is returned below.
                try
                {
                    intersection = cc2.GetNurbsForm().IntersectWith(p1, dTolerance);
                    intersection2 = cc2.GetNurbsForm().IntersectWith(p2, dTolerance);
                }
                catch (ArgumentOutOfRangeException)
                {
                    
                }
                if (intersection == null || intersection.Count() == 0 || intersection2==null || intersection2.Count() == 0)
                {
                    return null;
                }

                // Of each set of intersection points, the one nearest the matching trimmed end is
                // used.
                Point3D pTop1 = getNearest(curveTrim.StartPoint, intersection.ToList());
                Point3D pTop2 = getNearest(curveTrim.EndPoint, intersection2.ToList());

                // cc2 is cut from the second plane's point to the first, so it runs back towards
                // the start of curveTrim and the four pieces form a loop.
                ICurve curve2 = SubCurve(cc2, pTop2, pTop1, dTolerance);

                if(curveTrim.Length()< 2 * dWeld)
                    curveTrim = SubCurve(cc1, cc1.StartPoint, pParamEnd1, dTolerance);
                if (curve2.Length() < 2 * dWeld)
                    curve2 = SubCurve(cc2, pTop2, pTop1, dTolerance);
                
                return CreateCompositeCurve(new List<ICurve>() { curveTrim , new Line(curveTrim.EndPoint, curve2.StartPoint) , curve2, new Line(curve2.EndPoint, curveTrim.StartPoint)});
            }
        }


        public static Point3D getNearest(Point3D pRef, List<Point3D> lpVertices)
        {
            // Returns a clone of the nearest point. The result is null for an empty list or when
            // every point is 1e6 or more from pRef.
            Point3D pOut = null;
            double dDist;
            double dDistRef = 1e6;
            foreach(Point3D p in lpVertices)
            {
                dDist = p.DistanceTo(pRef);
                if(dDist < dDistRef)
                {
                    dDistRef = dDist;
                    pOut = p.Clone() as Point3D;
                }
            }
            return pOut;
        }

        #endregion
        #region Custom functions

        public static Point3D GetBaryCenter(CompositeCurve cc)
        {
            // Returns the centre of the axis-aligned bounding box, regenerating at 0.1 if the box
            // was never computed; for shapes that are not symmetric this differs from the area
            // centroid.
            Point3D pOut = null;
            if (cc != null)
            {
                if (cc.BoxMax == null)
                    cc.Regen(0.1);
                Segment3D bbox = new Segment3D(cc.BoxMin, cc.BoxMax);
                pOut = bbox.MidPoint;
            }
            return pOut;

        }

        public static Point3D[] Intersection(ICurve curve0, ICurve curve1)
        {
            // Forwards to IntersectionNew.
            Point3D [] points = IntersectionNew(curve0, curve1);
            
            return points;
        }

        public static Point3D[] IntersectionOLD(ICurve curve0, ICurve curve1)
        {
            // Uses the library's Curve.Intersection at 0.1. If it finds nothing for two lines, a
            // collinear overlap is returned as three points: both overlap ends and its midpoint.
            // An empty array becomes null.
            double dTolerance = 10 * _dTolerance;
            Point3D[] points = Curve.Intersection(curve0, curve1, dTolerance); // based on approximation deprecated
            if (points == null || points.Length == 0)
            {
                if (curve0.GetType().Name == "Line" && curve1.GetType().Name == "Line")
                {
                    // Determine if colinear only
                    Segment3D inter;
                    AreColinearAndIntersected(new Segment3D(curve0.StartPoint, curve0.EndPoint),
                        new Segment3D(curve1.StartPoint, curve1.EndPoint), out inter, out List<Segment3D> lRem, dTolerance);
                    if (inter != null)
                    {
                        // convert into cloud of points
                        points = new Point3D[3];
                        points[0] = inter.P0;
                        points[1] = inter.P1;
                        points[2] = inter.MidPoint;
                    }
                }
            }
            if (points != null && points.Count() == 0)
                points = null;

            return points;
        }

        public static Point3D[] IntersectionNew(ICurve curve0, ICurve curve1)
        {
            // Non-Entity inputs give null. When both entities sample to exactly two vertices, the
            // exact segment routine IntersectWith is used; otherwise the library intersection at
            // 0.1 is used. An empty result becomes null.
            Point3D[] points = null;
            Entity e1 = curve0 as Entity;
            Entity e2 = curve1 as Entity;
            if (e1 == null || e2 == null)
                return points;
            if (e1.Vertices == null)
                e1.Regen(_dTolerance);
            if (e2.Vertices == null)
                e2.Regen(_dTolerance);

            double dTolerance = 10 * _dTolerance;

            if (e1.Vertices.Count() == 2 && e2.Vertices.Count() == 2)
                points = IntersectWith(new Segment3D(curve0.StartPoint, curve0.EndPoint), new Segment3D(curve1.StartPoint, curve1.EndPoint));
            else
                points = Curve.Intersection(curve0, curve1, dTolerance);
            
            if (points != null && points.Count() == 0)
                points = null;

            return points;
        }


        /// <summary>
        /// Parallel segments (zero cross product) return their overlap as three points: ends and
        /// midpoint. Otherwise a shared end point within _dTolerance is returned at once, and then
        /// the standard line-line parameter is computed and checked against both segments.
        /// </summary>
        public static Point3D[] IntersectWith(Segment3D segA, Segment3D segB, bool bVerify = false)
         {
            Vector3D va = new Vector3D(segA.P0, segA.P1);
            Vector3D vb = new Vector3D(segB.P0, segB.P1);
            Vector3D vc = Vector3D.Cross(va, vb);
            if (vc.IsZero)
            {
                //Check if colinear or intersection with 2_D tolerance
                Segment3D interSeg;
                List<Segment3D> lRemSeg;
                double dTolerList = 10 * _dTolerance;
                AreColinearAndIntersected(segA, segB, out interSeg, out lRemSeg, dTolerList);
                if (interSeg != null)
                    return new Point3D[] { interSeg.P0 , interSeg.P1, interSeg.MidPoint };
            }
            else
            {

                if (segA.P0.DistanceTo(segB.P0) < _dTolerance)
                    return new Point3D[] { segA.P0 };
                if (segA.P0.DistanceTo(segB.P1) < _dTolerance)
                    return new Point3D[] { segA.P0 };
                if (segA.P1.DistanceTo(segB.P0) < _dTolerance)
                    return new Point3D[] { segA.P1 };
                if (segA.P1.DistanceTo(segB.P1) < _dTolerance)
                    return new Point3D[] { segA.P1 };

                Vector3D va1 = (va.Clone() as Vector3D);
                Vector3D vb1 = (vb.Clone() as Vector3D);
                Vector3D v1 = new Vector3D(segB.P0.X - segA.P0.X, segB.P0.Y - segA.P0.Y, segB.P0.Z - segA.P0.Z);
                // vx1 = (B0 - A0) × vb. For coplanar lines it is parallel to vc = va × vb, and
                // dRatio = (vx1·vc)/(vc·vc) is the parameter along A. For A (0,0,0)-(2,0,0) and B
                // (1,-1,0)-(1,1,0): vc=(0,0,4), vx1=(0,0,2), so dRatio = 8/16 = 0.5 and pOut =
                // (1,0,0).
                Vector3D vx1 = Vector3D.Cross(v1, vb);
                if (!vx1.IsZero)
                {
                    Vector3D v3 = (vc.Clone() as Vector3D);
                    Vector3D v4 = (vx1.Clone() as Vector3D);
                    v3.Normalize(); v4.Normalize();
                    // Skew segments give a vx1 that is not parallel to vc, and nothing is
                    // returned.
                    if ((v3.DistanceTo(-1 * v4) < _dTolerance) || (v3.DistanceTo(1 * v4) < _dTolerance))
                    {
                        // First // Second condition

                        // coéx
                        double dRatio = Vector3D.Dot(vx1, vc) / Vector3D.Dot(vc, vc);
                        if (dRatio > -_dTolerance && dRatio < 1 + _dTolerance)
                        {

                            Point3D pOut = segA.P0 + dRatio * va1;

                            // Parameter along B, from the projection of pOut onto B's direction.
                            double dNormB = Vector3D.Dot(new Vector3D(segB.P0, pOut), vb1) / Vector3D.Dot(vb1, vb1);

                            //Third condition
                            if (dNormB > -_dTolerance && dNormB < 1 + _dTolerance)
                            {
                                // a point of intersection found
                                return new Point3D[] { pOut };
                            }
                            
                        }
                    }
                    // sinon , les deux segments ne sont pas collinéaires et ne sont pas secants
                }
                else
                {
                    // lignes de directions différentes mais incluse
                    // si la normale au deux lignes n'existe pas, les lignes toutes deux sont dans le même plan et ainsi :
                    // alors tester si les segments sont sécants et ont une direction similaire sinon prendre des coordonnéés barycentriques

                    Vector3D v5 = (v1.Clone() as Vector3D);
                    v5.Normalize(); vb1.Normalize();
                    // vx1 is zero when A0 lies on B's line. If the direction from A0 to B0 is
                    // opposite to B's direction, A0 is on the B1 side of B0. dK is then |vx1|/|vc|
                    // = 0, and the result is A0 itself.
                    if ((vb1.DistanceTo(-1 * v5) < _dTolerance))
                    {
                        // if temps as u_n
                        double dK = Math.Sqrt((vx1.X * vx1.X + vx1.Y * vx1.Y + vx1.Z * vx1.Z) /
                            (vc.X * vc.X + vc.Y * vc.Y + vc.Z * vc.Z));

                        // condition d'arrêt être dans le segment Suivant
                        return new Point3D[] { segA.P0 + dK * va1 };
                    }
                }
            }
            return null;
        }

        public static Point3D IntersectWithOLD(Segment3D seg1, Segment3D seg2)
        {
            // Builds a local frame from seg1's ends and one of seg2's ends (the second end if the
            // first is collinear). It then intersects the segments in that frame's x-y plane and
            // maps the point back. The result is null when no frame can be built or when InterLn2D
            // does not return 2.
            Point3D iPoint = null;

            double[] v = new double[12];
            double[] p1 = new double[3];
            p1[0] = seg1.P0.X; p1[1] = seg1.P0.Y; p1[2] = seg1.P0.Z;
            double[] p2 = new double[3];
            p2[0] = seg1.P1.X; p2[1] = seg1.P1.Y; p2[2] = seg1.P1.Z;
            double[] p3 = new double[3];
            p3[0] = seg2.P0.X; p3[1] = seg2.P0.Y; p3[2] = seg2.P0.Z;
            double[] p4 = new double[3];
            p4[0] = seg2.P1.X; p4[1] = seg2.P1.Y; p4[2] = seg2.P1.Z;

            // Determine a plane from the first 2 points
            if (!DefCpl3Pts(p1, p2, p3, ref v))
            {
                if (!DefCpl3Pts(p1, p2, p4, ref v))
                {
                    return iPoint;
                }

            }

            double[] f1 = new double[3];
            double[] f2 = new double[3];
            AbsLoc(p1, ref f1, v);
            AbsLoc(p2, ref f2, v);


            double[] f3 = new double[3];
            double[] f4 = new double[3];
            AbsLoc(p3, ref f3, v);
            AbsLoc(p4, ref f4, v);

            // make the vectors from the plane
            double[] fr1 = new double[3];
            double[] fr2 = new double[3];
            fr1[0] = f2[0] - f1[0];
            fr1[1] = f2[1] - f1[1];
            fr1[2] = f2[2] - f1[2];

            fr2[0] = f4[0] - f3[0];
            fr2[1] = f4[1] - f3[1];
            fr2[2] = f4[2] - f3[2];


            // find intersecting point on plane
            double[] br = new double[3];
            if (InterLn2D(f1, fr1, f3, fr2, ref br) == 2)
            {
                //there is only an intersection point on one plane and that it fits in a contour
                //Transform the plane-point to the absolute system 
                double[] vloc = new double[] { br[0], br[1], br[2] };
                double[] res = new double[3];
                LocAbs(1, vloc, v, ref res);

                iPoint = new Point3D(res[0], res[1], res[2]);
            }

            return iPoint;
        }

        private static void subvec(double[] v3, double[] v1, double[] v2)
        {
            v3[0] = v1[0] - v2[0];
            v3[1] = v1[1] - v2[1];
            v3[2] = v1[2] - v2[2];
            return;
        }
        private static bool norvec(double[] v2, double[] v1)
        {
            // Writes v1's unit vector into v2 and returns false, leaving v2 untouched, when v1 has
            // zero length.
            double no = Math.Sqrt(v1[0] * v1[0] + v1[1] * v1[1] + v1[2] * v1[2]);
            if (no > 0)
            {
                v2[0] = v1[0] / no;
                v2[1] = v1[1] / no;
                v2[2] = v1[2] / no;
                return true;
            }
            else
                return false;
        }

        private static bool norvec(double[] v2, double[] v1, int iStartIndice)
        {
            // Same as above but writes into v2 starting at iStartIndice, which fills one axis slot
            // of a 12-value frame.
            double no = Math.Sqrt(v1[0] * v1[0] + v1[1] * v1[1] + v1[2] * v1[2]);
            if (no > 0)
            {
                v2[iStartIndice] = v1[0] / no;
                v2[iStartIndice + 1] = v1[1] / no;
                v2[iStartIndice + 2] = v1[2] / no;
                return true;
            }
            else
                return false;
        }

        private static double normvec(double[] v)
        {
            double d = Math.Sqrt(v[0] * v[0] + v[1] * v[1] + v[2] * v[2]);

            return d;
        }

        private static void pvec(double[] v3, double[] v1, double[] v2)
        {
            // Cross product v3 = v1 × v2.
            v3[0] = v1[1] * v2[2] - v1[2] * v2[1];
            v3[1] = -v1[0] * v2[2] + v1[2] * v2[0];
            v3[2] = v1[0] * v2[1] - v1[1] * v2[0];
            return;
        }

        private static bool DefCpl3Pts(double[] p1, double[] p2, double[] p3, ref double[] Rep)
        {
            double no;
            double no2;
            double[] v1 = new double[3];
            double[] v2 = new double[3];
            double[] v3 = new double[3];
            double[] vres1 = new double[3];
            double[] vres2 = new double[3];

            // Frame layout in Rep: [0..2] is origin p1, [3..5] is the unit x axis from p1 to p2,
            // [6..8] is the unit in-plane axis perpendicular to it, and [9..11] is the unit normal
            // of the plane through the three points.
            subvec(v3, p2, p1); // determine direction}
            double a = normvec(v3);
            subvec(v1, p3, p1);
            pvec(v2, v1, v3);
            // A cross product below 1e-10 means the three points are collinear, and no plane is
            // defined.
            if (normvec(v2) < Math.Pow(10, -10))
                return false;

            vres1[0] = v3[1] * v1[2] - v3[2] * v1[1];
            vres1[1] = v3[2] * v1[0] - v3[0] * v1[2];
            vres1[2] = v3[0] * v1[1] - v3[1] * v1[0];

            // make the normal vector
            vres2[0] = -v3[1] * vres1[2] + v3[2] * vres1[1];
            vres2[1] = -v3[2] * vres1[0] + v3[0] * vres1[2];
            vres2[2] = -v3[0] * vres1[1] + v3[1] * vres1[0];

            no = normvec(vres1);
            no2 = normvec(vres2);

            // normalize the vectors

            if (a > Math.Pow(10, -30) && no2 > Math.Pow(10, -30) && no > Math.Pow(10, -30))
            {
                Rep[0] = p1[0];
                Rep[1] = p1[1];
                Rep[2] = p1[2];
                norvec(Rep, v3, 3);
                norvec(Rep, vres2, 6);
                norvec(Rep, vres1, 9);

                return true;
            }
            else
                return false;
        }

        private static void AbsLoc(double[] Rabs, ref double[] Rloc, double[] Rep)
        {
            // vect = 1 -> vector
            // vect = 0 -> point

            int vect = 0;
            // vect is 0, so Rep's origin is multiplied by zero and not subtracted; LocAbs is
            // called with vect 1 and adds none back, so the pair acts as a pure rotation about the
            // global origin.
            double tx = Rabs[0] - Rep[0] * vect;
            double ty = Rabs[1] - Rep[1] * vect;
            double tz = Rabs[2] - Rep[2] * vect;

            double d;
            // Cramer's rule with the three axes: d is their determinant, ±1 for an orthonormal
            // frame, and each Rloc value is a component of the input in those axes. If |d| is
            // 1e-100 or less, the coordinates are copied through unchanged.
            d = Rep[3] * (Rep[7] * Rep[11] - Rep[8] * Rep[10]) - Rep[4] * (Rep[6] * Rep[11] - Rep[9] * Rep[8]) +
                Rep[5] * (Rep[6] * Rep[10] - Rep[9] * Rep[7]);
            Rloc[0] = (tx * (Rep[7] * Rep[11] - Rep[8] * Rep[10]) - ty * (Rep[6] * Rep[11] - Rep[9] * Rep[8]) +
                tz * (Rep[6] * Rep[10] - Rep[9] * Rep[7])) / d;
            Rloc[1] = (Rep[3] * (ty * Rep[11] - tz * Rep[10]) - Rep[4] * (tx * Rep[11] - tz * Rep[9])
                + Rep[5] * (tx * Rep[10] - ty * Rep[9])) / d;
            Rloc[2] = (Rep[3] * (tz * Rep[7] - ty * Rep[8]) - Rep[4] * (tz * Rep[6] - tx * Rep[8]) +
                    Rep[5] * (ty * Rep[6] - tx * Rep[7])) / d;
            if (Math.Abs(d) <= Math.Pow(10, -100))
            {
                Rloc[0] = tx;
                Rloc[1] = ty;
                Rloc[2] = tz;
            }

            return;

        }

        private static void LocAbs(int vect, double[] Rloc, double[] Rep, ref double[] Rabs)
        {
            // Local components times the axes; the origin is added only when vect is 0.
            Rabs[0] = Rloc[0] * Rep[3] + Rloc[1] * Rep[6] + Rloc[2] * Rep[9];
            Rabs[1] = Rloc[0] * Rep[4] + Rloc[1] * Rep[7] + Rloc[2] * Rep[10];
            Rabs[2] = Rloc[0] * Rep[5] + Rloc[1] * Rep[8] + Rloc[2] * Rep[11];

            if (vect == 0)
            {
                Rabs[0] += Rep[0];
                Rabs[1] += Rep[1];
                Rabs[2] += Rep[2];
            }

            return;
        }

        private static int InterLn2D(double[] p1, double[] v1, double[] p2, double[] v2, ref double[] Res)
        {
            // Solves p1 + t1·v1 = p2 + t·v2 in the local x-y plane. A denominator below 1e-6 means
            // parallel lines, and 0 is returned.
            double den = (v1[0] * v2[1] - v1[1] * v2[0]);
            if (Math.Abs(den) < Math.Pow(10, -6))
                return 0;

            double t;
            t = ((p2[0] - p1[0]) * v1[1] - (p2[1] - p1[1]) * v1[0]) / den;
            double t1;
            // t1 is taken from the larger component of v1, which avoids dividing by a value near
            // zero.
            if (Math.Abs(v1[0]) > Math.Abs(v1[1]))
                t1 = (p2[0] - p1[0] + v2[0] * t) / v1[0];
            else
                t1 = (p2[1] - p1[1] + v2[1] * t) / v1[1];

            // t2 is the gap along local z between the two points found; the lines meet only if it
            // is near 0.
            double t2 = p2[2] - p1[2] + v2[2] * t - v1[2] * t1;

            Res[0] = p1[0] + v1[0] * t1;
            Res[1] = p1[1] + v1[1] * t1;
            Res[2] = p1[2] + v1[2] * t1;

            // Returns 2 only when both parameters are within [-0.001, 1.001] and the z gap is
            // under 0.001; otherwise 1. For p1=(0,0,0), v1=(2,0,0), p2=(1,-1,0), v2=(0,2,0): den
            // 4, t = 0.5, t1 = 0.5, Res = (1,0,0), return 2.
            if (t1 > -0.001 && t1 < 1.001 && t > -0.001 && t < 1.001 && t2 > -0.001 && t2 < 0.001)
                return 2;
            else
                return 1;

        }

        #endregion
        #region Composite

        public static CompositeCurve CreateCompositeCurve(List<ICurve> lCurves)
        {
            // The false flag keeps the curves in the given order and orientation, with no sorting.
            return new CompositeCurve(lCurves, false);
        }

        public static CompositeCurve CreateCompositeCurve(ICurve curve)
        {
            return new CompositeCurve(new List<ICurve>() { curve }, false);
        }
        #endregion

        #region Scaling

        /// <summary>
        /// Scale a contour in the direction orthogonal to a base segment
        /// </summary>
        public static CompositeCurve ScaleNonUniform(CompositeCurve cc, Segment3D segBase, double dScaleY)
        {
            // Each curve is scaled by ScaleSub and put into a new CompositeCurve in the same
            // order.
            CompositeCurve ccOut = null;
            if (cc != null)
            {
                List<ICurve> lCurves = new List<ICurve>();
                ICurve cScaled;
                foreach (ICurve c in cc.CurveList)
                {
                    cScaled = ScaleSub(c as Entity, segBase, dScaleY) as ICurve;
                    lCurves.Add(cScaled);
                }
                ccOut = CreateCompositeCurve(lCurves);
            }
            return ccOut;
        }

        public static Entity ScaleSub(Entity curve, Segment3D segBase, double dScaleY)
        {
            Entity eOut = null;
            // Each point moves along its offset from its foot on segBase: p' = p + (dScaleY -
            // 1)·(p - foot). With segBase on the x axis and dScaleY 1.5, (3,2) becomes (3,3). A
            // negative factor mirrors across the base line; 0 gives null and 1 gives a clone.
            if (curve != null && segBase != null && dScaleY != 0)
            {
                if (dScaleY == 1)
                {
                    eOut = curve.Clone() as Entity;
                }
                else if (curve.GetType().Name == "Line")
                {
                    Line line = curve as Line;
                    Vector3D vStart = new Vector3D(line.StartPoint.ProjectTo(segBase), line.StartPoint);
                    // A line stays a Line by scaling only its two ends, which is exact because the
                    // offset changes linearly along it.
                    Point3D pStart = line.StartPoint + vStart * (dScaleY - 1);
                    Vector3D vEnd = new Vector3D(line.EndPoint.ProjectTo(segBase), line.EndPoint);
                    Point3D pEnd = line.EndPoint + vEnd * (dScaleY - 1);
                    eOut = new Line(pStart, pEnd);
                }
                else
                {
                    // Other entities are sampled at _dTolerance, regenerating the input in place
                    // if needed, and rebuilt as a degree-2 Curve through the scaled vertices, so
                    // an arc comes back as a Curve, not an Arc.
                    List<Point3D> lPoints = new List<Point3D>();
                    if (curve.Vertices == null)
                        curve.Regen(_dTolerance);
                    foreach (Point3D p in curve.Vertices)
                    {
                        Vector3D vOffset = new Vector3D(p.ProjectTo(segBase), p);
                        lPoints.Add(p + vOffset * (dScaleY - 1));
                    }
                    eOut = new Curve(2, lPoints);
                }
            }
            return eOut;
        }

        #endregion
    }

}
