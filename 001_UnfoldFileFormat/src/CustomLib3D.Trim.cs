/*
 * Cuts a planar CustomEntity along a closed trim curve and rebuilds the remaining face as a new
 * planar entity. Trim walks the boundary loops. GetStartEdge picks a starting edge and point. Trim
 * then repeatedly takes the rest of the current edge and asks DetectInter where it first meets
 * another loop. It keeps the piece up to that point and moves onto the loop that was hit, until
 * the pieces close. DetectInter accepts or rejects each crossing from the tangent orientation
 * about the plane normal, while GetNearest intersects a lengthened line with the outer edges.
 * DetectIntersections tests entity pairs, extends planar pairs on fold constraints and appends new
 * constraints.
 */
using UnfoldFileFormat;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnfoldFileFormat
{
    public static partial class CustomLib3D
    {
        /// <summary>
        /// Find the intersections of the line (point0, point1), extended on both sides, with the external edges of the surface.
        /// pInter0 is the intersection nearest to point0, pInter1 the one nearest to point1.
        /// </summary>
        /// <param name="point0"></param>
        /// <param name="point1"></param>
        /// <param name="unfoldedSurf"></param>
        /// <param name="pInter0"></param>
        /// <param name="pInter1"></param>
        /// <param name="dTolerance_10_4"></param>
        /// <param name="bAnalyse"></param>
        private static void GetNearest(
                 Point3D point0,
                 Point3D point1,
                 CustomEntity unfoldedSurf,
                 out Point3D pInter0,
                 out Point3D pInter1,
                 double dTolerance_10_4 = 0.0001,
                 bool bAnalyse = false)
        {
            // For a planar surface both points are first moved onto its plane, so the line lies in
            // the same plane as the edges it is intersected with.
            if (unfoldedSurf.IsPlanar)
            {
                point0 = unfoldedSurf.PlanarPlane.PointAt(unfoldedSurf.PlanarPlane.Project(point0));
                point1 = unfoldedSurf.PlanarPlane.PointAt(unfoldedSurf.PlanarPlane.Project(point1));
            }

            // vDirection runs from point1 to point0, so lExtended goes from 2·point1−point0 to
            // 2·point0−point1: the segment lengthened by its own length at each end. For
            // point0=(0,0,0) and point1=(10,0,0) the line spans from x=20 to x=−10.
            Vector3D vDirection = new Vector3D(point1, point0);
            Line lExtended = new Line(point1 - vDirection, point0 + vDirection);
            List<Point3D> lIntersections = new List<Point3D>();
            Point3D[] pInter;
            // Hits from every outer edge are pooled; an edge returning null or no points adds
            // nothing.
            foreach (ICurve edge in unfoldedSurf.ExtEdges.CurveList)
            {
                pInter = CustomLib2D.Intersection(edge, lExtended, dTolerance_10_4);
                if (pInter != null && pInter.Count() > 0)
                {
                    lIntersections.AddRange(pInter);
                }
            }

            // Each output stays null when no hit lies closer than 100000 to its end, which
            // includes the case where lIntersections is empty.
            pInter1 = null;
            pInter0 = null;
            double dMin1 = 100000;
            double dMin0 = 100000;
            foreach (var point in lIntersections)
            {
                double dTo0 = point.DistanceTo(point0);
                double dTo1 = point.DistanceTo(point1);
                // Each hit competes first for the end it is nearer to; if it does not beat that
                // end's current best, it may still become the best for the other end. For hits at
                // distances (2 from point0, 8 from point1) and then (3, 7), the first becomes
                // pInter0, and the second, losing to 2, becomes pInter1.
                if (dTo0 < dTo1)
                {
                    if (dTo0 < dMin0)
                    {
                        pInter0 = point;
                        dMin0 = dTo0;
                    }
                    else if (dTo1 < dMin1)
                    {
                        pInter1 = point;
                        dMin1 = dTo1;
                    }
                }
                else if (dTo1 < dMin1)
                {
                    pInter1 = point;
                    dMin1 = dTo1;
                }
                else if (dTo0 < dMin0)
                {
                    pInter0 = point;
                    dMin0 = dTo0;
                }
            }
        }

        /// <summary>
        /// The goal of this method is to make a trim (cut, removal of material) of a reference CustomEntity with a CompositeCurve belonging to the surface (IcurveList).
        /// </summary>
        /// <param name="refSurf"></param>
        /// <param name="ccTrimHoleRef"></param>
        /// <param name="bKeepInside"></param>
        /// <param name="vKeepDirection"></param>
        /// <param name="bAnalyse"></param>
        /// <param name="bSimplify"></param>
        public static CustomEntity Trim(
                 CustomEntity refSurf,
                 CompositeCurve ccTrimHoleRef,
                 bool bKeepInside,
                 Vector3D vKeepDirection = null,
                 bool bAnalyse = false,
                 bool bSimplify = true)
        {
            // nS stays null, and is returned as such, whenever an input is missing, a sub-curve
            // cannot be built or the resulting boundary does not close.
            CustomEntity nS = null;
            if (refSurf != null)
            {
                // Every closeness test in the walk uses this user tolerance, while DetectInter
                // compares against the class-level _dTolerance.
                double dTolerance_10_4 = UnfoldSettings.UserMode._dTolerance;

                var ccEXT = refSurf.ExtEdges;
                var icurve_HCCEdgesList = refSurf.IntLCCEdges;
                // The outer loop, the inner loops from IntLCCEdges and the trim curve are all
                // needed for the walk; if any is null the method returns null.
                if (ccEXT != null && icurve_HCCEdgesList != null && ccTrimHoleRef != null)
                {
                    // we try to have the refSurf and the ccTrimHoleRef in the same plane 
                    Point3D p0Trim = refSurf.PlanarPlane.PointAt(refSurf.PlanarPlane.Project(ccTrimHoleRef.StartPoint));
                    // Only the offset of the trim curve's start point to the plane is measured,
                    // and the whole cloned curve is shifted by it, so the caller's curve is not
                    // moved. Offsets up to 1e-05 are ignored.
                    Vector3D vTrimToPlane = new Vector3D(ccTrimHoleRef.StartPoint, p0Trim);
                    CompositeCurve ccTrimHole = ccTrimHoleRef.Clone() as CompositeCurve;
                    if (vTrimToPlane.Length > 1e-05)
                        ccTrimHole.Translate(vTrimToPlane);

                    // addedCurves accumulates the new boundary in walking order. cCList and
                    // iCurrentEdges are parallel: index 0 is the trim curve, 1 the outer loop and
                    // 2 onward the inner loops, and iCurrentEdges holds the edge being walked on
                    // each loop, with -1 meaning the loop was never entered.
                    List<ICurve> addedCurves = new List<ICurve>();
                    List<CompositeCurve> cCList = new List<CompositeCurve>();
                    List<int> iCurrentEdges = new List<int>();

                    cCList.Add(ccTrimHole);

                    cCList.Add(ccEXT);
                    Point3D pStart = null;
                    // The returned index refers to the trim curve when keeping inside and to the
                    // outer loop otherwise, matching the loop chosen as iRef below.
                    int ccEXTStartIndex = GetStartEdge(ccEXT, ccTrimHole, bKeepInside, refSurf.Normal(0, 0), out pStart, vKeepDirection);
                    // br records that no start point was found; the walk then begins at edge 0
                    // with whole edges, and the final curve is never reversed.
                    bool br = pStart == null;
                    if (br)
                    {
                        ccEXTStartIndex = 0;
                    }

                    int iRef;
                    // The walk starts on the trim curve when keeping the inside and on the outer
                    // loop when keeping the outside; the other of the two starts unentered.
                    if (bKeepInside)
                    {
                        iRef = 0;
                        iCurrentEdges.Add(ccEXTStartIndex);
                        iCurrentEdges.Add(-1);
                    }
                    else
                    {
                        iRef = 1;
                        iCurrentEdges.Add(-1);
                        iCurrentEdges.Add(ccEXTStartIndex);
                    }

                    // Each inner loop is appended as a loop of its own and starts unentered.
                    foreach (var item in icurve_HCCEdgesList)
                    {
                        cCList.Add(item);
                        iCurrentEdges.Add(-1);
                    }

                    bool bLoop = true;
                    int iCurrentClosedCurve;
                    ICurve curveRef_0;
                    // The plane normal orients every tangent cross product in DetectInter and also
                    // the plane of the created surface.
                    Vector3D vPlaneNormal = refSurf.PlanarPlane.AxisZ;

                    // Each pass takes the remaining part of the current edge of loop iRef as
                    // curveRef_0 and finds where it first meets another loop. It then either stops
                    // there and switches loops, or keeps the whole piece and moves to the next
                    // edge.
                    while (bLoop)
                    {
                        // recuperation d'une referrence de macro-courbe pour recuperer le suceseeur 
                        if (addedCurves.Count == 0)
                        {
                            if (pStart != null)
                            { // this is the first

                                // Ici si pStart a été défini précisemlent on est sur que curveRef_0 n'est pas null.
                                if (pStart.DistanceTo(cCList[iRef].CurveList[iCurrentEdges[iRef]].EndPoint) < dTolerance_10_4)
                                {
                                    // We want a curve, so we go to next
                                    iCurrentEdges[iRef] = iCurrentEdges[iRef] == cCList[iRef].CurveList.Count - 1 ? 0 : iCurrentEdges[iRef] + 1;
                                    // Here pStart was at the end of the current edge and the index
                                    // has moved to the next edge, wrapping past the last one to 0;
                                    // the next pass then cuts the new edge from pStart, which is
                                    // its start. A single-curve loop would come back to the same
                                    // end, so the walk stops with nothing added.
                                    if (cCList[iRef].CurveList.Count == 1)
                                        break;
                                    continue;
                                }
                                else
                                {
                                    // The first piece runs from pStart to the end of the current
                                    // edge.
                                    curveRef_0 = CustomLib2D.SubCurve(cCList[iRef].CurveList[iCurrentEdges[iRef]], pStart, cCList[iRef].CurveList[iCurrentEdges[iRef]].EndPoint);
                                }
                            }
                            else
                            {
                                // Without a start point, the whole current edge is the first
                                // piece.
                                curveRef_0 = cCList[iRef].CurveList[iCurrentEdges[iRef]];
                            }
                        }
                        else
                        {
                            // After the first piece, an edge of the trim or outer loop whose end
                            // is already where the walk stands is skipped by advancing the index;
                            // inner loops and single-curve loops are handled below instead.
                            if (addedCurves.Last().EndPoint.DistanceTo(cCList[iRef].CurveList[iCurrentEdges[iRef]].EndPoint) < dTolerance_10_4
                                        && iRef < 2 && cCList[iRef].CurveList.Count != 1) // second condition is to avoid trimming with a circle
                            {
                                iCurrentEdges[iRef] = iCurrentEdges[iRef] == cCList[iRef].CurveList.Count - 1 ? 0 : iCurrentEdges[iRef] + 1;
                                continue;
                            }
                            // iCNew is the stored edge itself, so the reversal below acts on the
                            // loop's own entry.
                            ICurve iCNew = cCList[iRef].CurveList[iCurrentEdges[iRef]];
                            // circle
                            if (iCNew.StartPoint.DistanceTo(iCNew.EndPoint) < dTolerance_10_4)
                            {
                                // we add the curve using addedCurves.Last().EndPoint
                                curveRef_0 = CustomLib2D.SubCurve(iCNew, addedCurves.Last().EndPoint, addedCurves.Last().EndPoint);
                            }
                            else
                            {
                                // When the walk stands at the edge's end, the edge is reversed.
                                // Its end, read again through the same list entry on the next
                                // line, becomes its former start, so the piece runs away from the
                                // walk point.
                                if (addedCurves.Last().EndPoint.DistanceTo(cCList[iRef].CurveList[iCurrentEdges[iRef]].EndPoint) < dTolerance_10_4)
                                {
                                    iCNew.Reverse();
                                }
                                curveRef_0 = CustomLib2D.SubCurve(iCNew, addedCurves.Last().EndPoint, cCList[iRef].CurveList[iCurrentEdges[iRef]].EndPoint);
                            }

                        }

                        // A failed sub-curve aborts the whole trim.
                        if (curveRef_0 == null) return null;

                        // inter and iCurvesInter get one entry per loop in cCList, with empty
                        // lists for iRef, so their indices stay aligned with cCList.
                        List<List<List<Point3D>>> inter = new List<List<List<Point3D>>>();
                        List<List<int>> iCurvesInter = new List<List<int>>();
                        bool bFoundAtLeastOne = false;
                        // The edge after the current one, wrapping to 0, lets DetectInter judge a
                        // crossing that falls exactly at the end of curveRef_0.
                        int iNextI = iCurrentEdges[iRef] + 1 < cCList[iRef].CurveList.Count
                                                    ? iCurrentEdges[iRef] + 1 : 0;
                        ICurve nextCurveAfterCurveRef_0 = cCList[iRef].CurveList[iNextI];
                        for (iCurrentClosedCurve = 0; iCurrentClosedCurve < cCList.Count(); iCurrentClosedCurve++)
                        {
                            List<List<Point3D>> interTmp = new List<List<Point3D>>();
                            List<int> iCurvesInterTmp = new List<int>();
                            if (iCurrentClosedCurve != iRef)
                            {
                                // Crossings at the start of curveRef_0 are rejected on every pass
                                // except the keep-inside passes made before any piece has been
                                // added.
                                if (DetectInter(curveRef_0, cCList[iCurrentClosedCurve],
                                                nextCurveAfterCurveRef_0, iCurrentEdges[iCurrentClosedCurve],
                                                vPlaneNormal, addedCurves, out interTmp,
                                                out iCurvesInterTmp, !bKeepInside || addedCurves.Count != 0))
                                {
                                    bFoundAtLeastOne = true;
                                }
                            }
                            inter.Add(interTmp);
                            iCurvesInter.Add(iCurvesInterTmp);
                        }

                        //Choice of intersection points
                        Point3D todo = null;
                        // The accepted crossing nearest the start of curveRef_0, over all loops,
                        // decides where the walk leaves; iCC and iEdgeCC record its loop and edge.
                        if (bFoundAtLeastOne)
                        {
                            double dMinTot = 100000;
                            int iCC = -1;
                            int iEdgeCC = -1;
                            for (int iI = 0; iI < cCList.Count(); iI++)
                            {
                                List<List<Point3D>> lP = inter[iI];
                                List<int> liInter = iCurvesInter[iI];
                                for (int ii = 0; ii < liInter.Count; ii++)
                                {
                                    foreach (var point in lP[ii])
                                    {
                                        double dTmp = point.DistanceTo(curveRef_0.StartPoint);
                                        if (dTmp < dMinTot)
                                        {
                                            dMinTot = dTmp;
                                            todo = point;
                                            iCC = iI;
                                            iEdgeCC = liInter[ii];
                                            int iNbP = lP[ii].Count;
                                        }
                                    }
                                }
                            }
                            if (todo != null)
                            {
                                ICurve iToAdd = null;
                                // On the first piece, a crossing at the very start yields no piece
                                // at all; later pieces are always cut up to the crossing.
                                if (addedCurves.Count == 0)
                                {
                                    if (curveRef_0.StartPoint.DistanceTo(todo) > dTolerance_10_4)
                                        iToAdd = CustomLib2D.SubCurve(curveRef_0, curveRef_0.StartPoint, todo);
                                }
                                else
                                {
                                    iToAdd = CustomLib2D.SubCurve(curveRef_0, curveRef_0.StartPoint, todo);
                                }

                                if (iToAdd != null)
                                {
                                    // A piece shorter than the tolerance is not kept, and pStart
                                    // moves to the crossing instead; this only matters while no
                                    // piece has been added.
                                    if (iToAdd.Length() < dTolerance_10_4)
                                    {
                                        pStart = todo;
                                    }
                                    else
                                    {
                                        addedCurves.Add(iToAdd);
                                    }
                                }

                                // The walk continues on the loop and edge that were hit. Setting
                                // the entry also marks that loop as entered, which later decides
                                // the reversal and which inner loops are kept.
                                iRef = iCC;
                                iCurrentEdges[iRef] = iEdgeCC;
                            }
                        }
                        else
                        {
                            // We add the current curve and continue
                            if (addedCurves.Count == 0)
                            {
                                // The first piece is kept whole.
                                addedCurves.Add(curveRef_0);
                            }
                            else
                            {
                                // We try the end to be aligned
                                ICurve iEnd = CustomLib2D.SubICurve(curveRef_0, addedCurves.Last().EndPoint);
                                // SubICurve realigns the piece to the current end of the boundary;
                                // when it returns null the trim returns null.
                                if (iEnd != null)
                                {
                                    addedCurves.Add(iEnd);
                                }
                                else
                                {
                                    return null;
                                }
                            }

                            // On a single-curve loop, such as a circle, the walk jumps to loop 0
                            // from any other loop, or to loop 1 from loop 0, instead of going
                            // round it again.
                            if (cCList[iRef].CurveList.Count == 1)
                                iRef = iRef > 0 ? 0 : 1;
                            // The index on the now-current loop advances with wraparound, so an
                            // unentered loop at -1 becomes 0, and on a loop of 4 edges index 3
                            // goes to 0.
                            iCurrentEdges[iRef] = iCurrentEdges[iRef] == cCList[iRef].CurveList.Count - 1 ? 0 : iCurrentEdges[iRef] + 1;
                        }


                        // we have completed the loop
                        if ((addedCurves.Count > 1
                            && addedCurves[0].StartPoint.DistanceTo(addedCurves.Last().EndPoint) < dTolerance_10_4
                            || addedCurves.Count > (ccEXT.CurveList.Count() + ccTrimHoleRef.CurveList.Count() + 50)))
                            break;
                    }

                    // The walk ends when the pieces close or when their count passes the outer
                    // edges plus trim edges plus 50, which bounds a walk that never closes.
                    // Closing needs at least two pieces with the first start on the last end, so a
                    // single closed piece does not end it.
                    if (addedCurves.Count > 0)
                    {
                        List<ICurve> cCFinal = new List<ICurve>();
                        if (bSimplify)
                        {
                            CustomLib2D.Simplify(ref addedCurves, false, true);
                        }

                        for (int ifin = 0; ifin < addedCurves.Count; ifin++)
                        {
                            // Each piece is replaced by CustomLib2D.Convert's result at the walk
                            // tolerance before all pieces are joined into one composite curve.
                            addedCurves[ifin] = CustomLib2D.Convert(addedCurves[ifin], dTolerance_10_4);
                        }

                        CompositeCurve ccFinal = CustomLib2D.CreateCompositeCurve(addedCurves);

                        if (icurve_HCCEdgesList.Count > 0)
                        {
                            // on reverse la curve si elle ne contient aucun trim
                            if (bKeepInside && !br)
                            {
                                // With inner loops present, keeping inside and a start point
                                // found, the final loop is reversed once as soon as any inner loop
                                // (entries from index 2) was entered during the walk.
                                for (int i = 2; i < iCurrentEdges.Count; i++)
                                {
                                    if (iCurrentEdges[i] > -1)
                                    {
                                        ccFinal.Reverse();
                                        break;
                                    }
                                }
                            }
                        }


                        // The new outer boundary goes first in cCFinal, and CreatePlanarSurface
                        // receives it together with any inner loops.
                        cCFinal.Add(ccFinal);
                        // Remplissage des trous internes putatifs
                        if (icurve_HCCEdgesList.Count > 0 && !bKeepInside)
                        {
                            // When keeping the outside, every inner loop the walk never entered
                            // (still -1) is kept as an inner loop; loop i of cCList is item i-2 of
                            // IntLCCEdges. Entered inner loops are already part of the new outer
                            // boundary.
                            for (int i = 2; i < iCurrentEdges.Count; i++)
                            {
                                if (iCurrentEdges[i] == -1)
                                {
                                    cCFinal.Add(icurve_HCCEdgesList[i - 2]);
                                }
                            }
                        }

                        // Only a closed outer boundary produces a surface, on a plane through its
                        // start point with the original plane normal.
                        if (CustomLib2D.IsClosedCurve(cCFinal.First()))
                        {
                            var eR = CreatePlanarSurface(cCFinal,
                                              new Plane(cCFinal.First().StartPoint, vPlaneNormal));
                            if (eR != null)
                            {
                                nS = new CustomEntity(eR, false, false, false, true);
                            }
                        }
                    }
                }
            }
            return nS;
        }

        /// <summary>
        /// Detect intersections of curve0 with candidate at the location iCurrentEdgeCandidate of the loop candidate
        /// vNormalRef is the reference plane normal used to solve the angle problem
        /// lPInter returns the curves intersections
        /// liCurves returns the candidates edges intersections
        /// </summary>
        /// <param name="curve0"></param>
        /// <param name="candidate"></param>
        /// <param name="iCurrentEdgeCandidate"></param>
        /// <param name="vNormalRef"></param>
        /// <param name="lPInter"></param>
        /// <param name="liCurves"></param>
        /// <returns></returns>
        private static bool DetectInter(
            ICurve curve0,
            CompositeCurve candidate,
            ICurve nextCurveAfterCurve0,
            int iCurrentEdgeCandidate,
            Vector3D vNormalRef,
            List<ICurve> lNewCurves,
            out List<List<Point3D>> lpInter,
            out List<int> liCurves, bool bDoNotAcceptStartPointFromCurve0 = false, bool bAnalyse = false)
        {
            // Both outputs are created empty, so every return leaves them usable. Each accepted
            // edge adds its index to liCurves and a one-point list to lpInter at the same
            // position.
            lpInter = new List<List<Point3D>>();
            liCurves = new List<int>();
            if (lNewCurves.Count > 0)
            {
                Point3D lastLNprevious = lNewCurves.Last().EndPoint;
            }
            List<ICurve> lC = candidate.CurveList;
            ICurve iC;
            // we calculate here the equivalent vector used to solve the angle problem
            Vector3D vTan0;
            Vector3D vTan1;
            Vector3D vCross;
            bool bCandidateClosed = candidate.IsClosed;
            // bIsCurve0ClosedCurve holds when curve0 shares both endpoints with the following edge
            // within _dTolerance, and is false without a following edge.
            bool bIsCurve0ClosedCurve = (nextCurveAfterCurve0 != null
                ? curve0.StartPoint.DistanceTo(nextCurveAfterCurve0.StartPoint) < _dTolerance &&
                                        curve0.EndPoint.DistanceTo(nextCurveAfterCurve0.EndPoint) < _dTolerance
                                        : false);

            // Each candidate edge yields at most one accepted point.
            for (int i = 0; i < lC.Count; i++)
            {
                iC = lC[i];
                // The intersection tolerance here is fixed at 0.0001, independent of _dTolerance.
                Point3D[] pInter = CustomLib2D.Intersection(curve0, iC, 0.0001);
                if (pInter != null && pInter.Count() > 0)
                {
                    // When requested, hits within 2·_dTolerance of curve0's start are discarded,
                    // and an edge left with none is skipped.
                    if (bDoNotAcceptStartPointFromCurve0)
                    {
                        var lPTemp = new List<Point3D>();
                        var sInter = new Segment3D(iC.StartPoint, iC.EndPoint);
                        foreach (var item in pInter)
                        {
                            if (item.DistanceTo(curve0.StartPoint) > 2 * _dTolerance)
                            {
                                lPTemp.Add(item);
                            }
                        }
                        if (lPTemp.Count == 0)
                            continue;
                        pInter = lPTemp.ToArray();
                    }
                    Point3D pInterElu = null;
                    // With several hits, the one nearest curve0's start but farther than
                    // 2·_dTolerance from it is chosen; if none qualifies, the first hit is used.
                    // With 2·_dTolerance below 4, hits at distances 0, 4 and 9 give the one at 4.
                    if (pInter.Count() > 1)
                    {
                        double dMin = 100000;
                        foreach (var item in pInter)
                        {
                            var dTmp = item.DistanceTo(curve0.StartPoint);
                            if (dTmp < dMin && dTmp > 2 * _dTolerance)
                            {
                                dMin = dTmp;
                                pInterElu = item;
                            }
                        }
                    }
                    if (pInterElu == null)
                    {
                        pInterElu = pInter[0];
                    }

                    Point3D pToAdd = null;
                    if (pInterElu != null)
                    {
                        // Once more than one piece exists, a hit on the start of the first piece
                        // is accepted directly, since it closes the boundary.
                        if (lNewCurves.Count > 1 && pInterElu.DistanceTo(lNewCurves.First().StartPoint) < _dTolerance)
                        {
                            pToAdd = pInterElu;
                        }
                        else if (bIsCurve0ClosedCurve && pInterElu.DistanceTo(curve0.EndPoint) < _dTolerance)
                        {
                            // A hit at curve0's end is likewise accepted directly when curve0
                            // matches the following edge.
                            pToAdd = pInterElu;
                        }
                        else
                        {
                            // When the hit lies at the start of a curve whose runtime type name is
                            // exactly Arc, the tangent is read at parameter 0.25 rather than at
                            // the projected parameter.
                            if (curve0.GetType().Name == "Arc" && curve0.StartPoint.DistanceTo(pInterElu) < _dTolerance)
                            {
                                vTan0 = curve0.TangentAt(0.25);
                            }
                            else
                            {
                                curve0.Project(pInterElu, out double d);
                                vTan0 = curve0.TangentAt(d);
                            }

                            if (iC.GetType().Name == "Arc" && iC.StartPoint.DistanceTo(pInterElu) < _dTolerance)
                            {
                                vTan1 = iC.TangentAt(0.25);
                            }
                            else
                            {
                                iC.Project(pInterElu, out double d);
                                vTan1 = iC.TangentAt(d);
                            }

                            // A hit at the candidate edge's end is accepted only when the
                            // candidate loop is open; on a closed loop it is dropped without any
                            // tangent test.
                            if (iC.EndPoint.DistanceTo(pInterElu) < _dTolerance)
                            {
                                if (!bCandidateClosed)
                                    pToAdd = pInterElu;
                            }
                            else // For an arc, the extremities can't be detected if the projected point is really near of an extremity
                            {
                                if (pToAdd == null)
                                // On ne touche pas les tangentes en ce point de jonction, on ne le garde que s'il est en dehors
                                {
                                    // With a degenerate tangent the hit is simply not accepted,
                                    // and the edge is not skipped early.
                                    if (vTan0.Length > _dTolerance && vTan1.Length > _dTolerance)
                                    {
                                        Vector3D d1 = vTan0.Clone() as Vector3D;
                                        Vector3D d2 = vTan1.Clone() as Vector3D;
                                        // On angle-safe
                                        d1.Normalize();
                                        d2.Normalize();
                                        // On prend orienté quand meme, pour recuperer le signe
                                        vCross = Vector3D.Cross(d1, d2);

                                        // Nearly parallel tangents, whose cross product is shorter
                                        // than _dTolerance/100, accept nothing. Otherwise the
                                        // direction of the turn from curve0 to the candidate is
                                        // read from the unit cross product.
                                        if (vCross.Length > _dTolerance / 100)
                                        {
                                            vCross.Normalize();
                                            // b1 holds when that unit cross product is within
                                            // _dTolerance of vNormalRef by DistanceTo, so the
                                            // candidate turns one particular way about the plane
                                            // normal; the other way rejects this edge at once.
                                            bool b1 = DistanceTo(vCross, vNormalRef) < _dTolerance;

                                            if (b1)
                                            {
                                                // At the end of curve0, with the tangents neither
                                                // equal nor opposite, the following edge decides.
                                                // The hit is accepted if curve0 turns the other way
                                                // onto it; if it turns the same way, the hit is
                                                // accepted only when AngleBetween gives the same
                                                // angle from the reversed curve0 tangent to the
                                                // following edge and to the candidate.
                                                if (nextCurveAfterCurve0 != null && pInterElu.DistanceTo(curve0.EndPoint) < _dTolerance &&
                                                    DistanceTo(d1, d2) > _dTolerance && DistanceTo(d1, -1 * d2) > _dTolerance)
                                                {
                                                    nextCurveAfterCurve0.Project(pInterElu, out double _p);
                                                    Vector3D vtan1bis = nextCurveAfterCurve0.TangentAt(_p);
                                                    vtan1bis.Normalize();
                                                    vCross = Vector3D.Cross(d1, vtan1bis);
                                                    vCross.Normalize();
                                                    bool b2 = DistanceTo(vCross, vNormalRef) < _dTolerance;
                                                    if (!b2)
                                                        pToAdd = pInterElu;
                                                    else
                                                    {
                                                        double angNext1 = AngleBetween(-1 * d1, vtan1bis);
                                                        double angNext2 = AngleBetween(-1 * d1, d2);
                                                        if (Math.Abs(angNext1 - angNext2) < _dTolerance)
                                                            pToAdd = pInterElu;
                                                    }
                                                }
                                                else if (DistanceTo(d1, d2) < _dTolerance)
                                                {
                                                    // With nearly equal tangents, the hit is kept only
                                                    // when the candidate's length from the hit to its
                                                    // end is shorter than curve0's length from the hit
                                                    // to its end. For remaining lengths of 3 on the
                                                    // candidate and 5 on curve0, it is kept.
                                                    curve0.Project(pInterElu, out double dcurve0);
                                                    curve0.Project(curve0.EndPoint, out double dEndPoint);
                                                    double dSC = 0;
                                                    double dThirdpoint = 0;
                                                    curve0.GetLengthFromParam(dcurve0, ref dSC);
                                                    curve0.GetLengthFromParam(dEndPoint, ref dThirdpoint);
                                                    double dlStart = dThirdpoint - dSC;

                                                    iC.Project(pInterElu, out double diC0);
                                                    iC.Project(iC.EndPoint, out double diCEnd);
                                                    double dlSC = 0;
                                                    double dlThirdpoint = 0;
                                                    iC.GetLengthFromParam(diC0, ref dlSC);
                                                    iC.GetLengthFromParam(diCEnd, ref dlThirdpoint);

                                                    double dl = dlThirdpoint - dlSC;
                                                    if (dl < dlStart)
                                                        pToAdd = pInterElu;
                                                }
                                                else
                                                {
                                                    // Any other crossing with the matching orientation
                                                    // is accepted.
                                                    pToAdd = pInterElu;
                                                }
                                            }
                                            else
                                            {
                                                continue;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        if (pToAdd != null)
                        {
                            liCurves.Add(i);
                            lpInter.Add(new List<Point3D>() { pToAdd });
                        }
                    }
                }
            }

            // Returns true as soon as one edge produced an accepted point.
            return liCurves.Count > 0;
        }

        /// <summary>
        /// Find points, curves and parameter on curves that indicates the start of the loop when trying to trim.
        /// </summary>
        /// <param name="ccEXT"></param>
        /// <param name="ccTrimHole"></param>
        /// <param name="bKeepInside"></param>
        /// <param name="vNormalRef"></param>
        /// <param name="pFirstPoint"></param>
        /// <param name="vKeepDirection"></param>
        /// <returns></returns>
        private static int GetStartEdge(CompositeCurve ccEXT,
            CompositeCurve ccTrimHole,
            bool bKeepInside,
            Vector3D vNormalRef,
            out Point3D pFirstPoint, Vector3D vKeepDirection = null)
        {
            // When either loop is missing, the method returns 0 with a null point.
            int iTrimHoleStartIndex = 0;
            pFirstPoint = null;
            if (ccEXT != null && ccTrimHole != null)
            {
                // p0, the barycenter of the trim curve, is the reference for both ways of choosing
                // the start.
                var p0 = CustomLib2D.GetBaryCenter(ccTrimHole);

                List<ICurve> lNewCurves = new List<ICurve>();
                List<List<Point3D>> lpInter;
                List<int> liCurves;

                // When keeping inside, the accepted crossing of a trim edge with the outer loop
                // that lies nearest p0 wins, and the returned index is that trim edge's index.
                if (bKeepInside)
                {
                    double dTmpDist = 100000;
                    for (int i = 0; i < ccTrimHole.CurveList.Count; i++)
                    {
                        if (DetectInter(ccTrimHole.CurveList[i], ccEXT, null, -1,
                                        vNormalRef, lNewCurves, out lpInter,
                                        out liCurves))
                        {
                            foreach (var item in lpInter)
                            {
                                foreach (var item2 in item)
                                {
                                    var dtm = item2.DistanceTo(p0);
                                    if (dtm < dTmpDist)
                                    {
                                        dTmpDist = dtm;
                                        pFirstPoint = item2;

                                        iTrimHoleStartIndex = i;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    bool bFound = false;
                    var pExtGravity = CustomLib2D.GetBaryCenter(ccEXT);
                    // trim to exterior because never in a hore
                    // on peut avoir une pente dans le sens inverse par rappor à la gravité.
                    if (vKeepDirection == null)
                    {
                        // Without a keep direction, the direction points from the trim barycenter
                        // toward the outer loop's barycenter; the reassignment stays local to this
                        // method.
                        vKeepDirection = new Vector3D(p0, pExtGravity);
                    }

                    var vKeep = vKeepDirection.Clone() as Vector3D;
                    vKeep.Normalize();
                    // sKeep starts at p0 and has the unnormalized length of vKeepDirection, while
                    // vKeep is its unit direction.
                    Segment3D sKeep = new Segment3D(p0, p0 + vKeepDirection);
                    List<ICurve> lDummy = new List<ICurve>();
                    double dMax = 0;
                    for (int i = 0; i < ccEXT.CurveList.Count; i++)
                    {
                        // Any outer edge crossing the trim loop sets bFound; the crossing points
                        // themselves are not used here.
                        if (DetectInter(ccEXT.CurveList[i], ccTrimHole, null, -1,
                                        vNormalRef, lDummy, out lpInter, out liCurves))
                        {
                            bFound = true;
                        }
                        // The start point of each outer edge is projected onto sKeep. The edge
                        // whose projection lies farthest from p0 in the keep direction becomes the
                        // start, and its index into the outer loop and its start point are
                        // returned. For projections at 2 and 5 along vKeep, the edge at 5 is
                        // chosen.
                        var s = ccEXT.CurveList[i].StartPoint;
                        var v1 = s.ProjectTo(sKeep);
                        var d = p0.DistanceTo(v1);
                        var v2 = new Vector3D(p0, v1);
                        v2.Normalize();
                        if (d > dMax && DistanceTo(v2, vKeep) < _dTolerance)
                        {
                            dMax = d;
                            pFirstPoint = s;
                            iTrimHoleStartIndex = i;
                        }
                    }
                    // If no outer edge touches the trim loop, the method returns -1 with a null
                    // point, and Trim then starts at edge 0 with br set.
                    if (!bFound)
                    {
                        pFirstPoint = null;
                        return -1;
                    }
                }
            }
            return iTrimHoleStartIndex;
        }

        /// <summary>
        /// Detect the intersections between the entities and add the constraints of the new intersections found.
        /// </summary>
        /// <param name="lCustomEntities"></param>
        /// <param name="dSuggestedInteriorRadius"></param>
        /// <param name="dSheetThickness"></param>
        /// <param name="bAdaptRadius"></param>
        /// <param name="lConstraints"></param>
        public static List<IntersectionOneSide> DetectIntersections(
            ref List<CustomEntity> lCustomEntities,
            double dSuggestedInteriorRadius,
            double dSheetThickness,
            bool bAdaptRadius,
            ref List<ConstraintOneSide> lConstraints)
        {
            // l gets one IntersectionOneSide per entity index, in order, before any test. It is
            // returned empty when lCustomEntities is null.
            List<IntersectionOneSide> l = new List<IntersectionOneSide>();
            if (lCustomEntities != null)
            {
                for (int iBefore = 0; iBefore < lCustomEntities.Count(); iBefore++)
                {
                    // the objective is to detect if intersection are remaining after the DetectMultiSurfaceIntersection2 trim.
                    l.Add(new IntersectionOneSide(iBefore));
                }
                List<int> res = new List<int>();
                List<int> resTemp = new List<int>();
                bool b = false;
                // First, each constraint flagged _bCreateFold is tested on its pair of entities.
                foreach (var item in lConstraints)
                {
                    if (item._bCreateFold)
                    {
                        b = DetectIntersectionSub1(item._indexA, item._indexB, lCustomEntities,
                            dSuggestedInteriorRadius, dSheetThickness, bAdaptRadius, ref resTemp, ref l);
                        // When that test returns false and both entities are planar, each is
                        // replaced by its extension to the other's plane and the pair is tested
                        // again. A is replaced first, so B's extension reads the plane of A's
                        // replacement.
                        if(!b && lCustomEntities[item._indexA].IsPlanar && lCustomEntities[item._indexB].IsPlanar)
                        {
                            // Extend the surface
                            lCustomEntities[item._indexA] = lCustomEntities[item._indexA].ExtendPlanar(new List<Plane>() { lCustomEntities[item._indexB].PlanarPlane });
                            lCustomEntities[item._indexB] = lCustomEntities[item._indexB].ExtendPlanar(new List<Plane>() { lCustomEntities[item._indexA].PlanarPlane });
                            b = DetectIntersectionSub1(item._indexA, item._indexB, lCustomEntities,
                            dSuggestedInteriorRadius, dSheetThickness, bAdaptRadius, ref resTemp, ref l);
                        }
                        // resTemp is emptied after each constraint, so the next call starts with
                        // an empty list.
                        res.AddRange(resTemp);
                        resTemp.Clear();
                    }
                }
                // Second, every planar entity i is tested against each later entity j that no
                // existing constraint pairs with it, whatever its flag; j itself need not be
                // planar.
                for (int i = 0; i < lCustomEntities.Count; i++)
                {
                    if (lCustomEntities[i].IsPlanar)
                    {
                        List<int> l2 = new List<int>();
                        foreach (var item in lConstraints)
                        {
                            if (item._indexA == i || item._indexB == i)
                            {
                                l2.Add(item._indexA == i ? item._indexB : item._indexA);
                            }
                        }
                        for (int j = i + 1; j < lCustomEntities.Count; j++)
                        {
                            if (l2.Contains(j))
                                continue;
                            if (DetectIntersectionSub1(i, j, lCustomEntities,
                            dSuggestedInteriorRadius, dSheetThickness, bAdaptRadius, ref res, ref l))
                            {
                                // A positive test appends a new constraint for the pair with true
                                // as its third argument. Because only pairs with j greater than i
                                // are visited, each pair is tested once.
                                lConstraints.Add(new ConstraintOneSide(i, j, true));
                            }
                        }
                    }
                }

            }
            return l;
        }
    }
}
