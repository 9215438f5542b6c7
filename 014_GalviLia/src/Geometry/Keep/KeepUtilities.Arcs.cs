/*
 * Removes or merges overlapping geometry in a list of JointElement items. ComputeArcs works on
 * arcs that share a centre and radius, and RemplaceSegREC works on collinear Line segments. Both
 * edit the caller's list in place, either in one pass or in one pass per colour when ByColor is
 * set. Arcs are compared using the class fields _Tolerance and _RegenTolerance. Lines are compared
 * using the Precision argument, and each line correction is counted in
 * EltsCorrectedStats.Overlapped. RemplaceSegREC can also move the merged element built from the
 * first sorted segment to the front of the list.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using GalviLia.Geometry.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalviLia.Geometry.Keep
{
    public partial class KeepUtilities : WorkUnit
    {
        #region Methodes

        /// <summary>
        /// Compares each arc with the arcs of equal or smaller radius below it in a radius-sorted
        /// list. Two arcs with the same centre that together cover about a full turn become one
        /// Circle. An arc lying inside another is dropped. Two arcs that partly overlap are
        /// replaced by one arc spanning both. Changes go to both the working list and ListjElts, so
        /// Ic of surviving elements may be replaced.
        /// </summary>
        public void ComputeArcs(ref List<JointElement> ListjElts, double Precision, bool AlignedAutorize, bool flagEntClic, bool ByColor)
        {
            double tMini, tMaxi, tMinj, tMaxj;
            // Only elements whose curve is an Arc take part; lines and other curves stay in
            // ListjElts untouched.
            var lstjElts = ListjElts.Where(P => P.Ic is Arc).ToList();
            JointElement eClick = null;
            var lstjEltsList = new List<List<JointElement>>();
            // With ByColor, arcs of different colours are never merged with each other; otherwise
            // all arcs form one group, and none at all if the list is empty.
            if (ByColor)
            {
                lstjEltsList = lstjElts.GroupBy(P => P.Color).Select(P => P.ToList()).ToList();
            }
            else if (lstjElts.Count > 0)
            {
                lstjEltsList.Add(lstjElts);
            }
            foreach (var loopLstjEltsList in lstjEltsList)
            {
                // Ascending radius order means the outer index i, running downward, always holds
                // an arc whose radius is at least that of every arc at j below it.
                var cLignejlist = loopLstjEltsList.OrderBy(P => (P.Ic as Arc).Radius).ToList();
                var ToleranceOverlappingArc = _Tolerance;
                // The loop stops at i = 1 because index 0 has no smaller-radius partner left to
                // compare against.
                for (int i = cLignejlist.Count - 1; i > 0; i--)
                {
                    var j = i - 1;
                    var jointElement = cLignejlist[i];
                    if (IsCircle(jointElement.Ic))
                    {
                        continue;
                    }

                    var farc = jointElement.Ic as Arc;
                    // Regen fills in the bounding box that the overlap test below reads from
                    // BoxMin and BoxMax.
                    if (farc.BoxMax == null)
                    { farc.Regen(_RegenTolerance); }
                    for (; j >= 0; j--)
                    {
                        var jElt = cLignejlist[j];
                        var farc1 = jElt.Ic as Arc;
                        // Because of the sort, the radius difference is never negative here; a gap
                        // over 0.05 skips the pair. For example, radii 10.00 and 9.94 give 0.06
                        // and are skipped. The loop continues rather than breaks, so every smaller
                        // arc is still visited.
                        if (farc1 == null || farc.Radius - farc1.Radius > 5e-2)
                        {
                            continue;
                        }

                        // A pair is only considered when both have the same SolidLine value and
                        // their radii and centres agree within _Tolerance, meaning they lie on the
                        // same circle.
                        if (jElt.SolidLine == jointElement.SolidLine && Math.Abs((farc1.Radius - farc.Radius)) <
                            ToleranceOverlappingArc && farc1.Center.DistanceTo(farc.Center) <
                            ToleranceOverlappingArc)
                        {
                            if (farc1.BoxMax == null)
                            {
                                farc1.Regen(_RegenTolerance);
                            }

                            // Axis-aligned bounding-box intersection; arcs on the same circle
                            // whose boxes do not touch cannot overlap, so the costlier point tests
                            // are skipped.
                            if (farc.BoxMin.X <= farc1.BoxMax.X && farc.BoxMin.Y <= farc1.BoxMax.Y &&
                                farc1.BoxMin.X <= farc.BoxMax.X && farc1.BoxMin.Y <= farc.BoxMax.Y)
                            {
                                // Each of the four distances tells whether one arc's end point
                                // lies on the other arc: distMini and distMaxi test farc1's start
                                // and end against farc, and distMaxj and distMinj test farc's
                                // start and end against farc1.
                                farc.ClosestPointTo(farc1.StartPoint, out tMini);
                                var distMini = farc.PointAt(tMini).DistanceTo(farc1.StartPoint);
                                farc.ClosestPointTo(farc1.EndPoint, out tMaxi);
                                var distMaxi = farc.PointAt(tMaxi).DistanceTo(farc1.EndPoint);
                                farc1.ClosestPointTo(farc.StartPoint, out tMaxj);
                                var distMaxj = farc1.PointAt(tMaxj).DistanceTo(farc.StartPoint);
                                farc1.ClosestPointTo(farc.EndPoint, out tMinj);
                                var distMinj = farc1.PointAt(tMinj).DistanceTo(farc.EndPoint);
                                // If the two sweeps add up to more than 359 degrees and every end
                                // point lies on the other arc, the two arcs close the circle. For
                                // example, two half arcs of 180 degrees each give 360.
                                if (Math.Abs(farc.AngleInDegrees + farc1.AngleInDegrees) > 359.0 &&
                                    distMaxj < ToleranceOverlappingArc && distMinj < ToleranceOverlappingArc
                                    && distMini < ToleranceOverlappingArc && distMaxi <
                                    ToleranceOverlappingArc)
                                {
                                    // The larger element becomes a full Circle with the same
                                    // centre and radius, and it takes the colour of the smaller
                                    // arc it absorbs.
                                    jointElement.Ic = new Circle(((((jointElement.Ic as Arc)).Center)),
                                        (((jointElement.Ic as Arc)).Radius));
                                    (jointElement.Ic as Circle).Color =
                                        ((jElt.Ic as Entity).Color);
                                    (jointElement.Ic as Circle).ColorMethod =
                                        colorMethodType.byLayer;
                                    // Keeps the element's own Color field equal to the entity
                                    // colour, because ByColor grouping reads that field.
                                    jointElement.Color = (jointElement.Ic as Circle).Color;
                                    // After the smaller arc at j is removed, the current element
                                    // shifts to index i - 1, so the next outer step visits it
                                    // again.
                                    cLignejlist.Remove(jElt);
                                    ListjElts.Remove(jElt);
                                    break;
                                }
                                else if ((farc.AngleInDegrees < farc1.AngleInDegrees && distMaxj <
                                          ToleranceOverlappingArc &&
                                          distMinj < ToleranceOverlappingArc))
                                {
                                    // farc has the smaller sweep and both of its ends lie on
                                    // farc1, so farc is covered and its element is dropped.
                                    cLignejlist.Remove(jointElement);
                                    ListjElts.Remove(jointElement);
                                    break;
                                }
                                else if (farc1.AngleInDegrees < farc.AngleInDegrees && distMini <
                                         ToleranceOverlappingArc && distMaxi <
                                         ToleranceOverlappingArc)
                                {
                                    // The mirror case: farc1 has the smaller sweep and lies inside
                                    // farc, so farc1's element is dropped.
                                    cLignejlist.Remove(jElt);
                                    ListjElts.Remove(jElt);
                                    break;
                                }
                                else
                                {
                                    // Partial overlap: one end of farc lies on farc1 and one end
                                    // of farc1 lies on farc. The four branches choose which free
                                    // end points the merged arc must reach.
                                    if (distMaxj < ToleranceOverlappingArc)
                                    {
                                        if (distMini < ToleranceOverlappingArc)
                                        {
                                            // Here farc's start lies on farc1 and farc1's start
                                            // lies on farc. The replacement arc is built from
                                            // farc1's end, farc1's start and farc's end, keeping
                                            // the current element's colour.
                                            var addArc = new Arc(farc1.EndPoint, farc1.StartPoint,
                                                    farc.EndPoint, false);
                                            addArc.Color = (jointElement.Ic as Entity).Color;
                                            addArc.ColorMethod = colorMethodType.byLayer;
                                            jointElement.Ic = addArc;
                                            // The element's cached start and end coordinates are
                                            // copied from the new arc so they match the curve.
                                            jointElement.start.X = addArc.StartPoint.X;
                                            jointElement.start.Y = addArc.StartPoint.Y;
                                            jointElement.end.X = addArc.EndPoint.X;
                                            jointElement.end.Y = addArc.EndPoint.Y;
                                            cLignejlist.Remove(jElt);
                                            ListjElts.Remove(jElt);
                                            // Setting i to the new count makes the outer loop's
                                            // i-- resume at the top of the shrunken list, so the
                                            // merged arc is compared again with everything below
                                            // it.
                                            i = cLignejlist.Count;
                                            break;
                                        }
                                        else if (distMaxi < ToleranceOverlappingArc)
                                        {
                                            // farc's start lies on farc1 and farc1's end lies on
                                            // farc; the arc is built from farc1's start, farc1's
                                            // end and farc's end.
                                            var addArc = new Arc(farc1.StartPoint, farc1.EndPoint,
                                                    farc.EndPoint, false);
                                            addArc.Color = (jointElement.Ic as Entity).Color;
                                            addArc.ColorMethod = colorMethodType.byLayer;
                                            jointElement.Ic = addArc;
                                            jointElement.start.X = addArc.StartPoint.X;
                                            jointElement.start.Y = addArc.StartPoint.Y;
                                            jointElement.end.X = addArc.EndPoint.X;
                                            jointElement.end.Y = addArc.EndPoint.Y;
                                            cLignejlist.Remove(jElt);
                                            ListjElts.Remove(jElt);
                                            i = cLignejlist.Count;
                                            break;
                                        }
                                    }

                                    // Same choice as above, but with farc's end lying on farc1, so
                                    // the merged arc reaches farc's start point instead.
                                    if (distMinj < ToleranceOverlappingArc)
                                    {
                                        if (distMini < ToleranceOverlappingArc)
                                        {
                                            var addArc = new Arc(farc1.EndPoint, farc1.StartPoint,
                                                    farc.StartPoint, false);
                                            addArc.Color = (jointElement.Ic as Entity).Color;
                                            addArc.ColorMethod = colorMethodType.byLayer;
                                            jointElement.Ic = addArc;
                                            jointElement.start.X = addArc.StartPoint.X;
                                            jointElement.start.Y = addArc.StartPoint.Y;
                                            jointElement.end.X = addArc.EndPoint.X;
                                            jointElement.end.Y = addArc.EndPoint.Y;
                                            cLignejlist.Remove(jElt);
                                            ListjElts.Remove(jElt);
                                            i = cLignejlist.Count;
                                            break;
                                        }
                                        else if (distMaxi < ToleranceOverlappingArc)
                                        {
                                            var addArc = new Arc(farc1.StartPoint, farc1.EndPoint,
                                                    farc.StartPoint, false);
                                            addArc.Color = (jointElement.Ic as Entity).Color;
                                            addArc.ColorMethod = colorMethodType.byLayer;
                                            jointElement.Ic = addArc;
                                            jointElement.start.X = addArc.StartPoint.X;
                                            jointElement.start.Y = addArc.StartPoint.Y;
                                            jointElement.end.X = addArc.EndPoint.X;
                                            jointElement.end.Y = addArc.EndPoint.Y;
                                            cLignejlist.Remove(jElt);
                                            ListjElts.Remove(jElt);
                                            i = cLignejlist.Count;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            
            if (eClick != null & flagEntClic)
            {
                ListjElts.Remove(eClick);
                ListjElts.Insert(0, eClick);
            }
        }

        /// <summary>
        /// Convenience overload that calls the full version with a null entity list.
        /// </summary>
        public void RemplaceSegREC(ref List<JointElement> ListjElts, double Precision, bool AlignedAutorize,
            bool flagEntClic, bool ByColor)
        {
            List<devDept.Eyeshot.Entities.Entity> lstSuppEntity = null;
            RemplaceSegREC(ref  ListjElts, Precision, AlignedAutorize, flagEntClic, ByColor, ref  lstSuppEntity);
        }

        /// <summary>
        /// Merges collinear Line elements that overlap or, with AlignedAutorize, touch end to end.
        /// Two segments that merge into something longer than either are replaced by one new
        /// element appended to ListjElts. A segment contained in another is dropped. Only X and Y
        /// of the end points are read, and only segments with equal SolidLine values are compared.
        /// </summary>
        public void RemplaceSegREC(ref List<JointElement> ListjElts, double Precision, bool AlignedAutorize,
            bool flagEntClic, bool ByColor, ref List<devDept.Eyeshot.Entities.Entity> oLstSuppEntity)
        {
            var NoLineOverlappedLenSame = 0;

            var listSeg = new List<Segment>();
            var pt = new MPoint();
            var pt1 = new MPoint();
            JointElement eClick = null;
            // A Segment is built for each Line element, holding its colour and planar end points
            // and pointing back to the element so it can later be removed from ListjElts.
            foreach (var jointElt in ListjElts)
            {
                if (jointElt.Ic is Line)
                {
                    var segment = new Segment();
                    segment.jointElt = jointElt;
                    segment.color = (jointElt.Ic as Entity).Color;
                    segment.pt1.x = jointElt.Ic.StartPoint.X;
                    segment.pt1.y = jointElt.Ic.StartPoint.Y;
                    segment.pt2.x = jointElt.Ic.EndPoint.X;
                    segment.pt2.y = jointElt.Ic.EndPoint.Y;
                    listSeg.Add(segment);
                }
            }
            eClick = null;
            var ListsegList = new List<List<Segment>>();
            if (ByColor)
            {
                ListsegList = listSeg.GroupBy(P => P.color).Select(P => P.ToList()).ToList();
            }
            else if (listSeg.Count > 0)
            {
                ListsegList.Add(listSeg);
            }
            foreach (var loopListsegList in ListsegList)
            {
                // Sorting by Pente puts segments with equal Pente next to each other, which lets
                // the inner scan stop at the first segment whose Pente differs.
                var csegmt = loopListsegList.OrderBy(x => x.Pente).ToList();
                int k = 0;
                int indnext = 0;
                int SequenceLaser = 0;
                ICurve tLine = null;

                k = 0;
                // The collinearity threshold is one hundredth of Precision. For example, Precision
                // 0.1 gives 0.001.
                var precisionDEF = Precision / 100d;
                for (; k < csegmt.Count; k++)
                {
                    var segI = csegmt[k];
                    var xi1 = segI.pt1.x;
                    var yi1 = segI.pt1.y;
                    var xi2 = segI.pt2.x;
                    var yi2 = segI.pt2.y;
                    var xi = xi2 - xi1;
                    var yi = yi2 - yi1;
                    var ModifSeg = false;
                    // The inner scan starts just after k, or further on if SequenceLaser has
                    // recorded a later index.
                    indnext = (k + 1);
                    if (indnext < SequenceLaser)
                        indnext = SequenceLaser;
                    bool bDPolyligne1 = false;
                    var lineTypeName = segI.jointElt.LineTypeName;
                    var bIsSolid = segI.jointElt.SolidLine;
                    for (; indnext < csegmt.Count; indnext++)
                    {
                        var segJ = csegmt[indnext];
                        var pentej = segJ.Pente;
                        // Solid and non-solid segments are never merged with each other.
                        if (segJ.jointElt.SolidLine == bIsSolid)
                        {
                            var dpente = pentej - segI.Pente;
                            // A partner whose Pente is more than 0.01 below segI's marks an index
                            // from which later inner scans start.
                            if ((dpente) < -1e-2) SequenceLaser = indnext;
                            // Because the list is sorted, the first partner with a clearly
                            // different Pente ends the search for segI.
                            if ((Math.Abs(dpente)) > 1e-5) break;
                            if ((Math.Abs(dpente)) <= 1e-5)
                            {
                                var xj1 = segJ.pt1.x;
                                var yj1 = segJ.pt1.y;
                                var xj2 = segJ.pt2.x;
                                var yj2 = segJ.pt2.y;
                                var xj = xj2 - xj1;
                                var yj = yj2 - yj1;
                                var xj11 = xj1 - xi1;
                                var yj11 = yj1 - yi1;
                                var Pij = 0.0;
                                var Pji = 0.0;
                                var bRemplacSeg = false;
                                double Valid;
                                // With AlignedAutorize the overlap margin is zero, so segments
                                // that only share an end point still merge. Otherwise they must
                                // overlap by more than Precision, measured as a fraction of segI's
                                // length.
                                if (AlignedAutorize == true)
                                {
                                    Valid = 0.0;
                                }
                                else
                                {
                                    Valid = Precision;
                                }

                                // Two cross products test direction and position. The first checks
                                // that J is parallel to I, and the second checks that J's start
                                // lies on I's line. They are not normalised, so the threshold
                                // grows with segment length. For example, I = (10,0) and J =
                                // (5,0.001) give 10 × 0.001 = 0.01, which fails a 0.001 threshold.
                                if (Math.Abs(xi * yj - yi * xj) < (precisionDEF) &&
                                    Math.Abs(xi * yj11 - yi * xj11) < (precisionDEF))
                                {
                                    if (Math.Abs(xi) > Math.Abs(yi))
                                    {
                                        Pij = (xj11) / (xi);
                                        Pji = (xj2 - xi1) / (xi);
                                        // Overlap requires that some end of J is not beyond I's
                                        // end and some end of J is not before I's start. For
                                        // example, Pij = 2 and Pji = 3 fails the first test, and
                                        // Pij = -2 and Pji = -1 fails the second.
                                        if (Pij <= (1 - Valid) || Pji <= 1 - Valid)
                                        {
                                            if (Pij >= (0 + Valid) || Pji >= Valid)
                                            {
                                                bRemplacSeg = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        Pij = (yj11) / (yi);
                                        Pji = (yj2 - yi1) / (yi);
                                        if (Pij <= 1 - Valid || Pji <= 1 - Valid)
                                        {
                                            if (Pij >= 0 + Valid || Pji >= Valid)
                                            {
                                                bRemplacSeg = true;
                                            }
                                        }
                                    }
                                }

                                if (bRemplacSeg == true)
                                {
                                    NoLineOverlappedLenSame++;
                                    Segment newSeg = new Segment();
                                    newSeg.pt1.x = xi1;
                                    newSeg.pt2.x = xi2;
                                    newSeg.pt1.y = yi1;
                                    newSeg.pt2.y = yi2;
                                    // With the example Pij = 0.8 and Pji = 1.5, only Pji > 1
                                    // applies, so the merged segment runs from (0,0) to (15,0).
                                    if (Pij < 0)
                                    {
                                        newSeg.pt1.x = xj1;
                                        newSeg.pt1.y = yj1;
                                    }
                                    else if (Pij > 1)
                                    {
                                        newSeg.pt2.x = xj1;
                                        newSeg.pt2.y = yj1;
                                    }

                                    if (Pji < 0)
                                    {
                                        newSeg.pt1.x = xj2;
                                        newSeg.pt1.y = yj2;
                                    }
                                    else if (Pji > 1)
                                    {
                                        newSeg.pt2.x = xj2;
                                        newSeg.pt2.y = yj2;
                                    }

                                    // Marks the merge when either index is 0, so the element
                                    // produced from it can later be moved to the front of
                                    // ListjElts.
                                    if (k == 0 || indnext == 0)
                                    {
                                        bDPolyligne1 = true;
                                    }

                                    // If the merged segment is as long as I, then J lay inside I;
                                    // J is removed and indnext steps back so the next segment, now
                                    // at the same index, is still checked.
                                    if ((Math.Abs(newSeg.Length - segI.Length)) < _Tolerance)
                                    {
                                        csegmt.RemoveAt(indnext);
                                        ListjElts.Remove(segJ.jointElt);
                                        EltsCorrectedStats.Overlapped++;
                                        indnext--;
                                    }
                                    else if ((Math.Abs(newSeg.Length - segJ.Length)) < _Tolerance)
                                    {
                                        csegmt.RemoveAt(k);
                                        ListjElts.Remove(segI.jointElt);
                                        EltsCorrectedStats.Overlapped++;
                                        k--;
                                        ModifSeg = false;
                                        break;
                                    }
                                    else
                                    {
                                        // The higher index indnext is removed first so that index
                                        // k still points at segI when it is removed next.
                                        csegmt.RemoveAt(indnext);
                                        csegmt.RemoveAt(k);
                                        // J's curve is kept as the template that is cloned later
                                        // for the merged element.
                                        tLine = segJ.jointElt.Ic;
                                        ListjElts.Remove(segJ.jointElt);
                                        ListjElts.Remove(segI.jointElt);
                                        csegmt.Insert(k, newSeg);
                                        segI = csegmt[k];
                                        xi1 = segI.pt1.x;
                                        yi1 = segI.pt1.y;
                                        xi2 = segI.pt2.x;
                                        yi2 = segI.pt2.y;
                                        xi = xi2 - xi1;
                                        yi = yi2 - yi1;
                                        // After the loop increment, the scan resumes right after
                                        // k, so the merged segment is compared again with every
                                        // later segment.
                                        indnext = k;
                                        ModifSeg = true;
                                    }
                                }
                            }
                        }
                    }

                    // A merged element is created only when the last merge for this segment was a
                    // real extension, not a drop of a contained segment.
                    if (ModifSeg)
                    {
                        // Cloning J's curve keeps its other properties. Only the X and Y of the
                        // clone's end points are set to those of the merged segment before it is
                        // regenerated.
                        var clone = (tLine as Entity).Clone();
                        var tClone = clone as ICurve;
                        tClone.StartPoint.X = csegmt[k].pt1.x;
                        tClone.StartPoint.Y = csegmt[k].pt1.y;
                        tClone.EndPoint.X = csegmt[k].pt2.x;
                        tClone.EndPoint.Y = csegmt[k].pt2.y;
                        (clone as Entity).Regen(_RegenTolerance);

                        // The new element takes the line type and solid flag of the original segI
                        // and is appended to ListjElts rather than put back into the sorted
                        // working list.
                        var jElt = new JointElement(tClone);
                        ListjElts.Add(jElt);
                        jElt.SolidLine = bIsSolid;
                        jElt.LineTypeName = lineTypeName;
                        if (bDPolyligne1)
                        {
                            eClick = ListjElts[ListjElts.Count - 1];
                        }

                        EltsCorrectedStats.Overlapped++;
                    }
                }
            }

            // When flagEntClic is set, the element marked earlier is moved to index 0 of
            // ListjElts.
            if (eClick != null & flagEntClic)
            {
                ListjElts.Remove(eClick);
                ListjElts.Insert(0, eClick);
            }
        }

        #endregion
    }
}
