/*
 * Checks and repositions the contours of surface objects before unfolding, and maps the curves of
 * a trimmed fold onto the flat pattern. The exterior-contour checks find the contour line
 * endpoints nearest to an object's original edge points. When both ends are off by about the same
 * distance they shift the whole CompositeCurve, and the radius-free variant also writes the
 * corrected points back into the shared ProcSurfaceObjectList entry. ReplacePoint rebuilds a
 * composite curve with one endpoint moved. The folding checks count contour edges running along an
 * object's axis, then retype the object or rebuild it from the next entry in the list. Many
 * methods read the shared UserMode._dTolerance, and several read or replace entries of the static
 * ProcSurfaceObjectList by name, so they change state seen by the rest of the unfold process.
 */
using System;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;

using UnfoldSettings;
using log4net;
using System.Collections.Generic;

namespace UnfoldFileFormat
{
    /// <summary>
    /// Public "tool box" for all geometry compuations and manipulations.
    /// </summary>
    public partial class GeometryUtils
    {
        #region Geometry functions
        /// <summary>
        /// Takes the longest edge whose runtime type name is exactly Line from a Surface's
        /// extracted edges. It returns copies of that edge's end point and start point, in that
        /// swapped order, as origEdgeP1 and origEdgeP2. If there is no Line edge, the first edge of
        /// any type is used the same way. A non-Surface entity, or a surface with no edges, returns
        /// -1. Example: Line edges of length 3 and 4 and an Arc of length 5 give the length 4 line.
        /// </summary>
        private int GetOrigEdgesFromContourOLD(out Point3D origEdgeP1, out Point3D origEdgeP2, Entity planarEntity)
        {
            // Outputs are set to null first so that each -1 return still leaves them assigned.
            origEdgeP1 = null;
            origEdgeP2 = null;
            Surface planarSurface = planarEntity as Surface;
            if (planarSurface != null)
            {
                ICurve[] planarSurfaceEdges = planarSurface.ExtractEdges();
                // indexCurve stays -1 until a Line longer than 0 is seen. The strict comparison
                // keeps the first of equally long lines and never picks a zero-length line.
                int indexCurve = -1;
                double length = 0;
                for (int j = 0; j < planarSurfaceEdges.Count(); j++)
                {
                    // The exact runtime type name is compared, so a type derived from Line under
                    // another name is not taken here.
                    if (planarSurfaceEdges[j].GetType().Name.Equals("Line"))
                    {
                        double tmpLength = planarSurfaceEdges[j].StartPoint.DistanceTo(planarSurfaceEdges[j].EndPoint);
                        if (tmpLength > length)
                        {
                            length = tmpLength;
                            indexCurve = j;
                        }
                    }
                }

                if (indexCurve > -1)
                {
                    origEdgeP1 = CustomLib3D.Copy(planarSurfaceEdges[indexCurve].EndPoint);
                    origEdgeP2 = CustomLib3D.Copy(planarSurfaceEdges[indexCurve].StartPoint);
                    return 0;
                }
                // Fallback when no Line exists: the first edge is used whatever its type, with its
                // end point again as origEdgeP1.
                if (planarSurfaceEdges.Count() > 0)
                {
                    origEdgeP1 = CustomLib3D.Copy(planarSurfaceEdges[0].EndPoint);
                    origEdgeP2 = CustomLib3D.Copy(planarSurfaceEdges[0].StartPoint);
                    return 0;
                }
                return -1;
            }
            return -1;
        }
        /// <summary>
        /// Check if the interior contour is symetric from the reference line composed by p1 p2
        /// Transfrom the contour if not
        /// </summary>
        /// <param name="origEdgeP1">Cylindrical axis first point</param>
        /// <param name="vDepthDirection">Cylindrical depth direction</param>
        /// <param name="intCurve">Cylindrical internal contour to check symmetry</param>
        public int CheckIntContour(Point3D origEdgeP1, Vector3D vDepthDirection, ref List<CustomICurve> intCurve)
        {
            // Moves each interior curve in place by the vector from its start point to that
            // point's projection on the plane through origEdgeP1 with normal vDepthDirection, so
            // each curve start ends up on that plane. Curves are shifted independently, each by
            // its own vector. Returns -1 for a null list and 0 otherwise; the list reference
            // itself is not reassigned.
            int iResult = -1;
            if (intCurve == null)
            {
                return -1;
            }
            Plane extProfilePlane = new Plane(origEdgeP1, vDepthDirection);
            if (extProfilePlane != null)
            {
                foreach (CustomICurve curve in intCurve)
                {
                    // Project gives the point's 2D coordinates in the plane and PointAt maps them
                    // back to 3D, so the vector runs from the start point to its foot on the
                    // plane.
                    Point2D pt = extProfilePlane.Project(curve.Curve.StartPoint);
                    Vector3D vTranslate = new Vector3D(curve.Curve.StartPoint, extProfilePlane.PointAt(pt));
                    // Each curve must also be an Entity for the translation, and the change is
                    // made on the object the caller holds.
                    Entity entCurve = curve.Curve as Entity;
                    entCurve.Translate(vTranslate);
                }
            iResult = 0;
            }
            return iResult;
        }

        /// <summary>
        /// External Contour for cylindrical object have to be exactly at the same location of the axis.
        /// For Bending, the contour correspond to the longest path.
        /// I this method I check this, I compute the 2 planes, then compute planes/edge intersection
        /// then I compute the repositioning vector. If not above tolerance I translate the contour
        /// with repositioning vector.
        /// </summary>
        public int CheckExtContour(Point3D origEdgeP1, Point3D origEdgeP2, ref CustomICurve extCurve)
        {

            // A null contour returns -1. A curve that is not a CompositeCurve returns 0 and is
            // left unchanged.
            if (extCurve == null)
            {
                return -1;
            }
            double dTolerance = UserMode._dTolerance;
            // The extremities start as clones of the target points. If no Line endpoint is ever
            // chosen, both translation vectors are zero and the contour is not moved.
            Point3D extremityPoint1 = (origEdgeP1.Clone() as Point3D);
            Point3D extremityPoint2 = (origEdgeP2.Clone() as Point3D);

            // Sentinel distances: a Line endpoint farther than 1000000 from a target point is
            // never taken as an extremity.
            double bestDist1 = 1000000;
            double bestDist2 = 1000000;
            if (extCurve.Curve.GetType().Name.Equals("CompositeCurve"))
            {
                CompositeCurve contour = extCurve.Curve as CompositeCurve;
                // We have to search for the extremities
                // The extremity point is the one with the smallest distance with the originalEdgeP1 and originalEdgeP2
                foreach (ICurve curve in contour.CurveList)
                {
                    // Only Line members are searched. For each line the endpoint nearer to the
                    // target competes, and a line whose two ends are equally distant from the
                    // target is ignored for that target.
                    if (curve.GetType().Name.Equals("Line"))
                    {
                        double dist1 = curve.StartPoint.DistanceTo(origEdgeP1);
                        double dist2 = curve.EndPoint.DistanceTo(origEdgeP1);
                        if (dist1 < dist2)
                        {
                            if (dist1 < bestDist1)
                            {
                                bestDist1 = dist1;
                                extremityPoint1 = curve.StartPoint;
                            }
                        }
                        else if (dist1 > dist2)
                        {
                            if (dist2 < bestDist1)
                            {
                                bestDist1 = dist2;
                                extremityPoint1 = curve.EndPoint;
                            }
                        }

                        // The same search runs against origEdgeP2 with its own best distance, so
                        // the two extremities may come from different lines.
                        dist1 = curve.StartPoint.DistanceTo(origEdgeP2);
                        dist2 = curve.EndPoint.DistanceTo(origEdgeP2);
                        if (dist1 < dist2)
                        {
                            if (dist1 < bestDist2)
                            {
                                bestDist2 = dist1;
                                extremityPoint2 = curve.StartPoint;
                            }
                        }
                        else if (dist1 > dist2)
                        {
                            if (dist2 < bestDist2)
                            {
                                bestDist2 = dist2;
                                extremityPoint2 = curve.EndPoint;
                            }
                        }
                    }
                }
                Vector3D vTranslate1 = new Vector3D(extremityPoint1, origEdgeP1);
                Vector3D vTranslate2 = new Vector3D(extremityPoint2, origEdgeP2);
                // Translates only when both extremities are off by nearly the same distance and
                // that offset exceeds a tenth of the tolerance. Example: with tolerance 0.01,
                // offsets 0.500 and 0.505 differ by 0.005 and exceed 0.001, so the contour moves
                // by vTranslate1. Only the lengths are compared, not the directions.
                if (Math.Abs((vTranslate1.Length - vTranslate2.Length)) < dTolerance
                    && vTranslate1.Length > dTolerance / 10)
                {
                    // The CompositeCurve is moved in place, and the method returns 0 whether or
                    // not it moved.
                    contour.Translate(vTranslate1);
                }
            }
            return 0;
        }
        #region Check relocalisation the extremities of the contour line on the
        // origin axis of the surface or solid
        public int CheckExtContourForObjectWithoutRadius(ref Point3D origEdgeP1, ref Point3D origEdgeP2, ref CustomICurve extCurve, string sParentName)
        {
            // Uses the same extremity search as CheckExtContour, but each extremity's target is
            // its projection onto the segment from origEdgeP1 to origEdgeP2 rather than the edge
            // point itself. When the contour is moved and an object named sParentName exists, any
            // original edge point that moved by more than the tolerance is replaced in that
            // object's ExtContourAdapt and returned through the ref parameters.
            if (extCurve == null)
            {
                return -1;
            }
            double dTolerance = UserMode._dTolerance;
            Point3D extremityPoint1 = (origEdgeP1.Clone() as Point3D);
            Point3D extremityPoint2 = (origEdgeP2.Clone() as Point3D);

            double bestDist1 = 1000000;
            double bestDist2 = 1000000;
            // Unlike CheckExtContour, a null Curve is accepted here and simply returns 0.
            if (extCurve.Curve != null && extCurve.Curve.GetType().Name.Equals("CompositeCurve"))
            {
                CompositeCurve contour = extCurve.Curve as CompositeCurve;
                // We have to search for the extremities
                // The extremity point is the one with the smallest distance with the originalEdgeP1 and originalEdgeP2

                foreach (ICurve curve in contour.CurveList)
                {
                    if (curve.GetType().Name.Equals("Line"))
                    {
                        double dist1 = curve.StartPoint.DistanceTo(origEdgeP1);
                        double dist2 = curve.EndPoint.DistanceTo(origEdgeP1);
                        if (dist1 < dist2)
                        {
                            if (dist1 < bestDist1)
                            {
                                bestDist1 = dist1;
                                extremityPoint1 = curve.StartPoint;
                            }
                        }
                        else if (dist1 > dist2)
                        {                            
                            if (dist2 < bestDist1)
                            {
                                bestDist1 = dist2;
                                extremityPoint1 = curve.EndPoint;
                            }
                        }

                        
                        dist1 = curve.StartPoint.DistanceTo(origEdgeP2);
                        dist2 = curve.EndPoint.DistanceTo(origEdgeP2);
                        if (dist1 < dist2)
                        {
                            if (dist1 < bestDist2)
                            {
                                bestDist2 = dist1;
                                extremityPoint2 = curve.StartPoint;
                            }
                        }
                        else if (dist1 > dist2)
                        {                            
                            if (dist2 < bestDist2)
                            {
                                bestDist2 = dist2;
                                extremityPoint2 = curve.EndPoint;
                            }
                        }
                    }
                }
                // The axis is built from the caller's points before the ref parameters can be
                // updated below.
                Segment3D seOrigAxis = new Segment3D(origEdgeP1, origEdgeP2);

                // Projecting onto the axis makes each translation vector carry an extremity onto
                // the axis line, not onto a particular end point.
                Point3D origEdge1 = extremityPoint1.ProjectTo(seOrigAxis);
                Point3D origEdge2 = extremityPoint2.ProjectTo(seOrigAxis);

                Vector3D vTranslate1 = new Vector3D(extremityPoint1, origEdge1);
                Vector3D vTranslate2 = new Vector3D(extremityPoint2, origEdge2);

                // There is no lower bound on the offset here. A contour whose extremities already
                // lie on the axis is translated by a zero vector and still reaches the write-back
                // block.
                if (Math.Abs(vTranslate1.Length - vTranslate2.Length) < dTolerance)
                {
                    contour.Translate(vTranslate1);
                    // The contour is moved even when no object with this name is found; only the
                    // write-back depends on the index.
                    int index = ProcSurfaceObjectList.getProcSurfObjIndex(sParentName);
                    if (index > -1)
                    {
                        if (origEdge1.DistanceTo(origEdgeP1) > dTolerance)
                        {
                           
                                // Replace receives the old point, so it runs before origEdgeP1 is
                                // overwritten with the projected one.
                                ProcSurfaceObjectList.ProcSurfObj[index].ExtContourAdapt.Replace(origEdgeP1, origEdge1);

                                origEdgeP1 = origEdge1;
                        }

                        // The second end is checked on its own, so either end, both, or neither
                        // may be updated.
                        if (origEdge2.DistanceTo(origEdgeP2) > dTolerance)
                        {
                            ProcSurfaceObjectList.ProcSurfObj[index].ExtContourAdapt.Replace(origEdgeP2, origEdge2);
                            origEdgeP2 = origEdge2;
                        }
                    }

                }

            }

            return 0;
        }
        #endregion
        /// <summary>
        /// Returns a new CompositeCurve in which each member that starts or ends within the
        /// tolerance of pOldPoint is rebuilt with that end moved to pNewPoint. All other members
        /// are reused as the same objects. The start test comes first, so a member that both starts
        /// and ends at pOldPoint has only its start moved. A member touching pOldPoint whose type
        /// is not Line, Curve or Arc is not added to the result. Null input returns null.
        /// </summary>
        public static CompositeCurve ReplacePoint(CompositeCurve OldCompositeCurve, Point3D pOldPoint, Point3D pNewPoint)
        {
            if (OldCompositeCurve == null)
            {
                return null;
            }

            double dTolerance = UserMode._dTolerance;
            List<ICurve> replacedCompositeCurve = new List<ICurve>();

            foreach (ICurve curve in OldCompositeCurve.CurveList)
            {
                if (curve.StartPoint.DistanceTo(pOldPoint) < dTolerance)
                {
                    if (curve.GetType().Name.Equals("Line"))
                    {
                        // Points are cloned so the new line shares no Point3D object with
                        // pNewPoint or the old curve.
                        replacedCompositeCurve.Add(new Line(pNewPoint.Clone() as Point3D, curve.EndPoint.Clone() as Point3D));
                    }

                    if (curve.GetType().Name.Equals("Curve"))
                    {
                        Curve nurbs = curve as Curve;
                        List<Point3D> polyLineMapping = new List<Point3D>();
                        // The curve's vertices are copied, the first copy is swapped for the new
                        // point, and a degree-2 Curve is built from that list.
                        if (nurbs.Vertices == null)
                        {
                            // Regen fills Vertices on the original curve object, using the shared
                            // tolerance.
                            nurbs.Regen(dTolerance);
                        }
                                                
                        foreach (Point3D pPointNurbs in nurbs.Vertices)
                        {
                            polyLineMapping.Add(pPointNurbs.Clone() as Point3D);
                        }
                        polyLineMapping[0] = pNewPoint.Clone() as Point3D;
                        replacedCompositeCurve.Add(new Curve(2, polyLineMapping));
                    }
                    if (curve.GetType().Name.Equals("Arc"))
                    {
                        Arc arc = curve as Arc;
                        // The arc is rebuilt through three points: the new start, the old midpoint
                        // and the old end. Because the midpoint stays put, the arc's shape changes
                        // as its start moves.
                        replacedCompositeCurve.Add(new Arc(pNewPoint.Clone() as Point3D, arc.MidPoint.Clone() as Point3D, arc.EndPoint.Clone() as Point3D, false));
                    }
                }
                else
                {
                    if (curve.EndPoint.DistanceTo(pOldPoint) < dTolerance)
                    {
                        if (curve.GetType().Name.Equals("Line"))
                        {
                            replacedCompositeCurve.Add(new Line(curve.StartPoint.Clone() as Point3D, pNewPoint.Clone() as Point3D));
                        }
                        if (curve.GetType().Name.Equals("Curve"))
                        {
                            Curve nurbs = curve as Curve;
                            List<Point3D> polyLineMapping = new List<Point3D>();
                            if (nurbs.Vertices == null)
                            {
                                nurbs.Regen(dTolerance);
                            }

                            foreach (Point3D pPointNurbs in nurbs.Vertices)
                            {
                                polyLineMapping.Add(pPointNurbs.Clone() as Point3D);
                            }
                            // The end case mirrors the start case: the last copied vertex is
                            // replaced.
                            polyLineMapping[polyLineMapping.Count() - 1] = pNewPoint.Clone() as Point3D;
                            replacedCompositeCurve.Add(new Curve(2, polyLineMapping));
                        }
                        if (curve.GetType().Name.Equals("Arc"))
                        {
                            Arc arc = curve as Arc;
                            replacedCompositeCurve.Add(new Arc(arc.StartPoint.Clone() as Point3D, arc.MidPoint.Clone() as Point3D, pNewPoint.Clone() as Point3D, false));
                        }
                    }
                    else
                    {
                        // Members that do not touch pOldPoint are added by reference, not copied.
                        replacedCompositeCurve.Add(curve);
                    }
                }
            }

            // The collected members, in their original order, are handed to
            // CustomLib2D.CreateCompositeCurve.
            return CustomLib2D.CreateCompositeCurve(replacedCompositeCurve);
        }

        private bool IsPartOfSheetThickness(Entity currentEntity, double dSheetThickness)
        {
            bool bResult = false;
            if (MathUtils.IsPlanar(currentEntity))
            {
                PlanarSurface planarSurface = currentEntity as PlanarSurface;
                if (planarSurface != null)
                {
                    ICurve[] planarSurfaceEdges = planarSurface.ExtractEdges();
                    Vector3D planarSurfaceNormal = planarSurface.Normal(0, 0);
                }
            }
            return bResult;
        }

        /// <summary>
        /// Counts the edges of the object's adapted exterior contour whose direction runs along its
        /// axis. When more than one is found, the object is marked WITHOUT_RADIUS. Nothing happens
        /// if no object has the given name.
        /// </summary>
        private void CheckExtremityHole(string sFoldingObjectName)
        {
            int iProcObject = ProcSurfaceObjectList.getProcSurfObjIndex(sFoldingObjectName);

            if (iProcObject > -1)
            {
                ProcSurfaceObject proceObj = ProcSurfaceObjectList.ProcSurfObj[iProcObject];
                int iNumberOfInteriorEdgesPerpendicularExtrusionAxis = 0;

                double dTol = UserMode._dTolerance;
                // The axis runs from OrigEdgeP1 to OrigEdgeP2; only its normalised direction is
                // used in the tests.
                Vector3D vAxis = new Vector3D(proceObj.OrigEdgeP1, proceObj.OrigEdgeP2);
                Vector3D vUnitAxis = vAxis.Clone() as Vector3D;
                vUnitAxis.Normalize();

                foreach (CustomEdge currentEdge in proceObj.ExtContourAdapt.Edges)
                {
                    if (currentEdge.IEdgeType == EdgeType.Line)
                    {
                        // Skips the line edge that lies on the axis itself, matched in either
                        // direction within the tolerance, so the axis edge is never counted.
                        if (!(currentEdge.P0.DistanceTo(proceObj.OrigEdgeP1) < dTol &&
                              currentEdge.P1.DistanceTo(proceObj.OrigEdgeP2) < dTol) &&
                             !(currentEdge.P0.DistanceTo(proceObj.OrigEdgeP2) < dTol &&
                               currentEdge.P1.DistanceTo(proceObj.OrigEdgeP1) < dTol))
                        {
                            // Line edges of length 1.0 or less are ignored.
                            if (currentEdge.P0.DistanceTo(currentEdge.P1) > 1.0)
                            {
                                Vector3D vEdge = new Vector3D(currentEdge.P0, currentEdge.P1);
                                vEdge.Normalize();

                                // Unit edge and axis vectors are compared against both senses of
                                // the axis, and a distance below _dDisplayTolerance counts as a
                                // match. Example: an edge direction (0,0,1) against axis (0,0,-1)
                                // matches through the negated axis.
                                if (CustomLib3D.DistanceTo(vEdge, vUnitAxis) < this._dDisplayTolerance || CustomLib3D.DistanceTo(vEdge, -1.0 * vUnitAxis) < this._dDisplayTolerance)
                                {
                                    iNumberOfInteriorEdgesPerpendicularExtrusionAxis++;
                                }
                            }
                        }
                    }
                    else if (currentEdge.IEdgeType == EdgeType.Curve)
                    {
                        // Curve edges are walked as polylines. Each segment longer than the
                        // object's Direction length is tested the same way, so one curve edge can
                        // add several counts.
                        if (currentEdge.Points != null)
                        {
                            for (int i = 0; i < (currentEdge.Points.Count() - 1); i++)
                            {
                                if (currentEdge.Points[i].DistanceTo(currentEdge.Points[i + 1]) > proceObj.Direction.Length)
                                {
                                    Vector3D vEdge = new Vector3D(currentEdge.Points[i], currentEdge.Points[i + 1]);
                                    vEdge.Normalize();

                                    if (CustomLib3D.DistanceTo(vEdge, vUnitAxis) < this._dDisplayTolerance || CustomLib3D.DistanceTo(vEdge, -1.0 * vUnitAxis) < this._dDisplayTolerance)
                                    {
                                        iNumberOfInteriorEdgesPerpendicularExtrusionAxis++;
                                    }
                                }
                            }
                        }
                    }
               }

                // Two or more counted edges set the object type; one or none leaves it unchanged.
                if (iNumberOfInteriorEdgesPerpendicularExtrusionAxis > 1)
                {
                    proceObj.ObjectType = (int)ENUM_OBJECT_TYPE.WITHOUT_RADIUS;
                }
            }
        }


        /// <summary>
        /// Runs the same axis-edge count as CheckExtremityHole. When more than one edge is found,
        /// it rebuilds the folding object so that its end points lie where its extended axis
        /// crosses the end planes of the next object in ProcSurfObj. The rebuilt object replaces
        /// the old entry, and the method returns 0 in every path.
        /// </summary>
        private int CheckFolding(string sFoldingObjectName)
        {
            int iResult = 0;

            int iProcObject = ProcSurfaceObjectList.getProcSurfObjIndex(sFoldingObjectName);

            if (iProcObject > -1)
            {
                double dTol = UserMode._dTolerance;

                ProcSurfaceObject proceObj = ProcSurfaceObjectList.ProcSurfObj[iProcObject];
                Vector3D vAxis = new Vector3D(proceObj.OrigEdgeP1, proceObj.OrigEdgeP2);
                Vector3D vUnitAxis = vAxis.Clone() as Vector3D;
                vUnitAxis.Normalize();

                int iNumberOfInteriorEdgesPerpendicularExtrusionAxis = 0;

                CompositeCurve extContourComposite = proceObj.ExtContourAdapt.CompositeCurve;

                foreach (CustomEdge currentEdge in proceObj.ExtContourAdapt.Edges)
                {
                    if (currentEdge.IEdgeType == EdgeType.Line)
                    {
                        if (!(currentEdge.P0.DistanceTo(proceObj.OrigEdgeP1) < dTol &&
                              currentEdge.P1.DistanceTo(proceObj.OrigEdgeP2) < dTol) &&
                             !(currentEdge.P0.DistanceTo(proceObj.OrigEdgeP2) < dTol &&
                               currentEdge.P1.DistanceTo(proceObj.OrigEdgeP1) < dTol))
                        {
                            if (currentEdge.P0.DistanceTo(currentEdge.P1) > 1.0)
                            {
                                Vector3D vEdge = new Vector3D(currentEdge.P0, currentEdge.P1);
                                vEdge.Normalize();

                                if ((CustomLib3D.DistanceTo(vEdge, vUnitAxis) < this._dDisplayTolerance ||
                                    CustomLib3D.DistanceTo(vEdge, -1.0 * vUnitAxis) < this._dDisplayTolerance))
                                {
                                    iNumberOfInteriorEdgesPerpendicularExtrusionAxis++;
                                }
                            }
                        }
                    }
                    else if (currentEdge.IEdgeType == EdgeType.Curve)
                    {
                        if (currentEdge.Points != null)
                        {
                            for (int i = 0; i < (currentEdge.Points.Count() - 1); i++)
                            {
                                if (currentEdge.Points[i].DistanceTo(currentEdge.Points[i + 1]) > proceObj.Direction.Length)
                                {
                                    Vector3D vEdge = new Vector3D(currentEdge.Points[i], currentEdge.Points[i + 1]);
                                    vEdge.Normalize();

                                    if ((CustomLib3D.DistanceTo(vEdge, vUnitAxis) < this._dDisplayTolerance ||
                                        CustomLib3D.DistanceTo(vEdge, -1.0 * vUnitAxis) < this._dDisplayTolerance))
                                    {
                                        iNumberOfInteriorEdgesPerpendicularExtrusionAxis++;
                                    }
                                }
                            }
                        }
                    }
                }

                if (iNumberOfInteriorEdgesPerpendicularExtrusionAxis > 1)
                {
                    // The neighbour is taken as the entry right after the folding object, so that
                    // index must exist in ProcSurfObj.
                    int iParentSide1Object = iProcObject + 1;

                    ProcSurfaceObject parentSide1Object = ProcSurfaceObjectList.ProcSurfObj[iParentSide1Object];

                    Vector3D vParentSide1ObjectAxis = new Vector3D(parentSide1Object.OrigEdgeP1, parentSide1Object.OrigEdgeP2);

                    // Both planes have the neighbour's axis as their normal and pass through its
                    // two end points, so they bound the neighbour along its axis.
                    Plane parentSide1Object_OrigEdge1Plane = new Plane(parentSide1Object.OrigEdgeP1, vParentSide1ObjectAxis);
                    Plane parentSide1Object_OrigEdge2Plane = new Plane(parentSide1Object.OrigEdgeP2, vParentSide1ObjectAxis);

                    // The folding axis is lengthened by vAxis at each end, tripling its length, so
                    // crossings just beyond the original ends are still found. Example: ends at 0
                    // and 10 along one line give a segment from -10 to 20.
                    Segment3D foldingObjectOrigAxis_Epsilon = new Segment3D(proceObj.OrigEdgeP1 - vAxis, proceObj.OrigEdgeP2 + vAxis);

                    Point3D origEdgeParentSide1Object_ProjOrigEdge1;
                    Point3D origEdgeParentSide1Object_ProjOrigEdge2;

                    foldingObjectOrigAxis_Epsilon.IntersectWith(parentSide1Object_OrigEdge1Plane, out origEdgeParentSide1Object_ProjOrigEdge1);
                    foldingObjectOrigAxis_Epsilon.IntersectWith(parentSide1Object_OrigEdge2Plane, out origEdgeParentSide1Object_ProjOrigEdge2);

                    // If either intersection point is null, the existing object is left as it is.
                    if (origEdgeParentSide1Object_ProjOrigEdge1 != null &&
                        origEdgeParentSide1Object_ProjOrigEdge2 != null)
                    {
                        // Direction, depth direction, angle, parent block name and radius are
                        // copied from the old object; only the two end points are new.
                        ProcSurfaceObject foldingSideObject = new ProcSurfaceObject(origEdgeParentSide1Object_ProjOrigEdge1,
                                                                                    origEdgeParentSide1Object_ProjOrigEdge2,
                                                                                    proceObj.Direction,
                                                                                    proceObj.DepthDirection,
                                                                                    proceObj.Angle,
                                                                                    proceObj.ParentBlockName,
                                                                                    proceObj.Radius,
                                                                                    false);
                        

                        foldingSideObject.FoldingObject = true;
                        foldingSideObject.ObjectName = sFoldingObjectName;
                        // CurrentBlock is set to this object's name before AdaptParentObject and
                        // CreateContours run on it.
                        ProcSurfaceObjectList.CurrentBlock = foldingSideObject.ObjectName;
                        // The direction length becomes radius times the value of
                        // GetCylindricalRadAngle. Example: radius 2 and a value of 1.5708 give a
                        // length of 3.1416.
                        foldingSideObject.Direction.Length = foldingSideObject.Radius * foldingSideObject.GetCylindricalRadAngle();
                        foldingSideObject.AdaptParentObject(true, false, false);
                        foldingSideObject.CreateContours();

                        // The rebuilt object goes into the same slot, so the indices of the other
                        // entries are unchanged.
                        ProcSurfaceObjectList.ProcSurfObj[iProcObject] = foldingSideObject;
                               
                    }
                }
            }

            return iResult;
        }


        /// <summary>
        /// Detecte chamfered border fold
        /// </summary>
        private bool DetectChamferedFold(ProcSurfaceObject parent, ProcSurfaceObject extrudedPartObject)
        {
            // Returns true only when both the parent and the extruded part have at least one
            // interior contour typed ChamferInterior or ChamferExterior; a missing match in either
            // list gives false. Both lists are scanned, and each scan stops at its first match.
            bool bBback = false;
            foreach (CustomContour intContour in parent.IntContour)
            {
                if (intContour.ContourType == ContourType.ChamferInterior ||
                    intContour.ContourType == ContourType.ChamferExterior)
                {
                    bBback = true;
                    break;
                }
            }
            bool bJupe = false;
            foreach (CustomContour intContour in extrudedPartObject.IntContour)
            {
                if (intContour.ContourType == ContourType.ChamferInterior ||
                    intContour.ContourType == ContourType.ChamferExterior)
                {
                    bJupe = true;
                    break;
                }
            }

            if (bBback)
            {
                return bJupe;
            }

            return false;
        }


        /// <summary>
        /// On cherche à classer la liste de CustomEdge origEdgeContour.Edges
        /// en différents sous listes.
        /// Une sous liste représente une liste de customEdges connexes.
        /// En sortie seul la liste la plus longue est 
        /// renvoyée, les autres une fois créées sont ajoutées aux intEdges
        /// </summary>
        private void DispactchInteriorExteriorEdges(List<CustomEdge> refEdges, out List<CustomEdge> extEdges, out List<CustomContour> intEdges)
        {
            // Both outputs are created before any grouping, so they are never null on return.
            double dTolerance = UserMode._dTolerance;

            extEdges = new List<CustomEdge>();
            intEdges = new List<CustomContour>();
            // Dans un premier temps, on fractionne la liste des CustomEdges refEdges 
            // en listes de customEdges connexes
            List<List<CustomEdge>> listCustomEdge = new List<List<CustomEdge>>();
            // Grouping is greedy and single-pass. Each edge joins the first group that holds any
            // edge with an endpoint within the tolerance of one of its own endpoints; otherwise it
            // starts a new group. Groups are never merged afterwards, so the result depends on
            // input order. Example: edges A, C, then B, where B touches both A and C, give the
            // groups {A, B} and {C}.
            foreach (CustomEdge edge in refEdges)
            {
                bool bFound = false;
                foreach (List<CustomEdge> lstEdge in listCustomEdge)
                {
                    foreach (CustomEdge edge2 in lstEdge)
                    {
                        if ((edge.P0).DistanceTo(edge2.P0) < dTolerance ||
                            (edge.P0).DistanceTo(edge2.P1) < dTolerance ||
                            (edge.P1).DistanceTo(edge2.P0) < dTolerance ||
                            (edge.P1).DistanceTo(edge2.P1) < dTolerance)
                        {
                            bFound = true;
                        }
                    }
                    if (bFound)
                    {
                        lstEdge.Add(edge);
                        break;
                    }
                }
                if (!bFound)
                {
                    List<CustomEdge> lstEdge = new List<CustomEdge>();
                    lstEdge.Add(edge);
                    listCustomEdge.Add(lstEdge);
                }
            }
            // The largest group becomes extEdges, and the strict comparison keeps the earliest
            // group on a tie. With empty input there are no groups, so extEdges stays an empty
            // list and intEdges holds no contours.
            int best = 0;
            int bestIndex = 0;
            for (int i = 0; i < listCustomEdge.Count; i++)
            {
                if (listCustomEdge[i].Count > best)
                {
                    best = listCustomEdge[i].Count;
                    bestIndex = i;
                }
            }

            for (int i = 0; i < listCustomEdge.Count; i++)
            {
                if (i == bestIndex)
                {
                    extEdges = listCustomEdge[i];
                }
                else
                {
                    // Each other group is wrapped in a Default contour whose Edges is the group
                    // list itself, not a copy.
                    CustomContour tmpContour = new CustomContour(ContourType.Default);
                    tmpContour.Edges = listCustomEdge[i];
                    intEdges.Add(tmpContour);
                }
            }
        }

        

        /// <summary>
        /// Samples the curves of a trimmed fold and maps them onto the unfolded
        /// plane to build a sub contour.
        /// </summary>
        private void ComputeSamplingForTrimedFold_SubContour(Segment3D startSeg, Segment3D endSeg, out CustomContour contour, Vector3D vY,
            double dRadius, Segment3D axis, List<ICurve> inCurves,
            double dYScaling, bool bHoleInFold = false)
        {
            // Each input curve is turned into points, and each point is mapped to the flat plane
            // as startSeg.P0, plus vY scaled to angle times dRadius times dYScaling, plus the
            // offset p returned by the CustomLib2D angle functions. The mapped points of one curve
            // become one edge of the contour, or extend the last one. Example: an angle of 0.5
            // with radius 5 and scaling 1 moves the point 2.5 along vY before p is added.
            contour = new CustomContour(ContourType.Default);

            double fPreviousAngle = 0.0;
            double fAngle;
            Point3D pPrevious = null;

            List<Point3D> pointList = new List<Point3D>();

            Vector3D axeDir = new Vector3D(startSeg.P1, startSeg.P0);
            axeDir.Normalize();

            List<ICurve> cListCurve = inCurves;
            // previousAngle starts at -1 for a hole in the fold and at 0 otherwise. It is passed
            // to every angle call and updated after each point, across curve boundaries.
            double previousAngle = bHoleInFold ? -1 : 0;
            double multiply_RAngle = 1;

            // Closed-pair mode applies only when there are exactly two curves and both report
            // IsClosed. In this mode circles become straight runs and the two curves are linked
            // into one loop further down.
            bool TTIsClosedCurve = cListCurve.Count() == 2 && cListCurve[0].IsClosed && cListCurve[1].IsClosed;
            // multiplicator_index is passed by reference to every angle call for all curves, so
            // its value carries from one curve to the next.
            int multiplicator_index = -1;

            for (int i = 0; i < cListCurve.Count(); i++)
            {
                pointList.Clear();

                List<Point3D> curvePoint = new List<Point3D>();

                ICurve c = cListCurve[i];

                bool TISClosedCurve = CustomLib2D.IsClosedCurve(c);

                // A closed curve is seeded with angle 0, while an open curve continues from the
                // angle where the previous open curve ended. The angle calls overwrite this seed,
                // so it only survives for a curve that yields no points.
                if (TISClosedCurve)
                {
                    // the lower bound of the radius
                    fAngle = 0;
                }
                else
                {
                    fAngle = fPreviousAngle;
                }

                Entity cEntity = cListCurve[i] as Entity;
                Vector3D p;

                // A Line contributes only its two end points, which the mapping turns into a
                // two-point line edge.
                if (cEntity.GetType().Name == "Line")
                {
                    var cLine = cEntity as Line;
                    pointList.Add(cLine.StartPoint);

                    pointList.Add(cLine.EndPoint);
                }
                else if ((cEntity.GetType().Name == "Arc") ||
                         (cEntity.GetType().Name == "Circle"))
                {

                    // Arc is handled through the Circle cast, so arcs and circles share this
                    // branch.
                    var cArc = cEntity as Circle;

                    // In closed-pair mode a circle is not sampled. It becomes a straight run of
                    // length 2 pi times dRadius times dYScaling along vY, anchored at its centre
                    // projected onto startSeg. The first circle runs forward from that point and
                    // the second runs back to it. Example: radius 2 and scaling 1 give a run of
                    // about 12.566. pointList stays empty, so the angle loop skips this curve.
                    if (TTIsClosedCurve && cEntity.GetType().Name == "Circle")
                    {
                        Vector3D vRY = vY.Clone() as Vector3D;
                        vRY.Length = 2.0 * Math.PI * dRadius * dYScaling;
                        Point3D pStart;
                        Point3D pEnd;
                        if (contour.Edges.Count == 0)
                        {
                            pStart = cArc.Center.ProjectTo(startSeg);
                            pEnd = pStart + vRY;
                        }
                        else
                        {
                            pEnd = cArc.Center.ProjectTo(startSeg);
                            pStart = pEnd + vRY;
                        }
                        curvePoint.Add(pStart);
                        curvePoint.Add(pEnd);
                    }
                    else
                    {
                        /**
                         * Divides the arc into 8 sections, making 9 points overall.
                         */
                        var _dt = cArc.Domain.Length / 8;
                        // The parameter step is one eighth of the domain, so the nine points are
                        // evenly spaced in parameter from the start point to the end point.
                        // Example: a domain of length 1.6 gives steps of 0.2.
                        pointList.Add(cArc.StartPoint);

                        pointList.Add(cArc.PointAt(cArc.Domain.t0 + ( _dt)));

                        pointList.Add(cArc.PointAt(cArc.Domain.t0 + (2.0 * _dt)));

                        pointList.Add(cArc.PointAt(cArc.Domain.t0 + (3.0 * _dt)));

                        pointList.Add(cArc.PointAt(cArc.Domain.t0 + (4.0 * _dt)));

                        pointList.Add(cArc.PointAt(cArc.Domain.t0 + (5.0 * _dt)));

                        pointList.Add(cArc.PointAt(cArc.Domain.t0 + (6.0 * _dt)));

                        pointList.Add(cArc.PointAt(cArc.Domain.t0 + (7.0 * _dt)));

                        pointList.Add(cArc.EndPoint);
                    }
                }
                else
                {
                    // Other curve types use their vertices, which Regen generates on the input
                    // curve with this object's tolerance when they are missing.
                    if (cEntity.Vertices == null)
                    {
                        cEntity.Regen(this._dTolerance);
                    }
                    for (int j = 0; j < cEntity.Vertices.Count(); j++)
                    {
                        pointList.Add(cEntity.Vertices[j]);
                    }
                }

                for (int k = 0; k < pointList.Count(); k++)
                {
                    Point3D c_point = pointList[k];
                    // /!\ For OffSet /!\, you must use Length = 1/(Rint +
                    // Thickness/2) /!\ With your calculation (Radius * Angle),
                    // your Inside Bend has always a length of 1 mm, and the
                    // OffSet is not good.
                    if (TISClosedCurve && !bHoleInFold)
                    {
                        /**
                         *  Are both the current point and the previous point 
                         *  on the bsplines?
                         */
                        CustomLib2D.GetAngleForClosedCurve(c_point, startSeg, axis, (k > 0) ? pointList[k - 1] : null, previousAngle, TISClosedCurve, out fAngle, out p, ref multiplicator_index);
                    }
                    else
                    {
                        // Open curves, and any curve in a hole, use GetAngle, which receives no
                        // previous point. Closed curves outside a hole use GetAngleForClosedCurve,
                        // which also receives the previous point of the same curve, or null for
                        // the first point.
                        CustomLib2D.GetAngle(c_point, startSeg, axis, previousAngle, TISClosedCurve, out fAngle, out p, ref multiplicator_index);
                       
                    }

                      fAngle *= multiply_RAngle; 

                    Vector3D vR = vY.Clone() as Vector3D;
                    // The angle becomes a distance along vY; p supplies the rest of the point's
                    // flat position.
                    vR.Length = fAngle * dRadius * dYScaling;
                    
                    curvePoint.Add(startSeg.P0 + vR + p);

                    pPrevious = c_point;
                    previousAngle = fAngle;
                }

                /**
                 *  Last closed curve extends past the starting point to be as long
                 *  as the inner curve.
                 */
                if (TTIsClosedCurve && i == 1)
                {
                    // For the second closed curve the points are reversed, except for a circle
                    // whose run is already built backwards. A line is added first to link the end
                    // of the first edge to this curve's first point.
                    if (cEntity.GetType().Name != "Circle")
                    {
                        curvePoint = MathUtils.InverseOrder(curvePoint);
                    }
                    contour.Edges.Add(new CustomEdge(EdgeType.Line,  contour.Edges[0].P1, curvePoint[0],  null));
                }

                // A two-point result extends the previous line edge when the two share the same or
                // opposite unit direction within _dTolerance. Only direction is compared, and the
                // merged edge runs from the old start to the new end. Example: (0,0)-(0,1)
                // followed by (0,1)-(0,3) becomes (0,0)-(0,3).
                if (curvePoint.Count == 2)
                {
                    if (contour.Edges.Count > 0 &&
                        contour.Edges.Last().IEdgeType == EdgeType.Line)
                    {
                        Vector3D vEdge = new Vector3D(contour.Edges.Last().P0, contour.Edges.Last().P1);
                        vEdge.Normalize();

                        Vector3D vEdgeComp = new Vector3D(curvePoint[0], curvePoint[1]);
                        vEdgeComp.Normalize();

                        if (CustomLib3D.DistanceTo(vEdge, vEdgeComp) < this._dTolerance ||
                            CustomLib3D.DistanceTo(vEdge, -1.0 * vEdgeComp) < this._dTolerance)
                        {
                            contour.Edges[contour.Edges.Count - 1] = new CustomEdge(EdgeType.Line, contour.Edges.Last().P0, curvePoint[1], null);
                        }
                        else
                        {
                            contour.Edges.Add(new CustomEdge(EdgeType.Line,  curvePoint[0], curvePoint[1],  null));
                        }
                    }
                    else
                    {
                        contour.Edges.Add(new CustomEdge(EdgeType.Line,  curvePoint[0], curvePoint[1],  null));
                    }
                }
                else
                {
                    // Any other point count, including three or more sampled points, becomes a
                    // single polyline edge.
                    contour.Edges.Add(new CustomEdge(curvePoint));
                }

                /**
                 *  Here's where it closes the curve. Connects last start end
                 *  point to the first closed curve's start point.
                 */
                if (TTIsClosedCurve && i == 1)
                {
                    // This closing line runs from the last mapped point back to the first edge's
                    // start, completing the loop of the closed pair.
                    contour.Edges.Add(new CustomEdge(EdgeType.Line,  curvePoint.Last(), contour.Edges[0].P0, null));
                }

                // Only open curves pass their final angle on as the seed for the next curve.
                if (!TISClosedCurve)
                {
                    fPreviousAngle = fAngle;
                }
            }

            // Edges are cleaned once, after every curve has been mapped.
            contour.CleanEdges();
        }
        #endregion
    }
}
