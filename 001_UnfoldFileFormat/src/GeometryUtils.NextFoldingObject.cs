/*
 * Finds and orders the planar faces of an extruded sheet part and cleans up the edge curves that
 * define those faces. UpdateCustomEntityFromContoursSurfaces intersects the edges of neighbouring
 * entities and flattens the points onto a target face. It passes the resulting curves through
 * DetectDuplicate, then rebuilds that face's exterior contour and its "chamfer" interior edges.
 * GetFirstSurface fixes _dSheetThickness and the bottom face, and GetNextFoldingObject relies on
 * that value when it filters candidate intersections found by scanning _entities against
 * ProcSurfaceObjectList. CheckBottomTopSurfaces decides which end of an extruded index list faces
 * a parent object and swaps the ends when needed.
 */
using UnfoldFileFormat.AI;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using log4net;
using IxreZa;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnfoldSettings;

namespace UnfoldFileFormat
{
    public partial class GeometryUtils
    {
        /// <summary>
        /// Rebuilds the edges of entity iSurf from where the edges of entity iIntersectSurf cross
        /// the edges of each entity in lContourSurf. Each crossing that yields at least two points
        /// becomes one new edge. The collected edges are cleaned by DetectDuplicate and then looped
        /// into a contour. Nothing changes when iSurf is negative, the list is null, or no crossing
        /// yields two points.
        /// </summary>
        private void UpdateCustomEntityFromContoursSurfaces(int iSurf, int iIntersectSurf, List<int> lContourSurf)
        {
            // A negative iSurf is the "no surface" marker; without this guard _entities[iSurf]
            // would throw.
            if (iSurf > -1 && lContourSurf != null)
            {

                CustomEntity c = _entities[iSurf];
                List<ICurve> lCurvesTmp = new List<ICurve>();
                foreach (int iContourSurf in lContourSurf)
                {
                    // Pairs with a null entity or null ExtEdges are skipped rather than failing
                    // the whole rebuild.
                    CustomEntity a = _entities[iIntersectSurf];
                    CustomEntity b = _entities[iContourSurf];

                    if (a != null && b != null && a.ExtEdges != null && b.ExtEdges != null)
                    {
                        foreach (ICurve c0 in a.ExtEdges.CurveList)
                        {
                            foreach (ICurve c1 in b.ExtEdges.CurveList)
                            {
                                // A single touching point cannot define an edge, so only results
                                // with more than one point are used; 0.0001 is a fixed
                                // intersection tolerance independent of _dTolerance.
                                Point3D[] ints = CustomLib2D.Intersection(c0, c1, 0.0001);
                                if (ints != null && ints.Count() > 1)
                                {
                                    // Type is tested by runtime class name, so only curves whose
                                    // class is exactly named Line take this branch.
                                    if (c1.GetType().Name == "Line")
                                    {
                                        // Several hits along a line are reduced to the two
                                        // endpoints of one segment built from them, so the edge is
                                        // a single straight span.
                                        Segment3D segOut = MathUtils.CreateMaximizedSegment(ints.ToList());
                                        ints = new Point3D[2] { segOut.P0, segOut.P1 };
                                    }

                                    List<Point3D> pts = new List<Point3D>();
                                    // Projecting onto c's plane and back makes every point lie
                                    // exactly on the target face, even when the neighbouring edges
                                    // are slightly off that plane.
                                    foreach (Point3D pInt in ints)
                                        pts.Add(c.PlanarPlane.PointAt(c.PlanarPlane.Project(pInt)));

                                    CustomEdge s1 = new CustomEdge(pts);
                                    lCurvesTmp.Add(s1.GetCurve());
                                }
                            }
                        }
                    }
                }

                if (lCurvesTmp.Count > 0)
                {
                    // DetectDuplicate replaces and removes entries in the list it receives, so it
                    // works on this copy.
                    List<ICurve> lCurveListTmp1 = new List<ICurve>();
                    lCurveListTmp1.AddRange(lCurvesTmp);

                    // After this call lCurveListTmp1 holds the merged curves, and lLinesToDelete0
                    // holds the curves dropped as degenerate or duplicated.
                    List<ICurve> lLinesToDelete0 = DetectDuplicate(lCurveListTmp1);

                    CompositeCurve contour;
                    List<CompositeCurve> cuvrves;
                    // Tries to chain the cleaned curves into an outer loop (contour) plus any
                    // further loops (cuvrves).
                    CustomLib2D.ExtractLoops3D(lCurveListTmp1, out contour, out cuvrves, false, false, true, true, false, true);
                    if (contour != null)
                    {
                        // The found loop replaces the exterior edges. Dropped curves and extra
                        // loops are appended to IntLCCEdges tagged "chamfer"; existing interior
                        // edges are kept, not cleared.
                        _entities[iSurf].ExtEdges = contour;
                        foreach (ICurve crv in lLinesToDelete0)
                        {
                            CompositeCurve cc = CustomLib2D.CreateCompositeCurve(crv);
                            cc.EntityData = "chamfer";
                            _entities[iSurf].IntLCCEdges.Add(cc);
                        }

                        foreach (CompositeCurve cuvrve in cuvrves)
                        {
                            cuvrve.EntityData = "chamfer";
                            _entities[iSurf].IntLCCEdges.Add(cuvrve);
                        }
                    }
                    else
                    {
                        // With no closed loop, ExtEdges stays as it was and every cleaned curve is
                        // appended as a separate "chamfer" interior edge.
                        foreach (ICurve crv in lCurveListTmp1)
                        {
                            CompositeCurve cc = CustomLib2D.CreateCompositeCurve(crv);
                            cc.EntityData = "chamfer";
                            _entities[iSurf].IntLCCEdges.Add(cc);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Normalises and merges a set of edge curves in place and returns the curves it judged
        /// degenerate or duplicated. Phase one converts generic curves, turns closed large arcs
        /// into circles, and turns nearly flat arcs into lines. Phase two repeatedly merges
        /// coincident, overlapping or chained pairs until a full pass changes nothing. Example with
        /// _dTolerance 0.01: dTol is 0.015, so endpoints closer than 0.015 count as equal.
        /// </summary>
        private List<ICurve> DetectDuplicate(List<ICurve> lCurves)
        {
            double dTol = _dTolerance * 1.5;
            List<ICurve> lLinesToDelete = new List<ICurve>();

            int k;
            for (k = 0; k < lCurves.Count; k++)
            {
                // Converted curves are re-tested below in the same iteration, so a converted curve
                // can still become a circle or a line.
                if (lCurves[k].GetType().Name == "Curve")
                {
                    lCurves[k] = CustomLib2D.Convert(lCurves[k], _dTolerance);
                }

                if (lCurves[k].GetType().Name == "Arc")
                {
                    Arc a1 = lCurves[k] as Arc;

                    // Arc angle in degrees is compared against _dTolerance, so with 0.01 an arc of
                    // 0.005 degrees is treated as flat.
                    if (a1.Radius > UnfoldSettings.UserMode._dMinRadius && a1.AngleInDegrees > _dTolerance) //cilindro
                    {
                        if (lCurves[k].IsClosed)
                        {
                            // A closed arc is a full turn and is stored as a circle so
                            // circle-to-circle matching below can find it.
                            lCurves[k] = CustomLib2D.Circle(a1);
                        }
                    }
                    else
                    {
                        // A tiny or flat arc becomes its chord when the chord is longer than dTol.
                        // Otherwise it is listed for deletion but still stays in lCurves.
                        if (a1.AngleInDegrees < _dTolerance && a1.StartPoint.DistanceTo(a1.EndPoint) > dTol)
                        {
                            lCurves[k] = new Line(a1.StartPoint, a1.EndPoint);
                        }
                        else
                        {
                            lLinesToDelete.Add(lCurves[k]);
                        }
                    }
                }
                else if (lCurves[k].GetType().Name == "Line")
                {
                    double len = lCurves[k].Length();
                    // Short lines are only flagged when there are more than four curves, so small
                    // outlines keep all their sides; flagged lines also remain in lCurves.
                    if (len < dTol && lCurves.Count > 4)
                    {
                        lLinesToDelete.Add(lCurves[k]);
                    }
                }
            }

            bool bDuplicate = true;
            // Every merge breaks out of both loops and restarts from i = 0, because the list has
            // changed under the indices; the loop ends only after a pass with no change.
            while (bDuplicate)
            {
                bDuplicate = false;

                for (int i = 0; i < lCurves.Count; i++)
                {
                    for (int j = 0; j < lCurves.Count; j++)
                    {
                        if (i != j)
                        {
                            if (lCurves[i].GetType().Name == "Line" && lCurves[j].GetType().Name == "Line")
                            {
                                // Two lines whose endpoints match either reversed or in the same
                                // order are the same edge. The reversed case is ignored when only
                                // two curves remain, so a two-line outline is not removed.
                                if ((lCurves[i].EndPoint.DistanceTo(lCurves[j].StartPoint) < dTol && lCurves[i].StartPoint.DistanceTo(lCurves[j].EndPoint) < dTol && lCurves.Count > 2) || (lCurves[i].EndPoint.DistanceTo(lCurves[j].EndPoint) < dTol && lCurves[i].StartPoint.DistanceTo(lCurves[j].StartPoint) < dTol))
                                {
                                    bDuplicate = true;
                                    ICurve c = lCurves[i];

                                    // Only one of the pair is recorded as deleted, while both
                                    // leave lCurves.
                                    lLinesToDelete.Add(c);
                                    lCurves.RemoveAt(j);
                                    // RemoveAt(j) shifts later indices, so c is removed by
                                    // reference rather than by index i.
                                    lCurves.Remove(c);
                                    break;
                                }

                                //check colinearity
                                ICurve l0 = lCurves[i];
                                ICurve l1 = lCurves[j];
                                Segment3D seg0 = new Segment3D(l0.StartPoint, l0.EndPoint);
                                Segment3D seg1 = new Segment3D(l1.StartPoint, l1.EndPoint);
                                Segment3D segRes;
                                List<Segment3D> segList;

                                // When the segments are colinear and overlap, both are replaced by
                                // the leftover pieces in segList. This is skipped if there are
                                // only two curves and no pieces remain, which would empty the
                                // list.
                                CustomLib2D.AreColinearAndIntersected(seg0, seg1, out segRes, out segList, dTol);
                                if (segRes != null)
                                {
                                    if (lCurves.Count != 2 || segList.Count != 0)
                                    {
                                        bDuplicate = true;
                                        lCurves.Remove(l0);
                                        lCurves.Remove(l1);
                                        foreach (Segment3D s0 in segList)
                                        {
                                            lCurves.Add(new Line(s0.P0, s0.P1));
                                        }
                                        break;
                                    }
                                }

                                // Directions are compared as unit vectors, so two lines are
                                // parallel when their normalised vectors differ by less than dTol.
                                Vector3D vLeft = new Vector3D(lCurves[i].StartPoint, lCurves[i].EndPoint);
                                Vector3D vRight = new Vector3D(lCurves[j].StartPoint, lCurves[j].EndPoint);
                                vLeft.Normalize();
                                vRight.Normalize();

                                if (CustomLib3D.DistanceTo(vLeft, vRight) < dTol)
                                {
                                    // Same direction and i ends where j starts: they join into one
                                    // line, e.g. (0,0)-(1,0) and (1,0)-(2,0) become (0,0)-(2,0).
                                    if (lCurves[i].EndPoint.DistanceTo(lCurves[j].StartPoint) < dTol)
                                    {
                                        bDuplicate = true;
                                        lCurves[i] = new Line(lCurves[i].StartPoint, lCurves[j].EndPoint);
                                        lCurves.RemoveAt(j);
                                        break;
                                    }
                                    else if (lCurves[j].EndPoint.DistanceTo(lCurves[i].StartPoint) < dTol)
                                    {
                                        bDuplicate = true;
                                        lCurves[i] = new Line(lCurves[j].StartPoint, lCurves[i].EndPoint);
                                        lCurves.RemoveAt(j);
                                        break;
                                    }

                                }
                                else if (CustomLib3D.DistanceTo(vLeft, -1 * vRight) < dTol)
                                {
                                    if (lCurves[i].StartPoint.DistanceTo(lCurves[j].StartPoint) < dTol)
                                    {
                                        bDuplicate = true;
                                        lCurves[i] = new Line(lCurves[j].EndPoint, lCurves[i].EndPoint);
                                        lCurves.RemoveAt(j);
                                        break;
                                    }
                                    else if (lCurves[i].EndPoint.DistanceTo(lCurves[j].EndPoint) < dTol)
                                    {
                                        bDuplicate = true;
                                        lCurves[i] = new Line(lCurves[i].StartPoint, lCurves[j].StartPoint);
                                        lCurves.RemoveAt(j);
                                        break;
                                    }
                                }
                            }
                            else if (lCurves[i].GetType().Name == "Circle" && lCurves[j].GetType().Name == "Circle")  //must be one circle
                            {
                                Circle c1 = lCurves[i] as Circle;
                                Circle c2 = lCurves[j] as Circle;

                                // Two concentric circles of equal radius are both removed and
                                // neither is returned as deleted.
                                if (c1.Center.DistanceTo(c2.Center) < dTol && Math.Abs(c1.Radius - c2.Radius) < dTol)
                                {
                                    lCurves.Remove(c1);
                                    lCurves.Remove(c2);

                                    bDuplicate = true;
                                    break;
                                }
                            }
                            else if (lCurves[i].GetType().Name == "Arc" && lCurves[j].GetType().Name == "Arc")
                            {
                                Arc a2 = lCurves[j] as Arc;
                                Arc a1 = lCurves[i] as Arc;

                                // Arcs with the same midpoint and matching endpoints, in either
                                // order, are one arc; both are removed and one is reported.
                                if (a1.MidPoint.DistanceTo(a2.MidPoint) < dTol)
                                {
                                    if ((lCurves[i].EndPoint.DistanceTo(lCurves[j].StartPoint) < dTol && lCurves[i].StartPoint.DistanceTo(lCurves[j].EndPoint) < dTol) || (lCurves[i].EndPoint.DistanceTo(lCurves[j].EndPoint) < dTol && lCurves[i].StartPoint.DistanceTo(lCurves[j].StartPoint) < dTol))
                                    {
                                        bDuplicate = true;
                                        ICurve c = lCurves[i];
                                        lLinesToDelete.Add(c);
                                        lCurves.RemoveAt(j);
                                        lCurves.Remove(c);
                                        break;
                                    }
                                }

                                // Same centre but different midpoints means two pieces of one
                                // circle; they are merged only when they chain end to start.
                                if (a2.Center.DistanceTo(a1.Center) < dTol && a1.MidPoint.DistanceTo(a2.MidPoint) > dTol)  //must be a unique circle divided in 2 arcs
                                {
                                    if (a2.EndPoint.DistanceTo(a1.StartPoint) < dTol)
                                    {
                                        bDuplicate = true;

                                        //check if it is a circle or an arc
                                        if (a2.StartPoint.DistanceTo(a1.EndPoint) < dTol)
                                        {
                                            // Both ends meet, so the pieces close into a full
                                            // circle on a2's plane. Otherwise an arc is built from
                                            // a2's start, a2's end and a1's end. a1 is then
                                            // removed.
                                            lCurves[j] = new Circle(a2.Plane, a2.Center, a2.Radius);
                                        }
                                        else
                                        {
                                            lCurves[j] = new Arc(a2.StartPoint, a2.EndPoint, a1.EndPoint, false);
                                        }

                                        // lCurves[j] was replaced in place before this removal, so
                                        // removing index i still leaves the merged curve in the
                                        // list.
                                        lCurves.RemoveAt(i);
                                        break;
                                    }
                                    else if (a2.StartPoint.DistanceTo(a1.EndPoint) < dTol)
                                    {
                                        bDuplicate = true;
                                        //check if it is a circle or an arc
                                        if (a2.EndPoint.DistanceTo(a1.StartPoint) < dTol)
                                        {
                                            lCurves[i] = new Circle(a1.Plane, a1.Center, a1.Radius);
                                        }
                                        else
                                        {
                                            lCurves[i] = new Arc(a1.StartPoint, a1.EndPoint, a2.EndPoint, false);
                                        }

                                        lCurves.RemoveAt(j);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // Propagates the inner break so the while loop starts a fresh pass.
                    if (bDuplicate)
                        break;
                }
            }

            return lLinesToDelete;
        }

        /// <summary>
        /// Chooses which of the first and last surfaces in objectIndexExtrudedPartList faces the
        /// parent. It trims both surfaces' intersection lines to the parent's segment, then keeps
        /// the one whose midpoint lies nearer the bottom surface's bounding-box centre. Returns 0
        /// on success and updates parentSegInter, possibly swapping the list ends and flipping
        /// bParentInteriorSurface. Returns -1 if parent is null or a plane intersection fails.
        /// iCurrentCotaStartFace is set to 4 before any check, so it is set even on failure.
        /// </summary>
        public int CheckBottomTopSurfaces(ref List<int> objectIndexExtrudedPartList, ProcSurfaceObject parent, ref Segment3D parentSegInter, ref bool bParentInteriorSurface, ref int iCurrentCotaStartFace, bool bAnalyse = false)
        {
            iCurrentCotaStartFace = 4;


            if (parent == null)
            {
                return -1;
            }

            // This local shadows the field, so tolerance checks here use UserMode._dTolerance.
            double _dTolerance = UserMode._dTolerance;


            CustomEntity bottomSurf = _entities[objectIndexExtrudedPartList[0]];
            CustomEntity topSurf = _entities[objectIndexExtrudedPartList.Last()];
            Segment3D segIntersected1, segIntersected2;
            planeIntersectionType retVal1 = 0, retVal2 = 0;
            // The two test planes sit at OrigEdgeP1 and one DepthDirection further along, with
            // opposite normals.
            Plane planeTest = new Plane(parent.OrigEdgeP1, -1 * parent.DepthDirection);//doppia per evitare le vie di mezzo
            Plane planeTest1 = new Plane(parent.OrigEdgeP1 + parent.DepthDirection, 1 * parent.DepthDirection);

            // The interior flag decides which test plane is paired with the bottom face and which
            // with the top face.
            if (bParentInteriorSurface)
            {
                retVal1 = Plane.Intersection(bottomSurf.PlanarPlane, planeTest, out segIntersected1);
                retVal2 = Plane.Intersection(topSurf.PlanarPlane, planeTest1, out segIntersected2);
            }
            else
            {
                retVal1 = Plane.Intersection(bottomSurf.PlanarPlane, planeTest1, out segIntersected1);
                retVal2 = Plane.Intersection(topSurf.PlanarPlane, planeTest, out segIntersected2);
            }

            // A missing or shorter-than-tolerance intersection on either face marks the whole
            // extruded list red and aborts.
            if (retVal1 == planeIntersectionType.None || retVal2 == planeIntersectionType.None || segIntersected1 == null || segIntersected2 == null || segIntersected1.Length < _dTolerance || segIntersected2.Length < _dTolerance)
            {
                ErrorDetected(objectIndexExtrudedPartList, System.Drawing.Color.Red);
                return -1;
            }

            //projetc segments
            segIntersected1 = new Segment3D(parentSegInter.P0.ProjectTo(segIntersected1), parentSegInter.P1.ProjectTo(segIntersected1));
            // Projecting the parent segment's endpoints onto each intersection line trims both
            // lines to the parent's span, so the two candidates are comparable.
            segIntersected2 = new Segment3D(parentSegInter.P0.ProjectTo(segIntersected2), parentSegInter.P1.ProjectTo(segIntersected2));



            Segment3D seg0 = segIntersected1;
            Segment3D seg1 = segIntersected2;


            //check which surface is closer to middle point
            Point3D meddle = new Segment3D(bottomSurf.BoundingBox._pA, bottomSurf.BoundingBox._pB).MidPoint;

            // The bottom bounding-box diagonal midpoint (computed just above) is the reference.
            // Both candidate midpoints are projected onto the bottom plane, so only in-plane
            // offset is compared.
            Plane pl0 = bottomSurf.PlanarPlane;
            Point3D p0 = pl0.PointAt(pl0.Project(seg0.MidPoint));
            Point3D p1 = pl0.PointAt(pl0.Project(seg1.MidPoint));

            bool bResult; // seg0 true, see 1 false
            // Ties go to the else branch, so equal distances select seg1 and flip the interior
            // flag.
            if (p0.DistanceTo(meddle) < p1.DistanceTo(meddle))
            {
                bResult = true;
            }
            else
            {
                bParentInteriorSurface = !bParentInteriorSurface;
                bResult = false;
            }



            Segment3D s1 = bResult ? seg0 : seg1;

            // At most one interior contour is removed. An exterior chamfer is matched against seg1
            // shifted back by DepthDirection and reversed, and an interior chamfer against seg1
            // itself. Both checks use seg1 whatever bResult is.
            if (parent.IntContour.Count > 0)
            {
                Segment3D s2 = new Segment3D(seg1.P1 - parent.DepthDirection, seg1.P0 - parent.DepthDirection);
                Segment3D s3 = seg1;
                foreach (CustomContour cc in parent.IntContour)
                {
                    if (cc.ContourType == ContourType.ChamferExterior && CustomLib2D.AreColinearAndIntersected(s2, cc.CompositeCurve))
                    {
                        // The break right after Remove is what keeps the foreach from continuing
                        // over a modified list.
                        parent.IntContour.Remove(cc);
                        break;
                    }

                    if (cc.ContourType == ContourType.ChamferInterior && CustomLib2D.AreColinearAndIntersected(s3, cc.CompositeCurve))
                    {
                        parent.IntContour.Remove(cc);
                        break;
                    }
                }
            }

            parentSegInter = s1;
            if (!bResult)
            {
                // When the top surface was chosen, first and last are swapped so index 0 always
                // holds the surface facing the parent; a one-element list is unchanged.
                int iTmp = objectIndexExtrudedPartList.First();
                int iTmp1 = objectIndexExtrudedPartList.Last();
                objectIndexExtrudedPartList[0] = iTmp1;
                objectIndexExtrudedPartList[objectIndexExtrudedPartList.Count - 1] = iTmp;
            }

            return 0;
        }

        /// <summary>
        /// For each Line edge, picks independently the edge that best matches segRef0 and the one
        /// that best matches segRef1. An edge qualifies when both endpoints lie at nearly equal
        /// distance from the reference, i.e. it is parallel within dTolerance. Its distance must
        /// also beat the current best by more than dTolerance, and its projected midpoint must be
        /// nearer the reference midpoint than the previous pick. Outputs stay null if nothing
        /// qualifies; the return value is always 0.
        /// </summary>
        private int CheckBottomTopSurfacesSub(List<ICurve> edges0, Segment3D segRef0, Segment3D segRef1, double dTolerance, out Segment3D bestSeg0, out Segment3D bestSeg1, out Segment3D bestProjSeg0, out Segment3D bestProjSeg1)
        {
            bestSeg0 = null;
            bestSeg1 = null;
            bestProjSeg0 = null;
            bestProjSeg1 = null;

            Point3D p0, p1;
            // The 1000000 start values mean any first parallel edge closer than that is accepted.
            double dBest0 = 1000000, d0, d1, error0, error1;

            double dBest1 = 1000000;

            double dist0 = 1000000;
            double dist1 = 1000000;
            double dist00, dist01;
            for (int i0 = 0; i0 < edges0.Count(); i0++)
            {
                if (edges0[i0].GetType().Name == "Line")
                {
                    p0 = edges0[i0].StartPoint.ProjectTo(segRef0);
                    p1 = edges0[i0].EndPoint.ProjectTo(segRef0);
                    d0 = p0.DistanceTo(edges0[i0].StartPoint);
                    d1 = p1.DistanceTo(edges0[i0].EndPoint);
                    error0 = Math.Abs(d0 - d1);
                    dist00 = new Segment3D(p0, p1).MidPoint.DistanceTo(segRef0.MidPoint);
                    // Example with dTolerance 0.001: d0 2.0 and d1 2.0005 give error 0.0005, so
                    // the edge counts as parallel and dBest0 becomes 2.0.
                    if (error0 < dTolerance && d0 + dTolerance < dBest0 && d1 + dTolerance < dBest0 && dist00 < dist0)
                    {
                        bestSeg0 = new Segment3D(edges0[i0].StartPoint, edges0[i0].EndPoint);
                        // Points are cloned so the stored projected segment does not share
                        // instances with p0 and p1, which are reassigned for segRef1 below.
                        bestProjSeg0 = new Segment3D(p0.Clone() as Point3D, p1.Clone() as Point3D);
                        dBest0 = d0;
                        dist0 = dist00;
                    }

                    p0 = edges0[i0].StartPoint.ProjectTo(segRef1);
                    p1 = edges0[i0].EndPoint.ProjectTo(segRef1);
                    d0 = p0.DistanceTo(edges0[i0].StartPoint);
                    d1 = p1.DistanceTo(edges0[i0].EndPoint);
                    error1 = Math.Abs(d0 - d1);
                    dist01 = new Segment3D(p0, p1).MidPoint.DistanceTo(segRef1.MidPoint);
                    if (error1 < dTolerance && d0 + dTolerance < dBest1 && d1 + dTolerance < dBest1 && dist01 < dist1)
                    {
                        bestSeg1 = new Segment3D(edges0[i0].StartPoint, edges0[i0].EndPoint);
                        bestProjSeg1 = new Segment3D(p0.Clone() as Point3D, p1.Clone() as Point3D);
                        dBest1 = d0;
                        dist1 = dist01;
                    }
                }
            }


            return 0;
        }

        /// <summary>
        /// Single-reference form of CheckBottomTopSurfacesSub. It uses the same parallelism,
        /// distance and midpoint tests, keeps the last edge that passes all three, and always
        /// returns 0.
        /// </summary>
        private int CheckBottomTopSurfacesSub1(List<ICurve> edges0, Segment3D segRef0, double dTolerance, out Segment3D bestSeg0, out Segment3D bestProjSeg0)
        {
            bestSeg0 = null;
            bestProjSeg0 = null;

            Point3D p0, p1;
            double dBest0 = 1000000, d0, error0 = 0, d1;
            double dist0 = 1000000, dist01;
            for (int i0 = 0; i0 < edges0.Count(); i0++)
            {
                if (edges0[i0].GetType().Name == "Line")
                {
                    p0 = edges0[i0].StartPoint.ProjectTo(segRef0);
                    p1 = edges0[i0].EndPoint.ProjectTo(segRef0);
                    d0 = p0.DistanceTo(edges0[i0].StartPoint);
                    d1 = p1.DistanceTo(edges0[i0].EndPoint);
                    error0 = Math.Abs(d0 - d1);
                    dist01 = new Segment3D(p0, p1).MidPoint.DistanceTo(segRef0.MidPoint);
                    if (error0 < dTolerance && d0 + dTolerance < dBest0 && d1 + dTolerance < dBest0 && dist01 < dist0)
                    {
                        bestSeg0 = new Segment3D(edges0[i0].StartPoint, edges0[i0].EndPoint);
                        bestProjSeg0 = new Segment3D(p0.Clone() as Point3D, p1.Clone() as Point3D);
                        dBest0 = d0;
                        dist0 = dist01;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns the index in _entities of the first (bottom) surface and sets _dSheetThickness,
        /// or returns -1. Precomputed stats are used when they name a bottom surface. Otherwise
        /// DetectSheetThickness runs, optionally with a bounding box taken from stats looked up by
        /// the base name of a selected block reference. Success ends with UpdateSettings using the
        /// thickness.
        /// </summary>
        public int GetFirstSurface(PartStatistics stats = null)
        {
            int iFirstSurface = -1;
            int iLastSurface = -1;

            CustomBoundingBox bb = null;

            //pre detect thickness
            if (stats != null && stats._iMainBottomSurface > -1)
            {
                // IndexOf gives -1 if the stats entity is not in _entities, which makes the
                // detection branch below run instead.
                int iMainBottomSurface = _entities.IndexOf(stats.Entities[stats._iMainBottomSurface]);
                int iMainTopSurface = _entities.IndexOf(stats.Entities[stats._iMainTopSurface]);

                _dSheetThickness = stats._dSheetThickness;
                iFirstSurface = iMainBottomSurface;
                iLastSurface = iMainTopSurface;
                bb = stats.MainBB;
              
            }

            if (iFirstSurface == -1 || iLastSurface == -1)
            {
                //trial just to understand the type of the part
                foreach (SelectedItem it in ObjectSelection.GetLastSelectedItems())
                {
                    if (it.Item != null)
                    {
                        string sName = null;
                        if (it.Item.GetType().Name == "BlockReference")
                        {
                            sName = (it.Item as BlockReference).BlockName;
                        }


                        if (sName != null)
                        {
                            string sCheck = StringProcess.GetBase(sName);
                            // The base name is registered before lookup, so GetStats is always
                            // called on a known key.
                            if (!AIManager.Contains(sCheck))
                            {
                                AIManager.Add(sCheck);
                            }

                            stats = AIManager.GetStats(sCheck, true);

                            if (stats != null)
                            {
                                if (stats.MainBB != null)
                                {
                                    bb = stats.MainBB;
                                    break;
                                }
                            }
                        }
                    }
                }


                // The bounding box is only a hint; thickness and both surface indices come from
                // DetectSheetThickness.
                DetectSheetThickness(out _dSheetThickness, out iFirstSurface, out iLastSurface, out _, bb);//same bb used only to understand the part
            }

            if (iFirstSurface < 0)
            {
                return -1;
            }

            if (_dSheetThickness > UserMode.MaxSheetThickness)
                AddWarning(WarningInfo.HIGH_SHEET_THICKNESS);


            if (UserMode.BatchModeIsRunning)
            {
                // In batch mode, a part thicker than _dMaxWeldLength that already has a weld-form
                // warning is skipped with an error.
                if (_dSheetThickness > _dMaxWeldLength && _lsWarnings.Contains(WarningInfo.WELD_FORM))
                {
                    AddError(ErrorInfo.SKIP_OBJ_DETECTED);
                    return -1;
                }
            }

            //added for compatibility
            if (_dSheetThickness < 0 || _dSheetThickness == 1000000)
            {
                // A negative thickness or the 1000000 sentinel means detection failed; the list is
                // reset to the first surface alone so that surface is shown in red.
                _objectIndexExtrudedPartList = new List<int>();
                _objectIndexExtrudedPartList.Add(iFirstSurface);
                ErrorDetected(_objectIndexExtrudedPartList, System.Drawing.Color.Red);
                return -1;
            }

            // Reached only with a usable thickness, so settings are never derived from the failure
            // values.
            UpdateSettings(_dSheetThickness);

            return iFirstSurface;
        }

        /// <summary>
        /// Runs the full search and keeps its result only when the first intersection segment is at
        /// least one sheet thickness long. For example, with thickness 2 a 1.5-long segment yields
        /// an empty CustomIntersection. Always returns 0.
        /// </summary>
        public int GetNextFoldingObject(out CustomIntersection ci, bool bSearchCylindricalObject, bool bSearchInProcSurfaceObjectsHoles)
        {
            CustomIntersection ciNew;
            GetNextFoldingObjectNew(out ciNew, bSearchCylindricalObject, bSearchInProcSurfaceObjectsHoles);

            if (ciNew.LSegIntersection.Count > 0 && ciNew.LSegIntersection[0].Length >= _dSheetThickness)
              ci = ciNew;              
            else
               ci = new CustomIntersection();

            return 0;
        }

        /// <summary>
        /// Tests every visible entity that has exterior edges and matches the planar or cylindrical
        /// filter against every ProcSurfaceObjectList entry. GetNextFoldingObjectSub1 updates the
        /// shared ref variables for each pair. Whatever state they hold after the last pair is
        /// packed into ci. Always returns 0.
        /// </summary>
        public int GetNextFoldingObjectNew(out CustomIntersection ci, bool bSearchCylindricalObject, bool bSearchInProcSurfaceObjectsHoles)
        {

            bool bSurfaceNotFound = true;
            int iMotherIndexFirstObject = -1;
            int iIndexFirstObject = -1;
           
            // Starts with one default segment, so index 0 exists even when no pair updates the
            // list.
            List<Segment3D> lSegIntersection = new List<Segment3D>() { new Segment3D() };

            CustomEntity ce;
            bool bGotOne = false;

            for (int i = 0; i < _entities.Count(); i++)
            {
                ce = _entities[i];

                if (ce.IsVisible && ce.ExtEdges != null)
                {
                    // The flag selects non-planar entities only, or planar entities only, never
                    // both in one call.
                    if ((bSearchCylindricalObject && !ce.IsPlanar) || (!bSearchCylindricalObject && ce.IsPlanar))
                    {


                        for (int j = 0; j < ProcSurfaceObjectList.ProcSurfObj.Count(); j++)
                            GetNextFoldingObjectSub1(i, j, ref bSurfaceNotFound, ref iMotherIndexFirstObject, ref iIndexFirstObject, ref lSegIntersection, bSearchCylindricalObject, bSearchInProcSurfaceObjectsHoles, ref bGotOne);
                    }
                }
            }

            // bSurfaceNotFound stays true and both indices stay -1 unless GetNextFoldingObjectSub1
            // changed them.
            ci = new CustomIntersection(iMotherIndexFirstObject, iIndexFirstObject, lSegIntersection, bSurfaceNotFound, bGotOne);

            return 0;
        }
    }
}
