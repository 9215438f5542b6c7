/*
 * Works out unfolding geometry for sheet panels and bends kept in the shared static list
 * ProcSurfaceObjectList.ProcSurfObj. GetEpure turns a measure point on a bend into a 3D point,
 * using the folding object before a panel or the first parallel child after it. ComputeAngleXY and
 * ComputeXY build a target vector from two dimensions along a direction and a depth direction,
 * then measure its angle to the reversed parent direction. ComputeXY also rotates, and writes back
 * angles, directions and edge points on the current, side and child objects, so later calls see
 * the changed geometry. ComputeAngleD14DX gets a bend angle from two dimensions and the sheet
 * thickness, with the formula chosen by UserMode.EDesignMode, bNegate0 and the measure points.
 */
using devDept.Geometry;
using System;
using System.Linq;
using UnfoldSettings;

namespace UnfoldFileFormat
{
    public static partial class MathUtils
    {
        // méthode ComputeAngleXY pour la compatibilité avec devdept, renvoi un double sans vector3D
        public static double ComputeAngleXY(int iCurrentObject, MeasureCustom mcMeasure1, MeasureCustom mcMeasure2,
            double dDim0, double dDim1,
            double dSheetThickness)
        {
            // Returns the angle in radians between the reversed parent direction and the vector
            // dDim0·direction + dDim1·depth direction, less a thickness correction. It writes
            // nothing to the shared list. It returns 0 when the index is out of range or no parent
            // direction can be found.
            double dRadAngle = 0.0;
            double doubletmp = 0.0;
            // An out-of-range index skips all work, so the method returns 0.0.
            if (iCurrentObject > -1 && iCurrentObject < ProcSurfaceObjectList.ProcSurfObj.Count())
            {
                double dTolerance = UserMode._dTolerance;

                ProcSurfaceObject currentObject = ProcSurfaceObjectList.ProcSurfObj[iCurrentObject];

                Vector3D vDir, vDepthDir;

                // In PONT3P mode the axes are the fixed negative Y and Z axes. Otherwise the
                // object's vectors are cloned so that setting Length below leaves the stored
                // Direction and DepthDirection unchanged.
                if (UserMode.EDesignMode == ModeType.PONT3P)
                {
                    vDir = -1 * Vector3D.AxisY;
                    vDepthDir = -1 * Vector3D.AxisZ;
                }
                else
                {
                    vDir = currentObject.Direction.Clone() as Vector3D;
                    vDepthDir = currentObject.DepthDirection.Clone() as Vector3D;
                }

                bool isInterior = true;

                // Both planes use the current depth direction as their normal, so they are
                // parallel. They come out Coplanar only when the two edge origins lie in one plane
                // perpendicular to that depth, and that case counts as exterior.
                int iFirstParallelChild = ProcSurfaceObjectList.GetFirstParallelChild(iCurrentObject, currentObject.FoldingObject);
                if (iFirstParallelChild > -1)
                {
                    Plane pl = new Plane(currentObject.OrigEdgeP1, currentObject.DepthDirection);
                    Plane plChild = new Plane(ProcSurfaceObjectList.ProcSurfObj[iFirstParallelChild].OrigEdgeP1, currentObject.DepthDirection);
                    Segment3D commonLine = null;
                    planeIntersectionType iType = Intersection(pl, plChild, out commonLine);

                    isInterior = (iType != planeIntersectionType.Coplanar);
                }
                MeasurePoint mpStart;
                MeasurePoint mpEnd;

                // On the exterior side the End measure points are swapped to their opposite with
                // MeasureChange.Invert before they are compared with the Start point below.
                if (!isInterior)
                {
                    mpStart = MeasureChange.Invert(mcMeasure1.End);
                    mpEnd = MeasureChange.Invert(mcMeasure2.End);
                }
                else
                {
                    mpStart = mcMeasure1.End;
                    mpEnd = mcMeasure2.End;
                }
                Point3D pStart = GetEpure(currentObject, true, mcMeasure1.Start);
                Point3D pMidStart = GetEpure(currentObject, false, mpStart);
                Point3D pEnd = GetEpure(currentObject, true, mcMeasure2.Start);
                Point3D pMidEnd = GetEpure(currentObject, false, mpEnd);

                // Worked example in PONT3P mode: dDim0 = 3 and dDim1 = 4 give vFinal = (0, -3,
                // -4), length 5. vFinal equals the two scaled vectors added together, so pStart
                // does not change its direction.
                vDir.Length = dDim0;

                // The correction applies only when the start point differs from the (possibly
                // inverted) end point. For example, thickness 2 and dDim1 = 4 give sinh(0.5) ≈
                // 0.521 rad, which is subtracted from the angle.
                if (mcMeasure1.Start != mpStart)
                {
                    doubletmp = Math.Sinh(dSheetThickness / dDim1);
                }
                vDepthDir.Length = dDim1;

                Point3D pEndPoint = pStart + vDir + vDepthDir;

                Vector3D vFinal = new Vector3D(pStart, pEndPoint);

                Vector3D vParentDir = null;
                // A root object with no parent name measures against its first parallel child. Any
                // other object measures against its named parent. Both directions are reversed.
                if (currentObject.ParentBlockName == null)
                {
                    if (iFirstParallelChild > -1)
                    {
                        vParentDir = -1 * ProcSurfaceObjectList.ProcSurfObj[iFirstParallelChild].Direction;
                    }
                }
                else
                {
                    int iParentCOIndex = ProcSurfaceObjectList.getProcSurfObjIndex(currentObject.ParentBlockName);
                    if (iParentCOIndex > -1)
                    {
                        vParentDir = -1 * ProcSurfaceObjectList.ProcSurfObj[iParentCOIndex].Direction;
                    }
                }
                if (vParentDir != null)
                {
                    Vector3D vClone1 = vParentDir.Clone() as Vector3D;
                    Vector3D vClone2 = vFinal.Clone() as Vector3D;
                    dRadAngle = CustomLib3D.AngleBetween(vClone1, vClone2) - doubletmp;
                }
            }
            return dRadAngle;
        }

        /// <summary>
        /// Like ComputeAngleXY, but it returns the angle through dRadAngle and a direction through
        /// vDirection. It rotates the reversed parent direction by that angle about the bend edge,
        /// then rewrites the Angle, Direction, DepthDirection, OrigEdgeP1/P2 and Cota_startFace of
        /// the current, parent, side and child objects. vDirection stays null and dRadAngle stays 0
        /// unless a parent direction is found.
        /// </summary>
        public static int ComputeXY(int iCurrentObject, MeasureCustom mcMeasure1, MeasureCustom mcMeasure2,
                                            double dDim0, double dDim1,
                                            double dSheetThickness,
                                            out double dRadAngle,
                                            out Vector3D vDirection)
        {
            // iRet is never reassigned, so the method always returns 0.
            int iRet = 0;

            dRadAngle = 0.0; 
            vDirection = null;
            Vector3D vNormal = null;
            double dAngleCorrection = 0.0;

            if (iCurrentObject > -1 && iCurrentObject < ProcSurfaceObjectList.ProcSurfObj.Count())
            {
                double dTolerance = UserMode._dTolerance;

                ProcSurfaceObject currentObject = ProcSurfaceObjectList.ProcSurfObj[iCurrentObject];
                
                // The original edge vector is the rotation axis, and it keeps the edge length when
                // the edges are rebuilt around new origins below.
                Vector3D vAxis = new Vector3D(currentObject.OrigEdgeP1, currentObject.OrigEdgeP2);                
                Vector3D vDepthDir = currentObject.GetParentOrientedDepthDirection();
                int iParentIdx = ProcSurfaceObjectList.getProcSurfObjIndex(currentObject.ParentBlockName);

                ProcSurfaceObject currentObjectSide1 = null;
                int iSide1;
                // A folding object's side panel is the next list entry, but only if that entry
                // names the folding object as its parent. Otherwise it is -1 and null. A plain
                // panel is its own side.
                if (currentObject.FoldingObject)
                {
                    iSide1 = (iCurrentObject + 1 < ProcSurfaceObjectList.ProcSurfObj.Count() && ProcSurfaceObjectList.ProcSurfObj[iCurrentObject + 1].ParentBlockName == currentObject.ObjectName) ? iCurrentObject + 1 : -1;
                    currentObjectSide1 = iSide1 == -1 ? null : ProcSurfaceObjectList.ProcSurfObj[iSide1];
                }
                else
                {
                    currentObjectSide1 = currentObject;
                    iSide1 = iCurrentObject;
                }
                if (iSide1 > -1)
                {
                    MeasureChangeList.GetMeasureByExtrudeObjName(ProcSurfaceObjectList.ProcSurfObj[iSide1].ObjectName);
                }

                Vector3D vMouvBaseDir, vMouvBaseDepthDir;
                // Unlike ComputeAngleXY, PONT3P mode here uses the positive Y and Z axes.
                if (UserMode.EDesignMode == ModeType.PONT3P)
                {
                    vMouvBaseDir = 1 * Vector3D.AxisY;
                    vMouvBaseDepthDir = 1 * Vector3D.AxisZ;
                }
                else
                {
                    vMouvBaseDir = currentObject.Direction.Clone() as Vector3D;
                    vMouvBaseDepthDir = currentObject.DepthDirection.Clone() as Vector3D;
                }

                ProcSurfaceObject currentObjectSide2 = null;
                int iFirstParallelChild = ProcSurfaceObjectList.GetFirstParallelChild(iCurrentObject, currentObject.FoldingObject);
                bool isInterior = true;

                if (iFirstParallelChild > -1)
                {
                    // Détermination de l'orientation interieur / exterieur de la tole
                    currentObjectSide2 = ProcSurfaceObjectList.ProcSurfObj[iFirstParallelChild];
                    // The interior test matches ComputeAngleXY, but it is built from side 1's edge
                    // origin and depth direction.
                    Plane pl = new Plane(currentObjectSide1.OrigEdgeP1, currentObjectSide1.DepthDirection);
                    Plane plChild = new Plane(currentObjectSide2.OrigEdgeP1, currentObjectSide1.DepthDirection);
                    Segment3D commonLine = null;
                    planeIntersectionType iType = Intersection(pl, plChild, out commonLine);

                    isInterior = (iType != planeIntersectionType.Coplanar);
                }

                MeasurePoint mpStart;
                MeasurePoint mpEnd;

                if (!isInterior)
                {
                    mpStart = MeasureChange.Invert(mcMeasure1.End);
                    mpEnd = MeasureChange.Invert(mcMeasure2.End);
                }
                else
                {
                    mpStart = mcMeasure1.End;
                    mpEnd = mcMeasure2.End;
                }
                Point3D pStart = GetEpure(currentObject, true, mcMeasure1.Start);
                Point3D pMidStart = GetEpure(currentObject, false, mpStart);
                Point3D pEnd = GetEpure(currentObject, true, mcMeasure2.Start);
                Point3D pMidEnd = GetEpure(currentObject, false, mpEnd);

                vMouvBaseDir.Length = dDim0;
                vMouvBaseDepthDir.Length = dDim1;

                Point3D pEndPoint = pStart + vMouvBaseDir + vMouvBaseDepthDir;
                Vector3D vFinal = new Vector3D(pStart, pEndPoint);

                // The sign follows the start point. For example, thickness 2 and |vFinal| = 5 give
                // sinh(0.4) ≈ 0.411, which is subtracted for an EpureINT start and added
                // otherwise.
                if (mcMeasure1.Start != mpStart)
                {
                    dAngleCorrection = mcMeasure1.Start == MeasurePoint.EpureINT
                        ? -1 * Math.Sinh(dSheetThickness / vFinal.Length)
                        : Math.Sinh(dSheetThickness / vFinal.Length);
                }

                Vector3D vParentDir = null;
                if (currentObject.ParentBlockName == null)
                {
                    if (iFirstParallelChild > -1)
                    {
                        vParentDir = -1 * ProcSurfaceObjectList.ProcSurfObj[iFirstParallelChild].Direction;
                    }
                }
                else if (iParentIdx > -1)
                {
                    vParentDir = -1 * ProcSurfaceObjectList.ProcSurfObj[iParentIdx].Direction;
                }

                Point3D pSide1Origin = null;
                double dProjectedLength = 0.0;
                if (vParentDir != null)
                {
                    Vector3D vClone1 = vParentDir.Clone() as Vector3D;
                    Vector3D vClone2 = vFinal.Clone() as Vector3D;
                    // The angle is taken between unit vectors. The rotation axis passes through
                    // pStart along the edge, so vDirection is the unit parent direction turned by
                    // dRadAngle.
                    vClone1.Normalize();
                    vClone2.Normalize();
                    dRadAngle = CustomLib3D.AngleBetween(vClone1, vClone2) + dAngleCorrection;

                    Rotation rotation = new Rotation(dRadAngle, pStart - vAxis, pStart + vAxis);
                    vDirection = vClone1.Clone() as Vector3D;
                    vDirection.TransformBy(rotation);

                    // The new depth direction is perpendicular to both the edge and the new
                    // direction, and its length is set to the sheet thickness.
                    vNormal = Vector3D.Cross(vAxis, vDirection);
                    vNormal.Length = dSheetThickness;

                    // dProjectedLength is the part of the target offset that lies along the new
                    // direction. It is the base length that is trimmed further down.
                    Segment3D sDirection = new Segment3D(pStart, pStart + vDirection);
                    Point3D pProjected = pEndPoint.ProjectTo(sDirection);
                    dProjectedLength = pStart.DistanceTo(pProjected);

                    double dAngleDeg = dRadAngle * 180 / Math.PI;
                    double dTotalModifSide2Mesure1 = 0.0;

                    if (iParentIdx > -1)
                    {
                        ProcSurfaceObject currentParentObject = ProcSurfaceObjectList.ProcSurfObj[iParentIdx];
                        MeasureChangeList.GetMeasureByExtrudeObjName(currentParentObject.ObjectName);
                        // The start-face value 5 is set on both the parent and the current object.
                        // The angle is stored in degrees before GetEpure is called again.
                        currentParentObject.Cota_startFace = 5;
                        currentObject.Cota_startFace = 5;

                        currentObject.Angle = dAngleDeg;

                        // Since pStart was computed, only currentObject.Angle has changed, and
                        // GetEpure reads that angle only when currentObject is itself a folding
                        // object. So vTransDirPoint3d is the shift of the start point caused by
                        // the new angle, and it is zero for a plain panel.
                        Point3D pStartside1 = GetEpure(currentObject, true, mcMeasure1.Start);
                        Vector3D vTransDirPoint3d = new Vector3D(pStartside1, pStart);

                        // binterior uses the same set of interior measure points (EpureINT,
                        // MidINT, Radius) that GetEpure treats as lying on the edge rather than
                        // offset by the depth.
                        bool binterior = mcMeasure1.Start == MeasurePoint.EpureINT || mcMeasure1.Start == MeasurePoint.MidINT || mcMeasure1.Start == MeasurePoint.Radius;

                        Point3D pSide1Start = null;
                        Point3D pSide1End = null;
                        // The child epure points of the parent bend are moved by the same shift.
                        // This call also overwrites iFirstParallelChild through its out parameter.
                        Point3D pSide2Start = GetChildEpure(iParentIdx, binterior ? MeasurePoint.MidINT : MeasurePoint.MidEXT, out pSide1Start, out pSide1End, out iFirstParallelChild);

                        pSide2Start += vTransDirPoint3d;
                        pSide1Start += vTransDirPoint3d;
                        pSide1End += vTransDirPoint3d;

                        // The current object first gets the unit-length direction. If it is its
                        // own side 1, the lengthened direction written at the end replaces it.
                        ProcSurfaceObjectList.ProcSurfObj[iCurrentObject].Direction = vDirection.Clone() as Vector3D;

                        dTotalModifSide2Mesure1 = pSide2Start.DistanceTo(pSide1End);

                        // On the exterior side the origin is moved back by the parent-oriented
                        // depth. The edge is rebuilt as origin ± half the original edge vector,
                        // which keeps its length and orientation.
                        pSide1Origin = binterior ? pSide1Start : pSide1Start - vDepthDir;
                        currentObject.OrigEdgeP1 = pSide1Origin - 0.5 * vAxis;
                        currentObject.OrigEdgeP2 = pSide1Origin + 0.5 * vAxis;

                        if (currentObjectSide1 != null)
                        {
                            // Side 1's edge is centred on the shifted side-1 end point. On the
                            // exterior side it is also offset by -vNormal, one thickness against
                            // the new depth.
                            currentObjectSide1.OrigEdgeP1 = binterior ? pSide1End - 0.5 * vAxis : pSide1End - 0.5 * vAxis - vNormal;
                            currentObjectSide1.OrigEdgeP2 = binterior ? pSide1End + 0.5 * vAxis : pSide1End + 0.5 * vAxis - vNormal;
                        }
                    }

                    double dTotalModifSide1Mesure2 = 0.0;
                    if (currentObjectSide1 != null)
                    {
                        currentObjectSide1.Angle = dRadAngle * 180 / Math.PI;
                        currentObjectSide1.Direction = vDirection.Clone() as Vector3D;
                        currentObjectSide1.DepthDirection = vNormal.Clone() as Vector3D;

                        if (currentObjectSide2 != null)
                        {
                            Point3D pPointExtSide1 = null;
                            Point3D pStart2 = null;
                            Point3D pEnd2 = null;
                            // The child's angle is refreshed before GetChildEpure reads side 1's
                            // geometry. The gap between the returned point and pStart2 is the
                            // second trim.
                            currentObjectSide2.UpdateAngle();
                            pPointExtSide1 = GetChildEpure(iSide1, mcMeasure1.End, out pStart2, out pEnd2, out iFirstParallelChild);
                            dTotalModifSide1Mesure2 = pStart2.DistanceTo(pPointExtSide1);
                            currentObjectSide2.Cota_startFace = 5;
                        }
                    }

                    if (vDirection != null)
                    {
                        // Worked example: a projected length of 5 with trims of 0.5 and 0.3 gives
                        // a direction of length 4.2. That length is returned in vDirection and
                        // copied to side 1.
                        vDirection.Length = dProjectedLength - dTotalModifSide2Mesure1 - dTotalModifSide1Mesure2;
                        if (currentObjectSide1 != null)
                        {
                            currentObjectSide1.Direction = vDirection.Clone() as Vector3D;
                        }
                    }
                }
            }
            return iRet;
        }

        /// <summary>
        /// Returns the 3D point for measure point mp. With bStart it is placed on the bend that
        /// starts the object, and without it on the bend after the object's panel. When there is no
        /// such bend, it is the edge midpoint, offset for exterior points. A measure point with no
        /// matching branch leaves the result null, as does a null object.
        /// </summary>
        public static Point3D GetEpure(ProcSurfaceObject currentObject, bool bStart, MeasurePoint mp)
        {
            Point3D pRet = null;

            if (currentObject != null)
            {
                if (bStart)
                {
                    ProcSurfaceObject parentCurrentObject = null;
                    // The start bend is the object itself when it folds. Otherwise it is its
                    // parent, but only if that parent is a folding object.
                    if (currentObject.FoldingObject)
                    {
                        parentCurrentObject = currentObject;
                    }
                    else
                    {
                        int parentIndex = currentObject.ParentBlockName != null ? ProcSurfaceObjectList.getProcSurfObjIndex(currentObject.ParentBlockName) : -1;
                        if (parentIndex > -1 &&
                            ProcSurfaceObjectList.ProcSurfObj[parentIndex].FoldingObject)
                        {
                            parentCurrentObject = ProcSurfaceObjectList.ProcSurfObj[parentIndex];
                        }
                    }

                    // With no bend, interior points (EpureINT, MidINT, Radius) sit at the edge
                    // midpoint, and every other point is moved by DepthDirection.
                    if (parentCurrentObject == null)
                    {
                        pRet = (mp == MeasurePoint.EpureINT || mp == MeasurePoint.MidINT || mp == MeasurePoint.Radius)
                          ? new Segment3D(currentObject.OrigEdgeP1, currentObject.OrigEdgeP2).MidPoint
                          : new Segment3D(currentObject.OrigEdgeP1, currentObject.OrigEdgeP2).MidPoint + currentObject.DepthDirection;
                    }
                    else
                    {
                        Point3D pStart;
                        Vector3D vDir;

                        // Each bend computation uses the folding object's edge as the axis, its
                        // Angle converted from degrees to radians, its Radius and its
                        // parent-oriented depth. Radius is the axis midpoint itself.
                        Segment3D sAxis = new Segment3D(parentCurrentObject.OrigEdgeP1, parentCurrentObject.OrigEdgeP2);
                        Vector3D vDepthDir = parentCurrentObject.GetParentOrientedDepthDirection();
                        if (mp == MeasurePoint.EpureINT)
                        {
                            pRet = ComputeEpureINT(sAxis, (parentCurrentObject.Angle * Math.PI / 180), parentCurrentObject.Radius, vDepthDir, out pStart, out vDir);
                        }
                        else if (mp == MeasurePoint.EpureEXT)
                        {
                            pRet = ComputeEpureEXT(sAxis, (parentCurrentObject.Angle * Math.PI / 180), parentCurrentObject.Radius, vDepthDir, out pStart, out vDir);
                        }
                        else if (mp == MeasurePoint.MidEXT)
                        {
                            pRet = ComputeMilieuEXT(sAxis, (parentCurrentObject.Angle * Math.PI / 180), parentCurrentObject.Radius, vDepthDir, out pStart, out vDir);
                        }
                        else if (mp == MeasurePoint.MidINT)
                        {
                            pRet = ComputeMilieuINT(sAxis, (parentCurrentObject.Angle * Math.PI / 180), parentCurrentObject.Radius, vDepthDir, out pStart, out vDir);
                        }
                        else if (mp == MeasurePoint.Radius)
                        {
                            pRet = sAxis.MidPoint;
                        }
                        else if (mp == MeasurePoint.TanEXT)
                        {
                            pRet = ComputeTanEXT(sAxis, (parentCurrentObject.Angle * Math.PI / 180), parentCurrentObject.Radius, vDepthDir, out pStart, out vDir);
                        }
                    }
                }
                else
                {
                    // For the end side, a folding object uses its side panel, which is the next
                    // list entry parented to it. A plain panel uses itself. If there is no such
                    // panel, the result stays null.
                    ProcSurfaceObject parentCurrentObject = null;
                    if (currentObject.FoldingObject)
                    {
                        int index = ProcSurfaceObjectList.getProcSurfObjIndex(currentObject.ObjectName);
                        int iAddPanel = ((index + 1 < ProcSurfaceObjectList.ProcSurfObj.Count()) && (ProcSurfaceObjectList.ProcSurfObj[index + 1].ParentBlockName == currentObject.ObjectName)) ? index + 1 : -1;
                        if (iAddPanel > -1)
                        {
                            parentCurrentObject = ProcSurfaceObjectList.ProcSurfObj[iAddPanel];
                        }
                    }
                    else
                    {
                        parentCurrentObject = currentObject;
                    }

                    if (parentCurrentObject != null)
                    {
                        int index = ProcSurfaceObjectList.getProcSurfObjIndex(parentCurrentObject.ObjectName);
                        // If the panel has no parallel child, the end point is the edge midpoint
                        // moved by Direction, plus DepthDirection for exterior points.
                        int iFirst = ProcSurfaceObjectList.GetFirstParallelChild(index, false);
                        if (iFirst < 0)
                        {
                            pRet = (mp == MeasurePoint.EpureINT || mp == MeasurePoint.MidINT || mp == MeasurePoint.Radius)
                          ? new Segment3D(parentCurrentObject.OrigEdgeP1, parentCurrentObject.OrigEdgeP2).MidPoint + parentCurrentObject.Direction
                          : new Segment3D(parentCurrentObject.OrigEdgeP1, parentCurrentObject.OrigEdgeP2).MidPoint + parentCurrentObject.Direction + parentCurrentObject.DepthDirection;
                        }
                        else
                        {
                            ProcSurfaceObject childCurrentObject = ProcSurfaceObjectList.ProcSurfObj[iFirst];
                            Point3D pStart;
                            Vector3D vDir;

                            Segment3D sAxis = new Segment3D(childCurrentObject.OrigEdgeP1, childCurrentObject.OrigEdgeP2);
                            Vector3D vDepthDir = childCurrentObject.GetParentOrientedDepthDirection();
                            // When the child bend is not interior-oriented relative to its parent,
                            // the requested point is swapped to its opposite. This changes only
                            // the local copy of mp, not the caller's value.
                            if (!childCurrentObject.IsInteriorParentOriented())
                            {
                                mp = MeasureChange.Invert(mp);
                            }
                            if (mp == MeasurePoint.EpureINT)
                            {
                                pRet = ComputeEpureINT(sAxis, (childCurrentObject.Angle * Math.PI / 180), childCurrentObject.Radius, vDepthDir, out pStart, out vDir);

                            }
                            else if (mp == MeasurePoint.EpureEXT)
                            {
                                pRet = ComputeEpureEXT(sAxis, (childCurrentObject.Angle * Math.PI / 180), childCurrentObject.Radius, vDepthDir, out pStart, out vDir);
                            }
                            else if (mp == MeasurePoint.MidEXT)
                            {
                                pRet = ComputeMilieuEXT(sAxis, (childCurrentObject.Angle * Math.PI / 180), childCurrentObject.Radius, vDepthDir, out pStart, out vDir);
                            }
                            else if (mp == MeasurePoint.MidINT)
                            {
                                pRet = ComputeMilieuINT(sAxis, (childCurrentObject.Angle * Math.PI / 180), childCurrentObject.Radius, vDepthDir, out pStart, out vDir);
                            }
                            else if (mp == MeasurePoint.Radius)
                            {
                                pRet = sAxis.MidPoint;
                            }
                            else if (mp == MeasurePoint.TanEXT)
                            {
                                pRet = ComputeTanEXT(sAxis, (childCurrentObject.Angle * Math.PI / 180), childCurrentObject.Radius, vDepthDir, out pStart, out vDir);
                            }
                        }
                    }
                }
            }

            return pRet;
        }

        // Recherche de l'angle de depliage D14DX
        public static double ComputeAngleD14DX(int iCurrentFoldingObject, double dDim0, double dDim1, MeasureCustom mcMeasure2, double dSheetThickness, bool bNegate0)
        {
            // Returns the D14DX unfolding angle in radians. PONT3P mode uses fixed axes and adds
            // the slope of the parent direction. Other modes use only the dimensions. An EpureEND
            // on the inner side is solved with ResolveSystem, and other ends use an arctangent,
            // with the thickness added to dDim1 when the start is EpureINT.
            double dResult;
            
            if (UserMode.EDesignMode == ModeType.PONT3P)
            {
                if (bNegate0)
                {
                    if (mcMeasure2.End == MeasurePoint.EpureINT)
                    {
                        // Cas simple
                        if (dDim0 == dSheetThickness)
                        {
                            dResult = (Math.PI / 2);
                        }
                        else
                        {
                            // The folding object second from the end of the list uses the long
                            // ResolveSystem form, and its result is taken from π.
                            if (iCurrentFoldingObject == ProcSurfaceObjectList.ProcSurfObj.Count() - 2)
                            {
                                ResolveSystem(
                                    dSheetThickness, 1.0, 0.0, 1.0,
                                    dDim0, 1.0, (mcMeasure2.Start == MeasurePoint.EpureINT ? -(dDim1 + dSheetThickness) : -dDim1), 0.0, 1.0, 1.0,
                                    0.0, 1.0, 0.5, 0.0, 1.0, 1.0,
                                    out dResult
                                );
                                dResult = Math.PI - dResult;
                            }
                            else
                            {
                                // Other folding objects use the short ResolveSystem form. The
                                // second dimension is reduced by two thicknesses for an EpureINT
                                // start and by one otherwise, and the result is added to π/2.
                                ResolveSystem(
                                    0.0, 0.0,
                                    0.0, 0.0,
                                    (mcMeasure2.Start == MeasurePoint.EpureINT ? dDim1 - (2 * (dSheetThickness)) : dDim1 - (dSheetThickness)), 1.0,
                                    -dDim0,
                                    out dResult
                                );
                                dResult = (Math.PI / 2) + dResult;
                            }
                        }
                    }
                    else
                    {
                        // A zero second dimension returns π/2 before the division in the
                        // arctangent below.
                        if (dDim1 == 0.0)
                        {
                            dResult = Math.PI / 2;
                        }
                        else
                        {
                            // Worked example: dDim0 = 10, dDim1 = 10, thickness 2 and an EpureINT
                            // start give atan(10/12) ≈ 0.695 rad.
                            dResult = (mcMeasure2.Start == MeasurePoint.EpureINT ? Math.Atan(dDim0 / (dDim1 + dSheetThickness)) : Math.Atan(dDim0 / dDim1));
                            if (iCurrentFoldingObject >= 0)
                            {
                                double dAddAngle;
                                // The first folding object measures against the reversed direction
                                // of object 1 when the list holds more than two objects, and
                                // otherwise against object 0. The slope comes from the second axis
                                // returned by GetAxes.
                                if (iCurrentFoldingObject == 0)
                                {
                                    // Recherche de l'angle de d11 avec l'horizontale
                                    Vector3D vCurrentDir = ProcSurfaceObjectList.ProcSurfObj.Count() > 2 ? -1 * ProcSurfaceObjectList.ProcSurfObj[1].Direction : -1 * ProcSurfaceObjectList.ProcSurfObj[0].Direction;
                                    vCurrentDir.Normalize();

                                    Vector3D vPholder0;
                                    Vector3D vPholder1;
                                    GetAxes(iCurrentFoldingObject, out vPholder0, out vPholder1);
                                    dAddAngle = CustomLib3D.AngleBetween(vCurrentDir, vPholder1);
                                    dResult = Math.Abs(dAddAngle + dResult);
                                }
                                else
                                {
                                    // For later bends, the reversed parent direction is compared
                                    // with whichever of +Z or -Z lies closer to edge × parent
                                    // direction, and that angle is added to the slope.
                                    int iParentIndex = ProcSurfaceObjectList.getProcSurfParentIndex(iCurrentFoldingObject);
                                    Vector3D vParentDir = -1 * ProcSurfaceObjectList.ProcSurfObj[iParentIndex].Direction;
                                    vParentDir.Normalize();

                                    Vector3D vAxis = new Vector3D(ProcSurfaceObjectList.ProcSurfObj[iCurrentFoldingObject].OrigEdgeP1, ProcSurfaceObjectList.ProcSurfObj[iCurrentFoldingObject].OrigEdgeP2);
                                    vAxis.Normalize();
                                    Vector3D vExtend = Vector3D.Cross(vAxis, vParentDir);
                                    Vector3D vLast = (CustomLib3D.DistanceTo(vExtend, Vector3D.AxisZ) < CustomLib3D.DistanceTo(vExtend, -1 * Vector3D.AxisZ)) ? Vector3D.AxisZ : -1 * Vector3D.AxisZ;
                                    dAddAngle = CustomLib3D.AngleBetween(vParentDir, vLast);

                                    // The sum is the same in both branches. The absolute value is
                                    // taken only when the parent and the bend have different start
                                    // faces.
                                    if (ProcSurfaceObjectList.ProcSurfObj[iParentIndex].Cota_startFace == ProcSurfaceObjectList.ProcSurfObj[iCurrentFoldingObject].Cota_startFace)
                                    {
                                        dResult = dAddAngle + dResult;
                                    }
                                    else
                                    {
                                        dResult = Math.Abs(dAddAngle + dResult);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (mcMeasure2.End == MeasurePoint.EpureINT)
                    {
                        // An inner start adds the thickness to the second dimension; an outer
                        // start uses it as given.
                        if (mcMeasure2.Start == MeasurePoint.EpureINT)
                        {
                            ResolveSystem(
                                dSheetThickness, 1.0, 0.0, 1.0,
                                -dDim0, 1.0,
                                (dDim1 + dSheetThickness),
                                out dResult
                            );
                        }
                        else
                        {
                            ResolveSystem(
                                dSheetThickness, 1.0, 0.0, 1.0,
                                -dDim0, 1.0,
                                dDim1,
                                out dResult
                            );
                        }
                    }
                    else
                    {
                        dResult = (mcMeasure2.Start == MeasurePoint.EpureINT ? Math.Atan(dDim0 / (dDim1 + dSheetThickness)) : Math.Atan(dDim0 / dDim1));
                        if (iCurrentFoldingObject >= 0)
                        {                                                                                            
                            if (iCurrentFoldingObject == 0)
                            {
                                // The first folding object takes the complement of the slope, kept
                                // positive. For example, a slope of 0.2 rad gives π/2 − 0.2 ≈
                                // 1.371.
                                dResult = Math.Abs((Math.PI / 2) - dResult);
                            }
                            else
                            {
                                int iParentIndex = ProcSurfaceObjectList.getProcSurfParentIndex(iCurrentFoldingObject);
                                Vector3D vParentDir = -1 * ProcSurfaceObjectList.ProcSurfObj[iParentIndex].Direction;
                                vParentDir.Normalize();

                                Vector3D vAxis = new Vector3D(ProcSurfaceObjectList.ProcSurfObj[iCurrentFoldingObject].OrigEdgeP1, ProcSurfaceObjectList.ProcSurfObj[iCurrentFoldingObject].OrigEdgeP2);
                                vAxis.Normalize();
                                Vector3D vExtend = Vector3D.Cross(vAxis, vParentDir);
                                Vector3D vLast = (CustomLib3D.DistanceTo(vExtend, Vector3D.AxisZ) < CustomLib3D.DistanceTo(vExtend, -1 * Vector3D.AxisZ)) ? Vector3D.AxisZ : -1 * Vector3D.AxisZ;
                                double dAddAngle = CustomLib3D.AngleBetween(vParentDir, vLast);

                                // A zero slope gives π − dAddAngle. When the parent angle is past
                                // π/2, its supplement is subtracted, so dResult = 1.2 and
                                // dAddAngle = 2.0 give 1.2 − 1.1416 ≈ 0.058. Otherwise the angles
                                // are added or subtracted, and the result is kept positive.
                                if (dResult == 0)
                                {
                                    dResult = Math.PI - dAddAngle;
                                }
                                else if (dAddAngle > (Math.PI / 2))
                                {
                                    dResult -= (Math.PI - dAddAngle);
                                }
                                else
                                {
                                    dResult = Math.Abs(dAddAngle < dResult ? dAddAngle + dResult : dAddAngle - dResult);
                                }
                            }
                        }
                    }
                }

            }
            else
            {
                // Outside PONT3P mode, a zero first dimension returns π/2 before any division by
                // dDim0.
                if (dDim0 == 0.0)
                {
                    dResult = Math.PI / 2;
                }
                else if (bNegate0)
                {
                    if (mcMeasure2.End == MeasurePoint.EpureINT)
                    {
                        // This mode uses the same long ResolveSystem form as PONT3P, but without
                        // taking the result from π.
                        ResolveSystem(
                            dSheetThickness, 1.0, 0.0, 1.0,
                            dDim0, 1.0, (mcMeasure2.Start == MeasurePoint.EpureINT ? -(dDim1 + dSheetThickness) : -dDim1), 0.0, 1.0, 1.0,
                            0.0, 1.0, 0.5, 0.0, 1.0, 1.0,
                            out dResult
                        );
                    }
                    else
                    {
                        // Outside PONT3P mode the ratio is the reverse, dDim1 over dDim0. For
                        // example, dDim0 = 10, dDim1 = 8, thickness 2 and an EpureINT start give
                        // atan(10/10) = π/4.
                        dResult = (mcMeasure2.Start == MeasurePoint.EpureINT ? Math.Atan((dDim1 + dSheetThickness) / dDim0) : Math.Atan(dDim1 / dDim0));
                    }
                }
                else
                {
                    if (mcMeasure2.End == MeasurePoint.EpureINT)
                    {
                        // Without bNegate0 the short form gets -dDim0 and the second dimension,
                        // with the thickness added for an EpureINT start.
                        ResolveSystem(
                            dSheetThickness, 1.0, 0.0, 1.0,
                            -dDim0, 1.0, (mcMeasure2.Start == MeasurePoint.EpureINT ? (dDim1 + dSheetThickness) : dDim1),
                            out dResult
                        );
                    }
                    else
                    {
                        // This arctangent is the same as the one in the bNegate0 branch, so
                        // bNegate0 changes only the inner EpureINT case.
                        dResult = (mcMeasure2.Start == MeasurePoint.EpureINT ? Math.Atan((dDim1 + dSheetThickness) / dDim0) : Math.Atan(dDim1 / dDim0));
                    }
                }
            }            
            return dResult;
        }
    }
}
