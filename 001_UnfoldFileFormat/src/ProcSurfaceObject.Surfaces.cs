/*
 * Builds the geometry of one processed surface object. It makes flat faces with holes from the
 * adapted exterior contour and the interior contours, and, for folding objects, trimmed
 * cylindrical surfaces bent about an axis set off from the original edge by the bend radius. The
 * getEndSurface methods find where the next surface starts by picking contour edges that lie on
 * the original edge shifted by Direction, and the folding variants then rotate those points about
 * the bend axis by an angle derived from dAngle. All of this reads shared instance state
 * (_origEdgeP1/_origEdgeP2, depthDirection, Direction, dRadius, dAngle, extContourAdapt,
 * intContour) and the static ProcSurfaceObjectList for block and parent lookups.
 * ComputeDepthDirectionForFoldingObject overwrites depthDirection, which the surface builders read
 * afterwards, and createSurfaceTrimedFolding stores its bend rotation in the trans field.
 */
using ACADColorMgr;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using Color = System.Drawing.Color;

namespace UnfoldFileFormat
{
    /// <summary>
    /// Object used to build the surface to unfold from a trimmed Mesh
    /// </summary>
    public partial class ProcSurfaceObject
    {
        /// <summary>
        /// For Bezier fletts, extract the vertices from the bellow contour (no holes)
        /// A rectangulare block is ok as Bezier adaptation is done on 4 vertices
        /// </summary>
        /// <returns> list of vertices </returns>
        public List<Point3D> GetVerticesFromGeometry()
        {
            List<Point3D> verticesPolyline = new List<Point3D>();
            // The block is looked up by this object's name in the shared layout, and only the
            // block's first entity supplies vertices; an absent block or a null first entity
            // yields an empty list.
            if (ProcSurfaceObjectList.SingleViewportLayout.Blocks.Contains(sObjectName))
            {
                Entity objS = ProcSurfaceObjectList.SingleViewportLayout.Blocks[sObjectName].Entities[0];
                if (objS != null)
                {
                    verticesPolyline.AddRange(objS.Vertices);
                }
            }

            return verticesPolyline;
        }

        /// <summary>
        /// Make sure block is a closed get, ie startP of curves must merge with endP of other curves.
        /// If not, get clone and add LineP(curves[0].startP, curves[M].endP)
        /// </summary>
        private void CheckCurve(ref IList<ICurve> edges)
        {
            // Rebuilds the chain: every edge is kept as is, and when the last edge does not end on
            // edge 0's start, a closing line back to that start is added.
            IList<ICurve> newEdges = new List<ICurve>();
            for (int i = 0; i < edges.Count(); i++)
            {
                if (i == 0)
                {
                    newEdges.Add(edges[i]);
                    continue;
                }

                if ((i == edges.Count() - 1))
                {
                    // The last edge is kept, and a segment back to the first start point is added
                    // only when the chain is open.
                    newEdges.Add(edges[i]);
                    // A gap larger than _dTolerance counts as open. With a tolerance of 0.01, an
                    // end 0.005 from the start adds nothing, while an end 0.5 away adds one Line.
                    if (edges[i].EndPoint.DistanceTo(edges[0].StartPoint) > UnfoldSettings.UserMode._dTolerance)
                        newEdges.Add(new Line(edges[i].EndPoint, edges[0].StartPoint));
                }
                else
                {
                    // Edges after the first keep their own geometry, curved or straight.
                    newEdges.Add(edges[i]);
                }
            }

            // The caller's original list instance is emptied before the ref is pointed at the
            // rebuilt list, so any other holder of the old instance sees it empty.
            edges.Clear();
            edges = newEdges;
        }

        /// <summary>
        /// Returns null when the adapted exterior has no composite curve. Otherwise the face lies
        /// in the plane through _origEdgeP1 with normal -depthDirection, the same plane
        /// GetSurfaceWithHoles2 uses for the bottom face.
        /// </summary>
        public PlanarSurface GetPlanarSurfaceFromExtContourAdapt()
        {
            PlanarSurface planSurface = null;

            if (extContourAdapt.CompositeCurve != null)
            {
                Plane plan = new Plane(this._origEdgeP1, -1 * this.depthDirection);
                planSurface = CustomLib3D.CreatePlanarSurface(extContourAdapt.CompositeCurve, plan);
            }

            return planSurface;
        }

        /// <summary>
        /// Returns null when the adapted exterior is missing or has no curves, and only interior
        /// contours of type Default become holes. For the bottom face the stored composite curves
        /// are passed as they are, on the plane through _origEdgeP1 with normal -depthDirection.
        /// For the top face every contour is first cloned, so the stored contours stay unchanged,
        /// and the clone is moved by the offset, regenerated at _dTolerance and reversed; the plane
        /// is moved by the same offset and takes normal +depthDirection.
        /// </summary>
        public CustomEntity GetSurfaceWithHoles2(bool bTopSurface = false)
        {
            if (extContourAdapt.CompositeCurve == null || extContourAdapt.CompositeCurve.CurveList.Count == 0)
                return null;

            // get the right shape (convex)
            CompositeCurve extContour;
            List<CompositeCurve> intContours = new List<CompositeCurve>();
            Plane plan;
            if (bTopSurface)
            {
                Vector3D dir;
                if (FoldingObject)
                {
                    // For a folding object the top-face offset comes from the parent-oriented
                    // depth direction rather than its own depthDirection, while the plane normal
                    // below still uses depthDirection.
                    dir = GetParentOrientedDepthDirection();
                }
                else
                {
                    dir = this.depthDirection.Clone() as Vector3D;
                }
                plan = new Plane(this._origEdgeP1 + dir, this.depthDirection);

                extContour = this.extContourAdapt.CompositeCurve.Clone() as CompositeCurve;
                extContour.Translate(dir);
                extContour.Regen(UnfoldSettings.UserMode._dTolerance);
                extContour.Reverse();

                foreach (CustomContour contour in this.intContour)
                {
                    if (contour.ContourType == ContourType.Default)
                    {
                        CompositeCurve intContour = contour.CompositeCurve.Clone() as CompositeCurve;
                        intContour.Translate(dir);
                        intContour.Regen(UnfoldSettings.UserMode._dTolerance);
                        intContour.Reverse();
                        intContours.Add(intContour);
                    }
                }
            }
            else
            {
                extContour = this.extContourAdapt.CompositeCurve;
                foreach (CustomContour contour in this.intContour)
                {
                    if (contour.ContourType == ContourType.Default)
                    {
                        intContours.Add(contour.CompositeCurve);
                    }
                }
                plan = new Plane(this._origEdgeP1, -1 * this.depthDirection);
            }

            CustomEntity ent = new CustomEntity(extContour, intContours, new PlanarSurf(plan.Origin, plan.AxisZ, plan.AxisX));
            return ent;
        }

        /// <summary>
        /// Takes exterior and interior curves from UpdateCompositeCurvesFromCustomContours and
        /// builds one planar surface. The first boundary is the exterior, and the closed interior
        /// contours follow with null entries dropped. Returns null when the exterior is missing or
        /// empty, when depthDirection is null or zero-length, or when the planar surface cannot be
        /// made. bSimplify is passed on to the CustomEntity.
        /// </summary>
        public CustomEntity GetSurfaceWithHoles(bool bSimplify = true)
        {
            CompositeCurve localExtContour;
            List<CompositeCurve> localClosedIntContour;
            List<CompositeCurve> localIntContour;
            List<Entity> stamped;
            UpdateCompositeCurvesFromCustomContours(out localExtContour, out localClosedIntContour,
                out localIntContour, out stamped, true);

            if (localExtContour == null)
                return null;

            if (localExtContour.CurveList.Count() == 0)
                return null;

            if (this.depthDirection == null || this.depthDirection.IsZero)
                return null;

            // get the right shape (convex)
            List<ICurve> intContours = new List<ICurve>();
            Plane plan;
            // A null closed-contour list is treated as having no holes.
            IEnumerable<ICurve> localIntContour2 = localClosedIntContour?.Where(x => x != null) ?? new List<CompositeCurve>();

            intContours.Add(localExtContour);
            intContours.AddRange(localIntContour2);

            plan = new Plane(this._origEdgeP1, -1 * this.depthDirection);

            PlanarSurface planeSurf = CustomLib3D.CreatePlanarSurface(intContours, plan);

            if (planeSurf != null)
                return new CustomEntity(planeSurf, false, false, bSimplify, true);
            else
                return null;
        }

        /// <summary>
        /// If base surface is 1 or 2, this is a generic function to return the surface from the contour at the 2 point P1P1 & P2P2
        /// </summary>
        /// <param name="surfaces"></param>
        /// <param name="pt1"></param>
        /// <param name="pt2"></param>
        /// <returns></returns>
        private CompositeCurve GetCompositeCurveFromListSurface(Surface[] surfaces, Point3D pt1, Point3D pt2)
        {
            // Walks a chain of edges from pt1 towards pt2 across consecutive surfaces. Each
            // surface contributes one edge, chosen from the two that touch the current chain end.
            // A surface giving anything other than two candidates makes the whole result null, and
            // a null surfaces array does too.
            IList<ICurve> curves = new List<ICurve>();
            IList<ICurve> sortedCurves = new List<ICurve>();

            bool bWellOrientedCurve = false;
            bool bInvertPoint = false;
            double dTolerance = UnfoldSettings.UserMode._dTolerance;

            if (surfaces != null)
            {
                int kMax = surfaces.Count();

                for (int k = 0; k < kMax; k++)
                {
                    ICurve[] listOfCurves = surfaces[k].ExtractEdges();
                    if (k == 0)
                    {
                        foreach (ICurve curve in listOfCurves)
                        {
                            // On the first surface, edges must touch pt1 or pt2 exactly (Equals,
                            // no tolerance), while later surfaces use _dTolerance. An edge
                            // matching pt2 switches the walk to start from pt2 and head for pt1.
                            if (curve.StartPoint.Equals(pt1) || curve.EndPoint.Equals(pt1))
                                curves.Add(curve);
                            else if (curve.StartPoint.Equals(pt2) || curve.EndPoint.Equals(pt2))
                            {
                                curves.Add(curve);
                                bInvertPoint = true;
                            }
                        }

                        if (curves.Count() == 2)
                        {
                            // Work ok on first [0] contour, second [1] one is after swapping pt1 & pt2
                            if (bInvertPoint == false)
                            {
                                ICurve crv1, crv2;
                                // Each candidate is oriented to start at the chain start. A
                                // candidate that has to be reversed is replaced by a straight Line
                                // between its swapped ends, so a curved edge loses its shape here.
                                if (curves[0].StartPoint.Equals(pt1))
                                    crv1 = curves[0];
                                else
                                    crv1 = new Line(curves[0].EndPoint, curves[0].StartPoint);
                                if (curves[1].StartPoint.Equals(pt1))
                                    crv2 = curves[1];
                                else
                                    crv2 = new Line(curves[1].EndPoint, curves[1].StartPoint);

                                // The candidate ending nearer the target wins. Example: with
                                // pt1=(0,0,0), pt2=(10,0,0) and candidates ending at (0,5,0) and
                                // (3,0,0), the distances to pt2 are about 11.18 and 7, so the edge
                                // ending at (3,0,0) is kept.
                                if (crv1.EndPoint.DistanceTo(pt2) < crv2.EndPoint.DistanceTo(pt2))
                                    sortedCurves.Add(crv1);
                                else
                                    sortedCurves.Add(crv2);
                            }
                            else
                            {
                                ICurve crv1, crv2;
                                if (curves[0].StartPoint.Equals(pt2))
                                    crv1 = curves[0];
                                else
                                    crv1 = new Line(curves[0].EndPoint, curves[0].StartPoint);
                                if (curves[1].StartPoint.Equals(pt2))
                                    crv2 = curves[1];
                                else
                                    crv2 = new Line(curves[1].EndPoint, curves[1].StartPoint);

                                if (crv1.EndPoint.DistanceTo(pt1) < crv2.EndPoint.DistanceTo(pt1))
                                    sortedCurves.Add(crv1);
                                else
                                    sortedCurves.Add(crv2);
                            }

                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        // From the second surface on, candidates are the edges with either end
                        // within _dTolerance of the last chosen edge's end. The target stays pt1
                        // or pt2, as fixed by the first surface.
                        curves.Clear();
                        foreach (ICurve curve in listOfCurves)
                        {
                            // curves is cleared for each surface, so only this surface's matches
                            // are counted below.
                            if ((curve.StartPoint.DistanceTo(sortedCurves.Last().EndPoint) < dTolerance)
                                || (curve.EndPoint.DistanceTo(sortedCurves.Last().EndPoint) < dTolerance))
                                curves.Add(curve);
                        }

                        if (curves.Count() == 2)
                        {
                            ICurve crv1, crv2;
                            if (bInvertPoint)
                            {
                                if (curves[0].StartPoint.DistanceTo(sortedCurves.Last().EndPoint) < dTolerance)
                                    crv1 = curves[0];
                                else
                                    crv1 = new Line(curves[0].EndPoint, curves[0].StartPoint);
                                if (curves[1].StartPoint.DistanceTo(sortedCurves.Last().EndPoint) < dTolerance)
                                    crv2 = curves[1];
                                else
                                    crv2 = new Line(curves[1].EndPoint, curves[1].StartPoint);

                                if (crv1.EndPoint.DistanceTo(pt1) < crv2.EndPoint.DistanceTo(pt1))
                                    sortedCurves.Add(crv1);
                                else
                                    sortedCurves.Add(crv2);
                            }
                            else
                            {
                                if (curves[0].StartPoint.DistanceTo(sortedCurves.Last().EndPoint) < dTolerance)
                                    crv1 = curves[0];
                                else
                                    crv1 = new Line(curves[0].EndPoint, curves[0].StartPoint);
                                if (curves[1].StartPoint.DistanceTo(sortedCurves.Last().EndPoint) < dTolerance)
                                    crv2 = curves[1];
                                else
                                    crv2 = new Line(curves[1].EndPoint, curves[1].StartPoint);

                                if (crv1.EndPoint.DistanceTo(pt2) < crv2.EndPoint.DistanceTo(pt2))
                                    sortedCurves.Add(crv1);
                                else
                                    sortedCurves.Add(crv2);
                            }

                        }
                        else
                        {
                            return null;
                        }
                    }
                }
            }

            if (!bWellOrientedCurve)
            {
                // curves holds the candidates of the last surface processed, so it is empty only
                // when no surface was given. The result is composed from the oriented edges in
                // sortedCurves, first surface first.
                if (curves.Count() > 0)
                {
                    // The composite is built from the oriented chain in sortedCurves.
                    CompositeCurve cc = CustomLib2D.CreateCompositeCurve(sortedCurves.ToList<ICurve>());
                    return cc;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the edge of the adapted exterior that lies on the original edge moved by
        /// Direction, and the outputs stay null when no edge qualifies. Example:
        /// _origEdgeP1=(0,0,0), _origEdgeP2=(10,0,0) and Direction=(0,5,0) give p1=(0,5,0),
        /// p2=(10,5,0) and a search segment from (-10,5,0) to (20,5,0).
        /// </summary>
        public void getEndSurface(out Point3D pNextOrigEdgeP1, out Point3D pNextOrigEdgeP2)
        {
            pNextOrigEdgeP1 = null;
            pNextOrigEdgeP2 = null;

            Point3D p1 = _origEdgeP1 + this.Direction;
            Point3D p2 = _origEdgeP2 + this.Direction;
            Vector3D v1 = new Vector3D(p1, p2);
            // The search segment is the shifted edge extended by its own length at both ends, so
            // edges longer than it or offset along it still project onto it.
            Segment3D interSeg = new Segment3D(p1 - v1, p2 + v1);

            double dTolerance = UnfoldSettings.UserMode._dTolerance;

            IList<Point3D> projPtsList1 = new List<Point3D>();
            IList<Point3D> projPtsList2 = new List<Point3D>();
            double dTolerance2 = 10000;

            foreach (CustomEdge edge in ExtContourAdapt.Edges)
            {
                Point3D p3A_1 = edge.P0.ProjectTo(interSeg);
                Point3D p3A_2 = edge.P1.ProjectTo(interSeg);
                // An edge qualifies only when both its ends lie within _dTolerance3DModeling of
                // the search segment. Its P0 and P1 are collected in matching order.
                if (p3A_1.DistanceTo(edge.P0) < UnfoldSettings.UserMode._dTolerance3DModeling &&
                    p3A_2.DistanceTo(edge.P1) < UnfoldSettings.UserMode._dTolerance3DModeling)
                {
                    projPtsList1.Add(edge.P0);
                    projPtsList2.Add(edge.P1);
                }
            }

            // Because the best distance starts at 10000, a point 10000 or more away from p1 is
            // never taken. P0 and P1 are chosen independently, so they may come from different
            // qualifying edges.
            foreach (Point3D pt1 in projPtsList1)
            {
                double dist = pt1.DistanceTo(p1);
                if (dist < dTolerance2)
                {
                    pNextOrigEdgeP1 = pt1.Clone() as Point3D;
                    dTolerance2 = dist;
                }
            }

            dTolerance2 = 10000;
            foreach (Point3D pt2 in projPtsList2)
            {
                double dist = pt2.DistanceTo(p2);
                if (dist < dTolerance2)
                {
                    pNextOrigEdgeP2 = pt2.Clone() as Point3D;
                    dTolerance2 = dist;
                }
            }
        }

        /// <summary>
        /// Runs the same search as getEndSurface with a fallback, then moves the found points back
        /// by Direction, rotates them about the bend axis and returns the applied rotation. When no
        /// points are found, the outputs stay null and a zero-angle rotation about the X axis is
        /// returned. When the parent is not found, the same rotation is returned with the points
        /// shifted back but not rotated.
        /// </summary>
        public Rotation getEndSurfaceFolding(out Point3D pNextOrigEdgeP1, out Point3D pNextOrigEdgeP2)
        {
            pNextOrigEdgeP1 = null;
            pNextOrigEdgeP2 = null;

            Point3D p1 = _origEdgeP1 + this.Direction;
            Point3D p2 = _origEdgeP2 + this.Direction;
            Vector3D v1 = new Vector3D(p1, p2);
            Segment3D interSeg = new Segment3D(p1 - v1, p2 + v1);

            double dTolerance = UnfoldSettings.UserMode._dTolerance;

            IList<Point3D> projPtsList1 = new List<Point3D>();
            IList<Point3D> projPtsList2 = new List<Point3D>();
            double dTolerance2 = 10000;

            foreach (CustomEdge edge in ExtContourAdapt.Edges)
            {
                Point3D p3A_1 = edge.P0.ProjectTo(interSeg);
                Point3D p3A_2 = edge.P1.ProjectTo(interSeg);
                if (p3A_1.DistanceTo(edge.P0) < UnfoldSettings.UserMode._dTolerance3DModeling &&
                    p3A_2.DistanceTo(edge.P1) < UnfoldSettings.UserMode._dTolerance3DModeling)
                {
                    projPtsList1.Add(edge.P0);
                    projPtsList2.Add(edge.P1);
                }
            }


            foreach (Point3D pt1 in projPtsList1)
            {
                double dist = pt1.DistanceTo(p1);
                if (dist < dTolerance2)
                {
                    pNextOrigEdgeP1 = pt1.Clone() as Point3D;
                    dTolerance2 = dist;
                }
            }

            dTolerance2 = 10000;
            foreach (Point3D pt2 in projPtsList2)
            {
                double dist = pt2.DistanceTo(p2);
                if (dist < dTolerance2)
                {
                    pNextOrigEdgeP2 = pt2.Clone() as Point3D;
                    dTolerance2 = dist;
                }
            }


            // Fallback: among edges whose two ends are equally far from the search segment within
            // _dTolerance, meaning edges parallel to it, prefer the one at the smallest distance
            // with the longest projected length.
            if (pNextOrigEdgeP1 == null || pNextOrigEdgeP2 == null)
            {
                // Try to find a surface parallel to the base of a non transformed object
                double dLentghMax = 0.0;
                dTolerance2 = 1000000.0;

                double dTempStart;
                double dTempEnd;
                double dLength;
                double sParam;
                double ePrarm;
                foreach (CustomEdge edge in ExtContourAdapt.Edges)
                {
                    sParam = interSeg.ClosestPointTo(edge.P0);
                    dTempStart = interSeg.PointAt(sParam).DistanceTo(edge.P0);
                    ePrarm = interSeg.ClosestPointTo(edge.P1);
                    dTempEnd = interSeg.PointAt(ePrarm).DistanceTo(edge.P1);

                    if (Math.Abs(dTempStart - dTempEnd) < dTolerance)
                    {
                        dLength = interSeg.PointAt(sParam).DistanceTo(interSeg.PointAt(ePrarm));
                        // An edge replaces the current best only when it is no farther than the
                        // best distance plus _dTolerance and also longer, so a closer but shorter
                        // edge is not taken.
                        if (dTempStart < dTolerance2 + dTolerance && dLength > dLentghMax)
                        {
                            dTolerance2 = dTempStart;
                            dLentghMax = dLength;
                            pNextOrigEdgeP1 = edge.P0.Clone() as Point3D;
                            pNextOrigEdgeP2 = edge.P1.Clone() as Point3D;
                        }
                    }
                }

                if (pNextOrigEdgeP1 == null || pNextOrigEdgeP2 == null)
                {
                    return new Rotation(0.0, Vector3D.AxisX);
                }
            }

            // transform with direction
            pNextOrigEdgeP1 = pNextOrigEdgeP1 - this.Direction;
            pNextOrigEdgeP2 = pNextOrigEdgeP2 - this.Direction;

            // and rotate...

            // Determine the surface Depth direction by using ParentBlockName
            int iParenIndex = ProcSurfaceObjectList.getProcSurfObjIndex(ParentBlockName);
            // A negative parent index means the parent block was not found.
            if (iParenIndex < 0)
            {
                return new Rotation(0.0, Vector3D.AxisX);
            }
            else
            {
                // The bend axis runs parallel to the original edge, offset by dRadius along the
                // parent's depth direction, and is flipped when this object is oriented to the
                // parent's interior.
                Vector3D global = ProcSurfaceObjectList.ProcSurfObj[iParenIndex].DepthDirection.Clone() as Vector3D;
                if (this.IsInteriorParentOriented())
                    global.Negate();
                Vector3D dirParent = global.Clone() as Vector3D;
                dirParent.Length = dRadius;
                Segment3D segParent = new Segment3D(this.OrigEdgeP1 + dirParent, this.OrigEdgeP2 + dirParent);

                double dAngleRad;
                // Angles below 180 degrees get a half turn added, and others are negated. Example:
                // dAngle=90 gives PI+PI/2, about 4.712 rad, and dAngle=270 gives -3PI/2, about
                // -4.712 rad.
                if (dAngle < 180.0)
                    dAngleRad = Math.PI + dAngle * Math.PI / 180.0;
                else
                    dAngleRad = -dAngle * Math.PI / 180.0;

                Rotation rota = new Rotation(dAngleRad, segParent.P0, segParent.P1);
                pNextOrigEdgeP1.TransformBy(rota);
                pNextOrigEdgeP2.TransformBy(rota);
                return rota;
            }
        }

        /// <summary>
        /// Rotates the original edge itself about the bend axis instead of searching the contour,
        /// always using PI plus dAngle in radians; for example, dAngle=45 gives about 3.927 rad.
        /// The outputs are clones, so the stored edge points are untouched. A missing parent
        /// returns a zero-angle rotation about X with the unrotated clones.
        /// </summary>
        public Rotation getEndSurfaceFoldingBasic(out Point3D pNextOrigEdgeP1, out Point3D pNextOrigEdgeP2)
        {
            pNextOrigEdgeP1 = this._origEdgeP1.Clone() as Point3D;
            pNextOrigEdgeP2 = this._origEdgeP2.Clone() as Point3D;

            // Determine the surface Depth direction by using ParentBlockName
            int iParenIndex = ProcSurfaceObjectList.getProcSurfObjIndex(ParentBlockName);
            if (iParenIndex < 0)
            {
                return new Rotation(0.0, Vector3D.AxisX);
            }
            else
            {
                Vector3D global = ProcSurfaceObjectList.ProcSurfObj[iParenIndex].DepthDirection.Clone() as Vector3D;
                if (this.IsInteriorParentOriented())
                    global.Negate();
                Vector3D dirParent = global.Clone() as Vector3D;
                dirParent.Length = dRadius;
                Segment3D segParent = new Segment3D(this.OrigEdgeP1 + dirParent, this.OrigEdgeP2 + dirParent);

                double dAngleRad = Math.PI + dAngle * Math.PI / 180.0;

                Rotation rota = new Rotation(dAngleRad, segParent.P0, segParent.P1);
                pNextOrigEdgeP1.TransformBy(rota);
                pNextOrigEdgeP2.TransformBy(rota);
                return rota;
            }
        }

        /// <summary>
        /// Replaces depthDirection with a vector of length sheetThickness and returns 0. It returns
        /// -1 and leaves depthDirection unchanged when there is no parent name or when Direction
        /// has no component along the parent's depth direction.
        /// </summary>
        public int ComputeDepthDirectionForFoldingObject()
        {
            if (this.sParentBlockName == null)
            {
                return -1;
            }

            double dAngleRad;
            // The sign here runs opposite to getEndSurfaceFolding: above 180 degrees the angle
            // stays positive, otherwise it is negated, so dAngle=90 gives about -1.571 rad.
            if (dAngle > 180.0)
            {
                dAngleRad = dAngle * Math.PI / 180.0;
            }
            else
            {
                dAngleRad = -(dAngle * Math.PI / 180.0);
            }


            Vector3D globalDir = ProcSurfaceObjectList.getProcSurfObjDepthDirection(sParentBlockName).Clone() as Vector3D;
            globalDir.Length = 100000.0;
            Segment3D global = new Segment3D(_origEdgeP1 + globalDir, _origEdgeP1 - globalDir);

            Point3D prj1 = (_origEdgeP1 + this.Direction).ProjectTo(global);

            // Example: with the parent depth along Z and Direction=(0,3,4), the projection is
            // _origEdgeP1+(0,0,4), so myDir=(0,0,4) before it is rescaled to sheetThickness.
            Vector3D myDir = new Vector3D(_origEdgeP1, prj1);
            if (myDir.IsZero)
                return -1;

            myDir.Length = this.sheetThickness;

            // The rotation axis is built from the current depthDirection and direction before
            // depthDirection is overwritten below, so the order of these lines matters. The
            // rotation centre is the edge midpoint.
            Vector3D crossRes = Vector3D.Cross(depthDirection, direction);
            Rotation rota = new Rotation(dAngleRad, crossRes, new Segment3D(_origEdgeP1, _origEdgeP2).MidPoint);
            depthDirection = myDir.Clone() as Vector3D;
            depthDirection.TransformBy(rota);
            depthDirection.Length = this.sheetThickness;

            return 0;
        }

        /// <summary>
        /// Type 3 objects go to the conical builder and all others to the trimmed cylindrical
        /// builder. With no adapted exterior edges nothing is built and an empty list is returned.
        /// The result is registered with Display under this object's name only when
        /// bDisplaySurfaces is true.
        /// </summary>
        public List<Entity> createSurfaceFolding(EXPORT_TYPE exportType, bool bDoNotDisplaySpecificMarking, bool bDisplaySurfaces = true)
        {
            List<Entity> ret = new List<Entity>();
            if (extContourAdapt != null && extContourAdapt.Edges != null && extContourAdapt.Edges.Count > 0)
            {
                if (iObjectType == 3)
                {
                    // cylinder
                    ret = createConicalSurfaceFolding(exportType, bDoNotDisplaySpecificMarking);
                }
                else
                {
                    ret = createSurfaceTrimedFolding(exportType, bDoNotDisplaySpecificMarking);
                }

                if (bDisplaySurfaces)
                {
                    Display.AddObject(sObjectName, ret, false);
                }
            }
            return ret;
        }

        /// <summary>
        /// Builds the bend as cylindrical patches. The contours are trimmed into sub-curves against
        /// a cylinder of radius dRadius whose axis is the bend axis, and GetCylSurfaces turns those
        /// sub-curves into surfaces. Returns an empty list when the adapted exterior has no edges
        /// or there is no parent name, and null when trimming yields no sub-curves.
        /// </summary>
        public List<Entity> createSurfaceTrimedFolding(EXPORT_TYPE exportType, bool bDoNotDisplaySpecificMarking)
        {
            List<Entity> ret = new List<Entity>();

            double dTolerance = UnfoldSettings.UserMode._dTolerance;

            if (extContourAdapt == null || extContourAdapt.Edges == null || extContourAdapt.Edges.Count == 0 || sParentBlockName == null)
                return ret;

            // Create frame from depth direction
            double dTotalRotationRad = GetCylindricalRadAngle();

            // Create the trimmed frame (sweep direction)
            Vector3D globalDir = Vector3D.Cross(new Vector3D(_origEdgeP1, _origEdgeP2), ProcSurfaceObjectList.getProcSurfObjDepthDirection(sParentBlockName));

            double dTolerance2 = UnfoldSettings.UserMode._dTolerance;
            Segment3D tmpSegment3D = new Segment3D(_origEdgeP1, _origEdgeP2);
            Point3D segmentMiddle = tmpSegment3D.MidPoint;

            // Determine the surface Depth direction by using ParentBlockName
            Vector3D global = ProcSurfaceObjectList.getProcSurfObjDepthDirection(sParentBlockName).Clone() as Vector3D;
            // Uses the same bend axis as getEndSurfaceFolding: parallel to the original edge,
            // offset by dRadius along the parent depth direction, and flipped for
            // interior-oriented objects.
            if (this.IsInteriorParentOriented())
                global.Negate();
            Vector3D dirParent = global.Clone() as Vector3D;
            double dParentRadius = this.dRadius;
            dirParent.Length = dParentRadius;


            Segment3D segParent = new Segment3D(_origEdgeP1 + dirParent, _origEdgeP2 + dirParent);

            // The sweep direction starts as the cross product of the original edge and the parent
            // depth direction, perpendicular to both, and is turned by the full bend angle with
            // this rotation. The rotation is also kept in the trans field.
            trans = new Rotation(dTotalRotationRad, segParent.P0, segParent.P1);
            globalDir.TransformBy(trans);

            Segment3D interSeg = new Segment3D(segmentMiddle, segmentMiddle + globalDir);

            // Finds the contour vertex whose projection on the sweep line lies farthest from the
            // edge midpoint, then shortens the sweep segment to end at that projection, so it
            // spans the contour's reach along the sweep.
            Point3D ptMax = segmentMiddle.Clone() as Point3D;
            foreach (CustomEdge edge in extContourAdapt.Edges)
            {
                if (edge.P0.ProjectTo(interSeg).DistanceTo(segmentMiddle) > ptMax.ProjectTo(interSeg).DistanceTo(segmentMiddle))
                    ptMax = edge.P0;
                if (edge.P1.ProjectTo(interSeg).DistanceTo(segmentMiddle) > ptMax.ProjectTo(interSeg).DistanceTo(segmentMiddle))
                    ptMax = edge.P1;
            }
            interSeg = new Segment3D(segmentMiddle, ptMax.ProjectTo(interSeg));

            List<CustomContour> curves = new List<CustomContour>();
            CustomContour extContour = new CustomContour(extContourAdapt);
            curves.Add(extContour);
            if (intContour != null && intContour.Count > 0)
            {
                // Remove all images curves on parent object
                foreach (CustomContour contour in intContour)
                {
                    // Stamped, stamped-drawing and chamfer contours are left out of the trimming,
                    // and stamped items are drawn separately below.
                    if (contour.ContourType == ContourType.Stamped || contour.ContourType == ContourType.StampedDrawing ||
                        contour.ContourType == ContourType.ChamferInterior || contour.ContourType == ContourType.ChamferExterior)
                        continue;

                    curves.Add(contour);
                }
            }

            List<ICurve> extract;
            List<CompositeCurve> subCurves;
            CreateSurfaceTrimedFoldingFromContours(curves, tmpSegment3D, dParentRadius, segParent, interSeg, CustomLib3D.ISamplingResolution, out extract, out subCurves);

            if (subCurves == null || subCurves.Count == 0)
                return null;

            CylindricalSurf cylSurf;
            Vector3D cylAxisX;
            // When depthDirection is set, the cylinder's X axis is perpendicular to depthDirection
            // and the original edge; otherwise it points along direction.
            if (depthDirection != null)
            {
                cylAxisX = Vector3D.Cross(depthDirection, new Vector3D(_origEdgeP1, _origEdgeP2));
                cylSurf = new CylindricalSurf(segParent.P0, new Vector3D(segParent.P0, segParent.P1), cylAxisX, dRadius, 0);
            }
            else
            {
                cylSurf = new CylindricalSurf(segParent.P0, new Vector3D(segParent.P0, segParent.P1), new Vector3D(segParent.P0, segParent.P0 + direction), dRadius, 0);
            }

            List<Surface> trimedSurfaces = GetCylSurfaces(cylSurf, subCurves, exportType, bDoNotDisplaySpecificMarking, dTolerance);

            ret.AddRange(trimedSurfaces);

            if (!bDoNotDisplaySpecificMarking)
            {
                // specific marking
                // Stamped elements (dents) have normals in direction of the surface normal vector
                List<Surface> stamped = DrawStampedObject();
                // Only when marking is wanted are the stamped surfaces from DrawStampedObject
                // appended, each set to the byLayer colour method and purple.
                foreach (Surface ent in stamped)
                {
                    ent.ColorMethod = colorMethodType.byLayer;
                    ent.Color = Color.Purple;
                    ret.Add(ent);
                }
            }

            return ret;
        }
    }
}
