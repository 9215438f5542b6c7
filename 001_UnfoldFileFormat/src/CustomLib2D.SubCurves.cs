/*
 * Turns drawing entities into closed contour curves and cuts pieces out of curves between two
 * points. getContours sorts entities by their exact runtime type name and sends loose lines and
 * arcs through ExtractLoops3D to join them into loops. It then keeps only the results that
 * IsClosedCurve accepts. The SubCurve overloads pick a piece either by walking the curve's
 * tessellation vertices or by projecting the points to curve parameters. When the start lies past
 * the end, the piece wraps through the curve's seam and is built from two halves joined into one
 * curve. The Circle helpers collapse one arc, or a chain of matching arcs, into a full circle.
 */
using System;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using devDept.Geometry;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.IO.Ports;
using System.Xml.Schema;
using UnfoldSettings;

namespace UnfoldFileFormat
{
    public static partial class CustomLib2D
    {
        /// <summary>
        /// Returns closed curves only. Circles become composite curves, linear paths and composite
        /// curves pass through as clones, and lines and arcs are pooled so they can be chained into
        /// loops afterwards. Any entity whose color name equals ColorIntPart is skipped, and types
        /// other than these five are ignored.
        /// </summary>
        public static List<ICurve> getContours(List<Entity> entities, Vector3D vObjectDepthDirection, String ColorIntPart = null)
        {
            // Set once any line or arc is kept; loop extraction runs only in that case.
            bool bReadArc = false;
            List<ICurve> lConvertedCurve = new List<ICurve>(); //CompositeCurve or LinearPath: if closed will be used as contour for the sheet
            List<ICurve> lArcLineCurves = new List<ICurve>();
            foreach (Entity entity in entities)
            {
                // Matching is on the exact runtime type name, so a subclass of a listed entity
                // type falls to the default branch and is dropped.
                switch (((entity as Entity)).GetType().Name)
                {
                    case "Circle":
                        Circle circle = entity.Clone() as Circle;
                        if (ColorIntPart != null) //to not include centerline when create sheet contour.
                        {
                            Color color = circle.Color;
                            if (color.Name.Equals(ColorIntPart)) continue;
                        }
                        lConvertedCurve.Add(CreateCompositeCurve(circle));
                        break;
                    case "Line":
                        Line line = entity.Clone() as Line;
                        if (ColorIntPart != null)
                        {
                            Color color = line.Color;
                            if (color.Name.Equals(ColorIntPart)) continue;
                        }
                        lArcLineCurves.Add(line);
                        bReadArc = true;
                        break;
                    case "Arc":
                        Arc arc = entity.Clone() as Arc;
                        if (ColorIntPart != null)
                        {
                            Color color = arc.Color;
                            if (color.Name.Equals(ColorIntPart)) continue;
                        }
                        lArcLineCurves.Add(arc);
                        bReadArc = true;
                        break;
                    case "LinearPath":
                        LinearPath linearPath = entity.Clone() as LinearPath;
                        if (ColorIntPart != null)
                        {
                            Color color = linearPath.Color;
                            if (color.Name.Equals(ColorIntPart)) continue;
                        }
                        lConvertedCurve.Add(linearPath);
                        break;
                    case "CompositeCurve":
                        CompositeCurve compositeCurve = entity.Clone() as CompositeCurve;
                        if (ColorIntPart != null)
                        {
                            if (compositeCurve.Color.Name.Equals(ColorIntPart)) continue;
                        }
                        lConvertedCurve.Add(compositeCurve);
                        break;
                    default:
                        break;
                }
            }
            if (bReadArc)
            {
                List<CompositeCurve> lALToBeRemove = new List<CompositeCurve>();
                CompositeCurve curveOut;
                lALToBeRemove = new List<CompositeCurve>();
                // Joins the pooled lines and arcs into composite curves; both curveOut and the
                // extra loops in lALToBeRemove are kept here.
                ExtractLoops3D(lArcLineCurves, out curveOut, out lALToBeRemove, false, false, true, true, false, true);
                lConvertedCurve.Add(curveOut);
                lConvertedCurve.AddRange(lALToBeRemove);
            }
            List<ICurve> lReturned = new List<ICurve>();
            // The closed test drops open paths from the input and any chains the extraction left
            // open.
            foreach (ICurve ic in lConvertedCurve) if (CustomLib2D.IsClosedCurve(ic)) lReturned.Add(ic);
            return lReturned;
            }     

        /// <summary>
        /// Create the part of refCurve between pStart and pEnd from its vertices
        /// </summary>
        /// <param name="refCurve"></param>
        /// <param name="pStart"></param>
        /// <param name="pEnd"></param>
        /// <param name="dTolerance"></param>
        /// <returns></returns>
        public static ICurve SubCurve(Entity refCurve, Point3D pStart, Point3D pEnd, double dTolerance)
        {
            ICurve returnedCurve = null;
            if (refCurve != null) 
            {
                // The piece is built from the tessellation vertices, so they are generated on
                // demand with the given tolerance.
                if (refCurve.Vertices == null) refCurve.Regen(dTolerance);
                int indexStart = -1; 
                int indexEnd = -1;
                // Distance sentinels for the nearest-vertex search; on ties the first vertex found
                // wins.
                double dFoundStart = 100000; 
                double dFoundEnd = 100000; 
                for (int i = 0; i < refCurve.Vertices.Count(); i++)
                {
                    double dTemp = refCurve.Vertices[i].DistanceTo(pStart);
                    if (dTemp < dFoundStart)
                    {
                        dFoundStart = dTemp;
                        indexStart = i;
                    }
                    dTemp = refCurve.Vertices[i].DistanceTo(pEnd);
                    if (dTemp < dFoundEnd)
                    {
                        dFoundEnd = dTemp;
                        indexEnd = i;
                    }
                }
                List<Point3D> lPoints = new List<Point3D>();
                lPoints.Add(pStart);
                // Equal indices mean both points are nearest the same vertex. The walk then goes
                // all the way around, from the vertex after it to the end and back from vertex 0
                // to just before it.
                if (indexStart == indexEnd)
                {
                    for (int i = indexStart + 1; i < refCurve.Vertices.Count(); i++) lPoints.Add(refCurve.Vertices[i]);
                    for (int i = 0; i < indexEnd; i++) lPoints.Add(refCurve.Vertices[i]);
                }
                else if (indexEnd < indexStart)
                {
                    // When the start is nearest the last vertex and the end nearest the first,
                    // vertices 0 up to the second-to-last are used in order. Any other backward
                    // pair wraps through the seam: with 10 vertices, start 7 and end 2 gives
                    // pStart, v8, v9, v0, v1, pEnd.
                    if (indexStart == refCurve.Vertices.Count() - 1 && indexEnd ==0) for (int i = indexEnd; i < indexStart; i++) lPoints.Add(refCurve.Vertices[i]);
                    else
                    {
                        for (int i = indexStart + 1; i < refCurve.Vertices.Count(); i++) lPoints.Add(refCurve.Vertices[i]);
                        for (int i = 0; i < indexEnd; i++) lPoints.Add(refCurve.Vertices[i]);
                    }
                }
                else
                    for (int i = indexStart + 1; i < indexEnd; i++) lPoints.Add(refCurve.Vertices[i]);
                lPoints.Add(pEnd);
                // The points are fitted with a degree-3 curve (of lower degree when there are
                // fewer than four), so pStart and pEnd are always its exact endpoints.
                devDept.Eyeshot.Entities.Curve cCurr = new devDept.Eyeshot.Entities.Curve(Math.Min(2 + 1, lPoints.Count - 1), lPoints);
                // When ConvertToArc returns an arc for the fitted curve at tolerance 0.05, that
                // arc is returned; otherwise the spline itself is returned.
                devDept.Eyeshot.Entities.Arc arcc = ConvertToArc(cCurr, 0.05);
                if (arcc != null) returnedCurve = arcc; else returnedCurve = cCurr;
            }
            return returnedCurve;
        }

        /// <summary>
        /// Create the part of refCurve between pStart and pEnd
        /// </summary>
        /// <param name="refCurve"></param>
        /// <param name="pStart"></param>
        /// <param name="pEnd"></param>
        /// <returns></returns>
        public static ICurve SubCurve(ICurve refCurve, Point3D pStart, Point3D pEnd)
        {
            ICurve returnedCurve = null;
            if (refCurve != null)
            {
                // An open curve with coincident points yields a zero-length line at pStart. A
                // closed curve goes on to the parameter-based cut.
                if (!refCurve.IsClosed && pStart.DistanceTo(pEnd) < _dTolerance) return new Line(pStart, pStart);
                if ((refCurve as Entity).GetType().Name == "CompositeCurve")
                {
                    CompositeCurve compositeCurve = refCurve as CompositeCurve;
                    double dPStart, dPEnd;
                    // Both points are mapped to curve parameters. A start parameter above the end
                    // one means the piece crosses the seam between EndPoint and StartPoint.
                    compositeCurve.Project(pStart, out dPStart);
                    compositeCurve.Project(pEnd, out dPEnd);
                    if (dPStart > dPEnd)
                    {
                        ICurve cc = null, cc2 = null;
                        compositeCurve.SubCurve(pStart, compositeCurve.EndPoint, out cc);
                        compositeCurve.SubCurve(compositeCurve.StartPoint, pEnd, out cc2);
                        // If either half cannot be cut, the call is repeated with the points
                        // swapped. That call takes the forward branch and returns the
                        // complementary piece, running from pEnd to pStart.
                        if (cc == null || cc2 == null) return SubCurve(refCurve, pEnd, pStart);
                        List<ICurve> ccurves = new List<ICurve>();
                        // Nested composites are flattened so the joined curve holds only their
                        // member segments, tail half first and then head half.
                        if ((cc as Entity).GetType().Name == "CompositeCurve") ccurves.AddRange((cc as CompositeCurve).CurveList); else ccurves.Add(cc);
                        if ((cc2 as Entity).GetType().Name == "CompositeCurve") ccurves.AddRange((cc2 as CompositeCurve).CurveList); else ccurves.Add(cc2);
                        returnedCurve = CreateCompositeCurve(ccurves);
                    }
                    else compositeCurve.SubCurve(pStart, pEnd, out returnedCurve);
                }
                else
                {
                    // A Curve is used as it is; any other curve type is handled through its NURBS
                    // form.
                    devDept.Eyeshot.Entities.Curve cCurr = (refCurve as Entity).GetType().Name == "Curve" ? refCurve as devDept.Eyeshot.Entities.Curve : refCurve.GetNurbsForm();
                    double dPStart, dPEnd;
                    cCurr.Project(pStart, out dPStart);
                    cCurr.Project(pEnd, out dPEnd);
                    // The on-curve projections replace the input points, so the cut uses exact
                    // points on the curve.
                    Point3D pStratP = cCurr.PointAt(dPStart), pEndP = cCurr.PointAt(dPEnd);
                    double dCCStart, dCCEnd;
                    cCurr.Project(cCurr.StartPoint, out dCCStart); cCurr.Project(cCurr.EndPoint, out dCCEnd);
                    // Equal parameters also take the two-piece wrap path rather than the library
                    // cut.
                    if (dPStart >= dPEnd)
                    {
                        {
                            ICurve cc1 = SubCurveSub(cCurr, pStratP, cCurr.EndPoint);
                            ICurve cc2 = SubCurveSub(cCurr, cCurr.StartPoint, pEndP);
                            // One missing piece is tolerated; the result is then the other piece
                            // alone.
                            if (cc1 == null && cc2 == null) return null;
                            List<ICurve> ccurves = new List<ICurve>();
                            if (cc1 != null) ccurves.Add(cc1);
                            if (cc2 != null) ccurves.Add(cc2);
                            CompositeCurve ccurve = CreateCompositeCurve(ccurves);
                            // The joined pieces are regenerated and returned as a single NURBS
                            // curve.
                            if (ccurve != null) { ccurve.Regen(_dTolerance); returnedCurve = ccurve.GetNurbsForm(); }
                        }
                    }
                    else cCurr.SubCurve(pStratP, pEndP, out returnedCurve);
                }

            }
            return returnedCurve;
        }

        /// <summary>
        /// Fits a degree-3 (or lower) curve through the tessellation vertices from the one nearest
        /// pStart to the one nearest pEnd. It walks forward and wraps past the last vertex to
        /// vertex 0 when needed. pStart and pEnd are added only when farther than _dTolerance from
        /// their nearest vertex. With 8 vertices, start 5 and end 2 gives v5, v6, v7, v0, v1, v2,
        /// while start 2 and end 5 gives v2 to v5.
        /// </summary>
        private static devDept.Eyeshot.Entities.Curve SubCurveSub(devDept.Eyeshot.Entities.Curve refCurve, Point3D pStart, Point3D pEnd)
        {
            devDept.Eyeshot.Entities.Curve returnedCurve = null;
            if (refCurve != null)
            {
                // Closed here means the endpoints coincide within _dTolerance; it matters only
                // when pEnd sits on the start point.
                bool bIsClosed = refCurve.StartPoint.DistanceTo(refCurve.EndPoint) < _dTolerance;
                if (refCurve.Vertices == null) refCurve.Regen(_dTolerance);
                List<Point3D> lCurrPoints = new List<Point3D>();
                double dFoundStart = 100000; double dFoundEnd = 10000;
                int indexStart = 0; int indexEnd = 0;
                for (int i = 0; i < refCurve.Vertices.Count(); i++)
                {
                    double dTemp = refCurve.Vertices[i].DistanceTo(pStart);
                    if (dTemp < dFoundStart)
                    {
                        dFoundStart = dTemp;
                        indexStart = i;
                    }
                    dTemp = refCurve.Vertices[i].DistanceTo(pEnd);
                    if (dTemp < dFoundEnd)
                    {
                        dFoundEnd = dTemp;
                        indexEnd = i;
                    }
                }
                if (dFoundStart > _dTolerance) lCurrPoints.Add(pStart);
                // On a closed curve the start point is also the last vertex. The tie-breaking
                // search would pick vertex 0, so pointing indexEnd at the last vertex ends the
                // walk at the seam instead of wrapping.
                if (bIsClosed && pEnd.DistanceTo(refCurve.StartPoint) < _dTolerance) indexEnd = refCurve.Vertices.Count() - 1;
                for (int i = indexStart; i < refCurve.Vertices.Count(); i++)
                {
                    lCurrPoints.Add(refCurve.Vertices[i]);
                    // Reaching indexEnd sets it to -1, so the wrap loop below runs zero times.
                    if (i == indexEnd) { indexEnd = -1; break; }
                }
                for (int i = 0; i < indexEnd + 1; i++)
                {
                    lCurrPoints.Add(refCurve.Vertices[i]);
                    // Stops the wrap if it comes back around to the start vertex.
                    if (i == indexStart) break;
                }
                if (dFoundEnd > _dTolerance) lCurrPoints.Add(pEnd);
                if (lCurrPoints.Count > 0)
                {
                    // The degree is capped by the point count: two points give degree 1, three
                    // give degree 2, and four or more give degree 3.
                    returnedCurve = new devDept.Eyeshot.Entities.Curve(Math.Min(2 + 1, lCurrPoints.Count - 1), lCurrPoints);
                    if (returnedCurve.Vertices == null) returnedCurve.Regen(_dTolerance);
                }
            }
            return returnedCurve;
        }

        /// <summary>
        /// Convert an arc to a circle with full angle
        /// </summary>
        /// <param name="refArc"></param>
        /// <returns></returns>
        public static Circle Circle(Arc refArc)
        {
            // An arc whose radius is not above UserMode._dMinRadius gives null. Otherwise the
            // circle keeps the arc's plane, center and radius and drops its angles.
            if (refArc != null && refArc.Radius > UserMode._dMinRadius) return new Circle(refArc.Plane, refArc.Center, refArc.Radius);
            else return null;
        }

        /// <summary>
        /// Returns a clone when the first curve is a circle. Otherwise it looks at the arcs among
        /// the curves, including Curve items that ConvertToArc turns into arcs. If they share the
        /// first arc's center and radius, follow each other end to start, and close back on the
        /// first start, all within dTolerance, it returns a circle; otherwise it returns null. The
        /// list must hold at least one item, because the first one is read without a count check.
        /// </summary>
        public static Circle ConvertToCircle(List<ICurve> lCurves, double dTolerance)
        {
            Circle c = null;
            if (lCurves != null)
            {
                if ((lCurves[0] as Entity).GetType().Name == "Circle") c = (lCurves[0] as Circle).Clone() as Circle;
                else
                {
                    List<Arc> lArcs = new List<Arc>();
                    for (int i = 0; i < lCurves.Count; i++)
                    {
                        // Curves of other types are skipped, so the chain test runs over the arcs
                        // alone.
                        if ((lCurves[i] as Entity).GetType().Name == "Arc") lArcs.Add(lCurves[i] as Arc);
                        else if ((lCurves[i] as Entity).GetType().Name == "Curve")
                        {
                            Arc arc = ConvertToArc(lCurves[i] as devDept.Eyeshot.Entities.Curve, dTolerance);
                            if (arc != null) lArcs.Add(arc);
                        }
                    }
                    if (lArcs.Count > 0)
                    {
                        Arc arc = lArcs[0];
                        bool bCircle = false;
                        for (int i = 1; i < lArcs.Count; i++)
                        {
                            Arc arcc = lArcs[i];
                            // A radius or center mismatch against the first arc, or a gap between
                            // consecutive arcs, sets bCircle and ends the check. A true bCircle
                            // means no circle is built.
                            if (Math.Abs(arcc.Radius - arc.Radius) > dTolerance || arcc.Center.DistanceTo(arc.Center) > dTolerance || lArcs[i - 1].EndPoint.DistanceTo(lArcs[i].StartPoint) > dTolerance)
                            {
                                bCircle = true;
                                break;
                            }
                        }
                        // Two half arcs of radius 5 around one center pass both checks and give
                        // one radius-5 circle: the second half starts where the first ends and
                        // ends at the first one's start.
                        if (!bCircle && lArcs.First().StartPoint.DistanceTo(lArcs.Last().EndPoint) < dTolerance)
                        {
                            c = Circle(arc);
                        }
                    }
                }
            }
            return c;
        }
    }
}
