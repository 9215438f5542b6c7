/*
 * Static queries and neighbour detection over the shared list procSurfObj of process surface
 * objects. Most public methods scan that list in order for the first object whose ObjectName
 * equals the given name. They return one of its properties, cloned for vectors and points, or a
 * fallback of null, 0, false or an empty list when no name matches. RemoveHole and
 * setSheetThickness change objects in the list and then rebuild their geometry. The
 * folding-neighbour detection clears the folding object's SNeighbourList and adds
 * NeighboorDetection entries to both objects, named by each other's ObjectName. Each entry carries
 * a DetectionType chosen from extension overlap, edge contact or surface intersection, so results
 * depend on list order and on the shared tolerance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;


using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using log4net;
using ZalnoBex;
using IxreZa;
using UnfoldSettings;
using DraleRix;


namespace UnfoldFileFormat
{
    public partial class ProcSurfaceObjectList
    {

        /// <summary>
        /// Returns the object name of the ProcessSurfaceObject having entity as child
        /// </summary>
        /// <param name="iEntityIndex"></param>
        /// <returns></returns>
        public static string getProcSurfObjectByEntity(int iEntityIndex)
        {
            // Range check against the model's entity list; an index of -1 or one past the end
            // returns null without searching procSurfObj.
            if (iEntityIndex > -1 &&
                iEntityIndex < SingleViewportLayout.Entities.Count)
            {
                // Linear scan in list order, so if several objects contain the same entity the one
                // earliest in procSurfObj supplies the name.
                for (int i = 0; i < procSurfObj.Count(); i++)
                {
                    // contains is given the entity object taken from the model at that index, not
                    // the index itself.
                    if (procSurfObj[i].contains(SingleViewportLayout.Entities[iEntityIndex]))
                    {
                        return procSurfObj[i].ObjectName;
                    }

                }
            }
            // Reached for an out-of-range index and also when no object in the list owns the
            // entity.
            return null;
        }

        /// <summary>
        /// Returns the object name of the ProcessSurfaceObject having entity as child and the
        /// contour of the nearest hole
        /// </summary>
        /// <param name="sCurrentObject">Current Object index</param>
        /// <param name="currentPosition">Position to make the search</param>
        /// <param name="SearchTolerance">Tolerance to make the search</param>
        /// <param name="HoleContour">Nearest hole</param>
        /// <returns>0 if state is correct, -1 in other cases</returns>
        public static int getProcSurfObjectByEntityNearestHole(string sCurrentObject, Point3D currentPosition, double SearchTolerance, out ICurve HoleContour)
        {
            int iExportResult;
            int iObjectIndex;

            // An out parameter must be set on every path, so the contour starts as null and stays
            // null when the name is not found.
            HoleContour = null;

            iObjectIndex = -1;

            // A negative index from the name lookup means no object has that name; the -1 set
            // above is only a default that this line replaces.
            iObjectIndex = getProcSurfObjIndex(sCurrentObject);

            if (iObjectIndex >= 0)
            {
                // 0 is returned as soon as the object is found, and the return value of
                // GetNearestHole is not read. A caller must therefore check HoleContour for null
                // itself instead of relying on the status code.
                procSurfObj[iObjectIndex].GetNearestHole(currentPosition, SearchTolerance, out HoleContour);
                return 0;
            }
            // -1 signals only that no object carries the given name.
            return -1;
        }

        /// <summary>
        /// Remove a child hole into a process surface object by his object name, and contour hole
        /// </summary>
        /// <param name="sObjectName"></param>
        /// <param name="hole"></param>
        /// <returns></returns>
        public static bool RemoveHole(string sObjectName, ICurve hole)
        {
            bool bRes;
            int iObjectIndex;

            bRes = false;
            // The result stays false for an unknown name and also when the object reports that it
            // could not remove the hole.
            iObjectIndex = getProcSurfObjIndex(sObjectName);
            if (iObjectIndex > -1)
            {
                // The rebuild runs only when RemoveHole reports success. UpdateContours runs
                // first, so createSurfaceObject works from contours that no longer contain the
                // removed hole.
                if (procSurfObj[iObjectIndex].RemoveHole(hole))
                {
                    procSurfObj[iObjectIndex].UpdateContours();
                    // The surface object is recreated here with EXPORT_TYPE.NONE, so removing a
                    // hole refreshes the object's geometry in place.
                    procSurfObj[iObjectIndex].createSurfaceObject(EXPORT_TYPE.NONE, false, true);
                    bRes = true;
                }

            }
            return bRes;
        }

        /// <summary>
        /// Returns a clon of depth direcion of the operation
        /// </summary>
        /// <param name="sObjectName"></param>
        /// <returns>Vector3D</returns>
        public static Vector3D getProcSurfObjDepthDirection(string sObjectName)
        {
            int i;


            // string.Equals is an ordinal, case-sensitive comparison, and the first matching name
            // wins; the getters below use the same pattern.
            for (i = 0; i < procSurfObj.Count(); i++)
            {
                if (procSurfObj[i].ObjectName.Equals(sObjectName))
                {
                    // A clone is returned, so callers can Normalize or resize the vector without
                    // changing the stored depth direction. The folding detection relies on this
                    // when it normalizes the parent's vector.
                    return procSurfObj[i].DepthDirection.Clone() as Vector3D;
                }
            }
            // null for an unknown name; callers that use the vector straight away, as the folding
            // detection does with ParentBlockName, need the name to exist in the list.
            return null;
        }


        /// <summary>
        /// Returns angle of the operation
        /// </summary>
        /// <param name="sObjectName"></param>
        /// <returns>Vector3D</returns>
        public static double getProcSurfObjAngle(string sObjectName)
        {
            int i;


            for (i = 0; i < procSurfObj.Count(); i++)
            {
                if (procSurfObj[i].ObjectName.Equals(sObjectName))
                {
                    // The angle is in degrees: the folding detection converts it with PI/180
                    // before it builds a rotation.
                    return procSurfObj[i].Angle;
                }
            }
            // The fallback 0 cannot be told apart from an object whose angle really is 0.
            return 0;
        }

        /// <summary>
        /// Returns interior radis of the operation
        /// </summary>
        /// <param name="sObjectName"></param>
        /// <returns></returns>
        public static double getProcSurfObjInteriorRadius(string sObjectName)
        {
            int i;


            for (i = 0; i < procSurfObj.Count(); i++)
            {
                if (procSurfObj[i].ObjectName.Equals(sObjectName))
                {
                    // Radius is the value the folding detection uses to lengthen edges and to
                    // bound endpoint distances.
                    return procSurfObj[i].Radius;
                }
            }
            // Returns 0 for an unknown name, the same as a zero radius.
            return 0;
        }


        /// <summary>
        /// Returns if the operations is a folding type object
        /// </summary>
        /// <param name="sObjectName"></param>
        /// <returns></returns>
        public static bool getProcSurfObjIsFoldingObject(string sObjectName)
        {
            int i;


            for (i = 0; i < procSurfObj.Count(); i++)
            {
                if (procSurfObj[i].ObjectName.Equals(sObjectName))
                {
                    // This flag decides which detection path detectNeighboors takes for the
                    // object.
                    return procSurfObj[i].FoldingObject;
                }
            }
            // An unknown name reads as a non-folding object.
            return false;
        }


        /// <summary>
        /// Returns if overlap is enabled for the operation
        /// </summary>
        /// <param name="sObjectName"></param>
        /// <returns></returns>
        public static bool getProcSurfObjCanDoOverlap(string sObjectName)
        {
            int i;


            for (i = 0; i < procSurfObj.Count(); i++)
            {
                if (procSurfObj[i].ObjectName.Equals(sObjectName))
                {
                    // Returns the object's EnableOverlap flag as it is stored.
                    return procSurfObj[i].EnableOverlap;
                }
            }
            // Unknown names report overlap as disabled.
            return false;
        }

        /// <summary>
        /// Returns if object has corner adjustment actived
        /// </summary>
        /// <param name="sObjectName"></param>
        /// <returns></returns>
        public static bool getProcSurfObjCornerAdjustment(string sObjectName)
        {
            int i;


            for (i = 0; i < procSurfObj.Count(); i++)
            {
                if (procSurfObj[i].ObjectName.Equals(sObjectName))
                {
                    // Returns the stored CornerAdjustment flag of the first matching object.
                    return procSurfObj[i].CornerAdjustment;
                }
            }
            // Unknown names report corner adjustment as off.
            return false;
        }

        /// <summary>
        /// Returns a clon of direcion of the operation (from P0 to P1)
        /// </summary>
        /// <param name="sObjectName"></param>
        /// <returns>Vector3D</returns>
        public static Vector3D getProcSurfObjDirection(string sObjectName)
        {
            int i;


            for (i = 0; i < procSurfObj.Count(); i++)
            {
                if (procSurfObj[i].ObjectName.Equals(sObjectName))
                {
                    // Cloned for the same reason as the depth direction. The folding detection
                    // later sets the length of such a copy to 10000 and to double.MaxValue.
                    return procSurfObj[i].Direction.Clone() as Vector3D;
                }
            }
            // null when no object matches the name.
            return null;
        }


        /// <summary>
        /// Returns the start point of the direction of the selcted path
        /// </summary>
        /// <param name="sObjectName"></param>
        /// <returns></returns>
        public static Point3D getProcSurfObjP1(string sObjectName)
        {
            int i;


            for (i = 0; i < procSurfObj.Count(); i++)
            {
                if (procSurfObj[i].ObjectName.Equals(sObjectName))
                {
                    // Returns a copy of OrigEdgeP1, the first end of the object's original edge,
                    // which the folding detection uses as the rotation axis start and for contact
                    // tests.
                    return procSurfObj[i].OrigEdgeP1.Clone() as Point3D;
                }
            }
            // null for an unknown name.
            return null;
        }

        /// <summary>
        /// Returns the end point of the direction of the selcted path
        /// </summary>
        /// <param name="sObjectName"></param>
        /// <returns></returns>
        public static Point3D getProcSurfObjP2(string sObjectName)
        {
            int i;


            for (i = 0; i < procSurfObj.Count(); i++)
            {
                if (procSurfObj[i].ObjectName.Equals(sObjectName))
                {
                    // Returns a copy of OrigEdgeP2, the second end of the original edge.
                    return procSurfObj[i].OrigEdgeP2.Clone() as Point3D;
                }
            }
            // null for an unknown name.
            return null;
        }

        /// <summary>
        /// Returns the transformation for  the procSurfObj[i].ObjectName == procSurfObj[i].ObjectName;
        /// </summary>
        /// <param name="sObjectName"></param>
        /// <returns></returns>
        public static Transformation GetTransformation(string sObjectName)
        {
            int i;

            for (i = 0; i < procSurfObj.Count(); i++)
            {
                if (procSurfObj[i].ObjectName.Equals(sObjectName))
                {
                    // The transformation is built by the object's own GetTransformation; this
                    // method only finds the object by name.
                    return procSurfObj[i].GetTransformation();
                }
            }
            // null when the name is not in the list.
            return null;
        }

        /// <summary>
        /// Returns parent block name of sObjectName
        /// </summary>
        /// <param name="sObjectName"></param>
        /// <returns></returns>
        public static string getParentObjectName(string sObjectName)
        {
            int iCount;

            for (iCount = 0; iCount < procSurfObj.Count(); iCount++)
            {
                if (procSurfObj[iCount].ObjectName.Equals(sObjectName))
                {
                    // The stored parent name can itself be null, so a null result does not prove
                    // that the name was unknown.
                    return procSurfObj[iCount].ParentBlockName;
                }
            }

            return null;
        }


        /// <summary>
        /// Returns all the vertices of the procSurfObj.ObjectName == ObjectName.
        /// If any escape properties in the call to the function are fulfilled the first 
        /// vertex is the end point of Direction vector of the operation
        /// </summary>
        /// <param name="ObjectName">Object Name</param>
        /// <returns></returns>
        public static List<Point3D> GetVerticesFromGeometry(string sObjectName)
        {
            int iCount;

            for (iCount = 0; iCount < procSurfObj.Count(); iCount++)
            {
                if (procSurfObj[iCount].ObjectName.Equals(sObjectName))
                {
                    // Delegates to the matching object, which decides the vertex order.
                    return procSurfObj[iCount].GetVerticesFromGeometry();
                }
            }

            // A new empty list instead of null, so callers can iterate over the result without a
            // null check.
            return new List<Point3D>();
        }

        /// <summary>
        /// Returns the property value
        /// </summary>
        /// <param name="sObjectName"></param>
        /// <returns></returns>
        public static double getSheetThickness(string sObjectName)
        {
            int iCount;

            for (iCount = 0; iCount < procSurfObj.Count(); iCount++)
            {
                if (procSurfObj[iCount].ObjectName.Equals(sObjectName))
                {
                    // Returns the thickness stored on the first object with this name.
                    return procSurfObj[iCount].SheetThickness;
                }
            }
            // 0 for an unknown name, the same value as a zero thickness.
            return 0;

        }

        /// <summary>
        /// Sets the sheet thicknes to all the operations presents
        /// </summary>
        /// <param name="dsheetThickness"></param>
        public static void setSheetThickness(double dsheetThickness)
        {
            int iCount;
            {
                // Every object in the list gets the same thickness; there is no per-object variant
                // here.
                for (iCount = 0; iCount < procSurfObj.Count(); iCount++)
                {
                    procSurfObj[iCount].SheetThickness = dsheetThickness;
                    // The depth direction's length is kept equal to the thickness. Adding
                    // DepthDirection to an edge point therefore reaches the opposite face of the
                    // sheet: with thickness 2, a point on the edge at z=0 moves to z=2 when
                    // DepthDirection points along +Z.
                    procSurfObj[iCount].DepthDirection.Length = dsheetThickness;
                }

                // Geometry is refreshed once, after all objects have the new thickness, rather
                // than once per object.
                RefreshGeometry(false);
            }

        }

        /// <summary>
        /// Gets the SingleViewportLauyout property from the class
        /// </summary>
        public static Model SingleViewportLayout { get => singleViewportLayout; set => singleViewportLayout = value; }

        /// <summary>
        /// Finds if there is a neighboor into all the operations present
        /// </summary>
        /// <param name="obj1"></param>
        /// <returns></returns>
        public static int detectNeighboors(ProcSurfaceObject obj1)
        {
            int iNeighboor = -1;

            // A null object skips detection entirely.
            if (obj1 != null)
            {
                // The folding path rebuilds the object's SNeighbourList and also adds entries to
                // the neighbours' lists as a side effect.
                if (obj1.FoldingObject)
                {
                    // Object is a folding area
                    detectNeighboorsForFoldingObject(obj1);
                }
                else
                {
                    // Object is an extrude type
                    detectNeighboorsForExtrudeObject(obj1);
                }
            }

            return iNeighboor;
        }

        /// <summary>
        /// Detects if sufaceRef have a neighboor on the segment segRef
        /// </summary>
        /// <param name="refObj"></param>
        /// <param name="segRef"></param>
        /// <returns></returns>
        public static int detectNeighboorAt(ProcSurfaceObject refObj, Segment3D segRef)
        {
            // -1 is the result when no other object shares an edge with segRef.
            int iNeighboor = -1;
            Segment3D intersectSegmentRef;
            List<Segment3D> intersectlistSegment;
            Segment3D segCurrentObj;
            Segment3D segOtherObj;

            if (refObj != null)
            {
                // segRef is moved by the depth direction with its endpoints swapped, giving the
                // matching edge on the other face of the sheet. For example, segRef
                // (0,0,0)-(10,0,0) with DepthDirection (0,0,2) gives (10,0,2)-(0,0,2).
                segCurrentObj = new Segment3D(segRef.P1 + refObj.DepthDirection, segRef.P0 + refObj.DepthDirection);
                // look form othe elements involved
                foreach (ProcSurfaceObject pso in ProcSurfObj)
                {
                    // The reference object itself and the object named as its parent block are
                    // never reported as neighbours.
                    if (pso != refObj)
                    {
                        if (pso.ObjectName != refObj.ParentBlockName)
                        {
                            foreach (CustomEdge ce in pso.ExtContourAdapt.Edges)
                            {
                                // Only contour edges whose IEdgeType is 0 take part in the
                                // comparison.
                                if (ce.IEdgeType == 0)
                                {
                                    segOtherObj = new Segment3D(ce.P0, ce.P1);
                                    // The near face is tested first. The offset edge is tried only
                                    // when that test finds no colinear overlap, so contact on
                                    // either face of the sheet counts.
                                    if (!CustomLib2D.AreColinearAndIntersected(segOtherObj, segRef, out intersectSegmentRef, out intersectlistSegment, tolerance))
                                    {
                                        CustomLib2D.AreColinearAndIntersected(segOtherObj, segCurrentObj, out intersectSegmentRef, out intersectlistSegment, tolerance);
                                    }

                                    // The shared piece must be longer than tolerance, so edges
                                    // that touch only at a point do not count. The first
                                    // qualifying object in list order is returned by its index.
                                    if ((intersectSegmentRef != null) && (intersectSegmentRef.Length > tolerance))
                                    {
                                        return getProcSurfObjIndex(pso.ObjectName);
                                    }
                                }
                            }
                        }

                    }
                }
            }

            return iNeighboor;
        }

        /// <summary>
        /// Detects the neighboor of a folding object 
        /// </summary>
        /// <param name="obj1"></param>
        /// <returns></returns>
        public static int detectNeighboorsForFoldingObject(ProcSurfaceObject obj1)
        {
            int iNeighboor = -1;
            string parentBlock;
            int obj1Index;
            int iparentIndex;
            int iCurrentParentIndex;
            Surface surfFace1;
            Surface surfFace2;
            ICurve[] curvesIntersectionResult;
            ssiFailureType iNeighboorDetected;
            Transformation trans;
            bool bOtherObjectDefined;

            iNeighboor = -1;

            if (obj1 != null)
            {
                // Index of the current object
                obj1Index = getProcSurfObjIndex(obj1.ObjectName);

                // Get the parent name for the folding object
                parentBlock = obj1.ParentBlockName;

                // Search for the parent index and the grand parent index for the folding object
                iparentIndex = getProcSurfParentIndex(obj1.ObjectName);
                // This is the parent index of the parent block, in other words the grandparent. A
                // candidate at this index later gets a different up/down contact test.
                iCurrentParentIndex = getProcSurfParentIndex(parentBlock);

                // Only this object's list is replaced. Entries it added to other objects' lists on
                // earlier runs remain, and the name checks below stop duplicates from being added
                // there.
                obj1.SNeighbourList = new List<NeighboorDetection>();

                // Without a parent the new list stays empty and -1 is returned.
                if (iparentIndex >= 0)
                {
                    // Surface object for obj1 can be prepared,
                    surfFace1 = obj1.GetPlanarSurfaceFromExtContourAdapt();
                    surfFace2 = null;
                    curvesIntersectionResult = null;

                    if (surfFace1 != null)
                    {
                        // A fold steeper than 90 degrees is rotated back about its original edge
                        // before the surfaces are intersected. Candidates with such a fold get the
                        // same rotation further down.
                        if (obj1.Angle > 90 && obj1.ParentBlockName != null)
                        {
                            // Transforms the current surface, rotating the surface to the parent block angle
                            Vector3D vParentDepthDir = getProcSurfObjDepthDirection(obj1.ParentBlockName);
                            vParentDepthDir.Normalize();
                            Vector3D vCurrentDepthDir = obj1.DepthDirection.Clone() as Vector3D;
                            vCurrentDepthDir.Normalize();

                            {
                                // The rotation is -(Angle - 90) degrees converted to radians. For
                                // Angle 135 this is -45 degrees, about -0.785 rad, about the axis
                                // from OrigEdgeP1 to OrigEdgeP2.
                                double dAngleRad = -(obj1.Angle - 90) * Math.PI / 180;
                                trans = new Rotation(dAngleRad, obj1.OrigEdgeP1, obj1.OrigEdgeP2);
                                {
                                    // If the rotation throws an ArgumentException the whole
                                    // detection stops. The object keeps the empty list created
                                    // above and -1 is returned.
                                    try
                                    {
                                        surfFace1.TransformBy(trans);

                                    }
                                    catch (ArgumentException)
                                    {
                                        return iNeighboor;
                                    }
                                }
                            }

                        }
                        // Every other object is a candidate except this object and its parent.
                        for (int iCount = 0; iCount < procSurfObj.Count(); iCount++)
                        {
                            if ((iCount != obj1Index) &&
                                (iCount != iparentIndex))
                            {

                                int iCurrentNeighboorParentIndex;

                                // Looks for the index of the parent block index
                                iCurrentNeighboorParentIndex = getProcSurfParentIndex(iCount);

                                if (iCurrentNeighboorParentIndex > -1)
                                {
                                    ProcSurfaceObject ps = ProcSurfObj[iCurrentNeighboorParentIndex];
                                    // The extension checks below run only when the candidate's
                                    // parent is not itself a folding object.
                                    if (!ps.FoldingObject)
                                    {
                                        bool bIsExtendNeighboor = false;
                                        // Check if are extended DT2 or simple Extend2
                                        if (ps.SNeighbourList.Count > 0)
                                        {
                                            // If the candidate's parent already lists this
                                            // object's parent block as Extend2 or ExtendDT2, the
                                            // candidate counts as an extension neighbour without
                                            // any geometric test.
                                            foreach (NeighboorDetection nd in ps.SNeighbourList)
                                            {
                                                if (nd.NeighboorName == obj1.ParentBlockName)
                                                {
                                                    if ((nd.DetectionType == DetectionType.ExtendDT2) ||
                                                        (nd.DetectionType == DetectionType.Extend2))
                                                    {
                                                        bIsExtendNeighboor = true;
                                                        break;
                                                    }
                                                }

                                            }
                                        }
                                        if (!bIsExtendNeighboor)
                                        {
                                            // Otherwise both folds must have the same normalized
                                            // depth direction within tolerance and exactly equal
                                            // Angle and Radius. In addition, both edges are
                                            // lengthened by 2*Radius at each end and must
                                            // intersect. For example, an edge (0,0,0)-(10,0,0)
                                            // with Radius 1 becomes (-2,0,0)-(12,0,0).
                                            Vector3D cm1 = obj1.DepthDirection.Clone() as Vector3D;
                                            Vector3D cm2 = procSurfObj[iCount].DepthDirection.Clone() as Vector3D;
                                            cm1.Normalize();
                                            cm2.Normalize();
                                            if ((CustomLib3D.DistanceTo(cm1, cm2) < tolerance) &&
                                                (obj1.Angle == procSurfObj[iCount].Angle) &&
                                                (obj1.Radius == procSurfObj[iCount].Radius))
                                            {
                                                Vector3D v;
                                                v = new Vector3D(obj1.OrigEdgeP1, obj1.OrigEdgeP2);
                                                v.Length = 2 * obj1.Radius;
                                                Segment3D segObj1 = new Segment3D(obj1.OrigEdgeP1 - v, obj1.OrigEdgeP2 + v);
                                                v = new Vector3D(procSurfObj[iCount].OrigEdgeP1, procSurfObj[iCount].OrigEdgeP2);
                                                v.Length = 2 * procSurfObj[iCount].Radius;
                                                Segment3D segCurrentObject = new Segment3D(procSurfObj[iCount].OrigEdgeP1 - v, procSurfObj[iCount].OrigEdgeP2 + v);

                                                // The lengthened edges are intersected with a fixed
                                                // tolerance of 0.0001, not the shared tolerance.
                                                if (CustomLib2D.IntersectWith(segObj1, segCurrentObject, false, 0.0001) != null)
                                                {
                                                    bIsExtendNeighboor = true;
                                                }
                                            }
                                        }

                                        if (bIsExtendNeighboor)
                                        {
                                            ProcSurfaceObject subParent = procSurfObj[iCount];

                                            {
                                                // An extension candidate is dropped unless some pair
                                                // of the two objects' parentEdgeSelected endpoints
                                                // is closer than Radius + SheetThickness +
                                                // tolerance. With Radius 1 and thickness 2 that
                                                // bound is 3 plus tolerance. The continue also skips
                                                // the corner tests further down for this candidate.
                                                if (!(subParent.parentEdgeSelectedP1.DistanceTo(obj1.parentEdgeSelectedP1) < obj1.Radius + obj1.SheetThickness + tolerance) &&
                                                    !(subParent.parentEdgeSelectedP1.DistanceTo(obj1.parentEdgeSelectedP2) < obj1.Radius + obj1.SheetThickness + tolerance) &&
                                                    !(subParent.parentEdgeSelectedP2.DistanceTo(obj1.parentEdgeSelectedP1) < obj1.Radius + obj1.SheetThickness + tolerance) &&
                                                    !(subParent.parentEdgeSelectedP2.DistanceTo(obj1.parentEdgeSelectedP2) < obj1.Radius + obj1.SheetThickness + tolerance))
                                                {
                                                    continue;
                                                }
                                            }
                                            // Rays of length 10000 start from each edge midpoint
                                            // along its Direction. If the rays cross, the pair is
                                            // Extend2; otherwise it is ExtendDT2.
                                            Point3D ref1 = new Segment3D(obj1.OrigEdgeP1, obj1.OrigEdgeP2).MidPoint;
                                            Vector3D dir1 = obj1.Direction.Clone() as Vector3D;
                                            dir1.Length = 10000;
                                            Segment3D segEdgeObjInProcess = new Segment3D(ref1, ref1 + dir1);
                                            Point3D ref2 = new Segment3D(procSurfObj[iCount].OrigEdgeP1, procSurfObj[iCount].OrigEdgeP2).MidPoint;
                                            dir1 = procSurfObj[iCount].Direction.Clone() as Vector3D;
                                            dir1.Length = 10000;
                                            Segment3D segEdgeProcSurfObj = new Segment3D(ref2, ref2 + dir1);
                                            bool bIsExtend2 = CustomLib2D.IntersectWith(segEdgeObjInProcess, segEdgeProcSurfObj, false, 0.0001) != null;
                                            DetectionType dt = bIsExtend2 ? DetectionType.Extend2 : DetectionType.ExtendDT2;


                                            // Each side receives the entry only when it has no
                                            // entry with the other's name yet, so detecting the
                                            // same pair again never changes an existing type.
                                            if (procSurfObj[obj1Index].SNeighbourList.Where(p => p.NeighboorName == procSurfObj[iCount].ObjectName).Count() == 0)
                                            {
                                                procSurfObj[obj1Index].SNeighbourList.Add(new NeighboorDetection(procSurfObj[iCount].ObjectName, dt));
                                            }
                                            // Whether or not the candidate already lists this
                                            // object, both branches continue, so an extension
                                            // neighbour is never tested as a corner or overlap
                                            // neighbour.
                                            if (!(procSurfObj[iCount].SNeighbourList.Where(p => p.NeighboorName == obj1.ObjectName).Count() == 0))
                                            {
                                                continue;
                                            }

                                            procSurfObj[iCount].SNeighbourList.Add(new NeighboorDetection(procSurfObj[obj1Index].ObjectName, dt));

                                            continue;
                                        }

                                    }
                                }

                                // ClosestPointTo returns a parameter on the candidate's edge, and
                                // PointAt turns it back into a point. Each flag is true when that
                                // point lies within tolerance of the matching endpoint of this
                                // object's edge.
                                Segment3D segCurrentNeighboor = new Segment3D(procSurfObj[iCount].OrigEdgeP1, procSurfObj[iCount].OrigEdgeP2);
                                double dNV04ClosestIndexRef = segCurrentNeighboor.ClosestPointTo(obj1.OrigEdgeP1);
                                double dnV05ClosestIndexRef = segCurrentNeighboor.ClosestPointTo(obj1.OrigEdgeP2);

                                bool bPIODSV03 = segCurrentNeighboor.PointAt(dNV04ClosestIndexRef).DistanceTo((obj1.OrigEdgeP1)) < tolerance;
                                bool bPIODSV04 = segCurrentNeighboor.PointAt(dnV05ClosestIndexRef).DistanceTo((obj1.OrigEdgeP2)) < tolerance;

                                // With a positive Overlap, an endpoint that missed is moved inward
                                // along the edge by SheetThickness times Overlap/100 and tested
                                // again. The retry reuses the closest-point parameter found for
                                // the unshifted endpoint.
                                if (obj1.Overlap > 0)
                                {
                                    if (!bPIODSV03)
                                    {
                                        Vector3D v = new Vector3D((obj1.OrigEdgeP1), (obj1.OrigEdgeP2));
                                        v.Length = obj1.SheetThickness * (obj1.Overlap / 100);
                                        bPIODSV03 = segCurrentNeighboor.PointAt(dNV04ClosestIndexRef).DistanceTo(((obj1.OrigEdgeP1) + v)) < tolerance;
                                    }
                                    if (!bPIODSV04)
                                    {
                                        Vector3D v = new Vector3D((obj1.OrigEdgeP2), (obj1.OrigEdgeP1));
                                        v.Length = obj1.SheetThickness * (obj1.Overlap / 100);
                                        bPIODSV04 = segCurrentNeighboor.PointAt(dnV05ClosestIndexRef).DistanceTo(((obj1.OrigEdgeP2) + v)) < tolerance;
                                    }
                                }

                                {
                                    int iCurrentNeighboorIndex;
                                    // The candidate's own parent is resolved by name for the
                                    // offset tests that follow.
                                    iCurrentNeighboorIndex = getProcSurfParentIndex(procSurfObj[iCount].ObjectName);

                                    if ((iCurrentNeighboorIndex > -1) && (obj1.FoldingObject) && (procSurfObj[iCount].FoldingObject))
                                    {
                                        // Extended the start and end points of the folding object
                                        Point3D fP1;
                                        Point3D fP2;
                                        Point3D fP3;
                                        Point3D fP4;

                                        fP1 = obj1.OrigEdgeP1.Clone() as Point3D;
                                        fP2 = obj1.OrigEdgeP2.Clone() as Point3D;

                                        Plane plane1 = new Plane(procSurfObj[iparentIndex].OrigEdgeP1, obj1.DepthDirection);
                                        Plane plane2 = new Plane(fP1, obj1.DepthDirection);
                                        Segment3D segIntersect = null;
                                        planeIntersectionType planeResult = MathUtils.Intersection(plane1, plane2, out segIntersect);
                                        if (!planeResult.Equals(planeIntersectionType.None))
                                        {
                                            fP1 = fP1 + procSurfObj[iparentIndex].DepthDirection;
                                            fP2 = fP2 + procSurfObj[iparentIndex].DepthDirection;
                                        }
                                        else
                                        {
                                            fP1 = fP1 - procSurfObj[iparentIndex].DepthDirection;
                                            fP2 = fP2 - procSurfObj[iparentIndex].DepthDirection;
                                        }
                                        fP3 = procSurfObj[iCount].OrigEdgeP1.Clone() as Point3D;
                                        fP4 = procSurfObj[iCount].OrigEdgeP2.Clone() as Point3D;

                                        plane1 = new Plane(procSurfObj[iCurrentNeighboorIndex].OrigEdgeP1, procSurfObj[iCount].DepthDirection);
                                        plane2 = new Plane(fP1, procSurfObj[iCount].DepthDirection);
                                        segIntersect = null;
                                        planeResult = MathUtils.Intersection(plane1, plane2, out segIntersect);
                                        if (!planeResult.Equals(planeIntersectionType.None))
                                        {
                                            fP3 = fP3 + procSurfObj[iCurrentNeighboorIndex].DepthDirection;
                                            fP4 = fP4 + procSurfObj[iCurrentNeighboorIndex].DepthDirection;
                                        }
                                        else
                                        {
                                            fP3 = fP3 - procSurfObj[iCurrentNeighboorIndex].DepthDirection;
                                            fP4 = fP4 - procSurfObj[iCurrentNeighboorIndex].DepthDirection;
                                        }

                                        Point3D refO;
                                        Point3D refC;
                                        Vector3D dir;
                                        refO = new Segment3D(obj1.OrigEdgeP1, obj1.OrigEdgeP2).MidPoint;
                                        refC = new Segment3D(procSurfObj[iCount].OrigEdgeP1, procSurfObj[iCount].OrigEdgeP2).MidPoint;
                                        dir = obj1.Direction.Clone() as Vector3D;
                                        dir.Length = double.MaxValue;
                                        Segment3D seg = new Segment3D(refO, (refO + dir));
                                        Plane planeC = new Plane(refC, new Vector3D(procSurfObj[iCount].OrigEdgeP1, procSurfObj[iCount].OrigEdgeP2));

                                        seg.IntersectWith(planeC, out Point3D PointIntersection);

                                        if (PointIntersection == null)
                                        {
                                            if (!(procSurfObj[iCount].FoldingObject && (iparentIndex == (iCount + 1))))
                                            {
                                                if ((fP1.DistanceTo(fP3) < tolerance) ||
                                                    (fP1.DistanceTo(fP4) < tolerance))
                                                {
                                                }
                                                if ((fP2.DistanceTo(fP3) < tolerance) ||
                                                    (fP2.DistanceTo(fP4) < tolerance))
                                                {
                                                }
                                            }
                                        }
                                    }

                                    // Looks for other intersection or contact points

                                    bool bDSV034 = segCurrentNeighboor.PointAt(dNV04ClosestIndexRef).DistanceTo((obj1.OrigEdgeP1) + (procSurfObj[iparentIndex].DepthDirection)) < tolerance ||
                                                   segCurrentNeighboor.PointAt(dNV04ClosestIndexRef).DistanceTo((obj1.OrigEdgeP1) - (procSurfObj[iparentIndex].DepthDirection)) < tolerance;
                                    // These flags test the same closest points against this
                                    // object's edge endpoints moved by plus or minus the parent's
                                    // depth direction. This detects contact with the opposite face
                                    // of the sheet.
                                    bool bDSV044 = segCurrentNeighboor.PointAt(dnV05ClosestIndexRef).DistanceTo((obj1.OrigEdgeP2) + (procSurfObj[iparentIndex].DepthDirection)) < tolerance ||
                                                   segCurrentNeighboor.PointAt(dnV05ClosestIndexRef).DistanceTo((obj1.OrigEdgeP2) - (procSurfObj[iparentIndex].DepthDirection)) < tolerance;

                                    // When the candidate is the grandparent, its end-of-fold
                                    // points shifted by its own depth direction replace the test
                                    // above. If either of those points is null, the earlier flags
                                    // are kept.
                                    if (iCount == iCurrentParentIndex)
                                    {
                                        Point3D ep1;
                                        Point3D ep2;
                                        // Get the current section parent edges points
                                        procSurfObj[iCount].getEndSurfaceFolding(out ep1, out ep2);
                                        if ((ep1 != null) && (ep2 != null))
                                        {
                                            bDSV034 = procSurfObj[obj1Index].OrigEdgeP1.DistanceTo(ep1 + procSurfObj[iCount].DepthDirection) < tolerance ||
                                                      procSurfObj[obj1Index].OrigEdgeP1.DistanceTo(ep2 + procSurfObj[iCount].DepthDirection) < tolerance;
                                            bDSV044 = procSurfObj[obj1Index].OrigEdgeP2.DistanceTo(ep1 + procSurfObj[iCount].DepthDirection) < tolerance ||
                                                      procSurfObj[obj1Index].OrigEdgeP2.DistanceTo(ep2 + procSurfObj[iCount].DepthDirection) < tolerance;
                                        }
                                    }


                                    // Detection types are chosen in priority order. Direct edge
                                    // contact marks both sides StandardCorner. Offset contact
                                    // gives UpDown on this object and UpDownDT on the candidate.
                                    // Failing both, the two surfaces are intersected.
                                    if (bPIODSV03 || bPIODSV04)
                                    {
                                        if (obj1.SNeighbourList.Where(p => p.NeighboorName == procSurfObj[iCount].ObjectName).Count() == 0)
                                        {
                                            obj1.SNeighbourList.Add(new NeighboorDetection(procSurfObj[iCount].ObjectName, DetectionType.StandardCorner));
                                        }
                                        if (procSurfObj[iCount].SNeighbourList.Where(p => p.NeighboorName == obj1.ObjectName).Count() == 0)
                                        {
                                            procSurfObj[iCount].SNeighbourList.Add(new NeighboorDetection(obj1.ObjectName, DetectionType.StandardCorner));
                                        }

                                    }
                                    else if (bDSV034 || bDSV044)
                                    {
                                        if (obj1.SNeighbourList.Where(p => p.NeighboorName == procSurfObj[iCount].ObjectName).Count() == 0)
                                        {
                                            obj1.SNeighbourList.Add(new NeighboorDetection(procSurfObj[iCount].ObjectName, DetectionType.UpDown));
                                        }
                                        if (procSurfObj[iCount].SNeighbourList.Where(p => p.NeighboorName == obj1.ObjectName).Count() == 0)
                                        {
                                            procSurfObj[iCount].SNeighbourList.Add(new NeighboorDetection(obj1.ObjectName, DetectionType.UpDownDT));
                                        }

                                    }
                                    else
                                    {
                                        // determine if are crossing planes for the orsamentation object found
                                        bOtherObjectDefined = false;

                                        {
                                            // The candidate's planar surface is rotated back in
                                            // the same way when its angle exceeds 90 degrees.
                                            // Unlike the rotation of this object, this one is not
                                            // wrapped in a try block.
                                            surfFace2 = procSurfObj[iCount].GetPlanarSurfaceFromExtContourAdapt();
                                            if (surfFace2 != null)
                                            {
                                                if ((procSurfObj[iCount].Angle > 90) && (procSurfObj[iCount].ParentBlockName != null))
                                                {

                                                    Vector3D vParentDepthDir = getProcSurfObjDepthDirection(procSurfObj[iCount].ParentBlockName);
                                                    vParentDepthDir.Normalize();
                                                    Vector3D vCurrentDepthDir = procSurfObj[iCount].DepthDirection.Clone() as Vector3D;
                                                    vCurrentDepthDir.Normalize();

                                                    {
                                                        double dAngleRad = -(procSurfObj[iCount].Angle - 90) * Math.PI / 180;
                                                        trans = new Rotation(dAngleRad, procSurfObj[iCount].OrigEdgeP1, procSurfObj[iCount].OrigEdgeP2);
                                                        surfFace2.TransformBy(trans);
                                                    }
                                                }
                                                iNeighboorDetected = surfFace1.IntersectWith(surfFace2, tolerance, ref curvesIntersectionResult);
                                                // A neighbour requires either a CurvesOverlap result
                                                // with at least one intersection curve or coincident
                                                // surfaces; a plain crossing curve does not count.
                                                bOtherObjectDefined = iNeighboorDetected.Equals(ssiFailureType.CurvesOverlap) && (curvesIntersectionResult.Count() > 0);
                                                if (iNeighboorDetected.Equals(ssiFailureType.SurfacesCoincide))
                                                {
                                                    bOtherObjectDefined = true;
                                                }
                                            }
                                            else
                                            {
                                                // Avoid the check
                                                bOtherObjectDefined = false;
                                            }
                                        }

                                        // Each side is tagged ManualOverlap_Up when the object it
                                        // points to is named "object0", otherwise ManualOverlap.
                                        // For example, object3 against object0 gives object3 a
                                        // ManualOverlap_Up entry and object0 a ManualOverlap
                                        // entry.
                                        if (bOtherObjectDefined)
                                        {
                                            // the other object is a neighboor
                                            if (procSurfObj[obj1Index].SNeighbourList.Where(p => p.NeighboorName == procSurfObj[iCount].ObjectName).Count() == 0)
                                            {
                                                if (procSurfObj[iCount].ObjectName.Equals("object0"))
                                                {
                                                    procSurfObj[obj1Index].SNeighbourList.Add(new NeighboorDetection(procSurfObj[iCount].ObjectName, DetectionType.ManualOverlap_Up));
                                                }
                                                else
                                                {
                                                    procSurfObj[obj1Index].SNeighbourList.Add(new NeighboorDetection(procSurfObj[iCount].ObjectName, DetectionType.ManualOverlap));
                                                }
                                            }
                                            if (procSurfObj[iCount].SNeighbourList.Where(p => p.NeighboorName == procSurfObj[obj1Index].ObjectName).Count() == 0)
                                            {
                                                if (procSurfObj[obj1Index].ObjectName.Equals("object0"))
                                                {
                                                    procSurfObj[iCount].SNeighbourList.Add(new NeighboorDetection(procSurfObj[obj1Index].ObjectName, DetectionType.ManualOverlap_Up));
                                                }
                                                else
                                                {
                                                    procSurfObj[iCount].SNeighbourList.Add(new NeighboorDetection(procSurfObj[obj1Index].ObjectName, DetectionType.ManualOverlap));
                                                }
                                            }
                                        }
                                    }

                                }
                            }
                        }
                    }
                }

            }
            return iNeighboor;
        }
    }


}
