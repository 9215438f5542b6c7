/*
 * Wraps the base composite curve so that every curve it hands back from splitting, sub-curving,
 * cloning or joining is again an NCompositeCurve, and adds queries by arc length on top of the
 * base methods that work by parameter. Each public virtual split or sub-curve method forwards to
 * an explicit ICurve implementation, which calls the base operation and rebuilds each piece
 * through the copy constructor. The length helpers first turn a length into a curve parameter with
 * GetParamFromLength and then call the matching method that takes a parameter. SetStartPoint and
 * SetStartPointByLength split a closed curve and rejoin the two halves with ConcatWith, so they
 * depend on how ConcatWith matches end points.
 */
using CAMData.Geometry.Interfaces;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CAMData.Geometry.Classes
{
    /// <summary>
	/// Composite curve object. It is a sequence of trimmed curves. Use it to approximate any other open or closed complex curve. 
	/// </summary>
	[ProtoContract]
    [ProtoInclude(3002, typeof(CAMData.CAMGeometry.NCContour))]
    public class NCompositeCurve : CompositeCurve, CAMData.Geometry.Interfaces.INCurve
    {
        #region Constructors 

        /// <summary>
        /// Copy-Constructor
        /// </summary>
        /// <param name="other"></param>
        public NCompositeCurve(NCompositeCurve other)
            : base(other as CompositeCurve)
        {
        }
        /// <summary>
		/// Constructor for a blank composite curve.
		/// </summary>
		public NCompositeCurve() : base(new ICurve[] { })
        {
        }
        /// <summary>
        /// Wraps an existing base composite curve by handing it to the base copy constructor; the
        /// split and sub-curve methods use this to convert base results.
        /// </summary>
        public NCompositeCurve(CompositeCurve curve) : base(curve)
        {
        }

        public NCompositeCurve(IEnumerable<ICurve> curveList) : base(curveList)
        {
        }

        public NCompositeCurve(params ICurve[] curveList) : base(curveList)
        {

        }

        /// <summary>
        /// The closure tolerance and the sortAndOrient flag in this and the next overloads go
        /// unchanged to the base constructors.
        /// </summary>
        public NCompositeCurve(IEnumerable<ICurve> curveList, bool sortAndOrient) : base(curveList, sortAndOrient)
        {
        }

        public NCompositeCurve(IEnumerable<ICurve> curveList, double closureTol) : base(curveList, closureTol)
        {
        }

        public NCompositeCurve(IEnumerable<ICurve> curveList, double closureTol, bool sortAndOrient) : base(curveList, closureTol, sortAndOrient)
        {
        }
        #endregion
        #region Methods
        /// <summary>
        /// Clones through the base and wraps the copy, so the clone is an NCompositeCurve and not
        /// the base type; ConcatWith depends on this when it reverses a copy of another
        /// NCompositeCurve.
        /// </summary>
        public override object Clone()
        {
            var newObj = new NCompositeCurve(base.Clone() as CompositeCurve);
            return newObj;
        }
        #endregion
        #region Destructor
        /// <summary>
        /// Calls the base Dispose when the garbage collector finalizes the object.
        /// </summary>
        ~NCompositeCurve()
        {
            base.Dispose();
        }
        #endregion
        #region ICurve methods

        /// <summary>
        /// Callers through the class and callers through ICurve reach the same code, because this
        /// cast dispatches to the explicit implementation below.
        /// </summary>
        public virtual bool SplitAt(double t, out ICurve lower, out ICurve upper)
        {
            return (this as ICurve).SplitAt(t, out lower, out upper);
        }

        /// <summary>
        /// Splits at parameter t with the base method and rebuilds both halves as NCompositeCurve;
        /// when the base split fails, both outputs are null and false is returned.
        /// </summary>
        bool ICurve.SplitAt(double t, out ICurve low, out ICurve up)
        {
            ICurve _lower = null, _upper = null;
            bool ret = base.SplitAt(t ,out _lower, out _upper);
            if (ret)
            {
                low = new NCompositeCurve(_lower as CompositeCurve);
                up = new NCompositeCurve(_upper as CompositeCurve);
                return ret;
            }
            else
            {
                low = null;
                up = null;
                return ret;
            }
            
        }

        public virtual bool SplitBy(IList<Point3D> points, out ICurve[] segments)
        {
            return (this as ICurve).SplitBy(points, out segments);
        }

        /// <summary>
        /// Splits at every given point with the base method and copies each resulting segment into
        /// an NCompositeCurve array of the same length and order; segments is null when the base
        /// split fails.
        /// </summary>
        bool ICurve.SplitBy(IList<Point3D> points, out ICurve[] segments)
        {
            bool ret = false;
            NCompositeCurve[] newSegments = null;
            ICurve[] segs = null;
            ret = base.SplitBy(points, out segs);            
            if (ret)
            {
                newSegments = new NCompositeCurve[segs.Count()];
                int _cpt = 0;
                foreach (var item in segs)
                {
                    newSegments[_cpt] = new NCompositeCurve(item as CompositeCurve);
                    _cpt++;
                }
                segments = newSegments;
            }
            else
            {
                segments = null;
            }
            return ret;
        }

        public virtual bool SplitBy(Point3D pt, out ICurve _lower, out ICurve _upper)
        {
            return (this as ICurve).SplitBy(pt, out _lower, out _upper);
        }

        /// <summary>
        /// Same pattern as the split by parameter: the base split at a point, both halves rebuilt
        /// as NCompositeCurve, and null outputs on failure.
        /// </summary>
        bool ICurve.SplitBy(Point3D pt, out ICurve _lower, out ICurve _upper)
        {
            ICurve low = null, up = null;
            bool ret = base.SplitBy(pt, out low, out up);
            if (ret)
            {
                _lower = new NCompositeCurve(low as CompositeCurve);
                _upper = new NCompositeCurve(up as CompositeCurve);
                return ret;
            }
            else
            {
                _lower = null;
                _upper = null;
                return ret;
            }
        }

        public virtual bool SubCurve(Point3D startPt, Point3D endPt, out ICurve sub)
        {
            return (this as ICurve).SubCurve(startPt, endPt, out sub);
        }

        /// <summary>
        /// The base result is turned into an NCompositeCurve whether it is a composite or a single
        /// curve; when the base call fails, sub is null.
        /// </summary>
        bool ICurve.SubCurve(Point3D startPt, Point3D endPt, out ICurve sub)
        {
            NCompositeCurve _sub = null;
            ICurve _subCurve = null;
            bool ret = base.SubCurve(startPt, endPt, out _subCurve);
            if (ret)
            {
                if (_subCurve is CompositeCurve)
                {
                    _sub = new NCompositeCurve(_subCurve as CompositeCurve);
                }
                else
                {
                    IList<ICurve> lst = new List<ICurve>() {_subCurve };
                    _sub = new NCompositeCurve(lst);
                }
                sub = _sub;
                return ret;
            }
            else
            {
                sub = null;
                return ret;
            }
        }

        public virtual bool SubCurve(double startParam, double endParam, out ICurve sub)
        {
            return (this as ICurve).SubCurve(startParam, endParam, out sub);
        }

        bool ICurve.SubCurve(double startParam, double endParam, out ICurve sub)
        {
            bool res = false;
            NCompositeCurve _sub = null;
            ICurve _subCurve = null;
            res = base.SubCurve(startParam, endParam, out _subCurve);
            if (res)
            {
                // As in SubCurve by points, a plain curve from the base is put in a one-item list.
                _sub = _subCurve is CompositeCurve ? new NCompositeCurve(_subCurve as CompositeCurve) : new NCompositeCurve(new List<ICurve>() { _subCurve });
                sub = _sub;
                res = true;
            }
            else
            {
                sub = null;

            }
            return res;
        }
        #endregion
        #region INCurve members

        /// <summary>
        /// Recomputed by the base Length method on every read; nothing is cached.
        /// </summary>
        public double EntityLength
        {
            get
            {
                return base.Length();
            }
        }

        /// <summary>
        /// Only closed curves get an area, and open ones give 0. Reading this value can change the
        /// curve: unless RegenMode is None, it regenerates the curve with
        /// NTolerance.LargeChordalErr, so that Vertices holds a polygon built at that tolerance
        /// before Utility.PolygonArea measures it.
        /// </summary>
        public double Surface
        {
            get
            {
                if (base.IsClosed)
                {
                    if (this.RegenMode != regenType.None)
                    {
                        this.Regen(NTolerance.LargeChordalErr);
                    }
                    return Utility.PolygonArea(this.Vertices.ToList());
                }
                return 0;
            }
        }

        /// <summary>
        /// Uses the same regenerated vertex polygon as Surface, with the same side effect; the
        /// result is ClockWise when Utility.IsOrientedClockwise agrees, otherwise Trigonometric,
        /// and None for an open curve.
        /// </summary>
        public CurveOrientation Orientation
        {
            get
            {
                if (base.IsClosed)
                {
                    if (this.RegenMode != regenType.None)
                    {
                        this.Regen(NTolerance.LargeChordalErr);
                    }
                    if (Utility.IsOrientedClockwise(this.Vertices.ToList()))
                    {
                        return CurveOrientation.ClockWise;
                    }
                    return CurveOrientation.Trigonometric;
                }
                return CurveOrientation.None;
            }
        }

        /// <summary>
        /// Maps the length to a parameter and evaluates the point there; returns null when the
        /// length cannot be mapped, so callers must check for it.
        /// </summary>
        public Point3D PointAtLength(double length)
        {
            double _param = 0;
            if (base.GetParamFromLength(length, ref _param))
            {
                return base.PointAt(_param);
            }
            return null;
        }

        /// <summary>
        /// When the length cannot be mapped, this returns a default-constructed Vector3D instead of
        /// null; NormalAtLength below does the same.
        /// </summary>
        public Vector3D TangentAtLength(double length)
        {
            double _param = 0;
            if (base.GetParamFromLength(length, ref _param))
            {
                return base.TangentAt(_param);
            }
            return new Vector3D();
        }

        public Vector3D NormalAtLength(double length)
        {
            double _param = 0;
            if (base.GetParamFromLength(length, ref _param))
            {
                return base.NormalAt(_param);
            }
            return new Vector3D();
        }

        /// <summary>
        /// Walks the pieces from SplitAtDiscontinuities with a running length. Inside a piece, both
        /// tangents are the same. At a joint, OutTangent is the end tangent of the piece that ends
        /// there and InTangent is the start tangent of the piece that starts there. Example with
        /// pieces 10 and 5 long and length 10: the first piece has a local length of 10 and sets
        /// OutTangent at its end, and the second has a local length of 0 and sets InTangent at its
        /// start, so the result is true. At length 0, only InTangent is set, so the result is
        /// false.
        /// </summary>
        public bool GetTangentsAtLength(double length, out Vector3D InTangent, out Vector3D OutTangent)
        {
            double _param = 0;
            double _localLength = 0;
            double _curveLength = 0;
            double _cumulLength = 0;
            InTangent = null;
            OutTangent = null;
            foreach (ICurve item in base.SplitAtDiscontinuities(true))
            {
                // Once the running length is past the requested length plus tolerance, no later
                // piece can contain the point.
                if (_cumulLength > length + NTolerance.Tolerance)
                {
                    break;
                }
                _localLength = length - _cumulLength;
                _curveLength = item.Length();
                // The local length is the distance into this piece; a negative value means the
                // point lay in an earlier piece, and none of the tests below match it.
                if (Math.Abs(_localLength) <= NTolerance.Tolerance)
                {
                    item.GetParamFromLength(0, ref _param);
                    InTangent = item.TangentAt(_param);
                }
                // A point strictly inside the piece, at least a tolerance away from both of its
                // ends, has one tangent, which is used for both outputs.
                if (_localLength >= NTolerance.Tolerance && _localLength < _curveLength - NTolerance.Tolerance)
                {
                    item.GetParamFromLength(_localLength, ref _param);
                    InTangent = item.TangentAt(_param);
                    OutTangent = InTangent;
                }
                else if (Math.Abs(_curveLength - _localLength) <= NTolerance.Tolerance)
                {
                    item.GetParamFromLength(_curveLength, ref _param);
                    OutTangent = item.TangentAt(_param);
                }
                _cumulLength += _curveLength;
            }
            if (InTangent != null && OutTangent != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Both outputs stay null when the length cannot be mapped, because the &amp;&amp; skips
        /// SplitAt.
        /// </summary>
        public bool SplitAtLength(double length, out ICurve lower, out ICurve upper)
        {
            double _param = 0;
            lower = null;
            upper = null;
            return base.GetParamFromLength(length, ref _param) && SplitAt(_param, out lower, out upper);
        }

        /// <summary>
        /// Maps both lengths to parameters and takes the sub-curve between them through SubCurve by
        /// parameter, so the result is an NCompositeCurve.
        /// </summary>
        public bool SubCurveByLength(double startLength, double endLength, out ICurve sub)
        {
            double _startParam = 0;
            double _endParam = 0;
            sub = null;
            // A start length within 0.0001 of zero, such as -0.00005, is snapped to exactly 0.
            if (Math.Abs(startLength) < 0.0001)
            {
                startLength = 0;
            }
            if (!base.GetParamFromLength(startLength, ref _startParam))
            {
                return false;
            }
            // An end length within 0.0001 of the total length is pulled back by 0.0001; for a
            // curve 50 long, 49.99995 becomes 49.99985, so the end lies just before the end of the
            // curve.
            if (Math.Abs(endLength - base.Length()) < 0.0001)
            {
                endLength -= 0.0001;
            }
            if (!base.GetParamFromLength(endLength, ref _endParam))
            {
                return false;
            }
            return SubCurve(_startParam, _endParam, out sub);
        }

        /// <summary>
        /// On a closed curve, this moves the start to the point at the given length: it splits
        /// there and appends the lower part after the upper part. On an open curve, the start can
        /// only stay where it is (length 0) or move to the far end (the full length, which reverses
        /// a clone); any other length gives false.
        /// </summary>
        public bool SetStartPointByLength(double length, out ICurve newCurve)
        {
            NCompositeCurve _upperCurve = null;
            newCurve = null;
            double _param = 0;
            if (base.IsClosed)
            {
                if (!base.GetParamFromLength(length, ref _param))
                {
                    return false;
                }
                ICurve _low = null, _up = null;
                if (!SplitAt(_param, out _low, out _up))
                {
                    return false;
                }
                _upperCurve = _up as NCompositeCurve;
                if (_upperCurve == null)
                {
                    return false;
                }
                // The upper part ends at the curve's end, which on a closed curve is the start of
                // the lower part, so ConcatWith takes its end-to-start branch and appends the
                // lower part's members.
                return _upperCurve.ConcatWith(_low, out newCurve);
            }
            newCurve = null;
            if (length == 0)
            {
                // The curve itself is returned here, not a copy, so changes to newCurve affect
                // this instance.
                newCurve = this;
                return true;
            }
            if (Math.Abs(base.Length() - length) < NTolerance.Tolerance)
            {
                newCurve = this.Clone() as NCompositeCurve;
                if (newCurve != null)
                {
                    newCurve.Reverse();
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Same as SetStartPointByLength, but the closed case finds the split parameter by
        /// projecting pt onto the curve, and the open case compares pt with the start and end
        /// points within NTolerance.Tolerance.
        /// </summary>
        public bool SetStartPoint(Point3D pt, out ICurve newCurve)
        {
            NCompositeCurve _upperCurve = null;
            newCurve = null;
            double _param = 0;
            if (base.IsClosed)
            {
                // If the projection fails, false is returned and newCurve stays null.
                if (!base.Project(pt, out _param))
                {
                    return false;
                }
                ICurve _low = null, _up = null;
                if (!SplitAt(_param, out _low, out _up))
                {
                    return false;
                }
                _upperCurve = _up as NCompositeCurve;
                if (_upperCurve == null)
                {
                    return false;
                }
                return _upperCurve.ConcatWith(_low, out newCurve);
            }
            newCurve = null;
            if (Point3D.AreEqual(pt, base.StartPoint, NTolerance.Tolerance))
            {
                newCurve = this;
                return true;
            }
            if (Point3D.AreEqual(pt, base.EndPoint, NTolerance.Tolerance))
            {
                newCurve = this.Clone() as NCompositeCurve;
                if (newCurve != null)
                {
                    newCurve.Reverse();
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Only forwards to ConcatWith; no extra merging is done.
        /// </summary>
        public bool MergeWith(ICurve other, out ICurve merged)
        {
            merged = null;
            return ConcatWith(other, out merged);
        }

        /// <summary>
        /// Joins the other curve to whichever end of this curve it touches, and builds a new
        /// NCompositeCurve without changing either input. The end of this curve is tested before
        /// its start, so a curve touching both ends is appended after this one. A curve that
        /// touches by the wrong end is reversed as a copy first. Returns false for null or for
        /// curves that touch neither end.
        /// </summary>
        public bool ConcatWith(ICurve other, out ICurve concatened)
        {
            concatened = null;
            if (other == null)
            {
                return false;
            }
            // End points are matched per axis within NTolerance.Tolerance through
            // NPoint3D.ArePointsEqual.
            if (NPoint3D.ArePointsEqual(base.EndPoint, other.StartPoint) || NPoint3D.ArePointsEqual(base.EndPoint, other.EndPoint))
            {
                List<ICurve> _curves = new List<ICurve>();
                _curves.AddRange(base.CurveList);
                if (other is NCompositeCurve)
                {
                    if (NPoint3D.ArePointsEqual(base.EndPoint, other.StartPoint))
                    {
                        _curves.AddRange((other as NCompositeCurve).CurveList);
                    }
                    else
                    {
                        // The other composite touches by its end, so it is added reversed (a copy):
                        // its members in reverse order, each one run backwards.
                        NCompositeCurve _reversed = (other as NCompositeCurve).Clone() as NCompositeCurve;
                        _reversed.Reverse();
                        _curves.AddRange(_reversed.CurveList);
                    }
                }
                else
                {
                    // A non-composite curve is appended as it is when its start touches, else as a
                    // reversed copy.
                    if (!NPoint3D.ArePointsEqual(base.EndPoint, other.StartPoint))
                    {
                        other = (other as Entity).Clone() as ICurve;
                        other.Reverse();
                    }
                    _curves.Add(other);
                }
                concatened = new NCompositeCurve(_curves);
                return true;
            }
            // Here the other curve meets this curve's start, so its members go first and this
            // curve's members follow.
            if (NPoint3D.ArePointsEqual(base.StartPoint, other.StartPoint) || NPoint3D.ArePointsEqual(base.StartPoint, other.EndPoint))
            {
                List<ICurve> _curves = new List<ICurve>();
                if (other is NCompositeCurve)
                {
                    if (NPoint3D.ArePointsEqual(base.StartPoint, other.EndPoint))
                    {
                        _curves.AddRange((other as NCompositeCurve).CurveList);
                    }
                    else
                    {
                        NCompositeCurve _reversed = (other as NCompositeCurve).Clone() as NCompositeCurve;
                        _reversed.Reverse();
                        _curves.AddRange(_reversed.CurveList);
                    }
                }
                else
                {
                    // A plain curve whose end already meets this curve's start is used as it is;
                    // otherwise a reversed clone is used, so the input is not changed.
                    if (!NPoint3D.ArePointsEqual(base.StartPoint, other.EndPoint))
                    {
                        other = (other as Entity).Clone() as ICurve;
                        other.Reverse();
                    }
                    _curves.Add(other);
                }
                _curves.AddRange(base.CurveList);
                concatened = new NCompositeCurve(_curves);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The two shorter overloads fill in a sharp corner type and a miter limit of 0, then
        /// forward to the full overload.
        /// </summary>
        public ICurve[] TrimmedOffset(double amount, double tol)
        {
            return TrimmedOffset(amount, cornerType.Sharp, 0, tol);
        }

        public ICurve[] TrimmedOffset(double amount, cornerType ct, double tol)
        {
            return TrimmedOffset(amount, ct, 0, tol);
        }

        public ICurve[] TrimmedOffset(double amount, cornerType ct, double miterLimit, double tol)
        {
            // Offsets by the base Offset method in the plane normal to Vector3D.AxisZ with the
            // given tolerance, and returns the base result array.
            return base.Offset(amount, Vector3D.AxisZ, tol, true);
        }
        #endregion
    }
}
