/*
 * Rebuilds Eyeshot surfaces from loose contour curves that were grouped as planar or cylindrical,
 * copying layer and color from a reference surface. CreatePlanarSurfaces chains each planar
 * contour's curves into a closed loop. It bridges gaps with straight lines and records, for each
 * bridged gap, a plane standing on the surface along that gap. It then builds one PlanarSurface
 * per loop with its coplanar inner contours. CreateCylindricalSurfaces takes those recorded planes
 * as input, so it has to run after CreatePlanarSurfaces; it chains the side contours, pairs two
 * sides between two of the planes, and uses the planes' intersection line as the cylinder axis.
 * Both methods replace the caller's inner contour list with what they did not use, and reversing
 * is done in place on the caller's curve objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using devDept.Geometry;
using devDept.Eyeshot.Entities;

namespace UnfoldFileFormat
{
    public static partial class MathUtils
    {
        /// <summary>
        /// Returns one surface per non-empty contour whose loop gets a usable normal and a surface
        /// from CreatePlanarSurface. llRemainingContours receives only the empty contours.
        /// lOrthoPlanes receives one plane per bridged gap or closing gap, plus a default plane per
        /// empty contour. intLCCEdges comes back as a new list holding only the inner contours that
        /// were not assigned to a surface.
        /// </summary>
        public static List<PlanarSurface> CreatePlanarSurfaces(List<List<ICurve>> llPlanarContours, Surface refSurface,
            ref List<CompositeCurve> intLCCEdges, out List<List<ICurve>> llRemainingContours, out List<Plane> lOrthoPlanes, double dTolerance)
        {
            List<PlanarSurface> lPlanarSurfaces = new List<PlanarSurface>();
            llRemainingContours = new List<List<ICurve>>();
            lOrthoPlanes = new List<Plane>();

            // A null input returns an empty list, with both out lists already created and empty.
            if (llPlanarContours == null) { return lPlanarSurfaces; }

            Point2D param;
            List<CompositeCurve> lOrderedLoops = new List<CompositeCurve>();
            List<int> lDone;
            int iMinIndex;
            bool blnSameDirectionAsPrevious;
            double minDist, dTmp1, dTmp2;
            Point3D ptIntersectionPoint;

            for (int i = 0; i < llPlanarContours.Count; i++)
            {
                List<ICurve> lContour = llPlanarContours[i];

                if (lContour.Count > 0)
                {
                    // The first curve seeds the loop as it is. lDone holds the indices already
                    // placed, and each pass of the while loop adds exactly one index, so it ends
                    // after Count-1 passes.
                    List<ICurve> lOrderedLoop = new List<ICurve>();

                    lOrderedLoop.Add(lContour[0]);
                    lDone = new List<int>();
                    lDone.Add(0);
                    while (lDone.Count < lContour.Count)
                    {
                        iMinIndex = 0;
                        blnSameDirectionAsPrevious = true;
                        // Starting bound for the nearest search; a candidate whose both ends are
                        // farther away than this is never picked, and iMinIndex then stays 0.
                        minDist = 100000.0;
                        // The surface normal at the current loop end is taken once per pass and is
                        // used as the reference normal for every side test in this scan.
                        refSurface.Project(lOrderedLoop.Last().EndPoint, out param);
                        Vector3D vNormalDirection = refSurface.Normal(param);

                        for (int j = 0; j < lContour.Count; j++)
                        {
                            if (!lDone.Contains(j))
                            {
                                // Both ends of the candidate are measured against the loop end.
                                // For example, if the loop end is (0,0,0), the start is 5 away and
                                // the end is 0.0001 away, minDist becomes 0.0001; within
                                // tolerance, dTmp1 < dTmp2 is false, so the candidate is reversed
                                // later.
                                dTmp1 = lOrderedLoop.Last().EndPoint.DistanceTo(lContour[j].StartPoint);
                                dTmp2 = lOrderedLoop.Last().EndPoint.DistanceTo(lContour[j].EndPoint);
                                if (dTmp1 < minDist || dTmp2 < minDist) // next line should be connected to this one
                                {
                                    // determine direction of current line
                                    iMinIndex = j;
                                    minDist = dTmp1 < dTmp2 ? dTmp1 : dTmp2;

                                    // For a real gap, the nearer endpoint alone does not decide
                                    // the orientation, so the two possible connectors are tested
                                    // against each other instead.
                                    if (minDist > dTolerance)
                                    {
                                        // check on which side next line should be added
                                        Segment3D segTmp0 = new Segment3D(lOrderedLoop.Last().EndPoint, lContour[j].StartPoint);
                                        // segTmp1 joins the loop start to the candidate end, which
                                        // is where the loop would close if the candidate were
                                        // appended in its current direction.
                                        Segment3D segTmp1 = new Segment3D(lOrderedLoop.First().StartPoint, lContour[j].EndPoint);
                                        if (IntersectWithInfinite(segTmp0, segTmp1, vNormalDirection, out ptIntersectionPoint))
                                        {
                                            // If the intersection point lies on segTmp0 (within
                                            // 0.001), the candidate is marked for reversal; if it
                                            // lies outside, the candidate keeps its direction.
                                            blnSameDirectionAsPrevious = !CustomLib2D.IsInsideSeg(ptIntersectionPoint, segTmp0, 0.001);
                                        }
                                        else // parallel - should be checked before
                                        {
                                            blnSameDirectionAsPrevious = true;
                                        }
                                    }
                                    else
                                    {
                                        // Within tolerance, whichever candidate end is nearer to
                                        // the loop end decides whether the candidate is reversed.
                                        blnSameDirectionAsPrevious = dTmp1 < dTmp2;
                                    }
                                }



                                // The second test measures against the loop start. A match through
                                // the candidate's end must beat the current best by more than
                                // dTolerance, while a match through its start only has to beat it.
                                dTmp1 = lOrderedLoop.First().StartPoint.DistanceTo(lContour[j].StartPoint);
                                dTmp2 = lOrderedLoop.First().StartPoint.DistanceTo(lContour[j].EndPoint);
                                if (dTmp1 < minDist || dTmp2 + dTolerance < minDist) // dTolerance is tolerance because lines can be slightly not right after inverting, now we prefer only change direction and blnSameAsPrevious will become false
                                {
                                    iMinIndex = j;
                                    minDist = dTmp1 < dTmp2 ? dTmp1 : dTmp2;

                                    // The loop is inverted right away, inside the scan. Its old
                                    // start becomes its end, so the candidate can still be
                                    // appended at the end. Later candidates in the same scan are
                                    // then measured against the inverted loop.
                                    lOrderedLoop = Invert(lOrderedLoop);

                                    if (minDist > dTolerance)
                                    {
                                        // check on which side next line should be added
                                        Segment3D segTmp0 = new Segment3D(lOrderedLoop.Last().EndPoint, lContour[j].StartPoint);
                                        Segment3D segTmp1 = new Segment3D(lOrderedLoop.First().StartPoint, lContour[j].EndPoint);
                                        if (IntersectWithInfinite(segTmp0, segTmp1, vNormalDirection, out ptIntersectionPoint))
                                        {
                                            blnSameDirectionAsPrevious = !CustomLib2D.IsInsideSeg(ptIntersectionPoint, segTmp0, 0.001);
                                        }
                                        else // parallel - should be checked before
                                        {
                                            blnSameDirectionAsPrevious = true;
                                        }
                                    }
                                    else
                                    {
                                        // in this case, the direction of the next line stays like before (or is inverted if before)
                                        blnSameDirectionAsPrevious = dTmp1 < dTmp2; // we could simplify by setting it always to false
                                    }
                                }
                            }
                        }

                        // invert direction for the new line so it can be connected logically to the line before
                        if (!blnSameDirectionAsPrevious)
                        {
                            // Reverse acts on the curve object inside the caller's contour list,
                            // so the input curves are changed.
                            lContour[iMinIndex].Reverse();
                        }

                        // if the lines are not connecting smoothly, we have to add a short line
                        if (minDist > dTolerance)
                        {
                            // determine dimensions of this orthoplane
                            Point3D pt = lOrderedLoop.Last().EndPoint;
                            // The plane passes through the gap start. Its normal is the cross
                            // product of the gap direction and the surface normal, so the plane
                            // contains both the gap line and the surface normal. The cylindrical
                            // step later uses these planes as the end caps of cylinder sides.
                            Vector3D vTangDirection = new Vector3D(pt, lContour[iMinIndex].StartPoint);
                            vTangDirection.Normalize();
                            refSurface.Project(pt, out param);
                            Vector3D vNormal = refSurface.Normal(param);
                            lOrthoPlanes.Add(new Plane(pt, Vector3D.Cross(vTangDirection, vNormal)));
                            // The connecting line is added before the chosen curve, so the loop
                            // stays continuous from end to start.
                            lOrderedLoop.Add(new Line(lOrderedLoop.Last().EndPoint,
                                lContour[iMinIndex].StartPoint));
                        }

                        lDone.Add(iMinIndex);
                        lOrderedLoop.Add(lContour[iMinIndex]);

                        // When the last curve has been placed, the loop is closed back to its
                        // first start point. If the two points coincide, the zero vector skips
                        // both the plane and the closing line.
                        if (lDone.Count == lContour.Count) // close loop
                        {
                            Point3D pt = lContour[iMinIndex].EndPoint;
                            Vector3D vTangDirection = new Vector3D(pt, lOrderedLoop.First().StartPoint);
                            if (!vTangDirection.IsZero)
                            {
                                vTangDirection.Normalize();
                                refSurface.Project(pt, out param);
                                Vector3D vNormal = refSurface.Normal(param);
                                lOrthoPlanes.Add(new Plane(pt, Vector3D.Cross(vTangDirection, vNormal)));
                                
                                // closing line - we don't really need this closing line, because we directly work with a composite curve
                                // so in step 2 after this, it is only necessary to close the loops with the plane (it is connected to the inner orthogonal planes)
                                lOrderedLoop.Add(new Line(lContour[iMinIndex].EndPoint,
                                    lOrderedLoop.First().StartPoint));
                            }
                        }
                    }

                    // Only non-empty contours produce a loop, so indices in lOrderedLoops do not
                    // match indices in llPlanarContours when empty contours occur.
                    lOrderedLoops.Add(CustomLib2D.CreateCompositeCurve(lOrderedLoop));
                }
                else // empty lContour
                {
                    lOrthoPlanes.Add(new Plane()); // to hold space for order
                    llRemainingContours.Add(lContour);
                }
            }

            // now intLCCEdges have to be grouped and assigned to outer contours that were grouped before
            Plane pl;
            // Indices of inner contours that are already assigned, so each inner contour goes to
            // at most one planar surface.
            List<int> lIntLCCDone = new List<int>();
            Vector3D vnormal;
            for (int i = 0; i < lOrderedLoops.Count; i++)
            {
                // group all intLCCSs that are coplanar to this
                List<ICurve> lClosedCurves = new List<ICurve>();
                // The outer loop is always the first entry, and the matching inner contours follow
                // it.
                lClosedCurves.Add(lOrderedLoops[i]);

                // The surface plane is built from the loop's start point and the reference surface
                // normal there. If that normal is zero, the loop produces no surface at all.
                Point3D pt = lOrderedLoops[i].StartPoint;
                refSurface.Project(pt, out param);
                vnormal = refSurface.Normal(param);
                if (!vnormal.IsZero)
                {
                    pl = new Plane(pt, vnormal);

                    for (int j = 0; j < intLCCEdges.Count; j++)
                    {
                        // An inner contour is taken only if it is planar within dTolerance and its
                        // plane coincides with the loop's plane.
                        if (!lIntLCCDone.Contains(j)
                            && intLCCEdges[j].IsPlanar(dTolerance, out Plane plLoop) && CustomLib3D.PlanesCoincide(pl, plLoop))
                        {
                            lIntLCCDone.Add(j);
                            lClosedCurves.Add(intLCCEdges[j]);
                        }
                    }

                    // If CreatePlanarSurface returns null, nothing is added, but the inner
                    // contours matched above stay marked as used and are not returned to the
                    // caller.
                    PlanarSurface psTmp = CustomLib3D.CreatePlanarSurface(lClosedCurves, pl);
                    if (psTmp != null)
                    {
                        psTmp.LayerName = refSurface.LayerName;
                        psTmp.ColorMethod = refSurface.ColorMethod;
                        psTmp.Color = refSurface.Color;
                        psTmp.Regen(dTolerance);
                        lPlanarSurfaces.Add(psTmp);
                    }
                }
            }

            // A new list replaces the caller's reference, holding the unassigned inner contours in
            // their original order.
            List<CompositeCurve> lNewRemainingInterlockingContours = new List<CompositeCurve>();
            for (int j = 0; j < intLCCEdges.Count; j++)
            {
                if (!lIntLCCDone.Contains(j))
                {
                    lNewRemainingInterlockingContours.Add(intLCCEdges[j]);
                }
            }
            intLCCEdges = lNewRemainingInterlockingContours;

            return lPlanarSurfaces;
        }

        /// <summary>
        /// lOrthoPlanes is only read here and should be the plane list produced by
        /// CreatePlanarSurfaces. llRemainingContours is only created and comes back empty.
        /// intLCCEdges is narrowed each time a cylinder claims inner contours.
        /// </summary>
        public static List<CylindricalSurface> CreateCylindricalSurfaces(List<List<ICurve>> llCylindricalContours, Surface refSurface,
            ref List<CompositeCurve> intLCCEdges, out List<List<ICurve>> llRemainingContours, List<Plane> lOrthoPlanes, double dTolerance)
        {
            List<CylindricalSurface> lCylindricalSurfaces = new List<CylindricalSurface>();
            llRemainingContours = new List<List<ICurve>>();

            // A null or empty input returns an empty list before any contour is accessed.
            if (llCylindricalContours == null || llCylindricalContours.Count == 0)
            {
                return lCylindricalSurfaces;
            }

            Point2D param;
            List<List<ICurve>> llOrderedCylindricalContours = new List<List<ICurve>>(); // ordered side surfaces
            List<int> ldone = new List<int>();
            // The first contour is used as the seed without any check, so an empty first contour
            // throws here.
            llOrderedCylindricalContours.Add(llCylindricalContours[0]);
            ldone.Add(0);
            // Greedy chaining: each pass looks for the unplaced contour whose start or end lies
            // nearest to the end of the last curve of the most recently placed contour.
            while (ldone.Count < llCylindricalContours.Count)
            {
                int iMinIndex = 0;
                bool blnSameDirectionAsPrevious = true;
                // Starting bound for the nearest search, as in the planar method.
                double minDist = 100000;
                for (int j = 0; j < llCylindricalContours.Count; j++)
                {
                    if (!ldone.Contains(j))
                    {
                        double dTmp1 = llCylindricalContours[ldone.Last()].Last().EndPoint.DistanceTo(llCylindricalContours[j].First().StartPoint);
                        double dTmp2 = llCylindricalContours[ldone.Last()].Last().EndPoint.DistanceTo(llCylindricalContours[j].Last().EndPoint);
                        // dTmp1 < dTmp2 means the candidate's start is nearer, so it can follow
                        // without reversal; otherwise its end is nearer and it must be flipped.
                        if (dTmp1 < dTmp2) // reversed
                        {
                            if (dTmp1 < minDist)
                            {
                                iMinIndex = j;
                                minDist = dTmp1;
                                blnSameDirectionAsPrevious = true;
                            }
                        }
                        else // not reversed
                        {
                            if (dTmp2 < minDist)
                            {
                                iMinIndex = j;
                                minDist = dTmp2;
                                blnSameDirectionAsPrevious = false;
                            }
                        }
                    }
                }
                // Within tolerance, the contour extends the current ordered group. Otherwise it
                // starts a new group, even though it was the nearest one.
                if (minDist < dTolerance)
                {
                    if (!blnSameDirectionAsPrevious)
                    {
                        List<ICurve> lTmp = new List<ICurve>();
                        // Walks the contour backwards and reverses each curve in place, which
                        // gives the same result as Invert. The flipped list replaces the original
                        // entry, so later distance checks through ldone.Last() see the new
                        // direction.
                        for (int k = llCylindricalContours[iMinIndex].Count - 1; k > -1; k--)
                        {
                            llCylindricalContours[iMinIndex][k].Reverse();
                            lTmp.Add(llCylindricalContours[iMinIndex][k]);
                        }
                        llCylindricalContours[iMinIndex] = lTmp;
                    }
                    // The first group is the same list object as llCylindricalContours[0], so
                    // appending here also grows that input list.
                    llOrderedCylindricalContours.Last().AddRange(llCylindricalContours[iMinIndex]);
                }
                else
                {
                    llOrderedCylindricalContours.Add(llCylindricalContours[iMinIndex]);
                }
                ldone.Add(iMinIndex);
            }

            // we have to snatch cylinders together to make them longer (if two cylinders don't shift in the same direction)
            ldone.Clear();
            List<List<ICurve>> llNewCylindricalSurfaces = new List<List<ICurve>>();
            for (int i = 0; i < llOrderedCylindricalContours.Count; i++)
            {
                if (!ldone.Contains(i))
                {
                    bool blnAdded = false;
                    for (int j = 0; j < llOrderedCylindricalContours.Count; j++)
                    {
                        if (j != i && !ldone.Contains(j))
                        {
                            List<ICurve> lNewContour = new List<ICurve>();

                            // The four tests cover end-to-start, start-to-end, end-to-end and
                            // start-to-start. In the last two, j is inverted first; for example,
                            // if i and j both end at P, the inverted j starts at P and is appended
                            // after i.
                            if (llOrderedCylindricalContours[i].Last().EndPoint.DistanceTo(llOrderedCylindricalContours[j].First().StartPoint) < dTolerance)
                            {
                                lNewContour.AddRange(llOrderedCylindricalContours[i]);
                                lNewContour.AddRange(llOrderedCylindricalContours[j]);
                            }
                            else if (llOrderedCylindricalContours[j].Last().EndPoint.DistanceTo(llOrderedCylindricalContours[i].First().StartPoint) < dTolerance)
                            {
                                lNewContour.AddRange(llOrderedCylindricalContours[j]);
                                lNewContour.AddRange(llOrderedCylindricalContours[i]);
                            }
                            else if (llOrderedCylindricalContours[i].Last().EndPoint.DistanceTo(llOrderedCylindricalContours[j].Last().EndPoint) < dTolerance)
                            {
                                lNewContour.AddRange(llOrderedCylindricalContours[i]);
                                llOrderedCylindricalContours[j] = Invert(llOrderedCylindricalContours[j]);
                                lNewContour.AddRange(llOrderedCylindricalContours[j]);
                            }
                            else if (llOrderedCylindricalContours[j].First().StartPoint.DistanceTo(llOrderedCylindricalContours[i].First().StartPoint) < dTolerance)
                            {
                                llOrderedCylindricalContours[j] = Invert(llOrderedCylindricalContours[j]);
                                lNewContour.AddRange(llOrderedCylindricalContours[j]);
                                lNewContour.AddRange(llOrderedCylindricalContours[i]);
                            }

                            if (lNewContour.Count > 0)
                            {
                                llNewCylindricalSurfaces.Add(lNewContour);
                                ldone.Add(j);
                                ldone.Add(i);
                                blnAdded = true;
                                break;
                            }
                        }
                    }

                    if (!blnAdded)
                    {
                        llNewCylindricalSurfaces.Add(llOrderedCylindricalContours[i]);
                        ldone.Add(i);
                    }
                }
            }
            llOrderedCylindricalContours = llNewCylindricalSurfaces;
            // now all cylinderical surfaces are long as possible

            // create bounding segments between bounding contours (planar orthogonal planes are the bounding contours)
            // and then create CylindricalSurfaces with intLCCEdges assigned
            List<CompositeCurve> lBoundingContours = new List<CompositeCurve>();
            List<Segment3D> lBoundingSegments = new List<Segment3D>(); // each CylindricalSurface has two bounding segments to help determine the "long side" of the outer contour
            ldone.Clear();

            // for a cylindrical surfaces, we need the two orthogonal planes on both sides.
            // we can check connection between the OrthoPlane and the CompositeCurve that represents the start of a CylindricalSurface
            // and the end of a CylindricalSurface with the OrthoPlane

            List<ICurve> lNewClosedCurve = new List<ICurve>();

            Segment3D segtmp;
            Plane pl0 = null;
            Plane pl1 = null;

            while (ldone.Count < llOrderedCylindricalContours.Count)
            {
                bool found = false;
                if (lNewClosedCurve.Count == 0)
                {
                    // A first side needs its end on some plane (pl0) and its start on some plane
                    // (pl1). The first plane in list order that is within tolerance wins, and both
                    // planes are kept for the partner search in the next block.
                    for (int i = 0; i < llOrderedCylindricalContours.Count; i++)
                    {
                        if (!ldone.Contains(i))
                        {
                            // new CylindricalSurface is about to be created
                            List<ICurve> lClosedCurves = new List<ICurve>();
                            lClosedCurves.AddRange(llOrderedCylindricalContours[i]);

                            pl0 = null;
                            foreach (Plane pl in lOrthoPlanes)
                            {
                                param = pl.Project(lClosedCurves.Last().EndPoint);

                                if (lClosedCurves.Last().EndPoint.DistanceTo(pl.PointAt(param)) < dTolerance)
                                {
                                    pl0 = pl;
                                    break;
                                }
                            }

                            pl1 = null;
                            foreach (Plane pl in lOrthoPlanes)
                            {
                                param = pl.Project(lClosedCurves.First().StartPoint);
                                if (lClosedCurves.First().StartPoint.DistanceTo(pl.PointAt(param)) < dTolerance)
                                {
                                    pl1 = pl;
                                    break;
                                }
                            }

                            if (pl0 != null && pl1 != null)
                            {
                                ldone.Add(i);
                                lNewClosedCurve.AddRange(llOrderedCylindricalContours[i]);

                                found = true;
                                break;
                            }
                        }
                    }
                }

                // The partner must touch pl1 with one end and pl0 with the other. It is arranged
                // to run from pl0 to pl1, while the first side runs from pl1 to pl0.
                if (lNewClosedCurve.Count > 0 && pl1 != null && pl0 != null)
                {
                    for (int i = 0; i < llOrderedCylindricalContours.Count; i++)
                    {
                        if (!ldone.Contains(i))
                        {
                            bool blnCylinderDirectionTangential = false;

                            param = pl1.Project(llOrderedCylindricalContours[i].Last().EndPoint);
                            if (llOrderedCylindricalContours[i].Last().EndPoint.DistanceTo(pl1.PointAt(param)) > dTolerance)
                            {
                                param = pl1.Project(llOrderedCylindricalContours[i].First().StartPoint);
                                if (llOrderedCylindricalContours[i].First().StartPoint.DistanceTo(pl1.PointAt(param)) > dTolerance)
                                {
                                    continue;
                                }
                                else
                                {
                                    // The start lies on pl1, so the contour runs from pl1 towards
                                    // pl0. It is accepted only if its end is on pl0, and it is
                                    // then inverted.
                                    blnCylinderDirectionTangential = true;
                                }
                            }

                            if (blnCylinderDirectionTangential)
                            {
                                param = pl0.Project(llOrderedCylindricalContours[i].Last().EndPoint);
                                if (llOrderedCylindricalContours[i].Last().EndPoint.DistanceTo(pl0.PointAt(param)) > dTolerance)
                                {
                                    continue;
                                }
                                else
                                {
                                    llOrderedCylindricalContours[i] = Invert(llOrderedCylindricalContours[i]);
                                }
                            }
                            else
                            {
                                param = pl0.Project(llOrderedCylindricalContours[i].First().StartPoint);
                                if (llOrderedCylindricalContours[i].First().StartPoint.DistanceTo(pl0.PointAt(param)) > dTolerance)
                                {
                                    continue;
                                }
                            }

                            // all OK, add cylinder surface to list
                            // segtmp should be direction
                            if (Plane.Intersection(pl1, pl0, out segtmp) == planeIntersectionType.Default)
                            {
                                lBoundingSegments.Add(segtmp);
                                ldone.Add(i);
                                // Joins the first side's end to the partner's start along pl0,
                                // then closes from the partner's end back to the first side's
                                // start along pl1.
                                lNewClosedCurve.Add(new Line(lNewClosedCurve.Last().EndPoint, llOrderedCylindricalContours[i].First().StartPoint));
                                lNewClosedCurve.AddRange(llOrderedCylindricalContours[i]);
                                lNewClosedCurve.Add(new Line(llOrderedCylindricalContours[i].Last().EndPoint, lNewClosedCurve.First().StartPoint));
                                lBoundingContours.Add(CustomLib2D.CreateCompositeCurve(lNewClosedCurve));
                                lNewClosedCurve.Clear();

                                found = true;
                                break;
                            }
                        }
                    }
                }

                // A pass that finds nothing ends the loop. This includes a first side that has no
                // partner: the next pass skips the first search and then fails, and any groups not
                // yet handled produce no surface.
                if (!found)
                {
                    break;
                }
            }

            // now, calculate all that is missing for a CylindricalSurface and add it to the list
            for (int i = 0; i < lBoundingContours.Count; i++)
            {
                List<CompositeCurve> lNewClosedCurves = new List<CompositeCurve>();

                Vector3D v0 = new Vector3D(lBoundingSegments[i].P0, lBoundingSegments[i].P1);
                v0.Normalize();

                Point3D ptA = lBoundingContours[i].StartPoint;

                Point3D ptB = ptA.ProjectTo(lBoundingSegments[i]);

                // The radius is the distance from the contour start, which lies on the first side,
                // to its projection on the axis segment.
                double dRadius = ptA.DistanceTo(ptB);

                refSurface.Project(ptA, out param);
                Vector3D tmp2 = refSurface.Normal(param);

                Plane pl = new Plane(ptA, tmp2);

                // The bounding contour is the outer loop and goes first; the cut-outs that follow
                // are its inner contours.
                lNewClosedCurves.Add(lBoundingContours[i]);
                // The cut-outs that lie on this cylinder (at dRadius from its axis) are its inner
                // contours; they are taken out of the ref list.
                foreach (CompositeCurve ccInt in intLCCEdges)
                {
                    Point3D ptMid = ccInt.PointAt(ccInt.Domain.Mid);
                    if (Math.Abs(ccInt.StartPoint.DistanceTo(ccInt.StartPoint.ProjectTo(lBoundingSegments[i])) - dRadius) < dTolerance
                        && Math.Abs(ptMid.DistanceTo(ptMid.ProjectTo(lBoundingSegments[i])) - dRadius) < dTolerance)
                        lNewClosedCurves.Add(ccInt);
                }
                // Builds a new list without the contours claimed here, so the next cylinder cannot
                // claim them again.
                intLCCEdges = intLCCEdges.Where(cc => !lNewClosedCurves.Contains(cc)).ToList();
                Vector3D refDirection = new Vector3D();
                foreach (ICurve ic in lBoundingContours[i].CurveList)
                {
                    if (ic.GetType().Name == "Line")
                    {
                        Vector3D tmp = new Vector3D(ic.StartPoint, ic.EndPoint);
                        tmp.Normalize();
                        if (CustomLib3D.DistanceTo(tmp, v0) < dTolerance || CustomLib3D.DistanceTo(tmp, -1.0 * v0) < dTolerance)
                        {
                            Segment3D segTmp = new Segment3D(ic.StartPoint, ic.EndPoint);
                            ptB = pl.Origin.ProjectTo(segTmp);
                            refDirection = new Vector3D(ptA, ptB);
                            refDirection.Normalize();
                            break;
                        }
                    }
                }

                // If the result is null, the surface is dropped, but its inner contours have
                // already been removed from intLCCEdges.
                CylindricalSurface psTmp = CustomLib3D.CreateCylindricalSurface(lBoundingSegments[i], dRadius, lNewClosedCurves, null, true);
                if (psTmp != null)
                {
                    psTmp.LayerName = refSurface.LayerName;
                    psTmp.ColorMethod = refSurface.ColorMethod;
                    psTmp.Color = refSurface.Color;
                    lCylindricalSurfaces.Add(psTmp);
                }
            }

            return lCylindricalSurfaces;
        }

        /// <summary>
        /// Returns a new list in reverse order and reverses each curve in place. For example, [A
        /// p→q, B q→r] gives [B r→q, A q→p]. The input list keeps its old order but now holds
        /// reversed curves, so callers must use the returned list. A null input gives an empty
        /// list.
        /// </summary>
        public static List<ICurve> Invert(List<ICurve> input)
        {
            List<ICurve> lTmp = new List<ICurve>();
            if (input != null)
            {
                for (int i = input.Count - 1; i > -1; i--)
                {
                    input[i].Reverse();
                    lTmp.Add(input[i]);
                }
            }
            return lTmp;
        }
    }
}
