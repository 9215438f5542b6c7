/*
 * Builds the outer contour and the inner contours of a part from a list of drawing entities, and
 * reports the defects found along the way. The connected curves are read first, and their line
 * type and colour are made consistent. Duplicate lines, circles, arcs and curves are then removed,
 * and the outer closed contour is found in one of three ways. Elements lying outside the outer
 * contour are dropped and short segments and arcs are merged; the rest become inner contours,
 * which are clipped, recoloured and sorted behind the outer one. The method reads and writes class
 * state (ClickEnt, UCV, EltsCorrectedStats, memCurvesToCA, LstEltsOutsideCtrExtern) and changes
 * the caller's KeepRGB, Contours and TabStats in place.
 */
using System;
using io = System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Diagnostics;
using System.Threading;
using Media = System.Windows.Media;
using DColor = System.Drawing.Color;
using System.Data;
using devDept.Serialization;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using devDept.Graphics;
using GalviLia.Geometry.CurveConverters;
using GalviLia.Geometry.Data;


namespace GalviLia.Geometry.Keep
{
    public partial class KeepUtilities : devDept.Eyeshot.WorkUnit
    {

        /// <summary>
        /// Returns null when a progress check asks to stop or when no usable outer contour comes
        /// out, and returns LstDefects with Contours untouched when none of the three outer-contour
        /// paths succeeds. On success Contours holds the outer contour first, then the cut or open
        /// coloured contours, then the other curves and any bending symbols. KeepRGB is a
        /// reference, so its CutCW entry overwritten below stays changed for the caller. TabStats
        /// needs at least four slots.
        /// </summary>
        public List<Defect> ExeKeep(Model DevDeptModel, List<devDept.Eyeshot.Entities.Entity> AllLst,
                                    ref List<devDept.Eyeshot.Entities.ICurve> Contours, Dictionary<ColorsMapping.IDKEEPColors, DColor> KeepRGB,
                                    Dictionary<ColorsMapping.IDKEEPColors, DColor> PF_RGBDefault, DColor ColorConstruction,
                                    double PrecisionKEEP, bool AllColors, byte ChoiceTopologyDrawing, double PrecisionCA, bool PFArtist,
                                    int[] TabStats)
        {
            // Goes up by one at each progress checkpoint, so the bar advances in fixed steps
            // whatever path the method takes.
            int ProgressIndex = 0;

            // Each of these blocks follows the same pattern: a true result from ProgressDevDept
            // ends the method with null, so callers must treat null as a stop as well as a
            // failure.
            if (UCV != null)
            {
                UCV.ProgressBar = ++ProgressIndex;
                if (ProgressDevDept(ProgressIndex)) return null;
            }

            // Passed by ref to every CreateCtrs call, so its count carries across the grid groups
            // and the final pass.
            int GeneratedNumberCurves = 0;

            DColor cutEntitiesColor = KeepRGB[ColorsMapping.IDKEEPColors.CutCW];

            List<Defect> LstDefects = new List<Defect>();

            // lecture 
            CurveTools CT = new CurveTools();
            // The JointElement list read here is the working set that every later step narrows,
            // reorders or replaces.
            List<JointElement> JTEM = CT.GetConnectedCurves(AllLst, DevDeptModel);

            // en cas de plusieurs types de lignes l'une solide et l'autre discontinue
            // on choisit le solide pour la courbe extérieure
            string ClickEntLigTyp = " ";
            // ClickEntLigTyp uses " " to mean that no solid type has been found yet. The first
            // solid element with a null line type sets it to null and stops the search. Otherwise
            // the first solid element's type name is used, for example "Continuous" when the solid
            // elements are named "Continuous" and "Dashed".
            foreach (var p in JTEM.ToList())
            {
                // The loop walks a copy of the list, so entries with a null curve can be removed
                // from JTEM here.
                if (p.Ic == null) JTEM.Remove(p);
                // if 2 ou plusieurs types de lignes en contours --> continuous
                if (p.SolidLine == true && p.LineTypeName == null)
                {
                    // A null name wins over any named type, so every solid element ends up with no
                    // line type name.
                    ClickEntLigTyp = null;
                    break;
                }
                // sinon on prend le type solide [continuous]
                if (p.SolidLine == true && ClickEntLigTyp == " ") ClickEntLigTyp = p.LineTypeName;
            }
            // Gives every solid element, and the entity behind it, the same type name, so solid
            // pieces of the contour can join into one curve.
            foreach (var p in JTEM)
            {
                if (p.SolidLine == true)
                {
                    p.LineTypeName = ClickEntLigTyp;
                    ((devDept.Eyeshot.Entities.Entity)p.Ic).LineTypeName = ClickEntLigTyp;
                }
            }

            try
            {
                // JTEM[0] throws if the list is empty; the catch turns that, or any other
                // exception here, into a null result.
                ClickEnt.LineTypName = JTEM[0].LineTypeName;
            }
            catch
            { return null; }
            // The first element's colour becomes the reference colour used by all the overlap
            // removers below.
            ClickEnt.Color = JTEM[0].Color;

            // Overwrites the caller's CutCW entry. Later tests against KeepRGB CutCW therefore
            // mean the colour that was actually clicked.
            KeepRGB[ColorsMapping.IDKEEPColors.CutCW] = ClickEnt.Color;
            ClickEnt.SolidLine = false;
            if (ClickEnt.LineTypName != null)
            {
                // A line type whose pattern has no dashes counts as solid, as does a missing type
                // name.
                if (DevDeptModel.LineTypes[ClickEnt.LineTypName].Pattern.Length == 0) ClickEnt.SolidLine = true;
            }
            else
                ClickEnt.SolidLine = true;

            // initialisation des listes
            // Automatisation reconstruction du contour extérieur reconstruit CCND

            double ContourSurface = 0.0;
            List<JointElement> tstJTEI = new List<JointElement>();
            // Checked only now, after JTEM[0] has already been read above.
            if (AllLst.Count == 0)
            {
                return null;
            }
            ICurve simpleIC = null;
            Entity cloneEDT = null;
            //********************************************************************
            // Reconstruction du contour extérieur
            //********************************************************************

            Stopwatch tps = new Stopwatch();
            tps.Start();

            // suppression des overlapped lines car sinon le regroupement par bout des overlapped lies ne permet pas de constuire
            // une seule courbe fermée validable
            ICurve startIC = JTEM[0].Ic;


            // on recolore toutes lignes des contours en cutcolor
            if ((KeepRGB[ColorsMapping.IDKEEPColors.CutCW].ToArgb() == DColor.Black.ToArgb() ||
                KeepRGB[ColorsMapping.IDKEEPColors.CutCW].ToArgb() == DColor.White.ToArgb()))
            {
                (startIC as Entity).Color = KeepRGB[ColorsMapping.IDKEEPColors.CutCW];
                // Runs only when the cut colour is black or white. Black and white elements then
                // take that colour. For example, with a black cut colour, white elements become
                // black and other colours stay as they are.
                foreach (var s in JTEM)
                {
                    if ((s.Color.ToArgb() == DColor.Black.ToArgb() ||
                        s.Color.ToArgb() == DColor.White.ToArgb()) == false) continue;

                    s.Color = KeepRGB[ColorsMapping.IDKEEPColors.CutCW];
                    (s.Ic as Entity).Color = KeepRGB[ColorsMapping.IDKEEPColors.CutCW];
                }
            }
            // convert polylines in Od and 2d compositecurves to list 3d lines or arcs
            ConvertCurveToCircle(ref JTEM);
            // Lines and circles are normalised before the overlap passes, so polylines and
            // composite curves also take part in the duplicate checks.
            ConvertCurveToLine(ref JTEM);
            // Up to 19999 lines are deduplicated in one pass. From 20000 lines on, GridList splits
            // the lines into groups and each group is handled separately. The list that GridList
            // fills through its ref argument is treated as one more group. Each result is appended
            // after the non-line elements.
            if (JTEM.Where(X => X.Ic as Line != null).ToList().Count() < 20000)
            {
                DelOverlayLines(ref JTEM, ClickEnt.Color, ref startIC, true);
            }
            else
            {
                List<JointElement> LstNonLines = new List<JointElement>();
                List<JointElement> LstNonLinesPr = JTEM.Where(X => !(X.Ic is Line)).ToList<JointElement>();
                List<JointElement> tstLstLines = JTEM.Where(X => X.Ic as Entity is Line).ToList<JointElement>();
                List<List<JointElement>> LTCurv = GridList(tstLstLines, ref LstNonLines);
                JTEM = LstNonLinesPr;
                LTCurv.Add(LstNonLines);
                foreach (List<JointElement> LstTst in LTCurv)
                {
                    // A foreach iteration variable cannot be passed by ref, so the same list is
                    // aliased through a local. DelOverlayLines may then replace it, and the
                    // replacement is what gets appended.
                    List<JointElement> LstTstDupl = LstTst;
                    DelOverlayLines(ref LstTstDupl, ClickEnt.Color, ref startIC, true);
                    JTEM.AddRange(LstTstDupl);
                }
            }

            // Timings are written to the console only. They do not affect the result.
            tps.Stop(); Console.WriteLine("DelOverlayLines() tps = " + tps.ElapsedMilliseconds);

            tps = new Stopwatch();
            tps.Start();

            // Circles follow the same 20000-item split as the lines above, with IsCircle selecting
            // the elements.
            if (JTEM.Where(X => IsCircle(X.Ic)).ToList().Count() < 20000)
            {
                DelOverlayCircles(ref JTEM, ClickEnt.Color, ref startIC, true);
            }
            else
            {
                List<JointElement> LstNonCircles = new List<JointElement>();
                List<JointElement> LstNonCirclesPR = JTEM.Where(X => !IsCircle(X.Ic)).ToList<JointElement>();
                List<JointElement> LstCircles = JTEM.Where(X => IsCircle(X.Ic)).ToList<JointElement>();
                List<List<JointElement>> LTCurv = GridList(LstCircles, ref LstNonCircles);
                JTEM = LstNonCirclesPR;
                LTCurv.Add(LstNonCircles);
                foreach (List<JointElement> LstTst in LTCurv)
                {
                    List<JointElement> LstTstDupl = LstTst;
                    DelOverlayCircles(ref LstTstDupl, ClickEnt.Color, ref startIC, true);
                    JTEM.AddRange(LstTstDupl);
                }
            }
            tps.Stop(); Console.WriteLine("DelOverlayCircles() tps = " + tps.ElapsedMilliseconds);

            tps = new Stopwatch();
            tps.Start();
            // Arcs follow the same 20000-item split, with the Arc type selecting the elements.
            if (JTEM.Where(X => X.Ic as Arc != null).ToList().Count() < 20000)
            {
                DelOverlayArcs(ref JTEM, ClickEnt.Color, ref startIC, true);
            }
            else
            {
                List<JointElement> LstNonArcs = new List<JointElement>();
                List<JointElement> LstNonArcsPr = JTEM.Where(X => !(X.Ic as Arc is Arc)).ToList<JointElement>();
                List<JointElement> LstArcs = JTEM.Where(X => X.Ic as Entity is Arc).ToList<JointElement>();
                List<List<JointElement>> LTCurv = GridList(LstArcs, ref LstNonArcs);
                JTEM = LstNonArcsPr;
                LTCurv.Add(LstNonArcs);
                foreach (List<JointElement> LstTst in LTCurv)
                {
                    List<JointElement> LstTstDupl = LstTst;
                    DelOverlayArcs(ref LstTstDupl, ClickEnt.Color, ref startIC, true);
                    JTEM.AddRange(LstTstDupl);
                }
            }
            tps.Stop(); Console.WriteLine("DelOverlayArcs() tps = " + tps.ElapsedMilliseconds);

            tps = new Stopwatch();
            tps.Start();
            // Pairs of arcs and circles are checked against each other in one pass, with no grid
            // split.
            DelOverlayArcsCircles(ref JTEM, ClickEnt.Color, ref startIC);
            tps.Stop(); Console.WriteLine("DelOverlayArcsCircles() tps = " + tps.ElapsedMilliseconds);

            tps = new Stopwatch();
            tps.Start();
            // Composite curves are deduplicated in one pass over the whole list.
            DelOverlayCompositeCurves(ref JTEM, ClickEnt.Color, ref startIC);
            tps.Stop(); Console.WriteLine("DelOverlayCompositeCurves() tps = " + tps.ElapsedMilliseconds);

            tps = new Stopwatch();
            tps.Start();
            // This last overlap pass over the remaining curves also runs without a grid split.
            DelOverlayCurves(ref JTEM, ClickEnt.Color, ref startIC, true);
            tps.Stop(); Console.WriteLine("DelOverlayCurves() tps = " + tps.ElapsedMilliseconds);


            if (UCV != null)
            {
                UCV.ProgressBar = ++ProgressIndex;
                if (ProgressDevDept(ProgressIndex)) return null;
            }

            tps = new Stopwatch();
            tps.Start();

            // on remet dans le 1er élément le contour initial tel que selectionné
            foreach (var itm in JTEM)
            {
                // Finds the clicked curve by reference and moves its element to index 0, because
                // every following branch reads JTEM[0] as the start of the outer contour. The
                // break is needed: changing the list and then continuing the foreach would throw
                // InvalidOperationException.
                if ((object)itm.Ic == startIC)
                {
                    JTEM.Remove(itm);
                    JTEM.Insert(0, itm);
                    break;
                }
            }

            // eac records whether an outer contour was found. isCC and isCircle record which of
            // the three ways found it.
            bool eac = false;
            bool isCC = false;
            bool isCircle = false;

            // An already closed composite curve, or a circle, is taken as the outer contour as it
            // stands. Only other starts go through the joint-tree search.
            if (JTEM[0].Ic as CompositeCurve != null && JTEM[0].Ic.IsClosed)
            {
                eac = true;
                isCC = true;
            }
            else
            {
                if (IsCircle(JTEM[0].Ic))
                {
                    eac = true;
                    isCircle = true;
                }
                else
                {
                    //*********************************************************
                    // logique normale
                    //*********************************************************
                    eac = ExeSelectJointTree(JTEM, ref tstJTEI, _Tolerance, PrecisionKEEP, ref ContourSurface, ref LstDefects, false);

                    // no result [5.4.+ destructive handle]
                    if (AllColors == true && eac == false)
                    {
                        LstDefects = new List<Defect>();
                        // The second search passes true as its last argument and starts from an
                        // empty defect list, so defects from the failed first try are dropped.
                        eac = ExeSelectJointTree(JTEM, ref tstJTEI, _Tolerance, PrecisionKEEP, ref ContourSurface, ref LstDefects, true);
                    }
                    // on a pas trouvé le plus long fermé
                    if (eac == false)
                    {                        
                        // on merge les bouts avec la même pente
                        RemplaceSegREC(ref JTEM, _Tolerance, true, ((startIC as Line) != null),  true);
                        // on joines les bouts qui forment des arcs
                        ComputeArcs(ref JTEM, _Tolerance, true, ((startIC as Arc) != null), true);
                        // When no closed contour was found, collinear pieces and arc-forming
                        // pieces are merged first. The search then runs once more on the
                        // simplified list with empty defect and element lists.
                        LstDefects      = new List<Defect>();
                        tstJTEI         = new List<JointElement>();
                        LstDefects      = new List<Defect>();
                        eac             = ExeSelectJointTree(JTEM, ref tstJTEI, _Tolerance, PrecisionKEEP, ref ContourSurface, ref LstDefects, AllColors);
                    }
                }
            }

            if (UCV != null)
            {
                UCV.ProgressBar = ++ProgressIndex;
                if (ProgressDevDept(ProgressIndex)) return null;
            }

            tps.Stop(); Console.WriteLine("ExeSelectJointTree() tps = " + tps.ElapsedMilliseconds);

            List<ICurve> tst = new List<ICurve>();
            if (isCC == true && ((JTEM[0].Ic is LinearPath) == true))
            {
                // A closed LinearPath is turned into its NURBS form before being wrapped in the
                // list for exploding.
                JTEM[0].Ic = JTEM[0].Ic.GetNurbsForm();
            }

            if (isCircle == true)
            {
                // In the circle case the circle itself becomes the outer contour with no cleanup.
                simpleIC = JTEM[0].Ic;
            }
            else if (eac == true && isCC == true)
            {
                // on passe dans une List<ICurve>
                tst.Add((ICurve)JTEM[0].Ic);

                tps = new Stopwatch();
                tps.Start();
                // The closed composite curve is exploded into single curves, trimmed or extended
                // to meet, connected, and cleared of loops, all at PrecisionKEEP.
                ExplodeListCCurvesInListCurves(ref tst);
                tps.Stop(); Console.WriteLine("ExplodeCCurvesInListCurves() tps = " + tps.ElapsedMilliseconds);

                tps = new Stopwatch();
                tps.Start();
                TrimExtendListCurves(ref tst, PrecisionKEEP);
                tps.Stop(); Console.WriteLine("TrimExtendListCurves() tps = " + tps.ElapsedMilliseconds);

                tps = new Stopwatch();
                tps.Start();
                ConnectListCurves(ref tst, PrecisionKEEP);
                tps.Stop(); Console.WriteLine("ConnectListCurves() tps = " + tps.ElapsedMilliseconds);

                tps = new Stopwatch();
                tps.Start();
                SuppressLoops(ref tst, PrecisionKEEP, ref LstDefects);
                tps.Stop(); Console.WriteLine("SuppressLoops() tps = " + tps.ElapsedMilliseconds);

                // With several pieces, or with a positive PrecisionCA, the pieces go through
                // ComputeAE_CA and are reconnected. Loops are removed again, the orientation is
                // fixed, and the pieces are rebuilt into one CompositeCurve. A single piece with
                // PrecisionCA 0 is used as it is, and an empty list ends the method with null.
                if (tst.Count > 1 || PrecisionCA > 0.0)
                {
                    tst = OptimizeCurve.ComputeAE_CA(tst, PrecisionCA, ref memCurvesToCA);
                    ConnectListCurves(ref tst, _Tolerance);
                    SuppressLoops(ref tst, PrecisionKEEP, ref LstDefects);
                    ReverseOrNotListICurvesClosed(ref tst);
                    simpleIC = new CompositeCurve(tst.ToList(), false);

                }
                else if (tst.Count == 1)
                {
                    simpleIC = tst[0];
                }
                else
                    return null;


                // Takes the outer contour's own element out of JTEM, so the inner-contour steps
                // below do not see it.
                JTEM.RemoveAt(0);

                tps.Stop(); Console.WriteLine("New CompositeCurve(, True) tps = " + tps.ElapsedMilliseconds);
            }
            else if (eac == true && isCC == false && isCircle == false)
            {
                // The elements used to build the outer contour are removed from the list of inner
                // candidates.
                foreach (var j in tstJTEI)
                    JTEM.Remove(j);

                // Collinear segments among the remaining elements are merged once before the
                // contour is built.
                RemplaceSegREC(ref JTEM, _Tolerance, true, false, true);

                // mise en List<ICurves>
                tps = new Stopwatch();
                tps.Start();
                // Orders and orients the chosen elements into a chain of ICurves ready to be
                // exploded and connected.
                tst = ReverseOrNotListJointElements(tstJTEI, PrecisionKEEP);
                tps.Stop(); Console.WriteLine("ReverseOrNotListJointElements() tps = " + tps.ElapsedMilliseconds);

                // explose les éléments de type compositecurves

                tps = new Stopwatch();
                tps.Start();

                ExplodeListCCurvesInListCurves(ref tst);

                tps.Stop(); Console.WriteLine("ExplodeCCurvesInListCurves() tps = " + tps.ElapsedMilliseconds);

                tps = new Stopwatch();
                tps.Start();

                TrimExtendListCurves(ref tst, PrecisionKEEP);
                tps.Stop(); Console.WriteLine("TrimExtendListCurves() tps = " + tps.ElapsedMilliseconds);
                tps = new Stopwatch();
                tps.Start();

                ConnectListCurves(ref tst, PrecisionKEEP);
                tps.Stop(); Console.WriteLine("ConnectListCurves() tps = " + tps.ElapsedMilliseconds);


                // Aligned lines are cleaned after connection, so merged collinear pieces do not
                // stay as separate segments.
                CleanAlignedLines(ref tst);

                tps = new Stopwatch();
                tps.Start();
                // Loops are removed here only when PrecisionCA is 0. With CA enabled, that happens
                // after ComputeAE_CA below.
                if (PrecisionCA == 0.0)
                    SuppressLoops(ref tst, PrecisionKEEP, ref LstDefects);
                tps.Stop(); Console.WriteLine("SuppressLoops() tps = " + tps.ElapsedMilliseconds);


                // pour optimiser les arcs en cas de courbe 
                // cones, sphères 
                // utilisation du CA

                tps = new Stopwatch();
                tps.Start();
                // Matches the composite branch except for one difference. ComputeAE_CA runs only
                // when PrecisionCA is positive, and a single piece is kept as it is whatever
                // PrecisionCA is.
                if (tst.Count > 1)
                {
                    if (PrecisionCA > 0.0)
                        tst = OptimizeCurve.ComputeAE_CA(tst, PrecisionCA, ref memCurvesToCA);

                    ConnectListCurves(ref tst, _Tolerance);
                    SuppressLoops(ref tst, PrecisionKEEP, ref LstDefects);
                    ReverseOrNotListICurvesClosed(ref tst);
                    simpleIC = new CompositeCurve(tst.ToList(), false);
                }
                else if (tst.Count == 1)
                    simpleIC = tst[0];
                else
                    return null;

                tps.Stop(); Console.WriteLine("New CompositeCurve(, True) tps = " + tps.ElapsedMilliseconds);
            }
            else
                return LstDefects;

            //*********************************************************
            // fin logique normale
            //*********************************************************



            cloneEDT = simpleIC as Entity;
            // cloneEDT is the same object as simpleIC, so the colour and Regen calls here change
            // the outer contour itself. Regen fills its BoxMin and BoxMax for the box tests below.
            cloneEDT.ColorMethod = colorMethodType.byLayer;
            cloneEDT.Color = KeepRGB[ColorsMapping.IDKEEPColors.CutCW];

            cloneEDT.Regen(_RegenTolerance);

            // Walks backwards so that RemoveAt does not shift elements not yet visited.
            int Idx = JTEM.Count();
            while ((--Idx) >= 0)
            {
                Entity En = JTEM[Idx].Ic as Entity;
                InitEntityBoxes(En);
                // Drops every element whose box does not overlap the outer contour's box. For
                // example, with the outer box spanning X 0 to 100, an element with BoxMin.X of 120
                // is removed. Under the KZ and KS commands, removed elements are also collected in
                // LstEltsOutsideCtrExtern.
                if (En.BoxMin.X > cloneEDT.BoxMax.X ||
                    En.BoxMin.Y > cloneEDT.BoxMax.Y ||
                    En.BoxMax.X < cloneEDT.BoxMin.X ||
                    En.BoxMax.Y < cloneEDT.BoxMin.Y)
                {
                    JTEM.RemoveAt(Idx);

                    if (KeepCMD == "KZ" || KeepCMD == "KS") LstEltsOutsideCtrExtern.Add(En);
                }
            }

            // Remaining LinearPaths are turned into NURBS form so the merge steps below see single
            // curves.
            for (int j = 0; j < JTEM.Count; j++)
            {
                if ((JTEM[j].Ic as LinearPath) != null)
                    JTEM[j].Ic = JTEM[j].Ic.GetNurbsForm();
            }


            if (UCV != null)
            {
                UCV.ProgressBar = ++ProgressIndex;
                if (ProgressDevDept(ProgressIndex)) return null;
            }


            tps = new Stopwatch();
            tps.Start();
            // Collinear segments are merged again with the same 20000-line split as above, now on
            // the inner elements only.
            if (JTEM.Where(X => X.Ic as Line != null).ToList().Count() < 20000)
            {
                RemplaceSegREC(ref JTEM, _Tolerance, true, false, true);

            }
            else
            {
                List<JointElement> LstNonLignes = new List<JointElement>();
                List<JointElement> LsTPrToConvert = JTEM.Where(X => !(X.Ic as Line is Line)).ToList<JointElement>();
                List<JointElement> lstToConvert = JTEM.Where(X => X.Ic as Entity is Line).ToList<JointElement>();
                List<List<JointElement>> LTCurv = GridList(lstToConvert, ref LstNonLignes);
                JTEM = LsTPrToConvert;
                LTCurv.Add(LstNonLignes);
                foreach (List<JointElement> LstTst in LTCurv)
                {
                    List<JointElement> LstTstDupl = LstTst;
                    RemplaceSegREC(ref LstTstDupl, _Tolerance, true, false, true);
                    JTEM.AddRange(LstTstDupl);
                }
            }

            if (UCV != null)
            {
                UCV.ProgressBar = ++ProgressIndex;
                if (ProgressDevDept(ProgressIndex)) return null;
            }

            tps.Stop(); Console.WriteLine("RemplaceSegREC() tps = " + tps.ElapsedMilliseconds);


            tps = new Stopwatch();
            tps.Start();
            // Arcs are rebuilt with the 20000-arc split. Here the elements that GridList returns
            // through its ref argument are appended straight to JTEM, and ComputeArcs runs only on
            // the grid groups.
            if (JTEM.Where(X => X.Ic as Arc != null).ToList().Count() < 20000)
            {
                ComputeArcs(ref JTEM, _Tolerance, true, false, true);
            }
            else
            {
                List<JointElement> LstNonArcs = new List<JointElement>();
                List<JointElement> LstNonArcsPr = JTEM.Where(X => !(X.Ic as Arc is Arc)).ToList<JointElement>();
                List<JointElement> LstArcs = JTEM.Where(X => X.Ic as Entity is Arc).ToList<JointElement>();
                List<List<JointElement>> LTCurv = GridList(LstArcs, ref LstNonArcs);
                JTEM = LstNonArcsPr;
                JTEM.AddRange(LstNonArcs);
                foreach (List<JointElement> LstTst in LTCurv)
                {
                    List<JointElement> LstTstDupl = LstTst;
                    ComputeArcs(ref LstTstDupl, _Tolerance, true, false, true);
                    JTEM.AddRange(LstTstDupl);
                }
            }

            tps.Stop(); Console.WriteLine("ComputeArcs() tps = " + tps.ElapsedMilliseconds);

            if (UCV != null)
            {
                UCV.ProgressBar = ++ProgressIndex;
                if (ProgressDevDept(ProgressIndex)) return null;
            }


            tps = new Stopwatch();
            tps.Start();
            // Used only with more than 10000 elements and PrecisionKEEP of at most 1.0. Contours
            // are first built separately inside each GridList group. The open results are then
            // turned back into elements, joined with the elements GridList left out, and given one
            // final CreateCtrs pass with PrecisionCA 0. Closed results are kept as they are and
            // appended afterwards.
            if ((JTEM.Count > 10000 && PrecisionKEEP <= 1.0))
            {

                List<JointElement> LstCEs = null;
                List<List<JointElement>> LTCurv = GridList(JTEM, ref LstCEs);

                foreach (List<JointElement> LstTst in LTCurv)
                {
                    CreateCtrs(LstTst, PrecisionKEEP, KeepRGB, ColorConstruction, ref GeneratedNumberCurves, ref Contours, ref LstDefects, PrecisionCA);
                }

                JTEM = new List<JointElement>();
                List<ICurve> EltsHoleTrous = new List<ICurve>();
                foreach (ICurve ICs in Contours)
                {
                    if (ICs.IsClosed == false)
                    {
                        // Each open contour is wrapped as a solid JointElement that keeps its
                        // colour and line type, so the final pass can join it across group
                        // borders.
                        JointElement JTE = new JointElement(ICs);
                        JTE.Color = (ICs as Entity).Color;
                        JTE.LineTypeName = (ICs as Entity).LineTypeName;
                        JTE.SolidLine = true;
                        JTEM.Add(JTE);
                    }
                    else
                    {
                        EltsHoleTrous.Add(ICs);
                    }
                }
                JTEM.AddRange(LstCEs);
                Contours = new List<ICurve>();
                CreateCtrs(JTEM, PrecisionKEEP, KeepRGB, ColorConstruction, ref GeneratedNumberCurves, ref Contours, ref LstDefects, 0.0);
                Contours.AddRange(EltsHoleTrous);
            }
            else
                CreateCtrs(JTEM, PrecisionKEEP, KeepRGB, ColorConstruction, ref GeneratedNumberCurves, ref Contours, ref LstDefects, PrecisionCA);

            if (UCV != null)
            {
                UCV.ProgressBar = ++ProgressIndex;
                if (ProgressDevDept(ProgressIndex)) return null;
            }

            tps.Stop(); Console.WriteLine("CreateCtrs() tps = " + tps.ElapsedMilliseconds);

            tps = new Stopwatch();
            tps.Start();
            // Contours outside the outer contour are removed first. Text inside it is added
            // afterwards, against the trimmed list.
            SuppressCtrsOutsideCtrExterne(simpleIC, ref Contours, PF_RGBDefault, KeepRGB, ClickEnt.Color, ColorConstruction, PFArtist, LstDefects);
            tps.Stop(); Console.WriteLine("SuppressCtrsOutsideCtrExterne() tps = " + tps.ElapsedMilliseconds);
            AddTextInsideCtrExterne(simpleIC, ref Contours, KeepRGB);

            // pour calculer les taraudages et lamages rattachés aux entités trouées
            Dictionary<ICurve, ICurve> LstMarkingsOut = new Dictionary<ICurve, ICurve>();
            // Taraudages fills LstMarkingsOut and Lamages fills LstMarkingsIn, mapping one curve
            // to another. With PFArtist true both stay empty, and the loops that use them do
            // nothing.
            Dictionary<ICurve, ICurve> LstMarkingsIn = new Dictionary<ICurve, ICurve>();

            if (UCV != null)
            {
                UCV.ProgressBar = ++ProgressIndex;
                if (ProgressDevDept(ProgressIndex)) return null;
            }

            if (PFArtist == false)
            {
                tps = new Stopwatch();
                tps.Start();
                Taraudages(simpleIC, ref Contours, KeepRGB, ClickEnt.Color, ColorConstruction, false, ref LstMarkingsOut);
                Lamages(simpleIC, ref Contours, KeepRGB, ClickEnt.Color, ColorConstruction, ref LstMarkingsIn);
                tps.Stop(); Console.WriteLine("Taraudages()-Lamages() tps = " + tps.ElapsedMilliseconds);
            }


            if (UCV != null)
            {
                UCV.ProgressBar = ++ProgressIndex;
                if (ProgressDevDept(ProgressIndex)) return null;
            }


            // mise à jour des couleurs des courbes construites intérieures
            // mise en priorité à la couleur de construction
            tps = new Stopwatch();
            tps.Start();
            // Inner contours get their final colours with priority to the construction colour. The
            // outer contour is then given the default CutCW colour.
            InternalCtrsAttributeColor(ref Contours, KeepRGB, PF_RGBDefault, ColorConstruction);
            cloneEDT.Color = PF_RGBDefault[ColorsMapping.IDKEEPColors.CutCW];


            tps.Stop(); Console.WriteLine("InternalCtrsAttributeColor() tps = " + tps.ElapsedMilliseconds);


            tps = new Stopwatch();
            tps.Start();
            // on trie les contours et on met le contour extérieur en 1er
            if (simpleIC != null)
            {
                // The outer contour is removed, the others are sorted by SortICurveListBySurface,
                // and the outer contour is put back at index 0.
                Contours.Remove(simpleIC);
                Contours = SortICurveListBySurface(Contours);
                Contours.Insert(0, simpleIC);
            }
            else
                return null;

            tps.Stop(); Console.WriteLine("SortICurveListBySurface() tps = " + tps.ElapsedMilliseconds);

            if (UCV != null)
            {
                UCV.ProgressBar = ++ProgressIndex;
                if (ProgressDevDept(ProgressIndex)) return null;
            }

            // reconstruction des cercles dont le rayon de l'arc est solidaire
            tps = new Stopwatch();
            tps.Start();
            // Corrects the topology of the sorted contours, for example circles that are stuck to
            // an arc radius. Defects it finds are added to LstDefects.
            CorrectTopology(Contours, PF_RGBDefault, ColorConstruction, ref LstDefects, ChoiceTopologyDrawing, PFArtist);
            tps.Stop(); Console.WriteLine("CorrectTopology() tps = " + tps.ElapsedMilliseconds);

            List<Entity> TST = new List<Entity>();
            foreach (ICurve k in Contours) TST.Add(k as Entity);
            // ExeCAMaxArc works on an entity list, so the contours are copied into one and then
            // back. Contours ends up as a new list in the order ExeCAMaxArc leaves.
            OptimizeCurve.ExeCAMaxArc(ref TST, _RegenTolerance);
            Contours = new List<ICurve>();
            foreach (Entity k in TST) Contours.Add(k as ICurve);

            if (UCV != null)
            {
                UCV.ProgressBar = ++ProgressIndex;
                if (ProgressDevDept(ProgressIndex)) return null;
            }

            // on ajoute les lamages et leurs trous
            foreach (ICurve k in LstMarkingsIn.Keys)
            {
                Contours.Add(k);
                Contours.Add(LstMarkingsIn[k]);
            }

            // LstFinish holds every contour whose colour is none of the cut or open colours.
            List<ICurve> LstFinish = Contours.Where(P => ((P as Entity).Color != KeepRGB[ColorsMapping.IDKEEPColors.CutCW] &&
                                                            (P as Entity).Color != KeepRGB[ColorsMapping.IDKEEPColors.CutCCW] &&
                                                            (P as Entity).Color != KeepRGB[ColorsMapping.IDKEEPColors.CutCW2] &&
                                                            (P as Entity).Color != KeepRGB[ColorsMapping.IDKEEPColors.Open])).ToList();

            int ALF = LstFinish.Count() ;
            List<Point3D> LstCEpts = (cloneEDT as Entity).Vertices.ToList();
            // Walks backwards through LstFinish. Split pieces are added at the end, past the
            // current index, so they are not visited again in this pass.
            while (--ALF >= 0)
            {
                Entity entCrossed = LstFinish[ALF] as Entity;

                if (entCrossed as ICurve != null)
                {
                    // Only Marking and Bending curves are clipped to the outer contour. Curves of
                    // other colours pass through unchanged.
                    if ((entCrossed.Color == PFC.DefaultMappings[ColorsMapping.IDKEEPColors.Marking] || entCrossed.Color == PFC.DefaultMappings[ColorsMapping.IDKEEPColors.Bending]))
                    {
                        // A curve whose box is fully outside the outer contour's box is dropped
                        // without an intersection test.
                        if (entCrossed.BoxMax.X < cloneEDT.BoxMin.X || entCrossed.BoxMax.Y < cloneEDT.BoxMin.Y ||
                            cloneEDT.BoxMax.X < entCrossed.BoxMin.X || cloneEDT.BoxMax.Y < entCrossed.BoxMin.Y)
                        {
                            LstFinish.Remove(entCrossed as ICurve);
                            continue;
                        }
                        else
                        {
                            Point3D[] InterSPTS = null;
                            // simpleIC is the same curve as cloneEDT. Its vertices, in LstCEpts,
                            // are the polygon used for the inside tests below.
                            InterSPTS = simpleIC.IntersectWith(entCrossed as ICurve);
                            //handle a line tangent = Prs NON =  SCale_930_2279x2781.dxf
                            if (InterSPTS.Count() > 0)
                            {
                                ICurve[] lstSplt;
                                //handle Case Ctr_Utilisateurs.DWG [1123v2.de3]
                                (entCrossed as ICurve).SplitBy(InterSPTS, out lstSplt);
                                // When splitting gives no pieces, the whole curve is kept only if
                                // its test point is inside the outer contour.
                                if (lstSplt == null || lstSplt.Count() == 0)
                                {
                                    // The test point is the midpoint for a line or arc, the centre
                                    // for a circle, and the start point otherwise. The Arc test
                                    // comes last, so for an arc its MidPoint is what gets used.
                                    Point3D PT = (entCrossed as ICurve).StartPoint;
                                    if (entCrossed as Line != null) PT = (entCrossed as Line).MidPoint;
                                    if (entCrossed as Circle != null) PT = (entCrossed as Circle).Center;
                                    if (entCrossed as Arc != null) PT = (entCrossed as Arc).MidPoint;

                                    if (GalviLia.Geometry.CurveConverters.ContourAuto.CCPolyContientPoint(LstCEpts, PT, true) == false)
                                    {
                                        LstFinish.Remove(entCrossed as ICurve);
                                    }
                                    continue;
                                }
                                // The original curve is replaced by those of its pieces whose test
                                // points lie inside the outer contour. Each kept piece gets the
                                // original's entity properties through CopyEntityProperty.
                                LstFinish.Remove(entCrossed as ICurve);

                                foreach (ICurve splt in lstSplt)
                                {
                                    Point3D PT = splt.StartPoint;
                                    if (splt as Line != null) PT = (splt as Line).MidPoint;
                                    if (splt as Circle != null) PT = (splt as Circle).Center;
                                    if (splt as Arc != null) PT = (splt as Arc).MidPoint;

                                    if (GalviLia.Geometry.CurveConverters.ContourAuto.CCPolyContientPoint(LstCEpts, PT, true))
                                    {
                                        GalviLia.Geometry.CurveConverters.ContourAuto.CopyEntityProperty(splt as Entity, entCrossed as ICurve);

                                        LstFinish.Add(splt);
                                    }
                                }

                            }
                            else
                            {
                                // A curve that does not cross the outer contour is kept or dropped
                                // as a whole, by its test point. When dropped, it is also removed
                                // from Model.Entities.
                                Point3D PT = (entCrossed as ICurve).StartPoint;
                                if (entCrossed as Line != null) PT = (entCrossed as Line).MidPoint;
                                if (entCrossed as Circle != null) PT = (entCrossed as Circle).Center;
                                if (entCrossed as Arc != null) PT = (entCrossed as Arc).MidPoint;

                                if (GalviLia.Geometry.CurveConverters.ContourAuto.CCPolyContientPoint(LstCEpts, PT, true) == false)
                                {
                                    Model.Entities.Remove(entCrossed);
                                    LstFinish.Remove(entCrossed as ICurve);
                                }
                            }
                        }
                    }
                }
            }

            // The outer contour, added first below as simpleIC, is taken out of this list and of
            // LstFinish whatever its colour.
            List<ICurve> LstFinishExt = Contours.Where(P => ((P as Entity).Color == KeepRGB[ColorsMapping.IDKEEPColors.CutCW] ||
                                                                (P as Entity).Color == KeepRGB[ColorsMapping.IDKEEPColors.CutCCW] || 
                                                                (P as Entity).Color == KeepRGB[ColorsMapping.IDKEEPColors.CutCW2] ||
                                                                (P as Entity).Color == KeepRGB[ColorsMapping.IDKEEPColors.Open])).ToList();
            // The outer contour is taken out of both lists, so it is neither clipped against
            // itself nor added twice when Contours is rebuilt.
            LstFinishExt.Remove(simpleIC);
            LstFinish.Remove(simpleIC);
          
            foreach (ICurve entExt in LstFinishExt)
            {
                // Only a cut or open contour that closes within _Tolerance acts as a boundary.
                // This pass is the reverse of the one above: Marking and Bending pieces inside
                // such a contour are dropped and those outside are kept. For example, a marking
                // line crossing a closed hole keeps only its parts outside the hole.
                if (entExt.StartPoint.DistanceTo(entExt.EndPoint) < _Tolerance)
                {
                    int ALF2 = LstFinish.Count();
                    while (--ALF2 >= 0)
                    {
                        Entity entCrossed = LstFinish[ALF2] as Entity;

                        if (entCrossed as ICurve != null)
                        {
                            if ((entCrossed.Color == PFC.DefaultMappings[ColorsMapping.IDKEEPColors.Marking] || entCrossed.Color == PFC.DefaultMappings[ColorsMapping.IDKEEPColors.Bending]))
                            {
                                // The boxes may not be computed yet for these curves, so Regen is
                                // called before the box test reads them.
                                if ((entExt as Entity).BoxMin == null) (entExt as Entity).Regen(_Tolerance);
                                if (entCrossed.BoxMin == null) (entCrossed as Entity).Regen(_Tolerance);
                                if (entCrossed.BoxMax.X < (entExt as Entity).BoxMin.X || entCrossed.BoxMax.Y < (entExt as Entity).BoxMin.Y ||
                                    (entExt as Entity).BoxMax.X < entCrossed.BoxMin.X || (entExt as Entity).BoxMax.Y < entCrossed.BoxMin.Y)
                                {
                                    continue;
                                }
                                else
                                {
                                    List<Point3D> LstCEptsLayer = (entExt as Entity).Vertices.ToList();
                                    Point3D[] InterSPTS = null;
                                    InterSPTS = entExt.IntersectWith(entCrossed as ICurve);
                                    //handle a line tangent = Prs NON =  SCale_930_2279x2781.dxf
                                    if (InterSPTS.Count() > 0)
                                    {
                                        ICurve[] lstSplt;
                                        //handle Case Ctr_Utilisateurs.DWG [1123v2.de3]

                                        (entCrossed as ICurve).SplitBy(InterSPTS, out lstSplt);
                                        // When splitting gives no pieces, the whole curve is
                                        // dropped if its test point is inside the closed contour.
                                        if (lstSplt == null || lstSplt.Count() == 0)
                                        {
                                            Point3D PT = (entCrossed as ICurve).StartPoint;
                                            if (entCrossed as Line != null) PT = (entCrossed as Line).MidPoint;
                                            if (entCrossed as Circle != null) PT = (entCrossed as Circle).Center;
                                            if (entCrossed as Arc != null) PT = (entCrossed as Arc).MidPoint;

                                            if (GalviLia.Geometry.CurveConverters.ContourAuto.CCPolyContientPoint(LstCEptsLayer, PT, true))
                                            {
                                                LstFinish.Remove(entCrossed as ICurve);
                                            }
                                        }
                                        else
                                        {
                                            // Only the pieces whose test points lie outside this
                                            // contour are put back, each with the original's
                                            // properties.
                                            LstFinish.Remove(entCrossed as ICurve);
                                            foreach (ICurve splt in lstSplt)
                                            {
                                                //preferer tester si le midpoint de splt est dehors comme ici :  
                                                //tstGE_19000v3 [7.6.j missing segments]
                                                Point3D PT = splt.StartPoint;
                                                if (splt as Line != null) PT = (splt as Line).MidPoint;
                                                if (splt as Circle != null) PT = (splt as Circle).Center;
                                                if (splt as Arc != null) PT = (splt as Arc).MidPoint;

                                                if (GalviLia.Geometry.CurveConverters.ContourAuto.CCPolyContientPoint(LstCEptsLayer, PT, true) == false)
                                                {
                                                    GalviLia.Geometry.CurveConverters.ContourAuto.CopyEntityProperty(splt as Entity, entCrossed as ICurve);

                                                    LstFinish.Add(splt);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A curve that does not cross the contour is dropped whole
                                        // if its test point lies inside it.
                                        Point3D PT = (entCrossed as ICurve).StartPoint;
                                        if (entCrossed as Line != null) PT = (entCrossed as Line).MidPoint;
                                        if (entCrossed as Circle != null) PT = (entCrossed as Circle).Center;
                                        if (entCrossed as Arc != null) PT = (entCrossed as Arc).MidPoint;

                                        if (GalviLia.Geometry.CurveConverters.ContourAuto.CCPolyContientPoint(LstCEptsLayer, PT, true))
                                        {
                                            LstFinish.Remove(entCrossed as ICurve);

                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // 5.19b EXO 34 840362983
            Contours.Clear();
            // Contours is rebuilt in a fixed order: the outer contour, then the cut or open
            // coloured contours, then the clipped remainder.
            Contours.Add(simpleIC);
            Contours.AddRange(LstFinishExt);
            Contours.AddRange(LstFinish);

            // A tapping curve takes the construction colour when the curve it maps to has that
            // colour. It also takes it when that curve has an entry in LstMarkingsIn whose circle
            // radius is not larger than the tapping arc's radius. The try and catch leave EnTrou
            // null when there is no such entry.
            foreach (ICurve k in LstMarkingsOut.Keys)
            {
                if ((LstMarkingsOut[k] as Entity).Color == ColorConstruction)
                {
                    (k as Entity).Color = ColorConstruction;
                }
                ICurve EnTrou = null;
                try { EnTrou = LstMarkingsIn[LstMarkingsOut[k]]; } catch { }
                if (EnTrou != null && (EnTrou as devDept.Eyeshot.Entities.Circle).Radius <= (k as devDept.Eyeshot.Entities.Arc).Radius) //cas ARCA_1371
                {
                    (k as Entity).Color = ColorConstruction;
                }
            }

            // A counterbore curve takes the construction colour when the curve it maps to has that
            // colour.
            foreach (var p in LstMarkingsIn.Keys)
            {
                if ((LstMarkingsIn[p] as Entity).Color == ColorConstruction)
                {
                    (p as Entity).Color = ColorConstruction;
                }
            }

            foreach (var p in Contours)
            {
                // Every contour in the construction colour gets the OneBigOneSmallStipples line
                // type, as the last colour change before the symbols are added.
                if ((p as Entity).Color == ColorConstruction) ((p as Entity).LineTypeName = "OneBigOneSmallStipples");
            }

            List<ICurve> TstCtrs = new List<ICurve>();
            // Bending symbols are collected first and added after the loop, because adding to
            // Contours inside its own foreach would throw InvalidOperationException.
            foreach (ICurve ICs in Contours)
            {
                if ((ICs as Entity).Color == PF_RGBDefault[ColorsMapping.IDKEEPColors.Bending])
                {
                    TstCtrs.AddRange(AddBendingSymbol(ICs, 1, PF_RGBDefault));
                }
            }
            foreach (ICurve ICs in TstCtrs)
            {
                Contours.Add(ICs);
            }


            // on remet le track record + distribué à l'appelant
            TabStats[0] = EltsCorrectedStats.Boucles;
            TabStats[1] = EltsCorrectedStats.Overlapped;
            TabStats[2] = EltsCorrectedStats.ChangeToConstructColor;
            TabStats[3] = EltsCorrectedStats.CorrectClosedCtr;

            if (UCV != null)
            {
                UCV.ProgressBar = ++ProgressIndex;
                if (ProgressDevDept(ProgressIndex)) return null;
            }


            // On success the defect list is returned, and the contours are handed back through the
            // ref Contours.
            return LstDefects;
        }



    }
}
