/*
 * Moves the corners of an extruded child object so that its end edges meet its neighbouring edges,
 * and rebuilds the parent's outer contour with sine-shaped curves when the parent is a fold.
 * ComputeTrapezoidalAdjustmentForExtrudeObject reads the processing mode from the global settings
 * and gets up to two neighbour edges from GetNeighBoursEdges. It projects the parent's corners
 * onto planes through the child's edge ends, intersects the neighbour edges with a plane through
 * OrigEdgeP1, and writes the results into the child's OrigEdgeP1/OrigEdgeP2 and ExtContourAdapt,
 * which are shared state. FindClosestCorner picks the nearest surface corner and rejects it if a
 * child or a folding parent already uses it. GenerateSinForm samples a curve as a point list, and
 * GetSegment cuts a point list from a start point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnfoldSettings;

namespace UnfoldFileFormat
{
    using devDept.Eyeshot.Entities;
    using devDept.Geometry;
    using log4net;

    /// <summary>
    /// List renfrmant les objets a deplier
    /// </summary>
    public partial class ProcSurfaceObjectList
    {
        #region Methods
        /// <summary>
        /// Fonction qui calcul l'adaptation trapezoidal d'un objet extrude
        /// </summary>
        public static int ComputeTrapezoidalAdjustmentForExtrudeObject(ProcSurfaceObject obj1)
        {
            // Returns -1 when no adjustment applies, here for folding objects or objects without
            // corner adjustment; the method returns 0 once it has run through to the end.
            if (obj1.FoldingObject || !obj1.CornerAdjustment)
            {
                return -1;
            }
            // The parent name is needed below to find both the parent and the grandparent by
            // index.
            if (obj1.ParentBlockName == null)
            {
                return -1;
            }

            // A processingMode of 0 selects the branches that shift planes and points by a depth
            // direction before projecting; any other value projects from the edge points
            // themselves.
            int processingMode = UnfoldSettings.SettingsManager._settings.typpli;

            // 1- on recupere les voisins des coins de l'objet
            Segment3D bornEdgesObj1 = new Segment3D(obj1.OrigEdgeP1, obj1.OrigEdgeP2);
            // Both neighbour edges start null; GetNeighBoursEdges may fill one, both or neither,
            // and a side whose edge stays null is skipped by every later block.
            Segment3D borneEdgesObj2_P1 = null;
            Segment3D borneEdgesObj2_P2 = null;
            GetNeighBoursEdges(null, obj1.ObjectName, bornEdgesObj1, out borneEdgesObj2_P1, out borneEdgesObj2_P2);
            // With no neighbour on either side there is no corner to move.
            if (borneEdgesObj2_P1 == null && borneEdgesObj2_P2 == null)
            {
                return -1;
            }

            // recuperation de l'objet qui a une surface props
            var parentIndex = getProcSurfObjIndex(obj1.ParentBlockName);

            // recuperation du parent du parent
            var parentParentIndex = getProcSurfObjIndex(procSurfObj[parentIndex].ParentBlockName);

            // orientation de la surface du parent
            var depthDir = (procSurfObj[parentParentIndex].DepthDirection.Clone() as Vector3D);

            // prise en compte de l'orientation
            if (procSurfObj[parentIndex].IsInteriorParentOriented())
            {
                // depthDir is a clone of the grandparent's DepthDirection, so the negation only
                // flips the local copy used for the projections and planes below.
                depthDir.Negate();
            }

            // cornerP1/cornerP2 are set only on a side whose neighbour edge survives the angle
            // test, and the folding block reads them only when that edge is still non-null, so
            // they are never read unset there.
            Vector3D extrudeDir;
            Point3D pProj = null;
            Point3D cornerP1 = null;
            Point3D cornerP2 = null;

            // on traite borneEdgesObj2_P1
            if (borneEdgesObj2_P1 != null)
            {
                // Both directions are normalized so that AngleBetween compares only the
                // orientation of the neighbour edge against the child's edge.
                Vector3D borneEdgesObj2_P1_Dir = new Vector3D(borneEdgesObj2_P1.P0, borneEdgesObj2_P1.P1);
                Vector3D borneEdgesObj1_Dir = new Vector3D(bornEdgesObj1.P0, bornEdgesObj1.P1);
                borneEdgesObj2_P1_Dir.Normalize();
                borneEdgesObj1_Dir.Normalize();
                double dAngle_E1 = Math.Abs(CustomLib3D.AngleBetween(borneEdgesObj2_P1_Dir, borneEdgesObj1_Dir));
                double dAngle_E1_OPP = Math.Abs(CustomLib3D.AngleBetween(borneEdgesObj2_P1_Dir, borneEdgesObj1_Dir));

                // Extends the segment by its own vector on both ends, tripling its length on the
                // same line, e.g. (0,0,0)-(1,0,0) becomes (-1,0,0)-(2,0,0), which gives the later
                // plane intersection room beyond the original end points.
                extrudeDir = new Vector3D(borneEdgesObj2_P1.P0, borneEdgesObj2_P1.P1);
                borneEdgesObj2_P1.P0 = borneEdgesObj2_P1.P0 - extrudeDir;
                borneEdgesObj2_P1.P1 = borneEdgesObj2_P1.P1 + extrudeDir;

                // A neighbour at right angles to the child's edge, within tolerance, needs no
                // trapezoidal change, so that side is dropped by nulling its edge.
                if (Math.Abs(dAngle_E1 - Math.PI / 2) < tolerance)
                {
                    borneEdgesObj2_P1 = null;
                }
                else
                {
                    // The projection plane passes through the child's first edge end with the
                    // child's depth direction as its normal; in mode 0 it is shifted one
                    // DepthDirection along that normal.
                    Plane planeOrig;
                    if (processingMode == 0)
                    {
                        planeOrig = new Plane(obj1.OrigEdgeP1 + obj1.DepthDirection, obj1.DepthDirection);
                    }
                    else
                    {
                        planeOrig = new Plane(obj1.OrigEdgeP1, obj1.DepthDirection);
                    }

                    // Takes whichever parent corner lies closer to the start of the neighbour edge
                    // as the corner on this side.
                    double dDistP1 = procSurfObj[parentIndex].OrigEdgeP1.DistanceTo(borneEdgesObj2_P1.P0);
                    double dDistP2 = procSurfObj[parentIndex].OrigEdgeP2.DistanceTo(borneEdgesObj2_P1.P0);

                    if (dDistP1 < dDistP2)
                    {
                        cornerP1 = procSurfObj[parentIndex].OrigEdgeP1.Clone() as Point3D;
                    }
                    else
                    {
                        cornerP1 = procSurfObj[parentIndex].OrigEdgeP2.Clone() as Point3D;
                    }
                    // Works on a copy so that cornerP1 stays unshifted for the rotation in the
                    // folding block.
                    Point3D pTemp = cornerP1.Clone() as Point3D;

                    if (processingMode == 0)
                    {
                        pTemp = pTemp + depthDir;
                    }
                    // Project gives the point's 2D coordinates in the plane and PointAt maps them
                    // back to 3D, which yields the corner's position on the plane.
                    Point2D ptProj = planeOrig.Project(pTemp);
                    pProj = planeOrig.PointAt(ptProj);

                    if (processingMode == 0)
                    {
                        // In mode 0 this removes the DepthDirection shift that was built into the
                        // plane.
                        pProj = pProj - (Vector3D)obj1.DepthDirection;
                    }

                    // The projected corner becomes the neighbour edge's new start, and the edge is
                    // then extended again around it in the same way as above.
                    borneEdgesObj2_P1.P0 = pProj;
                    extrudeDir = new Vector3D(borneEdgesObj2_P1.P0, borneEdgesObj2_P1.P1);
                    borneEdgesObj2_P1.P0 = borneEdgesObj2_P1.P0 - extrudeDir;
                    borneEdgesObj2_P1.P1 = borneEdgesObj2_P1.P1 + extrudeDir;
                }
            }

            // on traite borneEdgesObj2_P2
            if (borneEdgesObj2_P2 != null)
            {
                Vector3D borneEdgesObj2_P2_Dir = new Vector3D(borneEdgesObj2_P2.P0, borneEdgesObj2_P2.P1);
                // On the second end the child's edge is reversed (P1 to P0), so the angle is
                // measured from the OrigEdgeP2 side.
                Vector3D bornEdgesObj1_Dir_Opp = new Vector3D(bornEdgesObj1.P1, bornEdgesObj1.P0);
                borneEdgesObj2_P2_Dir.Normalize();
                bornEdgesObj1_Dir_Opp.Normalize();
                double dAngle_E2 = Math.Abs(CustomLib3D.AngleBetween(bornEdgesObj1_Dir_Opp, borneEdgesObj2_P2_Dir));
                double dAngle_E2_OPP = Math.Abs(CustomLib3D.AngleBetween(borneEdgesObj2_P2_Dir, bornEdgesObj1_Dir_Opp));

                // Same right-angle test as on the first side; a perpendicular neighbour drops this
                // side.
                if (Math.Abs(dAngle_E2_OPP - Math.PI / 2) < tolerance)
                {
                    borneEdgesObj2_P2 = null;
                }
                else
                {
                    Plane planeOrig;
                    if (processingMode == 0)
                    {
                        planeOrig = new Plane(obj1.OrigEdgeP2 + obj1.DepthDirection, obj1.DepthDirection);
                    }
                    else
                    {
                        planeOrig = new Plane(obj1.OrigEdgeP2, obj1.DepthDirection);
                    }

                    double dDistP1 = procSurfObj[parentIndex].OrigEdgeP1.DistanceTo(borneEdgesObj2_P2.P0);
                    double dDistP2 = procSurfObj[parentIndex].OrigEdgeP2.DistanceTo(borneEdgesObj2_P2.P0);

                    if (dDistP1 < dDistP2)
                    {
                        cornerP2 = procSurfObj[parentIndex].OrigEdgeP1.Clone() as Point3D;
                    }
                    else
                    {
                        cornerP2 = procSurfObj[parentIndex].OrigEdgeP2.Clone() as Point3D;
                    }
                    Point3D pTemp = cornerP2.Clone() as Point3D;

                    if (processingMode == 0)
                    {
                        pTemp = pTemp + depthDir;
                    }
                    Point2D ptProj = planeOrig.Project(pTemp);
                    pProj = planeOrig.PointAt(ptProj);

                    if (processingMode == 0)
                    {
                        pProj = pProj - (Vector3D)obj1.DepthDirection;
                    }

                    borneEdgesObj2_P2.P0 = pProj;
                    extrudeDir = new Vector3D(borneEdgesObj2_P2.P0, borneEdgesObj2_P2.P1);
                    borneEdgesObj2_P2.P0 = borneEdgesObj2_P2.P0 - extrudeDir;
                    borneEdgesObj2_P2.P1 = borneEdgesObj2_P2.P1 + extrudeDir;
                }
            }

            // Both surviving neighbour edges are intersected with this single plane through
            // OrigEdgeP1, with depthDir as its normal.
            Plane pEdges = new Plane(obj1.OrigEdgeP1, depthDir.Clone() as Vector3D);

            Point3D inter1, inter2 = null;
            Point3D interPoint1 = null;
            Point3D interPoint2 = null;
            if (borneEdgesObj2_P1 != null)
            {
                borneEdgesObj2_P1.IntersectWith(pEdges, out inter1);
                interPoint1 = inter1;
                Vector3D dist = new Vector3D(obj1.OrigEdgeP1, interPoint1);
                // An intersection within tolerance of the current end point means the corner is
                // already in place; the side is nulled so that the folding block does not rebuild
                // it.
                if (dist.Length < tolerance)
                {
                    borneEdgesObj2_P1 = null;
                }
                else
                {
                    // Replace runs before OrigEdgeP1 is reassigned, because it is given the old
                    // point to locate in the contour.
                    obj1.ExtContourAdapt.Replace(obj1.OrigEdgeP1, inter1);
                    obj1.OrigEdgeP1 = inter1;
                }
            }
            if (borneEdgesObj2_P2 != null)
            {
                borneEdgesObj2_P2.IntersectWith(pEdges, out inter2);
                interPoint2 = inter2;
                Vector3D dist = new Vector3D(obj1.OrigEdgeP2, interPoint2);
                if (dist.Length < tolerance)
                {
                    borneEdgesObj2_P2 = null;
                }
                else
                {
                    obj1.ExtContourAdapt.Replace(obj1.OrigEdgeP2, inter2);
                    obj1.OrigEdgeP2 = inter2;
                }
            }

            // A folding parent has its contour built around these corners, so its first and last
            // edges are regenerated to follow the moved points.
            if (procSurfObj[parentIndex].FoldingObject)
            {
                ProcSurfaceObject parentObj = procSurfObj[parentIndex];
                Vector3D directionObj1 = new Vector3D(obj1.OrigEdgeP1, obj1.OrigEdgeP2);

                // introduction d'un erreur lorsqu'on plie en dx, le dx est élargi
                Segment3D segObj1 = new Segment3D(obj1.OrigEdgeP1 - directionObj1, obj1.OrigEdgeP2 + directionObj1);

                //calcul du plan appartenant a l'axe du pli. 
                Vector3D dirOnFoldingAxis;
                Plane planeBefore, planeAfter;

                List<Point3D> pt1 = null;
                List<Point3D> pt2 = null;

                Point3D point2 = null;
                Point3D point3 = null;

                // dirOriented has the parent's radius as its length along depthDir; shifting the
                // parent's edge back by it gives segCentralFoldig, the axis used for the rotations
                // below.
                Vector3D dirOriented = depthDir.Clone() as Vector3D;
                dirOriented.Length = parentObj.Radius;

                Segment3D segCentralFoldig = new Segment3D(parentObj.OrigEdgeP1 - dirOriented, parentObj.OrigEdgeP2 - dirOriented);
                Plane planeCentralFolding = new Plane(parentObj.OrigEdgeP1, depthDir);

                if (borneEdgesObj2_P1 != null)
                {
                    if (processingMode == 0)
                    {
                        // In mode 0 the plane's normal comes from the line between the
                        // intersection point and the parent corner; otherwise it comes from the
                        // neighbour edge's direction, each crossed with the child's depth
                        // direction.
                        dirOnFoldingAxis = Vector3D.Cross(new Vector3D(interPoint1, parentObj.OrigEdgeP1), obj1.DepthDirection);
                        planeBefore = new Plane(parentObj.OrigEdgeP1, dirOnFoldingAxis);
                    }
                    else
                    {
                        dirOnFoldingAxis = Vector3D.Cross(new Vector3D(borneEdgesObj2_P1.P0, borneEdgesObj2_P1.P1), obj1.DepthDirection);
                        planeBefore = new Plane(parentObj.OrigEdgeP1, dirOnFoldingAxis);
                    }

                    //on projette pStartPoint sur le plan central afin d'avoir un point pour le calcul de l'angle de rotation
                    Rotation rotation = new Rotation(-parentObj.Angle * Math.PI / 180, segCentralFoldig.P0, segCentralFoldig.P1);
                    // Rotates the chosen corner about the central axis by minus the fold angle,
                    // which is converted from degrees (90 becomes -π/2); cornerP1 is a clone, so
                    // the parent's corner is not moved.
                    cornerP1.TransformBy(rotation);
                    Vector3D dirLittleTriangle = new Vector3D(cornerP1, interPoint1);
                    // point2 is the parent corner moved by the parent's Direction plus the offset
                    // from the rotated corner to the intersection point.
                    point2 = parentObj.OrigEdgeP1 + parentObj.Direction + dirLittleTriangle;

                    // Builds the sine curve from the parent's OrigEdgeP1 to point2, using
                    // planeBefore and the central axis.
                    pt1 = MathUtils.GenerateSinFormFromTrapezoidalAdaptation(parentObj.OrigEdgeP1, point2, new Vector3D(parentObj.OrigEdgeP1, parentObj.OrigEdgeP2), parentObj.Direction, parentObj.Angle * Math.PI / 180, parentObj.Radius, segCentralFoldig, planeBefore);

                    // The curve replaces edge 0, and edge 1 is rebuilt to start at point2 while
                    // keeping its old end point, so the two edges join there.
                    parentObj.ExtContourAdapt.Edges[0] = new CustomEdge(pt1);
                    parentObj.ExtContourAdapt.Edges[1] = new CustomEdge(0, point2, parentObj.ExtContourAdapt.Edges[1].P1, null);
                }
                if (borneEdgesObj2_P2 != null)
                {

                    if (processingMode == 0)
                    {
                        dirOnFoldingAxis = Vector3D.Cross(new Vector3D(interPoint2, parentObj.OrigEdgeP2), obj1.DepthDirection);
                        planeAfter = new Plane(parentObj.OrigEdgeP2, dirOnFoldingAxis);
                    }
                    else
                    {
                        dirOnFoldingAxis = Vector3D.Cross(new Vector3D(borneEdgesObj2_P2.P0, borneEdgesObj2_P2.P1), obj1.DepthDirection);
                        planeAfter = new Plane(parentObj.OrigEdgeP2, dirOnFoldingAxis);
                    }

                    //on projette pStartPoint sur le plan central afin d'avoir un point pour le calcul de l'angle de rotation
                    Rotation rotation = new Rotation(-parentObj.Angle * Math.PI / 180, segCentralFoldig.P0, segCentralFoldig.P1);
                    cornerP2.TransformBy(rotation);
                    Vector3D dirLittleTriangle = new Vector3D(cornerP2, interPoint2);
                    point3 = parentObj.OrigEdgeP2 + parentObj.Direction + dirLittleTriangle;

                    pt2 = MathUtils.GenerateSinFormFromTrapezoidalAdaptation(parentObj.OrigEdgeP2, point3, new Vector3D(parentObj.OrigEdgeP1, parentObj.OrigEdgeP2), parentObj.Direction, parentObj.Angle * Math.PI / 180, parentObj.Radius, segCentralFoldig, planeAfter);
                    // The second curve is reversed before insertion, in the reverse of the first
                    // curve's placement, so that it follows the edge that now ends at point3.
                    var pt2Inv = MathUtils.InverseOrder(pt2);

                    // The edges here are indexed from the end of the contour (Count-3 and
                    // Count-2), so the contour needs at least three edges.
                    parentObj.ExtContourAdapt.Edges[parentObj.ExtContourAdapt.Edges.Count() - 3] = new CustomEdge(0, parentObj.ExtContourAdapt.Edges[parentObj.ExtContourAdapt.Edges.Count() - 3].P0, point3, null);
                    parentObj.ExtContourAdapt.Edges[parentObj.ExtContourAdapt.Edges.Count() - 2] = new CustomEdge(pt2Inv);
                }

                // Queues the parent by name so that its rebuilt contour is drawn again.
                AddToDrawingList(obj1.ParentBlockName);
            }

            return 0;
        }

        /// <summary>
        /// Returns the start point of the surface edge nearest mousePos3D, or null when surf or
        /// mousePos3D is null or the corner is already taken.
        /// </summary>
        public static Point3D FindClosestCorner(Point3D mousePos3D, Surface surf, string sObjectName)
        {
            Point3D point = null;

            if (surf != null && mousePos3D != null)
            {

                Point3D closestPoint = mousePos3D;
                ICurve[] planeCurves = surf.ExtractEdges();
                // Edges whose start lies 10000 or more from the position are never chosen; with
                // the strict comparison, the first of several equally near edges wins.
                double distanceMax = 10000;
                foreach (ICurve curve in planeCurves)
                {
                    double tmp1 = curve.StartPoint.DistanceTo(closestPoint);

                    if (System.Math.Abs(tmp1) < System.Math.Abs(distanceMax))
                    {
                        point = curve.StartPoint;
                        distanceMax = tmp1;
                    }
                }
            }

            // on verifie que le coin choissiste n'est pas déja utilisé par un objet enfant
            if (point != null)
            {
                // UserMode._dTolerance is the distance under which two points count as the same
                // corner in every check below.
                double dTolerance = UserMode._dTolerance;
                // 1- on recupère le parent de l'objet
                string parentName = getParentObjectName(sObjectName);
                // recuperation de la surface
                Vector3D vector3DForClosestCorner = getProcSurfObjDepthDirection(sObjectName);
                var tmp = vector3DForClosestCorner.Clone() as Vector3D;
                // The depth direction is compared with the surface normal at (0,0) and flipped
                // when they differ, so the offset corners tested below lie on the surface's side.
                if (CustomLib3D.DistanceTo(tmp, surf.Normal(0, 0)) > dTolerance)
                {
                    vector3DForClosestCorner.Negate();
                }

                // - 2 on parcourt
                //    - l'ensemble des objets enfant du  parent pour verifier que les coins n'appartiennent pas à ces enfants
                //    - le parent du parent  : si le coin est utilisé comme pli on n'autorise pas l'utilisation des  2 coins.
                foreach (ProcSurfaceObject obj in ProcSurfObj)
                {
                    // objets enfant 
                    if (obj.ParentBlockName == sObjectName)
                    {
                        // A child of this object that uses the corner, either at an edge end or at
                        // that end offset by the depth vector, makes the corner unavailable.
                        if (
                            obj.OrigEdgeP1.DistanceTo(point) < dTolerance ||
                            obj.OrigEdgeP2.DistanceTo(point) < dTolerance ||
                            (obj.OrigEdgeP1 + vector3DForClosestCorner).DistanceTo(point) < dTolerance ||
                            (obj.OrigEdgeP2 + vector3DForClosestCorner).DistanceTo(point) < dTolerance
                            )
                        {
                            return null;
                        }
                        // Children are only checked as children and not as the folding parent
                        // below.
                        continue;
                    }

                    // on verifie si le coin est une correction trapezoidale 
                    if (obj.ObjectName == parentName && obj.FoldingObject)
                    {
                        Point3D endP1;
                        Point3D endP2;
                        obj.getEndSurfaceFolding(out endP1, out endP2);

                        // For the folding parent the corner is rejected when it matches either
                        // fold end or its depth-offset counterpart, and also when the fold's end
                        // points are missing.
                        if (endP1 == null || endP2 == null||
                            endP1.DistanceTo(point) < dTolerance ||
                            endP2.DistanceTo(point) < dTolerance ||
                            (endP1 - vector3DForClosestCorner).DistanceTo(point) < dTolerance||
                            (endP2 - vector3DForClosestCorner).DistanceTo(point) < dTolerance)
                        {
                            return null;
                        }
                    }
                }
            }

            return point;
        }
        #endregion


        /// <summary>
        /// Méthode pour générer une approxiamtion de ligne courb en sinus
        /// </summary> 
        /// <param name="vX">direction du sinus</param>
        /// <param name="vY">direction du rayon</param>
        /// <param name="dRadFoldAngle">angle (radians) entre les plans des facettes cotées L</param>
        public static List<Point3D> GenerateSinForm(Point3D pStartPoint, Vector3D vX, Vector3D vY, double dRadFoldAngle, double dRadius, double LOriented)
        {
            // The curve has 100 points in all: 99 from the loop plus one exact end point.
            int nbMaxOfPt = 100;

            List<Point3D> sinusPoints = new List<Point3D>();
            Point3D pt;

            // The X offset follows LOriented·sin(t) as t goes from 0 toward π/2, while the Y
            // offset is the radius times an angle going toward π minus the fold angle; e.g. a fold
            // of π/2 gives a Y step of radius·π/200.
            double dAngle1 = CustomLib3D._dHalfPI;
            double dAngle1Step = dAngle1 / nbMaxOfPt;

            double dAngle2 = System.Math.PI - dRadFoldAngle;
            double dAngle2Step = dAngle2 / nbMaxOfPt;

            double dAngle1Val = 0;
            double dAngleVal = 0;

            Vector3D vectorX;
            Vector3D vectorY;

            for (int i = 0; i < nbMaxOfPt - 1; i++)
            {
                // Clones keep the Length assignments from altering the caller's vX and vY.
                vectorX = vX.Clone() as Vector3D;
                vectorY = vY.Clone() as Vector3D;
                vectorX.Length = LOriented * System.Math.Sin(dAngle1Val);
                vectorY.Length = dRadius * dAngleVal;
                pt = pStartPoint + vectorX + vectorY;

                sinusPoints.Add(pt);

                dAngle1Val += dAngle1Step;
                dAngleVal += dAngle2Step;
            }

            // The last point is set exactly, with full LOriented along vX and
            // dRadius·(π−dRadFoldAngle) along vY, since the loop stops one step short.
            vectorX = vX.Clone() as Vector3D;
            vectorY = vY.Clone() as Vector3D;
            vectorX.Length = LOriented;
            vectorY.Length = dRadius * dAngle2;
            pt = pStartPoint + vectorX + vectorY;
            sinusPoints.Add(pt);


            return sinusPoints;
        }

        /// <summary>
        /// Methode retournant un segment issu de points en respectant le sens des points
        /// </summary>
        public static List<Point3D> GetSegment(List<Point3D> points, Point3D pStartPoint)
        {
            // A null list yields an empty segment; a non-null list must be non-empty, because
            // points[0] is read before any check.
            List<Point3D> segment = new List<Point3D>();
            if (points != null)
            {

                Point3D closestPoint = points[0];
                double dist1 = closestPoint.DistanceTo(pStartPoint);
                double dist;
                int iMin = 0;
                for (int i = 1; i < points.Count(); i++)
                {
                    dist = points[i].DistanceTo(pStartPoint);
                    // The strict comparison keeps the first of equally near points.
                    if (dist1 > dist)
                    {
                        closestPoint = points[i];
                        dist1 = dist;
                        iMin = i;
                    }
                }

                // pStartPoint takes the place of the nearest point, followed by the points after
                // it; e.g. with A,B,C,D and B nearest, the result is start,C,D.
                segment.Add(pStartPoint);
                for (int i = iMin + 1; i < points.Count(); i++)
                {
                    segment.Add(points[i]);
                }
            }

            return segment;
        }
    }
}
