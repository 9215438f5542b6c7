/*
 * Arc that carries machining attributes: tool compensation, quality, cut direction and state,
 * bevel (chamfer) angles, owning contour, function calls, lead-in quality and piercing type. These
 * attributes are serialized with protobuf-net. Each split or sub-curve call lets the base arc
 * compute the geometry, then wraps every resulting piece in a new NCArc that copies the source's
 * attributes. Pieces that no longer begin at the original start have their piercing type and
 * lead-in quality cleared, so only the first piece keeps the entry data. Chamfer angles are
 * divided only by SplitAt; the other operations throw while chamfer angles are set.
 */
using CAMData.Geometry;
using CAMData.Geometry.Classes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CAMData.CAMGeometry
{
    using devDept.Eyeshot.Entities;
    using devDept.Geometry;
    using ProtoBuf;

    [ProtoContract]
    public class NCArc : NArc, INCTrajectory, INCContourElement, ICurve, ICloneable
    {
        #region Constructors

        public NCArc() : base()
        {
        }

        /// <summary>
        /// Copy constructor. Reference-typed attributes are assigned, not duplicated, so the new
        /// arc shares the same FunctionCalls list and ParentContour with the source.
        /// </summary>
        public NCArc(NCArc other) : base((ICurve)other)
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
        /// <summary>
        /// Takes its geometry from curve and every attribute from Parent, so Parent must not be
        /// null. The split and sub-curve methods use it to turn base-class pieces back into NCArcs.
        /// </summary>
        public NCArc(ICurve curve, NCArc Parent) : base(curve)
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

        public NCArc(double xc, double yc, double r, double ad, double af) : base(xc, yc, r, ad, af) { }
        public NCArc(ICurve other) : base(other) { }
        #endregion

        #region Clone

        /// <summary>
        /// Goes through the copy constructor, so the clone shares the source's function call list
        /// and chamfer angles object.
        /// </summary>
        public override Object Clone()
        {
            return new NCArc(this);
        }
        #endregion

        #region Specifics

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
        /// AsReference makes protobuf-net write a shared instance once and restore it as one
        /// object, rather than as separate copies per arc.
        /// </summary>
        [ProtoMember(6, AsReference = true)]
        public NCCHMFAngles CHMFAngles { get; set; }

        /// <summary>
        /// Back-reference to the owning contour; AsReference keeps it pointing at that same contour
        /// instance after deserialization.
        /// </summary>
        [ProtoMember(7, AsReference = true)]
        public NCContour ParentContour { get; set; }

        /// <summary>
        /// Arcs report zero here and in NextMvtLength.
        /// </summary>
        public double Edge2Next => 0.0;

        public double NextMvtLength => 0.0;

        /// <summary>
        /// OverwriteList makes deserialization replace this list instead of appending to an
        /// existing one.
        /// </summary>
        [ProtoMember(8, AsReference = true, OverwriteList = true)]
        public List<NCFunctionCall> FunctionCalls { get; set; }

        [ProtoMember(9)]
        public byte LeadInQuality { get; set; }

        [ProtoMember(10)]
        public PiercingType PiercingType { get; set; }

        #endregion

        #region Split

        /// <summary>
        /// Forwards to the explicit ICurve implementation, so calls through the class and through
        /// the interface take the same path.
        /// </summary>
        public override bool SplitAt(double t, out ICurve lower, out ICurve upper)
        {
            bool r = ((ICurve)this).SplitAt(t, out lower, out upper);
            return (r);
        }

        bool ICurve.SplitAt(double t, out ICurve lower, out ICurve upper)
        {
            ICurve lw = null, up = null;
            bool r = base.SplitAt(t, out lw, out up);
            if (r)
            {
                lower = new NCArc(lw, this);
                upper = new NCArc(up, this);
                (upper as NCArc).PiercingType = PiercingType.ptNone;
                (upper as NCArc).LeadInQuality = 0;
                if (CHMFAngles != null)
                {
                    // l becomes the arc length from the start to parameter t. For an arc of length
                    // 10 split at its midpoint, l is 5 and the chamfer angles are split at 5 of
                    // 10. If that split fails, both halves keep the parent's chamfer angles
                    // object.
                    double l = 0.0;
                    GetLengthFromParam(t, ref l);
                    NCCHMFAngles chmf1, chmf2;
                    if (CHMFAngles.SplitAt(Length(), l, out chmf1, out chmf2))
                    {
                        (lower as NCArc).CHMFAngles = chmf1;
                        (upper as NCArc).CHMFAngles = chmf2;
                    }
                }
            }
            else
            {
                // On failure both outputs are null, so callers must check the return value before
                // using them.
                lower = null;
                upper = null;
            }

            return (r);
        }

        public override bool SplitBy(IList<Point3D> points, out ICurve[] segments)
        {
            bool r = ((ICurve)this).SplitBy(points, out segments);
            return (r);
        }

        bool ICurve.SplitBy(IList<Point3D> points, out ICurve[] segments)
        {
            bool r = false;
            NCArc[] nCArcs = null;
            ICurve[] segs = null;
            // Throws before any geometry is computed, so the arc is left unchanged.
            if (CHMFAngles != null)
            {
                throw new NotImplementedException("NCArc.SplitBy with bevel");
            }
            r = base.SplitBy(points, out segs);
            if (r)
            {
                nCArcs = new NCArc[segs.Count()];
                var i = 0;
                foreach (var seg in segs)
                {
                    nCArcs[i] = new NCArc(seg, this);
                    // Only the first segment keeps the piercing type and lead-in quality; every
                    // later segment starts inside the arc.
                    if (i > 0)
                    {
                        nCArcs[i].PiercingType = PiercingType.ptNone;
                        nCArcs[i].LeadInQuality = 0;
                    }
                    i += 1;
                }
                segments = nCArcs;
            } else
            {
                segments = null;
            }

            return (r);
        }

        public override bool SplitBy(Point3D pt, out ICurve lower, out ICurve upper)
        {
            bool r = ((ICurve)this).SplitBy(pt, out lower, out upper);
            return (r);
        }

        /// <summary>
        /// Same wrapping as SplitAt, but chamfer angles cannot be divided here, so the method
        /// throws when they are set.
        /// </summary>
        bool ICurve.SplitBy(Point3D pt, out ICurve lower, out ICurve upper)
        {
            ICurve lw = null, up = null;
            if (CHMFAngles != null)
            {
                throw new NotImplementedException("NCArc.SplitBy with bevel");
            }
            bool r = base.SplitBy(pt, out lw, out up);
            if (r)
            {
                lower = new NCArc(lw, this);
                upper = new NCArc(up, this);
                (upper as NCArc).PiercingType = PiercingType.ptNone;
                (upper as NCArc).LeadInQuality = 0;
                return (r);
            }
            else
            {
                lower = null;
                upper = null;
                return (r);
            }
        }

        public override bool SubCurve(Point3D startPt, Point3D endPt, out ICurve sub)
        {
            bool r = ((ICurve)this).SubCurve(startPt, endPt, out sub);
            return (r);
        }

        bool ICurve.SubCurve(Point3D startPt, Point3D endPt, out ICurve sub)
        {
            NCArc nCArc = null;
            ICurve internalSub = null;
            if (CHMFAngles != null)
            {
                throw new NotImplementedException("NCArc.SubCurve with bevel");
            }
            bool r = base.SubCurve(startPt, endPt, out internalSub);
            if (r)
            {
                nCArc = new NCArc(internalSub, this);
                // The entry data is kept only when the sub-arc starts within 0.001 of this arc's
                // start. A sub-arc from the start to the midpoint keeps it, while one starting
                // halfway along has it cleared.
                if (nCArc.StartPoint.DistanceTo(StartPoint) >= 1e-3)
                {
                    nCArc.PiercingType = PiercingType.ptNone;
                    nCArc.LeadInQuality = 0;
                }
                sub = nCArc;
                return (r);
            }
            else
            {
                sub = null;
                return (r);
            }
        }

        public override bool SubCurve(double startParam, double endParam, out ICurve sub)
        {
            bool r = ((ICurve)this).SubCurve(startParam, endParam, out sub);
            return (r);
        }

        bool ICurve.SubCurve(double startParam, double endParam, out ICurve sub)
        {
            bool r = false;
            NCArc nCArc = null;
            ICurve internalSub = null;
            if (CHMFAngles != null)
            {
                throw new NotImplementedException("NCArc.SubCurve with bevel");
            }
            r = base.SubCurve(startParam, endParam, out internalSub);
            if (r)
            {
                nCArc = new NCArc(internalSub, this);
                // Same start test as the point-based overload: a sub-arc that starts away from the
                // original start loses its piercing type and lead-in quality.
                if (nCArc.StartPoint.DistanceTo(StartPoint) >= 1e-3)
                {
                    nCArc.PiercingType = PiercingType.ptNone;
                    nCArc.LeadInQuality = 0;
                }
                sub = nCArc;
                r = true;
            }
            else
            {
                sub = null;
            }

            return (r);
        }
        #endregion


    }
}
