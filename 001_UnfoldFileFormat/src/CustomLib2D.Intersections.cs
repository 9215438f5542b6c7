/*
 * Computes intersections between curves, planes and segments, and uses them to join two edge loops
 * of a cylinder, cone or other surface into one closed contour. CreateOneContourForCylinderOrCone
 * cuts curves with planes through IntersectWith and picks among the hits with getNearest. The
 * composite-curve tests all go through Intersection, which hands off to IntersectionNew. The
 * static segWeldLast is read at the start of the welded path and written at its end, so each call
 * seeds the start point of the next. Tolerances come from _dTolerance,
 * UnfoldSettings.UserMode._dTolerance and CustomLib3D._dTolerance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using System.Drawing.Imaging;
namespace UnfoldFileFormat
{
    public static partial class CustomLib2D
    {
        /// <summary>
        /// Builds one closed contour from two loops cc1 and cc2 that lie around the axis segCenter.
        /// With dWeld zero it returns the two loops, aligned where possible, as members of one
        /// composite. Otherwise it opens a gap of arc length dWeld in cc1, finds the matching
        /// stretch of cc2 and closes the loop with two straight lines. It returns null when no
        /// cutting plane can be built or when cc2 misses a cut.
        /// </summary>
        public static CompositeCurve CreateOneContourForCylinderOrCone(CompositeCurve cc1, CompositeCurve cc2, Segment3D segCenter, double dWeld, List<CompositeCurve> lHoles = null)
        {
            double dTol = UnfoldSettings.UserMode._dTolerance;
            if (dWeld == 0)
            {//Cylindrique ou Conique
                // Either conversion may yield null, and the four cases below depend on which of
                // the two loops reads as a circle.
                Circle circle1 = ConvertToCircle(cc1.CurveList, dTol);
                Circle circle2 = ConvertToCircle(cc2.CurveList, dTol);
                List<ICurve> lic = new List<ICurve>();
                // cc1 is not a circle, so its vertices are collected, regenerating any entity that
                // has none yet, and they feed a degree-3 curve unless cc1 is already a single
                // Curve.
                if (circle1 == null)
                {
                    List<Point3D> lvP = new List<Point3D>();
                    foreach (ICurve ic in cc1.CurveList)
                    {
                        Entity e = ic as Entity;
                        if (e.Vertices == null)
                            e.Regen(dTol);
                        lvP.AddRange(e.Vertices);
                    }
                    if (cc1.CurveList.Count == 1 && cc1.CurveList[0].GetType().Name == "Curve")
                    {
                        lic.Add(cc1.CurveList[0]);
                    }
                    else
                        lic.Add(new Curve(3, lvP));
                    // cc2 is not a circle either; it keeps its own curve when it is a single
                    // Curve, otherwise its points are re-ordered to start opposite cc1's start.
                    if (circle2 == null)
                    {
                        if (cc2.CurveList.Count == 1 && cc2.CurveList[0].GetType().Name == "Curve")
                        {
                            lic.Add(cc2.CurveList[0]);
                        }
                        else
                        {
                            //fallait il retourner la courbe à l'envers
                            CustomBoundingBox cb1 = new CustomBoundingBox(cc1.CurveList, null, null, null);
                            // The midpoints of both bounding boxes give the direction from one
                            // loop to the other. cc1's start is projected onto the plane through
                            // cc2's start with that normal, and the nearest cc2 vertex becomes the
                            // new start point.
                            CustomBoundingBox cb2 = new CustomBoundingBox(cc2.CurveList, null, null, null);
                            Point3D p1 = new Segment3D(cb1._pA, cb1._pB).MidPoint;
                            Point3D p2 = new Segment3D(cb2._pA, cb2._pB).MidPoint;
                            Plane ppp = new Plane(cc2.StartPoint, new Vector3D(p1, p2));
                            Point3D p = ppp.PointAt(ppp.Project(cc1.StartPoint));
                            List<Point3D> lv2 = new List<Point3D>();
                            foreach (ICurve ic in cc2.CurveList)
                            {
                                Entity e = ic as Entity;
                                if (e.Vertices == null)
                                    e.Regen(dTol);
                                lv2.AddRange(e.Vertices);
                            }
                            // Starts from 100000 as an upper bound, so if no vertex is closer than
                            // that, index 0 is kept.
                            int iMin = 0;
                            double dMin = 100000;
                            for (int i = 0; i < lv2.Count; i++)
                            {
                                double dd = lv2[i].DistanceTo(p);
                                if (dd < dMin)
                                {
                                    dMin = dd;
                                    iMin = i;
                                }
                            }
                            // Rotates the vertex list so it begins at iMin. For example, five
                            // vertices with iMin 2 give the order 2,3,4,0,1.
                            List<Point3D> lv3 = new List<Point3D>();
                            for (int i = iMin; i < lv2.Count; i++)
                            {
                                lv3.Add(lv2[i]);
                            }
                            for (int i = 0; i < iMin; i++)
                            {
                                lv3.Add(lv2[i]);
                            }
                            lic.Add(new Curve(3, lv3));
                        }
                    }
                    else
                    {
                        // Picks vertices at indices 0, Count/4 and Count/2, for example 0, 10 and
                        // 20 for 40 vertices. Projecting them onto circle2's plane rebuilds
                        // circle2 so that it starts opposite cc1's first vertex.
                        Point3D p0 = lvP[0];
                        Point3D p1 = lvP[lvP.Count / 4];
                        Point3D p2 = lvP[lvP.Count / 2];
                        Point3D p0p = circle2.Plane.PointAt(circle2.Plane.Project(p0));
                        Point3D p1p = circle2.Plane.PointAt(circle2.Plane.Project(p1));
                        Point3D p2p = circle2.Plane.PointAt(circle2.Plane.Project(p2));
                        circle2 = new Circle(p0p, p2p, p1p);
                        lic.Add(circle2);
                    }
                }
                else if (circle2 != null)
                {
                    lic.Add(circle1);
                    // Only a circle2 of the same radius and a similar axis is rebuilt; otherwise
                    // it is added as converted.
                    if (Math.Abs(circle1.Radius - circle2.Radius) < _dTolerance
                        && AreSimilar(circle1.Plane.AxisZ, circle2.Plane.AxisZ))
                    {
                        // The points at parameters 0, 0.25 and 0.5 on circle1, projected onto
                        // circle2's plane, redefine circle2 so that both circles start at matching
                        // positions.
                        Point3D p0 = circle1.PointAt(0);
                        Point3D p1 = circle1.PointAt(0.25);
                        Point3D p2 = circle1.PointAt(0.5);
                        Point3D p0p = circle2.Plane.PointAt(circle2.Plane.Project(p0));
                        Point3D p1p = circle2.Plane.PointAt(circle2.Plane.Project(p1));
                        Point3D p2p = circle2.Plane.PointAt(circle2.Plane.Project(p2));
                        circle2 = new Circle(p0p, p2p, p1p);
                        lic.Add(circle2);
                    }
                    else
                    {
                        lic.Add(circle2);
                    }
                }
                else
                {
                    // Mirrors the first case: cc1 is a circle and cc2 is not, so circle1 is
                    // rebuilt from cc2's vertices and cc2 becomes a degree-3 curve through them.
                    List<Point3D> lv = new List<Point3D>();
                    foreach (ICurve ic in cc2.CurveList)
                    {
                        Entity e = ic as Entity;
                        if (e.Vertices == null)
                            e.Regen(dTol);
                        lv.AddRange(e.Vertices);
                    }
                    Point3D p0 = lv[0];
                    Point3D p1 = lv[lv.Count / 4];
                    Point3D p2 = lv[lv.Count / 2];
                    Point3D p0p = circle1.Plane.PointAt(circle1.Plane.Project(p0));
                    Point3D p1p = circle1.Plane.PointAt(circle1.Plane.Project(p1));
                    Point3D p2p = circle1.Plane.PointAt(circle1.Plane.Project(p2));
                    circle1 = new Circle(p0p, p2p, p1p);
                    lic.Add(circle1);
                    lic.Add(new Curve(3, lv));
                }
                return CreateCompositeCurve(lic);
            }
            else
            {//toutes formes
                double dPc1 = 0;
                double dPc2 = 0;
                double dSCC1May = 0;
                Point3D pr1 = null;

                Vector3D v1 = new Vector3D(segCenter.P0, segCenter.P1);
                // Reuses the previous call's weld only if that segment starts on the current axis
                // line, within dTol.
                if (segWeldLast != null)
                {
                    Point3D pProj = segWeldLast.P0.ProjectTo(segCenter);
                    if (pProj.DistanceTo(segWeldLast.P0) < dTol)
                    {
                        Vector3D vx = new Vector3D(segWeldLast.P0, segWeldLast.P1);
                        // The plane is spanned by the last weld's radial direction and the axis.
                        // Its hit on cc1 nearest the last weld's midpoint becomes the start point
                        // pr1.
                        Plane p = new Plane(pProj, vx, v1);
                        try
                        {
                            Curve cDev = cc1.GetNurbsForm();
                            Point3D[] ltp = IntersectWith(cDev, p, true);
                            if (ltp != null && ltp.Count()>0)
                            {
                                pr1 = getNearest(segWeldLast.MidPoint, ltp.ToList());
                            }
                        }
                        catch (ArgumentOutOfRangeException exc)
                        {
                            
                        }
                    }
                }
                // When the previous weld gives no point, the start comes from the hole search, or
                // from cc1's start point when there are no holes.
                if (pr1 != null)
                {
                    cc1.Project(pr1, out dPc1);
                }
                else if(lHoles!=null && lHoles.Count>0)
                {
                    //début à 0 recherche du premier point possible
                    double dl = 0;
                    // Walks along cc1 in steps of one sixteenth of its length. The walk stops at
                    // the first point whose line along the axis crosses none of the holes.
                    double d100 = cc1.Length() / 16;
                    while(dl<cc1.Length())
                    {
                        bool bLigneOK = false;
                        cc1.GetParamFromLength(dl, ref dPc1);
                        pr1 = cc1.PointAt(dPc1);
                        // v1 still spans the full axis segment here, so the line runs from one
                        // axis length behind pr1 to two ahead of it.
                        Line line = new Line(pr1 - v1, pr1 + 2 * v1);//La ligne est toutes les lignes croisant le point...on peut encore faire mieux
                        for (int i=0;i<lHoles.Count;i++)
                        {
                            Point3D[] ip = Intersection(line, lHoles[i], 0.0001);//pb de précision dans les jonctions d'intersection
                            if (ip != null)
                            {//point pas bon lHole[i] à passer à true et sortie de la boucle for
                                bLigneOK = true;
                                break;
                            }
                        }
                        // bLigneOK is true when a hole was hit. If every step hits, the loop ends
                        // with pr1 at the last point tested.
                        if(!bLigneOK)
                        {
                            //Pour ne prendre que le premier point ou l'on peut passer
                            break;
                        }
                        dl += d100;
                    }
                }
                else
                {
                    pr1 = cc1.StartPoint.Clone() as Point3D;
                    cc1.Project(pr1, out dPc1);
                }
                cc1.GetLengthFromParam(dPc1, ref dSCC1May);
                // The gap end lies dWeld before pr1 along cc1 and wraps to the end when pr1 is too
                // close to the start. With length 100 and dWeld 5, pr1 at 30 gives 25 and pr1 at 3
                // gives 95.
                cc1.GetParamFromLength(dSCC1May > dWeld ? dSCC1May - dWeld : cc1.Length() - dWeld, ref dPc2);
                Point3D pr2F = cc1.PointAt(dPc2);
                ICurve eSubA = SubCurve(cc1, pr1, pr2F, dTol);
                Point3D pCenter = eSubA.StartPoint.ProjectTo(segCenter);

                // The radial direction must be taken from eSubA's actual start, because pr1
                // depends on which of the branches above chose it.
                v1 = new Vector3D(pCenter, eSubA.StartPoint);//Très important, v1 peut bouger en fonction du point pris sur la courbe pCenter.
                Vector3D vCenter = new Vector3D(segCenter.P0, segCenter.P1);
                v1.Normalize();
                vCenter.Normalize();
                Plane plane01;
                Plane plane02;
                Vector3D v2;
                // The radial direction must be non-zero and not parallel to the axis, or the cross
                // product gives no tangent direction and the method returns null.
                if(!vCenter.IsZero && CustomLib3D.DistanceTo(v1, vCenter)>dTol && CustomLib3D.DistanceTo(v1, -1*vCenter)>dTol)
                {
                    v2 = Vector3D.Cross(v1, vCenter);
                    // Both planes contain the axis direction and the tangent v2, so their normals
                    // point along the radial direction, one through each end of eSubA.
                    plane01 = new Plane(eSubA.StartPoint, v2, vCenter);
                    plane02 = new Plane(eSubA.EndPoint, v2, vCenter);
                }
                else
                {
                    return null;
                }
                Point3D[] lp1 = null;
                Point3D[] lp2 = null;
                try
                {
                    // A failure inside the cut leaves lp1 or lp2 null, and that is handled by the
                    // null return below.
                    Curve cLoft = cc2.GetNurbsForm();
                    lp1 = IntersectWith(cLoft, plane01, true);
                    lp2 = IntersectWith(cLoft, plane02, true);
                }
                catch (ArgumentOutOfRangeException exc)
                {

                }

                if (lp1 == null || lp1.Count() == 0 || lp2 == null || lp2.Count() == 0)
                {
                    return null;
                }
                // Among the plane hits on cc2, those nearest eSubA's ends are kept. eSubB runs
                // from the hit at A's end to the hit at A's start, so the pieces can chain.
                Point3D lp1n = getNearest(eSubA.StartPoint, lp1.ToList());
                Point3D lp2n = getNearest(eSubA.EndPoint, lp2.ToList());
                ICurve eSubB = SubCurve(cc2, lp2n, lp1n, dTol);
                // A piece shorter than ten weld widths is rebuilt with its end points swapped.
                if (eSubA.Length() < 10 * dWeld)
                    eSubA = SubCurve(cc1, pr2F, pr1, dTol);
                if (eSubB.Length() < 10 * dWeld)
                    eSubB = SubCurve(cc2, lp1n, lp2n, dTol);
                List<ICurve> lc = new List<ICurve>();

                lc.Add(eSubA);
                // The order A, connecting line, B, connecting line closes the loop end to end.
                lc.Add(new Line(eSubA.EndPoint, eSubB.StartPoint));
                lc.Add(eSubB);
                lc.Add(new Line(eSubB.EndPoint, eSubA.StartPoint));
                // The radial segment from the axis to this contour's start is kept for the next
                // call.
                segWeldLast = new Segment3D(eSubA.StartPoint.ProjectTo(segCenter), eSubA.StartPoint);
                return CreateCompositeCurve(lc);
            }
        }
        /// <summary>
        /// Returns a copy of the point nearest pRef. It returns null for an empty list or when
        /// every point is at least 1,000,000 away.
        /// </summary>
        public static Point3D getNearest(Point3D pRef, List<Point3D> lpVertices)
        {
            Point3D p = null;
            double dd;
            double dMin = 1000000;
            foreach (Point3D pp in lpVertices)
            {
                dd = pp.DistanceTo(pRef);
                if (dd < dMin)
                {
                    dMin = dd;
                    p = pp.Clone() as Point3D;
                }
            }
            return p;
        }
        /// <summary>
        /// Returns the midpoint of the bounding-box diagonal, regenerating the curve first when it
        /// has no box yet. A null curve gives null.
        /// </summary>
        public static Point3D GetBaryCenter(CompositeCurve cc)
        {
            Point3D p0 = null;
            if(cc!=null)
            {
                if(cc.BoxMax==null)
                {
                    cc.Regen(UnfoldSettings.UserMode._dTolerance);
                }
                Segment3D s = new Segment3D(cc.BoxMin, cc.BoxMax);
                p0 = s.MidPoint;
            }
            return p0;
        }
        /// <summary>
        /// Returns up to three lines through the center of the CustomBoundingBox, one along each of
        /// its axes whose box size exceeds _dTolerance, so a flat box gives two lines.
        /// </summary>
        public static List<Line> GetBaryCenterLines(CompositeCurve cc)
        {
            List<Line> seg = new List<Line>();
            if (cc != null)
            {
                CustomBoundingBox cb = new CustomBoundingBox(cc.CurveList,null,null,null);
                if (cb._pA != null && cb._pB != null)
                {
                    Segment3D s = new Segment3D(cb._pA, cb._pB);
                    Point3D p0 = s.MidPoint;

                    double d05 = 0.5;
                    // With the ±0.5 factors, each line is as long as its axis vector and centred
                    // on the midpoint.
                    if (cb._dBoxSizeX > _dTolerance)
                    {
                        seg.Add(new Line(p0 - cb._vX * d05,p0 + cb._vX * d05));
                    }
                    if (cb._dBoxSizeY > _dTolerance)
                    {
                        seg.Add(new Line(p0 - cb._vY * d05, p0 + cb._vY * d05));
                    }
                    if (cb._dBoxSizeZ > _dTolerance)
                    {
                        seg.Add(new Line(p0 - cb._vZ * d05, p0 + cb._vZ * d05));
                    }
                }
            }
            return seg;
        }
        /// <summary>
        /// Returns true only when one pair of member curves meets in more than one point, such as
        /// an overlap; single crossings never count.
        /// </summary>
        public static bool IntersectionCompositeCurve(CompositeCurve cc1, CompositeCurve cc2, double dTolerance_10_4 = 0.0001)
        {
            if (cc1 != null && cc2 != null)
            {
                foreach (var c1 in cc1.CurveList)
                {
                    foreach (var c2 in cc2.CurveList)
                    {
                        Point3D[] p = Intersection(c1, c2, dTolerance_10_4);
                        if (p != null && p.Count() > 1)
                            return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Unlike IntersectionCompositeCurve, this adds up the points over all pairs. Two pairs
        /// crossing once each give 2 and return true.
        /// </summary>
        public static bool IntersectionCompositeCurveNew(CompositeCurve cc1, CompositeCurve cc2, double dTolerance_10_4 = 0.0001)
        {
            if (cc1 != null && cc2 != null)
            {
                int iCpt = 0;//Remplace le double test par un seul test de réussi
                foreach (var c1 in cc1.CurveList)
                {
                    foreach (var c2 in cc2.CurveList)
                    {
                        Point3D[] p = Intersection(c1, c2, dTolerance_10_4);
                        if (p != null && p.Count() > 0)//JIRA 51
                        {
                            iCpt += p.Count();

                            if (iCpt > 1)
                                return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// For each pair of members meeting in two or more points, it adds one line spanning those
        /// points, built by MaximizeSeg.
        /// </summary>
        public static List<ICurve> IntersectionCompositeCurveAdv(CompositeCurve cc1, CompositeCurve cc2, double dTolerance_10_4 = 0.0001)
        {
            List<ICurve> lic = new List<ICurve>();
            if (cc1 != null && cc2 != null)
            {
                foreach (var c1 in cc1.CurveList)
                {
                    foreach (var c2 in cc2.CurveList)
                    {
                        Point3D[] p = Intersection(c1, c2, dTolerance_10_4);
                        if (p != null && p.Count() > 1)
                        {
                            Segment3D seg = MaximizeSeg(p.ToList());
                            lic.Add(new Line(seg.P0, seg.P1));
                        }
                    }
                }
            }
            return lic;
        }
        /// <summary>
        /// Forwards to IntersectionNew, so both names give the same result.
        /// </summary>
        public static Point3D[] Intersection(ICurve curve0,ICurve curve1, double dTolerance_10_4 = 0.0001)
        {
            Point3D[] lpPoints = IntersectionNew(curve0, curve1, dTolerance_10_4);
            return lpPoints;
        }
        /// <summary>
        /// Returns null for non-entities and for no hits, never an empty array. Vertices are
        /// regenerated first because the path taken depends on their count.
        /// </summary>
        public static Point3D[] IntersectionNew(ICurve curve0, ICurve curve1, double dTolerance_10_4 = 0.0001)
        {
            Point3D[] lpPoints = null;
            Entity e0 = curve0 as Entity;
            Entity e1 = curve1 as Entity;
            if (e0 == null || e1 == null)
                return lpPoints;
            if (e0.Vertices == null)
                e0.Regen(_dTolerance);
            if (e1.Vertices == null)
                e1.Regen(_dTolerance);
            // Two entities with exactly two vertices each are treated as straight segments between
            // their start and end points.
            if (e0.Vertices.Count() == 2 && e1.Vertices.Count() == 2)
            {
                Segment3D s0 = new Segment3D(curve0.StartPoint, curve0.EndPoint);
                lpPoints = IntersectWith(s0, new Segment3D(curve1.StartPoint, curve1.EndPoint), false, dTolerance_10_4);
            }
            else
            {
                bool bCircles = false;
                // Two circles or arcs that share center, radius and axis, with the axis the same
                // or flipped, return ci0's start and end points. Any other pair of circles or arcs
                // is left with no points.
                if (curve0.GetType().Name == "Circle" || curve0.GetType().Name == "Arc")
                {
                    if (curve1.GetType().Name == "Circle" || curve1.GetType().Name == "Arc")
                    {
                        bCircles = true;
                        Circle ci0 = curve0 as Circle;
                        Circle ci1 = curve1 as Circle;
                        if (ci0.Center.DistanceTo(ci1.Center) < _dTolerance
                            && Math.Abs(ci0.Radius - ci1.Radius) < _dTolerance
                            && CustomLib3D.AreSimilarOrOp(ci0.Plane.AxisZ, ci1.Plane.AxisZ))
                        {
                            lpPoints = new Point3D[2] { ci0.StartPoint, ci0.EndPoint };
                        }
                    }
                }
                if (!bCircles)
                {
                    // Requested tolerances below 0.1 are replaced by ten times _dTolerance. The
                    // default 0.0001 is therefore never passed on, while 0.5 would be.
                    double d1 = dTolerance_10_4;
                    if (dTolerance_10_4 < 0.1)
                        d1 = 10 * _dTolerance;
                    lpPoints = Curve.Intersection(curve0, curve1, d1);//J99
                }
            }
            if (lpPoints != null && lpPoints.Count() == 0)
                lpPoints = null;
            return lpPoints;
        }
        /// <summary>
        /// For a Line perpendicular to the plane it first tries the segment helper, crossing the
        /// line with a segment along the plane's X axis. That segment is centred on the line's
        /// point nearest the plane origin.
        /// </summary>
        public static Point3D[] IntersectWith(ICurve curve, Plane cutPlane, bool bAddStartIntersection =false)
        {
            Point3D[] p = null;
            if(curve!=null && cutPlane!=null)
            {
                if(curve.GetType().Name == "Line")
                {
                    Vector3D vecLine = new Vector3D(curve.StartPoint, curve.EndPoint);
                    vecLine.Normalize();
                    if (CustomLib3D.AreSimilarOrOp(vecLine, cutPlane.AxisZ))
                    {
                        Segment3D s = new Segment3D(curve.StartPoint, curve.EndPoint);
                        Vector3D v = cutPlane.AxisX.Clone() as Vector3D;
                        vecLine.Length = 100000;

                        Point3D p0 = cutPlane.Origin.ProjectTo(s);
                        Segment3D s0 = new Segment3D(p0 - v, p0 + v);
                        p = IntersectWith(s, s0);
                    }
                }
                // Other curves, and lines for which the segment helper finds nothing, are cut
                // through their NURBS form.
                if(p==null)
                {
                    p = IntersectWith(curve.GetNurbsForm(), cutPlane, bAddStartIntersection);
                }
            }
            return p;
        }
        /// <summary>
        /// Cuts with CustomLib3D._dTolerance rather than the caller's setting.
        /// </summary>
        public static Point3D[] IntersectWith(Curve curve, Plane cutPlane, bool bAddStartIntersection = false)
        {
            Point3D[] p = null;
            if (curve != null && cutPlane != null)
            {
                double dTol = CustomLib3D._dTolerance;
                p = curve.IntersectWith(cutPlane, dTol);
                if (bAddStartIntersection)
                {
                    // With bAddStartIntersection set, a single hit is paired with the curve's
                    // start point, so callers that pick the nearest hit also see the start.
                    if (p != null && p.Count() == 1)
                    {
                        p = new Point3D[] { p[0],curve.StartPoint };
                    }
                }
            }
            return p;
        }
        /// <summary>
        /// Forwards to IntersectWithSub with the same flag and tolerance.
        /// </summary>
        public static Point3D[] IntersectWith(Segment3D segA, Segment3D segB, bool bVerify=false, double dTolerance_10_4 =0.0001)
        {
            Point3D[] lp = IntersectWithSub(segA, segB, bVerify, dTolerance_10_4);
            return lp;
        }
    }
}
