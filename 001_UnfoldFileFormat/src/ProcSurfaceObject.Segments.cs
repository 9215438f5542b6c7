/*
 * Edits a surface object's outer contour (extContourAdapt) and its parent's contour around a fold
 * edge. The fold edge is given by _origEdgeP1/_origEdgeP2, and depth by depthDirection. Several
 * methods first build two planes with the same depth normal. When MathUtils.Intersection reports
 * them as parallel, they move their local copies of the edge points back by one depth vector
 * before matching contour points. Parent data comes from the static ProcSurfaceObjectList
 * registry. ComputeDirectionStartFoldingVector stores the fold rotation in trans, which
 * AdaptObjectFromParent later reads from a folding parent. DeleteFoldInParent combines the folding
 * vectors with contour edits to trim the parent and drop matching notch points.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnfoldFileFormat
{
    public partial class ProcSurfaceObject
    {
        /// <summary>
        /// Places this object's fold edge from its parent's geometry. For a folding parent it
        /// copies the parent's edge points moved by the parent's stored rotation, and returns
        /// false. For a non-folding parent and a folding child it snaps the edge onto the first
        /// parent contour edge that overlaps it, and returns true. In any other case it changes
        /// nothing and returns false.
        /// </summary>
        public bool AdaptObjectFromParent(ProcSurfaceObject parentObj)
        {

            Boolean bRetVal = false;
            Vector3D vd = parentObj.depthDirection;
            // Both planes use the parent's depth as normal, so they can only be parallel or
            // coincident. Parallel means this edge lies one depth layer away from the parent's
            // reference edge.
            Plane pl = new Plane(parentObj._origEdgeP1, vd);
            Plane np = new Plane(_origEdgeP1, vd);
            Segment3D s = null;
            planeIntersectionType planeIntersType = MathUtils.Intersection(pl, np, out s);
            Point3D p1 = _origEdgeP1.Clone() as Point3D;
            Point3D p2 = _origEdgeP2.Clone() as Point3D;
            // The shift works on the local copies only. The snapping branch below adds vd back, so
            // the stored edge stays on its own layer.
            if (planeIntersType.Equals(planeIntersectionType.AreParallel))
            {
                p1 = p1 - vd;
                p2 = p2 - vd;
            }

            if (parentObj != null)
            {
                if (parentObj.FoldingObject)
                {
                    // trans is the rotation set by the parent's last
                    // ComputeDirectionStartFoldingVector call. If that method has not run yet, the
                    // copied points are moved by whatever trans holds.
                    Transformation tr = parentObj.trans;
                    Point3D p;
                    p = parentObj.OrigEdgeP1.Clone() as Point3D;
                    p.TransformBy(tr);
                    OrigEdgeP1 = p;
                    p = parentObj.OrigEdgeP2.Clone() as Point3D;
                    p.TransformBy(tr);
                    OrigEdgeP2 = p;
                }
                else
                {
                    if (FoldingObject)
                    {
                        Segment3D origSegm = new Segment3D(p1, p2);
                        // A match needs no exact equality. Either the parent edge contains this
                        // edge, or this edge contains the parent edge.
                        foreach (var edge in parentObj.extContourAdapt.Edges)
                        {
                            Boolean bA = CustomLib2D.AreIncluded(new Segment3D(edge.P0, edge.P1), p1, p2);
                            Boolean bB = CustomLib2D.AreIncluded(origSegm, edge.P0, edge.P1);
                            if (bA || bB)
                            {
                                // The endpoints are taken in the order that pairs p1 with its
                                // nearer endpoint. Example: p1 at (1,0,0) and a parent edge from
                                // (10,0,0) to (0,0,0) gives p1=(0,0,0), p2=(10,0,0).
                                if (p1.DistanceTo(edge.P0) < p1.DistanceTo(edge.P1))
                                {
                                    p1 = edge.P0.Clone() as Point3D;
                                    p2 = edge.P1.Clone() as Point3D;
                                }
                                else
                                {
                                    p1 = edge.P1.Clone() as Point3D;
                                    p2 = edge.P0.Clone() as Point3D;
                                }

                                // Undoes the earlier layer shift, so the snapped edge is stored in
                                // this object's own depth layer.
                                if (planeIntersType.Equals(planeIntersectionType.AreParallel))
                                {
                                    p1 += vd;
                                    p2 += vd;
                                }
                                OrigEdgeP1 = p1;
                                OrigEdgeP2 = p2;
                                bRetVal = true;
                                // Only the first matching parent edge is used, even if later edges
                                // also overlap.
                                break;
                            }
                        }
                    }
                }
            }
            return bRetVal;
        }


        public void SaveExtContourOrig()
        {
            // Writes into static slots shared by all objects, so each call replaces whatever an
            // earlier call stored.
            ProcSurfaceObjectList.ExtContourOrigTemp = new CustomContour(extContourOrig);
            ProcSurfaceObjectList.ExtContourAdaptTemp = new CustomContour(extContourAdapt);
        }
        /// <summary>
        /// Produces two vectors along the fold direction. The first is the start offset, whose
        /// length comes from MathUtils.GetOffset. The second is the notch setback, whose length
        /// comes from the bend geometry. The method also rewrites iNotchFoldingType and
        /// iCota_startFace before computing, so those changes persist on the object.
        /// </summary>
        public void ComputeVectorFromFoldingMeasureType(out Vector3D vStartFolding, out Vector3D vNotchFolding)
        {
            // An External start face with notch type 0 is turned into an InternalFace notch. The
            // next rule needs an Internal face, so it cannot undo this change in the same call.
            if (iCota_startFace == (int)ModifyFoldingSettings.FoldFace.External && iNotchFoldingType == 0)
            {
                iNotchFoldingType = (int)ModifyFoldingSettings.MeasureType.InternalFace;
            }
            if (iCota_startFace == (int)ModifyFoldingSettings.FoldFace.Internal && iNotchFoldingType == (int)ModifyFoldingSettings.MeasureType.InternalFace)
            {
                iCota_startFace = (int)ModifyFoldingSettings.FoldFace.External;
            }

            double dLength;
            // Start face value 5 means no start offset: a zero vector is returned.
            // DeleteFoldInParent then skips the parent trim entirely.
            if (iCota_startFace == 5)
                vStartFolding = new Vector3D();
            else
            {
                // Each call to ComputeDirectionStartFoldingVector also overwrites trans. When this
                // branch runs and a notch type below also calls it, trans is written twice with
                // the same inputs.
                vStartFolding = ComputeDirectionStartFoldingVector();
                dLength = vStartFolding.Length;
                // GetOffset receives the raw direction length by ref and replaces it with the
                // offset for the current angle, radius, thickness and face.
                MathUtils.GetOffset(ref dLength, dAngle, dRadius, sheetThickness, iCota_startFace);

                vStartFolding.Length = dLength;
            }
            // Notch types other than 0 and InternalFace leave this as a zero vector.
            vNotchFolding = new Vector3D();

            if (iNotchFoldingType == 0)
            {
                vNotchFolding = ComputeDirectionStartFoldingVector();
                // dAngle is in degrees. Example: dAngle=90, dRadius=2, sheetThickness=1 gives
                // tan(45°)=1, so this branch yields length 3 and the InternalFace branch yields 2.
                double tanHalfAlfa = Math.Abs(Math.Tan(dAngle / 2 * Math.PI / 180));
                // Near 0° or 360° the tangent vanishes, and the length is forced to 0 to avoid
                // division by nearly zero.
                if (Math.Abs(tanHalfAlfa) > 1e-10)
                    dLength = (dRadius + sheetThickness) / tanHalfAlfa;
                else
                    dLength = 0;
                vNotchFolding.Length = dLength;
            }
            else if (iNotchFoldingType == (int)ModifyFoldingSettings.MeasureType.InternalFace)
            {
                vNotchFolding = ComputeDirectionStartFoldingVector();
                double tanHalfAlfa = Math.Abs(Math.Tan(dAngle / 2 * Math.PI / 180));
                if (Math.Abs(tanHalfAlfa) > 1e-10)
                    dLength = dRadius / tanHalfAlfa;
                else
                    dLength = 0;
                vNotchFolding.Length = dLength;
            }
        }
        /// <summary>
        /// Builds the fold direction by rotating a test point about the bend axis and projecting it
        /// onto the parent plane. It returns the vector from that projection back to the fold
        /// edge's first point. It returns a zero vector when the object has no parent name.
        /// </summary>
        public Vector3D ComputeDirectionStartFoldingVector()
        {
            double dTolerance = UnfoldSettings.UserMode._dTolerance;
            if (sParentBlockName == null)
                return new Vector3D();
            // Registry lookups by parent name. The depth vector is cloned because it is negated
            // below, which must not change the parent's stored direction.
            Vector3D vParentDepth = ProcSurfaceObjectList.getProcSurfObjDepthDirection(sParentBlockName).Clone() as Vector3D;
            Point3D pMinParent = ProcSurfaceObjectList.getProcSurfObjP1(sParentBlockName);
            Point3D p1 = _origEdgeP1.Clone() as Point3D;
            Point3D p2 = _origEdgeP2.Clone() as Point3D;
            Plane pl = new Plane(p1, vParentDepth);
            Plane pl_parent = new Plane(pMinParent, vParentDepth);
            // For an interior-oriented parent, the depth is reversed. Otherwise the edge is moved
            // back one depth layer. The two cases place the edge and bend axis on opposite sides.
            if (IsInteriorParentOriented())
            {
                vParentDepth.Negate();

            }
            else
            {
                p1 = p1 - vParentDepth;
                p2 = p2 - vParentDepth;
            }
            // The bend axis is the fold edge moved by dRadius along the (possibly reversed) depth,
            // which makes it the bend's centre line.
            Vector3D vRadius = vParentDepth.Clone() as Vector3D;
            vRadius.Length = dRadius;
            Segment3D sFolding = new Segment3D(p1 + vRadius, p2 + vRadius);
            Point3D pTest = p1.Clone() as Point3D;
            // For these face types the test point starts one more depth further out, so the
            // rotation sweeps from the other sheet face.
            if (iCota_startFace == (int)ModifyFoldingSettings.FoldFace.Internal || //interna
                iCota_startFace == (int)ModifyFoldingSettings.FoldFace.MeanLine || //mittellinie
                iCota_startFace == (int)ModifyFoldingSettings.FoldFace.InBend) //Taglio nella curva
                pTest = pTest - vParentDepth;
            // 3π/2 rad is a 270° turn about the axis from sFolding.P0 to sFolding.P1. The rotation
            // is stored in trans, because folding children read it in AdaptObjectFromParent.
            double fRotAngle = 3 * Math.PI * 0.5;
            trans = new Rotation(fRotAngle, sFolding.P0, sFolding.P1);
            pTest.TransformBy(trans);
            // Projecting the rotated point onto the parent plane and mapping it back gives its 3D
            // foot on that plane. The return value is measured from there to p1.
            Point2D p2dRes = pl_parent.Project(pTest);
            Point3D pRes = pl_parent.PointAt(p2dRes);

            Vector3D vNotchFolding = new Vector3D(pRes, p1);

            return vNotchFolding;
        }

        /// <summary>
        /// Removes from the parent block the hidden planar surface whose boundary has one curve
        /// joining both fold edge points. This removes the fold face between this object and its
        /// parent. Nothing happens when there is no parent name or no such block.
        /// </summary>
        public void openParentObject()
        {
            double dTolerance = UnfoldSettings.UserMode._dTolerance;
            Plane currPlFold = null;
            // The viewport selection is cleared before any removal, even when nothing ends up
            // being removed.
            ProcSurfaceObjectList.SingleViewportLayout.Entities.ClearSelection();
            if (sParentBlockName != null)
            {
                if (ProcSurfaceObjectList.SingleViewportLayout.Blocks.Contains(sParentBlockName))
                {
                    foreach (Entity entity in ProcSurfaceObjectList.SingleViewportLayout.Blocks[sParentBlockName].Entities)
                    {
                        Surface pl;
                        if (entity is Surface)
                        {
                            pl = entity as Surface;
                            // Only non-selectable surfaces are candidates. IsPlanar also reports
                            // the plane, stored in currPlFold, though only the true/false result
                            // decides here.
                            if (pl != null && !pl.Selectable && pl.IsPlanar(dTolerance, out currPlFold))
                            {
                                // The cross product below reads the first two extracted curves, so
                                // a candidate surface must have at least two edges.
                                ICurve[] iCurves = pl.ExtractEdges();
                                Vector3D v = Vector3D.Cross(
                                    new Vector3D(iCurves[0].EndPoint, iCurves[0].StartPoint),
                                    new Vector3D(iCurves[1].StartPoint, iCurves[1].EndPoint));
                                v.Normalize();
                                foreach (var curve in iCurves)
                                {
                                    // The counter restarts for each curve, so both fold points
                                    // must lie on the same curve, within tolerance, for it to
                                    // reach 2.
                                    int iCounter = 0;
                                    if (curve.StartPoint.DistanceTo(_origEdgeP1) < dTolerance ||
                                        curve.EndPoint.DistanceTo(_origEdgeP1) < dTolerance)
                                    {
                                        iCounter++;
                                    }
                                    if (curve.StartPoint.DistanceTo(_origEdgeP2) < dTolerance ||
                                        curve.EndPoint.DistanceTo(_origEdgeP2) < dTolerance)
                                    {
                                        iCounter++;
                                    }
                                    if (iCounter == 2)
                                    {
                                        // The surface is removed from the block definition and
                                        // from the viewport's entity list, so it neither draws nor
                                        // stays in the block.
                                        ProcSurfaceObjectList.SingleViewportLayout.Blocks[sParentBlockName].Entities.Remove(entity);
                                        ProcSurfaceObjectList.SingleViewportLayout.Entities.Remove(entity);

                                        // Returning right after the removal means the foreach does
                                        // not continue over the collection it just changed. At
                                        // most one surface is removed.
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Inserts point1–point2 into extContourAdapt by splitting each non-type-1 edge that
        /// contains it. The edge becomes up to three edges that keep its direction. Returns true
        /// when at least one leftover piece longer than the tolerance was added.
        /// </summary>
        public Boolean AddSegment(Point3D point1, Point3D point2)
        {
            Point3D p1 = point1.Clone() as Point3D;
            Point3D p2 = point2.Clone() as Point3D;
            double dTolerance = UnfoldSettings.UserMode._dTolerance;
            CustomContour ct = new CustomContour();
            Boolean bRetVal = false;

            Segment3D s = null;
            // Same layer test as elsewhere, here with this object's own depth. Matching then runs
            // with the shifted copies, and the inserted points stay shifted.
            Plane pl = new Plane(_origEdgeP1, depthDirection);
            Plane np = new Plane(p1, depthDirection);
            planeIntersectionType planeIntersType = MathUtils.Intersection(pl, np, out s);
            if (planeIntersType.Equals(planeIntersectionType.AreParallel))
            {
                p1 = p1 - depthDirection;
                p2 = p2 - depthDirection;
            }

            // Edges with IEdgeType 1 and edges that do not contain the segment are copied
            // unchanged, so only containing edges are split.
            foreach (var edge in extContourAdapt.Edges)
            {
                if(edge.IEdgeType!=1)
                {
                    s = new Segment3D(edge.P0, edge.P1);
                    if (CustomLib2D.AreIncluded(s, p1, p2))
                    {

                        double dToP1E0 = p1.DistanceTo(edge.P0);
                        double dToP2E0 = p2.DistanceTo(edge.P0);
                        // Example: edge (0,0)-(10,0) with segment (3,0)-(6,0) gives (0,0)-(3,0),
                        // (3,0)-(6,0), (6,0)-(10,0). If the points are given in reverse, the else
                        // branch produces the same three edges.
                        if (dToP1E0 < dToP2E0)
                        {
                            if (edge.P0.DistanceTo(p1) > dTolerance)
                            {
                                CustomEdge e = new CustomEdge(0, edge.P0, p1, null);
                                ct.AddEdge(e);
                                bRetVal = true;
                            }
                            // The middle edge is always added, even when both leftovers are
                            // shorter than the tolerance. In that case the return value stays
                            // false.
                            CustomEdge e1 = new CustomEdge(0, p1, p2, null);
                            ct.AddEdge(e1);
                            if (edge.P1.DistanceTo(p2) > dTolerance)
                            {
                                CustomEdge e2 = new CustomEdge(0, p2, edge.P1, null);
                                ct.AddEdge(e2);
                                bRetVal = true;
                            }
                        }
                        else
                        {
                            if (edge.P0.DistanceTo(p2) > dTolerance)
                            {
                                CustomEdge e = new CustomEdge(0, edge.P0, p2, null);
                                ct.AddEdge(e);
                                bRetVal = true;
                            }
                            CustomEdge e1 = new CustomEdge(0, p2, p1, null);

                            ct.AddEdge(e1);
                            if (edge.P1.DistanceTo(p1) > dTolerance)
                            {
                                CustomEdge e2 = new CustomEdge(0, p1, edge.P1, null);
                                ct.AddEdge(e2);
                                bRetVal = true;
                            }
                        }
                    }
                    else
                    {
                        ct.AddEdge(edge);
                    }
                }
                else
                {
                    ct.AddEdge(edge);
                }
            }
            // The old contour is disposed and replaced by the rebuilt one, so earlier references
            // to extContourAdapt must not be used afterwards.
            extContourAdapt.Dispose();
            extContourAdapt = ct;
            return bRetVal;
        }
        /// <summary>
        /// Removes the vertices p1 and/or p2 from extContourAdapt and joins the neighbouring edges
        /// across the gap. This is the inverse of AddSegment. It does nothing and returns false for
        /// folding objects, or when no deletable vertex is found.
        /// </summary>
        public Boolean DeleteSegment(Point3D point1, Point3D point2)
        {
            Boolean bRetVal = false;
            if (bFoldingObject)
                return bRetVal;
            Point3D p1 = point1.Clone() as Point3D;
            Point3D p2 = point2.Clone() as Point3D;
            double dTolerance = UnfoldSettings.UserMode._dTolerance;
            CustomContour ct = new CustomContour();
            
            Segment3D s = null;
            Plane pl = new Plane(_origEdgeP1, depthDirection);
            Plane np = new Plane(p1, depthDirection);
            planeIntersectionType planeIntersType = MathUtils.Intersection(pl, np, out s);
            if (planeIntersType.Equals(planeIntersectionType.AreParallel))
            {
                p1 = p1 - depthDirection;
                p2 = p2 - depthDirection;
            }

            // The first pass only sets flags. Each consecutive pair (i, i+1) whose three points
            // include both p1 and p2, and whose chord from e0.P0 to e1.P1 contains the segment,
            // flags the pair's shared vertex e0.P1. Pairs do not wrap from the last edge to the
            // first.
            bool bFoundP1 = false;
            bool bFoundP2 = false;
            for (int i = 0; i < extContourAdapt.Edges.Count() - 1; i++)
            {
                bool e0isP1 = false;
                bool e0isP2 = false;
                CustomEdge e0 = extContourAdapt.Edges[i];
                CustomEdge e1 = extContourAdapt.Edges[i + 1];
                if (e0.P0.DistanceTo(p1) < dTolerance ||
                    e0.P1.DistanceTo(p1) < dTolerance ||
                    e1.P1.DistanceTo(p1) < dTolerance)
                {
                    e0isP1 = true;
                }
                if (e0.P0.DistanceTo(p2) < dTolerance ||
                    e0.P1.DistanceTo(p2) < dTolerance ||
                    e1.P1.DistanceTo(p2) < dTolerance)
                {
                    e0isP2 = true;
                }
                if (e0isP1)
                {
                    if (e0isP2)
                    {
                        // Example after AddSegment split A→D: pair (A→p1, p1→p2) flags p1, and
                        // pair (p1→p2, p2→D) flags p2.
                        if (CustomLib2D.AreIncluded(new Segment3D(e0.P0, e1.P1), p1, p2))
                        {
                            if (e0.P1.DistanceTo(p1) < dTolerance)
                                bFoundP1 = true;
                            else
                                bFoundP2 = true;
                        }
                    }
                }
            }
            if (bFoundP1 || bFoundP2)
            {
                Point3D pToAdd = null;

                // The second pass drops every edge that touches a flagged vertex. It remembers the
                // last surviving start point in pToAdd and bridges from it to the next surviving
                // endpoint. Example: A→p1, p1→p2, p2→D becomes A→D.
                foreach (var edge in extContourAdapt.Edges)
                {
                    Boolean bRemoveP0 = false;
                    Boolean bRemoveP1 = false;
                    s = new Segment3D(edge.P0, edge.P1);
                    if ((edge.P0.DistanceTo(p1) < dTolerance && bFoundP1 != false) ||
                        (edge.P0.DistanceTo(p2) < dTolerance && bFoundP2 != false))
                    {
                        bRemoveP0 = true;
                    }
                    if ((edge.P1.DistanceTo(p1) < dTolerance && bFoundP1 != false) ||
                        (edge.P1.DistanceTo(p2) < dTolerance && bFoundP2 != false))
                    {
                        bRemoveP1 = true;
                    }

                    // A bridge is closed as soon as an edge with a surviving endpoint follows. The
                    // check comes before the edge is classified, so the bridge is emitted ahead of
                    // that edge.
                    if (pToAdd != null && !bRemoveP0)
                    {
                        CustomEdge e0 = new CustomEdge(0, pToAdd, edge.P0, null);
                        ct.AddEdge(e0);
                        pToAdd = null;
                    }
                    else if (pToAdd != null && !bRemoveP1)
                    {
                        CustomEdge e1 = new CustomEdge(0, pToAdd, edge.P1, null);
                        ct.AddEdge(e1);
                        pToAdd = null;
                    }

                    if (!bRemoveP0 && !bRemoveP1)
                    {
                        ct.AddEdge(edge);
                        pToAdd = null;
                    }
                    else if (!bRemoveP0)
                        pToAdd = edge.P0;
                }
                // The old contour is disposed and replaced, so earlier references to
                // extContourAdapt must not be used afterwards.
                extContourAdapt.Dispose();
                extContourAdapt = ct;
                bRetVal = true;
            }
            return bRetVal;
        }
        /// <summary>
        /// For a folding object, this cuts its fold edge out of the parent contour. Both fold
        /// points are replaced by the points where the neighbouring parent edges meet a plane set
        /// back by the start offset. Afterwards, notch outlines next to the new edge are removed.
        /// Returns true only when the parent contour was trimmed.
        /// </summary>
        public Boolean DeleteFoldInParent()
        {
            Boolean bRetVal = false;
            if (!bFoldingObject)
                return bRetVal;
            // The parent is looked up by name in the registry, and the fold edge is matched in the
            // parent's depth layer.
            int iIdx = ProcSurfaceObjectList.getProcSurfObjIndex(ParentBlockName);
            ProcSurfaceObject parentObj = ProcSurfaceObjectList.ProcSurfObj[iIdx];
            Point3D p1 = _origEdgeP1.Clone() as Point3D;
            Point3D p2 = _origEdgeP2.Clone() as Point3D;
            double dTolerance = UnfoldSettings.UserMode._dTolerance;
            CustomContour ct = new CustomContour();
            Segment3D s = null;

            Plane pl = new Plane(parentObj._origEdgeP1, parentObj.depthDirection);
            Plane np = new Plane(p1, parentObj.depthDirection);
            planeIntersectionType planeIntersType = MathUtils.Intersection(pl, np, out s);
            if (planeIntersType.Equals(planeIntersectionType.AreParallel))
            {
                p1 = p1 - parentObj.depthDirection;
                p2 = p2 - parentObj.depthDirection;
            }
            Boolean bFound = false;
            int i = 0;
            // Finds the parent edge joining p1 and p2 in either direction. If none is found, i
            // ends at Count and is not used, because bFound stays false.
            for (; i < parentObj.ExtContourAdapt.Edges.Count(); i++)
            {
                if (((parentObj.ExtContourAdapt.Edges[i].P0.DistanceTo(p1) < dTolerance) &&
                    (parentObj.ExtContourAdapt.Edges[i].P1.DistanceTo(p2) < dTolerance)) ||
                    ((parentObj.ExtContourAdapt.Edges[i].P0.DistanceTo(p2) < dTolerance) &&
                    (parentObj.ExtContourAdapt.Edges[i].P1.DistanceTo(p1) < dTolerance)))
                {
                    bFound = true;
                    break;
                }
            }


            Point3D p1Cut = null;
            Point3D p2Cut = null;

            Vector3D vStartFolding;
            Vector3D vNotchFolding;
            // This call also rewrites the face and notch type fields and trans on this object.
            ComputeVectorFromFoldingMeasureType(out vStartFolding, out vNotchFolding);

            if (bFound && vStartFolding != null && !vStartFolding.IsZero)
            {
                // The cutting plane passes through p1 moved back by the start offset, with the
                // offset direction as its normal. Example: an offset of length 3 sets the new edge
                // 3 units back from the fold.
                Point3D pBefore = p1 - vStartFolding;
                Plane pFoldlanePropag = new Plane(pBefore, vStartFolding);
                Segment3D sBef;
                Segment3D sAf;
                // sBef is always the neighbour that meets p1 and sAf the one that meets p2,
                // whichever way the matched edge runs. Indices wrap from first to last and back.
                if (parentObj.ExtContourAdapt.Edges[i].P0.DistanceTo(p1) < dTolerance)
                {
                    if (i > 0)
                    {
                        sBef = new Segment3D(parentObj.ExtContourAdapt.Edges[i - 1].P0, parentObj.ExtContourAdapt.Edges[i - 1].P1);
                    }
                    else
                    {
                        sBef = new Segment3D(parentObj.ExtContourAdapt.Edges.Last().P0, parentObj.ExtContourAdapt.Edges.Last().P1);
                    }
                    if (i < (parentObj.ExtContourAdapt.Edges.Count() - 1))
                    {
                        sAf = new Segment3D(parentObj.ExtContourAdapt.Edges[i + 1].P0, parentObj.ExtContourAdapt.Edges[i + 1].P1);
                    }
                    else
                    {
                        sAf = new Segment3D(parentObj.ExtContourAdapt.Edges.First().P0, parentObj.ExtContourAdapt.Edges.First().P1);

                    }
                }
                else
                {
                    if (i > 0)
                    {
                        sAf = new Segment3D(parentObj.ExtContourAdapt.Edges[i - 1].P0, parentObj.ExtContourAdapt.Edges[i - 1].P1);
                    }
                    else
                    {
                        sAf = new Segment3D(parentObj.ExtContourAdapt.Edges.Last().P0, parentObj.ExtContourAdapt.Edges.Last().P1);
                    }
                    if (i < (parentObj.ExtContourAdapt.Edges.Count() - 1))
                    {
                        sBef = new Segment3D(parentObj.ExtContourAdapt.Edges[i + 1].P0, parentObj.ExtContourAdapt.Edges[i + 1].P1);
                    }
                    else
                    {
                        sBef = new Segment3D(parentObj.ExtContourAdapt.Edges.First().P0, parentObj.ExtContourAdapt.Edges.First().P1);
                    }
                }
                Vector3D vB = new Vector3D(sBef.P0, sBef.P1);
                // Each neighbour is extended by 10000 times its length at both ends, so its
                // intersection with the plane is found even when it lies beyond the neighbour's
                // endpoints.
                vB.Length *= 10000;
                Segment3D sB = new Segment3D(sBef.P0 - vB, sBef.P1 + vB);
                Vector3D vA = new Vector3D(sAf.P0, sAf.P1);
                vA.Length *= 10000;
                Segment3D sA = new Segment3D(sAf.P0 - vA, sAf.P1 + vA);
                sB.IntersectWith(pFoldlanePropag, out p1Cut);
                sA.IntersectWith(pFoldlanePropag, out p2Cut);

                // If either neighbour misses the plane, for example when it runs parallel to it,
                // the parent is left unchanged and no notch cleanup happens.
                if (p1Cut != null && p2Cut != null)
                {
                    // Replace moves the contour points at the fold ends to the cut points. The
                    // parent is then queued for redrawing through the registry.
                    parentObj.ExtContourAdapt.Replace(p1, p1Cut);
                    parentObj.ExtContourAdapt.Replace(p2, p2Cut);
                    ProcSurfaceObjectList.AddToDrawingList(parentObj.ObjectName);
                    bRetVal = true;
                }
            }

            //Aggiorna i campi Notch del corrispondente oggetto parent
            if (bRetVal)
            {
                Point3D p1_0 = null;
                Point3D pA = null;
                Point3D pB = null;
                Point3D p2_0 = null;
                Boolean bNotchCH = false;
                Point3D p3_0 = null;
                Point3D pC = null;
                Point3D pD = null;
                Point3D p4_0 = null;
                Boolean bNotchCL = false;
                // Searches for the new edge between the two cut points. The loop stops one edge
                // before the end, so the last edge is never checked.
                i = 0;
                for (; i < ((parentObj.ExtContourAdapt.Edges.Count()) - 1); i++)
                {
                    if (((parentObj.ExtContourAdapt.Edges[i].P0.DistanceTo(p1Cut) < dTolerance) &&
                         (parentObj.ExtContourAdapt.Edges[i].P1.DistanceTo(p2Cut) < dTolerance)) ||
                        ((parentObj.ExtContourAdapt.Edges[i].P0.DistanceTo(p2Cut) < dTolerance) &&
                         (parentObj.ExtContourAdapt.Edges[i].P1.DistanceTo(p1Cut) < dTolerance)))
                    {
                        double dL1, dL2, dL3;
                        // A notch before the edge is three edges, i-3 to i-1. Both side edges
                        // measure start offset plus NotchDepth, and the bottom measures
                        // NotchWidth. Example: offset 3, NotchDepth 2, NotchWidth 4 gives lengths
                        // 5, 4, 5.
                        if (i > 3)
                        {
                            p1_0 = parentObj.ExtContourAdapt.Edges[i - 1].P1;
                            pA = parentObj.ExtContourAdapt.Edges[i - 1].P0;
                            pB = parentObj.ExtContourAdapt.Edges[i - 2].P0;
                            p2_0 = parentObj.ExtContourAdapt.Edges[i - 3].P0;
                            dL1 = parentObj.ExtContourAdapt.Edges[i - 1].P1.DistanceTo(pA);
                            dL2 = pA.DistanceTo(pB);
                            dL3 = pB.DistanceTo(p2_0);

                            dL1 = Math.Abs(dL1 - vStartFolding.Length - NotchDepth);
                            dL2 = Math.Abs(dL2 - NotchWidth);
                            dL3 = Math.Abs(dL3 - vStartFolding.Length - NotchDepth);

                            if (dL1 < dTolerance && dL2 < dTolerance && dL3 < dTolerance)
                            {
                                bNotchCH = true;
                            }
                        }
                        // Same three-edge notch test on the edges after the cut edge, i+1 to i+3,
                        // when they exist.
                        if ((i + 3) < parentObj.ExtContourAdapt.Edges.Count())
                        {
                            p3_0 = parentObj.ExtContourAdapt.Edges[i + 1].P0;
                            pC = parentObj.ExtContourAdapt.Edges[i + 1].P1;
                            pD = parentObj.ExtContourAdapt.Edges[i + 2].P1;
                            p4_0 = parentObj.ExtContourAdapt.Edges[i + 3].P1;

                            dL1 = parentObj.ExtContourAdapt.Edges[i + 1].P0.DistanceTo(pC);
                            dL2 = pC.DistanceTo(pD);
                            dL3 = pD.DistanceTo(p4_0);

                            dL1 = Math.Abs(dL1 - vStartFolding.Length - NotchDepth);
                            dL2 = Math.Abs(dL2 - NotchWidth);
                            dL3 = Math.Abs(dL3 - vStartFolding.Length - NotchDepth);

                            if (dL1 < dTolerance && dL2 < dTolerance && dL3 < dTolerance)
                            {
                                bNotchCL = true;
                            }
                        }

                        // Each notch point is passed to DeletePoint once with true and once with
                        // false, for all four points of each detected notch.
                        if (bNotchCH)
                        {
                            parentObj.DeletePoint(p1_0, true);
                            parentObj.DeletePoint(p1_0, false);
                            parentObj.DeletePoint(pA, true);
                            parentObj.DeletePoint(pA, false);
                            parentObj.DeletePoint(pB, true);
                            parentObj.DeletePoint(pB, false);
                            parentObj.DeletePoint(p2_0, true);
                            parentObj.DeletePoint(p2_0, false);
                        }
                        if (bNotchCL)
                        {
                            parentObj.DeletePoint(p3_0, true);
                            parentObj.DeletePoint(p3_0, false);
                            parentObj.DeletePoint(pC, true);
                            parentObj.DeletePoint(pC, false);
                            parentObj.DeletePoint(pD, true);
                            parentObj.DeletePoint(pD, false);
                            parentObj.DeletePoint(p4_0, true);
                            parentObj.DeletePoint(p4_0, false);
                        }
                        // Only the first edge matching the cut points is handled.
                        break;
                    }
                }
            }
            return bRetVal;
        }
    }
}
