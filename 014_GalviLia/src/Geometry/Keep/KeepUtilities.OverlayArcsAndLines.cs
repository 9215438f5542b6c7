/*
 * Removes duplicated geometry from a list of joint elements: coincident circles, coincident arcs,
 * arcs lying on a circle of the initial color, and coincident lines. Each method gathers one kind
 * of curve and, when asked, groups it by color, merging the initial-color elements into every
 * other color group. It then sorts by a scalar key so that near-identical shapes sit next to each
 * other, and walks from the highest key downward, comparing each element only with lower ones
 * until the key gap exceeds the tolerance. On a match, one element is removed from both the
 * working list and the caller's list, ICurveInit is moved to the survivor, and
 * EltsCorrectedStats.Overlapped is counted; all methods share the class's _Tolerance.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using GalviLia.Geometry.Data;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace GalviLia.Geometry.Keep
{
    public partial class KeepUtilities : WorkUnit
    {
        #region Delete overlayed element
        /// <summary>
        /// Removes circles whose radius and center match a smaller-or-equal circle within
        /// _Tolerance; removed entities are also appended to oLstSuppEntity when that list is not
        /// null.
        /// </summary>
        public void DelOverlayCircles(ref List<JointElement> ListjElts, Color InitColor, ref ICurve ICurveInit, bool ByColor, ref List<Entity> oLstSuppEntity)
        {
            // Only elements for which IsCircle holds take part; the later casts to Circle rely on
            // this filter.
            List<JointElement> lstCercle = new List<JointElement>(); 
            foreach (JointElement jElt in ListjElts)
            {
                if (IsCircle(jElt.Ic))
                {
                    lstCercle.Add(jElt);
                }
            }
            List<List<JointElement>> LstByColor = new List<List<JointElement>>(); 
            List<JointElement> LstInit = null;
            if (ByColor)
            {
                // Groups keep the order in which each color first appears; an empty circle list
                // yields no groups, so nothing is compared.
                LstByColor = lstCercle.GroupBy(P => P.Color).Select(P => P.ToList()).ToList();
                
                // The initial-color circles sorted by radius, reused by every group so that each
                // colored circle is also checked against them.
                LstInit = lstCercle.Where(P => P.Color == InitColor).OrderBy(P => ((Circle)P.Ic).Radius).ToList();
                
            }
            else if (lstCercle.Count > 0)
            {
                LstByColor.Add(lstCercle);
            }
            foreach (List<JointElement> lstCerclesByColor in LstByColor)
            {
                List<JointElement> ListjEltsByColor = new List<JointElement>(); 
                if (ByColor)
                {
                    if (lstCerclesByColor[0].Color != InitColor)//Si l'objet est différent de la couleur d'origine il est ajouté en début de liste, pour les comparaisons on le prendra comme source.
                    {
                        // Mixing the initial-color circles into another color's group lets a
                        // colored duplicate be matched against an initial-color circle and not
                        // only against its own color.
                        ListjEltsByColor.AddRange(LstInit);
                        ListjEltsByColor.AddRange(lstCerclesByColor);
                        ListjEltsByColor = ListjEltsByColor.OrderBy(P => ((Circle)P.Ic).Radius).ToList();
                    }
                    else
                    {
                        // Same list instance as LstInit, so circles removed in this pass are also
                        // gone from LstInit when later color groups are built.
                        ListjEltsByColor = LstInit;
                    }
                }
                else
                {
                    ListjEltsByColor = lstCerclesByColor;
                    ListjEltsByColor = ListjEltsByColor.OrderBy(P => ((Circle)P.Ic).Radius).ToList();
                }

                // Scans from the largest radius down; each circle is compared only with circles at
                // lower indexes, so the first circle in the sorted order is never removed.
                int i = ListjEltsByColor.Count; 
                while (i > 0)
                {
                    // Decrementing before use keeps i valid after jEltC is removed, because only
                    // indexes below i are still to be visited.
                    i--;
                    int j = i - 1; 
                    JointElement jEltC = ListjEltsByColor[i];
                    Circle cC = (Circle)jEltC.Ic;
                    while (j >= 0)
                    {
                        JointElement jEltComp = ListjEltsByColor[j];//Ne supprime pas le premier cercle, à la suite de la tri croissant
                        Circle cComp = (Circle)jEltComp.Ic;
                        // The list is ascending by radius, so once a lower circle is smaller by
                        // more than the tolerance all remaining ones are too; e.g. with tolerance
                        // 0.01, radius 5.0 against 4.98 gives 0.02 and stops the inner scan.
                        if (cC.Radius - cComp.Radius > _Tolerance)//Si le cerle de comparaison est plus petit et plus d'autre plus grand on quite. Plus besoin de comparer.
                        {
                            break; 
                        }
                        // A duplicate needs both a radius difference and a center distance below
                        // _Tolerance.
                        if (Math.Abs(cComp.Radius - cC.Radius) < _Tolerance && cComp.Center.DistanceTo(cC.Center) < _Tolerance)
                        {
                            // Attribut à reporter
                            if (jEltC.Ic.Color == InitColor)//Si la couleur de cercle correspond à la couleur d'orgine
                            {
                                // The kept circle inherits the initial color and the line type of
                                // the removed one, so the initial-color attributes survive the
                                // deletion.
                                jEltComp.Color = InitColor;
                                jEltComp.LineTypeName = jEltC.LineTypeName;
                                jEltComp.Ic.Color = InitColor;
                                jEltComp.Ic.LineTypeName = jEltComp.LineTypeName;
                            }
                            ListjEltsByColor.Remove(jEltC);
                            ListjElts.Remove(jEltC);
                            // Curve Init à reporter
                            if (jEltC.Ic == ICurveInit)
                            {
                                // Keeps the caller's reference to the starting curve pointing at
                                // an element that is still in the list.
                                ICurveInit = jEltComp.Ic; 
                            }
                            if (oLstSuppEntity != null)
                            {
                                oLstSuppEntity.Add(jEltC.Ic as Entity);
                            }
                            EltsCorrectedStats.Overlapped++;
                            // One match is enough; the outer loop moves on to the next lower
                            // circle.
                            break;
                        }
                        j--;
                    }
                }
            }
        }

        /// <summary>
        /// Same scheme as DelOverlayCircles for arcs, but a match also requires matching midpoints
        /// and matching end points in either direction; removed arcs are not reported in a separate
        /// list.
        /// </summary>
        public void DelOverlayArcs(ref List<JointElement> ListjElts, Color InitColor, ref ICurve ICurveInit, bool ByColor)
        {
            List<JointElement> lstArc = new List<JointElement>();
            foreach (JointElement jElt in ListjElts)
            {
                if (jElt.Ic is Arc)
                {
                    lstArc.Add(jElt);
                }
            }
            List<List<JointElement>> LstByColor = new List<List<JointElement>>();
            List<JointElement> LstInit = null; 
            if (ByColor)
            {
                LstByColor = lstArc.GroupBy(P => P.Color).Select(P => P.ToList()).ToList();
                // Sort key is radius plus center X plus center Y; e.g. radius 2 at center (3, 4)
                // gives 9. The Circle cast works on Arc instances because Eyeshot's Arc derives
                // from Circle.
                LstInit = lstArc.Where(P => P.Color == InitColor).OrderBy(P => ((Circle)P.Ic).Radius + ((Circle)P.Ic).Center.X + ((Circle)P.Ic).Center.Y).ToList();
            }
            else if (lstArc.Count > 0)
            {
                LstByColor.Add(lstArc);
            }
            foreach (List<JointElement> lstArcByColor in LstByColor)
            {
                List<JointElement> ListjEltsByColor = new List<JointElement>();
                if (ByColor)
                {
                    if (lstArcByColor[0].Color != InitColor)
                    {
                        ListjEltsByColor.AddRange(LstInit);
                        ListjEltsByColor.AddRange(lstArcByColor);
                        ListjEltsByColor = ListjEltsByColor.OrderBy(P => ((Circle)P.Ic).Radius + ((Circle)P.Ic).Center.X + ((Circle)P.Ic).Center.Y).ToList();
                    }
                    else
                    {
                        // Same list instance as LstInit, as in the circle version.
                        ListjEltsByColor = LstInit;
                    }
                }
                else
                {
                    ListjEltsByColor = lstArcByColor;
                    ListjEltsByColor = ListjEltsByColor.OrderBy(P => ((Circle)P.Ic).Radius + ((Circle)P.Ic).Center.X + ((Circle)P.Ic).Center.Y).ToList();
                }

                int i = ListjEltsByColor.Count;
                while (i > 0)
                {
                    i--;
                    int j = i - 1;
                    JointElement jEltC = ListjEltsByColor[i];
                    Arc aC = (Arc)jEltC.Ic;
                    // Key of the arc being tested, compared with the key of each lower arc to end
                    // the scan early.
                    double CompNewDc = aC.Radius + aC.Center.X + aC.Center.Y;
                    while (j >= 0)
                    {
                        JointElement jEltComp = ListjEltsByColor[j];
                        Arc aComp = (Arc)jEltComp.Ic;
                        double CompDc = aComp.Radius + aComp.Center.X + aComp.Center.Y;
                        // Lower arcs have keys no greater than this one, so a gap above the
                        // tolerance ends the search for this arc.
                        if (CompNewDc - CompDc > _Tolerance)
                        {
                            break;
                        }
                        // Same radius, center and midpoint within tolerance; the midpoint
                        // separates arcs that sit on the same circle but cover different spans.
                        if (Math.Abs(aComp.Radius - aC.Radius) < _Tolerance && aComp.Center.DistanceTo(aC.Center) < _Tolerance && aComp.MidPoint.DistanceTo(aC.MidPoint) < _Tolerance)
                        {
                            // End points may match directly or swapped, so an arc stored in the
                            // opposite direction still counts as a duplicate.
                            if ((aComp.StartPoint.DistanceTo(aC.StartPoint) < _Tolerance && aComp.EndPoint.DistanceTo(aC.EndPoint) < _Tolerance) || (aComp.StartPoint.DistanceTo(aC.EndPoint) < _Tolerance && aComp.EndPoint.DistanceTo(aC.StartPoint) < _Tolerance))
                            {
                                // Attribut à reporter
                                if (jEltC.Ic.Color == InitColor)
                                {
                                    jEltComp.Color = InitColor;
                                    jEltComp.LineTypeName = jEltC.LineTypeName;
                                    jEltComp.Ic.Color = InitColor;
                                    jEltComp.Ic.LineTypeName = jEltComp.LineTypeName;
                                }
                                ListjEltsByColor.Remove(jEltC);
                                ListjElts.Remove(jEltC);
                                // Curve Init à reporter

                                if (jEltC.Ic == ICurveInit)
                                {
                                    ICurveInit = jEltComp.Ic;
                                }
                                EltsCorrectedStats.Overlapped++;
                                break;
                            }
                        }
                        j--;
                    }
                }
            }
        }

        /// <summary>
        /// Removes arcs, of any color, that lie on a full circle of the initial color; the circles
        /// are kept and arcs are removed without any color grouping.
        /// </summary>
        public void DelOverlayArcsCircles(ref List<JointElement> ListjElts, Color InitColor, ref ICurve ICurveInit)
        {
            List<JointElement> lstCercle = new List<JointElement>();
            List<JointElement> lstArc = new List<JointElement>();
            foreach (JointElement jElt in ListjElts)
            {
                // Traitement arc / cercle
                if (IsCircle(jElt.Ic) && jElt.Color == InitColor)
                {
                    lstCercle.Add(jElt);
                }
                else if (jElt.Ic is Arc)
                {
                    lstArc.Add(jElt);
                }
            }

            List<JointElement> ListjEltsCercle = lstCercle.OrderBy(P => ((Circle)P.Ic).Radius).ToList();
            // Arcs are sorted by radius through the Circle base class; only the circle order is
            // used to stop the inner scan.
            List<JointElement> ListjEltsArc = lstArc.OrderBy(P => ((Circle)P.Ic).Radius).ToList();
            // Comparaison des arc et des cercle
            int i = ListjEltsArc.Count;
            while (i > 0)
            {
                i--;
                JointElement jEltF = ListjEltsArc[i];
                Arc aC = (Arc)jEltF.Ic;
                // Circles are scanned from the largest radius down, so the break below ends the
                // scan once every remaining circle is smaller than the arc by more than the
                // tolerance.
                int j = ListjEltsCercle.Count;
                while (j > 0)
                {
                    j--;
                    JointElement jEltC = ListjEltsCercle[j];
                    Circle cComp = (Circle)jEltC.Ic;
                    if (aC.Radius - cComp.Radius > _Tolerance)
                    {
                        break;
                    }
                    // An arc matches when its radius and center agree with the circle within
                    // _Tolerance, whatever its angular span.
                    if (Math.Abs(cComp.Radius - aC.Radius) < _Tolerance && cComp.Center.DistanceTo(aC.Center) < _Tolerance)
                    {
                        // Attribut à reporter
                        if (jEltF.Ic.Color == InitColor)
                        {
                            // The circle takes the arc's initial color and line type when the
                            // removed arc carried the initial color.
                            jEltC.Color = InitColor;
                            jEltC.LineTypeName = jEltF.LineTypeName;
                            jEltC.Ic.Color = InitColor;
                            jEltC.Ic.LineTypeName = jEltC.LineTypeName;
                        }
                        ListjEltsArc.Remove(jEltF);
                        ListjElts.Remove(jEltF);
                        // Curve Init à reporter
                        if (jEltF.Ic == ICurveInit)
                        {
                            ICurveInit = jEltC.Ic;
                        }
                        EltsCorrectedStats.Overlapped++;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Convenience overload that passes a null removal list, so deleted line entities are not
        /// collected.
        /// </summary>
        public void DelOverlayLines(ref List<JointElement> ListjElts, Color InitColor, ref ICurve ICurveInit, bool ByColor)
        {
            List<Entity> lstSuppEntity = null; 
            DelOverlayLines(ref ListjElts, InitColor, ref ICurveInit, ByColor, ref lstSuppEntity); 
        }

        public void DelOverlayLines(ref List<JointElement> ListjElts, Color InitColor, ref ICurve ICurveInit, bool ByColor, ref List<Entity> oLstSuppEntity)
        {
            // Lines are taken by runtime type; the remaining elements are kept in ListjElts as
            // they are.
            List<JointElement> lstLine = ListjElts.Where(P => P.Ic is Line).ToList();
            List<List<JointElement>> LstByColor = new List<List<JointElement>>();
            List<JointElement> LstInit = null;

            foreach (JointElement jElt in lstLine)
            {
                // Lines without a bounding box are regenerated with _Tolerance, because the sort
                // keys and overlap tests below read BoxMin and BoxMax.
                if (((Line)jElt.Ic).BoxMin == null)
                {
                    ((Line)jElt.Ic).Regen(_Tolerance);
                }
            }
            if (ByColor)
            {
                LstByColor = lstLine.GroupBy(P => P.Color).Select(P => P.ToList()).ToList();
                LstInit = lstLine.Where(P => P.Color == InitColor).OrderBy(P => ((Line)P.Ic).Length() + ((Line)P.Ic).BoxMin.X + ((Line)P.Ic).BoxMin.Y + ((Line)P.Ic).BoxMax.X + ((Line)P.Ic).BoxMax.Y).ToList();
            }
            else if (lstLine.Count > 0)
            {
                LstByColor.Add(lstLine);
            }
            
            // Permet de passer les fonction Boundingbox du ui
            foreach (JointElement jElt in lstLine)
            {
                // Second pass with _RegenTolerance, reached only by lines whose BoxMin is still
                // null after the first regeneration.
                if (((Line)jElt.Ic).BoxMin == null)
                {
                    ((Line)jElt.Ic).Regen(_RegenTolerance);
                }
            }
            // Procède dans un premier temps à la suppression des éléments superposés entre eux basé sur la couleur
            foreach (List<JointElement> lstlineByColor in LstByColor)
            {
                List<JointElement> ListjEltsByColor = new List<JointElement>();
                if (ByColor)
                {
                    if (lstlineByColor[0].Color != InitColor)//Si l'objet est différent de la couleur d'origine il est ajouté en début de liste, pour les comparaisons on le prendra comme source.
                    {
                        ListjEltsByColor.AddRange(LstInit);
                        ListjEltsByColor.AddRange(lstlineByColor);
                        ListjEltsByColor = ListjEltsByColor.OrderBy(P => ((Line)P.Ic).Length() + ((Line)P.Ic).BoxMin.X + ((Line)P.Ic).BoxMin.Y + ((Line)P.Ic).BoxMax.X + ((Line)P.Ic).BoxMax.Y).ToList();
                    }
                    else
                    {
                        ListjEltsByColor = LstInit;
                    }
                }
                else
                {
                    ListjEltsByColor = lstlineByColor;
                    ListjEltsByColor = ListjEltsByColor.OrderBy(P => ((Line)P.Ic).Length() + ((Line)P.Ic).BoxMin.X + ((Line)P.Ic).BoxMin.Y + ((Line)P.Ic).BoxMax.X + ((Line)P.Ic).BoxMax.Y).ToList();
                }

                // Same top-down scan as for circles, with the key being length plus the four
                // bounding-box coordinates.
                int i = ListjEltsByColor.Count;
                while (i > 0)
                {
                    i--;
                    int j = i - 1;
                    JointElement jEltC = ListjEltsByColor[i];
                    Line igA = (Line)jEltC.Ic;
                    double CompNewDb = igA.Length() + igA.BoxMin.X + igA.BoxMin.Y + igA.BoxMax.X + igA.BoxMax.Y;
                    // Matching distance is a tenth of the line length, capped at _Tolerance; e.g.
                    // with tolerance 0.01 a line of length 0.05 uses 0.005 and a line of length 2
                    // uses 0.01, so very short segments are not merged with distinct neighbours.
                    double d = igA.Length() / 10; 
                    if (d > _Tolerance)
                    {
                        d = _Tolerance;
                    }
                    while (j >= 0)
                    {
                        JointElement jEltComp = ListjEltsByColor[j];//Ne supprime pas le premier segment, à la suite de la tri croissant
                        Line igB = (Line)jEltComp.Ic;
                        // The key gap is compared against d rather than _Tolerance, so the scan
                        // stops sooner for short lines.
                        if (CompNewDb - igB.Length() - igB.BoxMin.X - igB.BoxMin.Y - igB.BoxMax.X - igB.BoxMax.Y > d)
                        {
                            break;
                        }
                        else
                        {
                            // Quick rejection: the two bounding boxes, widened by d, must overlap
                            // on both X and Y before end points are compared.
                            if (igB.BoxMin.X - d <= igA.BoxMax.X && igA.BoxMin.X - d <= igB.BoxMax.X && igB.BoxMin.Y - d <= igA.BoxMax.Y && igA.BoxMin.Y - d <= igB.BoxMax.Y)
                            {
                                // The lines match when both end points agree within d, either in
                                // the same order or swapped.
                                if (igA.StartPoint.DistanceTo(igB.StartPoint) < d && igA.EndPoint.DistanceTo(igB.EndPoint) < d || igA.StartPoint.DistanceTo(igB.EndPoint) < d && igA.EndPoint.DistanceTo(igB.StartPoint) < d)
                                {
                                    if (igA.Color == InitColor && igA.Color == InitColor)
                                    {   
                                        // When the tested line has the initial color, the
                                        // lower-keyed line is removed and the tested line is kept.
                                        ListjEltsByColor.Remove(jEltComp);
                                        ListjElts.Remove(jEltComp);
                                        // Curve Init à reporter
                                        if (jEltComp.Ic == ICurveInit)
                                        {
                                            ICurveInit = jEltC.Ic;
                                        }
                                        if(oLstSuppEntity != null)
                                        {
                                            oLstSuppEntity.Add(jEltComp.Ic as Entity);
                                        }
                                        EltsCorrectedStats.Overlapped += 1;
                                        break;
                                    }
                                    else
                                    {
                                        // Otherwise the tested line is removed and the lower-keyed
                                        // line survives, as in the circle and arc versions.
                                        ListjEltsByColor.Remove(jEltC);
                                        ListjElts.Remove(jEltC);
                                        // Curve Init à reporter
                                        if (jEltC.Ic == ICurveInit)
                                        {
                                            ICurveInit = jEltComp.Ic;
                                        }
                                        if (oLstSuppEntity != null)
                                        {
                                            oLstSuppEntity.Add(jEltC.Ic as Entity);
                                        }
                                        EltsCorrectedStats.Overlapped += 1;
                                        break;
                                    }
                                }
                            }
                        }
                        j--;
                    }
                }
            }
        }
        #endregion
    }
}
