/*
 * Replaces faces with analytic planar, cylindrical or conical Eyeshot surfaces, trimmed by their
 * boundary contours. ConvertTabulatedToCylindricalOrPlanarSurface works from a tabulated surface's
 * generatrix and directrix. ConvertGenericSurfaceToPlanarOrCylindricalSurface works only from the
 * exterior and interior contours, fitting arcs to find two end rims.
 * CreateCylindricalOrConicalSurfaces sends tabulated and plain generic reference surfaces to
 * converters and otherwise classifies the exterior contour's pieces to derive an axis and a
 * radius. All three methods rely on the shared _dTolerance and the UnfoldSettings.UserMode display
 * tolerance and maximum radius, and the last two copy the reference surface's color onto what they
 * build.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Point = devDept.Geometry.Point3D;

namespace UnfoldFileFormat
{
    public static partial class CustomLib3D
    {
        /// <summary>
        /// Converts a tabulated surface into a planar or cylindrical surface bounded by the given contours.
        /// </summary>
        /// <param name="refSurface">Tabulated surface to convert.</param>
        /// <param name="lContours">Contours bounding the surface.</param>
        /// <returns>The planar or cylindrical surface, or null if it cannot be converted.</returns>
        public static Surface ConvertTabulatedToCylindricalOrPlanarSurface(TabulatedSurf refSurface, List<CompositeCurve> lContours)
        {
            // Stays null unless one of the planar, cylindrical or chord-planar cases below
            // succeeds.
            Surface sTemp = null;
            // A generatrix no longer than the display tolerance gives no usable extrusion
            // direction, so the method returns null.
            if (refSurface != null && lContours != null && lContours.Count > 0 && refSurface.Generatrix.Length > UnfoldSettings.UserMode._dDisplayTolerance)
            {
                Circle cC = null;
                Line lC = null;
                // This copy of the generatrix serves as the cylinder axis direction and as the
                // normal of the projection plane used for arc fitting.
                Vector3D vAx = refSurface.Generatrix.Clone() as Vector3D;
                Plane p;
                List<Plane> lPlanes = new List<Plane>();
                // Only closed contours that are planar within _dTolerance add a plane, so lPlanes
                // can hold fewer entries than lContours.
                foreach (CompositeCurve cTemp in lContours)
                {
                    if (cTemp.IsClosed)
                    {
                        cTemp.IsPlanar(_dTolerance, out p);
                        if (p != null) lPlanes.Add(p);
                    }
                }
                if (lPlanes.Count > 0)
                {
                    //es plano
                    bool bTemp = true;
                    // Pairwise test that every collected plane coincides with every other; the
                    // first mismatch ends both loops. With a single plane the inner loop never
                    // runs and bTemp stays true.
                    for (int i = 0; i < lPlanes.Count; i++)
                    {
                        for (int j = i + 1; j < lPlanes.Count; j++)
                        {
                            if (!AreCoincident(lPlanes[i], lPlanes[j]))
                            {
                                bTemp = false;
                                break;
                            }
                        }
                        if (!bTemp) break;
                    }
                    if (bTemp) //todos los planos contenidos están alineados
                    {
                        List<ICurve> lTemp = new List<ICurve>();
                        foreach (CompositeCurve cTemp in lContours)
                        {
                            lTemp.Add(cTemp);
                        }
                        // Every contour, including any open one that added no plane, bounds the
                        // planar surface built on the first plane.
                        return CreatePlanarSurface(lTemp, lPlanes[0]);
                    }
                }
                // si no es plano, comprobamos directamente que es un arco
                if (refSurface.Directrix.GetType().Name == "Circle")
                {
                    // The test matches the exact runtime type name, so an Arc directrix, whose
                    // name differs, goes to the fitting branch instead.
                    cC = refSurface.Directrix as Circle;
                }
                else
                {
                    //comprobamos si a pesar de todo es un arco
                    Curve cTemp = refSurface.Directrix.GetNurbsForm().Clone() as Curve;
                    CustomLib2D.ConvertToLine(cTemp, 0.1);//esto es dudoso
                    Point pTemp = refSurface.Directrix.StartPoint;
                    // The plane passes through the directrix start and has the generatrix as its
                    // normal, so the projected points form a cross-section of the extrusion.
                    Plane pl = new Plane(pTemp, vAx);
                    List<Point> lPoints = new List<Point>();
                    // Regenerating fills Vertices when they are missing, so the loop below has
                    // tessellated points to project.
                    if (cTemp.Vertices == null) cTemp.Regen(_dTolerance);
                    foreach (Point point in cTemp.Vertices)
                    {
                        // Projecting each vertex removes any component along the generatrix before
                        // the arc fit.
                        lPoints.Add(pl.PointAt(pl.Project(point)));
                    }
                    Arc aTemp;
                    try
                    {
                        // Fits an arc through the first, middle and last projected points; with 9
                        // points the middle one is index 4. If the constructor throws
                        // ArgumentException, the result is treated as no arc.
                        aTemp = new Arc(lPoints.First(), lPoints[lPoints.Count / 2], lPoints.Last(), false);
                    }
                    catch (ArgumentException) //poca cosa
                    {
                        aTemp = null;
                    }
                    // The arc is accepted only if its ends land on the first and last points and
                    // its radius and sweep exceed _dTolerance; intermediate points are not
                    // compared.
                    if (aTemp != null
                        && aTemp.StartPoint.DistanceTo(lPoints.First()) < _dTolerance
                        && aTemp.EndPoint.DistanceTo(lPoints.Last()) < _dTolerance
                        && aTemp.Radius > _dTolerance
                        && aTemp.AngleInDegrees > _dTolerance)
                    {
                        // A radius above the maximum combined with a sweep under one degree is
                        // nearly straight. It is kept as a chord Line, so the result becomes
                        // planar rather than cylindrical.
                        if (aTemp.Radius > UnfoldSettings.UserMode._dMaxRadius && aTemp.AngleInDegrees < 1)
                        {
                            lC = new Line(aTemp.StartPoint, aTemp.EndPoint);
                        }
                        else cC = aTemp;
                    }
                }
                if (cC != null)
                {
                    // The axis segment spans the circle center minus and plus the generatrix,
                    // twice the generatrix length in all.
                    Segment3D s = new Segment3D(cC.Center - vAx, cC.Center + vAx);
                    sTemp = CreateCylindricalSurface(s, cC.Radius, lContours, null, true);
                }
                else if (lC != null)
                {
                    Vector3D vTemp = new Vector3D(lC.StartPoint, lC.EndPoint);
                    // This plane passes through the first contour's start and is spanned by the
                    // chord direction and the generatrix, the flat face swept by a straight
                    // directrix.
                    Plane pTemp = new Plane(lContours[0].StartPoint, vTemp, vAx);
                    List<ICurve> lTemp = new List<ICurve>();
                    foreach (CompositeCurve cTemp in lContours)
                    {
                        lTemp.Add(cTemp);
                    }
                    sTemp = CreatePlanarSurface(lTemp, pTemp);
                }
            }
            return sTemp;
        }

        /// <summary>
        /// Tries to replace a generic surface, described by its exterior contour ccEXT and interior
        /// contours lccINT, with a planar, cylindrical or conical surface. It returns null when
        /// ccEXT is null or no case matches, and it iterates lccINT whenever ccEXT is non-null.
        /// </summary>
        public static Surface ConvertGenericSurfaceToPlanarOrCylindricalSurface(Surface refSurface, CompositeCurve ccEXT, List<CompositeCurve> lccINT)
        {
            CylindricalSurface cCer = null;
            // A looser tolerance, ten times _dTolerance, is used for approximate circle fitting
            // and for comparing the radii of the two rims.
            double dToleranceTemp = _dTolerance * 10;

            if (ccEXT != null)
            {
                //test plano
                if (ccEXT.IsClosed && ccEXT.IsPlanar(0.1, out Plane pPlane))
                {
                    // A closed exterior that is planar within 0.1 makes the whole face planar. The
                    // interior contours are added as holes on that plane without their own
                    // planarity check.
                    List<ICurve> lCurvesTemp = new List<ICurve>();
                    lCurvesTemp.Add(ccEXT);
                    foreach (CompositeCurve cTemp in lccINT)
                    {
                        lCurvesTemp.Add(cTemp);
                    }
                    return CreatePlanarSurface(lCurvesTemp, pPlane);
                }
                // The starting axis comes from a default segment. The longest Line of the exterior
                // replaces it below, and the fitting step requires a nonzero length.
                Vector3D vMainAxis = (Vector3D)new Segment3D();//eje de revolución
                List<ICurve> lNonArc = new List<ICurve>();
                List<Circle> lArcs = new List<Circle>();
                // Special case: the exterior and the single interior contour are each one arc or
                // circle, like the two rims of a band. A plain Circle fails the cast to Arc and is
                // not added, which leaves fewer than two rims.
                if (ccEXT.CurveList.Count == 1 
                    && (ccEXT.CurveList[0].GetType().Name == "Arc" || ccEXT.CurveList[0].GetType().Name == "Circle")
                    && lccINT.Count == 1
                    && lccINT[0].CurveList.Count == 1
                    && (lccINT[0].CurveList[0].GetType().Name == "Arc" || lccINT[0].CurveList[0].GetType().Name == "Circle"))
                {
                    Arc aEXT = ccEXT.CurveList[0] as Arc;
                    Arc aINT = lccINT[0].CurveList[0] as Arc;
                    if (aEXT != null) lArcs.Add(aEXT);
                    if (aINT != null) lArcs.Add(aINT);
                }
                else
                {
                    // Otherwise the exterior pieces are sorted. Arcs and circles are kept as rims,
                    // lines only compete to set the axis direction (the longest one wins), and any
                    // other curve is fitted below.
                    foreach (ICurve cTemp in ccEXT.CurveList)
                    {
                        if (cTemp.GetType().Name == "Arc" || cTemp.GetType().Name == "Circle") lArcs.Add(cTemp as Circle);
                        else if (cTemp.GetType().Name == "Line")
                        {
                            Vector3D vTemp = new Vector3D(cTemp.StartPoint, cTemp.EndPoint);
                            if (vTemp.Length > vMainAxis.Length) vMainAxis = vTemp;
                        }
                        else  lNonArc.Add(cTemp);
                    }
                    if (lArcs.Count > 0)
                    {
                        // When any arc exists, its plane normal overrides the axis taken from
                        // lines.
                        vMainAxis = lArcs[0].Plane.AxisZ;
                    }
                    if (lNonArc.Count > 0 && vMainAxis.Length > 0)
                    {
                        foreach (ICurve curve in lNonArc)
                        {
                            // Each remaining curve is flattened onto a plane normal to the axis
                            // through its start. Its start, projected midpoint and projected end
                            // define a trial arc.
                            Plane p = new Plane(curve.StartPoint, vMainAxis);
                            Point pMid = p.PointAt(p.Project(curve.PointAt(curve.Domain.Mid)));
                            Point pEnd = p.PointAt(p.Project(curve.EndPoint));
                            Arc aTemp;
                            try
                            {
                                aTemp = new Arc(curve.StartPoint, pMid, pEnd, false);
                            }
                            catch (ArgumentException) //poca cosa
                            {
                                aTemp = null;
                            }
                            // The trial arc is kept if it passes the endpoint, radius and sweep
                            // checks. Otherwise an approximate circle is fitted with the looser
                            // tolerance, and a curve that fits neither is dropped.
                            if (aTemp != null
                                && aTemp.StartPoint.DistanceTo(curve.StartPoint) < _dTolerance
                                && aTemp.EndPoint.DistanceTo(pEnd) < _dTolerance
                                && aTemp.Radius > _dTolerance
                                && aTemp.Radius < UnfoldSettings.UserMode._dMaxRadius
                                && aTemp.AngleInDegrees > _dTolerance)
                            {
                                lArcs.Add(aTemp);
                            }
                            else
                            {
                                Circle cTemp = CustomLib2D.GetApproximateCircle(curve, p, dToleranceTemp);
                                if (cTemp != null) 
                                    lArcs.Add(cTemp);
                            }
                        }
                    }
                }
                // definiendo arcos finales, arco de arriba, arco de abajo
                if (lArcs.Count > 2) 
                {
                    // With more than two candidates, the list is reduced to the pair of arcs with
                    // equal radius (within _dTolerance) whose centers lie farthest apart; these
                    // are taken as the two end rims. Arcs whose radius does not exceed dTemp are
                    // skipped as the first member of a pair.
                    double dTemp = _dTolerance;
                    double dDis = 0;
                    List<Circle> lTemp = new List<Circle>();
                    List<int> lNo = new List<int>();
                    for (int i = 0; i < lArcs.Count; i++)
                    {
                        if (lArcs[i].Radius > dTemp)
                        {
                            for (int j = i + 1; j < lArcs.Count; j++)
                            {
                                // lNo records j only when a new farthest pair is chosen, so that
                                // arc cannot be the partner of a later i. Example: radii 5, 5, 8,
                                // 5 with centers at heights 0, 10, 3, 4 pick arcs 1 and 0, 10
                                // apart. If no equal-radius pair exists, lTemp stays empty and
                                // null is returned.
                                if ((Math.Abs(lArcs[i].Radius - lArcs[j].Radius) < _dTolerance) && !lNo.Contains(j))
                                {
                                    double dist = lArcs[j].Center.DistanceTo(lArcs[i].Center);
                                    if (dist > dDis)
                                    {
                                        dDis = dist;
                                        lTemp.Clear();
                                        lTemp.Add(lArcs[j]);
                                        lTemp.Add(lArcs[i]);
                                        lNo.Add(j);
                                    }
                                }
                            }
                        }
                    }
                    lArcs = lTemp;
                }
                // Two rims with equal radius within the looser tolerance give a cylinder whose
                // axis segment joins their centers, trimmed by all contours.
                if (lArcs.Count == 2
                    && Math.Abs(lArcs[0].Radius - lArcs[1].Radius) < dToleranceTemp)
                {
                    //en realidad no necesitamos sacar el eje del cilindro
                    Segment3D sTemp = new Segment3D(lArcs[0].Center, lArcs[1].Center);
                    List<CompositeCurve> lCC = new List<CompositeCurve>();
                    lCC.Add(ccEXT);
                    lCC.AddRange(lccINT);
                    cCer = CreateCylindricalSurface(sTemp, lArcs[0].Radius, lCC, null, true);
                    if (cCer != null && refSurface != null)
                    {
                        cCer.ColorMethod = refSurface.ColorMethod;
                        cCer.Color = refSurface.Color;
                    }
                }
                else if (lArcs.Count == 2 
                    && lArcs[0].Radius < UnfoldSettings.UserMode._dMaxRadius
                    && lArcs[1].Radius < UnfoldSettings.UserMode._dMaxRadius)
                {
                    // Two rims with unequal radii, both below the maximum radius, give a cone
                    // instead.
                    Point pTemp;
                    double dRad_1, dRad_2;
                    Vector3D vAxis;
                    Vector3D vPointer;
                    // The larger-radius arc is the base. Its center is the origin, the axis points
                    // toward the smaller rim, and the vector to its start point fixes the angular
                    // reference.
                    if (lArcs[0].Radius > lArcs[1].Radius) 
                    { 
                        pTemp = lArcs[0].Center;
                        dRad_1 = lArcs[0].Radius;
                        dRad_2 = lArcs[1].Radius;
                        vAxis = new Vector3D(lArcs[0].Center, lArcs[1].Center);
                        vPointer = new Vector3D(pTemp, lArcs[0].StartPoint);
                    }
                    else
                    {
                        pTemp = lArcs[1].Center;
                        dRad_1 = lArcs[1].Radius;
                        dRad_2 = lArcs[0].Radius;
                        vAxis = new Vector3D(lArcs[1].Center, lArcs[0].Center);
                        vPointer = new Vector3D(pTemp, lArcs[1].StartPoint);
                    }
                    // The half-angle comes from the radius drop over the axis length. Radii 10 and
                    // 5 with centers 5 apart give atan(5/5) = π/4.
                    double dAngle = Math.Atan((dRad_1 - dRad_2) / vAxis.Length);
                    List<ICurve> lTemp = new List<ICurve>();
                    lTemp.Add(ccEXT);
                    lTemp.AddRange(lccINT);
                    Surface sTemp = CreateConicalSurface(pTemp, vAxis, vPointer, dRad_1, dAngle, dRad_2, lTemp);
                    // The result is kept only when its runtime type name is exactly
                    // ConicalSurface, and it is then returned through cCer.
                    if (sTemp != null && sTemp.GetType().Name == "ConicalSurface")
                    {
                        cCer = sTemp as CylindricalSurface;
                    }
                    if (cCer != null && refSurface != null)
                    {
                        // The converted face takes the reference surface's color method and color.
                        cCer.ColorMethod = refSurface.ColorMethod;
                        cCer.Color = refSurface.Color;
                    }
                }
            }
            return cCer;
        }
        /// <summary>
        /// Returns a list of zero or one cylinder or cone derived from the exterior contour.
        /// llRemainingContours is assigned a new empty list on every path.
        /// </summary>
        public static List<Surface> CreateCylindricalOrConicalSurfaces(CompositeCurve ccEXT, List<CompositeCurve> lccINT, Surface refSurface,
            ref List<CompositeCurve> intLCCEdges, out List<List<ICurve>> llRemainingContours, List<Plane> lOrthoPlanes, double dTolerance)
        {
            List<Surface> lTemp = new List<Surface>();
            llRemainingContours = new List<List<ICurve>>();
            // Dispatch uses exact runtime type names. A TabulatedSurface or a plain Surface goes
            // to its own converter, and the result is returned at once.
            if (refSurface != null && refSurface.GetType().Name == "TabulatedSurface")
            {
                CylindricalSurface cCer = ConvertTabulatedToCylindricalSurface(refSurface as TabulatedSurface, ccEXT);
                if (cCer != null) lTemp.Add(cCer);
                return lTemp;
            }
            if (refSurface != null && refSurface.GetType().Name == "Surface")
            {
                Surface sTemp = ConvertGenericSurfaceToPlanarOrCylindricalSurface(refSurface, ccEXT, lccINT);
                if (sTemp != null) lTemp.Add(sTemp);
                return lTemp;
            }

            bool bConical = false;
            List<Line> lLines = new List<Line>();
            List<Circle> lCircles = new List<Circle>();
            List<Curve> lRemainingCurves = new List<Curve>();
            List<ICurve> lICurves = new List<ICurve>();
            // Line, Arc and Circle pieces are kept as they are. Other curves are tried in NURBS
            // form first as an arc (45×dTolerance) and then as a line (50×dTolerance); with
            // dTolerance 0.01 these are 0.45 and 0.5. lICurves keeps every piece in the original
            // order for trimming.
            foreach (ICurve curve in ccEXT.CurveList)
            {
                if (curve.GetType().Name == "Line")
                {
                    lICurves.Add(curve as Line);
                    lLines.Add(curve as Line);
                    continue;
                }
                if (curve.GetType().Name == "Arc")
                {
                    lICurves.Add(curve as Arc);
                    lCircles.Add(curve as Arc);
                    continue;
                }
                if (curve.GetType().Name == "Circle")
                {
                    lICurves.Add(curve as Circle);
                    lCircles.Add(curve as Circle);
                    continue;
                }
                // A curve is used directly only when its runtime type name is exactly Curve;
                // otherwise its NURBS form is taken.
                Curve nurbCurve = curve.GetType().Name == "Curve" ? curve as Curve : curve.GetNurbsForm();
                Arc eTemp = CustomLib2D.ConvertToArc(nurbCurve, 45 * dTolerance);
                if (eTemp != null)
                {
                    lICurves.Add(eTemp);
                    lCircles.Add(eTemp);
                    continue;
                }
                Line lineTemp = CustomLib2D.ConvertToLine(nurbCurve, 50 * dTolerance);
                if (lineTemp != null)
                {
                    lICurves.Add(lineTemp);
                    lLines.Add(lineTemp);
                    continue;
                }
                lICurves.Add(nurbCurve);
                lRemainingCurves.Add(nurbCurve);
            }
            Point startPoint; 
            Point pAxis;
            Point pc1, pc2;
            Vector3D vAx;
            Segment3D sAxis;

            // With at least two lines and one circle, the axis comes from the circles. One circle
            // gives its normal at parameter 0. Two circles give the line joining their centers,
            // extended by the full center distance at each end, and radii differing by more than
            // dTolerance mark a cone.
            if (lLines.Count > 1 && lCircles.Count > 0)
            {
                // The first line's start is the reference point whose distance from the axis
                // becomes the radius.
                startPoint = lLines[0].StartPoint.Clone() as Point;//es de fiar
                pc1 = lCircles[0].Center;
                Vector3D vAxis;
                if (lCircles.Count == 1)
                {
                    pc2 = null;
                    vAxis = lCircles[0].NormalAt(0.0);
                    sAxis = new Segment3D(pc1 - vAxis, pc1 + vAxis);
                }
                else
                {
                    pc2 = lCircles[1].Center;
                    vAxis = new Vector3D(pc1, pc2);
                    sAxis = new Segment3D(pc1 - vAxis, pc2 + vAxis);
                    bConical = Math.Abs(lCircles[0].Radius - lCircles[1].Radius) > dTolerance;
                }
                // An axis shorter than the display tolerance yields an empty list.
                if (vAxis.Length < UnfoldSettings.UserMode._dDisplayTolerance) return lTemp;
                vAxis.Normalize();
                vAx = vAxis;
                // pAxis is the start point's projection onto the axis segment.
                pAxis = startPoint.ProjectTo(sAxis);
            }
            else
            {
                //calcular todos los centros de las curvas, y los que den mismo output de vector
                //formarán vector. Tomar el más largo, y que cumpla que no es cero
                if (lLines.Count > 0) startPoint = lLines[0].StartPoint.Clone() as Point;
                else if (lCircles.Count > 0) startPoint = lCircles[0].StartPoint.Clone() as Point;
                else startPoint = ccEXT.StartPoint;
                // Fallback: the axis is searched among the bounding-box midpoints of all pieces.
                List<Point> lAllPoints = new List<Point>();
                foreach (ICurve curveTemp in lICurves)
                {
                    Entity eTemp = curveTemp as Entity;
                    // Regenerating computes the bounding box when it is not yet available.
                    if (eTemp.BoxMin == null)
                    {
                        eTemp.Regen(dTolerance);
                    }
                    lAllPoints.Add(new Segment3D(eTemp.BoxMin, eTemp.BoxMax).MidPoint);
                }
                // This path needs a reference surface; without one, the result is an empty list.
                if (refSurface == null) return lTemp;
                if (refSurface.BoxMin == null)
                {
                    refSurface.Regen(dTolerance);
                }
                // The center of the reference surface's box serves as a point the axis should pass
                // through.
                Point pAxisOrigin = new Segment3D(refSurface.BoxMin, refSurface.BoxMax).MidPoint;
                List<Segment3D> lCenterAxis = new List<Segment3D>();
                // A segment A→B is kept when its direction is parallel or antiparallel, within
                // dTolerance, to the direction from A to the box center. That means B lies on the
                // line through A and the center, and each qualifying pair is added in both orders.
                foreach (Point pA in lAllPoints)
                {
                    if (pA != null)
                    {
                        Vector3D vTemp1 = new Vector3D(pA, pAxisOrigin);
                        vTemp1.Normalize();
                        foreach (Point pB in lAllPoints)
                        {
                            if (pB != null && pA != pB)
                            {
                                Vector3D vTemp2 = new Vector3D(pA, pB);
                                vTemp2.Normalize();
                                if (DistanceTo(vTemp1, vTemp2) < dTolerance ||
                                    DistanceTo(vTemp1, -1 * vTemp2) < dTolerance)
                                {
                                    lCenterAxis.Add(new Segment3D(pA, pB));
                                }
                            }
                        }
                    }
                }
                // The longest qualifying segment becomes the axis; if there is none, the result is
                // an empty list.
                int iTemp = -1;
                double dMaxLength = 0;
                for (int i = 0; i < lCenterAxis.Count; i++)
                {
                    if (lCenterAxis[i].Length > dMaxLength)
                    {
                        dMaxLength = lCenterAxis[i].Length;
                        iTemp = i;
                    }
                }
                if (iTemp < 0) return lTemp;
                //lCenterAxis[iTemp] tiene el eje más alineado con el eje de salida y mayor longitud
                pc1 = lCenterAxis[iTemp].P0;
                pc2 = lCenterAxis[iTemp].P1;
                Vector3D vAxis = new Vector3D(pc1, pc2);
                if (vAxis.Length < dTolerance) return lTemp;
                // The axis segment extends the chosen one by its own length at each end, so
                // centers 10 apart give a segment 30 long.
                sAxis = new Segment3D(pc1 - vAxis, pc2 + vAxis);
                vAxis.Normalize();
                vAx = vAxis;
                pAxis = startPoint.ProjectTo(sAxis);
            }
            // dDist is the radius, the start point's distance from the axis. Values below
            // _dTolerance or above 10,000,000 are rejected.
            double dDist = startPoint.DistanceTo(pAxis);
            if (dDist < _dTolerance || dDist > 10000000) return lTemp;
            Vector3D vStartP = new Vector3D(pAxis, startPoint);
            // The cone path needs bConical, which only the two-circle branch sets, and at least
            // one line.
            if (bConical && lLines.Count > 0)
            {
                Vector3D vOtherAx;
                Segment3D sO, s1;
                Line l1, lO;
                Point[] pInter;
                // The first line is stretched by 1000 times its length at each end, and the axis
                // segment by the same length. This lets their intersection (tolerance 0.0001) be
                // found where the line, taken as a generator, meets the axis outside the original
                // geometry.
                vOtherAx = 1000 * new Vector3D(lLines[0].StartPoint, lLines[0].EndPoint);
                Vector3D vAx2 = vAx.Clone() as Vector3D; vAx2.Length = vOtherAx.Length;
                sO = new Segment3D(lLines[0].StartPoint - vOtherAx, lLines[0].EndPoint + vOtherAx);
                s1 = new Segment3D(pc1 - vAx2, pc2 + vAx2);
                l1 = new Line(s1.P0, s1.P1);
                lO = new Line(sO.P0, sO.P1);
                pInter = CustomLib2D.Intersection(l1, lO, 0.0001);
                if (pInter == null || pInter.Count() == 0) return lTemp;
                // The angle is π minus atan(dDist over the distance from the intersection to pc1).
                // A radius of 3 at distance 3 gives π − π/4 = 3π/4.
                double dAngle = Math.PI - Math.Atan(dDist / pInter[0].DistanceTo(pc1));
                ConicalSurf cs = new ConicalSurf(pAxis, vAx, vStartP, dDist, dAngle, 0);
                if (cs != null)
                {
                    Surface[] s;
                    try
                    {
                        // GetSurface trims the cone with all the pieces. Only a single
                        // ConicalSurface result whose radius is under 10000 is kept, after copying
                        // the color and regenerating it.
                        s = cs.GetSurface(lICurves.ToArray(), false);
                        if (s != null && s.Count() == 1 && s[0].GetType().Name == "ConicalSurface")
                        {
                            ConicalSurface cons = s[0] as ConicalSurface;
                            if (cons.Radius < 10000)
                            {
                                if (refSurface != null)
                                {
                                    s[0].ColorMethod = refSurface.ColorMethod;
                                    s[0].Color = refSurface.Color;
                                }
                                s[0].Regen(dTolerance);
                                lTemp.Add(s[0] as ConicalSurface);
                            }
                        }
                    }
                    catch (IndexOutOfRangeException)
                    {
                        s = null; //poca cosa
                    }
                    catch (OutOfMemoryException)
                    {
                        s = null; //poca cosa
                    }
                }
            }
            else
            {
                //max radius setting control is in CreateCylindricalSurface
                CompositeCurve cc = CustomLib2D.CreateCompositeCurve(lICurves);
                CylindricalSurface cCer = CreateCylindricalSurface(sAxis, dDist, new List<CompositeCurve>() { cc }, null, true);
                if (cCer != null)
                {
                    if (refSurface != null)
                    {
                        cCer.ColorMethod = refSurface.ColorMethod;
                        cCer.Color = refSurface.Color;
                    }
                    lTemp.Add(cCer);
                }
            }

            return lTemp;
        }
    }
}
