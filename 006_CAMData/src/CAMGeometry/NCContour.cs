/*
 * Represents a cutting contour as a composite curve that also carries cutting settings: tool,
 * lead-ins, micro-joints, function calls, chamfers, copies and piercing data. Every property is
 * serialized with protobuf-net. Each copy and split constructor takes these settings from another
 * contour. The split and sub-curve overrides rebuild their pieces through those constructors. Only
 * the piece that keeps the original start point retains piercing type and lead-in quality.
 * SplitByFunctionCalls cuts the contour into Fragments at the lengths of its function calls.
 * GetShape sorts a closed contour into circle, rectangle or free form, using exact tests first and
 * then band sampling around its oriented bounding box.
 */
using CAMData.Geometry.Classes;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace CAMData.CAMGeometry
{
    /// <summary>
    /// The ProtoMember numbers below identify fields in serialized data, so changing or reusing a
    /// number breaks reading data that has already been stored.
    /// </summary>
    [ProtoContract]
    public class NCContour : NCompositeCurve, INCTrajectory, ICurve, ICloneable
    {
        #region Members - Type

        [ProtoMember(1)]
        public ContourType Type { get; set; }

        [ProtoMember(2)]
        public bool HasLeanInTriangle { get; set; }

        [ProtoMember(3)]
        public bool HasLeanInHollow { get; set; }

        [ProtoMember(4)]
        public ToolTypes Tool { get; set; }

        /// <summary>
        /// AsReference makes protobuf-net keep object identity, so contours that share one Point3D
        /// instance still share it after a round trip.
        /// </summary>
        [ProtoMember(5, AsReference = true)]
        public Point3D StartPosition { get; set; }

        /// <summary>
        /// The forced lead-in and lead-out are themselves contours, stored by reference so that
        /// shared or cyclic links survive serialization.
        /// </summary>
        [ProtoMember(6, AsReference = true)]
        public NCContour ForcedLeadIn { get; set; }

        [ProtoMember(7, AsReference = true)]
        public NCContour ForcedLeadOut { get; set; }

        /// <summary>
        /// OverwriteList makes deserialization replace the list instead of appending to one that a
        /// constructor already created; the default constructor creates Fragments, for example.
        /// </summary>
        [ProtoMember(8, AsReference = true, OverwriteList = true)]
        public List<MicroJoint> ListMicroJoints { get; set; }

        [ProtoMember(9, AsReference = true, OverwriteList = true)]
        public List<NCContour> Fragments { get; set; }

        [ProtoMember(10, AsReference = true, OverwriteList = true)]
        public List<NCFunctionCall> FunctionCalls { get; set; }

        [ProtoMember(11)]
        public double DistanceToNext { get; set; }

        [ProtoMember(12)]
        public bool NextZUP { get; set; }

        [ProtoMember(13)]
        public ToolCorrection ToolCompensation { get; set; }

        [ProtoMember(14)]
        public byte Quality { get; set; }

        [ProtoMember(15)]
        public bool ReverseCut { get; set; }

        [ProtoMember(16)]
        public bool IsCutted { get; set; }

        [ProtoMember(17)]
        public TrajectoryAttribute Attribute { get; set; }

        [ProtoMember(18)]
        public byte LeadInQuality { get; set; }

        [ProtoMember(19)]
        public PiercingType PiercingType { get; set; }

        /// <summary>
        /// protobuf-net uses this parameterless constructor during deserialization, which is why
        /// Fragments starts as an empty list here and the other list members start as null.
        /// </summary>
        public NCContour() : base()
        {
            Fragments = new List<NCContour>();
            Attribute = TrajectoryAttribute.None;
        }

        /// <summary>
        /// Copies all cutting settings from other onto the curves passed in. The list and contour
        /// members are assigned as references, so both contours share the same lists rather than
        /// copies of them.
        /// </summary>
        public NCContour(IEnumerable<ICurve> curveList, NCContour other) : base(curveList)
        {
            Attribute = other.Attribute;
            _Chamfers = other._Chamfers;
            DistanceToNext = other.DistanceToNext;
            ForcedLeadIn = other.ForcedLeadIn;
            ForcedLeadOut = other.ForcedLeadOut;
            Fragments = other.Fragments;
            FunctionCalls = other.FunctionCalls;
            HasLeanInHollow = other.HasLeanInHollow;
            HasLeanInTriangle = other.HasLeanInTriangle;
            IsCutted = other.IsCutted;
            Quality = other.Quality;
            ReverseCut = other.ReverseCut;
            StartPosition = other.StartPosition;
            ListMicroJoints = other.ListMicroJoints;
            NextZUP = other.NextZUP;
            Tool = other.Tool;
            ToolCompensation = other.ToolCompensation;
            Type = other.Type;
            Copies = other.Copies;
            LeadInQuality = other.LeadInQuality;
            PiercingType = other.PiercingType;
            HasProgrammedMicroJoint = other.HasProgrammedMicroJoint;
        }

        /// <summary>
        /// Same settings copy as the constructor above, but the base class receives the
        /// SortAndOrient flag; the split methods pass false.
        /// </summary>
        public NCContour(IEnumerable<ICurve> curveList, bool SortAndOrient, NCContour other) : base(curveList, SortAndOrient)
        {
            Attribute = other.Attribute;
            _Chamfers = other._Chamfers;
            DistanceToNext = other.DistanceToNext;
            ForcedLeadIn = other.ForcedLeadIn;
            ForcedLeadOut = other.ForcedLeadOut;
            Fragments = other.Fragments;
            FunctionCalls = other.FunctionCalls;
            HasLeanInHollow = other.HasLeanInHollow;
            HasLeanInTriangle = other.HasLeanInTriangle;
            IsCutted = other.IsCutted;
            Quality = other.Quality;
            ReverseCut = other.ReverseCut;
            StartPosition = other.StartPosition;
            ListMicroJoints = other.ListMicroJoints;
            NextZUP = other.NextZUP;
            Tool = other.Tool;
            ToolCompensation = other.ToolCompensation;
            Type = other.Type;
            Copies = other.Copies;
            LeadInQuality = other.LeadInQuality;
            PiercingType = other.PiercingType;
            HasProgrammedMicroJoint = other.HasProgrammedMicroJoint;
        }

        /// <summary>
        /// Same settings copy again, with a closure tolerance also passed to the base constructor.
        /// </summary>
        public NCContour(IEnumerable<ICurve> curveList, double ClosureTol, bool SortAndOrient, NCContour other) : base(curveList, ClosureTol, SortAndOrient)
        {
            Attribute = other.Attribute;
            _Chamfers = other._Chamfers;
            DistanceToNext = other.DistanceToNext;
            ForcedLeadIn = other.ForcedLeadIn;
            ForcedLeadOut = other.ForcedLeadOut;
            Fragments = other.Fragments;
            FunctionCalls = other.FunctionCalls;
            HasLeanInHollow = other.HasLeanInHollow;
            HasLeanInTriangle = other.HasLeanInTriangle;
            IsCutted = other.IsCutted;
            Quality = other.Quality;
            ReverseCut = other.ReverseCut;
            StartPosition = other.StartPosition;
            ListMicroJoints = other.ListMicroJoints;
            NextZUP = other.NextZUP;
            Tool = other.Tool;
            ToolCompensation = other.ToolCompensation;
            Type = other.Type;
            Copies = other.Copies;
            LeadInQuality = other.LeadInQuality;
            PiercingType = other.PiercingType;
            HasProgrammedMicroJoint = other.HasProgrammedMicroJoint;
        }

        /// <summary>
        /// Copies no cutting settings, so Fragments and every other list stays null and Attribute
        /// keeps its default enum value.
        /// </summary>
        public NCContour(CompositeCurve compo) : base(compo)
        {
        }

        /// <summary>
        /// Copies the geometry through the base copy constructor and the settings from other; this
        /// is the path Clone uses.
        /// </summary>
        public NCContour(NCContour other) : base(other)
        {
            Attribute = other.Attribute;
            _Chamfers = other._Chamfers;
            DistanceToNext = other.DistanceToNext;
            ForcedLeadIn = other.ForcedLeadIn;
            ForcedLeadOut = other.ForcedLeadOut;
            Fragments = other.Fragments;
            FunctionCalls = other.FunctionCalls;
            HasLeanInHollow = other.HasLeanInHollow;
            HasLeanInTriangle = other.HasLeanInTriangle;
            IsCutted = other.IsCutted;
            Quality = other.Quality;
            ReverseCut = other.ReverseCut;
            StartPosition = other.StartPosition;
            ListMicroJoints = other.ListMicroJoints;
            NextZUP = other.NextZUP;
            Tool = other.Tool;
            ToolCompensation = other.ToolCompensation;
            Type = other.Type;
            Copies = other.Copies;
            LeadInQuality = other.LeadInQuality;
            PiercingType = other.PiercingType;
            HasProgrammedMicroJoint = other.HasProgrammedMicroJoint;
        }

        public NCContour(List<ICurve> elements) : base(elements)
        {
        }

        /// <summary>
        /// The settings lists end up shared between the clone and this contour, because the copy
        /// constructor assigns references.
        /// </summary>
        public override object Clone()
        {
            return new NCContour(this);
        }

        #endregion Members - Type

        #region Members - Chamfers

        /// <summary>
        /// True only when a chamfer list exists and holds at least one entry.
        /// </summary>
        public bool IsChamfer => Chamfers != null && Chamfers.Count > 0;
        /// <summary>
        /// The constructors read this backing field directly; the Chamfers property below exposes
        /// it.
        /// </summary>
        private List<MChamferDefinition> _Chamfers;

        /// <summary>
        /// Serialized as field 20 through the property, even though the property is declared after
        /// the other settings.
        /// </summary>
        [ProtoMember(20, AsReference = true, OverwriteList = true)]
        public List<MChamferDefinition> Chamfers
        {
            get { return _Chamfers; }
            set { _Chamfers = value; }
        }

        [ProtoMember(21, AsReference = true, OverwriteList = true)]
        public List<NCPosition> Copies
        {
            get { return _Copies; }
            set { _Copies = value; }
        }

        private List<NCPosition> _Copies;

        [ProtoMember(22)]
        public bool HasProgrammedMicroJoint { get; set; }

        [ProtoMember(23)]
        public HoleCutType HoleCutState { get; set; }

        #endregion Members - Chamfers

        #region Splitting

        /// <summary>
        /// Splits the contour at each function call's length and stores the pieces in Fragments.
        /// Each piece receives the calls that fall at its start, with lengths measured from that
        /// start. Returns false, leaving Fragments untouched, when no call has an Event. Example: a
        /// contour of length 100 with calls at 0, 40 and 100 gives two fragments. The first is
        /// 0..40 with the call at offset 0. The second is 40..100 with calls at offsets 0 and 60.
        /// </summary>
        public virtual bool SplitByFunctionCalls()
        {
            bool bRes = false;

            // A null or empty call list returns false before any call is modified.
            if (FunctionCalls == null || FunctionCalls.Count == 0) return bRes;

            foreach (NCFunctionCall fc in FunctionCalls)
            {
                // Calls without an Event are left unchanged here and are excluded from the split
                // below.
                if (fc.Event != null)
                {
                    // Clamps the call's length into the range 0 to Length(), so later split
                    // lengths never fall outside the curve.
                    if (fc.LengthFromContourStart > this.Length())
                    {
                        fc.LengthFromContourStart = Length();
                    }

                    if (fc.LengthFromContourStart < 0.0)
                    {
                        fc.LengthFromContourStart = 0.0;
                    }

                    // A call at length 0 whose Position lies more than 0.001 from the start point
                    // takes its length from the closest point on the contour. GetLengthFromParam
                    // must succeed, otherwise the length stays at 0.
                    if (fc.LengthFromContourStart == 0.0 && fc.Position != null && fc.Position.DistanceTo(StartPoint) > 0.001)
                    {
                        double t = 0.0;
                        double length = 0.0;
                        this.ClosestPointTo(fc.Position, out t);
                        if (this.GetLengthFromParam(t, ref length)) fc.LengthFromContourStart = length;
                    }
                    else if (fc.LengthFromContourStart == 0.0 && fc.Position == null)
                    {
                        // A call with no length and no position is placed at a clone of the start
                        // point, so it does not share that instance with the curve.
                        fc.Position = this.StartPoint.Clone() as Point3D;
                    }
                    else if (fc.Position == null)
                    {
                        double t = 0.0;
                        // Otherwise a missing Position is derived from the length; if the
                        // parameter lookup fails, Position stays null.
                        if (this.GetParamFromLength(fc.LengthFromContourStart, ref t)) fc.Position = this.PointAt(t);
                    }
                }
            }

            // Sorting by length lets the loop below cut the remaining piece from front to back
            // with one running offset.
            var listFunctionCalls = FunctionCalls.Where(x => x.Event != null).OrderBy(x => x.LengthFromContourStart).ToList();
            if (listFunctionCalls.Count <= 0) return bRes;

            // Absolute length along the contour at which the current remaining piece begins.
            double lautLengthAbbschnitt = 0.0;

            List<NCFunctionCall> listfunctionCallsToAbschnitt = new List<NCFunctionCall>();
            // The remaining piece starts as the whole contour. If no split ever happens, this
            // contour itself becomes the only fragment.
            ICurve ObjectToSplit = this;
            ICurve ObjectFirst = null;
            // Rebuilds Fragments from scratch, discarding fragments from any earlier call.
            Fragments = new List<NCContour>();

            foreach (NCFunctionCall fCall in listFunctionCalls)
            {
                // A call within 0.001 of the current piece start joins that piece and causes no
                // split; this also absorbs duplicate lengths.
                if (Math.Abs(fCall.LengthFromContourStart - lautLengthAbbschnitt) < 0.001)
                {
                    listfunctionCallsToAbschnitt.Add(new NCFunctionCall(fCall, fCall.LengthFromContourStart - lautLengthAbbschnitt));
                    continue;
                }

                // A call within 0.001 of the contour end also joins the current piece, because
                // splitting there would leave an empty last piece.
                if (Math.Abs(fCall.LengthFromContourStart - Length()) < 0.001)
                {
                    listfunctionCallsToAbschnitt.Add(new NCFunctionCall(fCall, fCall.LengthFromContourStart - lautLengthAbbschnitt));
                    continue;
                }

                (ObjectToSplit as NCContour).SplitAtLength(fCall.LengthFromContourStart - lautLengthAbbschnitt, out ObjectFirst, out ObjectToSplit);

                // The base split may return a plain curve; wrapping it without sorting keeps the
                // geometry order and copies this contour's settings.
                if (!(ObjectFirst is NCContour))
                    ObjectFirst = new NCContour(new List<ICurve> { ObjectFirst }, false, this);

                if (!(ObjectToSplit is NCContour))
                    ObjectToSplit = new NCContour(new List<ICurve> { ObjectToSplit }, false, this);

                // The finished front piece takes the calls gathered so far. It gets zero distance
                // to the next piece because the next fragment starts where it ends.
                NCContour nCContour = (ObjectFirst as NCContour);
                nCContour.FunctionCalls = listfunctionCallsToAbschnitt;
                nCContour.DistanceToNext = 0.0;
                Fragments.Add(nCContour);

                listfunctionCallsToAbschnitt = new List<NCFunctionCall>();
                // The call that caused the split begins the next piece's list at offset 0.
                lautLengthAbbschnitt = fCall.LengthFromContourStart;
                listfunctionCallsToAbschnitt.Add(new NCFunctionCall(fCall, fCall.LengthFromContourStart - lautLengthAbbschnitt));
            }

            // The last remaining piece is always added. It keeps the inherited FunctionCalls only
            // when the gathered list is empty, which cannot happen once any call with an Event was
            // processed.
            NCContour nCContourLast = (ObjectToSplit as NCContour);
            if (listfunctionCallsToAbschnitt.Count > 0) nCContourLast.FunctionCalls = listfunctionCallsToAbschnitt;
            Fragments.Add(nCContourLast);

            bRes = true;
            return bRes;
        }

        /// <summary>
        /// Routes the class-level override to the explicit ICurve implementation, so calls through
        /// either the class or the interface produce NCContour pieces.
        /// </summary>
        public override bool SplitAt(double t, out ICurve lower, out ICurve upper)
        {
            return (this as ICurve).SplitAt(t, out lower, out upper);
        }
        bool ICurve.SplitAt(double t, out ICurve lower, out ICurve upper)
        {
            ICurve tempLower = null;
            ICurve tempUpper = null;

            // Only a successful base split is wrapped; on failure both outputs are null.
            bool ret = base.SplitAt(t, out tempLower, out tempUpper);

            if (ret)
            {
                // Both halves copy this contour's settings. Only the upper half is reset to no
                // piercing and lead-in quality 0, because only the lower half keeps the original
                // start.
                lower = new NCContour((tempLower as CompositeCurve).CurveList, false, this);
                upper = new NCContour((tempUpper as CompositeCurve).CurveList, false, this) { PiercingType = PiercingType.ptNone, LeadInQuality = 0 };

                return ret;
            }

            lower = null;
            upper = null;

            return ret;
        }

        public override bool SplitBy(IList<Point3D> points, out ICurve[] segments)
        {
            return (this as ICurve).SplitBy(points, out segments);
        }
        bool ICurve.SplitBy(IList<Point3D> points, out ICurve[] segments)
        {
            bool ret = false;
            NCContour[] orderedRes = null;
            ICurve[] resTemp = null;

            // Splits at several points; the pieces are returned in the order the base split
            // produces them.
            ret = base.SplitBy(points, out resTemp);

            if (ret)
            {
                orderedRes = new NCContour[resTemp.Count()];

                var i = 0;
                foreach (var item in resTemp)
                {
                    // Every segment copies this contour's settings as a CompositeCurve's curve
                    // list.
                    orderedRes[i] = new NCContour((item as CompositeCurve).CurveList, false, this);
                    // Segments after the first are rebuilt with piercing type ptNone and lead-in
                    // quality 0, so only the first piece, which begins at the original start,
                    // keeps them.
                    if (i > 0) orderedRes[i] = new NCContour((item as CompositeCurve).CurveList, false, this) { PiercingType = PiercingType.ptNone, LeadInQuality = 0 };
                    i++;
                }

                segments = orderedRes;
            }
            else segments = null;

            return ret;
        }

        public override bool SplitBy(Point3D pt, out ICurve lower, out ICurve upper)
        {
            return (this as ICurve).SplitBy(pt, out lower, out upper);
        }
        bool ICurve.SplitBy(Point3D pt, out ICurve lower, out ICurve upper)
        {
            ICurve tempLower = null;
            ICurve tempUpper = null;

            // Single-point split, with the same wrapping and reset as SplitAt.
            bool ret = base.SplitBy(pt, out tempLower, out tempUpper);

            if (ret)
            {
                lower = new NCContour((tempLower as CompositeCurve).CurveList, false, this);
                upper = new NCContour((tempUpper as CompositeCurve).CurveList, false, this) { PiercingType = PiercingType.ptNone, LeadInQuality = 0 };
                return ret;
            }

            lower = null;
            upper = null;

            return ret;
        }

        public override bool SubCurve(Point3D startPt, Point3D endPt, out ICurve sub)
        {
            return (this as ICurve).SubCurve(startPt, endPt, out sub);
        }
        bool ICurve.SubCurve(Point3D startPt, Point3D endPt, out ICurve sub)
        {
            NCompositeCurve resTemp = null;
            ICurve tempSUB = null;

            // Cuts the part between two points on the contour; the reset below depends on where
            // that part starts.
            bool ret = base.SubCurve(startPt, endPt, out tempSUB);

            if (ret)
            {
                resTemp = new NCContour((tempSUB as CompositeCurve).CurveList, false, this);
                // This clears piercing and lead-in quality when the sub-curve starts away from this
                // contour's start point. That matches the split methods, where only
                // later pieces lose them.
                if (resTemp.StartPoint.DistanceTo(StartPoint) >= 0.001)
                {
                    (resTemp as NCContour).PiercingType = PiercingType.ptNone;
                    (resTemp as NCContour).LeadInQuality = 0;
                }

                sub = resTemp;
                return ret; ;
            }

            sub = null;
            return ret;
        }

        public override bool SubCurve(double startParam, double endParam, out ICurve sub)
        {
            return (this as ICurve).SubCurve(startParam, endParam, out sub);
        }
        bool ICurve.SubCurve(double startParam, double endParam, out ICurve sub)
        {
            bool bRet = false;
            NCompositeCurve resTemp = null;
            ICurve tempSUB = null;

            bRet = base.SubCurve(startParam, endParam, out tempSUB);

            if (bRet)
            {
                // The base result can be a single curve rather than a composite; in that case it
                // is wrapped through the constructor that takes no SortAndOrient flag.
                if (tempSUB is CompositeCurve)
                {
                    resTemp = new NCContour((tempSUB as CompositeCurve).CurveList, false, this);
                }
                else
                {
                    resTemp = new NCContour(new List<ICurve> { tempSUB }, this);
                }                

                // As in the point-based variant, a sub-curve whose start lies 0.001 or more from
                // this contour's start loses piercing type and lead-in quality.
                if (resTemp.StartPoint.DistanceTo(StartPoint) >= 0.001)
                {
                    (resTemp as NCContour).PiercingType = PiercingType.ptNone;
                    (resTemp as NCContour).LeadInQuality = 0;
                }

                sub = resTemp;
                bRet = true;
            }
            else sub = null;

            return bRet;
        }

        /// <summary>
        /// Returns the element of CurveList whose start lies within 0.01 of the given length along
        /// the contour. Returns null when no element starts there or the list is empty. Example:
        /// with element lengths 10, 20 and 5, a length of 10.005 returns the second element. A
        /// length of 15 returns null because no element starts near 15.
        /// </summary>
        public ICurve GetElementStartingAt(double Length)
        {
            ICurve el = null;
            double len = 0.0;
            foreach (var ee in CurveList)
            {
                double l = ee.Length();
                if (Math.Abs(len - Length) < 0.01 && Length < len + l)
                {
                    el = ee;
                    break;
                }

                len += l;
            }

            return el;
        }

        #endregion Splitting

        #region Members - Shape

        /// <summary>
        /// Not serialized and not copied by the constructors; GetShape computes it on demand when
        /// it is null.
        /// </summary>
        public devDept.Eyeshot.OrientedBoundingRect OptimizedBounding { get; set; }

        /// <summary>
        /// Finds a minimum-area bounding rectangle in the XY plane by rotating the regenerated
        /// Vertices about Z in steps from 0 to pi. At each step it measures the axis-aligned box.
        /// Throws when Vertices is empty or the step is below 0.0001 rad, because the loop would
        /// not advance.
        /// </summary>
        public void UpdateOptimizedBounding(double StepAngleRad = 10 * Math.PI / 180)
        {
            if (Vertices == null || Vertices.Length == 0) throw new Exception("UpdateOptimizedBounding needs Regen");
            if (Math.Abs(StepAngleRad) < 0.0001) throw new ArgumentException("UpdateOptimizedBounding StepAngleRad too small");

            double minArea = double.MaxValue;
            devDept.Eyeshot.OrientedBoundingRect retVal = null;
            Point3D minPt = new Point3D(0, 0);
            Point3D maxPt = new Point3D(0, 0);

            Transformation zero = new Transformation();
            zero.Identity();
            Size2D size = new Size2D(0, 0);
            double area = 0;
            // Angles up to pi are enough, because a box rotated by pi has the same size as the
            // unrotated one.
            for (double angle = 0; angle <= Math.PI; angle += StepAngleRad)
            {
                Transformation transf;
                if (Math.Abs(angle) < 0.0001)
                    transf = zero;
                else
                    transf = new Rotation(angle, Vector3D.AxisZ);

                // Measures the vertices as they would lie after the rotation, without moving the
                // stored vertices.
                Utility.ComputeBoundingBox(transf, Vertices, out minPt, out maxPt);
                size.X = maxPt.X - minPt.X;
                size.Y = maxPt.Y - minPt.Y;

                area = size.X * size.Y;

                // A strict comparison keeps the first angle among ties, so a tie with the identity
                // rotation keeps angle 0.
                if (area < minArea)
                {
                    minArea = area;

                    Vector3D x = Vector3D.AxisX;
                    Vector3D y = Vector3D.AxisY;

                    x.TransformBy(transf);
                    y.TransformBy(transf);

                    // The rectangle is anchored at the 2D origin; only its axes and side lengths
                    // come from the best angle.
                    retVal = new devDept.Eyeshot.OrientedBoundingRect(Point2D.Origin, x, y, size.X, size.Y);

                }
            }

            OptimizedBounding = retVal;
        }

        /// <summary>
        /// Classifies a closed contour in three steps. First it checks exact arc and four-line
        /// cases. Next it tests for a circular ring when the aligned bounding box is about square.
        /// Last it tests a rectangular band. A contour counts as a shape when it crosses the band
        /// almost everywhere around it. Requires Vertices to be regenerated and throws otherwise.
        /// </summary>
        public NCShape GetShape(bool UseOptimizedBounding = true, double TolerancePercentRectangle = 0.04)
        {
            NCShape ret = NCShape.FreeForm;
            if (Vertices == null || Vertices.Length == 0) throw new Exception("GetShape needs Regen");
            // Open contours are always free form.
            if (!IsClosed) return ret;

            //Venn nur Kreise, dann Kreis 
            if (CurveList.Where(x => x is Arc).Count() == CurveList.Count)
            {
                var circle = CurveList[0] as Arc;
                bool ok = true;

                foreach (var circle2 in CurveList.Select(x => x as Arc))
                {
                    // Every arc must share the first arc's center and radius within
                    // NTolerance.Tolerance; a single mismatch ends the loop and falls through to
                    // sampling.
                    if (circle.Center.DistanceTo(circle2.Center) > NTolerance.Tolerance)
                    {
                        ok = false;
                        break;
                    }

                    if (Math.Abs(circle.Radius - circle2.Radius) > NTolerance.Tolerance)
                    {
                        ok = false;
                        break;
                    }
                }

                if (ok)
                {
                    ret = NCShape.Circle;
                    return ret;
                }
            }
            //Checken, ob generalisierte Rechteck
            else if (CurveList.Count == 4)
            {
                if (CurveList.Where(x => x is Line).Count() == 4)
                {
                    // For a closed loop of four lines, the start points of elements 0 and 2, and
                    // of elements 1 and 3, are opposite corners. Equal diagonals with equal
                    // opposite sides identify a rectangle. Example: sides 40, 20, 40, 20 give two
                    // diagonals of about 44.72.
                    if ((Math.Abs(CurveList[0].StartPoint.DistanceTo(CurveList[2].StartPoint) - CurveList[1].StartPoint.DistanceTo(CurveList[3].StartPoint)) < NTolerance.Tolerance) &&
                        Math.Abs(CurveList[0].Length() - CurveList[2].Length()) < NTolerance.Tolerance &&
                        Math.Abs(CurveList[1].Length() - CurveList[3].Length()) < NTolerance.Tolerance)
                    {
                        ret = NCShape.Rectangle;
                        return ret;
                    }
                }
            }

            // Works on a deep copy so that rotating and centering the points leaves the contour's
            // Vertices unchanged.
            Point3D[] tempCopy = Utility.DeepCopy(Vertices);
            Transformation transformZero = new Transformation();
            Transformation transformApply = new Transformation();
            transformZero.Identity();
            transformApply.Identity();
            if (UseOptimizedBounding)
            {
                // Computes the oriented bounding rectangle lazily, the first time it is needed.
                if (OptimizedBounding == null) UpdateOptimizedBounding();

                // Rotates the copied points into the frame of the oriented rectangle, so that the
                // later box tests run axis-aligned.
                transformApply *= OptimizedBounding.Transformation;

                foreach (var pt in tempCopy)
                    pt.TransformBy(transformApply);
            }

            Point3D tempMin;
            Point3D tempMax;
            Utility.ComputeBoundingBox(transformZero, tempCopy, out tempMin, out tempMax);
            // The box of the rotated points gives the width and height that both band tests below
            // use.
            Size2D tempSize = new Size2D(tempMax.X - tempMin.X, tempMax.Y - tempMin.Y);

            //origin zum Bounding als center
            Translation newOrigin = new Translation(-(tempMin.X + tempMax.X) / 2, -(tempMin.Y + tempMax.Y) / 2, 0);
            foreach (var pt in tempCopy)
                pt.TransformBy(newOrigin);

            var areIntersecting = new bool[] { };

            // The ring test runs only for a roughly square box; a ratio between width and height
            // within 0.1 passes. Example: 100 by 95 gives 1 minus 1.0526, about 0.053, which
            // passes.
            if (tempSize.Y > 1e-05 && Math.Abs(1 - (tempSize.X / tempSize.Y)) < 0.1)
            {
                // Both radii start from half the box width: the inner one is 1/25 smaller and the
                // outer one 1/50 larger. For a width of 100, that gives a ring from 48 to 51.
                var circleRadiusInner = (tempMax.X - tempMin.X) / 2;
                var circleRadiusOuter = circleRadiusInner;

                circleRadiusInner -= circleRadiusInner / 25;
                circleRadiusOuter += circleRadiusOuter / 50;

                // One flag for each 1-degree step around the ring; a flag is set when the contour
                // passes through that step's cell.
                areIntersecting = Enumerable.Repeat(false, 361).ToArray();

                Point3D startCircleOuter = new Point3D();
                Point3D startCircleInner = new Point3D();
                Point3D endCircleOuter = new Point3D();
                Point3D endCircleInner = new Point3D();
                double curAngle = Math.PI / 180;
                double maxAngle = Math.PI * 2 + 0.001;
                var intersectionCnt = 0;

                // Each step forms a cell from the radial segment at its start angle, plus the
                // outer and inner chords to the next angle. The end points are carried over into
                // the next step's start.
                for (double curAngleCircle = 0; curAngleCircle < maxAngle; curAngleCircle += curAngle)
                {
                    if (curAngleCircle > 0)
                    {
                        startCircleOuter.X = endCircleOuter.X;
                        startCircleOuter.Y = endCircleOuter.Y;

                        startCircleInner.X = endCircleInner.X;
                        startCircleInner.Y = endCircleInner.Y;
                    }
                    else
                    {
                        startCircleOuter.X = circleRadiusOuter * Math.Cos(curAngleCircle);
                        startCircleOuter.Y = circleRadiusOuter * Math.Sin(curAngleCircle);

                        startCircleInner.X = circleRadiusInner * Math.Cos(curAngleCircle);
                        startCircleInner.Y = circleRadiusInner * Math.Sin(curAngleCircle);
                    }

                    var angleCircle2 = curAngleCircle + curAngle;

                    endCircleOuter.X = circleRadiusOuter * Math.Cos(angleCircle2);
                    endCircleOuter.Y = circleRadiusOuter * Math.Sin(angleCircle2);

                    endCircleInner.X = circleRadiusInner * Math.Cos(angleCircle2);
                    endCircleInner.Y = circleRadiusInner * Math.Sin(angleCircle2);

                    for (int i = 0; i < tempCopy.Length - 1; i++)
                    {
                        var start = tempCopy[i];
                        var end = tempCopy[i + 1];

                        // Stops at the first polyline segment of the contour that crosses any side
                        // of the cell; the cell is then marked.
                        if (AreIntersectingSegments(start, end, startCircleInner, startCircleOuter))
                        {
                            areIntersecting[intersectionCnt] = true;
                            break;
                        }
                        else
                        {
                            if (!areIntersecting[intersectionCnt])
                            {
                                if (AreIntersectingSegments(start, end, startCircleOuter, endCircleOuter))
                                {
                                    areIntersecting[intersectionCnt] = true;
                                    break;
                                }
                                else if (!areIntersecting[intersectionCnt])
                                {
                                    if (AreIntersectingSegments(start, end, startCircleInner, endCircleInner))
                                    {
                                        areIntersecting[intersectionCnt] = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    intersectionCnt++;
                }

                // The contour counts as a circle when the longest run of unmarked steps is shorter
                // than 1.5% of the flag count. For 361 flags that limit is about 5.4 steps.
                if (IsShapeOK(areIntersecting, 0.015))
                {
                    ret = NCShape.Circle;
                    return ret;
                }
            }

            //Circle fertig, nun Rechteck:
            var outerDistanceTolerance = tempSize.Diagonal / 50;
            // Sampling spacing is 1/360 of the box perimeter, and the band width is 1/50 of the
            // box diagonal. Example: 100 by 50 gives a spacing of about 0.83 and a band of about
            // 2.24.
            var arcPercentDistance = ((2 * tempSize.X + 2 * tempSize.Y) / 360);

            List<Point3D> pointsSampledInner = new List<Point3D>();
            List<Point3D> pointsSampledOuter = new List<Point3D>();
            // The first four lines trace a rectangle half a band width outside the box,
            // counter-clockwise starting at bottom left.
            Line lineLeftBot = new Line(-tempSize.X / 2 - outerDistanceTolerance / 2, -tempSize.Y / 2 - outerDistanceTolerance / 2, tempSize.X / 2 + outerDistanceTolerance / 2, -tempSize.Y / 2 - outerDistanceTolerance / 2);
            Line lineRightBot = new Line(tempSize.X / 2 + outerDistanceTolerance / 2, -tempSize.Y / 2 - outerDistanceTolerance / 2, tempSize.X / 2 + outerDistanceTolerance / 2, tempSize.Y / 2 + outerDistanceTolerance / 2);
            Line lineRightTop = new Line(tempSize.X / 2 + outerDistanceTolerance / 2, tempSize.Y / 2 + outerDistanceTolerance / 2, -tempSize.X / 2 - outerDistanceTolerance / 2, tempSize.Y / 2 + outerDistanceTolerance / 2);
            Line LineLeftTop = new Line(-tempSize.X / 2 - outerDistanceTolerance / 2, tempSize.Y / 2 + outerDistanceTolerance / 2, -tempSize.X / 2 - outerDistanceTolerance / 2, -tempSize.Y / 2 - outerDistanceTolerance / 2);

            // These four trace the matching rectangle half a band width inside the box, in the
            // same direction.
            Line LineLeftBotInner = new Line(-tempSize.X / 2 + outerDistanceTolerance / 2, -tempSize.Y / 2 + outerDistanceTolerance / 2, tempSize.X / 2 - outerDistanceTolerance / 2, -tempSize.Y / 2 + outerDistanceTolerance / 2);
            Line LineRightBotInner = new Line(tempSize.X / 2 - outerDistanceTolerance / 2, -tempSize.Y / 2 + outerDistanceTolerance / 2, tempSize.X / 2 - outerDistanceTolerance / 2, tempSize.Y / 2 - outerDistanceTolerance / 2);
            Line LineRightTopInner = new Line(tempSize.X / 2 - outerDistanceTolerance / 2, tempSize.Y / 2 - outerDistanceTolerance / 2, -tempSize.X / 2 + outerDistanceTolerance / 2, tempSize.Y / 2 - outerDistanceTolerance / 2);
            Line LineLeftTopInner = new Line(-tempSize.X / 2 + outerDistanceTolerance / 2, tempSize.Y / 2 - outerDistanceTolerance / 2, -tempSize.X / 2 + outerDistanceTolerance / 2, -tempSize.Y / 2 + outerDistanceTolerance / 2);

            // Each side is divided into pieces about two spacings long. Example: 100 by 50 gives
            // an outer bottom line of about 102.24 and floor(102.24 / 1.67) = 61 pieces.
            int horzSamplesCount = Math.Max(1, (int)Math.Floor(lineLeftBot.Length() / (2 * arcPercentDistance)));
            int vertSamplesCount = Math.Max(1, (int)Math.Floor(lineLeftBot.Length() / (2 * arcPercentDistance)));
            // The sample distances divide each line's own length by the piece count, so the inner
            // and outer rectangles get matching sample indices.
            double horzSampleDistance = lineLeftBot.Length() / horzSamplesCount;
            double vertSampleDistance = lineRightBot.Length() / vertSamplesCount;
            double horzSampleDistanceInner = LineLeftBotInner.Length() / horzSamplesCount;
            double vertSampleDistanceInner = LineRightBotInner.Length() / vertSamplesCount;

            double lengthStart = 0;
            double lengthEnd = 0;

            // pointsSampledInner receives the outer rectangle's points, and pointsSampledOuter
            // receives the inner one's. Only the first side includes its start point, so shared
            // corners are not added twice.
            for (int i = 0; i <= horzSamplesCount; i++)
            {
                lineLeftBot.GetParamFromLength(i * horzSampleDistance, ref lengthStart);
                pointsSampledInner.Add(lineLeftBot.PointAt(lengthStart));

                LineLeftBotInner.GetParamFromLength(i * horzSampleDistanceInner, ref lengthEnd);
                pointsSampledOuter.Add(LineLeftBotInner.PointAt(lengthEnd));
            }

            // Later sides start at index 1; with n pieces per side, both lists end with 4n + 1
            // points, and the last point coincides with the first.
            for (int i = 1; i <= horzSamplesCount; i++)
            {
                lineRightBot.GetParamFromLength(i * vertSampleDistance, ref lengthStart);
                pointsSampledInner.Add(lineRightBot.PointAt(lengthStart));

                LineRightBotInner.GetParamFromLength(i * vertSampleDistanceInner, ref lengthEnd);
                pointsSampledOuter.Add(LineRightBotInner.PointAt(lengthEnd));
            }

            for (int i = 1; i <= horzSamplesCount; i++)
            {
                lineRightTop.GetParamFromLength(i * horzSampleDistance, ref lengthStart);
                pointsSampledInner.Add(lineRightTop.PointAt(lengthStart));

                LineRightTopInner.GetParamFromLength(i * horzSampleDistanceInner, ref lengthEnd);
                pointsSampledOuter.Add(LineRightTopInner.PointAt(lengthEnd));
            }

            for (int i = 1; i <= horzSamplesCount; i++)
            {
                LineLeftTop.GetParamFromLength(i * vertSampleDistance, ref lengthStart);
                pointsSampledInner.Add(LineLeftTop.PointAt(lengthStart));

                LineLeftTopInner.GetParamFromLength(i * vertSampleDistanceInner, ref lengthEnd);
                pointsSampledOuter.Add(LineLeftTopInner.PointAt(lengthEnd));
            }

            // One flag for each band cell between consecutive samples.
            areIntersecting = Enumerable.Repeat(false, pointsSampledInner.Count - 1).ToArray();

            for (int i = 0; i < pointsSampledInner.Count - 1; i++)
            {
                var startPointInner = pointsSampledInner[i];
                var startPointOuter = pointsSampledOuter[i];

                var endPointInner = pointsSampledInner[i + 1];
                var endPointOuter = pointsSampledOuter[i + 1];

                //Schnitt finden
                for (int j = 0; j < tempCopy.Length - 1; j++)
                {
                    var startSegment = tempCopy[j];
                    var endSegment = tempCopy[j + 1];

                    // As in the ring test, a cell is marked when any contour segment crosses its
                    // cross segment or either of its edges along the band.
                    if (AreIntersectingSegments(startSegment, endSegment, startPointInner, startPointOuter))
                    {
                        areIntersecting[i] = true;
                        break;
                    }
                    else if (!areIntersecting[i] && AreIntersectingSegments(startSegment, endSegment, startPointOuter, endPointOuter))
                    {
                        areIntersecting[i] = true;
                        break;
                    }
                    else if (!areIntersecting[i])
                    {
                        if (AreIntersectingSegments(startSegment, endSegment, startPointInner, endPointInner))
                        {
                            areIntersecting[i] = true;
                            break;
                        }
                    }
                }
            }

            // The rectangle test tolerates a longer gap than the circle test, by default 4% of the
            // cell count.
            if (IsShapeOK(areIntersecting, TolerancePercentRectangle))
            {
                ret = NCShape.Rectangle;
            }

            return ret;
        }

        /// <summary>
        /// Result of GetShape; the explicit values start at 1.
        /// </summary>
        public enum NCShape
        {
            Rectangle = 1,
            Circle = 2,
            FreeForm = 3
        }

        /// <summary>
        /// Solves the two segments as parametric lines. The first parameter computed lies along the
        /// second segment, and the second parameter along the first segment. Near-parallel pairs,
        /// with a cross product of 1e-6 or less, never count as intersecting.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool AreIntersectingSegments(Point3D Segment1Start, Point3D Segment1End, Point3D Segment2Start, Point3D Segment2End)
        {
            bool ret = false;

            // Parameters may go 0.01 beyond each end, so a touch at an endpoint still counts as a
            // crossing.
            double min = -0.01;
            double max = 1.01;

            double denominator = (Segment2End.X - Segment2Start.X) * (Segment1End.Y - Segment1Start.Y) - (Segment2End.Y - Segment2Start.Y) * (Segment1End.X - Segment1Start.X);
            if (Math.Abs(denominator) > 0.000001)
            {
                double numerator = ((Segment1End.X - Segment1Start.X) * (Segment2Start.Y - Segment1Start.Y) - (Segment1End.Y - Segment1Start.Y) * (Segment2Start.X - Segment1Start.X)) / denominator;
                if (numerator >= min && numerator <= max)
                {
                    // When the first segment is vertical, its parameter is taken from the Y
                    // components instead of X to avoid dividing by zero.
                    denominator = Segment1End.X - Segment1Start.X;
                    if (denominator == 0)
                        numerator = (Segment2Start.Y - Segment1Start.Y + numerator * (Segment2End.Y - Segment2Start.Y)) / (Segment1End.Y - Segment1Start.Y);
                    else
                        numerator = (Segment2Start.X - Segment1Start.X + numerator * (Segment2End.X - Segment2Start.X)) / denominator;

                    if (numerator >= min && numerator <= max)
                        ret = true;

                }
            }

            return ret;
        }

        /// <summary>
        /// Measures the longest run of false flags. Returns true when that run is below
        /// PercentTolerance times the flag count plus one.
        /// </summary>
        private bool IsShapeOK(bool[] Intersections, double PercentTolerance)
        {
            bool ret = false;
            var curSum = 0;
            var maxCurSum = 0;

            int index = 0;
            // Runs 25% past the end and wraps the index, so a gap spanning the end and the start
            // of the circular sequence is measured as one run.
            for (int i = 0; i < Intersections.Length * 1.25; i++)
            {
                if (i >= Intersections.Length)
                    index = i - Intersections.Length;
                else
                    index = i;

                // A run is recorded only when a true flag ends it.
                if (!Intersections[index])
                    curSum++;
                else
                {
                    if (curSum > maxCurSum)
                        maxCurSum = curSum;

                    curSum = 0;
                }
            }

            // Example: with 361 flags and 0.015, the limit is 362 * 0.015 = 5.43, so a longest gap
            // of 5 passes and a gap of 6 fails.
            if (maxCurSum < (Intersections.Length + 1) * PercentTolerance)
                ret = true;

            return ret;
        }

        #endregion Members - Shape
    }
}
