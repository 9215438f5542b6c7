/*
 * Turns the contours and defects left by the keep work step into model entities, defect markers
 * and panel state once the step ends. WorkCompleted reads and rewrites state shared through the
 * class: KEEPCtrs, lstDefaults, RealDefault, Model.Entities, Model.TempEntities and
 * lstDefecEntity. When no blocking defect is found, it filters and restyles the contours, handles
 * CutCW arcs smaller than the kerf, and rebuilds the model from them. It then adds open cut
 * contours as defects, sets the panels, asks the user about external contours and arrow-like
 * curves, and builds a region through CreateKeepRGN. CreateKeepRGN reads KEEPCtrs[0], so it is
 * only reached once KEEPCtrs holds at least one contour.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Linq;
using IxreZa;
using System.Globalization;
using System.Windows;
using Point=devDept.Geometry.Point2D;
using Point3D = devDept.Geometry.Point3D;
using Environment = devDept.Eyeshot.Environment;
using System.Windows.Controls;
using GalviLia.Geometry.Data;
using System.Windows.Controls.Primitives;
using Region = devDept.Eyeshot.Entities.Region;
using GalviLia.Geometry.Edit;
using PFCADView.Geometry;

namespace GalviLia.Geometry.Keep
{
    public partial class KeepUtilities : WorkUnit
    {
        /// <summary>
        /// base.WorkCompleted runs before any UCV update. UCV.WorkCompleted is the last call, after
        /// the model and panels are final.
        /// </summary>
        protected override void WorkCompleted(Environment viewportLayout)
        {
            Console.WriteLine("WorkCompleted 0");
            base.WorkCompleted(viewportLayout);
            Console.WriteLine("WorkCompleted 1");
            UCV.IsParamsVisible = false;
            UCV.IsPBarVisible = false;
            // TabStats indexes do not follow the order of the assignments: 0 feeds NBoucles, 1
            // SuppEltsSuperposes, 2 CorrTraitConstruction and 3 CorrCtrOuverts.
            UCV.NBoucles = TabStats[0].ToString();
            UCV.CorrTraitConstruction = TabStats[2].ToString();
            UCV.SuppEltsSuperposes = TabStats[1].ToString();
            UCV.CorrCtrOuverts = TabStats[3].ToString();
            UCV.TDuree = DureeTotale.ToString() + " ms";
            Model.TempEntities.Clear();


            // RealDefault ends as the type of the last defect whose type is neither 2 nor 11, or
            // stays 0. Example: types 2, 5, 11, 7 give 7, and types 2, 11 give 0.
            RealDefault = 0;
            foreach (Defect aDefauts in lstDefaults)
            {
                if ((aDefauts.DefectType != 2) && (aDefauts.DefectType != 11))
                {
                    RealDefault = aDefauts.DefectType;
                }
            }
            // An empty list is set to null here, so at this point a non-null KEEPCtrs holds at
            // least one contour.
            if ((KEEPCtrs != null) && (KEEPCtrs.Count == 0))
            {
                KEEPCtrs = null;
            }

            if ((KEEPCtrs != null) && (RealDefault == 0))
            {
                if (UCV.ChkSuppSmallElts)
                {
                    var precision = Convert.ToDouble(UCV.TpreciPetitsElts, CultureInfo.InvariantCulture);
                    int j = KEEPCtrs.Count();
                    // The loop walks backwards so that RemoveAt(j) only shifts entries that were
                    // already visited. Regen runs before BoxSize is read, so the box matches the
                    // current geometry.
                    while (--j >= 0)
                    {
                        (KEEPCtrs[j] as Entity).Regen(_RegenTolerance);
                        // A contour is dropped only when both extents are under the precision.
                        // Example with precision 1.0: a 0.4 x 3.0 box is kept and a 0.4 x 0.8 box
                        // is removed.
                        if ((KEEPCtrs[j] as Entity).BoxSize.X< precision  && (KEEPCtrs[j] as Entity).BoxSize.Y < precision)
                        {
                            KEEPCtrs.RemoveAt(j);
                        }
                    }
                }
                // The model is rebuilt from the remaining contours alone, so any other entity
                // leaves the model at this point.
                Model.Entities.Clear();
                foreach (var aEltCA in KEEPCtrs)
                {
                    // Each contour is expected to be an Entity, since its properties are set
                    // without a null check.
                    Entity z = aEltCA as Entity;
                    z.LineTypeMethod = colorMethodType.byEntity;
                    z.ColorMethod = colorMethodType.byEntity;
                    // Each enabled option turns contours of its category color into stippled
                    // Construction lines. Once a contour is recolored, it no longer matches any
                    // later category color.
                    if (UCV.ChkOuvertColor && z.Color == PFC.DefaultMappings[ColorsMapping.IDKEEPColors.Open])
                    {
                        z.Color = PFC.DefaultMappings[ColorsMapping.IDKEEPColors.Construction];
                        z.LineTypeName = "OneBigOneSmallStipples";
                    }
                    if (UCV.ChkMarquageColor && z.Color == PFC.DefaultMappings[ColorsMapping.IDKEEPColors.Marking])
                    {
                        z.Color = PFC.DefaultMappings[ColorsMapping.IDKEEPColors.Construction];
                        z.LineTypeName = "OneBigOneSmallStipples";
                    }

                    // Marking2 is tested only when its color differs from Marking. With equal
                    // colors, only ChkMarquageColor decides.
                    if (UCV.ChkMarquage2Color && PFC.DefaultMappings[ColorsMapping.IDKEEPColors.Marking2] != PFC.DefaultMappings[ColorsMapping.IDKEEPColors.Marking] &&
                        z.Color == PFC.DefaultMappings[ColorsMapping.IDKEEPColors.Marking2])
                    {
                        z.Color = PFC.DefaultMappings[ColorsMapping.IDKEEPColors.Construction];
                        z.LineTypeName = "OneBigOneSmallStipples";
                    }

                    if (UCV.ChkPliageColor && z.Color == PFC.DefaultMappings[ColorsMapping.IDKEEPColors.Bending])
                    {
                        z.Color = PFC.DefaultMappings[ColorsMapping.IDKEEPColors.Construction];
                        z.LineTypeName = "OneBigOneSmallStipples";
                    }

                    // Regen runs after the style changes and before the entity joins the model.
                    z.Regen(_RegenTolerance);
                    Model.Entities.Add(z);


                }
                // Warning mode leaves the geometry unchanged. It adds a thick blue clone over each
                // arc whose radius is below the kerf, on CutCW composite curves, and records the
                // clone in lstDefecEntity.
                if (UCV.ConvertArcInfSaignee== EnumConvertArcInfSaignee.Warning)
                {
                    var krf = UCV.TKerf;
                    // The count is taken before the loop and j only decreases, so clones appended
                    // at the end are never visited.
                    int j = Model.Entities.Count();
                    while (--j >= 0)
                    {
                        var ee = Model.Entities[j];
                        if ((ee is CompositeCurve) && (ee.Color == PFC.DefaultMappings[ColorsMapping.IDKEEPColors.CutCW]))
                        {
                            foreach (var vv in (ee as CompositeCurve).CurveList)
                            {
                                if ((vv is Arc) && ((vv as Arc).Radius < krf))
                                {
                                    // The clone is a separate entity drawn over the original arc,
                                    // so the cut curve itself keeps its own style.
                                    var lnew = (vv as Entity).Clone() as Entity;
                                    lnew.LineWeightMethod = colorMethodType.byEntity;
                                    lnew.ColorMethod = colorMethodType.byEntity;
                                    lnew.Color = Color.Blue;
                                    lnew.LineWeight = 5;
                                    lnew.Regen(_RegenTolerance);
                                    Model.Entities.Add(lnew);
                                    lstDefecEntity.Add(lnew);
                                }
                            }
                        }
                    }
                }
                // Replace mode first scans a curve for any undersized arc and rebuilds it only
                // when one is found. Curves without such arcs stay untouched.
                if (UCV.ConvertArcInfSaignee == EnumConvertArcInfSaignee.ReplaceBySegs)
                {
                    var krf = UCV.TKerf;
                    int j = Model.Entities.Count();
                    while (--j >= 0)
                    {
                        var ee = Model.Entities[j];
                        if ((ee is CompositeCurve) && (ee.Color == PFC.DefaultMappings[ColorsMapping.IDKEEPColors.CutCW]))
                        {
                            var bb = false;
                            foreach (var vv in (ee as CompositeCurve).CurveList)
                            {
                                if ((vv is Arc) && ((vv as Arc).Radius < krf))
                                {
                                    bb = true;
                                    break;
                                }
                            }
                            if (bb)
                            {
                                // Each undersized arc becomes two chords meeting at its midpoint.
                                // Example: an arc from (0,0) to (0.2,0) with midpoint (0.1,0.1)
                                // becomes (0,0)-(0.1,0.1) and (0.1,0.1)-(0.2,0).
                                List<ICurve> lstCurves = new List<ICurve>();
                                foreach (var vv in (ee as CompositeCurve).CurveList)
                                {
                                    if ((vv is Arc) && ((vv as Arc).Radius < krf))
                                    {
                                        // The chords are added start-half first and end-half
                                        // second, so the new segments keep the arc's direction
                                        // within the rebuilt curve.
                                        Line newL = new Line(vv.StartPoint, (vv as Arc).MidPoint);
                                        newL.Color = (vv as Entity).Color;
                                        newL.LayerName = (vv as Entity).LayerName;
                                        lstCurves.Add(newL);
                                        newL = new Line((vv as Arc).MidPoint, vv.EndPoint);
                                        newL.Color = (vv as Entity).Color;
                                        newL.LayerName = (vv as Entity).LayerName;
                                        lstCurves.Add(newL);
                                    }
                                    else
                                    {
                                        // Other segments are placed in the new curve as they are,
                                        // not copied.
                                        lstCurves.Add(vv);
                                    }
                                }
                                // The rebuilt curve takes the color, line type and layer of the
                                // curve it replaces.
                                var newC = new CompositeCurve(lstCurves);
                                newC.Color = ee.Color;
                                newC.ColorMethod = colorMethodType.byEntity;
                                newC.LineTypeMethod = colorMethodType.byEntity;
                                newC.LineTypeName = ee.LineTypeName;
                                newC.LayerName = ee.LayerName;
                                // The old curve is removed at j and the new one appended at the
                                // end. Because j only decreases, the new curve is not visited
                                // again.
                                Model.Entities.RemoveAt(j);
                                Model.Entities.Add(newC);

                            }
                        }
                    }
                }


                // Statistics are computed from the model as it stands after the arc handling.
                AffCADStats(Model.Entities.ToList());

            }
            // precisionKEEP serves both as the closure tolerance below and as the tolerance passed
            // to IsArrowCote.
            var precisionKEEP = Convert.ToDouble(UCV.TPrecisionKeep, CultureInfo.InvariantCulture);
            if (KEEPCtrs != null)
            {
                foreach (ICurve aCtr in KEEPCtrs)
                {
                    // A contour whose ends are at least precisionKEEP apart counts as open. Only
                    // CutCW or CutCCW contours become type-101 defects, holding both end points
                    // and the curve. Example: precision 0.01 and a gap of 0.05 give a defect.
                    if (!(aCtr.StartPoint.DistanceTo(aCtr.EndPoint) < precisionKEEP))
                    {
                        if (((aCtr as Entity).Color == PFC.DefaultMappings[ColorsMapping.IDKEEPColors.CutCW]) || ((aCtr as Entity).Color == PFC.DefaultMappings[ColorsMapping.IDKEEPColors.CutCCW]))
                        {
                            Defect m = new Defect();
                            m.DefectType = 101;
                            m.listDots = new List<Point3D>();
                            m.listDots.Add(aCtr.StartPoint);
                            m.listDots.Add(aCtr.EndPoint);
                            m.curves = new List<ICurve>();
                            m.curves.Add(aCtr);
                            lstDefaults.Add(m);
                        }
                    }
                }
            }

            // RealDefault is computed again because type-101 defects may have been added, and 101
            // is neither 2 nor 11.
            foreach (Defect aDefauts in lstDefaults)
            {
                if ((aDefauts.DefectType != 2) && (aDefauts.DefectType != 11))
                {
                    RealDefault = aDefauts.DefectType;
                }
            }
            // Success path: the curves in memCurvesToCA leave the model, and the OK and result
            // panels are shown.
            if (((RealDefault == 0) ) || (lstDefaults.Count() == 0))
            {
                foreach (var aEltCA in memCurvesToCA)
                {
                    Model.Entities.Remove( aEltCA as Entity);
                }
                if ((KEEPCtrs != null) && (KEEPCtrs.Count() > 0))
                {
                    UCV.IsOKPanelVisible = true;
                    UCV.IsResultPanelVisible = true;
                    UCV.IsLabelOKVisible = true;
                    // Sizes come from the first contour's box. Example: a 120.4567 x 80.04 box
                    // gives TDimInit 120.457 and TDimRect " 120.5 X 80 mm", using the current
                    // culture's number format.
                    UCV.TDimInit = Math.Round((KEEPCtrs[0] as Entity).BoxSize.X, 3);
                    UCV.TDimVoulue = UCV.TDimInit;
                    UCV.TDimRect = " " + Math.Round((KEEPCtrs[0] as Entity).BoxSize.X, 1).ToString() + " X " + Math.Round((KEEPCtrs[0] as Entity).BoxSize.Y, 1).ToString() + " mm";
                }
            }
            else
            {
                // Defect path: only the box text is filled, and the cancel label is shown next to
                // the OK panel.
                if ((KEEPCtrs != null) && (KEEPCtrs.Count() > 0))
                {
                    UCV.TDimRect = " " + Math.Round((KEEPCtrs[0] as Entity).BoxSize.X, 1).ToString() + " X " + Math.Round((KEEPCtrs[0] as Entity).BoxSize.Y, 1).ToString() + " mm";
                }
                UCV.IsOKPanelVisible = true;
                UCV.IsLabelAnnulerVisible = true;
            }
            foreach (var aElt in LstOtherEltPart)
            {
                aElt.Selected = true;
            }

            // Called once every defect, including the type-101 ones, is in lstDefaults.
            AddListDefautToModel();
            Console.WriteLine("WorkCompleted 2");
            // For RealDefault 11, the curves in lstDefaultExterne leave KEEPCtrs and the model.
            // The type-11 defect curves are then added back in a style chosen by
            // CheckExternalContourIsOK. This block uses KEEPCtrs without a null check.
            if (RealDefault == 11)
            {
                foreach (var aPlate in lstDefaultExterne)
                {
                    ICurve c = aPlate as ICurve;
                    KEEPCtrs.Remove(c);
                    Model.Entities.Remove(c as Entity);
                }
                // Accepted: the type-11 curves become stippled Construction lines and their
                // defects are removed, walking backwards. TempEntities is cleared first so the
                // markers are redrawn from an empty temporary set.
                if (UCV.CheckExternalContourIsOK())
                {
                    foreach (Defect aDefauts in lstDefaults)
                    {
                        if ( (aDefauts.DefectType==11))
                        {
                            foreach (var item in aDefauts.curves)
                            {
                                (item as Entity).LineWeightMethod = colorMethodType.byEntity;
                                (item as Entity).LineTypeMethod = colorMethodType.byEntity;
                                (item as Entity).ColorMethod = colorMethodType.byEntity;
                                (item as Entity).LineTypeName = "OneBigOneSmallStipples";
                                (item as Entity).LineWeight = 1;
                                (item as Entity).Color = PFC.DefaultMappings[ColorsMapping.IDKEEPColors.Construction];
                                (item as Entity).Regen(_RegenTolerance);
                                KEEPCtrs.Add(item);
                                Model.Entities.Add(item as Entity);
                            }

                        }
                    }
                    int j;
                    j = lstDefaults.Count();
                    while (--j >= 0)
                    {
                        if (lstDefaults[j].DefectType == 11)
                        {
                            lstDefaults.RemoveAt(j);
                        }
                    }
                    Model.TempEntities.Clear();
                    AddListDefautToModel();


                }
                else
                {
                    // Declined: the same curves become solid CutCCW contours, and their type-11
                    // defects stay in lstDefaults.
                    foreach (Defect aDefauts in lstDefaults)
                    {
                        if (aDefauts.DefectType == 11)
                        {
                            foreach (var item in aDefauts.curves)
                            {
                                (item as Entity).LineWeightMethod = colorMethodType.byEntity;
                                (item as Entity).LineTypeMethod = colorMethodType.byEntity;
                                (item as Entity).ColorMethod = colorMethodType.byEntity;
                                (item as Entity).LineTypeName = null;
                                (item as Entity).LineWeight = 1;
                                (item as Entity).Color = PFC.DefaultMappings[ColorsMapping.IDKEEPColors.CutCCW];
                                (item as Entity).Regen(_RegenTolerance);
                                KEEPCtrs.Add(item);
                                Model.Entities.Add(item as Entity);
                            }

                        }
                    }
                }
            }
            // Arrow detection runs only with no defects left and at least two contours. eps4 is a
            // tenth of the larger extent of the first contour. Example: a 200 x 50 box gives 20.
            if ((KEEPCtrs != null) && (lstDefaults.Count() == 0) && (KEEPCtrs.Count() > 1))
            {
                var eps4 = Math.Max((KEEPCtrs[0] as Entity).BoxSize.X, (KEEPCtrs[0] as Entity).BoxSize.Y)/10d;
                List<ICurve> lstC = new List<ICurve>();
                bool isFirst = true;
                foreach (var elt in KEEPCtrs)
                {
                    // The first contour is never a candidate. Candidates must share its color and
                    // line type and pass IsArrowCote.
                    if ((!isFirst)&&((elt as Entity).Color == (KEEPCtrs[0] as Entity).Color)
                        &&((elt as Entity).LineTypeName == (KEEPCtrs[0] as Entity).LineTypeName)&& IsArrowCote(elt, precisionKEEP, eps4))
                    {
                        lstC.Add(elt);
                    }
                    isFirst = false;
                }
                if (lstC.Count() > 0)
                {
                    // Candidates are painted red and the view invalidated before the question is
                    // asked, so they stand out while the user decides.
                    foreach (var elt in lstC)
                    {
                        (elt as Entity).Color = Color.Red;
                    }
                    Model.Invalidate();
                    // Confirmed candidates become stippled Construction lines. Otherwise they are
                    // turned into CutCW contours.
                    if (UCV.CheckDimensionArrows())
                    {
                        foreach (var elt in lstC)
                        {
                            (elt as Entity).Color = PFC.DefaultMappings[ColorsMapping.IDKEEPColors.Construction];
                            (elt as Entity).LineTypeName = "OneBigOneSmallStipples";
                        }
                    }
                    else
                    {
                        foreach (var elt in lstC)
                        {
                            (elt as Entity).Color = PFC.DefaultMappings[ColorsMapping.IDKEEPColors.CutCW];
                        }
                    }
                    Model.Invalidate();
                }
            }

            if (KEEPCtrs != null)
            {
                // The count check matters because CreateKeepRGN reads KEEPCtrs[0]. A region is
                // built for an External or Internal choice, or for command "KS".
                if ((KEEPCtrs.Count() > 0) &&
                    ((UCV.KeepRGNchoice == TopologyType.External) ||
                    (UCV.KeepRGNchoice == TopologyType.Internal)||
                    (KeepCMD == "KS")))
                {

                    CreateKeepRGN();
                }
                // Every model entity is selected, then each entity of LstEltsOutsideCtrExtern is
                // deselected before being added back for KZ or KS.
                if (SelectMode)
                {
                    foreach (var aElt in Model.Entities)
                    {
                        aElt.Selected = true;
                    }
                    foreach (var aElt in LstEltsOutsideCtrExtern)
                    {
                        aElt.Selected = false;
                    }
                }
                if ((KeepCMD == "KZ") || (KeepCMD == "KS"))
                {
                    // For KZ and KS, the entities outside the external contour are added back into
                    // the model.
                    Model.Entities.AddRange(LstEltsOutsideCtrExtern);
                }
            }
            UCV.WorkCompleted();
        }

        /// <summary>
        /// Replaces KeepRGN on each call and takes its layer from the first contour, so KEEPCtrs
        /// must not be empty. Only CutCW contours become region contours. For "KS" the region is
        /// turned into a surface, which is added only when the conversion returns one. Otherwise
        /// the region itself is added. Whichever is added is also recorded in lstDefecEntity.
        /// </summary>
        public void CreateKeepRGN()
        {
            KeepRGN = new Region();
            KeepRGN.ColorMethod = colorMethodType.byEntity;
            KeepRGN.Color = Color.Chocolate;
            KeepRGN.LayerName = (KEEPCtrs[0] as Entity).LayerName;
            foreach (var z in KEEPCtrs)
            {
                if ((z as Entity).Color == PFC.DefaultMappings[ColorsMapping.IDKEEPColors.CutCW])
                {
                    KeepRGN.ContourList.Add(z);
                }
            }
            if (KeepCMD == "KS")
            {
                var srf = KeepRGN.ConvertToSurface();
                if (srf != null)
                {
                    Model.Entities.Add(srf);
                    lstDefecEntity.Add(srf);
                }
            }
            else
            {
                Model.Entities.Add(KeepRGN);
                lstDefecEntity.Add(KeepRGN);
            }

        }

    }
}
