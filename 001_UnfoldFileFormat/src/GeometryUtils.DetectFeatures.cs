/*
 * Sorts the faces of a sheet part into features: bend (folding) and conical objects built from
 * groups of connected faces, marking curves that lie on the front or back face of flat surface
 * objects, and countersunk round holes. Fold and cone detection collect the faces connected to a
 * reference entity, choose a zero-radius mode, search for the extruded neighbour faces in up to
 * three stages, then pass every list by ref to CreateFoldingObject or
 * CreateConicalObjectWithoutExtrudedPart. Marking and stamped detection work on the interior
 * contours of the shared ProcSurfaceObjectList.ProcSurfObj entries. They read shared state:
 * _entities, _lliObjSurfaces (indexed like ProcSurfObj) and the tolerance fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using Color = System.Drawing.Color;
using UnfoldSettings;
using IxreZa;
using System.Windows.Forms;

namespace UnfoldFileFormat
{
    public partial class GeometryUtils
    {
        #region Folding detection
        /// <summary>
        /// Builds one folding object around iRefMainEntity and returns the string from
        /// CreateFoldingObject, "" when no connected face is found, or the ErrorDetected result
        /// when a lone cylinder sits inside the sheet. The folding list is the group of faces
        /// connected to the reference entity, leaving out exceptedEntities. The extruded list is
        /// the neighbouring flat part, collected with the folding faces left out.
        /// lExtrudedPartDivided holds the seed index of each extruded group. ciParent and
        /// iZeroRadiusFoldingSurface are passed by ref and can be changed here for the caller.
        /// </summary>
        public string DetectFoldingObject(ref List<int> objectIndexFoldingPartList, out List<int> objectIndexExtrudedPartList,
                                          ref int iRefMainEntity, double dSheetThickness, List<int> exceptedEntities, ref CustomIntersection ciParent,
                                          out Vector3D vDirection, out Vector3D vDepthDirection,
                                          out Point3D pOrigEdgeP1, out Point3D pOrigEdgeP2, out SamplingDetection eSamplingDetection, ref int iZeroRadiusFoldingSurface, out List<int> lExtrudedPartDivided, bool bAnalyse = false)
        {
            // Every out parameter gets a value first, so the early returns hand back nulls,
            // SamplingDetection.None and an empty divided list.
            objectIndexExtrudedPartList = null;
            vDirection = null;
            vDepthDirection = null;
            pOrigEdgeP1 = null;
            pOrigEdgeP2 = null;
            eSamplingDetection = SamplingDetection.None;
            lExtrudedPartDivided = new List<int>();

            // iRefMainEntity is passed by ref, so the comparison below uses whatever value this
            // call leaves in it.
            objectIndexFoldingPartList = GetObjectEntitiesFromList(ref iRefMainEntity, dSheetThickness, exceptedEntities);

            // Only when the reference entity differs from the entity that ciParent was built for,
            // and ciParent holds segment intersections, is FlipIntersection2 applied. The change
            // stays visible to the caller because ciParent is passed by ref.
            if (iRefMainEntity != ciParent.EntityIndex && ciParent.LSegIntersection.Count > 0)
            {
                ciParent.FlipIntersection2();
            }

            // An empty face group means there is nothing to fold, and the caller gets an empty
            // string rather than an error.
            if (objectIndexFoldingPartList.Count < 1)
            {
                if (objectIndexFoldingPartList.Count == 0)
                {
                    return "";
                }
                else
                {
                    return ErrorDetected(objectIndexFoldingPartList, Color.Red);
                }
            }
            else if (objectIndexFoldingPartList.Count == 1)
            {
                // For a single cylindrical face with a parent surface object, the cylinder centre
                // is measured against two planes with normal DepthDirection. p1 passes through
                // OrigEdgeP1 and p2 is shifted by the full DepthDirection vector, so they bound
                // the sheet on both sides.
                if (Entities[_objectIndexFoldingPartList[0]].IsCylindrical && ciParent.ProcSurfaceObjectIndex > -1)
                {
                    ProcSurfaceObject procSurfObj = ProcSurfaceObjectList.ProcSurfObj[ciParent.ProcSurfaceObjectIndex];
                    CustomEntity ent = Entities[_objectIndexFoldingPartList[0]];
                    Plane p1 = new Plane(procSurfObj.OrigEdgeP1, procSurfObj.DepthDirection);
                    Plane p2 = new Plane(procSurfObj.OrigEdgeP1 + procSurfObj.DepthDirection, procSurfObj.DepthDirection);

                    Point3D c = (ent.Center as Point3D).Clone() as Point3D;
                    Point2D pp1 = p1.Project(c);
                    double dDist1 = c.DistanceTo(p1.PointAt(pp1));
                    Point2D pp2 = p2.Project(c);
                    double dDist2 = c.DistanceTo(p2.PointAt(pp2));
                    // A centre closer than the sheet thickness to both planes is reported as an
                    // error in red. Example: thickness 2 with distances 0.5 and 1.5 gives the
                    // error.
                    if (dDist1 < dSheetThickness && dDist2 < dSheetThickness)
                    {
                        return ErrorDetected(objectIndexFoldingPartList, Color.Red);
                    }
                    else if (ent.Radius + _dTolerance > dDist1 && ent.Radius + _dTolerance > dDist2)
                    {
                        // Reached when the radius plus tolerance is larger than both distances, so
                        // the cylinder reaches past both faces. This sets mode 1 and flips the
                        // parent intersection. Example: radius 5, tolerance 0.01, distances 3 and
                        // 4 give mode 1, while distances 3 and 6 fall through to mode 2.
                        iZeroRadiusFoldingSurface = 1;
                        ciParent.FlipIntersection();
                    }
                    else
                    {
                        iZeroRadiusFoldingSurface = 2;
                    }
                }
                else
                {
                    // A single face that is not cylindrical, or one without a parent surface
                    // object, is always treated as mode 1.
                    iZeroRadiusFoldingSurface = 1;
                }
            }

            // First stage of the extruded search: GetExtrudedPartIndex with the flag set to true.
            // -1 means it found nothing.
            int extruded = GetExtrudedPartIndex(objectIndexFoldingPartList, true);
            if (extruded == -1)
            {
                // Second stage: GetExtrudedPartIndexPara can return several seeds. The first seed
                // is expanded into the extruded list, and the whole result becomes
                // lExtrudedPartDivided.
                lExtrudedPartDivided = GetExtrudedPartIndexPara(objectIndexFoldingPartList, false);
                if (lExtrudedPartDivided.Count > 0)
                {
                    extruded = lExtrudedPartDivided[0];
                    // The folding faces are passed as exclusions, so the extruded group cannot
                    // grow back into the bend.
                    objectIndexExtrudedPartList = GetObjectEntitiesFromList(ref extruded, dSheetThickness, objectIndexFoldingPartList);
                }
                else
                {
                    // Third stage: GetExtrudedPartIndex with the flag set to false. Only this
                    // seed's group has its first and last entries swapped right after collection.
                    int iExtrudedSingle = GetExtrudedPartIndex(objectIndexFoldingPartList, false);
                    if (iExtrudedSingle > -1)
                    {
                        objectIndexExtrudedPartList = GetObjectEntitiesFromList(ref iExtrudedSingle, dSheetThickness, objectIndexFoldingPartList);
                        if (objectIndexExtrudedPartList.Count() > 0)
                        {
                            int t = objectIndexExtrudedPartList[0];
                            objectIndexExtrudedPartList[0] = objectIndexExtrudedPartList.Last();
                            objectIndexExtrudedPartList[objectIndexExtrudedPartList.Count() - 1] = t;
                        }
                        lExtrudedPartDivided.Add(iExtrudedSingle);
                    }
                    else
                    {
                        // With no extruded part at all, an empty list is still needed, because the
                        // Contains and Count calls further down expect a list.
                        objectIndexExtrudedPartList = new List<int>();
                    }
                }
            }
            else
            {
                // First-stage hit: the group is collected at once, and its seed becomes the only
                // divided entry so far.
                objectIndexExtrudedPartList = GetObjectEntitiesFromList(ref extruded, dSheetThickness, objectIndexFoldingPartList);
                lExtrudedPartDivided.Add(extruded);
            }

            List<int> lConnFold = new List<int>();
            // IsFoldWithExtrudedParts supplies more candidate seeds in lConnFold. Each candidate's
            // connected group is collected, leaving out the faces in _objectIndexFoldingPartList,
            // and is tested for overlap with the extruded list.
            IsFoldWithExtrudedParts(ciParent, objectIndexFoldingPartList, objectIndexExtrudedPartList, out lConnFold);
            if (lConnFold.Count > 0)
            {
                List<int> tempList;
                for (int i = 0; i < lConnFold.Count; i++)
                {
                    int iConnFold = lConnFold[i];
                    tempList = GetObjectEntitiesFromList(ref iConnFold, dSheetThickness, _objectIndexFoldingPartList);
                    // One shared entity with the extruded list is enough to reject the candidate,
                    // so a face group is never counted twice as an extruded part.
                    bool bForbidden = false;
                    foreach (int ent in tempList)
                    {
                        if (objectIndexExtrudedPartList.Contains(ent))
                        {
                            bForbidden = true;
                            break;
                        }
                    }
                    if (!bForbidden)
                    {
                        lExtrudedPartDivided.Add(iConnFold);
                    }
                }
            }

            // In mode 1 with two or more extruded entities, the first and last entries are
            // swapped. On the third-stage path this undoes the earlier swap. Example: [4,7,9]
            // becomes [9,7,4] after collection and [4,7,9] again here.
            if (iZeroRadiusFoldingSurface == 1 && objectIndexExtrudedPartList.Count > 1)
            {
                int iMem = objectIndexExtrudedPartList.First();
                int iMem2 = objectIndexExtrudedPartList.Last();
                objectIndexExtrudedPartList[0] = iMem2;
                objectIndexExtrudedPartList[objectIndexExtrudedPartList.Count() - 1] = iMem;                
            }

            // All the lists and the mode are handed over by ref. CreateFoldingObject fills the
            // direction, depth, edge-point and sampling outputs and returns the method's result
            // string.
            return CreateFoldingObject(out vDepthDirection, out vDirection, ref objectIndexFoldingPartList,
                                           ref objectIndexExtrudedPartList, ref lExtrudedPartDivided, ciParent, out eSamplingDetection, out pOrigEdgeP1, out pOrigEdgeP2,
                                           ref iZeroRadiusFoldingSurface, bAnalyse);
        }

        /// <summary>
        /// Builds a conical object. The flow matches DetectFoldingObject, but at least two
        /// connected faces are needed. When no extruded part or no parent surface object exists,
        /// the object is built by CreateConicalObjectWithoutExtrudedPart instead.
        /// </summary>
        public string DetectConicalObject(ref List<int> objectIndexFoldingPartList, out List<int> objectIndexExtrudedPartList,
                                          ref int iRefMainEntity, double dSheetThickness, List<int> exceptedEntities, ref CustomIntersection ciParent,
                                          out Vector3D vDirection, out Vector3D vDepthDirection,
                                          out Point3D pOrigEdgeP1, out Point3D pOrigEdgeP2, out SamplingDetection eSamplingDetection,
                                          ref int iZeroRadiusFoldingSurface, out List<int> lExtrudedPartDivided, bool bAnalyse = false)
        {
            // Outputs get their defaults first so that every return path leaves them assigned.
            objectIndexExtrudedPartList = null;
            vDirection = null;
            vDepthDirection = null;
            pOrigEdgeP1 = null;
            pOrigEdgeP2 = null;
            eSamplingDetection = SamplingDetection.None;
            lExtrudedPartDivided = new List<int>();

            // As in the fold case, iRefMainEntity is passed by ref and may differ afterwards from
            // ciParent.EntityIndex.
            objectIndexFoldingPartList = GetObjectEntitiesFromList(ref iRefMainEntity, dSheetThickness, exceptedEntities);

            if (iRefMainEntity != ciParent.EntityIndex && ciParent.LSegIntersection.Count > 0)
            {
                ciParent.FlipIntersection2();
            }

            // Zero faces return an empty string. Exactly one face is reported as an error, because
            // a cone needs at least two connected faces here.
            if (objectIndexFoldingPartList.Count < 2)
            {
                if (objectIndexFoldingPartList.Count == 0)
                {
                    return "";
                }
                else
                {
                    return ErrorDetected(objectIndexFoldingPartList, Color.Red);
                }
            }
            else if (objectIndexFoldingPartList.Count == 1)
            {
                if (Entities[_objectIndexFoldingPartList[0]].IsCylindrical && ciParent.ProcSurfaceObjectIndex > -1)
                {
                    ProcSurfaceObject procSurfObj = ProcSurfaceObjectList.ProcSurfObj[ciParent.ProcSurfaceObjectIndex];
                    CustomEntity ent = Entities[_objectIndexFoldingPartList[0]];
                    Plane p1 = new Plane(procSurfObj.OrigEdgeP1, procSurfObj.DepthDirection);
                    Plane p2 = new Plane(procSurfObj.OrigEdgeP1 + procSurfObj.DepthDirection, procSurfObj.DepthDirection);

                    Point3D c = (ent.Center as Point3D).Clone() as Point3D;
                    Point2D pp1 = p1.Project(c);
                    double dDist1 = c.DistanceTo(p1.PointAt(pp1)) - 10 * _dTolerance;
                    Point2D pp2 = p2.Project(c);
                    double dDist2 = c.DistanceTo(p2.PointAt(pp2)) - 10 * _dTolerance;
                    if (ent.Radius > dDist1 && ent.Radius > dDist2)
                    {
                        iZeroRadiusFoldingSurface = 1;
                    }
                    else
                    {
                        iZeroRadiusFoldingSurface = 2;
                    }
                }
                else
                {
                    iZeroRadiusFoldingSurface = 1;
                }
            }

            // Same three-stage extruded search as for folds: single index with the flag true, then
            // GetExtrudedPartIndexPara, then single index with the flag false.
            int extruded = GetExtrudedPartIndex(objectIndexFoldingPartList, true);
            if (extruded == -1)
            {
                lExtrudedPartDivided = GetExtrudedPartIndexPara(objectIndexFoldingPartList, false);
                if (lExtrudedPartDivided.Count > 0)
                {
                    extruded = lExtrudedPartDivided[0];
                    objectIndexExtrudedPartList = GetObjectEntitiesFromList(ref extruded, dSheetThickness, objectIndexFoldingPartList);
                }
                else
                {
                    int iExtrudedSingle = GetExtrudedPartIndex(objectIndexFoldingPartList, false);
                    if (iExtrudedSingle > -1)
                    {
                        objectIndexExtrudedPartList = GetObjectEntitiesFromList(ref iExtrudedSingle, dSheetThickness, objectIndexFoldingPartList);
                        if (objectIndexExtrudedPartList.Count() > 0)
                        {
                            int t = objectIndexExtrudedPartList[0];
                            objectIndexExtrudedPartList[0] = objectIndexExtrudedPartList.Last();
                            objectIndexExtrudedPartList[objectIndexExtrudedPartList.Count() - 1] = t;
                        }
                        lExtrudedPartDivided.Add(iExtrudedSingle);
                    }
                    else
                    {
                        objectIndexExtrudedPartList = new List<int>();
                    }
                }
            }
            else
            {
                objectIndexExtrudedPartList = GetObjectEntitiesFromList(ref extruded, dSheetThickness, objectIndexFoldingPartList);
                lExtrudedPartDivided.Add(extruded);
            }
            List<int> lConnFold = new List<int>();
            // Candidates from IsFoldWithExtrudedParts go through the same overlap filter as in
            // DetectFoldingObject.
            IsFoldWithExtrudedParts(ciParent, objectIndexFoldingPartList, objectIndexExtrudedPartList, out lConnFold);
            if (lConnFold.Count > 0)
            {
                List<int> tempList;
                for (int i = 0; i < lConnFold.Count; i++)
                {
                    int iConnFold = lConnFold[i];
                    tempList = GetObjectEntitiesFromList(ref iConnFold, dSheetThickness, _objectIndexFoldingPartList);
                    bool bForbidden = false;
                    foreach (int ent in tempList)
                    {
                        if (objectIndexExtrudedPartList.Contains(ent))
                        {
                            bForbidden = true;
                            break;
                        }
                    }
                    if (!bForbidden)
                    {
                        // Only the current entry is added when it passes.
                        lExtrudedPartDivided.Add(iConnFold);
                    }
                }
            }

            // Same mode-1 swap of the first and last extruded entries as in the fold case.
            if (iZeroRadiusFoldingSurface == 1 && objectIndexExtrudedPartList.Count > 1)
            {
                int iMem = objectIndexExtrudedPartList.First();
                int iMem2 = objectIndexExtrudedPartList.Last();
                objectIndexExtrudedPartList[0] = iMem2;
                objectIndexExtrudedPartList[objectIndexExtrudedPartList.Count() - 1] = iMem;
            }

            // Without extruded faces, or without a parent surface object (index -1), the divided
            // seeds are dropped. IsFoldWithFoldedParts then picks a folding index for the
            // cone-only builder, and the index, which may be -1, is passed on unchanged.
            if (objectIndexExtrudedPartList.Count() == 0 || ciParent.ProcSurfaceObjectIndex == -1)
            {
                lExtrudedPartDivided.Clear();
                int iFoldingIndex;
                IsFoldWithFoldedParts(ciParent.ProcSurfaceObjectIndex, objectIndexFoldingPartList, out iFoldingIndex);
                return CreateConicalObjectWithoutExtrudedPart(iFoldingIndex,ref objectIndexFoldingPartList, ciParent.ProcSurfaceObjectIndex, out eSamplingDetection, out pOrigEdgeP1, out pOrigEdgeP2, iZeroRadiusFoldingSurface, dSheetThickness);
            }
            // Otherwise a cone with an extruded neighbour is built by the same CreateFoldingObject
            // path that folds use.
            return CreateFoldingObject(out vDepthDirection, out vDirection, ref objectIndexFoldingPartList,
                                               ref objectIndexExtrudedPartList, ref lExtrudedPartDivided, ciParent, out eSamplingDetection, out pOrigEdgeP1, out pOrigEdgeP2,
                                               ref iZeroRadiusFoldingSurface, bAnalyse);
           
        }
        #endregion

        #region Markings detection
        /// <summary>
        /// Runs only when the AI marking manager exists and its statistics describe exactly one
        /// entity. That entity's exterior edge curve (when present) and its interior curves form
        /// one candidate list. lSkipEntities is shared by all surface objects, so a curve is taken
        /// by the first qualifying object whose front or back plane holds it.
        /// </summary>
        public void DetectMarking()
        {
            if (AI.AIManager.Marking != null)
            {
                PartStatistics stat = AI.AIManager.Marking.GetStats(true);
                if (stat != null && stat.Entities != null && stat.Entities.Count == 1)
                {
                    List<CompositeCurve> l2DEntities = new List<CompositeCurve>();
                    if (stat.Entities[0].ExtEdges != null)
                    {
                        l2DEntities.Add(stat.Entities[0].ExtEdges);
                    }
                    l2DEntities.AddRange(stat.Entities[0].IntLCCEdges);

                    List<int> lSkipEntities = new List<int>();
                    foreach (ProcSurfaceObject planarObj in ProcSurfaceObjectList.ProcSurfObj)
                    {
                        // Folding objects and cones built without an extruded part never receive
                        // markings.
                        if (!planarObj.FoldingObject && planarObj.ObjectType != (int)ENUM_OBJECT_TYPE.CONIC_WITHOUT_EXTRUDED_PART)
                        {
                            DetectMarkingSub(planarObj, l2DEntities, ref lSkipEntities);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Assigns each curve of l2DEntities that is not yet taken to planarObj. Curves on the
        /// front plane become MarkingInterior contours. Curves on the back plane become
        /// MarkingExterior contours, moved onto the front plane. Taken indices are added to
        /// lSkipEntities, and the curve list itself is never changed.
        /// </summary>
        public void DetectMarkingSub(ProcSurfaceObject planarObj, List<CompositeCurve> l2DEntities, ref List<int> lSkipEntities)
        {   
            if (l2DEntities != null)
            {
                // Front plane through OrigEdgeP1 and back plane shifted by DepthDirection, both
                // with DepthDirection as normal.
                Plane p1 = new Plane(planarObj.OrigEdgeP1, planarObj.DepthDirection);
                Plane p2 = new Plane(planarObj.OrigEdgeP1 + planarObj.DepthDirection, planarObj.DepthDirection);
                for (int i = 0; i < l2DEntities.Count; i++)
                {
                    if (!lSkipEntities.Contains(i))
                    {
                        CompositeCurve cc = l2DEntities[i];
                        if (cc.IsClosed)
                        {
                            // A closed curve must first have its normal at the start point
                            // parallel or opposite to the plane normal. After that, only its start
                            // point is tested for lying on a plane.
                            Vector3D norm = CustomLib2D.NormalAt(cc, cc.StartPoint);
                            if (CustomLib3D.AreSimilarOrOp(norm, p1.AxisZ))
                            {
                                Point3D pNew = p1.PointAt(p1.Project(cc.StartPoint));
                                if (pNew.DistanceTo(cc.StartPoint) < UserMode._dTolerance)
                                {
                                    planarObj.IntContour.Add(new CustomContour(cc, ContourType.MarkingInterior));
                                    lSkipEntities.Add(i);
                                }
                                else
                                {
                                    pNew = p2.PointAt(p2.Project(cc.StartPoint));
                                    if (pNew.DistanceTo(cc.StartPoint) < UserMode._dTolerance)
                                    {
                                        CustomContour ctCC = new CustomContour(cc, ContourType.MarkingExterior);
                                        // Moving by minus DepthDirection puts a back-face curve on
                                        // the front plane. Example: with depth (0,0,2), a point at
                                        // z=2 lands at z=0.
                                        ctCC.Translate(-1 * planarObj.DepthDirection);
                                        planarObj.IntContour.Add(ctCC);
                                        lSkipEntities.Add(i);
                                    }
                                }
                            }
                        }
                        else
                        {
                            //Add vertices
                            if (cc.Vertices == null)
                            {
                                // Open curves are judged by their vertices, so missing vertices
                                // are generated first with the class tolerance.
                                cc.Regen(_dTolerance);
                            }

                            // An open curve counts as front-face only if every vertex lies within
                            // tolerance of p1. The first vertex off the plane stops the loop.
                            bool bInterior = true;
                            foreach (Point3D pt in cc.Vertices)
                            {
                                Point3D pNew = p1.PointAt(p1.Project(pt));
                                if (pNew.DistanceTo(pt) > UserMode._dTolerance)
                                {
                                    bInterior = false;
                                    break;
                                }
                            }
                            if (bInterior)
                            {
                                planarObj.IntContour.Add(new CustomContour(cc, ContourType.MarkingInterior));
                                lSkipEntities.Add(i);
                            }
                            else
                            {
                                // The flag is reset so the same all-vertices test can run against
                                // the back plane. A curve that fails both tests stays free for
                                // later surface objects.
                                bInterior = true;
                                foreach (Point3D pt in cc.Vertices)
                                {
                                    Point3D pNew = p2.PointAt(p2.Project(pt));
                                    if (pNew.DistanceTo(pt) > UserMode._dTolerance)
                                    {
                                        bInterior = false;
                                        break;
                                    }
                                }
                                if (bInterior)
                                {
                                    CustomContour ctCC = new CustomContour(cc, ContourType.MarkingExterior);
                                    ctCC.Translate(-1 * planarObj.DepthDirection);
                                    planarObj.IntContour.Add(ctCC);
                                    lSkipEntities.Add(i);
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Stamped elements detection
        /// <summary>
        /// Replaces countersunk round holes in the interior contours of every surface object whose
        /// _lliObjSurfaces entry is non-empty. Nothing is done when no entity is visible.
        /// _lliObjSurfaces must hold an entry for each ProcSurfObj index.
        /// </summary>
        public void DetectStampedElements()
        {
            double dTolerance = UserMode._dTolerance;
            bool bAssembly = false;
            // The loop does not stop early, so bAssembly just records whether any entity is
            // visible.
            foreach (CustomEntity cEnt in _entities)
            {
                if (cEnt.IsVisible)
                {
                    bAssembly = true;
                }
            }
            if (bAssembly)
            {
                List<CustomEntity> lProcessedEntities = new List<CustomEntity>();
                for (int j = 0; j < ProcSurfaceObjectList.ProcSurfObj.Count(); j++)
                {
                    if (_lliObjSurfaces[j].Count > 0)
                    {
                        DetectStampedElementsSubV1(j, dTolerance, ref lProcessedEntities);
                    }
                }
            }
        }

        /// <summary>
        /// Gathers stamped edges from groups of connected visible entities for one surface object,
        /// groups them into contours, and adds new ones to that object's interior contours.
        /// Entities are added to lProcessedEntities only after the whole scan. Always returns 0.
        /// </summary>
        private int DetectStampedElementsSub1(int iCurrentProcSurfaceObject, double dTolerance, ref List<CustomEntity> lProcessedEntities)
        {
            List<Entity> l2DEntities = new List<Entity>();
            List<ICurve> lStampedEntities = new List<ICurve>();
            List<ICurve> lStampedDrawingEntities = new List<ICurve>();


            List<ICurve> lTempStampedEntities, lTempStampedDrawingEntities;
            List<CustomEntity> lTempProcessedEntities = new List<CustomEntity>();
            foreach (CustomEntity ent in _entities)
            {
                // A group is expanded only from an entity not already covered by an earlier group,
                // so each connected group is visited once.
                if (ent.IsVisible
                    && !lTempProcessedEntities.Contains(ent)
                    && DetectStampedElementsSub2(iCurrentProcSurfaceObject, ent, dTolerance, out lTempStampedEntities, out lTempStampedDrawingEntities) > 0)
                {
                    List<CustomEntity> lTempConnectedEnts = new List<CustomEntity>();
                    lTempConnectedEnts.Add(ent);
                    GetConnectedEntities(ref lTempConnectedEnts, dTolerance);
                    foreach (CustomEntity ent2 in lTempConnectedEnts)
                    {
                        if (DetectStampedElementsSub2(iCurrentProcSurfaceObject, ent2, dTolerance, out lTempStampedEntities, out lTempStampedDrawingEntities) > 0)
                        {
                            if (lTempStampedEntities.Count > 0)
                            {
                                lStampedEntities.AddRange(lTempStampedEntities);
                            }
                            if (lTempStampedDrawingEntities.Count > 0)
                            {
                                lStampedDrawingEntities.AddRange(lTempStampedDrawingEntities);
                            }
                        }
                    }
                    lTempProcessedEntities.AddRange(lTempConnectedEnts);
                }
            }

            if (lStampedEntities.Count > 0)
            {
                // CheckNewHoles groups the stamped curves with a tolerance of 0.1, and duplicate
                // curves are removed from each group before it becomes a contour.
                List<List<ICurve>> lStampedList = MathUtils.CheckNewHoles(lStampedEntities, 0.1, false);
                foreach (List<ICurve> iL in lStampedList)
                {
                    List<ICurve> iLcrop;
                    MathUtils.DeleteDuplicates(iL, out iLcrop, false);
                    CustomContour ccTest = new CustomContour(iLcrop, ContourType.Stamped);

                    // Open contours are kept only when they intersect the object's adapted
                    // exterior contour.
                    if (ccTest.IsClosed() || ProcSurfaceObjectList.ProcSurfObj[iCurrentProcSurfaceObject].ExtContourAdapt.IntersectWithOpenContour(ccTest, dTolerance))
                    {
                        List<CustomContour> lclsCCompIntHoles = new List<CustomContour>();
                        List<CustomContour> lclsCCompExtHolesSimilar = new List<CustomContour>();
                        List<CustomContour> lclsCCompExtHolesNonSimilar = new List<CustomContour>();
                        // Existing interior contours are sorted against the candidate into
                        // interior matches, similar exterior matches and non-similar exterior
                        // matches, using five times the display tolerance.
                        ccTest.GetSimilarHole(ProcSurfaceObjectList.ProcSurfObj[iCurrentProcSurfaceObject].IntContour,
                                              out lclsCCompIntHoles, out lclsCCompExtHolesSimilar, out lclsCCompExtHolesNonSimilar, 5 * _dDisplayTolerance);
                        // A similar exterior match means the hole is already known, and nothing is
                        // added.
                        if (lclsCCompExtHolesSimilar.Count == 0)
                        {
                            // The candidate matches an existing interior hole and no non-similar
                            // exterior hole: that hole is retyped as Stamped. Non-folding objects
                            // also get a StampedDrawing copy of the candidate.
                            if (lclsCCompIntHoles.Count > 0 && lclsCCompExtHolesNonSimilar.Count == 0)
                            {
                                lclsCCompIntHoles[0].ContourType = ContourType.Stamped;
                                if (!ProcSurfaceObjectList.ProcSurfObj[iCurrentProcSurfaceObject].FoldingObject)
                                {
                                    CustomContour ccDraw = new CustomContour(ccTest);
                                    ccDraw.ContourType = ContourType.StampedDrawing;
                                    ProcSurfaceObjectList.ProcSurfObj[iCurrentProcSurfaceObject].IntContour.Add(ccDraw);
                                }
                            }
                            // With no match at all, the candidate itself is added. Non-folding
                            // objects again also get a drawing copy.
                            if (lclsCCompIntHoles.Count == 0 && lclsCCompExtHolesNonSimilar.Count == 0)
                            {
                                ProcSurfaceObjectList.ProcSurfObj[iCurrentProcSurfaceObject].IntContour.Add(ccTest);
                                if (!ProcSurfaceObjectList.ProcSurfObj[iCurrentProcSurfaceObject].FoldingObject)
                                {                                    
                                    CustomContour ccDraw = new CustomContour(ccTest);
                                    ccDraw.ContourType = ContourType.StampedDrawing;
                                    ProcSurfaceObjectList.ProcSurfObj[iCurrentProcSurfaceObject].IntContour.Add(ccDraw);
                                }
                            }
                        }
                    }
                }
            }

            // Drawing edges become StampedDrawing contours only on folding objects, with no
            // similarity check.
            if (lStampedDrawingEntities.Count > 0 && ProcSurfaceObjectList.ProcSurfObj[iCurrentProcSurfaceObject].FoldingObject)
            {
                List<List<ICurve>> lStampedList = MathUtils.CheckNewHoles(lStampedDrawingEntities, 0.1, false);
                foreach (List<ICurve> iL in lStampedList)
                {
                    List<ICurve> iLcrop;
                    MathUtils.DeleteDuplicates(iL, out iLcrop, false);
                    CustomContour ccTest = new CustomContour(iLcrop, ContourType.StampedDrawing);
                    ProcSurfaceObjectList.ProcSurfObj[iCurrentProcSurfaceObject].IntContour.Add(ccTest);
                }
            }

            lProcessedEntities.AddRange(lTempProcessedEntities);
            return 0;
        }
        /// <summary>
        /// Returns -1 when the surface object has no surfaces or the entity has no exterior edges.
        /// Otherwise it returns the combined count of the two out lists, which are created empty at
        /// the start.
        /// </summary>
        private int DetectStampedElementsSub2(int iProcSurfaceObject, CustomEntity ent, double dTolerance,
                                              out List<ICurve> lStampedEdges, out List<ICurve> lStampedDrawingEdges)
        {
            lStampedEdges = new List<ICurve>();
            lStampedDrawingEdges = new List<ICurve>();
            if (_lliObjSurfaces[iProcSurfaceObject].Count == 0
                || ReferenceEquals(ent.ExtEdges, null))
            {
                return -1;
            }
            else
            {
                ProcSurfaceObject psO = ProcSurfaceObjectList.ProcSurfObj[iProcSurfaceObject];

                int iFirst = _lliObjSurfaces[iProcSurfaceObject].First();
                int iLast = _lliObjSurfaces[iProcSurfaceObject].Last();

                var pFirstCut = _entities[iFirst];
                var pLastCut = _entities[iLast];

                var cOriEdge = ent.ExtEdges;
                foreach (CompositeCurve cc in pFirstCut.IntLCCEdges)
                {
                    if (cc.CurveList.Count() == 1 && ((ICurve)cc.CurveList[0]).GetType().Name == "Circle")
                    {
                        var c = cc.CurveList[0] as Circle;
                    }
                }
            }
            return (lStampedEdges.Count + lStampedDrawingEdges.Count);
        }

        /// <summary>
        /// Rewrites the interior contours of one surface object. Each Default contour made of a
        /// single circle is checked against visible conical entities that share its axis. A
        /// matching countersink replaces the circle with a Default circle of the cone's smallest
        /// arc radius plus the original circle typed as countersinking. Always returns 0.
        /// </summary>
        private int DetectStampedElementsSubV1(int iCurrentProcSurfaceObject, double dTolerance, ref List<CustomEntity> lProcessedEntities)
        {
            List<Entity> l2DEntities = new List<Entity>();
            List<ICurve> lStampedEntities = new List<ICurve>();
            List<ICurve> lStampedDrawingEntities = new List<ICurve>();
            List<CustomEntity> lTempProcessedEntities = new List<CustomEntity>();


            ProcSurfaceObject psO = ProcSurfaceObjectList.ProcSurfObj[iCurrentProcSurfaceObject];
            // First and Last need a non-empty surface list, which the caller makes sure of by
            // checking Count before calling.
            int iFirst = _lliObjSurfaces[iCurrentProcSurfaceObject].First();
            int iLast = _lliObjSurfaces[iCurrentProcSurfaceObject].Last();

            var pFirstCut = _entities[iFirst];
            var pLastCut = _entities[iLast];

            double dClosingTolerance = UserMode._dDisplayTolerance;
            List<CustomContour> lewNewCCont = new List<CustomContour>();
            foreach (CustomContour cont in psO.IntContour)
            {
                List<CustomContour> lTempCont = new List<CustomContour>();
                if (cont.ContourType == ContourType.Default)
                {
                    CompositeCurve cc = cont.CompositeCurve;
                    if (cc.CurveList.Count() == 1 && ((ICurve)cc.CurveList[0]).GetType().Name == "Circle")
                    {
                        Circle c = (cc.CurveList[0] as Circle);
                        // The axis segment runs from the hole centre across the full sheet depth,
                        // so P0 lies on the front face and P1 on the back face.
                        Segment3D sAxis = new Segment3D(c.Center, c.Center + psO.DepthDirection);
                        Vector3D vNorm = psO.DepthDirection.Clone() as Vector3D; vNorm.Normalize();
                        foreach (CustomEntity prscylEnt in _entities)
                        {
                            // A cone qualifies when its axis is parallel or opposite to the depth
                            // direction and its centre projects onto the hole axis within 10
                            // tolerances.
                            if (prscylEnt.IsVisible 
                                && !lTempProcessedEntities.Contains(prscylEnt)
                                && prscylEnt.IsConical 
                                && CustomLib3D.AreSimilarOrOp(vNorm, prscylEnt.Axis)
                                && prscylEnt.Center.ProjectTo(sAxis).DistanceTo(prscylEnt.Center) < 10 * dTolerance)
                            {
                                // The search starts at 10000. A cone whose exterior edges hold no
                                // arcs keeps that value and passes the radius test only if the
                                // hole radius is larger than it.
                                double dMinRadius = 10000d;
                                foreach (var e in prscylEnt.ExtEdges.CurveList)
                                {
                                    if (e.GetType().Name == "Arc")
                                    {
                                        double dMin = ((Arc)e).Radius;
                                        if (dMin < dMinRadius)
                                        {
                                            dMinRadius = dMin;
                                        }
                                    }
                                }
                                // The cone must narrow noticeably below the hole radius. Example:
                                // hole radius 6, arcs of radius 3 and 6, tolerance 0.01: 3 < 5.9,
                                // so it qualifies.
                                if (dMinRadius < c.Radius - 10 * _dTolerance)
                                {
                                    ContourType ct = ContourType.Default;
                                    Point3D ps1 = prscylEnt.Generatrix.StartPoint.ProjectTo(sAxis);
                                    Point3D ps2 = prscylEnt.Generatrix.EndPoint.ProjectTo(sAxis);
                                    // The end of the axis that the cone's generatrix touches
                                    // decides the type: touching P0 gives an interior countersink,
                                    // touching P1 gives an exterior one, and touching neither
                                    // leaves the contour unchanged.
                                    if (ps1.DistanceTo(sAxis.P0) < dClosingTolerance || ps2.DistanceTo(sAxis.P0) < dClosingTolerance)
                                    {
                                        ct = ContourType.CounterSinkingInterior;
                                    }
                                    else if (ps1.DistanceTo(sAxis.P1) < dClosingTolerance || ps2.DistanceTo(sAxis.P1) < dClosingTolerance)
                                    {
                                        ct = ContourType.CounterSinkingExterior;
                                    }
                                    if (ct != ContourType.Default)
                                    {
                                        // The smaller circle keeps the hole's plane and centre and
                                        // stands for the through hole. The original circle is kept
                                        // as the countersink's outer edge.
                                        CustomContour csNew = new CustomContour(new List<ICurve>() { new Circle(c.Plane, c.Center, dMinRadius) }, ContourType.Default);
                                        AddToListIfNonSimilar(ref lTempCont, csNew);
                                        csNew = new CustomContour(cc, ct);
                                        AddToListIfNonSimilar(ref lTempCont, csNew);
                                        // Hiding the cone keeps it out of the visibility checks
                                        // for the following contours.
                                        prscylEnt.IsVisible = false;
                                    }
                                }
                            }
                        }
                    }
                }
                // Contours without a replacement keep their place, so the order of the interior
                // contours is kept.
                if (lTempCont.Count == 0)
                {
                    lewNewCCont.Add(cont);
                }
                else
                {
                    lewNewCCont.AddRange(lTempCont);
                }
            }
            // Assigning only a non-empty list leaves an object with no interior contours
            // untouched.
            if (lewNewCCont.Count > 0)
            {
                psO.IntContour = lewNewCCont;
            }
            return 0;
        }
        /// <summary>
        /// Appends newContour unless an existing contour is reported as a similar hole by
        /// AreSimilarHoles. A null list is ignored.
        /// </summary>
        private void AddToListIfNonSimilar(ref List<CustomContour> lContours, CustomContour newContour)
        {
            if (lContours != null)
            {
                bool bAdd = true;
                foreach (CustomContour ccC in lContours)
                {
                    if (ccC.AreSimilarHoles(newContour))
                    {
                        bAdd = false;
                        break;
                    }
                }
                if (bAdd)
                {
                    lContours.Add(newContour);
                }
            }
        }
        #endregion
    }
}
