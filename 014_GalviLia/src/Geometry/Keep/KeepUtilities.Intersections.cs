/*
 * Chains 2D joint elements into one contour, tests whether two contours cross or one holds the
 * other, orders curves by enclosed area, and splits composite curves into their pieces while
 * keeping their color. ExeSelectJointTree grows a chain under a widening tolerance. If the chain
 * stays open, it records a defect whose curves go through ReverseOrNotListJointElements and
 * ExplodeListCCurvesInListCurves. InterCtrCtr uses GetComplexiteCurve to choose between the
 * Eyeshot IntersectWith call and the segment-pair test built on CCInterSegSeg, then tests
 * containment with CCPolyContientPoint. Several checks depend on the class-level _Tolerance value.
 */
namespace GalviLia.Geometry.Keep
{
    #region Using
    using GalviLia.Geometry.Data;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Drawing;
    using System.Windows;
    using System.Windows.Controls;
    using devDept.Eyeshot;
    using devDept.Eyeshot.Entities;
    using devDept.Eyeshot.Translators;
    using devDept.Geometry;
    using devDept.Serialization;
    using GalviLia.Geometry.DXF;
    #endregion 
    public partial class KeepUtilities : WorkUnit
    {
        /// <summary>
        /// Grows a chain outward from the first input element by joining elements whose endpoint
        /// lies near either loose end. It returns true when the chain closes within Precision.
        /// JointEltsResult receives the chain as it stands at the end. preciUse receives the widest
        /// tolerance rung used. When the chain stays open and its recorded ends are farther apart
        /// than Precision, a defect is added and the method returns false.
        /// </summary>
        public bool ExeSelectJointTree(List<JointElement> JointEltsInput, ref List<JointElement> JointEltsResult, double PrecisionMin, double Precision, ref double preciUse, ref List<Defect> lstDefauts, bool AllColorsAutorized)
        {
            List<JointElement> Res = new List<JointElement>();
            List<Point2DOpt> _JointEltsPoint;
            byte bExtr;
            Point2DOpt Pt2;
            // This starting value is replaced by the smallest rung squared before the search
            // begins.
            double max = Precision * Precision;
            int i;
            short _Y = -1;
            byte _X = 0;
            bool PolyClosed = false;
            Point3D PtStartErr = new Point3D();
            Point3D PtEndErr = new Point3D();
            // The ladder of joining tolerances is tried in index order. Slot 6 is filled only when
            // Precision exceeds 3. Distances are compared squared against max, so each rung is
            // squared when it is chosen.
            double[] _Tolerances = new double[] { .001, _Tolerance, _RegenTolerance, .5, 1, 2, 0 };  //Les tolérances de regéneration de contours
            if (lstDefauts == null)
            {
                lstDefauts = new List<Defect>();
            }
            // Création de la liste des tolérances pour le contour!!
            if (PrecisionMin < _Tolerances[0]) { _Tolerances[0] = PrecisionMin; }
            // preciUse starts at the smallest rung and only rises as wider rungs are used, so on
            // return it holds the widest one needed.
            preciUse = _Tolerances[0];
            // _Y ends as the last index from 0 to 5 whose rung Precision reaches. For example, if
            // _Tolerance and _RegenTolerance are both at most 1.5, Precision 1.5 gives _Y = 4
            // (rung 1). If Precision is below every rung, _Y stays -1 and no widening ever
            // happens.
            for (_X = 0; _X <= 5; _X++)
            {
                if (Precision >= _Tolerances[_X]) { _Y = _X; }
            }
            // Above 3, one more rung equal to Precision itself is allowed.
            if (Precision > 3)
            {
                _Y = 6;
                _Tolerances[6] = Precision;
            }
            List<List<JointElement>> _JointEltsByColors;
            List<JointElement> _JointEltsByColor = new List<JointElement>();
            string ClickTypeName = (JointEltsInput[0].Ic as Entity).LineTypeName;
            List<JointElement> JointEltsSolidLines = new List<JointElement>();
            // The first input element sets the filter. If it is a solid line, every solid-line
            // element is kept; otherwise only elements with its line type name are kept.
            if (JointEltsInput[0].SolidLine)
            {
                JointEltsSolidLines = JointEltsInput.Where(P => P.SolidLine == true).ToList();
            }
            else
            {
                JointEltsSolidLines = JointEltsInput.Where(P => (P.Ic as Entity).LineTypeName == ClickTypeName).ToList();
            }
            // Grouping by color lets the other colors be appended group by group after the first
            // element's color.
            if (AllColorsAutorized)
                _JointEltsByColors = (JointEltsSolidLines.GroupBy(P => P.Color).Select(P => P.ToList())).ToList();
            else
                _JointEltsByColors = null;

            // Elements of the first element's color are taken from the whole input, and other
            // colors only from the filtered groups. In both branches the first input element
            // matches its own filter and color, so it lands at index 0 and becomes the seed.
            if (AllColorsAutorized)
            {
                foreach (JointElement JE in JointEltsInput)
                {
                    if (JE.Color == JointEltsInput[0].Color)
                    {
                        _JointEltsByColor.Add(JE);
                    }
                }
                foreach (List<JointElement> Li in _JointEltsByColors)
                {
                    foreach (JointElement JE in Li)
                    {
                        if (JE.Color != JointEltsInput[0].Color)
                        {
                           _JointEltsByColor.Add(JE);
                        }
                    }
                }
            }
            else
            {
                foreach (JointElement JE in JointEltsSolidLines)
                {
                    if (JE.Color == JointEltsInput[0].Color)
                    {
                        _JointEltsByColor.Add(JE);
                    }
                }
            }
            Point2DOpt Pt2_Init = new Point2DOpt();
            bool FreezeArret = false;
            int indexPt2 = 0;
            int indexRes = 0;
            List<JointElement> JointEltsResMax = null;
            JointElement JointUsed;
            // JointUsed is the seed. The trimming step below never removes it from the chain.
            JointUsed = _JointEltsByColor[0];
            bool UseFaceMode = false;
            // With more than 5000 candidates, a scan accepts the first match instead of the
            // best-angled one. ConvMax starts at 1E+10, so the first match always improves on it
            // and triggers the break.
            if (_JointEltsByColor.Count > 5000)
            {
                UseFaceMode = true;
            }
            // _JointEltsPoint holds one more point than Res holds elements: points k and k+1 bound
            // Res[k]. The seed is taken out of the pool so it cannot be joined again.
            _JointEltsPoint = new List<Point2DOpt>();
            _JointEltsPoint.Add(_JointEltsByColor[0].start);
            _JointEltsPoint.Add(_JointEltsByColor[0].end);
            Res = new List<JointElement>();
            Res.Add(_JointEltsByColor[0]);
            Color _ColorUsed = _JointEltsByColor[0].Color;
            _JointEltsByColor.RemoveAt(0);
            max = _Tolerances[0] * _Tolerances[0];
            _X = 0;
            // Each round first tries to extend both ends. It then either closes, widens the
            // tolerance, cuts out a sub-loop, trims an end, or stops.
            while (!FreezeArret)
            {
                // bExtr 0 extends the tail and 1 extends the head. Each pass repeats as long as an
                // element was added.
                for (bExtr = 0; bExtr < 2 && !FreezeArret; bExtr++)
                {
                    bool SegAdded = true;
                    while (SegAdded && !FreezeArret)
                    {
                        SegAdded = false;
                        Point2DOpt PtCondiInit = new Point2DOpt();
                        bool CondiInit = false;
                        const double _NbInit = 1E+10;
                        // Among all candidates touching the current end, the one with the smallest
                        // absolute Convexite of (current end, previous point, candidate's far end)
                        // is kept.
                        double Conv2D, ConvMax = _NbInit;
                        if (bExtr == 0)
                        {
                            // The chain always holds at least two points, so the previous point
                            // exists here and in the head pass.
                            if (_JointEltsPoint.Count > 1)
                            {
                                CondiInit = true;
                                PtCondiInit = _JointEltsPoint[(int)_JointEltsPoint.Count - 2];
                            }
                            Pt2 = _JointEltsPoint[(int)_JointEltsPoint.Count - 1];
                            // The tail scan runs downward and the test is strict, so ties keep the
                            // highest index. The head scan runs upward, so ties keep the lowest.
                            for (i = _JointEltsByColor.Count - 1; i >= 0; i--)
                            {
                                JointElement JointElt = _JointEltsByColor[i];
                                // Vérifier la possibilité de raccord grâce à l'enchainement de points
                                if ((Pt2.X - JointElt.start.X) * (Pt2.X - JointElt.start.X) + (Pt2.Y - JointElt.start.Y) * (Pt2.Y - JointElt.start.Y) < max)
                                {
                                    if (CondiInit) //Angle > 90°
                                    {
                                        // Pt2: courant, PtCondiInit : au dessus et Ctr.end : nouveau choix
                                        Conv2D = Math.Abs(Convexite(Pt2, PtCondiInit, JointElt.end));
                                        if (Conv2D < ConvMax)
                                        {
                                            ConvMax = Conv2D;
                                            Pt2_Init = JointElt.end;
                                            indexPt2 = i;
                                            SegAdded = true;
                                            if (UseFaceMode) { break; }
                                        }
                                    }
                                }
                                if ((Pt2.X - JointElt.end.X) * (Pt2.X - JointElt.end.X) + (Pt2.Y - JointElt.end.Y) * (Pt2.Y - JointElt.end.Y) < max)
                                {
                                    if (CondiInit) //Angle > 90° 
                                    {
                                        // Pt2: courant, PtCondiInit (au dessus), Ctr.start (nouveau choix)   
                                        Conv2D = Math.Abs(Convexite(Pt2, PtCondiInit, JointElt.start));
                                        if (Conv2D < ConvMax)
                                        {
                                            ConvMax = Conv2D;
                                            Pt2_Init = JointElt.start;
                                            indexPt2 = i;
                                            SegAdded = true;
                                            if (UseFaceMode) { break; }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (_JointEltsPoint.Count > 1)
                            {
                                CondiInit = true;
                                PtCondiInit = _JointEltsPoint[1];
                            }
                            Pt2 = _JointEltsPoint[0];
                            for (i = 0; i < _JointEltsByColor.Count; i++)
                            {
                                JointElement JointElt = _JointEltsByColor[i];

                                // The head pass uses the same squared-distance and Convexite
                                // rules, mirrored onto point 0 and point 1.
                                if ((Pt2.X - JointElt.start.X) * (Pt2.X - JointElt.start.X) + (Pt2.Y - JointElt.start.Y) * (Pt2.Y - JointElt.start.Y) < max)
                                {
                                    Conv2D = Math.Abs(Convexite(Pt2, PtCondiInit, JointElt.end));
                                    if (Conv2D < ConvMax)
                                    {
                                        ConvMax = Conv2D;
                                        Pt2_Init = JointElt.end;
                                        indexPt2 = i;
                                        SegAdded = true;
                                        if (UseFaceMode) { break; }
                                    }
                                }
                                if ((Pt2.X - JointElt.end.X) * (Pt2.X - JointElt.end.X) + (Pt2.Y - JointElt.end.Y) * (Pt2.Y - JointElt.end.Y) < max)
                                {
                                    //    Condition sur l'angle
                                    Conv2D = Math.Abs(Convexite(Pt2, PtCondiInit, JointElt.start));
                                    if (Conv2D < ConvMax)
                                    {
                                        ConvMax = Conv2D;
                                        Pt2_Init = JointElt.start;
                                        indexPt2 = i;
                                        SegAdded = true;
                                        if (UseFaceMode) { break; }
                                    }
                                }
                            }
                        }
                        // The point and the element are added at the same end so the two lists
                        // stay aligned.
                        if (SegAdded == true)
                        {
                            if (bExtr == 0)
                            {
                                _JointEltsPoint.Add(Pt2_Init);
                                Res.Add(_JointEltsByColor[indexPt2]);
                            }
                            else
                            {
                                _JointEltsPoint.Insert(0, Pt2_Init);
                                Res.Insert(0, _JointEltsByColor[indexPt2]);
                            }
                            // The joined element leaves the pool, so no element appears twice in
                            // the chain.
                            _JointEltsByColor.RemoveAt(indexPt2);
                            // Si contour déjà formé
                            if (_JointEltsPoint.Count > 2)
                            {
                                // During growth, closure is checked against _Tolerance. After both
                                // passes, it is checked against Precision.
                                if (_JointEltsPoint[0].DistanceTo(_JointEltsPoint[(int)_JointEltsPoint.Count - 1]) < _Tolerance)
                                {
                                    // Afacon pour une vrai cloture du contour !!
                                    Point2DOpt Ptmodif = new Point2DOpt(_JointEltsPoint[(int)_JointEltsPoint.Count - 1].X, _JointEltsPoint[(int)_JointEltsPoint.Count - 1].Y);
                                    _JointEltsPoint[(int)_JointEltsPoint.Count - 1] = Ptmodif;
                                    FreezeArret = true;
                                }
                            }
                            // Every accepted element drops back to the strictest rung, so a
                            // widened tolerance bridges only one gap at a time.
                            _X = 0;
                            max = _Tolerances[0] * _Tolerances[0];
                        }
                    }
                }
                // Both ends are stuck, or the chain has closed. Ends closer than Precision count
                // as a closed contour.
                if (_JointEltsPoint[0].DistanceTo(_JointEltsPoint[(int)_JointEltsPoint.Count - 1]) < Precision)
                {
                    FreezeArret = true;
                    //Le contour est Fermé sur lui même.
                    if (_JointEltsPoint.Count > 1)
                    {
                        PolyClosed = true;
                    }
                }
                else
                {
                    // This keeps a copy of the longest chain seen so far, measured in points,
                    // along with its two loose ends for the defect report.
                    if (_JointEltsPoint.Count > indexRes)
                    {
                        indexRes = _JointEltsPoint.Count;
                        JointEltsResMax = new List<JointElement>(Res);
                        PtStartErr.X = _JointEltsPoint[0].X;
                        PtStartErr.Y = _JointEltsPoint[0].Y;
                        PtEndErr.X = _JointEltsPoint[(int)_JointEltsPoint.Count - 1].X;
                        PtEndErr.Y = _JointEltsPoint[(int)_JointEltsPoint.Count - 1].Y;
                    }
                    FreezeArret = false;
                    // The next, wider rung is tried. The chain is kept, and the loop grows it
                    // again.
                    _X += 1;
                    if (_X <= _Y)
                    {
                        max = _Tolerances[_X] * _Tolerances[_X];
                        if (_Tolerances[_X] > preciUse)
                        {
                            preciUse = _Tolerances[_X];
                        }
                    }
                    //' Sinon décochage avant de prendre contact avec boucle
                    //' Et zoom sur zone non bouclée pour décocher cause de non boucle

                    //' Oblige le choix en fonction de Top-Bottom-Left-Right !!
                    else if ((_JointEltsPoint.Count > 2) && (_JointEltsPoint.Count < 500))
                    {
                        // Once the rungs are used up, a chain of 3 to 499 points is searched for a
                        // sub-loop that closes on itself.
                        List<Point2DOpt> _PointsTP = new List<Point2DOpt>();
                        List<JointElement> _JointEltsTP = new List<JointElement>();
                        int p = 0;
                        bool FlagLastSeg = false;
                        // For each point p, a later point j within Precision marks a loop. For
                        // example, with points P0 to P5 where P4 lies near P1, p = 1 and j = 4
                        // collect points P1 to P4 and elements Res[1] to Res[3].
                        foreach (Point2DOpt ptCtr in _JointEltsPoint)
                        {
                            // Regarde si Pt existe dans la liste courante pour enlever ce qui tourne en rond, c'est à dire les lignes
                            // formées à la suite
                            for (int j = p + 1; j < _JointEltsPoint.Count; j++)
                            {
                                if (ptCtr.DistanceTo(_JointEltsPoint[j]) < Precision)
                                {
                                    //' Permet de garder que au près la répète des lignes "fautive"
                                    //' sinon on ne récupère que la dernière qui est unique
                                    //' et du coup, on perd le contour
                                    FlagLastSeg = false;
                                    // Points p to j are collected along with the j - p elements
                                    // between them, and the code notes whether the seed is among
                                    // those elements.
                                    for (int itemp = p; itemp <= j; itemp++)
                                    {
                                        _PointsTP.Add(_JointEltsPoint[itemp]);
                                        if (itemp < j)
                                        {
                                            _JointEltsTP.Add(Res[itemp]);
                                        }
                                        //  'Si les lignes tournent-elles sans intersection avec la ligne courante
                                        //   'il faut éviter le 1er élément!!
                                        if (itemp < j && Res[itemp] == JointUsed)
                                        {

                                            FlagLastSeg = true;
                                        }
                                    }
                                    if (FlagLastSeg)
                                    {
                                        // A sub-loop replaces the chain only if it contains the
                                        // seed and has at least three elements.
                                        if (j - p > 2)
                                        {
                                            if (_PointsTP[0].DistanceTo(_PointsTP[(int)_PointsTP.Count - 1]) < Precision)
                                            {
                                                _JointEltsPoint = _PointsTP;
                                                Res = _JointEltsTP;
                                                PolyClosed = true;
                                                FreezeArret = true;
                                            }
                                            else
                                            {
                                                _PointsTP = new List<Point2DOpt>();
                                                _JointEltsTP = new List<JointElement>();
                                            }
                                        }
                                        else
                                        {
                                            _PointsTP = new List<Point2DOpt>();
                                            _JointEltsTP = new List<JointElement>();
                                        }
                                    }
                                    else
                                    {
                                        _PointsTP = new List<Point2DOpt>();
                                        _JointEltsTP = new List<JointElement>();
                                    }
                                }
                            }
                            // The scan stops at the first accepted sub-loop.
                            p += 1;
                            if (FreezeArret)
                            {
                                break;
                            }
                        }
                        // non récupérable
                        if (!FreezeArret)
                        {
                            // No sub-loop was found. The search goes back to the strictest rung
                            // and drops the tail element, or the head element if the tail is the
                            // seed. The dropped element does not go back to the pool, so it cannot
                            // be chosen again.
                            _X = 0;
                            max = _Tolerances[0] * _Tolerances[0];
                            // decochage seg libre pour une possible condition comblée
                            if (JointUsed != Res[(int)Res.Count - 1])
                            {
                                _JointEltsPoint.RemoveAt(_JointEltsPoint.Count - 1);
                                Res.RemoveAt(Res.Count - 1);
                            }
                            else if (JointUsed != Res[0])
                            {
                                _JointEltsPoint.RemoveAt(0);
                                Res.RemoveAt(0);
                            }
                        }
                    }
                    else
                    {
                        // A chain of two points or of 500 or more points is not searched for
                        // sub-loops, and the chain is left open.
                        FreezeArret = true;
                    }
                }
            }
            // The current chain is returned even when it is open. The defect below shows the
            // longest chain instead.
            JointEltsResult = Res;
            // PtStartErr and PtEndErr stay at the origin when no open chain was ever recorded, so
            // the distance test is false.
            if (!PolyClosed && PtStartErr.DistanceTo(PtEndErr) > Precision)
            {
                // Defect type 100 holds the two loose ends and the longest chain's curves. These
                // are exploded and, when there is more than one piece, rebuilt as a single
                // CompositeCurve.
                Defect Def = default(Defect);
                Def.DefectType = 100;
                Def.listDots = new List<Point3D>();
                Def.listDots.Add(PtStartErr);
                Def.listDots.Add(PtEndErr);
                List<ICurve> _curves = ReverseOrNotListJointElements(JointEltsResMax, Precision);
                Def.curves = new List<ICurve>();
                ExplodeListCCurvesInListCurves(ref _curves);
                // Reproduire le contour non bouclé
                if (_curves.Count > 1)
                    Def.curves.Add(new CompositeCurve(_curves.ToList(), true));
                else if (_curves.Count > 0)
                    Def.curves.Add(_curves[0]);

                lstDefauts.Add(Def);
                return false;
            }
            else
                return PolyClosed;
        }
        //returns the "complexity" of a curve by examining the number of knots or the number of curves in a composite curve
        public long GetComplexiteCurve(InfoCtr Ctr)
        {
            // Determine the 'complexity' of the curve
            long iCompl = 0;

            // CompositeCurves
            if (Ctr.curve is CompositeCurve)
            {
                // Count the knots in each curve in the composite curve
                foreach (ICurve curT in Ctr.curve.GetIndividualCurves())
                {
                    // Each NURBS piece counts its knot vector length, and any other piece counts
                    // 1. For example, a composite of an 8-knot curve and two lines scores 10.
                    if (curT is Curve)
                        iCompl += (curT as Curve).KnotVector.Length;
                    else
                        iCompl += 1; // Mais assume a straight line
                }
            }
            // Curves
            else if (Ctr.curve is Curve)
                iCompl += (Ctr.curve as Curve).KnotVector.Length;
            // Anything else (LinearPaths are already abstracted to Lines)
            else
                iCompl += 1; // Mais assume a straight line

            // The score only gates the choice of intersection method in InterCtrCtr.
            return iCompl;
        }
        //returns True if the specified infocurves intersect
        public bool InterInfoCtrInfoCtr(InfoCtr CtrA, InfoCtr CtrB)
        {
            //Un point d'intersection sera rechecher en vérifiant par segment de courbe du contour A s'il coupe un segment de contour B
            //Pour chaque segments de courbes on vérifie dans un premier temps leur boite englobante si elle est compatible avec l'autre segment
            //puis on utilise la fonction CCInterSegSeg pour calculer l'intersection si il y en a une.
            Point2DOpt Int;
            Int = new Point2DOpt();
            // Every segment of A is tested against every segment of B, so the cost grows with the
            // product of the two segment counts.
            foreach (Seg segA in CtrA.Segs)
            {
                Seg Seg2DA = segA;
                foreach (Seg segB in CtrB.Segs)
                {
                    Seg Seg2DB = segB;
                    // A cheap bounding-box overlap on both axes rules out most pairs before
                    // CCInterSegSeg runs. Only a result of 2, a crossing within both segments,
                    // counts.
                    if (Math.Min(Seg2DA.pt1.Y, Seg2DA.pt2.Y) <= Math.Max(Seg2DB.pt1.Y, Seg2DB.pt2.Y) && Math.Min(Seg2DB.pt1.Y, Seg2DB.pt2.Y) <= Math.Max(Seg2DA.pt1.Y, Seg2DA.pt2.Y)
                        && Math.Min(Seg2DA.pt1.X, Seg2DA.pt2.X) <= Math.Max(Seg2DB.pt1.X, Seg2DB.pt2.X)
                        && Math.Min(Seg2DB.pt1.X, Seg2DB.pt2.X) <= Math.Max(Seg2DA.pt1.X, Seg2DA.pt2.X)
                        && CCInterSegSeg(Seg2DA.pt1, Seg2DA.pt2, Seg2DB.pt1, Seg2DB.pt2, ref Int) == 2)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        //returns 1 if the specified infocurves intersect, 2 if CtrB lies inside CtrA, otherwise 0
        public int InterCtrCtr(InfoCtr CtrA, InfoCtr CtrB, ref Point3D[] oPts, bool TestOpenCtrsForInclude, bool PFArtist)
        {
            // Contours whose bounding boxes do not overlap can neither cross nor contain each
            // other.
            if (CtrA.boxmin.X > CtrB.boxmax.X || CtrB.boxmin.X > CtrA.boxmax.X || CtrA.boxmin.Y > CtrB.boxmax.Y || CtrB.boxmin.Y > CtrA.boxmax.Y)
                return 0;

            // When PFArtist is set, the crossing test is skipped and only containment is checked.
            if (!PFArtist)
            {
                long iComplA, iComplB;
                iComplA = GetComplexiteCurve(CtrA);
                iComplB = GetComplexiteCurve(CtrB);

                // For example, scores of 120 and 90 give 10800, which is above 10000, so the
                // segment test runs and oPts is left unchanged.
                if ((iComplA * iComplB) > 10000)
                {
                    if (InterInfoCtrInfoCtr(CtrA, CtrB))
                        return 1;
                }
                else
                {
                    // Only this path fills oPts with the intersection points.
                    oPts = CtrA.curve.IntersectWith(CtrB.curve);
                    if (oPts.Length > 0)
                        return 1;

                }
            }
            // Only CtrB inside CtrA is detected, so the order of the arguments matters.
            if (CtrB.Segs.Count > 0)
            {
                // Containment is tested when the caller asks for it for open contours, or when
                // both contours close within _Tolerance.
                if (TestOpenCtrsForInclude || ((CtrA.curve.StartPoint.DistanceTo(CtrA.curve.EndPoint) < _Tolerance)
                    && (CtrB.curve.StartPoint.DistanceTo(CtrB.curve.EndPoint) < _Tolerance)))
                {
                    // The counter stops the loop after the seventh failed start point, so at most
                    // seven points of CtrB are tested.
                    int i = 0;
                    // On pourrait regarder avec _Tolérance si d'autres points des segments sont compris dans CtrA mais gain de temps!!
                    foreach (Seg curS in CtrB.Segs)
                    {
                        // So avec Pt1
                        if (this.CCPolyContientPoint(CtrA.Segs, curS.pt1, true))
                        {
                            return 2;
                        }
                        // Trop de temps
                        else if (i++ > 5) break;
                    }
                    return 0;
                }
            }
            return 0;
        }
        /// <summary>
        /// Z is dropped and the 2D overload does the test.
        /// </summary>
        private bool CCPolyContientPoint(List<Seg> ListSeg, Point3D Pt, bool SurBord)
        {
            // Point2DOpt is a struct, so its fields can be set without new.
            Point2DOpt _Pt;
            _Pt.X = Pt.X;
            _Pt.Y = Pt.Y;
            return CCPolyContientPoint(ListSeg, _Pt, SurBord);
        }
        /// <summary>
        /// A point counts as inside only if both it and the point shifted up by _Tolerance pass an
        /// even-odd ray cast. The ray runs toward increasing X against the polygon's segments.
        /// </summary>
        private bool CCPolyContientPoint(List<Seg> ListSeg, Point2DOpt Pt, bool SurBord)
        {
            bool toReturn = false;
            bool keepReturn;

            foreach (Seg _Seg in ListSeg)
            {
                Seg _Seg2D = _Seg;
                if (SurBord)
                {
                    // The half-open Y range counts a vertex shared by two segments once. It also
                    // skips horizontal segments, so the division never has a zero denominator.
                    // Each crossing to the right of the point flips the parity.
                    if (((_Seg2D.pt2.Y <= Pt.Y) && (Pt.Y < _Seg2D.pt1.Y) || (_Seg2D.pt1.Y <= Pt.Y) && (Pt.Y < _Seg2D.pt2.Y))
                        && (Pt.X < (_Seg2D.pt1.X - _Seg2D.pt2.X) * (Pt.Y - _Seg2D.pt2.Y) / (_Seg2D.pt1.Y - _Seg2D.pt2.Y) + _Seg2D.pt2.X))
                        toReturn = !toReturn;
                }
                else
                {
                    // Without SurBord, segments whose two X values are equal are skipped as well.
                    if (((_Seg2D.pt2.Y <= Pt.Y) && (Pt.Y < _Seg2D.pt1.Y) || (_Seg2D.pt1.Y <= Pt.Y) && (Pt.Y < _Seg2D.pt2.Y))
                        && (_Seg2D.pt1.X - _Seg2D.pt2.X != 0)
                        && (Pt.X < (_Seg2D.pt1.X - _Seg2D.pt2.X) * (Pt.Y - _Seg2D.pt2.Y) / (_Seg2D.pt1.Y - _Seg2D.pt2.Y) + _Seg2D.pt2.X))
                        toReturn = !toReturn;
                }
            }
            // The first result is kept while the second pass recounts from false.
            keepReturn = toReturn;
            if (toReturn)
            {
                toReturn = false;
            }

            // The same count is repeated with the point raised by _Tolerance. For example, a point
            // lying less than _Tolerance below a horizontal top edge rises above it and fails.
            foreach (Seg _Seg in ListSeg)
            {
                Seg _Seg2D = _Seg;
                if (SurBord)
                {
                    if (((_Seg2D.pt2.Y <= Pt.Y + _Tolerance) && (Pt.Y + _Tolerance < _Seg2D.pt1.Y) || (_Seg2D.pt1.Y <= Pt.Y + _Tolerance) && (Pt.Y + _Tolerance < _Seg2D.pt2.Y))
                        && (Pt.X < (_Seg2D.pt1.X - _Seg2D.pt2.X) * (Pt.Y + _Tolerance - _Seg2D.pt2.Y) / (_Seg2D.pt1.Y - _Seg2D.pt2.Y) + _Seg2D.pt2.X))
                    {
                        toReturn = !toReturn;
                    }
                }
                else
                {
                    if (((_Seg2D.pt2.Y <= Pt.Y + _Tolerance) && (Pt.Y + _Tolerance < _Seg2D.pt1.Y) || (_Seg2D.pt1.Y <= Pt.Y + _Tolerance) && (Pt.Y + _Tolerance < _Seg2D.pt2.Y))
                        && (_Seg2D.pt1.X - _Seg2D.pt2.X != 0)
                        && (Pt.X < (_Seg2D.pt1.X - _Seg2D.pt2.X) * (Pt.Y + _Tolerance - _Seg2D.pt2.Y) / (_Seg2D.pt1.Y - _Seg2D.pt2.Y) + _Seg2D.pt2.X))
                    {
                        toReturn = !toReturn;
                    }
                }
            }
            // The shifted test failing returns false. Otherwise the unshifted result is returned.
            if (toReturn == false) { return false; }
            return keepReturn;
        }
        /// <summary>
        /// This solves P11 + i2·p1 = P21 + i1·p2. It returns 0 for near-parallel lines (res
        /// unchanged), 1 when the lines meet outside either segment, and 2 when the meeting point
        /// lies on both segments, ends included. For example, (0,0)-(2,0) and (1,-1)-(1,1) give val
        /// 4, i1 0.5, i2 0.5, res (1,0), and return 2.
        /// </summary>
        private int CCInterSegSeg(Point2DOpt P11, Point2DOpt P12, Point2DOpt P21, Point2DOpt P22, ref Point2DOpt res)
        {
            double val, i1, i2;
            Point2DOpt p1 = new Point2DOpt();
            Point2DOpt p2 = new Point2DOpt();
            p1.X = P12.X - P11.X;
            p1.Y = P12.Y - P11.Y;
            p2.X = P22.X - P21.X;
            p2.Y = P22.Y - P21.Y;
            //Calcul du produit mixte P1P2 
            val = p1.X * p2.Y - p1.Y * p2.X;
            //Si |P1P2| < 0.000001 alors on a un problème de paralèlisme 
            if (Math.Abs(val) < 1e-6)
                return 0;
            //Calcul d'abscisse curviligne 
            i1 = ((P21.X - P11.X) * p1.Y - (P21.Y - P11.Y) * p1.X) / val;
            // i2 is found by dividing by the larger component of p1, which keeps the divisor away
            // from zero.
            if (Math.Abs(p1.X) > Math.Abs(p1.Y))
                i2 = (P21.X - P11.X + p2.X * i1) / p1.X;
            else
                i2 = (P21.Y - P11.Y + p2.Y * i1) / p1.Y;
            res = new Point2DOpt();
            res.X = (P11.X + p1.X * i2);
            res.Y = (P11.Y + p1.Y * i2);
            // The 1e-6 parallel threshold applies to an unnormalized cross product, so it scales
            // with the segment lengths.
            if (i2 >= 0 && i2 <= 1 && i1 >= 0 && i1 <= 1)
                return 2;
            return 1;
        }

        /// <summary>
        /// Returns open curves first in their input order, then closed curves from smallest to
        /// largest enclosed area. OrderBy is stable, so equal areas keep their input order.
        /// </summary>
        public List<ICurve> SortICurveListBySurface(List<ICurve> Curves)
        {
            List<Entity> OrderedClosedCurves = new List<Entity>();
            List<Entity> OtherCurves = new List<Entity>();
            foreach (ICurve _Curve in Curves)
            {
                // A curve is closed when its ends lie within _Tolerance.
                if (IsClosed(_Curve, _Tolerance))
                {
                    OrderedClosedCurves.Add(_Curve as Entity);
                }
                else
                {
                    OtherCurves.Add(_Curve as Entity);
                }
            }
            // Area comes from the entity's Vertices through the shoelace formula in PolygonArea.
            OrderedClosedCurves = OrderedClosedCurves.OrderBy(A => PolygonArea(A.Vertices)).ToList();
            List<ICurve> FinalResult = new List<ICurve>();
            foreach (Entity Curve in OtherCurves)
            {
                FinalResult.Add(Curve as ICurve);
            }
            foreach (Entity Curve in OrderedClosedCurves)
            {
                FinalResult.Add(Curve as ICurve);
            }
            return FinalResult;
        }
        private bool IsClosed(ICurve curve, double precision)
        {
            if (curve.StartPoint.DistanceTo(curve.EndPoint) < precision)
            { return true; }
            return false;
        }
        /// <summary>
        /// This is the shoelace formula over vertices 0 to n-2. The last vertex is assumed to
        /// repeat the first and is never read.
        /// </summary>
        private double PolygonArea(Point3D[] oCont)
        {// Nombre de points de la polyligne fermée

            if (oCont.Length < 3)
                return 0;

            // Calcul la surface de la polyligne fermée
            double doTot1 = 0;
            double doTot2 = 0;
            // For example, the square (0,0),(1,0),(1,1),(0,1),(0,0) gives doTot1 = 2 and doTot2 =
            // 0, so the area is 1. A vertex array with fewer than 3 entries returns 0.
            for (int j = 0; j < oCont.Length - 2; j++)
                doTot1 += oCont[j].X * oCont[j + 1].Y;
            doTot1 += oCont[oCont.Length - 2].X * oCont[0].Y;
            for (int j = 0; j < oCont.Length - 2; j++)
                doTot2 += oCont[j + 1].X * oCont[j].Y;
            doTot2 += oCont[0].X * oCont[oCont.Length - 2].Y;
            return Math.Abs(0.5 * (doTot1 - doTot2));
        }
        public System.Drawing.Color GetEntityColor(object iObj)
        {

            // By-layer colors are resolved through Model.Layers, and every other method returns
            // the entity's own Color. An argument that is not an Entity leaves ent null, and the
            // property read throws.
            Entity ent = iObj as Entity;
            // Test du mode de coloriage      
            if (ent.ColorMethod == colorMethodType.byLayer)
                return Model.Layers[ent.LayerName].Color;
            else if (ent.ColorMethod == colorMethodType.byEntity)
                return ent.Color;
            else
                return ent.Color;
        }
        /// <summary> Eclaté les Courbes éventuellement composite </summary>
        public List<ICurve> ExplodeCCurveInListCurves(ICurve iCurve)
        {
            // Récupération de la couleur d'origine pour récupèrer les éléments issus d'éventuels éclatements(polygon par exemple)
            Color oColorAvant = GetEntityColor(iCurve);

            // Explode de la courbe
            List<ICurve> oListCurve = iCurve.GetIndividualCurves().ToList();
                // On modifie la couleur dans le cas où il y a eu un éventuel explode
                foreach (devDept.Eyeshot.Entities.Entity ent in oListCurve)
                {
                    // Each piece gets the parent's resolved color and is set to by-entity, so it
                    // keeps the visible color once detached from the parent.
                    ent.Color = oColorAvant;
                    ent.ColorMethod = colorMethodType.byEntity;
                }
            return oListCurve;
        }
        /// <summary> Eclaté les Courbes éventuellement composites </summary>
        public void ExplodeListCCurvesInListCurves(ref List<ICurve> LstCurves)
        {
            // The loop runs backward, so pieces inserted at index i land in the part already
            // visited. Nested composites inside a piece are therefore not exploded again.
            for (int i = LstCurves.Count - 1; i >= 0; i--)
            {
                if (LstCurves[i] is CompositeCurve)
                {
                    // For example, with [L, CC(a,b,c), M] at i = 1, removing CC and inserting
                    // gives [L, a, b, c, M], in the parent's order and at its place.
                    CompositeCurve Cc = (CompositeCurve)(object)LstCurves[i];
                    // On recupère la couleur du parent
                    Color oColorAvant = GetEntityColor(Cc);
                    // On enlève le parent
                    LstCurves.Remove(Cc);
                    int iIndex = i;
                    foreach (ICurve cur in Cc.GetIndividualCurves())
                    {
                        (cur as Entity).Color = oColorAvant;
                        (cur as Entity).ColorMethod = colorMethodType.byEntity;
                        LstCurves.Insert(iIndex++, cur); // ++ après et non avant
                    }
                }
                else if (LstCurves[i] is LinearPath)
                {
                    // LinearPath pieces take the path's stored Color directly, not a by-layer
                    // resolved one.
                    LinearPath Cc = (LinearPath)(object)LstCurves[i];
                    LstCurves.Remove(Cc);
                    int iIndex = i;
                    foreach (ICurve cur in Cc.GetIndividualCurves())
                    {
                        (cur as Entity).Color = Cc.Color;
                        (cur as Entity).ColorMethod = colorMethodType.byEntity;
                        LstCurves.Insert(iIndex++, cur); // ++ après et non avant
                    }
                }
            }

        }

        /// <summary>
        /// The line type is looked up in the given model by name. A name missing from LineTypes is
        /// not handled here.
        /// </summary>
        public bool IsContinuous(Model DevDeptModel, ICurve curve)
        {
            string Name = (curve as Entity).LineTypeName;
            // The line type is looked up by the entity's line type name. A line type with an empty
            // pattern counts as continuous.
            if (DevDeptModel.LineTypes[Name].Pattern.Length == 0) return true;
            else return false;
        }
        /// <summary>
        /// This does the same lookup for an entity passed directly.
        /// </summary>
        public bool IsContinuous(Model DevDeptModel, Entity ent)
        {
            string Name = ent.LineTypeName;
            if (DevDeptModel.LineTypes[Name].Pattern.Length == 0) return true;
            else return false;
        }

    }
}
