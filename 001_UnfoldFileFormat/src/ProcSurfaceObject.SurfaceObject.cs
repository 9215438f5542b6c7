/*
 * Builds the Eyeshot geometry for one object: two parallel faces bounded by the outer contour and
 * hole outlines, the walls between them, countersink cones and cylinders, engraving and marking
 * curves, flat rectangles for a fold, and arcs around a hole at one end of an edge.
 * createSurfaceObject calls createComplexSurfaceObjectSM, which calls GetPlanarSurfaces; that
 * method first gets cloned hole outlines and extra entities from the out overload of
 * UpdateCompositeCurvesFromCustomContours and then builds the faces. The chain reads shared object
 * state: extContourAdapt and intContour for the contours, depthDirection for the offset between
 * faces, _origEdgeP1 and _origEdgeP2 for the reference edge, plus Direction, sheetThickness and
 * ProtectiveFilm. ProcessExtremityHole, GetChildren, GetUpperSurface and the ref overload are not
 * called from that chain and work from their arguments and the same fields.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace UnfoldFileFormat
{
    public partial class ProcSurfaceObject
    {
#region Eporteur2D_Export

        /// <summary>
        /// Picks straight chords near the end of an edge that touches a cross-section plane at
        /// either end of startSeg. Each chord is passed to ProcessFoldSurface with the same axis,
        /// segV, dLengthProj, iResolution and Ratio arguments, and the mapped pieces are smoothed
        /// into arcs. The results are appended to extCC, and the index each one gets there is
        /// recorded in lIndexLateralCurve or lIndexHoleCurve. Nothing is added when neither end of
        /// the edge lies on either plane.
        /// </summary>
        private void ProcessExtremityHole(CompositeCurve edgeInput, Segment3D startSeg, Segment3D axis, Segment3D segV,
            double dLengthProj, int iResolution, double Ratio, ref List<CompositeCurve> extCC, ref List<int> lIndexLateralCurve,
            ref List<int> lIndexHoleCurve)
        {
            double dTolerance = UnfoldSettings.UserMode._dTolerance;
            // Both planes share the normal P0→P1, so they are parallel sections through the two
            // ends of startSeg.
            Plane startPlane = new Plane(startSeg.P0, new Vector3D(startSeg.P0, startSeg.P1));
            Plane endPlane = new Plane(startSeg.P1, new Vector3D(startSeg.P0, startSeg.P1));

            // Each edge end is projected onto both planes. An end whose projection lies within
            // tolerance of the end itself sits on that plane.
            Point3D p1 = startPlane.PointAt(startPlane.Project(edgeInput.StartPoint));
            Point3D p2 = startPlane.PointAt(startPlane.Project(edgeInput.EndPoint));
            Point3D p3 = endPlane.PointAt(endPlane.Project(edgeInput.StartPoint));
            Point3D p4 = endPlane.PointAt(endPlane.Project(edgeInput.EndPoint));

            Plane PlaneOfInput = null;
            Plane planeOfNextPoint = null;
            Point3D pExtremterm = null;
            Point3D pseudoStart = null;
            double _d = p1.DistanceTo(edgeInput.StartPoint);
            double _d2 = p2.DistanceTo(edgeInput.EndPoint);
            bool last = false;
            // The start plane is tried first, and the end plane is checked only when neither edge
            // end lies on the start plane. Example with tolerance 0.01: if the edge start is 0.004
            // from its projection, this plane is chosen and last becomes true.
            if (_d < dTolerance || _d2 < dTolerance)
            {
                PlaneOfInput = startPlane;
                if (_d < dTolerance)
                {
                    // The edge start is on the plane, so the next plane is the parallel one
                    // through the edge end. The projected start becomes the extremity point.
                    planeOfNextPoint = new Plane(edgeInput.EndPoint, new Vector3D(startSeg.P0, startSeg.P1));
                    pExtremterm = p1;
                    pseudoStart = p2;
                    last = true;
                }
                else
                {
                    // Only the edge end is on the plane, so the roles swap and last stays false.
                    planeOfNextPoint = new Plane(edgeInput.StartPoint, new Vector3D(startSeg.P0, startSeg.P1));
                    pExtremterm = p2;
                    pseudoStart = p1;
                }
            }
            else
            {
                _d = p3.DistanceTo(edgeInput.StartPoint);
                _d2 = p4.DistanceTo(edgeInput.EndPoint);
                if (_d < dTolerance || _d2 < dTolerance)
                {
                    PlaneOfInput = endPlane;
                    if (_d < dTolerance)
                    {
                        planeOfNextPoint = new Plane(edgeInput.EndPoint, new Vector3D(startSeg.P0, startSeg.P1));
                        pExtremterm = p3;
                        pseudoStart = p4;
                        last = true;
                    }
                    else
                    {
                        planeOfNextPoint = new Plane(edgeInput.StartPoint, new Vector3D(startSeg.P0, startSeg.P1));
                        pExtremterm = p4;
                        pseudoStart = p3;
                    }
                }
            }

            // All three stay null when no end touches either plane, and then the method adds
            // nothing.
            if (pExtremterm != null && pseudoStart != null && PlaneOfInput != null)
            {
                // Vertices are refreshed from the curve at dTolerance before the scans below read
                // them.
                edgeInput.Regen(dTolerance);
                Point3D _ps = null;
                Point3D _pe = null;
                // Finds the run of polyline segments whose ends both lie on PlaneOfInput. _ps is
                // the start of the first such segment and _pe is the end of the last one; both
                // stay null if no segment qualifies.
                for (int i = 1; i < edgeInput.Vertices.Count(); i++)
                {
                    Point3D pViewStart = PlaneOfInput.PointAt(PlaneOfInput.Project(edgeInput.Vertices[i - 1]));
                    Point3D pViewEnd = PlaneOfInput.PointAt(PlaneOfInput.Project(edgeInput.Vertices[i]));
                    if (pViewStart.DistanceTo(edgeInput.Vertices[i - 1]) < dTolerance && pViewEnd.DistanceTo(edgeInput.Vertices[i]) < dTolerance)
                    {
                        if (_ps == null)
                        {
                            _ps = edgeInput.Vertices[i - 1];
                            _pe = edgeInput.Vertices[i];
                        }
                        else
                        {
                            _pe = edgeInput.Vertices[i];
                        }
                    }
                }

                int count;

                // _pP is the edge end away from the plane (the last vertex when last is set,
                // otherwise the first), flattened into PlaneOfInput. The external chord then runs
                // inside that plane between the in-plane run and this point.
                Point3D _pP = last ? edgeInput.Vertices.Last() : edgeInput.Vertices.First();
                _pP = PlaneOfInput.PointAt(PlaneOfInput.Project(_pP));
                List<ICurve> _cExternal = last ? ProcessFoldSurface((CustomLib2D.CreateCompositeCurve(new Line(_ps, _pP))), startSeg, axis, segV, dLengthProj, iResolution, Ratio, out count) :
                    ProcessFoldSurface((CustomLib2D.CreateCompositeCurve(new Line(_pP, _pe))), startSeg, axis, segV, dLengthProj, iResolution, Ratio, out count);
                // An empty result stops here, before the middle element is read.
                if (_cExternal.Count == 0) { return; }
                // The mapped pieces are replaced by one three-point arc through the first start,
                // the midpoint of the middle piece and the last end. For example, with 5 pieces
                // the middle piece is at index 5/2 = 2.
                Point3D midPoint = new Segment3D((_cExternal[_cExternal.Count() / 2]).StartPoint, (_cExternal[_cExternal.Count() / 2]).EndPoint).MidPoint;
                Arc arc = new Arc(_cExternal.First().StartPoint, midPoint, _cExternal.Last().EndPoint, false);
                _cExternal.Clear();
                _cExternal.Add(arc);

                // In both branches the lateral chord spans the in-plane run itself, from _ps to
                // _pe.
                List<ICurve> _cLateral = last ? ProcessFoldSurface((CustomLib2D.CreateCompositeCurve(new Line(_ps, _pe))), startSeg, axis, segV, dLengthProj, iResolution, Ratio, out count) :
                   ProcessFoldSurface((CustomLib2D.CreateCompositeCurve(new Line(_ps, _pe))), startSeg, axis, segV, dLengthProj, iResolution, Ratio, out count);

                midPoint = new Segment3D((_cLateral[_cLateral.Count() / 2]).StartPoint, (_cLateral[_cLateral.Count() / 2]).EndPoint).MidPoint;
                arc = new Arc(_cLateral.First().StartPoint, midPoint, _cLateral.Last().EndPoint, false);
                _cLateral.Clear();
                // The lateral arc is moved 0.2 along startSeg, toward P0 when last is set and
                // toward P1 otherwise. It is then regenerated so its vertices follow the new
                // position.
                Vector3D translate = last ? (new Vector3D((startSeg as Segment3D).P1, (startSeg as Segment3D).P0)) : (new Vector3D((startSeg as Segment3D).P0, (startSeg as Segment3D).P1));
                translate.Length = 0.2;
                arc.Translate(translate);
                arc.Regen(dTolerance);
                _cLateral.Add(arc);

                // The same run search is repeated on the parallel plane through the opposite edge
                // end to get the internal chord.
                _ps = null;
                _pe = null;
                for (int i = 1; i < edgeInput.Vertices.Count(); i++)
                {
                    Point3D pViewStart = planeOfNextPoint.PointAt(planeOfNextPoint.Project(edgeInput.Vertices[i - 1]));
                    Point3D pViewEnd = planeOfNextPoint.PointAt(planeOfNextPoint.Project(edgeInput.Vertices[i]));
                    if (pViewStart.DistanceTo(edgeInput.Vertices[i - 1]) < dTolerance && pViewEnd.DistanceTo(edgeInput.Vertices[i]) < dTolerance)
                    {
                        if (_ps == null)
                        {
                            _ps = edgeInput.Vertices[i - 1];
                            _pe = edgeInput.Vertices[i];
                        }
                        else
                        {
                            _pe = edgeInput.Vertices[i];
                        }
                    }
                }
                List<ICurve> _cInternal = ProcessFoldSurface(
                        (CustomLib2D.CreateCompositeCurve(last ? new Line(_ps, _pe) : new Line(_ps, _pe))), startSeg, axis, segV, dLengthProj, iResolution, Ratio, out count);
                CompositeCurve ccInternal = CustomLib2D.CreateCompositeCurve(_cInternal);
                // Each index is read from extCC.Count before the Add, so it points at the curve
                // appended next. When last is set, three curves are appended: the external arc as
                // a lateral curve, then the lateral arc and the internal curve as hole curves.
                // Otherwise only the external arc is appended.
                if (last)
                {
                    lIndexLateralCurve.Add(extCC.Count);
                    extCC.Add(CustomLib2D.CreateCompositeCurve(_cExternal));
                    lIndexHoleCurve.Add(extCC.Count);
                    extCC.Add(CustomLib2D.CreateCompositeCurve(_cLateral));
                    lIndexHoleCurve.Add(extCC.Count);
                    extCC.Add(ccInternal);
                }
                else
                {
                    lIndexLateralCurve.Add(extCC.Count);
                    extCC.Add(CustomLib2D.CreateCompositeCurve(_cExternal));
                }
            }
        }

        #endregion Eporteur2D_Export

        /// <summary>
        /// Returns null without building anything when direction is zero or the original edge has
        /// equal endpoints. Otherwise it returns the list from createComplexSurfaceObjectSM and,
        /// when bDisplaySurfaces is true, registers that list under sObjectName with Display.
        /// </summary>
        public List<Entity> createSurfaceObject(EXPORT_TYPE exportType, bool bDoNotDisplaySpecificMarking, bool bDisplaySurfaces = true)
        {
            List<Entity> lSurfaces = null;
            if (direction.IsZero || _origEdgeP1.Equals(_origEdgeP2)) return null;
            lSurfaces = createComplexSurfaceObjectSM(exportType, bDoNotDisplaySpecificMarking);
            if (bDisplaySurfaces) Display.AddObject(sObjectName, lSurfaces, bDoNotDisplaySpecificMarking);
            return lSurfaces;
        }

        /// <summary>
        /// Returns 0 with lSurfaces filled. It returns -1 when the outer contour is null or empty,
        /// when depthDirection is null or zero, or when either face cannot be built. Every -1 exit
        /// comes before the first Add, so in that case lSurfaces is an empty list.
        /// </summary>
        public int GetPlanarSurfaces(out List<Entity> lSurfaces, out List<Entity> lDrawingEntities, bool bDoNotDisplaySpecificMarking, bool bVisibility)
        {
            lSurfaces = new List<Entity>();
            //Recuperer les 3 composite curve a partir des 3 custom contour
            CompositeCurve _cExt;
            List<CompositeCurve> _cInt; //3D Curve
            List<CompositeCurve> _cIntTop;
            // bDoNotDisplaySpecificMarking is passed as the preview flag. Suppressing the marking
            // therefore also gives plain hole outlines, with no countersink, hole wall or
            // engraving entities.
            UpdateCompositeCurvesFromCustomContours(out _cExt, out _cInt, out _cIntTop, out lDrawingEntities, bDoNotDisplaySpecificMarking);

            if (_cExt == null) 
                return -1;

            if (_cExt.CurveList.Count() == 0)
                return -1;

            
            if (depthDirection == null || depthDirection.IsZero == true)
            {
                return -1;
            }

            List<ICurve> curves = new List<ICurve>();
            // The first face lies on the plane through _origEdgeP1, with its normal opposite to
            // depthDirection. It is bounded by the outer contour and the hole outlines, which are
            // not moved.
            Plane p = new Plane(_origEdgeP1, (-1 * depthDirection));
            curves.Add((ICurve)_cExt);
            if (_cInt != null) curves.AddRange(_cInt);

            PlanarSurface ps = CustomLib3D.CreatePlanarSurface(curves, p);
            if (ps == null)
                return -1;
            ps.Visible = bVisibility;
            
            // The opposite face lies one depthDirection away, with its normal flipped to point
            // along depthDirection.
            p = new Plane(_origEdgeP1 + depthDirection, depthDirection);

            CompositeCurve _cBottom = _cExt.Clone() as CompositeCurve;
            _cBottom.Translate(depthDirection);

            // The translated outer loop is reversed so that it runs opposite to the first face's
            // loop, to suit the flipped normal. The hole outlines added next were reversed the
            // same way.
            _cBottom.Reverse(); 

            curves.Clear();

            curves.Add((ICurve)_cBottom);
            if (_cIntTop != null) curves.AddRange(_cIntTop);


            PlanarSurface bottomps = CustomLib3D.CreatePlanarSurface(curves, p);
            if (bottomps == null)
                return -1;
            bottomps.Visible = bVisibility;

            // A ProtectiveFilm value below 0 leaves both faces uncolored. A value of 0 colors the
            // first face, and any positive value colors the opposite face.
            if (ProtectiveFilm > -1)
            {
                if (ProtectiveFilm == 0)
                {
                    ps.ColorMethod = colorMethodType.byEntity;
                    ps.Color = UnfoldSettings.CustomColor._cProtectiveFilmColor;
                }
                else
                {
                    //pour le Masking avant Cintrage il faut mettre le côté qui doit être masqué
                    bottomps.ColorMethod = colorMethodType.byEntity;
                    bottomps.Color = UnfoldSettings.CustomColor._cProtectiveFilmColor;
                }
            }
            lSurfaces.Add(ps);
            lSurfaces.Add(bottomps);



            // The walls joining the two faces are built from the outer contour and depthDirection,
            // with this object passed in.
            List<Surface> linkSurfaces = CustomLib3D.getLinkedSurfaces(_cExt, depthDirection, this, false);

            lSurfaces.AddRange(linkSurfaces);

            // Hole walls, countersink cones and cylinders, and engraving or marking curves from
            // UpdateCompositeCurvesFromCustomContours come after the walls.
            lSurfaces.AddRange(lDrawingEntities);


            // Stamped surfaces are added, and colored purple, only when the specific marking is
            // shown.
            if (!bDoNotDisplaySpecificMarking)
            {
                List<Surface> t = DrawStampedObject();
                foreach (Surface ss in t)
                {
                    ss.ColorMethod = colorMethodType.byEntity;
                    ss.Color = Color.Purple;
                }

                lSurfaces.AddRange(t);
            }

            return 0;
        }
        /// <summary>
        /// Returns an empty list when there is no outer contour or it has no edges. This check also
        /// comes before GetPlanarSurfaces reads extContourAdapt.CompositeCurve.
        /// </summary>
        public List<Entity> createComplexSurfaceObjectSM(EXPORT_TYPE exportType, bool bDoNotDisplaySpecificMarking)
        {
            List<Entity> dxfEntities = new List<Entity>();
            if (extContourAdapt == null ||
                (extContourAdapt != null &&
                 (extContourAdapt.Edges == null || extContourAdapt.Edges.Count == 0)))
            {
                return dxfEntities;
            }

            // For object types 4 and 6 both faces are built but hidden. The walls and the other
            // entities do not take this flag.
            bool bVisibility = iObjectType != 4 && iObjectType != 6;
            List<Entity> lDrawingEntities;
            // The result code is not read. On -1, dxfEntities is the empty list that
            // GetPlanarSurfaces created.
            GetPlanarSurfaces(out dxfEntities, out lDrawingEntities, bDoNotDisplaySpecificMarking, bVisibility);

            return dxfEntities;
        }


		/// <summary>
		/// Scans the shared ProcSurfaceObjectList.ProcSurfObj list, in order, for objects whose
		/// ParentBlockName equals this ObjectName. It returns an empty list when none match.
		/// </summary>
		public List<ProcSurfaceObject> GetChildren()
        {
            List<ProcSurfaceObject> lSO = new List<ProcSurfaceObject>();
            foreach (ProcSurfaceObject pSO in ProcSurfaceObjectList.ProcSurfObj)
            {
                if (pSO.ParentBlockName == ObjectName)
                {
                    lSO.Add(pSO);
                }
            }

            return lSO;
        }

        /// <summary>
        /// Update Composite curved from a custom contours input.
        /// </summary>
        public int UpdateCompositeCurvesFromCustomContours(ref CompositeCurve extCCurve, ref List<CompositeCurve> intCCurve)
        {
            // Unlike the out overload below, nothing is cloned here.
            extCCurve = extContourAdapt.CompositeCurve;

            // When intContour is null, intCCurve keeps whatever the caller passed in. Only Default
            // contours with at least one curve are collected, and the result is always 0.
            if (intContour != null)
            {
                intCCurve = new List<CompositeCurve>();
                foreach (CustomContour c in intContour)
                {
                    if (c.ContourType == ContourType.Default && c.CompositeCurve != null && c.CompositeCurve.CurveList.Count > 0)
                    {
                        intCCurve.Add(c.CompositeCurve);
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Builds cloned bottom and top hole outlines and collects side, countersink, engraving and
        /// marking entities into lDrawingEntities. When there are no inner contours, both hole
        /// lists come back null, and the caller skips them.
        /// </summary>
        public int UpdateCompositeCurvesFromCustomContours(out CompositeCurve extCCurve, out List<CompositeCurve> intCCurveBottom, out List<CompositeCurve> intCCurveTop, out List<Entity> lDrawingEntities, bool bPreviewMode)
        {
            lDrawingEntities = new List<Entity>();
            if (extContourAdapt.CompositeCurve != null)
            {
                // The outer curve is cloned, so later translation or reversal by the caller does
                // not touch the contour's own curve.
                extCCurve = extContourAdapt.CompositeCurve.Clone() as CompositeCurve;
            }
            else
            {
                extCCurve = null;
            }

            if (intContour != null)
            {
                intCCurveBottom = new List<CompositeCurve>();
                intCCurveTop = new List<CompositeCurve>();

                CustomContour cc;

                #region Variables parcours contours internes 
                    
                CompositeCurve _cBottom, _cTop;
                Point3D pCenter, pCenterInter;
                Vector3D _v = (depthDirection as Vector2D).Clone() as Vector3D;
    
                _v.Length /= 2;
                    
                #endregion

                if (bPreviewMode)
                {
                    #region Parcours contours internes pour les bas et haut
                    // Preview keeps only Default holes that have edges. The near outline is an
                    // unchanged clone, and the far one is moved by depthDirection and reversed for
                    // the opposite face.
                    for (int _i = 0; _i < intContour.Count; _i++)
                    {
                        if (intContour[_i].Edges != null && intContour[_i].Edges.Count > 0)
                        {
                            cc = intContour[_i];
                            if (cc.ContourType == ContourType.Default)
                            {
                                #region Composite du bas
                                _cBottom = cc.CompositeCurve.Clone() as CompositeCurve;
                                #endregion

                                #region Composite pour la partie inférieure de la surface
                                _cTop = cc.CompositeCurve.Clone() as CompositeCurve;
                                _cTop.Translate(depthDirection);

                                // il faut le retourner  est changer de plan
                                _cTop.Reverse();

                                #endregion

                                // ajouter les curves
                                intCCurveBottom.Add(_cBottom);
                                intCCurveTop.Add(_cTop);
                                
                            }
                        }
                    }
                    #endregion
                }
                else
                {
                #region Parcours contours internes pour les bas et haut
                for (int _i = 0; _i < intContour.Count; _i++)
                {
                    if (intContour[_i].Edges != null && intContour[_i].Edges.Count > 0)
                    {
                        cc = intContour[_i];
                        if (cc.ContourType == ContourType.Default)
                        {
                            // Collects the countersink contours whose centers lie within the
                            // display tolerance of this hole's center. How many are found decides
                            // the branch below.
                            List<int> lIndexOpposite = new List<int>();
                            #region Recherche existence d'une couche opposée
                            pCenter = cc.GetCenter();
                            
                            for (int _j = 0; _j < intContour.Count; _j++)
                            {
                                if (intContour[_j].ContourType == ContourType.CounterSinkingInterior || intContour[_j].ContourType == ContourType.CounterSinkingExterior)
                                {
                                    if (intContour[_j].Edges != null && intContour[_j].Edges.Count > 0)
                                    {
                                        pCenterInter = intContour[_j].GetCenter();
                                        if (pCenter.DistanceTo(pCenterInter) < UnfoldSettings.UserMode._dDisplayTolerance)
                                        {
                                            lIndexOpposite.Add(_j);
                                        }
                                    }
                                    
                                }

                            }
                            #endregion

                            List<Surface> surface = new List<Surface>();
                            Surface conical = null;
                            Surface cylindrical = null;
                            if (lIndexOpposite.Count == 1)
                            {
                                #region Composite du bas et du haut
                                int _indexOpposite = lIndexOpposite[0];

                                // Each radius is the distance from the hole center to the start of
                                // the contour's first edge, and the countersink is taken to span
                                // half the sheet thickness. Example: hole radius 3, countersink
                                // radius 4 and thickness 2 give atan((4 - 3) / 1), which is 45
                                // degrees in radians.
                                double dlAdjacinf = pCenter.DistanceTo(cc.Edges[0].P0);
                                double dlOpposeCsup = pCenter.DistanceTo(intContour[_indexOpposite].Edges[0].P0);
                                double dAngle = Math.Atan((dlOpposeCsup - dlAdjacinf) / (0.5 * sheetThickness));

                                // An interior countersink outlines the face at _origEdgeP1, and
                                // the plain hole moves to the opposite face. The cone covers the
                                // first half of the depth from the center, and the cylinder starts
                                // at mid-depth and covers the second half.
                                if (intContour[_indexOpposite].ContourType == ContourType.CounterSinkingInterior)
                                {
                                    _cBottom = intContour[_indexOpposite].CompositeCurve.Clone() as CompositeCurve;

                                    _cTop = cc.CompositeCurve.Clone() as CompositeCurve;
                                    _cTop.Translate(depthDirection);

                                    // il faut le retourner  est changer de plan
                                    _cTop.Reverse();

                                    conical = CustomLib3D.CreateConicalSurface(pCenter, 0.5 * DepthDirection,
                                                                Direction, dlOpposeCsup, dAngle, dlAdjacinf, null);
                                    if (conical != null)
                                    {
                                        surface.Add(conical);
                                    }

                                    cylindrical = CustomLib3D.CreateCylindricalSurface(pCenter + 0.5 * DepthDirection, 0.5 * DepthDirection,
                                                                                       Direction, dlAdjacinf);

                                }
                                else
                                {
                                    // An exterior countersink is the mirror case. The plain hole
                                    // stays on the near face and the countersink outline moves to
                                    // the far face. The cone starts on the far face and points
                                    // back half the depth with Direction flipped, and the cylinder
                                    // fills the near half.
                                    _cBottom = cc.CompositeCurve.Clone() as CompositeCurve;

                                    _cTop = intContour[_indexOpposite].CompositeCurve.Clone() as CompositeCurve;
                                    _cTop.Translate(depthDirection);

                                    // il faut le retourner  est changer de plan
                                    _cTop.Reverse();

                                    conical = CustomLib3D.CreateConicalSurface(pCenter + 1 * DepthDirection, -0.5 * DepthDirection, -1 * Direction,
                                       dlOpposeCsup, dAngle, dlAdjacinf, null);
                                    if (conical != null)
                                    {
                                        surface.Add(conical);
                                    }
                                    cylindrical = CustomLib3D.CreateCylindricalSurface(pCenter, 0.5 * DepthDirection,
                                                                               Direction, dlAdjacinf);
                                    
                                }
                                #endregion

                                // ajouter les curves
                                intCCurveBottom.Add(_cBottom);
                                intCCurveTop.Add(_cTop);

                                
                            }
                            else if (lIndexOpposite.Count == 2)
                            {
                                // With two matches the hole is countersunk on both sides. The
                                // interior contour outlines the near face, the exterior one
                                // outlines the far face, and each half of the thickness gets its
                                // own cone, with no cylinder.
                                double dlAdjacinf = pCenter.DistanceTo(cc.Edges[0].P0);

                                int _indexInterior;
                                int _indexExterior;
                                if (intContour[lIndexOpposite[0]].ContourType == ContourType.CounterSinkingInterior)
                                {
                                    _indexInterior = lIndexOpposite[0];
                                    _indexExterior = lIndexOpposite[1];
                                }
                                else
                                {
                                    _indexInterior = lIndexOpposite[1];
                                    _indexExterior = lIndexOpposite[0];
                                }
                                
                                #region Composite du bas et du haut ajouté à la liste
                                _cBottom = intContour[_indexInterior].CompositeCurve.Clone() as CompositeCurve;

                                _cTop = intContour[_indexExterior].CompositeCurve.Clone() as CompositeCurve;
                                _cTop.Translate(depthDirection);

                                // il faut le retourner  est changer de plan
                                _cTop.Reverse();

                                intCCurveBottom.Add(_cBottom);
                                intCCurveTop.Add(_cTop);
                                #endregion

                                #region Création des surfaces
                                double dlOpposeCsup1 = pCenter.DistanceTo(intContour[_indexInterior].Edges[0].P0);
                                double dAngle1 = Math.Atan((dlOpposeCsup1 - dlAdjacinf) / (0.5 * sheetThickness));
                                conical = CustomLib3D.CreateConicalSurface(pCenter, 0.5 * DepthDirection,
                                                              Direction, dlOpposeCsup1, dAngle1, dlAdjacinf, null);
                                if (conical != null)
                                {
                                    surface.Add(conical);
                                }
                                double dlOpposeCsup2 = pCenter.DistanceTo(intContour[_indexExterior].Edges[0].P0);
                                double dAngle3 = Math.Atan((dlOpposeCsup2 - dlAdjacinf) / (0.5 * sheetThickness));
                                conical = CustomLib3D.CreateConicalSurface(pCenter + DepthDirection, -0.5 * DepthDirection,
                                                   -1 * Direction, dlOpposeCsup2, dAngle3, dlAdjacinf, null);
                                if (conical != null)
                                {
                                    surface.Add(conical);
                                }
                                #endregion


                            }
                            else
                            {
                                #region Composite pour la partie inférieure de la surface
                                // With no match, or more than two, the hole is a plain cut. The
                                // outline from PrepareCompositeCurveToExport is used on both
                                // faces, and its walls come from getLinkedSurfaces with no owner.
                                // A null outline skips the hole entirely.
                                _cBottom = CustomLib2D.PrepareCompositeCurveToExport(cc.CompositeCurve);
                                if (_cBottom != null)
                                {
                                    _cTop = _cBottom.Clone() as CompositeCurve;

                                    // il faut le retourner  est changer de plan
                                    _cTop.Reverse();

                                    _cTop.Translate(depthDirection);

                                    // ajouter les curves
                                    intCCurveBottom.Add(_cBottom);
                                    intCCurveTop.Add(_cTop);

                                    List<Surface> l = CustomLib3D.getLinkedSurfaces(_cBottom, depthDirection, null, true);
                                    lDrawingEntities.AddRange(l);
                                }
                                #endregion
                            }

                            if (surface != null && surface.Count > 0)
                            {
                                lDrawingEntities.AddRange(surface);
                            }

                            if (cylindrical != null)
                            {
                                lDrawingEntities.Add(cylindrical);
                            }

                        }

                        else if (cc.ContourType == ContourType.EngravingInterior || cc.ContourType == ContourType.MarkingInterior)
                        {
                            _cBottom = cc.CompositeCurve.Clone() as CompositeCurve;

                            lDrawingEntities.Add(_cBottom);
                        }
                        else if (cc.ContourType == ContourType.EngravingExterior || cc.ContourType == ContourType.MarkingExterior)
                        {
                            _cTop = cc.CompositeCurve.Clone() as CompositeCurve;
                            _cTop.Translate(depthDirection);

                            lDrawingEntities.Add(_cTop);
                        }
                    }
                }

                #endregion

                }
               
            }
            else
            {
                // Null lists tell GetPlanarSurfaces to add no holes. When intContour exists, the
                // lists are returned even if they stay empty.
                intCCurveBottom = null;
                intCCurveTop = null;
            }

            return 0;
        }

        //The up left surface is composed of up surface (directly visible) and of the left surface. The flat rotation would move the left surface in the up surface
        //The surface has to be planar and not "sinusoive" 
        public IList<Surface> GetUpperSurface(Point3D originP1, ref Vector3D widthDirection, Vector3D extrudeDirection, bool folded)
        {
            // Returns one rectangle when folded is false and two adjoining rectangles when it is
            // true. All rectangles start at originP1 and are as wide as the original edge.
            IList<Surface> a = new List<Surface>();

            
            if (folded == true)
            {
                // widthDirection is passed by ref and set to the edge length, so the caller sees
                // the new length. dAngle is in degrees, and the first rectangle's length is the
                // arc length dRadius times the angle in radians. For example, radius 2 and 90
                // degrees give 2 × π/2 ≈ 3.14.
                widthDirection.Length = _origEdgeP1.DistanceTo(_origEdgeP2);
                double dAngleRad = dAngle * Math.PI / 180;
                extrudeDirection.Length = dRadius * dAngleRad;

                Point3D _p = originP1;
                Point3D _pw1 = _p + widthDirection;
                Point3D _pl1 = _p + extrudeDirection;
                Point3D _pLw1 = _pw1 + extrudeDirection;

                // The four lines run corner to corner and close at _p, giving the loop the planar
                // surface needs.
                Line _l1 = new Line(_p, _pl1);
                Line _l2 = new Line(_pl1, _pLw1);
                Line _l3 = new Line(_pLw1, _pw1);
                Line _l4 = new Line(_pw1, _p);

                CompositeCurve c = CustomLib2D.CreateCompositeCurve(
                                    new List<ICurve>() { _l1, _l2, _l3, _l4 });

                // The plane is built from three corners of the same rectangle, so the loop lies in
                // it.
                Surface s1 = CustomLib3D.CreatePlanarSurface(c, new Plane(_pl1, _p, _pLw1));

                // The second rectangle continues from the far edge of the first for
                // Direction.Length along the same extrude direction. The two share the edge from
                // _pl1 to _pLw1.
                extrudeDirection.Length = Direction.Length;
                _p = _pl1 + extrudeDirection;

                _pw1 = _pLw1 + extrudeDirection;
                _l1 = new Line(_pl1, _p);
                _l2 = new Line(_p, _pw1);
                _l3 = new Line(_pw1, _pLw1);
                _l4 = new Line(_pLw1, _pl1);

                c = CustomLib2D.CreateCompositeCurve(
                                    new List<ICurve>() { _l1, _l2, _l3, _l4 });


                Surface s2 = CustomLib3D.CreatePlanarSurface(c, new Plane(_p, _pl1, _pw1));

                a.Add(s1);
                a.Add(s2);
            }
            else
            {
                // Unfolded case: a single rectangle of edge length by Direction. It uses Direction
                // directly, and extrudeDirection is not read.
                widthDirection.Length = _origEdgeP1.DistanceTo(_origEdgeP2);

                Point3D _p = originP1;
                Point3D _pw1 = _p + widthDirection;
                Point3D _pL1 = _p + Direction;
                Point3D _pLw1 = _pw1 + Direction;

                Line _l1 = new Line(_p, _pL1);
                Line _l2 = new Line(_pL1, _pLw1);
                Line _l3 = new Line(_pLw1, _pw1);
                Line _l4 = new Line(_pw1, _p);

                CompositeCurve c = CustomLib2D.CreateCompositeCurve(
                                    new List<ICurve>() { _l1, _l2, _l3, _l4 });

                Surface s1 = CustomLib3D.CreatePlanarSurface(c, new Plane(_pL1, _p, _pLw1));
                a.Add(s1);

            }

            
            return a;
            }

    }
}
