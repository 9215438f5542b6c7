/*
 * Finds the faces around an engraving on the model and collects their boundary contours, and works
 * out fold segments and angles between folding surfaces and processed sheet objects. Engraving
 * detection walks _entities from a seed, either the engraving's vertices or its curves. It skips
 * the given bottom and top faces and hides each face it reaches by clearing IsVisible before
 * recursing from it, so the visibility flag doubles as the visited mark and the reached faces stay
 * hidden afterwards. Planar faces whose normal lies along the depth direction then contribute
 * their edge loops, moved onto the plane through the engraving's start point when needed. The fold
 * helpers either compare straight edges of a folding surface with straight edges of a
 * ProcSurfaceObject contour, or slice a cylindrical surface with planes at the bottom and top of
 * the sheet, and build one segment from the matching points.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using log4net;
using log4net.ObjectRenderer;
using System;
using System.Collections.Generic;
using System.Linq;
using UnfoldSettings;

namespace UnfoldFileFormat
{
    public partial class GeometryUtils
    {

        #region Public methods


        #region Detecting engraving surfaces

        /// <summary>
        /// Seeds the search with the engraving's vertices; any curve that is not a CompositeCurve
        /// returns at once with an empty lSubContours. Connected faces are hidden as a side effect
        /// even when none of them yields a contour.
        /// </summary>
        public void SetToUnvisibleSurfacesFromEngraving(ICurve curveEngraving,
            CustomEntity bottomSurf,
            CustomEntity topSurf,
            Vector3D vObjectDepthDirection,
            out List<ICurve> lSubContours)
        {
            List<Point3D> lpRefVertices = new List<Point3D>();
            lSubContours = new List<ICurve>();
            // The runtime type name is compared, so only an exact CompositeCurve passes, not a
            // subclass.
            if (curveEngraving.GetType().Name.Equals("CompositeCurve"))
            {
                CompositeCurve curveComposite = curveEngraving as CompositeCurve;
                // Vertices are built by Regen at _dTolerance when they have not been computed yet,
                // since the vertex search below needs them.
                if(curveComposite.Vertices == null)
                    curveComposite.Regen(_dTolerance);
                lpRefVertices.AddRange(curveComposite.Vertices);
            }
            else
                return;
            // The bottom and top faces are never collected or walked through, and they keep their
            // visibility.
            List<CustomEntity> lSkippedSurfaces = new List<CustomEntity>();
            List<CustomEntity> lConnectedEntities = new List<CustomEntity>();
            lSkippedSurfaces.Add(bottomSurf);
            lSkippedSurfaces.Add(topSurf);

            GetConnectedSurfaces(lpRefVertices, lSkippedSurfaces, ref lConnectedEntities);
            Vector3D vEdgeNormal;
            // The clone is normalized, so the caller's vector is left as it was.
            Vector3D vObjectDepthDir = vObjectDepthDirection.Clone() as Vector3D;
            vObjectDepthDir.Normalize();
            if (lConnectedEntities.Count > 0)
            {
                foreach (CustomEntity surf in lConnectedEntities)
                {
                    if (surf.IsPlanar)
                    {
                        vEdgeNormal = surf.PlanarPlane.AxisZ;
                        // Only faces whose normal matches the depth direction or its opposite
                        // within _dTolerance are used; faces standing across the depth direction
                        // are skipped.
                        if (CustomLib3D.DistanceTo(vObjectDepthDir, vEdgeNormal) < _dTolerance ||
                            CustomLib3D.DistanceTo(vObjectDepthDir, -1 * vEdgeNormal) < _dTolerance)
                        {
                            Plane associatedPlane = surf.PlanarPlane;
                            Point2D p2D = associatedPlane.Project(curveEngraving.StartPoint);
                            Point3D p3DAssociated = associatedPlane.PointAt(p2D);

                            List<ICurve> lEdges;
                            // If the engraving start point lies in the face's plane (projection
                            // distance under _dTolerance), the face's own edges are used.
                            // Otherwise a copy of the face is moved by the offset from the
                            // projected point to the start point, which runs along the normal.
                            // Example: a face 2 units below the start point gives a translation of
                            // length 2 that lifts the copy onto the start point's plane.
                            if (p3DAssociated.DistanceTo(curveEngraving.StartPoint) < _dTolerance)
                                lEdges = surf.ExtractEdges(true);
                            else
                            {
                                // Only the copy is moved; the face in _entities keeps its
                                // position.
                                CustomEntity cClonnned = new CustomEntity(surf);
                                cClonnned.TransformBy(new Translation(new Vector3D(p3DAssociated, curveEngraving.StartPoint)));
                                lEdges = cClonnned.ExtractEdges(true);
                            }

                            List<Entity> lEntities = new List<Entity>();
                            for ( int i = 0; i <  lEdges.Count(); i ++)
                            {
                                lEntities.Add(lEdges[i] as Entity);
                            }

                            // Edges are chained into contours and only closed ones are kept, so
                            // open chains are dropped.
                            List<ICurve> lpExeanded = CustomLib2D.getContoursV2(lEntities, null);
                            foreach(ICurve crv in lpExeanded)
                            {
                                if (CustomLib2D.IsClosedCurve(crv))
                                    lSubContours.Add(crv);
                            }

                        }
                    }

                }
            }
        }


        /// <summary>
        /// Grows lSelectedEntities in place until no visible entity outside it has two vertex
        /// matches with any member. Each pass rescans _entities from the start and adds one entity.
        /// An empty list ends at once, because no entity can match.
        /// </summary>
        public void GetConnectedEntities(ref List<CustomEntity> lSelectedEntities, double dTolerance)
        {
            bool bIsfinished = false;
            while (!bIsfinished)
            {
                CustomEntity cToSelect = GetConnectedEntitiesSub(lSelectedEntities, dTolerance);
                if (cToSelect == null)
                    bIsfinished = true;
                else
                {
                    lSelectedEntities.Add(cToSelect);
                }
            }

        }

        /// <summary>
        /// Returns the first visible, unselected entity in _entities order that has two vertex
        /// pairs closer than dTolerance with a single selected entity, or null when there is none.
        /// </summary>
        private CustomEntity GetConnectedEntitiesSub(List<CustomEntity> lSelectedEntities, double dTolerance)
        {
            List<Entity> lAssociatEntities = new List<Entity>();
            int iPointsEqual;
            List<Point3D> lSimilarVertex;
            foreach(CustomEntity c in _entities)
            {
                
                if (c.IsVisible && !lSelectedEntities.Contains(c))
                {
                    foreach (CustomEntity cAssoc in lSelectedEntities)
                    {
                        iPointsEqual = 0;
                        lSimilarVertex = new List<Point3D>();
                        // Matches are counted per selected entity and per vertex pair, so one
                        // vertex lying close to two vertices of the same entity also reaches two.
                        foreach (Point3D p in c.Vertices)
                        {
                            foreach(Point3D pAssoc in cAssoc.Vertices)
                            {
                                if (p.DistanceTo(pAssoc) < dTolerance)
                                {
                                    lSimilarVertex.Add(p);
                                    iPointsEqual++;

                                    // A single shared vertex is not enough to connect; the second
                                    // match returns immediately.
                                    if (iPointsEqual > 1)
                                    {
                                        return  c;
                                    }
                                    
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Depth-first flood over _entities. An entity joins when any of its vertices is within
        /// tolerance of any reference vertex. It is hidden before the recursive call, which marks
        /// it as visited and keeps the recursion from returning to it, so each entity is added at
        /// most once per search.
        /// </summary>
        private void GetConnectedSurfaces(List<Point3D> lpRefVertices, List<CustomEntity> lSkippedSurfaces, ref List<CustomEntity> lConnectedEntities)
        {
            // Tolerance comes from UserMode, not from the _dTolerance field that the callers use
            // for their plane tests.
            double dTolerance = UnfoldSettings.UserMode._dTolerance;
            if (lpRefVertices == null)
                return;

            for (int iEntity = 0; iEntity < _entities.Count; iEntity++)
            {
                // Entities without Vertices are skipped, along with hidden and excluded ones.
                if (_entities[iEntity].IsVisible && _entities[iEntity].Vertices != null && !lSkippedSurfaces.Contains(_entities[iEntity]))
                {
                    bool bIsConnected = false;
                    foreach (Point3D p in lpRefVertices)
                    {
                        foreach (Point3D p2 in _entities[iEntity].Vertices)
                        {
                            if (p2.DistanceTo(p) < dTolerance)
                            {
                                bIsConnected = true;
                                break;
                            }
                        }

                        if (bIsConnected)
                        {
                            _entities[iEntity].IsVisible = false;
                            lConnectedEntities.Add(_entities[iEntity]);

                            // Conical faces are collected but not used as a new seed, so the
                            // search does not continue past them.
                            if (_entities[iEntity].IsConical)
                                break;
                            // The outer loop then continues; faces hidden during the recursion
                            // fail the IsVisible test and are skipped.
                            GetConnectedSurfaces(_entities[iEntity].Vertices, lSkippedSurfaces, ref lConnectedEntities);
                            break;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Runs the same flow as SetToUnvisibleSurfacesFromEngraving, but faces connect through
        /// matching curves. The stored ExtEdges and IntLCCEdges loops of each qualifying planar
        /// face are returned directly, with no chaining and no closed-curve filter.
        /// </summary>
        public void DetectEngravingSurfaces(CompositeCurve curveEngraving,
                                            CustomEntity bottomSurf,
                                            CustomEntity topSurf,
                                            Vector3D vObjectDepthDirection,
                                            out List<ICurve> lSubContours)
        {
            lSubContours = new List<ICurve>();


            List<CustomEntity> lSkippedSurfaces = new List<CustomEntity>();
            List<CustomEntity> lConnectedEntities = new List<CustomEntity>();
            lSkippedSurfaces.Add(bottomSurf);
            lSkippedSurfaces.Add(topSurf);

            // Resolves to the curve-based overload because curveEngraving is a CompositeCurve.
            GetConnectedSurfaces(curveEngraving, lSkippedSurfaces, ref lConnectedEntities);
            Vector3D vEdgeNormal;
            Vector3D vObjectDepthDir = vObjectDepthDirection.Clone() as Vector3D;
            vObjectDepthDir.Normalize();
            if (lConnectedEntities.Count > 0)
            {
                foreach (CustomEntity surf in lConnectedEntities)
                {
                    if (surf.IsPlanar)
                    {
                        vEdgeNormal = surf.PlanarPlane.AxisZ;
                        if (CustomLib3D.DistanceTo(vObjectDepthDir, vEdgeNormal) < _dTolerance ||
                            CustomLib3D.DistanceTo(vObjectDepthDir, -1 * vEdgeNormal) < _dTolerance)
                        {
                            Plane associatedPlane = surf.PlanarPlane;
                            Point2D p2D = associatedPlane.Project(curveEngraving.StartPoint);
                            Point3D p3DAssociated = associatedPlane.PointAt(p2D);

                            if (p3DAssociated.DistanceTo(curveEngraving.StartPoint) < _dTolerance)
                            {
                                // On the plane, the face's own curve objects are added rather than
                                // copies, so later changes to them change the face's edges.
                                lSubContours.Add(surf.ExtEdges);
                                lSubContours.AddRange(surf.IntLCCEdges);
                            }

                            else
                            {
                                // Offset from the projection to the start point, along the face
                                // normal; each loop is cloned and moved by it, and the face itself
                                // is unchanged.
                                Vector3D vTranslation = new Vector3D(p3DAssociated, curveEngraving.StartPoint);




                                CompositeCurve ccExtEdgesClone = surf.ExtEdges.Clone() as CompositeCurve;
                                ccExtEdgesClone.Translate(vTranslation);
                                lSubContours.Add(ccExtEdgesClone);
                                foreach (CompositeCurve c in surf.IntLCCEdges)
                                {
                                    ccExtEdgesClone = c.Clone() as CompositeCurve;
                                    ccExtEdgesClone.Translate(vTranslation);
                                    lSubContours.Add(ccExtEdgesClone);
                                }
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Curve-based flood: an entity joins when any curve of the seed matches, per
        /// MathUtils.HaveSimilarities, a curve of its exterior loop or of any of its interior
        /// loops. Recursion continues from the joined entity's exterior loop only, so curves of its
        /// interior loops are never used as seeds.
        /// </summary>
        private void GetConnectedSurfaces(CompositeCurve curveEngraving, List<CustomEntity> lSkippedSurfaces, ref List<CustomEntity> lConnectedEntities)
        {
            double dTolerance = UnfoldSettings.UserMode._dTolerance;
            if (curveEngraving == null)
                return;

            for (int iEntity = 0; iEntity < _entities.Count; iEntity++)
            {
                if (_entities[iEntity].IsVisible && !lSkippedSurfaces.Contains(_entities[iEntity]))
                {

                    bool bIsConnected = false;
                    foreach (ICurve c in curveEngraving.CurveList)
                    {
                        foreach (ICurve c2 in _entities[iEntity].ExtEdges.CurveList)
                        {
                            if (MathUtils.HaveSimilarities(c, c2))
                            {
                                bIsConnected = true;
                                break;
                            }
                        }

                        // Interior loops are checked only when no exterior curve matched; the
                        // inner break leaves the loop over loops as soon as one matches.
                        if (!bIsConnected)
                        {
                            foreach (CompositeCurve cc in _entities[iEntity].IntLCCEdges)
                            {
                                foreach (ICurve c2 in cc.CurveList)
                                {
                                    if (MathUtils.HaveSimilarities(c, c2))
                                    {
                                        bIsConnected = true;
                                        break;
                                    }
                                }
                                if (bIsConnected)
                                    break;
                            }
                        }

                        if (bIsConnected)
                        {
                            // Hiding comes before the recursion for the same reason as in the
                            // vertex-based search: it marks the entity as visited.
                            _entities[iEntity].IsVisible = false;
                            lConnectedEntities.Add(_entities[iEntity]);
                            GetConnectedSurfaces(_entities[iEntity].ExtEdges, lSkippedSurfaces, ref lConnectedEntities);
                            break;
                        }
                    }

                }
            }
        }


        #endregion

        #region Cylinder angle computation


        /// <summary>
        /// Scans visible non-planar entities for the longest straight Line edge lying along a
        /// straight edge (IEdgeType 0) of some processed object's original exterior contour. It
        /// reports the entity index and object index through the out parameters, with both set to
        /// -1 when nothing qualifies. The return value is always 0.
        /// </summary>
        private int GetNextWarningFoldingObject(out int iBestCandidate, out int iCandidateParent)
        {
            double dTolerance = _dDisplayTolerance;
            iBestCandidate = -1;
            iCandidateParent = -1;
            CustomEntity cCurrent;
            Segment3D segBestdCanditate = new Segment3D();
            for (int i = 0; i < _entities.Count(); i++)
            {
                cCurrent = _entities[i];
                if (!cCurrent.IsPlanar && cCurrent.IsVisible)
                {
                    List<ICurve> lEdges = cCurrent.ExtractEdges(true);
                    for (int j = 0; j < ProcSurfaceObjectList.ProcSurfObj.Count(); j++)
                    {
                        ProcSurfaceObject pC = ProcSurfaceObjectList.ProcSurfObj[j];
                        List<Point3D> lIntersections = new List<Point3D>();
                        foreach (CustomEdge ce in pC.ExtContourOrig.Edges)
                        {
                            if (ce.IEdgeType == 0)
                            {
                                Segment3D segToProject = new Segment3D(ce.P0, ce.P1);
                                foreach (ICurve c in lEdges)
                                {
                                    if (c.GetType().Name == "Line")
                                    {
                                        // Both endpoints must be within _dDisplayTolerance of
                                        // their projection onto the contour edge, so the line lies
                                        // along that edge.
                                        if (c.StartPoint.ProjectTo(segToProject).DistanceTo(c.StartPoint) < dTolerance &&
                                             c.EndPoint.ProjectTo(segToProject).DistanceTo(c.EndPoint) < dTolerance)
                                        {
                                            Segment3D segTmp = new Segment3D(c.StartPoint, c.EndPoint);
                                            // A longer candidate replaces the best; when lengths
                                            // are equal, the one found first stays.
                                            if (segTmp.Length > segBestdCanditate.Length)
                                            {
                                                iBestCandidate = i;
                                                iCandidateParent = j;
                                                segBestdCanditate = segTmp;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns the fold angle in radians. A cylindrical reference entity gives its own
        /// AngleRad; otherwise the angle comes from the two depth directions. Returns -1 when the
        /// reference is not cylindrical and either direction is null.
        /// </summary>
        public double ComputeCylindricalAngle(List<int> objectIndexFoldingPartList, Vector3D vParentOrientedDepthDir, Vector3D vChildrenDepthDir)
        {
            double dAngle = -1;
            CustomEntity cEntityReference = null;
            if (objectIndexFoldingPartList != null && objectIndexFoldingPartList.Count > 0)
            {
                // With two or more indices, the first entity is the reference unless its Radius is
                // at most _dTolerance3DModeling, in which case the second is used; further indices
                // are ignored. The list must hold at least one index, because the reference is
                // read right after.
                if (objectIndexFoldingPartList.Count > 1)
                {
                    if (_entities[objectIndexFoldingPartList[0]].Radius > UserMode._dTolerance3DModeling)
                        cEntityReference = _entities[objectIndexFoldingPartList[0]];
                    else
                        cEntityReference = _entities[objectIndexFoldingPartList[1]];
                }
                else
                    cEntityReference = _entities[objectIndexFoldingPartList[0]];
            }
            if (cEntityReference.IsCylindrical)
                dAngle = cEntityReference.AngleRad;
            else if (vParentOrientedDepthDir != null && vChildrenDepthDir != null)
            {
                // The same direction gives 2π and opposite directions give 0; both tests apply
                // _dTolerance to the vectors as passed, without normalizing them.
                if (CustomLib3D.DistanceTo(vParentOrientedDepthDir, vChildrenDepthDir) < _dTolerance)
                    dAngle = Math.PI * 2;
                else if (CustomLib3D.DistanceTo(vParentOrientedDepthDir, -1 * vChildrenDepthDir) < _dTolerance)
                    dAngle = 0;
                // Any other pair gives π minus the angle between them. Example: perpendicular
                // directions give π − π/2 = π/2, and directions 60° apart give π − π/3 = 2π/3.
                if (dAngle == -1)
                    dAngle = Math.PI - CustomLib3D.AngleBetween(vParentOrientedDepthDir, vChildrenDepthDir);

            }

            return dAngle;
        }

        #endregion

        #region Folding parallelism (intersection computing)


        /// <summary>
        /// Finds the fold line between a processed object and its folding surfaces. Straight edges
        /// of the bottom surface that match straight edges of candidateObj.ExtContourOrig give one
        /// segment. Straight edges of the top surface whose endpoints coincide with a contour
        /// edge's endpoints give another, and the top result wins when present. The chosen segment
        /// is snapped onto the closest straight edge of ExtContourAdapt and, for an exterior parent
        /// outside mode 1, moved by DepthDirection. bFoldWithHole is set when more than two points
        /// were collected.
        /// </summary>
        private Segment3D Intersection2(CustomEntity bottomFoldingSurface,
                            CustomEntity topFoldingSurface,
                            ProcSurfaceObject candidateObj,
                            out bool bParentInteriorSurface,
                            out bool bFoldWithHole, int iZeroRadiusFoldingSurface = 0)
        {
            double dTolerance = _dDisplayTolerance;
            bFoldWithHole = false;
            double dThickness = candidateObj.SheetThickness;
            bParentInteriorSurface = true;
            List<Point3D> psChildrenInt = new List<Point3D>();
            List<Point3D> psParentExt = new List<Point3D>();

            List<ICurve> cExtFoldingPart = bottomFoldingSurface.ExtractEdges(true);
            int i = 0;
            for (; i < cExtFoldingPart.Count(); i++)
            {
                // Edges of type Curve that pass IsLinear are replaced by a Line in the extracted
                // list; other non-Line edges are skipped.
                if (cExtFoldingPart[i].GetType().Name != "Line")
                {
                    if (cExtFoldingPart[i].GetType().Name == "Curve" && cExtFoldingPart[i].IsLinear(dTolerance, out Segment3D segLinear))
                        cExtFoldingPart[i] = new Line(segLinear.P0, segLinear.P1);
                    else
                        continue;
                }
                foreach (CustomEdge ceLinkedTo in candidateObj.ExtContourOrig.Edges)
                {
                    if (ceLinkedTo.IEdgeType == 0)
                    {
                        Segment3D segTmp1 = new Segment3D(cExtFoldingPart[i].StartPoint, cExtFoldingPart[i].EndPoint);
                        Segment3D segTmp2 = new Segment3D(ceLinkedTo.P0, ceLinkedTo.P1);

                        var p3D_Tmp3 = segTmp1.P0.ProjectTo(segTmp2);
                        var p3D_Tmp4 = segTmp1.P1.ProjectTo(segTmp2);
                        double dDist1 = p3D_Tmp3.DistanceTo(segTmp1.P0);
                        double dDist2 = p3D_Tmp4.DistanceTo(segTmp1.P1);
                        // Collinear match: both endpoints of the surface edge lie within tolerance
                        // of their projection onto the contour edge.
                        bool bFlag1 = dDist1 < dTolerance && dDist2 < dTolerance;
                        // Offset match, only in mode 1: both endpoints sit at the same distance,
                        // within tolerance, and that distance equals the sheet thickness. Example:
                        // thickness 2 and tolerance 0.01 accept distances 2.003 and 1.998, since
                        // they differ by 0.005 and both lie between 1.99 and 2.01.
                        bool bFlag2 = iZeroRadiusFoldingSurface == 1 &&
                                    Math.Abs(dDist1 - dDist2) < dTolerance && dDist1 < dThickness + dTolerance && dDist1 > dThickness - dTolerance;
                        // For an offset match the edge is replaced by its projection onto the
                        // contour edge, so the overlap test below compares segments on the same
                        // line.
                        if (bFlag2)
                            segTmp1 = new Segment3D(p3D_Tmp3, p3D_Tmp4);
                        if (bFlag1 || bFlag2)
                        {
                            // Copies of each segment are extended to the other's endpoints. The
                            // edge is accepted when at least one copy keeps both of its own
                            // endpoints within tolerance.
                            var segSimil1 = new Segment3D(segTmp1.P0, segTmp1.P1);
                            var segSimil2 = new Segment3D(segTmp2.P0, segTmp2.P1);
                            segSimil1.ExtendTo(segTmp2.P0);
                            segSimil1.ExtendTo(segTmp2.P1);
                            segSimil2.ExtendTo(segTmp1.P0);
                            segSimil2.ExtendTo(segTmp1.P1);

                            bool bIsSimil1 = segSimil1.P0.DistanceTo(segTmp1.P0) > dTolerance || segSimil1.P1.DistanceTo(segTmp1.P1) > dTolerance;
                            bool bIsSimil2 = segSimil2.P0.DistanceTo(segTmp2.P0) > dTolerance || segSimil2.P1.DistanceTo(segTmp2.P1) > dTolerance;

                            if (!bIsSimil1 || !bIsSimil2)
                            {

                                // The surface edge's own endpoints are stored, not the projected
                                // ones, even for an offset match.
                                psChildrenInt.Add(cExtFoldingPart[i].StartPoint);
                                psChildrenInt.Add(cExtFoldingPart[i].EndPoint);
                                // The last accepted edge decides: a collinear match means
                                // interior, an offset match means exterior.
                                bParentInteriorSurface = bFlag1;
                            }

                        }
                    }
                }
            }
            if (psChildrenInt.Count() > 2)
                bFoldWithHole = true;
            // A null result here means no bottom edge matched.
            Segment3D segIntersection = MathUtils.CreateMaximizedSegment(psChildrenInt);

            // Get all segments
            Segment3D segIntersection4 = null;
            int iSurfIndex = 0;
            List<ICurve> cIntExtFoldingPart = null;
            // Mode 1 skips the top surface, so only the bottom result can be used.
            if (iZeroRadiusFoldingSurface != 1)
            {
                cIntExtFoldingPart = topFoldingSurface.ExtractEdges(true);
                List<Point3D> psChildrenIntTmp = new List<Point3D>();
                for (; iSurfIndex < cIntExtFoldingPart.Count(); iSurfIndex++)
                {
                    if (cIntExtFoldingPart[iSurfIndex].GetType().Name != "Line")
                    {
                        if (cIntExtFoldingPart[iSurfIndex].GetType().Name == "Curve" && cIntExtFoldingPart[iSurfIndex].IsLinear(dTolerance, out Segment3D segLinear))
                            cIntExtFoldingPart[iSurfIndex] = new Line(segLinear.P0, segLinear.P1);
                        else
                            continue;
                    }
                    foreach (CustomEdge ceLinkedTo in candidateObj.ExtContourOrig.Edges)
                    {
                        if (ceLinkedTo.IEdgeType == 0)
                        {
                            // dDist1 is the distance from contour P0 to the nearer endpoint of the
                            // edge, and dDist2 the same for P1. The larger of the two must be
                            // under tolerance, so both contour endpoints coincide with edge
                            // endpoints, in either direction.
                            double dDist1 = cIntExtFoldingPart[iSurfIndex].StartPoint.DistanceTo(ceLinkedTo.P0) <
                                cIntExtFoldingPart[iSurfIndex].EndPoint.DistanceTo(ceLinkedTo.P0) ?
                                cIntExtFoldingPart[iSurfIndex].StartPoint.DistanceTo(ceLinkedTo.P0) : cIntExtFoldingPart[iSurfIndex].EndPoint.DistanceTo(ceLinkedTo.P0);

                            double dDist2 = cIntExtFoldingPart[iSurfIndex].StartPoint.DistanceTo(ceLinkedTo.P1) <
                                cIntExtFoldingPart[iSurfIndex].EndPoint.DistanceTo(ceLinkedTo.P1) ?
                                cIntExtFoldingPart[iSurfIndex].StartPoint.DistanceTo(ceLinkedTo.P1) : cIntExtFoldingPart[iSurfIndex].EndPoint.DistanceTo(ceLinkedTo.P1);

                            double dTmp = dDist1 < dDist2 ? dDist2 : dDist1;

                            // The contour edge's own endpoints are collected, and any such match
                            // marks the parent as exterior.
                            if (dTmp < dTolerance)
                            {
                                psChildrenIntTmp.Add(ceLinkedTo.P0);
                                psChildrenIntTmp.Add(ceLinkedTo.P1);
                                bParentInteriorSurface = false;
                            }
                        }
                    }
                }
                segIntersection4 = MathUtils.CreateMaximizedSegment(psChildrenIntTmp);
                if (psChildrenIntTmp.Count() > 2)
                    bFoldWithHole = true;
            }

            Segment3D segFinal;
            // The top-surface result is used first, then the bottom-surface one. With neither,
            // ComputeIntersectionForWarningFoldingObject3 gives the result and sets both out
            // flags.
            if (segIntersection4 != null)
                segFinal = segIntersection4;

            else if (segIntersection != null)
                segFinal = segIntersection;
            else

                return ComputeIntersectionForWarningFoldingObject3(bottomFoldingSurface, candidateObj, out bParentInteriorSurface, out bFoldWithHole);

            // Getting the smallest distance
            double dDistSmallest = 1000000;
            // If ExtContourAdapt has no straight edge, segFinal is returned as it is, apart from
            // the depth shift.
            Segment3D segRealInter = segFinal;

            List<CustomEdge> lEdges;
            {
                lEdges = candidateObj.ExtContourAdapt.Edges;
                foreach (CustomEdge ce in lEdges)
                {

                    if (ce.IEdgeType == 0)
                    {
                        var seg1 = new Segment3D(ce.P0, ce.P1);

                        // Project returns a parameter on seg1, and PointAt turns it back into a
                        // point. d02 and d04 are the distances of segFinal's endpoints from those
                        // points.
                        double d01 = seg1.Project(segFinal.P0);
                        double d02 = segFinal.P0.DistanceTo(seg1.PointAt(d01));
                        double d03 = seg1.Project(segFinal.P1);
                        double d04 = segFinal.P1.DistanceTo(seg1.PointAt(d03));

                        // The edge with the smallest of these larger distances wins; the start
                        // value of 1000000 lets the first straight edge set it.
                        double dMaxDist = d02 > d04 ? d02 : d04;

                        if (dMaxDist < dDistSmallest)
                        {
                            dDistSmallest = dMaxDist;
                            // When the projections land on the edge's endpoints, the segment snaps
                            // to the whole edge, kept in segFinal's direction whether it runs P0
                            // to P1 or the reverse.
                            if ((seg1.PointAt(d01).DistanceTo(seg1.P0) < dTolerance && seg1.PointAt(d03).DistanceTo(seg1.P1) < dTolerance))
                            {
                                segRealInter = new Segment3D(seg1.P0, seg1.P1);
                            }

                            else
                            {
                                if ((seg1.PointAt(d01).DistanceTo(seg1.P1) < dTolerance && seg1.PointAt(d03).DistanceTo(seg1.P0) < dTolerance))
                                {
                                    segRealInter = new Segment3D(seg1.P1, seg1.P0);

                                }
                                else
                                {

                                    // Otherwise the part of the edge under segFinal's projection
                                    // is used.
                                    segRealInter = new Segment3D(seg1.PointAt(d01), seg1.PointAt(d03));
                                }
                            }
                        }
                    }
                }

                if (segRealInter != null)
                {
                    // For an exterior parent outside mode 1, the segment is moved by
                    // DepthDirection, the same offset that separates the bottom and top planes in
                    // Intersection2New.
                    var segFinal2 = !bParentInteriorSurface && iZeroRadiusFoldingSurface != 1 ? new Segment3D(segRealInter.P0 + candidateObj.DepthDirection, segRealInter.P1 + candidateObj.DepthDirection) : segRealInter;
                    segRealInter = segFinal2;
                }

            }

            return segRealInter;




        }


        /// <summary>
        /// Slices whichever folding surface is cylindrical, bottom first, with planes normal to
        /// DepthDirection through OrigEdgeP1 and through OrigEdgeP1 plus DepthDirection. The
        /// cylinder's Center decides interior (nearer the bottom plane) or exterior, and the
        /// segment ends on the bottom plane for an interior parent and on the top plane otherwise.
        /// segRealInter gets the segment before any notch; the return value is the segment after
        /// AddNotchAndFold has had the chance to change its points. Returns null when neither
        /// surface is cylindrical or the slice gives no segment.
        /// </summary>
        private Segment3D Intersection2New(CustomEntity bottomFoldingSurface,
                    CustomEntity topFoldingSurface,
                    ProcSurfaceObject candidateObj,
                    out bool bParentInteriorSurface,
                    out bool bFoldWithHole, int iZeroRadiusFoldingSurface, out Segment3D segRealInter, bool bAddNotchAndFoldPArent)


        {
            // This local _dTolerance hides the class field and takes the UserMode value; slices
            // use ten times it.
            double _dTolerance = UserMode._dTolerance;
            bParentInteriorSurface = false;
            bFoldWithHole = false;
            segRealInter = null;
            Plane _planeTmpBottom = new Plane(candidateObj.OrigEdgeP1, candidateObj.DepthDirection);
            Plane _planeTmpTop = new Plane(candidateObj.OrigEdgeP1 + candidateObj.DepthDirection, candidateObj.DepthDirection);

            Segment3D segTmp = null;
            {
                if (bottomFoldingSurface != null && bottomFoldingSurface.IsCylindrical)
                {
                    CustomEntity cBottom = bottomFoldingSurface;
                    double dBottomDist = cBottom.Center.DistanceTo(_planeTmpBottom.PointAt(_planeTmpBottom.Project(cBottom.Center)));
                    double dTopDist = cBottom.Center.DistanceTo(_planeTmpTop.PointAt(_planeTmpTop.Project(cBottom.Center)));
                    bParentInteriorSurface = dBottomDist < dTopDist;
                    if (bParentInteriorSurface)
                        segTmp = IntersectionSub(bottomFoldingSurface, _planeTmpBottom, out bFoldWithHole, 10 * _dTolerance);
                    else
                        segTmp = IntersectionSub(bottomFoldingSurface, _planeTmpTop, out bFoldWithHole, 10 * _dTolerance);





                }
                else if (topFoldingSurface != null && topFoldingSurface.IsCylindrical)
                {
                    CustomEntity cTop = topFoldingSurface;
                    double dBottomDist = cTop.Center.DistanceTo(_planeTmpBottom.PointAt(_planeTmpBottom.Project(cTop.Center)));
                    double dTopDist = cTop.Center.DistanceTo(_planeTmpTop.PointAt(_planeTmpTop.Project(cTop.Center)));
                    bParentInteriorSurface = dBottomDist < dTopDist;
                    // A top cylinder is sliced on the other plane: the top plane for an interior
                    // parent, then moved back by DepthDirection onto the bottom plane; otherwise
                    // the bottom plane, then moved up onto the top plane.
                    Segment3D segTmp2 = bParentInteriorSurface ? IntersectionSub(topFoldingSurface, _planeTmpTop, out bFoldWithHole, 10 * _dTolerance) : IntersectionSub(topFoldingSurface, _planeTmpBottom, out bFoldWithHole, 10 * _dTolerance);
                    if (segTmp2 != null)
                        segTmp = bParentInteriorSurface ? new Segment3D(segTmp2.P0 - candidateObj.DepthDirection, segTmp2.P1 - candidateObj.DepthDirection) : new Segment3D(segTmp2.P0 + candidateObj.DepthDirection, segTmp2.P1 + candidateObj.DepthDirection);

                }

                if (segTmp == null)
                    return null;

            }

            Point3D p1_tmp = null;
            Point3D p2_tmp = null;

            // An exterior parent reverses the segment's direction.
            if (!bParentInteriorSurface)
            {
                p1_tmp = segTmp.P1.Clone() as Point3D;
                p2_tmp = segTmp.P0.Clone() as Point3D;
            }
            else
            {
                p1_tmp = segTmp.P0.Clone() as Point3D;
                p2_tmp = segTmp.P1.Clone() as Point3D;
            }
            // Built before AddNotchAndFold. The points are passed by ref, so any reassignment
            // there shows in the returned segment but not in segRealInter.
            segRealInter = new Segment3D(p1_tmp, p2_tmp);
            // Mode 1 uses the opposite cross-product order, so its offset vector points the other
            // way from modes 0 and 2. Its length is set to SettingsManager._dMinRadius. Any other
            // mode adds no notch.
            if (bAddNotchAndFoldPArent)
            {

                if (iZeroRadiusFoldingSurface == 2)
                {
                    Vector3D vTmp = Vector3D.Cross(candidateObj.DepthDirection, new Vector3D(p1_tmp, p2_tmp));
                    vTmp.Length = SettingsManager._dMinRadius;
                    candidateObj.AddNotchAndFold(ref p1_tmp, ref p2_tmp, vTmp, new Vector3D(), 0, 0, 2, true, false);
                }
                else if (iZeroRadiusFoldingSurface == 1)
                {
                    Vector3D vTmp = Vector3D.Cross(new Vector3D(p1_tmp, p2_tmp), candidateObj.DepthDirection);
                    vTmp.Length = SettingsManager._dMinRadius;
                    candidateObj.AddNotchAndFold(ref p1_tmp, ref p2_tmp, vTmp, new Vector3D(), 0, 0, 2, true, false);
                  
                }
                else if (iZeroRadiusFoldingSurface == 0)
                {
                    Vector3D vTmp = Vector3D.Cross(candidateObj.DepthDirection, new Vector3D(p1_tmp, p2_tmp));
                    vTmp.Length = SettingsManager._dMinRadius;
                    candidateObj.AddNotchAndFold(ref p1_tmp, ref p2_tmp, vTmp, new Vector3D(), 0, 0, 2, true, false);


                }

            }

            return new Segment3D(p1_tmp, p2_tmp);
        }

        /// <summary>
        /// Collects endpoints of the straight edges of surf (a Line, or a Curve passing IsLinear at
        /// dTolerance) that lie within dTolerance of the plane, and builds one segment from them
        /// with MaximizeSeg. A point shared by two qualifying edges is added once for each edge.
        /// More than two points set bFoldWithHole.
        /// </summary>
        private Segment3D IntersectionSub(CustomEntity surf, Plane plane, out bool bFoldWithHole, double dTolerance)
        {
            List<Point3D> psChildrenInt = new List<Point3D>();
            bFoldWithHole = false;
            if (surf == null || plane == null)
                return null;
            List<ICurve> lEdges = surf.ExtractEdges(true);
            {
                Point3D pTmp;
                for (int i = 0; i < lEdges.Count(); i++)
                {
                    // && binds before ||, so a Line passes without the IsLinear test.
                    if ((lEdges[i].GetType().Name == "Line") || lEdges[i].GetType().Name == "Curve" && lEdges[i].IsLinear(dTolerance, out Segment3D segLinear))
                    {
                        // The distance from a point to its projection on the plane is its distance
                        // from the plane.
                        pTmp = plane.PointAt(plane.Project(lEdges[i].StartPoint));
                        if (lEdges[i].StartPoint.DistanceTo(pTmp) < dTolerance)
                            psChildrenInt.Add(lEdges[i].StartPoint);
                        pTmp = plane.PointAt(plane.Project(lEdges[i].EndPoint));
                        if (lEdges[i].EndPoint.DistanceTo(pTmp) < dTolerance)
                            psChildrenInt.Add(lEdges[i].EndPoint);
                    }
                }

            }
            bFoldWithHole = psChildrenInt.Count > 2;
            return CustomLib2D.MaximizeSeg(psChildrenInt);
        }
        #endregion

        #endregion
    }



}
