/*
 * Wraps the Eyeshot Line as NSegment so straight segments can take part in the program's ICurve
 * and INCurve curve operations. Each split or sub-curve call runs the base Line operation and
 * rewraps every resulting piece as an NSegment, so callers keep the derived type. Length-based
 * operations first turn a length into a parameter through GetParamFromLength and fail when that
 * mapping fails. Point comparisons use NTolerance.Tolerance, and ProtoInclude registers NCSegment
 * as a serializable subtype.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using CAMData.Geometry.Interfaces;

namespace CAMData.Geometry.Classes
{
    /// <summary>
    /// A segment is a Line with implementation of the ICurve interface for miscellaneous curve Functions
    /// </summary>
    [ProtoContract]
    [ProtoInclude(3001, typeof(CAMData.CAMGeometry.NCSegment))]
    public class NSegment : Line, ICurve, INCurve, ICloneable
    {
        /// <summary>
        /// A zero-length segment at the origin.
        /// </summary>
        public NSegment() : base(0, 0, 0, 0) { }
        public NSegment(NSegment other) : base(other) { }

        public NSegment(Line other) : base(other) { }

        /// <summary>
        /// Accepts any ICurve but copies it as a Line; this is how split and sub-curve results are
        /// rewrapped below.
        /// </summary>
        public NSegment(ICurve otherSegment) : base(otherSegment as Line) { }

        /// <summary>
        /// Both ends are placed in the XY plane at z = 0.
        /// </summary>
        public NSegment(double x1, double y1, double x2, double y2) : base(x1, y1, 0, x2, y2, 0) { }

        /// <summary>
        /// Deep copy of the NSegment
        /// </summary>
        /// <returns></returns>
        public override Object Clone()
        {
            // The copy constructor makes the clone an NSegment rather than a plain Line.
            return new NSegment(this);
        }

        ~NSegment()
        {
            this.Dispose();
        }

        /// <summary>
        /// The cast reaches the explicit ICurve implementation below, which cannot be called by
        /// name on the class; derived classes can override this entry point.
        /// </summary>
        public virtual bool SplitAt(double t, out ICurve lower, out ICurve upper)
        {
            return ((ICurve)this).SplitAt(t, out lower, out upper);
        }

        /// <summary>
        /// Returns false with both pieces null when the base split fails; otherwise both halves are
        /// new NSegments.
        /// </summary>
        bool ICurve.SplitAt(double t, out ICurve lower, out ICurve upper)
        {
            ICurve lw = null;
            ICurve up = null;
            bool crv = base.SplitAt(t, out lw, out up);
            if (crv)
            {
                lower = new NSegment(lw);
                upper = new NSegment(up);
                return crv;
            }
            else
            {
                lower = null;
                upper = null;
                return crv;
            }
        }

        public virtual bool SplitBy(IList<Point3D> points, out ICurve[] segments)
        {
            return ((ICurve)this).SplitBy(points, out segments);
        }

        bool ICurve.SplitBy(IList<Point3D> points, out ICurve[] segments)
        {
            bool result = false;
            NSegment[] nsegments = null;
            ICurve[] ss = null;
            result = base.SplitBy(points, out ss);
            if (result)
            {
                // Pieces are copied one by one into a new array of NSegments, keeping the order
                // the base split returned.
                nsegments = new NSegment[ss.Count<ICurve>()];
                int i = 0;
                foreach(ICurve c in ss)
                {
                    nsegments[i] = new NSegment(c);
                    ++i;
                }
                segments = nsegments;
            }
            else
            {
                segments = null;
            }
            return result;
        }

        public virtual bool SplitBy(Point3D pt, out ICurve lower, out ICurve upper)
        {
            return ((ICurve)this).SplitBy(pt, out lower, out upper);
        }

        bool ICurve.SplitBy(Point3D pt, out ICurve lower, out ICurve upper)
        {
            ICurve lw = null;
            ICurve up = null;
            bool res = base.SplitBy(pt, out lw, out up);
            if (res)
            {
                lower = new NSegment(lw);
                upper = new NSegment(up);
                return res;
            }
            else
            {
                lower = null;
                upper = null;
                return res;
            }
        }

        public virtual bool SubCurve(Point3D startPt, Point3D endPt, out ICurve sub)
        {
            return ((ICurve)this).SubCurve(startPt, endPt, out sub);
        }

        bool ICurve.SubCurve(Point3D startPt, Point3D endPt, out ICurve sub)
        {
            NSegment s = null;
            ICurve ss = null;
            // On success the single piece is rewrapped; on failure sub is null.
            bool result = base.SubCurve(startPt, endPt, out ss);
            if (result)
            {
                s = new NSegment(ss);
                sub = s;
                return result;
            }
            else
            {
                sub = null;
                return result;
            }
        }

        public virtual bool SubCurve(double startParam, double endParam, out ICurve sub)
        {
            return ((ICurve)this).SubCurve(startParam, endParam, out sub);
        }

        bool ICurve.SubCurve(double startParam, double endParam, out ICurve sub)
        {
            bool result = false;
            NSegment s = null;
            ICurve ss = null;
            result = base.SubCurve(startParam, endParam, out ss);
            if (result)
            {
                s = new NSegment(ss);
                sub = s;
                result = true;
            }
            else
            {
                sub = null;
            }
            return result;
        }

        #region -------------------------- Implementation of INCurve ---------------------------------
        public double EntityLength
        {
            get { return this.Length(); }
        }

        /// <summary>
        /// A single segment encloses no area and has no winding, hence zero surface and no
        /// orientation.
        /// </summary>
        public double Surface
        {
            get { return 0; }
        }

        public CurveOrientation Orientation
        {
            get { return CurveOrientation.None; }
        }
        
        public Point3D PointAtLength(double length)
        {
            double t = 0;
            // Lengths that GetParamFromLength cannot map give null rather than a point.
            if (GetParamFromLength(length, ref t))
            {
                return PointAt(t);
            }
            else
                return null;
        }

        public Vector3D TangentAtLength(double length)
        {
            double t = 0;
            if (GetParamFromLength(length, ref t))
            {
                // A line's tangent is the same everywhere, so the mapped parameter only serves to
                // check the length.
                return Tangent;
            }
            else
                return new Vector3D();
        }

        public Vector3D NormalAtLength(double length)
        {
            double t = 0;
            if (GetParamFromLength(length, ref t))
            {
                return NormalAt(t);
            }
            else
                return new Vector3D();
        }

        public bool GetTangentsAtLength(double length, out Vector3D InTangent, out Vector3D OutTangent)
        {
            double t = 0;
            if (GetParamFromLength(length, ref t))
            {
                InTangent = this.Tangent.Clone() as Vector3D;
                // Both outputs refer to the same vector object, since a segment has no corner;
                // changing one changes the other.
                OutTangent = InTangent;
                return true;
            }
            else
            {
                InTangent = new Vector3D();
                OutTangent = InTangent;
                return false;
            }
        }

        public bool SplitAtLength(double length, out ICurve lower, out ICurve upper)
        {
            double t = 0;
            lower = null;
            upper = null;
            // The split is attempted only if the length maps to a parameter; otherwise both
            // outputs stay null.
            return GetParamFromLength(length, ref t) && SplitAt(t, out lower, out upper);
        }

        public bool SubCurveByLength(double startLength, double endLength, out ICurve sub)
        {
            double t1 = 0;
            double t2 = 0;
            sub = null;
            // Both lengths must map to parameters before the sub-curve is taken between them; if
            // either fails, the method returns false with sub null.
            if (!GetParamFromLength(startLength, ref t1))
                return false;
            if (!GetParamFromLength(endLength, ref t2))
                return false;
            return SubCurve(t1, t2, out sub);
        }

        public bool SetStartPointByLength(double length, out ICurve newCurve)
        {
            newCurve = null;
            // Only two start positions are possible. Length 0 keeps this very instance, and a
            // length equal to the full length within tolerance gives a reversed clone; e.g. on a
            // segment 10 long, 10.00005 reverses and 5 fails.
            if (length == 0)
            {
                newCurve = this;
                return true;
            }
            else if (Math.Abs(Length() - length) < NTolerance.Tolerance)
            {
                newCurve = Clone() as NSegment;
                if (newCurve != null)
                {
                    newCurve.Reverse();
                    return true;
                }
                else
                    return false;
            }
            else
                return false;
        }

        public bool SetStartPoint(Point3D pt, out ICurve newCurve)
        {
            newCurve = null;
            // A point on the start returns this instance unchanged, not a copy; a point on the end
            // returns a reversed clone; any other point fails.
            if(Point3D.AreEqual(pt, StartPoint, NTolerance.Tolerance))
            {
                newCurve = this;
                return true;
            }
            else if(Point3D.AreEqual(pt, EndPoint, NTolerance.Tolerance))
            {
                newCurve = Clone() as NSegment;
                if (newCurve != null)
                {
                    newCurve.Reverse();
                    return true;
                }
                else
                    return false;
            }
            else
                return false;
        }

        public bool MergeWith(ICurve other, out ICurve merged)
        {
            merged = null;
            if (other == null)
                return false;
            NSegment otherSeg = other as NSegment;
            // Only collinear NSegments merge; other curve types return false.
            if(otherSeg != null && Line.AreCollinear(this, otherSeg))
            {
                merged = this.Clone() as NSegment;
                NSegment mergedSeg = merged as NSegment;
                if (otherSeg != null)
                {
                    double s1 = 0;
                    double s2 = 0;
                    // First pass: the other segment's ends are projected onto this one. It merges
                    // when one projection falls in this domain and the other segment's start lies
                    // on this line.
                    this.Project(otherSeg.StartPoint, out s1);
                    this.Project(otherSeg.EndPoint, out s2);
                    if (this.Domain.Includes(s1, false) || this.Domain.Includes(s2, false))
                    {
                        if (otherSeg.StartPoint.DistanceTo(this.PointAt(s1)) < NTolerance.Tolerance)
                        {
                            // The merged span runs from the smallest to the largest of this
                            // domain's ends and both projections; e.g. a domain 0 to 1 with
                            // projections 0.5 and 1.5 gives 0 to 1.5.
                            List<double> lst = new List<double>();
                            lst.Add(Domain.t0);
                            lst.Add(Domain.t1);
                            lst.Add(s1);
                            lst.Add(s2);
                            mergedSeg.StartPoint = this.PointAt(lst.Min());
                            mergedSeg.EndPoint = this.PointAt(lst.Max());
                            if(Math.Abs(Vector3D.AngleBetween(this.Direction, mergedSeg.Direction)) > NTolerance.Tolerance)
                            {
                                mergedSeg.Reverse();
                            }
                            return true;
                        }
                    }
                    // The second pass swaps roles. It catches the case where this segment's ends
                    // fall inside the other one while neither of the other's ends falls inside
                    // this one.
                    otherSeg.Project(this.StartPoint, out s1);
                    otherSeg.Project(this.EndPoint, out s2);
                    if (otherSeg.Domain.Includes(s1, false) || otherSeg.Domain.Includes(s2, false))
                    {
                        if (this.StartPoint.DistanceTo(otherSeg.PointAt(s1)) < NTolerance.Tolerance)
                        {
                            List<double> lst = new List<double>();
                            lst.Add(otherSeg.Domain.t0);
                            lst.Add(otherSeg.Domain.t1);
                            lst.Add(s1);
                            lst.Add(s2);
                            mergedSeg.StartPoint = otherSeg.PointAt(lst.Min());
                            mergedSeg.EndPoint = otherSeg.PointAt(lst.Max());
                            // Here the span is measured along the other segment, which may run the
                            // opposite way, so the merged segment is reversed when its direction
                            // departs from this one's.
                            if (Math.Abs(Vector3D.AngleBetween(this.Direction, mergedSeg.Direction)) > NTolerance.Tolerance)
                            {
                                mergedSeg.Reverse();
                            }
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public bool ConcatWith(ICurve other, out ICurve concatened)
        {
            concatened = null;
            if (other == null)
                return false;
            // This segment's end touching the other is checked first, giving this-then-other
            // order. Only otherwise is this segment's start checked, giving other-then-this. The
            // other curve is placed as given either way.
            if(NPoint3D.ArePointsEqual(this.EndPoint, other.StartPoint) ||
                NPoint3D.ArePointsEqual(this.EndPoint, other.EndPoint))
            {
                concatened = new NCompositeCurve(new List<ICurve>() { this, other });
                return true;
            }
            if(NPoint3D.ArePointsEqual(this.StartPoint, other.StartPoint) ||
                NPoint3D.ArePointsEqual(this.StartPoint, other.EndPoint))
            {
                concatened = new NCompositeCurve(new List<ICurve>() { other, this });
                return true;
            }
            return false;
        }

        public ICurve[] TrimmedOffset(double amount, double tol)
        {
            return TrimmedOffset(amount, cornerType.Round, 0D, tol);
        }

        public ICurve[] TrimmedOffset(double amount, cornerType ct, double tol)
        {
            return TrimmedOffset(amount, ct, 0, tol);
        }

        /// <summary>
        /// Corner type and miter limit are not passed on; every overload offsets through
        /// base.Offset with the Z axis as plane normal.
        /// </summary>
        public ICurve[] TrimmedOffset(double amount, cornerType ct, double miterLimit, double tol)
        {
            return base.Offset(amount, Vector3D.AxisZ, tol, true);
        }
        #endregion
    }
}
