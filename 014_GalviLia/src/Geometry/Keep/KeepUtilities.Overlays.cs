/*
 * Removes overlapping duplicate curves from element lists and replaces closed curves or polylines
 * that trace a circle or a straight line with real Circle and Line entities. It also pairs
 * concentric circles and arcs, recolouring them with the Milling or Tapping colour and recording
 * each pair in a caller-supplied dictionary. The overlap methods share one pattern: group, sort by
 * length, walk from the longest entry down, compare it with the shorter entries below it, and
 * delete matches in place. All methods read the shared tolerances _RegenTolerance and _Tolerance,
 * and several bump counters on EltsCorrectedStats.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Collections.Generic;

using devDept.Geometry;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;

using SELVITRA.Settings;
using GalviLia.Geometry.Data;

namespace GalviLia.Geometry.Keep
{
    public partial class KeepUtilities : WorkUnit
    {
        #region Methods

        #region Curve

        /// <summary>
        /// Removes a composite curve when a shorter or equal-length curve of the same element
        /// colour has matching length, bounding box and shape within _RegenTolerance. Entries are
        /// removed from ListjElts itself, and iCurveInit is redirected to the survivor if it
        /// pointed at a removed curve. Example with tolerance 0.01 and lengths 10.000, 10.005 and
        /// 12: 12 breaks at once against 10.005. Then 10.005 is tested against 10.000 and, if its
        /// vertices lie on that curve, 10.005 is deleted and 10.000 is kept.
        /// </summary>
        public void DelOverlayCompositeCurves(ref List<JointElement> ListjElts, Color InitColor, ref ICurve iCurveInit)
        {
            // Only CompositeCurve entries take part; any other kind of element in ListjElts is
            // left untouched.
            List<JointElement> ListCompCurve = new List<JointElement>();
            foreach (JointElement jElt in ListjElts)
                if (jElt.Ic is CompositeCurve) ListCompCurve.Add(jElt);

            //Let's group CompositeCurves by color type
            List<List<JointElement>> ListCtrToWorkOn = ListCompCurve.GroupBy(P => P.Color).Select(P => P.ToList()).ToList();

            //Delete overlapping
            foreach (List<JointElement> ListjElt in ListCtrToWorkOn)
            {
                // Ascending length order lets the inner loop stop early: once the candidate is
                // more than a tolerance shorter, every lower index is shorter still.
                List<JointElement> OrdListCurves = ListjElt.OrderBy(P => ((CompositeCurve)P.Ic).Length()).ToList();

                // i walks from the longest curve down, so removing index i never shifts the lower
                // indices that are still to be visited.
                int i = OrdListCurves.Count;
                while (i > 0)
                {
                    //We start from the end to be able to delete in place
                    i--;
                    // j covers only indices below i, so each curve is compared only with curves no
                    // longer than itself.
                    int j = i - 1;
                    JointElement jEltCurveInit = OrdListCurves[i];
                    CompositeCurve CompCurveInit = (CompositeCurve)jEltCurveInit.Ic;

                    for (; j >= 0; j--)
                    {
                        //Compare from the smaller to the bigger.
                        JointElement jEltActualCurve = OrdListCurves[j];
                        CompositeCurve CompActualCurve = (CompositeCurve)jEltActualCurve.Ic;

                        // A difference exactly equal to the tolerance neither breaks nor matches,
                        // so the loop just moves to the next shorter curve.
                        if (CompCurveInit.Length() - CompActualCurve.Length() > _RegenTolerance)
                            break;

                        // Bounding boxes are filled by Regen only when missing, so this cheap box
                        // test runs before the costlier vertex projection.
                        if (Math.Abs(CompCurveInit.Length() - CompActualCurve.Length()) < _RegenTolerance)
                        {
                            //We have to detect if this is the same YES
                            if (CompCurveInit.BoxMin == null || CompCurveInit.BoxMax == null)
                                CompCurveInit.Regen(_RegenTolerance);
                            if (CompActualCurve.BoxMin == null || CompActualCurve.BoxMax == null)
                                CompActualCurve.Regen(_RegenTolerance);

                            // Both the minimum and maximum corners must agree within tolerance; a
                            // curve of equal length but shifted position fails here.
                            if (CompCurveInit.BoxMin.DistanceTo(CompActualCurve.BoxMin) < _RegenTolerance
                                && CompCurveInit.BoxMax.DistanceTo(CompActualCurve.BoxMax) < _RegenTolerance)
                            {
                                //Here boxes seem to be same
                                bool AllVerticesSame = true;

                                //divide to smaller segment
                                CompCurveInit.Regen(_RegenTolerance);
                                //this last function for avoiding departures

                                foreach (Point3D vertex in CompCurveInit.Vertices)
                                {
                                    double paramVertex;
                                    // Each vertex of the longer curve is projected onto the
                                    // shorter one. If any vertex lands more than the tolerance
                                    // away, the curves are not treated as the same path.
                                    CompActualCurve.Project(vertex, out paramVertex);
                                    Point3D projOnComp = CompActualCurve.PointAt(paramVertex);
                                    //Any point which is more close to the segment compare with the initial spline
                                    // is rejected
                                    if (projOnComp.DistanceTo(vertex) > _RegenTolerance)
                                    {
                                        AllVerticesSame = false;
                                        break;
                                    }
                                }

                                // The survivor is always the lower-index, shorter-or-equal curve;
                                // the longer one at index i is the one deleted.
                                if (AllVerticesSame)
                                {
                                    //We have to remove this element because overlapping
                                    if (((CompositeCurve)jEltCurveInit.Ic).Color == InitColor) //Is not actually yet moved or elsewhere
                                    {
                                        // The survivor takes InitColor and the deleted element's
                                        // line type, on both the wrapper and its entity, but only
                                        // when the deleted curve's entity still carries InitColor.
                                        jEltActualCurve.Color = InitColor;
                                        jEltActualCurve.LineTypeName = jEltCurveInit.LineTypeName;

                                        ((CompositeCurve)jEltActualCurve.Ic).Color = InitColor;
                                        ((CompositeCurve)jEltActualCurve.Ic).LineTypeName = jEltActualCurve.LineTypeName;
                                    }

                                    // Removing index i is safe because the outer loop next reads i
                                    // - 1, which is unaffected by the shift.
                                    OrdListCurves.Remove(jEltCurveInit);
                                    ListjElts.Remove(jEltCurveInit);

                                    // Keeps the caller's reference curve valid when it was the one
                                    // just deleted.
                                    if(iCurveInit == jEltCurveInit.Ic)
                                        iCurveInit = jEltActualCurve.Ic;

                                    EltsCorrectedStats.Overlapped++;
                                    // One match is enough; the outer loop then moves on to the
                                    // next longest remaining curve.
                                    break;
                                }

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same overlap removal for a plain ICurve list: entries are cast to Entity for colour, and
        /// there is no reference curve to redirect. With ByColor false, all composite curves are
        /// compared together as one group.
        /// </summary>
        public void DelOverlayCompositeCurves(ref List<ICurve> ListjElts, Color InitColor, bool ByColor)
        {
            List<ICurve> ListCompCurve = new List<ICurve>();
            foreach (ICurve jElt in ListjElts)
                if (jElt is CompositeCurve) ListCompCurve.Add(jElt);

            //Let's group CompositeCurves by color type
            List<List<ICurve>> ListCtrToWorkOn = new List<List<ICurve>>();
            // With ByColor false and no composite curves, no group is added, so the loop below
            // does nothing.
            if (ByColor)
                ListCtrToWorkOn = ListCompCurve.GroupBy(P => ((Entity)P).Color).Select(P => P.ToList()).ToList();
            else if (ListCompCurve.Count > 0)
                ListCtrToWorkOn.Add(ListCompCurve);

            //Delete overlapping
            foreach (List<ICurve> ListjElt in ListCtrToWorkOn)
            {
                // Same ascending order as the JointElement overload, so the same early break on
                // length applies.
                List<ICurve> OrdListCurves = ListjElt.OrderBy(P => ((CompositeCurve)P).Length()).ToList();

                int i = OrdListCurves.Count;
                while (i > 0)
                {
                    //We start from the end to be able to delete in place
                    i--;
                    int j = i - 1;
                    ICurve jEltCurveInit = OrdListCurves[i];
                    CompositeCurve CompCurveInit = (CompositeCurve)jEltCurveInit;

                    for (; j >= 0; j--)
                    {
                        //Compare from the smaller to the bigger.
                        ICurve jEltActualCurve = OrdListCurves[j];
                        CompositeCurve CompActualCurve = (CompositeCurve)jEltActualCurve;

                        // Break as soon as the candidate is more than a tolerance shorter; all
                        // remaining lower indices are shorter still.
                        if (CompCurveInit.Length() - CompActualCurve.Length() > _RegenTolerance)
                            break;

                        if (Math.Abs(CompCurveInit.Length() - CompActualCurve.Length()) < _RegenTolerance)
                        {
                            //We have to detect if this is the same YES
                            if (CompCurveInit.BoxMin == null || CompCurveInit.BoxMax == null)
                                CompCurveInit.Regen(_RegenTolerance);
                            if (CompActualCurve.BoxMin == null || CompActualCurve.BoxMax == null)
                                CompActualCurve.Regen(_RegenTolerance);

                            if (CompCurveInit.BoxMin.DistanceTo(CompActualCurve.BoxMin) < _RegenTolerance
                                && CompCurveInit.BoxMax.DistanceTo(CompActualCurve.BoxMax) < _RegenTolerance)
                            {
                                //Here boxes seem to be same
                                bool AllVerticesSame = true;

                                //divide to smaller segment
                                CompCurveInit.Regen(_RegenTolerance);
                                //this last function for avoiding departures

                                foreach (Point3D vertex in CompCurveInit.Vertices)
                                {
                                    double paramVertex;
                                    CompActualCurve.Project(vertex, out paramVertex);
                                    Point3D projOnComp = CompActualCurve.PointAt(paramVertex);
                                    //Any point which is more close to the segment compare with the initial spline
                                    // is rejected
                                    if (projOnComp.DistanceTo(vertex) > _RegenTolerance)
                                    {
                                        AllVerticesSame = false;
                                        break;
                                    }
                                }

                                // When the deleted curve still has InitColor, the kept curve is
                                // switched to InitColor and takes the deleted curve's line type.
                                if (AllVerticesSame)
                                {
                                    //We have to remove this element because overlapping
                                    if (((Entity)jEltCurveInit).Color == InitColor) //Is not actually yet moved or elsewhere
                                    {
                                        ((Entity)jEltActualCurve).Color = InitColor;
                                        ((Entity)jEltActualCurve).LineTypeName = ((Entity)jEltCurveInit).LineTypeName;
                                    }

                                    // The entry is dropped from the sorted copy and from the
                                    // caller's list; other curve kinds in the caller's list stay.
                                    OrdListCurves.Remove(jEltCurveInit);
                                    ListjElts.Remove(jEltCurveInit);
                                    EltsCorrectedStats.Overlapped++;
                                    break;
                                }

                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Removes duplicate Curve entries by structure rather than by vertex projection. Boxes,
        /// total length and the count of individual sub-curves must agree within _Tolerance, then
        /// each sub-curve pair must match in type name and length. Unlike the composite version
        /// there is no early break, so every shorter curve is tested.
        /// </summary>
        public void DelOverlayCurves(ref List<JointElement> ListjElts, Color InitColor, ref ICurve iCurveInit, bool ByColor)
        {
            List<JointElement> ListCurve = new List<JointElement>();
            foreach (JointElement jElt in ListjElts)
                if (jElt.Ic is Curve) ListCurve.Add(jElt);

            //to avoid test of overlapping on other curves, Let's group Curves by color type
            List<List<JointElement>> ListCtrToWorkOn = new List<List<JointElement>>();
            // Grouping by element colour keeps curves of different colours from being tested
            // against each other.
            if (ByColor)
                ListCtrToWorkOn = ListCurve.GroupBy(P => P.Color).Select(P => P.ToList()).ToList();
            else if (ListCurve.Count > 0)
                ListCtrToWorkOn.Add(ListCurve);

            //Delete overlapping
            foreach (List<JointElement> ListjElt in ListCtrToWorkOn)
            {
                // Sorted by length, so the element at i is never shorter than any candidate at j.
                List<JointElement> OrdListCurves = ListjElt.OrderBy(P => ((Curve)P.Ic).Length()).ToList();

                int i = OrdListCurves.Count;
                while (i > 0)
                {
                    //We start from the end to be able to delete in place
                    i--;
                    int j = i - 1;
                    JointElement jEltCurveInit = OrdListCurves[i];
                    Curve CurveInit = (Curve)jEltCurveInit.Ic;

                    for (; j >= 0; j--)
                    {
                        //Compare from the smaller to the bigger.
                        JointElement jEltActualCurve = OrdListCurves[j];
                        Curve ActualCurve = (Curve)jEltActualCurve.Ic;

                        // Regen is run only when a box corner is missing, so the box comparison
                        // below has values to read.
                        if (CurveInit.BoxMin == null || CurveInit.BoxMax == null)
                            CurveInit.Regen(_RegenTolerance);
                        if (ActualCurve.BoxMin == null || ActualCurve.BoxMax == null)
                            ActualCurve.Regen(_RegenTolerance);

                        // The combined test uses _Tolerance, not _RegenTolerance, and requires an
                        // equal number of individual sub-curves. This equal count guarantees that
                        // indexing ICurveInd by CtrInd below stays in range.
                        if (CurveInit.BoxMin.DistanceTo(ActualCurve.BoxMin) < _Tolerance
                                && CurveInit.BoxMax.DistanceTo(ActualCurve.BoxMax) < _Tolerance
                                && Math.Abs(CurveInit.Length() - ActualCurve.Length()) < _Tolerance
                                && CurveInit.GetIndividualCurves().Length - ActualCurve.GetIndividualCurves().Length == 0
                                )
                        {
                            //Here boxes seem to be same
                            int CtrInd = 0;
                            bool SameCurves = true;

                            // The candidate's sub-curves are fetched once and walked in step with
                            // the initial curve's sub-curves.
                            ICurve[] ICurveInd = ActualCurve.GetIndividualCurves();

                            //Now check if all curves elements are the same 
                            foreach (ICurve CInit in CurveInit.GetIndividualCurves())
                            {
                                // Sub-curves are matched by position: types are compared by simple
                                // type name, then lengths within _Tolerance. The same pieces in a
                                // different order count as different curves.
                                if (CInit.GetType().Name != ICurveInd[CtrInd].GetType().Name)
                                {
                                    SameCurves = false;
                                    break;
                                }
                                else if (Math.Abs(CInit.Length() - ICurveInd[CtrInd].Length()) > _Tolerance)
                                {
                                    SameCurves = false;
                                    break;
                                }

                                CtrInd++;
                            }

                            // The survivor is the candidate at j. Colour and line type are copied
                            // exactly as in the composite version, then the longer entry is
                            // removed.
                            if (SameCurves)
                            {
                                if (((Entity)jEltCurveInit.Ic).Color == InitColor) //Is not actually yet moved or elsewhere
                                {
                                    jEltActualCurve.Color = InitColor;
                                    jEltActualCurve.LineTypeName = jEltCurveInit.LineTypeName;

                                    ((Entity)jEltActualCurve.Ic).Color = InitColor;
                                    ((Entity)jEltActualCurve.Ic).LineTypeName = jEltActualCurve.LineTypeName;
                                }

                                OrdListCurves.Remove(jEltCurveInit);
                                ListjElts.Remove(jEltCurveInit);

                                // If the caller's reference curve was deleted, it is repointed to
                                // the kept duplicate.
                                if (iCurveInit == jEltCurveInit.Ic)
                                    iCurveInit = jEltActualCurve.Ic;

                                EltsCorrectedStats.Overlapped++;
                                break;
                            }
                        }

                    }
                }
            }

        }
        
        #endregion

        #region Circle/Line/LWPoly
        /// <summary>
        /// True for a full Circle; the Arc test keeps arc instances out of every circle selection
        /// in this file.
        /// </summary>
        public bool IsCircle(ICurve Ic)
        {
            return Ic is Circle && !(Ic is Arc);
        }

        /// <summary>
        /// Replaces a closed Curve or LinearPath with a Circle when its shape passes several tests.
        /// Its box must be square within _Tolerance, it must have more than 36 vertices, and
        /// consecutive vertex gaps must not grow beyond the first gap. Every vertex must also lie
        /// at the same distance from the box centre. The element keeps its colour; only its Ic is
        /// swapped.
        /// </summary>
        public void ConvertCurveToCircle(ref List<JointElement> ListjElts)
        {
            foreach (JointElement jElt in ListjElts)
            {
                // Other entity kinds, including existing circles, lines and composite curves, are
                // skipped.
                if (jElt.Ic is Curve || jElt.Ic is LinearPath)
                {
                    Entity enti = (Entity)jElt.Ic;

                    // A square box and coincident start and end points are required before any
                    // vertex is examined.
                    if (Math.Abs(enti.BoxSize.X - enti.BoxSize.Y) < _Tolerance
                        && jElt.Ic.StartPoint.DistanceTo(jElt.Ic.EndPoint) < _Tolerance)
                    {
                        bool IsNotCircle = false;
                        Point3D[] vert = ((Entity)jElt.Ic).Vertices;
                        // With 36 or fewer vertices the entity is left unchanged, whatever its
                        // shape.
                        if (vert.Length > 36)
                        {
                            Point3D pTest = null;
                            // The first segment length is the reference spacing; only gaps longer
                            // than it by more than 0.0001 reject the shape.
                            double firstTest = vert[0].DistanceTo(vert[1]);

                            foreach (Point3D p in vert)
                            {
                                // pTest is null on the first vertex, so comparisons start with the
                                // first and second vertices, which match the reference by
                                // construction.
                                if (pTest != null && pTest.DistanceTo(p) - firstTest > 0.0001)
                                {
                                    IsNotCircle = true;
                                    break;
                                }
                                pTest = p;
                            }

                            // The centre is the box midpoint in X and Y only. Z keeps the Point3D
                            // constructor default, so the new circle is placed from X and Y alone.
                            Point3D pre_sup_center = new Point3D();
                            pre_sup_center.X = (enti.BoxMax.X - enti.BoxMin.X) / 2 + enti.BoxMin.X;
                            pre_sup_center.Y = (enti.BoxMax.Y - enti.BoxMin.Y) / 2 + enti.BoxMin.Y;

                            // The radius is taken from the first vertex. Example: 40 even vertices
                            // on radius 5 around (2,3) give a box of (-3,-2) to (7,8), centre
                            // (2,3) and dist 5.
                            double dist = vert[0].DistanceTo(pre_sup_center);
                            if (!IsNotCircle)
                                foreach (Point3D p in vert)
                                {
                                    // Every vertex must lie within _Tolerance of that radius, or
                                    // the entity is kept as it was.
                                    if (Math.Abs(p.DistanceTo(pre_sup_center) - dist) > _Tolerance)
                                    {
                                        IsNotCircle = true;
                                        break;
                                    }
                                }

                            if (!IsNotCircle)
                            {
                                Color SavColor = ((Entity)jElt.Ic).Color;
                                // The new Circle is set to by-entity colour and given the saved
                                // colour, so it looks like the entity it replaces.
                                jElt.Ic = new Circle(pre_sup_center, dist);
                                ((Entity)jElt.Ic).ColorMethod = colorMethodType.byEntity;
                                ((Entity)jElt.Ic).Color = SavColor;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces a Curve or LinearPath whose length equals its start-to-end distance within
        /// _Tolerance with a Line between those points, keeping its colour.
        /// </summary>
        public void ConvertCurveToLine(ref List<JointElement> ListjElts)
        {
            foreach (JointElement jElt in ListjElts)
            {
                if (jElt.Ic is Curve || jElt.Ic is LinearPath)
                {
                    // Example: a path (0,0) to (3,0) to (6,0) has length 6 and chord 6 and becomes
                    // a line, while (0,0) to (3,4) to (6,0) has length 10 against a chord of 6 and
                    // is kept.
                    if (Math.Abs(jElt.Ic.Length() - jElt.Ic.StartPoint.DistanceTo(jElt.Ic.EndPoint)) < _Tolerance)
                    {
                        Color SavColor = ((Entity)jElt.Ic).Color;
                        jElt.Ic = new Line(jElt.Ic.StartPoint, jElt.Ic.EndPoint);
                        ((Entity)jElt.Ic).ColorMethod = colorMethodType.byEntity;
                        ((Entity)jElt.Ic).Color = SavColor;
                    }
                }
            }

        }
        #endregion
        #region Association

        /// <summary>
        /// Pairs each larger circle with a smaller concentric InitColor circle. The larger one is
        /// recoloured to Milling if it still has InitColor, and the pair is recorded as outer to
        /// inner in AssoPercLam. Both are removed from ListCtrs. Further inner circles matching an
        /// already paired outer circle go through ChangeColorToConstruct and are dropped only from
        /// the working list.
        /// </summary>
        public void Lamages(ICurve ExternCtr, ref List<ICurve> ListCtrs, Dictionary<ColorsMapping.IDKEEPColors, Color> KeepRGB, Color InitColor,
                                        Color ColorConstruction, ref Dictionary<ICurve, ICurve> AssoPercLam)
        {
            // The outer radius must exceed the inner by more than Keep2RadiusHole. Centres must be
            // closer than MarginPerc.
            const double Keep2RadiusHole = 0.2;
            const double MarginPerc = 0.015;

            #region Hole and Bevelings

            // The working list holds full InitColor circles plus any curve in the Milling or
            // Tapping colour, sorted by radius. The sort casts each one to Circle, so curves in
            // those colours must be circles or arcs, or the cast throws.
            List<ICurve> ListCtrs_ = ListCtrs.Where(P => (IsCircle(P) && ((Entity)P).Color == InitColor) || ((Entity)P).Color == KeepRGB[ColorsMapping.IDKEEPColors.Milling] || ((Entity)P).Color == KeepRGB[ColorsMapping.IDKEEPColors.Tapping]).OrderBy(P => ((Circle)P).Radius).ToList();
            ListCtrs_.Remove(ExternCtr);

            // JMax indexes the current outer circle, walking from the largest radius down.
            int JMax = ListCtrs_.Count;
            while (JMax > 0)
            {
                JMax--;
                // Inner candidates are taken only from lower indices, so they are never larger
                // than the outer circle.
                int i = JMax - 1;

                Circle ICCtr = ListCtrs_[JMax] as Circle;
                bool IsTrouSuffMarg = false;

                for (; i >= 0; i--)
                {
                    //Compare from the smaller to the bigger.
                    ICurve ICCtrTrou = ListCtrs_[i];
                    // Only InitColor entries can serve as the inner circle; Milling or Tapping
                    // entries can only be the outer one.
                    if (((Entity)ICCtrTrou).Color == InitColor) //Avoid to make proccess with milling
                    {
                        Circle ICCtrInTrou = ICCtrTrou as Circle;
                        // Example: radii 2.5 and 1.0 with centres 0.01 apart give a difference of
                        // 1.5, above 0.2, and a distance below 0.015, so they pair.
                        if (ICCtr.Radius - ICCtrInTrou.Radius > Keep2RadiusHole && ICCtrInTrou.Center.DistanceTo(ICCtr.Center) < MarginPerc)
                        {
                            ((Entity)ICCtr).ColorMethod = colorMethodType.byEntity;
                            ((Entity)ICCtrInTrou).ColorMethod = colorMethodType.byEntity;

                            // Only the first matching inner circle is associated with this outer
                            // circle; later matches take the else branch.
                            if (!IsTrouSuffMarg)
                            {
                                if (((Entity)ICCtr).Color == InitColor)
                                    ((Entity)ICCtr).Color = KeepRGB[ColorsMapping.IDKEEPColors.Milling];

                                // Removing index i, which is below JMax, shifts the outer circle
                                // down by one place.
                                ListCtrs_.Remove(ICCtrTrou);

                                // Dictionary.Add throws if the outer circle is already a key,
                                // including keys left in the dictionary from earlier calls.
                                AssoPercLam.Add(ICCtr, ICCtrInTrou);

                                ListCtrs.Remove(ICCtr);
                                ListCtrs.Remove(ICCtrInTrou);

                                IsTrouSuffMarg = true;

                                // Extra decrement that follows the outer circle's shift after the
                                // removal at i, so the next outer pass starts from the right
                                // entry. i itself stays valid because only indices below i are
                                // visited next.
                                JMax--;
                            }
                            else
                            {
                                // The extra inner circle is removed from the working list only, so
                                // it remains in ListCtrs.
                                ChangeColorToConstruct(ICCtrInTrou);
                                ListCtrs_.Remove(ICCtrInTrou);

                                EltsCorrectedStats.ChangeToConstructColor++;

                                // Same index correction as above, because a lower entry was
                                // removed again.
                                JMax--;
                            }
                        }
                    }
                }
            }

            #endregion
        }
        
        /// <summary>
        /// Pairs InitColor circles with concentric arcs whose radius lies between the circle radius
        /// plus _RegenTolerance and twice that radius. The first such arc per circle is recoloured
        /// to Tapping and recorded as arc to circle in AssoPercFil. Later matching arcs for that
        /// circle go through ChangeColorToConstruct. ListCtrs itself is not modified.
        /// </summary>
        public void Taraudages(ICurve ExternCtr, ref List<ICurve> ListCtrs, Dictionary<ColorsMapping.IDKEEPColors, Color> KeepRGB, Color InitColor,
                                         Color ColorConstruction, bool CheckKeep600, ref Dictionary<ICurve, ICurve> AssoPercFil)
        {
            // Centres closer than this distance count as concentric.
            const double MarginPerc = 0.015;

            #region Thread Hole

            //Make sure that no Standard Values are altered
            List<ICurve> ListCtrsCir_ = ListCtrs.Where(P => IsCircle(P) && ((Entity)P).Color == InitColor).ToList(); //Take all circles first
            // The outer contour must never be treated as a hole, so it is taken out of the
            // candidate circles.
            ListCtrsCir_.Remove(ExternCtr);
            //Take all arcs that has theirs color conform to usage
            List<ICurve> ListCtrsArc_ = ListCtrs.Where(P => P is Arc && ((Entity)P).Color != ColorConstruction && ((Entity)P).Color != KeepRGB[ColorsMapping.IDKEEPColors.Open]
                                                        && ((Entity)P).Color != KeepRGB[ColorsMapping.IDKEEPColors.Marking] && ((Entity)P).Color != KeepRGB[ColorsMapping.IDKEEPColors.Marking2]
                                                        ).ToList();

            // Circles are walked from the end of the list in their ListCtrs order; they are not
            // sorted by radius here.
            int JMax = ListCtrsCir_.Count;
            while (JMax > 0)
            {
                // The arc count is re-read for each circle because paired arcs are removed from
                // the candidate list.
                int JMaxArc = ListCtrsArc_.Count;
                JMax--;

                Circle ICCtr = ListCtrsCir_[JMax] as Circle;
                bool AlreadyOneForFilet = false;

                while (JMaxArc > 0)
                {
                    JMaxArc--;
                    Arc ICCtrArc = ListCtrsArc_[JMaxArc] as Arc;

                    // Example: a circle of radius 2.5 at the origin and an arc of radius 3 centred
                    // at (0.01,0) pass all three checks, since 0.01 < 0.015, 3 >= 2.5 + tolerance
                    // and 3 <= 5.
                    if (ICCtrArc.Center.DistanceTo(ICCtr.Center) < MarginPerc &&
                       ICCtrArc.Radius >= ICCtr.Radius + _RegenTolerance &&
                       ICCtrArc.Radius <= ICCtr.Radius * 2) //It is a false thread
                    {
                        ((Entity)ICCtr).ColorMethod = colorMethodType.byEntity; //No Modif

                        if (!AlreadyOneForFilet)
                        {
                            ((Entity)ICCtrArc).Color = KeepRGB[ColorsMapping.IDKEEPColors.Tapping];

                            // Dictionary.Add throws if this arc is already a key, including keys
                            // left in the dictionary from earlier calls.
                            AssoPercFil.Add(ICCtrArc, ICCtr);
                            // RemoveAt is safe while counting down, and it stops a Tapping arc
                            // from pairing with a second circle.
                            ListCtrsArc_.RemoveAt(JMaxArc);

                            AlreadyOneForFilet = true;
                        }
                        else
                        {
                            // Extra arcs are not removed from the candidate list, so they can
                            // still pair with a later circle and change colour again.
                            ChangeColorToConstruct((Arc)ICCtrArc);
                            EltsCorrectedStats.ChangeToConstructColor++;
                        }
                    }
                }
            }

            #endregion
        }
        
        /// <summary>
        /// Forwards to the five-argument overload with a null BasePoolVertices passed by reference,
        /// for callers that do not use that pool.
        /// </summary>
        public void DelOverlayCircles(ref List<JointElement> ListjElts, Color InitColor, ref ICurve ICurveInit, bool ByColor)
        {
            List<Entity> BasePoolVertices = null;

            DelOverlayCircles(ref ListjElts, InitColor, ref ICurveInit, ByColor, ref BasePoolVertices);
        }
        
        #endregion
        #endregion
    }
}
