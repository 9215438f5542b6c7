/*
 * Builds trimmed conical and cylindrical surfaces and supports sheet-metal unfolding: for a face
 * it finds the face one sheet thickness across, then walks the faces joined to the first face on
 * the same side. GetConnectedEntities drives the walk, calling GetOppositeSurface (through
 * FindOppositePlanarSurface for planar faces) and GetConnectedEntitiesSub with one shared skip
 * list of entity indices. FindOppositePlanarSurface may change the shared entity list, hiding
 * faces and rewriting the kept face's edges. Other helpers compute areas of loops, planar faces
 * and tessellated surfaces, join parallel planar faces by rebuilding loops, test for thin
 * thickness-wide faces and gather edge loops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using UnfoldSettings;
using Eyeshot = devDept.Eyeshot;

namespace UnfoldFileFormat
{
    //--------------------------------------- CLIB 3D
    public static partial class CustomLib3D
    {
        //return cone non planar in 3D with vAxis non normalized
        public static Eyeshot.Entities.Surface CreateConicalSurface(Point3D pBaseCenter, Vector3D vAxisNonNormalized, Vector3D vX, double dBigRadius, double dHalfAngle, double dSmallRadius = -1 , List<ICurve> lContours = null)
        {
            // Builds the cone on the reversed axis; the length of the axis vector, not a separate
            // height, places the small end circle. Returns null when the axis is null or zero,
            // when no contours are given and dSmallRadius is not positive, or when GetSurface
            // throws ArgumentOutOfRangeException.
            Eyeshot.Entities.Surface newSurf = null;
            if (vAxisNonNormalized != null && !vAxisNonNormalized.IsZero)
            {
                ConicalSurf conicalSurf = new ConicalSurf(pBaseCenter, -1 * vAxisNonNormalized, vX, dBigRadius, dHalfAngle);
                if (conicalSurf != null)
                {
                    // Without caller contours, a positive small radius yields two bounding circles
                    // in planes normal to the axis: the base circle with dBigRadius and a circle
                    // at pBaseCenter + vAxisNonNormalized with dSmallRadius. Example: axis
                    // (0,0,10) with radii 5 and 2 gives a frustum 10 units long.
                    if (lContours == null && dSmallRadius > 0)
                    {
                        Circle cStart = new Circle(new Plane(pBaseCenter, vAxisNonNormalized), pBaseCenter, dBigRadius);
                        Circle cEnd = new Circle(new Plane(pBaseCenter + vAxisNonNormalized, vAxisNonNormalized), pBaseCenter + vAxisNonNormalized, dSmallRadius);
                        lContours = new List<ICurve>() { cStart, cEnd };
                    }
                    if (lContours != null)
                    {
                        Eyeshot.Entities.Surface[] surfaces = null;
                        try
                        {
                            // An ArgumentOutOfRangeException from trimming is swallowed, leaving
                            // surfaces null so the method returns null rather than throwing.
                            surfaces = conicalSurf.GetSurface(lContours.ToArray());
                        }
                        catch (ArgumentOutOfRangeException)
                        {
                            //crash evite
                        }

                        if (surfaces != null && surfaces.Count() > 0)
                        {
                            // Only the first trimmed surface is kept when GetSurface returns
                            // several.
                            newSurf = surfaces[0];
                        }
                    }
                }
            }
            return newSurf;
        }

        //return cylinder non planar in 3D with vAxis non normalized
        public static Eyeshot.Entities.Surface CreateCylindricalSurface(Point3D pBaseCenter, Vector3D vAxisNonNormalized, Vector3D vX, double dRadius)
        {
            // Same construction as the cone with equal radii at both ends: the trimmed cylinder
            // runs from pBaseCenter to pBaseCenter + vAxisNonNormalized, so the axis length sets
            // its height.
            Eyeshot.Entities.Surface newSurf = null;
            CylindricalSurf cylindricalSurf = new CylindricalSurf(pBaseCenter, -1 * vAxisNonNormalized, vX, dRadius, 0);
            if (cylindricalSurf != null)
            {
                Circle cStart = new Circle(new Plane(pBaseCenter, vAxisNonNormalized), pBaseCenter, dRadius);
                Circle cEnd = new Circle(new Plane(pBaseCenter + vAxisNonNormalized, vAxisNonNormalized), pBaseCenter + vAxisNonNormalized, dRadius);
                Eyeshot.Entities.Surface[] surfaces = cylindricalSurf.GetSurface(new ICurve[] { cStart, cEnd });
                if (surfaces != null && surfaces.Count() > 0)
                {
                    newSurf = surfaces[0];
                }
            }
            return newSurf;
        }
        public static int DetectCommonVerticesNumber(List<Point3D> pVerticesRef, List<Point3D> pVerticesCandidate)
        {
            // Counts matching pairs rather than distinct points, so the result can exceed the
            // number of distinct shared vertices.
            return DetectCommonVertices(pVerticesRef, pVerticesCandidate).Count();
        }
        public static List<Point3D> DetectCommonVertices(List<Point3D> pVerticesRef, List<Point3D> pVerticesCandidate)
        {
            // Compares every candidate point with every reference point at _dTolerance. A
            // candidate is added once per reference point within tolerance, so if two reference
            // points both lie near one candidate it appears twice. A null list on either side
            // gives an empty result.
            List<Point3D> vProof = new List<Point3D>();
            if (pVerticesRef != null && pVerticesCandidate != null)
            {
                foreach (Point3D pCandidate in pVerticesCandidate)
                {
                    foreach (Point3D pRef in pVerticesRef)
                    {
                        if (pCandidate.DistanceTo(pRef) < _dTolerance)
                        {
                            vProof.Add(pCandidate);
                        }
                    }
                }
            }
            return vProof;
        }
        public static List<CustomEntity> GetConnectedEntities(int iFirstEntity, List<CustomEntity> lEntities, double dSheetThickness, bool bEntityOrientationChecked = false)
        {
            // The result lists the first entity, then each further entity in the order the walk
            // found it; it is empty for an out-of-range index, a null list, or when the first
            // entity has no opposite surface.
            List<CustomEntity> vConnectedEntities = new List<CustomEntity>();
            if (iFirstEntity > -1 && lEntities != null && iFirstEntity < lEntities.Count)
            {
                CustomEntity Ref_ = lEntities[iFirstEntity];
                List<int> lConnected = new List<int>();
                List<int> lEntitiesToSkip = new List<int>();
                
                // The opposite of the first entity is looked up with an empty skip list before the
                // walk; if none exists the walk is not started at all.
                int iOppositeCandidate = GetOppositeSurface(iFirstEntity, dSheetThickness, lEntities, lEntitiesToSkip);
                if (iOppositeCandidate > -1)
                {
                    lConnected.Add(iFirstEntity);
                    // Seeding the skip list with the first entity and its opposite keeps the walk
                    // on one side of the sheet: the opposite face can never be accepted as a
                    // neighbour.
                    lEntitiesToSkip.Add(iFirstEntity);
                    lEntitiesToSkip.Add(iOppositeCandidate);

                    bool bConnectingNotFinishedYet = false;
                    int iIndexToGo = iFirstEntity;
                    // The flag becomes true when the sub-step finds nothing more, which ends the
                    // loop. Each pass appends at most one index and the skip list only grows, so
                    // the walk terminates.
                    while (!bConnectingNotFinishedYet)
                    {
                        iIndexToGo = GetConnectedEntitiesSub(lConnected, lEntities, dSheetThickness, ref lEntitiesToSkip, bEntityOrientationChecked);
                        if (iIndexToGo < 0)
                        {
                            bConnectingNotFinishedYet = true;
                        }
                        else
                        {
                            lConnected.Add(iIndexToGo);
                        }
                    }
                    foreach (int iEntity in lConnected)
                    {
                        CustomEntity Sub_ = lEntities[iEntity];
                        vConnectedEntities.Add(Sub_);
                    }
                }
            }
            return vConnectedEntities;
        }
        //Sub GetConnectedEntities
        static int GetConnectedEntitiesSub(List<int> lConnectedEntities, List<CustomEntity> lEntities, double dSheetThickness, ref List<int> lEntitiesToSkip, bool bEntityOrientationChecked)
        {
            int iIndexEntityToGo = -1;
            if (lEntitiesToSkip == null)
            {
                lEntitiesToSkip = new List<int>();
            }
            if (lEntities != null && lConnectedEntities != null)
            {
                // Tries the most recently added connected entity first, then earlier ones, and
                // returns the first acceptable neighbour found; -1 means no connected entity has
                // an acceptable neighbour left.
                for (var iRef = lConnectedEntities.Count - 1; iRef > -1; iRef--)
                {
                    CustomEntity Ref_ = lEntities[lConnectedEntities[iRef]];
                    for (var iCandidate = 0; iCandidate < lEntities.Count; iCandidate++)
                    {
                        CustomEntity Candidate_ = lEntities[iCandidate];
                        if (!lEntitiesToSkip.Contains(iCandidate))
                        {
                            // Entities without a bounding box are put on the skip list and so are
                            // ignored for the rest of the walk.
                            if (Candidate_.BoundingBox == null)
                            {
                                lEntitiesToSkip.Add(iCandidate);
                            }
                            else
                            {
                                List<Point3D> lInfo;
                                bool bIsMax;
                                Eyeshot.Entities.Arc aProof;
                                if (AreJoined(Candidate_, Ref_, out lInfo, out bIsMax, out aProof))
                                {
                                    // A joined candidate goes on the skip list before any further
                                    // test, so one rejected here is never reconsidered against
                                    // another connected entity.
                                    lEntitiesToSkip.Add(iCandidate);

                                    //acute angle
                                    if (IsSheetThicknessSurface(Candidate_, dSheetThickness, Ref_))
                                    {
                                        // Thin faces whose width equals the sheet thickness are
                                        // not walked through.
                                        continue;
                                    }
                                    // With bEntityOrientationChecked, two planar faces whose Z
                                    // axes point in opposite directions are not treated as
                                    // neighbours.
                                    if (bEntityOrientationChecked && Ref_.IsPlanar && Candidate_.IsPlanar && DistanceTo(Ref_.PlanarPlane.AxisZ, -1 * Candidate_.PlanarPlane.AxisZ) < _dTolerance)
                                    {
                                        continue;
                                    }
                                    // if cylindrical not concerned
                                    if (!(Ref_.IsCylindrical && Candidate_.IsPlanar && aProof != null))
                                    {
                                        // A cylindrical reference touching a planar candidate
                                        // where AreJoined returns an arc is neither accepted nor
                                        // tested further. In every other case the longest segment
                                        // spanned by the joining points lInfo must reach the sheet
                                        // thickness plus _dTolerance; shorter contacts are
                                        // ignored.
                                        Segment3D segMax = CustomLib2D.MaximizeSeg(lInfo);
                                        if ((segMax.Length < dSheetThickness + _dTolerance))
                                        {
                                            continue;
                                        } 
                                        //candidats with opposite surface
                                        int iJoinedCandidate = GetOppositeSurface(iCandidate, dSheetThickness, lEntities, lEntitiesToSkip);
                                        // The candidate is accepted only if it has its own
                                        // opposite surface; that opposite is added to the skip
                                        // list so later passes never step onto the other side of
                                        // the sheet.
                                        if (iJoinedCandidate > -1)
                                        {
                                            lEntitiesToSkip.Add(iJoinedCandidate);
                                            return iCandidate;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return iIndexEntityToGo;
        }
        public static int GetOppositeSurface(int iRefMainEntity, double dSheetThickness, List<CustomEntity> lEntities, List<int> exceptedEntities)
        {
            // Local tolerance that bounds how close a vertex-pair distance must be to the sheet
            // thickness on the non-planar path.
            double dTolerance = 0.01;
            List<Point3D> RefVertices = lEntities[iRefMainEntity].Vertices;
            int iJoinedCandidate = -1;
            double dDist;
            bool bStop;
            int iInteger;
            int iMax = 0;
            double dMinDistNil = 1000000;
            double dMinDist = 1000000;
            int iMinDist = -1;

            if (lEntities[iRefMainEntity].IsPlanar)
            {
                iJoinedCandidate = FindOppositePlanarSurface(iRefMainEntity, dSheetThickness, lEntities, exceptedEntities);
                //relaunch the strategy with new surface for refMainEntity
                if (iJoinedCandidate > -1 && lEntities[iJoinedCandidate].Area > lEntities[iRefMainEntity].Area * 1.05)
                {
                    // When the opposite found is more than 5% larger than the reference (area
                    // 105.1 against 100 qualifies, 104 does not), the planar search runs again
                    // from that larger face with the reference as iForceEntity, so several faces
                    // found opposite it are merged into the reference entity. The index returned
                    // by this second search is not used.
                    FindOppositePlanarSurface(iJoinedCandidate, dSheetThickness, lEntities, exceptedEntities, iRefMainEntity);

                }
            }
            else
            {
                //cylindrical or conical
                //search opposite order by -> -Max number of common vertices
                //-Min distance of non-common vertices
                for (int i = 0; i < lEntities.Count(); i++)
                {
                    // Only visible entities of the same kind, both cylindrical or both conical,
                    // that are not on the excluded list are compared.
                    if (i != iRefMainEntity && lEntities[i].IsVisible && !exceptedEntities.Contains(i))
                    {
                        if ((lEntities[i].IsCylindrical && lEntities[iRefMainEntity].IsCylindrical) ||
                            (lEntities[i].IsConical && lEntities[iRefMainEntity].IsConical)
                            )
                        {
                            bool bIsPureOpposite = false;
                            bStop = false;
                            iInteger = 0;
                            double dMinDistCandidate = 1000000;
                            if (lEntities[i].Vertices != null)
                            {
                                // Every candidate vertex is measured against every reference
                                // vertex. A pair within 0.01 of the sheet thickness counts as a
                                // match; any pair nearer than thickness minus 0.01 rejects the
                                // candidate at once. Example with thickness 2: a pair at 2.005 is
                                // counted, a pair at 1.98 stops the candidate.
                                foreach (Point3D pC in lEntities[i].Vertices)
                                {
                                    foreach (Point3D pRef in RefVertices)
                                    {
                                        dDist = pRef.DistanceTo(pC);
                                        if (dDist < dMinDistCandidate)
                                        {
                                            dMinDistCandidate = dDist;
                                        }
                                        // dMinDist keeps the smallest distance above thickness
                                        // plus tolerance; it is not reset per candidate, so it
                                        // holds the smallest over all candidates examined so far.
                                        if (dDist > dSheetThickness + dTolerance)
                                        {
                                            if (dDist < dMinDist)
                                            {
                                                dMinDist = dDist;
                                            }
                                        }
                                        if (dDist > dSheetThickness - dTolerance && dDist < dSheetThickness + dTolerance)
                                        {
                                            iInteger++;
                                        }
                                        else if (dDist < dSheetThickness - dTolerance)
                                        {
                                            bStop = true;
                                            break;
                                        }
                                    }
                                    if (bStop)
                                    {
                                        break;
                                    }
                                }
                            }
                            //evaluate the best candidate
                            if ((iInteger > iMax)
                                || (iInteger == iMax && bIsPureOpposite != false))
                            {
                                // A candidate with more matching pairs than the best so far
                                // becomes the result unless it was rejected; since iMax starts at
                                // 0, at least one match is needed.
                                if (!bStop)
                                {
                                    iMax = iInteger;
                                    iJoinedCandidate = i;
                                }
                            }
                            else if (!bStop && dMinDist < dMinDistNil)
                            {
                                // Candidates that do not improve the match count are remembered as
                                // a fallback whenever the running smallest far distance improves.
                                dMinDistNil = dMinDist;
                                iMinDist = i;
                            }
                        }
                    }

                }
            }
            if (iJoinedCandidate == -1)
            {
                // With no matching candidate the fallback index is returned; it stays -1 when none
                // was recorded, which is always so on the planar path because iMinDist is only set
                // in the other branch.
                iJoinedCandidate = iMinDist;
            }
            return iJoinedCandidate;
        }
        static int FindOppositePlanarSurface(int iRefMainEntity, double dSheetThickness, List<CustomEntity> lEntities, List<int> exceptedEntities, int iForceEntity = -1)
        {
            Vector3D vTrans;
            // Collects visible, non-excluded planar faces that DetectPlanarSimilarities matches
            // with the reference and whose translation length is within the modeling tolerance of
            // the sheet thickness.
            List<int> lCandidates = new List<int>();
            if (lEntities[iRefMainEntity].IsPlanar)
            {
                bool bGetEntity;
                for (int i = 0; i < lEntities.Count(); i++)
                {
                    if (i != iRefMainEntity && lEntities[i].IsVisible && !exceptedEntities.Contains(i) && lEntities[i].IsPlanar)
                    {
                        int iRes = FeatureDetection.DetectPlanarSimilarities(lEntities[iRefMainEntity], lEntities[i], out vTrans, out bGetEntity, iRefMainEntity == 126 && i == 117);
                        if (iRes > 0 && Math.Abs(vTrans.Length - dSheetThickness) < UserMode._dTolerance3DModeling)
                        {
                            // A match with bGetEntity set or a result of 2 replaces every earlier
                            // candidate and ends the search; other matches accumulate.
                            if (bGetEntity || iRes == 2)
                            {
                                lCandidates = new List<int>() { i };
                                break;
                            }
                            else
                            {
                                lCandidates.Add(i);
                            }
                        }
                    }
                }
                if (lCandidates.Count > 0)
                {
                    // The entity that receives merged edges is iForceEntity when given, otherwise
                    // the first candidate.
                    if (iForceEntity == -1) { iForceEntity = lCandidates[0]; }
                    //fusion candidates
                    if (lCandidates.Count > 1)
                    {
                        // With several candidates, all their exterior and interior curves are
                        // pooled, each candidate other than the keeper is hidden in the shared
                        // list, and ExtractLoops3D rebuilds one exterior loop plus interior loops
                        // onto the keeper. If no exterior loop comes back, the hidden faces stay
                        // hidden and the keeper's edges are unchanged.
                        List<ICurve> lAllCurves = new List<ICurve>();
                        foreach (int indexCandidate in lCandidates)
                        {
                            lAllCurves.AddRange(lEntities[indexCandidate].ExtEdges.CurveList);
                            foreach (CompositeCurve lccTmp in lEntities[indexCandidate].IntLCCEdges)
                            {
                                lAllCurves.AddRange(lccTmp.CurveList);
                            }
                            if (indexCandidate != iForceEntity)
                            {
                                lEntities[indexCandidate].IsVisible = false;
                            }
                        }

                        CustomLib2D.ExtractLoops3D(lAllCurves, out CompositeCurve lcc, out List<CompositeCurve> lcci, false, false, true, true, false, true);
                        if (lcc != null)
                        {
                            lEntities[iForceEntity].ExtEdges = lcc;
                            lEntities[iForceEntity].IntLCCEdges = lcci;
                        }
                    }
                    // Returns the keeper index, which is iForceEntity even when that entity was
                    // not among the candidates.
                    return iForceEntity;
                }
            }
            return -1;
        }
        /// <summary>
        ///  Verify that the entity is a thin face whose width equals the sheet thickness
        /// </summary>
        public static bool IsSheetThicknessSurface(CustomEntity ent, double dSheetThickness, CustomEntity surfRef = null)
        {
            bool res = false;
            double dTolerance = UserMode._dDisplayTolerance;
            if (ent.IsPlanar)
            {
                // A face parallel to a planar reference, with equal or opposite normals, is never
                // reported as thin.
                if (surfRef != null && surfRef.IsPlanar)
                {
                    if (DistanceTo(surfRef.Normal(0, 0), ent.Normal(0, 0)) < _dTolerance ||
                        DistanceTo(surfRef.Normal(0, 0), -1 * ent.Normal(0, 0)) < _dTolerance)
                    {
                        return false;
                    }
                }
                // The bounding box is regenerated if missing; any one box dimension within the
                // display tolerance of the thickness is enough to return true.
                if (ent.BoundingBox == null)
                {
                    ent.Regen();
                }
                if (Math.Abs(ent.BoundingBox._dBoxSizeX - dSheetThickness) < dTolerance ||
                    Math.Abs(ent.BoundingBox._dBoxSizeY - dSheetThickness) < dTolerance ||
                    Math.Abs(ent.BoundingBox._dBoxSizeZ - dSheetThickness) < dTolerance)
                {
                    return true;
                }
                //max segment
                //2nd max segment
                //pattern 2 Lines + 2 Arcs
                List<ICurve> curves = ent.ExtEdges.CurveList;
                // Finds the longest and second longest Line edges by type name; when a new longest
                // appears, the old longest becomes second. Example lengths 10, 2, 10: the first 10
                // is longest, 2 becomes second, then the second 10 is not longer than 10 but
                // longer than 2, so it replaces 2 as second.
                double dMax = 0;
                double d2Max = 0;
                int iMax = -1;
                int i2Max = -1;
                double dLength;
                int iLine = 0;
                int iArc = 0;
                for (int i = 0; i < curves.Count(); i++)
                {
                    ICurve curve = curves[i];
                    if (curve.GetType().Name == "Line")
                    {
                        iLine++;
                        dLength = curve.Length();
                        if (dLength > dMax)
                        {
                            if (dMax > 0)
                            {
                                d2Max = dMax;
                                i2Max = iMax;
                            }
                            dMax = dLength;
                            iMax = i;
                        }
                        else if (dLength > d2Max)
                        {
                            d2Max = dLength;
                            i2Max = i;
                        }
                    }
                    else if (curve.GetType().Name == "Arc")
                    {
                        iArc++;
                    }
                }
                if (iMax > -1 && i2Max > -1)
                {
                    // If both endpoints of the second longest line lie one sheet thickness, within
                    // _dTolerance, from their projections onto the longest line, the face is a
                    // strip that wide.
                    Segment3D sMax = new Segment3D(curves[iMax].StartPoint, curves[iMax].EndPoint);
                    //curves with same lenghts and axis distances eq to dSheetThickness
                    Point3D start = curves[i2Max].StartPoint.ProjectTo(sMax);
                    Point3D end = curves[i2Max].EndPoint.ProjectTo(sMax);
                    double dds = start.DistanceTo(curves[i2Max].StartPoint);
                    double dds2 = end.DistanceTo(curves[i2Max].EndPoint);
                    if (dds < dSheetThickness + _dTolerance && dds > dSheetThickness - _dTolerance && dds2 < dSheetThickness + _dTolerance && dds2 > dSheetThickness - _dTolerance)
                    {
                        res = true;
                    }
                    else if (Math.Abs(dMax - dSheetThickness) < dSheetThickness && Math.Abs(d2Max - dSheetThickness) < dSheetThickness &&
                        curves.Count() == 4 && iLine == 2 && iArc == 2)
                    {
                        // Otherwise a face of exactly four edges, two lines and two arcs, whose
                        // two longest lines both differ from the thickness by less than the
                        // thickness also counts; with thickness 2, lines of 3 pass since |3 - 2| <
                        // 2, lines of 4 fail.
                        res = true;
                    }

                }
            }
            else if (ent.IsCylindrical && surfRef != null && surfRef.IsPlanar)
            {
                // A cylindrical face counts as thin against a planar reference when its axis is
                // parallel to the reference normal in either direction; every other kind of entity
                // gives false.
                Vector3D vAxis = surfRef.PlanarPlane.AxisZ;
                if (DistanceTo(ent.Axis, vAxis) < _dTolerance ||
                    DistanceTo(ent.Axis, -1 * vAxis) < _dTolerance)
                {
                    res = true;
                }
            }
            return res;
        }
        public static double ComputeAreaGeneric(CompositeCurve contourEXT)
        {
            // Tessellates each edge at _dTolerance and gathers a polygon starting at the first
            // Line edge, dropping each edge's last vertex because it repeats the start of the next
            // edge.
            double dRes = 0;
            double dDistTol = 5;
            List<Point3D> lstTemp = new List<Point3D>();
            //1st add lines
            Entity tmp;
            int iStartLoop = -1;
            int j;
            for (j = 0; j < contourEXT.CurveList.Count; j++)
            {
                tmp = contourEXT.CurveList[j] as Entity;
                if (iStartLoop == -1 && tmp.GetType().Name == "Line")
                {
                    iStartLoop = j;
                }
                if (iStartLoop > -1)
                {
                    tmp.Regen(_dTolerance);
                    for (int i = 0; i < tmp.Vertices.Count() - 1; i++)
                    {
                        lstTemp.Add(tmp.Vertices[i]);
                    }
                }
            }
            if (iStartLoop == -1)
            {
                // With no Line at all nothing was gathered yet, and the second pass walks every
                // edge.
                iStartLoop = contourEXT.CurveList.Count;
            }
            //2nd add point far from dDist
            for (j = 0; j < iStartLoop; j++)
            {
                // Edges before the first Line close the loop; their vertices are kept only when
                // more than 5 units from the last kept point, which thins out densely tessellated
                // curves.
                tmp = contourEXT.CurveList[j] as Entity;
                tmp.Regen(_dTolerance);
                for (int i = 0; i < tmp.Vertices.Count() - 1; i++)
                {
                    if (lstTemp.Count == 0 || lstTemp.Last().DistanceTo(tmp.Vertices[i]) > dDistTol)
                    {

                        lstTemp.Add(tmp.Vertices[i]);
                    }
                }

            }

            var vertices = lstTemp;
            if (vertices.Count > 2)
            {
                // Fan triangulation from the first vertex: each step adds triangle (v0, v[i-1],
                // v[i]) as base times height over 2, the height being the distance from v[i] to
                // its projection on the current base. Unit square (0,0),(1,0),(1,1),(0,1): 0.5 +
                // 0.5 = 1. Triangle areas are added unsigned.
                Segment3D firstLine = new Segment3D(vertices[0], vertices[1]);
                {
                    Segment3D curr;
                    for (int i = 2; i < vertices.Count; i++)
                    {
                        curr = new Segment3D(vertices[i].ProjectTo(firstLine), vertices[i]);
                        dRes += firstLine.Length * curr.Length / 2;
                        firstLine = new Segment3D(firstLine.P1, vertices[i]);
                    }
                }
            }
            return dRes;
        }
        public static double ComputeAreaPlanar(Plane plane, CompositeCurve extContour, List<CompositeCurve> lHoles = null)
        {
            double dRes = 0;

            //add exterior contour
            if (extContour != null)
            {
                // Exterior area minus the area of each hole, all measured in the plane's
                // coordinates; a null exterior gives 0.
                dRes = ComputeArea(extContour.CurveList, plane);
                //substract for each holes 
                if (lHoles != null)
                {
                    foreach (CompositeCurve currHole in lHoles)
                    {
                        dRes -= ComputeArea(currHole.CurveList, plane);
                    }
                }
            }
            return dRes;
        }
        public static double ComputeArea(List<ICurve> lEdges, Plane plane)
        {
            //input loop or circle
            if (plane == null)
            {
                return 0;
            }
            // A loop made of a single Circle is computed directly as pi times radius squared.
            if (lEdges.Count == 1 && lEdges[0].GetType().Name == "Circle")
            {
                var circle = lEdges[0] as Circle;
                return Math.PI * circle.Radius * circle.Radius;
            }
            // project vertices on plane
            //add all edges' vertices in the one list
            Entity tmp;
            Point2D pstart, pEnd;
            double dRes = 0;
            // Shoelace formula on the edge vertices projected into the plane, summed segment by
            // segment inside each edge; no segment joins one edge to the next, so each edge must
            // end where the following one starts. Only edges without vertices are tessellated.
            // Square of side 2: cross terms 0, 4, 4, 0 sum to 8, halved to 4; the absolute value
            // removes the orientation sign.
            for (int j = 0; j < lEdges.Count; j++)
            {
                tmp = lEdges[j] as Entity;
                if (tmp.Vertices == null)
                {
                    tmp.Regen(_dTolerance);
                }
                pstart = plane.Project(tmp.Vertices[0]);
                for (int i = 1; i < tmp.Vertices.Count(); i++)
                {
                    pEnd = plane.Project(tmp.Vertices[i]);
                    dRes += pstart.X * pEnd.Y - pstart.Y * pEnd.X;
                    pstart = pEnd;
                }
            }
            return Math.Abs(dRes / 2);
        }
        public static double ComputeArea(List<ICurve> lEdges)
        {
            // Gathers vertices exactly as ComputeAreaGeneric does, after the single-circle
            // shortcut.
            double dRes = 0;
            double dDistTol = 5;
            List<Point3D> lstTemp = new List<Point3D>();
            //1st add lines
            Entity tmp;
            int iStartLoop = -1;
            int j;
            Circle cc;
            if (lEdges.Count == 1 && lEdges[0].GetType().Name == "Circle")
            {
                cc = lEdges[0] as Circle;
                return Math.PI * cc.Radius * cc.Radius;
            }

            for (j = 0; j < lEdges.Count; j++)
            {
                tmp = lEdges[j] as Entity;
                if (iStartLoop == -1 && tmp.GetType().Name == "Line")
                {
                    iStartLoop = j;
                }
                if (iStartLoop > -1)
                {
                    tmp.Regen(_dTolerance);
                    for (int i = 0; i < tmp.Vertices.Count() - 1; i++)
                    {
                        lstTemp.Add(tmp.Vertices[i]);
                    }
                }
            }
            if (iStartLoop == -1)
            {
                iStartLoop = lEdges.Count;
            }
            //2nd add point far from dDist
            for (j = 0; j < iStartLoop; j++)
            {
                tmp = lEdges[j] as Entity;
                tmp.Regen(_dTolerance);
                for (int i = 0; i < tmp.Vertices.Count() - 1; i++)
                {
                    if (lstTemp.Count == 0 || lstTemp.Last().DistanceTo(tmp.Vertices[i]) > dDistTol)
                    {

                        lstTemp.Add(tmp.Vertices[i]);
                    }
                }
            }

            var vertices = lstTemp;
            if (vertices.Count > 2)
            {
                // Triangulates as a zigzag strip closing in from both ends, alternately taking the
                // next vertex from the back (b) and the front (a); each triangle is the two
                // current ends plus the new vertex. Unit square v0..v3: (v0,v1,v3) = 0.5,
                // (v3,v1,v2) = 0.5, then (v3,v2,v2) = 0 as a and b meet, total 1.
                int a = 1;
                int b = vertices.Count;
                bool bToogle = true;
                Point3D pp1 = vertices[0];
                Point3D pp2 = vertices[a];
                Point3D pp3;
                Segment3D firstLine;
                Segment3D curr;
                int iIter = 0;
                while (a < b)
                {
                    if (bToogle)
                    {
                        b--;
                        pp3 = vertices[b];
                    }
                    else
                    {
                        a++;
                        pp3 = vertices[a];
                    }

                    firstLine = new Segment3D(pp1, pp2);
                    curr = new Segment3D(pp3.ProjectTo(firstLine), pp3);
                    dRes += firstLine.Length * curr.Length / 2;
                    if (bToogle)
                    {
                        pp1 = pp3;
                    }
                    else
                    {
                        pp2 = pp3;
                    }
                    bToogle = !bToogle;
                    iIter++;

                }
            }
            return dRes;
        }
        public static double ComputeArea(Eyeshot.Entities.Surface surf)
        {
            double res = 0;
            List<Point3D> lProof = new List<Point3D>();
            if (surf != null)
            {
                // Tessellates at _dTolerance only when triangles or vertices are missing, then
                // sums each triangle as base times height over 2, the height measured from the
                // third vertex to its projection on the first edge.
                if (surf.Triangles == null || surf.Triangles.Count() == 0 || surf.Vertices == null || surf.Vertices.Count() == 0)
                {
                    surf.Regen(_dTolerance);
                }
                IndexTriangle[] triangles = surf.Triangles;
                Segment3D firstSeg;
                Segment3D prec;
                Point3D v1, v2, pTmp;
                for (int i = 0; i < triangles.Count(); i++)
                {

                    v1 = surf.Vertices[triangles[i].V1];
                    v2 = surf.Vertices[triangles[i].V2];
                    pTmp = surf.Vertices[triangles[i].V3];
                    firstSeg = new Segment3D(v1, v2);
                    prec = new Segment3D(pTmp.ProjectTo(firstSeg), pTmp);
                    res += firstSeg.Length * prec.Length / 2;
                }
            }
            return res;
        }
        public static CustomEntity Join(List<CustomEntity> lSurfaces)
        {
            CustomEntity res = null;
            // Only lists whose first face is planar are joined; any other input returns null.
            if (lSurfaces != null && lSurfaces.Count > 0 && lSurfaces[0].IsPlanar)
            {
                CustomEntity cTmp;
                List<CustomEntity> lToMerge = new List<CustomEntity>();
                lToMerge.Add(lSurfaces[0]);
                for (int j = 1; j < lSurfaces.Count; j++)
                {
                    // lToMerge holds the merged face so far and each later face is joined into it;
                    // a face that JoinPlanar cannot join is left out of the result.
                    foreach (CustomEntity surf1 in lToMerge)
                    {
                        cTmp = CustomLib3D.JoinPlanar(surf1, lSurfaces[j]);
                        if (cTmp != null)
                        {
                            // A join that produced interior loops is redone with bAnalyse set.
                            if (cTmp.IntLCCEdges.Count > 0)
                            {
                                cTmp = CustomLib3D.JoinPlanar(surf1, lSurfaces[j], true);
                            }
                            lToMerge.Remove(surf1);
                            lToMerge.Add(cTmp);
                            // The break right after Remove and Add is needed: continuing a foreach
                            // over a List after changing it throws InvalidOperationException.
                            break;
                        }
                    }
                }
                if (lToMerge.Count > 0)
                {
                    res = lToMerge[0];
                }
            }
            return res;
        }

        //Join
        public static CustomEntity JoinPlanar(CustomEntity surf1, CustomEntity surf2, bool bAnalyse = false)
        {
            CustomEntity res = null;
            if (surf1 != null && surf2 != null && surf1.IsPlanar && surf2.IsPlanar)
            {
                // Both faces must have parallel normals, equal or opposite within
                // UserMode._dTolerance; otherwise the result is null.
                double dTolerance = UserMode._dTolerance;
                Vector3D v1 = surf1.Normal(0, 0);
                Vector3D v2 = surf2.Normal(0, 0);
                if (DistanceTo(v1, v2) < dTolerance || DistanceTo(v1, -1 * v2) < dTolerance)
                {
                    // Exterior and interior curves of both faces are pooled so ExtractLoops3D can
                    // rebuild one exterior loop plus the interior loops.
                    List<ICurve> lAllCurves = new List<ICurve>();
                    List<CompositeCurve> lstAllLCC = new List<CompositeCurve>();
                    lstAllLCC.Add(surf1.ExtEdges);
                    lstAllLCC.Add(surf2.ExtEdges);
                    lstAllLCC.AddRange(surf1.IntLCCEdges);
                    lstAllLCC.AddRange(surf2.IntLCCEdges);
                    foreach (CompositeCurve lccTmp in lstAllLCC)
                    {
                        lAllCurves.AddRange(lccTmp.CurveList);
                    }
                    CustomLib2D.ExtractLoops3D(lAllCurves, out CompositeCurve lccNew, out List<CompositeCurve> lst, bAnalyse, false, true, true, false, true);
                    // PlanarSurf By loop
                    List<ICurve> tmp = new List<ICurve>();
                    // The new face is built on surf1's plane and kept only when its type name is
                    // PlanarSurface; every other outcome returns null.
                    if (lccNew != null)
                    {
                        tmp.Add(lccNew);
                        tmp.AddRange(lst);
                        var planarSurf = CreatePlanarSurface(tmp, surf1.PlanarPlane);
                        if (planarSurf != null && planarSurf.GetType().Name == "PlanarSurface")
                        {
                            res = new CustomEntity(planarSurf, false, false, true, true);
                        }
                    }
                }
            }
            return res;
        }
        public static void DispatchInteriorExteriorEdges(List<CustomEntity> surfaces, out CompositeCurve extEdges, out List<CompositeCurve> intEdges, out bool bIsCylinder, double dWeld = 0)
        {
            // Picks the planar or non-planar routine from the first surface alone; a null or empty
            // list leaves extEdges null, intEdges empty and bIsCylinder false. The cylindrical
            // surface produced by the non-planar routine is discarded.
            double dTolerance = UserMode._dTolerance;
            extEdges = null;
            intEdges = new List<CompositeCurve>();
            List<CompositeCurve> areaProofs = new List<CompositeCurve>();
            int iNbSurfaces = surfaces?.Count ?? 0;
            bIsCylinder = false;
            if (surfaces != null && surfaces.Count > 0)
            {
                if (surfaces[0].IsPlanar)
                {
                    DispatchInteriorExteriorEdgesForPlanarSurface(surfaces, out extEdges, out intEdges);
                }
                else
                {
                    DispatchInteriorExteriorEdgesForNonPlanarSurface(surfaces, out extEdges, out intEdges, out bIsCylinder, dWeld, out CylindricalSurface csurf);
                }

            }
        }
        public static void DispatchInteriorExteriorEdgesForPlanarSurface(List<CustomEntity> surfaces, out CompositeCurve extEdges, out List<CompositeCurve> intEdges)
        {
            double dTolerance = UserMode._dTolerance;
            extEdges = null;
            intEdges = new List<CompositeCurve>();
            if (surfaces != null && surfaces.Count > 0)
            {
                // Exterior curves of all surfaces are pooled for ExtractLoops3D while their
                // interior loops are kept unchanged, with the extracted interior loops appended
                // after them. Surfaces that are null or lack exterior edges contribute no interior
                // loops either.
                List<ICurve> lAllCurves = new List<ICurve>();
                foreach (CustomEntity surfTmp in surfaces)
                {
                    if (surfTmp != null && surfTmp.ExtEdges != null)
                    {
                        lAllCurves.AddRange(surfTmp.ExtEdges.CurveList);
                        intEdges.AddRange(surfTmp.IntLCCEdges);
                    }
                }
                CustomLib2D.ExtractLoops3D(lAllCurves, out extEdges, out List<CompositeCurve> lst, false, false, true, true, false, true);
                intEdges.AddRange(lst);
            }
        }
    }
}
