/*
 * Adds geometry helpers to ProcSurfaceObject that tie an object to its outlines and to a parent
 * object looked up by name in the shared ProcSurfaceObjectList. The state used throughout is the
 * edge ends _origEdgeP1/_origEdgeP2, depthDirection, the original and adapted outlines
 * extContourOrig/extContourAdapt and the interior outlines IntContour. Several methods build two
 * planes with the same normal. When MathUtils.Intersection reports them as Same, the point lies on
 * the reference face and is shifted by depthDirection to reach the other face. AdaptParentObject
 * is the main flow: it cuts a notch and fold into the parent and tests a copy of the fold with
 * CheckCollision. On a hit it restores the parent snapshot and cuts again with trimmed ends.
 * ResetOrigPoints restores the edge ends from the parent's selected edge.
 */
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using System;
using System.Linq;
using UnfoldSettings;

namespace UnfoldFileFormat
{
    public partial class ProcSurfaceObject
    {
        /// <summary>
        /// Return the P2 of a new segment normal to the DepthDirection
        /// and nomally set to the original segment 
        /// </summary>
        /// <param name="vertex"></param>
        /// <param name="dCurveRadius"></param>
        /// <param name="NoSolutionFoundWithParameters"></param>
        /// <returns></returns>
        public Point3D GetCornerCurve(Point3D vertex, double dCurveRadius, out bool NoSolutionFoundWithParameters)
        {
            // dTol is used below both as a distance and as slack on the segment parameters
            // returned by Project.
            double dTol = UserMode._dTolerance;
            NoSolutionFoundWithParameters = false;
            Plane pMain = new Plane(_origEdgeP1, depthDirection);
            Plane pOrtho = new Plane(vertex, depthDirection);
            Segment3D sInter = null;
            // Both planes have depthDirection as normal, so they are Same only when vertex lies in
            // the plane of _origEdgeP1. The vertex is then moved by -depthDirection to match
            // outline points on the other face. The edge test below also accepts vertex -
            // depthDirection, so a corner is found from either face.
            var testInter = MathUtils.Intersection(pMain, pOrtho, out sInter);
            if (testInter.Equals(planeIntersectionType.Same))
                vertex -= depthDirection;

            // The exterior outline is the default. The nearest interior outline replaces it only
            // when it is strictly closer to vertex.
            double dMinimalDistance = Double.MaxValue;
            dMinimalDistance = extContourAdapt.DistanceTo(vertex);
            CustomContour minimalContour = extContourAdapt;
            if (IntContour.Count > 0)
            {
                // Aggregate returns p2 when distances are equal, so on a tie the later interior
                // outline is kept. The Count check above matters because Aggregate throws on an
                // empty sequence.
                var minIntCount = IntContour.Select(x => new { Contour = x, Distance = x.DistanceTo(vertex) })
               .Aggregate((p1, p2) => p1.Distance < p2.Distance ? p1 : p2);

                if (minIntCount.Distance < dMinimalDistance)
                {
                    minimalContour = minIntCount.Contour;
                }
            }

            // Searches for the edge that starts at the corner. When that is the first edge, its
            // previous edge wraps to the last one of the closed outline.
            for (int i = 0; i < minimalContour.Edges.Count(); i++)
            {
                CustomEdge currentEdge = minimalContour.Edges[i];
                if (currentEdge.P0.DistanceTo(vertex) < dTol || currentEdge.P0.DistanceTo(vertex - depthDirection) < dTol)
                {
                    CustomEdge prevEdge = null;
                    if (i == 0)
                    {
                        prevEdge = minimalContour.Edges.Last();
                    }
                    else
                    {
                        prevEdge = minimalContour.Edges[i - 1];
                    }

                    // A rounding point is computed only when both edges at the corner have
                    // IEdgeType 0. Otherwise the loop goes on and may end with null and the flag
                    // still false.
                    if (prevEdge.IEdgeType == 0 && currentEdge.IEdgeType == 0)
                    {
                        // Both vectors point away from the corner: vPrevVector runs back along the
                        // previous edge and vCurrentVector forward along the current one. The
                        // angle between them is therefore the corner's inner angle.
                        Vector3D vPrevVector = new Vector3D(prevEdge.P1, prevEdge.P0);
                        Vector3D vCurrentVector = new Vector3D(currentEdge.P0, currentEdge.P1);

                        Vector3D vPrevVectorNorm = vPrevVector.Clone() as Vector3D;
                        vPrevVectorNorm.Normalize();

                        Vector3D vCurrentVectorNorm = vCurrentVector.Clone() as Vector3D;
                        vCurrentVectorNorm.Normalize();

                        // A circle of radius dCurveRadius tangent to both edges has its centre on
                        // the bisector, at r / sin(half angle) from the corner. Example: a 90°
                        // corner with radius 5 gives a 45° half angle, sin 0.7071, and dHypothenus
                        // of about 7.07.
                        double dAngleExt = CustomLib3D.AngleBetween(vPrevVectorNorm, vCurrentVectorNorm) / 2;
                        double dHypothenus = dCurveRadius / Math.Sin(dAngleExt);

                        Vector3D vCurveDirection = null;
                        // Rotating vPrevVector by the full corner angle, about the axis through
                        // vertex along depthDirection, reveals the sense of rotation. If it lands
                        // on vCurrentVector, half that turn of vPrevVector gives the bisector.
                        // Otherwise the turn runs the other way, so vCurrentVector is rotated
                        // instead. The length is matched to vCurrentVector so the two can be
                        // compared by distance.
                        Vector3D vDirectionRotate = vPrevVector.Clone() as Vector3D;
                        vDirectionRotate.TransformBy(new Rotation(CustomLib3D.AngleBetween(vPrevVectorNorm, vCurrentVectorNorm), vertex, vertex + depthDirection));
                        vDirectionRotate.Length = vCurrentVector.Length;
                        if (CustomLib3D.DistanceTo(vDirectionRotate, vCurrentVector) < dTol)
                        {
                            vCurveDirection = vPrevVector.Clone() as Vector3D;
                        }
                        else
                        {
                            vCurveDirection = vCurrentVector.Clone() as Vector3D;
                        }

                        vCurveDirection.TransformBy((new Rotation(dAngleExt, vertex, vertex + depthDirection)));
                        vCurveDirection.Length = dHypothenus;

                        // A candidate is accepted only when its projection falls inside both edge
                        // segments, with parameters in 0..1 within dTol. A point on the outer side
                        // of the corner fails this test.
                        Point3D p2Curve = vertex + vCurveDirection;
                        Segment3D sSeg1 = new Segment3D(prevEdge.P0, prevEdge.P1);
                        Segment3D sSeg2 = new Segment3D(currentEdge.P0, currentEdge.P1);

                        double dProjSeg1 = sSeg1.Project(p2Curve);
                        double dProjSeg2 = sSeg2.Project(p2Curve);
                        if (dProjSeg1.CompareTo(0 - dTol) >= 0 && dProjSeg1.CompareTo(1 + dTol) <= 0 && dProjSeg2.CompareTo(0 - dTol) >= 0 && dProjSeg2.CompareTo(1 + dTol) <= 0)
                        {
                            return p2Curve;
                        }
                        else
                        {
                            // The opposite point, on the other side of vertex, is tried next. If
                            // it fails too, the flag tells the caller that the corner was found
                            // but no candidate projects onto both edges. The plain null at the end
                            // does not carry that meaning.
                            p2Curve = vertex - vCurveDirection;
                            dProjSeg1 = sSeg1.Project(p2Curve);
                            dProjSeg2 = sSeg2.Project(p2Curve);
                            if (dProjSeg1.CompareTo(0 - dTol) >= 0 && dProjSeg1.CompareTo(1 + dTol) <= 0 && dProjSeg2.CompareTo(0 - dTol) >= 0 && dProjSeg2.CompareTo(1 + dTol) <= 0)
                            {
                                return p2Curve;
                            }
                            else
                            {
                                NoSolutionFoundWithParameters = true;
                                return null;
                            }
                        }
                    }
                }
            }

            // Reached when no edge of the chosen outline starts at the corner, or when the edges
            // there are not both of IEdgeType 0; the flag then stays false.
            return null;
        }

        public int DeleteCurve(Point3D vertex)
        {
            // The corner worked on is the start point of the first edge of extContourOrig.
            vertex = extContourOrig.Edges[0].P0;
            CustomContour contour = new CustomContour();
            double dTol = UserMode._dTolerance;

            Segment3D sSegPrev = null;
            Segment3D sSegCurr = null;
            // Among edges whose IEdgeType is neither 1 nor 2, finds the edge leaving the corner
            // and the edge arriving at it. Each is stretched past the corner by 100 times its own
            // length, so the two lines still meet inside the segments when their crossing lies far
            // beyond the edge ends. Example: an edge of length 10 gains 1000.
            for (int i = 0; i < extContourOrig.Edges.Count(); i++)
            {
                CustomEdge edge = extContourOrig.Edges[i];
                if (edge.IEdgeType != 1 && edge.IEdgeType != 2)
                {
                    if (edge.P0.DistanceTo(vertex) < dTol)
                    {
                        Vector3D v0 = new Vector3D(edge.P1, edge.P0);
                        sSegPrev = new Segment3D(edge.P0 + 100 * v0, edge.P1);
                    }
                    else if (edge.P1.DistanceTo(vertex) < dTol)
                    {
                        Vector3D v1 = new Vector3D(edge.P0, edge.P1);
                        sSegCurr = new Segment3D(edge.P0, edge.P1 + 100 * v1);
                    }
                }
            }

            // Returns 1 when either neighbouring edge is missing, -1 below when the lines do not
            // meet, and 0 on success.
            if (sSegCurr == null || sSegPrev == null)
                return 1;

            // This plane holds the line of sSegPrev and the depth direction, since its normal is
            // their cross product. Intersecting sSegCurr with it therefore gives the point where
            // the two edge lines cross.
            Vector3D vNormPrev = Vector3D.Cross(new Vector3D(sSegPrev.P0, sSegPrev.P1), depthDirection);
            Plane pInter = new Plane(sSegPrev.P0, vNormPrev);
            Point3D pInter3D = null;
            sSegCurr.IntersectWith(pInter, out pInter3D);

            if (pInter3D == null)
                return -1;

            // Rebuilds the outline in order. The IEdgeType 0 edge leaving the corner now starts at
            // the crossing point, and the one arriving now ends there. An edge touching the corner
            // with any other type is dropped, and every other edge is kept.
            for (int i = 0; i < extContourOrig.Edges.Count(); i++)
            {
                CustomEdge edge = extContourOrig.Edges[i];
                if (edge.P0.DistanceTo(vertex) < dTol)
                {
                    if (edge.IEdgeType == 0)
                        contour.AddEdge(new CustomEdge(0, pInter3D, edge.P1, null));
                }
                else if (edge.P1.DistanceTo(vertex) < dTol)
                {
                    if (edge.IEdgeType == 0)
                        contour.AddEdge(new CustomEdge(0, edge.P0, pInter3D, null));
                }
                else
                {
                    contour.AddEdge(edge);
                }
            }


            // Both outlines are replaced, so any earlier adaptation held in extContourAdapt is
            // discarded for a copy of the new original.
            extContourOrig = new CustomContour(contour);
            extContourAdapt = new CustomContour(extContourOrig);
            return 0;
        }

        /// <summary>
        /// Acts only on an object that has a parent name and is not a folding object, returning 0
        /// then and -1 otherwise.
        /// </summary>
        public int CheckP1P2()
        {
            if (sParentBlockName != null)
            {
                if (!bFoldingObject)
                {
                    Vector3D vDirection = (ProcSurfaceObjectList.getProcSurfObjDepthDirection(sParentBlockName) as Vector3D).Clone() as Vector3D;
                    Point3D p0 = ProcSurfaceObjectList.getProcSurfObjP1(sParentBlockName);
                    Plane pParent = new Plane(p0, vDirection);
                    Plane pCurrent = new Plane(_origEdgeP1, vDirection);
                    Segment3D sInter = null;
                    var inter = MathUtils.Intersection(pParent, pCurrent, out sInter);
                    // depthDirection takes the parent's direction scaled to this object's
                    // sheetThickness. It is set before the shift so the edge ends move by one
                    // thickness, not by the length of the parent's vector. When this edge lies in
                    // the parent's reference plane, both ends move one thickness against
                    // depthDirection.
                    this.depthDirection = (vDirection.Clone() as Vector3D);
                    depthDirection.Length = this.sheetThickness;
                    if (inter.Equals(planeIntersectionType.Same))
                    {
                        OrigEdgeP1 = OrigEdgeP1 - depthDirection;
                        OrigEdgeP2 = OrigEdgeP2 - depthDirection;
                    }
                    return 0;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns the neighbour segments at the position where the notch has been moved
        /// </summary>
        /// <param name="currentSeg"></param>
        /// <param name="segP0Neighbour"></param>
        /// <param name="segP1Neighbour"></param>
        /// <returns></returns>
        public int GetNeighBoursEdges(Segment3D currentSeg, out Segment3D segP0Neighbour, out Segment3D segP1Neighbour)
        {
            double dTol = UserMode._dTolerance;
            segP0Neighbour = null;
            segP1Neighbour = null;
            // When currentSeg lies in the plane of _origEdgeP1, its ends are moved by
            // -depthDirection before matching. The neighbours returned keep extContourAdapt's
            // coordinates.
            Plane pMain = new Plane(_origEdgeP1, depthDirection);
            Plane pOrtho = new Plane(currentSeg.P0, depthDirection);
            Segment3D sInter = null;
            var testInter = MathUtils.Intersection(pMain, pOrtho, out sInter);
            Point3D p0Rotated, p1Rotated;
            p0Rotated = currentSeg.P0.Clone() as Point3D;
            p1Rotated = currentSeg.P1.Clone() as Point3D;
            if (testInter.Equals(planeIntersectionType.Same))
            {
                p0Rotated -= depthDirection;
                p1Rotated -= depthDirection;
            }

            // Finds the adapted edge equal to the segment in either orientation. Each neighbour
            // starts at the shared end and points away: segP0Neighbour touches the segment's P0,
            // segP1Neighbour its P1. For a reversed match the previous and next edges swap roles.
            // Example: for edges A, B, C and currentSeg equal to B, segP0Neighbour is A reversed
            // and segP1Neighbour is C. Indexes wrap at the first and last edge.
            for (int i = 0; i < extContourAdapt.Edges.Count(); i++)
            {
                if (extContourAdapt.Edges[i].P0.DistanceTo(p0Rotated) < dTol && extContourAdapt.Edges[i].P1.DistanceTo(p1Rotated) < dTol)
                {
                    if (i == 0)
                    {
                        Segment3D segInter0 = new Segment3D(extContourAdapt.Edges[extContourAdapt.Edges.Count() - 1].P1, extContourAdapt.Edges[extContourAdapt.Edges.Count() - 1].P0);
                        Segment3D segInter1 = new Segment3D(extContourAdapt.Edges[1].P0, extContourAdapt.Edges[1].P1);
                        segP0Neighbour = segInter0;
                        segP1Neighbour = segInter1;
                        break;
                    }
                    else if (i == extContourAdapt.Edges.Count() - 1)
                    {
                        Segment3D segInter0 = new Segment3D(extContourAdapt.Edges[i - 1].P1, extContourAdapt.Edges[i - 1].P0);
                        Segment3D segInter1 = new Segment3D(extContourAdapt.Edges[0].P0, extContourAdapt.Edges[0].P1);
                        segP0Neighbour = segInter0;
                        segP1Neighbour = segInter1;
                        break;
                    }
                    else
                    {
                        Segment3D segInter0 = new Segment3D(extContourAdapt.Edges[i - 1].P1, extContourAdapt.Edges[i - 1].P0);
                        Segment3D segInter1 = new Segment3D(extContourAdapt.Edges[i + 1].P0, extContourAdapt.Edges[i + 1].P1);
                        segP0Neighbour = segInter0;
                        segP1Neighbour = segInter1;
                        break;
                    }
                }
                else if (extContourAdapt.Edges[i].P1.DistanceTo(p0Rotated) < dTol && extContourAdapt.Edges[i].P0.DistanceTo(p1Rotated) < dTol)
                {
                    if (i == 0)
                    {
                        Segment3D segInter0 = new Segment3D(extContourAdapt.Edges[1].P0, extContourAdapt.Edges[1].P1);
                        Segment3D segInter1 = new Segment3D(extContourAdapt.Edges[extContourAdapt.Edges.Count() - 1].P1, extContourAdapt.Edges[extContourAdapt.Edges.Count() - 1].P0);
                        segP0Neighbour = segInter0;
                        segP1Neighbour = segInter1;
                        break;
                    }
                    else if (i == extContourAdapt.Edges.Count() - 1)
                    {
                        Segment3D segInter0 = new Segment3D(extContourAdapt.Edges[0].P0, extContourAdapt.Edges[0].P1);
                        Segment3D segInter1 = new Segment3D(extContourAdapt.Edges[i - 1].P1, extContourAdapt.Edges[i - 1].P0);
                        segP0Neighbour = segInter0;
                        segP1Neighbour = segInter1;
                        break;
                    }
                    else
                    {
                        Segment3D segInter0 = new Segment3D(extContourAdapt.Edges[i + 1].P0, extContourAdapt.Edges[i + 1].P1);
                        Segment3D segInter1 = new Segment3D(extContourAdapt.Edges[i - 1].P1, extContourAdapt.Edges[i - 1].P0);
                        segP0Neighbour = segInter0;
                        segP1Neighbour = segInter1;
                        break;
                    }
                }
            }

            // On no match both outputs stay null and -1 is returned.
            if (segP0Neighbour != null && segP1Neighbour != null)
            {
                return 0;
            }

            return -1;
        }

        public Vector3D GetParentOrientedDepthDirection()
        {
            Vector3D oriented = null;
            // When this edge lies in the parent's reference plane (planes Same), the parent's
            // depth direction is negated; otherwise it is copied. Without a parent name, or when
            // the name is not in the list, a copy of this object's own DepthDirection is returned.
            if (this.ParentBlockName != null)
            {
                int index = ProcSurfaceObjectList.getProcSurfObjIndex(this.ParentBlockName);
                if (index > -1)
                {
                    ProcSurfaceObject parent = ProcSurfaceObjectList.ProcSurfObj[index];
                    Plane pMain = new Plane(OrigEdgeP1, parent.DepthDirection);
                    Plane pOrtho = new Plane(parent.OrigEdgeP1, parent.DepthDirection);
                    Segment3D sInter = null;
                    var testInter = MathUtils.Intersection(pMain, pOrtho, out sInter);
                    oriented = testInter.Equals(planeIntersectionType.Same) ? -1 * parent.DepthDirection : parent.DepthDirection.Clone() as Vector3D;
                }
            }

            if (oriented == null)
                oriented = DepthDirection.Clone() as Vector3D;

            return oriented;
        }

        public ProcSurfaceObject GetParent()
        {
            // Null when there is no parent name or the name is not found in ProcSurfaceObjectList.
            ProcSurfaceObject parent = null;
            if (this.ParentBlockName != null)
            {
                int index = ProcSurfaceObjectList.getProcSurfObjIndex(this.ParentBlockName);
                if (index > -1)
                {
                    parent = ProcSurfaceObjectList.ProcSurfObj[index];
                }
            }

            return parent;
        }

        public bool IsInteriorParentOriented()
        {
            // Defaults to true, which is also the result when there is no parent, the parent is
            // not listed, or the parent is a folding object.
            bool bIsInterior = true;
            if (this.ParentBlockName != null)
            {
                int index = ProcSurfaceObjectList.getProcSurfObjIndex(this.ParentBlockName);
                if (index > -1)
                {
                    ProcSurfaceObject parent = ProcSurfaceObjectList.ProcSurfObj[index];
                    if (parent.FoldingObject)
                    {
                        bIsInterior = true;
                    }
                    else
                    {
                        // pParent is the parent's reference face and pChild the face one parent
                        // depthDirection away. projChild is the foot on pParent and projParent the
                        // foot on pChild. The result is true when _origEdgeP1 is strictly closer
                        // to the reference face. Example: with a thickness of 2, a point 0.1 from
                        // it gives 0.1 < 1.9, true; a tie gives false.
                        Plane pParent = new Plane(parent.OrigEdgeP1, parent.DepthDirection);
                        Plane pChild = new Plane(parent.OrigEdgeP1 + parent.DepthDirection, parent.DepthDirection);

                        var projChild = pParent.PointAt(pParent.Project(_origEdgeP1));
                        var projParent = pChild.PointAt(pChild.Project(_origEdgeP1));

                        double dDistChild = _origEdgeP1.DistanceTo(projChild);
                        double dDistParent = _origEdgeP1.DistanceTo(projParent);

                        bIsInterior = dDistChild < dDistParent ? true : false;
                    }
                }
            }

            return bIsInterior;
        }

        public void ResetOrigPoints()
        {
            // Puts the parent's selected edge ends back in place of the current edge ends in the
            // original outline.
            extContourOrig.Replace(_origEdgeP1, parentEdgeSelectedP1);
            extContourOrig.Replace(_origEdgeP2, parentEdgeSelectedP2);
            // Only an outline that has the far corners (an edge's ends + direction) gets them back:
            // Replace moves the nearest corner of any other outline (a plate drawn or read) in their stead.
            if (extContourOrig.Contains(_origEdgeP1 + direction))
                extContourOrig.Replace(_origEdgeP1 + direction, parentEdgeSelectedP1 + direction);
            if (extContourOrig.Contains(_origEdgeP2 + direction))
                extContourOrig.Replace(_origEdgeP2 + direction, parentEdgeSelectedP2 + direction);
            // The adapted outline becomes a fresh copy of the restored original, so any adaptation
            // made since is dropped.
            extContourAdapt = new CustomContour(extContourOrig);
            OrigEdgeP1 = parentEdgeSelectedP1;
            OrigEdgeP2 = parentEdgeSelectedP2;
        }

        public int AdaptParentObject(bool bDisableVectorFolding, bool bVerifyParentChange = false, bool bZeroVectorFolding = false)
        {
            // Only a folding object changes anything, and 0 is returned in every case.
            if (bFoldingObject)
            {
                // Working copies of the edge ends, passed by ref to AddNotchAndFold, which can
                // move them.
                Point3D p1FoldingObject = _origEdgeP1.Clone() as Point3D;
                Point3D p2FoldingObject = _origEdgeP2.Clone() as Point3D;
                double dTol = UserMode._dTolerance;

                Vector3D vNotch, vFold;
                ComputeVectorFromFoldingMeasureType(out vNotch, out vFold);

                //parent du dossier
                extContourAdapt = new CustomContour(extContourOrig);

                //copy du parent pour un futur rollback
                int iBlockParent = ProcSurfaceObjectList.getProcSurfObjIndex(this.ParentBlockName);
                // Snapshot of the parent taken before the cut; it is put back into the list if the
                // fold collides.
                ProcSurfaceObject copyParent = new ProcSurfaceObject(ProcSurfaceObjectList.ProcSurfObj[iBlockParent]);

                //parent du pliage
                ProcSurfaceObject copyParentFolding = new ProcSurfaceObject(this);

                // Cuts the notch and fold into the parent found by name. When vFold is zero, the
                // notch depth and width are passed as 0.
                ProcSurfaceObjectList.AddNotchAndFold(this.ParentBlockName, ref p1FoldingObject, ref p2FoldingObject, vNotch, vFold
                     , vFold.IsZero ? 0 : _dNotchDepth, vFold.IsZero ? 0 : _dNotchWidth, iNotchFoldingType, bDisableVectorFolding, bZeroVectorFolding);

                // The fold is tried on a copy of this object, carrying the ends the cut produced,
                // and its contours are built on that copy.
                copyParentFolding.OrigEdgeP1 = p1FoldingObject;
                copyParentFolding.OrigEdgeP2 = p2FoldingObject;
                copyParentFolding.CreateContours();

                Point3D p0Collision, p2Collision;

                int iBlockCurrent = ProcSurfaceObjectList.getProcSurfObjIndex(this.ObjectName);

                // On a single-point hit with another fold, the cut is redone with trimmed ends.
                // For oblique type 2 the collision points are used as they are; for other types
                // they are moved back by vNotch. vNotch is negated first when bZeroVectorFolding
                // is set, and a null collision point keeps the end from the first cut.
                if (copyParentFolding.CheckCollision(out p0Collision, out p2Collision))
                {
                    if (bZeroVectorFolding)
                    {
                        vNotch.Negate();
                    }

                    if (iNotchFoldingType == 2)// Oblique
                    {
                        copyParentFolding.OrigEdgeP1 = p0Collision != null ? p0Collision : p1FoldingObject;
                        copyParentFolding.OrigEdgeP2 = p2Collision != null ? p2Collision : p2FoldingObject;
                    }
                    else
                    {
                        copyParentFolding.OrigEdgeP1 = p0Collision != null ? p0Collision - vNotch : p1FoldingObject - vNotch;
                        copyParentFolding.OrigEdgeP2 = p2Collision != null ? p2Collision - vNotch : p2FoldingObject - vNotch;
                    }

                    //rollback
                    ProcSurfaceObjectList.ProcSurfObj[iBlockParent].Dispose();
                    // The disposed parent entry is replaced by the snapshot, so the second cut
                    // starts from the parent as it was before. That second cut passes false for
                    // the zero-vector flag.
                    ProcSurfaceObjectList.ProcSurfObj[iBlockParent] = copyParent;

                    //création du pliage
                    ProcSurfaceObjectList.AddNotchAndFold(this.ParentBlockName, ref copyParentFolding._origEdgeP1, ref copyParentFolding._origEdgeP2, vNotch, vFold
                        , vFold.IsZero ? 0 : _dNotchDepth, vFold.IsZero ? 0 : _dNotchWidth, this.NotchFoldingType, bDisableVectorFolding, false);

                    //mise à jour du pliage final sous les acds
                    ProcSurfaceObjectList.ProcSurfObj[iBlockCurrent].Dispose();
                    // This object's list slot now holds the fold copy, whose ends, possibly moved
                    // again by the second cut, become the fold ends.
                    ProcSurfaceObjectList.ProcSurfObj[iBlockCurrent] = copyParentFolding;

                    p1FoldingObject = copyParentFolding._origEdgeP1;
                    p2FoldingObject = copyParentFolding._origEdgeP2;
                }

                // The measure record is looked up only when bVerifyParentChange is set. Without
                // one, the fold ends stay as computed.
                MeasureChange measureChanged = null;
                if (bVerifyParentChange)
                {
                    measureChanged = MeasureChangeList.GetMeasureByExtrudeObjName(this.ParentBlockName);
                }

                if (measureChanged != null)
                {
                    Point3D pEpure;
                    Segment3D sFolding = new Segment3D(p1FoldingObject, p2FoldingObject);
                    Point3D pEpureOut;
                    Vector3D vEpureOut;
                    // The parent's depth direction is negated when this edge lies in the parent's
                    // reference plane.
                    Vector3D vParentDepthDir = copyParent.DepthDirection.Clone() as Vector3D;
                    Plane pParent = new Plane(copyParent.OrigEdgeP1, vParentDepthDir);
                    Plane pCurrent = new Plane(OrigEdgeP1, vParentDepthDir);
                    Segment3D sInter = null;
                    var inter = MathUtils.Intersection(pParent, pCurrent, out sInter);
                    if (inter.Equals(planeIntersectionType.Same))
                    {
                        vParentDepthDir.Negate();
                    }

                    // The listed measure types select the exterior computation when the planes are
                    // parallel; otherwise ComputeEpureINT and ComputeEpureEXT swap. Angle is
                    // converted from degrees to radians.
                    bool bExteriorMeasure = measureChanged._iMeasureType == 8 || measureChanged._iMeasureType == 9 || measureChanged._iMeasureType == 14
                        || measureChanged._iMeasureType == 17 || measureChanged._iMeasureType == 19;

                    if (inter.Equals(planeIntersectionType.Parallel))
                    {
                        pEpure = bExteriorMeasure ? MathUtils.ComputeEpureEXT(sFolding, Angle * Math.PI / 180, Radius, vParentDepthDir, out pEpureOut, out vEpureOut)
                            : MathUtils.ComputeEpureINT(sFolding, Angle * Math.PI / 180, Radius, vParentDepthDir, out pEpureOut, out vEpureOut);
                    }
                    else
                    {
                        pEpure = bExteriorMeasure ? MathUtils.ComputeEpureINT(sFolding, Angle * Math.PI / 180, Radius, vParentDepthDir, out pEpureOut, out vEpureOut)
                            : MathUtils.ComputeEpureEXT(sFolding, Angle * Math.PI / 180, Radius, vParentDepthDir, out pEpureOut, out vEpureOut);
                    }

                    // Both fold ends move by the offset from the computed point to the measure's
                    // _pExtrudedEndEpure, so the fold shifts as a whole and keeps its length.
                    Vector3D vTranslation = new Vector3D(pEpure, measureChanged._pExtrudedEndEpure);
                    p1FoldingObject += vTranslation;
                    p2FoldingObject += vTranslation;

                    // The new parent direction runs from the snapshot parent's edge midpoint to
                    // the fold's midpoint. It starts one depthDirection off when the planes are
                    // not parallel.
                    Vector3D vParentDirection = inter.Equals(planeIntersectionType.Parallel)
                        ? new Vector3D(new Segment3D(copyParent.OrigEdgeP1, copyParent.OrigEdgeP2).MidPoint, new Segment3D(p1FoldingObject, p2FoldingObject).MidPoint)
                        : new Vector3D(new Segment3D(copyParent.OrigEdgeP1, copyParent.OrigEdgeP2).MidPoint + copyParent.DepthDirection, new Segment3D(p1FoldingObject, p2FoldingObject).MidPoint);

                    Vector3D vCurrentDirNorm = ProcSurfaceObjectList.ProcSurfObj[iBlockParent].Direction.Clone() as Vector3D;
                    Vector3D vNewDirNorm = vParentDirection.Clone() as Vector3D;
                    vCurrentDirNorm.Normalize();
                    vNewDirNorm.Normalize();

                    // The parent is updated only when the new direction keeps the orientation of
                    // its current one within dTol. Its contours are built with the full vector,
                    // then the stored Direction is shortened by vNotch.
                    if (CustomLib3D.DistanceTo(vCurrentDirNorm, vNewDirNorm) < dTol)
                    {
                        ProcSurfaceObjectList.ProcSurfObj[iBlockParent].Direction = vParentDirection;
                        ProcSurfaceObjectList.ProcSurfObj[iBlockParent].CreateContours();
                        ProcSurfaceObjectList.ProcSurfObj[iBlockParent].Direction = vParentDirection - vNotch;
                    }
                }


                // The parent is queued for drawing in every folding case, and this object's ends
                // take the final fold ends.
                ProcSurfaceObjectList.AddToDrawingList(this.ParentBlockName);
                OrigEdgeP1 = p1FoldingObject;
                OrigEdgeP2 = p2FoldingObject;
            }

            return 0;
        }

        /// <summary>
        /// Aligns the given segment on the nearest segment of the original contour
        /// or, failing that, on a colinear segment of the adapted contour
        /// </summary>
        /// <param name="newSegment"></param>
        /// <param name="delta"></param>
        /// <param name="vChildrenDepthDirection"></param>
        /// <returns></returns>
        public bool ReplaceNearestSegment(ref Segment3D newSegment, double delta, Vector3D vChildrenDepthDirection)
        {
            double dTol = UserMode._dTolerance;
            // Both ends are projected on the reference plane through _origEdgeP1. bAddMirrored
            // records whether P0 started off that plane by more than dTol; in that case a match
            // below is shifted back by depthDirection.
            Plane p1 = new Plane(_origEdgeP1, this.depthDirection);
            Point3D p01 = p1.PointAt(p1.Project(newSegment.P0));
            Point3D p11 = p1.PointAt(p1.Project(newSegment.P1));
            bool bAddMirrored = p01.DistanceTo(newSegment.P0) > dTol;
            newSegment = new Segment3D(p01, p11);
            int iNearestIndex = -1;
            double dNearestDist = 1e6;
            double dist;
            Segment3D sInt;
            // Candidates are IEdgeType 0 edges of the original outline whose length matches the
            // segment within dTol, and the nearest midpoint wins. Midpoints 1e6 or more away are
            // never taken. Example: with dTol 0.001, an edge of 50 matches a segment of 50.0004.
            for (int i = 0; i < this.extContourOrig.Edges.Count; i++)
            {
                if (this.extContourOrig.Edges[i].IEdgeType == 0)
                {
                    sInt = new Segment3D(this.extContourOrig.Edges[i].P0, this.extContourOrig.Edges[i].P1);
                    if (Math.Abs(sInt.Length - newSegment.Length) < dTol)
                    {
                        dist = sInt.MidPoint.DistanceTo(newSegment.MidPoint);
                        if (dist < dNearestDist)
                        {
                            dNearestDist = dist;
                            iNearestIndex = i;
                        }
                    }
                }
            }
            if (iNearestIndex > -1)
            {
                // Only the orientation comes from the matched edge. The segment keeps its own
                // projected ends and is reversed when the edge's P0 is nearer its P1.
                newSegment = (this.extContourOrig.Edges[iNearestIndex].P0.DistanceTo(newSegment.P0) < this.extContourOrig.Edges[iNearestIndex].P0.DistanceTo(newSegment.P1) ?
                    newSegment :
                    new Segment3D(newSegment.P1, newSegment.P0));

                newSegment = bAddMirrored ? new Segment3D(newSegment.P0 + this.depthDirection, newSegment.P1 + this.depthDirection) : newSegment;

                return true;
            }

            // Fallback on the adapted outline: among collinear IEdgeType 0 edges, the one nearest
            // P0 is used. Both ends are replaced by MathUtils.GetNearestPoint of their projections
            // on it, and this path stays on the reference plane.
            Segment3D sInter = null;
            double dInterDist = 1e6;
            for (int i = 0; i < this.extContourAdapt.Edges.Count; i++)
            {
                if (this.extContourAdapt.Edges[i].IEdgeType == 0)
                {
                    sInt = new Segment3D(this.extContourAdapt.Edges[i].P0, this.extContourAdapt.Edges[i].P1);
                    if (MathUtils.AreColinear(newSegment, sInt))
                    {
                        double distP0 = newSegment.P0.ProjectTo(sInt).DistanceTo(newSegment.P0);
                        if (distP0 < dInterDist)
                        {
                            dInterDist = distP0;
                            sInter = sInt;
                        }
                    }
                }
            }

            if (sInter != null)
            {
                Point3D p2NewP0 = newSegment.P0.ProjectTo(sInter);
                Point3D p2NewP1 = newSegment.P1.ProjectTo(sInter);

                p01 = MathUtils.GetNearestPoint(p2NewP0, sInter);
                p11 = MathUtils.GetNearestPoint(p2NewP1, sInter);
                newSegment = new Segment3D(p01, p11);
            }

            // False both for the fallback and when no edge was found; in the latter case
            // newSegment holds the projected segment.
            return false;
        }

        public bool CheckCollision(out Point3D pNewOrigEdgeP1, out Point3D pNewOrigEdgeP2)
        {
            pNewOrigEdgeP1 = null;
            pNewOrigEdgeP2 = null;
            bool bRes = false;

            // Only folding objects are checked; otherwise bRes stays false and both outputs null.
            if (FoldingObject)
            {
                Point3D orbP1, orbP2;
                // Returns false at once when the end surface or either of its end points is
                // missing.
                var rot = getEndSurfaceFolding(out orbP1, out orbP2);
                if (rot == null || orbP1 == null || orbP2 == null)
                    return false;

                // The end segment is taken on the far face, one depthDirection away, for this
                // object and for every other fold alike.
                Segment3D sEndFoldOrbMir = new Segment3D(orbP1 + this.depthDirection, orbP2 + this.depthDirection);
                Vector3D vDir = Direction.Clone() as Vector3D;
                vDir.Normalize();

                // Compares against each other folding object whose normalized Direction matches
                // this one within tolerance. The name test excludes any entry with this object's
                // name.
                foreach (ProcSurfaceObject procSurObj in ProcSurfaceObjectList.ProcSurfObj)
                {
                    Vector3D vDirComp = procSurObj.Direction.Clone() as Vector3D;
                    vDirComp.Normalize();
                    if (!procSurObj.ObjectName.Equals(this.ObjectName) && procSurObj.FoldingObject
                        && CustomLib3D.DistanceTo(vDir, vDirComp) < UserMode._dTolerance)
                    {
                        Point3D orbInt1, orbInt2;
                        procSurObj.getEndSurfaceFolding(out orbInt1, out orbInt2);
                        if (orbInt1 == null || orbInt2 == null)
                            continue;

                        Segment3D sEndFoldIntMir = new Segment3D(orbInt1 + procSurObj.depthDirection, orbInt2 + procSurObj.depthDirection);

                        Point3D interPointmin;
                        Point3D interPointmax;
                        if (Segment3D.Intersection(sEndFoldOrbMir, sEndFoldIntMir, false, out interPointmin, out interPointmax))
                        {
                            // Counts as a collision only when the two end segments meet in a
                            // single point, with both reported points closer than the tolerance.
                            // An overlap, where the points differ, is ignored.
                            if (interPointmin != null && interPointmax != null && interPointmin.DistanceTo(interPointmax) < UserMode._dTolerance)
                            {
                                // The meeting point is projected on this edge and replaces the
                                // nearer end in the out values. Only one out value is set per hit,
                                // and a later hit may overwrite it. The other fold's ends are
                                // edited in place the same way.
                                Segment3D segOrb = new Segment3D(_origEdgeP1, _origEdgeP2);
                                var pInter = interPointmin.ProjectTo(segOrb);
                                double dist1 = pInter.DistanceTo(_origEdgeP1);
                                double dist2 = pInter.DistanceTo(_origEdgeP2);
                                if (dist1 < dist2)
                                {
                                    pNewOrigEdgeP1 = pInter.Clone() as Point3D;
                                }
                                else
                                {
                                    pNewOrigEdgeP2 = pInter.Clone() as Point3D;
                                }

                                Segment3D segOrbInt = new Segment3D(procSurObj.OrigEdgeP1, procSurObj.OrigEdgeP2);
                                pInter = interPointmin.ProjectTo(segOrbInt);
                                dist1 = pInter.DistanceTo(procSurObj.OrigEdgeP1);
                                dist2 = pInter.DistanceTo(procSurObj.OrigEdgeP2);
                                if (dist1 < dist2)
                                {
                                    procSurObj.OrigEdgeP1 = pInter.Clone() as Point3D;
                                }
                                else
                                {
                                    procSurObj.OrigEdgeP2 = pInter.Clone() as Point3D;
                                }

                                // Each object records the other as a StandardCorner neighbour only
                                // once; the Where checks keep duplicates out.
                                if (SNeighbourList.Where(x => x.NeighboorName == procSurObj.ObjectName).Count() == 0)
                                {
                                    SNeighbourList.Add(new NeighboorDetection(procSurObj.ObjectName, DetectionType.StandardCorner));
                                }
                                if (procSurObj.SNeighbourList.Where(x => x.NeighboorName == this.ObjectName).Count() == 0)
                                {
                                    procSurObj.SNeighbourList.Add(new NeighboorDetection(this.ObjectName, DetectionType.StandardCorner));
                                }

                                bRes = true;
                            }
                        }
                    }
                }
            }

            // True when at least one other fold was hit.
            return bRes;
        }
    }
}
