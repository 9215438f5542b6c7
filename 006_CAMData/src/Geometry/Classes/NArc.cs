/*
 * Wraps an Eyeshot arc so that splitting, sub-curve extraction and cloning hand back NArc objects.
 * It also adds length-based queries, start-point relocation, merging of arcs on the same circle,
 * concatenation into composite curves and a bulge factor. The length-based methods first turn an
 * arc length into the base class's curve parameter through GetParamFromLength, then call the
 * parameter-based methods. On a closed arc, the start point is moved by splitting at the new start
 * and concatenating the two pieces in swapped order. MergeWith brings both arcs to increasing
 * angle intervals on one shared circle before joining them.
 */
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using System.Collections.Generic;
using System;
using CAMData.Geometry.Interfaces;
using System.Linq;
using ProtoBuf;

namespace CAMData.Geometry.Classes
{
    /// <summary>
    /// Protobuf contract; the NCArc subtype is serialized under include tag 3001, so that tag must
    /// stay stable for stored data to read back.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(3001, typeof(CAMData.CAMGeometry.NCArc))]
    public class NArc : Arc, ICurve, ICloneable, INCurve, INEntity
    {
        /// <summary>
        /// Builds a full circle of radius 1 centred at the origin, sweeping from 0 to 2π.
        /// </summary>
        public NArc()
            : base(0.0, 0.0, 0.0, 1.0, 0.0, 2.0 * Math.PI)
        { }

        /// <summary>
        /// Copies through the base Arc copy constructor; the argument is cast with as, so a curve
        /// that is not an Arc reaches the base as null.
        /// </summary>
        public NArc(ICurve otherArc)
            : base(otherArc as Arc)
        { }

        /// <summary>
        /// Builds an arc in the Z = 0 plane from centre, radius and the start and end angles ad and
        /// af, passed unchanged to the base constructor.
        /// </summary>
        public NArc(double xc, double yc, double r, double ad, double af)
            : base(xc, yc, 0.0, r, ad, af)
        { }

        /// <summary>
        /// Clones through the base, then rewraps the result so the copy keeps the NArc type and its
        /// extra members.
        /// </summary>
        public override object Clone()
        {
            return new NArc(base.Clone() as ICurve);
        }

        ~NArc()
        {
            this.Dispose();
        }

        /// <summary>
        /// Hides the base split so both halves come back as NArc; on failure both outputs are null
        /// and false is returned.
        /// </summary>
        public virtual new bool SplitAt(double t, out ICurve lower, out ICurve upper)
        {
            ICurve l;
            ICurve u;
            bool res = base.SplitAt(t, out l, out u);
            if (res)
            {
                lower = new NArc(l);
                upper = new NArc(u);
                res = true;
            }
            else
            {
                lower = null;
                upper = null;
            }
            return res;
        }

        /// <summary>
        /// Wraps each base segment in a new NArc, in the same order the base returned them;
        /// segments is null when the base split fails.
        /// </summary>
        public virtual bool SplitBy(IList<Point3D> points, out ICurve[] segments)
        {
            bool bResult = false;

            NArc[] mArcArray = null;
            ICurve[] mCurveArray = null;
            bResult = base.SplitBy(points, out mCurveArray);
            if (bResult)
            {
                mArcArray = new NArc[mCurveArray.Count()];
                int mIndex = 0;
                foreach (ICurve curve in mCurveArray)
                {
                    mArcArray[mIndex] = new NArc(curve);
                    mIndex++;
                }
                segments = mArcArray;
            }
            else
                segments = null;

            return bResult;
        }

        /// <summary>
        /// Same rewrapping as SplitAt, but the split position is given as a point rather than a
        /// parameter.
        /// </summary>
        public virtual new bool SplitBy(Point3D pt, out ICurve lower, out ICurve upper)
        {
            ICurve l;
            ICurve u;
            bool res = base.SplitBy(pt, out l, out u);
            if (res)
            {
                lower = new NArc(l);
                upper = new NArc(u);
                res = true;
            }
            else
            {
                lower = null;
                upper = null;
            }
            return res;
        }

        /// <summary>
        /// Extracts the part between two points through the base and rewraps it as NArc; sub is
        /// null on failure.
        /// </summary>
        public virtual new bool SubCurve(Point3D startPt, Point3D endPt, out ICurve sub)
        {
            NArc res = null;
            ICurve outc;
            bool isOk;
            isOk = base.SubCurve(startPt, endPt, out outc);
            if (isOk)
            {
                res = new NArc(outc);
                sub = res;
            }
            else
            {
                sub = null;
            }
            return isOk;
        }

        /// <summary>
        /// Parameter-based counterpart of the point version; both bounds are in the base class's
        /// parameter space, not in lengths.
        /// </summary>
        public virtual new bool SubCurve(double startParam, double endParam, out ICurve sub)
        {
            bool res = false;
            NArc c;
            ICurve outc;

            res = base.SubCurve(startParam, endParam, out outc);
            if (res)
            {
                c = new NArc(outc);
                sub = c;
                res = true;
            }
            else
            {
                sub = null;
            }
            return res;
        }

        public double EntityLength
        {
            get
            {
                return Length();
            }
        }

        /// <summary>
        /// Area is only reported for a closed arc, as πr² (radius 2 gives about 12.566); any open
        /// arc reports 0.
        /// </summary>
        public double Surface
        {
            get
            {
                if (IsClosed)
                    return Math.PI * Radius * Radius;
                return 0.0;
            }
        }

        public CurveOrientation Orientation // Not implemented in Eyeshot
        {
            get
            {
                // Regenerates before reading Vertices so the tessellated points match the current
                // geometry, with a coarse chordal error; the orientation is then decided on that
                // point list, not on the stored angles.
                if (RegenMode != 0)
                    Regen(NTolerance.LargeChordalErr); // Orientation must be updated in case of rotation in scene

                //Create a point list and test orientation
                List<Point3D> pl = this.Vertices.ToList();
                bool b = Utility.IsOrientedClockwise<Point3D>(pl);
                if (b) // CW ON XY Plane (Y toward bottom, X toward right)
                    return CurveOrientation.ClockWise;

                return CurveOrientation.Trigonometric;
            }
        }

        /// <summary>
        /// Converts the length to the base parameter first; returns null when the length cannot be
        /// mapped.
        /// </summary>
        public Point3D PointAtLength(double length) // Not implemented in Eyeshot
        {
            double eyeshotParam = 0.0;
            if (GetParamFromLength(length, ref eyeshotParam)) // Arc param != angle/length // FWIW beware the error margin
                return PointAt(eyeshotParam);
            return null;
        }

        /// <summary>
        /// Returns a zero vector instead of null when the length cannot be mapped.
        /// </summary>
        public Vector3D TangentAtLength(double length) // Not implemented in Eyeshot
        {
            double eyeshotParam = 0.0;
            if (GetParamFromLength(length, ref eyeshotParam))
                return TangentAt(eyeshotParam);
            return new Vector3D();
        }

        public Vector3D NormalAtLength(double length) // Not implemented in Eyeshot
        {
            double eyeshotParam = 0.0;
            if (GetParamFromLength(length, ref eyeshotParam))
                return NormalAt(eyeshotParam);
            return new Vector3D();
        }

        /// <summary>
        /// An arc has no corners, so the incoming and outgoing tangents are the same vector; on
        /// failure both are zero vectors and false is returned.
        /// </summary>
        public bool GetTangentsAtLength(double length, out Vector3D InTangent, out Vector3D OutTangent) // Not implemented in Eyeshot
        {
            double eyeshotParam = 0.0;

            if (GetParamFromLength(length, ref eyeshotParam))
            {
                InTangent = TangentAt(eyeshotParam);
                OutTangent = InTangent;
                return true;
            }

            InTangent = new Vector3D();
            OutTangent = InTangent;
            return false;
        }

        public bool SplitAtLength(double length, out ICurve lower, out ICurve upper)
        {
            double eyeshotParam = 0.0;
            lower = null;
            upper = null;

            // Short-circuits, so SplitAt only runs when the conversion succeeded; otherwise both
            // outputs stay null.
            return GetParamFromLength(length, ref eyeshotParam) && SplitAt(eyeshotParam, out lower, out upper);
        }

        /// <summary>
        /// Both lengths must convert; either failure returns false with sub left null.
        /// </summary>
        public bool SubCurveByLength(double startLength, double endLength, out ICurve sub) // Not implemented in Eyeshot
        {
            double eyeshotStartParam = 0.0;
            double eyeshotEndParam = 0.0;
            sub = null;

            if (!GetParamFromLength(startLength, ref eyeshotStartParam))
                return false;
            if (!GetParamFromLength(endLength, ref eyeshotEndParam))
                return false;

            return SubCurve(eyeshotStartParam, eyeshotEndParam, out sub);
        }

        public bool SetStartPointByLength(double length, out ICurve newCurve)
        {
            NArc a;
            newCurve = null;
            double eyeshotParam = 0.0;
            if (IsClosed) // Workaround : Eyeshot does not handle correctly setstart in closed arcs // Should be subject of monitoring as the Eyeshot behavior may have been corrected since v9
            {
                // Closed arc: split at the new start, then append the lower piece after the upper
                // one, so the result is a composite curve that begins at the requested point.
                if (!GetParamFromLength(length, ref eyeshotParam))
                    return false;
                ICurve l;
                ICurve u;
                if (!SplitAt(eyeshotParam, out l, out u))
                    return false;
                a = u as NArc;
                if (a == null)
                    return false;

                return a.ConcatWith(l, out newCurve);
            }
            else
            {
                newCurve = null;
                // If start point change from origin to end point, offset is ignored
                if (length == 0)
                {
                    // Length 0 keeps the current start and returns this instance itself, not a
                    // copy, so changes to newCurve affect this arc.
                    newCurve = this;
                    return true;
                }
                // For an open arc, only the two ends can become the start. Length equal to the
                // full length (within tolerance) gives a reversed clone; for example, on an arc of
                // length 10, a length of 10 succeeds and a length of 4 returns false.
                if (Math.Abs(Length() - length) < NTolerance.Tolerance) // Length is unique for eyeshot arc
                {
                    newCurve = Clone() as NArc;
                    if (newCurve != null)
                    {
                        newCurve.Reverse();
                        return true;
                    }
                    return false;
                }
                return false;
            }
        }

        public bool SetStartPoint(Point3D pt, out ICurve newCurve)
        {
            NArc a;
            newCurve = null;
            double eyeshotParam = 0.0;
            if (IsClosed) // Workaround : Eyeshot does not handle correctly setstart in closed arcs
            {
                // Closed arc: the point is projected onto the arc to get the split parameter, so a
                // point off the arc still splits at its projection.
                if (!Project(pt, out eyeshotParam))
                    return false;

                ICurve l;
                ICurve u;
                if (!SplitAt(eyeshotParam, out l, out u))
                    return false;
                a = u as NArc;
                if (a == null)
                    return false;
                return a.ConcatWith(l, out newCurve);
            }
            else
            {
                newCurve = null;

                // Test eyeshot closed arc ...
                if (Point3D.AreEqual(pt, StartPoint, NTolerance.Tolerance))
                {
                    newCurve = this;
                    return true;
                }

                if (Point3D.AreEqual(pt, EndPoint, NTolerance.Tolerance))
                {
                    newCurve = Clone() as NArc;
                    if (newCurve != null)
                    {
                        newCurve.Reverse();
                        return true;
                    }
                    return false;
                }
                return false;
            }
        }

        /// <summary>
        /// Merges only with another NArc of equal centre and radius whose angular range overlaps or
        /// touches this one. The result is a new arc covering the union, given the orientation of
        /// this arc.
        /// </summary>
        public bool MergeWith(ICurve other, out ICurve merged)
        {
            merged = null;

            // Test other
            if (other == null)
                return false;
            NArc a = other as NArc;
            if (a == null)
                return false;

            // Autorise merge only if arc have the same center
            if (NPoint3D.ArePointsEqual(Center, a.Center) && (Math.Abs(Radius - a.Radius) < NTolerance.Tolerance))
            {
                merged = null;
                NArc mergedArc = null;
                // Trigo arc's repair
                double angStart = 0.0;
                double angEnd = 0.0;
                double rangStart = 0.0;
                double rangEnd = 0.0;
                double angprojend = double.MaxValue;
                double angprojstart = double.MaxValue;

                Circle circle = new Circle(Center, Radius);

                // Builds this arc's range as increasing angles. A trigonometric arc reduces its
                // domain start into [0, 2π) and adds the span. A clockwise arc projects its end
                // and start onto the circle in swapped order, so the interval still increases.
                if (Orientation == CurveOrientation.Trigonometric)
                {
                    angStart = Domain.t0 % (2.0 * Math.PI);
                    if (angStart < 0.0)
                        angStart += 2.0 * Math.PI;
                    angEnd = angStart + (Domain.t1 - Domain.t0);
                }
                else
                {
                    circle.Project(EndPoint, out angStart);
                    circle.Project(StartPoint, out angEnd);
                    angStart = angStart % (2.0 * Math.PI);
                    if (angStart < 0.0)
                        angStart += 2.0 * Math.PI;
                    angEnd = angEnd % (2.0 * Math.PI);
                }
                if (angEnd < angStart)      // 09/01/2018 Manage close arc
                    angEnd += 2.0 * Math.PI;
                Interval test1 = new Interval(angStart, angEnd);

                // The other arc's endpoints are projected onto this circle and swapped when it is
                // clockwise, which gives an increasing interval as for this arc.
                circle.Project(a.StartPoint, out angprojstart);
                circle.Project(a.EndPoint, out angprojend);
                if (a.Orientation == CurveOrientation.Trigonometric)
                {
                    rangStart = angprojstart % (2.0 * Math.PI);
                    if (rangStart < 0.0)
                        rangStart += 2.0 * Math.PI;
                    rangEnd = angprojend % (2.0 * Math.PI);
                }
                else
                {
                    rangStart = angprojend % (2.0 * Math.PI);
                    if (rangStart < 0.0)
                        rangStart += 2.0 * Math.PI;
                    rangEnd = angprojstart % (2.0 * Math.PI);
                }
                if (rangEnd < rangStart)      // 09/01/2018 Manage close arc
                    rangEnd += 2.0 * Math.PI;

                double adjustment = 0.0;

                // Shifts the other interval by a full turn when the two ranges meet across the
                // 0/2π seam. Example: this arc spans 350° to 370°, the other 10° to 30°; 370° −
                // 10° = 360°, so the other becomes 370° to 390° and touches this one.
                if (Math.Abs((angEnd - rangStart) - 2.0 * Math.PI) < NTolerance.AngularTolerance)
                    adjustment = 2.0 * Math.PI;
                else if (Math.Abs((rangEnd - angStart) - 2.0 * Math.PI) < NTolerance.AngularTolerance)
                    adjustment = -2.0 * Math.PI;

                Interval range = new Interval(rangStart + adjustment, rangEnd + adjustment);

                // Overlap test with angular tolerance on both sides, so arcs that only touch at an
                // end still merge.
                if (((test1.t1 + NTolerance.AngularTolerance) >= range.t0) &&
                    ((range.t1 + NTolerance.AngularTolerance) >= test1.t0))
                {
                    Interval[] listofinter;
                    Interval tmpi = new Interval(0.0, 0.0);
                    // Only the first merged interval is used; if the merge returns nothing, a zero
                    // interval is kept.
                    listofinter = Interval.Merge(new List<Interval>() { range, test1 }, 0.0001);
                    if (listofinter.Length != 0)
                        tmpi = listofinter[0];

                    // The merged arc is rebuilt in the Z = 0 plane from the centre's X and Y, in
                    // the trigonometric direction, then reversed if needed to match this arc's
                    // orientation.
                    mergedArc = new NArc(Center.X, Center.Y, Radius, tmpi.t0, tmpi.t1);

                    // Invert merged if not the same orientation
                    if (mergedArc.Orientation != this.Orientation)
                        mergedArc.Reverse();

                    merged = mergedArc;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Joins by endpoint contact only, without reversing or checking the other curve. If this
        /// arc's end touches either end of the other curve, the order is [this, other]. Otherwise,
        /// if this arc's start touches either end, the order is [other, this]. No contact returns
        /// false.
        /// </summary>
        public bool ConcatWith(ICurve other, out ICurve concatened)
        {
            concatened = null;
            // Teste input entity
            if (other == null)
                return false;

            if (NPoint3D.ArePointsEqual(this.EndPoint, other.StartPoint) || NPoint3D.ArePointsEqual(this.EndPoint, other.EndPoint))
            {
                List<ICurve> l = new List<ICurve>();
                l.Add(this);
                l.Add(other);
                concatened = new NCompositeCurve(l);
                return true;
            }

            if (NPoint3D.ArePointsEqual(this.StartPoint, other.StartPoint) || NPoint3D.ArePointsEqual(this.StartPoint, other.EndPoint))
            {
                List<ICurve> l = new List<ICurve>();
                l.Add(other);
                l.Add(this);
                concatened = new NCompositeCurve(l);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The shorter overloads forward to the four-argument version with round corners and a
        /// miter limit of 0.
        /// </summary>
        public new ICurve[] TrimmedOffset(double amount, double tol)
        {
            return TrimmedOffset(amount, cornerType.Round, 0, tol);
        }

        public new ICurve[] TrimmedOffset(double amount, cornerType ct, double tol)
        {
            return TrimmedOffset(amount, ct, 0, tol);
        }

        public new ICurve[] TrimmedOffset(double amount, cornerType ct, double miterLimit, double tol)
        {
            // Delegates to the base Offset about the Z axis; the corner type and miter limit are
            // not passed on.
            return base.Offset(amount, Vector3D.AxisZ, tol, true);
        }

        /// <summary>
        /// Ratio of the sagitta to the half-chord: the distance from the chord midpoint to the arc
        /// midpoint, divided by half the chord length. A semicircle gives 1, or −1 when clockwise.
        /// NaN is returned when the endpoints coincide, as on a closed arc.
        /// </summary>
        public double Bulge()
        {
            double b = double.NaN;

            double dist = 0.5 * StartPoint.DistanceTo(EndPoint);
            if (dist > 1e-10)
            {
                Point3D center = new Point3D(0.5 * (StartPoint.X + EndPoint.X), 0.5 * (StartPoint.Y + EndPoint.Y), 0.5 * (StartPoint.Z + EndPoint.Z));
                b = center.DistanceTo(MidPoint) / dist;

                if (Orientation == CurveOrientation.ClockWise)
                    b *= -1.0;
            }

            return b;
        }
    }
}
