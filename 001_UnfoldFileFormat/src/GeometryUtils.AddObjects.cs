using devDept.Geometry;
using devDept.Eyeshot.Entities;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Drawing.Imaging;
using devDept.Eyeshot.Translators;
using System.Windows.Forms;
using log4net;

namespace UnfoldFileFormat
{
    public partial class GeometryUtils
    {
        /// <summary>
        /// Returns a vector lying in the face plane, perpendicular to the given edge, pointing from
        /// the edge into the face; returns null when the face, its outer edges or either point is
        /// null.
        /// </summary>
        public Vector3D GetDirectionFromContour(Point3D origEdgeP1, Point3D origEdgeP2, CustomEntity planarBottomEntity, Vector3D vDepthDirection = null)
        {
            Vector3D direction = null;

            if (planarBottomEntity == null 
                || planarBottomEntity.ExtEdges == null
                || origEdgeP1 == null
                || origEdgeP2 == null
                )
            {
                return null;
            }

            Vector3D vDepth;
            if (vDepthDirection != null)
            {
                // The given depth direction is reversed so that the cross products below point the
                // same way as with the face normal.
                vDepth = -1.0 * vDepthDirection;
                vDepth.Normalize();
            }
            else
            {
                vDepth = planarBottomEntity.Normal(0, 0);
            }
            

            
            //Tous les segments paralleles a la ligne d'édition sont stockés, et c'est celui ayant le mid point le plus proche qui est choisi pour donner sa direction au workplans
            Segment3D origSegment = new Segment3D(origEdgeP1, origEdgeP2);
            Point3D origMidPoint = origSegment.MidPoint;
            Vector3D origEdgeDir = new Vector3D(origEdgeP1, origEdgeP2);
            origEdgeDir.Normalize();

            // The start value of 100000 assumes every candidate edge lies closer than that to the
            // edit line; a farther one is never kept.
            double dMinDistance = 100000;
            List<Line> lPossibleEdges = new List<Line>();
            foreach(ICurve crv in planarBottomEntity.ExtEdges.CurveList)
            {
                Vector3D vTestDng = new Vector3D(crv.StartPoint, crv.EndPoint);
                vTestDng.Normalize();
                // An edge counts as parallel in either orientation, so a contour traversed
                // backwards still matches the edit line.
                if(CustomLib3D.DistanceTo(vTestDng, origEdgeDir) < _dTolerance || CustomLib3D.DistanceTo(vTestDng, (-1.0)*origEdgeDir) < _dTolerance)
                {
                    Line lVerifiedPossibleSeg = new Line(crv.StartPoint, crv.EndPoint);
                    double dDistTmp = lVerifiedPossibleSeg.StartPoint.ProjectTo(origSegment).DistanceTo(lVerifiedPossibleSeg.StartPoint);
                    // The threshold only ever shrinks, so the list keeps every edge that was the
                    // nearest so far in loop order; earlier, farther edges stay in it, and the
                    // midpoint test below makes the final choice.
                    if (dDistTmp < dMinDistance + _dTolerance)
                    {
                        dMinDistance = dDistTmp;
                        lPossibleEdges.Add(lVerifiedPossibleSeg);
                    }
                }
            }

            dMinDistance = 100000;
            Line lSelectedEdge = null;
            foreach(Line l in lPossibleEdges)
            {
                double dDist = l.MidPoint.DistanceTo(origMidPoint);
                if(dDist< dMinDistance)
                {
                    dMinDistance = dDist;
                    lSelectedEdge = l;
                }
            }


            Vector3D localdirection;
            Point3D localorigMidPoint;
            Line localintersLine;
            Point3D[] localintersArray;
            double localdMinDistance;
            Point3D localpted;
            double localdist;
            Vector3D localv;
            Vector3D localecart;
            // With no parallel edge, or only a zero-length one, the direction is taken
            // perpendicular to the edit line for a single closed contour, or else to the first
            // contour curve.
            if (lSelectedEdge == null || lSelectedEdge.Length() == 0.0)
            {
                if (planarBottomEntity.ExtEdges.CurveList.Count == 1 && planarBottomEntity.ExtEdges.CurveList[0].IsClosed)
                {
                    localdirection = new Vector3D(origEdgeP1, origEdgeP2);
                    localdirection.Normalize();

                    direction = Vector3D.Cross(vDepth, localdirection);
                    return direction;
                }
                else
                {
                    localdirection = new Vector3D(planarBottomEntity.ExtEdges.CurveList[0].StartPoint, planarBottomEntity.ExtEdges.CurveList[0].EndPoint);
                    localdirection.Normalize();
                    direction = Vector3D.Cross(vDepth, localdirection);
                    return direction;
                }
            }
            localdirection = new Vector3D(lSelectedEdge.StartPoint, lSelectedEdge.EndPoint);
            localecart = Vector3D.Cross(vDepth, localdirection);
            // The half-width of 10000 makes the probe line long enough to cross the whole face;
            // any edge further than that along the normal is missed.
            localecart.Length = 10000;
            
            // Midpoint of the chosen edge: start plus half the unnormalised edge vector.
            localorigMidPoint = lSelectedEdge.StartPoint + 0.5 * localdirection;
            localintersLine = new Line(localorigMidPoint - localecart, localorigMidPoint + localecart);

            localdMinDistance = 10000;
            localpted = null;
            foreach(ICurve crv in planarBottomEntity.ExtEdges.CurveList)
            {
                localintersArray = CustomLib2D.Intersection(localintersLine, crv, 0.0001);
                if (localintersArray != null && localintersArray.Count() > 0)
                {
                    foreach(Point3D pt in localintersArray)
                    {
                        localdist = pt.DistanceTo(localorigMidPoint);
                        // Hits within the tolerance of the midpoint are skipped, because the
                        // chosen edge itself meets the probe line there.
                        if (localdist > UnfoldSettings.UserMode._dTolerance && localdist < localdMinDistance)
                        {
                            {
                                localdMinDistance = localdist;
                                localpted = pt;
                            }
                        }
                    }
                        
                }
            }
            if (localpted != null)
            {
                // The result keeps its length, the distance across the face to the nearest
                // opposite edge, and is not normalised; for a 40-wide strip it has length 40.
                direction = new Vector3D(localorigMidPoint, localpted);
                return direction;
            }
            Vector3D vSegDng = new Vector3D(lSelectedEdge.StartPoint, lSelectedEdge.EndPoint);
            vSegDng.Normalize();

            // Fallback when the probe line meets no other edge: the farthest vertex that lies on
            // the side given by the cross product of depth and edge direction sets the direction.
            Vector3D vCheck = Vector3D.Cross(vDepth, vSegDng);
            double dBestDist = 0.0;
            foreach(Point3D pt in planarBottomEntity.Vertices)
            {
                
                Point3D pmid = pt.ProjectTo(origSegment);
                localdist = pmid.DistanceTo(pt);
                if (localdist > dBestDist)
                {
                    localv = new Vector3D(pmid, pt);
                    localv.Normalize();
                    if (CustomLib3D.DistanceTo(localv, vCheck) < _dTolerance)
                    {
                        dBestDist = localdist;
                        direction = new Vector3D(pmid, pt);
                    }
                }
            }

            // If no vertex lies on that side, the opposite side is tried with the same
            // farthest-vertex rule.
            if (direction == null || direction.Length < _dTolerance)
            {
                dBestDist = 0.0;
                foreach(Point3D pt in planarBottomEntity.Vertices)
                {
                    
                    Point3D pmid = pt.ProjectTo(origSegment);
                    localdist = pmid.DistanceTo(pt);
                    if (localdist > dBestDist)
                    {
                        localv = new Vector3D(pmid, pt);
                        localv.Normalize();
                        if(CustomLib3D.DistanceTo(localv, -1.0*vCheck) < _dTolerance)
                        {
                            dBestDist = localdist;
                            direction = new Vector3D(pmid, pt);
                        }
                    }
                }
            }

            // May still be null when no vertex lies off the edit line on either side.
            return direction;
        }

        #region Detect errors

        public string ErrorDetected(List<int> objectIndexList, System.Drawing.Color color)
        {
            return null;
        }

        private string WarningDetected(List<int> objectIndexList, System.Drawing.Color color)
        {
            return null;
        }

        #endregion


        #region Utils function

        /// <summary>
        /// Crée un volume bidon (parallélépipède complètement invisible) à partir des 2 points passés en paramètres.
        /// On utilise la direction de référence fournie en paramètre pour obtenir la non-visibilité complète.
        /// </summary>
        /// <param name="pFoldingOrigEdgeP1">Point de départ du volume invisible</param>
        /// <param name="pFoldingOrigEdgeP2">Point de fin du volume invisible</param>
        /// <param name="vParentOrientedDepthDirection">Direction de référence pour donner la direction unitaire et l'épaisseur nulle du parallélépipède (uniquement valable sur un cylindre!)</param>
        private void CreateUnvisibleObject(string sParentObjectName, Point3D pFoldingOrigEdgeP1, Point3D pFoldingOrigEdgeP2, Vector3D vParentOrientedDepthDirection, double dTolerance,  bool bFromHoleFold, out int iParentProcObj)
        {
            // The offset lies in the face plane, perpendicular to the edge, and is one tenth of
            // the tolerance long, so the helper face is a strip too thin to see.
            Vector3D vTmp = Vector3D.Cross(vParentOrientedDepthDirection, new Vector3D(pFoldingOrigEdgeP1, pFoldingOrigEdgeP2));
            vTmp.Length = dTolerance / 10.0;
            // The start and end points are moved back by the offset, so the strip ends exactly on
            // the original edge line.
            ProcSurfaceObject pConicalCreateUnvisibleObject = new ProcSurfaceObject(pFoldingOrigEdgeP1 - vTmp, pFoldingOrigEdgeP2 - vTmp, vTmp, vParentOrientedDepthDirection, 0, sParentObjectName, -1);
            pConicalCreateUnvisibleObject.FoldingObject = false;
            pConicalCreateUnvisibleObject.ObjectName = ProcSurfaceObjectList.GetUnusedName();
            pConicalCreateUnvisibleObject.CreateContours();
            pConicalCreateUnvisibleObject.SNeighbourList = new List<NeighboorDetection>();
            pConicalCreateUnvisibleObject.ObjectType = bFromHoleFold?(int)ENUM_OBJECT_TYPE.FROM_HOLE:(int)ENUM_OBJECT_TYPE.NONE;
            ProcSurfaceObjectList.CurrentBlock = pConicalCreateUnvisibleObject.ObjectName;
            ProcSurfaceObjectList.ProcSurfObj.Add(pConicalCreateUnvisibleObject);
            // The caller gets the index of the new object; a new empty surface list is added
            // alongside it, so the two lists keep matching indices.
            iParentProcObj = ProcSurfaceObjectList.ProcSurfObj.Count - 1;
            _lliObjSurfaces.Add(new List<int>());
        }

        #region Conical folding

        /// <summary>
        /// Builds a cone bend with no straight extruded part from its first and last conical
        /// entities; returns null when either end is not conical or two distinct straight sides
        /// cannot be found.
        /// </summary>
        public string CreateConicalObjectWithoutExtrudedPart(int iProcSurfObjFoldingPartRef, ref List<int> objectIndexFoldingPartList, int iParentProcObj, 
            out SamplingDetection eSamplingDetection, out Point3D pOrigEdgeP1, out Point3D pOrigEdgeP2, int iZeroRadiusFoldingSurface,double dSheetThickness)
        {
            pOrigEdgeP1 = null;
            pOrigEdgeP2 = null;
            eSamplingDetection = SamplingDetection.None;
            Vector3D direction = null;
            Vector3D depthDirection = null;
            string sProcFoldingObject = null;

            Vector3D vLongitudinalDirection = null;

            if (!_entities[objectIndexFoldingPartList.First()].IsConical || !_entities[objectIndexFoldingPartList.Last()].IsConical)
            {
                return null;
            }

            CustomEntity ceStart = _entities[objectIndexFoldingPartList.First()];
            CustomEntity ceEnd = _entities[objectIndexFoldingPartList.Last()];
            Point3D ptStart1 = null;
            Point3D ptStart2 = null;
            Point3D ptEnd1 = null;
            Point3D ptEnd2 = null;
            CompositeCurve covers = _entities[objectIndexFoldingPartList.First()].ExtEdges;
            List<CompositeCurve> innerCovers = _entities[objectIndexFoldingPartList.First()].IntLCCEdges;
            List<Arc> lArcList = new List<Arc>();
            List<Line> lLineList = new List<Line>();
            if (covers != null && covers.CurveList != null)
            {
                foreach (ICurve crv in covers.CurveList)
                {
                    if (crv.GetType().Name == "Arc")
                    {
                        lArcList.Add(crv as Arc);
                    }
                    else if (crv.GetType().Name == "Line")
                    {

                        lLineList.Add(crv as Line);
                    }
                }
            }
            {
                
                //On trouve le cotÃ¯Â¿Â½ rectiligne
                Segment3D segIntr1 = null;
                Segment3D segIntr2 = null;
                // Only the first and the last straight edges of the outer contour are kept; any
                // lines in between are ignored.
                foreach(Line l in lLineList)
                {
                    if(segIntr1 == null)
                    {
                        segIntr1 = new Segment3D(l.StartPoint, l.EndPoint);
                    }
                    else
                    {
                        segIntr2 = new Segment3D(l.StartPoint, l.EndPoint);
                    }
                }
                // Two lines sharing both end points, in either order, are the same side, so no
                // bend can be built from them.
                if(segIntr1 == null || segIntr2 == null || 
                    (segIntr1.P0.DistanceTo(segIntr2.P0) < _dTolerance && segIntr1.P1.DistanceTo(segIntr2.P1) < _dTolerance) 
                    || (segIntr1.P0.DistanceTo(segIntr2.P1) < _dTolerance && segIntr1.P1.DistanceTo(segIntr2.P0) < _dTolerance))
                {
                    return null;
                }
                ptStart1 = segIntr1.P0.Copy();
                ptStart2 = segIntr1.P1.Copy();
                ptEnd1 = segIntr2.P0.Copy();
                ptEnd2 = segIntr2.P1.Copy();
                //On a trouvé les cotés rectilignes, on trouve l'orienté, et on prépare le 2eme folding pour ajouter la partie cone dans l'unfold
                Point3D pTmp;
                ceEnd.ClosestPointTo(ptEnd1, out pTmp);
                vLongitudinalDirection = new Vector3D(ptEnd1, pTmp);
                if (depthDirection == null)
                {
                    ceEnd.ClosestPointTo(ptStart1, out pTmp);
                    depthDirection = new Vector3D(ptStart1, pTmp);
                    if (depthDirection == null)
                    {
                        return ErrorDetected(objectIndexFoldingPartList, System.Drawing.Color.Red);
                    }
                }
                // A short segment along the axis is enough: ProjectTo only needs the axis line to
                // drop each start point onto it.
                Segment3D segRef = new Segment3D(ceStart.Center - ceStart.Axis, ceStart.Center + ceStart.Axis);
                Vector3D vCopStart = new Vector3D(ptStart1.ProjectTo(segRef), ptStart1);
                Vector3D vCopEnd = new Vector3D(ptStart2.ProjectTo(segRef), ptStart2);

                // The larger distance of the two start points from the cone axis is passed on as
                // the high radius of the cone.
                double dLimitLength = vCopStart.Length>vCopEnd.Length?vCopStart.Length:vCopEnd.Length;

                double r = ceStart.Radius;
                // The angle kept is the complement to a full turn of the angle between the two
                // radial vectors, e.g. 2π − π/2 = 3π/2 when they are a quarter turn apart.
                double ash = 2 * Math.PI - CustomLib3D.AngleBetween(vCopStart, vCopEnd);
                


                //Ajout ici d'un folding classique pour placer le cône.
                direction = Vector3D.Cross(vLongitudinalDirection, new Vector3D(ptEnd1, ptEnd2));
                direction.Normalize();
                // Start points are reordered so the bend is built with a fixed rotation sense
                // around the longitudinal direction.
                CheckCounterClockwise(ref ptStart1, ref ptStart2, vLongitudinalDirection, direction);
                // Without a parent, a thin invisible face is made on the start edge so the cone
                // has a block to attach to.
                if (iParentProcObj < 0)
                {
                    Vector3D vTmp = Vector3D.Cross(depthDirection, new Vector3D(ptStart2, ptStart1));
                    vTmp.Length = _dTolerance / 10.0;
                    ProcSurfaceObject pConicalCreateUnvisibleObject = new ProcSurfaceObject(ptStart1 - vTmp, ptStart2 - vTmp, vTmp, depthDirection, 0, null, -1);
                    pConicalCreateUnvisibleObject.FoldingObject = false;
                    pConicalCreateUnvisibleObject.ObjectName = ProcSurfaceObjectList.GetUnusedName();
                    pConicalCreateUnvisibleObject.CreateContours();
                    pConicalCreateUnvisibleObject.SNeighbourList = new List<NeighboorDetection>();
                    pConicalCreateUnvisibleObject.ObjectType = (int)ENUM_OBJECT_TYPE.NONE;
                    ProcSurfaceObjectList.CurrentBlock = pConicalCreateUnvisibleObject.ObjectName;
                    ProcSurfaceObjectList.ProcSurfObj.Add(pConicalCreateUnvisibleObject);
                    iParentProcObj = ProcSurfaceObjectList.ProcSurfObj.Count - 1;
                    _lliObjSurfaces.Add(new List<int>());
                }
                
                

                sProcFoldingObject = addConicalObject(      ref ptStart1, ref ptStart2, direction.Clone() as Vector3D, vLongitudinalDirection,
                                                            ash, ceStart.HalfAngle, ProcSurfaceObjectList.ProcSurfObj[iParentProcObj].ObjectName, true,
                                                            dLimitLength,
                                                            false, -1, 0, objectIndexFoldingPartList, segIntr2);
                if(sProcFoldingObject != null)
                {
                    ProcSurfaceObjectList.AddObjectToActionsList(sProcFoldingObject, ActionType.Create);
                    // A surface list is added only when the bend was created, so index pairing
                    // with the object list depends on this success.
                    _lliObjSurfaces.Add(objectIndexFoldingPartList);
                }
                // The direction is shortened to a tenth of the tolerance so the closing face at
                // the end edge stays invisibly thin.
                direction.Length = _dTolerance / 10.0;
                ProcSurfaceObject pConicalCreateUnvisibleObject2;
                if(ptEnd1==null || ptEnd2== null)
                {
                    pConicalCreateUnvisibleObject2 = new ProcSurfaceObject(ptStart1, ptStart2, direction.Clone() as Vector3D, vLongitudinalDirection, 0, sProcFoldingObject, -1);
                }
                else
                {
                    pConicalCreateUnvisibleObject2 = new ProcSurfaceObject(ptEnd1, ptEnd2, direction.Clone() as Vector3D, vLongitudinalDirection, 0, sProcFoldingObject, -1);
                }
                pConicalCreateUnvisibleObject2.FoldingObject = false;
                pConicalCreateUnvisibleObject2.ObjectName = ProcSurfaceObjectList.GetUnusedName();
                pConicalCreateUnvisibleObject2.CreateContours();
                pConicalCreateUnvisibleObject2.SNeighbourList = new List<NeighboorDetection>();
                pConicalCreateUnvisibleObject2.ObjectType = (int)ENUM_OBJECT_TYPE.NONE;
                ProcSurfaceObjectList.CurrentBlock = pConicalCreateUnvisibleObject2.ObjectName;
                ProcSurfaceObjectList.ProcSurfObj.Add(pConicalCreateUnvisibleObject2);
                // The closing face gets a surface list whether or not the bend was created.
                _lliObjSurfaces.Add(objectIndexFoldingPartList);
                
                eSamplingDetection = SamplingDetection.ConicalObject;
                return sProcFoldingObject;
            }
            
        }

        /// <summary>
        /// Méthode permettant de rajouter un objet de pliage, de repérer les surfaces voisines etc. pour ce pliage.
        /// </summary>
        /// <param name="origEdgeP1">Point indiquant le départ du pliage</param>
        /// <param name="origEdgeP2">Point indiquant la fin du pliage</param>
        /// <param name="direction">Vecteur indiquant la direction du pliage (correspond normalement à la longueur du cylindre le plus souvent). Peut être recalculé par la méthode AdaptParentObject</param>
        /// <param name="depthDirection">Vecteriel indiquant l'épaisseur du pliage (correspond normalement à l'épaisseur de tôle)</param>
        /// <param name="dDegreeAngle">Angle de pliage</param>
        /// <param name="sParentBlockName">Surface mère sur laquelle on applique le pliage</param>
        /// <param name="bComputeKFactor">True si l'on veut synchroniser le calcul de la longueur dépliée er le pas de pliage</param>
        /// <param name="dRadius">Rayon de courbure en z extérieur du pliage à ajouter</param>
        /// <param name="bMustModifyParentGeometry">True si lorsqu'on ajoute le pliage on modifie la surface mère pour prendre en compte les découpes du pliage</param>
        /// <param name="iCurrentCotaStartFace">0 ou 1 si l'on veut que la surface avant pliage ajoutée ait une longueur égale à la longueur du flan d'un côté, et avec l'autre côté égal à la valeur en X soustraite au paramètre iCurrentCotaStartFace</param>
        /// <param name="objectIndexFoldingPartList">Liste des numéros de fonction du parcours correspondant à ce pliage</param>
        /// <param name="startSeg">Segment permattant d'afficher où le pliage commence (a priori, le segment passé en paramètre correspond aux vertices des fonctions les plus short si cette dernière peut se transformer en un segment)</param>
        /// <param name="endSeg">Segment permattant d'afficher où le pliage finit (a priori, le segment passé en paramètre correspond aux vertices des fonctions les plus long si cette dernière peut se transformer en un segment)</param>
        public string addFoldingObject(ref Point3D origEdgeP1, ref Point3D origEdgeP2, Vector3D direction,
                                                            Vector3D depthDirection, double dDegreeAngle, string sParentBlockName, bool bComputeKFactor,
                                                            double dRadius,
                                                            bool bMustModifyParentGeometry, int iCurrentCotaStartFace, int iZeroRadiusFoldingSurface, List<int> objectIndexFoldingPartList,
                                                            Segment3D startSeg, Segment3D endSeg, bool bFromParentHole)
        {
            // CurrentBlock is cleared first so that any early return leaves no stale block name.
            ProcSurfaceObject pFolding = null;
            ProcSurfaceObjectList.CurrentBlock = null;
            pFolding = new ProcSurfaceObject(origEdgeP1, origEdgeP2, direction, depthDirection, dDegreeAngle, sParentBlockName, dRadius, bFromParentHole);
            pFolding.FoldingObject = true;
            pFolding.ObjectName = ProcSurfaceObjectList.GetUnusedName();
            ProcSurfaceObjectList.CurrentBlock = pFolding.ObjectName;
            // The direction length becomes the arc length of the bend, radius times angle in
            // radians; e.g. radius 2 and a right angle give about 3.14.
            pFolding.Direction.Length = pFolding.Radius * pFolding.GetCylindricalRadAngle();
            ProcSurfaceObjectList.ProcSurfObj.Add(pFolding);


            bool bAdaptCota;
            // A value of -1 or less means no start-face dimension is fixed, and the arc length is
            // then adapted from the rectangle corners.
            if (iCurrentCotaStartFace > -1)
            {
                //On récupère la coordonnée en x initiale pour la mesurer par la suite, dans le calcul des contours en particulier.
                pFolding.Cota_startFace = iCurrentCotaStartFace;
                bAdaptCota = false;
                pFolding.NotchFoldingType = (iCurrentCotaStartFace == 0) ? 0 : 1;
            }
            else
            {
                bAdaptCota = true;
                pFolding.NotchFoldingType = 0;
            }
            if (bMustModifyParentGeometry)
            {
                //bForceAdaptParent = True -> we do create a new vertical plane
                //bUseAlternatePoints = False -> default value
                //bAdaptCota = True -> we take the default extremum intersection points of the rectangle to define the arc length
                pFolding.AdaptParentObject(!bMustModifyParentGeometry, false, bAdaptCota);
            }

            // A bend whose edge collapsed during adaptation, or has no edge, is deleted and null
            // returned.
            if (pFolding.OrigEdgeP1 == null || pFolding.OrigEdgeP2 == null || pFolding.OrigEdgeP1.DistanceTo(pFolding.OrigEdgeP2) < _dTolerance)
            {
                //try must remove generated folding cylinder;
                ProcSurfaceObjectList.DeleteProcSurfaceObject(pFolding, pFolding.ObjectName, false);
                return null;
            }

            CompositeCurve intermediateVisu;
            List<CompositeCurve> liMeshContours;
            CustomContour extContourAdapt;
            List<CustomContour> meshCustomContours;
            if (endSeg != null && objectIndexFoldingPartList != null)
            {
                GetUnfoldedContours(objectIndexFoldingPartList, startSeg, endSeg, pFolding, iZeroRadiusFoldingSurface,
                out intermediateVisu, out liMeshContours, out extContourAdapt, out meshCustomContours);
                pFolding.ExtContourAdapt = extContourAdapt;
                pFolding.ExtContourOrig = new CustomContour(extContourAdapt);
                pFolding.IntContour = meshCustomContours;
            }
            else
            {
                pFolding.CreateContours();
            }

            pFolding.SNeighbourList = new List<NeighboorDetection>();

            // Neighbour detection and parent adaptation run only when a parent exists and may be
            // changed.
            if (bMustModifyParentGeometry && sParentBlockName != null)
            {
                ProcSurfaceObjectList.detectNeighboors(pFolding);
                ProcSurfaceObjectList.ComputeAdaptation(pFolding, false, true);
                ProcSurfaceObjectList.AdaptFamily(sParentBlockName);
            }
            Point3D p1Sheet, p2Sheet;
            // On success the caller's edge points are replaced by the far edge of the bend, so the
            // next bend chains from there; on failure the bend is removed and null returned.
            if (pFolding.getEndSurfaceFolding(out p1Sheet, out p2Sheet) != null)
            {
                if (p1Sheet != null && p2Sheet != null)
                {
                    origEdgeP1 = p1Sheet.Clone() as Point3D;
                    origEdgeP2 = p2Sheet.Clone() as Point3D;
                }
            }
            else
            {
                //try must remove generated folding cylinder;
                ProcSurfaceObjectList.DeleteProcSurfaceObject(pFolding, pFolding.ObjectName, false);
                ProcSurfaceObjectList.CurrentBlock = null;
                return ProcSurfaceObjectList.CurrentBlock;
            }

            ProcSurfaceObjectList.AddToDrawingList(pFolding.ObjectName);
            ProcSurfaceObjectList.AddToRefreshList(pFolding.ObjectName);
            ProcSurfaceObjectList.AddToRefreshList(pFolding.SNeighbourList);

            pFolding.UpdateChamferInformations();
            // This uses the instance-level part list, not the parameter, to mark which end of the
            // bend carries protective film: 0 for the first entity, 1 for the last.
            if (_objectIndexFoldingPartList != null && _objectIndexFoldingPartList.Count > 0)
            {
                if (_entities[(_objectIndexFoldingPartList[0])].Color == UnfoldSettings.CustomColor._cProtectiveFilmColor)
                {
                    pFolding.ProtectiveFilm = 0;
                }
                else if (_objectIndexFoldingPartList.Count > 1 && _entities[_objectIndexFoldingPartList.Last()].Color == UnfoldSettings.CustomColor._cProtectiveFilmColor)
                {
                    pFolding.ProtectiveFilm = 1;
                }
            }
            return ProcSurfaceObjectList.CurrentBlock;
        }

        /// <summary>
        /// Méthode permettant de rajouter un pliage conique, de repérer les surfaces voisines etc. pour ce pliage.
        /// </summary>
        /// <param name="origEdgeP1">Point indiquant le départ du pliage</param>
        /// <param name="origEdgeP2">Point indiquant la fin du pliage</param>
        /// <param name="direction">Vecteur indiquant la direction du pliage (correspond normalement à la longueur du cylindre le plus souvent). Peut être recalculé par la méthode AdaptParentObject</param>
        /// <param name="depthDirection">Vecteriel indiquant l'épaisseur du pliage (correspond normalement à l'épaisseur de tôle)</param>
        /// <param name="dRadAngle">Angle de pliage</param>
        /// <param name="dRadHalfAngle">Angle du cône (le 1/2 angle est normalement renseigné par cette méthode)</param>
        /// <param name="sParentBlockName">Surface mère sur laquelle on applique le pliage</param>
        /// <param name="bComputeKFactor">True si l'on veut synchroniser le calcul de la longueur dépliée er le pas de pliage</param>
        /// <param name="dHighRadius">Rayon de courbure en z extérieur du pliage à ajouter. Le rayon de départ et de fin permet de renseigner l'autre rayon pour le pliage conique.</param>
        /// <param name="bMustModifyParentGeometry">True si lorsqu'on ajoute le pliage on modifie la surface mère pour prendre en compte les découpes du pliage</param>
        /// <param name="iCurrentCotaStartFace">0 ou 1 si l'on veut que la surface avant pliage ajoutée ait une longueur égale à la longueur du flan d'un côté, et avec l'autre côté égal à la valeur en X soustraite au paramètre iCurrentCotaStartFace</param>
        /// <param name="objectIndexFoldingPartList">Liste des numéros de fonction du parcours correspondant à ce pliage</param>
        /// <param name="endSeg">Segment permattant d'afficher où le pliage finit (a priori, le segment passé en paramètre correspond aux vertices des fonctions les plus long si cette dernière peut se transformer en un segment)</param>
        public string addConicalObject(ref Point3D origEdgeP1, ref Point3D origEdgeP2, Vector3D direction,
                                                            Vector3D depthDirection, double dRadAngle,double dRadHalfAngle, string sParentBlockName, bool bComputeKFactor,
                                                            double dHighRadius,
                                                            bool bMustModifyParentGeometry, int iCurrentCotaStartFace, int iZeroRadiusFoldingSurface, List<int> objectIndexFoldingPartList,
                                                            Segment3D endSeg)
        {
            ProcSurfaceObject pFolding = null;

            ProcSurfaceObjectList.CurrentBlock = null;
            // The object constructor takes degrees, so the radian angle is converted here.
            double dDegreeAngle = dRadAngle * 180 / Math.PI;

            pFolding = new ProcSurfaceObject(origEdgeP1, origEdgeP2, direction, depthDirection, dDegreeAngle, sParentBlockName, dHighRadius, false);
            pFolding.ObjectType = (int)ENUM_OBJECT_TYPE.CONIC_WITHOUT_EXTRUDED_PART;
            //Angle moitiÃ¯Â¿Â½ du cc^Â¿Â½te extÃ¯Â¿Â½rieur du profil conique.
            pFolding.RadHalfAngle = dRadHalfAngle;
            // The depth direction is recomputed after the half angle is set, because it depends on
            // it.
            pFolding.ComputeDepthDirectionForFoldingObject();
            pFolding.FoldingObject = true;
            pFolding.ObjectName = ProcSurfaceObjectList.GetUnusedName();
            ProcSurfaceObjectList.CurrentBlock = pFolding.ObjectName;
            pFolding.Direction.Length = pFolding.Radius * pFolding.GetCylindricalRadAngle();
            ProcSurfaceObjectList.ProcSurfObj.Add(pFolding);

            if (iCurrentCotaStartFace > -1)
            {
                pFolding.Cota_startFace = iCurrentCotaStartFace;
            }
            
            if (endSeg != null && objectIndexFoldingPartList != null)
            {
                CompositeCurve intermediateVisu;
                List<CompositeCurve> liMeshContours;
                CustomContour extContourAdapt;
                List<CustomContour> meshCustomContours;
                // The unfolded outline starts from the object's own edge points, which the
                // constructor may have changed from the ones passed in.
                Segment3D ptSegment = new Segment3D(pFolding.OrigEdgeP1, pFolding.OrigEdgeP2);
                GetUnfoldedContours(objectIndexFoldingPartList, ptSegment, endSeg, pFolding, iZeroRadiusFoldingSurface,
                out intermediateVisu, out liMeshContours, out extContourAdapt, out meshCustomContours);
                pFolding.ExtContourAdapt = extContourAdapt;
                pFolding.ExtContourOrig = new CustomContour(extContourAdapt);
                pFolding.IntContour = meshCustomContours;

                // Centre and axis are copied from the first entity of the path, so later changes
                // to that entity do not move the bend.
                CustomEntity ceBaseCylinder = _entities[objectIndexFoldingPartList[0]];
                pFolding.Center = ceBaseCylinder.Center.Clone() as Point3D;
                pFolding.Axis = ceBaseCylinder.Axis.Clone() as Vector3D;
                
                if (intermediateVisu != null)
                {
                    pFolding.MeshContours.Add(new CustomContour(intermediateVisu, ContourType.Default));
                }
                if (liMeshContours != null)
                {
                    foreach (CompositeCurve ccBuff in liMeshContours)
                    {
                        pFolding.MeshContours.Add(new CustomContour(ccBuff, ContourType.Default));
                    }
                }
                
            }
            else
            {
                pFolding.CreateContours();
            }

            

            pFolding.SNeighbourList = new List<NeighboorDetection>();
            if (bMustModifyParentGeometry && sParentBlockName != null)
            {
                ProcSurfaceObjectList.detectNeighboors(pFolding);
                ProcSurfaceObjectList.ComputeAdaptation(pFolding, false, true);
                ProcSurfaceObjectList.AdaptFamily(sParentBlockName);
            }

            // As in the plain bend, the edge points passed by reference become the far edge of the
            // cone for chaining, and a failed end surface deletes the object.
            Transformation tFold = pFolding.getEndSurfaceFolding(out Point3D pRectOrigEdgeP1, out Point3D pRectOrigEdgeP3);
            if (tFold != null)
            {
                if (pRectOrigEdgeP1 != null && pRectOrigEdgeP3 != null)
                {
                    origEdgeP1 = pRectOrigEdgeP1.Clone() as Point3D;
                    origEdgeP2 = pRectOrigEdgeP3.Clone() as Point3D;
                }
            }
            else
            {
                //try must remove generated folding cylinder;
                ProcSurfaceObjectList.DeleteProcSurfaceObject(pFolding, pFolding.ObjectName, false);
                ProcSurfaceObjectList.CurrentBlock = null;
                return ProcSurfaceObjectList.CurrentBlock;
            }

            ProcSurfaceObjectList.AddToDrawingList(pFolding.ObjectName);
            ProcSurfaceObjectList.AddToRefreshList(pFolding.ObjectName);
            ProcSurfaceObjectList.AddToRefreshList(pFolding.SNeighbourList);

            return ProcSurfaceObjectList.CurrentBlock;
        }
        #endregion
        #endregion
    }
}
