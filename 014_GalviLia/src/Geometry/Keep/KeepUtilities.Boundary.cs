/*
 * Cleans up and classifies chains of planar curves. It removes small self-intersection loops from
 * a closed chain of curves, and stretches a line or arc until it meets a boundary curve. It also
 * picks the outer contour by its bounding box, recolours the inner contours, and turns a curve's
 * vertices into a sorted list of segments. The methods share the tolerances _RegenTolerance and
 * _Tolerance and the EltsCorrectedStats counters. Most of them call Regen on an entity first when
 * its bounding box has not been computed, so BoxMin, BoxMax and Vertices can be read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Controls;
using GalviLia.Compare;
using GalviLia.Geometry.Data;
using PFComponent.LangManager.Build;
using IxreZa;
using PFComponent.ExtCode;
using QuataRel.Geometry;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using GalviLia.Geometry;
using log4net;
using colorMethodType = devDept.Eyeshot.Entities.colorMethodType;
using PFComponent.LangManager;

namespace GalviLia.Geometry.Keep
{
    public partial class KeepUtilities : devDept.Eyeshot.WorkUnit
    {
        /// <summary>
        /// Walks the chain as a closed ring and, for each curve, looks for the first later curve
        /// that is not its neighbour and crosses it in its interior. The crossing splits the ring
        /// into an inner piece and an outer piece, and the piece judged to be a loop is cut out.
        /// The list is then rebuilt and the method recurses until no loop is removed. Crossings
        /// where neither piece fits inside preciMax are added to lstDefaults as EXTERNAL_CONTAINER
        /// defects. The list must not be empty, because its first element is read at once.
        /// </summary>
        public void SuppressLoops(ref List<ICurve> LstCurves, double preciMax, ref List<Defect> lstDefaults)
        {
            bool BTrouvExt = false;

            // The first curve is appended again as a closing copy so the ring wraps around; it is
            // removed before returning or recursing.
            LstCurves.Add(LstCurves[0]);
            int ICurv1 = 0, iExplorCurv;
            int IOldIcurv1 = 0;

            // The list is changed only just before the break, so the enumerator is never advanced
            // after a modification.
            foreach (ICurve Curv in LstCurves)
            {
                Loop loopTmp = new Loop();

                BTrouvExt = false;
                Entity AtCourant = Curv as Entity;
                InitEntityBoxes(AtCourant);

                if (ICurv1 >= IOldIcurv1)
                {
                    // Starting at ICurv1 + 2 skips the neighbour that shares an endpoint, and
                    // stopping before Count - 1 skips the closing copy.
                    for (int i2 = ICurv1 + 2; i2 < LstCurves.Count - 1 && BTrouvExt == false; ++i2)
                    {
                        var c2 = LstCurves[i2];
                        Entity Ct2 = c2 as Entity;
                        InitEntityBoxes(Ct2);
                        // Cheap XY bounding-box rejection: boxes that are apart on X or Y cannot
                        // intersect, so IntersectWith is skipped.
                        if ((AtCourant.BoxMax.X < Ct2.BoxMin.X) || (AtCourant.BoxMax.Y < Ct2.BoxMin.Y) || (Ct2.BoxMax.X < AtCourant.BoxMin.X) || (Ct2.BoxMax.Y < AtCourant.BoxMin.Y))
                        {
                            continue;
                        }
                        Point3D[] pts_intersect = Curv.IntersectWith(c2);

                        // Only the first intersection point is used; a hit within 0.001 of Curv's
                        // own start or end is a shared joint, not a crossing.
                        if (pts_intersect.Length == 0 || pts_intersect[0].DistanceTo(Curv.StartPoint) <= 0.001
                                                      || pts_intersect[0].DistanceTo(Curv.EndPoint) <= 0.001)
                        {
                            continue;
                        }
                        // The inner box (gMin/gMax) starts as the single crossing point and then
                        // grows over the curves strictly between ICurv1 and i2.
                        double gMinX = 1e10;
                        double gMaxX = -1e10;
                        double gMinY = 1e10;
                        double gMaxY = -1e10;

                        gMinX = Math.Min(gMinX, pts_intersect[0].X);
                        gMinY = Math.Min(gMinY, pts_intersect[0].Y);
                        gMaxX = Math.Max(gMaxX, pts_intersect[0].X);
                        gMaxY = Math.Max(gMaxY, pts_intersect[0].Y);

                        // The outer box also starts at the crossing point and grows over the
                        // curves before ICurv1 and after i2.
                        double minContX = gMinX;
                        double maxContX = gMaxX;
                        double minContY = gMinY;
                        double maxContY = gMaxY;

                        for (iExplorCurv = 0; iExplorCurv < ICurv1; ++iExplorCurv)
                        {
                            Entity LE = LstCurves[iExplorCurv] as Entity;
                            if (LE.BoxMin == null)
                            {
                                LE.Regen(_RegenTolerance);
                            }
                            minContX = Math.Min(minContX, LE.BoxMin.X);
                            minContY = Math.Min(minContY, LE.BoxMin.Y);
                            maxContX = Math.Max(maxContX, LE.BoxMax.X);
                            maxContY = Math.Max(maxContY, LE.BoxMax.Y);
                        }
                        // The loop stops at Count - 1 so the closing copy of the first curve is
                        // not counted twice.
                        for (iExplorCurv = i2 + 1; iExplorCurv < LstCurves.Count - 1; ++iExplorCurv)
                        {
                            Entity LE = LstCurves[iExplorCurv] as Entity;
                            if (LE.BoxMin == null)
                            {
                                LE.Regen(_RegenTolerance);
                            }
                            minContX = Math.Min(minContX, LE.BoxMin.X);
                            minContY = Math.Min(minContY, LE.BoxMin.Y);
                            maxContX = Math.Max(maxContX, LE.BoxMax.X);
                            maxContY = Math.Max(maxContY, LE.BoxMax.Y);
                        }
                        for (iExplorCurv = ICurv1 + 1; iExplorCurv < i2; ++iExplorCurv)
                        {
                            Entity LE = LstCurves[iExplorCurv] as Entity;
                            if (LE.BoxMin == null)
                            {
                                LE.Regen(_RegenTolerance);
                            }
                            gMinX = Math.Min(gMinX, LE.BoxMin.X);
                            gMinY = Math.Min(gMinY, LE.BoxMin.Y);
                            gMaxX = Math.Max(gMaxX, LE.BoxMax.X);
                            gMaxY = Math.Max(gMaxY, LE.BoxMax.Y);
                        }

                        // Outer extents come from the cont box and inner extents from the g box;
                        // both are compared with preciMax on X and Y.
                        double Xext = maxContX - minContX;
                        double Yext = maxContY - minContY;
                        double XintB = gMaxX - gMinX;
                        double YintB = gMaxY - gMinY;

                        byte bTypeSuppr = 0;

                        // 1 removes the inner piece and 2 removes the outer piece. When both
                        // pieces are under preciMax, the smaller box area wins. Example with
                        // preciMax 5: inner 2x3 (area 6) and outer 4x4 (area 16) gives type 1.
                        // When only one piece is under preciMax, that piece is removed. When
                        // neither is, bTypeSuppr stays 0.
                        if (XintB < preciMax && YintB < preciMax && Xext < preciMax && Yext < preciMax)
                        {
                            if ((XintB * YintB) < (Xext * Yext))
                            {
                                bTypeSuppr = 1;
                            }
                            else
                            {
                                bTypeSuppr = 2;
                            }
                        }
                        else if (XintB < preciMax && YintB < preciMax)
                        {
                            bTypeSuppr = 1;
                        }
                        else if (Xext < preciMax && Yext < preciMax)
                        {
                            bTypeSuppr = 2;
                        }

                        if (bTypeSuppr == 1)
                        {
                            // Both curves are trimmed at the crossing with opposite flags. The
                            // flags are swapped in the type 2 branch, so the kept ends match the
                            // piece that survives.
                            Curv.TrimBy(pts_intersect[0], false);
                            c2.TrimBy(pts_intersect[0], true);
                            (c2 as Entity).Regen(_RegenTolerance);
                            (Curv as Entity).Regen(_RegenTolerance);
                            BTrouvExt = true;
                            // The loop record keeps the two bordering curves; the indices strictly
                            // between them, going forward from iCurvDeb, are removed below.
                            loopTmp.iCurvDeb = ICurv1;
                            loopTmp.iCurvFin = i2;
                        }
                        else if (bTypeSuppr == 2)
                        {
                            // Type 2 keeps the inner piece, so the record runs from i2 forward and
                            // wraps around to ICurv1.
                            Curv.TrimBy(pts_intersect[0], true);
                            c2.TrimBy(pts_intersect[0], false);
                            (c2 as Entity).Regen(_RegenTolerance);
                            (Curv as Entity).Regen(_RegenTolerance);
                            BTrouvExt = true;
                            loopTmp.iCurvDeb = i2;
                            loopTmp.iCurvFin = ICurv1;
                        }
                        else
                        {
                            // Neither piece is small enough to count as a loop. The crossing is
                            // recorded as a defect and the search goes on with the next i2, so one
                            // curve can produce several defects.
                            Defect def = new Defect();
                            def.curves = new List<ICurve>();
                            def.curves.Add(Curv);
                            def.curves.Add(c2);
                            def.DefectType = DEF_DEFECT.EXTERNAL_CONTAINER;
                            def.listDots = new List<Point3D>();
                            def.listDots.Add(pts_intersect[0]);
                            lstDefaults.Add(def);
                        }
                    }

                    if (BTrouvExt)
                    {
                        EltsCorrectedStats.Boucles++;
                        // The closing copy is removed first so the index ranges below refer to the
                        // real ring.
                        LstCurves.RemoveAt(LstCurves.Count - 1);

                        // Example: iCurvDeb 1 and iCurvFin 5 remove indices 2, 3 and 4 (count 5 -
                        // 1 - 1 = 3).
                        if (loopTmp.iCurvFin > loopTmp.iCurvDeb)
                        {
                            LstCurves.RemoveRange(loopTmp.iCurvDeb + 1, loopTmp.iCurvFin - loopTmp.iCurvDeb - 1);
                        }
                        else
                        {
                            // Wrap-around example with 10 curves, iCurvDeb 7 and iCurvFin 2: first
                            // indices 8 and 9 are removed (count 10 - 7 - 1), then indices 0 and 1
                            // (count 2).
                            LstCurves.RemoveRange(loopTmp.iCurvDeb + 1, LstCurves.Count - loopTmp.iCurvDeb - 1);
                            LstCurves.RemoveRange(0, loopTmp.iCurvFin);
                        }
                        // The recursive call adds its own closing copy and rescans the shortened
                        // ring. The break then leaves BTrouvExt true, so the final removal below
                        // is skipped.
                        SuppressLoops(ref LstCurves, preciMax, ref lstDefaults);
                        break;
                    }
                    IOldIcurv1 = ICurv1 + 1;
                }
                ICurv1++;
            }
            if (!BTrouvExt) LstCurves.RemoveAt(LstCurves.Count - 1);
        }
  
        /// <summary>
        /// Extends the arc along its own circle to the boundary crossing nearest the chosen end.
        /// The new arc is built through the far endpoint, the midpoint and that crossing. Returns
        /// null when no crossing exists even after the boundary is extended. The caller's arc is
        /// not changed.
        /// </summary>
        private Arc ExtendCircularArc(ICurve arcCurve, ICurve boundary, bool nearStart, double extensionLength)
        {
            Arc arc = arcCurve as Arc;
            Circle circleToExtend = new Circle(arc.Plane, arc.Center, arc.Radius);
            // Intersecting the full circle, not the arc, finds crossings beyond the arc's current
            // ends.
            var intersectPts = Curve.Intersection(boundary, circleToExtend);
            if (intersectPts.Length == 0)
            {
                intersectPts = Curve.Intersection(GetExtendedBoundary(boundary, extensionLength), circleToExtend);
            }
            if (intersectPts.Length == 0)
            {
                return null;
            }

            if (nearStart)
            {
                // GetClosestPoint ignores a crossing equal to the start point itself, so an arc
                // already touching the boundary picks another crossing.
                Point3D closestPt = GetClosestPoint(arc.StartPoint, intersectPts);

                if (closestPt != null)
                {
                    // This three-point arc runs from the old end to the crossing. Its EndPoint is
                    // therefore the new point near the old start.
                    Arc newArc = new Arc(arc.EndPoint, arc.MidPoint, closestPt, false);

                    // Caps the growth. A crossing far around the circle would give a much longer
                    // arc and is rejected; in this near-start branch, control then falls to the
                    // final return null.
                    if (newArc.Length() < arc.Length() + extensionLength + _Tolerance)
                    {
                        // When the old start lies nearer the new point than the old end does, the
                        // arc is reversed, so it keeps the original direction from start to end.
                        if (arc.EndPoint.DistanceTo(newArc.EndPoint) > arc.StartPoint.DistanceTo(newArc.EndPoint))
                        {
                            newArc.Reverse();
                        }
                        newArc.ColorMethod = arc.ColorMethod;
                        newArc.Color = arc.Color;
                        newArc.LayerName = arc.LayerName;
                        return newArc;
                    }
                }
                else
                {
                    // With no usable crossing, the arc is returned unchanged.
                    return arc;
                }
            }
            else
            {
                Point3D closestPt = GetClosestPoint(arc.EndPoint, intersectPts);
                if (closestPt != null)
                {
                    Arc newArc = new Arc(arc.StartPoint, arc.MidPoint, closestPt, false);

                    if (newArc.Length() < arc.Length() + extensionLength + _Tolerance)
                    {
                        if (arc.StartPoint.DistanceTo(newArc.StartPoint) > arc.EndPoint.DistanceTo(newArc.StartPoint))
                        {
                            newArc.Reverse();
                        }
                        newArc.ColorMethod = arc.ColorMethod;
                        newArc.Color = arc.Color;
                        newArc.LayerName = arc.LayerName;
                        return newArc;
                    }
                    else
                    {
                        // Near the end, a too-long result gives back the original arc, while near
                        // the start it gives null.
                        return arc;
                    }
                }
                else
                {
                    return arc;
                }
            }

            return null;
        }

        /// <summary>
        /// Moves the chosen endpoint of the line, in place, to the nearest boundary crossing on a
        /// copy stretched by extensionLength. Returns true whenever any crossing exists, even when
        /// the endpoint is not moved because the crossing is too far away.
        /// </summary>
        private bool ExtendLine(ICurve lineCurve, ICurve boundary, bool nearStart, double extensionLength)
        {
            Line line = lineCurve as Line;
            Line extendedLine = null;
            Vector3D unitVector = null;
            if (nearStart)
            {
                extendedLine = new Line(line.StartPoint, line.EndPoint);

                unitVector = new Vector3D(line.EndPoint, line.StartPoint);
                unitVector.Normalize();

                // Example: a line from (0,0) to (10,0) extended 2 near the start gets its copy's
                // start at (-2,0).
                extendedLine.StartPoint += unitVector * extensionLength;
            }
            else
            {
                extendedLine = new Line(line.StartPoint, line.EndPoint);

                unitVector = new Vector3D(line.StartPoint, line.EndPoint);
                unitVector.Normalize();
                extendedLine.EndPoint += unitVector * extensionLength;
            }

            var intersectPts = Curve.Intersection(boundary, extendedLine);

            if (intersectPts.Length == 0)
            {
                intersectPts = Curve.Intersection(GetExtendedBoundary(boundary, extensionLength), extendedLine);
            }

            if (intersectPts.Length != 0)
            {
                if (nearStart)
                {
                    Point3D closestPt = GetClosestPoint(line.StartPoint, intersectPts);

                    // The strict limit means a crossing exactly extensionLength away is not taken.
                    // Crossings on the inner side of the line count too, since the copy spans the
                    // whole line.
                    if (closestPt != null && closestPt.DistanceTo(line.StartPoint) < extensionLength)
                    {
                        line.StartPoint = closestPt;
                        line.Regen(_RegenTolerance);
                    }
                }
                else
                {
                    Point3D closestPt = GetClosestPoint(line.EndPoint, intersectPts);
                    if (closestPt != null && closestPt.DistanceTo(line.EndPoint) < extensionLength)
                    {
                        line.EndPoint = closestPt;
                        line.Regen(_RegenTolerance);
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Widens the boundary so that near misses still intersect. A line grows by extensionLength
        /// at each end, so a 10-long line with extension 2 becomes 14. An arc becomes its full
        /// circle. Other curve types are returned as they are.
        /// </summary>
        private ICurve GetExtendedBoundary(ICurve boundary, double extensionLength)
        {
            if (boundary is Line)
            {
                Line extendedLine = new Line(boundary.StartPoint, boundary.EndPoint);

                Vector3D unitVector = new Vector3D(extendedLine.StartPoint, extendedLine.EndPoint);
                unitVector.Normalize();
                // The end is pushed out first; the second vector is then taken from the new end,
                // which points the same way back along the line.
                extendedLine.EndPoint += unitVector * extensionLength;

                unitVector = new Vector3D(extendedLine.EndPoint, extendedLine.StartPoint);
                unitVector.Normalize();
                extendedLine.StartPoint += unitVector * extensionLength;
                boundary = extendedLine;
            }
            else if (boundary is Arc)
            {
                Arc arc = boundary as Arc;
                return new Circle(arc.Plane, arc.Center, arc.Radius);
            }
            return boundary;
        }

        /// <summary>
        /// Returns the point nearest to point3D by squared distance, skipping points equal to
        /// point3D. Returns null when the array is empty or holds only such points. On ties, the
        /// first point found is kept.
        /// </summary>
        private Point3D GetClosestPoint(Point3D point3D, Point3D[] intersetionPoints)
        {
            double minDist = double.MaxValue;
            Point3D point = null;

            foreach (var item in intersetionPoints)
            {
                double dist = Point3D.DistanceSquared(point3D, item);

                if (dist < minDist && !point3D.Equals(item))
                {
                    minDist = dist;
                    point = item;
                }
            }
            return point;
        }

        /// <summary>
        /// Returns the contour whose XY bounding box matches the box of all contours, within 0.0001
        /// at both corners. Returns null if none does. Degenerate contours are removed from the
        /// caller's list as a side effect.
        /// </summary>
        public ICurve FindExternCtr(List<ICurve> Contours)
        {
            Point3D gMin_ApoptosisContours = new Point3D();
            Point3D gMax_ApoptosisContours = new Point3D();
            gMin_ApoptosisContours.X = 1e10;
            gMin_ApoptosisContours.Y = 1e10;
            gMax_ApoptosisContours.X = -1e10;
            gMax_ApoptosisContours.Y = -1e10;

            int iExRidCtrs = Contours.Count - 1;

            // The body runs before the test, so an empty list fails on Contours[-1]. Walking
            // backward keeps the remaining indices valid after RemoveAt.
            do
            {
                Entity gm = Contours[iExRidCtrs] as Entity;
                if (gm.BoxMin == null || gm.BoxMax == null)
                {
                    gm.Regen(_RegenTolerance);
                }
                // A box diagonal under _Tolerance means the contour is essentially a point and is
                // dropped.
                if (gm.BoxMin.DistanceTo(gm.BoxMax) < _Tolerance)
                {
                    Contours.RemoveAt(iExRidCtrs);
                }
                iExRidCtrs--;
            }
            while (iExRidCtrs >= 0);

            foreach (var c in Contours)
            {
                Entity L = c as Entity;
                if (L.BoxMin == null || L.BoxMax == null)
                {
                    L.Regen(_RegenTolerance);
                }
                gMin_ApoptosisContours.X = Math.Min(L.BoxMin.X, gMin_ApoptosisContours.X);
                gMin_ApoptosisContours.Y = Math.Min(L.BoxMin.Y, gMin_ApoptosisContours.Y);
                gMax_ApoptosisContours.X = Math.Max(L.BoxMax.X, gMax_ApoptosisContours.X);
                gMax_ApoptosisContours.Y = Math.Max(L.BoxMax.Y, gMax_ApoptosisContours.Y);
            }
            foreach (var c in Contours)
            {
                Entity boundBoxIterator = c as Entity;
                // The global corners keep Z at 0, and DistanceTo is 3D. A contour whose box has a
                // nonzero Z therefore cannot match.
                if (Math.Abs(boundBoxIterator.BoxMin.DistanceTo(gMin_ApoptosisContours)) < 0.0001 &&
                    Math.Abs(boundBoxIterator.BoxMax.DistanceTo(gMax_ApoptosisContours)) < 0.0001)
                {
                    return c;
                }
            }
            return null;
        }

        /// <summary>
        /// Recolours each contour. Those in ClickEnt's colour and line style become construction
        /// curves or CutCW. Others in that line style are remapped from KeepRGB colours to
        /// PF_RGBDefault colours, or else set to construction. Contours in any other style are kept
        /// only when they carry a machining colour. Every KeepRGB key indexed here must exist, or
        /// the dictionary lookup throws.
        /// </summary>
        public void InternalCtrsAttributeColor(ref List<ICurve> Contours, Dictionary<ColorsMapping.IDKEEPColors, Color> KeepRGB, Dictionary<ColorsMapping.IDKEEPColors, Color> PF_RGBDefault, Color ColorConstruction)
        {
            foreach (ICurve ctr in Contours)
            {
                bool BTrouve = false;
                // Line style matches when both are solid or the line type names are equal; the
                // colour must also equal ClickEnt's.
                if ((ctr as Entity).Color == ClickEnt.Color && ((ClickEnt.SolidLine && ISSolidLine(ctr as Entity)) || (ctr as Entity).LineTypeName == ClickEnt.LineTypName))
                {
                    InitEntityBoxes(ctr as Entity);
                    if (ctr is Line)
                    {
                        ChangeColorToConstruct(ctr as Entity);
                        EltsCorrectedStats.ChangeToConstructColor++;
                        EltsCorrectedStats.OpenInternsChangedToConstructColor++;
                    }
                    else if (ctr.StartPoint.DistanceTo(ctr.EndPoint) >= Math.Min((ctr as Entity).BoxSize.X, (ctr as Entity).BoxSize.Y))
                    {
                        // A gap between start and end at least as large as the smaller box side
                        // counts as open. Example: a 10x4 box with a gap of 5 is open; a gap of 1
                        // is treated as closed and gets CutCW.
                        ChangeColorToConstruct(ctr as Entity);
                        EltsCorrectedStats.ChangeToConstructColor++;
                        EltsCorrectedStats.OpenInternsChangedToConstructColor++;
                    }
                    else
                    {
                        (ctr as Entity).Color = PFC.DefaultMappings[ColorsMapping.IDKEEPColors.CutCW];
                    }
                    continue;
                }
                else
                {
                    // Same line style but a different colour: the curve is remapped from a KeepRGB
                    // colour to the matching PF_RGBDefault colour.
                    if ((ClickEnt.SolidLine && ISSolidLine(ctr as Entity)) || (ctr as Entity).LineTypeName == ClickEnt.LineTypName)
                    {
                        foreach (var KVP in PF_RGBDefault.Keys)
                        {
                            // The first key whose KeepRGB colour equals the curve's colour wins.
                            // Construction is skipped, and so is any curve whose colour equals the
                            // CutCCW colour.
                            if (KVP != ColorsMapping.IDKEEPColors.Construction && (ctr as Entity).Color == KeepRGB[KVP] && ((ctr as Entity).Color != KeepRGB[ColorsMapping.IDKEEPColors.CutCCW]))
                            {
                                (ctr as Entity).Color = PF_RGBDefault[KVP];
                                BTrouve = true;
                                break;
                            }
                        }
                        // This runs after the loop and compares the possibly remapped colour
                        // against CutCW2.
                        if ((ctr as Entity).Color == KeepRGB[ColorsMapping.IDKEEPColors.CutCW2])
                        {
                            (ctr as Entity).Color = PF_RGBDefault[ColorsMapping.IDKEEPColors.CutCW];
                            BTrouve = true;
                        }
                        // An unmatched curve becomes construction unless it is red with line
                        // weight 3.
                        if (!BTrouve && (!((ctr as Entity).Color == Color.Red && (ctr as Entity).LineWeight == 3f)))
                        {
                            (ctr as Entity).LineTypeMethod = colorMethodType.byLayer;
                            ChangeColorToConstruct(ctr as Entity);
                            EltsCorrectedStats.ChangeToConstructColor++;
                            // Closed and open curves are counted apart; a start-to-end gap under
                            // _Tolerance counts as closed.
                            if (ctr.StartPoint.DistanceTo(ctr.EndPoint) < _Tolerance)
                            {
                                EltsCorrectedStats.ClosedInternsChangedToConstructColor++;
                            }
                            else
                            {
                                EltsCorrectedStats.OpenInternsChangedToConstructColor++;
                            }
                        }
                    }
                    else if (ctr is Circle && (ctr as Entity).Color != KeepRGB[ColorsMapping.IDKEEPColors.Bending] && (ctr as Entity).Color != KeepRGB[ColorsMapping.IDKEEPColors.Piercing] && (ctr as Entity).Color != KeepRGB[ColorsMapping.IDKEEPColors.Milling] && (ctr as Entity).Color != KeepRGB[ColorsMapping.IDKEEPColors.Tapping])
                    {
                        // In another line style, a circle stays as it is only when it has the
                        // Bending, Piercing, Milling or Tapping colour.
                        ChangeColorToConstruct(ctr as Entity);
                        EltsCorrectedStats.ChangeToConstructColor++;
                    }
                    else if ((ctr as Entity).Color != KeepRGB[ColorsMapping.IDKEEPColors.Bending])
                    {
                        // Any other non-circle curve keeps its colour only when that colour is
                        // Bending; the Bending branch below then maps it to the PF default.
                        ChangeColorToConstruct(ctr as Entity);
                        EltsCorrectedStats.ChangeToConstructColor++;
                    }
                    else
                    {
                        (ctr as Entity).Color = PF_RGBDefault[ColorsMapping.IDKEEPColors.Bending];
                        (ctr as Entity).LineTypeMethod = colorMethodType.byLayer;
                    }
                }
            }
        }

        /// <summary>
        /// Packs a curve's bounding box and its consecutive vertex pairs as XY segments; n vertices
        /// give n - 1 segments. The segments are sorted by the Y of their first point.
        /// </summary>
        public InfoCtr GetInfoCtr(ICurve curv)
        {
            Entity E = curv as Entity;
            InfoCtr InfoC = new InfoCtr();
            InfoC.curve = curv;
            if (E.BoxMin == null)
            {
                E.Regen(_RegenTolerance);
            }
            InfoC.boxmin = E.BoxMin;
            InfoC.boxmax = E.BoxMax;
            InfoC.Segs = new List<Seg>();

            Point3D[] PtsV = E.Vertices;
            Point3D pPrec = null;

            foreach (Point3D pCour in PtsV)
            {
                // Seg is assigned field by field without new, so it and its pt1/pt2 members are
                // value types.
                Seg L;
                if (pPrec != null)
                {
                    L.pt1.X = pPrec.X;
                    L.pt1.Y = pPrec.Y;
                    L.pt2.X = pCour.X;
                    L.pt2.Y = pCour.Y;
                    InfoC.Segs.Add(L);
                }
                pPrec = pCour;
            }
            // OrderBy is a stable sort, so segments with the same pt1.Y keep their vertex order.
            InfoC.Segs = InfoC.Segs.OrderBy(A => A.pt1.Y).ToList();
            return InfoC;
        }
    }
}
