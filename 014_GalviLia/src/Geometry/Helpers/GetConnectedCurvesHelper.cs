/*
 * Joins loose curves into chains and contours by matching endpoints within a gap.
 * GetCloseConnectedCurves and GetAllConnectedCurves take the chains from
 * UtilityEx.GetConnectedCurves and pass them to ForceCurveClose, which pairs or snaps open chains
 * into closed contours and uses Modify to move Line endpoints. MyGetConnectedCurves and
 * ExeSelectJointTree work on JointElement lists instead. They read each element's stored start and
 * end points and remove used elements from the caller's list. MyGetConnectedCurves takes any
 * endpoint match, while ExeSelectJointTree grows one chain, choosing among matches by their
 * Convexite value and raising its tolerance step by step.
 */
using GalviLia.Geometry.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using GalviLia.Geometry.Data;
using devDept.Geometry;
using System.Diagnostics;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace GalviLia.Geometry.Helpers
{
    /// <summary>
    /// Every member is static, and all working data lives in locals or in the caller's lists.
    /// </summary>
    public class GetConnectedCurvesHelper
    {
        /// <summary>
        /// Get a list of the closed connected curves regardless the direction
        /// </summary>
        /// <param name="entityList"></param>
        /// <param name="gap"></param>
        /// <returns></returns>
        public static List<devDept.Eyeshot.Entities.ICurve> GetCloseConnectedCurves(List<devDept.Eyeshot.Entities.ICurve> entityList, double gap)
        {
            // An open chain that ForceCurveClose can neither pair with a partner nor snap shut is
            // dropped from the result. Closed chains pass through. A single chain, or a list with
            // no open chain, is returned exactly as produced.
            return ForceCurveClose(UtilityEx.GetConnectedCurves(entityList, gap).ToList(), gap);
        }

        /// <summary>
        /// Get a list of All the connected curves regardless the direction
        /// </summary>
        /// <param name="entityList"></param>
        /// <param name="gap"></param>
        /// <returns></returns>
        public static List<devDept.Eyeshot.Entities.ICurve> GetAllConnectedCurves(List<devDept.Eyeshot.Entities.ICurve> entityList, double gap)
        {
            // Passing true keeps an open chain whose own gaps stay too wide, as an open
            // CompositeCurve, instead of dropping it.
            return ForceCurveClose(UtilityEx.GetConnectedCurves(entityList, gap).ToList(), gap, true);
        }

        /// <summary>
        /// dTolerance is the largest endpoint distance treated as touching. A new list is built
        /// only when there are two or more curves and at least one is open; otherwise the input
        /// list itself comes back. A pair is appended when the longer member's turn comes.
        /// </summary>
        private static List<devDept.Eyeshot.Entities.ICurve> ForceCurveClose(List<devDept.Eyeshot.Entities.ICurve> inCurve, double dTolerance, bool AddOpenContours = false)
        {
            #region >> if the list includes open contours : we try to close them
            bool isOpenCurveFind = false;
            if (inCurve == null)
            {
                return null;
            }
            // A single curve is returned as is, even when open, so the gap closing below never
            // runs for it.
            if (inCurve.Count() == 1)
            {
                return inCurve;
            }
            foreach (ICurve ic in inCurve)
            {
                if (!ic.IsClosed)
                {
                    isOpenCurveFind = true;
                    break;
                }
            }

            if (isOpenCurveFind)
            {
                //we try to close the contours
                List<ICurve> CurvesClose = new List<ICurve>();
                bool bCurveAdded;
                // lPaired holds indices already used in a pair. aAlone[k] holds the contour built
                // for curve k when it was closed on its own, so that contour can be removed if k
                // later becomes a pair's shorter partner.
                List<int> lPaired = new List<int>();
                ICurve[] aAlone = new ICurve[inCurve.Count];

                // Closed curves are copied through; each open curve is either joined with a
                // shorter open partner, taken in by a longer one, gap-closed on its own, or
                // dropped.
                for (int i = 0; i < inCurve.Count; i++)
                {
                    if (lPaired.Contains(i)) continue;
                    if (!inCurve[i].IsClosed)
                    {
                        bCurveAdded = false;
                        for (int j = 0; j < inCurve.Count; j++)
                        {
                            // Only a strictly shorter partner is accepted, so of two open curves
                            // of equal length neither absorbs the other. A curve already in a pair
                            // is not taken again and skips its own turn; a partner that had its
                            // turn before has that contour replaced by the pair's.
                            if (j != i && !lPaired.Contains(j) && !inCurve[j].IsClosed && inCurve[j].Length() < inCurve[i].Length())
                            {
                                // In case1, i's end touches j's start and i's start touches j's
                                // end, so j runs on from i's end back to i's start. In case2, end
                                // touches end and start touches start. Example with dTolerance
                                // 0.01: i runs from (0,0) to (10,0) along a long path, and j is
                                // the line (10,0.004) to (0,0); case1 holds because both gaps are
                                // under 0.01.
                                bool case1 = inCurve[i].EndPoint.DistanceTo(inCurve[j].StartPoint) < dTolerance && inCurve[i].StartPoint.DistanceTo(inCurve[j].EndPoint) < dTolerance;
                                bool case2 = inCurve[i].EndPoint.DistanceTo(inCurve[j].EndPoint) < dTolerance && inCurve[i].StartPoint.DistanceTo(inCurve[j].StartPoint) < dTolerance;

                                //to close we have to check the direction of case1 vs case 2
                                if (case1 || case2)
                                {
                                    // we got it !!
                                    var currentIC = inCurve[j].GetIndividualCurves();

                                    List<ICurve> CompositeCurves = new List<ICurve>();
                                    // The composite keeps all of i's segments unchanged and
                                    // appends j's segments after them; only j's outer ends are
                                    // snapped.
                                    CompositeCurves.AddRange(inCurve[i].GetIndividualCurves());

                                    for (int t = 0; t < currentIC.Count(); t++)
                                    {
                                        if (currentIC.Length == 1)
                                        {
                                            // When j is a single segment, both of its ends are
                                            // reset. In case1 it becomes i.End to i.Start, which
                                            // in the example above is Line (10,0)-(0,0), closing
                                            // the loop exactly; in case2 it becomes i.Start to
                                            // i.End. Modify changes only Line segments, so a
                                            // one-segment arc is appended unchanged.
                                            CompositeCurves.Add(case1 ? Modify(currentIC[t], inCurve[i].EndPoint, inCurve[i].StartPoint) : Modify(currentIC[t], inCurve[i].StartPoint, inCurve[i].EndPoint));
                                        }
                                        else if (t == 0)
                                        {
                                            // For the first segment of a multi-segment j, only the
                                            // start moves: to i's end in case1, or to i's start in
                                            // case2.
                                            CompositeCurves.Add(case1 ? Modify(currentIC[t], inCurve[i].EndPoint, null) : Modify(currentIC[t], inCurve[i].StartPoint, null));
                                        }
                                        else if (t == currentIC.Length - 1)
                                        {
                                            // For the last segment, only the end moves: to i's
                                            // start in case1, or to i's end in case2.
                                            CompositeCurves.Add(case1 ? Modify(currentIC[t], null, inCurve[i].StartPoint) : Modify(currentIC[t], null, inCurve[i].EndPoint));
                                        }
                                        else
                                        {
                                            // no modification required on middle curves; we may have to reverse them => CompositeCurve treatment
                                            CompositeCurves.Add(case1 ? currentIC[t] : Modify(currentIC[t], currentIC[t].EndPoint, currentIC[t].StartPoint));
                                        }
                                    }

                                    // One CompositeCurve stands for both i and j, and neither
                                    // index is visited again.
                                    CurvesClose.Add(new CompositeCurve(CompositeCurves));
                                    // When j never formed a lone contour, aAlone[j] is null and
                                    // the list holds no null, so nothing is removed.
                                    CurvesClose.Remove(aAlone[j]);
                                    lPaired.Add(i);
                                    lPaired.Add(j);

                                    bCurveAdded = true;
                                    break;
                                }
                            }
                        }

                        // Reached when no shorter open partner matched; the curve then tries to
                        // close on its own.
                        if (!(bCurveAdded))
                        {
                            //try to close the first and the last one 
                            var currentIC = inCurve[i].GetIndividualCurves();

                            List<ICurve> CompositeCurves = new List<ICurve>();
                            for (int j = 0; j < currentIC.Length; j++)
                            {
                                // jdx is the previous segment, wrapping from segment 0 to the last
                                // one, so the gap between the chain's end and its start is checked
                                // too. Example with 3 segments: j = 0, 1, 2 pairs with jdx = 2, 0,
                                // 1.
                                int jdx = j == 0 ? currentIC.Count() - 1 : j - 1;
                                double dist = currentIC[j].StartPoint.DistanceTo(currentIC[jdx].EndPoint);

                                // A gap wider than dTolerance is left as is. A narrower gap is
                                // closed by moving this segment's start onto the previous
                                // segment's end, which changes Line segments only.
                                if (dist > dTolerance)
                                {
                                    CompositeCurves.Add(currentIC[j]);
                                }
                                else
                                {
                                    CompositeCurves.Add(Modify(currentIC[j], currentIC[jdx].EndPoint, null));
                                }
                            }

                            // we create a CompositeCurve to test if it could be close
                            var tempCC = new CompositeCurve(CompositeCurves);
                            // A composite that the snapping closed is kept and recorded in aAlone,
                            // so a later pair that uses this curve can replace it.
                            if (tempCC.IsClosed)
                            {
                                CurvesClose.Add(aAlone[i] = tempCC);
                                continue;
                            }
                            // the CompositeCurve generated should be close, otherwise we will produce 2 seperate contours
                            currentIC = tempCC.GetIndividualCurves();
                            bool bNotCloseUp = false;
                            // The gaps are measured again on the snapped composite. Without
                            // AddOpenContours, any gap over dTolerance drops the curve. With
                            // AddOpenContours the check can never fail, so the open composite is
                            // kept.
                            for (int j = 0; j < currentIC.Length; j++)
                            {
                                int jdx = j == 0 ? currentIC.Count() - 1 : j - 1;
                                double dist = currentIC[j].StartPoint.DistanceTo(currentIC[jdx].EndPoint);

                                if (dist > dTolerance && !(AddOpenContours))
                                {
                                    bNotCloseUp = true;
                                    break;
                                }
                            }

                            if (!(bNotCloseUp))
                            {
                                // The composite is recorded in aAlone even when IsClosed is false,
                                // so a later pair can still replace it.
                                CurvesClose.Add(aAlone[i] = tempCC);
                            }
                        }

                    }
                    else
                    {
                        // we keep the curve closed
                        CurvesClose.Add(inCurve[i]);
                    }
                }

                // The result is empty, not null, when every curve was open and all of them were
                // dropped.
                return CurvesClose;

            }
            #endregion
            else
            {
                return inCurve;
            }
        }

        /// <summary>
        /// Returns a new Line from pStart to pEnd, where a null point keeps the segment's own end,
        /// and passes the input's EntityData on to it; the input itself is not altered. A null
        /// curve, or any curve whose runtime type is not named exactly Line, is returned as the
        /// same object.
        /// </summary>
        private static ICurve Modify(ICurve inCurve, Point3D pStart, Point3D pEnd)
        {
            ICurve outputCurve = inCurve;
            if (inCurve != null && inCurve.GetType().Name == "Line")
            {
                Point3D sp = (pStart != null) ? pStart : inCurve.StartPoint;
                Point3D ep = (pEnd != null) ? pEnd : inCurve.EndPoint;
                outputCurve = new Line(sp, ep);
                if (outputCurve is Entity && inCurve is Entity)
                {
                    (outputCurve as Entity).EntityData = (inCurve as Entity).EntityData;
                }
            }
            return outputCurve;
        }

        //ultra rapide mais trop simplifié => pas de contrôle sur les points doublés 
        public static List<devDept.Eyeshot.Entities.ICurve> MyGetConnectedCurves(List<JointElement> entitiesList, double gap)
        {
            // Repeatedly takes the first remaining element as a seed and grows a chain at its
            // tail, then at its head, until nothing touches the free end or the two ends meet.
            // Each finished chain becomes one CompositeCurve. Every element is removed from
            // entitiesList as it is used, so the list is empty on return. Returns null when
            // entitiesList starts empty.
            List<devDept.Eyeshot.Entities.ICurve> result = new List<devDept.Eyeshot.Entities.ICurve>();

            List<Point2DOpt> localPoints = new List<Point2DOpt>();
            List<devDept.Eyeshot.Entities.ICurve> localCurves = null;
            byte b;
            Point2DOpt item2;
            int i;
            Point2DOpt item3 = new Point2DOpt(0, 0);
            int tempReject = 0;
            bool flagEnd = false;

            while (entitiesList.Count > 0)
            {
                localPoints = new List<Point2DOpt>();
                localCurves = new List<devDept.Eyeshot.Entities.ICurve>();

                localPoints.Add(entitiesList[0].start);
                localPoints.Add(entitiesList[0].end);
                localCurves.Add(entitiesList[0].Ic);

                entitiesList.RemoveAt(0);
                // b = 0 extends from the last point and b = 1 from the first point. Each pass
                // repeats until a scan finds no touching element.
                for (b = 0; b < 2; b = (byte)(b + 1))
                {
                    bool flag3 = true;
                    while (flag3)
                    {
                        if (b == 0)
                        {
                            item2 = localPoints[localPoints.Count - 1];
                        }
                        else
                        {
                            item2 = localPoints[0];
                        }
                        flag3 = false;
                        // The scan does not stop at a hit, so when several elements touch, the
                        // last one in list order wins. Matching uses X and Y only, comparing
                        // squared distance with gap squared; for example, gap 0.1 accepts squared
                        // distances below 0.01.
                        for (i = 0; i < entitiesList.Count; i++)
                        {
                            Point2DOpt start = entitiesList[i].start;
                            Point2DOpt end = entitiesList[i].end;
                            if ((item2.X - start.X) * (item2.X - start.X) + (item2.Y - start.Y) * (item2.Y - start.Y) < gap * gap)
                            {
                                item3 = end;
                                tempReject = i;
                                flag3 = true;
                                flagEnd = false;
                            }
                            else if ((item2.X - end.X) * (item2.X - end.X) + (item2.Y - end.Y) * (item2.Y - end.Y) < gap * gap)
                            {
                                item3 = start;
                                tempReject = i;
                                flag3 = true;
                                flagEnd = true;
                            }
                        }
                        if (flag3)
                        {
                            if (b == 0)
                            {
                                localPoints.Add(item3);
                                // A curve met by its end at the tail, or by its start at the head,
                                // is reversed in place, which also changes the caller's
                                // JointElement curve. The stored start and end points are not
                                // updated.
                                if (flagEnd) entitiesList[tempReject].Ic.Reverse();
                                localCurves.Add(entitiesList[tempReject].Ic);
                            }
                            else
                            {
                                // Points and curves are inserted at index 0, so both lists stay
                                // ordered from head to tail.
                                localPoints.Insert(0, item3);
                                if (!flagEnd) entitiesList[tempReject].Ic.Reverse();
                                localCurves.Insert(0, entitiesList[tempReject].Ic);
                            }
                            entitiesList.RemoveAt(tempReject);

                            // With more than two points, the chain counts as closed once its first
                            // and last points lie within gap. This ends the current pass, but if
                            // it happens during the tail pass, the head pass (b = 1) still scans
                            // once.
                            if (localPoints.Count > 2 && ((localPoints[0].X - localPoints[localPoints.Count - 1].X) * (localPoints[0].X - localPoints[localPoints.Count - 1].X) +
                                (localPoints[0].Y - localPoints[localPoints.Count - 1].Y) * (localPoints[0].Y - localPoints[localPoints.Count - 1].Y)) < (gap * gap))
                            {
                                flag3 = false;
                            }
                        }
                    }
                }

                if (localCurves != null && localCurves.Count() > 0)
                {
                    CompositeCurve compositeCurve = new CompositeCurve(localCurves, false);
                    result.Add(compositeCurve);
                }

            }

            if (result != null && result.Count > 0)
            {
                return result;
            }
            return null;

        }

        // algo qui enchaine les points en se basant sur l'idée que 2 courbes qui se suivent ont une convexité moindre
        // (quand elle sont concatenées) que des courbes qui ne se succèdent pas


        public static List<devDept.Eyeshot.Entities.ICurve> ExeSelectJointTree(List<JointElement> entitiesList, double toleranceMax)
        {
            // Builds one chain from the first element, attaching at each free end the touching
            // element with the lowest Point2DOpt.Convexite value, and returns the chain's curves
            // in order. Used elements are removed from entitiesList, which must hold at least one
            // element. When the chain stalls, the tolerance rises tenfold per step from 0.001 up
            // to toleranceMax, and each attachment resets it. No curve is reversed.
            System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
            stopwatch.Start();

            List<devDept.Eyeshot.Entities.ICurve> currCompoCurvesList = new List<devDept.Eyeshot.Entities.ICurve>();

            List<Point2DOpt> currPtsList = new List<Point2DOpt>();

            Point2DOpt item2 = new Point2DOpt(0, 0);
            // BestCompoCurveList is a copy of the chain, taken whenever the chain stalls with more
            // points than at any earlier stall. It is returned instead of the current chain when
            // no closed contour is found.
            int BestCompoCCListCount = 0;
            List<devDept.Eyeshot.Entities.ICurve> BestCompoCurveList = null;

            double toleranceIni = 0.001;
            double tolerance = toleranceIni;
            double dist2 = tolerance * tolerance;
            double distCurr = double.MaxValue;
            bool bContourFound = false;
            bool bContourClosed = false;

            // firstCurve marks the seed, so the loop search and the trimming below can keep it in
            // the chain.
            ICurve firstCurve = entitiesList[0].Ic;
            bool bBigBigListMode = false;
            // With more than 5000 elements, each scan stops at the first candidate that lowers the
            // running minimum instead of comparing all candidates.
            if (entitiesList.Count > 5000)
            {
                bBigBigListMode = true;
            }

            #region >> init first points : to start mailing
            currPtsList = new List<Point2DOpt>();
            currPtsList.Add(entitiesList[0].start);
            currPtsList.Add(entitiesList[0].end);
            currCompoCurvesList.Add(entitiesList[0].Ic);

            entitiesList.RemoveAt(0);
            #endregion
            while (!bContourFound)
            {
                #region >> find points connexion at the start of the CompositeCurve (direction = 0) and at the end of the CompositeCurve (direction = 1)
                // direction 0 extends from the last point and scans entitiesList from the back;
                // direction 1 extends from the first point and scans from the front. Each
                // direction keeps attaching until a scan finds nothing or a contour is found.
                for (byte direction = 0; direction < 2 && !bContourFound; direction++) // the third
                {
                    bool bWithContinue = true; // for do to do : while(bWithContinue)
                    while (bWithContinue && !bContourFound) // the 2nd
                    {
                        bWithContinue = false;

                        double convexite;
                        double convexiteMini = 10000000000d;
                        Point2DOpt currPoint0 = new Point2DOpt(0, 0);
                        Point2DOpt currPtRejected = new Point2DOpt(0, 0);
                        ICurve icInit;
                        ICurve icRejected = null;
                        int entitiesListRejectedIndex = -1;

                        if (currPtsList.Count > 1)
                        {
                            if (direction == 0) //first
                            {
                                // currPoint0 and item2 are the chain's last two points, so
                                // Convexite is evaluated on the previous point, the joint and the
                                // candidate's far end.
                                currPoint0 = currPtsList[currPtsList.Count - 2];
                                item2 = currPtsList[currPtsList.Count - 1];
                                for (int i = entitiesList.Count - 1; i >= 0; i--)
                                {
                                    icInit = entitiesList[i].Ic;
                                    Point2DOpt start = entitiesList[i].start;
                                    Point2DOpt end = entitiesList[i].end;

                                    // A candidate touching by its start offers its end as the new
                                    // free end, and one touching by its end offers its start; both
                                    // sides of each element are tested. Only a strictly lower
                                    // Convexite replaces the minimum, so on a tie the candidate
                                    // scanned first is kept.
                                    if (item2.DistanceSquarredTo(start) < dist2)
                                    {
                                        convexite = Point2DOpt.Convexite(currPoint0, item2, end);
                                        if (convexite < convexiteMini)
                                        {
                                            convexiteMini = convexite;
                                            icRejected = icInit;
                                            currPtRejected = end;
                                            entitiesListRejectedIndex = i;
                                            bWithContinue = true;
                                            if (bBigBigListMode)
                                            {
                                                break;
                                            }
                                        }
                                    }

                                    if (item2.DistanceSquarredTo(end) < dist2)
                                    {
                                        convexite = Point2DOpt.Convexite(currPoint0, item2, start);
                                        if (convexite < convexiteMini)
                                        {
                                            convexiteMini = convexite;
                                            icRejected = icInit;
                                            currPtRejected = start;
                                            entitiesListRejectedIndex = i;
                                            bWithContinue = true;
                                            if (bBigBigListMode)
                                            {
                                                break;
                                            }
                                        }

                                    }

                                }
                            }
                            else // second
                            {
                                currPoint0 = currPtsList[1];
                                item2 = currPtsList[0];
                                for (int i = 0; i < entitiesList.Count; i++)
                                {
                                    icInit = entitiesList[i].Ic;
                                    Point2DOpt start = entitiesList[i].start;
                                    Point2DOpt end = entitiesList[i].end;

                                    if (item2.DistanceSquarredTo(start) < dist2)
                                    {
                                        convexite = Point2DOpt.Convexite(currPoint0, item2, end);
                                        if (convexite < convexiteMini)
                                        {
                                            convexiteMini = convexite;
                                            icRejected = icInit;
                                            currPtRejected = end;
                                            entitiesListRejectedIndex = i;
                                            bWithContinue = true;
                                            if (bBigBigListMode)
                                            {
                                                break;
                                            }
                                        }
                                    }

                                    if (item2.DistanceSquarredTo(end) < dist2)
                                    {
                                        convexite = Point2DOpt.Convexite(currPoint0, item2, start);
                                        if (convexite < convexiteMini)
                                        {
                                            convexiteMini = convexite;
                                            icRejected = icInit;
                                            currPtRejected = start;
                                            entitiesListRejectedIndex = i;
                                            bWithContinue = true;
                                            if (bBigBigListMode)
                                            {
                                                break;
                                            }
                                        }
                                    }

                                }

                            }
                        }

                        if (icRejected != null)
                        {
                            if (direction == 0)
                            {
                                currPtsList.Add(currPtRejected);
                                currCompoCurvesList.Add(icRejected);
                            }
                            else
                            {
                                currPtsList.Insert(0, currPtRejected);
                                currCompoCurvesList.Insert(0, icRejected);
                            }
                            entitiesList.RemoveAt(entitiesListRejectedIndex);

                            // A successful attachment drops the tolerance back to 0.001, so the
                            // next joint is first sought at the tightest level.
                            tolerance = toleranceIni;
                            dist2 = tolerance * tolerance;

                            if (currPtsList.Count > 2)
                            {
                                // distCurr keeps the squared gap between the chain's two ends as
                                // of the latest attachment. It stays at double.MaxValue until the
                                // chain has three points.
                                distCurr = currPtsList[0].DistanceSquarredTo(currPtsList[currPtsList.Count - 1]);
                                if (distCurr < dist2) //we have a contour
                                {
                                    bContourFound = true;
                                    bContourClosed = true;
                                }
                            }
                        }

                    }
                }
                #endregion

                // This is also reached after a tolerance rise with no new attachment. The stored
                // end gap is then compared with the larger dist2, so the contour can close at the
                // raised tolerance.
                if (distCurr < dist2) //we have a contour
                {
                    bContourFound = true;
                    if (currPtsList.Count() > 1)
                    {
                        bContourClosed = true;  //contour closed only for more than 1 pt
                    }
                }
                else //we have tried with a higher tolerance
                {
                    // The chain stalled without closing. It is copied if it is longer than at any
                    // earlier stall, and the search is retried with a tenfold tolerance.
                    if (currPtsList.Count > BestCompoCCListCount)
                    {
                        BestCompoCCListCount = currPtsList.Count;
                        BestCompoCurveList = new List<devDept.Eyeshot.Entities.ICurve>(currCompoCurvesList);
                    }

                    // Example with toleranceMax 0.5: searches run at 0.001, 0.01 and 0.1. The next
                    // step, about 1, exceeds 0.5 and leads to the loop search below.
                    tolerance *= 10;
                    if (tolerance <= toleranceMax) // let's find a suitable level of tolerance
                    {
                        dist2 = tolerance * tolerance;
                    }
                    else
                    {
                        // here : the determination of contour is incorrect (from 500 points on, the contour is sure wrong)
                        if (currPtsList.Count > 2 && currPtsList.Count() < 500) // dbg to avoid the case of a gear poor convex glued to a disc
                        {
                            // we test while removing some points data
                            List<Point2DOpt> currPtsListTemp = new List<Point2DOpt>();
                            // The loop search looks for two chain points idxTemp < idxTemp2 that
                            // are closer than toleranceMax and takes the points between them, with
                            // the curves joining them. The sub-chain is kept as the closed contour
                            // only if it contains the seed and spans more than two curves.
                            // Example: in points P0..P6, if P1 lies near P5, the sub-chain is
                            // points P1..P5 with curves 1..4.
                            List<devDept.Eyeshot.Entities.ICurve> currCompoCurvesListTemp = new List<devDept.Eyeshot.Entities.ICurve>();
                            int idxTemp = 0;
                            bool bOverHalfPath = false;

                            foreach (Point2DOpt ptTemp1 in currPtsList)
                            {
                                for (int idxTemp2 = idxTemp + 1; idxTemp2 < currPtsList.Count; idxTemp2++)
                                {
                                    if (ptTemp1.DistanceTo(currPtsList[idxTemp2]) < toleranceMax)
                                    {
                                        for (int idxTemp3 = idxTemp; idxTemp3 <= idxTemp2; idxTemp3++)
                                        {
                                            currPtsListTemp.Add(currPtsList[idxTemp3]);
                                            if (idxTemp3 < idxTemp2)
                                            {
                                                currCompoCurvesListTemp.Add(currCompoCurvesList[idxTemp3]);
                                            }
                                            if (idxTemp3 < idxTemp2 && currCompoCurvesList[idxTemp3] == firstCurve)
                                            {
                                                bOverHalfPath = true;
                                            }

                                        }

                                        if (bOverHalfPath)
                                        {
                                            if (idxTemp2 - idxTemp > 2)
                                            {
                                                if (currPtsListTemp[0].DistanceTo(currPtsListTemp[currPtsListTemp.Count - 1]) < toleranceMax)
                                                {
                                                    currPtsList = currPtsListTemp;
                                                    currCompoCurvesList = currCompoCurvesListTemp;
                                                    bContourClosed = true;
                                                    bContourFound = true;
                                                    break; // we have found it 
                                                }
                                                else
                                                {
                                                    currPtsListTemp = new List<Point2DOpt>();
                                                    currCompoCurvesListTemp = new List<devDept.Eyeshot.Entities.ICurve>();
                                                }
                                            }
                                            else
                                            {
                                                currPtsListTemp = new List<Point2DOpt>();
                                                currCompoCurvesListTemp = new List<devDept.Eyeshot.Entities.ICurve>();
                                            }
                                        }
                                        else
                                        {
                                            currPtsListTemp = new List<Point2DOpt>();
                                            currCompoCurvesListTemp = new List<devDept.Eyeshot.Entities.ICurve>();
                                        }


                                    }
                                }
                                idxTemp++;
                                if (bContourFound)
                                {
                                    break;
                                }
                            }

                            if (!bContourFound)
                            {

                                tolerance = toleranceIni;
                                dist2 = tolerance * tolerance;

                                // When no loop is found, the chain loses one end curve: the tail
                                // unless it is the seed, otherwise the head. The removed curve is
                                // not returned to entitiesList, so growth restarts at 0.001
                                // without it.
                                if (firstCurve != currCompoCurvesList[currCompoCurvesList.Count - 1])
                                {
                                    currPtsList.RemoveAt(currPtsList.Count - 1);
                                    currCompoCurvesList.RemoveAt(currCompoCurvesList.Count - 1);
                                }
                                else if (firstCurve != currCompoCurvesList[0])
                                {
                                    currPtsList.RemoveAt(0);
                                    currCompoCurvesList.RemoveAt(0);
                                }
                            }
                        }
                        // 2012 12 >> stop the search if we reach the limit of tolerance ; it means the contour is probably already OK
                        else
                        {
                            // break to stop the search ; outside we will compare the list currCompoCCList with the list BestCompoCCList
                            // to determpine which algorithm has gived the best result
                            bContourFound = true;
                        }
                    }


                }
            }

            // The elapsed milliseconds are written to the console on every call.
            stopwatch.Stop();
            System.Console.WriteLine(String.Format("SelectElts ElapsedTime = {0}", stopwatch.ElapsedMilliseconds));

            // return the result
            if (BestCompoCurveList != null && BestCompoCurveList.Count() > 0 && !bContourClosed)
            {
                // When the search ended unclosed, this returns the longest stalled copy, which can
                // be longer than the trimmed current chain. A closed search returns the current
                // chain.
                return BestCompoCurveList;
            }
            if (currCompoCurvesList != null && currCompoCurvesList.Count() > 0)
            {
                return currCompoCurvesList;
            }

            return null;
        }

    }
}
