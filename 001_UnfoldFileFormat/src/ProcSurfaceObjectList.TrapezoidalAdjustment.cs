/*
 * Reshapes the outline of a folding surface object at the ends of its bend edge, replacing the
 * first edge and the edge second from last of its adapted contour with generated sine-form
 * profiles. The first method trims the ends against the edges of the object's neighbours. The
 * second trims them against the attached children, and also moves each child's edge points onto
 * the bend. Both rebuild the bend axis from the parent's depth direction, rotate the edge about
 * it, extend it, and intersect it with a plane through each bounding segment. Both return -1 for
 * non-folding objects and 0 otherwise.
 */
#region U S I N G   D I R E C T I V E S

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using UnfoldSettings;
#endregion

namespace UnfoldFileFormat {
    public partial class ProcSurfaceObjectList {
        #region P U B L I C   M E T H O D S

        /// <summary>
        /// computes trapezoidal adjustment for folding object
        /// </summary>
        static public int ComputeTrapezoidalAdjustmentForFoldingObject(ProcSurfaceObject obj1) {
            // Only folding objects are adjusted; any other object returns -1 with its contours
            // untouched.
            if (!obj1.FoldingObject)
                return -1;

            Segment3D inEdge      = new Segment3D(obj1.OrigEdgeP1, obj1.OrigEdgeP2);
            Segment3D neighBourP1 = null;
            Segment3D neighBourP2 = null;
            // Both neighbour segments start as null, and the call can leave either one null when
            // that end of the edge has no neighbour.
            GetNeighBoursEdges(obj1.ObjectName, obj1.ParentBlockName, inEdge, out neighBourP1, out neighBourP2);

            // With no neighbour at either end there is nothing to trim against, so the contour
            // stays as it is.
            if (neighBourP1 == null && neighBourP2 == null)
                return -1;
     
            if (neighBourP1 != null) { 
                Vector3D v1 = new Vector3D(neighBourP1.P0, neighBourP1.P1);
                Vector3D v2 = new Vector3D(inEdge.P0, inEdge.P1);
                v1.Normalize();
                v2.Normalize();
                double angle1 = Math.Abs(CustomLib3D.AngleBetween(v1, v2));

                // Moves P0 back and P1 forward by the segment's own vector, making it three times
                // as long so later intersections can fall outside the original ends;
                // (0,0,0)-(1,0,0) becomes (-1,0,0)-(2,0,0).
                Vector3D extVec = new Vector3D(neighBourP1.P0, neighBourP1.P1);
                neighBourP1.P0 -= extVec;
                neighBourP1.P1 += extVec;
            }

            if (neighBourP2 != null) {
                Vector3D v1 = new Vector3D(neighBourP2.P0, neighBourP2.P1);
                Vector3D v2 = new Vector3D(inEdge.P0, inEdge.P1);
                v1.Normalize();
                v2.Normalize();
                double angle1 = Math.Abs(CustomLib3D.AngleBetween(v2, v1));

                Vector3D extVec = new Vector3D(neighBourP2.P0, neighBourP2.P1);
                neighBourP2.P0 -= extVec;
                neighBourP2.P1 += extVec;
            }

            // Converts the bend angle from degrees to radians, for example 90 becomes π/2.
            double angle    = obj1.Angle * Math.PI / 180;
            // Works on a clone, so the negation and length changes below don't alter the vector
            // that getProcSurfObjDepthDirection returns.
            Vector3D depthDir  = getProcSurfObjDepthDirection(obj1.ParentBlockName).Clone() as Vector3D;
            if (obj1.IsInteriorParentOriented()) depthDir.Negate();
            Vector3D depthDir1 = depthDir.Clone() as Vector3D;

            Point3D p1  =  null,
                    p2  =  null;
            // With typpli 0, the edge points are stepped back by one depth vector and the axis
            // sits at radius plus sheet thickness; otherwise the points stay on the original edge
            // and the axis sits at the radius.
            if (SettingsManager._settings.typpli == 0) {
                p1 = obj1.OrigEdgeP1 - depthDir;
                p2 = obj1.OrigEdgeP2 - depthDir;

                depthDir1.Length = obj1.Radius + obj1.SheetThickness;
            }

            else {
                p1 = obj1.OrigEdgeP1.Clone() as Point3D;
                p2 = obj1.OrigEdgeP2.Clone() as Point3D;

                depthDir1.Length = obj1.Radius;
            }

            // The bend axis runs parallel to the edge, offset by depthDir1, and p1 and p2 are
            // rotated by -angle about it to give the folded edge.
            Segment3D finEdge = new Segment3D(p1 + depthDir1, p2 + depthDir1);
            Rotation rot = new Rotation(-angle, finEdge.P0, finEdge.P1);
            p1.TransformBy(rot);
            p2.TransformBy(rot);

            // Both planes use depthDir as their normal, so a neighbour is shifted by one depth
            // vector whenever the intersection result is not Intersection.
            Plane pl = new Plane(obj1.OrigEdgeP1, depthDir.Clone() as Vector3D);
            if (neighBourP1 != null) {
                Plane ppl = new Plane(neighBourP1.P0, depthDir.Clone() as Vector3D);
                Segment3D tISeg;

                planeIntersectionType result = MathUtils.Intersection(pl, ppl, out tISeg);
                // if these two planes don't intersect
                if (!result.Equals(planeIntersectionType.Intersection)) {
                    neighBourP1.P0 += depthDir;
                    neighBourP1.P1 += depthDir;
                }
            }
           
            if (neighBourP2 != null) {
                Plane ppl = new Plane(neighBourP2.P0, depthDir.Clone() as Vector3D);
                Segment3D tISeg;
                planeIntersectionType result = MathUtils.Intersection(pl, ppl, out tISeg);

                // if these two planes don't intersect
                if (!result.Equals(planeIntersectionType.Intersection)) {
                    neighBourP2.P0 += depthDir;
                    neighBourP2.P1 += depthDir;
                }
            }

            // Extends the rotated edge by its own length on both sides, so that it can still meet
            // a neighbour plane lying beyond its ends.
            Vector3D inVec = new Vector3D(p1, p2);
            Segment3D extP1P2 = new Segment3D(p1 - inVec, p2 + inVec);

            Vector3D tmpDir;
            Plane auxPl1;
            Plane auxPl2;

            Point3D finalEnd1 = null;

            Vector3D diffVec1 = new Vector3D();
            if (neighBourP1 != null) {
                // The cross product gives a plane that contains the neighbour segment and the
                // depth direction; the folded edge is cut by this plane.
                tmpDir = Vector3D.Cross(new Vector3D(neighBourP1.P0, neighBourP1.P1), depthDir);
                auxPl1 = new Plane(neighBourP1.P0, tmpDir);

                // If the line misses the plane, finalEnd1 stays null and diffVec1 stays the zero
                // vector, which leaves that end unadjusted below.
                extP1P2.IntersectWith(auxPl1, out finalEnd1);
                if (finalEnd1 != null)
                    diffVec1 = new Vector3D(p1, finalEnd1);
            }

            Point3D finalEnd2 = null;
            Vector3D diffVec2 = new Vector3D();
            if (neighBourP2 != null) {
                tmpDir = Vector3D.Cross(new Vector3D(neighBourP2.P0, neighBourP2.P1), depthDir);
                auxPl2 = new Plane(neighBourP2.P0, tmpDir);

                extP1P2.IntersectWith(auxPl2, out finalEnd2);
                if (finalEnd2 != null)
                    diffVec2 = new Vector3D(p2, finalEnd2);
            }

            List<Point3D> profileVec1 = null;
            List<Point3D> revProfileVec2 = null;

            Point3D tstPoint11 = null;
            Point3D tstPoint22 = null;

            Vector3D auxDirVec;
            // For typpli 0 the intersection points are shifted by the negated DepthDirection of
            // the object; in every other mode this shift is zero.
            if (SettingsManager._settings.typpli == 0) {
                auxDirVec = obj1.DepthDirection.Clone() as Vector3D;
                auxDirVec.Negate();
            }
            else auxDirVec = new Vector3D();

            // Resets the offset to the plain radius in both modes, so midSeg11 is the original
            // edge moved by the radius along depthDir.
            depthDir1.Length = obj1.Radius;
            Segment3D midSeg11 = new Segment3D(obj1.OrigEdgeP1 + depthDir1, obj1.OrigEdgeP2 + depthDir1);
            Plane tmpPl = new Plane(obj1.OrigEdgeP1, depthDir);
            if (neighBourP1 != null && finalEnd1 != null) {
                finalEnd1 += auxDirVec;

                // Projects the intersection onto the plane through the edge start with normal
                // depthDir, flattening away its depth component.
                Point2D d1 = tmpPl.Project(finalEnd1);
                Point3D p2d1 = tmpPl.PointAt(d1);

                tmpDir = Vector3D.Cross(new Vector3D(p2d1, obj1.OrigEdgeP1), depthDir);
                // The direction is zero when the projected point coincides with OrigEdgeP1 or lies
                // along depthDir from it; no plane can be built then, so this end keeps its edges.
                if (!tmpDir.IsZero) {
                    auxPl1 = new Plane(obj1.OrigEdgeP1, tmpDir);
                    // The new corner is the edge start moved along the object's Direction and then
                    // by the offset to the neighbour intersection.
                    tstPoint11 = obj1.OrigEdgeP1 + obj1.Direction + diffVec1;
                    profileVec1 = MathUtils.GenerateSinFormFromTrapezoidalAdaptation(obj1.OrigEdgeP1, tstPoint11, new Vector3D(obj1.OrigEdgeP1, obj1.OrigEdgeP2), obj1.Direction, obj1.Angle * Math.PI / 180, obj1.Radius, midSeg11, auxPl1);

                    // Edge 0 becomes the generated profile, and edge 1 is rebuilt to start at the
                    // new corner while keeping its old end point.
                    obj1.ExtContourAdapt.Edges[0] = new CustomEdge(profileVec1);
                    obj1.ExtContourAdapt.Edges[1] = new CustomEdge(0, tstPoint11, obj1.ExtContourAdapt.Edges[1].P1, null);
                }
            }

            if (neighBourP2 != null && finalEnd2 != null) {
                finalEnd2 += auxDirVec;

                Point2D d1 = tmpPl.Project(finalEnd2);
                Point3D p2d1 = tmpPl.PointAt(d1);

                tmpDir = Vector3D.Cross(new Vector3D(p2d1, obj1.OrigEdgeP2), depthDir);
                if (!tmpDir.IsZero) {
                    auxPl2 = new Plane(obj1.OrigEdgeP2, tmpDir);
                    tstPoint22 = obj1.OrigEdgeP2 + obj1.Direction + diffVec2;
                    List<Point3D> tmpProfile = MathUtils.GenerateSinFormFromTrapezoidalAdaptation(obj1.OrigEdgeP2, tstPoint22, new Vector3D(obj1.OrigEdgeP1, obj1.OrigEdgeP2), obj1.Direction, obj1.Angle * Math.PI / 180, obj1.Radius, midSeg11, auxPl2);
                    // The profile for this end is generated from OrigEdgeP2 outward, then passed
                    // through MathUtils.InverseOrder before it is stored.
                    revProfileVec2 = MathUtils.InverseOrder(tmpProfile);

                    // Only a contour with at least three edges is changed here: the edge third
                    // from last is made to end at the new corner, and the edge second from last
                    // takes the profile.
                    if (obj1.ExtContourAdapt.Edges.Count() - 3 >= 0) {
                        obj1.ExtContourAdapt.Edges[obj1.ExtContourAdapt.Edges.Count() - 3] = new CustomEdge(0, obj1.ExtContourAdapt.Edges[obj1.ExtContourAdapt.Edges.Count() - 3].P0, tstPoint22, null);
                        obj1.ExtContourAdapt.Edges[obj1.ExtContourAdapt.Edges.Count() - 2] = new CustomEdge(revProfileVec2);
                    }
                }
            }

            // Returns 0 whether or not either end was actually reshaped.
            return 0;
        }

        /// <summary>
        /// computes the adjustment of a folding object from the extruded parts attached to it
        /// </summary>
        static public int ComputeAdjustmentFromExtrudedPartForFoldingObject(ProcSurfaceObject obj1) {
            if (!obj1.FoldingObject)
                return -1;

            // The user tolerance decides when a child edge endpoint counts as lying on the child's
            // original edge points.
            double tolerance = UserMode._dTolerance;
            double angle     = obj1.Angle * Math.PI / 180;
            Vector3D depthDir  = getProcSurfObjDepthDirection(obj1.ParentBlockName).Clone() as Vector3D;
            if (obj1.IsInteriorParentOriented()) depthDir.Negate();
            Vector3D depthDir1 = depthDir.Clone() as Vector3D;

            Point3D p1 = obj1.OrigEdgeP1.Clone() as Point3D;
            Point3D p2 = obj1.OrigEdgeP2.Clone() as Point3D;
            depthDir1.Length = obj1.Radius;

            Segment3D midSeg = new Segment3D(p1 + depthDir1, p2 + depthDir1);
            // Rotates by π plus the bend angle about the axis offset one radius along depthDir;
            // for a 90° bend that is 270°.
            Rotation rot = new Rotation(Math.PI + angle, midSeg.P0, midSeg.P1);
            p1.TransformBy(rot);
            p2.TransformBy(rot);

            Vector3D inVec = new Vector3D(p1, p2);
            Segment3D extP1P2 = new Segment3D(p1 - inVec, p2 + inVec);

            getProcSurfObjIndex(obj1.ObjectName);

            Point3D closestEnd1 = null;
            Vector3D diffVec1 = null;
            Point3D closestEnd2 = null;
            Vector3D diffVec2 = null;
            Vector3D childDepthDir = null;

            // Only objects whose ParentBlockName is this object's name, meaning its attached
            // children, are used as trimming boundaries.
            foreach (ProcSurfaceObject child in ProcSurfObj) {
                if (child.ParentBlockName != obj1.ObjectName)
                    continue;

                Segment3D sideEdge1 = null;
                Segment3D sideEdge2 = null;
                // Finds the side edge that starts at OrigEdgeP1 and the side edge that ends at
                // OrigEdgeP2, storing the second reversed so it also starts on the edge; if
                // several edges match, the last one wins.
                foreach (CustomEdge edge in child.ExtContourAdapt.Edges) {
                    if (edge.P0.DistanceTo(child.OrigEdgeP1) < tolerance)
                        sideEdge1 = new Segment3D(edge.P0, edge.P1);
                    if (edge.P1.DistanceTo(child.OrigEdgeP2) < tolerance)
                        sideEdge2 = new Segment3D(edge.P1, edge.P0);
                }

                // A child without both side edges is skipped and left unchanged.
                if (sideEdge1 == null || sideEdge2 == null)
                    continue;

                Vector3D extVec = new Vector3D(sideEdge1.P0, sideEdge1.P1);
                Segment3D extSide1 = new Segment3D(sideEdge1.P0 - extVec, sideEdge1.P1 + extVec);
                extVec = new Vector3D(sideEdge2.P0, sideEdge2.P1);
                Segment3D extSide2 = new Segment3D(sideEdge2.P0 - extVec, sideEdge2.P1 + extVec);

                Point3D newEdgeP1, newEdgeP2;
                // Intersects the extended folded edge with each extended side edge, using the
                // child's depth direction; if either intersection fails, the child is skipped.
                MathUtils.IntersectWithInfinite(extP1P2, extSide1, child.DepthDirection, out newEdgeP1);
                MathUtils.IntersectWithInfinite(extP1P2, extSide2, child.DepthDirection, out newEdgeP2);
                if (newEdgeP1 == null || newEdgeP2 == null)
                    continue;

                // Across all children, keeps the intersection closest to p1 and the offset from p1
                // to it; the p2 end is handled the same way below.
                if (closestEnd1 == null || newEdgeP1.DistanceTo(p1) < closestEnd1.DistanceTo(p1)) {
                    closestEnd1 = newEdgeP1.Clone() as Point3D;
                    diffVec1 = new Vector3D(p1, newEdgeP1);
                }

                if (closestEnd2 == null || newEdgeP2.DistanceTo(p2) < closestEnd2.DistanceTo(p2)) {
                    closestEnd2 = newEdgeP2.Clone() as Point3D;
                    diffVec2 = new Vector3D(p2, newEdgeP2);
                }

                // The contours are updated while OrigEdgeP1 and OrigEdgeP2 still hold the old
                // points that Replace searches for, so this must come before the reassignment.
                child.ExtContourOrig.Replace(child.OrigEdgeP1, newEdgeP1);
                child.ExtContourOrig.Replace(child.OrigEdgeP2, newEdgeP2);
                child.ExtContourAdapt.Replace(child.OrigEdgeP1, newEdgeP1);
                child.ExtContourAdapt.Replace(child.OrigEdgeP2, newEdgeP2);
                child.OrigEdgeP1 = newEdgeP1;
                child.OrigEdgeP2 = newEdgeP2;

                // The first usable child's depth direction sets the plane for all later profile
                // construction.
                if (childDepthDir == null)
                    childDepthDir = child.DepthDirection.Clone() as Vector3D;
            }

            // If no child was usable, the folding object's own contour is left unchanged and the
            // method still returns 0.
            if (childDepthDir != null) {
                Plane tmpPl = new Plane(obj1.OrigEdgeP1, childDepthDir);

                if (diffVec1 != null && closestEnd1 != null) {
                    Point3D projEnd = tmpPl.PointAt(tmpPl.Project(closestEnd1));
                    Vector3D tmpDir = Vector3D.Cross(new Vector3D(projEnd, obj1.OrigEdgeP1), childDepthDir);
                    Plane auxPl1 = new Plane(projEnd, tmpDir);
                    Point3D tstPoint11 = obj1.OrigEdgeP1 + obj1.Direction + diffVec1;
                    // Unlike the neighbour-based method, the profile here is generated with the
                    // supplementary angle π minus the bend angle, and around midSeg.
                    List<Point3D> profileVec1 = MathUtils.GenerateSinFormFromTrapezoidalAdaptation(obj1.OrigEdgeP1, tstPoint11, new Vector3D(obj1.OrigEdgeP1, obj1.OrigEdgeP2), obj1.Direction, Math.PI - angle, obj1.Radius, midSeg, auxPl1);

                    obj1.ExtContourAdapt.Edges[0] = new CustomEdge(profileVec1);
                    obj1.ExtContourAdapt.Edges[1] = new CustomEdge(0, tstPoint11, obj1.ExtContourAdapt.Edges[1].P1, null);
                }

                if (diffVec2 != null && closestEnd2 != null) {
                    Point3D projEnd = tmpPl.PointAt(tmpPl.Project(closestEnd2));
                    Vector3D tmpDir = Vector3D.Cross(new Vector3D(projEnd, obj1.OrigEdgeP2), childDepthDir);
                    Plane auxPl2 = new Plane(projEnd, tmpDir);
                    Point3D tstPoint22 = obj1.OrigEdgeP2 + obj1.Direction + diffVec2;
                    List<Point3D> tmpProfile = MathUtils.GenerateSinFormFromTrapezoidalAdaptation(obj1.OrigEdgeP2, tstPoint22, new Vector3D(obj1.OrigEdgeP1, obj1.OrigEdgeP2), obj1.Direction, Math.PI - angle, obj1.Radius, midSeg, auxPl2);
                    List<Point3D> revProfileVec2 = MathUtils.InverseOrder(tmpProfile);

                    // Same replacement pattern as the neighbour case: the edge third from last
                    // ends at the new corner and the edge second from last gets the reversed
                    // profile.
                    obj1.ExtContourAdapt.Edges[obj1.ExtContourAdapt.Edges.Count() - 3] = new CustomEdge(0, obj1.ExtContourAdapt.Edges[obj1.ExtContourAdapt.Edges.Count() - 3].P0, tstPoint22, null);
                    obj1.ExtContourAdapt.Edges[obj1.ExtContourAdapt.Edges.Count() - 2] = new CustomEdge(revProfileVec2);
                }
            }

            // Returns 0 whenever the object is a folding object, even when no child produced an
            // adjustment.
            return 0;
        }
        #endregion
    }
}
