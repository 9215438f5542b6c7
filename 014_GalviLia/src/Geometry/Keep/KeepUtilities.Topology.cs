using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using OAPFStdCADLib;
using PFCADColorMgr;
using GalviLia.Entities;
using PFCADDWGView;
using PFCADDWGView.Entites;
using GalviLia.Geometry.Data;
using GalviLia.Geometry.Generic;
using GalviLia.Geometry.PFPlate;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GalviLia.DWGLayout.ArtPlate;
using GalviLia.Geometry;

namespace GalviLia.Geometry.Keep
{
    public partial class KeepUtilities : WorkUnit
    {
        #region fonctions supporsions / redressement des erreurs de topologie dans KEEPWARE / ArtistCAD

        /// <summary>
        /// Cette fonction elemine tout les contours internes à l'enveloppe
        /// </summary>
        /// <param name="CurvExtern">L'entité englobante (pour PFArtist, récupérer le plus grand contour CW avec le bounding box)</param>
        /// <param name="Contours">Liste d'entités en lesquels on récupère celle dont le bounding box est le plus grand</param>
        public void SuppressCtrsOutsideCtrExterne(ICurve CurvExtern, ref List<ICurve> Contours, Dictionary<ColorsMapping.IDKEEPColors, Color> PF_RGBDefault, Dictionary<ColorsMapping.IDKEEPColors, Color> KeepRGB, Color InitColor, Color ColorConstruction, bool PFArtist, List<Defect> lstDefaults)
        {
            int posiCtr;
            // Margin in drawing units, used both to widen the envelope box for Bending entities
            // and as the distance threshold for Keep-coloured endpoints further down.
            double tolerance = 3.1;

            List<InfoCtr> LstInfoCtr = new List<InfoCtr>();

            Entity Env_Ctr = CurvExtern as Entity; // Enveloppe contour récupéré par Keep Extern

            Point3D[] Pnts = Env_Ctr.Vertices;
            double areaEnvelope = PolygonArea(Pnts);

            // Si il s'agit d'un contour fermé on test sa validité à savoir si sa seconde quote (centre de la pièce) se situe dans le contour Keep Extern,
            // si c'est le cas, on récupère le contour et on compare sa zone avec la zone du contour Keep extern
            // Si la différnce est inclue dans la tolérance, il s'agit d'un contour intérne valide. 

            // Suppression des entités dont la topologie est inconsistente, à savoir toutes celles dont le centre ne fait pas parti de l'emprise de l'enveloppe
            // l'enveloppe externe peut être une Polyligne
            for (int Inc = Contours.Count - 1; Inc >= 0; Inc--)
            {
                Entity CurrEnt = Contours[Inc] as Entity;
                // The box checks below need BoxMin/BoxMax, so an entity that has never been
                // regenerated gets regenerated first.
                if (CurrEnt.BoxMin == null)
                {
                    CurrEnt.Regen(_RegenTolerance);
                }
                if (Contours[Inc].IsClosed)     // on ne retire que s'il est plus grand que l'extérieur
                {
                    Point3D[]  PointsCurv = (Contours[Inc] as Entity).Vertices;
                    // A closed curve with no vertices cannot be measured and is kept as it is.
                    if (PointsCurv == null)
                        continue;
                    // A closed contour is dropped only when its polygon area is larger than the
                    // envelope's, whatever its position.
                    if (PolygonArea(PointsCurv) > areaEnvelope)
                        Contours.RemoveAt(Inc);
                }
                else
                {
                    // Open entities in the initial colour must fit strictly inside the envelope
                    // box. Touching the edge is allowed, and one unit outside removes them.
                    if (CurrEnt.Color == InitColor)
                    {
                        if (CurrEnt.BoxMin.X < Env_Ctr.BoxMin.X
                            || CurrEnt.BoxMin.Y < Env_Ctr.BoxMin.Y
                            || CurrEnt.BoxMax.X > Env_Ctr.BoxMax.X
                            || CurrEnt.BoxMax.Y > Env_Ctr.BoxMax.Y)
                        {
                            Contours.RemoveAt(Inc);
                            continue;
                        }
                    }
                    // Bending lines get a margin of tolerance on every side. With an envelope
                    // BoxMin.X of 0, an entity starting at -3.0 is kept, and one starting at -3.2
                    // is removed.
                    if (CurrEnt.Color == KeepRGB[ColorsMapping.IDKEEPColors.Bending])
                    {
                        if (CurrEnt.BoxMin.X < Env_Ctr.BoxMin.X-tolerance
                            || CurrEnt.BoxMin.Y < Env_Ctr.BoxMin.Y-tolerance
                            || CurrEnt.BoxMax.X > Env_Ctr.BoxMax.X+tolerance
                            || CurrEnt.BoxMax.Y > Env_Ctr.BoxMax.Y+tolerance)
                        {
                            Contours.RemoveAt(Inc);
                            continue;
                        }
                    }
                    // Entities in the default CutCW colour are either removed when outside the box
                    // or recoloured as construction. They are never left in CutCW.
                    if(CurrEnt.Color == PF_RGBDefault[ColorsMapping.IDKEEPColors.CutCW] && ClickEnt.Color != PF_RGBDefault[ColorsMapping.IDKEEPColors.CutCW])
                    {
                            if (CurrEnt.BoxMin.X < Env_Ctr.BoxMin.X
                                || CurrEnt.BoxMin.Y < Env_Ctr.BoxMin.Y
                                || CurrEnt.BoxMax.X > Env_Ctr.BoxMax.X
                                || CurrEnt.BoxMax.Y > Env_Ctr.BoxMax.Y)
                                Contours.RemoveAt(Inc);
                            else
                                ChangeColorToConstruct(CurrEnt);
                    }
                }
           }

           // Redressement des entités non smoothed (Keepware ou PFArtist) dont le centre n'est pas contenu dans le contour Extérieur.
            // Pour PFArtist, le contour enveloppe est soit une polyligne soit un SplineFit
            for (int Inc = Contours.Count - 1; Inc >= 0; Inc--)
           {
                Entity CurrEnt = Contours[Inc] as Entity;
                if (CurrEnt.Color == PFC.DefaultMappings[ColorsMapping.IDKEEPColors.Construction])
                {
                    if (CurrEnt.BoxMin.X < Env_Ctr.BoxMin.X
                        || CurrEnt.BoxMin.Y < Env_Ctr.BoxMin.Y
                        || CurrEnt.BoxMax.X > Env_Ctr.BoxMax.X
                        || CurrEnt.BoxMax.Y > Env_Ctr.BoxMax.Y)
                        Contours.RemoveAt(Inc);
                }
           }
            // The envelope goes in at index 0 so GetInfoCtr handles it like the others. It is then
            // taken out of both lists at once, which keeps LstInfoCtr and Contours index-aligned
            // for the loop below.
            Contours.Insert(0, CurvExtern);

            foreach (ICurve currCtr in Contours)
            {
                LstInfoCtr.Add(GetInfoCtr(currCtr));
            }

            InfoCtr ICtr = LstInfoCtr[0];

            LstInfoCtr.RemoveAt(0);
            Contours.RemoveAt(0);

            // Redressement des contours 
            for (int Inc = LstInfoCtr.Count - 1; Inc >= 0; Inc--)
            {
                InfoCtr InfoCtrCour = LstInfoCtr[Inc];
                Point3D[] PI = null;

                // Only result 0 leads to removal without further tests. Results 1 and 2 are
                // handled in their own branches, and any other value leaves the entity untouched.
                posiCtr = InterCtrCtr(ICtr, InfoCtrCour, ref PI, true, PFArtist);

                Entity CurrEnt = InfoCtrCour.curve as Entity;
                if (posiCtr == 0)
                {   //PAS D'INTERSECTION : ON ELIMINE LE CONTOUR
                    Contours.RemoveAt(Inc);
                    LstInfoCtr.RemoveAt(Inc);
                    // Entities outside the envelope are remembered only under the KZ and KS
                    // commands. Otherwise they are just dropped.
                    if(KeepCMD == "KZ" || KeepCMD == "KS")
                        LstEltsOutsideCtrExtern.Add(InfoCtrCour.curve as Entity);
                }
                else
                {
                    if (posiCtr == 1)//CAS 1
                    {
                        // Only initial-colour entities drawn with the envelope's line type are
                        // tested for lying along the envelope.
                        if (CurrEnt.Color == InitColor && CurrEnt.LineTypeName == (ICtr.curve as Entity).LineTypeName)
                        {
                            double parameter;
                                bool remove = false;
                            // Stays true (no defect) unless both endpoints lie on the envelope and the body leaves it.
                            bool remove2 = true;
                            ICtr.curve.ClosestPointTo(InfoCtrCour.curve.EndPoint,out parameter);
                            // First both endpoints must lie within _Tolerance of the envelope. If
                            // either one is off, the entity skips the defect path and is
                            // recoloured as construction.
                            if (ICtr.curve.PointAt(parameter).DistanceTo(InfoCtrCour.curve.EndPoint) < _Tolerance)
                            {
                                ICtr.curve.ClosestPointTo(InfoCtrCour.curve.StartPoint, out parameter);
                                if (ICtr.curve.PointAt(parameter).DistanceTo(InfoCtrCour.curve.StartPoint) < _Tolerance)
                                {
                                    //on vérifie si une ligne n'est pas suffisamment proche
                                    remove2 = true;
                                    // The curve domain is sampled in tenths from t0 to t1, about
                                    // eleven points. A single sample farther than _Tolerance from
                                    // the envelope means the entity leaves the envelope between
                                    // its endpoints.
                                    for(double i = InfoCtrCour.curve.Domain.t0; i <= InfoCtrCour.curve.Domain.t1; i += (InfoCtrCour.curve.Domain.t1- InfoCtrCour.curve.Domain.t0)/10)
                                    {
                                        Point3D PtTest = InfoCtrCour.curve.PointAt(i);
                                        ICtr.curve.ClosestPointTo(PtTest, out parameter);
                                        if (ICtr.curve.PointAt(parameter).DistanceTo(PtTest) >= _Tolerance)
                                        {
                                            remove2 = false;
                                            break;
                                        }
                                    }
                                }
                                // Endpoints on the envelope but body off it: the entity is
                                // reported as a defect with both endpoints for the operator and
                                // removed, not recoloured.
                                if(!remove2)
                                {
                                    Defect curDef = new Defect();
                                    curDef.DefectType = 11;
                                    curDef.listDots = new List<Point3D>();
                                    curDef.listDots.Add((CurrEnt as ICurve).StartPoint);
                                    curDef.listDots.Add((CurrEnt as ICurve).EndPoint);
                                    curDef.curves = new List<ICurve>();
                                    curDef.curves.Add(CurrEnt as ICurve);
                                    lstDefaults.Add(curDef);
                                    Contours.RemoveAt(Inc);
                                    LstInfoCtr.RemoveAt(Inc);
                                    remove = true;
                                }
                            }
                            // Entities that follow the envelope everywhere, and those whose
                            // endpoints are not on it, become construction lines.
                            if(!remove) { 
                                ChangeColorToConstruct(CurrEnt);
                                EltsCorrectedStats.ChangeToConstructColor += 1;
                            }
                        }
                        // si Couleur de l'entités Keep
                        else if (CurrEnt.Color == KeepRGB[ColorsMapping.IDKEEPColors.CutCW] || CurrEnt.Color == KeepRGB[ColorsMapping.IDKEEPColors.CutCW2] || CurrEnt.Color == KeepRGB[ColorsMapping.IDKEEPColors.CutCCW]
                            || CurrEnt.Color == KeepRGB[ColorsMapping.IDKEEPColors.Bending] ||CurrEnt.Color == KeepRGB[ColorsMapping.IDKEEPColors.Marking] || CurrEnt.Color == KeepRGB[ColorsMapping.IDKEEPColors.Open]
                            || CurrEnt.Color == KeepRGB[ColorsMapping.IDKEEPColors.Welding])
                        { // 0-> Points Start et End de l'entité courante vis à vis de l'enveloppe courante
                            // | 1 -> les Points de Start et End sont sur l'enveloppe
                            double parameter = 0;
                            // Sentinel value. It stays unchanged only when both endpoints are
                            // inside the envelope polygon, and it is then reset to 0 so nothing is
                            // done.
                            double Dist = 1000000;
                            // Only the first endpoint found outside the polygon is measured. The
                            // end point is looked at only when the start point is inside.
                            if (!CCPolyContientPoint(ICtr.Segs, InfoCtrCour.curve.StartPoint, true))
                            {
                                ICtr.curve.ClosestPointTo(InfoCtrCour.curve.StartPoint, out parameter);
                                Dist = ICtr.curve.PointAt(parameter).DistanceTo(InfoCtrCour.curve.StartPoint);
                            }
                            else
                            {
                                if (!CCPolyContientPoint(ICtr.Segs, InfoCtrCour.curve.EndPoint, true))
                                {
                                    ICtr.curve.ClosestPointTo(InfoCtrCour.curve.EndPoint, out parameter);
                                    Dist = ICtr.curve.PointAt(parameter).DistanceTo(InfoCtrCour.curve.EndPoint);
                                }
                            }
                            if (Dist == 1000000)     //cad que rien n'est supérieure à la tolerance
                                Dist = 0;
                            // An endpoint farther than tolerance (3.1) outside the envelope
                            // triggers the colour-dependent handling. At 3.1 or closer, the entity
                            // is kept as drawn.
                            if (Dist > tolerance)
                            {
                                if ((CurrEnt.Color == KeepRGB[ColorsMapping.IDKEEPColors.Marking] || CurrEnt.Color == KeepRGB[ColorsMapping.IDKEEPColors.Marking2]))
                                {
                                    if(CurrEnt.Color == KeepRGB[ColorsMapping.IDKEEPColors.CutCW] || CurrEnt.Color == KeepRGB[ColorsMapping.IDKEEPColors.CutCW2])
                                    {
                                        ChangeColorToConstruct(CurrEnt);
                                        EltsCorrectedStats.ChangeToConstructColor += 1;
                                    }
                                    else
                                    {
                                        LstInfoCtr.RemoveAt(Inc);
                                        // Removed by reference rather than by index. The entity is
                                        // still at position Inc, so the two lists stay aligned.
                                        Contours.Remove(CurrEnt as ICurve);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Bending and lead-in/lead-out entities are left alone here. Anything
                            // else outside the envelope box widened by _Tolerance is removed, and
                            // the rest is recoloured.
                            if (CurrEnt.Color != KeepRGB[ColorsMapping.IDKEEPColors.Bending] && CurrEnt.Color != KeepRGB[ColorsMapping.IDKEEPColors.LeadIn] && CurrEnt.Color != KeepRGB[ColorsMapping.IDKEEPColors.LeadOut])
                            {
                                if (CurrEnt.BoxMin.X < Env_Ctr.BoxMin.X - _Tolerance
                                    || CurrEnt.BoxMin.Y < Env_Ctr.BoxMin.Y - _Tolerance
                                    || CurrEnt.BoxMax.X > Env_Ctr.BoxMax.X + _Tolerance
                                    || CurrEnt.BoxMax.Y > Env_Ctr.BoxMax.Y + _Tolerance)
                                {
                                    LstInfoCtr.RemoveAt(Inc);
                                    Contours.Remove(CurrEnt as ICurve);
                                }
                                else
                                {
                                    ChangeColorToConstruct(CurrEnt);
                                    EltsCorrectedStats.ChangeToConstructColor += 1;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (posiCtr == 2)
                        {
                            // On ne touche pas les circles à l'intérieur del'enveloppe
                            if (!(CurrEnt is Circle))
                            {
                                // Circles, and arcs of 90 degrees or more, are never recoloured in
                                // this case. The continue moves straight on to the next contour.
                                if (CurrEnt is Arc)
                                {
                                    if ((CurrEnt as Arc).AngleInDegrees >= 90)
                                        continue;
                                }
                                // Keep colours (lead-in/out included) and the initial colour are
                                // kept. Only foreign colours become construction.
                                if (!IsKEEPColor(KeepRGB, CurrEnt.Color, true)
                                    && CurrEnt.Color != InitColor)
                                {
                                    ChangeColorToConstruct(CurrEnt);
                                    EltsCorrectedStats.ChangeToConstructColor += 1;
                                }
                            }
                        }
                    }
                }
            }
        }
#endregion

#region Sélection d'entités dans un contour en vue d'un déplacement en un autre point
        /// <summary>
        /// Same filtering as SuppressCtrsOutsideCtrExterne, applied to JointElement wrappers. It
        /// only removes entries and never changes colours or records defects.
        /// </summary>
        public void SelectKeep_SuppressCtrsOutsideCtrExterne(ICurve CurvExtern, ref List<JointElement> lstJE)
        {
            int posiCtr;
            List<InfoCtr> LstInfoCtr = new List<InfoCtr>();

            Entity Env_Ctr = CurvExtern as Entity; // Enveloppe contour récupéré par Keep Extern

            Point3D[] Pnts = Env_Ctr.Vertices;
            double areaEnvelope = PolygonArea(Pnts);

            // Si il s'agit d'un contour fermé on test sa validité à savoir si sa seconde quote (centre de la pièce) se situe dans le contour Keep Extern,
            // si c'est le cas, on récupère le contour et on compare sa zone avec la zone du contour Keep extern
            // Si la différnce est inclue dans la tolérance, il s'agit d'un contour intérne valide. 

            //On supprime tout les contours internes plus grand que l'extérieur, et ceux qui sone en dehors de l'emprise de l'extérieur

            for (int Inc = lstJE.Count - 1; Inc >= 0; Inc--)
            {
                Entity CurrEnt = lstJE[Inc].Ic as Entity;
                if (CurrEnt.BoxMin == null)
                {
                    CurrEnt.Regen(_RegenTolerance);
                }
                if (lstJE[Inc].Ic.IsClosed)     // on ne retire que s'il est plus grand que l'extérieur
                {
                    Point3D[] PointsCurv = (lstJE[Inc].Ic as Entity).Vertices;
                    // Closed curves without vertices are kept. Otherwise they are removed only
                    // when their area exceeds the envelope's.
                    if (PointsCurv != null && PolygonArea(PointsCurv) > areaEnvelope)
                        lstJE.RemoveAt(Inc);
                }
                else
                {
                    // Open entries must fit strictly inside the envelope box, with no margin,
                    // whatever their colour.
                    if (CurrEnt.BoxMin.X < Env_Ctr.BoxMin.X
                        || CurrEnt.BoxMin.Y < Env_Ctr.BoxMin.Y
                        || CurrEnt.BoxMax.X > Env_Ctr.BoxMax.X
                        || CurrEnt.BoxMax.Y > Env_Ctr.BoxMax.Y)
                        lstJE.RemoveAt(Inc);
                }
            }
            // Wrapped and put first only so its InfoCtr is computed with the others. It is taken
            // out of both lists right after.
            JointElement EltCtrCADExtern = new JointElement(CurvExtern);
            lstJE.Insert(0, EltCtrCADExtern);

            foreach (JointElement currCtr in lstJE)
            {
                LstInfoCtr.Add(GetInfoCtr(currCtr.Ic));
            }

            InfoCtr ICtr = LstInfoCtr[0];

            LstInfoCtr.RemoveAt(0);
            lstJE.RemoveAt(0);

            // Redressement des contours 
            for (int Inc = LstInfoCtr.Count - 1; Inc >= 0; Inc--)
            {
                InfoCtr InfoCtrCour = LstInfoCtr[Inc];
                Point3D[] PI = null;

                // The PFArtist flag is always false here, unlike in the cleanup method.
                posiCtr = InterCtrCtr(ICtr, InfoCtrCour, ref PI, true, false);

                if (posiCtr == 0)
                {   //PAS D'INTERSECTION : ON ELIMINE LE CONTOUR
                    lstJE.RemoveAt(Inc);
                    LstInfoCtr.RemoveAt(Inc);
                }
                else
                {
                    if (posiCtr == 1)//CAS 1
                    {
                        double parameter = 0;
                        double Dist = 1000000;
                        if (!CCPolyContientPoint(ICtr.Segs, InfoCtrCour.curve.StartPoint, true))
                        {
                            ICtr.curve.ClosestPointTo(InfoCtrCour.curve.StartPoint, out parameter);
                            Dist = ICtr.curve.PointAt(parameter).DistanceTo(InfoCtrCour.curve.StartPoint);
                        }
                        else
                        {
                            if (!CCPolyContientPoint(ICtr.Segs, InfoCtrCour.curve.EndPoint, true))
                            {
                                ICtr.curve.ClosestPointTo(InfoCtrCour.curve.EndPoint, out parameter);
                                Dist = ICtr.curve.PointAt(parameter).DistanceTo(InfoCtrCour.curve.EndPoint);
                            }
                        }
                        if (Dist == 1000000)     //cad que rien n'est supérieure à la tolerance
                            Dist = 0;
                        // Here the outside distance is compared with _RegenTolerance, not with the
                        // 3.1 margin.
                        if (Dist > _RegenTolerance)
                        {
                            LstInfoCtr.RemoveAt(Inc);
                            lstJE.RemoveAt(Inc);
                        }
                    }
                }
            }
        }
#endregion


#region modification des entités dans KEEPCAD
        // Modification de l'entité pour lui appliqué la Couleur XX.X.X
        public void ChangeColorToConstruct(Entity ent)
        {
            // When the flag is off, nothing changes colour. Callers still increment
            // ChangeToConstructColor, so the counter can exceed the actual recolourings.
            if(AutorizeToChangeColorConstruction)
                ent.Color = PFC.DefaultMappings[ColorsMapping.IDKEEPColors.Construction];
        }

        /// <summary>
        /// Exact Color equality against the Keep mapping. Lead-in/out colours count only when
        /// LeadInOut is true.
        /// </summary>
        public bool IsKEEPColor(Dictionary<ColorsMapping.IDKEEPColors, Color> KeepRGB, Color iColor, bool LeadInOut)
        {
            if (iColor == KeepRGB[ColorsMapping.IDKEEPColors.Bending])
                return true;
            if (iColor == KeepRGB[ColorsMapping.IDKEEPColors.CutCW])
                return true;
            if (iColor == KeepRGB[ColorsMapping.IDKEEPColors.CutCW2])
                return true;
            if (iColor == KeepRGB[ColorsMapping.IDKEEPColors.Marking])
                return true;
            if (iColor == KeepRGB[ColorsMapping.IDKEEPColors.Marking2])
                return true;
            if (iColor == KeepRGB[ColorsMapping.IDKEEPColors.Open])
                return true;
            if (iColor == KeepRGB[ColorsMapping.IDKEEPColors.Piercing])
                return true;
            if (iColor == KeepRGB[ColorsMapping.IDKEEPColors.Tapping])
                return true;
            if (iColor == KeepRGB[ColorsMapping.IDKEEPColors.Milling])
                return true;
            if (iColor == KeepRGB[ColorsMapping.IDKEEPColors.MarkingArea])
                return true;
            if (LeadInOut)
            {
                if (iColor == KeepRGB[ColorsMapping.IDKEEPColors.LeadIn])
                    return true;
                if (iColor == KeepRGB[ColorsMapping.IDKEEPColors.LeadOut])
                    return true;
            }
            // Fallback by colour index. It compares the ACI of iColor with the index of styles 5
            // and 6, as strings, only in lead-in/out mode.
            int colIndex = Convert.ToInt32((ColorsMapping.IDKEEPColors)ColorsMapping.ColorManager.GetACIFromColor(iColor, false));
            if (LeadInOut)
            {
                if (PFC.PFStyles[5].ACADColorIndex.ToString() == colIndex.ToString())
                    return true;
                if (PFC.PFStyles[6].ACADColorIndex.ToString() == colIndex.ToString())
                    return true;
            }
            return false;
        }

        /*
       Vérifie en premier lieu si l'axée dessiné avec KEEPWARE est bien positionné par rapport la topologie de la pièce.
       Traitement:
       Le contour externe est identifié.
       Tous les contours internes coupant le contours externes et intersectant d'autres contours intérieurs sont corriger de sorte à etre correctement référencés dans Keep
       on constate 3 cas génériques qui sont traité de la manière suivante: (Lg dessin en pixel)
         - Les extrémités qui sont hors contours sont remises sur le contour avec une tolerence de 3px (Hormis ceux fermés qui sont hors contours)
             (même en mode Bending).

         - Tous les contours qui ne possèdent pas d'intersections avec un autre contour interne sont conservés et le contour externe
             sera conservé que si le marquage est à l'intérieur du contour externe.
             Les contours qui ont des intersections avec d'autre ne sont pas conserver non plus à l'exception des contours de type marquage

         -  Toutes les autres entités qui possèdent le même point d'intersection (Marquage du contour interne) sont converti en Construction
             sauf lorsque les contours internes sont liées au mode Bending

         - Les lignes des contours internes possédant une intersection avec leur point d'intersection en construction sont eliminés.

       */
        //--------------------------------------------------------------------------------------------------------------
        public bool CorrectTopology(List<ICurve> Contours, Dictionary<ColorsMapping.IDKEEPColors, Color> KeepRGB, Color ColorConstruction, ref List<Defect> lstDefaults, byte TopologyDrawing, bool PFArtist)
        {
            bool ElimContourConstruct = true;
            bool UneZoneDefDetected = false;
            int PosiCtr = 0;
            int Inc;

            List<InfoCtr> LstInfoCtr = new List<InfoCtr>();

            // A null list is replaced, and the caller receives the new list through ref.
            if (lstDefaults == null)
            {
                lstDefaults = new List<Defect>();
            }

            // Only CutCW, CutCCW and Tapping entities take part. Construction-coloured ones are
            // excluded even when a mapping colour coincides with ColorConstruction.
            foreach (ICurve currCtr in Contours)
            {
                if ((currCtr as Entity).Color == KeepRGB[ColorsMapping.IDKEEPColors.CutCW] || (currCtr as Entity).Color == KeepRGB[ColorsMapping.IDKEEPColors.CutCCW] || (currCtr as Entity).Color == KeepRGB[ColorsMapping.IDKEEPColors.Tapping])
                {
                    if ((currCtr as Entity).Color != ColorConstruction)
                        LstInfoCtr.Add(GetInfoCtr(currCtr));
                }
            }

            // The first collected entity stays as the reference at index 0, and the rest are
            // sorted by the bottom of their box. At least one matching entity is required, or
            // indexing throws.
            InfoCtr ICtr = LstInfoCtr[0];

            LstInfoCtr.RemoveAt(0);

            // Tri des Contours par ordonnées
            LstInfoCtr = LstInfoCtr.OrderBy(A => A.boxmin.Y).ToList();
            LstInfoCtr.Insert(0, ICtr);

            Color colCutCW = KeepRGB[ColorsMapping.IDKEEPColors.CutCW];
            Color colMarking = KeepRGB[ColorsMapping.IDKEEPColors.Marking];
            //Redresseur topologie                      
            Inc = 0;
            // The list can shrink during the loop, so Count is re-read on every pass.
            while (Inc < LstInfoCtr.Count)
            {
                // Inc is already advanced, so the inner loop starts at the next element and each
                // pair is tested once, lower box first.
                InfoCtr InfoCtrCour = LstInfoCtr[Inc++];
                bool First = true;

                Defect curDef = new Defect();

                Entity CurrEnt = InfoCtrCour.curve as Entity;

                // False only for the very first element, the reference at index 0, which is never
                // tested against the others.
                if (!ElimContourConstruct)
                {
                    for (int InccIC = Inc; InccIC < LstInfoCtr.Count; InccIC++)
                    {
                        InfoCtr IC = LstInfoCtr[InccIC];

                        Point3D[] PI = null;

                        PosiCtr = InterCtrCtr(InfoCtrCour, IC, ref PI, false, PFArtist);

                        //Si il n'y a pas d'intersections on passe à l'élémént de L'enveloppe suivant
                        if (PosiCtr != 0)
                        {
                            Entity CurrCtr = IC.curve as Entity;
                            //CAS avec Arc ou ligne resolu en premier
                            //Cercle =  1 auto intersections lignes Circle et arcs  --> 
                            // issue de PFArtist
                            if ((InfoCtrCour.curve is Line && IsCircle(IC.curve)))
                            {
                                if (((CurrCtr.Color == colCutCW && CurrEnt.Color == colCutCW) || CurrEnt.Color == colMarking)
                                    && InfoCtrCour.curve.IntersectWith(IC.curve).Length != 0)
                                {
                                    double parameter;
                                    InfoCtrCour.curve.Project((IC.curve as Circle).Center, out parameter);
                                    if (InfoCtrCour.curve.PointAt(parameter).DistanceTo((IC.curve as Circle).Center) < _RegenTolerance)
                                    {
                                        // on affecte la ligne en construction
                                        ChangeColorToConstruct(InfoCtrCour.curve as Entity);
                                        EltsCorrectedStats.ChangeToConstructColor += 1;
                                        // The current element is removed, so Inc is stepped back
                                        // to avoid skipping the element that moves into its slot.
                                        LstInfoCtr.Remove(InfoCtrCour);
                                        Inc--;
                                        break;
                                    }
                                }
                            }
                            else if ((IC.curve is Line && IsCircle(InfoCtrCour.curve)))
                            {
                                if (((CurrEnt.Color == colCutCW && CurrCtr.Color == colCutCW) || CurrCtr.Color == colMarking)
                                    && IC.curve.IntersectWith(InfoCtrCour.curve).Length != 0)
                                {
                                    double parameter;
                                    IC.curve.Project((InfoCtrCour.curve as Circle).Center, out parameter);
                                    if (IC.curve.PointAt(parameter).DistanceTo((InfoCtrCour.curve as Circle).Center) < _RegenTolerance)
                                    {
                                        // on affecte la ligne en construction
                                        ChangeColorToConstruct(IC.curve as Entity);
                                        EltsCorrectedStats.ChangeToConstructColor += 1;
                                        // IC sits after the current element, so removing it does
                                        // not shift Inc.
                                        LstInfoCtr.Remove(IC);
                                        break;
                                    }
                                }
                            }
                            else if ((PosiCtr == 1))//CAS 1 .
                            {
                                //Les contours internes possédant une intersection sont 
                                // des contours de marquage  on stay calme
                                if ((InfoCtrCour.curve as Entity).Color != KeepRGB[ColorsMapping.IDKEEPColors.Bending] && (IC.curve as Entity).Color != KeepRGB[ColorsMapping.IDKEEPColors.Bending] && (InfoCtrCour.curve as Entity).Color != KeepRGB[ColorsMapping.IDKEEPColors.Marking] && (IC.curve as Entity).Color != KeepRGB[ColorsMapping.IDKEEPColors.Marking])
                                {

                                    // ICi on repère les zones de problèmes PossibleDefaults
                                    if (First)
                                    {
                                        curDef = new Defect();
                                        curDef.curves = new List<ICurve>();
                                        curDef.curves.Add(InfoCtrCour.curve);
                                        curDef.curves.Add(IC.curve);

                                        //en tete le type d'erreur 
                                        if ((InfoCtrCour.curve as Entity).Color == KeepRGB[ColorsMapping.IDKEEPColors.CutCW] || (InfoCtrCour.curve as Entity).Color == KeepRGB[ColorsMapping.IDKEEPColors.CutCCW])
                                            curDef.DefectType = 10;
                                        else
                                        {
                                            curDef.DefectType = 1;
                                        }

                                        lstDefaults.Add(curDef);
                                        First = false;
                                        UneZoneDefDetected = true;
                                    }
                                    else
                                    {
                                        curDef.curves.Add(IC.curve);
                                    }
                                }
                            }
                            else
                            {
                                // Other positions: 0 recolours both curves. 1 and other values
                                // recolour one curve, chosen by whether a defect was already
                                // opened for this contour.
                                if (TopologyDrawing == 0)
                                {
                                    // Convert to construct colors  les entité ont les couleurs de Keep !!!!!
                                    ChangeColorToConstruct(InfoCtrCour.curve as Entity);
                                    ChangeColorToConstruct(IC.curve as Entity);
                                    EltsCorrectedStats.ChangeToConstructColor += 2;
                                }
                                else if (TopologyDrawing == 1)
                                {
                                    if (First)
                                        ChangeColorToConstruct(IC.curve as Entity);
                                    else
                                        ChangeColorToConstruct(InfoCtrCour.curve as Entity);

                                    EltsCorrectedStats.ChangeToConstructColor += 1;
                                }
                                else
                                {
                                    if (First)
                                        ChangeColorToConstruct(InfoCtrCour.curve as Entity);
                                    else
                                        ChangeColorToConstruct(IC.curve as Entity);

                                    EltsCorrectedStats.ChangeToConstructColor += 1;
                                }
                            }
                        }
                        // Si la boite de la courbe de test dépasse l'ordonnée maximum de la courbe courante, c'est inutile de tester les suivantes
                        if (IC.boxmin.Y > InfoCtrCour.boxmax.Y)
                        {
                            break;
                        }
                    }
                }
                // la première instruction : par défault l'élément testé est l'entit_Env_Extern. !!!!
                ElimContourConstruct = false;
            }
            // True as soon as at least one defect was recorded by this call.
            return UneZoneDefDetected;
        }

        #endregion
    }
}
