/*
 * Cuts fold notches into a surface and builds the cutting outlines those notches need.
 * AdaptHoleWithFold trims a fixed eight-line notch outline out of the surface entity. It then
 * rebuilds the exterior and interior contours with consistent orientation, moves the original edge
 * points and snaps the fold points onto the new outline. CreateTrimPattern3 orders the fold
 * points, uses DetectNgbSegments to find the contour edges next to the fold, and moves the ends
 * where those edges meet. It then passes the drawing to CreateRADIUSPattern or
 * CreateEXTorINTPattern. All of them read and replace the shared extContourAdapt, intContour,
 * original edge points, depthDirection and notch sizes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using log4net;
using ZalnoBex;
using IxreZa;
using UnfoldSettings;

namespace UnfoldFileFormat
{
    public partial class ProcSurfaceObject
    {
        /// <summary>
        /// Cuts a notch into the surface along the folding trajectory and rebuilds
        /// the outline data of the adapted hole, in order to keep the model closed.
        /// </summary>
        /// <param name="point1">Starting point of the folding trajectory</param>
        /// <param name="point2">Ending point of the folding trajectory</param>
        /// <param name="vStartFolding">Direction of the folding</param>
        /// <param name="vNotchFolding">Direction of the notch</param>
        /// <param name="dHoleOpening">Opening of the notch opposite to the folding direction</param>
        /// <returns>True when a folding point lay on an original edge point</returns>
        public bool AdaptHoleWithFold(ref Point3D point1, ref Point3D point2,
                                                                        Vector3D vStartFolding, Vector3D vNotchFolding,
                                                                        double dHoleOpening)
        {
            // One tolerance taken from the user settings is used for every point match in this
            // method.
            double tol = UserMode._dTolerance;

            // Working copies let the points be shifted and snapped; the ref parameters are only
            // written once the trim has succeeded.
            Point3D pt1 = (Point3D)point1.Clone();
            Point3D pt2 = (Point3D)point2.Clone();
            CustomContour contourSing = new CustomContour();

            // Folding objects are left untouched, and false is returned before any geometry is
            // computed.
            if (bFoldingObject)
                return false;

            Segment3D segDZ = null;

            // Both planes share the normal depthDirection, one through the original edge start and
            // one through the first fold point.
            Plane f1_plane = new Plane(_origEdgeP1, depthDirection);
            Plane f2_plane = new Plane(pt1, depthDirection);

            planeIntersectionType bType = MathUtils.Intersection(f1_plane, f2_plane, out segDZ);

            // When the plane intersection reports the enum's default value, both points are moved
            // back by one depthDirection here and moved forward again before they are returned.
            if (bType == default(planeIntersectionType))
            {
                pt1 -= depthDirection;
                pt2 -= depthDirection;
            }

            bool bIndicesPt1Flex = false;
            bool bIndicesPt1Post = false;
            bool bIndicesPt2Flex = false;
            bool bIndicesPt2Post = false;

            // Because of the else-if, a point matching both original edge ends counts only as a
            // match with OrigEdgeP1.
            if (pt1.DistanceTo(OrigEdgeP1) < tol)
                bIndicesPt1Flex = true;
            else if (pt1.DistanceTo(OrigEdgeP2) < tol)
                bIndicesPt1Post = true;

            if (pt2.DistanceTo(OrigEdgeP1) < tol)
                bIndicesPt2Flex = true;
            else if (pt2.DistanceTo(OrigEdgeP2) < tol)
                bIndicesPt2Post = true;

            // Without a surface entity nothing can be trimmed, so the method gives up before
            // touching any contour.
            CustomEntity cEntity = GetSurfaceWithHoles(false);
            if (cEntity == null)
                return false;

            Vector3D vFolding = new Vector3D(pt1, pt2);

            // The notch width runs along the fold and the opening and depth run against
            // vStartFolding. With pt1=(0,0,0), pt2=(10,0,0), NotchWidth 2, vStartFolding (0,1,0),
            // opening 3 and depth 5, this gives vWidth (2,0,0), vOpening (0,-3,0) and vDepth
            // (0,-5,0).
            Vector3D vWidth = (Vector3D)vFolding.Clone();
            vWidth.Length = NotchWidth;

            Vector3D vOpening = -1 * vStartFolding;
            vOpening.Length = dHoleOpening;

            Vector3D vDepth = -1 * vStartFolding;
            vDepth.Length = NotchDepth;

            // With the numbers above, the corners are ptWidthEnd (12,0), ptOpeningEnd (12,-3),
            // ptWidthStart (-2,0), ptOpeningStart (-2,-3), ptDepthStart (0,-5) and ptDepthEnd
            // (10,-5).
            Point3D ptWidthEnd = pt2 + vWidth;
            Point3D ptOpeningEnd = ptWidthEnd + vOpening;
            Point3D ptWidthStart = pt1 - vWidth;
            Point3D ptOpeningStart = ptWidthStart + vOpening;
            Point3D ptDepthStart = pt1 + vDepth;
            Point3D ptDepthEnd = pt2 + vDepth;

            // The eight lines form one closed loop in drawing order,
            // (12,0)→(12,-3)→(-2,-3)→(-2,0)→(0,0)→(0,-5)→(10,-5)→(10,0)→(12,0). Each line must end
            // where the next one starts.
            List<ICurve> patternCurves = new List<ICurve>()
            {
                new Line(ptWidthEnd, ptOpeningEnd),
                new Line(ptOpeningEnd, ptOpeningStart),
                new Line(ptOpeningStart, ptWidthStart),
                new Line(ptWidthStart, pt1),
                new Line(pt1, ptDepthStart),
                new Line(ptDepthStart, ptDepthEnd),
                new Line(ptDepthEnd, pt2),
                new Line(pt2, ptWidthEnd)
            };

            CompositeCurve ccPattern2 = CustomLib2D.CreateCompositeCurve(patternCurves);

            CustomEntity newryEntity = null;
            // Trimming happens only when a non-empty composite curve was built; otherwise
            // newryEntity stays null and the method returns false.
            if (ccPattern2 != null && ccPattern2.CurveList != null && ccPattern2.CurveList.Count > 0)
            {
                newryEntity = CustomLib3D.Trim(cEntity, ccPattern2, false, null, false, true);
            }

            if (newryEntity != null)
            {
                // The old adapted exterior contour is disposed before being replaced by the
                // rebuilt one further down.
                ExtContourAdapt.Dispose();

                // The original edge ends that matched a fold point are moved to that working point
                // before the contours are rebuilt from them.
                if (bIndicesPt1Flex)
                    OrigEdgeP1 = pt1;
                else if (bIndicesPt1Post)
                    OrigEdgeP2 = pt1;

                if (bIndicesPt2Flex)
                    OrigEdgeP1 = pt2;
                else if (bIndicesPt2Post)
                    OrigEdgeP2 = pt2;

                CompositeCurve ccExtEdges = newryEntity.ExtEdges;
                List<CompositeCurve> ccIntEdges = newryEntity.IntLCCEdges;

                // The reference plane's normal is -depthDirection, so exterior loops are made
                // counterclockwise and interior loops clockwise when seen from that side.
                Plane refPlane = new Plane(_origEdgeP1, -1 * depthDirection);

                if (!MathUtils.IsOrientedCounterClockWise(ccExtEdges, refPlane))
                    ccExtEdges.Reverse();

                CustomICurve extCurve = new CustomICurve(ccExtEdges);
                List<CustomICurve> intCurves = new List<CustomICurve>();

                // Each interior loop that comes out counterclockwise is reversed, the opposite of
                // the exterior, before being wrapped.
                for (int i = 0; i < ccIntEdges.Count(); i++)
                {
                    if (MathUtils.IsOrientedCounterClockWise(ccIntEdges[i], refPlane))
                        ccIntEdges[i].Reverse();

                    intCurves.Add(new CustomICurve(ccIntEdges[i]));
                }

                // Clones are passed by ref so CreateCustomContours can move the edge points; the
                // results are written back through the properties.
                Point3D p1 = (Point3D)_origEdgeP1.Clone();
                Point3D p2 = (Point3D)_origEdgeP2.Clone();
                CustomContour newExtCountourAdapt;
                List<CustomContour> newIntContours;

                GeometryUtils.CreateCustomContours(ref p1, ref p2, extCurve, intCurves, out newExtCountourAdapt, out newIntContours);

                OrigEdgeP1 = p1;
                OrigEdgeP2 = p2;
                extContourAdapt = newExtCountourAdapt;

                // Interior contours of any type other than Default survive the rebuild and are
                // appended after the new ones. Default ones are replaced by the trim result.
                foreach (CustomContour cstmContour in intContour)
                    if (cstmContour.ContourType != ContourType.Default)
                        newIntContours.Add(cstmContour);

                // The old list is cleared only after its non-Default contours have been copied out
                // of it.
                IntContour.Clear();
                intContour = newIntContours;

                // The fold points are snapped onto the rebuilt contours, which may have moved
                // slightly during trimming.
                pt1 = this.Nearest(pt1);
                pt2 = this.Nearest(pt2);
            }
            else
                return false;


            // This undoes the depthDirection shift made at the start, so callers get points on
            // their original level.
            if (bType == default(planeIntersectionType))
            {
                point1 = pt1 + depthDirection;
                point2 = pt2 + depthDirection;
            }
            else
            {
                point1 = pt1;
                point2 = pt2;
            }

            #region NEWRY

            // Removes at most one chamfer contour: the first one with an edge parallel to the
            // fold, in either direction, that lies on the fold or to one side of it. The snapped
            // working points are used, not the returned ones.
            int iIndicesPezzoIntAssistDaTagliare = -1;
            for (int i = 0; i < intContour.Count; i++)
            {
                if (intContour[i].ContourType == ContourType.ChamferInterior || intContour[i].ContourType == ContourType.ChamferExterior)
                {
                    Segment3D segFold = new Segment3D(pt1, pt2);
                    Vector3D vFoldDirection = new Vector3D(pt1, pt2);

                    vFoldDirection.Normalize();

                    foreach (CustomEdge edge in intContour[i].Edges)
                    {
                        Vector3D edgeDir = new Vector3D(edge.P0, edge.P1);
                        edgeDir.Normalize();

                        // Directions are compared as unit vectors, so a distance under tol means
                        // the edge is parallel or antiparallel to the fold.
                        if (CustomLib3D.DistanceTo(edgeDir, vFoldDirection) < tol || CustomLib3D.DistanceTo(edgeDir, -1 * vFoldDirection) < tol)
                        {
                            // When the edge start lies on the fold segment within tol, the offset
                            // vector is zero and the contour is taken at once.
                            Point3D ptProjectedOnInner = edge.P0.ProjectTo(segFold);
                            Vector3D vEdgeP0e2D = new Vector3D(edge.P0, ptProjectedOnInner);
                            if (vEdgeP0e2D.Length < tol)
                            {
                                iIndicesPezzoIntAssistDaTagliare = i;

                                break;
                            }

                            // Otherwise the contour is taken only if the edge start lies on the
                            // side pointed to by Cross(fold, depthDirection), that is, the vector
                            // from the fold to the edge start matches it.
                            Vector3D vVectorToCheck = Vector3D.Cross(vFoldDirection, depthDirection);
                            vEdgeP0e2D.Normalize();
                            vVectorToCheck.Normalize();

                            if (CustomLib3D.DistanceTo(vVectorToCheck, -1 * vEdgeP0e2D) < tol)
                            {
                                iIndicesPezzoIntAssistDaTagliare = i;

                                break;
                            }
                        }
                    }

                    // The inner break only leaves the edge loop; this removal and break also ends
                    // the contour loop, so the list is not changed while it is being walked on.
                    if (iIndicesPezzoIntAssistDaTagliare > -1)
                    {
                        intContour.RemoveAt(iIndicesPezzoIntAssistDaTagliare);
                        break;
                    }
                }
            }

            // Together with the final return, this yields true exactly when any of the four
            // original-edge flags was set.
            if (!bIndicesPt1Flex && !bIndicesPt1Post && !bIndicesPt2Flex)
                return bIndicesPt2Post;

            return true;

            #endregion NEWRY
        }

        /// <summary>
        /// Looks in the adapted exterior contour first and scans the interior contours only when
        /// that hit is farther than tolerance.
        /// </summary>
        public Point3D Nearest(Point3D pRef)
        {
            Point3D ptRes = null;
            // Starting value for the search. If there is no exterior contour, interior points
            // farther than this are ignored and null can be returned.
            double dMinDist = 1000000;

            double dTolerance = UserMode._dTolerance;
            // calcola il punto piu' vicino
            if (extContourAdapt != null)
            {
                ptRes = extContourAdapt.Nearest(pRef);
                dMinDist = ptRes.DistanceTo(pRef);
            }

            // For example, with an exterior hit 0.5 away and one interior hit 0.2 away, the
            // interior point is returned. An exterior hit within tolerance is returned at once.
            if (dMinDist > dTolerance)
                if (intContour != null)
                {
                    double dCurrDist;

                    foreach (CustomContour cstmContour in intContour)
                    {
                        Point3D ptNearest = cstmContour.Nearest(pRef);
                        dCurrDist = ptNearest.DistanceTo(pRef);

                        if (dCurrDist < dMinDist)
                        {
                            dMinDist = dCurrDist;
                            ptRes = ptNearest;
                        }
                    }
                }

            return ptRes;
        }

        /// <summary>
        /// Builds the cutting outline for one fold. Endpoints that meet an arc edge or a
        /// neighbouring straight edge are moved first, and the drawing is then passed to the RADIUS
        /// or EXT/INT builder. The ref points come back as the inner points shifted by
        /// vStartFolding.
        /// </summary>
        private bool CreateTrimPattern3(ref Point3D pt1, ref Point3D pt2, Vector3D vStartFolding, Vector3D vNotchFolding, int iChildrenNotchFoldingType,
                                                        double dTrimOffset, bool bDisableVectorFolding,  out CompositeCurve ccOut, bool bAnalysis = false)
        {
            // Local codes: 1 marks an arc edge in CustomEdge.IEdgeType, and 2 selects the radius
            // pattern builder.
            const int iArcEdgeType = 1;
            const int iRadiusNotchFoldingType = 2;

            ccOut = null;

            double dTolerance = UserMode._dTolerance;

            // The notch direction is scaled to the notch depth before it is used as the folding
            // direction below.
            if (vNotchFolding != null)
                vNotchFolding.Length = _dNotchDepth;

            // With no folding direction at all, the pattern is a single line reaching 0.1 past
            // each end. For pt1=(0,0,0) and pt2=(10,0,0) it runs from (10.1,0,0) to (-0.1,0,0).
            if (vStartFolding.IsZero && vNotchFolding.IsZero)
            {
                Vector3D vShort = new Vector3D(pt1, pt2);
                vShort.Length = 0.1;

                ccOut = CustomLib2D.CreateCompositeCurve(new Line(pt2 + vShort, pt1 - vShort));
                return true;
            }

            bool bInvertFolDirection = false;

            // vStartFolding is preferred and vNotchFolding is used only when the start direction
            // is zero.
            Vector3D vFolding1 = (vStartFolding.IsZero) ? (Vector3D)vNotchFolding.Clone() : (Vector3D)vStartFolding.Clone();

            if (!vFolding1.IsZero)
            {
                vFolding1.Normalize();

                Vector3D vFolding2 = new Vector3D(pt1, pt2);
                vFolding2.Normalize();

                Vector3D vFoldDirection = (-1) * depthDirection;
                vFoldDirection.Normalize();

                // The points are swapped when Cross(fold, folding) equals -depthDirection. With
                // depth (0,0,1), fold along +x and folding (0,-1,0), the cross product is
                // (0,0,-1), so the order is inverted.
                bInvertFolDirection = CustomLib3D.DistanceTo(Vector3D.Cross(vFolding2, vFolding1), vFoldDirection) < dTolerance;
            }

            if (bInvertFolDirection)
            {
                Point3D ptTemp = (Point3D)pt1.Clone();
                pt1 = (Point3D)pt2.Clone();
                pt2 = ptTemp;
            }

            Segment3D segBeforePt1;
            Segment3D segAfterPt2;
            int iInteriorContourIntersection;
            // Finds the edges just before pt1 and after pt2, and which interior contour holds the
            // fold, -1 meaning the exterior.
            DetectNgbSegments(pt1, pt2, out segBeforePt1, out segAfterPt2, dTolerance, out iInteriorContourIntersection);


            Vector3D vFold = (Vector3D)new Segment3D(pt1, pt2);
            vFold.Normalize();

            Vector3D vInverseFold = (Vector3D)vFold.Clone();
            vInverseFold.Negate();

            Vector3D vInverseStartFolding = (vStartFolding.IsZero) ? (Vector3D)vNotchFolding.Clone() : (Vector3D)vStartFolding.Clone();
            vInverseStartFolding.Negate();

            // Edges are checked on the contour that holds the fold, so endpoint matches below
            // refer to that contour.
            CustomContour cRefContour = (iInteriorContourIntersection > -1) ? intContour[iInteriorContourIntersection] : extContourAdapt;

            bool bPt1Found = false;
            bool bPt2Found = false;

            Point3D lineIntPt1 = null;
            Point3D lineIntPt2 = null;
            foreach (CustomEdge ce in cRefContour.Edges)
            {
                Segment3D seg = new Segment3D(ce.P0, ce.P1);

                double dPt1ParamOnSeg = seg.ClosestPointTo(pt1);
                double dPt2ParamOnSeg = seg.ClosestPointTo(pt2);

                // Once a point sits on an edge vertex, any endpoint moved for it earlier is
                // dropped.
                if (ce.P0.DistanceTo(pt1) < dTolerance || ce.P1.DistanceTo(pt1) < dTolerance)
                {
                    bPt1Found = true;
                    lineIntPt1 = null;
                }

                if (ce.P0.DistanceTo(pt2) < dTolerance || ce.P1.DistanceTo(pt2) < dTolerance)
                {
                    bPt2Found = true;
                    lineIntPt2 = null;
                }

                // When both points sit on vertices, no endpoint is moved and the edge scan stops.
                if (bPt1Found && bPt2Found)
                {
                    lineIntPt1 = null;
                    lineIntPt2 = null;
                    break;
                }

                // True when the closest point of this edge to pt1 or to pt2 lies farther than
                // tolerance, so at least one of them is off this edge's segment.
                bool bIsPnt1OnEdge = (seg.PointAt(dPt1ParamOnSeg).DistanceTo(pt1) > dTolerance || seg.PointAt(dPt2ParamOnSeg).DistanceTo(pt2) > dTolerance);

                if (bIsPnt1OnEdge)
                {
                    // This edge starts or ends at pt1 but not at pt2, so it is a neighbour meeting
                    // the fold at pt1.
                    if ((ce.P0.DistanceTo(pt1) < dTolerance && ce.P1.DistanceTo(pt2) > dTolerance) ||
                        (ce.P1.DistanceTo(pt1) < dTolerance && ce.P0.DistanceTo(pt2) > dTolerance))
                    {
                        // The ray against the folding direction is made 100 times the edge length,
                        // so it always reaches past the edge.
                        vInverseStartFolding.Length = seg.Length * 100;
                        Segment3D segFold = new Segment3D(pt1, pt1 + vInverseStartFolding);
                        Segment3D segTemp1 = (Segment3D)segFold.Clone();


                        // A copy is extended toward the edge's far vertex; below, a change in
                        // either endpoint marks the neighbour as found.
                        segTemp1.ExtendTo(ce.P0.DistanceTo(pt1) < dTolerance ? ce.P1 : ce.P0);


                        // For an arc neighbour, the angle between the fold and the chord from pt1
                        // to the arc midpoint decides the case.
                        if (ce.IEdgeType == iArcEdgeType)
                        {
                            Vector3D vers1 = new Vector3D(pt1, pt2);
                            Vector3D vers2 = (pt1.DistanceTo(ce.P0) < dTolerance) ? new Vector3D(ce.P0, ce.PM) : new Vector3D(ce.P1, ce.PM);

                            vers1.Normalize();
                            vers2.Normalize();

                            double alpha = CustomLib3D.AngleBetween(vers1, vers2);

                            // The angle is folded into [0, π); an acute angle means the arc bends
                            // back over the fold.
                            alpha %= Math.PI;

                            // The fold line is offset by vStartFolding, intersected with the arc,
                            // and the hit is shifted back so pt1 moves along the arc.
                            if (alpha < Math.PI / 2)
                            {
                                Arc arc = new Arc(ce.P0, ce.PM, ce.P1, false);
                                Line line = new Line(pt1 + vStartFolding, pt2 + vStartFolding);

                                Point3D[] ptInt = CustomLib2D.Intersection(arc, line, 0.0001);
                                if (ptInt != null && ptInt.Count() > 0)
                                    lineIntPt1 = ptInt[0] - vStartFolding;
                            }

                            else if (!vNotchFolding.IsZero)
                            {
                                // Otherwise pt1 moves inward along the fold by the notch width
                                // plus tolerance, making room for the notch.
                                Vector3D vTemp = (Vector3D)vFold.Clone();
                                vTemp.Length = _dNotchWidth + dTolerance;
                                lineIntPt1 = pt1 + vTemp;
                            }
                        }
                        else
                        {

                            // When the extended copy differs from the ray and a previous segment
                            // exists, pt1 is treated as meeting that neighbour and is not moved.
                            if (segBeforePt1 != null && (segFold.P0.DistanceTo(segTemp1.P0) > dTolerance || segFold.P1.DistanceTo(segTemp1.P1) > dTolerance))
                            {
                                bPt1Found = true;
                            }
                            else if (!vNotchFolding.IsZero)
                            {
                                Vector3D vTemp = (Vector3D)vFold.Clone();
                                vTemp.Length = _dNotchWidth + dTolerance;
                                lineIntPt1 = pt1 + vTemp;
                            }
                        }

                    }
                }


                if (bIsPnt1OnEdge)
                {
                    // This mirrors the pt1 case for pt2, using the reversed fold direction and
                    // segAfterPt2.
                    if ((ce.P0.DistanceTo(pt2) < dTolerance && ce.P1.DistanceTo(pt1) > dTolerance) ||
                        (ce.P1.DistanceTo(pt2) < dTolerance && ce.P0.DistanceTo(pt1) > dTolerance))
                    {
                        vInverseStartFolding.Length = seg.Length * 100;
                        Segment3D segFold = new Segment3D(pt2, pt2 + vInverseStartFolding);

                        Segment3D segTemp = (Segment3D)segFold.Clone();
                        segTemp.ExtendTo(ce.P0.DistanceTo(pt2) < dTolerance ? ce.P1 : ce.P0);


                        if (ce.IEdgeType == iArcEdgeType)
                        {
                            Vector3D vers1 = new Vector3D(pt2, pt1);
                            Vector3D vers2 = (pt2.DistanceTo(ce.P0) < dTolerance) ? new Vector3D(ce.P0, ce.PM) : new Vector3D(ce.P1, ce.PM);

                            vers1.Normalize();
                            vers2.Normalize();

                            double alpha = CustomLib3D.AngleBetween(vers1, vers2);

                            alpha %= Math.PI;

                            if (alpha < Math.PI / 2)
                            {
                                Arc arc = new Arc(ce.P0, ce.PM, ce.P1, false);
                                Line line = new Line(pt1 + vStartFolding, pt2 + vStartFolding);

                                Point3D[] ptInt = CustomLib2D.Intersection(arc, line, 0.0001);
                                if (ptInt != null && ptInt.Count() > 0)
                                    lineIntPt2 = ptInt[0] - vStartFolding;
                            }
                            else if (!vNotchFolding.IsZero)
                            {
                                Vector3D vTemp = (Vector3D)vInverseFold.Clone();
                                vTemp.Length = _dNotchWidth + dTolerance;
                                lineIntPt2 = pt2 + vTemp;
                            }
                        }
                        else
                        {

                            if (segAfterPt2 != null && (segFold.P0.DistanceTo(segTemp.P0) > dTolerance || segFold.P1.DistanceTo(segTemp.P1) > dTolerance))
                            {
                                bPt2Found = true;
                                // The rest of this edge is skipped; the next edge's check may then
                                // stop the scan if pt1 is also found.
                                continue;
                            }

                            if (!vNotchFolding.IsZero)
                            {
                                Vector3D vTemp = (Vector3D)vInverseFold.Clone();
                                vTemp.Length = _dNotchWidth + dTolerance;
                                lineIntPt2 = pt2 + vTemp;
                            }
                        }
                    }
                }
            }


            // The moved endpoints are applied only after all edges have been scanned, so every
            // edge test above used the original pt1 and pt2.
            if (lineIntPt1 != null)
                pt1 = lineIntPt1;

            if (lineIntPt2 != null)
                pt2 = lineIntPt2;

            UnfoldSettings.UserMode.GetGridStep();

            // The inner fold line is the fold shifted by vStartFolding; both builders draw between
            // the outer and inner pairs.
            Point3D pt1In = pt1 + vStartFolding;
            Point3D pt2In = pt2 + vStartFolding;

            bool bBorda;
            // Only a type equal to the radius code uses the radius builder; every other value goes
            // to the EXT/INT builder.
            if (iChildrenNotchFoldingType == iRadiusNotchFoldingType)
            {
                bBorda = CreateRADIUSPattern(pt1, pt2,
                                                    pt1In, pt2In,
                                                    vStartFolding,
                                                    segBeforePt1, segAfterPt2,
                                                    out ccOut);
            }
            else
            {
                bBorda = CreateEXTorINTPattern(pt1, pt2,
                                                       pt1In, pt2In,
                                                        vNotchFolding, bPt1Found, bPt2Found,
                                                        segBeforePt1, segAfterPt2,
                                                        out ccOut);
            }

            // The inner points are handed back in the caller's original order, which reverses the
            // swap made above.
            pt1 = bInvertFolDirection ? pt2In : pt1In;
            pt2 = bInvertFolDirection ? pt1In : pt2In;
            return bBorda;
        }

        /// <summary>
        /// Searches the exterior contour first and walks the interior contours in order only when a
        /// neighbour is missing. The index of the first interior contour giving both neighbours is
        /// reported.
        /// </summary>
        public int DetectNgbSegments(Point3D pt1, Point3D pt2, out Segment3D segBeforePt1, out Segment3D segAfterPt2, double dTolerance, out int iInteriorContourIntersection)
        {
            iInteriorContourIntersection = -1;
            segBeforePt1 = null;
            segAfterPt2 = null;

            DetectNgbSegmentsSub(pt1, pt2, extContourAdapt, out segBeforePt1, out segAfterPt2, dTolerance);

            // The out segments are overwritten for each contour, so they stay null if no contour
            // gives both neighbours.
            if (segBeforePt1 == null || segAfterPt2 == null)
            {
                int i = 0;
                foreach (CustomContour cont in IntContour)
                {
                    DetectNgbSegmentsSub(pt1, pt2, cont, out segBeforePt1, out segAfterPt2, dTolerance);

                    if (segBeforePt1 != null && segAfterPt2 != null)
                    {
                        iInteriorContourIntersection = i;
                        break;
                    }
                    i++;
                }
            }
            return 0;
        }

        /// <summary>
        /// For every edge that contains both fold points, the cyclically previous and next edges
        /// are returned. No break is used, so the last matching edge decides.
        /// </summary>
        private int DetectNgbSegmentsSub(Point3D pt1, Point3D pt2, CustomContour contour, out Segment3D segBeforePt1, out Segment3D segAfterPt2, double dTolerance)
        {
            segBeforePt1 = null;
            segAfterPt2 = null;

            bool bIsPt1OnLine1;
            bool bIsPt1OnLine2;

            int iCountPart = contour.Edges.Count();
            for (int iCur = 0; iCur < iCountPart; iCur++)
            {
                CustomEdge iEd = contour.Edges[iCur];

                Segment3D seg = new Segment3D(iEd.P0, iEd.P1);

                Point3D ptIntProj1 = pt1.ProjectTo(seg);
                Point3D ptIntProj2 = pt2.ProjectTo(seg);

                bIsPt1OnLine1 = ptIntProj1.DistanceTo(pt1) < dTolerance;
                bIsPt1OnLine2 = ptIntProj2.DistanceTo(pt2) < dTolerance;

                if (bIsPt1OnLine1 && bIsPt1OnLine2)
                {
                    // Indices wrap around: on a four-edge contour, edge 0 takes edge 3 as previous
                    // and edge 3 takes edge 0 as next.
                    Segment3D segPrev = iCur > 0 ? new Segment3D(contour.Edges[iCur - 1].P0, contour.Edges[iCur - 1].P1) : new Segment3D(contour.Edges[iCountPart - 1].P0, contour.Edges[iCountPart - 1].P1);
                    Segment3D segSuccessive = iCur + 1 < iCountPart ? new Segment3D(contour.Edges[iCur + 1].P0, contour.Edges[iCur + 1].P1) : new Segment3D(contour.Edges[0].P0, contour.Edges[0].P1);

                    // If the previous edge ends at pt1, it is the pt1 neighbour; otherwise the
                    // contour runs the other way and the roles are swapped.
                    if (segPrev.P1.DistanceTo(pt1) < dTolerance)
                    {
                        segBeforePt1 = segPrev;
                        segAfterPt2 = segSuccessive;
                    }
                    else
                    {
                        segBeforePt1 = segSuccessive;
                        segAfterPt2 = segPrev;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Draws a four-sided cut between the inner fold line and the neighbouring edges extended
        /// to infinity, or a single line when there is no folding offset.
        /// </summary>
        private bool CreateRADIUSPattern(Point3D pt1, Point3D pt2,
                                                                Point3D pt10, Point3D pt20,
                                                                Vector3D vStartFolding,
                                                                Segment3D segBeforePt1, Segment3D segAfterPt2,
                                                                out CompositeCurve ccOut)
        {
            bool bFound = true;

            ccOut = null;
            // Without both neighbours, ccOut stays null.
            if (segBeforePt1 != null && segAfterPt2 != null)
            {
                if (vStartFolding.IsZero)
                {
                    List<ICurve> curveList = new List<ICurve>();

                    curveList.Add(new Line(pt1, pt2));
                    ccOut = CustomLib2D.CreateCompositeCurve(curveList);
                }

                else
                {
                    // Each segment is extended by 100000 in both directions to stand in for an
                    // infinite line during intersection.
                    Vector3D vSeg2 = new Vector3D(segBeforePt1.P0, segBeforePt1.P1);
                    vSeg2.Length = 100000;
                    Segment3D seg2 = new Segment3D(segBeforePt1.P0 - vSeg2, segBeforePt1.P1 + vSeg2);

                    Vector3D vSeg3 = new Vector3D(segAfterPt2.P0, segAfterPt2.P1);
                    vSeg3.Length = 100000;
                    Segment3D seg3 = new Segment3D(segAfterPt2.P0 - vSeg3, segAfterPt2.P1 + vSeg3);

                    Vector3D vSeg1 = new Vector3D(pt10, pt20);
                    vSeg1.Length = 100000;
                    Segment3D seg1 = new Segment3D(pt10 - vSeg1, pt20 + vSeg1);

                    Point3D pRes, pt7In;
                    // The inner fold line is crossed with the extended pt1 neighbour to give pRes
                    // and with the pt2 neighbour to give pt7In, both within the plane of
                    // depthDirection.
                    MathUtils.IntersectWithInfinite(seg1, seg2, depthDirection, out pRes);

                    MathUtils.IntersectWithInfinite(seg1, seg3, depthDirection, out pt7In);


                    // If either intersection fails, no outline is built and ccOut stays null.
                    if (pRes != null && pt7In != null)
                    {
                        // Subtracting vStartFolding brings both corners back to the outer side,
                        // closing the four sides pt9SubVs→pt7In→pRes→pt10SubVs.
                        Point3D pt9SubVs = pt7In - vStartFolding;
                        Point3D pt10SubVs = pRes - vStartFolding;

                        List<ICurve> curveList = new List<ICurve>();

                        curveList.Add(new Line(pt9SubVs, pt7In));
                        curveList.Add(new Line(pt7In, pRes));
                        curveList.Add(new Line(pRes, pt10SubVs));
                        curveList.Add(new Line(pt10SubVs, pt9SubVs));

                        ccOut = CustomLib2D.CreateCompositeCurve(curveList);
                    }
                }
            }

            return bFound;
        }

        /// <summary>
        /// Draws a closed outline between the outer pair pt1/pt2 and the inner pair pt10/pt20, with
        /// a notch at each end unless the notch is disabled or a neighbour edge meets the fold
        /// there.
        /// </summary>
        private bool CreateEXTorINTPattern(Point3D pt1, Point3D pt2,
                                                                    Point3D pt10, Point3D pt20,
                                                                   Vector3D vNotchFolding,
                                                                    bool bPt1Found, bool bPt2Found,
                                                                    Segment3D segBeforePt1, Segment3D segAfterPt2,
                                                                    out CompositeCurve ccOut)
        {
            double tol = UserMode._dTolerance;
            bool bFound1 = false;
            // A zero notch depth or width turns off notches at both ends.
            bool bTagliaNotch = _dNotchDepth == 0 || _dNotchWidth == 0;

            Vector3D vNotch = (Vector3D)vNotchFolding.Clone();
            vNotch.Length = _dNotchDepth;

            // vWidth points from pt2 toward pt1, so ptIn1 lies beyond pt2 and ptIn2 beyond pt1.
            // For pt1=(0,0), pt2=(10,0) and width 2, ptIn1 is (12,0) and ptIn2 is (-2,0).
            Vector3D vWidth = new Vector3D(pt2, pt1);
            vWidth.Length = _dNotchWidth;

            // With pt10=(0,1), pt20=(10,1) and vNotch=(0,3), ptIn1Near is (12,4) and ptIn2Near is
            // (-2,4).
            Point3D ptIn1 = pt2 - vWidth;
            Point3D ptIn1Near = pt20 - vWidth + vNotch;
            Point3D ptIn2 = pt1 + vWidth;
            Point3D ptIn2Near = pt10 + vWidth + vNotch;

            List<ICurve> curveList = new List<ICurve>();



            Point3D pointMod10 = null;
            Point3D pointMod20 = null;


            // vFoldIndicator runs from pt1 across to the inner line and is used as the plane
            // normal for cutting the neighbour edges.
            Segment3D segLine = new Segment3D(pt10, pt20);
            Point3D pt1ProjectedOnProc = pt1.ProjectTo(segLine);
            Vector3D vFoldIndicator = new Vector3D(pt1, pt1ProjectedOnProc);

            // The inner pt1 end moves to where the neighbour crosses the plane through pt10, but
            // only when pt1 met a neighbour and ptIn1 and ptIn1Near differ by more than tolerance.
            if (bPt1Found && segBeforePt1 != null && ptIn1.DistanceTo(ptIn1Near) > tol)
            {
                Plane plane1 = new Plane(pt10, vFoldIndicator);
                segBeforePt1.IntersectWith(plane1, out pointMod10);

                if (pointMod10 != null)
                    pt10 = pointMod10;
            }

            if (bPt2Found && segAfterPt2 != null && ptIn2.DistanceTo(ptIn2Near) > tol)
            {
                Plane plane2 = new Plane(pt20, vFoldIndicator);
                segAfterPt2.IntersectWith(plane2, out pointMod20);

                if (pointMod20 != null)
                    pt20 = pointMod20;
            }

            // With both inner ends moved onto neighbours, the outline collapses to the single line
            // between them.
            if (pointMod10 != null && pointMod20 != null)
            {
                curveList.Add(new Line(pt10, pt20));
            }
            else
            {
                bool bNotchAtPt2;
                bool bNotchAtPt1;

                // This is a plain closure at the pt2 end; the loop starts at pt2, so the pt1 side
                // can close back to it.
                if (pointMod20 != null || bTagliaNotch)
                {
                    Point3D ptStart = pt2;
                    Point3D ptEnd = pt20;
                    curveList.Add(new Line(ptStart, ptEnd));
                    bNotchAtPt2 = false;
                }
                else
                {
                    // This is the notch at the pt2 end. With the numbers above it runs
                    // (12,0)→(12,4)→(10,4)→(10,1).
                    Point3D ptBase = pt20;
                    Point3D ptNotch = ptBase + vNotch;

                    curveList.Add(new Line(ptIn1, ptIn1Near));
                    curveList.Add(new Line(ptIn1Near, ptNotch));
                    curveList.Add(new Line(ptNotch, ptBase));
                    bNotchAtPt2 = true;
                }

                // Each branch continues from the last end point, so the loop stays joined whatever
                // the pt2 side produced.
                if (pointMod10 != null || bTagliaNotch)
                {
                    Point3D ptBase = pt10;
                    Point3D ptEnd = pt1;
                    curveList.Add(new Line(curveList.Last().EndPoint, ptBase));
                    curveList.Add(new Line(ptBase, ptEnd));
                    // Closing back to the first start point ends the loop. With both ends plain it
                    // runs pt2→pt20→pt10→pt1→pt2.
                    curveList.Add(new Line(ptEnd, curveList.First().StartPoint));
                    bNotchAtPt1 = false;
                }
                else
                {
                    Point3D ptBase = pt10;
                    Point3D ptNotch = ptBase + vNotch;

                    curveList.Add(new Line(curveList.Last().EndPoint, ptBase));
                    curveList.Add(new Line(ptBase, ptNotch));
                    curveList.Add(new Line(ptNotch, ptIn2Near));
                    curveList.Add(new Line(ptIn2Near, ptIn2));
                    curveList.Add(new Line(ptIn2, curveList.First().StartPoint));
                    bNotchAtPt1 = true;
                }

                // The result is true unless notches were drawn at both ends.
                bFound1 = !bNotchAtPt1 || !bNotchAtPt2;
            }

            ccOut = CustomLib2D.CreateCompositeCurve(curveList);
            
            return bFound1;
        }
    }
}
