/*
 * Extends the line segment NSegment with NC trajectory data, serialized with protobuf-net:
 * compensation, quality, flags, attribute, piercing, lead-in quality, bevel angles, parent contour
 * and function calls. Each split or sub-curve call runs the base geometry and wraps every
 * resulting piece in a new NCSegment that copies this segment's data. It then clears piercing type
 * and lead-in quality on pieces that no longer begin where this segment begins. Public overrides
 * route through explicit ICurve implementations so both call paths share one body. Only the
 * parametric SplitAt handles bevel angles; the other operations throw when CHMFAngles is set.
 */
namespace CAMData.CAMGeometry
{
    using CAMData.Geometry.Classes;
    using devDept.Eyeshot.Entities;
    using devDept.Geometry;
    using ProtoBuf;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;

    [ProtoContract]
    public class NCSegment : NSegment, INCTrajectory, INCContourElement, ICurve, ICloneable
    {
        #region Constructors
        /// <summary>
        /// Gives a zero-length segment at the origin with every NC property at its default and
        /// CHMFAngles null.
        /// </summary>
        public NCSegment() : base(0, 0, 0, 0) { }

        /// <summary>
        /// Copies Parent's NC data onto new geometry; CHMFAngles, ParentContour and FunctionCalls
        /// are assigned by reference, so the angle object and call list stay shared with Parent
        /// unless replaced later.
        /// </summary>
        public NCSegment(ICurve curve, NCSegment Parent) : base(curve)
        {
            ToolCompensation = Parent.ToolCompensation;
            Quality = Parent.Quality;
            ReverseCut = Parent.ReverseCut;
            IsCutted = Parent.IsCutted;
            Attribute = Parent.Attribute;
            CHMFAngles = Parent.CHMFAngles;
            ParentContour = Parent.ParentContour;
            FunctionCalls = Parent.FunctionCalls;
            LeadInQuality = Parent.LeadInQuality;
            PiercingType = Parent.PiercingType;
        }

        /// <summary>
        /// Geometry only: NC properties keep their defaults and CHMFAngles stays null.
        /// </summary>
        public NCSegment(ICurve other) : base(other) { }
        /// <summary>
        /// Same reference sharing as the constructor above for the angle object, parent contour and
        /// function-call list.
        /// </summary>
        public NCSegment(NCSegment other) : base((NSegment)other)
        {
            ToolCompensation = other.ToolCompensation;
            Quality = other.Quality;
            ReverseCut = other.ReverseCut;
            IsCutted = other.IsCutted;
            Attribute = other.Attribute;
            CHMFAngles = other.CHMFAngles;
            ParentContour = other.ParentContour;
            FunctionCalls = other.FunctionCalls;
            LeadInQuality = other.LeadInQuality;
            PiercingType = other.PiercingType;
        }

        public NCSegment(double x1, double y1, double x2, double y2) : base(x1, y1, x2, y2) { }
        #endregion

        #region Clone Interface ICloneable Members
        /// <summary>
        /// The clone therefore shares CHMFAngles, ParentContour and FunctionCalls with the source.
        /// </summary>
        public override object Clone()
        {
            return new NCSegment(this);
        }
        #endregion
        #region properties
        [ProtoMember(1)]
        public ToolCorrection ToolCompensation { get; set; }

        [ProtoMember(2)]
        public byte Quality { get; set; }

        [ProtoMember(3)]
        public bool ReverseCut { get; set; }

        [ProtoMember(4)]
        public bool IsCutted { get; set; }

        [ProtoMember(5)]
        public TrajectoryAttribute Attribute { get; set; }

        /// <summary>
        /// AsReference makes segments that share one angle object still share it after a protobuf
        /// round trip.
        /// </summary>
        [ProtoMember(6, AsReference = true)]
        public NCCHMFAngles CHMFAngles { get; set; }

        [ProtoMember(7, AsReference = true)]
        public NCContour ParentContour { get; set; }

        /// <summary>
        /// OverwriteList makes deserialization replace the list instead of appending to an existing
        /// one.
        /// </summary>
        [ProtoMember(8, AsReference = true, OverwriteList = true)]
        public List<NCFunctionCall> FunctionCalls { get; set; }

        [ProtoMember(9)]
        public byte LeadInQuality { get; set; }

        [ProtoMember(10)]
        public PiercingType PiercingType { get; set; }

        /// <summary>
        /// Always zero here; the member exists only to fulfil INCContourElement.
        /// </summary>
        public double Edge2Next
        {
            get { return 0; }
        }
        public double NextMvtLength { get { return 0; } }
        #endregion properties

        #region ICurve members
        public override bool SplitAt(double t, out ICurve lower, out ICurve upper)
        {
            // Forwards to the explicit interface body so calls through the class and through
            // ICurve run the same code.
            return (this as ICurve).SplitAt(t, out lower, out upper);
        }
        bool ICurve.SplitAt(double t, out ICurve lower, out ICurve upper)
        {
            ICurve lower0 = null;
            ICurve upper0 = null;
            var res = base.SplitAt(t, out lower0, out upper0);
            if (res)
            {
                lower = new NCSegment(lower0, this);
                upper = new NCSegment(upper0, this);

                (upper as NCSegment).PiercingType = PiercingType.ptNone;
                (upper as NCSegment).LeadInQuality = 0;
                // Angles are split by length, not by t: t becomes a length from the start, then a
                // fraction of Length(), e.g. length 100 and t at 40 split B 0 to 20 into 0 to 8
                // and 8 to 20.
                if (CHMFAngles != null)
                {
                    double lLength = 0;
                    base.GetLengthFromParam(t, ref lLength);
                    NCCHMFAngles b1, b2;
                    // If the angle split is refused, as when the point lies within 0.001 of an
                    // end, both halves keep sharing the original angle object.
                    if (CHMFAngles.SplitAt(Length(), lLength, out b1, out b2))
                    {
                        (lower as NCSegment).CHMFAngles = b1;
                        (upper as NCSegment).CHMFAngles = b2;

                    }

                }
                return res;
            }
            else
            {
                lower = null;
                upper = null;
                return res;
            }

        }
        public override bool SplitBy(IList<Point3D> points, out ICurve[] segments)
        {
            return (this as ICurve).SplitBy(points, out segments);
        }
        bool ICurve.SplitBy(IList<Point3D> points, out ICurve[] segments)
        {
            bool res = false;
            NCSegment[] lSegments = null;
            ICurve[] ls = null;
            // Bevelled segments cannot be split by points; the exception is thrown before any
            // geometry work.
            if (CHMFAngles != null)
            {
                throw new NotImplementedException("NCSegment.SplitBy with bevel");
            }
            res = base.SplitBy(points, out ls);
            if (res)
            {
                // Base pieces are wrapped in order, and only the first keeps piercing and lead-in
                // quality.
                lSegments = new NCSegment[ls.Count()];
                int i = 0;
                foreach (var v in ls)
                {
                    lSegments[i] = new NCSegment(v, this);
                    if (i > 0)
                    {
                        lSegments[i].PiercingType = PiercingType.ptNone;
                        lSegments[i].LeadInQuality = 0;
                    }
                    i++;
                }
                segments = lSegments;
            }
            else
            {
                segments = null;
            }
            return res;
        }

        public override bool SplitBy(Point3D pt, out ICurve lower, out ICurve upper)
        {
            return (this as ICurve).SplitBy(pt, out lower, out upper);
        }
        bool ICurve.SplitBy(Point3D pt, out ICurve lower, out ICurve upper)
        {
            ICurve lower0 = null;
            ICurve upper0 = null;
            // Same bevel restriction as the point-list split.
            if (CHMFAngles != null)
            {
                throw new NotImplementedException("NCSegment.SplitBy with bevel");
            }
            var res = base.SplitBy(pt, out lower0, out upper0);
            if (res)
            {
                lower = new NCSegment(lower0, this);
                // As in SplitAt, only the lower piece keeps piercing and lead-in quality.
                upper = new NCSegment(upper0, this);
                (upper as NCSegment).PiercingType = PiercingType.ptNone;
                (upper as NCSegment).LeadInQuality = 0;
                return res;
            }
            else
            {
                lower = null;
                upper = null;
                return res;
            }
        }
        public override bool SubCurve(Point3D startPt, Point3D endPt, out ICurve sub)
        {
            return (this as ICurve).SubCurve(startPt, endPt, out sub);
        }
        bool ICurve.SubCurve(Point3D startPt, Point3D endPt, out ICurve sub)
        {
            NCSegment lNewCurve = null;
            ICurve ls = null;
            if (CHMFAngles != null)
            {
                throw new NotImplementedException("NCSegment.SubCurve with bevel");
            }
            var res = base.SubCurve(startPt, endPt, out ls);
            if (res)
            {
                lNewCurve = new NCSegment(ls, this);
                // A sub-curve starting 0.001 or more from this segment's start is treated as
                // beginning inside the element and loses its pierce; one starting at the same
                // point keeps it.
                if (lNewCurve.StartPoint.DistanceTo(this.StartPoint) >= 0.001)
                {
                    lNewCurve.PiercingType = PiercingType.ptNone;
                    lNewCurve.LeadInQuality = 0;
                }

                sub = lNewCurve;
                return res;
            }
            else
            {
                sub = null;
                return res;
            }
        }

        public override bool SubCurve(double startParam, double endParam, out ICurve sub)
        {
            return (this as ICurve).SubCurve(startParam, endParam, out sub);
        }
        bool ICurve.SubCurve(double startParam, double endParam, out ICurve sub)
        {
            bool res = false;
            NCSegment lNewCurve = null;
            ICurve ls = null;
            if (CHMFAngles != null)
            {
                throw new NotImplementedException("NCSegment.SubCurve with bevel");
            }
            res = base.SubCurve(startParam, endParam, out ls);
            if (res)
            {
                lNewCurve = new NCSegment(ls, this);
                // Same start-distance rule as the point-based SubCurve, applied after the
                // parametric cut.
                if (lNewCurve.StartPoint.DistanceTo(this.StartPoint) >= 0.001)
                {
                    lNewCurve.PiercingType = PiercingType.ptNone;
                    lNewCurve.LeadInQuality = 0;
                }
                sub = lNewCurve;
                res = true;
            }
            else
            {
                sub = null;
            }
            return res;
        }
        #endregion

    }



}
