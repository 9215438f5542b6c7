/*
 * Cuts a picked curve and the constraint entities around it at their shared intersections, so that
 * a contour can be followed node by node. The constructor projects the click point onto the curve
 * to get param. CalcInters then fills lstCtrInter with the crossings of nearby entities in Ctrs,
 * after cutting circles and arcs at their quadrant points, and SortByParams orders those crossings
 * along the curve. ListNextCtrInter and GetNextCandidat pick the next node and the entity to
 * follow from it, and CutAtParam splits the curves there. Ctrs is shared and changed in place, and
 * param, lstCtrInter and CurrentCurv must stay consistent, which is why every reversal reprojects
 * and resorts.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalviLia.Geometry.CurveConverters
{
    /// <summary>
    /// when we click on a curve, the curve is cutted to all intersections with the constructive entitites
    /// </summary>
    internal class CtrAuto
    {
        /// <summary>
        /// Distance under which two points count as the same; it is also the box-overlap margin and
        /// the margin for dropping intersections in CutAtParam.
        /// </summary>
        readonly private static double _Tolerance = 0.01;
        /// <summary>
        /// Chord tolerance passed to every Regen of a new or split entity.
        /// </summary>
        readonly private static double _RegenTolerance = 0.1;
        /// <summary>
        /// Same object as CurrentCurv, seen as an Entity; CutAtParam replaces the two together.
        /// </summary>
        public Entity CurrentEntity;
        public ICurve CurrentCurv;
        /// <summary>
        /// Click point; param is its projection parameter on CurrentCurv and must be recomputed
        /// after any reversal.
        /// </summary>
        public Point3D ptOn;
        public double param;
        /// <summary>
        /// Intersections with constraint entities; they are only in parameter order after
        /// SortByParams.
        /// </summary>
        public List<InterPtParam> lstCtrInter;
        /// <summary>
        /// ptStart and ptFin are set only by CutAtParam.
        /// </summary>
        public Point3D ptStart;
        public Point3D ptFin;

        /// <summary>
        /// iSelEntity : graphic entity of the curve
        /// iPtInit : approximate position of the modified point
        /// on sort avec lstCtrInter : une liste des intersections avec les containts (droite, point, vecteur tg)
        /// </summary>
        /// <param name="iCurrentEntity"></param>
        /// <param name="iPtInit"></param>
        public CtrAuto(Entity iCurrentEntity, Point3D iPtInit)
        {
            // Cloned so that later changes to the caller's point do not move ptOn; param is taken
            // from the projection onto the picked curve, and the intersection list stays empty
            // until CalcInters.
            ptOn = iPtInit.Clone() as Point3D;
            CurrentEntity = iCurrentEntity;
            // With an entity that is not an ICurve this is null, and the Project call below
            // throws.
            CurrentCurv = CurrentEntity as ICurve;
            lstCtrInter = new List<InterPtParam>();
            CurrentCurv.Project(ptOn, out param);
        }

        /// <summary>
        /// Leaves every field null or zero, so CurrentCurv and the list must be set before any
        /// method that uses them.
        /// </summary>
        public CtrAuto() { }

        /// <summary>
        /// Snaps an angle within 1e-6 of 0, π/2, π, 3π/2 or 2π to that exact value; for example,
        /// 1.5707968 becomes π/2, and any other value is left unchanged.
        /// </summary>
        public void AjustAngle(ref double at0)
        {
            if (Math.Abs(at0) < 0.000001) at0 = 0;
            if (Math.Abs(at0 - Math.PI / 2) < 0.000001) at0 = Math.PI / 2;
            if (Math.Abs(at0 - Math.PI) < 0.000001) at0 = Math.PI;
            if (Math.Abs(at0 - 3 * Math.PI / 2) < 0.000001) at0 = 3 * Math.PI / 2;
            if (Math.Abs(at0 - 2 * Math.PI) < 0.000001) at0 = 2 * Math.PI;
        }

        /// <summary>
        /// Replaces a full circle in Ctrs with four quarter arcs copying its display properties,
        /// and returns false with no change for non-circles and arcs. oArcSel becomes the quarter
        /// whose [t0,t1) holds paramClick; for example, 2.0 lies in [π/2,π), the second quarter. A
        /// value outside 0..2π leaves oArcSel unchanged, and newParamClick is always paramClick.
        /// </summary>
        public bool CutCircle(Entity iCircleEntity, ref List<Entity> Ctrs, double paramClick, ref Entity oArcSel, out double newParamClick)
        {
            newParamClick = paramClick;
            if (!(iCircleEntity is Circle) || iCircleEntity is Arc)
                return false;
            Arc aArc = new Arc((iCircleEntity as Circle).Center, (iCircleEntity as Circle).Radius, 0, Math.PI / 2);
            Entity aARC = aArc;
            CopyProperties(ref aARC, iCircleEntity);
            Ctrs.Add(aARC);
            aARC.Regen(_RegenTolerance);
            if (newParamClick >= aArc.Domain.t0 && newParamClick < aArc.Domain.t1)
                oArcSel = aARC;
            aArc = new Arc((iCircleEntity as Circle).Center, (iCircleEntity as Circle).Radius, Math.PI / 2, Math.PI);
            aARC = aArc;
            CopyProperties(ref aARC, iCircleEntity);
            Ctrs.Add(aARC);
            aARC.Regen(_RegenTolerance);
            if (newParamClick >= aArc.Domain.t0 && newParamClick < aArc.Domain.t1)
                oArcSel = aARC;
            aArc = new Arc((iCircleEntity as Circle).Center, (iCircleEntity as Circle).Radius, Math.PI, 3 * Math.PI / 2);
            aARC = aArc;
            CopyProperties(ref aARC, iCircleEntity);
            Ctrs.Add(aARC);
            aARC.Regen(_RegenTolerance);
            if (newParamClick >= aArc.Domain.t0 && newParamClick < aArc.Domain.t1)
                oArcSel = aARC;
            aArc = new Arc((iCircleEntity as Circle).Center, (iCircleEntity as Circle).Radius, 3 * Math.PI / 2, 2 * Math.PI);
            aARC = aArc;
            CopyProperties(ref aARC, iCircleEntity);
            Ctrs.Add(aARC);
            aARC.Regen(_RegenTolerance);
            if (newParamClick >= aArc.Domain.t0 && newParamClick < aArc.Domain.t1)
                oArcSel = aARC;
            // The original is removed after the quarters are appended, so Ctrs grows by three.
            Ctrs.Remove(iCircleEntity);
            return true;
        }

        /// <summary>
        /// Overload with click parameter 0 that throws away the selected piece: circles go to
        /// CutCircle and always report true, arcs go to the splitting overload, and anything else
        /// returns false.
        /// </summary>
        public bool CutArc(Entity iarcEntity, ref List<Entity> Ctrs)
        {
            double d = 0;
            Entity oArcSel = null;
            if (!(iarcEntity is Arc) && (iarcEntity is Circle))
            {
                CutCircle(iarcEntity, ref Ctrs, 0, ref oArcSel, out d);
                return true;
            }
            else if (!(iarcEntity is Arc))
                return false;
            else
                return CutArc(iarcEntity, ref Ctrs, 0, ref oArcSel, out d);
        }

        /// <summary>
        /// Splits the arc at the four axis points, center ± radius along X and along Y, built at Z
        /// 0. If that yields more than one piece, the arc in Ctrs is replaced by the pieces and
        /// true is returned; otherwise Ctrs is untouched and false is returned.
        /// </summary>
        public bool CutArc(Entity iarcEntity, ref List<Entity> Ctrs, double paramClick, ref Entity oArcSel, out double newParamClick)
        {
            Arc aArc = (iarcEntity as Arc);
            bool bok = false;
            Interval inI = aArc.Domain;
            Interval inD = aArc.Domain;
            newParamClick = paramClick;
            List<Point3D> lstPt = new List<Point3D>();
            lstPt.Add(new Point3D(aArc.Center.X - aArc.Radius, aArc.Center.Y, 0));
            lstPt.Add(new Point3D(aArc.Center.X + aArc.Radius, aArc.Center.Y, 0));
            lstPt.Add(new Point3D(aArc.Center.X, aArc.Center.Y - aArc.Radius, 0));
            lstPt.Add(new Point3D(aArc.Center.X, aArc.Center.Y + aArc.Radius, 0));
            ICurve[] ca;
            (iarcEntity as ICurve).SplitBy(lstPt, out ca);
            // One piece means no split point fell inside the arc.
            bok = ca.Count() > 1;
            newParamClick = paramClick;
            if (bok)
            {
                // Removed before the pieces are added, so the original and its pieces are never
                // both in the list.
                Ctrs.Remove(iarcEntity);
                // Default selection is the first piece, replaced below by the piece whose domain
                // holds paramClick.
                oArcSel = ca[0] as Entity;
                for (int i = 0; i < ca.Count(); i++)
                {
                    Entity aARC = ca[i] as Entity;
                    CopyProperties(ref aARC, iarcEntity);
                    Ctrs.Add(aARC);
                    aARC.Regen(_RegenTolerance);
                    // The bounds are swapped when the original arc's domain runs downward.
                    if (aArc.Domain.IsIncreasing)
                    {
                        if (newParamClick >= (ca[i] as Arc).Domain.t0 && newParamClick < (ca[i] as Arc).Domain.t1)
                            oArcSel = aARC;
                    }
                    else
                    {
                        if (newParamClick >= (ca[i] as Arc).Domain.t1 && newParamClick < (ca[i] as Arc).Domain.t0)
                            oArcSel = aARC;
                    }
                }
                return bok;
            }
            return bok;
        }

        /// <summary>
        /// si le point est à une extremité on peut avoir un sens unique
        /// if only point on left or cecc_arc on right of point
        /// </summary>
        /// <returns></returns>
        public List<InterPtParam> justOneChoice()
        {
            // With the click within _Tolerance of the first sorted intersection, only the forward
            // direction is open, so the nearest nodes ahead are returned. Fewer than two
            // intersections, or a click at neither end, gives null. The list must already be
            // sorted.
            if (lstCtrInter.Count() >= 2)
            {
                if (Math.Abs(param - lstCtrInter[0].param) < _Tolerance)
                    return ListNextCtrInter(1);
                else if (Math.Abs(param - lstCtrInter[lstCtrInter.Count() - 1].param) < _Tolerance)
                {
                    // Same steps as Reverse(): the former last intersection becomes the first one,
                    // so the forward search then looks away from the click end.
                    CurrentCurv.Reverse();
                    CurrentCurv.Project(ptOn, out param);
                    foreach (InterPtParam oCtr in lstCtrInter)
                        CurrentCurv.Project(oCtr.pt, out oCtr.param);
                    SortByParams();
                    return ListNextCtrInter(1);
                }             
            }
            return null;
        }

        public bool DisjointBoxes(Entity ent1, Entity ent2, double epsil)
        {
            // Missing boxes are computed before comparing.
            if (ent1.BoxMax == null)
            { ent1.Regen(_RegenTolerance); }
            if (ent2.BoxMax == null)
            { ent2.Regen(_RegenTolerance); }
            // Only X and Y are compared, so entities separated only along Z count as overlapping;
            // true means the boxes are apart by more than epsil on some axis.
            if (ent1.BoxMin.X > ent2.BoxMax.X + epsil || ent1.BoxMin.Y > ent2.BoxMax.Y + epsil || ent2.BoxMin.X > ent1.BoxMax.X + epsil || ent2.BoxMin.Y > ent1.BoxMax.Y + epsil)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// on inverse le sens du segment
        /// </summary>
        /// <returns></returns>
        public void Reverse()
        {
            // Reversing changes the parameterization, so param and every stored param are
            // reprojected and resorted; without this, NextCtrInter would compare stale values.
            CurrentCurv.Reverse();
            CurrentCurv.Project(ptOn, out param);
            foreach (InterPtParam oCtr in lstCtrInter)
                CurrentCurv.Project(oCtr.pt, out oCtr.param);
            SortByParams();
        }

        public void CalcInters(ref List<Entity> Ctrs)
        {
            // Rebuilds the list from scratch, unsorted.
            lstCtrInter = new List<InterPtParam>();
            ICurve oCompos;
            // Short stubs, a thousandth of the end tangent long, extend the curve before its start
            // and past its end so that crossings right at an end are still found by IntersectWith.
            Line lin0 = new Line(CurrentCurv.StartPoint - CurrentCurv.StartTangent / 1000, CurrentCurv.StartPoint);
            Line lin1 = new Line(CurrentCurv.EndPoint, CurrentCurv.EndPoint + CurrentCurv.EndTangent / 1000);
            List<ICurve> lstCurv = new List<ICurve>();
            lstCurv.Add(lin0);
            lstCurv.Add(CurrentCurv);
            lstCurv.Add(lin1);
            OptimizeCurve.ExplodeListCCurvesInListCurves(ref lstCurv);
            oCompos = new CompositeCurve(lstCurv);
            (oCompos as Entity).Regen(_RegenTolerance);
            for (int i = 0; i < Ctrs.Count(); i++)
            {
                ICurve aCurv = Ctrs[i] as ICurve;
                // Reference comparison that skips the current curve itself.
                if (aCurv != CurrentCurv)
                { 
                    // Prefilter against CurrentCurv's own box with a _Tolerance margin, not
                    // against the extended composite.
                    if (!DisjointBoxes(aCurv as Entity, CurrentCurv as Entity, _Tolerance))
                    {
                        // CutArc removes Ctrs[i] and appends the pieces, so the next element
                        // shifts into index i; i-- keeps it from being skipped. The appended
                        // pieces are visited later in this same loop and passed through CutArc
                        // again, and the loop only moves on when it reports false.
                        if (CutArc(Ctrs[i], ref Ctrs))
                            i--;
                        else
                        {
                            // Intersections are taken with the extended composite, but Add
                            // projects them onto CurrentCurv itself.
                            Point3D[] pts = oCompos.IntersectWith(aCurv);
                            if (pts.Length > 0)
                                Add(Ctrs[i], pts);
                            else
                            {
                                // Fallback when nothing crosses: an end of CurrentCurv within
                                // _Tolerance of either end of the other curve is recorded, each
                                // end at most once. For example, a segment starting at
                                // CurrentCurv's start adds CurrentCurv.StartPoint.
                                List<Point3D> lstInters = new List<Point3D>();
                                if (CurrentCurv.StartPoint.DistanceTo(aCurv.StartPoint) < _Tolerance)
                                    lstInters.Add(CurrentCurv.StartPoint.Clone() as Point3D);
                                else if (CurrentCurv.StartPoint.DistanceTo(aCurv.EndPoint) < _Tolerance)
                                    lstInters.Add(CurrentCurv.StartPoint.Clone() as Point3D);

                                if (CurrentCurv.EndPoint.DistanceTo(aCurv.StartPoint) < _Tolerance)
                                    lstInters.Add(CurrentCurv.EndPoint.Clone() as Point3D);
                                else if (CurrentCurv.EndPoint.DistanceTo(aCurv.EndPoint) < _Tolerance)
                                    lstInters.Add(CurrentCurv.EndPoint.Clone() as Point3D);

                                if (lstInters.Count() > 0)
                                {
                                    pts = lstInters.ToArray();
                                    Add(Ctrs[i], pts);
                                }
                            }
                        }
                    }
                }
            }
        }

        public void Add(Entity iInterEntity, Point3D[] InterPts)
        {
            foreach (Point3D oPt in InterPts)
            {
                Double aParam;
                // Each point is projected onto CurrentCurv and appended; the same entity can
                // appear several times.
                CurrentCurv.Project(oPt, out aParam);
                lstCtrInter.Add(new InterPtParam(iInterEntity, oPt, aParam));
            }
        }

        public void SortByParams()
        {
            // OrderBy is stable, so entries with equal parameters keep their insertion order.
            lstCtrInter = lstCtrInter.OrderBy(P => P.param).ToList();
        }

        /// <param name="sens"> if sens >0 delete next cont intersection</param>
        public bool DeleteNextCtrInter(int sens)
        {
            // Forward removes the first entry in list order whose param is strictly greater than
            // param, and backward removes the last entry below it; this is the nearest one only
            // when the list is sorted. There is no epsilon here, unlike NextCtrInter. The loop
            // returns right after Remove, so the enumeration is never continued. The result tells
            // whether anything was removed.
            if (sens > 0)
            {
                foreach (InterPtParam oCtr in lstCtrInter)
                {
                    if (oCtr.param > param)
                    {
                        lstCtrInter.Remove(oCtr);
                        return true;
                    }
                }
            }
            else
            {
                for (int n = (lstCtrInter.Count() - 1); n >= 0; n--)
                {
                    InterPtParam oCtr = lstCtrInter[n];
                    if (oCtr.param < param)
                    {
                        lstCtrInter.Remove(oCtr);
                        return true;
                    }
                }
            }
            return false;
        }

        public InterPtParam NextCtrInter(int sens)
        {
            if (sens > 0)
            {
                foreach (InterPtParam oCtr in lstCtrInter)
                {
                    // The 1e-6 margin skips an intersection lying at the click itself; null means
                    // there is nothing in that direction.
                    if (oCtr.param > param + 0.000001)
                    {
                        return oCtr;
                    }
                }
            }
            else
            {
                for (int n = (lstCtrInter.Count() - 1); n >= 0; n--)
                {
                    InterPtParam oCtr = lstCtrInter[n];
                    if (oCtr.param < param - 0.000001)
                    {
                        return oCtr;
                    }
                }
            }
            return null;
        }

        public List<InterPtParam> ListNextCtrInter(int sens)
        {
            // MaxValue marks that the nearest node is not found yet; while it holds, the else-if
            // cannot match.
            double aParam = double.MaxValue;
            List<InterPtParam> lstCtr = new List<InterPtParam>();            
            if (sens > 0)
            {
                foreach (InterPtParam oCtr in lstCtrInter)
                {
                    // The first entry beyond param in the chosen direction fixes aParam, and later
                    // entries within 1e-6 of it join, so every constraint meeting at that node is
                    // returned. For example, sorted params 1,3,3,5 with param 2 going forward give
                    // both entries at 3. The result is empty when nothing lies ahead.
                    if (oCtr.param > param + 0.000001 && aParam == double.MaxValue)
                    {
                        aParam = oCtr.param;
                        lstCtr.Add(oCtr);
                    }
                    else if (Math.Abs(oCtr.param - aParam) < 0.000001)
                    {
                        lstCtr.Add(oCtr);
                    }
                }
            }
            else
            {
                for (int n = (lstCtrInter.Count() - 1); n >= 0; n--)
                {
                    InterPtParam oCtr = lstCtrInter[n];
                    if (oCtr.param < param - 0.000001 && aParam == double.MaxValue)
                    {
                        aParam = oCtr.param;
                        lstCtr.Add(oCtr);
                    }
                    else if (Math.Abs(oCtr.param - aParam) < 0.000001)
                    {
                        lstCtr.Add(oCtr);
                    }
                }
            }
            return lstCtr;
        }

        /// <summary>
        /// get a InterPtParam next candidat chosen
        /// </summary>
        /// <param name="Ctrs"></param>
        /// <returns></returns>
        public InterPtParam GetNextCandidat(ref List<Entity> Ctrs)
        {
            double aParam;
            // Candidates are the constraints meeting at the nearest node ahead.
            List<InterPtParam> lstCandidates = ListNextCtrInter(1);
            if (lstCandidates.Count() == 0)
                return null;
            CurrentCurv.Project(lstCandidates[0].pt, out aParam);

            Vector3D VectorCurv = CurrentCurv.TangentAt(aParam);            
            VectorCurv.Negate();
            // The reference direction is the reversed end tangent of CurrentCurv from
            // VectorEndTgt, which replaces the vector computed on the two lines above.
            VectorCurv = VectorEndTgt(CurrentCurv);
            foreach (InterPtParam oCandidate in lstCandidates)
            {
                // Each candidate gets a child CtrAuto starting at the node. A curve ending there
                // is reversed first so that it leaves from the node, and Reverse acts on the
                // object held in Ctrs.
                if (oCandidate.curve.EndPoint.DistanceTo(oCandidate.pt) < _Tolerance)
                {
                    oCandidate.curve.Reverse();
                    oCandidate.ctrAuto = new CtrAuto(oCandidate.entity, oCandidate.curve.StartPoint);
                }
                else if (oCandidate.curve.StartPoint.DistanceTo(oCandidate.pt) < _Tolerance)
                {
                    oCandidate.ctrAuto = new CtrAuto(oCandidate.entity, oCandidate.curve.StartPoint);
                }
                else
                    oCandidate.ctrAuto = new CtrAuto(oCandidate.entity, oCandidate.pt);
                // The child builds and sorts its own intersections against the current Ctrs, which
                // can cut arcs in that list.
                oCandidate.ctrAuto.CalcInters(ref Ctrs);
                oCandidate.ctrAuto.SortByParams();
            }
            // Walks backwards so that removals do not shift unvisited candidates; a candidate with
            // no intersection ahead is a dead end and its entity is also dropped from Ctrs.
            for (int i = (lstCandidates.Count() - 1); i >= 0; i--)
            {
                InterPtParam oCandidate = lstCandidates[i];
                if (oCandidate.ctrAuto.NextCtrInter(1) == null)
                {
                    lstCandidates.Remove(oCandidate);
                    Ctrs.Remove(oCandidate.entity);
                }
            }
            double minimum = double.MaxValue;
            double maximum = 0;
            InterPtParam ochoice = null;
            if (lstCandidates.Count() == 0)
                return null;
            else if (lstCandidates.Count() == 1)
                return lstCandidates[0];
            else
            {
                InterPtParam ochoiceNeg = null;
                ochoice = null;
                // Picks the smallest non-negative signed angle, or, if all angles are negative,
                // the most negative one. For example, angles 0.4, 1.2 and -0.3 give 0.4, while
                // -0.2 and -1.5 give -1.5.
                foreach (InterPtParam oCandidate in lstCandidates)
                {
                    double dd = AngleVecCurv(VectorCurv, oCandidate.curve, oCandidate.pt);
                    if (dd >= 0)
                    {
                        if (dd < minimum)
                        {
                            minimum = dd;
                            ochoice = oCandidate;
                        }
                    }
                    else if (dd< maximum)
                    {
                        maximum = dd;
                        ochoiceNeg = oCandidate;
                    }
                }
                if (ochoice==null)
                    ochoice = ochoiceNeg;
                return ochoice;
            }
        }

        public void CutAtParam(ref List<InterPtParam> lstPtP, ref List<Entity> Ctrs, int sens)
        {
            // lstPtP must be non-empty; its first entry supplies the node's param and point, and
            // all entries are taken to be at that node.
            double aParam = lstPtP[0].param;
            Point3D aPt = lstPtP[0].pt;
            List<InterPtParam> lstPtPbis = new List<InterPtParam>();
            double minL = 0;
            CurrentCurv.GetParamFromLength(0, ref minL);
            double maxL = 0;
            CurrentCurv.GetParamFromLength(CurrentCurv.Length(), ref maxL);
            // A node at either end of the parameter range, such as param equal to maxL, leaves
            // nothing to split.
            if (aParam > (minL + 0.000001) && aParam < (maxL - 0.000001))
            {
                ICurve c0;
                ICurve c1;
                CurrentCurv.SplitAt(aParam, out c0, out c1);
                (c0 as Entity).Regen(_RegenTolerance);
                (c1 as Entity).Regen(_RegenTolerance);
                // Both halves replace the curve in Ctrs. sens 1 keeps the part before the node,
                // any other value keeps the part after it, and the discarded half is recorded as a
                // new entry at the node.
                Ctrs.Remove(CurrentEntity);
                Entity eCurv0 = c0 as Entity;
                CopyProperties(ref eCurv0, CurrentEntity);
                Ctrs.Add(eCurv0);
                Entity eCurv1 = c1 as Entity;
                CopyProperties(ref eCurv1, CurrentEntity);
                Ctrs.Add(eCurv1);
                if (sens == 1)
                {
                    CurrentCurv = c0;
                    CurrentEntity = eCurv0;
                    ptFin = c0.EndPoint;
                    InterPtParam ptParami = new InterPtParam(eCurv1, aPt, aParam);
                    lstPtPbis.Add(ptParami);
                }
                else
                {
                    CurrentCurv = c1;
                    CurrentEntity = eCurv1;
                    // Here ptFin is the start of the kept piece and ptStart its end.
                    ptFin = c1.StartPoint;
                    ptStart = c1.EndPoint;
                    InterPtParam ptParami = new InterPtParam(eCurv0, aPt, aParam);
                    lstPtPbis.Add(ptParami);
                }
            }
            foreach (InterPtParam ptPi in lstPtP) // gère les autres points aussi
            {
                // A crossing curve ending at the node is reversed so that it starts there; one
                // already starting there is left alone. Otherwise it is split at the node, and
                // both halves are oriented to start there.
                if (ptPi.curve.EndPoint.DistanceTo(ptPi.pt) < _Tolerance)
                    ptPi.curve.Reverse();
                else if (ptPi.curve.StartPoint.DistanceTo(ptPi.pt) > _Tolerance)
                {
                    double paramSegt;
                    ptPi.curve.Project(ptPi.pt, out paramSegt);
                    ICurve c0bis;
                    ICurve c1bis;
                    ptPi.curve.SplitAt(paramSegt, out c0bis, out c1bis);
                    (c0bis as Entity).Regen(_RegenTolerance);
                    (c1bis as Entity).Regen(_RegenTolerance);
                    Entity eCurv0bis = c0bis as Entity;
                    CopyProperties(ref eCurv0bis, ptPi.entity);
                    Entity eCurv1bis = c1bis as Entity;
                    CopyProperties(ref eCurv1bis, ptPi.entity);
                    if (c0bis.StartPoint.DistanceTo(ptPi.pt) > _Tolerance)
                    {
                        c0bis.Reverse();
                    }
                    if (c1bis.StartPoint.DistanceTo(ptPi.pt) > _Tolerance)
                    {
                        c1bis.Reverse();
                    }
                    // The halves replace the crossing entity; this entry now points to the first
                    // half, and the second half becomes a new entry.
                    Ctrs.Remove(ptPi.entity);
                    Ctrs.Add(eCurv0bis);
                    Ctrs.Add(eCurv1bis);
                    ptPi.entity = eCurv0bis;
                    ptPi.curve = c0bis;
                    // The new entry carries the node's param on CurrentCurv, not a param on the
                    // crossing curve.
                    InterPtParam ptParami = new InterPtParam(eCurv1bis, aPt, aParam);
                    lstPtPbis.Add(ptParami);
                }
            }
            // Intersections past the cut parameter on the discarded side are dropped; the new
            // pieces' entries are appended unsorted, all with the node's parameter.
            for (int n = (lstCtrInter.Count() - 1); n >= 0; n--)
            {
                if (sens == 1 ? lstCtrInter[n].param > aParam + _Tolerance : lstCtrInter[n].param < aParam - _Tolerance)
                {
                    lstCtrInter.RemoveAt(n);
                }
            }
            lstCtrInter.AddRange(lstPtPbis);
            lstPtP.AddRange(lstPtPbis);
        }

        /// <summary>
        /// sens + signe de la normale en ptInter
        /// </summary>
        /// <param name="Vect"></param>
        /// <param name="curv2"></param>
        /// <param name="ptInter"></param>
        /// <returns></returns>
        public int SensVecCurv(Vector3D Vect, ICurve curv2, Point3D ptInter)
        {
            // Sign of the Z of Vect × tangent of curv2 at ptInter: +1 means the tangent turns
            // counterclockwise from Vect in XY, -1 clockwise, and 0 parallel.
            double aParam;
            curv2.Project(ptInter, out aParam);
            Vector3D v2 = curv2.TangentAt(aParam);
            v2.Normalize();
            Vector3D ve2 = Vector3D.Cross(Vect, v2);
            // For an arc that is parallel to Vect, the center-to-point radius replaces the
            // tangent, so the sign tells which side the arc bends.
            if (Math.Abs(ve2.Z) < 0.000001 && curv2 is Arc)
            {
                v2 = Vector3D.Subtract(ptInter, (curv2 as Arc).Center);
                ve2 = Vector3D.Cross(Vect, v2);
            }
            return Math.Sign(ve2.Z);
        }

        public Entity CopyProperties(ref Entity NewEntity, Entity EntRef)
        {
            // Color, line type and layer are copied, and RegenMode is set to CompileOnly; the same
            // entity is returned.
            NewEntity.Color = EntRef.Color;
            NewEntity.ColorMethod = EntRef.ColorMethod;
            NewEntity.LineTypeMethod = EntRef.LineTypeMethod;
            NewEntity.LineTypeName = EntRef.LineTypeName;
            NewEntity.LayerName = EntRef.LayerName;
            NewEntity.RegenMode = regenType.CompileOnly;
            return NewEntity;
        }

        /// <summary>
        /// angle entre le vecteur principal du curseur et
        /// le vecteur tangent au contour en "ptInter"
        /// </summary>
        /// <param name="vClick"></param>
        /// <param name="curve"></param>
        /// <param name="ptInter"></param>
        /// <returns></returns>
        public double AngleVecCurv(Vector3D vClick, ICurve curve, Point3D ptInter)
        {
            // Signed angle between vClick and the curve's tangent at ptInter, in [-π, π]. It is
            // negated when the turn is clockwise in XY, except within 1e-6 of 0 or π, where it
            // stays positive.
            double aParam;
            curve.Project(ptInter, out aParam);
            Vector3D v2;
            if (curve is Arc)
            {
                v2 = curve.TangentAt(aParam);
            }
            else
            {
                v2 = curve.TangentAt(aParam);
            }
            v2.Normalize();
            vClick.Normalize();

            double ddd = Vector3D.AngleBetween(v2, vClick);
            Vector3D ve2 = Vector3D.Cross(vClick, v2);
            double tol = 0.000001;
            // A looser parallel test applies when CurrentCurv is an arc.
            if (CurrentCurv is Arc)
                tol = 0.002;
            if (Math.Abs(ve2.Z) < tol && curve is Arc)
            {
                // An arc nearly parallel to vClick has its tangent tilted toward the center at
                // 1000:1, about 0.001 rad, so the sign reflects which way the arc curves, and a
                // tangent line and a tangent arc no longer tie.
                Vector3D v3 = Vector3D.Subtract((curve as Arc).Center, ptInter);
                v3.Normalize();
                v2 = v2 * 1000;
                v2 += v3;
                v2.Normalize();
                ddd = Vector3D.AngleBetween(v2, vClick);
                ve2 = Vector3D.Cross(vClick, v2);
                if (ve2.Z < 0)
                    ddd = -ddd;
            }
            else
                if (ve2.Z < 0 && ddd > 0.000001 && ddd < Math.PI - 0.000001)
                ddd = -ddd;
            return ddd;
        }

        private Vector3D VectorStartTgt(ICurve curve)
        {
            // Unit start tangent; for an arc it is tilted toward the center by the same 1000:1
            // weighting, about 0.001 rad.
            Vector3D v2 = curve.StartTangent;
            v2.Normalize();
            if (curve is Arc)
            {
                Vector3D v3 = Vector3D.Subtract((curve as Arc).Center, curve.StartPoint);
                v3.Normalize();
                v2 = v2 * 1000;
                v2 += v3;
                v2.Normalize();
            }
            return v2;
        }

        /// <summary>
        /// ICurve.EndTangent doesn't return the good tangent for an arc
        /// </summary>
        /// <param name="curve"></param>
        /// <returns></returns>
        private Vector3D VectorEndTgt(ICurve curve)
        {
            // Unit end tangent negated so that it points back along the curve from its end; arcs
            // get the same small tilt toward the center.
            Vector3D v2 = curve.EndTangent;
            v2.Normalize();
            v2.Negate();
            if (curve is Arc)
            {
                Vector3D v3 = Vector3D.Subtract((curve as Arc).Center, curve.EndPoint);
                v3.Normalize();
                v2 = v2 * 1000;
                v2 += v3;
                v2.Normalize();
            }
            return v2;
        }
    }
}
