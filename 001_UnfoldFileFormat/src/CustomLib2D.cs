/*
 * Geometry helpers for 2D unfolding work on Eyeshot curves and segments. They test whether lines
 * overlap along a common direction, whether curves or composite curves match, and they stretch or
 * trim single curves. Most tests compare endpoints, centres or lengths against the class-level
 * _dTolerance or a tolerance passed in. Curve kinds are told apart by comparing type names, so a
 * subclass of Line, Arc or Circle falls into the general branch. The composite-curve comparisons
 * build on the single-curve AreSame and the segment overlap test.
 */
using System;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Collections.Generic;
using System.Linq;
using UnfoldSettings;

namespace UnfoldFileFormat
{
    static public partial class CustomLib2D
    {
        #region Delegate

        /// <summary>
        /// Delegate that returns the total length of a composite curve.
        /// </summary>
        private static Func<CompositeCurve, double> aw = delegate (CompositeCurve In) { return In.Length(); };

        #endregion

        /****************************************************************************************************/

        public static bool AreIncluded(Segment3D segRef, Point3D point1, Point3D point2)
        {
            // Endpoints must sit within a tenth of the user tolerance of the segment to count as
            // included.
            double dTolerance = UserMode._dTolerance / 10.0;

            // ClosestPointTo gives a parameter on the segment, and PointAt turns it back into the
            // nearest point so the distance can be measured.
            double dClosestPointPosition1 = segRef.ClosestPointTo(point1);
            double dClosestPointPosition2 = segRef.ClosestPointTo(point2);

            Point3D point3 = segRef.PointAt(dClosestPointPosition1);
            Point3D point4 = segRef.PointAt(dClosestPointPosition2);

            // Both points must pass. One point off the segment makes the whole test fail.
            if (point1.DistanceTo(point3) < dTolerance && point2.DistanceTo(point4) < dTolerance)
                return true;

            return false;
        }

        //------------------------------------------------------------------------------------------------//

        public static ICurve Maximize(ICurve inputCurve)
        {
            // Only an exact Line or Arc is changed. Any other curve is returned as the same
            // object.
            if (inputCurve.GetType().Name == typeof(Line).Name)
            {
                Vector3D vect = new Vector3D(inputCurve.StartPoint, inputCurve.EndPoint);
                // The direction is rescaled to 1000 units, so the new line extends 1000 past each
                // original end along the same axis.
                vect.Length = 1000;
                return new Line((Point3D)inputCurve.StartPoint - vect, (Point3D)inputCurve.EndPoint + vect);
            }
            else if (inputCurve.GetType().Name == typeof(Arc).Name)
            {
                Arc arc = inputCurve as Arc;
                // An arc is replaced by the result of Circle for that arc.
                return Circle(arc);
            }
            else
                return inputCurve;
        }

        /// <summary>
        /// Greedy search for the longest segment through a set of points. It returns null when
        /// fewer than two points are given.
        /// </summary>
        public static Segment3D MaximizeSeg(List<Point3D> lVertices)
        {
            Segment3D _Segment3D = null;
            if (lVertices.Count > 1)
            {
                _Segment3D = new Segment3D(lVertices[0], lVertices[1]);
                // Each further point may replace either end of the current segment, whichever
                // gives the longer new segment, and only if that beats the current length. Example
                // for (0,0),(1,0),(3,0): the start is 0–1 with length 1. At (3,0), A = (0,0)–(3,0)
                // has length 3 and B = (3,0)–(1,0) has length 2. A is longer than 1, so the result
                // becomes (0,0)–(3,0).
                for (int i = 2; i < lVertices.Count; i++)
                {
                    Segment3D _Segment3DA = new Segment3D(_Segment3D.P0, lVertices[i]);
                    Segment3D _Segment3DB = new Segment3D(lVertices[i], _Segment3D.P1);

                    if (_Segment3DA.Length > _Segment3DB.Length)
                    {
                        if (_Segment3DA.Length > _Segment3D.Length)
                            _Segment3D = _Segment3DA;
                    }
                    else
                    {
                        if (_Segment3DB.Length > _Segment3D.Length)
                            _Segment3D = _Segment3DB;
                    }
                }
            }

            return _Segment3D;
        }

        /********************************** LineToLine ******************************************/
        public static bool AreColinearAndIntersected(Segment3D seg1, Segment3D seg2, out Segment3D segInter, out List<Segment3D> lRemainingSeg, double dTolerance)
        {
            // Returns true only when the segments are parallel within dTolerance and overlap over
            // more than dTolerance. The out values stay null and empty otherwise.
            bool bResult = false;
            segInter = null;
            lRemainingSeg = new List<Segment3D>();

            Segment3D _MaxSegment;

            Vector3D vect1 = new Vector3D(seg1.P0, seg1.P1);
            Vector3D vect2 = new Vector3D(seg2.P0, seg2.P1);

            // Unit vectors are compared both as given and with one flipped, so segments drawn in
            // opposite directions still count.
            vect1.Normalize();
            vect2.Normalize();
            bool bCr1 = vect1.DistanceTo(vect2) < dTolerance;
            bool bCr2 = vect1.DistanceTo(-1 * vect2) < dTolerance;
            if (bCr1 || bCr2)
            {
                List<Point3D> lInsidePoints = new List<Point3D>();
                List<Point3D> lOutSidePoints = new List<Point3D>();

                // Each endpoint is classified against the other segment with a fixed 0.001
                // tolerance. Points inside form the overlap, and points outside become the ends of
                // the leftover pieces.
                if (seg1.P0.IsInsideSeg(seg2, 0.001)) lInsidePoints.Add(seg1.P0); else lOutSidePoints.Add(seg1.P0);
                if (seg1.P1.IsInsideSeg(seg2, 0.001)) lInsidePoints.Add(seg1.P1); else lOutSidePoints.Add(seg1.P1);

                if (seg2.P0.IsInsideSeg(seg1, 0.001)) lInsidePoints.Add(seg2.P0); else lOutSidePoints.Add(seg2.P0);
                if (seg2.P1.IsInsideSeg(seg1, 0.001)) lInsidePoints.Add(seg2.P1); else lOutSidePoints.Add(seg2.P1);

                // At least two inside points are needed. If the segments only share one endpoint,
                // both copies of it end up here and give a zero-length overlap, which the length
                // check below rejects.
                if (lInsidePoints.Count > 1)
                {
                    _MaxSegment = MaximizeSeg(lInsidePoints);
                    if (_MaxSegment != null && _MaxSegment.Length > dTolerance)
                        segInter = _MaxSegment;
                    else segInter = null;

                    if (segInter != null)
                    {
                        bResult = true;

                        if (lOutSidePoints.Count > 0)
                        {
                            // Each outside point is joined to the nearer end of the overlap.
                            // Example: seg1 (0,0)–(4,0) and seg2 (2,0)–(6,0) give overlap
                            // (4,0)–(2,0). Outside point (0,0) gives (2,0)–(0,0), and (6,0) gives
                            // (6,0)–(4,0).
                            foreach (var item in lOutSidePoints)
                            {
                                if (item.DistanceTo(segInter.P0) < item.DistanceTo(segInter.P1))
                                    lRemainingSeg.Add(new Segment3D(item, segInter.P0));
                                else
                                    lRemainingSeg.Add(new Segment3D(segInter.P1, item));
                            }
                        }
                    }
                }
            }

            return bResult;
        }

        /// <summary>
        /// True only when both vectors are non-null and point the same way. Opposite directions
        /// fail, unlike AreSimilar for vectors.
        /// </summary>
        public static bool SameDirection(Vector3D v1, Vector3D v2)
        {
            bool bResult = false;
            if (v1 != null && v2 != null)
            {
                // The cloned vectors are normalized, not the arguments.
                Vector3D _v1 = v1.Clone() as Vector3D;
                Vector3D _v2 = v2.Clone() as Vector3D;

                _v1.Normalize();
                _v2.Normalize();

                if (_v1.DistanceTo(_v2) < _dTolerance)
                    bResult = true;
            }
            return bResult;
        }

        /// <summary>
        /// Circles match when both the radius and the centre agree within _dTolerance. Null input
        /// gives false.
        /// </summary>
        public static bool AreSimilar(Circle circle1, Circle circle2)
        {
            bool bResult = false;
            if (circle1 != null && circle2 != null)
            {
                if (Math.Abs(circle1.Radius - circle2.Radius) < _dTolerance && circle1.Center.DistanceTo(circle2.Center) < _dTolerance)
                    return true;
            }
            return bResult;
        }

        /// <summary>
        /// True only when the composite curve is a single Line whose ends meet the segment's ends,
        /// in either order, within _dTolerance.
        /// </summary>
        public static bool AreSimilar(Segment3D seg1, CompositeCurve cc1)
        {
            bool bResult = false;
            if (seg1 != null && cc1 != null)
            {
                if (cc1.CurveList.Count == 1 && cc1.CurveList[0].GetType().Name == typeof(Line).Name)
                {
                    if ((seg1.P0.DistanceTo(cc1.CurveList[0].StartPoint) < _dTolerance && seg1.P1.DistanceTo(cc1.CurveList[0].EndPoint) < _dTolerance) ||
                        (seg1.P1.DistanceTo(cc1.CurveList[0].StartPoint) < _dTolerance && seg1.P0.DistanceTo(cc1.CurveList[0].EndPoint) < _dTolerance))
                    {
                        bResult = true;
                    }
                }
            }

            return bResult;
        }

        /// <summary>
        /// Checks whether cc2 is a cyclic rotation of cc1, comparing only the curve type and length
        /// of each element, not its position. The order must run the same way. Empty or
        /// unequal-size lists give false.
        /// </summary>
        public static bool AreSimilar(CompositeCurve cc1, CompositeCurve cc2, double dTolerance)
        {
            bool bResult = false;

            if (cc1 != null && cc2 != null && cc1.CurveList.Count == cc2.CurveList.Count)
            {
                // Each element of cc2 whose type and length match cc1's first curve is tried as
                // the starting offset _k.
                for (int _k = 0; _k < cc2.CurveList.Count; _k++)
                {
                    bool bFail = false;

                    if (cc1.CurveList[0].GetType().Name == cc2.CurveList[_k].GetType().Name &&
                        Math.Abs(cc1.CurveList[0].Length() - cc2.CurveList[_k].Length()) < dTolerance)
                    {
                        int j = 1;
                        // cc1 is walked forward with j while cc2 runs from _k+1 to its end, then
                        // wraps from 0 up to _k. Example: lengths [1,2,3] against [2,3,1] match at
                        // _k=2, then 2↔2 and 3↔3 after the wrap, so the result is true.
                        for (int i = _k + 1; i < cc2.CurveList.Count; i++)
                        {
                            if (cc1.CurveList[j].GetType().Name != cc2.CurveList[i].GetType().Name ||
                                Math.Abs(cc1.CurveList[j].Length() - cc2.CurveList[i].Length()) > dTolerance)
                            {
                                bFail = true;
                                break;
                            }

                            j++;
                        }

                        if (!bFail)
                        {
                            for (int i = 0; i < _k; i++)
                            {
                                if (cc1.CurveList[j].GetType().Name != cc2.CurveList[i].GetType().Name ||
                                    Math.Abs(cc1.CurveList[j].Length() - cc2.CurveList[i].Length()) > dTolerance)
                                {
                                    bFail = true;
                                    break;
                                }

                                j++;
                            }
                        }

                        if (!bFail)
                        {
                            bResult = true;
                            break;
                        }
                    }
                }
            }

            return bResult;
        }


        /// <summary>
        /// Vectors match when they are parallel in either direction within _dTolerance. Null input
        /// gives false.
        /// </summary>
        public static bool AreSimilar(Vector3D v1, Vector3D v2)
        {
            bool bResult = false;
            if (v1 != null && v2 != null)
            {
                Vector3D _v1 = v1.Clone() as Vector3D;
                Vector3D _v2 = v2.Clone() as Vector3D;

                _v1.Normalize();
                _v2.Normalize();
                if (_v1.DistanceTo(_v2) < _dTolerance || _v1.DistanceTo(-1 * _v2) < _dTolerance)
                    bResult = true;
            }
            return bResult;
        }

        /// <summary>
        /// Compares two single curves with a fixed 0.01 tolerance. The type names and lengths must
        /// match first. bRevert reports that curve2 runs the opposite way, and it can be set even
        /// when the final result is false.
        /// </summary>
        public static bool AreSame(ICurve curve1, ICurve curve2, out bool bRevert)
        {
            bool bResult = false;
            bRevert = false;

            double dTolerance = 0.01;
            if (curve1 != null && curve2 != null && curve1.GetType().Name == curve2.GetType().Name && Math.Abs(curve1.Length() - curve2.Length()) < dTolerance)
            {
                // Circles and closed arcs have no distinct endpoints, so centre and radius decide.
                if (curve1.GetType().Name == typeof(Circle).Name)
                {
                    Circle _c1 = curve1 as Circle;
                    Circle _c2 = curve2 as Circle;

                    bResult = _c1.Center.DistanceTo(_c2.Center) < dTolerance ? Math.Abs(_c1.Radius - _c2.Radius) < dTolerance : false;
                }
                else if (curve1.IsClosed && curve1.GetType().Name == typeof(Arc).Name)
                {
                    Arc _A1 = curve1 as Arc;
                    Arc _A2 = curve2 as Arc;

                    bResult = _A1.Center.DistanceTo(_A2.Center) < dTolerance ? Math.Abs(_A1.Radius - _A2.Radius) < dTolerance : false;
                }
                else
                {
                    bool bAreSP = false;
                    // Open curves must have matching endpoints, either directly or crossed. The
                    // crossed case marks the curves as reversed.
                    if (curve1.StartPoint.DistanceTo(curve2.StartPoint) < dTolerance && curve1.EndPoint.DistanceTo(curve2.EndPoint) < dTolerance)
                        bAreSP = true;
                    else if (curve1.StartPoint.DistanceTo(curve2.EndPoint) < dTolerance && curve1.EndPoint.DistanceTo(curve2.StartPoint) < dTolerance)
                    {
                        bAreSP = true;
                        bRevert = true;
                    }

                    if (bAreSP)
                    {
                        if (curve1.GetType().Name == typeof(Line).Name)
                            bResult = true;
                        else if (curve1.GetType().Name == typeof(Arc).Name)
                        {
                            Arc _A1 = curve1 as Arc;
                            Arc _A2 = curve2 as Arc;

                            // Two arcs with the same ends and length can still bulge to opposite
                            // sides, so their midpoints must agree too.
                            bResult = _A1.MidPoint.DistanceTo(_A2.MidPoint) < dTolerance;
                        }
                        else if (curve1.GetType().Name == typeof(Curve).Name)
                        {
                            // For a reversed Curve, each tangent is compared with the negated
                            // tangent at the opposite end of the other curve. Any other open type,
                            // such as an unlisted curve class, gives false.
                            if (bRevert)
                                bResult = curve1.StartTangent.DistanceTo(-1 * curve2.EndTangent) < dTolerance &&
                                curve1.EndTangent.DistanceTo(-1 * curve2.StartTangent) < dTolerance ? true : false;
                            else
                                bResult = curve1.StartTangent.DistanceTo(curve2.StartTangent) < dTolerance &&
                                curve1.EndTangent.DistanceTo(curve2.EndTangent) < dTolerance ? true : false;
                        }
                    }
                }
            }
            return bResult;
        }

        /// <summary>
        /// Segments match when their endpoints agree within _dTolerance, directly or crossed. The
        /// crossed case sets bRevert.
        /// </summary>
        public static bool AreSame(Segment3D seg1, Segment3D seg2, out bool bRevert, bool bAnalyse = false)
        {
            bool bResult = false;
            bRevert = false;


            if (seg1 != null && seg2 != null)
            {
                if (seg1.P0.DistanceTo(seg2.P0) < _dTolerance && seg1.P1.DistanceTo(seg2.P1) < _dTolerance)
                {
                    bResult = true;
                }
                else if (seg1.P0.DistanceTo(seg2.P1) < _dTolerance && seg1.P1.DistanceTo(seg2.P0) < _dTolerance)
                {
                    bResult = true;
                    bRevert = true;
                }
            }

            return bResult;
        }
        /// <summary>
        /// Checks that two composite curves hold the same curves in cyclic order, running in either
        /// direction. The first curve in cc2 that matches cc1's first curve fixes both the starting
        /// index and the direction.
        /// </summary>
        public static bool AreSame(devDept.Eyeshot.Entities.CompositeCurve cc1, devDept.Eyeshot.Entities.CompositeCurve cc2, out bool bRevert, bool bAnalyse = false)
        {
            bool bResult = false;
            bRevert = false;

            if (cc1 != null && cc2 != null && cc1.CurveList.Count == cc2.CurveList.Count)
            {
                int iRef = -1;

                for (int i = 0; i < cc2.CurveList.Count; i++)
                {
                    // bRevert comes from the single-curve AreSame on this match, and that decides
                    // which way cc2 is walked below.
                    if (AreSame(cc1.CurveList[0], cc2.CurveList[i], out bRevert))
                    {
                        iRef = i;
                        break;
                    }
                }

                if (iRef > -1)
                {
                    bool bFoundNotSame = false;
                    bool bRevertNotUse;
                    int iI = 0;
                    if (bRevert)
                    {
                        // In reverse, cc2 is walked down from iRef to 0 and then from its last
                        // curve down to iRef+1. Example: [a,b,c] against [c',b',a'] matches a with
                        // a' at iRef=2, then b with b' and c with c'.
                        for (int i = iRef; i > -1; i--)
                        {
                            // Each pair only needs to be the same curve in some orientation. The
                            // per-pair reversal flag is ignored.
                            if (!AreSame(cc1.CurveList[iI++], cc2.CurveList[i], out bRevertNotUse))
                            {
                                bFoundNotSame = true;
                                break;
                            }
                        }
                        if (!bFoundNotSame)
                        {
                            for (int i = cc2.CurveList.Count - 1; i > iRef; i--)
                            {
                                if (!AreSame(cc1.CurveList[iI++], cc2.CurveList[i], out bRevertNotUse))
                                {
                                    bFoundNotSame = true;
                                    break;
                                }
                            }
                        }

                    }
                    else
                    {
                        // Going forward, cc2 runs from iRef to its end and then wraps from 0 to
                        // iRef-1, while iI steps through cc1 from its start.
                        for (int i = iRef; i < cc2.CurveList.Count; i++)
                        {
                            if (!AreSame(cc1.CurveList[iI++], cc2.CurveList[i], out bRevertNotUse))
                            {
                                bFoundNotSame = true;
                                break;
                            }
                        }
                        if (!bFoundNotSame)
                        {
                            for (int i = 0; i < iRef; i++)
                            {
                                if (!AreSame(cc1.CurveList[iI++], cc2.CurveList[i], out bRevertNotUse))
                                {
                                    bFoundNotSame = true;
                                    break;
                                }
                            }
                        }
                    }

                    bResult = !bFoundNotSame;
                }
            }

            return bResult;
        }


        /// <summary>
        /// True only for a single-Line composite that lies along the segment and overlaps it by
        /// more than _dTolerance. The overlap and leftover pieces are discarded.
        /// </summary>
        public static bool AreColinearAndIntersected(Segment3D seg1, CompositeCurve cc1)
        {
            bool bResult = false;
            if (seg1 != null && cc1 != null)
            {
                if (cc1.CurveList.Count == 1 && cc1.CurveList[0].GetType().Name == typeof(Line).Name)
                {
                    {
                        Segment3D _SegInter;
                        List<Segment3D> lRemSeg;
                        if (CustomLib2D.AreColinearAndIntersected(seg1, new Segment3D(cc1.StartPoint, cc1.EndPoint), out _SegInter, out lRemSeg, _dTolerance))
                        {

                            bResult = true;
                        }
                    }
                }
            }

            return bResult;
        }

        /// <summary>
        /// Returns the part of a curve from pNewStart to its original end. Null input gives null,
        /// and unsupported types are returned unchanged.
        /// </summary>
        public static ICurve SubICurve(ICurve refCurve, Point3D pNewStart)
        {
            ICurve iCurve = null;
            if (refCurve != null && pNewStart != null)
            {
                // The new line starts exactly at pNewStart. The point is not projected onto the
                // original line.
                if (refCurve.GetType().Name == typeof(Line).Name)
                    iCurve = new Line(pNewStart, refCurve.EndPoint);
                else if (refCurve.GetType().Name == typeof(Arc).Name)
                {
                    Arc _Arc = refCurve as Arc;
                    // tStart is the arc parameter nearest pNewStart, and it gives the start of the
                    // parameter range halved below.
                    double tStart;
                    _Arc.ClosestPointTo(pNewStart, out tStart);
                    // The new arc passes through the point halfway between pNewStart and the old
                    // end point, which keeps it on the same side.
                    iCurve = new Arc(pNewStart, _Arc.PointAt((tStart + _Arc.Domain.t1) / 2.0), _Arc.EndPoint);
                }
                else if (refCurve.GetType().Name == typeof(Curve).Name)
                {
                    Curve _Curve = refCurve as Curve;
                    // For a general Curve the trimmed piece comes from SubCurve through its out
                    // parameter.
                    _Curve.SubCurve(pNewStart, refCurve.EndPoint, out iCurve);
                }
                else
                    iCurve = refCurve;
            }
            return iCurve;
        }
    }
}
