/*
 * Adjusts the edge ends and contours of processed surface objects against their neighbours so that
 * joined surfaces meet at a common corner. ComputeAdaptation is the public entry. It skips
 * disabled objects and OptimMode, then sends folding objects through a chain of folding-object
 * steps and other objects through the extrude bisector step, falling back to the general step when
 * that step does not return 1. The steps share the procSurfObj list, looked up by name through
 * getProcSurfObjIndex, and each object's SNeighbourList. They read and rewrite each object's
 * OrigEdgeP1/OrigEdgeP2 ends and its ExtContourOrig/ExtContourAdapt contours. ComputeLAdjusted is
 * a standalone helper that derives an angle and an adjusted radius from two edge directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace UnfoldFileFormat
{
    public partial class ProcSurfaceObjectList
    {
        /// <summary>
        /// Builds a mitred corner for a non-folding object. Returns -1 for a folding object, 1 once
        /// a corner was computed, and 0 otherwise; on any result other than 1 ComputeAdaptation
        /// runs the general extrude step. Phase one walks the BissectorExt links of the object's
        /// folding parent. Phase two runs only if phase one built nothing, and walks the object's
        /// own neighbours, looking for one whose parent block is a BissectorInt neighbour of the
        /// same parent.
        /// </summary>
        private static int ComputeBisectorAdaptationForExtrudeObject(ProcSurfaceObject obj1)
        {
            // Stays 0 until either phase computes a corner, then becomes 1.
            int bRet = 0;
            Point3D ptBisPoint = null;
            Point3D ptBisPointRot = null;

            Vector3D vecBisDir = null;
            Vector3D vecBisDirRot = null;
            // Position of the object's parent block in procSurfObj, or -1 when there is none; both
            // phases need it to be at least 0 to do anything.
            int indx = getProcSurfObjIndex(obj1.ParentBlockName);

            if(obj1.FoldingObject)
            {
                return -1;
            }

            // Contours are built here on first use, because the steps below look points up in
            // ExtContourOrig and ExtContourAdapt.
            if (obj1.ExtContourOrig.Edges.Count() == 0)
            {
                // Creation des contours
                obj1.CreateContours();
            }

                // Si l'objet est d'épaisseur
                if (indx > -1 && procSurfObj[indx].FoldingObject)
                {
                    // Iterating a snapshot keeps the loop valid even if one of the Add calls below
                    // extends the parent's own list, which would otherwise break a foreach over a
                    // List.
                    List<NeighboorDetection> copyList = new List<NeighboorDetection>();
                    foreach (NeighboorDetection det in (procSurfObj[indx].SNeighbourList))
                    {
                        copyList.Add(det);
                    }

                    foreach (NeighboorDetection neigh in copyList)
                    {
                        // L'objet doit être en situation de bissectrice
                        if (neigh.DetectionType == DetectionType.BissectorExt)
                        {
                            int indx2 = getProcSurfObjIndex(neigh.NeighboorName);
                            if (indx2 > -1)
                            {
                                // A folding neighbour is replaced by the entry that directly
                                // follows it in procSurfObj; the check below skips it when there
                                // is no such entry.
                                if (procSurfObj[indx2].FoldingObject)
                                {
                                    indx2++;
                                }
                                if (indx2 >= procSurfObj.Count())
                                    continue;
                                ProcSurfaceObject procSurfObj2 = procSurfObj[indx2];

                                // Links are added both ways and only when the name is not yet
                                // present, so repeated calls for the same pair add no duplicates.
                                if (obj1.SNeighbourList.Where(x => x.NeighboorName == procSurfObj2.ObjectName).Count() == 0)
                                {
                                    obj1.SNeighbourList.Add(new NeighboorDetection(procSurfObj2.ObjectName, DetectionType.BissectorExt));
                                }
                                if (procSurfObj2.SNeighbourList.Where(x => x.NeighboorName == obj1.ObjectName).Count() == 0)
                                {
                                    procSurfObj2.SNeighbourList.Add(new NeighboorDetection(obj1.ObjectName, DetectionType.BissectorExt));
                                }

                                // Identification des points des arêtes des surfaces formant la bissectrice
                                Plane plane1 = new Plane(obj1.OrigEdgeP1, obj1.DepthDirection);
                                // Each plane passes through the edge's first point with that
                                // object's depth direction as normal; the corner is only built
                                // when the two planes are parallel or meet in a segment no longer
                                // than tolerance.
                                Plane plane2 = new Plane(procSurfObj2.OrigEdgeP1, procSurfObj2.DepthDirection);

                                Segment3D intersectSeg = null;

                                planeIntersectionType bRet2 = MathUtils.Intersection(plane1, plane2, out intersectSeg);

                                if (bRet2 == planeIntersectionType.Parallel || intersectSeg.Length <= tolerance)
                                {
                                    // Calcul de la distance entre les points des sommets les plus proches
                                    double tolerance = getTolerance();
                                    // min1 and min2 are the distances from obj1's P1 and P2 to the
                                    // nearer end of the neighbour's edge; the smaller one picks
                                    // obj1's joined end. Example: P1 0.1 from a neighbour end and
                                    // P2 5 away gives min1 < min2, so P1 is the joined end.
                                    double dDist1P1 = procSurfObj2.OrigEdgeP1.DistanceTo(obj1.OrigEdgeP1);
                                    double dDist1P2 = procSurfObj2.OrigEdgeP2.DistanceTo(obj1.OrigEdgeP1);

                                    double min1 = dDist1P1 < dDist1P2 ? dDist1P1 : dDist1P2;

                                    double dDist2P1 = procSurfObj2.OrigEdgeP1.DistanceTo(obj1.OrigEdgeP2);
                                    double dDist2P2 = procSurfObj2.OrigEdgeP2.DistanceTo(obj1.OrigEdgeP2);

                                    double min2 = dDist2P1 < dDist2P2 ? dDist2P1 : dDist2P2;

                                    Point3D vertex1 = null, vertex2 = null;
                                    Point3D vertex1c = null, vertex2c = null;

                                    // After this choice, vertex1c and vertex1 are the joined ends
                                    // of obj1 and of the neighbour, and vertex2c and vertex2 are
                                    // their far ends.
                                    if (min1 < min2)
                                    {
                                        if (dDist1P1 < dDist1P2)
                                        {
                                            vertex1 = procSurfObj2.OrigEdgeP1;
                                            vertex2 = procSurfObj2.OrigEdgeP2;
                                        }
                                        else
                                        {
                                            vertex1 = procSurfObj2.OrigEdgeP2;
                                            vertex2 = procSurfObj2.OrigEdgeP1;
                                        }

                                        vertex1c = obj1.OrigEdgeP1;
                                        vertex2c = obj1.OrigEdgeP2;
                                    }
                                    else
                                    {
                                        if (dDist2P1 < dDist2P2)
                                        {
                                            vertex1 = procSurfObj2.OrigEdgeP1;
                                            vertex2 = procSurfObj2.OrigEdgeP2;
                                        }
                                        else
                                        {
                                            vertex1 = procSurfObj2.OrigEdgeP2;
                                            vertex2 = procSurfObj2.OrigEdgeP1;
                                        }

                                        vertex1c = obj1.OrigEdgeP2;
                                        vertex2c = obj1.OrigEdgeP1;
                                    }

                                    // Both vectors run from the far end to the joined end, and
                                    // each segment is extended past the joined end by one full
                                    // edge length, so the two lines can be crossed near the
                                    // corner.
                                    Vector3D vec = new Vector3D(vertex2c, vertex1c);
                                    Vector3D vecc = new Vector3D(vertex2, vertex1);
                                    Segment3D seg1 = new Segment3D(vertex2c, vertex1c + vec);
                                    Segment3D seg2 = new Segment3D(vertex2, vertex1 + vecc);

                                    Point3D bisectPoint = null;
                                    // bisectPoint is where the two edge lines cross, taken with
                                    // obj1's depth direction as the plane normal; if it stays
                                    // null, nothing changes for this neighbour.
                                    MathUtils.IntersectWithInfinite(seg1, seg2, obj1.DepthDirection, out bisectPoint);

                                    if (bisectPoint != null)
                                    {
                                        vec.Normalize();
                                        vecc.Normalize();

                                        // Calcul du point de Bissectrice et adaptation des coordonnées des surfaces
                                        Point3D b1 = bisectPoint + vec;
                                        Point3D b2 = bisectPoint + vecc;

                                        // b1 and b2 lie one unit past the corner along each edge
                                        // direction, so the vector from the corner to their
                                        // midpoint runs along the bisector of those directions,
                                        // and dAngle is half the angle between them.
                                        Vector3D vecBis = new Vector3D(bisectPoint, new Segment3D(b1, b2).MidPoint);
                                        Vector3D vecBis2 = vecBis.Clone() as Vector3D;
                                        vecBis2.Normalize();

                                        double dAngle = CustomLib3D.AngleBetween(vec, vecBis2);

                                        // A cosine within tolerance of zero means dAngle is near
                                        // 90°, with the two directions nearly opposite and vecBis
                                        // close to zero length; the contour change is skipped in
                                        // that case.
                                        if (Math.Cos(dAngle) > tolerance || Math.Cos(dAngle) < -tolerance)
                                        {
                                            // The bisector is stretched to Direction.Length /
                                            // sin(dAngle), the distance along it at which a point
                                            // lies Direction.Length from both edge lines. Example:
                                            // edges at 90° give dAngle 45°, so a length of 2
                                            // becomes 2 / 0.7071 ≈ 2.83.
                                            vecBis.Length = obj1.Direction.Length / Math.Sin(dAngle);
                                            if (min1 < min2)
                                            {
                                                // The flag passed to AddEdgeP1orP2 tells it whether
                                                // P1 is the joined end. GetBisPoint is given the
                                                // corner and the joined end, and the point it
                                                // returns, if any, is moved to the bisector tip in
                                                // both contours.
                                                obj1.AddEdgeP1orP2(true, bisectPoint);
                                                ptBisPoint = obj1.ExtContourAdapt.GetBisPoint(bisectPoint, vertex1c);
                                                if (ptBisPoint != null)
                                                {
                                                    vecBisDir = vecBis;
                                                    obj1.ExtContourOrig.Replace(ptBisPoint, bisectPoint + vecBisDir);
                                                    obj1.ExtContourAdapt.Replace(ptBisPoint, bisectPoint + vecBisDir);
                                                }
                                            }
                                            else
                                            {
                                                // Same as the P1 case, but vertex1c is obj1's P2
                                                // here.
                                                obj1.AddEdgeP1orP2(false, bisectPoint);
                                                ptBisPointRot = obj1.ExtContourAdapt.GetBisPoint(bisectPoint, vertex1c);

                                                if (ptBisPointRot != null)
                                                {
                                                    vecBisDirRot = vecBis;
                                                    //Replace   and point adaptation 
                                                    obj1.ExtContourOrig.Replace(ptBisPointRot, bisectPoint + vecBisDirRot);
                                                    obj1.ExtContourAdapt.Replace(ptBisPointRot, bisectPoint + vecBisDirRot);
                                                }
                                            }
                                        }

                                        // This is set whenever a corner point exists, even when
                                        // the near-90° test skipped the contour change, so neither
                                        // phase two nor the caller's general step runs.
                                        bRet = 1;
                                    }
                                }
                            }
                        }

                    }
                }

            // Also reached when the parent is missing or not folding, since phase one then does
            // nothing.
            if (bRet == 0)
            {
                foreach (NeighboorDetection det in (obj1.SNeighbourList))
                {
                    // On a 3 cas possibles
                    // ProcsurfaceObject 1 = gauche
                    // det = right, Already Up/Down Neighbour Object
                    // det = right, UpDown Neighbour

                    string nameProc2 = det.NeighboorName;
                    // Neighbour names that are not found in procSurfObj are skipped.
                    int indexObj = getProcSurfObjIndex(nameProc2);

                    if (indexObj > -1)
                    {
                        ProcSurfaceObject procSurfObj2 = procSurfObj[indexObj];

                        bool bParentFound = false;

                        // Si procsurface 2 est droite !
                        if (!procSurfObj2.FoldingObject && indx > -1)
                        {
                            foreach (NeighboorDetection det2 in procSurfObj[indx].SNeighbourList)
                            {
                                // The neighbour qualifies only if it is non-folding and its own
                                // parent block is listed as a BissectorInt neighbour of obj1's
                                // parent.
                                if (det2.DetectionType == DetectionType.BissectorInt && det2.NeighboorName == procSurfObj2.ParentBlockName)
                                {
                                    bParentFound = true;
                                    break;
                                }
                            }
                        }

                        // Bissectrice ??
                        if (bParentFound)
                        {
                            // Identification des points des arêtes des surfaces formant la bissectrice
                            Plane plane1 = new Plane(obj1.OrigEdgeP1, obj1.DepthDirection);
                            Plane plane2 = new Plane(procSurfObj2.OrigEdgeP1, procSurfObj2.DepthDirection);

                            Segment3D intersectSeg = null;


                            planeIntersectionType bRet2 = MathUtils.Intersection(plane1, plane2, out intersectSeg);
                            if (bRet2 == planeIntersectionType.Parallel || intersectSeg.Length <= tolerance)
                            {
                                Point3D intersectP = null;

                                Vector3D tangent = new Vector3D(obj1.OrigEdgeP1, obj1.OrigEdgeP2);
                                // The edge is extended by its own length on each side, three edge
                                // lengths in all, and cut by the plane through the neighbour's P1
                                // with the neighbour's Direction as normal. Neighbours that give
                                // no cut point are skipped.
                                Segment3D extTangent = new Segment3D(obj1.OrigEdgeP1 - tangent, obj1.OrigEdgeP2 + tangent);
                                extTangent.IntersectWith(new Plane(procSurfObj2.OrigEdgeP1, procSurfObj2.Direction), out intersectP);

                                if (intersectP == null)
                                    continue;

                                // Calcul distance
                                double tolerance = getTolerance();
                                double dDist1P1 = obj1.OrigEdgeP1.DistanceTo(intersectP);
                                double dDist1P2 = obj1.OrigEdgeP2.DistanceTo(intersectP);
                                double dDistP1 = procSurfObj2.OrigEdgeP1.DistanceTo(intersectP);
                                double dDistP2 = procSurfObj2.OrigEdgeP2.DistanceTo(intersectP);

                                // The end of obj1 nearer the cut point moves onto it, in
                                // ExtContourAdapt and in OrigEdgeP1, before the later checks; the
                                // move stays even if those checks stop the corner.
                                if (dDist1P1 < dDist1P2)
                                {
                                    obj1.ExtContourAdapt.Replace(obj1.OrigEdgeP1, intersectP);
                                    obj1.OrigEdgeP1 = intersectP;

                                    // tangent1 runs along obj1 away from the moved end, and
                                    // tangent2 runs from the cut point toward the neighbour end
                                    // farther from it, so vecBis follows the bisector of the angle
                                    // between the two surfaces at the new corner.
                                    Vector3D tangent1 = new Vector3D(obj1.OrigEdgeP1, obj1.OrigEdgeP2);
                                    Vector3D tangent2 = null;
                                    if (dDistP1 < dDistP2)
                                        tangent2 = new Vector3D(intersectP, procSurfObj2.OrigEdgeP2);
                                    else
                                        tangent2 = new Vector3D(intersectP, procSurfObj2.OrigEdgeP1);

                                    tangent1.Normalize();
                                    tangent2.Normalize();
                                    Point3D p1t1 = obj1.OrigEdgeP1 + tangent1;
                                    Point3D p1t2 = obj1.OrigEdgeP1 + tangent2;

                                    Vector3D vecBis = new Vector3D(obj1.OrigEdgeP1, new Segment3D(p1t1, p1t2).MidPoint);
                                    Vector3D vecBis2 = vecBis.Clone() as Vector3D;
                                    vecBis2.Normalize();

                                    double dAngle = CustomLib3D.AngleBetween(tangent1, vecBis2);

                                    if (Math.Cos(dAngle) > tolerance || Math.Cos(dAngle) < -tolerance)
                                    {
                                        // The two GetBisPoint calls pass the ends in opposite
                                        // orders. bisectP, from (P2, P1), gates the step and
                                        // orients the cut plane; ptBisPoint, from (P1, P2), is the
                                        // point replaced when no cut is found.
                                        Point3D bisectP = obj1.ExtContourAdapt.GetBisPoint(obj1.OrigEdgeP2, obj1.OrigEdgeP1);
                                        if (bisectP != null)
                                        {
                                            vecBis.Length = obj1.Direction.Length / Math.Sin(dAngle);

                                            // Remplacer, et prendre le point bissecteur d'origine !
                                            ptBisPoint = obj1.ExtContourAdapt.GetBisPoint(obj1.OrigEdgeP1, obj1.OrigEdgeP2);
                                            Segment3D axisSeg = new Segment3D(obj1.OrigEdgeP1, obj1.OrigEdgeP1 + vecBis);
                                            // normal is perpendicular to both the depth direction
                                            // and the line from P2 to bisectP, so cutPlane
                                            // contains that line and the depth direction. A zero
                                            // normal leaves the link unmarked and bRet unchanged.
                                            Vector3D normal = devDept.Geometry.Vector3D.Cross(obj1.DepthDirection, new Vector3D(obj1.OrigEdgeP2, bisectP));

                                            if (!normal.IsZero)
                                            {
                                                Plane cutPlane = new Plane(obj1.OrigEdgeP2, normal);
                                                // If the bisector segment reaches the cut plane, the
                                                // contour is rebuilt as the triangle P1, cut point,
                                                // P2, and ExtContourAdapt becomes a separate copy of
                                                // it. Otherwise the old bisector point moves to the
                                                // bisector tip in both contours.
                                                axisSeg.IntersectWith(cutPlane, out intersectP);
                                                if (intersectP != null)
                                                {
                                                    CustomContour cont = new CustomContour();
                                                    cont.AddEdge(new CustomEdge(EdgeType.Line, obj1.OrigEdgeP1, intersectP));
                                                    cont.AddEdge(new CustomEdge(EdgeType.Line, intersectP, obj1.OrigEdgeP2));
                                                    cont.AddEdge(new CustomEdge(EdgeType.Line, obj1.OrigEdgeP2, obj1.OrigEdgeP1));

                                                    obj1.ExtContourOrig = cont;
                                                    obj1.ExtContourAdapt = new CustomContour(cont);
                                                }
                                                else
                                                {
                                                    obj1.ExtContourOrig.ReplaceAndRemoveExistingPoint(ptBisPoint, obj1.OrigEdgeP1 + vecBis);
                                                    obj1.ExtContourAdapt.ReplaceAndRemoveExistingPoint(ptBisPoint, obj1.OrigEdgeP1 + vecBis);
                                                }

                                                // The link is retyped BissectorInt and the loop goes
                                                // on, so several neighbours can each adapt obj1 in
                                                // one call.
                                                det.DetectionType = DetectionType.BissectorInt;
                                                bRet = 1;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Remplacer
                                    obj1.ExtContourAdapt.Replace(obj1.OrigEdgeP2, intersectP);
                                    // Mirror of the P1 case with the ends swapped, except that
                                    // here the bisector length is set before the bisectP check.
                                    obj1.OrigEdgeP2 = intersectP;

                                    Vector3D tangent1 = new Vector3D(obj1.OrigEdgeP2, obj1.OrigEdgeP1);
                                    Vector3D tangent2 = null;
                                    if (dDistP1 < dDistP2)
                                        tangent2 = new Vector3D(intersectP, procSurfObj2.OrigEdgeP2);
                                    else
                                        tangent2 = new Vector3D(intersectP, procSurfObj2.OrigEdgeP1);

                                    tangent1.Normalize();
                                    tangent2.Normalize();
                                    Point3D p1t1 = obj1.OrigEdgeP2 + tangent1;
                                    Point3D p1t2 = obj1.OrigEdgeP2 + tangent2;


                                    Vector3D vecBis = new Vector3D(obj1.OrigEdgeP2, new Segment3D(p1t1, p1t2).MidPoint);
                                    Vector3D vecBis2 = vecBis.Clone() as Vector3D;
                                    vecBis2.Normalize();

                                    double dAngle = CustomLib3D.AngleBetween(tangent1, vecBis2);

                                    if (Math.Cos(dAngle) > tolerance || Math.Cos(dAngle) < -tolerance)
                                    {
                                        vecBis.Length = obj1.Direction.Length / Math.Sin(dAngle);

                                        // As in the P1 branch, go on only if the contour holds a
                                        // bisector point opposite the moved end.
                                        Point3D bisectP = obj1.ExtContourAdapt.GetBisPoint(obj1.OrigEdgeP1, obj1.OrigEdgeP2);
                                        if (bisectP == null)
                                            continue;

                                        // Remplacer
                                        ptBisPointRot = obj1.ExtContourAdapt.GetBisPoint(obj1.OrigEdgeP2, obj1.OrigEdgeP1);
                                        Segment3D axisSeg = new Segment3D(obj1.OrigEdgeP2, obj1.OrigEdgeP2 + vecBis);
                                        Vector3D normal = devDept.Geometry.Vector3D.Cross(obj1.DepthDirection, new Vector3D(obj1.OrigEdgeP1, bisectP));

                                        if (!normal.IsZero)
                                        {
                                            Plane cutPlane = new Plane(obj1.OrigEdgeP1, normal);
                                            axisSeg.IntersectWith(cutPlane, out intersectP);
                                            if (intersectP != null)
                                            {
                                                CustomContour cont = new CustomContour();
                                                cont.AddEdge(new CustomEdge(EdgeType.Line, obj1.OrigEdgeP1, intersectP));
                                                cont.AddEdge(new CustomEdge(EdgeType.Line, intersectP, obj1.OrigEdgeP2));
                                                cont.AddEdge(new CustomEdge(EdgeType.Line, obj1.OrigEdgeP2, obj1.OrigEdgeP1));

                                                obj1.ExtContourOrig = cont;
                                                obj1.ExtContourAdapt = new CustomContour(cont);
                                            }
                                            else
                                            {
                                                obj1.ExtContourOrig.ReplaceAndRemoveExistingPoint(ptBisPointRot, obj1.OrigEdgeP2 + vecBis);
                                                obj1.ExtContourAdapt.ReplaceAndRemoveExistingPoint(ptBisPointRot, obj1.OrigEdgeP2 + vecBis);
                                            }

                                            det.DetectionType = DetectionType.BissectorInt;
                                            bRet = 1;
                                        }
                                    }
                                }

                            }


                        }
                    }

                }

            }

            return bRet;
        }



        /// <summary>
        /// Adapts one object. Returns -1 for null input. It also returns -1 when the neighbour list
        /// was null: the list is then created empty and nothing else runs, so adaptation needs a
        /// second call. In every other path it returns 0, whatever the steps returned, including
        /// when adaptation is disabled for the object or the design mode is OptimMode.
        /// </summary>
        public static int ComputeAdaptation(ProcSurfaceObject obj1, bool bFullProcess = true,  bool bOnlyCornerAdjust = false)
        {
            if(obj1 == null)
            {
                return -1;
            }

            if (!obj1.EnableNeighbourAdaptation || UnfoldSettings.UserMode.EDesignMode == UnfoldSettings.ModeType.OptimMode)
            {
                return 0;
            }

            
            // Initialisation de la liste
            if (obj1.SNeighbourList == null)
            {
                obj1.SNeighbourList = new List<NeighboorDetection>();
                return -1;
            }
            else
            {
                // For folding objects the children step runs first, and only a 0 result lets the
                // bisector, general, corner and trapezoidal steps follow.
                if (obj1.FoldingObject)
                {
                    // d'abord objet droit pressé, car dépend de l'épaisseur supérieure
                    // Première partie, objet en liaison avec un autre épais
                    int iRetForStraigth = ComputeAdaptationForBisectorChildrenFoldingObject(obj1);

                    // Si calcul sans object interne on poursuit
                    if (iRetForStraigth == 0)
                    {
                        // calcul bissectrice
                        int iRet = ComputeBisectorAdaptationForFoldingObject(obj1);
                        // A bisector result other than 1 runs the general step, then corner
                        // adjustment when both CornerAdjustment and bFullProcess are set, then the
                        // trapezoidal step only if the corner step returned 0 and
                        // bOnlyCornerAdjust is false. A result of 1 goes straight to the corner
                        // step under the same two flags.
                        if (iRet != 1)
                        {
                            // On calcule tous les autres cas
                            ComputeAdaptationForFoldingObject(obj1);

                            // On fait les corners scissions dans ce cas là
                            if (obj1.CornerAdjustment)
                            {
                                if (bFullProcess)
                                {
                                    if(ComputeCornerAdjustmentForFoldingObject(obj1) == 0 && !bOnlyCornerAdjust)
                                    {
                                        // lancement du calcul de l'adptation d'angle : formation trapzoidale
                                        ComputeTrapezoidalAdjustmentForFoldingObject(obj1);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // On fait les corners scissions dans ce cas là
                            if (obj1.CornerAdjustment)
                            {
                                if (bFullProcess)
                                {
                                    ComputeCornerAdjustmentForFoldingObject(obj1);
                                }
                            }
                        }

                    }
                }
                else
                {
                    // calcul bissectrice
                    int iRet = ComputeBisectorAdaptationForExtrudeObject(obj1);

                    // on fait les autres cas
                    if (iRet != 1)
                    {
                        // On calcule tous les autres cas
                        ComputeAdaptationForExtrudeObject(obj1);
                    }
                }
            }
            
            return 0;
        }

        /// <summary>
        /// Trims a folding object's edge against each folding neighbour whose link is not
        /// BissectorExt. Returns -1 for a non-folding object and 0 otherwise.
        /// </summary>
        public static int ComputeAdaptationForFoldingObject(ProcSurfaceObject obj1)
        {
            if (!obj1.FoldingObject)
            {
                return -1;
            }

            // These ends stay fixed for the whole loop, so each neighbour's cut is measured
            // against the original ends, not against ends moved by an earlier neighbour.
            Point3D originalP1 = obj1.OrigEdgeP1;
            Point3D originalP2 = obj1.OrigEdgeP2;

            Point3D pMin = obj1.OrigEdgeP1;
            Point3D pMax = obj1.OrigEdgeP2;
            
            // Balayage de la liste des informations de connexité permettant de trouver les connexités de points
            foreach (NeighboorDetection det in obj1.SNeighbourList)
            {
                if (det.DetectionType != DetectionType.BissectorExt)
                {
                    string nameProc2 = det.NeighboorName;
                    int indexObj = getProcSurfObjIndex(nameProc2);

                    // Unknown names and non-folding neighbours are skipped.
                    if (indexObj > -1 && indexObj < procSurfObj.Count())
                    {
                        ProcSurfaceObject procSurfObj2 = procSurfObj[indexObj];

                        if (procSurfObj2 != null && procSurfObj2.FoldingObject)
                        {
                            Point3D procP1 = procSurfObj2.OrigEdgeP1;
                            Point3D procP2 = procSurfObj2.OrigEdgeP2;

                            if (indexObj + 1 < procSurfObj.Count())
                            {
                                // Mise à jour du pMin / pMax en fonction du pliage
                                Point3D procP1FinalMatched = null;
                                Point3D procP2FinalMatched = null;

                                // Up-Up : pris en compte
                                // Down-Down : pris en compte

                                // Up-Down : le pMin/pMax doit être remplacé
                                // On ignore alors les deux bords
                                // Down-Up : le pMin/pMax doit être remplacé
                                // on ignore alors les deux bords

                                if (procP1.DistanceTo(pMin) < tolerance)
                                {
                                    procP1FinalMatched = procSurfObj2.OrigEdgeP1.Clone() as Point3D;
                                    procP1FinalMatched.TransformBy(procSurfObj2.GetTransformation());
                                }
                                else if (procP1.DistanceTo(pMax) < tolerance)
                                {
                                    procP2FinalMatched = procSurfObj2.OrigEdgeP1.Clone() as Point3D;
                                    procP2FinalMatched.TransformBy(procSurfObj2.GetTransformation());
                                }
                                else if (procP2.DistanceTo(pMin) < tolerance)
                                {
                                    procP1FinalMatched = procSurfObj2.OrigEdgeP2.Clone() as Point3D;
                                    procP1FinalMatched.TransformBy(procSurfObj2.GetTransformation());
                                }
                                else if (procP2.DistanceTo(pMax) < tolerance)
                                {
                                    procP2FinalMatched = procSurfObj2.OrigEdgeP2.Clone() as Point3D;
                                    procP2FinalMatched.TransformBy(procSurfObj2.GetTransformation());
                                }
                            }


                            // Calcul de l'intersection du plan et de la ligne
                            if (det.DetectionType != DetectionType.UpDown)
                            {
                                // UpDown links leave the edge alone. For other links, the original
                                // edge segment is cut by the plane through the neighbour's P1 with
                                // the neighbour's depth direction as normal. The nearer end then
                                // moves to the cut point in both contours and in OrigEdgeP1 or
                                // OrigEdgeP2.
                                Plane planeP1 = new Plane(procSurfObj2.OrigEdgeP1, procSurfObj2.DepthDirection);
                                Segment3D infiniteSeg = new Segment3D(originalP1, originalP2);
                                Point3D inter = null;
                                infiniteSeg.IntersectWith(planeP1, out inter);

                                if (inter != null)
                                {
                                    if (inter.DistanceTo(originalP1) < inter.DistanceTo(originalP2))
                                    {
                                        obj1.ExtContourOrig.Replace(originalP1, inter);
                                        obj1.ExtContourAdapt.Replace(originalP1, inter);
                                        obj1.OrigEdgeP1 = inter.Clone() as Point3D;
                                    }
                                    else
                                    {
                                        obj1.ExtContourOrig.Replace(originalP2, inter);
                                        obj1.ExtContourAdapt.Replace(originalP2, inter);
                                        obj1.OrigEdgeP2 = inter.Clone() as Point3D;
                                    }

                                    // Contours are recreated after every cut, so once for each
                                    // neighbour that produced one.
                                    obj1.CreateContours();
                                }
                            }
                        }
                    }
                }
            }

            return 0;
        }



        /// <summary>
        /// Permet d'effectuer un arrondi d'une surface resssemblant à un épaississement avec deux arêtes
        /// </summary>
        public static void ComputeLAdjusted(Point3D P10,
                                             Point3D P20,
                                             Point3D P11,
                                             Point3D P21,
                                             double Ri,
                                             out double Radj,
                                             out double RadOrientation,                                            
                                             out double Alpha)
        {
            // Alpha is the angle from direction P10→P20 to direction P11→P21, RadOrientation (1 or
            // -1) is its sense, and Radj is the adjusted radius; this start value of Ri is
            // replaced at the end.
            Radj = Ri;
            RadOrientation = 1;
            
            // Calcul de l'angle alpha
            Vector3D V11 = new Vector3D(P10, P20);
            Vector3D V12 = new Vector3D(P11, P21);

            V11.Normalize();
            V12.Normalize();

            Alpha = CustomLib3D.AngleBetween(V11, V12);

            Vector3D vtest = V11.Clone() as Vector3D;
            // Rotating V11 by Alpha, then by -Alpha, about V11×V12 tests which sense turns it onto
            // V12 within tolerance. If neither does, Alpha becomes 2π - Alpha and RadOrientation
            // becomes -1; for example, 90° failing both tests becomes 270°.
            vtest.TransformBy(new Rotation(Alpha, Vector3D.Cross(V11, V12)));

            if (CustomLib3D.DistanceTo(vtest, V12) >= getTolerance())
            {
                vtest = V11.Clone() as Vector3D;
                vtest.TransformBy(new Rotation(-Alpha, Vector3D.Cross(V11, V12)));

                if (CustomLib3D.DistanceTo(vtest, V12) >= getTolerance())
                {
                    Alpha = (2 * Math.PI - Alpha);
                    RadOrientation = -1;
                }
            }

            double dist = Math.Tan(Alpha / 2);

            if (dist > getTolerance())
            {
                Radj = Math.Abs(Ri / dist);
                
            }

            // The returned radius is |Ri · tan(Alpha/2)|. Example: Alpha 60° and Ri 10 give 10 ·
            // 0.577 ≈ 5.77. A reflex Alpha of 270° gives tan 135° = -1, and Abs makes Radj 10.
            Radj = Math.Abs(Ri * dist); 
        }

    }
}
