/*
 * Builds and trims 3D geometry for sheet unfolding. getLinkedSurfaces finds the side faces that
 * join a sheet across its thickness, in one of two ways. The first offsets a surface by the sheet
 * thickness and rules a solid between the two surfaces; it is used only for conical surfaces. The
 * second sweeps each contour curve along a depth vector into planar or cylindrical patches.
 * SkipLinkFaces can then drop faces that lie on a fold edge of the parent or child
 * ProcSurfaceObject. AdaptObject and CutSurface build a closed CompositeCurve and pass it to Trim,
 * choosing its winding from a cross product compared with an axis. Shared state: UnfoldSettings
 * tolerances, ProcSurfaceObjectList and the class-level _dTolerance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace UnfoldFileFormat
{
    public static partial class CustomLib3D
    {
        /// <summary>
        /// Static, so one resolution value is shared by every caller; the setter stores any value
        /// without range checks.
        /// </summary>
        public static int ISamplingResolution
        {
            get { return _iSamplingResolution; }
            set { _iSamplingResolution = value; }
        }

        /// <summary>
        /// Builds a new Point3D from the argument's X, Y and Z, so changing the result does not
        /// move the original point.
        /// </summary>
        public static Point3D Copy(Point3D point)
        {
            Point3D retPoint = new Point3D();
            retPoint.X = point.X;
            retPoint.Y = point.Y;
            retPoint.Z = point.Z;
            return retPoint;
        }

        /// <summary>
        /// Result is empty for a null surface, for a failed offset, for any surface whose runtime
        /// type name is not exactly "ConicalSurface", or when the ruled solid yields no faces.
        /// </summary>
        public static List<Surface> getLinkedSurfaces(Surface surfINT, ProcSurfaceObject obj)
        {
            List<Surface> outList = new List<Surface>();
            if (surfINT != null)
            {
                Surface surfExt = null;
                try
                {
                    // The offset is negative, so surfExt sits one sheet thickness on the side
                    // opposite the surface normal; any exception is swallowed and leaves surfExt
                    // null, which skips all remaining work.
                    surfINT.Offset(-obj.SheetThickness, UnfoldSettings.UserMode._dTolerance, out surfExt);
                }
                catch (Exception)
                {

                }

                if (surfExt != null)
                {
                    // Edges are rebuilt on both surfaces before ruling, and tessellation is
                    // regenerated only where Vertices is still null so existing vertices are not
                    // recomputed.
                    surfINT.RebuildEdges(UnfoldSettings.UserMode._dTolerance);
                    surfExt.RebuildEdges(UnfoldSettings.UserMode._dTolerance);

                    if (surfINT.Vertices == null)
                        surfINT.Regen(UnfoldSettings.UserMode._dTolerance);

                    if (surfExt.Vertices == null)
                        surfExt.Regen(UnfoldSettings.UserMode._dTolerance);

                    
                    Brep ruledSolid = null;
                    // The comparison is on the exact type name string, so a derived type with
                    // another name does not take this branch.
                    if(surfINT.GetType().Name == "ConicalSurface")
                    {
                        try
                        {
                            // Only the listed exception types are swallowed, each leaving
                            // ruledSolid null; any other exception propagates to the caller.
                            ruledSolid = Brep.Ruled(surfExt, surfINT, 0.001);
                        }
                        catch (AggregateException)
                        {
                        }
                        catch (EyeshotException)
                        {
                        }
                        catch (ArgumentException)
                        {
                        }
                        catch (IndexOutOfRangeException)
                        {
                        }
                        catch (NullReferenceException)
                        {
                        }
                    }

                   

                    if (ruledSolid != null)
                    {
                        try
                        {
                            // Splits the ruled solid back into individual surfaces, which are then
                            // filtered so faces lying on a neighbour's fold edge are removed.
                            var lSolidFaces = (ruledSolid.ConvertToSurfaces(UnfoldSettings.UserMode._dTolerance));

                            if (lSolidFaces != null && lSolidFaces.Count() > 0)
                            {
                                outList = SkipLinkFaces(obj, lSolidFaces.ToList(), UnfoldSettings.UserMode._dTolerance);
                            }
                        }
                        catch (IndexOutOfRangeException)
                        {
                        }
                    }
                }
            }
            return outList;
        }

        /// <summary>
        /// Each Line, Arc or Circle in the contour is swept along vDepthDirection into one side
        /// face. Curves of any other type name add nothing. Contours from holes skip the fold-edge
        /// filter.
        /// </summary>
        public static List<Surface> getLinkedSurfaces(CompositeCurve contour, Vector3D vDepthDirection, ProcSurfaceObject obj, bool bFromHole = false)
        {
            List<Surface> surfList = new List<Surface>();

            if (contour != null && vDepthDirection != null)
            {
                foreach (ICurve curve in contour.CurveList)
                {
                    if (curve.GetType().Name == "Line")
                    {
                        var extLine = GetLinkedSurface(curve as Line, vDepthDirection, bFromHole);
                        if (extLine != null)
                        {
                            surfList.Add(extLine);
                        }
                    }
                    else if (curve.GetType().Name == "Arc")
                    {
                        var arc = curve as Arc;
                        // An arc counts as nearly flat when its radius exceeds _dMaxRadius and it
                        // spans less than 1 degree; it is replaced by its chord, giving a planar
                        // face instead of a very large cylinder.
                        if (arc.Radius > UnfoldSettings.UserMode._dMaxRadius && arc.AngleInDegrees<1)
                        {
                            var extLine = GetLinkedSurface(new Line(curve.StartPoint, curve.EndPoint), vDepthDirection, bFromHole);
                            if (extLine != null)
                            {
                                surfList.Add(extLine);
                            }
                        }
                        else
                        {
                            var extLine = GetLinkedSurface(arc, vDepthDirection, bFromHole);
                            if (extLine != null)
                            {
                                surfList.Add(extLine);
                            }
                        }
                    }
                    else if (curve.GetType().Name == "Circle")
                    {
                        var circle = curve as Circle;

                        // A full circle is split into two three-point half arcs through its
                        // parameter midpoint. bFromHole chooses which quarter point the first half
                        // passes through, which sets its direction. For a domain of [0, 2π], a
                        // hole uses 3π/2 and otherwise π/2, with Mid at π.
                        Arc arc;
                        if (bFromHole)
                            arc = new Arc(circle.StartPoint, circle.PointAt(circle.Domain.t1 - circle.Domain.Length / 4), circle.PointAt(circle.Domain.Mid), false);
                        else
                            arc = new Arc(circle.StartPoint, circle.PointAt(circle.Domain.t0 + circle.Domain.Length / 4), circle.PointAt(circle.Domain.Mid), false);
                        Surface extLine = GetLinkedSurface(arc, vDepthDirection, bFromHole);
                        if (extLine != null)
                        {
                            surfList.Add(extLine);
                        }

                        // The second half runs from the midpoint back to StartPoint through the
                        // other quarter point, so the two halves together cover the whole circle.
                        if (bFromHole)
                            arc = new Arc(circle.PointAt(circle.Domain.Mid), circle.PointAt(circle.Domain.t0 + circle.Domain.Length / 4), circle.StartPoint, false);
                        else
                            arc = new Arc(circle.PointAt(circle.Domain.Mid), circle.PointAt(circle.Domain.t1 - circle.Domain.Length / 4), circle.StartPoint, false);
                        extLine = GetLinkedSurface(arc, vDepthDirection, bFromHole);
                        if (extLine != null)
                        {
                            surfList.Add(extLine);
                        }
                    }

                }
            }
           
            // Hole contours and calls without an owning object return every generated face
            // unfiltered.
            if (!bFromHole && obj != null)
                surfList = SkipLinkFaces(obj, surfList, UnfoldSettings.UserMode._dTolerance);

            return surfList;
        }

        /// <summary>
        /// Builds a planar quad from the line swept by vDepthDirection. Its corners are start,
        /// start+depth, end+depth and end, for either value of bFromHole. It returns null when the
        /// line or the vector is null.
        /// </summary>
        static Surface GetLinkedSurface(Line mainLine, Vector3D vDepthDirection, bool bFromHole)
        {
            Surface surf = null;
            if (mainLine != null && vDepthDirection != null)
            {

                Point3D pt0, pt1, pt2, pt3;
                if (bFromHole)
                {
                    // Cloned endpoints keep the quad from sharing point instances with the source
                    // line; the + operator already yields new points.
                    pt0 = mainLine.StartPoint.Clone() as Point3D;
                    pt1 = mainLine.StartPoint + vDepthDirection;
                    pt2 = mainLine.EndPoint + vDepthDirection;
                    pt3 = mainLine.EndPoint.Clone() as Point3D;
                }
                else
                {
                    pt0 = mainLine.StartPoint.Clone() as Point3D;
                    pt1 = mainLine.StartPoint + vDepthDirection;
                    pt2 = mainLine.EndPoint + vDepthDirection;
                    pt3 = mainLine.EndPoint.Clone() as Point3D;
                }

                List<ICurve> rectPoints = new List<ICurve>()
                { new Line(pt0,pt1),new Line(pt1,pt2),new Line(pt2,pt3),new Line(pt3,pt0)};

                CompositeCurve cc = CustomLib2D.CreateCompositeCurve(rectPoints);
                // The plane is derived from the closed rectangle, and the rectangle is passed as
                // the only boundary loop of the planar surface.
                Plane plane = GetOrientedPlaneSub(cc);
                surf = CreatePlanarSurface(new List<ICurve>() { cc }, plane);
            }

            return surf;
        }
        /// <summary>
        /// Builds a cylindrical patch from the arc swept by vDepthDirection. Its radius equals the
        /// arc's, and its axis runs from the arc centre along the depth vector. It returns null
        /// when the arc or the vector is null.
        /// </summary>
        static Surface GetLinkedSurface(Arc mainArc, Vector3D vDepthDirection, bool bFromHole)
        {
            Surface surf = null;
            if (mainArc != null && vDepthDirection != null)
            {

                List<ICurve> extCurveList = new List<ICurve>();

                // Boundary loop order: up the start edge, along the translated arc, down the end
                // edge, then back along the original arc reversed, so consecutive curves join end
                // to start.
                extCurveList.Add(new Line(mainArc.StartPoint.Clone() as Point3D, mainArc.StartPoint + vDepthDirection));
                extCurveList.Add(new Arc(mainArc.StartPoint + vDepthDirection, mainArc.MidPoint + vDepthDirection, mainArc.EndPoint + vDepthDirection, false));
                extCurveList.Add(new Line(mainArc.EndPoint + vDepthDirection, mainArc.EndPoint.Clone() as Point3D));
                extCurveList.Add(new Arc(mainArc.EndPoint.Clone() as Point3D, mainArc.MidPoint, mainArc.StartPoint.Clone() as Point3D,false));

                CompositeCurve cc = CustomLib2D.CreateCompositeCurve(extCurveList);


                Segment3D segment = new Segment3D(mainArc.Center, mainArc.Center + vDepthDirection);

                //Vector1
                Point3D p0 = mainArc.StartPoint.Clone() as Point3D;
                // vProj0 and vProj1 are unit radial directions from the axis segment to the arc's
                // start and mid points.
                Vector3D vProj0 = new Vector3D(p0.ProjectTo(segment), p0);
                vProj0.Normalize();
                //Vector2
                Point3D p1 = mainArc.MidPoint.Clone() as Point3D;
                Vector3D vProj1 = new Vector3D(p1.ProjectTo(segment), p1);
                vProj1.Normalize();

                // Their cross product is the arc-plane normal oriented by the arc's sweep. A
                // counterclockwise arc in XY gives +Z.
                Vector3D vCylAXis = Vector3D.Cross(vProj0, vProj1);
                vCylAXis.Normalize();

                // refAxis lies in the arc plane, perpendicular to the start tangent, and serves as
                // the angular reference for the cylinder.
                Vector3D refAxis = Vector3D.Cross(vCylAXis, mainArc.StartTangent);
                refAxis.Normalize();
                
                Vector3D vdirTest = vDepthDirection.Clone() as Vector3D;
                vdirTest.Normalize();
                // bReverse is set when the depth direction is closer to -axis than to +axis. With
                // a counterclockwise XY arc, depth +Z gives false and depth -Z gives true.
                bool bReverse = DistanceTo(vdirTest, vCylAXis) > DistanceTo(vdirTest, -1 * vCylAXis);

                surf = CreateCylindricalSurface(segment, mainArc.Radius, new List<CompositeCurve>() { cc }, refAxis, bReverse);

            }

            return surf;
        }

        /// <summary>
        /// Keeps each face that does not lie on the fold edge of a neighbour. Neighbours are the
        /// object's children plus the parent, found by ParentBlockName. Non-planar faces pass
        /// straight through. Kept planar faces are marked Selectable, and matched ones are dropped.
        /// </summary>
        static List<Surface> SkipLinkFaces(ProcSurfaceObject procSurfObj, List<Surface> lSolidFaces, double dTolerance)
        {
            List<Surface> outSurfList = new List<Surface>();
            List<ProcSurfaceObject> parents = procSurfObj.GetChildren();
            // A negative index means the parent block is not in ProcSurfObj, so only the children
            // are checked.
            int pId = ProcSurfaceObjectList.getProcSurfObjIndex(procSurfObj.ParentBlockName);
            if (pId > -1)
            {
                ProcSurfaceObject parent = ProcSurfaceObjectList.ProcSurfObj[pId];
                parents.Add(parent);
            }

            foreach (var surf in lSolidFaces)
            {
                // Only faces whose type name is "PlanarSurface" or the generic "Surface" are
                // tested; every other type is kept unchanged.
                if (surf.GetType().Name != "PlanarSurface" && surf.GetType().Name != "Surface")
                {
                    outSurfList.Add(surf);
                }
                else
                {
                    bool found = false;
                    Vector3D vSurfNormal = surf.Normal(0.5, 0.5);

                    if (surf.GetType().Name == "Surface")
                    {
                        // A generic Surface whose normal at (0,0) differs from the normal at
                        // (0.5,0.5) by more than the tolerance is curved and cannot be a flat side
                        // face, so it is kept.
                        Vector3D vSurfNormalTop = surf.Normal(0.0, 0.0);
                        if ((DistanceTo(vSurfNormalTop, vSurfNormal)) > dTolerance)
                        {
                            outSurfList.Add(surf);
                            continue;
                        }
                    }


                    if (surf.Vertices == null)
                    {
                        surf.Regen(dTolerance);
                    }

                    Point3D[] vertices = surf.Vertices;
                    foreach (var pObj in parents)
                    {

                        Point3D p0, p1;

                        // For the parent entry, the edge points come from this object's own
                        // OrigEdgeP1/P2, the edge it shares with the parent; children use their
                        // own edge points.
                        if (pObj.ObjectName == procSurfObj.ParentBlockName)
                        {
                            p0 = procSurfObj.OrigEdgeP1;
                            p1 = procSurfObj.OrigEdgeP2;
                        }
                        else
                        {
                            p0 = pObj.OrigEdgeP1;
                            p1 = pObj.OrigEdgeP2;
                        }

                        // A folding neighbour is compared using this object's depth direction. The
                        // face plane is then taken as spanned by the depth vector and the edge,
                        // with its normal from their cross product.
                        Vector3D vDepthTmp = pObj.FoldingObject ? procSurfObj.DepthDirection : pObj.DepthDirection;
                        Vector3D v = new Vector3D(p0, p1);
                        Vector3D vNormal = pObj.FoldingObject ? Vector3D.Cross(vDepthTmp, v) : Vector3D.Cross(vDepthTmp, v);

                        vNormal.Normalize();
                        
                        // The normal is accepted in either sign, since the face orientation is not
                        // known.
                        if (DistanceTo(vNormal, vSurfNormal) < dTolerance || DistanceTo(vNormal, -1 * vSurfNormal) < dTolerance)
                        {
                            bool p0Found = false;
                            bool p1Found = false;
                            // Both edge endpoints must match some face vertex within the
                            // tolerance. Because of the else-if, a single vertex close to both
                            // points counts only for p0.
                            foreach (var v0 in vertices)
                            {
                                if (v0.DistanceTo(p0) < dTolerance)
                                {
                                    p0Found = true;
                                    if (p1Found)
                                    {
                                        break;
                                    }
                                }
                                else if (v0.DistanceTo(p1) < dTolerance)
                                {
                                    p1Found = true;
                                    if (p0Found)
                                    {
                                        break;
                                    }
                                }
                            }
                            if (p0Found && p1Found)
                            {
                                found = true;
                                break;
                            }
                        }
                    }

                    if (!found)
                    {
                        surf.Selectable = true;
                        outSurfList.Add(surf);
                    }
                }
            }

            return outSurfList;
        }

        /// <summary>
        /// Trims unfoldedSurf along the edge point0–point1 and returns what Trim produces. It
        /// returns null if any point or vY is null. dTolerance is used only for the orientation
        /// test.
        /// </summary>
        public static CustomEntity AdaptObject(Point3D point0, Point3D point1, Vector3D vY, CustomEntity unfoldedSurf, bool bAddNotches, double dTolerance, bool bAnalyse = false)
        {
            CustomEntity adapObj = null;

            if (point0 != null && point1 != null && vY != null)
            {
                Vector3D vtmp = new Vector3D(point1, point0);
                // When the normal of the edge (point1→point0) and vY equals +Z within tolerance,
                // the endpoints are swapped. The later contours are then built with a consistent
                // direction.
                Vector3D v = Vector3D.Cross(vtmp, vY);
                v.Normalize();

                if (DistanceTo(v, Vector3D.AxisZ) < dTolerance)
                {
                    Point3D pTmp = point0.Clone() as Point3D;
                    point0 = point1;
                    point1 = pTmp;
                }


                CompositeCurve lp;
                Vector3D vDepthDirection = vY;

                UnfoldSettings.Settings settings = UnfoldSettings.SettingsManager._settings;

                // bAddNotches has an effect only if a notch depth or width setting is positive;
                // otherwise control falls through to the plain cut below.
                if (bAddNotches)
                {
                    //Notches
                    if (settings.dNotchDepth>0 || settings.dNotchWidth>0)
                    {
                        Vector3D vNotch = new Vector3D(point0, point1);
                        // Both notch lengths are the settings values times 10; with one setting at
                        // zero, the lines on that side have zero length.
                        vNotch.Length = settings.dNotchWidth * 10;

                        Vector3D vDepth2 = -1 * vY;
                        vDepth2.Length = settings.dNotchDepth * 10;

                        // Eight-line loop: down from point0 by the notch depth (against vY),
                        // outward by the notch width, up to vY beyond point0, across to beyond
                        // point1, and back down. It then steps in to point1 and closes along the
                        // edge.
                        Point3D p4 = point0 + vDepth2;
                        Point3D p5 = p4 - vNotch;
                        Point3D p6 = point0 - vNotch + vDepthDirection;
                        Point3D p7 = point1 + vNotch + vDepthDirection;
                        Point3D p3 = point1 + vDepth2;
                        Point3D p2 = p3 + vNotch;
                        List<ICurve> lcurves = new List<ICurve>() {
                            new Line(point0, p4),
                            new Line(p4, p5),
                            new Line(p5, p6),
                            new Line(p6, p7),
                            new Line(p7,p2),
                            new Line(p2,p3),
                            new Line(p3,point1),
                            new Line(point1,point0)
                        };
                        lp = CustomLib2D.CreateCompositeCurve(lcurves);

                        adapObj = Trim(unfoldedSurf, lp, false, -1 * vY, bAnalyse, true);
                        return adapObj;
                    }
                }
                //No Notches
                Vector3D vtmp2 = new Vector3D(point0, point1);
                // Without notches the cut is a single line extended 0.1 past both ends. For point0
                // (0,0,0) and point1 (10,0,0), it runs from (10.1,0,0) to (-0.1,0,0). Analysis is
                // forced off on this path.
                vtmp2.Length = 0.1;
                //P1-P2 insertion
                lp = CustomLib2D.CreateCompositeCurve(new Line(point1 + vtmp2, point0 - vtmp2));
                adapObj = Trim(unfoldedSurf, lp, false, -1 * vY, false, true);
            }
            return adapObj;
        }

        /// <summary>
        /// The P0–P1 line is extended by its own length on each side. For P0 (0,0) and P1 (2,0) it
        /// runs from (4,0) to (-2,0). The result spans the contour intersection nearest P0 and the
        /// one nearest P1.
        /// </summary>
        public static Segment3D getNearestIntersectedSegment3D(CompositeCurve contour, Point3D P0, Point3D P1)
        {
            Segment3D seg = null;

            //Calc shortest intersection
            Vector3D v01 = new Vector3D(P0, P1);
            Line line01 = new Line(P1 + v01, P0 - v01);

            Point3D[] pTmp = CustomLib2D.Intersection(contour, line01, 0.0001);
            if (pTmp != null && pTmp.Count() > 0)
            {
                Point3D intersP0 = null;
                // Intersections 10000 or more away from a point are never chosen, and then null is
                // returned. With a single intersection, both ends are the same point, giving a
                // zero-length segment.
                double distm20 = 10000, distm21 = 10000;
                Point3D intersP1 = null;
                foreach (var p in pTmp)
                {
                    double d = p.DistanceTo(P0);
                    if (d < distm20)
                    {
                        distm20 = d;
                        intersP0 = p;
                    }

                    d = p.DistanceTo(P1); ;
                    if (d < distm21)
                    {
                        distm21 = d;
                        intersP1 = p;
                    }
                }

                if (intersP0 != null && intersP1 != null)
                {
                    seg = new Segment3D(intersP0, intersP1);
                }
            }

            return seg;
        }

        /// <summary>
        /// Trims unfoldedSurf with the quad P0–P1–P2–P3. It returns null if any point is null;
        /// unfoldedSurf itself must not be null because its PlanarPlane is read.
        /// </summary>
        public static CustomEntity AdaptObject(Point3D P0, Point3D P1, Point3D P2, Point3D P3, CustomEntity unfoldedSurf, bool bAddNotches, double dTolerance, bool bAnalysis = false)
        {
            CustomEntity adapObj = null;

            if (P0 !=null && P1!=null && P2!=null && P3!=null)
            {
                Vector3D v1 = new Vector3D(P0, P1);
                Vector3D v2 = new Vector3D(P1, P2);

                Vector3D v3 = Vector3D.Cross(v1, v2);
                v3.Normalize();

                CompositeCurve lp;

                // For a quad lying in the surface plane, both branches give a loop whose normal
                // points along -AxisZ. The points are kept in order when their normal is not
                // AxisZ, and reversed when it is.
                if (DistanceTo(v3, unfoldedSurf.PlanarPlane.AxisZ) > dTolerance)
                {
                     lp= CustomLib2D.CreateCompositeCurve(new List<ICurve>()
                    {
                        new Line(P0,P1),
                        new Line(P1,P2),
                        new Line(P2,P3),
                        new Line(P3,P0)
                    });
                }
                else
                {
                    lp= CustomLib2D.CreateCompositeCurve(new List<ICurve>()
                    {
                        new Line(P0,P3),
                        new Line(P3,P2),
                        new Line(P2,P1),
                        new Line(P1,P0)
                    }); ;
                }
                adapObj = Trim(unfoldedSurf, lp, false, null, bAnalysis, true);
            }

            return adapObj;
        }

        /// <summary>
        /// Cuts unfoldedSurf with the quad P0–P3. Without adaptation the quad is used as given.
        /// With adaptation it is narrowed to the extent of the surface's outer edges. Orientation
        /// tests use the class-level _dTolerance, not a parameter.
        /// </summary>
        public static CustomEntity CutSurface(Point3D P0, Point3D P1, Point3D P2, Point3D P3, CustomEntity unfoldedSurf, bool bAdaptToSurface, bool bAnalyse = false)
        {
            CustomEntity adapObj = null;
            if (unfoldedSurf != null && P0 != null && P1 != null && P2 != null && P3 != null)
            {
                var v1 = new Vector3D(P0, P1);
                var v2 = new Vector3D(P1, P2);

                var v3 = Vector3D.Cross(v1, v2);
                v3.Normalize();

                CompositeCurve lp = null;
                if (!bAdaptToSurface)
                {
                    // After the optional P1/P3 swap, the loop P0,P3,P2,P1 has a normal along
                    // +AxisZ in both cases, assuming a coplanar quad.
                    if (DistanceTo(v3, unfoldedSurf.PlanarPlane.AxisZ) < _dTolerance)
                    {
                        Point3D pTmp = P1.Clone() as Point3D;
                        P1 = P3;
                        P3 = pTmp;
                    }

                    lp = CustomLib2D.CreateCompositeCurve(new List<ICurve>()
                    {
                        new Line(P0,P3),
                        new Line(P3,P2),
                        new Line(P2,P1),
                        new Line(P1,P0)
                    });
                }
                else
                {
                    // Here the swap leaves P0,P1,P2,P3 winding about +AxisZ, so P0–P3 and P1–P2
                    // are the quad's opposite sides.
                    if (DistanceTo(v3, unfoldedSurf.PlanarPlane.AxisZ) > _dTolerance)
                    {
                        Point3D pTmp = P1.Clone() as Point3D;
                        P1 = P3;
                        P3 = pTmp;
                    }

                    Vector3D lInter03 = new Vector3D(P3, P0);
                    lInter03.Normalize();

                    // pv0 is the outer-edge point between P0 and P1 that reaches farthest in the
                    // P3→P0 direction; pv1 is the point between P2 and P3 that reaches farthest
                    // the other way.
                    Point3D pv0 = GetMostExteriorPoint2(unfoldedSurf, P0, P1, lInter03);
                    Point3D pv1 = GetMostExteriorPoint2(unfoldedSurf, P2, P3, -1 * lInter03);

                    if (pv0 != null && pv1 != null)
                    {
                        List<ICurve> list = new List<ICurve>();
                        Segment3D s03 = new Segment3D(P0, P3);
                        Segment3D s12 = new Segment3D(P1, P2);
                        // Projecting pv0 and pv1 onto the P0–P3 and P1–P2 sides gives a rectangle
                        // with those sides, cut off at pv0 and pv1.
                        Point3D pv0proj = pv0.ProjectTo(s03);
                        Point3D pv0proj12 = pv0.ProjectTo(s12);

                        Point3D pv1proj = pv1.ProjectTo(s12);
                        Point3D pv1proj03 = pv1.ProjectTo(s03);

                        list.Add(new Line(pv0proj, pv0proj12));
                        list.Add(new Line(pv0proj12, pv1proj));
                        list.Add(new Line(pv1proj, pv1proj03));
                        list.Add(new Line(pv1proj03, pv0proj));
                        lp = CustomLib2D.CreateCompositeCurve(list);
                    }
                }

                // lp remains null when either extreme point could not be found, and the entity is
                // then returned as null without trimming.
                if (lp != null)
                {
                    adapObj = Trim(unfoldedSurf, lp, true, null, bAnalyse, true);
                }
            }

            return adapObj;
        }

        /// <summary>
        /// Finds the ExtEdges vertex between the nearest points to point0 and point1 that lies
        /// farthest from point0 along vX. It returns null for a null or zero vX. If no sub-curve
        /// can be cut out, the midpoint of point0–point1 is used.
        /// </summary>
        private static Point3D GetMostExteriorPoint2(CustomEntity cEnt, Point3D point0, Point3D point1, Vector3D vX)
        {
            Point3D retPoint = null;
            if (vX != null && !vX.IsZero)
            {
                Segment3D lParallelToX = new Segment3D(point0, point0 + vX);

                double t;
                cEnt.ExtEdges.ClosestPointTo(point0, out t);
                Point3D p151023 = cEnt.ExtEdges.PointAt(t);
                cEnt.ExtEdges.ClosestPointTo(point1, out t);
                Point3D p191023 = cEnt.ExtEdges.PointAt(t);
                ICurve subCurve = CustomLib2D.SubCurve(cEnt.ExtEdges, p151023, p191023);
                if (subCurve != null)
                {
                    // The start of the sub-curve is the fallback result when no vertex lies
                    // farther out.
                    retPoint = p151023;
                    var nurb = subCurve.GetNurbsForm();
                    if (nurb.Vertices == null)
                        nurb.Regen(_dTolerance);
                    // 1) Get furthest curve point parallel to X
                    double distance = 0;
                    foreach (var p in nurb.Vertices)
                    {
                        // Distance is measured along the line through point0 parallel to vX. A
                        // vertex counts only when its projection lies on the +vX side, meaning the
                        // normalised offset matches vX within tolerance. Callers pass a unit vX
                        // for this reason.
                        Point3D ppx = p.ProjectTo(lParallelToX);
                        Vector3D p_ppx = new Vector3D(point0, ppx);
                        double d = p_ppx.Length;
                        //Same direction of Vpx
                        p_ppx.Normalize();

                        Vector3D v1 = vX;
                        if (d > distance && DistanceTo(v1, p_ppx) < _dTolerance)
                        {
                            distance = d;
                            retPoint = p;
                        }
                    }
                }
                else
                {
                    retPoint = new Segment3D(point0, point1).MidPoint;
                }
            }
            return retPoint;
        }

        /// <summary>
        /// Collects the contour curves from point0 to point1, in list order. Partial curves are cut
        /// at both points. If point1's curve comes first in the list, the walk wraps around through
        /// the leading curves.
        /// </summary>
        private static List<ICurve> GetEntitiesBetween(Point3D point0, Point3D point1, CompositeCurve cc)
        {
            List<ICurve> curveList = new List<ICurve>();

            if (cc != null && point0 != null && point1 != null)
            {
                ICurve tmpC = null;
                List<ICurve> headList = new List<ICurve>();
                foreach (var c in cc.CurveList)
                {
                    bool bP0 = false, bP1 = false;
                    double param;
                    Point3D point;

                    // A curve whose end point is point0 is not treated as containing point0, so
                    // collection begins on the following curve instead.
                    if (c.EndPoint.DistanceTo(point0) > _dTolerance)
                    {
                        c.Project(point0, out param);
                        point = c.PointAt(param);
                        if (point.DistanceTo(point0) < _dTolerance)
                        {
                            bP0 = true;
                        }
                    }

                    c.Project(point1, out param);
                    point = c.PointAt(param);
                    if (point.DistanceTo(point1) < _dTolerance && !curveList.Contains(c))
                    {
                        bP1 = true;
                    }

                    ICurve subC;
                    // Both points on one curve: the single sub-curve between them is the whole
                    // result.
                    if (bP0 && bP1)
                    {
                        subC = CustomLib2D.SubCurve(c, point0, point1);
                        if (subC != null)
                        {
                            curveList.Add(subC);
                            //done
                            break;
                        }
                    }
                    else
                    {
                        if (bP0)//Is between cur//End
                        {
                            // The curve holding point0 contributes its tail from point0 and starts
                            // collection.
                            subC = CustomLib2D.SubICurve(c, point0);
                            if (subC != null)
                            {
                                curveList.Add(subC);
                            }
                        }
                        else if (bP1)//Cur//Start is between
                        {
                            subC = CustomLib2D.SubCurve(c, point0, point1);
                            if (subC != null)
                            {
                                if (curveList.Count > 0)
                                {
                                    curveList.Add(subC);
                                    //done
                                    break;
                                }
                                else
                                {
                                    // point1 was reached before point0, so its piece is held in
                                    // tmpC and appended after wrapping round.
                                    tmpC = subC;
                                }
                            }
                        }
                        else if (curveList.Count > 0)
                        {
                            curveList.Add(c);
                        }
                        else if (tmpC == null)
                        {
                            // Curves before both points are kept in headList so they can be
                            // appended after the tail of the contour when the range wraps.
                            headList.Add(c);
                        }
                    }
                }

                //missing points
                if (tmpC != null && curveList.Count > 0)
                {
                    // Wrap-around case, for curves A, B, C, D with point1 on B and point0 on C.
                    // The result is C's tail, then D, then A, then B's piece. A bridging line is
                    // inserted where consecutive pieces are more than _dTolerance apart.
                    curveList.AddRange(headList);
                    if (tmpC.StartPoint.DistanceTo(curveList.Last().EndPoint) > _dTolerance)
                    {
                        curveList.Add(new Line(curveList.Last().EndPoint, tmpC.StartPoint));
                    }
                    curveList.Add(tmpC);
                }
            }

            return curveList;
        }
    }
}
