/*
 * Repairs and regroups the surfaces of the block the user last selected, and flattens conical
 * faces into 2D contours. The public entry points first call UpdateMainBlock, which sets
 * _sSelectedBlockName and a new empty _mainBlock. They then work on the shared _entities list and
 * put the results into _mainBlock, or into new blocks added to _lBlocks. The join passes write
 * each merged surface back into its own slot in _entities. Absorbed surfaces are removed only
 * after a scan ends, so indices stay stable during it. ExplodeSelectionInObjects hides the
 * surfaces it consumes, so whatever is still visible is what remains to be grouped.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using UnfoldSettings;

namespace UnfoldFileFormat
{
    public partial class GeometryUtils
    {
        #region Compute U3 Function
       
        /// <summary>
        /// Unrolls the curves of a conical face into a flat contour. The apex pc is found where the
        /// extended bottom generator line meets the extended axis. Each sampled point is then
        /// placed at its slant distance from pc, along the bottom line direction. It is rotated
        /// about an axis through pa, normal to the vX/vY plane, by its flattened angle. contour is
        /// created before any test, so an early return still hands back an empty contour with no
        /// edges. startSegBottom acts as the bottom generator and endSegBottom as the top one.
        /// </summary>
        private void ComputeSamplingForConicalObject_SubContour(Segment3D startSegBottom, Segment3D endSegBottom, out CustomContour contour, Vector3D vX, Vector3D vY, double dRadius, Segment3D axis, List<ICurve> inCurves, CustomEntity topConicalSurface)
        {
            // This is the user tolerance times 100. It is used to regenerate curves without
            // vertices, to test joints between consecutive curves, and as a margin in the
            // reflex-angle test.
            double tolInter = UnfoldSettings.UserMode._dTolerance * 100;
            Settings settings = SettingsManager.ReadSettings(true);
            contour = new CustomContour(ContourType.Default);
            Point3D prevPoint = null;
            List<Point3D> points = new List<Point3D>();


            // Both generator segments are moved onto the neutral fiber before any distance is
            // measured, so the apex and every slant distance refer to the neutral fiber and not to
            // the outer skin.
            Point3D startPointBottomNF = GetPointAtNeutralFiber(startSegBottom.P0, axis, settings.iMaterialType, topConicalSurface);
            Point3D endPointBottomNF = GetPointAtNeutralFiber(startSegBottom.P1, axis, settings.iMaterialType, topConicalSurface);
            Segment3D bottomLineNF = new Segment3D(startPointBottomNF, endPointBottomNF);

            Point3D startPointTopNF = GetPointAtNeutralFiber(endSegBottom.P0, axis, settings.iMaterialType, topConicalSurface);
            Point3D endPointTopNF = GetPointAtNeutralFiber(endSegBottom.P1, axis, settings.iMaterialType, topConicalSurface);
            Segment3D topLineNF = new Segment3D(startPointTopNF, endPointTopNF);

            // The vector points from P1 to P0, so the new segment is extended by its own length
            // past each end. For example, P0=(0,0,0) and P1=(10,0,0) give (-10,0,0) to (20,0,0).
            // This lets the planes perpendicular to the axis still cut it near the ends.
            Vector3D vbottomLine = new Vector3D(bottomLineNF.P1, bottomLineNF.P0);
            Segment3D bottomLineInNF = new Segment3D(bottomLineNF.P0 + vbottomLine, bottomLineNF.P1 - vbottomLine);


            Vector3D vtopLine = new Vector3D(topLineNF.P1, topLineNF.P0);
            Segment3D topLineTopNF = new Segment3D(topLineNF.P0 + vtopLine, topLineNF.P1 - vtopLine);

            vbottomLine.Normalize();
            // Both helper lines are stretched by 100000 units in each direction, with the axis
            // vector given the same length. This lets the intersection find the apex even when it
            // lies far beyond both segments.
            Vector3D voppositeDirectionBotLine = 100000 * vbottomLine;

            Vector3D vaxisLine = new Vector3D(axis.P0, axis.P1);


            vaxisLine.Length = voppositeDirectionBotLine.Length;

            Line l1 = new Line(bottomLineNF.P0 - voppositeDirectionBotLine, bottomLineNF.P1 + voppositeDirectionBotLine);
            Line l2 = new Line(axis.P0 - vaxisLine, axis.P1 + vaxisLine);

            Point3D[] inter = CustomLib2D.Intersection(l1, l2, 0.0001);
            // Anything other than exactly one intersection means no apex can be placed, for
            // example when the generator is parallel to the axis. The method then stops with the
            // empty contour.
            if (inter == null || inter.Count() != 1)
            {
                return;
            }
            Point3D pc = inter[0];

            List<ICurve> curves = inCurves;
            Point3D pa;
            Point3D pb;
            Vector3D vH;
            Vector3D vHd;
            double dLength;
            Vector3D vIn;
            Vector3D vInd;
            // pa is placed on the bottom line beyond the endpoint nearer to pc, at the same
            // distance from it as pc. This reproduces the apex position on the generator line. pb
            // = pa + (vX × vY), so pa–pb is the rotation axis normal to the unrolling plane. Both
            // branches use the same normal and differ only in which endpoint they start from.
            if (pc.DistanceTo(bottomLineNF.P0) < pc.DistanceTo(bottomLineNF.P1))
            {
                dLength = bottomLineNF.P0.DistanceTo(pc);

                vH = new Vector3D(bottomLineNF.P1, bottomLineNF.P0);
                vH.Length = dLength;
                pa = bottomLineNF.P0 + vH;

                vIn = Vector3D.Cross(vX, vY);
                pb = pa + vIn;
            }
            else
            {
                dLength = bottomLineNF.P1.DistanceTo(pc);

                vHd = new Vector3D(bottomLineNF.P0, bottomLineNF.P1);
                vHd.Length = dLength;
                pa = bottomLineNF.P1 + vHd;

                vInd = Vector3D.Cross(vX, vY);
                pb = pa + vInd;
            }

            double DefaultArcLength = 2 * Math.PI;
            for (int i = 0; i < curves.Count(); i++)
            {
                points.Clear();
                ICurve ic = curves[i];
                Entity e = curves[i] as Entity;

                // Curves are sampled by exact type name. A Line gives its 2 endpoints and an Arc
                // gives start, mid and end. Any other entity gives its tessellation vertices,
                // after Regen if it has none yet. A subclass of Line or Arc therefore falls into
                // the vertex branch.
                if (e.GetType().Name == "Line")
                {
                    Line ln = e as Line;
                    points.Add(ln.StartPoint);
                    points.Add(ln.EndPoint);
                }
                else if (e.GetType().Name == "Arc")
                {
                    Arc aa = e as Arc;
                    points.Add(aa.StartPoint);
                    points.Add(aa.MidPoint);
                    points.Add(aa.EndPoint);
                    DefaultArcLength = aa.Length() / aa.Radius;


                }
                else
                {
                    if (e.Vertices == null)
                        e.Regen(tolInter);

                    for (int j = 0; j < e.Vertices.Count(); j++)
                    {
                        points.Add(e.Vertices[j]);
                    }
                }

                bool bPrevPoint = prevPoint != null && prevPoint.DistanceTo(points[0]) < tolInter;

                Vector3D v2dt;
                if (ic.GetType().Name == "Line")
                {
                    if (bPrevPoint)
                    {
                        v2dt = new Vector3D(ic.StartPoint, ic.EndPoint);
                        v2dt.Normalize();

                        if (!(CustomLib3D.DistanceTo(v2dt, vbottomLine) < tolInter))
                        {
                            CustomLib3D.DistanceTo(v2dt, -1 * vbottomLine);

                        }
                    }
                }
                // Each sample point is mapped separately. A point whose perpendicular plane misses
                // either extended generator line is dropped, which lowers the point count that
                // decides the edge type below.
                List<Point3D> pts = new List<Point3D>();
                Vector3D v2d = new Vector3D(axis.P0, axis.P1);
                for (int j = 0; j < points.Count(); j++)
                {
                    // p3 is the point on the neutral fiber and d3 its slant distance from the
                    // apex. p4 is its foot on the axis, so dAngle holds the local radius (the
                    // distance from p3 to the axis). The plane through p4 normal to the axis cuts
                    // the bottom and top generators at the same height as p3.
                    Point3D p3 = GetPointAtNeutralFiber(points[j], axis, settings.iMaterialType, topConicalSurface);


                    double d3 = pc.DistanceTo(p3);

                    Point3D p4 = p3.ProjectTo(axis);

                    double dAngle = p3.DistanceTo(p4);
                    Plane pl = new Plane(p4, v2d);

                    Point3D ip1;
                    bottomLineInNF.IntersectWith(pl, out ip1);

                    Point3D ip2;
                    topLineTopNF.IntersectWith(pl, out ip2);

                    if (ip1 != null && ip2 != null)
                    {


                        // The polar angle of p3 around the axis is measured from the direction of
                        // the bottom generator at the same height.
                        Vector3D v1 = new Vector3D(p4, ip1);
                        Vector3D v2 = new Vector3D(p4, p3);
                        v1.Normalize();
                        v2.Normalize();
                        double d3Angle = CustomLib3D.AngleBetween(v1, v2);

                        // When the curve may span more than half a turn, a point farther from the
                        // bottom generator than from the top one (by more than tolInter) takes the
                        // reflex angle. For example, a measured 2π/3 becomes 4π/3.
                        if (DefaultArcLength > Math.PI && ip1.DistanceTo(p3) > ip2.DistanceTo(p3) + tolInter)
                        {
                            d3Angle = 2 * Math.PI - d3Angle;
                        }



                        // The arc length on the cone (polar angle × radius) equals the arc length
                        // in the flat pattern (flat angle × slant distance). For example, radius
                        // 5, slant 10 and polar angle π give a flat angle of π/2.
                        double dArcLength = d3Angle * dAngle / d3;

                        // vHd is reused here. The point starts at distance d3 from pc along the
                        // bottom direction and is then rotated by the flattened angle about the
                        // pa–pb axis.
                        vHd = (vbottomLine.Clone() as Vector3D);
                        vHd.Length = d3;
                        Point3D dP = pc + vHd;

                        Rotation r = new Rotation(dArcLength, pa, pb);
                        dP.TransformBy(r);
                        pts.Add(dP);
                    }

                }
                // Two mapped points give a straight edge (type 0). Three points from an Arc give
                // an arc edge (type 1) with start, end and then mid. Any other count above two
                // gives a polyline edge. Fewer than two points add nothing for that curve.
                if (pts.Count == 2)
                {
                    contour.Edges.Add(new CustomEdge(0, pts[0], pts[1], null));
                }
                else if (pts.Count == 3 && curves[i].GetType().Name == "Arc")
                {
                    contour.Edges.Add(new CustomEdge(1, pts[0], pts[2], pts[1]));
                }
                else if (pts.Count > 2)
                {
                    contour.Edges.Add(new CustomEdge(pts));
                }


            }
        }

        #endregion
        /// <summary>
        /// Moves a point toward the top conical surface by a material-dependent fraction of the
        /// gap. The gap is the vector to the closest point on topConicalSurface, and it is scaled
        /// by the k-factor. For example, a gap of 2 with a k-factor of 0.4 moves the point 0.8. A
        /// point already on the surface gives a zero vector and comes back unchanged.
        /// </summary>
        private Point3D GetPointAtNeutralFiber(Point3D point, Segment3D axis, int iMaterialType, CustomEntity topConicalSurface)
        {
            Point3D pProj = point.ProjectTo(axis);

            // The distance to the axis (the local radius) is taken before pProj is reused, and it
            // is passed to the k-factor computation.
            double dThickness = point.DistanceTo(pProj);


            // The out parameter overwrites pProj, so the axis projection is used only for the
            // radius above.
            topConicalSurface.ClosestPointTo(point, out pProj);

            Vector3D vect = new Vector3D(point, pProj);

            double dKFactor = MaterialUtilities.ComputeKFactor(iMaterialType, _dSheetThickness, dThickness);

            vect.Length *= dKFactor;

            Point3D pout = point + vect;

            return pout;
        }
        /// <summary>
        /// Persists a new sheet thickness. Only positive values are applied. The thickness is
        /// stored as Ep, pushed to MaterialUtilities and then written back. GetVESettings is
        /// refreshed with the same thickness even when no settings could be read.
        /// </summary>
        private void UpdateSettings(double dSheetThickness)
        {
            LogCustomManager.WriteLog("UpdateSettings(): Start", true);

            if (dSheetThickness > 0)
            {
                Settings settings = SettingsManager.ReadSettings(true);
                if(settings != null)
                {
                    settings.Ep = dSheetThickness;
                    MaterialUtilities.SetSettings(settings, true);
                    SettingsManager.WriteSettings(settings, true);
                }
                UnfoldSettings.SettingsManager.GetVESettings(true, dSheetThickness, true); 
            }

            LogCustomManager.WriteLog("UpdateSettings(): End", true);
        }

        #region Surfaces
        #region AutoRepair

        /// <summary>
        /// Single-pass merge. Each visible, not yet absorbed planar, cylindrical or conical entity
        /// repeatedly absorbs neighbours found from index i+1 onward. Its surface, merged or not,
        /// is then added to _mainBlock. Other visible surfaces are added as they are. Absorbed
        /// entities leave _entities only after the scan.
        /// </summary>
        public int AutoRepair()
        {
            int iCount = 0;
            UpdateMainBlock();

            if (_entities.Count() > 0 && _sSelectedBlockName != null && _mainBlock != null)
            {
                int joinSurfaces;
                List<CustomEntity> entitiesToRemove = new List<CustomEntity>();
                for (int i = 0; i < _entities.Count(); i++)
                {
                    if (_entities[i].IsVisible && !entitiesToRemove.Contains(_entities[i]))
                    {
                        if (_entities[i].IsPlanar || _entities[i].IsCylindrical || _entities[i].IsConical)
                        {
                            joinSurfaces = 1;
                            if (_entities[i].IsPlanar)
                            {
                                // A join returns 1, and the merged entity in slot i may now share
                                // edges with further surfaces, so the search repeats. A return of
                                // 0 (nothing found) or -1 (failed join) ends it.
                                while (joinSurfaces==1 )
                                {
                                    joinSurfaces = JoinSurfacesSubForPlanarSurfaces(i, i+1, ref entitiesToRemove, false, true);
                                }
                            }
                            else
                            {
                                while (joinSurfaces == 1)
                                {
                                    joinSurfaces = CustomLib3D.JoinSurfacesSubForNonPlanarSurfaces(i, i+1, _entities, ref entitiesToRemove, ref _iJoinCylindricalSurf, ref _iJoinConicalSurf);
                                }
                            }
                        }
                        _mainBlock.Entities.Add(_entities[i].GetSurface());
                    }
                }
                foreach (CustomEntity par in entitiesToRemove)
                {
                    _entities.Remove(par);
                }
            }
            return iCount;
        }
        /// <summary>
        /// Hides the surfaces that GetContourSurfaces selects between the main bottom and top
        /// surfaces. It runs only when both indices are set and inside _entities, and only if the
        /// bottom surface is planar. The bottom plane's Z axis, the user tolerance and the part's
        /// sheet thickness are passed along.
        /// </summary>
        public void DisableHoleSurfacesFromMainSurfaces(PartStatistics stats)
        {
            if (stats._iMainBottomSurface > -1)
                if (stats._iMainTopSurface > -1)
                    if (stats._iMainBottomSurface < _entities.Count)
                        if (stats._iMainTopSurface < _entities.Count)
                        {
                            if (_entities[stats._iMainBottomSurface].IsPlanar)
                            {

                                double length1 = _entities[stats._iMainBottomSurface].ExtEdges.Length();
                                double length2 = _entities[stats._iMainTopSurface].ExtEdges.Length();
                                double ldelta = length1 - length2;
                                if (Math.Abs(ldelta) > _dDisplayTolerance)
                                {
                                }

                                List<int> insKepts = new List<int>();
                                Vector3D vect = _entities[stats._iMainBottomSurface].PlanarPlane.AxisZ;
                                GetContourSurfaces(stats._iMainBottomSurface, stats._iMainTopSurface, UnfoldSettings.UserMode._dTolerance, vect, stats._dSheetThickness, ref insKepts);
                                foreach (int i in insKepts)
                                {
                                    _entities[i].IsVisible = false;
                                }
                            }
                        }
        }
        /// <summary>
        /// Multi-pass merge that repeats full scans until a scan makes no join. Planar joins here
        /// also require normals pointing the same way, and they follow the holes-repair setting.
        /// Cylindrical and conical entities are skipped when they are full cylinders, and they use
        /// the dWeld value. A failed planar join returns -1 at once. Pending removals are then left
        /// unapplied and nothing is added to _mainBlock.
        /// </summary>
        public int AdvancedAutoRepair(double dWeld)
        {
            int iCount = 0;
            bool bPlanarSurfacesSameNormalDirecion = true;

            UpdateMainBlock();

            if (_entities.Count() > 0 && _sSelectedBlockName != null && _mainBlock != null)
            {
                int joinSurfaces;
                List<CustomEntity> entitiesToRemove = new List<CustomEntity>();
                bool enableHolesRepair = UnfoldSettings.SettingsManager.UseAutoRepairHolesRepair;

                bool isProcessEnd = true;
                // isProcessEnd is true when the last scan merged something and another scan is
                // needed. It is reset at the start of each scan.
                while (isProcessEnd)
                {
                    isProcessEnd = false;
                    for (int i = 0; i< _entities.Count(); i++)
                    {
                        if (_entities[i].IsVisible && !entitiesToRemove.Contains(_entities[i]))
                        {
                            if (_entities[i].IsPlanar)
                            {
                                joinSurfaces = JoinSurfacesSubForPlanarSurfaces(i, i + 1, ref entitiesToRemove, bPlanarSurfacesSameNormalDirecion, enableHolesRepair);
                                if (joinSurfaces == 1)
                                {
                                    isProcessEnd = true;
                                }
                                if (joinSurfaces == -1)
                                {
                                    return -1;
                                }
                        }
                            else if (_entities[i].IsCylindrical || _entities[i].IsConical)
                            {
                                if (!_entities[i].IsFullCylinder())
                                {
                                    joinSurfaces = CustomLib3D.JoinSurfacesSubForNonPlanarSurfaces(i, i + 1, _entities, ref entitiesToRemove,
                                                ref _iJoinCylindricalSurf, ref _iJoinConicalSurf, dWeld);
                                    if (joinSurfaces == 1)
                                    {
                                        isProcessEnd = true;
                                    }

                                }
                            }
                        }
                    }
                    // Removals are applied after every scan and the list is cleared, so the next
                    // scan indexes the compacted list.
                    foreach (CustomEntity par in entitiesToRemove)
                    {
                        _entities.Remove(par);
                    }
                    entitiesToRemove.Clear();
                }
                // After convergence every remaining entity, visible or hidden, is added to
                // _mainBlock.
                foreach (CustomEntity e in _entities)
                {
                    _mainBlock.Entities.Add(e.GetSurface());
                }
            }
            return iCount;
        }
        /// <summary>
        /// Merge pass like AutoRepair, but candidates are searched from index 0 and any visible
        /// entity is eligible, whatever its surface kind. Each surviving entity gets its own block,
        /// named after the selection plus "_" and its index before removal. The block is referenced
        /// from _mainBlock with an identity transform.
        /// </summary>
        public int JoinSurfaces()
        {
            int iCount = 0;
            UpdateMainBlock();

            if (_entities.Count() > 0 && _sSelectedBlockName != null && _mainBlock != null)
            {
                Transformation referenceTransformation = new Transformation();
                referenceTransformation.Identity();
                string blockName;
                Block block;
      
                int joinSurfaces;
                List<CustomEntity> entitiesToRemove = new List<CustomEntity>();
                for (int i = 0; i < _entities.Count(); i++)
                {
                    if (_entities[i].IsVisible && !entitiesToRemove.Contains(_entities[i]))
                    {
                        joinSurfaces = 1;
                        if (_entities[i].IsPlanar)
                        {
                            while (joinSurfaces==1)
                            {
                                joinSurfaces = JoinSurfacesSubForPlanarSurfaces(i,0, ref entitiesToRemove);
                            }
                        }
                        else
                        {
                            while (joinSurfaces == 1)
                            {
                                joinSurfaces = CustomLib3D.JoinSurfacesSubForNonPlanarSurfaces(i,0, _entities, ref entitiesToRemove,
                                             ref _iJoinCylindricalSurf, ref _iJoinConicalSurf);
                            }
                        }

                        blockName = _sSelectedBlockName + "_" + i.ToString();
                        block = new Block(blockName);
                        block.Entities.Add(_entities[i].GetSurface());
                        _lBlocks.Add(block);

                        _mainBlock.Entities.Add(new BlockReference(referenceTransformation, blockName));

                    }

                }
                foreach (CustomEntity par in entitiesToRemove)
                {
                    _entities.Remove(par);
                }

            }
            return iCount;
        }

        /// <summary>
        /// Puts each entity in _entities, hidden or not, into its own block named after the
        /// selection and its index. Each block is referenced from _mainBlock with an identity
        /// transform, and nothing is merged.
        /// </summary>
        public int ExplodeSelectionInSurfaces()
        {
            int iCount = 0;

            UpdateMainBlock();
            if (_entities.Count() > 0 && _sSelectedBlockName != null && _mainBlock != null)
            {
                Transformation referenceTransformation = new Transformation();
                referenceTransformation.Identity();
                for (int i = 0; i < _entities.Count(); i++)
                {
                    string blockName = _sSelectedBlockName + "_" + i.ToString();
                    Block block = new Block(blockName);
                    block.Entities.Add(_entities[i].GetSurface());
                    _lBlocks.Add(block);

                    _mainBlock.Entities.Add(new BlockReference(referenceTransformation, blockName));
                }
            }

            return iCount;
        }

        #endregion

        #endregion

        #region Explode in Objects
        /// <summary>
        /// Collects one connected sheet part. Detection gives the thickness and the top and bottom
        /// surface indices. Surfaces joined to either are gathered, then extended through opposite
        /// faces at the same thickness and the surfaces joined to them. All gathered surfaces are
        /// hidden, so later calls see only what is left. Groups of fewer than 4 go to
        /// lRemainingSurfaces. If no top/bottom pair is found, bProcessEnd is set, and the
        /// leftovers plus all visible entities are emitted as one final part.
        /// </summary>
        public int ExplodeSelectionInObjects(EntityLevelType entityLevelType, out bool bProcessEnd, ref List<int> lRemainingSurfaces)
        {
            bProcessEnd = false;
            int iCount = 0;

            int iTopIndex;
            int iBottomIndex;
            bool bTypeOfShiny;

            DetectSheetThickness(out _dSheetThickness, out iTopIndex, out iBottomIndex, out bTypeOfShiny, null);
            if (iTopIndex > -1 && iBottomIndex > -1)
            {
                List<int> lExplodedSurface = new List<int>();

                _entities[iTopIndex].IsVisible = false;
                _entities[iBottomIndex].IsVisible = false;

                List<Point3D> stockedPointsTopSurface;
                bool testAreJoinedWithStart;
                Arc stockedGetArcTopSurface;

                List<Point3D> stockedPoints;
                bool testAreJoined;
                Arc stockedGetArc;

                // Compute FIRST external contour
                for (int i = 0; i < _entities.Count(); i++)
                {
                    if (_entities[i].IsVisible)
                    {
                        bool testTopSurface = CustomLib3D.AreJoined(_entities[iTopIndex], _entities[i], out stockedPointsTopSurface, out testAreJoinedWithStart, out stockedGetArcTopSurface, false, true);
                        bool testBottomSurface = CustomLib3D.AreJoined(_entities[iBottomIndex], _entities[i], out stockedPoints, out testAreJoined, out stockedGetArc, false, true);

                        if (testTopSurface || testBottomSurface)
                        {
                            _entities[i].IsVisible = false;
                            lExplodedSurface.Add(i);
                        }
                    }
                }

                // With no neighbour, the pair is deferred as remaining surfaces and 2 is returned.
                // Both stay hidden.
                if (lExplodedSurface.Count == 0)
                {
                    lRemainingSurfaces.Add(iTopIndex);
                    lRemainingSurfaces.Add(iBottomIndex);
                    return 2;
                }

                // Add top and bottom surfaces
                lExplodedSurface.Add(iTopIndex);
                lExplodedSurface.Add(iBottomIndex);

                // After a scan adds anything, the next scan resumes just past the entry that
                // caused it. Newly appended entries are still reached because the loop bound is
                // re-read. The outer loop ends when a scan from iStartIndex adds nothing.
                bool isProcessEnd = true;
                int iStartIndex = 0;
                while (isProcessEnd)
                {
                    isProcessEnd = false;

                    for (int i = iStartIndex; i < lExplodedSurface.Count(); i++)
                    {
                        CustomEntity ce1 = _entities[lExplodedSurface[i]];

                        int iIndexOutput;
                        double dSheetThicknessDetectedFromCylinder = DetectSheetThicknessSub(lExplodedSurface[i], UnfoldSettings.UserMode.MaxSheetThickness, out iIndexOutput, null);

                        // A partner counts only if its detected thickness is within _dTolerance of
                        // the part's _dSheetThickness and an index came back.
                        if (Math.Abs(dSheetThicknessDetectedFromCylinder - _dSheetThickness) < _dTolerance && iIndexOutput > -1)
                        {
                            if (!lExplodedSurface.Contains(iIndexOutput))
                            {
                                _entities[iIndexOutput].IsVisible = false;
                                lExplodedSurface.Add(iIndexOutput);
                                isProcessEnd = true;
                            }
                            for (int j = 0; j < _entities.Count(); j++)
                            {
                                if (_entities[j].IsVisible)
                                {
                                    // Visible surfaces touching either the current surface or its
                                    // thickness partner join the part and are hidden at once, so
                                    // they are not collected twice.
                                    bool testTopSurface1 = CustomLib3D.AreJoined(ce1, _entities[j], out stockedPointsTopSurface, out testAreJoinedWithStart, out stockedGetArcTopSurface, false, true);
                                    bool testBottomSurface2 = CustomLib3D.AreJoined(_entities[iIndexOutput], _entities[j], out stockedPoints, out testAreJoined, out stockedGetArc, false, true);
                                    if (testTopSurface1 || testBottomSurface2)
                                    {
                                        _entities[j].IsVisible = false;
                                        lExplodedSurface.Add(j);
                                        isProcessEnd = true;
                                    }
                                }
                            }
                        }

                        if (isProcessEnd)
                        {
                            iStartIndex = i + 1;
                            break;
                        }
                    }
                }


                iCount = lExplodedSurface.Count;
                // Fewer than 4 surfaces, such as a bare top/bottom pair with one side face, are
                // not emitted as a part and are returned to the caller as remaining indices.
                if (lExplodedSurface.Count < 4)
                    lRemainingSurfaces.AddRange(lExplodedSurface);
                else
                {
                    List<CustomEntity> lEntities = new List<CustomEntity>();
                    foreach (int iIndex in lExplodedSurface)
                    {
                        lEntities.Add(_entities[iIndex]);
                    }
                    CreateExplodedPart( true,ref lEntities , entityLevelType);

                }
            }
            else
            {
                bProcessEnd = true;
                List<CustomEntity> lEntities = new List<CustomEntity>();
                foreach (int iIndex in lRemainingSurfaces)
                {
                    lEntities.Add(_entities[iIndex]);
                }
                foreach(CustomEntity ce in _entities)
                {
                    if(ce.IsVisible)
                        lEntities.Add(ce);
                }
                CreateExplodedPart(true,ref lEntities, entityLevelType);
            }

            return iCount;
        }
        /// <summary>
        /// Hides the entities listed as folding and extruded parts and appends them to
        /// lExplodedSurfaces. For any level other than toObjects, the list is cleared first. The
        /// combined count is added to _iComputedEntities and returned.
        /// </summary>
        private int UpdateExplodedPartList(ref List<CustomEntity> lExplodedSurfaces, EntityLevelType entityLevelType)
        {
            int iCount = _objectIndexFoldingPartList.Count;
            if (entityLevelType != EntityLevelType.toObjects)
                lExplodedSurfaces.Clear();
            foreach (int i in _objectIndexFoldingPartList)
            {
                _entities[i].IsVisible = false;
                lExplodedSurfaces.Add(_entities[i]);
            }

            iCount += _objectIndexExtrudedPartList.Count;
            foreach (int i in _objectIndexExtrudedPartList)
            {
                _entities[i].IsVisible = false;
                lExplodedSurfaces.Add(_entities[i]);
            }
  
            _iComputedEntities += iCount;
            return iCount;
        }
        /// <summary>
        /// Emits lExplodedSurfaces as one new block referenced from _mainBlock. It needs a
        /// non-empty list, a valid main block, and either bForce or a level other than toObjects.
        /// The block name uses the current entity count of _mainBlock, so successive parts get
        /// increasing suffixes. The list is cleared only when a block was created.
        /// </summary>
        private void CreateExplodedPart( bool bForce, ref List<CustomEntity> lExplodedSurfaces, EntityLevelType entityLevelType)
        {
            if (lExplodedSurfaces.Count > 0)
            {
                if (entityLevelType != EntityLevelType.toObjects || bForce)
                {
                    if (_entities.Count() > 0 && _sSelectedBlockName != null && _mainBlock != null)
                    {
                        Transformation referenceTransformation = new Transformation();
                        referenceTransformation.Identity();

                        string blockName = _sSelectedBlockName + "_" + (_mainBlock.Entities.Count).ToString();
                        Block block = new Block(blockName);

                        foreach (CustomEntity i in lExplodedSurfaces)
                        {
                            // Clones are made visible because the source surfaces were hidden
                            // while being collected, and the block needs them displayed.
                            Surface surface = i.GetSurface().Clone() as Surface;
                            surface.Visible = true;
                            block.Entities.Add(surface);
                        }
                        _lBlocks.Add(block);

                        _mainBlock.Entities.Add(new BlockReference(referenceTransformation, blockName));
                        lExplodedSurfaces.Clear();
                    }
                }
            }
        }

        #endregion

        #region Private Functions
        /// <summary>
        /// Only the first of the last selected items is used. A BlockReference gives its own block
        /// name; any other item gives the block name of its first parent. _mainBlock becomes a new
        /// empty Block with that name, and both fields stay null when nothing fits.
        /// </summary>
        public void UpdateMainBlock()
        {
            _sSelectedBlockName = null;
            _mainBlock = null;
            if(ObjectSelection.GetLastSelectedItems() != null && ObjectSelection.GetLastSelectedItems().Count > 0)
            {
                if (ObjectSelection.GetLastSelectedItems()[0].Item != null)
                {
                    if (ObjectSelection.GetLastSelectedItems()[0].Item.GetType().Name == "BlockReference")
                    {
                        _sSelectedBlockName = (ObjectSelection.GetLastSelectedItems()[0].Item as BlockReference).BlockName;
                    }
                    else if (ObjectSelection.GetLastSelectedItems()[0].Parents.Count > 0)
                    {
                        _sSelectedBlockName = ObjectSelection.GetLastSelectedItems()[0].Parents.ElementAt(0).BlockName;
                    }

                    if (_sSelectedBlockName != null)
                    {
                        _mainBlock = new Block(_sSelectedBlockName);
                    }
                }
            }
            
        }

        #endregion

        #region Surface Joinning
        /// <summary>
        /// Tries to merge one planar candidate from iStartIndex onward into the entity at
        /// iCurrentEntity. It returns 1 after a merge, -1 when JoinPlanar yields null, and 0 when
        /// no candidate qualifies. A candidate needs parallel or opposite normals (same direction
        /// only if bSameNormalDirection) and a common edge longer than 0.5 plus _dTolerance.
        /// </summary>
        private int JoinSurfacesSubForPlanarSurfaces(int iCurrentEntity, int iStartIndex, ref List<CustomEntity> lEntitiesToRemove, bool bSameNormalDirection = false, bool bUseHoles = true)
        {
            CustomEntity ceRef = _entities[iCurrentEntity];
            CustomEntity ceCand;
            Color colorJoinPlanar = Color.Orange;

            double dMinCommonLength = 0.5;
            // The area threshold is 0.5 × 0.5 / 2 = 0.125. The third-surface check below applies
            // only when all three surfaces exceed it.
            double dArea = dMinCommonLength * dMinCommonLength / 2;

            Segment3D segCommon = null;
            for (int i = iStartIndex; i < _entities.Count(); i++)
            {
                ceCand = _entities[i];

                if (i != iCurrentEntity && _entities[i].IsVisible && !lEntitiesToRemove.Contains(_entities[i]))
                {
                    if (ceCand.IsPlanar && ceRef.IsPlanar)
                    {
                        bool bnormalsAreHarmonized = CustomLib3D.AreSimilarOrOp(ceRef.Normal(0, 0), ceCand.Normal(0, 0));
                        if (bSameNormalDirection && Vector3D.Dot(ceRef.Normal(0, 0), ceCand.Normal(0, 0)) < 0)
                            bnormalsAreHarmonized = false;
                        if (bnormalsAreHarmonized && CustomLib3D.DetectCommonEdges(ceRef, ceCand, bUseHoles, out segCommon) && segCommon.Length > dMinCommonLength+_dTolerance)
                        {
                            bool bOtherSurfaceChecker = false;

                            // If any other planar surface from iStartIndex onward, not already
                            // queued for removal, also lies along the common segment, the pair is
                            // not merged.
                            for (int j = iStartIndex; j < _entities.Count(); j++)
                            {
                                if (j != iCurrentEntity && j != i)
                                {
                                    if (!lEntitiesToRemove.Contains(_entities[j]))
                                    {
                                        if ( _entities[iCurrentEntity].Area > dArea && _entities[i].Area > dArea && _entities[j].Area > dArea)
                                        {
                                            if (_entities[j].IsPlanar && ceRef.IsPlanar)
                                            {
                                                Segment3D segCommon1;
                                                if (DetectCommonEdges(segCommon, _entities[j], out segCommon1))
                                                {
                                                    bOtherSurfaceChecker = true;
                                                }
                                            }
                                        }

                                    }
                                }
                            }
                            if (!bOtherSurfaceChecker)
                            {
                                CustomEntity ceCommon = CustomLib3D.JoinPlanar(ceRef, ceCand, false);

                                if (ceCommon != null)
                                {
                                    // The merged entity replaces the reference in place and is
                                    // coloured orange. The candidate is queued for removal by the
                                    // caller, and the planar join counter goes up.
                                    _entities[iCurrentEntity] = ceCommon;
                                    _entities[iCurrentEntity].Color = colorJoinPlanar;
                                    lEntitiesToRemove.Add(_entities[i]);
                                    _iJoinPlanarSurf++;

                                    return 1;
                                }
                                else
                                    return -1;
                            }
                        }
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// Return true if a common segment is detected in various curves in surfCandidate. 
        /// </summary>
        private bool DetectCommonEdges(Segment3D segRef, CustomEntity surfCandidate,  out Segment3D segInter)
        {
            // Edges are taken with ExtractEdges(true). A Line is used directly and a Curve only if
            // IsLinear accepts it within _dTolerance; other curve types are ignored. The first
            // colinear, overlapping edge ends the search, with its overlap in segInter.
            List<ICurve> lCurve = surfCandidate.ExtractEdges(true);
            segInter = null;
            foreach (ICurve i in lCurve)
            {
                bool checkerCurveIsLinear = false;
                Segment3D segmentCandidate = null;
                if (i.GetType().Name == "Line")
                {
                    checkerCurveIsLinear = true;
                    segmentCandidate = new Segment3D(i.StartPoint, i.EndPoint);
                }
                else if (i.GetType().Name == "Curve")
                {
                    Curve currentCurve = i as Curve;
                    checkerCurveIsLinear = currentCurve.IsLinear(_dTolerance, out segmentCandidate);
                }

                if (checkerCurveIsLinear)
                {
                    List<Segment3D> lSeg;
                    if (CustomLib2D.AreColinearAndIntersected(segRef, segmentCandidate, out segInter, out lSeg, _dTolerance))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Flattens a block into surface entities. Block references are exploded one level through
        /// the viewport. Valid Breps, whether direct or from an explosion, are regenerated at
        /// _dTolerance and converted to surfaces, and invalid Breps are dropped. Every other entity
        /// is passed through unchanged, and a null block gives an empty list.
        /// </summary>
        private List<Entity> GetSurfacesFromBlock(Block block, Model viewport)
        {
            List<Entity> ret = new List<Entity>();
            if (block != null)
            {
                Entity[] entities;
                foreach (Entity e in block.Entities)
                {
                    if (e.GetType().Name == "BlockReference")
                    {
                        BlockReference bref = e as BlockReference;
                        entities = viewport.Entities.Explode(bref);
                        foreach (Entity currentSolidEntity in entities)
                        {
                            if (currentSolidEntity.GetType().Name == "Brep")
                            {
                                Brep b = currentSolidEntity as Brep;

                                if (b.IsValid())
                                {
                                    b.Regen(_dTolerance);
                                    Entity[] sur = b.ConvertToSurfaces();
                                    if (sur != null)
                                        ret.AddRange(sur);
                                }
                            }
                            else
                                ret.Add(currentSolidEntity);
                        }
                    }
                    else if (e.GetType().Name == "Brep")
                    {
                        Brep b = e as Brep;

                        if (b.IsValid())
                        {
                            b.Regen(_dTolerance);
                            Entity[] sur = b.ConvertToSurfaces();
                            if (sur != null)
                                ret.AddRange(sur);
                        }
                    }
                    else
                        ret.Add(e);
                }
            }
            return ret;
        }

    }
}
