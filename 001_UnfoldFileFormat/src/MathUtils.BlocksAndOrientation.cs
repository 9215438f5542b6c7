/*
 * Geometry helpers for Eyeshot curves, surfaces and block hierarchies. CleanContour cleans a loose
 * curve list in three passes: it drops isolated curves, bridges a single gap and merges
 * co-circular arcs. Join builds one cylinder from a cylindrical and a conical surface, using
 * MaximizeSeg to stretch its axis. The orientation helpers compare a point pair with the line
 * edges of a CustomContour, or take the sign of a shoelace sum. The block helpers walk up the
 * nesting chain by finding which block definition references a given block name, then compose the
 * transformations found along the way. Most tests share the tolerance UserMode._dTolerance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnfoldSettings;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using System.Linq.Expressions;

namespace UnfoldFileFormat
{
    #region Static class MathUtils
    public static partial class MathUtils
    {

        #region The method CleanContour
        /// <summary>
        /// Changes the caller's list in place: closed arcs are written back as circles. Type tests
        /// compare GetType().Name with exact strings, so curves of other runtime type names fall
        /// into the generic branches.
        /// </summary>
        public static List<ICurve> CleanContour(List<ICurve> lCurves)
        {
            List<ICurve> lResCurve = new List<ICurve>();

            // Every endpoint comparison in the three passes below uses this shared tolerance.
            double dTolerance = UserMode._dTolerance;

            int nbCircle = 0;

            for (int i = 0; i < lCurves.Count; i++)
            {
                // A closed Arc is replaced in lCurves by an equivalent circle, so the next test
                // routes it to the circle branch.
                if (CustomLib2D.IsClosedCurve(lCurves[i]) && lCurves[i].GetType().Name == "Arc")
                {
                    Arc arc = lCurves[i] as Arc;
                    lCurves[i] = CustomLib2D.Circle(arc);
                }
                // A non-circle is kept only if at least one of its ends lies within tolerance of
                // either end of some other curve in the full input list. Example: a line
                // (0,0)-(10,0) survives when any other curve starts or ends at (10,0).
                if (lCurves[i].GetType().Name != "Circle")
                {
                    for (int j = 0; j < lCurves.Count; j++)
                    {
                        if (j != i)
                        {
                            if (lCurves[i].StartPoint.DistanceTo(lCurves[j].StartPoint) < dTolerance
                                || lCurves[i].StartPoint.DistanceTo(lCurves[j].EndPoint) < dTolerance
                                || lCurves[i].EndPoint.DistanceTo(lCurves[j].StartPoint) < dTolerance
                                || lCurves[i].EndPoint.DistanceTo(lCurves[j].EndPoint) < dTolerance)
                            {
                                lResCurve.Add(lCurves[i]);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    lResCurve.Add(lCurves[i]);
                    nbCircle++;
                }
            }


            // If every input is a circle, there is nothing to connect or merge. An empty input
            // also returns here, because 0 == 0, and the result is an empty list.
            if (nbCircle == lCurves.Count)
            {
                return lResCurve;
            }

            // Second pass: collect every end of a kept curve that no other kept curve touches.
            // solo and soloBis become true when the start or end, respectively, is connected.
            List<Point3D> lMissingPoints = new List<Point3D>();
            for (int i = 0; i < lResCurve.Count; i++)
            {
                bool solo = false;
                bool soloBis = false;
                for (int j = 0; j < lResCurve.Count; j++)
                {
                    if (j != i)
                    {

                        if (lResCurve[i].StartPoint.DistanceTo(lResCurve[j].StartPoint) < dTolerance ||
                            lResCurve[i].StartPoint.DistanceTo(lResCurve[j].EndPoint) < dTolerance)
                        {
                            solo = true;
                        }
                        if (lResCurve[i].EndPoint.DistanceTo(lResCurve[j].StartPoint) < dTolerance ||
                            lResCurve[i].EndPoint.DistanceTo(lResCurve[j].EndPoint) < dTolerance)
                        {
                            soloBis = true;
                        }
                    }
                }

                if (!solo)
                {
                    lMissingPoints.Add(lResCurve[i].StartPoint);
                }
                if (!soloBis)
                {
                    lMissingPoints.Add(lResCurve[i].EndPoint);
                }
            }
            // Exactly two free ends means one gap, which is closed with a straight line. Example:
            // an open U with free ends (0,0) and (0,5) gains the line (0,0)-(0,5). Any other count
            // leaves the outline as it is.
            if (lMissingPoints.Count == 2)
            {
                lResCurve.Add(new Line(lMissingPoints[0], lMissingPoints[1]));
            }
            // Third pass: pair arcs on the same circle. lArcTreated records each arc already
            // handled, so a consumed partner is not emitted a second time.
            List<ICurve> LcurvesRes = new List<ICurve>();
            List<ICurve> lArcTreated = new List<ICurve>();

            foreach (ICurve cc in lResCurve)
            {
                bool bInfTreated = false;
                if (cc.GetType().Name == "Arc")
                {
                    // This arc was consumed as the partner of an earlier arc, and the merged arc
                    // already represents it.
                    if (lArcTreated.Contains(cc))
                    {
                        bInfTreated = true;
                        continue;
                    }
                    lArcTreated.Add(cc);
                    Arc A1 = cc as Arc;
                    // Looks for the first untreated arc with the same center and radius within
                    // tolerance.
                    foreach (ICurve cc2 in lResCurve)
                    {
                        if (cc2.GetType().Name == "Arc" && !lArcTreated.Contains(cc2))
                        {
                            Arc A2 = cc2 as Arc;
                            Arc cArcJoint = null;
                            // Each branch needs exactly one shared end, with the other ends apart,
                            // and builds a new Arc from three of the four ends. Example: A1 from P
                            // to Q and A2 from Q to R hit the third branch and give Arc(P, Q, R).
                            if (A1.Center.DistanceTo(A2.Center) < dTolerance && Math.Abs(A1.Radius - A2.Radius) < dTolerance)
                            {
                                if (A1.StartPoint.DistanceTo(A2.StartPoint) < dTolerance
                                    && A1.EndPoint.DistanceTo(A2.EndPoint) > dTolerance)
                                {
                                    cArcJoint = new Arc(A2.EndPoint, A1.StartPoint, A1.EndPoint, false);
                                }
                                else if (A1.StartPoint.DistanceTo(A2.EndPoint) < dTolerance
                                    && A1.EndPoint.DistanceTo(A2.StartPoint) > dTolerance)
                                {
                                    cArcJoint = new Arc(A2.StartPoint, A1.StartPoint, A1.EndPoint, false);
                                }
                                else if (A1.EndPoint.DistanceTo(A2.StartPoint) < dTolerance
                                    && A1.StartPoint.DistanceTo(A2.EndPoint) > dTolerance)
                                {
                                    cArcJoint = new Arc(A1.StartPoint, A1.EndPoint, A2.EndPoint, false);
                                }
                                else if (A1.EndPoint.DistanceTo(A2.EndPoint) < dTolerance
                                    && A1.StartPoint.DistanceTo(A2.StartPoint) > dTolerance)
                                {
                                    cArcJoint = new Arc(A1.StartPoint, A1.EndPoint, A2.StartPoint, false);
                                }
                            }
                            // The break stops the search after the first merge, so each arc joins
                            // at most one partner per call. A run of three arcs yields one merged
                            // pair plus the third arc unchanged.
                            if (cArcJoint != null)
                            {
                                bInfTreated = true;
                                LcurvesRes.Add(cArcJoint);
                            }
                        }
                        if (bInfTreated)
                        {
                            lArcTreated.Add(cc2);
                            break;
                        }
                    }
                }
                // Lines, circles and arcs without a partner pass through unchanged.
                if (!bInfTreated)
                {
                    LcurvesRes.Add(cc);
                }
            }

            // LcurvesRes is empty only when the first pass dropped every curve. Example: a single
            // line touches nothing, so the caller's list, with its arcs converted, is returned
            // instead.
            if (LcurvesRes.Count > 0)
            {
                lResCurve = LcurvesRes;
            }
            else
            {
                lResCurve = lCurves;
            }

            return lResCurve;
        }
        #endregion

        #region Methods which join Surfaces
        public static CylindricalSurface Join(CylindricalSurface cylSurf1, ConicalSurface cylSurf2)
        {
            CylindricalSurface cylJoinSurf = null;

            if (cylSurf1 != null && cylSurf2 != null)
            {
                ICurve[] edges1 = cylSurf1.ExtractEdges();
                ICurve[] edges2 = cylSurf2.ExtractEdges();
                List<ICurve> lResCurve = new List<ICurve>();
                double dTolerance = UserMode._dTolerance;

                foreach (ICurve c1 in edges1)
                {
                    bool bAlreadyMatch = false;
                    foreach (ICurve c2 in edges2)
                    {
                        // An edge counts as shared when its ends match in either direction within
                        // tolerance. Skipping it keeps the seam between the two surfaces out of
                        // the joined outline.
                        if ((c1.StartPoint.DistanceTo(c2.StartPoint) < dTolerance && c1.EndPoint.DistanceTo(c2.EndPoint) < dTolerance) ||
                            (c1.StartPoint.DistanceTo(c2.EndPoint) < dTolerance && c1.EndPoint.DistanceTo(c2.StartPoint) < dTolerance))
                        {
                            bAlreadyMatch = true;
                            break;
                        }
                    }
                    //this edge was match, we dont treat it
                    if (bAlreadyMatch) continue;
                    else lResCurve.Add(c1);

                }
                foreach (ICurve c2 in edges2)
                {
                    bool bAlreadyMatch = false;
                    ICurve curveRes = null;
                    // The large starting value means no candidate has been found yet. The
                    // candidate with the smallest deviation across edges1 wins.
                    double dDistToMatch = 1000000;
                    foreach (ICurve c1 in edges1)
                    {
                        //if already done
                        if ((c1.StartPoint.DistanceTo(c2.StartPoint) < dTolerance && c1.EndPoint.DistanceTo(c2.EndPoint) < dTolerance) ||
                           (c1.StartPoint.DistanceTo(c2.EndPoint) < dTolerance && c1.EndPoint.DistanceTo(c2.StartPoint) < dTolerance))
                        {
                            bAlreadyMatch = true;
                            break;
                        }

                        //we look what could be matching for line
                        if (c2.GetType().Name.Equals("Line") && c1.GetType().Name.Equals("Line"))
                        {
                            // c2's ends are projected onto c1's segment, and the larger offset
                            // scores the candidate. Example: c1 from (0,0,0) to (0,0,10) and c2
                            // from (1,0,2) to (1,0,8) both have offset 1 and give the line
                            // (0,0,2)-(0,0,8).
                            Segment3D seg = new Segment3D(c1.StartPoint, c1.EndPoint);

                            Point3D startPoint = c2.StartPoint.ProjectTo(seg);
                            Point3D EndPoint = c2.EndPoint.ProjectTo(seg);

                            double distStart = startPoint.DistanceTo(c2.StartPoint);
                            double distEnd = EndPoint.DistanceTo(c2.EndPoint);

                            double distMax = distStart > distEnd ? distStart : distEnd;
                            if (distMax < dDistToMatch)
                            {
                                curveRes = new Line(startPoint, EndPoint);
                                dDistToMatch = distMax;
                            }
                        }
                        else if (c2.GetType().Name.Equals("Arc") && c1.GetType().Name.Equals("Arc"))
                        {
                            Arc a1 = c1 as Arc;

                            // The origin of c1's plane is projected onto c2's plane. A clone of c1
                            // shifted by that offset stands in for c2, and the original a1 is left
                            // untouched.
                            if (c1.IsPlanar(dTolerance, out Plane p1) && c2.IsPlanar(dTolerance, out Plane p2))
                            {
                                Point3D A = p2.PointAt(p2.Project(p1.Origin));
                                Vector3D vPlanDist = new Vector3D(p1.Origin, A);
                                //then distance between the two circles will be this vector
                                if (vPlanDist.Length < dDistToMatch)
                                {
                                    dDistToMatch = vPlanDist.Length;
                                    Arc aTranslated = a1.Clone() as Arc;
                                    aTranslated.Translate(vPlanDist);
                                    curveRes = aTranslated;
                                }
                            }
                        }
                    }
                    // An unshared edge with no same-type counterpart among the cylinder's edges is
                    // left out of the outline.
                    if (!bAlreadyMatch && curveRes != null)
                    {
                        lResCurve.Add(curveRes);
                    }
                }
                // The starting axis is centered on cylSurf1.Center and runs half of the Axis
                // vector to each side.
                Segment3D axis = new Segment3D(cylSurf1.Center - 0.5 * cylSurf1.Axis,
                                                cylSurf1.Center + 0.5 * cylSurf1.Axis);

                List<Point3D> lPointRes = new List<Point3D>();
                // Only Line edges widen the axis. Their ends are projected onto it, and
                // MaximizeSeg pushes the axis ends out to projections lying beyond them.
                foreach (ICurve c in lResCurve)
                {
                    if (c.GetType().Name.Equals("Line"))
                    {
                        lPointRes.Add(c.StartPoint.ProjectTo(axis));
                        lPointRes.Add(c.EndPoint.ProjectTo(axis));
                    }
                }
                Segment3D newAxis = MaximizeSeg(axis, lPointRes);
                // All collected edges become one composite boundary. Copying the color method and
                // color makes the joined surface look like the first surface.
                cylJoinSurf = CustomLib3D.CreateCylindricalSurface(newAxis, cylSurf1.Radius, new List<CompositeCurve> { CustomLib2D.CreateCompositeCurve(lResCurve) }, (Vector3D)null, true);

                if (cylJoinSurf != null)
                {
                    cylJoinSurf.ColorMethod = cylSurf1.ColorMethod;
                    cylJoinSurf.Color = cylSurf1.Color;
                }
            }

            return cylJoinSurf;
        }
        #endregion

        #region Check similarities between surfaces
        /// <summary>
        /// The axis vectors are compared as given, in either sign, so they must match in length as
        /// well as direction. Coincident centers suffice. Otherwise the center-to-center direction
        /// must lie along the axis, and both generatrices must be lines.
        /// </summary>
        public static bool SameAxis(RevolvedSurface surf1, RevolvedSurface surf2)
        {
            bool bRes = false;
            double dTolerance = UserMode._dTolerance;
            if (surf1.Axis.DistanceTo(surf2.Axis) < dTolerance || surf1.Axis.DistanceTo(-1 * surf2.Axis) < dTolerance)
            {
                Vector3D axis = new Vector3D(surf1.Center, surf2.Center);
                if (axis.Length < dTolerance)
                {
                    bRes = true;
                }
                else
                {
                    axis.Normalize();
                    if (axis.DistanceTo(surf1.Axis) < dTolerance || axis.DistanceTo(-1 * surf1.Axis) < dTolerance)
                    {
                        //to prevent spring on axis can create an another spring
                        if (surf1.Generatrix.GetType().Name == "Line" &&
                            surf2.Generatrix.GetType().Name == "Line")
                        {
                            // Each generatrix is projected onto the segment joining the centers.
                            // Any intersection reported between the two projections, using a fixed
                            // tolerance of 0.0001, means the surfaces share the axis.
                            Segment3D segRef = new Segment3D(surf1.Center, surf2.Center);

                            Line line1 = new Line(surf1.Generatrix.StartPoint.ProjectTo(segRef),
                                                  surf1.Generatrix.EndPoint.ProjectTo(segRef));
                            Line line2 = new Line(surf2.Generatrix.StartPoint.ProjectTo(segRef),
                                                 surf2.Generatrix.EndPoint.ProjectTo(segRef));

                            Point3D[] pInter = CustomLib2D.Intersection(line1, line2, 0.0001);
                            if (pInter != null && pInter.Length > 0)
                            {
                                bRes = true;
                            }
                        }
                    }
                }
            }
            return bRes;
        }

        /// <summary>
        /// Returns the longest edge whose start-to-end direction is parallel or antiparallel to
        /// vColinearRef, or null when none is. An arc's direction is therefore taken from its
        /// chord.
        /// </summary>
        public static Segment3D SearchMaxSeg(ICurve[] edges, Vector3D vColinearRef, Segment3D segExcepted)
        {
            Segment3D segResu = null;
            vColinearRef.Normalize();
            double dTolerance = UserMode._dTolerance;
            foreach (ICurve c in edges)
            {
                // An edge touching segExcepted at any end is skipped, which excludes that segment
                // and its neighbours.
                if (segExcepted != null && (c.StartPoint.DistanceTo(segExcepted.P0) <= dTolerance || c.EndPoint.DistanceTo(segExcepted.P1) <= dTolerance ||
                                           c.StartPoint.DistanceTo(segExcepted.P1) <= dTolerance || c.EndPoint.DistanceTo(segExcepted.P0) <= dTolerance))
                    continue;
                Vector3D candidate = new Vector3D(c.StartPoint, c.EndPoint);
                candidate.Normalize();
                if (candidate.DistanceTo(vColinearRef) < dTolerance ||
                    candidate.DistanceTo(-1 * vColinearRef) < dTolerance)
                {
                    // The candidate's curve length is compared with the stored segment's chord
                    // length. When lengths tie, the first edge found is kept.
                    if (segResu == null || c.Length() > segResu.Length)
                    {
                        segResu = new Segment3D(c.StartPoint, c.EndPoint);
                    }
                }
            }

            return segResu;
        }

        /// <summary>
        /// True for two arcs on the same circle, for two lines overlapping collinearly by more than
        /// tolerance, or for any two curves whose ends match in either order.
        /// </summary>
        public static bool HaveSimilarities(ICurve curve1, ICurve curve2)
        {
            double dTolerance = UserMode._dTolerance;
            bool boolRes = false;
            if (curve1.GetType().Name == curve2.GetType().Name)
            {
                //test each
                if (curve1.GetType().Name == "Arc")
                {
                    Arc A1 = curve1 as Arc;
                    Arc A2 = curve2 as Arc;

                    if (A1.Center.DistanceTo(A2.Center) < dTolerance && Math.Abs(A1.Radius - A2.Radius) < dTolerance)
                    {
                        return true;
                    }
                }
                else if (curve2.GetType().Name == "Line")
                {
                    Segment3D seg = new Segment3D(curve1.StartPoint, curve1.EndPoint);
                    Segment3D seg2 = new Segment3D(curve2.StartPoint, curve2.EndPoint);


                    bool bInter = CustomLib2D.AreColinearAndIntersected(seg, seg2, out Segment3D SegRes, out List<Segment3D> segDiff, dTolerance);

                    // Lines meeting at a single point give an overlap shorter than tolerance, so
                    // they do not count as similar.
                    if (bInter && SegRes != null && SegRes.Length > dTolerance)
                    {
                        return true;
                    }
                }
            }
            if ((curve1.StartPoint.DistanceTo(curve2.StartPoint) < dTolerance && curve1.EndPoint.DistanceTo(curve2.EndPoint) < dTolerance) ||
                (curve1.StartPoint.DistanceTo(curve2.EndPoint) < dTolerance && curve1.EndPoint.DistanceTo(curve2.StartPoint) < dTolerance))
            {
                return true;
            }

            return boolRes;
        }

        #endregion

        #region Methods to oriente contour or to maximize segment
        /// <summary>
        /// Stretches segRef to cover points lying on its line. Points are processed in order, and
        /// each one can move only the end nearer to it. The reference direction viR stays fixed
        /// from segRef. Example: segRef (0,0,0)-(0,0,10) and point (0,0,12) become
        /// (0,0,0)-(0,0,12). The point (0,0,5) changes nothing.
        /// </summary>
        public static Segment3D MaximizeSeg(Segment3D segRef, List<Point3D> vertices)
        {
            Segment3D segRes = segRef;
            double dTolerance = UserMode._dTolerance;

            Vector3D viR = new Vector3D(segRef.P0, segRef.P1);
            viR.Normalize();
            foreach (Point3D pt in vertices)
            {
                var proj = pt.ProjectTo(segRes);
                // A point counts only if its projection lies within tolerance of the point itself.
                if (proj.DistanceTo(pt) < dTolerance)
                {
                    //Modification of ending points
                    Vector3D v1 = new Vector3D(segRes.P0, proj);
                    Vector3D v2 = new Vector3D(segRes.P1, proj);
                    // The end moves only when the projection lies outside the segment on that
                    // end's side. v1 pointing against viR means the projection is before P0, and
                    // v2 along viR means it is past P1.
                    if (v1.Length < v2.Length)
                    {
                        v1.Normalize();
                        if (v1.DistanceTo(-1 * viR) < dTolerance)
                        {
                            segRes = new Segment3D(proj, segRes.P1);
                        }
                    }
                    else
                    {
                        v2.Normalize();
                        if (v2.DistanceTo(viR) < dTolerance)
                        {
                            segRes = new Segment3D(segRes.P0, proj);
                        }
                    }
                }
            }

            return segRes;
        }

        /// <summary>
        /// Swaps pP1 and pP2, using clones, when a line edge of refContour lies on their segment
        /// but points the other way. The fixed 0.1 tolerance serves both the distance test and the
        /// direction test. Every matching edge is tested, each time against the current order of
        /// the points.
        /// </summary>
        public static void CheckCounterClockwise(ref Point3D pP1, ref Point3D pP2, CustomContour refContour)
        {
            if (pP1 != null && pP2 != null && refContour != null)
            {
                double dTolerance = 0.1;
                //we check with the segment
                Segment3D seg = new Segment3D(pP1, pP2);
                foreach (CustomEdge c in refContour.Edges)
                {
                    if (c.IEdgeType == EdgeType.Line)
                    {
                        Point3D proj1 = c.P0.ProjectTo(seg);
                        Point3D proj2 = c.P1.ProjectTo(seg);

                        if (c.P0.DistanceTo(proj1) < dTolerance && c.P1.DistanceTo(proj2) < dTolerance)
                        {
                            Vector3D v1 = new Vector3D(pP1, pP2);
                            Vector3D v2 = new Vector3D(c.P0, c.P1);

                            v1.Normalize();
                            v2.Normalize();

                            if (v1.DistanceTo(v2) > dTolerance)
                            {
                                var tampon = pP1.Clone() as Point3D;
                                pP1 = pP2.Clone() as Point3D;
                                pP2 = tampon;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same test as CheckCounterClockwise but stops at the first line edge lying on
        /// the segment. It is true when that edge points from pP1 toward pP2. It is false when no
        /// edge matches or an argument is null.
        /// </summary>
        public static bool AreCounterClockwise(Point3D pP1, Point3D pP2, CustomContour refContour)
        {
            bool bRes = false;
            if (pP1 != null && pP2 != null && refContour != null)
            {
                double dTolerance = 0.1;
                //we check with the segment
                Segment3D seg = new Segment3D(pP1, pP2);
                foreach (CustomEdge c in refContour.Edges)
                {
                    if (c.IEdgeType == EdgeType.Line)
                    {
                        Point3D proj1 = c.P0.ProjectTo(seg);
                        Point3D proj2 = c.P1.ProjectTo(seg);

                        if (c.P0.DistanceTo(proj1) < dTolerance && c.P1.DistanceTo(proj2) < dTolerance)
                        {
                            Vector3D v1 = new Vector3D(pP1, pP2);
                            Vector3D v2 = new Vector3D(c.P0, c.P1);

                            v1.Normalize();
                            v2.Normalize();

                            return (v1.DistanceTo(v2) < dTolerance);
                        }
                    }
                }
            }
            return bRes;
        }

        /// <summary>
        /// Projects the NURBS control points into planeRef's 2D coordinates and sums (x2-x1)(y2+y1)
        /// around the polygon. A negative sum means counterclockwise. Example: the square
        /// (0,0),(1,0),(1,1),(0,1) sums to -2, so the result is true. Arcs are judged by their
        /// control polygon, not by points on the curve.
        /// </summary>
        public static bool IsOrientedCounterClockWise(CompositeCurve cc, Plane planeRef)
        {
            bool bRes = false;
            if (cc != null && cc.CurveList.Count > 0)
            {
                List<Point2D> lPointsOf = new List<Point2D>();
                Curve ccNurbs;
                try
                {
                    ccNurbs = cc.GetNurbsForm();
                }
                catch (ArgumentException)
                {
                    // A curve that cannot be converted to NURBS form is reported as not
                    // counterclockwise, the same result as an empty or null curve.
                    return false;
                }
                if (ccNurbs is null)
                {
                    return false;
                }

                foreach (var item in ccNurbs.ControlPoints)
                {
                    lPointsOf.Add(planeRef.Project(item));
                }
                double dSum = 0;
                for (int i = 0; i < lPointsOf.Count - 1; i++)
                {
                    dSum += (lPointsOf[i + 1].X - lPointsOf[i].X) * (lPointsOf[i + 1].Y + lPointsOf[i].Y);
                }
                // The closing term joins the last point back to the first. For two or fewer
                // points, only the open sum is used.
                if (lPointsOf.Count > 2)
                {
                    dSum += (lPointsOf[0].X - lPointsOf[lPointsOf.Count - 1].X) * (lPointsOf[0].Y + lPointsOf[lPointsOf.Count - 1].Y);
                }
                if (dSum < 0)
                {
                    bRes = true;
                }
            }
            return bRes;
        }

        #endregion

        #region Methods to gets block references

        /// <summary>
        /// Block definitions other than sBlockName's own are searched first, so a nested reference
        /// is preferred over a top-level one. When sEntityData is given, the nested reference's
        /// EntityData must equal it as a string. The top-level fallback ignores sEntityData.
        /// </summary>
        public static BlockReference GetBlockReference(string sBlockName, List<Entity> lEntities, BlockKeyedCollection lBlocks, string sEntityData = null)
        {
            if (lBlocks == null || lEntities == null)
            {
                return null;
            }
            //check getting blockref of corresponding block by entitydata to get the true scaling
            foreach (Block block in lBlocks)
            {
                if (sBlockName != block.Name && block.Entities != null)
                {
                    //we take the automates
                    foreach (Entity e in block.Entities)
                    {
                        if (e.GetType().Name == "BlockReference" || e.GetType().Name == "BlockReferenceEx")
                        {
                            var blockReferenceTemp = e as BlockReference;
                            if (blockReferenceTemp.BlockName == sBlockName)
                            {
                                if (string.IsNullOrEmpty(sEntityData))
                                {
                                    return blockReferenceTemp;
                                }
                                else if (e.EntityData as string == sEntityData)
                                {
                                    return blockReferenceTemp;
                                }
                            }
                        }
                    }
                }
            }

            foreach (Entity e in lEntities)
            {
                if (e.GetType().Name == "BlockReference" || e.GetType().Name == "BlockReferenceEx")
                {
                    var blockReferenceTemp = e as BlockReference;
                    if (blockReferenceTemp.BlockName == sBlockName)
                    {
                        return blockReferenceTemp;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Walks up from sBlockName and adds the name of each containing block, from the immediate
        /// parent up to the root. The loop ends when GetParent finds no containing block.
        /// </summary>
        public static List<String> GetParents(String sBlockName, Entity[] lEntities, BlockKeyedCollection lBlocks)
        {
            List<string> lres = new List<string>();
            BlockReference blockRef = new BlockReference(sBlockName);

            while (blockRef != null)
            {
                blockRef = GetParent(blockRef.BlockName, lEntities, lBlocks);
                if (blockRef != null)
                {
                    lres.Add(blockRef.BlockName);
                }
            }
            return lres;
        }

        /// <summary>
        /// Collects the reference of each ancestor, nearest first, and left-multiplies them onto
        /// br's own transformation, so the root's transformation is outermost. Example: br inside
        /// block A, with A placed by top-level reference R, gives R.Transformation *
        /// br.Transformation.
        /// </summary>
        public static Transformation GetFullTransformation(BlockReference br, Entity[] lEntities, BlockKeyedCollection lBlocks, bool bGetRootScaling = true)
        {
            List<Transformation> lTransfo = new List<Transformation>();
            BlockReference blockRefTemp;
            for (blockRefTemp = GetParent(br.BlockName, lEntities, lBlocks); blockRefTemp != null; blockRefTemp = GetParent(blockRefTemp.BlockName, lEntities, lBlocks))
            {
                lTransfo.Add(blockRefTemp.Transformation);
            }
            Transformation transfo = br.Transformation;
            foreach (Transformation t in lTransfo)
            {
                transfo = t * transfo;
            }

            // Only ScaleFactorX is read, and the scale is removed uniformly on the right. Example:
            // a factor of 2 multiplies by Scaling(0.5). Factors within tolerance of 1 are left as
            // they are.
            if (!bGetRootScaling)
            {
                double dScale = transfo.ScaleFactorX;
                if (Math.Abs(dScale - 1) > UserMode._dTolerance)
                {
                    transfo *= new Scaling(1.0 / dScale);
                }
            }

            return transfo;
        }

        /// <summary>
        /// Finds a reference through the list overload, which searches nested references first and
        /// ignores entity data, then composes it with all ancestors while keeping the root scaling.
        /// Returns null when lEntities is null or no reference is found.
        /// </summary>
        public static Transformation GetFullTransformation(string sBlockName, Entity[] lEntities, BlockKeyedCollection lBlocks)
        {
            Transformation transfo = null;
            if (lEntities != null)
            {
                BlockReference brBlock = GetBlockReference(sBlockName, lEntities.ToList(), lBlocks);

                if (brBlock != null)
                {
                    transfo = GetFullTransformation(brBlock, lEntities.ToArray(), lBlocks);
                }
            }

            return transfo;
        }

        /// <summary>
        /// Finds the first block definition, in collection order, that holds a reference of exact
        /// type name BlockReference to the given name. It returns a reference to that containing
        /// block, found through the array overload, and the search stops at the first container
        /// even if that lookup returns null.
        /// </summary>
        public static BlockReference GetParent(string BlockReferenceName, Entity[] lEntities, BlockKeyedCollection lBlocks)
        {
            BlockReference blockRes = null;

            //search in automates
            for (int i = 0; i < lBlocks.Count; i++)
            {
                foreach (Entity e in lBlocks[i].Entities)
                {
                    if (e.GetType().Name == "BlockReference")
                    {
                        var blockref = e as BlockReference;
                        if (blockref.BlockName == BlockReferenceName)
                        {
                            BlockReference block = GetBlockReference(lBlocks[i].Name, lEntities, lBlocks);
                            return block;
                        }
                    }
                }
            }
            return blockRes;
        }

        /// <summary>
        /// Searches top-level entities before block definitions and matches only the exact type
        /// name BlockReference. Returns null when no reference is found.
        /// </summary>
        public static BlockReference GetBlockReference(string sBlockRefName, Entity[] lEntities, BlockKeyedCollection lBlocks)
        {
            foreach (Entity entity in lEntities)
            {

                if (entity.GetType().Name == "BlockReference" && (entity as BlockReference).BlockName == sBlockRefName)
                {
                    return (entity as BlockReference);
                }
            }
            for (int i = 0; i < lBlocks.Count; i++)
            {
                foreach (Entity entity in lBlocks[i].Entities)
                {
                    if (entity.GetType().Name == "BlockReference" && (entity as BlockReference).BlockName == sBlockRefName)
                    {
                        return (entity as BlockReference);
                    }
                }
            }
            return null;
        }

        #endregion

        #region Curve Equality test
        /// <summary>
        /// Curves are equal when their ends coincide in the same or the reversed order; bInverted
        /// reports the reversed case. Two arcs must also share their midpoint, which separates arcs
        /// with the same ends on different circles. Any other pair of types is compared by ends
        /// alone.
        /// </summary>
        public static bool AreEqual(ICurve curve1, ICurve curve2, out bool bInverted, double dTolerance)
        {
            bool bAreEqual = false;
            bInverted = false;
            //Test all the points together
            if (curve1.GetType().Name == "Arc" && curve2.GetType().Name == "Arc")
            {
                Arc A1 = curve1 as Arc;
                Arc A2 = curve2 as Arc;

                if (A1.MidPoint.DistanceTo(A2.MidPoint) > dTolerance)
                {
                    return bAreEqual;
                }
            }
            if (curve1.StartPoint.DistanceTo(curve2.StartPoint) < dTolerance &&
                curve1.EndPoint.DistanceTo(curve2.EndPoint) < dTolerance)
            {
                bAreEqual = true;
            }
            else if (curve1.StartPoint.DistanceTo(curve2.EndPoint) < dTolerance &&
                curve1.EndPoint.DistanceTo(curve2.StartPoint) < dTolerance)
            {
                bAreEqual = true;
                bInverted = true;
            }

            return bAreEqual;
        }
        #endregion
    }
    #endregion
}
