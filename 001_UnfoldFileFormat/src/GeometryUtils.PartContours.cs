/*
 * Builds the flat outlines used to unfold sheet-metal faces. GetContoursExtrudedPart pairs the
 * loops of a part's bottom and top faces, or of a resampled fold, into one outer contour and typed
 * interior contours: through holes, engravings, chamfers, countersinks, markings and tappings.
 * getContoursFoldingPart decides which face of a folded pair supplies the contours and whether a
 * chamfer cut the fold. GetContourSurfaces sorts the faces bordering a bottom/top pair into
 * removal, contour and countersink lists, then merges those lists into the two faces. Loops on the
 * two faces are matched by the midpoints of their bounding boxes, shifted along the depth
 * direction. GetContourSurfaces changes the shared _entities list, the caller's RemovedList and
 * AIManager.lTapping.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using UnfoldFileFormat.AI;
using UnfoldSettings;

namespace UnfoldFileFormat
{
    public partial class GeometryUtils
    {
        /// <summary>
        /// Works in three stages. First it gathers the outer and interior loops of both faces,
        /// taken directly from planar faces or resampled along the fold for a bent face. Next it
        /// routes tagged loops into a special list and matches the remaining bottom loops to top
        /// loops through the depth direction. Finally it passes the chosen outer curve and the
        /// closed interior curves to CreateCustomContours, which fills the out parameters and
        /// receives pOrigEdgeP1/P2 by reference. Both outs stay null when the depth direction is
        /// null, or when a non-planar bottom lacks obj, startSeg or endSeg.
        /// </summary>
        public void GetContoursExtrudedPart(CustomEntity bottomSurface, CustomEntity topSurface, Vector3D vObjectDepthDirection,
            ref Point3D pOrigEdgeP1, ref Point3D pOrigEdgeP2, String sParentProcSurf, out CustomContour extContour, out List<CustomContour> lIntContour, bool bDisableChamferDetection, ProcSurfaceObject obj = null, Segment3D startSeg = null, Segment3D endSeg = null)
        {
            // Both outputs start as null, so each early return leaves the caller with no contour
            // instead of stale values.
            extContour = null;
            lIntContour = null;

            CustomICurve objExtCurveTiret;
            List<CustomICurve> altintCurveTiret;

            double dTolerance = UserMode._dTolerance;
            // Index of the bottom outer contour inside inContourCurveTiret; it is set in the
            // matching loop once the outer curve is added.
            int extCylInInCurv = -1;

            // Collects tagged loops and engravings together with their ContourType. Only closed
            // curves, or open stamped and chamfer curves, reach the final interior list.
            List<CustomICurve> intLines4_iCurveTiret = new List<CustomICurve>();
            // Bottom loops kept as real contours: the outer curve plus every loop that has a
            // matching top loop.
            List<CustomICurve> inContourCurveTiret = new List<CustomICurve>();

            if (vObjectDepthDirection == null)
            {
                objExtCurveTiret = null;
                altintCurveTiret = null;
                return;
            }
            CompositeCurve extLine1, extLine2;
            List<CompositeCurve> intLines1, intLines2;

            // Planar faces already carry their outer and interior loops. A bent face must be
            // resampled between the start and end segments of the fold to get curves that can be
            // compared.
            if (bottomSurface.IsPlanar)
            {
                extLine1 = bottomSurface.ExtEdges;
                intLines1 = bottomSurface.IntLCCEdges;

                extLine2 = topSurface.ExtEdges;
                intLines2 = topSurface.IntLCCEdges;
            }
            else
            {
                if (obj == null || startSeg == null || endSeg == null)
                {
                    objExtCurveTiret = null;
                    altintCurveTiret = null;
                    return;
                }
                Vector3D vLocalDepthDirection = obj.GetParentOrientedDepthDirection();
                // Reverses endSeg when its P1 is nearer to startSeg.P0 than its P0 is, so both
                // segments run the same way before sampling.
                if (endSeg.P0.DistanceTo(startSeg.P0) > endSeg.P1.DistanceTo(startSeg.P0))
                {
                    endSeg = new Segment3D(endSeg.P1, endSeg.P0);
                }
                Vector3D vDirProcSurfa = (obj.Direction as Vector2D).Clone() as Vector3D;
                // Points against the local depth direction, with a length equal to the fold
                // radius. Adding it to startSeg moves the base segment onto the inner fold radius.
                Vector3D vRadiusDirection = -1.0 * vLocalDepthDirection;
                vRadiusDirection.Length = obj.Radius;
                Segment3D segBaseFitted = new Segment3D(startSeg.P0 + vRadiusDirection, startSeg.P1 + vRadiusDirection);
                CustomContour subCustomConto;
                // A radius below tolerance means a sharp fold. The bottom outline then becomes the
                // four-edge loop OrigEdgeP1, OrigEdgeP1+Direction, OrigEdgeP2+Direction,
                // OrigEdgeP2 and back, with no interior loops.
                if (obj.Radius < _dTolerance)
                {
                    //Compute a rectangle like curve
                    subCustomConto = new CustomContour();
                    subCustomConto.AddEdge(new CustomEdge(0, obj.OrigEdgeP1, obj.OrigEdgeP1 + obj.Direction, null));
                    subCustomConto.AddEdge(new CustomEdge(0, obj.OrigEdgeP1 + obj.Direction, obj.OrigEdgeP2 + obj.Direction, null));
                    subCustomConto.AddEdge(new CustomEdge(0, obj.OrigEdgeP2 + obj.Direction, obj.OrigEdgeP2, null));
                    subCustomConto.AddEdge(new CustomEdge(0, obj.OrigEdgeP2, obj.OrigEdgeP1, null));
                    extLine1 = subCustomConto.CompositeCurve;
                    intLines1 = new List<CompositeCurve>();

                }
                else
                {
                    // Orders the bottom outer edges to start at startSeg, so the sampling walks
                    // the contour from the start of the fold. Interior loops are sampled
                    // unordered, with the trailing flag set to true.
                    List<ICurve> subOrdCurve = CustomLib2D.OrderContour(bottomSurface.ExtEdges.CurveList, startSeg);
                    ComputeSamplingForTrimedFold_SubContour(startSeg, endSeg, out subCustomConto, vDirProcSurfa,
                        obj.Radius, segBaseFitted, subOrdCurve, 1);
                    extLine1 = subCustomConto.CompositeCurve;
                    intLines1 = new List<CompositeCurve>();
                    foreach (CompositeCurve item in bottomSurface.IntLCCEdges)
                    {
                        ComputeSamplingForTrimedFold_SubContour(startSeg, endSeg, out subCustomConto, vDirProcSurfa,
                            obj.Radius, segBaseFitted, item.CurveList, 1, true);
                        intLines1.Add(subCustomConto.CompositeCurve);
                    }

                }
                // The top face lies one sheet thickness further out, so it is sampled at radius
                // plus thickness and scaled by radius/offset. For example, radius 2 and thickness
                // 1 give offset 3 and factor 2/3.
                double dOffset = obj.Radius + _dSheetThickness;
                double dSamplingFactor = obj.Radius / dOffset;
                Segment3D seg1 = null;
                Segment3D seg2 = null;

                // AnalyseAngle supplies bounding segments only for a top face within 0.1 rad of a
                // full turn; otherwise seg1 and seg2 stay null and the fallback below is used.
                if (Math.Abs(topSurface.AngleRad - 2 * Math.PI) < 0.1)
                {
                    topSurface.AnalyseAngle(out double subAngle, out seg1, out seg2);
                }
                if (seg1 != null && seg2 != null)
                {
                    // Orients each analysed segment so that its P0 is the end nearer to
                    // startSeg.P1 (for seg1) or to endSeg.P1 (for seg2).
                    seg1 = startSeg.P1.DistanceTo(seg1.P1) < startSeg.P1.DistanceTo(seg1.P0) ? new Segment3D(seg1.P1, seg1.P0) : seg1;
                    seg2 = endSeg.P1.DistanceTo(seg2.P1) < endSeg.P1.DistanceTo(seg2.P0) ? new Segment3D(seg2.P1, seg2.P0) : seg2;
                }
                else
                {
                    // Fallback: the start and end segments are reversed and shifted along the
                    // depth direction, the start by the local direction and the end by
                    // obj.DepthDirection.
                    seg1 = new Segment3D((startSeg.P1 + vLocalDepthDirection), (startSeg.P0 + vLocalDepthDirection));
                    seg2 = new Segment3D(endSeg.P1 + obj.DepthDirection, (endSeg.P0 + obj.DepthDirection));
                }

                List<ICurve> subOrdCurveExt = CustomLib2D.OrderContour(topSurface.ExtEdges.CurveList, seg1);
                // Rebuilds the base segment from seg1, reversed and moved by the radius vector, so
                // the top sampling shares the reference of the top segments.
                segBaseFitted = new Segment3D((seg1.P1 + vRadiusDirection), (seg1.P0 + vRadiusDirection));
                ComputeSamplingForTrimedFold_SubContour(seg1, seg2, out subCustomConto, vDirProcSurfa, dOffset, segBaseFitted, subOrdCurveExt,
                    dSamplingFactor);
                extLine2 = subCustomConto.CompositeCurve;
                intLines2 = new List<CompositeCurve>();
                foreach (CompositeCurve item in topSurface.IntLCCEdges)
                {
                    ComputeSamplingForTrimedFold_SubContour(seg1, seg2, out subCustomConto, vDirProcSurfa, dOffset, segBaseFitted, item.CurveList,
                        dSamplingFactor, true);
                    intLines2.Add(subCustomConto.CompositeCurve);
                }
            }
            // Moves a top-face curve back to the level of the bottom face. It is used for top
            // countersink loops and unmatched top engravings, which are also reversed.
            Vector3D vDist = -1.0 * vObjectDepthDirection;

            // Index 0 of each list is the face's outer contour. entCyl_51_CurveTiret and
            // extCylOutCurv hold that index, so the outer curves are left out of loop matching.
            List<ICurve> extLine1ListCurve = new List<ICurve> { extLine1 };
            foreach (CompositeCurve item in intLines1)
            {
                // Bottom loops tagged through EntityData go straight to the special list with
                // Interior types and skip matching. Untagged loops remain candidates for holes or
                // engravings.
                if (item.EntityData != null && item.EntityData.ToString() == "chamfer")
                {
                    intLines4_iCurveTiret.Add(new CustomICurve(item, ContourType.ChamferInterior));
                    continue;
                }
                if (item.EntityData != null && item.EntityData.ToString() == "marking")
                {
                    intLines4_iCurveTiret.Add(new CustomICurve(item, ContourType.MarkingInterior));
                    continue;
                }
                if (item.EntityData != null && item.EntityData.ToString() == "CounterSinking")
                {
                    intLines4_iCurveTiret.Add(new CustomICurve(item, ContourType.CounterSinkingInterior));
                    continue;
                }
                if (item.EntityData != null && item.EntityData.ToString() == "tapping")
                {
                    intLines4_iCurveTiret.Add(new CustomICurve(item, ContourType.TappingInterior));
                    continue;
                }
                extLine1ListCurve.Add(item);
            }

            int entCyl_51_CurveTiret = 0;
            List<ICurve> extLine2ListCurve = new List<ICurve> { extLine2 };
            foreach (CompositeCurve item in intLines2)
            {
                // Applies the same routing to top loops, with Exterior types. A tagged countersink
                // loop is first moved to the bottom level and reversed.
                if (item.EntityData != null && item.EntityData.ToString() == "chamfer")
                {
                    intLines4_iCurveTiret.Add(new CustomICurve(item, ContourType.ChamferExterior));
                    continue;
                }
                if (item.EntityData != null && item.EntityData.ToString() == "marking")
                {
                    intLines4_iCurveTiret.Add(new CustomICurve(item, ContourType.MarkingExterior));
                    continue;
                }
                if (item.EntityData != null && item.EntityData.ToString() == "CounterSinking")
                {
                    ICurve intLines2_current_tiret = MathUtils.Translate(item, vDist);
                    intLines2_current_tiret.Reverse();
                    intLines4_iCurveTiret.Add(new CustomICurve(intLines2_current_tiret, ContourType.CounterSinkingExterior));
                    continue;
                }

                if (item.EntityData != null && item.EntityData.ToString() == "tapping")
                {
                    intLines4_iCurveTiret.Add(new CustomICurve(item, ContourType.TappingExterior));
                    continue;
                }
                extLine2ListCurve.Add(item);
            }
            int extCylOutCurv = 0;
            // Indices of the top loops that matched some bottom loop; the remaining top loops
            // become exterior engravings after this loop.
            List<int> matchedExtLine2 = new List<int>();
            List<CustomICurve> counterSinkingCandidates = new List<CustomICurve>();
            // For each bottom curve except the outer one, the loop is dropped if a shorter
            // concentric bottom loop exists. Otherwise it looks for a top loop whose box midpoint
            // equals this loop's midpoint plus the depth vector. A match makes the loop a through
            // contour; no match makes it an interior engraving.
            for (int entRefSurf = 0; entRefSurf < extLine1ListCurve.Count(); entRefSurf++)
            {
                int num2 = -1;
                int num3 = -1;
                double num4 = extLine1ListCurve[entRefSurf].Length();
                if (entRefSurf != entCyl_51_CurveTiret)
                {
                    double num7 = 1E+06;
                    if (((Entity)extLine1ListCurve[entRefSurf]).BoxMin == null)
                    {
                        ((Entity)extLine1ListCurve[entRefSurf]).Regen(dTolerance);
                    }
                    // Loops are compared by the midpoint of their bounding boxes. Regen runs first
                    // wherever the box has not been computed yet.
                    Point3D item2 = new Segment3D(((Entity)extLine1ListCurve[entRefSurf]).BoxMin, ((Entity)extLine1ListCurve[entRefSurf]).BoxMax).MidPoint;
                    bool flag2 = false;
                    if (counterSinkingCandidates.Count > 0)
                    {
                        foreach (CustomICurve item3 in counterSinkingCandidates)
                        {
                            if (((Entity)item3.Curve).BoxMin == null)
                            {
                                ((Entity)item3.Curve).Regen(dTolerance);
                            }
                            Point3D item4 = new Segment3D(((Entity)item3.Curve).BoxMin, ((Entity)item3.Curve).BoxMax).MidPoint;
                            if (item4.DistanceTo(item2) < dTolerance)
                            {
                                double num8 = item3.Curve.Length();
                                if (num8 < num4)
                                {
                                    inContourCurveTiret.Add(new CustomICurve(item3.Curve));
                                    intLines4_iCurveTiret.Add(new CustomICurve(extLine1ListCurve[entRefSurf], ContourType.CounterSinkingInterior));
                                    flag2 = true;
                                    break;
                                }
                                inContourCurveTiret.Add(new CustomICurve(extLine1ListCurve[entRefSurf]));
                                intLines4_iCurveTiret.Add(new CustomICurve(item3.Curve, ContourType.CounterSinkingExterior));
                                flag2 = true;
                                break;
                            }
                        }
                    }
                    // When another non-outer bottom loop shares this box midpoint within tolerance
                    // and is shorter, the current longer loop is dropped and the shorter one is
                    // kept. Two such loops of equal length both survive.
                    if (!flag2)
                    {
                        for (int entRefSurfb = 0; entRefSurfb < extLine1ListCurve.Count; entRefSurfb++)
                        {
                            if (entRefSurfb != entRefSurf && entRefSurfb != entCyl_51_CurveTiret)
                            {
                                if (((Entity)extLine1ListCurve[entRefSurfb]).BoxMin == null)
                                {
                                    ((Entity)extLine1ListCurve[entRefSurfb]).Regen(dTolerance);
                                }
                                Point3D item5 = new Segment3D(((Entity)extLine1ListCurve[entRefSurfb]).BoxMin, ((Entity)extLine1ListCurve[entRefSurfb]).BoxMax).MidPoint;
                                if (item5.DistanceTo(item2) < dTolerance)
                                {
                                    double num9 = extLine1ListCurve[entRefSurfb].Length();
                                    if (num9 < num4)
                                    {
                                        flag2 = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    if (flag2)
                    {
                        continue;
                    }
                    // Expected midpoint of the matching top loop. The full length of the depth
                    // vector is the shift between the two faces.
                    Point3D item6 = item2 + vObjectDepthDirection;
                    // -2 marks that a search ran, and num2 stays -1 until a top loop matches.
                    // After the search, -2/-1 therefore means no match. The outer curve keeps
                    // -1/-1 and is always added to inContourCurveTiret.
                    num3 = -2;
                    for (int num10 = 0; num10 < extLine2ListCurve.Count; num10++)
                    {
                        if (num10 != extCylOutCurv)
                        {
                            if (((Entity)extLine2ListCurve[num10]).BoxMin == null)
                            {
                                ((Entity)extLine2ListCurve[num10]).Regen(dTolerance);
                            }
                            Point3D item7 = new Segment3D(((Entity)extLine2ListCurve[num10]).BoxMin, ((Entity)extLine2ListCurve[num10]).BoxMax).MidPoint;
                            // Top matching uses twice the display tolerance instead of dTolerance.
                            // Each match is recorded, and num3 ends as the index of the shortest
                            // matching loop.
                            if (item7.DistanceTo(item6) < 2.0 * _dDisplayTolerance)
                            {
                                num2 = num10;
                                matchedExtLine2.Add(num10);
                                double num11 = extLine2ListCurve[num10].Length();
                                if (num11 < num7)
                                {
                                    num7 = num11;
                                    num3 = num10;
                                }
                            }
                        }
                    }
                }
                // Unmatched bottom loops longer than the tolerance are engravings cut only into
                // the bottom face. SetToUnvisibleSurfacesFromEngraving may return further curves
                // for the same engraving.
                if (num3 == -2 && num2 == -1)
                {
                    if (extLine1ListCurve[entRefSurf].Length() > _dTolerance)
                    {
                        intLines4_iCurveTiret.Add(new CustomICurve(extLine1ListCurve[entRefSurf], ContourType.EngravingInterior));
                        SetToUnvisibleSurfacesFromEngraving(extLine1ListCurve[entRefSurf], bottomSurface, topSurface,
                            vObjectDepthDirection, out List<ICurve> list);
                        if (list != null)
                        {
                            foreach (ICurve item8 in list)
                            {
                                intLines4_iCurveTiret.Add(new CustomICurve(item8, ContourType.EngravingInterior));
                            }
                        }
                    }
                }
                else
                {
                    inContourCurveTiret.Add(new CustomICurve(extLine1ListCurve[entRefSurf]));
                }
                // The outer curve is processed first and never takes the skip path, so
                // extCylInInCurv becomes 0 here.
                if (entRefSurf == entCyl_51_CurveTiret)
                {
                    extCylInInCurv = inContourCurveTiret.Count() - 1;
                }
            }
            // Top loops that matched nothing are engravings of the top face. They, and any extra
            // curves from SetToUnvisibleSurfacesFromEngraving, are moved to the bottom level and
            // reversed.
            for (int num12 = 0; num12 < extLine2ListCurve.Count; num12++)
            {
                if (num12 != extCylOutCurv && !matchedExtLine2.Contains(num12))
                {
                    ICurve curve3 = MathUtils.Translate(extLine2ListCurve[num12], vDist);
                    curve3.Reverse();
                    intLines4_iCurveTiret.Add(new CustomICurve(curve3, ContourType.EngravingExterior));
                    SetToUnvisibleSurfacesFromEngraving(extLine2ListCurve[num12], bottomSurface, topSurface, vObjectDepthDirection,
                        out List<ICurve> list2);
                    if (list2 != null)
                    {
                        foreach (ICurve item9 in list2)
                        {
                            ICurve curve4 = MathUtils.Translate(item9, vDist);
                            curve4.Reverse();
                            intLines4_iCurveTiret.Add(new CustomICurve(curve4, ContourType.EngravingExterior));
                        }
                    }
                }
            }
            if (inContourCurveTiret.Count < 1)
            {
                return;
            }
            // An open outer curve cannot bound a contour. In that case the raw bottom loops are
            // passed instead, tagged ones included, and the classification above is not used.
            if (CustomLib2D.IsClosedCurve(inContourCurveTiret[extCylInInCurv].Curve))
            {
                objExtCurveTiret = inContourCurveTiret.ElementAt(extCylInInCurv);
            }
            else
            {
                objExtCurveTiret = new CustomICurve(extLine1);
                altintCurveTiret = new List<CustomICurve>();
                foreach (CompositeCurve item10 in intLines1)
                {
                    altintCurveTiret.Add(new CustomICurve(item10));
                }
                CreateCustomContours(ref pOrigEdgeP1, ref pOrigEdgeP2, objExtCurveTiret, altintCurveTiret, out extContour, out lIntContour);
                return;
            }
            // Removing the outer curve leaves only the matched through-loops, and any open ones
            // among them are left out.
            inContourCurveTiret.RemoveAt(extCylInInCurv);
            altintCurveTiret = new List<CustomICurve>();
            foreach (CustomICurve item11 in inContourCurveTiret)
            {
                if (CustomLib2D.IsClosedCurve(item11.Curve))
                {
                    altintCurveTiret.Add(item11);
                }
            }
            // From the special list, closed curves are kept, and open curves only when they are
            // stamped or chamfers. For example, an open marking or engraving curve is not passed
            // on.
            foreach (CustomICurve item12 in intLines4_iCurveTiret)
            {
                if (CustomLib2D.IsClosedCurve(item12.Curve))
                {
                    altintCurveTiret.Add(item12);
                }
                else if (item12.ContourType == ContourType.Stamped || item12.ContourType == ContourType.ChamferInterior || item12.ContourType == ContourType.ChamferExterior)
                {
                    altintCurveTiret.Add(item12);
                }
            }
            CreateCustomContours(ref pOrigEdgeP1, ref pOrigEdgeP2, objExtCurveTiret, altintCurveTiret, out extContour, out lIntContour);
        }

        /// <summary>
        /// Picks which face of a fold supplies the contours and detects a chamfer. With straight
        /// generatrices it compares, for each face, the longest and shortest line edges parallel to
        /// the generatrix; a gap above the chamfer tolerance counts as a chamfer. In the other
        /// cases with both faces present, the interior face's loops are used with
        /// ContourType.Default. With either face null, the outer contour is null and the list is
        /// empty.
        /// </summary>
        public void getContoursFoldingPart(CustomEntity cInteriorEntity, CustomEntity cExteriorEntity,
            out CompositeCurve extFoldedContour, out List<CompositeCurve> intFoldedContours, out ContourType contourType)
        {
            extFoldedContour = null;
            intFoldedContours = new List<CompositeCurve>();
            contourType = ContourType.Default;

            if (cInteriorEntity != null && cExteriorEntity != null)
            {
                if (cInteriorEntity.Generatrix is Line && cExteriorEntity.Generatrix is Line)
                {
                    Vector3D vGenIn = new Vector3D(cInteriorEntity.Generatrix.StartPoint, cInteriorEntity.Generatrix.EndPoint);
                    Vector3D vGenEx = new Vector3D(cExteriorEntity.Generatrix.StartPoint, cExteriorEntity.Generatrix.EndPoint);
                    vGenIn.Normalize(); vGenEx.Normalize();
                    // Seeds for the min/max search; a face with no line edge parallel to its
                    // generatrix keeps 10000 and 0.
                    double dMinDistLineIn = 10000.0, dMinDistLineEx = 10000.0,
                        dMaxDistLineIn = 0.0, dMaxDistLineEx = 0.0;
                    foreach (ICurve entCurv in cInteriorEntity.ExtEdges.CurveList)
                    {
                        // Only straight edges count. An edge is parallel when its unit vector lies
                        // within _dTolerance of the generatrix in either sense.
                        if (entCurv.GetType().Name == "Line")
                        {
                            Vector3D vAuxSeg = new Vector3D(entCurv.StartPoint, entCurv.EndPoint);
                            vAuxSeg.Normalize();
                            if (CustomLib3D.DistanceTo(vGenIn, vAuxSeg) < _dTolerance || CustomLib3D.DistanceTo(vGenIn, -1.0 * vAuxSeg) < _dTolerance)
                            {
                                if (entCurv.Length() > dMaxDistLineIn) dMaxDistLineIn = entCurv.Length();
                                if (entCurv.Length() < dMinDistLineIn) dMinDistLineIn = entCurv.Length();
                            }
                        }
                    }
                    foreach (ICurve entCurv in cExteriorEntity.ExtEdges.CurveList)
                    {
                        if (entCurv.GetType().Name == "Line")
                        {
                            Vector3D vAuxSeg = new Vector3D(entCurv.StartPoint, entCurv.EndPoint);
                            vAuxSeg.Normalize();
                            if (CustomLib3D.DistanceTo(vGenEx, vAuxSeg) < _dTolerance || CustomLib3D.DistanceTo(vGenEx, -1.0 * vAuxSeg) < _dTolerance)
                            {
                                if (entCurv.Length() > dMaxDistLineEx) dMaxDistLineEx = entCurv.Length();
                                if (entCurv.Length() < dMinDistLineEx) dMinDistLineEx = entCurv.Length();
                            }
                        }
                    }
                    // Example: an interior max of 50 against an exterior max of 48, with a chamfer
                    // tolerance of 1, gives a gap of 2, so a chamfer is assumed.
                    if (Math.Abs(dMaxDistLineIn - dMaxDistLineEx) > UserMode._dChamferTolerance || Math.Abs(dMinDistLineIn - dMinDistLineEx) > UserMode._dChamferTolerance)
                    {
                        // If the interior face is not longer than the exterior face on max or on
                        // min, within _dTolerance, the chamfer is interior and the exterior face
                        // gives the contours; otherwise it is the reverse. With max 50 vs 48 and
                        // min 30 vs 28, both differences are 2, so the result is ChamferExterior
                        // taken from the interior face.
                        if (dMaxDistLineIn - dMaxDistLineEx <= _dTolerance || dMinDistLineIn - dMinDistLineEx <= _dTolerance)
                        {
                            contourType = ContourType.ChamferInterior;
                            extFoldedContour = cExteriorEntity.ExtEdges;
                            intFoldedContours = cExteriorEntity.IntLCCEdges;
                        }
                        else
                        {
                            contourType = ContourType.ChamferExterior;
                            extFoldedContour = cInteriorEntity.ExtEdges;
                            intFoldedContours = cInteriorEntity.IntLCCEdges;
                        }
                    }
                }
                // No chamfer found, or the generatrices are not lines: the interior face is used.
                if (extFoldedContour == null)
                {
                    extFoldedContour = cInteriorEntity.ExtEdges;
                    intFoldedContours = cInteriorEntity.IntLCCEdges;
                }
            }
        }

        /// <summary>
        /// Visits every visible entity, not yet removed, other than the bottom (iRefMainEntity) and
        /// top faces, and sorts it by which of the two it touches. The resulting lists are merged
        /// into the faces once, guarded by CheckContours. Tapping entries from AIManager are then
        /// matched against the bottom face. It returns 0 on every path.
        /// </summary>
        private int GetContourSurfaces(int iRefMainEntity, int iTopSurface, double dTolerance, Vector3D vNormalBottom, double dSheetThickness, ref List<int> RemovedList)
        {
            List<int> intLines1 = new List<int>();
            List<int> intLines2 = new List<int>();
            List<int> planar = new List<int>();
            List<int> intLines3 = new List<int>();
            List<int> intLines4 = new List<int>();

            for (int entCurTriad = 0; entCurTriad < _entities.Count(); entCurTriad++)
            {
                if (entCurTriad != iRefMainEntity && entCurTriad != iTopSurface && _entities[entCurTriad].IsVisible && !RemovedList.Contains(entCurTriad))
                {
                    List<Point3D> interListEntityRef;
                    List<Point3D> interListEntityComp;
                    bool circleJoints = true;
                    bool areConical1 = false;
                    bool areConical2 = false;
                    // The conical flags and the cone arc report whether the shared edge is a
                    // conical joint, which is used later to spot countersinks.
                    bool areJoined1 = CustomLib3D.AreJoined(_entities[iRefMainEntity], _entities[entCurTriad], out interListEntityRef, out areConical1, out Arc angleCone, false, circleJoints);
                    bool areJoined2 = CustomLib3D.AreJoined(_entities[iTopSurface], _entities[entCurTriad], out interListEntityComp, out areConical2, out Arc angleCone2, false, circleJoints);
                    // A face joined to both bottom and top is a side wall crossing the sheet
                    // thickness.
                    if (areJoined1 && areJoined2)
                    {
                        if (_entities[iRefMainEntity].IsPlanar && vNormalBottom != null)
                        {
                            if (_entities[entCurTriad].IsCylindrical || _entities[entCurTriad].IsConical)
                            {
                                Vector3D axis = _entities[entCurTriad].Axis;
                                axis.Normalize();
                                // A cylinder or cone whose axis is not parallel to the bottom
                                // normal is kept only when the direction from the first joint
                                // point to its axis is parallel to the normal. Otherwise it falls
                                // through and is removed.
                                if (CustomLib3D.DistanceTo(vNormalBottom, axis) > dTolerance && CustomLib3D.DistanceTo(vNormalBottom, -1.0 * axis) > dTolerance)
                                {
                                    if (!_entities[iRefMainEntity].IsPlanar)
                                    {
                                        continue;
                                    }
                                    CustomEntity cEnt = _entities[entCurTriad];
                                    Segment3D seg = new Segment3D(cEnt.Center - 1.0 * cEnt.Axis, cEnt.Center + 1.0 * cEnt.Axis);
                                    // Projects the first joint point shared with the bottom face
                                    // onto a segment along the axis through Center.
                                    Vector3D vecProjCylAxis = new Vector3D(interListEntityRef[0], interListEntityRef[0].ProjectTo(seg));
                                    vecProjCylAxis.Normalize();
                                    if (CustomLib3D.DistanceTo(vecProjCylAxis, vNormalBottom) < dTolerance)
                                    {
                                        continue;
                                    }
                                    else if (CustomLib3D.DistanceTo(vecProjCylAxis, -1.0 * vNormalBottom) < dTolerance)
                                    {
                                        continue;
                                    }
                                }
                            }
                            else if (_entities[entCurTriad].IsPlanar)
                            {
                                // For a planar wall, the cross product of its shared edge with the
                                // bottom normal gives the normal that a straight side wall would
                                // have. A wall whose normal differs in both senses goes to the
                                // planar list and is not removed.
                                Segment3D segment = MathUtils.CreateMaximizedSegment(interListEntityRef);
                                Vector3D vector1 = new Vector3D(segment.P0, segment.P1);
                                Vector3D vRevolutionRegion = Vector3D.Cross(vector1, vNormalBottom);
                                vRevolutionRegion.Normalize();
                                if (!CustomLib3D.AreSimilarOrOp(vRevolutionRegion, _entities[entCurTriad].PlanarPlane.AxisZ))
                                {
                                    planar.Add(entCurTriad);
                                    continue;
                                }
                            }
                        }
                        // Every other face joined to both sides, such as a hole wall whose axis
                        // lies along the normal or a straight planar wall, is marked as removed so
                        // later passes skip it.
                        RemovedList.Add(entCurTriad);
                        continue;
                    }
                    else if (areJoined1 ^ areJoined2)
                    {
                        // Joined to exactly one face: customEntity is the bottom or the top face
                        // that the neighbour touches.
                        CustomEntity customEntity = areJoined1 ? _entities[iRefMainEntity] : _entities[iTopSurface];
                        bool planarCondition1 = _entities[iRefMainEntity].IsPlanar && _entities[entCurTriad].IsPlanar
                            && CustomLib3D.AreSimilarOrOp(vNormalBottom, _entities[entCurTriad].PlanarPlane.AxisZ);
                        // Passes the joint points with the bottom face when that list is non-null,
                        // and otherwise the joint points with the top face.
                        bool planarCondition2 = customEntity.IsPlanar && _entities[entCurTriad].IsPlanar
                            && !DetectChamferInPlanarEntities(customEntity, _entities[entCurTriad], dSheetThickness, interListEntityRef ?? interListEntityComp);

                        if (planarCondition1 != planarCondition2)
                        {
                            planarCondition2 = customEntity.IsPlanar && _entities[entCurTriad].IsPlanar
                                && !DetectChamferInPlanarEntities(customEntity, _entities[entCurTriad], dSheetThickness, interListEntityRef ?? interListEntityComp);
                        }
                        // A planar neighbour with no detected chamfer is left alone; any other
                        // neighbour becomes a contour surface of the face it touches.
                        if (!planarCondition2)
                        {
                            // A cylinder touching a planar face on only one side is skipped.
                            if (customEntity.IsPlanar && _entities[entCurTriad].IsCylindrical)
                            {
                                continue;
                            }
                            if (areJoined1)
                            {
                                // Conical joints, or cones whose joint arc exceeds π, are
                                // countersink candidates: intLines4 for the bottom and intLines3
                                // for the top. Other neighbours feed the contour lists intLines1
                                // and intLines2.
                                if (areConical1 || (_entities[entCurTriad].IsConical && angleCone != null && angleCone.AngleInRadians > Math.PI))
                                {
                                    intLines4.Add(entCurTriad);
                                }
                                else
                                {
                                    intLines1.Add(entCurTriad);
                                }
                            }
                            else
                            {
                                if (areConical2 || (_entities[entCurTriad].IsConical && angleCone2 != null && angleCone2.AngleInRadians > Math.PI))
                                {
                                    intLines3.Add(entCurTriad);
                                }
                                else
                                {
                                    intLines2.Add(entCurTriad);
                                }
                            }
                        }
                    }
                }
            }

            // The merge runs only while neither face has been checked. Both flags are set at the
            // end, so a second call leaves the loops unchanged and only the tapping detection runs
            // again.
            if (!_entities[iRefMainEntity].CheckContours && !_entities[iTopSurface].CheckContours)
            {
                if (intLines1.Count > 0)
                {
                    UpdateCustomEntityFromContoursSurfaces(iRefMainEntity, intLines1);
                }
                if (intLines2.Count > 0)
                {
                    UpdateCustomEntityFromContoursSurfaces(iTopSurface, intLines2);
                }
                if (planar.Count > 0)
                {
                    // Planar neighbours are merged with the larger-area face passed first.
                    if (_entities[iRefMainEntity].Area > _entities[iTopSurface].Area)
                    {
                        UpdateCustomEntityFromContoursSurfaces(iRefMainEntity, iTopSurface, planar);
                    }
                    else
                    {
                        UpdateCustomEntityFromContoursSurfaces(iTopSurface, iRefMainEntity, planar);
                    }
                }
                // Gets both countersink lists and RemovedList by reference, so it can add further
                // entities to be skipped.
                CheckCounterSinking(iRefMainEntity, iTopSurface, dSheetThickness, intLines4, intLines3, ref RemovedList);
            }

            // --- TAPPING DETECTION ---
            if (AIManager.lTapping.Count > 0)
            {
                // Search for the relative transformation of the part statistics to not complain the same relative position when filter the tapping
                Transformation tRefData = null;
                // The inverse is built only when the part has a transformation that has not been
                // applied yet. Without it, each detected transformation is used as it is.
                if (_currentPartStats != null && !_currentPartStats._bTransformationApplied && _currentPartStats._transformation != null)
                {
                    tRefData = _currentPartStats._transformation.Clone() as Transformation;
                    tRefData.Invert();
                }

                List<string> sKeyForDelete = new List<string>();
                // Iterates over a copy and removes matched keys only after the loop. Each tapping
                // entry is therefore consumed by the first bottom face it fits, and later calls do
                // not match it again.
                foreach (var item in AIManager.lTapping.ToList())
                {
                    PartStatistics pPartStatisticsDetected = item.Value.GetStats(true);

                    if (pPartStatisticsDetected != null && pPartStatisticsDetected.Entities.Count > 0)
                    {
                        Transformation vCurrentPartOffset = tRefData != null ? pPartStatisticsDetected._transformation * tRefData : pPartStatisticsDetected._transformation;
                        foreach (CustomEntity item1 in pPartStatisticsDetected.Entities)
                        {
                            // The first entity of a statistics entry that DetectTapping accepts
                            // adds its curve as an interior loop of the bottom face. The remaining
                            // entities of that entry are not tried.
                            if (DetectTapping(_entities[iRefMainEntity], item1, vNormalBottom, dSheetThickness, out CompositeCurve compositeCurve, vCurrentPartOffset))
                            {
                                _entities[iRefMainEntity].IntLCCEdges.Add(compositeCurve);
                                sKeyForDelete.Add(item.Key);
                                break;
                            }
                        }
                    }
                }
                foreach (string key in sKeyForDelete)
                {
                    AIManager.lTapping.Remove(key);
                }
            }

            _entities[iRefMainEntity].CheckContours = true;
            _entities[iTopSurface].CheckContours = true;
            return 0;
        }
    }
}
