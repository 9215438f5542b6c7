/*
 * Builds Eyeshot CylindricalSurface objects and answers adjacency questions about 3D entities, as
 * part of the static CustomLib3D helper class. The planar-to-cylinder overload first finds the
 * contour edge that is parallel to and closest to a start segment. It then wraps every contour
 * point around an axis by an angle equal to its scaled distance from that edge divided by the
 * radius, and rebuilds lines, arcs or curves from the wrapped points. The segment-based and
 * point-based overloads both build a CylindricalSurf and pass it, with trim loops, to the overload
 * that calls GetSurface and retries with the opposite orientation. The AreJoined overloads report
 * the first edge pair whose intersection yields more than one point, and most tests lean on the
 * class tolerance _dTolerance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using Geometry = devDept.Geometry;
using log4net;
using UnfoldSettings;
using IxreZa;
using System.Drawing;
using System.Windows.Forms;
using log4net.Appender;
using System.Data.Common;
using ACADColorMgr;

/*********************************************************
 * 
 * 
 * CustomLib3D
 * 
 * 
 ********************************************************/

namespace UnfoldFileFormat
{
    /// <summary>
    /// Library of custom functions made for processing 3D entities.
    /// </summary>
    public static partial class CustomLib3D
    {
        #region Methods
        #region Public Methods
        /// <summary>
        /// Creates a CylindricalSurface from a planar surface and a projection scaling ratio.
        /// </summary>
        /// <param name="planarSurfEntity">Base planar surface's entity.</param>
        /// <param name="dRadius">Arc projection radius.</param>
        /// <param name="segStart">Segment with which to find base contour segment.</param>
        /// <param name="segAxis">Segment with to extract projection direction.</param>
        /// <param name="dYScaling"></param>
        /// <param name="vRefDir">XY bottom plane direction of reference that should be found on the output internal contour so it can be ordered properly.</param>
        /// <param name="bInteriorRadius">Define if radius can be assigned as such because it's in the oposite direction where plane normal vector is pointing (concave).</param>
        /// <returns></returns>
        public static CylindricalSurface CreateCylindricalSurface(CustomEntity planarSurfEntity, double dRadius, Geometry.Segment3D segStart, Geometry.Segment3D segAxis, double dYScaling, Vector3D vRefDir, bool bInteriorRadius = true)
        {
            // Wraps the planar contour onto a cylinder. Each point keeps its position along the
            // chosen start edge. Its distance from that edge, times dYScaling, becomes an arc
            // length on dRadius, that is, a rotation angle about segCylIni. The method returns
            // null when the guard fails or no edge matches segStart.
            CylindricalSurface cylSurface = null;
            // Null, non-planar or edgeless input ends the method with null before any geometry is
            // built.
            if (planarSurfEntity == null || !planarSurfEntity.IsPlanar || vRefDir == null || planarSurfEntity.ExtEdges == null || segAxis == null)
            {
                return null;
            }
            // Normalized so that the direction test against the unit vector vRotRef further down
            // compares directions only, not lengths.
            vRefDir.Normalize();
            Geometry.Point3D ptIni = null;
            Geometry.Point3D ptMid = null;
            Geometry.Vector3D vIni = null;
            Vector3D v3DAxis = new Vector3D(segAxis.P0, segAxis.P1);
            v3DAxis.Normalize();
            // vStart is the unit direction of segStart, used to find contour edges parallel to it.
            Vector3D vStart = new Vector3D(segStart.P0, segStart.P1);
            vStart.Normalize();
            // Stays -1 while no exterior Line edge qualifies; the check after the loop turns that
            // into a null result.
            int index_contourIni = -1;
            // Search for the starting segment from the innerSegStart
            ICurve cur;
            // Starting minimum; an edge lying 100000 or more from segStart's line can never be
            // picked.
            double minDist = 100000.0;
            for (int i = 0; i < planarSurfEntity.ExtEdges.CurveList.Count; i++)
            {
                cur = planarSurfEntity.ExtEdges.CurveList[i];
                // Only edges whose runtime type name is exactly Line are candidates; arcs and
                // curves are skipped.
                if (cur.GetType().Name == "Line")
                {
                    Vector3D vCompare = new Vector3D(cur.StartPoint, cur.EndPoint);
                    vCompare.Normalize();
                    // An edge qualifies when its unit direction matches vStart or its reverse
                    // within _dTolerance, so edge orientation does not matter.
                    if (CustomLib3D.DistanceTo(vCompare, vStart) < _dTolerance || CustomLib3D.DistanceTo(vCompare, -1.0 * vStart) < _dTolerance)
                    {
                        // Distance from the edge's start point to its projection on segStart.
                        // Among parallel edges the one lying closest to segStart wins, and a later
                        // edge replaces an earlier one only on a strictly smaller distance.
                        double dCompareDist = cur.StartPoint.ProjectTo(segStart).DistanceTo(cur.StartPoint);
                        if (dCompareDist < minDist)
                        {
                            minDist = dCompareDist;
                            // The chosen edge is read backwards: ptIni is its end point and vIni
                            // runs from end to start, so segAxisRef below starts at ptIni and
                            // points along the edge toward its start.
                            ptIni = cur.EndPoint.Clone() as Geometry.Point3D;
                            ptMid = new Geometry.Segment3D(cur.StartPoint, cur.EndPoint).MidPoint;
                            vIni = new Vector3D(cur.EndPoint, cur.StartPoint);
                            index_contourIni = i;
                        }
                    }
                }
            }
            if (index_contourIni == -1)
            {
                return null;
            }
            // Rebuilds the exterior loop so it starts just after the chosen edge and ends with it;
            // with five curves and index 2 the order becomes 3, 4, 0, 1, 2.
            List<ICurve> lExtCurves = new List<ICurve>();
            for (int i = index_contourIni + 1; i < planarSurfEntity.ExtEdges.CurveList.Count; i++)
            {
                lExtCurves.Add(planarSurfEntity.ExtEdges.CurveList[i]);
            }
            for (int i = 0; i <= index_contourIni; i++)
            {
                lExtCurves.Add(planarSurfEntity.ExtEdges.CurveList[i]);
            }
            // Compute the cylindrical axis of rotation
            Geometry.Segment3D segAxisRef = new Geometry.Segment3D(ptIni, ptIni + vIni);
            // Project the cylindrical axis to find out the direction needed to align planar geometry.
            Geometry.Point3D ptCylAxisPT = ptIni.ProjectTo(segAxis);
            // vRotRef is the unit direction from ptIni to its projection on segAxis, that is, from
            // the start edge toward the cylinder axis.
            Vector3D vRotRef = new Vector3D(ptIni, ptCylAxisPT);
            vRotRef.Normalize();
            Geometry.Segment3D segCylIni;
            // When that direction differs from vRefDir, the wrap axis runs from the axis point
            // along vIni; otherwise its endpoints are swapped. Every Rotation below is built from
            // these two points, so the swap changes how each point is turned.
            if (CustomLib3D.DistanceTo(vRotRef, vRefDir) > _dTolerance)
            {
                segCylIni = new Geometry.Segment3D(ptCylAxisPT, ptCylAxisPT + vIni);
            }
            else
            {
                segCylIni = new Geometry.Segment3D(ptCylAxisPT + vIni, ptCylAxisPT);
            }
            //Find max value of lExtEdges in segCylIni relative direction.
            Vector3D v3DPRef = planarSurfEntity.Normal(0.0, 0.0);
            // v3DAxisInverted equals the chosen edge's own start-to-end direction. Crossed with
            // the plane normal, it gives an in-plane direction perpendicular to the edge, along
            // which depth from the edge is measured.
            Vector3D v3DAxisInverted = -1d * vIni;
            Vector3D v3DRadDir = Vector3D.Cross(v3DPRef, v3DAxisInverted);
            Geometry.Segment3D segRef1 = new Geometry.Segment3D(ptMid, ptMid + v3DRadDir);
            // Seeded with ptMid so the search starts at depth zero. The loop keeps whichever
            // endpoint projects farthest from ptMid along segRef1, on either side, since only
            // distances are compared.
            Geometry.Point3D ptMaxDistance = ptMid.Clone() as Geometry.Point3D;
            foreach (ICurve curRef in lExtCurves)
            {
                if (curRef.StartPoint.ProjectTo(segRef1).DistanceTo(ptMid) > ptMaxDistance.ProjectTo(segRef1).DistanceTo(ptMid))
                {
                    ptMaxDistance = curRef.StartPoint;
                }
                if (curRef.EndPoint.ProjectTo(segRef1).DistanceTo(ptMid) > ptMaxDistance.ProjectTo(segRef1).DistanceTo(ptMid))
                {
                    ptMaxDistance = curRef.EndPoint;
                }
            }
            // segRef1 becomes the span from ptMid to the deepest projected point, so its length is
            // the contour's extent perpendicular to the start edge.
            segRef1 = new Geometry.Segment3D(ptMid, ptMaxDistance.ProjectTo(segRef1));
            // Sampling step is the depth divided by _iSamplingResolution, but never below
            // _dTolerance. For example, a depth of 200 with a resolution of 100 gives a step of 2,
            // while a depth too small for that ratio to reach _dTolerance falls back to
            // _dTolerance.
            double dTolerance = segRef1.Length / _iSamplingResolution < _dTolerance ? _dTolerance : segRef1.Length / _iSamplingResolution;
            List<CompositeCurve> ccOutput = new List<CompositeCurve>();
            List<CompositeCurve> lComCurves = new List<CompositeCurve>();
            // The reordered exterior loop goes first, then the holes, so the output list keeps the
            // exterior ahead of any hole contours that survive.
            lComCurves.Add(CustomLib2D.CreateCompositeCurve(lExtCurves));
            lComCurves.AddRange(planarSurfEntity.IntLCCEdges);
            // Declared outside the contour loop and never reset, so once any curve becomes a Line,
            // every later contour that has curves is also kept; a contour is emitted only while
            // this flag is set.
            bool bAdd2CylSurface = false;
            foreach (CompositeCurve curCompositeCurve in lComCurves)
            {
                List<ICurve> ccRelations = new List<ICurve>();
                foreach (ICurve cur1 in curCompositeCurve.CurveList)
                {
                    int cont;
                    Geometry.Point3D pt1 = (cur1.StartPoint.Clone() as Geometry.Point3D), pt2 = (cur1.EndPoint.Clone() as Geometry.Point3D), pt1_2d;
                    Geometry.Point3D pt2_1, pt2_2 = null;
                    Geometry.Point3D ptAux1, ptAux2, ptLast;
                    double dCurveDist;
                    Geometry.Rotation rotDir;
                    Line lnAux;
                    Arc arcAux;
                    List<Geometry.Point3D> lPoint3DsLine = new List<Geometry.Point3D>();
                    // Project start and end points
                    ptAux1 = pt1.ProjectTo(segRef1);
                    ptAux2 = pt2.ProjectTo(segRef1);
                    // Calculate start point
                    pt1_2d = pt1.ProjectTo(segAxisRef);
                    pt2_1 = pt1.Clone() as Geometry.Point3D;
                    dCurveDist = pt1_2d.DistanceTo(pt2_1) * dYScaling;
                    pt2_1 = pt2_1.ProjectTo(segAxisRef);
                    // The angle in radians is arc length over radius. A point 10 units from the
                    // edge, with dYScaling 1 and dRadius 5, is turned by 2 radians about
                    // segCylIni. A point on the edge has distance 0 and stays on segAxisRef.
                    rotDir = new Geometry.Rotation(dCurveDist / dRadius, segCylIni.P0, segCylIni.P1);
                    pt2_1.TransformBy(rotDir);
                    // Generate reference point for line calculation
                    ptLast = pt2_1.Clone() as Geometry.Point3D;
                    lPoint3DsLine.Add(ptLast);
                    // Curves whose runtime type name is Curve are sampled at their tessellation
                    // vertices, which are regenerated with _dTolerance when none exist yet. Index
                    // 0 is skipped because the start point was already mapped.
                    if (cur1.GetType().Name == "Curve")
                    {
                        Curve c1 = cur1 as Curve;
                        if (c1.Vertices == null) c1.Regen(_dTolerance);
                        for (int i = 1; i < c1.Vertices.Count(); i++)
                        {
                            pt2_2 = c1.Vertices[i];
                            pt1_2d = pt2_2.ProjectTo(segAxisRef);
                            dCurveDist = pt1_2d.DistanceTo(pt2_2) * dYScaling;
                            pt2_2 = pt2_2.ProjectTo(segAxisRef);
                            rotDir = new Geometry.Rotation(dCurveDist / dRadius, segCylIni.P0, segCylIni.P1);
                            pt2_2.TransformBy(rotDir);
                            if (ptLast.DistanceTo(pt2_2) > _dTolerance)
                            {
                                lPoint3DsLine.Add(pt2_2);
                                ptLast = pt2_2.Clone() as Geometry.Point3D;
                            }
                        }
                    }
                    else
                    {
                        // For other curves, when both ends lie at the same depth, cont is 2 and
                        // the single loop pass takes only the end point, so the result is two
                        // points and becomes a Line below.
                        double compareDis = ptAux1.DistanceTo(ptAux2);
                        if (compareDis < _dTolerance)
                        {
                            cont = 2;
                        }
                        else
                        {
                            // Otherwise the curve is split by length into steps of dTolerance,
                            // with a count of at least 2. For length 10 and step 2, cont is 5:
                            // passes 1 to 3 sample at lengths 2, 4 and 6, and pass 4 takes the
                            // exact end point.
                            cont = (int)(cur1.Length() / dTolerance);
                            cont = cont > 1 ? cont : 2;
                        }
                        for (int i = 1; i < cont; i++)
                        {
                            if (i == cont - 1)
                            {
                                pt2_2 = pt2.Clone() as Geometry.Point3D;
                            }
                            else
                            {
                                double dParameter = 0;
                                // GetParamFromLength turns the running arc length into a curve
                                // parameter, so samples are spaced by length along the curve.
                                cur1.GetParamFromLength(i * dTolerance, ref dParameter);
                                pt2_2 = cur1.PointAt(dParameter);
                            }
                            pt1_2d = pt2_2.ProjectTo(segAxisRef);
                            dCurveDist = pt1_2d.DistanceTo(pt2_2) * dYScaling;
                            pt2_2 = pt2_2.ProjectTo(segAxisRef);
                            rotDir = new Geometry.Rotation(dCurveDist / dRadius, segCylIni.P0, segCylIni.P1);
                            pt2_2.TransformBy(rotDir);
                            if (ptLast.DistanceTo(pt2_2) > _dTolerance)
                            {
                                lPoint3DsLine.Add(pt2_2);
                                ptLast = pt2_2.Clone() as Geometry.Point3D;
                            }
                        }
                    }
                    // Generate current ICurve
                    if (lPoint3DsLine.Count > 1)
                    {
                        // Two points give a Line directly. Longer point lists go through a
                        // degree-2 Curve and are simplified to a Line, else to an Arc, else kept
                        // as the curve. Only the Line outcomes set bAdd2CylSurface.
                        if (lPoint3DsLine.Count == 2)
                        {
                            bAdd2CylSurface = true;
                            lnAux = new Line(lPoint3DsLine.First(), lPoint3DsLine.Last());
                            ccRelations.Add(lnAux);
                        }
                        else
                        {
                            Curve curveAux = new Curve(2, lPoint3DsLine);
                            lnAux = CustomLib2D.ConvertToLine(curveAux, _dTolerance);
                            if (lnAux != null)
                            {
                                bAdd2CylSurface = true;
                                ccRelations.Add(lnAux);
                            }
                            else
                            {
                                arcAux = CustomLib2D.ConvertToArc(curveAux, _dTolerance);
                                if (arcAux != null)
                                {
                                    ccRelations.Add(arcAux);
                                }
                                else
                                {
                                    ccRelations.Add(curveAux);
                                }
                            }
                        }
                    }
                }
                // A contour is emitted only if it produced curves and the shared flag has been
                // set; the emitted curves are joined by CreateCompositeCurve.
                if (ccRelations.Count > 0)
                {
                    if (bAdd2CylSurface)
                    {
                        ccOutput.Add(CustomLib2D.CreateCompositeCurve(ccRelations));
                    }
                }
            }
            // The wrap axis segCylIni becomes the cylinder axis, and the segment overload takes
            // its origin from the first output contour's start point.
            cylSurface = CustomLib3D.CreateCylindricalSurface(segCylIni, dRadius, ccOutput, vRefDir, bInteriorRadius);
            return cylSurface;
        }

        /// <summary>
        /// Scales an input PlanarSurface to create an eratic 'height-map' 3D surface.
        /// </summary>
        /// <param name="surf"></param>
        /// <param name="startSeg"></param>
        /// <param name="dScaleX"></param>
        /// <param name="dScaleY"></param>
        /// <param name="dScaleZ"></param>
        /// <param name="fullTrans"></param>
        /// <returns></returns>
        public static Surface Scale(PlanarSurface surf, Segment3D startSeg, double dScaleX, double dScaleY, double dScaleZ, out Transformation fullTrans)
        {
            // Returns null and leaves fullTrans null when surf is null.
            Surface s = null;
            fullTrans = null;
            if (surf != null)
            {
                // This local shadows the class tolerance and takes UserMode._dTolerance for
                // rebuilding edges.
                double _dTolerance = UserMode._dTolerance;
                Vector3D startVec = new Vector3D(startSeg.P1, startSeg.P0);
                Vector3D refAxisZ = surf.Plane.AxisZ;
                // Local frame with its origin at startSeg.P1 and X along the segment from P1 to
                // P0. Y is that direction crossed with the surface normal, so the frame's XY lies
                // in the surface plane.
                Geometry.Plane planeRef = new Geometry.Plane(startSeg.P1, startVec, Vector3D.Cross(startVec, refAxisZ));
                Align3D align3DVec = new Align3D(planeRef, Geometry.Plane.XY);
                Scaling sc = new Scaling(dScaleX, dScaleY, dScaleZ);
                Transformation transInv = align3DVec.Clone() as Transformation;
                transInv.Invert();
                // The composition aligns the frame to world XY, scales there, and maps back.
                // dScaleX therefore stretches along startSeg measured from P1, dScaleY across it
                // in the plane, and dScaleZ along the normal; with dScaleX 2, a point 5 units
                // along the segment moves to 10.
                fullTrans = transInv * sc * align3DVec;
                // The planar surface is converted to a generic Surface and transformed in place,
                // and its edges are rebuilt afterwards so they follow the scaled geometry.
                s = surf.GetGeneric();
                s.TransformBy(fullTrans);
                s.RebuildEdges(_dTolerance);
            }
            return s;
        }

        /// <summary>
        /// Checks whether two Planes are coincident.
        /// </summary>
        /// <param name="refPlane"></param>
        /// <param name="holePlane"></param>
        /// <returns></returns>
        public static bool PlanesCoincide(Plane refPlane, Plane holePlane)
        {
            // Normals are compared both ways, so planes facing opposite directions still count as
            // coincident.
            double dot0 = DistanceTo(refPlane.AxisZ, holePlane.AxisZ);
            double dot1 = DistanceTo(refPlane.AxisZ, -1.0 * holePlane.AxisZ);
            // Project gives holePlane's origin in refPlane coordinates and PointAt lifts it back,
            // so dDistance is that origin's distance from refPlane; with parallel normals, one
            // point is enough to decide.
            Geometry.Point2D ptRef = refPlane.Project(holePlane.Origin);
            double dDistance = holePlane.Origin.DistanceTo(refPlane.PointAt(ptRef));
            return dDistance < _dTolerance && (dot0 < _dTolerance || dot1 < _dTolerance);
        }

        /// <summary>
        /// Checks whether two ICurves are an opposite base curve segment on a CylindricalSurface
        /// </summary>
        /// <param name="curve0"></param>
        /// <param name="curve1"></param>
        /// <param name="segCylAxisRef"></param>
        /// <param name="segCenter"></param>
        /// <returns></returns>
        public static bool AreBaseContours(ICurve curve0, ICurve curve1, Geometry.Segment3D segCylAxisRef, out Geometry.Segment3D segCenter)
        {
            // A fixed 0.5 tolerance is used for these tests, independent of _dTolerance.
            double dTolerance = 0.5;
            bool bAreBase = false;
            segCenter = null;
            if (curve0 != null && curve1 != null && segCylAxisRef != null)
            {
                Entity ent0 = curve0 as Entity, ent1 = curve1 as Entity;
                // Bounding boxes are regenerated with _dTolerance if they are not yet computed.
                if (ent0.BoxMax == null) ent0.Regen(_dTolerance);
                if (ent1.BoxMax == null) ent1.Regen(_dTolerance);
                // Plane through the axis midpoint with the axis as its normal. Box corners
                // projected onto it measure each curve's extent across the axis.
                Geometry.Plane pRef = new Geometry.Plane(segCylAxisRef.MidPoint, new Vector3D(segCylAxisRef.P0, segCylAxisRef.P1));
                Geometry.Segment3D segMaxMin0, segMaxMin1;
                segMaxMin0 = new Geometry.Segment3D(pRef.PointAt(pRef.Project(ent0.BoxMin)), pRef.PointAt(pRef.Project(ent0.BoxMax)));
                segMaxMin1 = new Geometry.Segment3D(pRef.PointAt(pRef.Project(ent1.BoxMin)), pRef.PointAt(pRef.Project(ent1.BoxMax)));
                Geometry.Point3D pt0, pt1;
                pt0 = new Geometry.Segment3D(ent0.BoxMin, ent0.BoxMax).MidPoint;
                pt1 = new Geometry.Segment3D(ent1.BoxMin, ent1.BoxMax).MidPoint;
                // Base contours must have projected diagonals within 0.5 of each other and box
                // centers within 0.5 of the axis. Two equal circles centered on the axis pass, for
                // example, and segCenter then joins their centers.
                if (Math.Abs(segMaxMin0.Length - segMaxMin1.Length) < dTolerance &&
                    pt0.ProjectTo(segCylAxisRef).DistanceTo(pt0) < dTolerance &&
                    pt1.ProjectTo(segCylAxisRef).DistanceTo(pt1) < dTolerance)
                {
                    bAreBase = true;
                    segCenter = new Geometry.Segment3D(pt0, pt1);
                }
            }
            return bAreBase;
        }

        /// <summary>
        /// Checks if two 3D entities are joined and outputs the Point3D list found on intersection.
        /// </summary>
        /// <param name="ent1"></param>
        /// <param name="ent2"></param>
        /// <param name="lpInter"></param>
        /// <param name="interArc"></param>
        /// <param name="bFromHole"></param>
        /// <returns></returns>
        public static bool AreJoined(CustomEntity ent1, CustomEntity ent2, out List<Geometry.Point3D> lpInter, out bool bFromHole, out Arc interArc, bool bCheckNormals = false, bool bCheckEnt1Holes = false)
        {
            interArc = null;
            bFromHole = false;
            lpInter = null;
            // Every exterior edge of ent1 is tested against every exterior edge of ent2. The first
            // pair whose intersection returns more than one point decides the result, so a single
            // touching point does not count.
            if (ent1 != null && ent2 != null && ent1.ExtEdges != null && ent2.ExtEdges != null)
            {
                Geometry.Point3D[] thePoints;
                foreach (ICurve cur1 in ent1.ExtEdges.CurveList)
                {
                    foreach (ICurve cur2 in ent2.ExtEdges.CurveList)
                    {
                        // The intersection tolerance of 0.0001 is fixed here rather than taken
                        // from _dTolerance.
                        thePoints = CustomLib2D.Intersection(cur1, cur2, 0.0001);
                        if (thePoints != null && thePoints.Count() > 1)
                        {
                            // With bCheckNormals, a pair is accepted only if the normals at the
                            // first intersection point are parallel or opposite within
                            // _dTolerance; otherwise the search moves on to the next pair. This
                            // path returns without setting interArc.
                            if (bCheckNormals)
                            {
                                Vector3D v3DTPN = ent1.Normal(thePoints[0]);
                                Vector3D v3DTOP = ent2.Normal(thePoints[0]);
                                if (CustomLib3D.DistanceTo(v3DTPN, v3DTOP) >= _dTolerance && CustomLib3D.DistanceTo(v3DTPN, -1.0 * v3DTOP) >= _dTolerance)
                                {
                                    continue;
                                }
                                lpInter = thePoints.ToList();
                                return true;
                            }
                            lpInter = thePoints.ToList();
                            // interArc is ent1's edge, set only when both intersecting edges are
                            // Arcs by runtime type name.
                            if (cur1.GetType().Name == "Arc" && cur2.GetType().Name == "Arc")
                            {
                                Arc a = cur1 as Arc;
                                interArc = a;
                            }
                            return true;
                        }
                    }
                }
                // Holes of ent1 are tried only after no exterior pair matched. A match there sets
                // bFromHole and skips the normal test.
                if (bCheckEnt1Holes)
                {
                    foreach (CompositeCurve cc in ent1.IntLCCEdges)
                    {
                        foreach (ICurve cur1 in cc.CurveList)
                        {
                            foreach (ICurve cur2 in ent2.ExtEdges.CurveList)
                            {
                                thePoints = CustomLib2D.Intersection(cur1, cur2, 0.0001);
                                if (thePoints != null && thePoints.Count() > 1)
                                {
                                    lpInter = thePoints.ToList();
                                    bFromHole = true;
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks if two 3D entities are joined and outputs the Point3D list found on intersection and which ICurves intersect.
        /// </summary>
        /// <param name="ent1"></param>
        /// <param name="ent2"></param>
        /// <param name="lpInter"></param>
        /// <param name="curveInter1"></param>
        /// <param name="curveInter2"></param>
        /// <returns></returns>
        public static bool AreJoined(CustomEntity ent1, CustomEntity ent2, out List<Geometry.Point3D> lpInter, out ICurve curveInter1, out ICurve curveInter2)
        {
            // Runs the same exterior-edge search as the first AreJoined, without normal or hole
            // checks, but reports which two edges met.
            curveInter1 = null;
            curveInter2 = null;
            lpInter = null;
            if (ent1 != null && ent2 != null && ent1.ExtEdges != null && ent2.ExtEdges != null)
            {
                Geometry.Point3D[] thePoints;
                foreach (ICurve cur1 in ent1.ExtEdges.CurveList)
                {
                    foreach (ICurve cur2 in ent2.ExtEdges.CurveList)
                    {
                        thePoints = CustomLib2D.Intersection(cur1, cur2, 0.0001);
                        if (thePoints != null && thePoints.Count() > 1)
                        {
                            curveInter1 = cur1;
                            curveInter2 = cur2;
                            lpInter = thePoints.ToList();
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks if two 3D entities are joined and outputs the Point3D list found on intersection and which ICurves intersect.
        /// </summary>
        /// <param name="contourRef"></param>
        /// <param name="ent2"></param>
        /// <param name="lpInter"></param>
        /// <param name="curveInter1"></param>
        /// <param name="curveInter2"></param>
        /// <returns></returns>
        public static bool AreJoined(CompositeCurve contourRef, CustomEntity ent2, out List<Geometry.Point3D> lpInter, out ICurve curveInter1, out ICurve curveInter2)
        {
            curveInter1 = null;
            curveInter2 = null;
            lpInter = null;
            // Each edge of contourRef is tried against ent2's exterior edges and then, when ent2
            // is cylindrical, against its first interior contour only. The first pair with more
            // than one intersection point is returned.
            if (contourRef != null && ent2 != null && ent2.ExtEdges != null)
            {
                Geometry.Point3D[] thePoints;
                foreach (ICurve cur1 in contourRef.CurveList)
                {
                    foreach (ICurve cur2 in ent2.ExtEdges.CurveList)
                    {
                        thePoints = CustomLib2D.Intersection(cur1, cur2, 0.0001);
                        if (thePoints != null && thePoints.Count() > 1)
                        {
                            curveInter1 = cur1;
                            curveInter2 = cur2;
                            lpInter = thePoints.ToList();
                            return true;
                        }
                    }
                    if (ent2.IsCylindrical && ent2.IntLCCEdges.Count > 0)
                    {
                        foreach (ICurve cur2 in ent2.IntLCCEdges[0].CurveList)
                        {
                            thePoints = CustomLib2D.Intersection(cur1, cur2, 0.0001);
                            if (thePoints != null && thePoints.Count() > 1)
                            {
                                curveInter1 = cur1;
                                curveInter2 = cur2;
                                lpInter = thePoints.ToList();
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Creates a CylindricalSurface from four 3D points, define if the radius is going to be interior or exterior depending on the direction where the planar surface is supposed to be (contains).
        /// </summary>
        /// <param name="P1">Point located on starting reference segment.</param>
        /// <param name="P2">Starting arc anchor point.</param>
        /// <param name="P3">Ending arc anchor point.</param>
        /// <param name="P4">Ending reference segment.</param>
        /// <param name="segAxis">Cilindrical 3D axis.</param>
        /// <param name="dRadius">Cylindrical surface radius.</param>
        /// <param name="bInteriorRadius">Flag to define if the arc passes from inside or outside.</param>
        /// <returns></returns>
        public static CylindricalSurface CreateCylindricalSurface(Geometry.Point3D P1, Geometry.Point3D P2, Geometry.Point3D P3, Geometry.Point3D P4, Geometry.Segment3D segAxis, double dRadius, bool bInteriorRadius)
        {
            CylindricalSurface cylSurf = null;
            if (segAxis != null)
            {
                // P1 fixes the cylinder frame: its foot on segAxis is the origin, and the unit
                // vector from P1 toward that foot is the reference direction passed to
                // CylindricalSurf.
                Geometry.Point3D ptSegOrg = P1;
                Geometry.Point3D ptSegVec = ptSegOrg.ProjectTo(segAxis);
                Vector3D v3DSegAxis = new Vector3D(segAxis.P0, segAxis.P1);
                v3DSegAxis.Normalize();
                Vector3D v3DAxle = new Vector3D(ptSegOrg, ptSegOrg.ProjectTo(segAxis));
                v3DAxle.Normalize();
                List<CompositeCurve> lccCrv = new List<CompositeCurve>();
                // The chord midpoint of P2-P3 is pushed along the ray from its foot on the axis to
                // a distance of exactly dRadius, giving a third point on the cylinder for the
                // three-point Arc. For example, with radius 5, a midpoint 4 from the axis moves to
                // 5. The P4-P1 arc is built the same way.
                Geometry.Point3D ptArc0 = new Geometry.Segment3D(P2, P3).MidPoint;
                Geometry.Point3D ptProj0 = ptArc0.ProjectTo(segAxis);
                Vector3D v3DRad0 = new Vector3D(ptProj0, ptArc0);
                v3DRad0.Length = dRadius * 1.0;
                ptArc0 = ptProj0 + v3DRad0;
                Geometry.Point3D ptArc1 = new Geometry.Segment3D(P4, P1).MidPoint;
                Geometry.Point3D ptProj1 = ptArc1.ProjectTo(segAxis);
                Vector3D v3DRad1 = new Vector3D(ptProj1, ptArc1);
                v3DRad1.Length = dRadius * 1.0;
                ptArc1 = ptProj1 + v3DRad1;
                // Closed loop P1 to P2 (line), P2 to P3 (arc), P3 to P4 (line) and P4 to P1 (arc),
                // used as the single trim contour.
                List<ICurve> lCur = new List<ICurve>();
                lCur.Add(new Line(P1, P2));
                lCur.Add(new Arc(P2, ptArc0, P3));
                lCur.Add(new Line(P3, P4));
                lCur.Add(new Arc(P4, ptArc1, P1));
                CompositeCurve ccClosed = CustomLib2D.CreateCompositeCurve(lCur);
                lccCrv.Add(ccClosed);
                try
                {
                    // bInteriorRadius is passed inverted as bReverse; an ArgumentException thrown
                    // here leaves the result null.
                    CylindricalSurf cylSurfGenerate = new CylindricalSurf(ptSegVec, v3DSegAxis, v3DAxle, dRadius);
                    cylSurf = CustomLib3D.CreateCylindricalSurface(cylSurfGenerate, lccCrv, !bInteriorRadius);
                }

                catch (ArgumentException ex)
                {
                }
            }
            return cylSurf;
        }

        /// <summary>
        /// Creates a CylindricalSurface from two 3D points and a 3D segment axis, setting the direccion of the composite curve that intersetcs with the cylinder, find the outmost contour (in an specified direction defined with the refDir vector) and passing through the 'interior' or 'exterior' of the cylinder.
        /// </summary>
        /// <param name="segAxis">Cilindrical 3D axis.</param>
        /// <param name="dRadius">Cylindrical surface radius.</param>
        /// <param name="lTrimCC">List of composite curves with which to calculate the trim limits of the CylindricalSurface.</param>
        /// <param name="vRefDir">Reference direction vector to find the limits of a cylindrical surface with which an horizontal composite curve refers as reference.</param>
        /// <param name="bInteriorRadius">Value to set whether the composite curve being used is digging into the outside or inside of a structure.</param>
        /// <returns></returns>
        public static CylindricalSurface CreateCylindricalSurface(Geometry.Segment3D segAxis, double dRadius, List<CompositeCurve> lTrimCC, Vector3D vRefDir = null, bool bInteriorRadius = true)
        {
            CylindricalSurface cylSurface = null;
            // The first trim contour's start point sets the origin, as its projection on segAxis.
            Geometry.Point3D ptSegOrg = lTrimCC[0].StartPoint;
            Geometry.Point3D ptSegVec = ptSegOrg.ProjectTo(segAxis);
            Vector3D v3DSegAxis = new Vector3D(segAxis.P0, segAxis.P1);
            v3DSegAxis.Normalize();
            // Without vRefDir, the reference direction points from the axis to that start point.
            if (vRefDir == null)
            {
                vRefDir = new Vector3D(ptSegOrg.ProjectTo(segAxis), ptSegOrg);
                vRefDir.Normalize();
            }
            try
            {
                // bInteriorRadius is passed inverted as bReverse; an ArgumentException thrown here
                // yields null.
                CylindricalSurf cylSurfGenerate = new CylindricalSurf(ptSegVec, v3DSegAxis, vRefDir, dRadius);
                cylSurface = CustomLib3D.CreateCylindricalSurface(cylSurfGenerate, lTrimCC, !bInteriorRadius);
            }
            catch (ArgumentException ex)
            {
            }
            return cylSurface;
        }

        /// <summary>
        /// Creates a CylindricalSurface from a CylindricalSurf and a a list of CompositeCurves used to trim the cilindrical surface (internal and external).
        /// </summary>
        /// <param name="cylSurf"></param>
        /// <param name="lTrimCC"></param>
        /// <param name="bReverse"></param>
        /// <returns></returns>
        public static CylindricalSurface CreateCylindricalSurface(CylindricalSurf cylSurf, List<CompositeCurve> lTrimCC, bool bReverse = false)
        {
            CylindricalSurface cylSurfResult = null;
            if (cylSurf != null)
            {
                // IndexOutOfRangeException and NullReferenceException raised during trimming are
                // absorbed, and the result then stays null.
                try
                {
                    // GetSurface trims the cylinder by all loops in lTrimCC. The first orientation
                    // is kept only if it yields exactly one surface whose runtime type name is
                    // CylindricalSurface.
                    Surface[] surfOut = cylSurf.GetSurface(lTrimCC.ToArray(), bReverse);
                    if (surfOut != null && surfOut.Count() == 1 && surfOut[0].GetType().Name == "CylindricalSurface")
                    {
                        cylSurfResult = surfOut[0] as CylindricalSurface;
                    }
                    else
                    {
                        // Otherwise the opposite orientation is tried. A single result is
                        // accepted, and the as-cast gives null when it is some other surface type.
                        surfOut = cylSurf.GetSurface(lTrimCC.ToArray(), !bReverse);
                        if (surfOut != null && surfOut.Count() == 1)
                        {
                            cylSurfResult = surfOut[0] as CylindricalSurface;
                        }
                    }
                }
                catch (IndexOutOfRangeException e)
                {
                }
                catch (NullReferenceException e)
                {
                }
            }
            return cylSurfResult;
        }
        #endregion Public Methods
        #region Private Methods
        private static CylindricalSurface ConvertTabulatedToCylindricalSurface(TabulatedSurface refSurface, CompositeCurve ccEXT)
        {
            CylindricalSurface cylSurfRef = null;
            // Works only for a tabulated surface whose generatrix is longer than the display
            // tolerance, and only with a non-null contour to trim with.
            if (refSurface != null && ccEXT != null && refSurface.Generatrix.Length > UserMode._dDisplayTolerance)
            {
                Curve c = refSurface.Directrix.GetNurbsForm().Clone() as Curve;
                CustomLib2D.ConvertToLine(c, 0.1);
                Vector3D v3DGenerator = refSurface.Generatrix.Clone() as Vector3D;
                Geometry.Point3D ptGenerator = refSurface.Directrix.StartPoint;
                // Plane through the directrix start with the generatrix as its normal; projecting
                // the directrix vertices onto it gives the section across the extrusion direction.
                Geometry.Plane pGenerator = new Geometry.Plane(ptGenerator, v3DGenerator);
                List<Geometry.Point3D> lpts = new List<Geometry.Point3D>();
                if (c.Vertices == null) c.Regen(_dTolerance);
                foreach (Geometry.Point3D pt in c.Vertices)
                {
                    lpts.Add(pGenerator.PointAt(pGenerator.Project(pt)));
                }
                Arc ar;
                try
                {
                    // Three-point arc from the first, middle and last section points; if
                    // construction throws an ArgumentException, ar is left null.
                    ar = new Arc(lpts.First(), lpts[lpts.Count / 2], lpts.Last(), false);
                }
                catch (ArgumentException e)
                {
                    ar = null;
                }
                // The arc is kept only if its ends match the first and last section points within
                // _dTolerance and both its radius and its sweep exceed _dTolerance.
                if (ar != null && ar.StartPoint.DistanceTo(lpts.First()) < _dTolerance && ar.EndPoint.DistanceTo(lpts.Last()) < _dTolerance && ar.Radius > _dTolerance && ar.AngleInDegrees > _dTolerance)
                {
                    // Axis segment through the arc center along the generatrix, one generatrix
                    // length each way; the cylinder gets the arc radius and ccEXT as its only trim
                    // loop.
                    Geometry.Segment3D segRef = new Geometry.Segment3D(ar.Center - v3DGenerator, ar.Center + v3DGenerator);
                    cylSurfRef = CustomLib3D.CreateCylindricalSurface(segRef, ar.Radius, new List<CompositeCurve> { ccEXT });
                    if (cylSurfRef != null)
                    {
                        // Color settings are copied from the source surface.
                        cylSurfRef.ColorMethod = refSurface.ColorMethod;
                        cylSurfRef.Color = refSurface.Color;
                    }
                }
            }
            return cylSurfRef;
        }
        #endregion Private Methods
        #endregion Methods
    }
}
