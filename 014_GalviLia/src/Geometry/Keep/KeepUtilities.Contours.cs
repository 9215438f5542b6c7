/*
 * Turns a straight cut line into short Marking-colored strokes at each end, and assembles loose 2D
 * elements into contours. The CreateCtrs overloads that return a list wrap the core CreateCtrs and
 * then split its output into closed contours and open ones. The core works in stages. It sorts
 * elements by line style and color and chains them end to end at growing gap tolerances. It then
 * turns each piece to follow the chain and, depending on color and line style, trims, connects,
 * removes loops and optimises the chain before packing it into a composite curve. Closed input
 * elements are taken out of the caller's list, handled separately at the end, and the member
 * memCurvesToCA is passed by reference into every optimisation call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using devDept.Geometry;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Graphics;

using m3d = devDept.Geometry;
using GalviLia.Geometry.CurveConverters;
using GalviLia.Geometry.Data;

namespace GalviLia.Geometry.Keep
{
    public partial class KeepUtilities : WorkUnit
    {

        /// <summary>
        /// Creation de symboles de decoupe (3 traits) pour les lignes de coupes qui se
        /// confondent avec les lignes de pliages
        /// </summary>
        /// <param name="curve">la ligne de coupe</param>
        /// <returns>les elements a construire</returns>
        public List<ICurve> AddBendingSymbol(ICurve curve, byte SymbolTyp,
        Dictionary<ColorsMapping.IDKEEPColors, Color> KeepRGB)
        {
            // le is the length of each stroke laid along the line from each end; ld is the length
            // of the perpendicular tick and of the optional hook.
            double le = 5.0;
            double ld = 2.0;

            // Result list; it stays empty for anything that is not a Line or that has zero length.
            List<ICurve> cloc = new List<ICurve>();

            if (!(curve is Line))
                return cloc;

            Line lineCurve = curve as Line;

            double lg = curve.Length();
            if (lg == 0 || (le == 0 && ld == 0))
                return cloc;

            // On short lines the end strokes shrink so they leave a gap of at least 2 in the
            // middle: a line of length 8 gives le = 8/2 - 1 = 3, so the strokes cover 0 to 3 and 5
            // to 8. At length 2 or less, le drops to zero or below and the along-line strokes are
            // skipped.
            if (lg < 2.0 * le + 1)
                le = lg / 2 - 1;

            // Unit direction of the line; (-n.Y, n.X) used below is this direction turned a
            // quarter turn counter-clockwise, which gives the tick direction.
            Vector3D n = lineCurve.Direction;
            n.Normalize();

            // Every stroke is created flat at z = 0, whatever the elevation of the source line.
            double z = 0.0;
            // Two strokes along the line, one running inward from the start and one from the end;
            // for a line from (0,0) to (100,0) they run (0,0)-(5,0) and (100,0)-(95,0).
            if (le > 0)
            {
                Entity ent = new Line(curve.StartPoint.X, curve.StartPoint.Y, z,
                    curve.StartPoint.X + n.X * le, curve.StartPoint.Y + n.Y * le, z);
                // Each stroke gets the Marking color from KeepRGB, the source line's layer and
                // line weight 1, all set per entity.
                ent.ColorMethod = colorMethodType.byEntity;
                ent.Color = KeepRGB[ColorsMapping.IDKEEPColors.Marking];
                ent.LayerName = (curve as Entity).LayerName;
                ent.LineWeightMethod = colorMethodType.byEntity;
                ent.LineWeight = 1;
                cloc.Add(ent as ICurve);
                ent = new Line(curve.EndPoint.X, curve.EndPoint.Y, z,
                  curve.EndPoint.X - n.X * le, curve.EndPoint.Y - n.Y * le, z);
                ent.ColorMethod = colorMethodType.byEntity;
                ent.Color = KeepRGB[ColorsMapping.IDKEEPColors.Marking];
                ent.LayerName = (curve as Entity).LayerName;
                ent.LineWeightMethod = colorMethodType.byEntity;
                ent.LineWeight = 1;
                cloc.Add(ent as ICurve);
            }

            // Both differences reduce to n.Y*ld and n.X*ld, so the ticks are drawn only when the
            // tick length exceeds _Tolerance along at least one axis.
            if (Math.Abs(n.X * le - (n.X * le - n.Y * ld)) > _Tolerance ||
                Math.Abs(n.Y * le - (n.Y * le - n.X * ld)) > _Tolerance)
            {
                // Ticks rise from the inner end of each stroke on the same side of the line; in
                // the example they run (5,0)-(5,2) and (95,0)-(95,2).
                Entity ent = new Line(
                    curve.StartPoint.X + n.X * le, curve.StartPoint.Y + n.Y * le, z,
              curve.StartPoint.X + n.X * le - n.Y * ld, curve.StartPoint.Y + n.Y * le + n.X * ld, z);
                ent.ColorMethod = colorMethodType.byEntity;
                ent.Color = KeepRGB[ColorsMapping.IDKEEPColors.Marking];
                ent.LayerName = (curve as Entity).LayerName;
                ent.LineWeightMethod = colorMethodType.byEntity;
                ent.LineWeight = 1;
                cloc.Add(ent as ICurve);
                ent = new Line(
                    curve.EndPoint.X - n.X * le, curve.EndPoint.Y - n.Y * le, z,
                  curve.EndPoint.X - n.X * le - n.Y * ld, curve.EndPoint.Y - n.Y * le + n.X * ld, z);
                ent.ColorMethod = colorMethodType.byEntity;
                ent.Color = KeepRGB[ColorsMapping.IDKEEPColors.Marking];
                ent.LayerName = (curve as Entity).LayerName;
                ent.LineWeightMethod = colorMethodType.byEntity;
                ent.LineWeight = 1;
                cloc.Add(ent as ICurve);
            }

            // Symbol type 1 adds a hook at the top of each tick, pointing back toward the nearer
            // end of the line; any other value stops at the ticks.
            if (SymbolTyp == 1)
            {
                // Same reduction as for the ticks: the differences are n.X*ld and n.Y*ld, so hooks
                // need a non-negligible ld.
                if (Math.Abs(n.X * le - n.Y * ld - (n.X * le - n.Y * ld - n.X * ld)) > _Tolerance ||
                  Math.Abs(n.Y * le + n.X * ld - (n.Y * le + n.X * ld - n.Y * ld)) > _Tolerance)
                {
                    // In the example the hooks run (5,2)-(3,2) and (95,2)-(97,2); this Line
                    // overload takes only X and Y coordinates.
                    Entity ent = new Line(
                        curve.StartPoint.X + n.X * le - n.Y * ld, curve.StartPoint.Y + n.Y * le + n.X * ld,
                  curve.StartPoint.X + n.X * le - n.Y * ld - n.X * ld, curve.StartPoint.Y + n.Y * le + n.X * ld - n.Y * ld);
                    ent.ColorMethod = colorMethodType.byEntity;
                    ent.Color = KeepRGB[ColorsMapping.IDKEEPColors.Marking];
                    ent.LayerName = (curve as Entity).LayerName;
                    ent.LineWeightMethod = colorMethodType.byEntity;
                    ent.LineWeight = 1;
                    cloc.Add(ent as ICurve);
                    ent = new Line(
                        curve.EndPoint.X - n.X * le - n.Y * ld, curve.EndPoint.Y - n.Y * le + n.X * ld,
                  curve.EndPoint.X - n.X * le - n.Y * ld + n.X * ld, curve.EndPoint.Y - n.Y * le + n.X * ld + n.Y * ld);
                    ent.ColorMethod = colorMethodType.byEntity;
                    ent.Color = KeepRGB[ColorsMapping.IDKEEPColors.Marking];
                    ent.LayerName = (curve as Entity).LayerName;
                    ent.LineWeightMethod = colorMethodType.byEntity;
                    ent.LineWeight = 1;
                    cloc.Add(ent as ICurve);
                }
            }

            // The list holds the along-line strokes, then the ticks, then the hooks, each as a
            // start-side and end-side pair.
            return cloc;
        }

        /// <summary>
        /// Creation des contours
        /// </summary>
        /// <param name="iListSeg">Tous les elements envoye par l'IU</param>
        /// <returns>les contours</returns>
        public List<ICurve> CreateCtrs(List<JointElement> iListSeg, double Precision, double PrecisionCA,
          ref List<ICurve> oLstOpenCtrs, Color CutCW)
        {
            // The Marking color read from the shared default mapping serves as the construction
            // color, so elements of that color are chained only across a near-zero gap.
            List<ICurve> Contours = new List<ICurve>();
            oLstOpenCtrs = new List<ICurve>();
            List<Defect> lstDefaults = new List<Defect>();
            int oEltCorr = 0;

            Color ColorConstruction = PFC.DefaultMappings[ColorsMapping.IDKEEPColors.Marking];
            // The CutCW mapping is saved and replaced by the caller's CutCW for the duration of
            // the core call, so elements of that color are handled as CutCW cuts; it is put back
            // afterward.
            Color ColorCut = PFC.DefaultMappings[ColorsMapping.IDKEEPColors.CutCW];

            PFC.DefaultMappings[ColorsMapping.IDKEEPColors.CutCW] = CutCW;
            CreateCtrs(iListSeg, Precision, PFC.DefaultMappings, ColorConstruction, ref oEltCorr, ref Contours, ref lstDefaults, PrecisionCA);
            PFC.DefaultMappings[ColorsMapping.IDKEEPColors.CutCW] = ColorCut;

            // The walk runs backward so removing an open contour does not shift the indices still
            // to be visited; open contours therefore land in oLstOpenCtrs in reverse order.
            int n = Contours.Count();
            while (--n >= 0)
            {
                if (!Contours[n].IsClosed)
                {
                    oLstOpenCtrs.Add(Contours[n]);
                    Contours.RemoveAt(n);
                }
            }

            return Contours;
        }
        /// <summary>
        /// Same as the overload above, but the CutCW mapping is left as it is.
        /// </summary>
        public List<ICurve> CreateCtrs(List<JointElement> iListSeg, double Precision, double PrecisionCA,
          ref List<ICurve> oLstOpenCtrs)
        {
            List<ICurve> Contours = new List<ICurve>();
            oLstOpenCtrs = new List<ICurve>();
            List<Defect> lstDefaults = new List<Defect>();
            int oEltCorr = 0;

            Color ColorConstruction = PFC.DefaultMappings[ColorsMapping.IDKEEPColors.Marking];

            CreateCtrs(iListSeg, Precision, PFC.DefaultMappings, ColorConstruction, ref oEltCorr, ref Contours, ref lstDefaults, PrecisionCA);

            int n = Contours.Count();
            while (--n >= 0)
            {
                if (!Contours[n].IsClosed)
                {
                    oLstOpenCtrs.Add(Contours[n]);
                    Contours.RemoveAt(n);
                }
            }

            return Contours;
        }

        public void CreateCtrs(List<JointElement> iListSeg, double Precision,
        Dictionary<ColorsMapping.IDKEEPColors, Color> KeepRGB, Color ColorConstruction,
          ref int oEltCorr, ref List<ICurve> Contours, ref List<Defect> lstDefaults, double PrecisionCA)
        {
            // Contours may arrive null; contours found here are appended to whatever it already
            // holds.
            if (Contours == null)
                Contours = new List<ICurve>();

            List<JointElement> lstElts;
            List<Point2DOpt> lstPoints;
            CompositeCurve cc;
            // Successive gap limits tried when chaining, from tightest to widest; `it` becomes the
            // index of the last level tried.
            double[] Tols = { _Tolerance, _RegenTolerance, 1.0, 2.0 };
            Color ColorToBeJoined = KeepRGB[ColorsMapping.IDKEEPColors.Marking];
            int it = 0;
            // `it` is set to the last index whose tolerance Precision reaches: a Precision of 1.5
            // gives it = 2 because 1.0 <= 1.5 < 2.0. When Precision reaches 2.0, the last level
            // becomes Precision itself, for example 5.0.
            if (Precision > _Tolerance)
            {
                for (int i = 0; i <= 3; i++)
                {
                    if (Precision >= Tols[i])
                        it = i;
                }

                if (it == 3)
                    Tols[3] = Precision;
            }
            else
            {
                // A Precision at or below _Tolerance replaces only the first level; `it` stays 0,
                // so only that level is tried.
                Tols[0] = Precision;
            }

            bool memIntersect = false;
            bool exitColor = false;
            Point2DOpt sel = new Point2DOpt();
            double Tol;

            // Closed elements need no chaining, so they are removed from the caller's list,
            // walking backward so no element is skipped, and are handled after all chains.
            List<JointElement> lstClosedElts = new List<JointElement>();
            for (int j = iListSeg.Count - 1; j >= 0; j--)
            {
                if (iListSeg[j].Ic.IsClosed)
                {
                    lstClosedElts.Add(iListSeg[j]);
                    iListSeg.RemoveAt(j);
                }
            }

            // Solid-line elements form the first group, followed by one group per line type name
            // of the non-solid elements; a chain never mixes groups, and within a group it never
            // mixes colors.
            var lstSolidLines = iListSeg.Where(P => P.SolidLine).ToList();
            var lst = iListSeg.Where(P => !P.SolidLine).GroupBy(P => (P.Ic as Entity).LineTypeName).Select(P => P.ToList()).ToList();
            lst.Insert(0, lstSolidLines);

            foreach (var LLst in lst)
                foreach (var lstEltsOrderByColors in LLst.GroupBy(P => P.Color).Select(P => P.ToList()).ToList())
                {
                    // Half the shortest element length, capped at Precision/2, is squared so it
                    // can be compared with squared distances: a shortest length of 0.6 with
                    // Precision 1 gives 0.09, which is 0.3 squared. A candidate closer than that
                    // is taken at once, without looking for a nearer one.
                    double MinLgForIntersection = Precision;
                    foreach (var oJE in lstEltsOrderByColors)
                        if (oJE.Length() < MinLgForIntersection)
                            MinLgForIntersection = oJE.Length();

                    MinLgForIntersection *= MinLgForIntersection;
                    MinLgForIntersection /= 4;
                    // oEltCorr is reset for every color group, so after the call it holds only the
                    // count from the last group processed.
                    oEltCorr = 0;
                    var JERef = lstEltsOrderByColors[0];
                    // Each pass takes the first remaining element as the seed of a new chain and
                    // grows it until no element fits; lstPoints holds the chain's points in order
                    // and always has one more entry than lstElts.
                    while (lstEltsOrderByColors.Count > 0)
                    {
                        Color entColor = ((lstEltsOrderByColors[0].Ic as Entity).Color);
                        string entLeteName = ((lstEltsOrderByColors[0].Ic as Entity).LineTypeName);
                        bool solidLine = lstEltsOrderByColors[0].SolidLine;

                        lstPoints = new List<Point2DOpt>();
                        lstElts = new List<JointElement>();

                        lstPoints.Add(lstEltsOrderByColors[0].start);
                        lstPoints.Add(lstEltsOrderByColors[0].end);
                        lstElts.Add(lstEltsOrderByColors[0]);
                        lstEltsOrderByColors.RemoveAt(0);

                        exitColor = false;
                        // At each tolerance level, k = 0 grows the chain at its tail and k = 1 at
                        // its head; each direction repeats for as long as something was attached.
                        for (int j = 0; j <= it && !exitColor; j++)
                        {
                            for (byte k = 0; k < 2; k++)
                            {
                                bool Continue = true;
                                while (Continue)
                                {
                                    Point2DOpt memp = (k == 0) ? lstPoints[lstPoints.Count - 1] : lstPoints[0];

                                    // Construction-colored elements join only when the squared gap
                                    // is below 0.0001, meaning a gap under 0.01; other elements
                                    // use the squared level tolerance.
                                    if (entColor == ColorConstruction)
                                        Tol = 0.0001;
                                    else
                                        Tol = Tols[j] * Tols[j];

                                    // Every endpoint closer than Tol becomes the current best, and
                                    // Tol shrinks to its distance, so the nearest endpoint wins
                                    // unless the early break fires.
                                    Continue = false;
                                    for (int i = 0; i < lstEltsOrderByColors.Count; i++)
                                    {
                                        JointElement oJE = lstEltsOrderByColors[i];

                                        double dist = (memp.X - oJE.start.X) * (memp.X - oJE.start.X) + (memp.Y - oJE.start.Y) * (memp.Y - oJE.start.Y);
                                        if (dist < Tol)
                                        {
                                            Tol = dist;
                                            // Matching an element's start makes its end the
                                            // chain's new extremity; the end check below does the
                                            // reverse.
                                            sel = oJE.end;
                                            JERef = oJE;
                                            Continue = true;
                                            // The count rises each time a candidate with a gap
                                            // over 0.01 becomes the current best, so a single
                                            // joint can add more than one.
                                            if (dist > 0.0001)
                                                oEltCorr++;

                                            if (memIntersect || dist < MinLgForIntersection)
                                                break;
                                        }

                                        dist = (memp.X - oJE.end.X) * (memp.X - oJE.end.X) + (memp.Y - oJE.end.Y) * (memp.Y - oJE.end.Y);
                                        if (dist < Tol)
                                        {
                                            Tol = dist;
                                            sel = oJE.start;
                                            JERef = oJE;
                                            Continue = true;
                                            if (dist > 0.0001)
                                                oEltCorr++;

                                            if (memIntersect || dist < MinLgForIntersection)
                                                break;
                                        }
                                    }

                                    if (Continue)
                                    {
                                        // The chosen element goes to the tail for k = 0 and to the
                                        // head for k = 1, which keeps points and elements in the
                                        // same order.
                                        if (k == 0)
                                        {
                                            lstPoints.Add(sel);
                                            lstElts.Add(JERef);
                                        }
                                        else
                                        {
                                            lstPoints.Insert(0, sel);
                                            lstElts.Insert(0, JERef);
                                        }
                                        lstEltsOrderByColors.Remove(JERef);

                                        // The chain counts as closed once it has at least two
                                        // elements and its two ends lie within the current level,
                                        // compared here as a plain distance; exitColor then stops
                                        // wider levels from being tried.
                                        if (lstPoints.Count > 2)
                                        {
                                            if (lstPoints[0].DistanceTo(lstPoints[lstPoints.Count - 1]) < Tols[j])
                                            {
                                                Continue = false;
                                                exitColor = true;
                                            }
                                        }
                                    }
                                }
                            }
                            //end for k
                        }
                        //end for j

                        var lloc = new List<ICurve>();
                        // Each element is checked against the chain point before it. If its end is
                        // nearer that point, the curve is reversed and its cached start and end
                        // are refreshed, so every curve runs in the chain's direction.
                        int ipts = 0;
                        foreach (var oJE in lstElts)
                        {
                            Point3D pt = new Point3D(lstPoints[ipts].X, lstPoints[ipts].Y, 0);
                            if (pt.DistanceTo(oJE.Ic.StartPoint) > pt.DistanceTo(oJE.Ic.EndPoint))
                            {
                                oJE.Ic.Reverse();
                                oJE.start.X = oJE.Ic.StartPoint.X;
                                oJE.start.Y = oJE.Ic.StartPoint.Y;
                                oJE.end.X = oJE.Ic.EndPoint.X;
                                oJE.end.Y = oJE.Ic.EndPoint.Y;
                                (oJE.Ic as Entity).Regen(_RegenTolerance);
                            }
                            ipts++;
                            lloc.Add(oJE.Ic);
                        }
                        // The oriented curves are handed by reference to
                        // ExplodeListCCurvesInListCurves before any joining or optimising step.
                        ExplodeListCCurvesInListCurves(ref lloc);

                        // optimisation CA des courbes
                        if (lloc.Count > 1 || PrecisionCA > 0)
                        {
                            // Solid Marking chains are only optimised, with a tolerance ten times
                            // tighter: a PrecisionCA of 0.5 gives 0.05.
                            if (entColor == ColorToBeJoined && solidLine)
                            {
                                if (PrecisionCA > 0)
                                {
                                    lloc = GalviLia.Geometry.CurveConverters.OptimizeCurve.ComputeAE_CA(lloc, PrecisionCA/10, ref memCurvesToCA);
                                }
                            }
                            else if (entColor == KeepRGB[ColorsMapping.IDKEEPColors.CutCW] ||
                                     entColor == KeepRGB[ColorsMapping.IDKEEPColors.CutCW2] ||
                                      entColor == KeepRGB[ColorsMapping.IDKEEPColors.Open])
                            {
                                // Cut and open chains are reworked only when their line style
                                // matches ClickEnt, meaning both are solid or both have the same
                                // line type name.
                                if ((ClickEnt.SolidLine && solidLine) || entLeteName == ClickEnt.LineTypName)
                                {
                                    if (entColor == KeepRGB[ColorsMapping.IDKEEPColors.CutCW] ||
                                     entColor == KeepRGB[ColorsMapping.IDKEEPColors.CutCW2] ||
                                      entColor == KeepRGB[ColorsMapping.IDKEEPColors.Open])
                                    {
                                        // Gaps are closed first by trimming or extending and then
                                        // by connecting at Precision; a chain whose ends then meet
                                        // within Precision has its loops removed, and the problems
                                        // found are collected in lstDefaults.
                                        TrimExtendListCurves(ref lloc, Precision);
                                        ConnectListCurves(ref lloc, Precision);

                                        if (lloc[0].StartPoint.DistanceTo(lloc[lloc.Count - 1].EndPoint) < Precision)
                                        {
                                            SuppressLoops(ref lloc, Precision, ref lstDefaults);
                                        }
                                    }

                                    if (PrecisionCA > 0)
                                    {
                                        lloc = GalviLia.Geometry.CurveConverters.OptimizeCurve.ComputeAE_CA(lloc, PrecisionCA, ref memCurvesToCA);

                                        // After optimisation the pieces are reconnected at
                                        // _RegenTolerance; CutCW and CutCW2 chains that still
                                        // close get a second loop pass at _Tolerance.
                                        ConnectListCurves(ref lloc, _RegenTolerance);

                                        if (entColor == KeepRGB[ColorsMapping.IDKEEPColors.CutCW] ||
                                            entColor == KeepRGB[ColorsMapping.IDKEEPColors.CutCW2])
                                        {
                                            if (lloc[0].StartPoint.DistanceTo(lloc[lloc.Count - 1].EndPoint) < Precision)
                                            {
                                                SuppressLoops(ref lloc, _Tolerance, ref lstDefaults);
                                            }
                                        }
                                    }
                                }
                            }
                            // Several curves become one composite curve that takes the first
                            // curve's line type. Its color is kept when IsKEEPColor accepts it;
                            // otherwise it is switched to the construction color and counted in
                            // EltsCorrectedStats.
                            if (lloc.Count > 1)
                            {
                                cc = new CompositeCurve(lloc.ToList(), false);

                                cc.ColorMethod = colorMethodType.byEntity;
                                if (IsKEEPColor(KeepRGB, (lloc[0] as Entity).Color, true))
                                {
                                    cc.Color = (lloc[0] as Entity).Color;
                                }
                                else
                                {
                                    ChangeColorToConstruct(cc);
                                    this.EltsCorrectedStats.ChangeToConstructColor++;
                                }
                                cc.LineTypeName = (lloc[0] as Entity).LineTypeName;

                                Contours.Add(cc);
                            }
                            else
                            {
                                Contours.Add(lloc[0]);
                            }
                        }
                        else
                        {
                            // With a single curve and no optimisation requested, the curve is
                            // added unchanged.
                            Contours.Add(lloc[0]);
                        }
                    }
                    //end while
                }
            //endfor each

            foreach (JointElement joint in lstClosedElts)
            {
                // Closed elements in CutCW, CutCCW, CutCW2 or Open color are rebuilt unless
                // IsCircle accepts them; every other closed element is added unchanged.
                if ((joint.Ic as Entity).Color == KeepRGB[ColorsMapping.IDKEEPColors.CutCW] ||
                  (joint.Ic as Entity).Color == KeepRGB[ColorsMapping.IDKEEPColors.CutCCW] ||
                  (joint.Ic as Entity).Color == KeepRGB[ColorsMapping.IDKEEPColors.CutCW2] ||
                  (joint.Ic as Entity).Color == KeepRGB[ColorsMapping.IDKEEPColors.Open])
                {
                    if (!IsCircle(joint.Ic))
                    {
                        // The pieces are optimised when PrecisionCA is set, and only CutCW
                        // outlines get loop removal at Precision. The result is reassembled into a
                        // composite with the first piece's color and line type.
                        var l = ExplodeCCurveInListCurves(joint.Ic);
                        if (PrecisionCA > 0)
                        {
                            l = GalviLia.Geometry.CurveConverters.OptimizeCurve.ComputeAE_CA(l, PrecisionCA, ref memCurvesToCA);
                        }

                        if ((joint.Ic as Entity).Color == KeepRGB[ColorsMapping.IDKEEPColors.CutCW])
                        {
                            SuppressLoops(ref l, Precision, ref lstDefaults);
                        }

                        cc = new CompositeCurve(l.ToList(), false);

                        cc.ColorMethod = colorMethodType.byEntity;
                        cc.Color = (l[0] as Entity).Color;

                        cc.LineTypeName = (l[0] as Entity).LineTypeName;

                        Contours.Add(cc);
                    }
                    else
                    {
                        Contours.Add(joint.Ic);
                    }
                }
                else
                    Contours.Add(joint.Ic);
            }
        }
    }
}
