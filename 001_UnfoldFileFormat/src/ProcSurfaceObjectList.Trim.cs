/*
 * Trims the contour surfaces of non-folding objects in the shared procSurfObj list against planes
 * taken from neighbouring objects, then rebuilds each object's ExtContourAdapt and
 * OrigEdgeP1/OrigEdgeP2 from the trimmed surface's edges. ComputeAdaptationForExtrudeObject first
 * picks neighbours and, for some of them, hands AddEdgeP1orP2 a point far beyond one edge end. It
 * then trims against each picked neighbour, using GetNearestTrimerPlane to choose the neighbour
 * face, optionally shifted by an overlap share of sheet thickness. ComputeTrim does the same
 * rebuild for planes the caller supplies, but stores the loop in reversed direction.
 * detectNeighbourCollision tests whether long strips swept from two objects' edges partially
 * overlap. Objects are found by name through the shared index helpers, and the surface is rebuilt
 * from the contour before each cut, so later cuts start from the outline left by earlier ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using UnfoldSettings;
using log4net;
using IxreZa;
using System.Collections;

namespace UnfoldFileFormat
{
    public partial class ProcSurfaceObjectList
    {

        /// <summary>
        /// Returns -1 for a folding object and 0 otherwise; its real work is the side effects on
        /// obj1's contour and edge points. The first stage runs only when the object's parent is a
        /// folding object: it picks neighbours and may pass AddEdgeP1orP2 a far point beyond one
        /// edge end. With no parent, every neighbour is picked. A parent that exists but isn't
        /// folding leaves the pick list empty, so the second stage, which trims against each picked
        /// non-folding neighbour, trims nothing.
        /// </summary>
        public static int ComputeAdaptationForExtrudeObject(ProcSurfaceObject obj1)
        {
            int iRetVal1 = 0;
            // Names of neighbours picked in the first stage; the trim stage skips any neighbour
            // not in this list.
            List<string> iAdjustedObjectList = new List<string>();


            // Folding objects are not adapted; -1 tells the caller nothing was done.
            if (obj1.FoldingObject == true)
            {
                return -1;
            }

            string objName1, parentName1;

            objName1 = obj1.ObjectName;
            parentName1 = getParentObjectName(objName1);
            int index1 = getProcSurfObjIndex(objName1);
            int indexParent = getProcSurfParentIndex(objName1);

            // The edge end points of the entry found by name serve as the reference edge for the
            // incidence casts below.
            Point3D p1 = procSurfObj[index1].OrigEdgeP1;
            Point3D p2 = procSurfObj[index1].OrigEdgeP2;


            if (indexParent > -1)
            {
                // Adaptation runs only under a folding parent; the parent's end points are matched
                // against the corners of each neighbour's parent below.
                if (procSurfObj[indexParent].FoldingObject == true)
                {
                    Point3D pParent1 = procSurfObj[indexParent].OrigEdgeP1;
                    Point3D pParent2 = procSurfObj[indexParent].OrigEdgeP2;


                    string parent = getParentObjectName(parentName1);
                    int indexGParent = getProcSurfObjIndex(parent);
                    // tol1 from getTolerance governs the adaptation tests, while the trim stage
                    // uses the class-level tolerance.
                    double tol1 = getTolerance();


                    // An extend-type detection on an object that is itself a parent ends the
                    // method with 0, before any adaptation or trimming.
                    foreach (NeighboorDetection det2 in obj1.SNeighbourList)
                    {
                        if ((det2.DetectionType == DetectionType.ExtendDT) ||
                           (det2.DetectionType == DetectionType.ExtendDT2))
                        {
                            if (obj1.IsParent() == true)
                            {
                                return iRetVal1;
                            }
                        }
                    }

                    foreach (NeighboorDetection det1 in obj1.SNeighbourList)
                    {
                        string sNeighName = det1.NeighboorName;
                        int nbIndex = getProcSurfObjIndex(sNeighName);
                        if (nbIndex > -1 && nbIndex < procSurfObj.Count())
                        {
                            ProcSurfaceObject neighObj1 = procSurfObj[nbIndex];
                            // Any Adaptation4Trimer detection met here returns 0 at once, so later
                            // neighbours and the whole trim stage are never processed.
                            if (det1.DetectionType == DetectionType.Adaptation4Trimer)
                            {
                                return iRetVal1;
                            }

                            // The plane passes through the neighbour's OrigEdgeP2 and faces
                            // against its depth. boolean1 is true when obj1's P1 end is nearer
                            // this plane than its P2 end, and that choice of end drives the rest
                            // of this iteration.
                            Plane p = new Plane(neighObj1.OrigEdgeP2, neighObj1.DepthDirection * -1.0d);
                            double d1 = obj1.OrigEdgeP1.DistanceTo(p);
                            double d2 = obj1.OrigEdgeP2.DistanceTo(p);
                            bool boolean1 = Math.Abs(d1) < Math.Abs(d2);


                            if (boolean1 == true)
                            {


                                // The bisector point from the nearer end is projected onto the
                                // edge segment stretched one edge length past each end. The
                                // normalized vector from the projection to the point gives the
                                // side on which the contour lies off the edge. If that vector
                                // differs from obj1.Direction by more than tol1, or if no bisector
                                // point exists, this neighbour is skipped.
                                Point3D pbisec = obj1.ExtContourAdapt.GetBisPoint(obj1.OrigEdgeP1,
                                    obj1.OrigEdgeP2);

                                if (pbisec == null)
                                {
                                    continue;
                                }

                                Vector3D Vcbisec1 = new Vector3D(obj1.OrigEdgeP1, obj1.OrigEdgeP2);
                                Vector3D Vcbisec2 = new Vector3D(pbisec.ProjectTo(
                                    new Segment3D(obj1.OrigEdgeP1 - Vcbisec1,
                                    obj1.OrigEdgeP2 + Vcbisec1)), pbisec);
                                Vcbisec2.Normalize();

                                Vector3D VCbisec3 = obj1.Direction.Clone() as Vector3D;

                                VCbisec3.Normalize();


                                double dbtest1 = CustomLib3D.DistanceTo(Vcbisec2, VCbisec3);

                                if (dbtest1 > tol1)
                                {
                                    continue;
                                }

                            }
                            else
                            {

                                // This runs the same test from the P2 end, with the bisector
                                // points taken in the reverse order.
                                Point3D pbisec2 = obj1.ExtContourAdapt.GetBisPoint(obj1.OrigEdgeP2,
                                  obj1.OrigEdgeP1);


                                if (pbisec2 == null)
                                {
                                    continue;
                                }


                                Vector3D Vcbisec12 = new Vector3D(obj1.OrigEdgeP1, obj1.OrigEdgeP2);
                                Vector3D Vcbisec22 = new Vector3D(pbisec2.ProjectTo(
                                    new Segment3D(obj1.OrigEdgeP1 - Vcbisec12,
                                    obj1.OrigEdgeP2 + Vcbisec12)), pbisec2);
                                Vcbisec22.Normalize();


                                Vector3D Vcbisec32 = obj1.Direction.Clone() as Vector3D;
                                Vcbisec32.Normalize();

                                double dbtest2 = CustomLib3D.DistanceTo(Vcbisec22, Vcbisec32);

                                if (dbtest2 > tol1)
                                {

                                    continue;
                                }

                            }



                            // For these detection types the nearer end is mirrored one edge length
                            // outward. With P1=(0,0,0), P2=(10,0,0) and P1 nearer, the point
                            // passed on is (-10,0,0).
                            if (det1.DetectionType == DetectionType.Adaptation4 ||
                                det1.DetectionType == DetectionType.RealIntersection)

                            {

                                Point3D pFoldLine1;

                                if (boolean1 == true)
                                {
                                    Vector3D v1 = new Vector3D(obj1.OrigEdgeP2, obj1.OrigEdgeP1);
                                    pFoldLine1 = obj1.OrigEdgeP1 + v1;
                                }
                                else
                                {
                                    Vector3D v1 = new Vector3D(obj1.OrigEdgeP1, obj1.OrigEdgeP2);
                                    pFoldLine1 = obj1.OrigEdgeP2 + v1;
                                }
                                // Throughout this method, true is passed with points beyond P1 and
                                // false with points beyond P2.
                                obj1.AddEdgeP1orP2(boolean1, pFoldLine1);
                                iAdjustedObjectList.Add(neighObj1.ObjectName);

                            }


                            else if (neighObj1 != null)
                            {
                                // For other detection types the neighbour's parent is checked, if
                                // it has one. Its edge and the same edge shifted by its
                                // DepthDirection give four corner points. bEq1 and bEq2 tell
                                // whether obj1's parent has its P1 or its P2 end within tol1 of
                                // one of those corners.
                                int incidineIndex1 = getProcSurfParentIndex(neighObj1.ObjectName);
                                bool incidinceExists1 = incidineIndex1 > -1;
                                bool bEq1 = false;
                                bool bEq2 = false;


                                if (incidinceExists1 == true)
                                {
                                    ProcSurfaceObject incObj1 = procSurfObj[incidineIndex1];
                                    Point3D pInc1 = incObj1.OrigEdgeP1;
                                    Point3D pInc2 = incObj1.OrigEdgeP2;

                                    Vector3D v11 = incObj1.DepthDirection.Clone() as Vector3D;
                                    Point3D pInc12 = incObj1.OrigEdgeP1 + v11;
                                    Point3D pInc22 = incObj1.OrigEdgeP2 + v11;

                                    bEq1 = pParent1.DistanceTo(pInc1) < tol1 ||
                                        pParent1.DistanceTo(pInc2) < tol1 ||
                                        pParent1.DistanceTo(pInc12) < tol1 ||
                                        pParent1.DistanceTo(pInc22) < tol1;

                                    bEq2 = pParent2.DistanceTo(pInc1) < tol1 ||
                                        pParent2.DistanceTo(pInc2) < tol1 ||
                                        pParent2.DistanceTo(pInc12) < tol1 ||
                                        pParent2.DistanceTo(pInc22) < tol1;


                                    // This case applies when the shared corner is at the parent's
                                    // P1 and the neighbour's parent is folding. A segment 1000
                                    // edge lengths long is cast from p2 through p1 against a plane
                                    // through the neighbour end nearest p1, normal to the
                                    // neighbour's depth. A hit only gates the step: the point
                                    // passed on is P1 pushed out by 100 edge lengths, e.g.
                                    // (-1000,0,0) for the edge (0,0,0)-(10,0,0).
                                    if (bEq1 == true && incObj1.FoldingObject == true)
                                    {

                                        Vector3D Vinc1 = neighObj1.DepthDirection.Clone() as Vector3D;



                                        Point3D pPlinc = neighObj1.OrigEdgeP1.DistanceTo(p1) <
                                            neighObj1.OrigEdgeP2.DistanceTo(p1) ? neighObj1.OrigEdgeP1 :
                                            neighObj1.OrigEdgeP2;


                                        Vector3D Vinc2 = new Vector3D(p2, p1);
                                        Vinc2.Length = Vinc2.Length * 1000.0d;
                                        Plane p4 = new Plane(pPlinc, Vinc1);
                                        Segment3D segPInc = new Segment3D(p2, p2 + Vinc2);


                                        Point3D pIntercInc = null;

                                        segPInc.IntersectWith(p4, out pIntercInc);

                                        if (pIntercInc != null)
                                        {

                                            Vector3D v1 = new Vector3D(obj1.OrigEdgeP2, obj1.OrigEdgeP1);
                                            pIntercInc = obj1.OrigEdgeP1 + v1 * 100.0d;
                                            obj1.AddEdgeP1orP2(true, pIntercInc);
                                            iAdjustedObjectList.Add(neighObj1.ObjectName);
                                        }



                                    }


                                    // This mirrors the case above for the parent's P2 end. It
                                    // casts from p1 through p2 and passes a point 100 edge lengths
                                    // beyond P2.
                                    if (bEq2 == true && incObj1.FoldingObject == true)
                                    {

                                        Vector3D Vinc1 = neighObj1.DepthDirection.Clone() as Vector3D;



                                        Point3D pPlinc = neighObj1.OrigEdgeP1.DistanceTo(p2) <
                                            neighObj1.OrigEdgeP2.DistanceTo(p2) ? neighObj1.OrigEdgeP1 :
                                            neighObj1.OrigEdgeP2;


                                        Vector3D Vinc2 = new Vector3D(p1, p2);
                                        Vinc2.Length = Vinc2.Length * 1000.0d;
                                        Plane p4 = new Plane(pPlinc, Vinc1);
                                        Segment3D segPInc = new Segment3D(p1, p1 + Vinc2);


                                        Point3D pIntercInc = null;

                                        segPInc.IntersectWith(p4, out pIntercInc);

                                        if (pIntercInc != null)
                                        {

                                            Vector3D v1 = new Vector3D(obj1.OrigEdgeP1, obj1.OrigEdgeP2);
                                            pIntercInc = obj1.OrigEdgeP2 + v1 * 100.0d;

                                            obj1.AddEdgeP1orP2(false, pIntercInc);
                                            iAdjustedObjectList.Add(neighObj1.ObjectName);
                                        }



                                    }
                                }


                                // This is also reached when the neighbour has no parent. A segment
                                // of length 100 × (Radius + SheetThickness), 300 for Radius 1 and
                                // thickness 2, is cast outward from P1 against the neighbour's
                                // face plane at its OrigEdgeP1. On a miss it is cast against the
                                // plane one DepthDirection further.
                                if (bEq1 == false && bEq2 == false)
                                {

                                    Vector3D dir1 = new Vector3D(obj1.OrigEdgeP2, obj1.OrigEdgeP1);

                                    dir1.Length = 100.0d * (obj1.Radius + obj1.SheetThickness);
                                    Plane p12 = new Plane(neighObj1.OrigEdgeP1, neighObj1.DepthDirection * -1.0d);
                                    Segment3D segment12 = new Segment3D(obj1.OrigEdgeP1, obj1.OrigEdgeP1 + dir1);
                                    Point3D pInterc1 = null, pInterc2 = null;
                                    segment12.IntersectWith(p12, out pInterc1);
                                    if (pInterc1 == null)
                                    {
                                        Plane p3 = new Plane(neighObj1.OrigEdgeP1 +
                                              neighObj1.DepthDirection,
                                              neighObj1.DepthDirection);
                                        segment12.IntersectWith(p3, out pInterc2);
                                    }



                                    // A hit on either plane passes AddEdgeP1orP2 a point 100 edge
                                    // lengths past P1; the intersection point itself is discarded.
                                    if (pInterc1 != null || pInterc2 != null)
                                    {
                                        Vector3D Vextend1 = new Vector3D(obj1.OrigEdgeP2, obj1.OrigEdgeP1);

                                        pInterc1 = obj1.OrigEdgeP1 + 100.0d * Vextend1;
                                        obj1.AddEdgeP1orP2(true, pInterc1);
                                        iAdjustedObjectList.Add(neighObj1.ObjectName);
                                    }
                                    else
                                    {


                                        // Otherwise the same cast is tried outward from P2,
                                        // against planes through the neighbour's OrigEdgeP2.
                                        dir1 = new Vector3D(obj1.OrigEdgeP1, obj1.OrigEdgeP2);

                                        dir1.Length = 100.0d * (obj1.Radius + obj1.SheetThickness);
                                        p12 = new Plane(neighObj1.OrigEdgeP2, neighObj1.DepthDirection * -1.0d);
                                        segment12 = new Segment3D(obj1.OrigEdgeP2, obj1.OrigEdgeP2 + dir1);
                                        segment12.IntersectWith(p12, out pInterc1);
                                        if (pInterc1 == null)
                                        {
                                            Plane p3 = new Plane(neighObj1.OrigEdgeP2 +
                                                neighObj1.DepthDirection,
                                                neighObj1.DepthDirection);
                                            segment12.IntersectWith(p3, out pInterc2);


                                        }

                                        if (pInterc1 != null || pInterc2 != null)
                                        {
                                            Vector3D Vextend1 = new Vector3D(obj1.OrigEdgeP1, obj1.OrigEdgeP2);

                                            pInterc1 = obj1.OrigEdgeP2 + 100.0d * Vextend1;

                                            obj1.AddEdgeP1orP2(false, pInterc1);
                                            iAdjustedObjectList.Add(neighObj1.ObjectName);
                                        }

                                    }



                                }
                            }

                        }

                    }
                }
            }
            else
            {

                // Without a parent, every neighbour is picked for trimming and no adaptation step
                // runs.
                foreach (NeighboorDetection det1 in obj1.SNeighbourList)
                {

                    iAdjustedObjectList.Add(det1.NeighboorName);
                }

            }

            List<Point3D> casts2 = new List<Point3D>();


            // In the trim stage the surface is rebuilt from the contour on each pass, so each cut
            // starts from the outline left by the previous one.
            foreach (NeighboorDetection det1 in obj1.SNeighbourList)
            {
                string sNeighName = det1.NeighboorName;
                Surface s1 = obj1.GetPlanarSurfaceFromExtContourAdapt();
                int nbIndex = getProcSurfObjIndex(sNeighName);

                if (s1 != null && nbIndex > -1 && nbIndex < procSurfObj.Count())
                {
                    ProcSurfaceObject neighObj1 = procSurfObj[nbIndex];
                    // Folding neighbours, and neighbours not picked in the first stage, are never
                    // used as trimmers.
                    if (neighObj1 != null && neighObj1.FoldingObject == false)
                    {
                        if (iAdjustedObjectList.Contains(neighObj1.ObjectName) == false)
                        {
                            continue;
                        }


                        Vector3D depthDir1 = neighObj1.DepthDirection.Clone() as Vector3D;
                        Point3D pP1 = neighObj1.OrigEdgeP2.Clone() as Point3D;




                        // An Adaptation4Trimer neighbour cuts at the plane through its OrigEdgeP1,
                        // normal to its depth. Every other type uses the neighbour face from
                        // GetNearestTrimerPlane.
                        Plane pTrim1;
                        if (det1.DetectionType == DetectionType.Adaptation4 ||
                            det1.DetectionType == DetectionType.Adaptation4Trimer
                            )


                        {

                            if (det1.DetectionType == DetectionType.Adaptation4Trimer)
                            {
                                Vector3D v11 = neighObj1.DepthDirection.Clone() as Vector3D;

                                pTrim1 = new Plane(neighObj1.OrigEdgeP1,
                                    v11);


                            }
                            else
                            {
                                pTrim1 = GetNearestTrimerPlane(obj1, neighObj1);
                            }

                        }
                        else
                        {
                            pTrim1 = GetNearestTrimerPlane(obj1, neighObj1);
                        }



                        List<Surface> trimingSurf2 = new List<Surface>();
                        trimingSurf2.Add(s1);



                        ssiFailureType retVal1;
                        // A thrown NullReferenceException or EyeshotException counts as no
                        // intersection, so the contour and edge points stay unchanged for this
                        // neighbour.
                        try
                        {
                            retVal1 = Surface.Trim(trimingSurf2, pTrim1, tolerance);
                        }
                        catch (NullReferenceException ex2)
                        {
                            retVal1 = ssiFailureType.NoIntersection;
                        }
                        catch (EyeshotException ex3)
                        {
                            retVal1 = ssiFailureType.NoIntersection;
                        }


                        if (retVal1.Equals(ssiFailureType.NoIntersection) == true)
                        {
                            continue;
                        }


                        // The trimmed surface's edges become the new contour: the old contour is
                        // disposed and then refilled below.
                        ICurve[] edges1 = s1.ExtractEdges();





                        obj1.ExtContourAdapt.Dispose();

                        // The new P1 and P2 are the edge start points nearest the old ones. A
                        // start point 10000 or more away never qualifies.
                        int index2 = 0;
                        Point3D pminP1 = null;
                        double minDB1 = 10000.0d;

                        Point3D pminP2 = null;
                        double minDB2 = 10000.0d;

                        for (int i = 0; i < edges1.Count(); i++)
                        {
                            double db1 = edges1[i].StartPoint.DistanceTo(obj1.OrigEdgeP1);
                            double db2 = edges1[i].StartPoint.DistanceTo(obj1.OrigEdgeP2);

                            if (db1 < minDB1)
                            {
                                pminP1 = edges1[i].StartPoint;
                                minDB1 = db1;
                            }

                            if (db2 < minDB2)
                            {
                                pminP2 = edges1[i].StartPoint;
                                minDB2 = db2;
                            }
                        }


                        obj1.OrigEdgeP1 = pminP1.Clone() as Point3D;
                        obj1.OrigEdgeP2 = pminP2.Clone() as Point3D;


                        // The edge starting at the new P1 becomes the first edge. With no match,
                        // index2 stays 0 and the extracted order is kept.
                        for (int i = 0; i < edges1.Count(); i++)
                        {
                            ICurve i2 = edges1[i];

                            if (i2.StartPoint.DistanceTo(obj1.OrigEdgeP1) < tolerance)
                            {
                                index2 = i;
                                break;
                            }
                        }


                        // Edges are appended from index2 to the end and then from 0 up to
                        // index2-1. The loop keeps its direction but starts at P1: with 5 edges
                        // and index2 2, the order is 2,3,4,0,1. Only types named Line, Curve or
                        // Arc are added; line-like edges get kind 0, and arcs get kind 1 with
                        // their midpoint.
                        for (int j = index2; j < edges1.Count(); j++)
                        {

                            ICurve i3 = edges1[j];
                            if (i3.GetType().Name.Equals("Line") ||
                                i3.GetType().Name.Equals("Curve"))
                            {
                                obj1.ExtContourAdapt.AddEdge(new CustomEdge(0, i3.StartPoint, i3.EndPoint, null));
                            }
                            else if (i3.GetType().Name.Equals("Arc"))
                            {
                                Arc arc1 = i3 as Arc;

                                obj1.ExtContourAdapt.AddEdge(new CustomEdge(1, i3.StartPoint,
                                    i3.EndPoint, arc1.MidPoint));
                            }
                        }


                        // This appends the wrap-around part: the edges that came before P1's edge
                        // in the extracted order.
                        for (int j = 0; j < index2; j++)
                        {

                            ICurve i3 = edges1[j];
                            if (i3.GetType().Name.Equals("Line") ||
                                i3.GetType().Name.Equals("Curve"))
                            {
                                obj1.ExtContourAdapt.AddEdge(new CustomEdge(0, i3.StartPoint, i3.EndPoint, null));
                            }
                            else if (i3.GetType().Name.Equals("Arc"))
                            {
                                Arc arc1 = i3 as Arc;

                                obj1.ExtContourAdapt.AddEdge(new CustomEdge(1, i3.StartPoint, i3.EndPoint, arc1.MidPoint));
                            }
                        }





                    }



                }

            }



            return iRetVal1;
        }


        /// <summary>
        /// Chooses between the trimmer's two faces and returns the one nearer obj1's OrigEdgeP1.
        /// One face passes through the trimmer's OrigEdgeP1 with normal DepthDirection; the other
        /// lies one DepthDirection further with the reversed normal. Overlap applies when
        /// EnableOverlap is set, Overlap is above 0 and either object's Angle is exactly 90. The
        /// chosen face then moves toward the other by SheetThickness × Overlap / 100; thickness 2
        /// and Overlap 50 give a shift of 1.
        /// </summary>
        private static Plane GetNearestTrimerPlane(ProcSurfaceObject obj1,
            ProcSurfaceObject trimerObject)
        {
            Plane trimerPlane = null;

            bool enableOverlap = obj1.EnableOverlap && obj1.Overlap > 0.0d &&
                (obj1.Angle == 90.0d || trimerObject.Angle == 90.0d);

            Plane p1 = new Plane(trimerObject.OrigEdgeP1, 1.0d * trimerObject.DepthDirection);
            Vector3D depth1 = -1.0d * trimerObject.DepthDirection;
            Plane p2 = new Plane(trimerObject.OrigEdgeP1 + trimerObject.DepthDirection, depth1);
            double db1 = p1.DistanceTo(obj1.OrigEdgeP1);
            double db2 = p2.DistanceTo(obj1.OrigEdgeP1);
            bool boolean1 = Math.Abs(db1) < Math.Abs(db2);

            if (enableOverlap == true)
            {
                if (boolean1 == true)
                {
                    Vector3D v1 = trimerObject.DepthDirection.Clone() as Vector3D;
                    v1.Length = obj1.SheetThickness * (obj1.Overlap / 100.0d);
                    trimerPlane = new Plane(trimerObject.OrigEdgeP1 + v1, trimerObject.DepthDirection);
                }
                else
                {
                    Vector3D v1 = depth1.Clone() as Vector3D;
                    v1.Length = obj1.SheetThickness * (obj1.Overlap / 100.0d);
                    trimerPlane = new Plane(trimerObject.OrigEdgeP1 +
                        trimerObject.DepthDirection + v1, depth1);
                }
            }
            else
            {
                trimerPlane = boolean1 == true ? p1 : p2;

            }

            return trimerPlane;
        }

        /// <summary>
        /// Trims the named object's contour surface with each plane in order, rebuilding contour
        /// and edge points after each successful cut. Returns -1 when the object or list is null,
        /// the object is folding, or no plane trims. Returns 1 as soon as a plane misses the
        /// current surface, keeping cuts already made. Returns 0 when at least one plane trimmed
        /// and none missed.
        /// </summary>
        public static int ComputeTrim(string sObject1, List<Plane> trimerPlanes)
        {
            int iRetVal1 = -1;

            int index1 = getProcSurfObjIndex(sObject1);
            ProcSurfaceObject obj1 = procSurfObj[index1];
            if (obj1 == null || trimerPlanes == null)
            {
                return iRetVal1;
            }


            if (obj1.FoldingObject == true)
            {
                return iRetVal1;
            }

            List<Point3D> casts2 = new List<Point3D>();

            // This local tolerance from the user settings hides the class member named tolerance
            // for the whole method.
            double tolerance = UnfoldSettings.UserMode._dTolerance;

            foreach (Plane i in trimerPlanes)
            {

                // The surface is rebuilt each pass, so the next plane cuts the outline left by the
                // previous cut.
                Surface s1 = obj1.GetPlanarSurfaceFromExtContourAdapt();
                IList<Surface> trimingSurf1 = new List<Surface>();
                trimingSurf1.Add(s1);



                ICurve[] cInterc1 = null;

                cInterc1 = trimingSurf1[0].IntersectWith(i, tolerance);

                ssiFailureType retVal1 = ssiFailureType.NoIntersection;


                // A plane that misses the surface ends the method with 1; trims by earlier planes
                // remain in the contour.
                if (cInterc1.Count() > 0)
                {
                    // Only NullReferenceException is caught here, and it counts as no
                    // intersection.
                    try
                    {
                        retVal1 = Surface.Trim(trimingSurf1, i, tolerance);
                    }
                    catch (NullReferenceException ex2)
                    {
                        retVal1 = ssiFailureType.NoIntersection;
                    }

                }
                else
                {
                    iRetVal1 = 1;
                    return iRetVal1;
                }


                if (retVal1.Equals(ssiFailureType.NoIntersection) == false)
                {
                    // Only a surface actually marked trimmed replaces the contour and edge points.
                    if (s1.IsTrimmed == true)
                    {
                        ICurve[] edges1 = s1.ExtractEdges();





                        obj1.ExtContourAdapt.Dispose();

                        // The new P1 and P2 are the nearest edge start points, as in
                        // ComputeAdaptationForExtrudeObject.
                        int index2 = 0;
                        Point3D pminP1 = null;
                        double minDB1 = 10000.0d;

                        Point3D pminP2 = null;
                        double minDB2 = 10000.0d;

                        for (int j = 0; j < edges1.Count(); j++)
                        {
                            double db1 = edges1[j].StartPoint.DistanceTo(obj1.OrigEdgeP1);
                            double db2 = edges1[j].StartPoint.DistanceTo(obj1.OrigEdgeP2);

                            if (db1 < minDB1)
                            {
                                pminP1 = edges1[j].StartPoint;
                                minDB1 = db1;
                            }

                            if (db2 < minDB2)
                            {
                                pminP2 = edges1[j].StartPoint;
                                minDB2 = db2;
                            }
                        }


                        obj1.OrigEdgeP1 = pminP1.Clone() as Point3D;
                        obj1.OrigEdgeP2 = pminP2.Clone() as Point3D;


                        // Here index2 is the edge that ends at the new P1, i.e. the edge arriving
                        // at it.
                        for (int k = 0; k < edges1.Count(); k++)
                        {
                            ICurve i2 = edges1[k];

                            if (i2.EndPoint.DistanceTo(obj1.OrigEdgeP1) < tolerance)
                            {
                                index2 = k;
                                break;
                            }
                        }


                        // Edges are walked backwards from index2 to 0, then from the last down to
                        // index2+1, each with start and end swapped, so the loop starts at P1 and
                        // runs the opposite way. With 5 edges and index2 2, the order is
                        // 2,1,0,4,3. With no edge ending at P1, index2 is 0 and the order is
                        // 0,4,3,2,1.
                        for (int l = index2; l >= 0; l--)
                        {

                            ICurve i3 = edges1[l];
                            if (i3.GetType().Name.Equals("Line") ||
                                i3.GetType().Name.Equals("Curve"))
                            {
                                obj1.ExtContourAdapt.AddEdge(new CustomEdge(0, i3.EndPoint, i3.StartPoint, null));
                            }
                            else if (i3.GetType().Name.Equals("Arc"))
                            {
                                Arc arc1 = i3 as Arc;

                                obj1.ExtContourAdapt.AddEdge(new CustomEdge(1, i3.EndPoint,
                                    i3.StartPoint, arc1.MidPoint));
                            }
                        }


                        for (int l = edges1.Count() - 1; l > index2; l--)
                        {

                            ICurve i3 = edges1[l];
                            if (i3.GetType().Name.Equals("Line") ||
                                i3.GetType().Name.Equals("Curve"))
                            {
                                obj1.ExtContourAdapt.AddEdge(new CustomEdge(0, i3.EndPoint, i3.StartPoint, null));
                            }
                            else if (i3.GetType().Name.Equals("Arc"))
                            {
                                Arc arc1 = i3 as Arc;

                                obj1.ExtContourAdapt.AddEdge(new CustomEdge(1, i3.EndPoint, i3.StartPoint, arc1.MidPoint));
                            }
                        }



                        // This is set on every successful trim and is not reset by later planes
                        // that don't trim.
                        iRetVal1 = 0;

                    }

                }




            }





            return iRetVal1;
        }

        /// <summary>
        /// Returns false unless long strips built from the two objects' edges partially overlap
        /// with at least one intersection curve. It stays true when either name does not resolve to
        /// a valid, non-null object.
        /// </summary>
        private static bool detectNeighbourCollision(string sObject1Name, Point3D pCommonPoint1,
            string sObject2Name)
        {


            bool retval1 = true;


            int index1 = getProcSurfObjIndex(sObject1Name);
            int index2 = getProcSurfObjIndex(sObject2Name);

            if (index1 > -1 && index1 < procSurfObj.Count() && index2 > -1 && index2 < procSurfObj.Count())
            {
                ProcSurfaceObject obj1 = procSurfObj[index1], obj2 = procSurfObj[index2];
                if (obj1 != null && obj2 != null)
                {



                    // Both directions are stretched to 100000, so each strip reaches far along its
                    // object's direction.
                    Vector3D v1 = getProcSurfObjDirection(sObject1Name);
                    Vector3D v2 = getProcSurfObjDirection(sObject2Name);

                    v1.Length = 100000.0d;
                    v2.Length = 100000.0d;

                    double db1 = pCommonPoint1.DistanceTo(getProcSurfObjP1(sObject2Name));
                    double db2 = pCommonPoint1.DistanceTo(getProcSurfObjP2(sObject2Name));

                    // p2 is obj2's edge end nearest the common point.
                    Point3D p2 = db1 < db2 ? getProcSurfObjP1(sObject2Name) : getProcSurfObjP2(sObject2Name);

                    // vd1 runs along obj1's edge away from the common point: to P1, or to P2 when
                    // the common point lies within tolerance of P1. vd2 does the same from p2
                    // along obj2's edge.
                    Vector3D vd1 = (pCommonPoint1.DistanceTo(getProcSurfObjP1(sObject1Name)) > tolerance)
                        ? new Vector3D(pCommonPoint1, getProcSurfObjP1(sObject1Name))
                        : new Vector3D(pCommonPoint1, getProcSurfObjP2(sObject1Name));




                    Vector3D vd2 = (p2.DistanceTo(getProcSurfObjP1(sObject2Name)) > tolerance)
                      ? new Vector3D(p2, getProcSurfObjP1(sObject2Name))
                      : new Vector3D(p2, getProcSurfObjP2(sObject2Name));




                    // Each strip is a closed rectangle: the edge vector, then 100000 along the
                    // direction, back across, and closing at the start point. s2 starts at the
                    // common point for obj1, and s3 starts at p2 for obj2.
                    Point3D pOpp1 = pCommonPoint1 + v1, pOpp2 = p2 + v2;
                    Line l1 = new Line(pCommonPoint1, pCommonPoint1 + vd1);
                    Line l2 = new Line(pCommonPoint1 + vd1, pCommonPoint1 + vd1 + v1);
                    Line l3 = new Line(pCommonPoint1 + vd1 + v1, pCommonPoint1 + v1);
                    Line l4 = new Line(pCommonPoint1 + v1, pCommonPoint1);

                    CompositeCurve cp1 = CustomLib2D.CreateCompositeCurve(new List<ICurve>() { l1, l2, l3, l4 });

                    PlanarSurface s2 = CustomLib3D.CreatePlanarSurface(cp1,null);

                    Line l5 = new Line(p2, p2 + vd2);
                    Line l6 = new Line(p2 + vd2, p2 + vd2 + v2);
                    Line l7 = new Line(p2 + vd2 + v2, p2 + v2);
                    Line l8 = new Line(p2 + v2, p2);

                    CompositeCurve cp2 = CustomLib2D.CreateCompositeCurve(new List<ICurve>() { l5, l6, l7, l8 });

                    PlanarSurface s3 = CustomLib3D.CreatePlanarSurface(cp2, null);



                    ICurve[] cInterc1 = null;

                    // Only a PartialOverlap result with at least one curve keeps true. When the
                    // type differs, short-circuiting skips the curve count.
                    ssiFailureType retVal1 = s2.IntersectWith(s3, tolerance, out cInterc1);

                    if (retVal1 != ssiFailureType.PartialOverlap
                        || cInterc1.Count() == 0)
                    {

                        retval1 = false;

                    }

                }

            }




            return retval1;
        }



    }
}
