/*
 * Keeps a surface object's geometry consistent with its neighbours in the shared static list
 * ProcSurfaceObjectList.ProcSurfObj. It rebuilds the direction and depth vectors and the angle
 * from the parent found by ParentBlockName, or from the first parallel child when there is no
 * parent. It also mirrors an object onto its other sheet face and splices a point into the adapted
 * outer contour. Finally, it removes from chamfer contours the lines that lie on the bend edge.
 * Values are read or cloned from the related object at call time, so that object should be updated
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Entity = devDept.Eyeshot.Entities.Entity;
using Line = devDept.Eyeshot.Entities.Line;
using UnfoldSettings;

namespace UnfoldFileFormat
{
    public partial class ProcSurfaceObject
    {
        /// <summary>
        /// Updates the current vector information for the connected objects - used to adapt connected objects independantly
        /// </summary>
        public int UpdateDepthAndDirectionVectors()
        {
            int index;

            index = ProcSurfaceObjectList.getProcSurfObjIndex(ParentBlockName);

            // A negative index means the parent is not in the list, so this object is handled as
            // the main object. Its depth vector is the edge vector crossed with direction and
            // scaled to sheetThickness; a thickness of 2 gives a depth vector of length 2. It
            // still returns -1, even though depthDirection has been written.
            if (index < 0)
            {
                //<= 0 = Main Object
                depthDirection = Vector3D.Cross(new Vector3D(_origEdgeP1, _origEdgeP2), direction);
                depthDirection.Length = sheetThickness;
                return -1;
            }

            // A folding object builds its vectors from the parent's depth direction, rotated about
            // its own bend axis, instead of copying them.
            if (FoldingObject)
            {
                #region new algorithm for object calculation with input deviation                
                //FoldingObject Vector konnte in Winkelrichtung auf benamtes Blockobjekt starten und endet damit im Plus- oder Minusbereich.
                //Es ist somit zu pruefen, ob das DepthDirektion Vektor negativ zum Items von Super ist. Wenn nicht, liegt die Z-Achse 
                //vertauscht vor!
                Vector3D vTemp1 = ProcSurfaceObjectList.ProcSurfObj[index].DepthDirection.Clone() as Vector3D;
                // Both planes use vTemp1 as their normal, one through the parent's edge point and
                // one through this object's edge point. A Parallel result negates the parent's
                // depth vector before it is used below.
                Plane planeProcObj = new Plane(ProcSurfaceObjectList.ProcSurfObj[index].OrigEdgeP1, vTemp1);
                Plane planeProcFold = new Plane(_origEdgeP1, vTemp1);
                Segment3D segTemp = null;
                planeIntersectionType type = MathUtils.Intersection(planeProcObj, planeProcFold, out segTemp);

                if (type.Equals(planeIntersectionType.Parallel))
                {
                    vTemp1.Negate();
                }

                // The new direction is perpendicular to both the fold edge and the parent depth
                // vector. The new depth vector starts opposite to that parent depth vector.
                Vector3D dirNew = Vector3D.Cross(new Vector3D(_origEdgeP1, _origEdgeP2), vTemp1);
                Vector3D depthDirNew = -1 * vTemp1;
                Vector3D vTemp = -1 * vTemp1;
                // The edge is shifted by dRadius against vTemp1 to give the rotation axis. Both
                // vectors are turned about it by dAngle, which is converted from degrees to
                // radians.
                vTemp.Length = dRadius;
                Segment3D segLine01 = new Segment3D(_origEdgeP1 + vTemp, _origEdgeP2 + vTemp);
                Rotation rotAngle = new Rotation(dAngle * Math.PI / 180, segLine01.P0, segLine01.P1);
                dirNew.TransformBy(rotAngle);
                depthDirNew.TransformBy(rotAngle);

                // Direction length is Radius times the supplementary angle in radians. For
                // example, Radius 5 and Angle 90 give 5 * π/2 ≈ 7.854, and Angle 180 gives a zero
                // length.
                dirNew.Length = Radius * (Math.PI - Angle * Math.PI / 180);
                depthDirNew.Length = sheetThickness;
                direction = dirNew;
                depthDirection = depthDirNew;
                #endregion
            }
            else
            {
                //Direction of super object was used, not from child or antoher parent object, direction must be the opposite!
                //ParentBlockName represents parent name
                //Get Angle, Radius and Direction and reconstruct as calculated by the super object
                direction     = ProcSurfaceObjectList.ProcSurfObj[index].Direction.Clone() as Vector3D;
                depthDirection = ProcSurfaceObjectList.ProcSurfObj[index].DepthDirection.Clone() as Vector3D;
            }
            return 0;
        }

        public void Flip()
        {
            // Each contour is moved by the depth vector onto the opposite face and its winding is
            // reversed.
            extContourAdapt.Translate(depthDirection);
            extContourAdapt.Reverse();
            extContourOrig.Translate(depthDirection);
            extContourOrig.Reverse();
            foreach (CustomContour contour in intContour)
            {
                contour.Translate(depthDirection);
                contour.Reverse();
                // Interior and exterior variants of countersink, engraving, marking, chamfer and
                // tapping swap sides. Any other contour type keeps its value.
                if (contour.ContourType == ContourType.CounterSinkingInterior)
                    contour.ContourType = ContourType.CounterSinkingExterior;
                else if (contour.ContourType == ContourType.CounterSinkingExterior)
                    contour.ContourType = ContourType.CounterSinkingInterior;
                else if (contour.ContourType == ContourType.EngravingInterior)
                    contour.ContourType = ContourType.EngravingExterior;
                else if (contour.ContourType == ContourType.EngravingExterior)
                    contour.ContourType = ContourType.EngravingInterior;
                else if (contour.ContourType == ContourType.MarkingInterior)
                    contour.ContourType = ContourType.MarkingExterior;
                else if (contour.ContourType == ContourType.MarkingExterior)
                    contour.ContourType = ContourType.MarkingInterior;
                else if (contour.ContourType == ContourType.ChamferExterior)
                    contour.ContourType = ContourType.ChamferInterior;
                else if (contour.ContourType == ContourType.ChamferInterior)
                    contour.ContourType = ContourType.ChamferExterior;
                else if (contour.ContourType == ContourType.TappingInterior)
                    contour.ContourType = ContourType.TappingExterior;
                else if (contour.ContourType == ContourType.TappingExterior)
                    contour.ContourType = ContourType.TappingInterior;
            }

            // The edge endpoints are swapped as well as shifted, which keeps their order
            // consistent with the reversed contours. The parent edge selection gets the same
            // treatment.
            Point3D origEdgeP1Temp = _origEdgeP1.Clone() as Point3D;
            _origEdgeP1 = _origEdgeP2 + depthDirection;
            _origEdgeP2 = origEdgeP1Temp + depthDirection;
            
            origEdgeP1Temp = parentEdgeSelectedP1.Clone() as Point3D;
            parentEdgeSelectedP1 = parentEdgeSelectedP2 + depthDirection;
            parentEdgeSelectedP2 = origEdgeP1Temp + depthDirection;

            // Negation must follow all translations; negating first would move every contour and
            // point the wrong way.
            depthDirection.Negate();
            // Toggles between 0 and 1, and any value other than 0 becomes 0.
            _iProtectiveFilm = (_iProtectiveFilm == 0) ? 1 : 0;
        }

        public int UpdateAngle()
        {
            if (ParentBlockName != null)
            {
                // Returns -1 without touching dAngle when the named parent is not in the list.
                int index = ProcSurfaceObjectList.getProcSurfObjIndex(ParentBlockName);
                if (index < 0)
                    return -1;

                if (FoldingObject)
                {
                    // For a folding object the angle is measured between the negated parent
                    // direction and this object's direction, then converted to degrees.
                    // Perpendicular directions give 90, and identical directions give 180.
                    Vector3D vTemp1 = -1 * ProcSurfaceObjectList.ProcSurfObj[index].Direction;
                    Vector3D vTemp2 = Direction.Clone() as Vector3D;
                    vTemp1.Normalize();
                    vTemp2.Normalize();
                    double angle = CustomLib3D.AngleBetween(vTemp1, vTemp2);

                    dAngle = angle * 180 / Math.PI;
                }
                else
                {
                    // A non-folding object simply inherits the parent's Angle.
                    dAngle = ProcSurfaceObjectList.ProcSurfObj[index].Angle;
                }
            }
            else
            {
                //Get any child and calculate the angle
                int index = ProcSurfaceObjectList.GetFirstParallelChild(ProcSurfaceObjectList.getProcSurfObjIndex(sObjectName), false);
                if (index < 0)
                {
                    return -1; //Cannot be defined. However Objects must have at least one parent or one child object, if not - delete!
                }

                //Find thea angle relative to the direction vector of the parentsuper object and the parent
                ProcSurfaceObject procObt = ProcSurfaceObjectList.ProcSurfObj[index];
                if (procObt.FoldingObject)
                {
                    // This is the same degree calculation as the parent case, but against the
                    // child's direction.
                    Vector3D vTemp1 = -1 * ProcSurfaceObjectList.ProcSurfObj[index].Direction;
                    Vector3D vTemp2 = Direction.Clone() as Vector3D;
                    vTemp1.Normalize();
                    vTemp2.Normalize();
                    double angle = CustomLib3D.AngleBetween(vTemp1, vTemp2);

                    dAngle = angle * 180 / Math.PI;
                }
                else
                {
                    dAngle = ProcSurfaceObjectList.ProcSurfObj[index].Angle;
                }
            }

            return 0;
        }

        private void UpdateCustomContour(ref CustomContour contour, CompositeCurve ccurve)
        {
            // The caller's contour is replaced through ref by a new one built from the composite
            // curve.
            contour = new CustomContour();
            CustomEdge edge;
            foreach (var item in ccurve.CurveList)
            {
                Entity entity = (Entity)item;

                // Matching is on the exact runtime type name, so only Line and Arc entities become
                // edges and anything else is skipped.
                if (entity.GetType().Name.Equals("Line"))
                {
                    Line line = entity.Clone() as Line;
                    edge = new CustomEdge(0, line.StartPoint, line.EndPoint, null);
                    contour.AddEdge(edge);
                }
                else if (entity.GetType().Name.Equals("Arc"))
                {
                    Arc arc = entity.Clone() as Arc;
                    // An arc keeps its mid point so the edge is defined by three points; a line
                    // passes null instead.
                    edge = new CustomEdge(0, (arc).StartPoint, arc.EndPoint, arc.MidPoint);
                    contour.AddEdge(edge);
                }
            }
        }

        /// <summary>
        /// Is parent -> examines, if the object is a parent or not, only procSurfObj objects are used.
        /// </summary>
        /// <returns></returns>
        public bool IsParent()
        {
            // Linear scan of the whole list. Returns true as soon as any object names this one as
            // its parent.
            foreach (ProcSurfaceObject item in ProcSurfaceObjectList.ProcSurfObj)
            {
                if (item.ParentBlockName == ObjectName)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Hinzufügen eines Punktes zur CutTrajectory am Rand.
        /// </summary>
        /// <param name="bEdgeP1">Parenteinstiegs-Kante TRUE, ansonsten kommt die P2-Kante zur Anwendung.</param>
        /// <param name="newPoint">neuer Punkt, der übernommen werden soll.</param>
        public void AddEdgeP1orP2(bool bEdgeP1, Point3D newPoint)
        {
            // Point matching throughout uses the global tolerance instead of exact equality.
            double epsilon = UserMode._dTolerance;
            bool bFound = false;

            Point3D pTemp = bEdgeP1 ? _origEdgeP1 : _origEdgeP2;

            for (int i = 0; i < ExtContourAdapt.Edges.Count(); i++)
            {
                // An existing vertex counts only when an edge other than the first or last starts
                // at pTemp.
                if (i != 0 && i != ExtContourAdapt.Edges.Count() - 1 && ExtContourAdapt.Edges[i].P0.DistanceTo(pTemp) < epsilon)
                {
                    bFound = true;
                }
                //History proof! Point do not correspond with the edge
                else if (ExtContourAdapt.Edges[i].P0.DistanceTo(newPoint) < epsilon)
                {
                    // If any edge already starts at newPoint, nothing changes, so repeating a call
                    // with the same point does nothing.
                    return;
                }
            }

            if (bFound == true)
            {
                //replace third point
                for (int i = 0; i < ExtContourAdapt.Edges.Count(); i++)
                {
                    // An existing vertex is moved: every edge that starts at pTemp is shifted so
                    // that it starts at newPoint, keeping its own vector.
                    if (ExtContourAdapt.Edges[i].P0.DistanceTo(pTemp) < epsilon)
                    {
                        if (bEdgeP1)
                        {
                            Vector3D vEdgeP1P0 = new Vector3D(ExtContourAdapt.Edges[i].P0, ExtContourAdapt.Edges[i].P1);

                            //setup new vector to previous path
                            ExtContourAdapt.Edges[i].P1 = newPoint + vEdgeP1P0;

                            // The next edge's start follows the moved end, wrapping to edge 0
                            // after the last edge so the contour stays closed.
                            if (i == ExtContourAdapt.Edges.Count() - 1)
                            {
                                ExtContourAdapt.Edges[0].P0 = newPoint + vEdgeP1P0;
                            }
                            else
                            {
                                ExtContourAdapt.Edges[i + 1].P0 = newPoint + vEdgeP1P0;
                            }
                        }
                        else
                        {
                            // For P2 the edge two places back is adjusted. With 6 edges, i = 3
                            // gives index 1 and i = 1 wraps to index 5.
                            Vector3D vEdgeP1P0 = new Vector3D(ExtContourAdapt.Edges[i - 1].P1, ExtContourAdapt.Edges[i - 1].P0);
                            int indexP1 = (i > 1) ? i - 2 : ExtContourAdapt.Edges.Count() - 2 + i;

                            ExtContourAdapt.Edges[indexP1].P1 = newPoint + vEdgeP1P0;
                        }

                        //Put in new point where edge was found!
                        ExtContourAdapt.Edges[i].P0 = newPoint.Clone() as Point3D;
                    }
                    else if (ExtContourAdapt.Edges[i].P1.DistanceTo(pTemp) < epsilon)
                    {
                        if (!bEdgeP1)
                        {
                            Vector3D vEdgeP1P0 = new Vector3D(ExtContourAdapt.Edges[i].P1, ExtContourAdapt.Edges[i].P0);
                            ExtContourAdapt.Edges[i].P0 = newPoint + vEdgeP1P0;
                        }
                        ExtContourAdapt.Edges[i].P1 = newPoint.Clone() as Point3D;
                    }
                }
            }
            else
            {
                //new points!
                List<CustomEdge> newCustomEdgeList = new List<CustomEdge>();

                //EdgeP1
                if (bEdgeP1)
                {
                    //Previous Edge
                    for (int i = 0; i < ExtContourAdapt.Edges.Count(); i++)
                    {
                        CustomEdge customEdge = ExtContourAdapt.Edges[i];

                        // For P1 the first edge is split. It becomes P0 to newPoint, then newPoint
                        // to newPoint plus the original first-edge vector, and the second edge is
                        // re-joined to that end. The edge count grows by one, and at least two
                        // edges are needed.
                        if (i == 0)
                        {
                            Vector3D vEdgeP1P0 = new Vector3D(ExtContourAdapt.Edges[0].P0, ExtContourAdapt.Edges[0].P1);
                            //rerouting!
                            newCustomEdgeList.Add(new CustomEdge(0, customEdge.P0, newPoint, null));
                            newCustomEdgeList.Add(new CustomEdge(0, newPoint, newPoint + vEdgeP1P0, null));

                            //Setup new connection to _OrigEdgeP2
                            ExtContourAdapt.Edges[i + 1].P0 = newPoint + vEdgeP1P0;
                        }
                        else
                        {
                            newCustomEdgeList.Add(customEdge);
                        }
                    }
                }
                else
                {
                    //Previous Edge
                    for (int i = 0; i < ExtContourAdapt.Edges.Count(); i++)
                    {
                        CustomEdge customEdge = ExtContourAdapt.Edges[i];

                        // For P2, work happens at the last edge. The edge two back in the new list
                        // ends at newPoint plus the previous edge's reversed vector. The edge
                        // before the last is replaced by a segment to newPoint, and a segment from
                        // newPoint to the last edge's start is added. The count grows by one, and
                        // at least three edges are needed.
                        if (i == ExtContourAdapt.Edges.Count() - 1)
                        {
                            Vector3D vEdgeP1P0 = new Vector3D(ExtContourAdapt.Edges[i - 1].P1, ExtContourAdapt.Edges[i - 1].P0);

                            newCustomEdgeList[i - 2].P1 = newPoint + vEdgeP1P0;

                            newCustomEdgeList[i - 1] = new CustomEdge(0, newPoint + vEdgeP1P0, newPoint, null);
                            newCustomEdgeList.Add(new CustomEdge(0, newPoint, customEdge.P0, null));
                            newCustomEdgeList.Add(customEdge);
                        }
                        else
                        {
                            newCustomEdgeList.Add(customEdge);
                        }
                    }
                }

                // The rebuilt list replaces the edges only in the insertion case; the move case
                // edits edges in place.
                ExtContourAdapt.Edges = newCustomEdgeList;
            }
        }

        public int UpdateChamferInformations()
        {
            // The object named "object0" is skipped and reports success.
            if (ObjectName == "object0") //Main - return
                return 0;

            ProcSurfaceObject procSurfaceObjParent = this.GetParent();
            Line lineOrientation;


            // The unit edge vector is used to find chamfer lines parallel to the edge, in either
            // direction.
            Vector3D vectorLineOrient = new Vector3D(OrigEdgeP1, OrigEdgeP2);
            vectorLineOrient.Normalize();

            if (procSurfaceObjParent != null)
            {
                // When the object is not interior-parent oriented, the reference line is moved
                // back by the parent's depth vector so it lies on the parent face where the
                // matching contours are.
                if (IsInteriorParentOriented())
                {
                    lineOrientation = new Line(OrigEdgeP1, OrigEdgeP2);
                }
                else
                {
                    Point3D pTemp01 = OrigEdgeP1 - procSurfaceObjParent.DepthDirection;
                    Point3D pTemp02 = OrigEdgeP2 - procSurfaceObjParent.DepthDirection;

                    lineOrientation = new Line(pTemp01, pTemp02);
                }


                // The parent's chamfer contours are cleaned first, then this object's own contours
                // against the unshifted edge. The method always returns 0.
                UpdateChamferInformationsSub(procSurfaceObjParent, vectorLineOrient, lineOrientation);
            }

            lineOrientation = new Line(OrigEdgeP1, OrigEdgeP2);
            UpdateChamferInformationsSub(this, vectorLineOrient, lineOrientation);
            return 0;
        }

        private int UpdateChamferInformationsSub(ProcSurfaceObject obj, Vector3D vRef01, Line lineRef)
        {
            double dTol = UnfoldSettings.UserMode._dTolerance;
            Vector3D vDirectionTemp;
            CustomContour contourTemp;

            List<CustomContour> lstContourTemp = new List<CustomContour>();
            List<ICurve> lstCurves = new List<ICurve>();

            // Every contour is copied into the new list, and only chamfer contours may be rebuilt.
            for (int i = 0; i < obj.IntContour.Count; i++)
            {
                contourTemp = obj.IntContour[i];
                if (contourTemp.ContourType == ContourType.ChamferInterior || contourTemp.ContourType == ContourType.ChamferExterior)
                {
                    lstCurves.Clear();
                    bool bIsInRefPlane = false;

                    for (int j = 0; j < contourTemp.CompositeCurve.CurveList.Count; j++)
                    {
                        //Get parallel Object and find the choosen contour for application of the positions 
                        ICurve curveTemp = contourTemp.CompositeCurve.CurveList[j];
                        // Only curves whose runtime type name is Line are tested, so arcs are
                        // always kept.
                        if (curveTemp.GetType().Name == "Line")
                        {
                            //Vector for compare with reference direction for current object
                            vDirectionTemp = new Vector3D(curveTemp.StartPoint, curveTemp.EndPoint);
                            vDirectionTemp.Normalize();
                            // Unit vectors closer than the tolerance, directly or with one
                            // negated, count as parallel to the reference edge.
                            if (CustomLib3D.DistanceTo(vRef01, vDirectionTemp) < dTol || CustomLib3D.DistanceTo(vRef01, -1 * vDirectionTemp) < dTol)
                            {
                                //Intersection in reference plane?
                                Point3D[] ptsI = CustomLib2D.Intersection(lineRef, curveTemp, 0.0001);
                                // Exactly three intersection points are taken to mean the line
                                // lies on the reference line, so the curve is dropped.
                                if (ptsI != null && ptsI.Count() == 3)
                                {
                                    bIsInRefPlane = true; //level of the reference line is recognized --> adopt position to all
                                    curveTemp = null;
                                }
                                else
                                {
                                    Segment3D seg01 = new Segment3D(lineRef.StartPoint, lineRef.EndPoint);
                                    // Otherwise a line whose start point lies within 0.4 times
                                    // this object's direction length of the reference segment is
                                    // also dropped. A length of 7.854 gives a limit of about 3.14.
                                    // This uses this object's direction even when obj is the
                                    // parent.
                                    if (curveTemp.StartPoint.ProjectTo(seg01).DistanceTo(curveTemp.StartPoint) < direction.Length * 0.4)
                                    {
                                        bIsInRefPlane = true; //level of the reference line is recognized --> adopt position to all
                                        curveTemp = null;
                                    }
                                }
                            }
                        }

                        //not null, yes -> stays in different level, do not adopt
                        if (curveTemp != null)
                            lstCurves.Add(curveTemp);
                    }

                    // The contour is rebuilt from the remaining curves only when at least one line
                    // matched; otherwise the original contour is kept unchanged.
                    if (bIsInRefPlane)
                    {
                        contourTemp = new CustomContour(lstCurves, contourTemp.ContourType);
                    }
                }
                lstContourTemp.Add(contourTemp);
            }

            // The object's interior contour list is replaced as a whole. The method always returns
            // 0.
            obj.IntContour = lstContourTemp;

            return 0;
        }
    }
}
