/*
 * Finds which surface object a face of the model attaches to by looking for collinear overlaps
 * between the face's straight edges and the object's contour edges, and builds extruded-part
 * objects from the detected faces. GetNextFoldingObjectSub1 tries a candidate object's contour on
 * both faces of the sheet and, when asked, its holes, handing each try to
 * GetNextFoldingObjectSub2, which keeps the best overlap so far in ref parameters shared across
 * calls. DetectObject chooses a detection route from the parent object and the face shape, then
 * passes the chosen faces to CreatePlanarParts. CreatePlanarParts creates the objects and records
 * each object's faces in _lliObjSurfaces, which Sub1 later reads for folding candidates.
 * IsFoldWithExtrudedParts uses GetEndFolding to find where a fold meets an extruded face, and
 * IsFoldWithFoldedParts tests a parent's grandchild objects against the fold.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using UnfoldFileFormat;

namespace UnfoldFileFormat
{
    public partial class GeometryUtils
    {
        /// <summary>
        /// Tests whether the current entity touches the candidate proc surface object, updating the
        /// best candidate, its parent object and the best segments through
        /// GetNextFoldingObjectSub2. Returns -1 only when the entity's straight generatrix runs
        /// along the candidate's depth direction, and 0 otherwise, whether or not a match was
        /// found. bInteriorParent becomes true for a hit on the candidate's own contour and false
        /// for a hit on the contour shifted by the depth direction.
        /// </summary>
        public int GetNextFoldingObjectSub1(int iCurrentEntity, int iProcCandidate, ref bool bInteriorParent, ref int iBestCandidate, ref int iCandidateParent, ref List<Segment3D> lSegParentIntersection, bool bSearchCylindricalObject, bool bSearchInProcSurfaceObjectsHoles, ref bool bHoleIntersection)
        {


            CustomEntity currentEntity = _entities[iCurrentEntity];
            ProcSurfaceObject candidateESO = ProcSurfaceObjectList.ProcSurfObj[iProcCandidate];

            List<ICurve> currentEdges = currentEntity.ExtEdges.CurveList;
            bool bIsHoleIntersection = false;

            //skip if generatrix is parallel to direction
            Vector3D generatrixVector = null;
            // Only cylindrical entities whose generatrix has the runtime type name Line get a
            // direction; for any other entity generatrixVector stays null and the parallel test is
            // skipped.
            if (currentEntity.IsCylindrical)
            {
                if (currentEntity.Generatrix.GetType().Name == "Line")
                {
                    generatrixVector = new Vector3D(currentEntity.Generatrix.StartPoint, currentEntity.Generatrix.EndPoint);
                    generatrixVector.Normalize();
                }
            }

            if (generatrixVector != null)
            {
                Vector3D dir = candidateESO.DepthDirection.Clone() as Vector3D;
                dir.Normalize();

                // Both signs are tested because a generatrix running opposite to the depth
                // direction is parallel too. Example: generatrix (0,0,1) and depth direction
                // (0,0,-2) normalise to (0,0,1) and (0,0,-1); the second test gives distance 0,
                // below tolerance, so the candidate is rejected.
                if (CustomLib3D.DistanceTo(generatrixVector, dir) < _dTolerance || CustomLib3D.DistanceTo(generatrixVector, -1 * dir) < _dTolerance)
                {
                    return -1;
                }
            }

            int iIntersect = 0;
            int iCurrentTopSurface;
            List<ICurve> candidateEdges = new List<ICurve>();
            // For a folding candidate the edges come from the first face that CreatePlanarParts
            // recorded for it in _lliObjSurfaces; if there is no entry at that index, no test runs
            // and iIntersect stays 0.
            if (candidateESO.FoldingObject)
            {
                if (iProcCandidate  < _lliObjSurfaces.Count && _lliObjSurfaces[iProcCandidate].Count > 0)
                {
                    iIntersect = GetNextFoldingObjectSub2(_entities[_lliObjSurfaces[iProcCandidate][0]].ExtEdges.CurveList, currentEdges, iCurrentEntity, iProcCandidate, ref iBestCandidate, ref iCandidateParent, ref lSegParentIntersection, bSearchCylindricalObject, out iCurrentTopSurface);
                }                
            }
            else
            {
                iIntersect = GetNextFoldingObjectSub2(candidateESO.ExtContourAdapt.CompositeCurve.CurveList, currentEdges, iCurrentEntity, iProcCandidate, ref iBestCandidate, ref iCandidateParent, ref lSegParentIntersection, bSearchCylindricalObject, out iCurrentTopSurface);
                //Searches into internal contours.
                if (bSearchInProcSurfaceObjectsHoles && iIntersect == 0)
                {

                    // Only Default-type inner contours are gathered, and they are all tested
                    // together in one call, so a hit counts as a hole hit without telling which
                    // hole.
                    foreach (CustomContour contour in candidateESO.IntContour)
                    {
                        if (contour.ContourType == ContourType.Default)
                            candidateEdges.AddRange(contour.CompositeCurve.CurveList);

                    }
                    iIntersect = GetNextFoldingObjectSub2(candidateEdges,currentEdges, iCurrentEntity, iProcCandidate, ref iBestCandidate, ref iCandidateParent, ref lSegParentIntersection,bSearchCylindricalObject, out iCurrentTopSurface);
                    bIsHoleIntersection = (iIntersect == 1);
                }


            }

            if (iIntersect == 1)
            {
                bInteriorParent = true;
            }
            else
            {
                // A folding candidate gets no second try. An outline candidate is tried again with
                // every contour curve cloned and moved by the full DepthDirection vector, that is,
                // on the opposite face of the sheet, leaving the stored contour as it is.
                if(!candidateESO.FoldingObject) //Only for Combined Outline
                {
                    Vector3D vDepthDirection = candidateESO.DepthDirection.Clone() as Vector3D;
                    candidateEdges.Clear();
                    foreach (ICurve curveSub in candidateESO.ExtContourAdapt.CompositeCurve.CurveList)
                    {
                        Entity aEntity = curveSub as Entity;
                        aEntity = aEntity.Clone() as Entity;
                        aEntity.Translate(vDepthDirection);
                        candidateEdges.Add(aEntity as ICurve);
                    }

                    iIntersect = GetNextFoldingObjectSub2(candidateEdges, currentEdges, iCurrentEntity, iProcCandidate, ref iBestCandidate, ref iCandidateParent, ref lSegParentIntersection,bSearchCylindricalObject, out iCurrentTopSurface);
                    //Searches into internal contours.
                    if (bSearchInProcSurfaceObjectsHoles && iIntersect == 0)
                    {
                        // Cleared again because candidateEdges still holds the shifted outer
                        // contour from the attempt just before.
                        candidateEdges.Clear();
                        foreach (CustomContour contour in candidateESO.IntContour)
                        {
                            if (contour.ContourType == ContourType.Default)
                            {
                                foreach (ICurve icurveSub in contour.CompositeCurve.CurveList)
                                {
                                    Entity aEntity = icurveSub as Entity;
                                    aEntity = aEntity.Clone() as Entity;
                                    aEntity.Translate(vDepthDirection);
                                    candidateEdges.Add(aEntity as ICurve);
                                }
                            }
                        }
                        iIntersect = GetNextFoldingObjectSub2(candidateEdges, currentEdges, iCurrentEntity, iProcCandidate, ref iBestCandidate, ref iCandidateParent, ref lSegParentIntersection,bSearchCylindricalObject, out iCurrentTopSurface);

                        bIsHoleIntersection = (iIntersect == 1);
                     
                    }
                    // A hit on the shifted face marks the parent as not interior; when nothing
                    // matched, bInteriorParent keeps the value the caller passed in.
                    if (iIntersect == 1)
                    {
                        bInteriorParent = false;
                    }

                }             
                
            }
            // The flag is only ever raised here, never reset, so across successive candidate calls
            // it stays true once any hole hit occurs.
            if (bIsHoleIntersection)
            {
                bHoleIntersection = true;
            }

            // Here 0 means the parallel check passed, not that a match was found; callers read the
            // ref parameters for the outcome.
            return 0;
        }

        // returns the next folding object number
        private int GetNextFoldingObjectSub2(List<ICurve> candidateEdges, List<ICurve> currentEdges, int iCurrentEntity, int iCandidateProcObj, ref int iBestCandidate, ref int iCandidateParent, ref List<Segment3D> lBestSeg, bool bSearchCylindricalObject, out int iCurrentTopSurface)
        {
            // Returns 1 when the current entity replaced the best candidate, otherwise 0. No
            // entity can win while lBestSeg is empty, because every comparison loops over its
            // entries, so the caller must seed it with at least one segment.
            int result = 0;
            double dPointsTolerance = UnfoldSettings.UserMode._dTolerance3DModeling;
            iCurrentTopSurface = -1;
            // Sheet thickness is read from the first proc surface object, or 0 when there is none,
            // and drives both the sheet-thickness-surface filter and the opposite-surface searches
            // below.
            double dSheetThickness = (ProcSurfaceObjectList.ProcSurfObj.Count() > 0) ? ProcSurfaceObjectList.ProcSurfObj[0].SheetThickness : 0.00;

            List<Segment3D> lSegIntersectionList = new List<Segment3D>();
            // Despite its name, currentSegment3D walks the candidate's edges and
            // candidateSegment3D the current entity's edges. Curves rejected by
            // CustomLib2D.ConvertToLine are skipped, and each pair is compared as straight chords
            // from start point to end point.
            foreach (ICurve currentSegment3D in candidateEdges)
            {
                //Classical entities only are useful.
                if (CustomLib2D.ConvertToLine(currentSegment3D, dPointsTolerance) == null)
                    continue;

                foreach (ICurve candidateSegment3D in currentEdges)
                {
                    //Classical entities only are useful.
                    if (CustomLib2D.ConvertToLine(candidateSegment3D, dPointsTolerance) == null)
                        continue;


                    Segment3D csg = new Segment3D(currentSegment3D.StartPoint, currentSegment3D.EndPoint);
                    Segment3D cg = new Segment3D(candidateSegment3D.StartPoint, candidateSegment3D.EndPoint);

                    Segment3D Inter;
                    List<Segment3D> ncut;
                    // The stored segment is the current entity's whole edge, not the overlap
                    // Inter, which only has to be longer than the tolerance. An edge touching
                    // several candidate edges is added once per touch, so the list can hold
                    // duplicates.
                    if (CustomLib2D.AreColinearAndIntersected(cg, csg, out Inter, out ncut, dPointsTolerance) && Inter.Length > dPointsTolerance)
                        lSegIntersectionList.Add(cg);
                }
            }

            // A current entity that is a sheet-thickness surface, tested with the first object's
            // thickness, is never chosen, even when its edges overlap.
            if (lSegIntersectionList.Count() > 0 && !CustomLib3D.IsSheetThicknessSurface(_entities[iCurrentEntity],dSheetThickness,null))
            {

                if (bSearchCylindricalObject)
                {
                    // In cylindrical mode all overlapping edges are merged into one segment by
                    // MathUtils.CreateMaximizedSegment, and that single segment competes with each
                    // stored best segment.
                    Segment3D sNewBestSeg = MathUtils.CreateMaximizedSegment(lSegIntersectionList);
                    foreach (Segment3D sCurrentBestSeg in lBestSeg)
                    {
                        // A longer segment wins. On an exact length tie a candidate that is not a
                        // folding object wins, so a combined outline is preferred over a folding
                        // object with the same overlap.
                        if (sNewBestSeg.Length > sCurrentBestSeg.Length || (sNewBestSeg.Length == sCurrentBestSeg.Length && !ProcSurfaceObjectList.ProcSurfObj[iCandidateProcObj].FoldingObject))
                        {
                                bool bLine = true;
                                List<int> lOppositeChamferSurface = new List<int>();
                                // This index goes out through iCurrentTopSurface as soon as a
                                // comparison succeeds, even when bLine later rejects the entity.
                                iCurrentTopSurface = CustomLib3D.GetOppositeCylSurface(iCurrentEntity, dSheetThickness,_entities, lOppositeChamferSurface, dPointsTolerance, ref _lsWarnings, ref _iInteriorSurfaceChamfered, ref _iExteriorSurfaceChamfered);
                            
                            if (_entities[iCurrentEntity].IsCylindrical)
                            {                            
                                if (ProcSurfaceObjectList.ProcSurfObj[iCandidateProcObj].FoldingObject)
                                {
                                    // For a folding candidate the overlap must run along the
                                    // object's fold edge, OrigEdgeP1 to OrigEdgeP2, in either
                                    // sense, as checked by CustomLib3D.AreSimilarOrOp.
                                    Vector3D objectFoldDirection = new Vector3D(ProcSurfaceObjectList.ProcSurfObj[iCandidateProcObj].OrigEdgeP1, ProcSurfaceObjectList.ProcSurfObj[iCandidateProcObj].OrigEdgeP2);
                                    objectFoldDirection.Normalize();
                                    Vector3D intersectionDirection = new Vector3D(sNewBestSeg.P0, sNewBestSeg.P1);
                                    intersectionDirection.Normalize();

                                    bLine = CustomLib3D.AreSimilarOrOp(objectFoldDirection,intersectionDirection);
                                }
                                //Detects if there is a better surface in the following loop both surface are on plane y=0;
                                if (bLine && iBestCandidate > -1)
                                { 
                                    // When a best candidate already exists and has an opposite
                                    // surface, the current entity wins only if it also has one and
                                    // its segment is at least as long. Example with an outline
                                    // candidate: stored length 40 and new length 40 pass the tie
                                    // rule; if a top surface is found, bLine stays true, and if it
                                    // is -1 the entity is rejected.
                                    int iBestCandidateTopSurface = CustomLib3D.GetOppositeCylSurface(iBestCandidate, dSheetThickness,_entities, lOppositeChamferSurface, dPointsTolerance, ref _lsWarnings, ref _iInteriorSurfaceChamfered, ref _iExteriorSurfaceChamfered);
                                    if (iBestCandidateTopSurface > -1)
                                    {
                                        //There are two surfaces one is covered by the other.
                                        bLine = (iCurrentTopSurface > -1) && (sNewBestSeg.Length >= sCurrentBestSeg.Length);
                                    }
                                }
                            }
                            if (bLine)
                            {
                                // Winning replaces lBestSeg with a new list that holds only the
                                // merged segment; the running foreach still walks the list it
                                // started with.
                                iBestCandidate = iCurrentEntity;
                                iCandidateParent = iCandidateProcObj;
                                lBestSeg = new List<Segment3D>() { sNewBestSeg };
                                result = 1; //Standard folded.
                            }
                        }
                    }
                }
                else
                {
                    // Without cylindrical mode the first single overlapping edge that beats any
                    // stored segment makes the entity the best. The whole overlap list becomes
                    // lBestSeg, shared by reference, and the method returns at once, so the
                    // remaining edges are not compared.
                    foreach (Segment3D currentIntersection in lSegIntersectionList)
                    {
                        foreach (Segment3D candidateIntersection in lBestSeg)
                        {
                            if (currentIntersection.Length > candidateIntersection.Length || (currentIntersection.Length == candidateIntersection.Length && !ProcSurfaceObjectList.ProcSurfObj[iCandidateProcObj].FoldingObject))
                            {
                                iBestCandidate = iCurrentEntity;
                                iCandidateParent = iCandidateProcObj;
                                lBestSeg = lSegIntersectionList;
                                result = 1; //Standard folded.
                                return result;
                            }
                        }
                    }
                }
            }
            return result;

        }


        /// <summary>
        /// Determinate of the folded parts are fold on already folded parts. ex for pockets holes bends. 
        /// </summary>
        /// <param name="iParentProcSurfObj"></param>
        /// <param name="objectIndexFoldingPartList"></param>
        /// <param name="iProcSurfObjFoldingRef"> the folded part procsursurf part index.</param>
        /// <returns></returns>
        public bool IsFoldWithFoldedParts(int iParentProcSurfObj, List<int> objectIndexFoldingPartList, out int iProcSurfObjFoldingRef)
        {
            iProcSurfObjFoldingRef = -1;
            // Walks two levels down the parent relation by name: i is a direct child of the parent
            // object because its ParentBlockName equals the parent's ObjectName, and j is a child
            // of i. Only non-folding grandchildren are tested, and the fold is represented by the
            // first and last entries of objectIndexFoldingPartList, which must hold at least one
            // index whenever a test runs.
            if (iParentProcSurfObj > -1)
            {
                string sParentObjectName = ProcSurfaceObjectList.ProcSurfObj[iParentProcSurfObj].ObjectName;
                for (int i = 0; i < ProcSurfaceObjectList.ProcSurfObj.Count; i++)
                {
                    if (ProcSurfaceObjectList.ProcSurfObj[i].ParentBlockName == sParentObjectName)
                    {
                        for (int j = 0; j < ProcSurfaceObjectList.ProcSurfObj.Count; j++)
                        {
                            if (ProcSurfaceObjectList.ProcSurfObj[j].ParentBlockName == ProcSurfaceObjectList.ProcSurfObj[i].ObjectName)
                            {
                                if (!ProcSurfaceObjectList.ProcSurfObj[j].FoldingObject)
                                {
                                    bool bDirectionSame, bPerpendicular;
                                    Segment3D Inter = Intersection2(_entities[objectIndexFoldingPartList[0]], _entities[objectIndexFoldingPartList.Last()], ProcSurfaceObjectList.ProcSurfObj[j], out bDirectionSame, out bPerpendicular);

                                    if (Inter != null)
                                    {
                                        // Reports the child i, not the grandchild j that
                                        // intersected, and stops at the first hit; with no hit, -1
                                        // stays and false is returned.
                                        iProcSurfObjFoldingRef = i;
                                        return true;
                                    }
                                }

                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Detects extruded part on folded part, in this case, the folding object is divided in two parts.
        /// </summary>
        /// <returns></returns>
        public bool IsFoldWithExtrudedParts(CustomIntersection ci, List<int> objectIndexFoldingPartList, List<int> objectIndexExtrudedPartList, out List<int> lExtrudedPartDivided)
        {
            int iIntersectionProcObj = ci.ProcSurfaceObjectIndex; //this index will be used for sheet thickness.
            lExtrudedPartDivided = new List<int>();
            List<int> extrudedPartOnly = new List<int>();

            List<int> lExtrudedPartDividedSub = new List<int>();

            if (objectIndexExtrudedPartList == null || objectIndexExtrudedPartList.Count() == 0)
            {
                return false;
            }

            double dTolerance = UnfoldSettings.UserMode._dTolerance;
            List<Point3D> resultSegmentInter = new List<Point3D>();//segment extruded part on p1,p2,p3 or p4 of fold object.
            CustomEntity epE1 = _entities[objectIndexExtrudedPartList.First()];
            CustomEntity epE2 = _entities[objectIndexExtrudedPartList.Last()];

            // Each end of the fold is paired with one end of the extruded part: the first folding
            // face with the first extruded face and the last with the last. Either result may be
            // null, and the search goes on as long as one of them exists.
            Segment3D segmentInterF1 = GetEndFolding(_entities[objectIndexFoldingPartList.First()], epE1, dTolerance);
            Segment3D segmentInterF2 = GetEndFolding(_entities[objectIndexFoldingPartList.Last()], epE2, dTolerance);

            //no intersection.
            if (segmentInterF1 == null && segmentInterF2 == null)
            {
                return false;
            }
            double sheetThickness = 0;
            List<int> lVerifiedSurface = new List<int>();
            if (iIntersectionProcObj > -1)
            {

                // With no proc surface object on the intersection the thickness stays 0, and the
                // second end of the fold is never searched below.
                sheetThickness = ProcSurfaceObjectList.ProcSurfObj[iIntersectionProcObj].SheetThickness;
            }
            for (int i = 0; i < _entities.Count(); i++)
            {
                // Hidden faces, faces with an area of 1 or less, and faces already in the fold or
                // the extruded part are ignored.
                if (_entities[i].IsVisible && (_entities[i].Area > 1))
                {

                    if (!objectIndexFoldingPartList.Contains(i) && !objectIndexExtrudedPartList.Contains(i))
                    {
                        CustomEntity edC = _entities[i];
                        // A face qualifies when its normal at parameter (0,0) matches the normal
                        // of either extruded end within tolerance; only the same orientation
                        // counts, not the opposite one.
                        if ((CustomLib3D.DistanceTo(edC.Normal(0, 0), epE1.Normal(0, 0)) < dTolerance) ||
                            (CustomLib3D.DistanceTo(edC.Normal(0, 0), epE2.Normal(0, 0)) < dTolerance))

                        {
                            resultSegmentInter = new List<Point3D>();
                            if (segmentInterF1 != null)
                            {
                                // Collects at most two vertices lying on the first fold end within
                                // 0.001, ignoring a second vertex within distance 1 of the first,
                                // so near-coincident points do not count as a span. Example: on a
                                // segment from (0,0,0) to (100,0,0), vertices (10,0,0), (10.5,0,0)
                                // and (60,0,0) keep (10,0,0) and (60,0,0), and the face is
                                // collected.
                                foreach (Point3D pCurrent in _entities[i].Vertices)
                                {
                                    if (CustomLib2D.IsInsideSeg(pCurrent, segmentInterF1, 0.001))
                                    {
                                        if (resultSegmentInter.Count == 1)
                                        {
                                            if (resultSegmentInter.First().DistanceTo(pCurrent) <= 1)
                                                continue;
                                            else
                                            {
                                                resultSegmentInter.Add(pCurrent);
                                                break;
                                            }
                                        }
                                        else
                                            resultSegmentInter.Add(pCurrent);
                                    }
                                }
                            }

                            int iResult = -1;
                            if (resultSegmentInter.Count() > 1)
                            {
                                extrudedPartOnly.Add(i);
                            }
                            else
                            {
                                if (sheetThickness > 0)
                                {
                                    resultSegmentInter = new List<Point3D>();
                                    if (segmentInterF2 != null)
                                    {
                                        foreach (Point3D pCurrent in _entities[i].Vertices)
                                        {
                                            if (CustomLib2D.IsInsideSeg(pCurrent, segmentInterF2, 0.001))
                                            {
                                                if (resultSegmentInter.Count == 1)
                                                {
                                                    if (resultSegmentInter.First().DistanceTo(pCurrent) <= 1)
                                                        continue;
                                                    else
                                                    {
                                                        resultSegmentInter.Add(pCurrent);
                                                        break;
                                                    }
                                                }
                                                else
                                                    resultSegmentInter.Add(pCurrent);
                                            }
                                        }
                                    }
                                 
                                    if (resultSegmentInter.Count() > 1)
                                    {
                                        // For a face spanning the second end, only the face across
                                        // the sheet thickness is kept, not the face itself;
                                        // lVerifiedSurface is one list shared by every
                                        // GetOppositeSurface call in this loop.
                                        iResult = CustomLib3D.GetOppositeSurface(i, sheetThickness, _entities, lVerifiedSurface);
                                        if (iResult > -1)
                                        {
                                            lExtrudedPartDividedSub.Add(iResult);
                                        }
                                    }
                                }

                            }

                        }

                    }
                }
            }
            // When both kinds of face were found, ci.InteriorSheetProcSurf picks the set: faces on
            // the first end for an interior sheet, the opposite faces otherwise. If only one kind
            // was found, that kind is returned, and true means at least one face was found.
            if (extrudedPartOnly.Count > 0 && lExtrudedPartDividedSub.Count > 0)
            {
                if (ci.InteriorSheetProcSurf)
                    lExtrudedPartDivided.AddRange(extrudedPartOnly);
                else
                    lExtrudedPartDivided.AddRange(lExtrudedPartDividedSub);
            }
            else if (lExtrudedPartDividedSub.Count > 0 && extrudedPartOnly.Count == 0)
            {
                lExtrudedPartDivided.AddRange(lExtrudedPartDividedSub);

            }
            else
            {
                lExtrudedPartDivided.AddRange(extrudedPartOnly);

            }
            return (lExtrudedPartDivided.Count > 0);

        }

        /// <summary>
        /// Returns the segment where the folded-part face and the extruded-part face share
        /// collinear straight outer edges, extended to any folded-part vertices on that line. It
        /// returns null when fewer than two overlap points are found, which includes either face
        /// having no ExtEdges.
        /// </summary>
        public Segment3D GetEndFolding(CustomEntity foldedPartEntity, CustomEntity extrudedPartEntity, double dTolerance)
        {
            Segment3D result = null;

            List<Point3D> bendEntitiesIntersections = new List<Point3D>();
            if (extrudedPartEntity.ExtEdges != null && foldedPartEntity.ExtEdges != null)
            {
                //Find coline external curves.
                foreach (ICurve EEcurve in extrudedPartEntity.ExtEdges.CurveList)
                {
                    // Only curves whose runtime type name is exactly Line take part; arcs and
                    // other curve types add no overlap points.
                    if (EEcurve.GetType().Name == "Line")
                    {
                        Segment3D segEE = new Segment3D(EEcurve.StartPoint, EEcurve.EndPoint);
                        foreach (ICurve BEcurve in foldedPartEntity.ExtEdges.CurveList)
                        {
                            if (BEcurve.GetType().Name == "Line")
                            {
                                Segment3D segBE = new Segment3D(BEcurve.StartPoint, BEcurve.EndPoint);

                                Segment3D sInter;
                                List<Segment3D> lSegIntersectionList;

                                if (CustomLib2D.AreColinearAndIntersected(segEE, segBE, out sInter, out lSegIntersectionList, dTolerance))
                                {
                                    // Each overlapping pair of edges adds both overlap endpoints,
                                    // so a single overlap is already enough to form a segment.
                                    bendEntitiesIntersections.Add(sInter.P0.Clone() as Point3D);
                                    bendEntitiesIntersections.Add(sInter.P1.Clone() as Point3D);
                                }
                            }
                        }
                    }

                }
            }

            //Find Folded part end.s
            if (bendEntitiesIntersections.Count > 1)
            {
                // The overlap points are merged into one segment, which then serves as the line
                // that the folded part's vertices are projected onto.
                result = MathUtils.CreateMaximizedSegment(bendEntitiesIntersections);
                //Find edges
                if (foldedPartEntity.Vertices != null)
                {
                    foreach (Point3D pFP in foldedPartEntity.Vertices)
                    {
                        // A vertex within dTolerance of its projection onto the merged segment is
                        // added, so the final segment can reach folded-part corners beyond the
                        // shared edges; points already in the list are not added twice.
                        if (!bendEntitiesIntersections.Contains(pFP))
                        {
                            Point3D projPoint = pFP.ProjectTo(result);
                            if (pFP.DistanceTo(projPoint) < dTolerance)
                                bendEntitiesIntersections.Add(pFP.Clone() as Point3D);
                        }

                    }
                    result = MathUtils.CreateMaximizedSegment(bendEntitiesIntersections);
                }
            }
            return result;
        }

        /// <summary>
        /// Detects the object built on iRefMainEntity, creates it through CreatePlanarParts and
        /// returns ProcSurfaceObjectList.CurrentBlock, or returns early with null, an empty name or
        /// the ErrorDetected result. Without a parent object (-1) a planar face becomes a flat
        /// extruded part, a conical face goes to DetectConicalObject and any other face to
        /// DetectFoldingObject; with a parent, curved faces go to DetectFoldingObject and planar
        /// ones to CreateObjectWithoutRadius.
        /// </summary>
        public string DetectObject(int iRefMainEntity, CustomIntersection ciParent, bool bAnalyse = false, PartStatistics stats = null)
        {
            bool bIsSheetThicknessModifiedByUser = false;
            if ( iRefMainEntity < 0)
                return null;

            // Reset here so that a block left over from an earlier call is not returned at the
            // end.
            ProcSurfaceObjectList.CurrentBlock = null;


            bool bEditRadiusActivated;
            double dDisplayTolerance = this._dDisplayTolerance;


            Point3D pOrigEdgeP1;
            Point3D pOrigEdgeP2;
            Vector3D vDepthDirection, vDirection;

            double dPlanarThickness;
            List<int> extLoopList = new List<int>();


            // These lists are new on every call; the helpers below fill them, and
            // CreatePlanarParts reads and extends _objectIndexExtrudedPartList.
            _objectIndexFoldingPartList = new List<int>();
            _objectIndexExtrudedPartList = new List<int>();
            string sParentName = null;

            SamplingDetection typeSampling = SamplingDetection.None;



            List<int> result = null;
            int iZeroRadiusFoldingSurface = 0;
            if (ciParent.ProcSurfaceObjectIndex == -1)
            {
                result = new List<int>();

                //only planar entities are initial entities.
                bEditRadiusActivated = false;

                bool bIsThickSurface = _entities[iRefMainEntity].IsPlanar;
                if (bIsThickSurface)
                {
                    _objectIndexExtrudedPartList = GetObjectEntitiesFromList(ref iRefMainEntity, _dSheetThickness, extLoopList);
                    // Fewer than two faces means no pair of faces was found for the part. The main
                    // bottom and top surfaces from stats are then used instead, mapped to this
                    // instance's entity indices with IndexOf, and the thickness is marked as
                    // changed by the user; without stats an error is reported.
                    if (_objectIndexExtrudedPartList.Count() < 2)
                    {
                        if (stats != null && stats._iMainBottomSurface > -1)
                        {
                            int iSurface = _entities.IndexOf(stats.Entities[stats._iMainBottomSurface]);
                            int iTopSurface = _entities.IndexOf(stats.Entities[stats._iMainTopSurface]);
                            _objectIndexExtrudedPartList = new List<int>() { iSurface, iTopSurface };
                            bIsSheetThicknessModifiedByUser = true;
                            if (UnfoldSettings.UserMode.BatchModeIsRunning)
                            {
                                _lsWarnings.Add(WarningInfo.SHEET_THICKNESS_MODIFIED_BY_USER);
                            }
                        }
                        else
                        {
                            return ErrorDetected(_objectIndexExtrudedPartList, System.Drawing.Color.Red);
                        }

                    }


                    // iRefMainEntity is added after GetObjectEntitiesFromList, which receives it
                    // by reference and may change it.
                    result.Add(iRefMainEntity);
                    // The depth direction runs between the first and last faces of the part; a
                    // null or zero vector ends detection with an error, as does a null or zero
                    // direction from the contour below.
                    vDepthDirection = GetDepthDirection(_entities[_objectIndexExtrudedPartList[0]], _entities[_objectIndexExtrudedPartList.Last()], _dSheetThickness, bIsSheetThicknessModifiedByUser, null);

                    if (vDepthDirection == null || vDepthDirection.IsZero)
                    {
                        return ErrorDetected(_objectIndexExtrudedPartList, System.Drawing.Color.Red);
                    }


                    GetOrigEdgesFromContour(out pOrigEdgeP1, out pOrigEdgeP2, _entities[_objectIndexExtrudedPartList[0]]);

                    vDirection = GetDirectionFromContour(pOrigEdgeP1, pOrigEdgeP2, _entities[_objectIndexExtrudedPartList[0]], vDepthDirection);
                    if (vDirection == null || vDirection.IsZero)
                    {
                        return ErrorDetected(_objectIndexExtrudedPartList, System.Drawing.Color.Red);
                    }

                    
                    sParentName = null;
                    typeSampling = SamplingDetection.None;
                }
                else if (_entities[iRefMainEntity].IsConical)
                {
                    sParentName = DetectConicalObject(ref _objectIndexFoldingPartList, out _objectIndexExtrudedPartList, ref iRefMainEntity, _dSheetThickness, extLoopList, ref ciParent, 
                        out vDirection, out vDepthDirection, out pOrigEdgeP1, out pOrigEdgeP2, 
                        out typeSampling, ref iZeroRadiusFoldingSurface, out result, false);

                    // A null or empty name from the helper is passed straight back, and no parts
                    // are created.
                    if (sParentName == null || sParentName == "")
                        return sParentName;

                }
                else
                {
                    sParentName = DetectFoldingObject(ref _objectIndexFoldingPartList, out _objectIndexExtrudedPartList, ref iRefMainEntity, _dSheetThickness, extLoopList, ref ciParent, 
                        out vDirection, out vDepthDirection, out pOrigEdgeP1, out pOrigEdgeP2,
                        out typeSampling, ref iZeroRadiusFoldingSurface, out result, bAnalyse);


                    if (sParentName == null || sParentName == "")
                        return sParentName;
                }
            }
            //Current entity is not planar.
            else if (!_entities[iRefMainEntity].IsPlanar)
            {
                bEditRadiusActivated = false;


                // With a parent object, every curved face, conical or not, is handed to
                // DetectFoldingObject.
                sParentName = DetectFoldingObject(ref _objectIndexFoldingPartList, out _objectIndexExtrudedPartList, ref iRefMainEntity, _dSheetThickness, extLoopList, ref ciParent, 
                    out vDirection, out vDepthDirection, out pOrigEdgeP1, out pOrigEdgeP2,
                    out typeSampling, ref iZeroRadiusFoldingSurface, out result, bAnalyse);

                if (sParentName == null || sParentName == "")
                    return sParentName;


            }
            else //Current entity is planar.
            {
                bEditRadiusActivated = false;

                // A planar face with a parent becomes an object without a bend radius. result then
                // holds only the first extruded face, or stays null when there is none, and
                // CreatePlanarParts does nothing with a null list.
                sParentName = CreateObjectWithoutRadius(out _objectIndexExtrudedPartList, ref iRefMainEntity, _dSheetThickness, extLoopList, out dPlanarThickness, ref ciParent, out vDirection,
                      out vDepthDirection, out pOrigEdgeP1, out pOrigEdgeP2, out typeSampling);

                if (sParentName == null)
                    return null;



                if (_objectIndexExtrudedPartList != null && _objectIndexExtrudedPartList.Count() > 0)
                {
                    result = new List<int>();
                    result.Add(_objectIndexExtrudedPartList[0]);

                }
            }

            // bEditRadiusActivated is false on every route, so chamfer detection stays enabled in
            // CreatePlanarParts.
            CreatePlanarParts(result, pOrigEdgeP1, pOrigEdgeP2, vDepthDirection, vDirection, ciParent, bEditRadiusActivated, iZeroRadiusFoldingSurface, 
                bIsSheetThicknessModifiedByUser, sParentName, dDisplayTolerance);

            return ProcSurfaceObjectList.CurrentBlock;

        }

        /// <summary>
        /// Creates one extruded-part object per non-negative index in lExtrudedPartDivided and
        /// registers each object in the actions list. The first entry is the main surface and uses
        /// the faces already in _objectIndexExtrudedPartList; later entries get their own faces,
        /// fold edge and contours worked out here. Returns the name from the last iteration that
        /// reached addExtrudedPartObject, or null if none did.
        /// </summary>
        public string CreatePlanarParts(List<int> lExtrudedPartDivided, Point3D pOrigEdgeP1, Point3D pOrigEdgeP2, 
            Vector3D vDepthDirection, Vector3D vDirection, CustomIntersection ciParent,
            bool bDisableChamferDetection, int iZeroRadiusFoldingSurface, bool bSheetThicknessEditedByUser, string sParentName, double dTolerance)
        {
            string sResult = null;
            if (lExtrudedPartDivided != null)
            {
                // An empty list creates nothing new but registers the last existing object with a
                // Create action; a null list does nothing.
                if (lExtrudedPartDivided.Count == 0)
                {
                    if (ProcSurfaceObjectList.ProcSurfObj.Count > 0)
                    {
                        ProcSurfaceObjectList.AddObjectToActionsList(ProcSurfaceObjectList.ProcSurfObj.Last(), ActionType.Create);
                    }
                }
                else
                {
                    // The normalised original depth direction stays fixed for every comparison,
                    // while vDepthDirection itself may be replaced and keeps that replacement for
                    // the entries that follow.
                    Vector3D normVecDepthDirection = vDepthDirection.Clone() as Vector3D;
                    normVecDepthDirection.Normalize();


                    Vector3D EEDepthDirection;
                    List<int> lFoldingParts = new List<int>();
                    for (int i = 0; i < lExtrudedPartDivided.Count; i++)
                    {
                        bool bDepthDirectionModified = false;
                        int iExtrPartDivided = lExtrudedPartDivided[i];
                        if (iExtrPartDivided >= 0)
                        {

                            //first one is the main surface.
                            if (i > 0)
                            {
                                //Depth direction is modified.
                                CustomEntity cEE = _entities[iExtrPartDivided];
                                EEDepthDirection = cEE.Normal(0, 0);
                                EEDepthDirection.Normalize();


                                // A face whose normal is neither parallel nor antiparallel to the
                                // original depth direction gets its own depth: the reversed normal
                                // scaled to the sheet thickness. Example: with depth (0,0,2) and
                                // face normal (1,0,0), the depth becomes (-t,0,0) where t is
                                // _dSheetThickness, and the direction is rebuilt from the new fold
                                // edge further down.
                                if (CustomLib3D.DistanceTo(EEDepthDirection, normVecDepthDirection) > dTolerance && CustomLib3D.DistanceTo(EEDepthDirection, -1 * normVecDepthDirection) > dTolerance)
                                {
                                    vDepthDirection = -1 * EEDepthDirection;
                                    vDepthDirection.Length = _dSheetThickness;
                                    bDepthDirectionModified = true;
                                }


                                // This part's faces are found from its surface with
                                // _objectIndexFoldingPartList passed as the loop list, and they
                                // are also appended to _objectIndexExtrudedPartList.
                                lFoldingParts = GetObjectEntitiesFromList(ref iExtrPartDivided, _dSheetThickness, _objectIndexFoldingPartList);
                                _objectIndexExtrudedPartList.AddRange(lFoldingParts);
                                bool bReset = true;

                                // The edge between the folding faces and this part becomes the new
                                // origin edge; a null result skips the part, so no object or
                                // action is recorded for it.
                                Segment3D extrudedPartedge = Intersection(_objectIndexFoldingPartList, lFoldingParts, vDepthDirection, ciParent.ProcSurfaceObjectIndex, bReset, iZeroRadiusFoldingSurface);

                                //Possible trimmming folded part
                                if (extrudedPartedge == null)
                                {
                                    continue;
                                }
                                pOrigEdgeP1 = CustomLib3D.Copy(extrudedPartedge.P0);
                                pOrigEdgeP2 = CustomLib3D.Copy(extrudedPartedge.P1);


                            }
                            else
                            {
                                // The main surface reuses the _objectIndexExtrudedPartList object
                                // itself, so if it is stored in _lliObjSurfaces, faces appended at
                                // later iterations also show up in that entry.
                                lFoldingParts = _objectIndexExtrudedPartList;
                            }

                            CustomContour ccExt;
                            List<CustomContour> ccInt;
                            // With a user-edited thickness the contours come straight from the
                            // outer and inner edges of the first face; otherwise
                            // GetContoursExtrudedPart builds them from the first and last faces
                            // and the depth direction.
                            if (bSheetThicknessEditedByUser)
                            {
                                CustomICurve cinitialContour = new CustomICurve(_entities[lFoldingParts.First()].ExtEdges);
                                List<CustomICurve> lCinitialIntContour = new List<CustomICurve>();
                                foreach (CompositeCurve cur in _entities[lFoldingParts.First()].IntLCCEdges)
                                {
                                    lCinitialIntContour.Add(new CustomICurve(cur));
                                }


                                CreateCustomContours(ref pOrigEdgeP1, ref pOrigEdgeP2, cinitialContour, lCinitialIntContour, out ccExt, out ccInt);
                            }
                            else
                            {
                                GetContoursExtrudedPart(_entities[lFoldingParts.First()], _entities[lFoldingParts.Last()], vDepthDirection, ref pOrigEdgeP1, ref pOrigEdgeP2, sParentName, out ccExt, out ccInt, bDisableChamferDetection);
                            }



                            if (bDepthDirectionModified)
                            {
                                // The new direction is perpendicular to both the new depth and the
                                // origin edge, using the edge as left by the contour step above.
                                Vector3D vDirUniDexed = new Vector3D(pOrigEdgeP1, pOrigEdgeP2);
                                vDirection = Vector3D.Cross(vDepthDirection, vDirUniDexed);
                            }

                            sResult = addExtrudedPartObject(ref pOrigEdgeP1, ref pOrigEdgeP2, vDirection, vDepthDirection, sParentName, ccExt, ccInt);
                            if (sResult != null)
                            {
                                // GetNextFoldingObjectSub1 looks up this list by proc surface
                                // object index and uses the edges of the entry's first face.
                                _lliObjSurfaces.Add(lFoldingParts);
                            }


                            // The last object in the list is registered even when
                            // addExtrudedPartObject returned null.
                            if (ProcSurfaceObjectList.ProcSurfObj.Count > 0)
                            {
                                ProcSurfaceObjectList.AddObjectToActionsList(ProcSurfaceObjectList.ProcSurfObj.Last(), ActionType.Create);
                            }
                        }
                    }




                }
            }
            return sResult;
        }
    }
        
}
