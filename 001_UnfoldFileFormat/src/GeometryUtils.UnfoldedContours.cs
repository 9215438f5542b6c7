/*
 * Computes the flat (unfolded) contours of a fold region of a sheet model, and finds and registers
 * the flat faces that sit beside that fold. GetUnfoldedContours asks GetContourType which folded
 * contours to use. It then orients the boundary segments and samples the contours into the plane
 * through the ComputeSampling helpers, taking a conical, zero-radius, interior-chamfer or default
 * path and adding any chamfer contour last. GetExtrudedPartIndex, GetExtrudedPartIndexSub and
 * GetExtrudedPartIndexPara scan the shared _entities list for visible planar faces that join or
 * touch the fold. addExtrudedPartObject registers such a face as a ProcSurfaceObject in
 * ProcSurfaceObjectList, and CreateCustomContours turns raw curves into CustomContour edges,
 * rotating the exterior loop so it starts at origEdgeP1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Eyeshot;
using System.Drawing;

using UnfoldSettings;
using DraleRix;
using IxreZa;

using UnfoldFileFormat;

namespace UnfoldFileFormat
{
    public partial class GeometryUtils
    {
        /// <summary>
        /// Fills the folded contours picked by GetContourType and their unfolded versions.
        /// objectIndexFoldingPartList must be non-empty, because its first and last indexes are
        /// read. iZeroRadiusFoldingSurface equal to 1 selects the zero-radius handling.
        /// </summary>
        private void GetUnfoldedContours(List<int> objectIndexFoldingPartList, Segment3D startSeg, Segment3D endSeg, ProcSurfaceObject obj, int iZeroRadiusFoldingSurface, out CompositeCurve extFoldedContour, out List<CompositeCurve> lIntFoldedContours, out CustomContour extUnfoldedContour, out List<CustomContour> lIntUnfoldedContours)
        {



            // Makes endSeg run the same way as startSeg, so that its P0 is the end nearer
            // startSeg.P0. For example, if endSeg.P0 is 10 from startSeg.P0 and endSeg.P1 is 2
            // from it, endSeg becomes (P1, P0).
            if (endSeg.P0.DistanceTo(startSeg.P0) > endSeg.P1.DistanceTo(startSeg.P0))
            {
                endSeg = new Segment3D(endSeg.P1, endSeg.P0);
            }

            // ct picks the branch below and decides whether the chamfer step at the end runs. The
            // folded contours are filled here.
            var ct = GetContourType(objectIndexFoldingPartList, out extFoldedContour, out lIntFoldedContours);
            extUnfoldedContour = null;
            lIntUnfoldedContours = new List<CustomContour>();
            

            // Projection sur 4 faces MF
            devDept.Geometry.Vector3D OrientedDepthDirection = obj.GetParentOrientedDepthDirection();
            // Runs from startSeg.P1 to startSeg.P0. Only the conical sampler receives it.
            devDept.Geometry.Vector3D Normal = new Vector3D(startSeg.P1, startSeg.P0);
            devDept.Geometry.Vector3D _vDir = ((Vector2D)obj.Direction).Clone() as Vector3D;
            // Points opposite the oriented depth direction and has length obj.Radius. For example,
            // radius 2 and depth (0,0,1) give (0,0,-2). The default branch uses it to shift
            // startSeg onto the cylinder reference line.
            devDept.Geometry.Vector3D vCylRef = -1 * OrientedDepthDirection;
            vCylRef.Length = obj.Radius;
            Segment3D cylinderRef;
            
            // Conical fold: the exterior contour is ordered from startSeg, and the axis segment
            // comes from the first entity's center and axis. In this branch only the exterior
            // contour is unfolded, so lIntUnfoldedContours gets entries only from the chamfer
            // step.
            if (_entities[objectIndexFoldingPartList[0]].IsConical)
            {
                List<ICurve> orderedExtContourFold = CustomLib2D.OrderContour(extFoldedContour.CurveList, startSeg);
                var entityFolding = _entities[objectIndexFoldingPartList[0]];
                cylinderRef = new Segment3D(entityFolding.Center, entityFolding.Center + entityFolding.Axis);

                ComputeSamplingForConicalObject_SubContour(startSeg, endSeg, out extUnfoldedContour, Normal, _vDir, obj.Radius, cylinderRef, orderedExtContourFold, _entities[objectIndexFoldingPartList.Last()]);
            }
            else
            {
                // Zero-radius default fold: the flat contour is the rectangle OrigEdgeP1,
                // P1+Direction, P2+Direction, P2, built from four straight edges. The method
                // returns early and skips the chamfer step. For example, P1=(0,0), P2=(10,0) and
                // Direction=(0,5) give (0,0), (0,5), (10,5), (10,0).
                if(ct == ContourType.Default && iZeroRadiusFoldingSurface == 1)
                {
                    extUnfoldedContour = new CustomContour();
                    extUnfoldedContour.AddEdge(new CustomEdge(0, obj.OrigEdgeP1, obj.OrigEdgeP1 + obj.Direction));
                    extUnfoldedContour.AddEdge(new CustomEdge(0, obj.OrigEdgeP1 + obj.Direction, obj.OrigEdgeP2 + obj.Direction));
                    extUnfoldedContour.AddEdge(new CustomEdge(0, obj.OrigEdgeP2 + obj.Direction, obj.OrigEdgeP2));
                    extUnfoldedContour.AddEdge(new CustomEdge(0, obj.OrigEdgeP2, obj.OrigEdgeP1));
                    return;
                }

                // Interior chamfer, or zero radius with a non-default contour: the unfolding works
                // from the last (interior) entity and is then moved onto the exterior edge.
                if (ct == ContourType.ChamferInterior || iZeroRadiusFoldingSurface == 1)
                {
                    var entityFolding = _entities[objectIndexFoldingPartList.Last()];
                    devDept.Geometry.Vector3D _vDirCyl = new Vector3D(startSeg.P1, startSeg.P0);
                    _vDirCyl.Normalize();

                    // If the start segment direction (P1 to P0) differs from the entity axis, the
                    // reference runs along +Axis. If they match, it runs along -Axis.
                    if (CustomLib3D.DistanceTo(_vDirCyl, entityFolding.Axis) > _dTolerance)
                    {
                        cylinderRef = new Segment3D(entityFolding.Center, entityFolding.Center + entityFolding.Axis);
                    }
                    else
                    {
                        cylinderRef = new Segment3D(entityFolding.Center, entityFolding.Center - entityFolding.Axis);
                    }

                    //interieur
                    Segment3D startSegInt = null;
                    Segment3D endSegInt = null;

                    // Boundary segments are read from the entity only when its angle is within 0.1
                    // rad of a full turn (about 6.283). Otherwise the offset segments below are
                    // used.
                    if (Math.Abs(entityFolding.AngleRad - 2 * Math.PI) < 0.1)
                    {
                        double angle;
                        entityFolding.AnalyseAngle(out angle, out startSegInt, out endSegInt, false);
                    }

                    // Each interior segment is reversed where needed so that its P0 is the end
                    // nearer the matching exterior segment's P1. This runs it opposite to the
                    // exterior segment, the same as the fallback built in the else branch.
                    if (startSegInt != null && endSegInt != null)
                    {
                        startSegInt = (startSeg.P1.DistanceTo(startSegInt.P1) < startSeg.P1.DistanceTo(startSegInt.P0)) ? new Segment3D(startSegInt.P1, startSegInt.P0) : startSegInt;
                        endSegInt = (endSeg.P1.DistanceTo(endSegInt.P1) < endSeg.P1.DistanceTo(endSegInt.P0)) ? new Segment3D(endSegInt.P1, endSegInt.P0) : endSegInt;
                    }
                    else
                    {
                        // startSeg is offset by OrientedDepthDirection and endSeg by
                        // obj.DepthDirection. Both have their ends swapped.
                        startSegInt = new Segment3D(startSeg.P1 + OrientedDepthDirection, startSeg.P0 + OrientedDepthDirection);
                        endSegInt = new Segment3D(endSeg.P1 + obj.DepthDirection, endSeg.P0 + obj.DepthDirection);
                    }

                    // The interior entity's own radius is used if it is cylindrical, otherwise
                    // obj.Radius plus the sheet thickness. For example, Radius 2 and thickness 1
                    // give radiusBase 3 and factor 2/3.
                    double radiusBase = _entities[objectIndexFoldingPartList.Last()].IsCylindrical ? _entities[objectIndexFoldingPartList.Last()].Radius : obj.Radius + obj.SheetThickness;
                    double factor = obj.Radius / radiusBase;

                    var orderedExtContourFold = CustomLib2D.OrderContour(extFoldedContour.CurveList, startSegInt);


                    // The final false marks the exterior contour. The interior loops below pass
                    // true.
                    ComputeSamplingForTrimedFold_SubContour(startSegInt, endSegInt, out extUnfoldedContour, _vDir, radiusBase, cylinderRef, orderedExtContourFold, factor, false);

                    //move to extrado
                    var v = new devDept.Geometry.Vector3D(startSegInt.P1, obj.OrigEdgeP1);
                    extUnfoldedContour.Translate(v);

                    extUnfoldedContour.Reverse();
                    extUnfoldedContour.ChangeStartPoint(obj.OrigEdgeP1);

                    foreach (var e in lIntFoldedContours)
                    {
                        CustomContour subContUnfCust;

                        ComputeSamplingForTrimedFold_SubContour(startSegInt, endSegInt, out subContUnfCust, _vDir, radiusBase, cylinderRef, e.CurveList, factor, true);
                        subContUnfCust.Translate(v);
                        subContUnfCust.Reverse();

                        lIntUnfoldedContours.Add(subContUnfCust);
                    }
                }
                else
                {
                    // Default fold: the exterior contour is ordered from startSeg, and the
                    // cylinder reference is startSeg shifted by vCylRef, with scale 1. The
                    // interior loops are passed in their stored order.
                    var orderedExtContourFold = CustomLib2D.OrderContour(extFoldedContour.CurveList, startSeg);


                    cylinderRef = new Segment3D(startSeg.P0 + vCylRef, startSeg.P1 + vCylRef);
                    ComputeSamplingForTrimedFold_SubContour(startSeg, endSeg, out extUnfoldedContour, _vDir, obj.Radius, cylinderRef, orderedExtContourFold, 1, false);

                    foreach (var subContFolded in lIntFoldedContours)
                    {
                        CustomContour subContUnf;
                        ComputeSamplingForTrimedFold_SubContour(startSeg, endSeg, out subContUnf, _vDir, obj.Radius, cylinderRef, subContFolded.CurveList, 1, true);
                        lIntUnfoldedContours.Add(subContUnf);
                    }
                }
            }

            // Cas de pliage chanfrein
            if (ct == ContourType.ChamferInterior || ct == ContourType.ChamferExterior)
            {
                // Any path that reaches here with a chamfer type has already set cylinderRef,
                // either in the chamfer-interior branch or in the default or conical branch.
                CustomContour chanfUnfContour;
                if (ct == ContourType.ChamferInterior)
                {
                    // Reprise du contour qui a servi pour la contour interieur (non deplié)
                    ComputeSamplingForTrimedFold_SubContour(startSeg, endSeg, out chanfUnfContour, _vDir, obj.Radius, cylinderRef, _entities[objectIndexFoldingPartList[0]].ExtEdges.CurveList, 1, false);
                }
                else
                {
                    // Contour Exterieur : il faut generer le contour interieur
                    double radiusStar = obj.Radius + _dSheetThickness;
                    // Unlike the interior branch above, these offsets keep the segment ends in
                    // order. The result is shifted back by -OrientedDepthDirection afterwards. For
                    // example, Radius 2 and thickness 1 give radiusStar 3 and scale 2/3.
                    Segment3D startSegInt = new Segment3D(startSeg.P0 + OrientedDepthDirection, startSeg.P1 + OrientedDepthDirection);
                    Segment3D endSegInt = new Segment3D(endSeg.P0 + obj.DepthDirection, endSeg.P1 + obj.DepthDirection);
                    ComputeSamplingForTrimedFold_SubContour(startSegInt, endSegInt, out chanfUnfContour, _vDir, radiusStar, cylinderRef, _entities[objectIndexFoldingPartList.Last()].ExtEdges.CurveList, obj.Radius / radiusStar, false);
                    chanfUnfContour.Translate(-1 * OrientedDepthDirection);
                }
                chanfUnfContour.ContourType = ct;

                // The chamfer contour is cleaned against the exterior contour. Every contour it
                // returns is added as an interior contour.
                List<CustomContour> lNewContours = CustomLib2D.CleanChamferContour(chanfUnfContour, extUnfoldedContour);
                lIntUnfoldedContours.AddRange(lNewContours);
            }
        }

        /// <summary>
        /// Non-conical with a single entity, or when the BAD_3D_FOLD_MODELIZATION warning is set:
        /// the first entity's edges are used and the type is Default. Exactly two entities whose
        /// first has radius below 0.1: the second entity's edges are used and the type is
        /// ChamferInterior. Otherwise getContoursFoldingPart sets the contours and the type from
        /// the first and last entities.
        /// </summary>
        public ContourType GetContourType(List<int> objectIndexFoldingPartList, out CompositeCurve extFoldedContour, out List<CompositeCurve> lIntFoldedContours)
        {
            ContourType ct;
            bool conical = _entities[objectIndexFoldingPartList[0]].IsConical;
            if (!conical && (objectIndexFoldingPartList.Count == 1 || _lsWarnings.Contains(WarningInfo.BAD_3D_FOLD_MODELIZATION)))
            {
                extFoldedContour = _entities[objectIndexFoldingPartList[0]].ExtEdges;                                          
                lIntFoldedContours = _entities[objectIndexFoldingPartList[0]].IntLCCEdges;
                ct = ContourType.Default;
            }
            else if (objectIndexFoldingPartList.Count == 2 && _entities[objectIndexFoldingPartList.First()].Radius < 0.1)
            {
                extFoldedContour = _entities[objectIndexFoldingPartList[1]].ExtEdges;
                lIntFoldedContours = _entities[objectIndexFoldingPartList[1]].IntLCCEdges;
                ct = ContourType.ChamferInterior;
            }
            else
            {
                getContoursFoldingPart(_entities[objectIndexFoldingPartList.First()], _entities[objectIndexFoldingPartList.Last()], out extFoldedContour, out lIntFoldedContours, out ct);
            }
            return ct;
        }

        /// <summary>
        /// Returns -1 for a null or empty list. The reference is the first entity for the interior
        /// surface and the last one otherwise.
        /// </summary>
        public int GetExtrudedPartIndex(List<int> objectIndexFoldingPartList, bool bInteriorSurface, List<int> lExceptedEntities = null)
        {
            if (objectIndexFoldingPartList == null || objectIndexFoldingPartList.Count() == 0)
            {
                return -1;
            }

            // An empty list stands in when none is given, so the Contains checks in the Sub method
            // do not need a null test.
            if (lExceptedEntities == null)
            {
                lExceptedEntities = new List<int>();
            }

            CustomEntity foldingSurfRef = bInteriorSurface ? _entities[objectIndexFoldingPartList.First()] : _entities[objectIndexFoldingPartList.Last()];

            // First Step : search a flat surface collinear to folding surface
            int extrudedPartIndex = this.GetExtrudedPartIndexSub(objectIndexFoldingPartList, foldingSurfRef, lExceptedEntities);


            //share area with ProSurfObect : objectIndexExtrudedPartList and objectIndexFoldingPartList have common subsets of object
            if (extrudedPartIndex == -1)
            {
                // Fallback for a cylindrical reference: the inner entries only (indexes 1 to
                // Count-2) that are coaxial with the reference, with center and axis within
                // display tolerance, are searched in turn. The loop stops at the first positive
                // index. For a list of 4, i takes the values 1 and 2.
                if (foldingSurfRef.IsCylindrical)
                {
                    for (int i = 1; i < objectIndexFoldingPartList.Count() - 1; i++)
                    {
                        if (_entities[objectIndexFoldingPartList[i]].IsCylindrical)
                        {
                            CustomEntity partCylin = _entities[objectIndexFoldingPartList[i]];
                            if (partCylin.Center.DistanceTo(foldingSurfRef.Center) < _dDisplayTolerance && CustomLib3D.DistanceTo(partCylin.Axis, foldingSurfRef.Axis) < _dDisplayTolerance)
                            {
                                extrudedPartIndex = this.GetExtrudedPartIndexSub(objectIndexFoldingPartList, _entities[objectIndexFoldingPartList[i]], lExceptedEntities);
                                if (extrudedPartIndex > 0)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return extrudedPartIndex;
        }

        /// <summary>
        /// Returns the index of the largest joined planar face, or -1. Candidates must be visible,
        /// planar, larger than _dMinArea, not excepted and not part of the fold. For a cylindrical
        /// reference, planes whose normal is parallel or antiparallel to the axis are skipped.
        /// </summary>
        public int GetExtrudedPartIndexSub(List<int> objectIndexFoldingPartList, CustomEntity foldingSurfRef, List<int> lExceptedEntities)
        {
            int extrudedPartIndex = -1;

            double maxArea = 0;
            Vector3D axis = null;
            if (foldingSurfRef.IsCylindrical)
            {
                CustomEntity fold = foldingSurfRef;
                axis = fold.Axis;
                axis.Normalize();
            }

            for (int i = 0; i < _entities.Count(); i++)
            {
                if (_entities[i].IsVisible && _entities[i].IsPlanar && _entities[i].Area > UnfoldSettings.UserMode._dMinArea && !lExceptedEntities.Contains(i) && !objectIndexFoldingPartList.Contains(i))
                {
                    CustomEntity flatEntity = _entities[i];

                    if (axis == null || (!(CustomLib3D.DistanceTo(axis, flatEntity.Normal(0, 0)) < _dDisplayTolerance) && !(CustomLib3D.DistanceTo(axis, -1 * flatEntity.Normal(0, 0)) < _dDisplayTolerance)))
                    {
                        List<Point3D> lJoinedPoints;
                        bool bReverseRef;
                        Arc joinedArc;

                        if (CustomLib3D.AreJoined(foldingSurfRef, flatEntity, out lJoinedPoints, out bReverseRef, out joinedArc, true, false))
                        {
                            double newArea = _entities[i].Area;
                            // A near-zero area is replaced by the bounding-box diagonal length, so
                            // such a face can still be ranked.
                            if (newArea < _dDisplayTolerance && flatEntity.BoundingBox != null)
                            {
                                newArea = flatEntity.BoundingBox._pA.DistanceTo(flatEntity.BoundingBox._pB);
                            }

                            // The comparison is strict and maxArea starts at 0. A zero measure
                            // never wins, and on a tie the lower index stays.
                            if (newArea > maxArea)
                            {
                                maxArea = newArea;
                                extrudedPartIndex = i;
                            }
                        }
                    }

                }
            }

            return extrudedPartIndex;
        }

        /// <summary>
        /// Needs at least two indexes and a cylindrical first entity, otherwise the list comes back
        /// empty. It lists every visible planar face outside the fold that has a straight edge
        /// parallel to the cylinder axis and crossing one of the cylinder's straight axis-parallel
        /// edges.
        /// </summary>
        public List<int> GetExtrudedPartIndexPara(List<int> objectIndexFoldingPartList, bool bInteriorSurface)
        {
            List<int> lIndices = new List<int>();

            if (objectIndexFoldingPartList == null || objectIndexFoldingPartList.Count() < 2)
            {
                return lIndices;
            }

            CustomEntity partCylin = _entities[objectIndexFoldingPartList.First()];
            if ((lIndices.Count == 0) && partCylin.IsCylindrical)
            {
                int indUser = objectIndexFoldingPartList.Last();
                Vector3D axisRef = ((Vector2D)partCylin.Axis).Clone() as Vector3D;
                axisRef.Normalize();

                List<ICurve> lEdges = partCylin.ExtractEdges(false);
                List<Segment3D> lSegments = new List<Segment3D>();
                // Keeps only straight edges running along the axis, in either direction.
                foreach (var curve in lEdges)
                {
                    // Curve kinds are recognised by runtime type name.
                    if (curve.GetType().Name.Equals("Line"))
                    {
                        Vector3D dirCur = new Vector3D(curve.StartPoint, curve.EndPoint);
                        dirCur.Normalize();

                        if (CustomLib3D.DistanceTo(axisRef, dirCur) < _dDisplayTolerance || CustomLib3D.DistanceTo(axisRef, -1 * dirCur) < _dDisplayTolerance)
                        {
                            lSegments.Add(new Segment3D(curve.StartPoint, curve.EndPoint));
                        }
                    }
                }

                for (int j = 0; j < _entities.Count(); j++)
                {
                    if (_entities[j].IsVisible && _entities[j].IsPlanar && _entities[j].Area > UnfoldSettings.UserMode._dMinArea && !objectIndexFoldingPartList.Contains(j))
                    {
                        CustomEntity flatEntity = _entities[j];
                        List<ICurve> lCap = flatEntity.ExtractEdges(true);
                        Vector3D flatEntNormal = flatEntity.Normal(0, 0);
                        foreach (var curve in lCap)
                        {
                            if (curve.GetType().Name.Equals("Line"))
                            {
                                Vector3D dirCur = new Vector3D(curve.StartPoint, curve.EndPoint);
                                dirCur.Normalize();
                                if (CustomLib3D.DistanceTo(axisRef, dirCur) < _dDisplayTolerance || CustomLib3D.DistanceTo(axisRef, -1 * dirCur) < _dDisplayTolerance)
                                {
                                    foreach (Segment3D segRef in lSegments)
                                    {
                                        // A non-null result, at tolerance 0.0001, means the face
                                        // edge meets a cylinder edge. The face index is then
                                        // recorded and the segment loop stops for that edge.
                                        if (CustomLib2D.IntersectWith(segRef, new Segment3D(curve.StartPoint, curve.EndPoint), false, 0.0001) != null)
                                        {
                                            lIndices.Add(j);
                                            break;
                                        }
                                    }
                                }

                            }
                        }

                    }
                }

            }

            return lIndices;
        }

        /// <summary>
        /// Returns null if the contour, direction or either edge point is null. Otherwise it
        /// returns the unused name given to the new non-folding object. The object is added to
        /// ProcSurfaceObjectList before neighbour detection, the overlap check and the chamfer
        /// update run on it.
        /// </summary>
        public string addExtrudedPartObject(ref Point3D origEdgeP1, ref Point3D origEdgeP2, Vector3D vDirection, Vector3D vDepthDirection, string sParentName, CustomContour extContour, List<CustomContour> intContour)
        {
            // Creation du surface process
            ProcSurfaceObject obj = null;

            if (extContour == null || vDirection == null || origEdgeP1 == null || origEdgeP2 == null)
            {
                return null;
            }
            obj = new ProcSurfaceObject(origEdgeP1, origEdgeP2, vDirection, vDepthDirection, 0, sParentName, -1, false);

            obj.FoldingObject = false;
            obj.ObjectName = ProcSurfaceObjectList.GetUnusedName();
            ProcSurfaceObjectList.CurrentBlock = obj.ObjectName;
            ProcSurfaceObjectList.ProcSurfObj.Add(obj);
            obj.AdaptParentObject(false, false, true);
            obj.ExtContourOrig = extContour;
            // Builds a new CustomContour from extContour, so the adapted contour is a separate
            // object from ExtContourOrig.
            obj.ExtContourAdapt = new CustomContour(extContour);
            obj.IntContour = intContour;
            ProcSurfaceObjectList.detectNeighboors(obj);
            obj.CheckOverlap();

            //Update chamfer informations
            obj.UpdateChamferInformations();

            // Check if the object is protective film!
            if (_objectIndexExtrudedPartList != null && _objectIndexExtrudedPartList.Count > 0)
            {
                if (_entities[_objectIndexExtrudedPartList[0]].Color == CustomColor._cProtectiveFilmColor)
                {
                    obj.ProtectiveFilm = 0;
                }
                else if (_objectIndexExtrudedPartList.Count > 1 && _entities[_objectIndexExtrudedPartList.Last()].Color == CustomColor._cProtectiveFilmColor)
                {
                    obj.ProtectiveFilm = 1;
                }
            }

            return obj.ObjectName;
        }

        /// <summary>
        /// creer les contours des objet à partir des informations
        /// </summary> 
        /// <param name="origEdgeP1"></param>
        /// <param name="origEdgeP2"></param>
        /// <param name="extCurve"></param>
        /// <param name="intCurve"></param>
        /// <param name="extContourOrig"></param>
        /// <param name="intContour"></param>
        /// <returns></returns>
        public static int CreateCustomContours(ref Point3D origEdgeP1, ref Point3D origEdgeP2, CustomICurve extCurve, List<CustomICurve> intCurve, out CustomContour extContourOrig, out List<CustomContour> intContour)
        {
            // Both outputs are set before the checks, so callers get non-null values even on a -1
            // return. The method returns -1 for null inputs or a non-composite exterior curve, and
            // 0 otherwise.
            extContourOrig = new CustomContour();
            intContour = new List<CustomContour>();
            if (extCurve == null || intCurve == null || origEdgeP1 == null || origEdgeP2 == null)
            {
                return -1;
            }

            if (!extCurve.Curve.GetType().Name.Equals("CompositeCurve"))
            {
                return -1;
            }

            CompositeCurve compCurve = extCurve.Curve as CompositeCurve;
            double tol = UnfoldSettings.UserMode._dTolerance;
            List<ICurve> lEdges = new List<ICurve>();

            int indStart = -1;
            Segment3D refSeg = new Segment3D(origEdgeP1, origEdgeP2);
            Point3D pPInt = null;
            Point3D pPInt2 = null;
            // Starts far above any expected distance, so the first curve lying on the edge always
            // becomes the current best.
            double refDtmb = 100000;



            // Finds the exterior curve whose two ends both project onto the segment origEdgeP1 to
            // origEdgeP2 within tolerance. Of these, it keeps the one whose midpoint is nearest
            // the segment's midpoint.
            for (int i = 0; i < compCurve.CurveList.Count; i++)
            {
                ICurve cur = compCurve.CurveList[i];

                // Est-ce que la curve est sur origEdges
                if (cur.StartPoint.ProjectTo(refSeg).DistanceTo(cur.StartPoint) < tol && cur.EndPoint.ProjectTo(refSeg).DistanceTo(cur.EndPoint) < tol)
                {
                    double dtmb = refSeg.MidPoint.DistanceTo(new Segment3D(cur.StartPoint, cur.EndPoint).MidPoint);
                    if (dtmb < refDtmb)
                    {
                        refDtmb = dtmb;
                        pPInt2 = cur.StartPoint;
                        pPInt = cur.EndPoint;
                    }
                }

            }

            // Snaps the edge points to that curve's ends, keeping the point nearer the old
            // origEdgeP1 as origEdgeP1. For example, P1=(0,0), P2=(10,0) and a curve from (9,0) to
            // (1,0) give P1=(1,0) and P2=(9,0). The caller sees the change through ref.
            if (pPInt != null && pPInt2 != null && pPInt.DistanceTo(pPInt2) > tol)
            {
                double d1 = pPInt.DistanceTo(origEdgeP1);
                double d2 = pPInt.DistanceTo(origEdgeP2);
                if (d1 > d2)
                {
                    origEdgeP1 = (pPInt2 as Point2D).Clone() as Point3D;
                    origEdgeP2 = (pPInt as Point2D).Clone() as Point3D;
                }
                else
                {
                    origEdgeP1 = (pPInt as Point2D).Clone() as Point3D;
                    origEdgeP2 = (pPInt2 as Point2D).Clone() as Point3D;
                }
            }

            List<ICurve> lEdgesMat = new List<ICurve>();
            List<Point3D> lPts = new List<Point3D>();
            // Rotates the curve list to start at the curve whose start is on origEdgeP1, then
            // appends the earlier curves. For example, with 5 curves and a match at 2, the order
            // is 2,3,4,0,1.
            for (int i = 0; i < compCurve.CurveList.Count; i++)
            {
                ICurve cur = compCurve.CurveList[i];

                if (cur.StartPoint.DistanceTo(origEdgeP1) < tol)
                {
                    indStart = i;
                }
                if (indStart > -1)
                {
                    lEdgesMat.Add(cur);
                }
            }
            for (int i = 0; i < indStart; i++)
            {
                ICurve cur = compCurve.CurveList[i];
                lEdgesMat.Add(cur);
            }
            // If no curve matched, lEdgesMat is empty and the stored list is used as it is. A
            // rotated list is converted edge by edge only when it closes within tolerance.
            if (lEdgesMat.Count != 0 && lEdgesMat.First().StartPoint.DistanceTo(lEdgesMat.Last().EndPoint) < tol)
            {
                var ExtContour = CreateCustomContourSub(lEdgesMat);
                extContourOrig = new CustomContour(ExtContour, extCurve.ContourType);
            }
            else
            {
                extContourOrig = new CustomContour(compCurve.CurveList, extCurve.ContourType);
            }

            // Only composite interior curves are converted, without any rotation. Other curve
            // kinds are skipped.
            for (int i = 0; i < intCurve.Count; i++)
            {
                ICurve cur = intCurve[i].Curve;
                if (cur.GetType().Name.Equals("CompositeCurve"))
                {
                    CompositeCurve cc = cur as CompositeCurve;

                    var ExtContour = CreateCustomContourSub(cc.CurveList);

                    CustomContour newInt = new CustomContour(ExtContour, intCurve[i].ContourType);
                    intContour.Add(newInt);
                }

            }


            return 0;
        }

        /// <summary>
        /// creer les contours des objet à partir des informations
        /// </summary>     
        /// <param name="lEdges"></param>
        /// <returns></returns>
        private static List<CustomEdge> CreateCustomContourSub(List<ICurve> lEdges)
        {
            // Maps each curve by runtime type name. Line gives a straight edge (kind 0). Curve and
            // any other Entity give a polyline of vertices, tessellated with Regen first if they
            // have none. Arc and Circle give arc edges (kind 1) defined by start, end and a third
            // point. A null list gives an empty result.
            List<CustomEdge> ExtContour = new List<CustomEdge>();

            if (lEdges != null)
            {
                double tol = UnfoldSettings.UserMode._dTolerance;
                foreach (var cur in lEdges)
                {
                    if (cur.GetType().Name.Equals("Line"))
                    {
                        Line line = cur as Line;
                        ExtContour.Add(new CustomEdge(0, line.StartPoint, line.EndPoint));
                    }
                    else if (cur.GetType().Name.Equals("Curve"))
                    {
                        Curve con = cur as Curve;
                        if (con.Vertices == null)
                        {
                            con.Regen(tol);
                        }
                        ExtContour.Add(new CustomEdge(con.Vertices.ToList()));
                    }
                    else if (cur.GetType().Name.Equals("Arc"))
                    {
                        Arc arc = cur as Arc;
                        // An arc with almost no angle and radius over 1,000,000 is stored as a
                        // straight edge.
                        if (Math.Abs(arc.AngleInRadians) < tol && arc.Radius > 1000000)
                        {
                            ExtContour.Add(new CustomEdge(0, arc.StartPoint, arc.EndPoint));//bricoler rayon pour pt3
                        }
                        else if (arc.StartPoint.DistanceTo(arc.EndPoint) < tol)
                        {
                            // Arc complet: Create two contours!!
                            if (arc.StartPoint.DistanceTo(arc.MidPoint) > tol)
                            {
                                // A closed arc is split at its domain middle into two halves, each
                                // with a third point a quarter of the domain inside it. For a
                                // domain [0, 2π], the halves run 0 to π through π/2 and π back to
                                // the start through 3π/2. If the midpoint coincides with the
                                // start, nothing is added.
                                ExtContour.Add(new CustomEdge(1, arc.StartPoint, arc.PointAt(arc.Domain.Mid), arc.PointAt(arc.Domain.t0 + (arc.Domain.Length / 4))));
                                ExtContour.Add(new CustomEdge(1, arc.PointAt(arc.Domain.Mid), arc.StartPoint, arc.PointAt(arc.Domain.t1 - (arc.Domain.Length / 4))));
                            }
                        }
                        else
                        {
                            ExtContour.Add(new CustomEdge(1, arc.StartPoint, arc.EndPoint, arc.MidPoint));
                        }
                    }
                    else if (cur.GetType().Name.Equals("Circle"))
                    {
                        Circle arc = cur as Circle;
                        // A circle is always split into the same two halves as a closed arc.
                        ExtContour.Add(new CustomEdge(1, arc.StartPoint, arc.PointAt(arc.Domain.Mid), arc.PointAt(arc.Domain.t0 + (arc.Domain.Length / 4))));
                        ExtContour.Add(new CustomEdge(1, arc.PointAt(arc.Domain.Mid), arc.StartPoint, arc.PointAt(arc.Domain.t1 - (arc.Domain.Length / 4))));
                    }
                    else
                    {
                        // nurbs
                        Entity ent = cur as Entity;
                        if (ent != null)
                        {
                            if (ent.Vertices == null)
                            {
                                ent.Regen(tol);
                            }
                            ExtContour.Add(new CustomEdge(ent.Vertices.ToList()));
                        }

                    }
                }
            }



            return ExtContour;
        }

        /// <summary>
        /// Picks a reference edge on a planar face. It returns 0 with both points set, or -1 with
        /// them null when the entity or its exterior edges are null or the edge list is empty.
        /// </summary>
        private int GetOrigEdgesFromContour(out Point3D origEdgeP1, out Point3D origEdgeP2, CustomEntity planarEntity)
        {
            origEdgeP1 = null;
            origEdgeP2 = null;
            if (planarEntity != null)
            {
                CompositeCurve compCurve = planarEntity.ExtEdges;

                List<CompositeCurve> intCC = planarEntity.IntLCCEdges;
                if (compCurve != null)
                {
                    List<ICurve> lEdges = compCurve.CurveList;
                    // A single closed curve (a round): P1 is its start and P2 is the point at the
                    // middle of its domain.
                    if (lEdges != null && lEdges.Count == 1 && lEdges[0].IsClosed)
                    {
                        // C'est un rond
                        origEdgeP1 = (lEdges[0].StartPoint as Point2D).Clone() as Point3D;
                        origEdgeP2 = lEdges[0].PointAt(lEdges[0].Domain.Mid);
                        return 0;
                    }

                    int ind = -1;
                    double dist = 0;
                    for (int i = 0; i < lEdges.Count(); i++)
                    {
                        // A curve that CustomLib2D.ConvertToLine can turn into a line is replaced
                        // by that line, so it can compete as the longest straight edge.
                        if (lEdges[i].GetType().Name.Equals("Curve"))
                        {
                            Line l = CustomLib2D.ConvertToLine(lEdges[i], _dTolerance);
                            if (l != null)
                            {
                                lEdges[i] = l;
                            }
                        }


                        if (lEdges[i].GetType().Name.Equals("Line"))
                        {
                            double d = lEdges[i].StartPoint.DistanceTo(lEdges[i].EndPoint);
                            if (d > dist)
                            {
                                dist = d;
                                ind = i;

                            }
                        }
                    }
                    Plane p = planarEntity.PlanarPlane;
                    if (ind > -1)
                    {

                        // The longest line is used reversed, with P1 at its end and P2 at its
                        // start. Both points are re-placed through the face's PlanarPlane so they
                        // lie in that plane.
                        Point2D p1Loc = p.Project(lEdges[ind].EndPoint);
                        Point2D p2Loc = p.Project(lEdges[ind].StartPoint);

                        origEdgeP1 = p.PointAt(p1Loc);
                        origEdgeP2 = p.PointAt(p2Loc);
                        return 0;
                    }
                    else
                    {
                        // With no straight edge, the starts of the first and last curves are used.
                        if (lEdges.Count() > 0)
                        {
                            origEdgeP1 = (lEdges[0].StartPoint as Point2D).Clone() as Point3D;
                            origEdgeP2 = (lEdges.Last().StartPoint as Point2D).Clone() as Point3D;
                            return 0;
                        }
                    }

                }
            }
            return -1;
        }


    }
}
