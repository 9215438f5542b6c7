/*
 * Keeps a shared static list of surface objects, procSurfObj, up to date and drawn in the
 * viewport, and answers geometric queries about its members by object name. Objects are found by
 * exact name, linked to a parent through ParentBlockName, and built either as folding surfaces or
 * as flat surfaces. RefreshGeometry rebuilds everything in list order: it resets original points,
 * adapts each object to its parent and neighbours, snaps the next object onto a folding object's
 * ends, then draws. The other methods build snap and bounding points from neighbouring objects,
 * and compute the viewport's bounding box.
 */
namespace UnfoldFileFormat
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;

    using devDept.Eyeshot;
    using devDept.Eyeshot.Entities;
    using devDept.Geometry;
    using ZalnoBex;

    /// <summary>
    /// Gère la liste des objets surfaciques
    /// </summary>
    public partial class ProcSurfaceObjectList
    {
        /// <summary>Affiche un objet sur la cloche.</summary>
        /// <param name="sObjectName">Nom de l'objet</param>
        /// <returns>status d'affichage de l'objet sur la cloche.</returns>
        public static int DrawObject(string sObjectName)
        {
            // A negative index means no object has this name; in that case nothing is rebuilt or
            // regenerated.
            int iIndex = getProcSurfObjIndex(sObjectName);

            if (iIndex > -1)
            {
                // Folding objects and flat objects are built by different routines; both get
                // EXPORT_TYPE.NONE here, so the surface is only rebuilt for display.
                if (procSurfObj[iIndex].FoldingObject)
                {
                    procSurfObj[iIndex].createSurfaceFolding(EXPORT_TYPE.NONE, false, true);
                }
                else
                {
                    procSurfObj[iIndex].createSurfaceObject(EXPORT_TYPE.NONE, false, true);
                }
                // Regenerates the viewport's entities so the rebuilt surface is the one shown.
                singleViewportLayout.Entities.Regen();
            }

            // Returns 0 whether or not the name was found, so callers cannot tell a missing object
            // from a drawn one.
            return 0;
        }

        /// <summary>
        /// Rebuilds, depth first, every object whose ParentBlockName equals obj's name, except the
        /// one named sObjectnameExcepted, and then that object's own descendants. It returns 0 in
        /// every case.
        /// </summary>
        private static int RefreshChildren(ProcSurfaceObject obj, string sObjectnameExcepted)
        {
            for (int i = 0; i < procSurfObj.Count(); i++)
            {
                // A child with no parent name is skipped. Passing null as the excepted name
                // excludes no child, because Equals(null) is false for any name.
                if (procSurfObj[i].ParentBlockName != null && procSurfObj[i].ParentBlockName.Equals(obj.ObjectName) &&
                    !procSurfObj[i].ObjectName.Equals(sObjectnameExcepted))
                {
                    // The child is adapted to its parent first, so the contours and adaptation
                    // that follow use the parent's new position.
                    procSurfObj[i].AdaptParentObject(false);

                    // Folding children get their contours rebuilt before adaptation. Flat children
                    // keep their contours and are only adapted.
                    if (procSurfObj[i].FoldingObject)
                    {
                        procSurfObj[i].CreateContours();
                        ComputeAdaptation(procSurfObj[i]);
                        procSurfObj[i].createSurfaceFolding(EXPORT_TYPE.NONE, false, true);
                    }
                    else
                    {
                        ComputeAdaptation(procSurfObj[i]);
                        procSurfObj[i].createSurfaceObject(EXPORT_TYPE.NONE, false, true);
                    }

                    // The recursion passes null, so the exclusion applies only to obj's direct
                    // children, never to grandchildren.
                    RefreshChildren(procSurfObj[i], null);
                }
            }

            return 0;
        }

        /// <summary>
        /// Passes the corner query on to the first object whose name matches exactly. When no
        /// object matches, it returns null and leaves NoSolutionFoundWithParameters false.
        /// </summary>
        public static Point3D GetCornerCurve(string sObjectName, Point3D vertex, double dCurveRadius, out bool NoSolutionFoundWithParameters)
        {
            NoSolutionFoundWithParameters = false;

            // Uses a linear search because the list is indexed by position, not by name.
            for (int i = 0; i < procSurfObj.Count; i++)
            {
                if (procSurfObj[i].ObjectName.Equals(sObjectName))
                {
                    return procSurfObj[i].GetCornerCurve(vertex, dCurveRadius, out NoSolutionFoundWithParameters);
                }
            }

            // Reached only when no object has the given name.
            return null;
        }

        /// <summary>
        /// Works like GetCornerCurve, but the object may also report an adapted radius through
        /// newRadius.
        /// </summary>
        public static Point3D GetCornerCurveAndAdaptRadius(string sObjectName, Point3D vertex, double dCurveRadius, out bool NoSolutionFoundWithParameters, out double newRadius)
        {
            NoSolutionFoundWithParameters = false;
            // The out values are set before the search so they have defined values when no object
            // matches: flag false and radius 0.
            newRadius = 0;

            for (int i = 0; i < procSurfObj.Count; i++)
            {
                if (procSurfObj[i].ObjectName.Equals(sObjectName))
                {
                    return procSurfObj[i].GetCornerCurveAndAdaptRadius(vertex, dCurveRadius, out NoSolutionFoundWithParameters, out newRadius);
                }
            }

            return null;
        }

        /// <summary>
	/// Mise à jour de la géométrie.
	/// </summary>
	/// <returns>Code erreur.</returns>
	public static int RefreshGeometry(bool bDeserializing)
        {
            int iCount = 0;
            ProcSurfaceObject o = null;

            // bDeserializing true skips all geometry recomputation. Surfaces are rebuilt from the
            // objects' stored state, and no contours are adapted and no neighbours detected.
            if (!bDeserializing)
            {
                // Empties the drawing and refresh lists so this pass queues only the objects it
                // handles.
                CleanDrawingAndRefreshList();

                // All original points are reset before any object is adapted. The main loop writes
                // OrigEdgeP1 and OrigEdgeP2 of object i+1, and a reset done later inside that loop
                // would undo those writes.
                for (int i = 0; i < procSurfObj.Count(); i++)
                {
                    o = procSurfObj[i];
                    o.ResetOrigPoints();
                }

                // Order matters: objects are processed in list position, and a folding object at i
                // changes object i+1 before that object is processed.
                for (int i = 0; i < procSurfObj.Count(); i++)
                {
                    o = procSurfObj[i];

                    // Adapting to the parent first means the contours and neighbour detection
                    // below start from the parent-relative position.
                    o.AdaptParentObject(false);

                    int iIndexParent = getProcSurfObjIndex(o.ParentBlockName);

                    // Folding objects get fully new contours. Flat objects have their existing
                    // contours updated.
                    if (o.FoldingObject)
                    {
                        o.CreateContours();
                    }
                    else
                    {
                        o.UpdateContours();
                    }

                    // Neighbour detection must run before ComputeAdaptation and before
                    // SNeighbourList is queued for refresh below.
                    detectNeighboors(o);

                    ComputeAdaptation(o);

                    if (o.FoldingObject)
                    {
                        // here we force ext points of objects same as int points object (dirty fix for computation errors in geometry)
                        Point3D p0FoldObj, p1FoldObj;
                        o.getEndSurfaceFolding(out p0FoldObj, out p1FoldObj);
                        AddToDrawingList(o.ObjectName);

                        // Only an object that directly follows in the list is adjusted. A folding
                        // object in last position changes nothing.
                        if (i + 1 < procSurfObj.Count())
                        {
                            // The next object's first edge is moved only when its start lies
                            // farther than tolerance from the folding object's first end point.
                            if (procSurfObj[i + 1].OrigEdgeP1.DistanceTo(p0FoldObj) > tolerance)
                            {
                                // The edge vector is taken before the move, so both ends shift by
                                // the same amount and the edge keeps its length and direction. For
                                // example, with P0=(0,0,0), P1=(0,0,5) and p0FoldObj=(1,0,0), the
                                // edge becomes (1,0,0)-(1,0,5).
                                Vector3D vect = new Vector3D(procSurfObj[i + 1].ExtContourAdapt.Edges[0].P0,
                                                             procSurfObj[i + 1].ExtContourAdapt.Edges[0].P1);
                                procSurfObj[i + 1].ExtContourAdapt.Replace(procSurfObj[i + 1].ExtContourAdapt.Edges[0].P0, p0FoldObj);
                                procSurfObj[i + 1].ExtContourAdapt.Replace(procSurfObj[i + 1].ExtContourAdapt.Edges[0].P1, p0FoldObj + vect);
                                procSurfObj[i + 1].OrigEdgeP1 = p0FoldObj;
                            }
                            // The matching end on the other side is the second-to-last edge of the
                            // next object's contour, checked against the folding object's second
                            // end point.
                            if (procSurfObj[i + 1].OrigEdgeP2.DistanceTo(p1FoldObj) > tolerance)
                            {
                                // This needs at least two edges in the contour, because the index
                                // is Count-2.
                                CustomEdge edge = procSurfObj[i + 1].ExtContourAdapt.Edges[procSurfObj[i + 1].ExtContourAdapt.Edges.Count() - 2];
                                // Here the vector runs from P1 to P0, because it is P1 that is
                                // snapped onto p1FoldObj and P0 follows at the same offset.
                                Vector3D vect = new Vector3D(edge.P1, edge.P0);
                                procSurfObj[i + 1].ExtContourAdapt.Replace(edge.P1, p1FoldObj);
                                procSurfObj[i + 1].ExtContourAdapt.Replace(edge.P0, p1FoldObj + vect);
                                procSurfObj[i + 1].OrigEdgeP2 = p1FoldObj;
                            }
                        }
                    }
                    else
                    {
                        AddToDrawingList(o.ObjectName);
                    }

                    // Neighbours of the processed object are queued so that RefreshAndDrawObjects
                    // also refreshes them.
                    AddToRefreshList(o.SNeighbourList);
                    iCount++;
                }

                // Drawing happens once, after every object has been adapted, so each surface
                // reflects the snaps applied by earlier objects.
                RefreshAndDrawObjects();
            }
            else
            {
                // This path only rebuilds and queues each surface in list order, with no snapping
                // between objects.
                CleanDrawingAndRefreshList();
                for (int i = 0; i < procSurfObj.Count(); i++)
                {
                    o = procSurfObj[i];

                    if (o.FoldingObject)
                    {
                        o.createSurfaceFolding(EXPORT_TYPE.NONE, false, true);
                    }
                    else
                    {
                        o.createSurfaceObject(EXPORT_TYPE.NONE, false, true);
                    }

                    AddToDrawingList(o.ObjectName);
                    iCount++;
                }
                RefreshAndDrawObjects();
            }

            // Both paths end with one viewport regeneration, and the method returns 0 in every
            // case.
            singleViewportLayout.Entities.Regen();
            return 0;
        }

        /// <summary>
        /// Récupère les points d'accroches de l'objet sélectionné.
        /// </summary>
        /// <param name="sObjectName">Nom de l'objet</param>
        /// <param name="point">Point 3D cliqué</param>
        /// <param name="points">Points d'accroches</param>
        /// <param name="dPoints">Points d'accroches pour le dessin</param>
        public static void GetScenePoints(string sObjectName, Point3D point, ref IList<EditablePoint> points, ref IList<DrawingPoint> dPoints, int iForceIntExt)
        {
            // dPoints is cleared even when the name is unknown. points is never cleared; snap
            // points are appended to whatever the caller passes in.
            int iIndex = getProcSurfObjIndex(sObjectName);

            dPoints.Clear();

            if (iIndex > -1)
            {
                ProcSurfaceObject o = procSurfObj[iIndex];

                // A folding object yields snap points only when it has a parent. Without one, no
                // points are added at all.
                if (o.FoldingObject)
                {
                    int iIndexParent = getProcSurfParentIndex(iIndex);

                    if (iIndexParent > -1)
                    {
                        ProcSurfaceObject parent = procSurfObj[iIndexParent];
                        Vector3D parentDepthDirection = parent.DepthDirection.Clone() as Vector3D;

                        // Both planes use the parent's depth direction as normal. If they are the
                        // same plane, the object sits on the parent's start face and the direction
                        // is reversed, so the epure points fall on the other side.
                        Plane parentPlane = new Plane(parent.OrigEdgeP1, parentDepthDirection);
                        Plane objectPlane = new Plane(o.OrigEdgeP1, parentDepthDirection);
                        Segment3D segInt = null;
                        planeIntersectionType intersecType = MathUtils.Intersection(parentPlane, objectPlane, out segInt);
                        if (intersecType.Equals(planeIntersectionType.Equal))
                        {
                            parentDepthDirection.Negate();
                        }

                        // The vector is the full edge. Adding or subtracting half of it places the
                        // two snap points at the edge's two ends, centred on the computed axis
                        // point.
                        Vector3D vect = new Vector3D(o.OrigEdgeP1, o.OrigEdgeP2);
                        Point3D point3d;
                        Vector3D normal;
                        // The angle is stored in degrees and converted to radians here, for
                        // example 90 becomes PI/2. The out point3d is used to draw the guide
                        // lines.
                        Point3D pAxisExt = MathUtils.ComputeEpureEXT(new Segment3D(o.OrigEdgeP1, o.OrigEdgeP2),
                                                                     o.Angle * Math.PI / 180.0, o.Radius, parentDepthDirection, out point3d, out normal);
                        if (pAxisExt != null)
                        {
                            // Each EditablePoint is paired with a DrawingPoint. For the outer
                            // epure, each guide line starts at an edge end shifted by the depth
                            // direction.
                            points.Add(new EditablePoint(o.ObjectName, pAxisExt - .5 * vect, -1));
                            dPoints.Add(new DrawingPoint(o.OrigEdgeP1 + parentDepthDirection, point3d - .5 * vect));
                            points.Add(new EditablePoint(o.ObjectName, pAxisExt + .5 * vect, -1));
                            dPoints.Add(new DrawingPoint(o.OrigEdgeP2 + parentDepthDirection, point3d + .5 * vect));
                        }

                        // The inner epure uses the same inputs. Its guide lines start at the
                        // unshifted edge ends OrigEdgeP1 and OrigEdgeP2.
                        Point3D pAxisInt = MathUtils.ComputeEpureINT(new Segment3D(o.OrigEdgeP1, o.OrigEdgeP2),
                                                                     o.Angle * Math.PI / 180.0, o.Radius, parentDepthDirection, out point3d, out normal);
                        if (pAxisInt != null)
                        {
                            points.Add(new EditablePoint(o.ObjectName, pAxisInt - .5 * vect, -1));
                            dPoints.Add(new DrawingPoint(o.OrigEdgeP1, point3d - .5 * vect));
                            points.Add(new EditablePoint(o.ObjectName, pAxisInt + .5 * vect, -1));
                            dPoints.Add(new DrawingPoint(o.OrigEdgeP2, point3d + .5 * vect));
                        }
                    }
                }
                else if (point != null)
                {
                    // The first plane passes through the object's base face. The second passes
                    // through the face offset by DepthDirection, and both share that vector as
                    // normal.
                    Plane mainPlane = new Plane(o.OrigEdgeP1, o.DepthDirection);
                    Plane plane = new Plane(o.OrigEdgeP1 + o.DepthDirection, o.DepthDirection);
                    double distPoint, distPlane;
                    // iForceIntExt 1 forces the base face (0 < 1), and 2 forces the offset face (1
                    // < 0 is false). Any other value picks the face nearer to the clicked point.
                    if (iForceIntExt == 1)
                    {
                        distPoint = 0;
                        distPlane = 1;
                    }
                    else if (iForceIntExt == 2)
                    {
                        distPoint = 1;
                        distPlane = 0;
                    }
                    else
                    {
                        distPoint = Math.Abs(point.DistanceTo(mainPlane));
                        distPlane = Math.Abs(point.DistanceTo(plane));
                    }

                    // A tie in distance selects the offset face.
                    if (distPoint < distPlane)
                    {
                        for (int i = 0; i < o.ExtContourAdapt.Edges.Count; i++)
                        {
                            points.Add(new EditablePoint(o.ObjectName, o.ExtContourAdapt.Edges[i].P0, -1));
                        }
                    }
                    else
                    {
                        for (int i = 0; i < o.ExtContourAdapt.Edges.Count; i++)
                        {
                            points.Add(new EditablePoint(o.ObjectName, o.ExtContourAdapt.Edges[i].P0 + o.DepthDirection, -1));
                        }
                    }
                }
                else
                {
                    // With no clicked point, the base face's contour vertices are returned, one
                    // per edge start.
                    for (int i = 0; i < o.ExtContourAdapt.Edges.Count; i++)
                    {
                        points.Add(new EditablePoint(o.ObjectName, o.ExtContourAdapt.Edges[i].P0, -1));
                    }
                }
            }
        }

        /// <summary>
        /// Builds a list of corner points for a flat object. It first collects segments on a plane
        /// through the clicked point from the folding objects around it, then intersects those
        /// segments, sorts the results into a chain and drops points that lie between two others. A
        /// null points list, an unknown name or a folding object adds nothing.
        /// </summary>
        public static void GetBoundingBoxPoints(string sObjectName, Point3D point, ref List<EditablePoint> points)
        {
            int iIndex = ProcSurfaceObjectList.getProcSurfObjIndex(sObjectName);

            if (points == null)
                return;

            IList<Point3D> tmpPoints = new List<Point3D>();

            // points list
            if (iIndex > -1 && !procSurfObj[iIndex].FoldingObject)
            {
                ProcSurfaceObject po = procSurfObj[iIndex];

                // Every neighbouring segment is projected onto this plane, which passes through
                // the clicked point with the object's depth direction as normal, so all later
                // intersections happen in one plane.
                Plane mainPlane = new Plane(point, po.DepthDirection);

                // get neighboors objects
                List<Segment3D> segments = new List<Segment3D>();

                // object's parent
                if (po.ParentBlockName != null)
                {
                    // The parent adds a segment only when it is a folding object.
                    int iIndexParent = ProcSurfaceObjectList.getProcSurfObjIndex(po.ParentBlockName);
                    if (iIndexParent > -1 && procSurfObj[iIndexParent].FoldingObject)
                    {
                        ProcSurfaceObject parent = ProcSurfaceObjectList.ProcSurfObj[iIndexParent];
                        Point3D dummy1;
                        Vector3D dummy2;
                        Segment3D parentAxisCurve = new Segment3D(parent.OrigEdgeP1, parent.OrigEdgeP2);
                        // Each segment is centred on the folding object's outer epure point
                        // projected onto the main plane, and it is as long as that object's edge,
                        // extending half on each side.
                        Vector3D parentDepthDirection = MathUtils.GetOrientedDepthDirectionParent(iIndexParent);
                        Point3D parentPointProjected = MathUtils.ComputeEpureEXT(parentAxisCurve, parent.Angle * Math.PI / 180.0, parent.Radius, parentDepthDirection, out dummy1, out dummy2);

                        if (parentPointProjected != null)
                        {
                            // Halving the vector lets p3 - parentVec and p3 + parentVec span
                            // exactly one edge length.
                            Vector3D parentVec = new Vector3D(parent.OrigEdgeP1, parent.OrigEdgeP2);
                            parentVec.Length /= 2;

                            Point2D ptProjOnPlane = mainPlane.Project(parentPointProjected);
                            Point3D p3 = mainPlane.PointAt(ptProjOnPlane);

                            segments.Add(new Segment3D(p3 - parentVec, p3 + parentVec));
                        }
                    }
                }

                // object's siblings
                {
                    // Siblings come from the neighbour list of the entry just before this object
                    // in the list, so the object at position 0 contributes no siblings.
                    if (iIndex > 0)
                    {
                        // Only neighbours that exist and are folding objects are considered. For
                        // these, the neighbour.FoldingObject test below is always true.
                        foreach (NeighboorDetection n in procSurfObj[iIndex - 1].SNeighbourList)
                        {
                            int iIndexNeighboor = ProcSurfaceObjectList.getProcSurfObjIndex(n.NeighboorName);
                            if (iIndexNeighboor > -1 && procSurfObj[iIndexNeighboor].FoldingObject)
                            {
                                ProcSurfaceObject neighboor = ProcSurfaceObjectList.ProcSurfObj[iIndexNeighboor];
                                // Bisector neighbours use the same centred segment as the parent.
                                // Other neighbours get a segment from their epure point to a point
                                // taken from the object that follows them in the list.
                                if (n.DetectionType == DetectionType.BissectorExt || n.DetectionType == DetectionType.BissectorInt)
                                {
                                    Point3D dummy1;
                                    Vector3D dummy2;
                                    Segment3D neighboorAxisCurve = new Segment3D(neighboor.OrigEdgeP1, neighboor.OrigEdgeP2);
                                    Vector3D neighboorDepthDirection = MathUtils.GetOrientedDepthDirectionParent(iIndexNeighboor);

                                    Point3D neighboorPointProjected = MathUtils.ComputeEpureEXT(neighboorAxisCurve, neighboor.Angle * Math.PI / 180.0, neighboor.Radius, neighboorDepthDirection, out dummy1, out dummy2);

                                    if (neighboorPointProjected != null)
                                    {
                                        Vector3D parentVec = new Vector3D(neighboor.OrigEdgeP1, neighboor.OrigEdgeP2);
                                        parentVec.Length /= 2;

                                        Point2D ptProjOnPlane = mainPlane.Project(neighboorPointProjected);
                                        Point3D p3 = mainPlane.PointAt(ptProjOnPlane);

                                        segments.Add(new Segment3D(p3 - parentVec, p3 + parentVec));
                                    }
                                }
                                else
                                {
                                    // Either end can remain null: when the epure has no solution,
                                    // or when the neighbour is last in the list. A segment is
                                    // added only when both ends exist.
                                    Point3D p1 = null;
                                    Point3D p2 = null;
                                    if (neighboor.FoldingObject)
                                    {
                                        Point3D dummy1;
                                        Vector3D dummy2;
                                        Segment3D parentAxisCurve = new Segment3D(neighboor.OrigEdgeP1, neighboor.OrigEdgeP2);
                                        Vector3D parentDepthDirection = MathUtils.GetOrientedDepthDirectionParent(iIndexNeighboor);

                                        Point3D parentPointProjected = MathUtils.ComputeEpureEXT(parentAxisCurve, neighboor.Angle * Math.PI / 180.0, neighboor.Radius, parentDepthDirection, out dummy1, out dummy2);

                                        p1 = parentPointProjected;
                                    }
                                    // recuperation du second object de voisinage
                                    if (iIndexNeighboor + 1 < ProcSurfaceObjectList.ProcSurfObj.Count)
                                    {
                                        ProcSurfaceObject neighboor2 = ProcSurfaceObjectList.ProcSurfObj[iIndexNeighboor + 1];
                                        // This point is the following object's first edge start,
                                        // moved by both its depth and its direction vectors.
                                        p2 = neighboor2.OrigEdgeP1 + neighboor2.DepthDirection + neighboor2.Direction;
                                    }

                                    if (p1 != null)
                                    {
                                        Point2D ptProjOnPlane = mainPlane.Project(p1);
                                        p1 = mainPlane.PointAt(ptProjOnPlane);
                                    }

                                    if (p2 != null)
                                    {
                                        Point2D ptProjOnPlane2 = mainPlane.Project(p2);
                                        p2 = mainPlane.PointAt(ptProjOnPlane2);
                                    }

                                    if (p1 != null && p2 != null)
                                    {
                                        segments.Add(new Segment3D(p1, p2));
                                    }
                                }
                            }
                        }
                    }
                }

                // orphan's siblings
                {
                    // Folding children of this object, matched by ParentBlockName, each add a
                    // centred segment like the parent's.
                    foreach (ProcSurfaceObject o in ProcSurfObj)
                    {
                        if (o.ParentBlockName == po.ObjectName)
                        {
                            int iIndexNeighboor = ProcSurfaceObjectList.getProcSurfObjIndex(o.ObjectName);
                            if (iIndexNeighboor > -1 && procSurfObj[iIndexNeighboor].FoldingObject)
                            {
                                ProcSurfaceObject neighboor = ProcSurfaceObjectList.ProcSurfObj[iIndexNeighboor];
                                Point3D dummy1;
                                Vector3D dummy2;
                                Segment3D neighboorAxisCurve = new Segment3D(neighboor.OrigEdgeP1, neighboor.OrigEdgeP2);
                                Vector3D neighboorDepthDirection = MathUtils.GetOrientedDepthDirectionParent(iIndexNeighboor);

                                Point3D neighboorPointProjected = MathUtils.ComputeEpureEXT(neighboorAxisCurve, neighboor.Angle * Math.PI / 180.0, neighboor.Radius, neighboorDepthDirection, out dummy1, out dummy2);

                                if (neighboorPointProjected != null)
                                {
                                    Vector3D parentVec = new Vector3D(neighboor.OrigEdgeP1, neighboor.OrigEdgeP2);
                                    parentVec.Length /= 2;

                                    Point2D ptProjOnPlane = mainPlane.Project(neighboorPointProjected);
                                    Point3D p3 = mainPlane.PointAt(ptProjOnPlane);

                                    segments.Add(new Segment3D(p3 - parentVec, p3 + parentVec));
                                }
                            }
                        }
                    }
                }

                // generate points
                {
                    // Each segment is stretched by its own length, backwards in target and
                    // forwards in target2. The other segments are stretched by their length at
                    // both ends, and the two are intersected as infinite lines along the depth
                    // direction.
                    for (int i = 0; i < segments.Count(); i++)
                    {
                        bool found = false;

                        // For example, a segment from (0,0) to (2,0) gives target (-2,0)-(2,0) and
                        // target2 (0,0)-(4,0).
                        Vector3D vect0 = new Vector3D(segments[i].P0, segments[i].P1);
                        Segment3D target = new Segment3D(segments[i].P0 - vect0, segments[i].P1);
                        Segment3D target2 = new Segment3D(segments[i].P0, segments[i].P1 + vect0);
                        Point3D ptOriDepth = null;

                        for (int j = 0; j < segments.Count(); j++)
                        {
                            if (j != i)
                            {
                                Vector3D vect1 = new Vector3D(segments[j].P0, segments[j].P1);
                                Segment3D s = new Segment3D(segments[j].P0 - vect1, segments[j].P1 + vect1);
                                // Both intersections are tried for each other segment. A backward
                                // hit keeps the hit and P1, otherwise a forward hit keeps P0 and
                                // the hit, so the corner replaces the segment end nearest to it.
                                MathUtils.IntersectWithInfinite(target, s, po.DepthDirection, out ptOriDepth);
                                Point3D ptOriDepth2 = null;
                                MathUtils.IntersectWithInfinite(target2, s, po.DepthDirection, out ptOriDepth2);
                                // The Contains checks stop a point from being listed twice when
                                // several segments reach the same corner.
                                if (ptOriDepth != null)
                                {
                                    if (!tmpPoints.Contains(ptOriDepth))
                                    {
                                        tmpPoints.Add(ptOriDepth.Clone() as Point3D);
                                    }

                                    if (!tmpPoints.Contains(segments[i].P1))
                                    {
                                        tmpPoints.Add(segments[i].P1.Clone() as Point3D);
                                    }
                                    found = true;
                                }
                                else if (ptOriDepth2 != null)
                                {
                                    if (!tmpPoints.Contains(segments[i].P0))
                                    {
                                        tmpPoints.Add(segments[i].P0.Clone() as Point3D);
                                    }

                                    if (!tmpPoints.Contains(ptOriDepth2))
                                    {
                                        tmpPoints.Add(ptOriDepth2.Clone() as Point3D);
                                    }
                                    found = true;
                                }
                            }
                        }

                        // A segment that meets no other segment keeps both of its ends as points.
                        if (!found)
                        {
                            tmpPoints.Add(segments[i].P0.Clone() as Point3D);
                            tmpPoints.Add(segments[i].P1.Clone() as Point3D);
                        }
                    }

                    // ordonnancement
                    {
                        // The points are ordered into a chain, nearest neighbour first, starting
                        // from the object's OrigEdgeP1. Each chosen point becomes the reference
                        // for the next search.
                        Point3D ptRef = po.OrigEdgeP1;

                        IList<Point3D> pointsOrdonnes = new List<Point3D>();
                        for (int i = 0, count = tmpPoints.Count(); i < count; i++)
                        {
                            Point3D ptMin = null;
                            // 100000 is the starting search distance for the nearest point.
                            double dist = 100000;
                            foreach (Point3D p in tmpPoints)
                            {
                                double tmpDist = p.DistanceTo(ptRef);
                                if (tmpDist < dist)
                                {
                                    dist = tmpDist;
                                    ptMin = p.Clone() as Point3D;
                                }
                            }
                            // The chosen point is removed from tmpPoints, so each point appears
                            // once in the chain and the loop runs exactly as many times as there
                            // were points.
                            ptRef = ptMin.Clone() as Point3D;
                            pointsOrdonnes.Add(ptMin.Clone() as Point3D);
                            tmpPoints.Remove(ptMin);
                        }

                        // cleaning neighboors points in points
                        {
                            Point3D pt;
                            List<int> indexToRemove = new List<int>();

                            // points ordonnés
                            for (int iPtReal = 0; iPtReal < pointsOrdonnes.Count(); iPtReal++)
                            {
                                // Every ordered triple of distinct points is tested, so the cost
                                // grows with the cube of the point count.
                                for (int iPtA = 0; iPtA < pointsOrdonnes.Count(); iPtA++)
                                {
                                    for (int iPtB = 0; iPtB < pointsOrdonnes.Count(); iPtB++)
                                    {
                                        // A point is dropped when it lies on the segment between
                                        // two other points. For A=(0,0), B=(2,0) and R=(1,0), R
                                        // projects onto itself and extending AB to R leaves both
                                        // ends unchanged, so R is removed.
                                        if (iPtReal != iPtA && iPtReal != iPtB && iPtA != iPtB)
                                        {
                                            {
                                                Segment3D seg = new Segment3D(pointsOrdonnes[iPtA], pointsOrdonnes[iPtB]);
                                                pt = pointsOrdonnes[iPtReal].ProjectTo(seg);
                                                // The projection test alone only proves that the
                                                // point is on the line. The ExtendTo check below
                                                // rejects points beyond the ends, because extending
                                                // to such a point would move P0 or P1.
                                                if (pt.DistanceTo(pointsOrdonnes[iPtReal]) < tolerance)
                                                {
                                                    Segment3D segTest = seg.Clone() as Segment3D;
                                                    segTest.ExtendTo(pointsOrdonnes[iPtReal]);
                                                    if (segTest.P0.DistanceTo(seg.P0) < tolerance && segTest.P1.DistanceTo(seg.P1) < tolerance)
                                                    {
                                                        indexToRemove.Add(iPtReal);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // The surviving points are appended in chain order and tagged with the
                            // object's index. A point flagged several times is still skipped only
                            // once.
                            for (int i = 0; i < pointsOrdonnes.Count(); i++)
                            {
                                if (!indexToRemove.Contains(i))
                                {
                                    points.Add(new EditablePoint(sObjectName, pointsOrdonnes[i], iIndex));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A lighter version of GetBoundingBoxPoints. It collects the names of related objects,
        /// intersects the main plane with each one's offset face, and returns the pairwise
        /// crossings of those lines as points.
        /// </summary>
        public static void GetBoundingBoxPointsMini(string sObjectName, Point3D point, ref List<EditablePoint> points)
        {
            int iIndex = ProcSurfaceObjectList.getProcSurfObjIndex(sObjectName);

            if (points == null)
                return;

            // points list
            if (iIndex > -1 && !procSurfObj[iIndex].FoldingObject)
            {
                // The HashSet keeps each related object once, even when it is reached as parent,
                // through a child and as a neighbour.
                ProcSurfaceObject po = procSurfObj[iIndex];

                // get neighboors objects
                HashSet<string> objects = new HashSet<string>();

                // object's parent
                if (po.ParentBlockName != null)
                {
                    // The parent is looked up through getProcSurfParentIndex with the parent's
                    // name, and it is added whether or not it is a folding object.
                    int iIndexParent = ProcSurfaceObjectList.getProcSurfParentIndex(po.ParentBlockName);
                    if (iIndexParent > -1)
                    {
                        ProcSurfaceObject parent = procSurfObj[iIndexParent];
                        objects.Add(parent.ObjectName);
                    }
                }

                // object's orphan
                {
                    foreach (ProcSurfaceObject o in ProcSurfObj)
                    {
                        if (o.ParentBlockName == po.ObjectName)
                        {
                            int iIndexNeighboor = ProcSurfaceObjectList.getProcSurfObjIndex(o.ObjectName);
                            if (iIndexNeighboor > -1 && iIndexNeighboor + 1 < procSurfObj.Count)
                            {
                                // This takes the element after the child, not the child itself,
                                // and it is skipped when no such element exists.
                                ProcSurfaceObject orphan = procSurfObj[iIndexNeighboor + 1];
                                objects.Add(orphan.ObjectName);
                            }
                        }
                    }
                }

                // object's siblings
                {
                    // Only neighbours of this object that are not folding objects are added.
                    foreach (NeighboorDetection n in po.SNeighbourList)
                    {
                        int iIndexNeighboor = ProcSurfaceObjectList.getProcSurfObjIndex(n.NeighboorName);
                        if (iIndexNeighboor > -1 && !procSurfObj[iIndexNeighboor].FoldingObject)
                        {
                            objects.Add(n.NeighboorName);
                        }
                    }
                }

                // get segments from neighboors
                {
                    List<Segment3D> segments = new List<Segment3D>();
                    List<Vector3D> orientedDepthDirections = new List<Vector3D>();
                    // This plane passes through the clicked point and has the object's depth
                    // direction as normal. Each neighbour's face plane cuts it along a line.
                    Plane mainPlane = new Plane(point, po.DepthDirection);
                    foreach (string name in objects)
                    {
                        int index = getProcSurfObjIndex(name);
                        if (index > -1)
                        {
                            ProcSurfaceObject neighboor = ProcSurfaceObjectList.ProcSurfObj[index];
                            // The neighbour's plane is its offset face, OrigEdgeP1 shifted by
                            // DepthDirection.
                            Plane neighboorPlane = new Plane(neighboor.OrigEdgeP1 + neighboor.DepthDirection, neighboor.DepthDirection);
                            Segment3D segmentInt;
                            Plane.Intersection(mainPlane, neighboorPlane, out segmentInt);

                            if (segmentInt != null)
                            {
                                Vector3D vect = new Vector3D(segmentInt.P0, segmentInt.P1);
                                // Each end is pushed out by 100000 so the finite segment acts as a
                                // practically infinite line for the intersections below.
                                vect.Length = 100000;
                                segments.Add(new Segment3D(segmentInt.P0 - vect, segmentInt.P1 + vect));
                                orientedDepthDirections.Add(neighboor.DepthDirection);
                            }
                        }
                    }

                    // generate points
                    {
                        List<Point3D> lst = new List<Point3D>();
                        for (int i = 0; i < segments.Count; i++)
                        {
                            // Starting j at i+1 tests each pair once. Three segments give at most
                            // three points.
                            for (int j = i + 1; j < segments.Count; j++)
                            {
                                Point3D ptInt = null;
                                // The cross product of the two depth directions is passed as the
                                // direction for the infinite-line intersection. A pair with no
                                // intersection adds nothing.
                                MathUtils.IntersectWithInfinite(segments[i], segments[j], Vector3D.Cross(orientedDepthDirections[i], orientedDepthDirections[j]), out ptInt);

                                if (ptInt != null)
                                {
                                    lst.Add(ptInt);
                                    points.Add(new EditablePoint(sObjectName, ptInt, iIndex));
                                }
                            }
                        }

                        // Every intersection is also passed to Display on "main_layer" in pink
                        // with size 0.2.
                        foreach (Point3D ptInt in lst)
                        {
                            ProcSurfaceObjectList.Display(ptInt, "main_layer", Color.Pink, .2);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the extent of the viewport's entities, or null when the viewport has no box or
        /// when the box diagonal is over 1000000. When the first object's plane is not aligned with
        /// a world axis, the extent is measured after rotating the scene onto XY.
        /// </summary>
        public static CustomBoundingBox ComputeMainBoundingBox()
        {
            double tol = CustomLib3D._dTolerance;
            Point3D minRoot = null;
            Point3D maxRoot = null;

            Plane mainPlane = null;
            bool needRotation = false;

            CustomBoundingBox considered = null;

            if (singleViewportLayout.Entities.BoxMin != null)
            {
                minRoot = singleViewportLayout.Entities.BoxMin.Clone() as Point3D;
                maxRoot = singleViewportLayout.Entities.BoxMax.Clone() as Point3D;

                // if root bounding box is aberrant
                if (minRoot.DistanceTo(maxRoot) > 1000000.0)
                {
                    // A diagonal longer than 1000000 is treated as aberrant, and null is returned
                    // instead of a box.
                    return considered;
                }
            }

            // With no objects, needRotation stays false and the unrotated entity box is used.
            if (ProcSurfaceObjectList.ProcSurfObj.Count > 0)
            {
                // The main plane starts at the first object's OrigEdgeP1. Its axes are that
                // object's edge vector and its Direction.
                mainPlane = new Plane(ProcSurfaceObjectList.ProcSurfObj[0].OrigEdgeP1,
                                      new Vector3D(ProcSurfaceObjectList.ProcSurfObj[0].OrigEdgeP1, ProcSurfaceObjectList.ProcSurfObj[0].OrigEdgeP2),
                                         ProcSurfaceObjectList.ProcSurfObj[0].Direction);
                // Rotation is needed only when the plane's normal matches none of X, Y or Z, as
                // tested by AreSimilarOrOp.
                needRotation = !CustomLib3D.AreSimilarOrOp(mainPlane.AxisZ, Vector3D.AxisX)
                               && !CustomLib3D.AreSimilarOrOp(mainPlane.AxisZ, Vector3D.AxisY)
                               && !CustomLib3D.AreSimilarOrOp(mainPlane.AxisZ, Vector3D.AxisZ);
            }

            if (minRoot != null && maxRoot != null)
            {
                if (needRotation)
                {
                    // repère main plane
                    Plane planeXY = new Plane(mainPlane.Origin, Vector3D.AxisX, Vector3D.AxisY);

                    // rotation main plane vers plane XY
                    Transformation trans = new Align3D(mainPlane, planeXY);

                    // eyeshot block pour appliquer la rotation (il calcule le bounding global meme en 3d
                    BlockReference objtoapply = new BlockReference(singleViewportLayout.RootBlock.Name);
                    // The root block is placed as a block reference and transformed by the
                    // alignment. Its regenerated box is then the extent of the whole scene
                    // expressed in the main plane's frame.
                    objtoapply.TransformBy(trans);
                    // Regenerating with the library tolerance updates BoxMin and BoxMax after the
                    // transform.
                    objtoapply.Regen(new RegenParams(tol, singleViewportLayout));

                    minRoot = objtoapply.BoxMin.Clone() as Point3D;
                    maxRoot = objtoapply.BoxMax.Clone() as Point3D;
                }

                // The box is built only when the entity box was available. Otherwise null is
                // returned.
                considered = new CustomBoundingBox(minRoot, maxRoot);
            }

            return considered;
        }

        /// <summary>
        /// Returns the viewport's entity box unchanged, with no size check and no rotation, or null
        /// when the viewport has no box.
        /// </summary>
        public static CustomBoundingBox ComputeMainBoundingBox4()
        {
            double tol = CustomLib3D._dTolerance;
            Point3D minRoot = null;
            Point3D maxRoot = null;

            CustomBoundingBox considered = null;

            if (singleViewportLayout.Entities.BoxMin != null)
            {
                minRoot = singleViewportLayout.Entities.BoxMin.Clone() as Point3D;
                maxRoot = singleViewportLayout.Entities.BoxMax.Clone() as Point3D;

                considered = new CustomBoundingBox(minRoot, maxRoot);
            }

            return considered;
        }
    }
}
