/*
 * Turns loose sets of edge curves into closed CompositeCurve loops and splits them into one
 * exterior loop and a list of interior loops. ExtractLoops3D clones and simplifies the edges and
 * turns closed arcs and curves into whole circles. It then calls CreateContour repeatedly, which
 * grows a chain in CreateContourSub by linking curve end points, first at the base tolerance and
 * then at 100 times it. One shared list of used indices keeps later passes from reusing an edge.
 * Two coaxial end circles, as on a cylinder or cone, are merged through
 * CreateOneContourForCylinderOrCone; otherwise the longest loop becomes the exterior.
 * getContoursV2 feeds drawing entities into this pipeline, while PolygonArea, GetAngle and
 * GetAngleForClosedCurve are separate helpers for areas and for angles around an axis.
 */
using log4net;
using UnfoldSettings;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using devDept.Geometry;
using System.Security.Cryptography;
using devDept.Eyeshot.Entities;
using System.CodeDom;

namespace UnfoldFileFormat
{
    #region CustomLib2d
    public static partial class CustomLib2D
    {
        #region Public methods
        /// <summary>
        /// Creat contour based on edges list startin at iStaContour
        /// </summary>
        /// <param name="iStartContour"></param>
        /// <param name="lRefEdges"></param>
        /// <param name="lRefUsedEdges"></param>
        /// <returns></returns>
        private static CompositeCurve CreateContour(int iStartContour, List<ICurve> lRefEdges, ref List<int> lRefUsedEdges, double dLinkTolerance, bool bComputeCircle = false)
        {
            // A null or empty list, or a start index outside the list, skips straight to the final
            // return of null, and nothing is added to lRefUsedEdges in that case.
            if (lRefEdges != null && lRefEdges.Count() > 0 && iStartContour > -1 && iStartContour < lRefEdges.Count())
            {
                // lUsedEdges collects only the indices claimed by this one contour. They are
                // copied into the shared lRefUsedEdges only after a second edge is linked and the
                // contour is complete, so an attempt that fails leaves the shared list as it was.
                List<int> lUsedEdges = new List<int>
                {
                    iStartContour
                };
                // lEdges holds the same curves in link order, so its first element supplies the
                // start point that the closure test compares against.
                List<ICurve> lEdges = new List<ICurve>
                {
                    lRefEdges[iStartContour]
                };
                // compute CreateContour with option if curve are the same => circle
                if (bComputeCircle)
                {
                    // check if the first curve is arc
                    if (lRefEdges[iStartContour].GetType().Name != "Arc") return null;
                    // arc1 alone fixes the plane, center and radius of any circle built below.
                    Arc arc1 = lRefEdges[iStartContour] as Arc;
                    // The scan starts at index 0, but the start edge is skipped because it is
                    // already in lUsedEdges, and only the first partner that qualifies is taken.
                    for (int i = 0; i < lRefEdges.Count(); i++)
                    {
                        // The type is tested by its exact runtime name, and edges already claimed
                        // by this contour or by any earlier contour are never considered as
                        // partners.
                        if (lRefEdges[i].GetType().Name == "Arc" && !lUsedEdges.Contains(i) && !lRefUsedEdges.Contains(i))
                        {
                            Arc arc2 = lRefEdges[i] as Arc;
                            // chekc if is circle mean same center and same radius
                            if (CustomLib2D.IsCircle(new List<ICurve>() { arc1, arc2}, out _, out _))
                            {
                                // save arc2 to list
                                lEdges.Add(lRefEdges[i]);
                                // mark as used
                                lUsedEdges.Add(i);
                                // add that used to used
                                lRefUsedEdges.AddRange(lUsedEdges);
                                // crate circle and curve
                                var circle = new Circle(arc1.Plane, arc1.Center, arc1.Radius);
                                // The two arcs are replaced by one full circle built from arc1, so
                                // arc2 contributes only its index. For example, two arcs that
                                // IsCircle accepts as pieces of one circle of radius 5 come back
                                // as one composite holding a single circle of radius 5.
                                return CreateCompositeCurve(circle);
                            }
                        }
                    }
                }
                else
                {
                    // Without the circle option, the chain is grown by matching end points, and
                    // lEdges and lUsedEdges come back extended in place.
                    CreateContourSub(lRefEdges, ref lRefUsedEdges, ref lEdges, ref lUsedEdges, dLinkTolerance);
                }
                // This closure test decides the result for an open chain, or for a lone arc with
                // no circle partner: either one comes back as a contour only if its own start and
                // end lie within dLinkTolerance. In that lone-arc case, lRefUsedEdges is not
                // written.
                if (lEdges.First().StartPoint.DistanceTo(lEdges.Last().EndPoint) < dLinkTolerance) return CreateCompositeCurve(lEdges);
            }
            // Null means no closed contour was formed from this start index; the callers simply
            // add nothing for it.
            return null;
        }
        /// <summary>
        /// Greedily extends the chain in lEdges. It scans lRefEdges from index 0 and appends the
        /// first unused edge whose start lies within dTolerance of the chain's current end, or
        /// whose end does after reversal, then restarts the scan from 0 after each append. It stops
        /// when the chain closes onto its first start point, copying lUsedEdges into lRefUsedEdges,
        /// or when a full scan finds nothing, which leaves the chain open and the shared list
        /// untouched. Example: A (0,0)-&gt;(1,0), B (1,1)-&gt;(1,0), C (1,1)-&gt;(0,0) from A: B
        /// matches by its end and is reversed, the rescan takes C by its start, and the loop closes
        /// at (0,0).
        /// </summary>
        private static void CreateContourSub(List<ICurve> lRefEdges, ref List<int> lRefUsedEdges, ref List<ICurve> lEdges, ref List<int> lUsedEdges, double dTolerance)
        {
            // Starting at -1 lets the increment at the top of the loop make 0 the first index
            // tried; resetting i to -1 after an append restarts the scan in the same way.
            int i = -1;
            // The loop ends only when i has been pushed to Count by a scan that found no match, or
            // through the return on closure.
            while (i < lRefEdges.Count())
            {
                i++;
                // When i equals Count the body is skipped and the while condition then fails,
                // which is how a scan with no match ends.
                if (i < lRefEdges.Count() && !lUsedEdges.Contains(i) && !lRefUsedEdges.Contains(i))
                {
                    ICurve c = null;
                    // A forward match on the start point is tried first, so an edge that touches
                    // the chain end with both of its ends is taken without being reversed.
                    if (lEdges.Last().EndPoint.DistanceTo(lRefEdges[i].StartPoint) < dTolerance)
                    {
                        c = lRefEdges[i];
                    }
                    else if (lEdges.Last().EndPoint.DistanceTo(lRefEdges[i].EndPoint) < dTolerance)
                    {
                        // Reverse flips the curve object held in lRefEdges itself, so the new
                        // direction stays for later contours and for the caller even if this chain
                        // never closes.
                        lRefEdges[i].Reverse();
                        c = lRefEdges[i];
                    }
                    if (c != null)
                    {
                        lEdges.Add(c);
                        lUsedEdges.Add(i);
                        // Closure is measured against the first edge's start point only, so a
                        // chain whose end returns to some middle edge does not count as closed and
                        // keeps growing or stops open.
                        if (lEdges.First().StartPoint.DistanceTo(lEdges.Last().EndPoint) < dTolerance)
                        {
                            // Closing is the only point where this chain's indices, start index
                            // included, become visible to the caller and to later contours.
                            lRefUsedEdges.AddRange(lUsedEdges);
                            return;
                        }
                        // The scan restarts from index 0 because an edge skipped earlier may fit
                        // the new chain end; a chain of n edges can therefore cost up to about n
                        // full scans of the list.
                        i = -1;
                    }
                }
            }
        }
        /// <summary>
        /// Extract edge loops from the selected surface
        /// </summary>
        /// <param name="surf"></param>
        /// <param name="extEdges"></param>
        /// <param name="intEdges"></param>
        public static void ExtractLoops3D(List<ICurve> lEdgesOrig, out CompositeCurve extEdges, out List<CompositeCurve> intEdges,
                           bool bAnalyse = false, bool PlanarSurface = false, 
                           bool bCreateOneContourForCylinderOrCone = true, bool bSimplify = true, bool bCreateOpenContourWithNonLinkedCurves = false, 
                           bool bDeleteDuplications = true)
        {
            // Builds loops in three passes over one shared list of used indices. First, closed
            // edges and full or paired arcs become circles; next, the remaining edges are chained
            // at _dTolerance; last, anything still unused is retried at 100 times that. The loops
            // are then split into an exterior and interior loops, either by merging two coaxial
            // end circles or by taking the longest loop. A null input returns a null exterior and
            // an empty interior list.
            extEdges = null;
            intEdges = new List<CompositeCurve>();
            List<CompositeCurve> lEdges = new List<CompositeCurve>();
            if (lEdgesOrig != null)
            {
                List<ICurve> lEdgesNew = new List<ICurve>();
                foreach (ICurve c in lEdgesOrig)
                {
                    // Edges whose clone is not an ICurve are dropped, so every index used below
                    // refers to lEdgesNew, and the in-place Reverse calls in CreateContourSub act
                    // on these clones.
                    ICurve c1 = (c as Entity).Clone() as ICurve;
                    if (c1 != null)
                    {
                        lEdgesNew.Add(c1);
                    }
                }
                // Simplify rewrites lEdgesNew by reference before any index is taken, so all
                // indices below are those after simplification; bDeleteDuplications is handed on
                // as its last argument.
                if (bSimplify) Simplify(ref lEdgesNew, false, bDeleteDuplications);
                // The circle option is used only for open arcs in the first pass, so two arcs that
                // make one circle are paired before ordinary chaining can link them with other
                // edges.
                bool bComputeCircle = true;
                {
                    {
                        {
                            // This is the single registry of used indices shared by all passes and
                            // by CreateContour. An index enters it when its edge joins a loop or
                            // is discarded on purpose, and no index is ever removed.
                            List<int> lUsedEdges = new List<int>();
                            {
                                {
                                    {
                                        {
                                            {
                                                {
                                                    // First pass: each closed edge becomes its own loop,
                                                    // and each open arc is either taken as a full circle
                                                    // or paired with a second arc; all other open edges
                                                    // wait for the next pass.
                                                    for (int i = 0;i < lEdgesNew.Count();i++)
                                                    {
                                                        if (!lUsedEdges.Contains(i))
                                                        {
                                                            ICurve c = lEdgesNew[i];
                                                            if (IsClosedCurve(c))
                                                            {
                                                                Arc arc = null;
                                                                // A closed free-form curve is tested for being an
                                                                // arc within 10 times _dTolerance, so a closed
                                                                // spline that is really a circle becomes an exact
                                                                // Circle below.
                                                                if (c.GetType().Name == "Curve")
                                                                {
                                                                    // When the conversion returns null or something
                                                                    // other than an Arc, the closed curve is kept as it
                                                                    // came in.
                                                                    ICurve curve = Convert(c, 10 * _dTolerance);
                                                                    if (curve != null && curve.GetType().Name == "Arc")
                                                                    {
                                                                        arc = curve as Arc;
                                                                    }
                                                                }
                                                                else if (c.GetType().Name == "Arc")
                                                                {
                                                                    arc = c as Arc;
                                                                }
                                                                // The edge is marked used before the angle test, so
                                                                // an arc rejected there is consumed and never comes
                                                                // back in a later pass or as an open curve.
                                                                lUsedEdges.Add(i);
                                                                if (arc != null)
                                                                {
                                                                    // An arc spanning under 1 degree produces no loop at
                                                                    // all; from 1 degree up it is replaced by the full
                                                                    // circle with the arc's plane, center and radius.
                                                                    if (arc.AngleInDegrees < 1) {
                                                                        continue;
                                                                    }
                                                                    else
                                                                    {
                                                                        c = new Circle(arc.Plane, arc.Center, arc.Radius);
                                                                    }
                                                                }
                                                                // c is either the new circle or the closed curve as
                                                                // it came in, wrapped as a single-curve composite.
                                                                lEdges.Add(CreateCompositeCurve(c));
                                                            }
                                                            else if (c.GetType().Name == "Arc")
                                                            {
                                                                Arc arc = c as Arc;
                                                                // An open arc still counts as a full circle when its
                                                                // ends meet within _dTolerance, its radius exceeds
                                                                // _dTolerance, and its length is within 10 times
                                                                // _dTolerance of 2πr. For example, with _dTolerance
                                                                // 0.01 and radius 10, the length must lie within 0.1
                                                                // of 62.832.
                                                                if (c.StartPoint.DistanceTo(c.EndPoint) < _dTolerance && arc.Radius > _dTolerance && Math.Abs(arc.Length() - 2 * Math.PI * arc.Radius) < 10 * _dTolerance) {
                                                                    // The arc is marked used here by hand, since no
                                                                    // CreateContour call records it on this path.
                                                                    lEdges.Add(CreateCompositeCurve(Circle(c as Arc)));
                                                                    lUsedEdges.Add(i);
                                                                } else
                                                                {
                                                                    // Otherwise a second arc that completes the circle
                                                                    // is sought. On success both indices enter
                                                                    // lUsedEdges through the ref list; when no partner
                                                                    // is found, the arc stays unused for the chaining
                                                                    // below.
                                                                    CompositeCurve cc = CreateContour(i, lEdgesNew, ref lUsedEdges, _dTolerance, bComputeCircle);
                                                                    if (cc != null) lEdges.Add(cc);
                                                                }
                                                            }
                                                        }
                                                    }
                                                    // Second pass: each edge not yet used seeds a chain
                                                    // at the normal tolerance. An edge absorbed into an
                                                    // earlier chain fails the Contains check and is
                                                    // skipped, and a seed that cannot close stays
                                                    // unused.
                                                    for (int i = 0; i < lEdgesNew.Count(); i++)
                                                    {
                                                        if (!lUsedEdges.Contains(i))
                                                        {
                                                            ICurve c = lEdgesNew[i];
                                                            // The local c is not read; the chain is started from
                                                            // index i.
                                                            CompositeCurve cc = CreateContour(i, lEdgesNew, ref lUsedEdges, _dTolerance, false);
                                                            if (cc != null) lEdges.Add(cc);
                                                        }
                                                    }
                                                    // The count comparison works because each index is
                                                    // added at most once; once every edge is placed, the
                                                    // looser pass is skipped.
                                                    if (lUsedEdges.Count() != lEdgesNew.Count())
                                                    {
                                                        for (int i = 0; i < lEdgesNew.Count(); i++)
                                                        {
                                                            if (!lUsedEdges.Contains(i))
                                                            {
                                                                ICurve c = lEdgesNew[i];
                                                                // Third pass: the same chaining, but gaps up to 100
                                                                // times the tolerance are allowed so loops with
                                                                // small end mismatches can still close. For example,
                                                                // with _dTolerance 0.01, ends less than 1.0 apart
                                                                // are joined.
                                                                CompositeCurve cc = CreateContour(i, lEdgesNew, ref lUsedEdges, 100 * _dTolerance, false);
                                                                if (cc != null) lEdges.Add(cc);
                                                            }
                                                        }

                                                    }
                                                    {
                                                        {
                                                            {
                                                                {
                                                                    {
                                                                        // Loops are classified only when at least one was
                                                                        // built; otherwise extEdges stays null.
                                                                        if (lEdges.Count > 0)
                                                                        {
                                                                            if (bCreateOneContourForCylinderOrCone)
                                                                            {
                                                                                {
                                                                                    {
                                                                                        {
                                                                                            // lCircles collects the indices of loops made of
                                                                                            // exactly one curve that is either a Circle or a
                                                                                            // closed free-form Curve, the candidate end rims of
                                                                                            // a cylinder or cone.
                                                                                            List<int> lCircles = new List<int>();
                                                                                            for (int i = 0; i < lEdges.Count; i++)
                                                                                            {
                                                                                                if (lEdges[i].CurveList.Count == 1)
                                                                                                {
                                                                                                    // The type test is by runtime name again; a closed
                                                                                                    // Curve is counted here even though the pair search
                                                                                                    // below accepts only Circle entries.
                                                                                                    if (lEdges[i].CurveList[0].GetType().Name == "Circle" || (lEdges[i].CurveList[0].IsClosed && lEdges[i].CurveList[0].GetType().Name == "Curve"))
                                                                                                    {
                                                                                                        lCircles.Add(i);
                                                                                                    }
                                                                                                }
                                                                                            }
                                                                                            // case for canilver or cylinder with open bottom
                                                                                            if (lCircles.Count == 2 && lCircles.Count == lEdges.Count)
                                                                                            {
                                                                                                {
                                                                                                    {
                                                                                                        {
                                                                                                            // This branch runs when there are exactly two loops
                                                                                                            // and both look like circles. They are handed over
                                                                                                            // with no axis segment and a distance of 0, since
                                                                                                            // the expression is multiplied by 0.
                                                                                                            double dDist = 0 * 1d / 360.0 * 2 * Math.PI;
                                                                                                            // intEdges is still the empty list created at the
                                                                                                            // top, and lEdges[0] and lEdges[1] are the two rim
                                                                                                            // loops because they are the only loops.
                                                                                                            extEdges = CreateOneContourForCylinderOrCone(lEdges[0], lEdges[1], null, dDist, intEdges);
                                                                                                        }
                                                                                                    }
                                                                                                }
                                                                                            }
                                                                                            else if (lCircles.Count > 1)
                                                                                            {
                                                                                                {
                                                                                                    {
                                                                                                        {
                                                                                                            {
                                                                                                                {
                                                                                                                    {
                                                                                                                        {
                                                                                                                            {
                                                                                                                                {
                                                                                                                                    {
                                                                                                                                        {
                                                                                                                                            {
                                                                                                                                                {
                                                                                                                                                    {
                                                                                                                                                        {
                                                                                                                                                            {
                                                                                                                                                                {
                                                                                                                                                                    {
                                                                                                                                                                        {
                                                                                                                                                                            // The search tracks the coaxial pair of Circle loops
                                                                                                                                                                            // whose centers lie furthest apart. Indices of -1
                                                                                                                                                                            // and null circles mean that no pair has been found
                                                                                                                                                                            // yet.
                                                                                                                                                                            double dMaxDist = 0;
                                                                                                                                                                            int iIndexMax1 = -1;
                                                                                                                                                                            int iIndexMax2 = -1;
                                                                                                                                                                            Circle c1Max = null;
                                                                                                                                                                            Circle c2Max = null;
                                                                                                                                                                            Segment3D segMax = null;
                                                                                                                                                                            {
                                                                                                                                                                                {
                                                                                                                                                                                    {
                                                                                                                                                                                        {
                                                                                                                                                                                            {
                                                                                                                                                                                                {
                                                                                                                                                                                                    {
                                                                                                                                                                                                        // Only Circle entries take part; closed free-form
                                                                                                                                                                                                        // Curves counted in lCircles are passed over, so a
                                                                                                                                                                                                        // set holding fewer than two Circles never yields a
                                                                                                                                                                                                        // pair.
                                                                                                                                                                                                        for (int i = 0; i < lCircles.Count; i++)
                                                                                                                                                                                                        {
                                                                                                                                                                                                            if (lEdges[lCircles[i]].CurveList[0].GetType().Name == "Circle")
                                                                                                                                                                                                            // first circle
                                                                                                                                                                                                            {
                                                                                                                                                                                                                Circle circle1
                                                                                                                                                                                                                    = lEdges[lCircles[i]].CurveList[0] as Circle;

                                                                                                                                                                                                                {
                                                                                                                                                                                                                    {
                                                                                                                                                                                                                        {
                                                                                                                                                                                                                            {
                                                                                                                                                                                                                                {
                                                                                                                                                                                                                                    {
                                                                                                                                                                                                                                        {
                                                                                                                                                                                                                                            {
                                                                                                                                                                                                                                                {
                                                                                                                                                                                                                                                    {
                                                                                                                                                                                                                                                        {
                                                                                                                                                                                                                                                            {
                                                                                                                                                                                                                                                                {
                                                                                                                                                                                                                                                                    {
                                                                                                                                                                                                                                                                        {
                                                                                                                                                                                                                                                                            // Starting m at i + 1 visits each unordered pair
                                                                                                                                                                                                                                                                            // once; on equal distances the earlier pair is kept
                                                                                                                                                                                                                                                                            // because the comparison is strictly greater.
                                                                                                                                                                                                                                                                            for (int m = i + 1; m < lCircles.Count; m++)
                                                                                                                                                                                                                                                                            {
                                                                                                                                                                                                                                                                                if (lEdges[lCircles[m]].CurveList[0].GetType().Name == "Circle")
                                                                                                                                                                                                                                                                                // second circle
                                                                                                                                                                                                                                                                                {
                                                                                                                                                                                                                                                                                    {
                                                                                                                                                                                                                                                                                        {
                                                                                                                                                                                                                                                                                            {
                                                                                                                                                                                                                                                                                                {
                                                                                                                                                                                                                                                                                                    {
                                                                                                                                                                                                                                                                                                        {
                                                                                                                                                                                                                                                                                                            {
                                                                                                                                                                                                                                                                                                                {
                                                                                                                                                                                                                                                                                                                    Circle circle2 = lEdges[lCircles[m]].CurveList[0] as Circle;

                                                                                                                                                                                                                                                                                                                    // Axes pointing the same way or opposite ways are
                                                                                                                                                                                                                                                                                                                    // both accepted, so rims drawn with opposite normals
                                                                                                                                                                                                                                                                                                                    // still pair.
                                                                                                                                                                                                                                                                                                                    if (CustomLib3D.AreSimilarOrOp(circle1.Plane.AxisZ, circle2.Plane.AxisZ))
                                                                                                                                                                                                                                                                                                                    {
                                                                                                                                                                                                                                                                                                                        Vector3D v = new Vector3D(circle1.Center, circle2.Center);
                                                                                                                                                                                                                                                                                                                        // v2 is normalized for the direction test, while v
                                                                                                                                                                                                                                                                                                                        // keeps its length for the distance comparison.
                                                                                                                                                                                                                                                                                                                        Vector3D v2 = ((Vector2D)v).Clone() as Vector3D;
                                                                                                                                                                                                                                                                                                                        v2.Normalize();
                                                                                                                                                                                                                                                                                                                        // The pair and its center segment are kept only if the line through the
                                                                                                                                                                                                                                                                                                                        // centers follows the circle axis and is longer than
                                                                                                                                                                                                                                                                                                                        // the best so far. With all centers at one point,
                                                                                                                                                                                                                                                                                                                        // v.Length is 0 and no pair is chosen.
                                                                                                                                                                                                                                                                                                                        if (CustomLib3D.AreSimilarOrOp(v2, circle1.Plane.AxisZ) && v.Length > dMaxDist)
                                                                                                                                                                                                                                                                                                                        {
                                                                                                                                                                                                                                                                                                                            dMaxDist = v.Length;
                                                                                                                                                                                                                                                                                                                            iIndexMax1 = lCircles[i];
                                                                                                                                                                                                                                                                                                                            iIndexMax2 = lCircles[m];
                                                                                                                                                                                                                                                                                                                            c1Max = circle1;
                                                                                                                                                                                                                                                                                                                            c2Max = circle2;
                                                                                                                                                                                                                                                                                                                            // segMax runs from the first circle's center to the
                                                                                                                                                                                                                                                                                                                            // second's and is later handed on as the axis of the
                                                                                                                                                                                                                                                                                                                            // merged contour.
                                                                                                                                                                                                                                                                                                                            segMax = new Segment3D(circle1.Center, circle2.Center);
                                                                                                                                                                                                                                                                                                                        }
                                                                                                                                                                                                                                                                                                                    }
                                                                                                                                                                                                                                                                                                                }
                                                                                                                                                                                                                                                                                                            }
                                                                                                                                                                                                                                                                                                        }
                                                                                                                                                                                                                                                                                                    }
                                                                                                                                                                                                                                                                                                }
                                                                                                                                                                                                                                                                                            }
                                                                                                                                                                                                                                                                                        }
                                                                                                                                                                                                                                                                                    }
                                                                                                                                                                                                                                                                                }
                                                                                                                                                                                                                                                                            }
                                                                                                                                                                                                                                                                        }
                                                                                                                                                                                                                                                                    }
                                                                                                                                                                                                                                                                }
                                                                                                                                                                                                                                                            }
                                                                                                                                                                                                                                                        }
                                                                                                                                                                                                                                                    }
                                                                                                                                                                                                                                                }
                                                                                                                                                                                                                                            }
                                                                                                                                                                                                                                        }
                                                                                                                                                                                                                                    }
                                                                                                                                                                                                                                }
                                                                                                                                                                                                                            }
                                                                                                                                                                                                                        }
                                                                                                                                                                                                                    }
                                                                                                                                                                                                                }
                                                                                                                                                                                                            }
                                                                                                                                                                                                        }
                                                                                                                                                                                                        // Once a pair is found, the two rim loops are taken
                                                                                                                                                                                                        // out and every other loop becomes an interior loop.
                                                                                                                                                                                                        // intEdges is set to the same list object as lEdges,
                                                                                                                                                                                                        // so later changes to lEdges also show in intEdges.
                                                                                                                                                                                                        if (c1Max != null && c2Max != null)
                                                                                                                                                                                                        {
                                                                                                                                                                                                            CompositeCurve ccur1 = lEdges[iIndexMax1];
                                                                                                                                                                                                            CompositeCurve ccur2 = lEdges[iIndexMax2];
                                                                                                                                                                                                            lEdges.Remove(ccur1);
                                                                                                                                                                                                            lEdges.Remove(ccur2);
                                                                                                                                                                                                            intEdges = lEdges;
                                                                                                                                                                                                            {
                                                                                                                                                                                                                // dDist is the arc length of half a degree on the
                                                                                                                                                                                                                // first rim, 0.5/360·2π·r; for example, r = 100
                                                                                                                                                                                                                // gives about 0.873.
                                                                                                                                                                                                                double dDist = 0.5 / 360.0 * 2 * Math.PI * c1Max.Radius;
                                                                                                                                                                                                                // The merged exterior is built from both rims, the
                                                                                                                                                                                                                // center segment, dDist and the current interior
                                                                                                                                                                                                                // list.
                                                                                                                                                                                                                extEdges = CreateOneContourForCylinderOrCone(ccur1, ccur2, segMax, dDist, intEdges);
                                                                                                                                                                                                                {
                                                                                                                                                                                                                    {
                                                                                                                                                                                                                        {
                                                                                                                                                                                                                            // When the merge returns null, the rims go back into
                                                                                                                                                                                                                            // lEdges, which is also intEdges, so the fallback
                                                                                                                                                                                                                            // below still chooses among all loops, rims
                                                                                                                                                                                                                            // included.
                                                                                                                                                                                                                            if (extEdges == null)
                                                                                                                                                                                                                            {
                                                                                                                                                                                                                                lEdges.Add(ccur1);
                                                                                                                                                                                                                                lEdges.Add(ccur2);
                                                                                                                                                                                                                            }
                                                                                                                                                                                                                        }
                                                                                                                                                                                                                    }
                                                                                                                                                                                                                }
                                                                                                                                                                                                            }
                                                                                                                                                                                                        }
                                                                                                                                                                                                    }
                                                                                                                                                                                                }
                                                                                                                                                                                            }
                                                                                                                                                                                        }
                                                                                                                                                                                    }
                                                                                                                                                                                }
                                                                                                                                                                            }
                                                                                                                                                                        }
                                                                                                                                                                    }
                                                                                                                                                                }
                                                                                                                                                            }
                                                                                                                                                        }
                                                                                                                                                    }
                                                                                                                                                }
                                                                                                                                            }
                                                                                                                                        }
                                                                                                                                    }
                                                                                                                                }
                                                                                                                            }
                                                                                                                        }
                                                                                                                    }
                                                                                                                }
                                                                                                            }
                                                                                                        }
                                                                                                    }
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                            // This fallback covers every case in which no
                                                                            // cylinder or cone merge produced an exterior,
                                                                            // including when bCreateOneContourForCylinderOrCone
                                                                            // is false. The loop with the greatest curve length
                                                                            // is the exterior, and the rest become interior
                                                                            // loops in descending length. For example, loops of
                                                                            // length 40, 12.5 and 3 make the 40 loop the
                                                                            // exterior.
                                                                            if (extEdges == null && lEdges.Count > 0)
                                                                            {
                                                                                {
                                                                                    {
                                                                                        // OrderByDescending is stable, so among loops of
                                                                                        // equal length the one found first becomes the
                                                                                        // exterior.
                                                                                        List<CompositeCurve> lt = lEdges.OrderByDescending(x => x.Length()).ToList();
                                                                                        extEdges = lt[0];
                                                                                        // lt then holds only the interior loops and replaces
                                                                                        // intEdges as a new list.
                                                                                        lt.RemoveAt(0);
                                                                                        intEdges = lt;
                                                                                    }

                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        // Optional last step: edges that never joined a loop
                                                        // are added to intEdges as single-curve open
                                                        // composites. Because this happens after the split,
                                                        // they can never become the exterior, and arcs
                                                        // dropped for spanning under a degree are already
                                                        // marked used and stay out.
                                                        if (bCreateOpenContourWithNonLinkedCurves && lUsedEdges.Count() != lEdgesNew.Count())
                                                        {
                                                            for (int i = 0; i < lEdgesNew.Count(); i++)
                                                            {
                                                                if (!lUsedEdges.Contains(i))
                                                                {
                                                                    intEdges.Add(CreateCompositeCurve(lEdgesNew[i]));
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns the absolute shoelace area of a closed polygon whose last vertex repeats the
        /// first. The sums run to Count − 2 and wrap back to vertex 0, so the final vertex is never
        /// read. For the unit square (0,0),(1,0),(1,1),(0,1),(0,0), sum1 is 2 and sum2 is 0, giving
        /// 1. Z is ignored and the result does not depend on winding.
        /// </summary>
        public static double PolygonArea(List<Point3D> vertices, devDept.Geometry.Plane surfPlane = null)
        {
            // Under three entries there is nothing to sum. With the closing repeat, three entries
            // describe only two distinct points, and the sums then cancel to 0.
            if (vertices == null || vertices.Count < 3) return 0;
            List<Point3D> vP;
            // Only a plane whose Z axis compares unequal to both +Z and −Z is aligned onto XY
            // first; otherwise the caller's list is used as it is.
            if (surfPlane != null && surfPlane.AxisZ != Vector3D.AxisZ && surfPlane.AxisZ != -1 * Vector3D.AxisZ)
            {
                // Align3D maps the surface plane onto the XY plane, so the X and Y read below lie
                // in that surface.
                Transformation transF = new Align3D(surfPlane, devDept.Geometry.Plane.XY);
                vP = new List<Point3D>();
                foreach (Point3D p in vertices)
                {
                    // TransformBy acts on a clone, leaving the caller's points where they were.
                    Point3D newPoint = (p as Point2D).Clone() as Point3D;
                    newPoint.TransformBy(transF);
                    vP.Add(newPoint);
                }
            }
            else vP = vertices;

            double sum1 = 0;
            double sum2 = 0;

            // sum1 adds x[i]·y[i+1] for i = 0 … Count − 3, and the line after it closes the
            // polygon with x[Count − 2]·y[0].
            for (var i = 0; i < vP.Count - 2; i++)
                sum1 += vP[i].X * vP[i + 1].Y;
            sum1 += vP[vP.Count - 2].X * vP[0].Y;

            // sum2 is the mirrored product y[i]·x[i+1] over the same range, closed with
            // x[0]·y[Count − 2].
            for (var i = 0; i < vP.Count - 2; i++)
                sum2 += vP[i + 1].X * vP[i].Y;
            sum2 += vP[0].X * vP[vP.Count - 2].Y;

            // Half the absolute difference gives the area regardless of clockwise or
            // counter-clockwise order.
            return Math.Abs(0.5 * (sum1 - sum2));

        }

        /// <summary>
        /// Takes the surface's edges and runs the list overload with all its defaults, so
        /// simplification, duplicate removal and the cylinder or cone merge are on. A null surface
        /// or a null edge array leaves extEdges null and intEdges empty.
        /// </summary>
        public static void ExtractLoops3D(Surface surf, out CompositeCurve extEdges, out List<CompositeCurve> intEdges)
        {
            extEdges = null;
            intEdges = new List<CompositeCurve>();
            List<CompositeCurve> lEdges = new List<CompositeCurve>();
            if (surf != null)
            {
                ICurve[] lEdgesOrig = surf.ExtractEdges();
             
                if (lEdgesOrig != null)
                {
                    // ToList passes the edges as a list; that overload clones them before doing
                    // any work.
                    ExtractLoops3D(lEdgesOrig.ToList(), out extEdges, out intEdges);
                }
            }
        }



        /// <summary>
        /// Builds closed contours from drawing entities, leaving out every entity whose color name
        /// equals ColorIntPart. Circles, LinearPaths and CompositeCurves are kept whole, while
        /// lines, arcs, free-form curves and all other types are reduced to lines and arcs and
        /// joined through ExtractLoops3D. Only curves that pass IsClosedCurve are returned, in the
        /// order they were collected.
        /// </summary>
        public static List<ICurve> getContoursV2(List<Entity> entities, string ColorIntPart)
        {
            // _stdTol is used to drop very short lines. toleranceA (0.1) is passed to Regen and to
            // the arc and line conversions.
            double _stdTol = UserMode._dTolerance;
            double toleranceA = 0.1;

            // bAreLines records whether any piece reached linesFromAll and decides whether loop
            // extraction runs at all.
            bool bAreLines = false;
            List<Point2D> lBoundryPointList = new List<Point2D>();
            List<ICurve> lEntities = new List<ICurve>();

            List<ICurve> linesFromAll = new List<ICurve>();

            foreach (Entity en in entities)
            {
                // Dispatch is on the exact runtime type name, so any type not listed falls into
                // the default branch.
                switch (en.GetType().Name)
                {
                    case "Circle":
                        {
                            Circle e = en.Clone() as Circle;
                            // continue inside the switch moves on to the next entity in the
                            // foreach, so a filtered entity contributes nothing.
                            if (e.Color.Name.Equals(ColorIntPart)) continue;
                            e.Regen(toleranceA);
                            lEntities.Add(e);
                        }
                        break;
                    case "Line":
                        {
                            Line e = en.Clone() as Line;
                            // Lines no longer than _stdTol are dropped before the color is even
                            // checked.
                            if (e.Length() > _stdTol)
                            {
                                if (e.Color.Name.Equals(ColorIntPart)) continue;
                                linesFromAll.Add(e);
                                bAreLines = true;
                            }
                        }
                        break;
                    case "Arc":
                        {
                            Arc e = en.Clone() as Arc;
                            if (e.Color.Name.Equals(ColorIntPart)) continue;
                            e.Regen(toleranceA);
                            // Arcs go to linesFromAll rather than lEntities, so ExtractLoops3D can
                            // chain them with lines or pair them into circles.
                            linesFromAll.Add(e);
                            bAreLines = true;
                        }
                        break;
                    case "LinearPath":
                        {
                            LinearPath e = en.Clone() as LinearPath;
                            if (e.Color.Name.Equals(ColorIntPart)) continue;
                            e.Regen(toleranceA);
                            // Paths and composites are taken whole and reach the result only if
                            // they are closed themselves.
                            lEntities.Add(e);
                        }
                        break;
                    case "CompositeCurve":
                        {
                            CompositeCurve e = en.Clone() as CompositeCurve;
                            if (e.Color.Name.Equals(ColorIntPart)) continue;
                            e.Regen(toleranceA);
                            lEntities.Add(e);
                        }
                        break;
                    case "Curve":
                        {
                            Curve e = en.Clone() as Curve;
                            if (e.Color.Name.Equals(ColorIntPart)) continue;
                            bAreLines = true;
                            e.Regen(toleranceA);
                            // first try to add arc
                            Arc a2d = CustomLib2D.ConvertToArc(e, toleranceA);
                            // A converted arc is accepted only with a radius under 100000; a
                            // larger fit is treated as not an arc, and a line fit is tried next.
                            if (a2d != null && a2d.Radius < 100000)
                            {
                                linesFromAll.Add(a2d);
                            }
                            // if arc is not valid try a line, otherwise join points with lines
                            else
                            {
                                // A curve that fits a line becomes that one line, and continue
                                // skips the polyline split below.
                                Line l2d = CustomLib2D.ConvertToLine(e, toleranceA);
                                if(l2d != null)
                                {
                                    linesFromAll.Add(l2d);
                                    continue;
                                }
                                // Last resort: the regenerated vertex polyline is split into lines
                                // between consecutive vertices, and unlike the default branch,
                                // short pieces are not dropped here.
                                for (int i = 1; i < e.Vertices.Count(); i++)
                                {
                                    linesFromAll.Add(new Line(e.Vertices[i - 1], e.Vertices[i]));
                                }
                            }

                        }
                        break;
                    default:
                        {
                            if (en.Color.Name.Equals(ColorIntPart)) continue;
                            // Regen is called on the input entity itself rather than on a clone
                            // before its vertices are read.
                            en.Regen(toleranceA);
                            bAreLines = true;
                            for (int i = 1; i < en.Vertices.Count(); i++)
                            {
                                Line l = new Line(en.Vertices[i - 1], en.Vertices[i]);
                                // Each consecutive vertex pair becomes a line only if it is longer
                                // than _stdTol.
                                if (l.Length() > _stdTol) linesFromAll.Add(l);
                            }
                        }
                        break;
                }
            }
            if (bAreLines)
            {
                List<CompositeCurve> lt = new List<CompositeCurve>();
                // All line-like pieces are joined through the list overload with its defaults; its
                // exterior c is added to lEntities even when it comes back null.
                ExtractLoops3D(linesFromAll, out CompositeCurve c, out lt);
                lEntities.Add(c);
                lEntities.AddRange(lt);
            }
            List<ICurve> lRet = new List<ICurve>();
            foreach (ICurve c in lEntities)
            {
                // The closed test applies to everything collected, including the whole Circles,
                // paths and composites, so open ones are dropped along with open loop pieces.
                if(CustomLib2D.IsClosedCurve(c)) lRet.Add(c);
            }

            // The returned list may be empty when nothing closed was found.
            return lRet;
        }
        // determine the angle clockwise or counter clockwise
        public static void GetAngle(Point3D currentVertex, Segment3D startSeg, Segment3D axis, double dPrevAngle, bool bIsClosedCurve, out double dAngle, out Vector3D vA, ref int iReverse)
        {
            // Measures the angle of currentVertex around the axis, counted from the reference line
            // startSeg. dPrevAngle and iReverse carry the direction choice between calls over
            // successive vertices. vA is the vector from startSeg.P0 to the vertex's projection
            // onto startSeg.
            Point3D currentProject;
            Point3D rotatePointP;
            Point3D rotatePointM;
            Point3D segmentProject = startSeg.P0;
            // Both projections are perpendicular feet: onto startSeg for the reference direction
            // and onto the axis for the center of rotation at the vertex's height.
            currentProject = currentVertex.ProjectTo(startSeg);
            Point3D axisProject = currentVertex.ProjectTo(axis);
            Vector3D cvxVect = new Vector3D(axisProject, currentVertex);
            // projected vector
            Vector3D newAxisVect = new Vector3D(axisProject, currentProject);
            newAxisVect.Normalize();
            cvxVect.Normalize();
            // angle between is shortes and we need counter clockwhise
            double dAngleBetCounterClock = CustomLib3D.AngleBetween(newAxisVect, cvxVect);
            // angle between is longest and we need clockwise
            double dAngleBetClock = (2 * Math.PI) - dAngleBetCounterClock;

            // The reference point is rotated about the axis by each candidate angle, using the
            // rotation built from the two axis points; whichever lands nearer the real vertex
            // tells the direction.
            Rotation rotPos = new Rotation(dAngleBetCounterClock, axis.P1, axis.P0);
            Rotation rotNeg = new Rotation(dAngleBetClock, axis.P1, axis.P0);

            rotatePointP = CustomLib3D.Copy(currentProject);
            rotatePointP.TransformBy(rotPos);

            rotatePointM = CustomLib3D.Copy(currentProject);
            rotatePointM.TransformBy(rotNeg);
            double distP = rotatePointP.DistanceTo(currentVertex);
            double distM = rotatePointM.DistanceTo(currentVertex);

            // Subtracting _dTolerance from distP tips near-ties toward the shorter angle.
            bool bClockWhise = (distP - _dTolerance) < distM;
            // iReverse is decided again on the first vertex, where dPrevAngle is 0, and whenever
            // the long-way angle differs from the previous angle by more than π/2. A dPrevAngle of
            // -1 keeps the current iReverse unchanged.
            if (dPrevAngle == 0 || (dPrevAngle != -1 && Math.Abs(dPrevAngle - dAngleBetClock) > Math.PI / 2)) iReverse = bClockWhise ? 0 : 1;
            // Example: an unsigned angle of π/3 (1.047) gives dAngle 1.047 if the π/3 rotation
            // hits the vertex, otherwise 5π/3 (5.236); with iReverse 1 the value is then mirrored
            // to 2π minus it.
            dAngle = bClockWhise ? dAngleBetCounterClock : dAngleBetClock;

            if (iReverse == 1)
                dAngle = (2 * Math.PI) - dAngle;

            // vA depends only on startSeg and the vertex, not on the chosen direction.
            vA = new Vector3D(segmentProject, currentProject);
        }

        /// <summary>
        /// Adds up the angle around the axis step by step from the previous vertex instead of from
        /// a fixed reference: the unsigned angle between prevVertex and currentVertex about the
        /// axis is added to dPrevAngle. Each step adds a non-negative amount, so the result only
        /// grows along the curve, and iReverse is not changed. Without a previous vertex, the angle
        /// is 0 and vA is a default vector.
        /// </summary>
        public static void GetAngleForClosedCurve(Point3D currentVertex, Segment3D startSeg, Segment3D axis, Point3D prevVertex, double dPrevAngle, bool bIsClosedCurve, out double dAngle, out Vector3D vA, ref int iReverse)
        {
            if (prevVertex == null)
            {
                dAngle = 0;
                vA = new Vector3D();
                return;
            }

            // create vector out of axis points
            Vector3D zz = new Vector3D(axis.P0, axis.P1);
            // create segment for projecting to temporary segment centerd at previous point with angle zero
            Segment3D axis2 = new Segment3D(prevVertex - zz, prevVertex + zz);
            // axis2 is a line parallel to the axis through prevVertex, reaching one axis length to
            // either side. Projecting the current vertex onto it gives the point at the vertex's
            // height in the previous vertex's direction from the axis.
            Point3D currentProject;
            Point3D currentProject2;
            // project vertex to axis2
            currentProject2 = currentVertex.ProjectTo(axis2);
            // project vertex to axis
            Point3D axisProject = currentVertex.ProjectTo(axis);
            // vector from projected point to vertex
            Vector3D cvxVect = new Vector3D(axisProject, currentVertex);
            // projected vector
            Vector3D newAxisVect = new Vector3D(axisProject, currentProject2);
            // Both vectors start at the vertex's foot on the axis, so the angle between them is
            // the rotation from the previous vertex to this one.
            newAxisVect.Normalize();
            cvxVect.Normalize();
            // angle between is shortes and we need counter clockwhise
            double dAngleBetCounterClock = CustomLib3D.AngleBetween(newAxisVect, cvxVect);

            // Example: dPrevAngle 1.2 with a step of 0.3 gives 1.5, and a vertex that steps
            // backwards still adds its positive step.
            dAngle = dPrevAngle + dAngleBetCounterClock;

            Point3D segmentProject = startSeg.P0;

            // projected point
            currentProject = currentVertex.ProjectTo(startSeg);

            // vA is computed as in GetAngle, from startSeg.P0 to the vertex's projection onto
            // startSeg, and does not depend on prevVertex.
            vA = new Vector3D(segmentProject, currentProject);
        }
        #endregion
    }
    #endregion
}
