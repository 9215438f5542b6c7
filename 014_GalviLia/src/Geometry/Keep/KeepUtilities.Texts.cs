/*
 * Geometry helpers for a drawing held in Model. They split joint elements into quadrants around
 * the centre of their combined bounding box. They simplify curve lists by merging consecutive
 * collinear lines and by turning nearly flat arcs into lines. They also recognise small closed
 * triangles of three lines. The two text collectors read Model.Entities and add the text entities
 * they accept to LstOtherEltPart: one keeps marking-coloured texts inside an outer contour, the
 * other keeps texts whose content starts with a configured prefix.
 */
using ColorsMapping;
using devDept.Eyeshot.Entities;
using GalviLia.Geometry;
using GalviLia.Geometry.CurveConverters;
using GalviLia.Geometry.Data;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using devDept.Geometry;
using devDept.Eyeshot;

namespace GalviLia.Geometry.Keep
{
    public partial class KeepUtilities : WorkUnit
    {
        /// <summary>
        /// Splits LstJE by the midlines of its overall bounding box. lstBordGrid gets the elements
        /// whose box straddles either midline, and the four returned lists get the elements lying
        /// wholly on one side of both midlines. Each element therefore lands in exactly one of the
        /// five lists. For example, if the boxes span X from 0 to 10, midX is 5, and a box from X 4
        /// to 6 goes to lstBordGrid. Every Ic must be an Entity, otherwise the cast yields null and
        /// the bounds access fails. An empty input gives five empty lists.
        /// </summary>
        public List<List<JointElement>> GridList(List<JointElement> LstJE, ref List<JointElement> lstBordGrid)
        {

            double minX = double.MaxValue;
            double minY = double.MaxValue;
            double maxX = double.MinValue;
            double maxY = double.MinValue;
            foreach (JointElement ntmp in LstJE)
            {
                Entity tmpEntityTBB = ntmp.Ic as Entity;
                minX = Math.Min(minX, tmpEntityTBB.BoxMin.X);
                maxX = Math.Max(maxX, tmpEntityTBB.BoxMax.X);
                minY = Math.Min(minY, tmpEntityTBB.BoxMin.Y);
                maxY = Math.Max(maxY, tmpEntityTBB.BoxMax.Y);
            }
            double largeur = maxX - minX;
            double hauteur = maxY - minY;
            lstBordGrid = new List<JointElement>();
            // Straddling means BoxMax is past the midline while BoxMin is at or before it. This is
            // exactly the case the four quadrant filters below exclude.
            lstBordGrid = LstJE.Where(X => (((X.Ic as Entity).BoxMax.X > (largeur / 2.0 + minX) && (X.Ic as Entity).BoxMin.X <= (largeur / 2.0 + minX)) || ((X.Ic as Entity).BoxMax.Y > (hauteur / 2.0 + minY) && (X.Ic as Entity).BoxMin.Y <= (hauteur / 2.0 + minY)))).ToList();
            List<JointElement> LstBigElt = LstJE.Where(X => (X.Ic as Entity).BoxMax.X <= (largeur / 2.0 + minX) && (X.Ic as Entity).BoxMax.Y <= (hauteur / 2.0 + minY)).ToList();
            List<JointElement> LstBasElt = LstJE.Where(X => (X.Ic as Entity).BoxMax.X <= (largeur / 2.0 + minX) && (X.Ic as Entity).BoxMin.Y > (hauteur / 2.0 + minY)).ToList();
            List<JointElement> LstLeftElt = LstJE.Where(X => (X.Ic as Entity).BoxMin.X > (largeur / 2.0 + minX) && (X.Ic as Entity).BoxMax.Y <= (hauteur / 2.0 + minY)).ToList();
            List<JointElement> LstRightElt = LstJE.Where(X => (X.Ic as Entity).BoxMin.X > (largeur / 2.0 + minX) && (X.Ic as Entity).BoxMin.Y > (hauteur / 2.0 + minY)).ToList();
            return (new List<List<JointElement>>() { LstBigElt, LstBasElt, LstLeftElt, LstRightElt });
        }
        /// <summary>
        /// When both the last curve in lstCA and the incoming curve are lines, this tests whether
        /// they are collinear within iPrecision. It does so by measuring how far the incoming start
        /// point lies from the chord running from the last line's start to the incoming end. If
        /// they are collinear, the incoming line is stretched back to the last line's start, and
        /// the last line is dropped so that the incoming one replaces both.
        /// </summary>
        private void CASuppAlignedLine(object tmpNewEntPrec, ref List<ICurve> lstCA, double iPrecision)
        {
            if (lstCA.Count > 0 && tmpNewEntPrec is Line && lstCA[lstCA.Count - 1] is Line)
            {
                Line linetmp = new Line(lstCA[lstCA.Count - 1].StartPoint, (tmpNewEntPrec as ICurve).EndPoint);
                //Find the closest point of linetmp for (newCurveEntTO as ICurve).StartPoint
                linetmp.ClosestPointTo((tmpNewEntPrec as ICurve).StartPoint, out double u);
                Point3D Pntlinetmp = linetmp.PointAt(u);
                // Only X and Y of the start point are copied, so Z keeps the incoming line's
                // value.
                if (Pntlinetmp.DistanceTo((tmpNewEntPrec as ICurve).StartPoint) <= iPrecision)
                {
                    (tmpNewEntPrec as ICurve).StartPoint.X = lstCA[lstCA.Count - 1].StartPoint.X;
                    (tmpNewEntPrec as ICurve).StartPoint.Y = lstCA[lstCA.Count - 1].StartPoint.Y;
                    lstCA.RemoveAt(lstCA.Count - 1);
                }
            }
        }
        /// <summary>
        /// Walks the list backwards with wrap-around, visiting [0], then [n-1] down to [1]. Each
        /// line is compared with the curve visited just before it. When two lines meet at a
        /// straight angle, the surviving line is stretched over the other and the other is removed.
        /// Because newCurveEnt becomes the stretched line, a run of several collinear lines
        /// collapses into one.
        /// </summary>
        private void CleanAlignedLines(ref List<ICurve> LstCurves)
        {
            ICurve newCurveEnt = null;
            ICurve tmpNewEnt;
            bool removeFirst = false;
            for (int i = LstCurves.Count() + 1; --i > 0;)
            {
                if (i == LstCurves.Count())
                {
                    tmpNewEnt = LstCurves[0];
                }
                else
                {
                    tmpNewEnt = LstCurves[i];
                }
                if (newCurveEnt != null && tmpNewEnt is Line && newCurveEnt is Line)
                {
                    double angl;
                    // Decides which end joins: if tmpNewEnt's end is nearer newCurveEnt's start,
                    // tmpNewEnt comes first along the path; otherwise newCurveEnt comes first.
                    if (tmpNewEnt.EndPoint.DistanceTo(newCurveEnt.StartPoint) < newCurveEnt.EndPoint.DistanceTo(tmpNewEnt.StartPoint))
                    {
                        angl = OptimizeCurve.Convexite(newCurveEnt.StartPoint, tmpNewEnt.StartPoint, newCurveEnt.EndPoint);
                        // The Convexite result at the shared vertex is reduced modulo 2π and
                        // compared with π. A gap under 0.0017 rad (about 0.1 degree) counts as
                        // straight.
                        angl = Math.Abs(Math.PI - OptimizeCurve.GModulo(angl, 2.0 * Math.PI));
                        if (angl < 0.0017)
                        {
                            tmpNewEnt.EndPoint.X = newCurveEnt.EndPoint.X;
                            tmpNewEnt.EndPoint.Y = newCurveEnt.EndPoint.Y;
                            // Removing index 0 during the loop would shift the indices still to be
                            // visited, so its removal is deferred until after the loop.
                            if (newCurveEnt == LstCurves[0]) removeFirst = true;
                            else LstCurves.Remove(newCurveEnt);
                        }
                    }
                    else
                    {
                        angl = OptimizeCurve.Convexite(tmpNewEnt.StartPoint, newCurveEnt.StartPoint, tmpNewEnt.EndPoint);
                        angl = Math.Abs(Math.PI - OptimizeCurve.GModulo(angl, 2.0 * Math.PI));
                        if (angl < 0.0017)
                        {
                            tmpNewEnt.StartPoint.X = newCurveEnt.StartPoint.X;
                            tmpNewEnt.StartPoint.Y = newCurveEnt.StartPoint.Y;
                            if (newCurveEnt == LstCurves[0]) removeFirst = true;
                            else LstCurves.Remove(newCurveEnt);
                        }
                    }
                }
                newCurveEnt = tmpNewEnt;
            }
            // Only after the loop has finished does the deferred removal of the first curve
            // happen.
            if (removeFirst) LstCurves.RemoveAt(0);
        }
        /// <summary>
        /// Replaces an arc by its chord when the arc's sagitta is below iPrecision. The sagitta is
        /// measured as the distance from the chord midpoint to the arc midpoint. For example,
        /// radius 100 and chord 20 give a sagitta of about 0.50, so with iPrecision 1 the arc
        /// becomes a line. Non-arcs and deeper arcs are returned unchanged.
        /// </summary>
        private ICurve ConvertFlatArcToLine(ICurve curv, double iPrecision)
        {
            if (curv is Arc)
            {
                Point3D tmpPt = new Point3D((curv.EndPoint.X + curv.StartPoint.X) / 2.0, (curv.EndPoint.Y + curv.StartPoint.Y) / 2.0);
                if (tmpPt.DistanceTo((curv as Arc).MidPoint) < iPrecision)
                {
                    return new Line(curv.StartPoint, curv.EndPoint);
                }
            }
            return curv;
        }
        /// <summary>
        /// An entity with no line type name counts as solid. Otherwise the named type in
        /// Model.LineTypes counts as solid when its dash pattern is empty.
        /// </summary>
        public bool ISSolidLine(Entity ent)
        {
            if (ent.LineTypeName == null) return true;
            return (Model.LineTypes[ent.LineTypeName].Pattern.Length == 0);
        }
        /// <summary>
        /// Accepts a closed composite of exactly three lines whose total length is at least
        /// 3*Precision. Two of its sides must agree within Precision, the third side must be at
        /// most 1.42 times an equal side, and the equal sides must be shorter than lgMinCote. The
        /// 1.42 ratio limits the angle between the equal sides to roughly 90 degrees. For example,
        /// sides 5, 5 and 6 pass when lgMinCote exceeds 5.
        /// </summary>
        public bool IsArrowCote(ICurve curve, double Precision, double lgMinCote)
        {
            if (!(curve is CompositeCurve)) return false;
            CompositeCurve cmpcurve = curve as CompositeCurve;
            if (cmpcurve.IsClosed == false) return false;
            if (cmpcurve.CurveList.Count() != 3) return false;
            if (cmpcurve.Length() < 3 * Precision) return false;
            if (cmpcurve.CurveList[0] is Line && cmpcurve.CurveList[1] is Line && cmpcurve.CurveList[2] is Line)
            {
                if (Math.Abs(cmpcurve.CurveList[0].Length() - cmpcurve.CurveList[1].Length()) < Precision)
                {
                    if (cmpcurve.CurveList[2].Length() <= 1.420 * cmpcurve.CurveList[0].Length() && cmpcurve.CurveList[0].Length() < lgMinCote)
                        return true;
                }
                else if (Math.Abs(cmpcurve.CurveList[1].Length() - cmpcurve.CurveList[2].Length()) < Precision)
                {
                    if (cmpcurve.CurveList[0].Length() <= 1.420 * cmpcurve.CurveList[1].Length() && cmpcurve.CurveList[1].Length() < lgMinCote)
                        return true;
                }
                else if (Math.Abs(cmpcurve.CurveList[0].Length() - cmpcurve.CurveList[2].Length()) < Precision)
                {
                    if (cmpcurve.CurveList[1].Length() <= 1.420 * cmpcurve.CurveList[0].Length() && cmpcurve.CurveList[2].Length() < lgMinCote)
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Ignores PrBar and returns false.
        /// </summary>
        public bool ProgressDevDept(int PrBar)
        {
            return false;
        }
        /// <summary>
        /// Collects Text entities whose colour matches either the Marking or the Marking2 entry of
        /// KeepRGB. Both keys must be present, because the dictionary indexer throws when a key is
        /// missing. A text is kept only if the start point of every curve it converts into lies
        /// inside the polygon segments that GetInfoCtr builds for CurvExtern.
        /// </summary>
        public void AddTextInsideCtrExterne(ICurve CurvExtern, ref List<ICurve> Contours, System.Collections.Generic.Dictionary<ColorsMapping.IDKEEPColors, Color> KeepRGB)
        {
            InfoCtr infoCtrTmp = GetInfoCtr(CurvExtern);
            foreach (Entity entTmp in Model.Entities)
            {
                if (entTmp is devDept.Eyeshot.Entities.Text)
                {
                    if (entTmp.Color == KeepRGB[IDKEEPColors.Marking] || entTmp.Color == KeepRGB[IDKEEPColors.Marking2])
                    {
                        // This is a cheap bounding-box overlap test, so that texts far from the
                        // contour are never converted to curves.
                        if (!(entTmp.BoxMax.X < (CurvExtern as Entity).BoxMin.X || entTmp.BoxMax.Y < (CurvExtern as Entity).BoxMin.Y || entTmp.BoxMin.X > (CurvExtern as Entity).BoxMax.X || entTmp.BoxMin.Y > (CurvExtern as Entity).BoxMax.Y))
                        {
                            ICurve[] LstCurve = (entTmp as devDept.Eyeshot.Entities.Text).ConvertToCurves(Model);
                            // A text that converts to no curves is skipped and never added.
                            if (LstCurve.Length != 0)
                            {
                                bool PtNotInside = false;
                                foreach (ICurve curvtmp in LstCurve)
                                {
                                    if (!CCPolyContientPoint(infoCtrTmp.Segs, curvtmp.StartPoint, true))
                                    {
                                        PtNotInside = true;
                                        break;
                                    }
                                }
                                if (!PtNotInside)
                                {
                                    LstOtherEltPart.Add(entTmp);
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Tests whether s1 begins with entry istr of the settings text table. The index is
        /// 1-based, so istr 228 reads element 227. An empty entry never matches, and a string
        /// shorter than its entry fails the test. The comparison is the ordinal, case-sensitive
        /// string equality.
        /// </summary>
        public bool IsStrEquals(string s1,int istr)
        {
            string[] LstTxtCart=IxreZa.IxreZa.DefaultSettings.Texts;
            if (s1.Length >= LstTxtCart[istr - 1].Length && LstTxtCart[istr - 1].Length>0)
            {
                if(s1.Substring(0,LstTxtCart[istr - 1].Length) == LstTxtCart[istr - 1]) return true;
            }
            return false;
        }
        /// <summary>
        /// Adds each Text entity whose content starts with one of the configured settings texts.
        /// Each check is a separate if, so a text matching several prefixes is added once per
        /// match.
        /// </summary>
        public void AddTextCartouche()
        {
            foreach (Entity entTmp in Model.Entities)
            {
                if (entTmp is Text)
                {
                    Text TxtTmp = entTmp as Text;
                    if (IsStrEquals(TxtTmp.TextString ,228))
                    {
                        LstOtherEltPart.Add(entTmp);
                    }
                    // The setting is read again for every text entity, with "0" passed as the
                    // fallback. Entries 229 to 235 are checked only when the setting is "1" or
                    // "2".
                    string limiteTxtTOL = IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "LimiteTxtTOL", "0");
                    if (limiteTxtTOL == "1" || limiteTxtTOL == "2")
                    {
                        if (IsStrEquals(TxtTmp.TextString, 229))
                        {
                            LstOtherEltPart.Add(entTmp);
                        }
                        if (IsStrEquals(TxtTmp.TextString, 230))
                        {
                            LstOtherEltPart.Add(entTmp);
                        }
                        if (IsStrEquals(TxtTmp.TextString, 231))
                        {
                            LstOtherEltPart.Add(entTmp);
                        }
                        if (IsStrEquals(TxtTmp.TextString, 232))
                        {
                            LstOtherEltPart.Add(entTmp);
                        }
                        if (IsStrEquals(TxtTmp.TextString, 233))
                        {
                            LstOtherEltPart.Add(entTmp);
                        }
                        if (IsStrEquals(TxtTmp.TextString, 234))
                        {
                            LstOtherEltPart.Add(entTmp);
                        }
                        if (IsStrEquals(TxtTmp.TextString, 235))
                        {
                            LstOtherEltPart.Add(entTmp);
                        }
                    }
                    // The remaining entries are checked whatever LimiteTxtTOL holds.
                    if (IsStrEquals(TxtTmp.TextString, 1030))
                    {
                        LstOtherEltPart.Add(entTmp);
                    }
                    if (IsStrEquals(TxtTmp.TextString, 1313))
                    {
                        LstOtherEltPart.Add(entTmp);
                    }
                    if (IsStrEquals(TxtTmp.TextString, 236))
                    {
                        LstOtherEltPart.Add(entTmp);
                    }
                    if (IsStrEquals(TxtTmp.TextString, 237))
                    {
                        LstOtherEltPart.Add(entTmp);
                    }
                    if (IsStrEquals(TxtTmp.TextString, 1450))
                    {
                        LstOtherEltPart.Add(entTmp);
                    }
                    if (IsStrEquals(TxtTmp.TextString, 238))
                    {
                        LstOtherEltPart.Add(entTmp);
                    }
                    if (IsStrEquals(TxtTmp.TextString, 239))
                    {
                        LstOtherEltPart.Add(entTmp);
                    }
                    if (IsStrEquals(TxtTmp.TextString, 240))
                    {
                        LstOtherEltPart.Add(entTmp);
                    }
                    if (IsStrEquals(TxtTmp.TextString, 241))
                    {
                        LstOtherEltPart.Add(entTmp);
                    }
                    if (IsStrEquals(TxtTmp.TextString, 3680))
                    {
                        LstOtherEltPart.Add(entTmp);
                    }
                    if (IsStrEquals(TxtTmp.TextString, 3681))
                    {
                        LstOtherEltPart.Add(entTmp);
                    }
                    if (IsStrEquals(TxtTmp.TextString, 3682))
                    {
                        LstOtherEltPart.Add(entTmp);
                    }
                    if (IsStrEquals(TxtTmp.TextString, 3683))
                    {
                        LstOtherEltPart.Add(entTmp);
                    }
                    if (IsStrEquals(TxtTmp.TextString, 2747))
                    {
                        LstOtherEltPart.Add(entTmp);
                    }
                    if (IsStrEquals(TxtTmp.TextString, 2748))
                    {
                        LstOtherEltPart.Add(entTmp);
                    }
                    if (IsStrEquals(TxtTmp.TextString, 1895))
                    {
                        LstOtherEltPart.Add(entTmp);
                    }
                    if (IsStrEquals(TxtTmp.TextString, 2007))
                    {
                        LstOtherEltPart.Add(entTmp);
                    }
                }
            }

        }

    }
}
