namespace UnfoldFileFormat
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;
    using devDept.Eyeshot.Entities;
    using devDept.Geometry;
    using UnfoldSettings;

    /// <summary> Kinds of a contour edge, stored in CustomEdge.IEdgeType as an int.
    /// </summary>
    public static class EdgeType
    {
        /// <summary> Straight edge from P0 to P1.</summary>
        public const int Line = 0;

        /// <summary> Arc from P0 through PM to P1.</summary>
        public const int Arc = 1;

        /// <summary> Open curve through Points (P0 and P1 are its ends).</summary>
        public const int Curve = 3;
    }

    /// <summary> Edge of a CustomContour: a line, an arc through three points or a curve through points.
    /// </summary>
    public class CustomEdge
    {
        #region Membres

        /// <summary> Kind of the edge (EdgeType).</summary>
        private int _iEdgeType;

        /// <summary> Start point.</summary>
        private Point3D _p0;

        /// <summary> End point.</summary>
        private Point3D _p1;

        /// <summary> Middle point of an arc.</summary>
        private Point3D _pm;

        /// <summary> Points of a curve.</summary>
        private List<Point3D> _points;

        #endregion

        #region Propriétés

        /// <summary> Gets or sets the kind of the edge (EdgeType).</summary>
        public int IEdgeType
        {
            get { return _iEdgeType; }
            set { _iEdgeType = value; }
        }

        /// <summary> Gets or sets the start point.</summary>
        public Point3D P0
        {
            get { return _p0; }
            set { _p0 = value; }
        }

        /// <summary> Gets or sets the end point.</summary>
        public Point3D P1
        {
            get { return _p1; }
            set { _p1 = value; }
        }

        /// <summary> Gets or sets the middle point of an arc.</summary>
        public Point3D PM
        {
            get { return _pm; }
            set { _pm = value; }
        }

        /// <summary> Gets or sets the points of a curve.</summary>
        public List<Point3D> Points
        {
            get { return _points; }
            set { _points = value; }
        }

        #endregion

        #region Constructeurs

        /// <summary> Initializes a new instance of the [CustomEdge] class (serialization).</summary>
        public CustomEdge()
        {
            _iEdgeType = EdgeType.Line;
            _points = new List<Point3D>();
        }

        /// <summary> Initializes a new line or arc edge.</summary>
        /// <param name="iEdgeType">EdgeType.Line or EdgeType.Arc.</param>
        /// <param name="p0">Start point.</param>
        /// <param name="p1">End point.</param>
        /// <param name="pm">Middle point of an arc.</param>
        public CustomEdge(int iEdgeType, Point3D p0, Point3D p1, Point3D pm = null)
        {
            _iEdgeType = iEdgeType;
            _p0 = Copy(p0);
            _p1 = Copy(p1);
            _pm = Copy(pm);
            _points = new List<Point3D>();
        }

        /// <summary> Initializes a new curve edge through the given points.</summary>
        /// <param name="lstPoints">Points of the curve.</param>
        public CustomEdge(List<Point3D> lstPoints)
        {
            _iEdgeType = EdgeType.Curve;
            _points = new List<Point3D>();
            if (lstPoints != null)
                foreach (Point3D p in lstPoints)
                    _points.Add(p);
            if (_points.Count > 0)
            {
                _p0 = Copy(_points.First());
                _p1 = Copy(_points.Last());
            }
        }

        /// <summary> Initializes a new curve edge through the given points.</summary>
        /// <param name="lstPoints">Points of the curve.</param>
        /// <param name="bCopyPoints">True to store copies of the points.</param>
        public CustomEdge(List<Point3D> lstPoints, bool bCopyPoints)
            : this(bCopyPoints && lstPoints != null ? lstPoints.Select(p => Copy(p)).ToList() : lstPoints)
        {
        }

        /// <summary> Copy constructor.</summary>
        /// <param name="obj">Edge to copy.</param>
        public CustomEdge(CustomEdge obj)
        {
            _iEdgeType = obj._iEdgeType;
            _p0 = Copy(obj._p0);
            _p1 = Copy(obj._p1);
            _pm = Copy(obj._pm);
            _points = new List<Point3D>();
            if (obj._points != null)
                foreach (Point3D p in obj._points)
                    _points.Add(Copy(p));
        }

        #endregion

        #region Méthodes publiques

        /// <summary> Moves the edge by the vector.</summary>
        /// <param name="vector">Translation vector.</param>
        public void Translate(Vector3D vector)
        {
            Transform(new Translation(vector));
        }

        /// <summary> Transforms the points of the edge.</summary>
        /// <param name="trans">Transformation.</param>
        public void Transform(Transformation trans)
        {
            foreach (Point3D p in new Point3D[] { _p0, _p1, _pm })
                if (p != null)
                    p.TransformBy(trans);
            if (_points != null)
                foreach (Point3D p in _points)
                    p.TransformBy(trans);
        }

        /// <summary> Curve of the edge: a Line, an Arc through P0, PM, P1 or a degree 2 Curve through Points.</summary>
        public ICurve GetCurve()
        {
            if (_iEdgeType == EdgeType.Arc)
                return new Arc(_p0, _pm, _p1, false);
            if (_iEdgeType == EdgeType.Curve && _points != null && _points.Count > 2)
                return new Curve(2, _points);
            return new Line(_p0, _p1);
        }

        /// <summary> Length of the edge.</summary>
        public double Length()
        {
            return GetCurve().Length();
        }

        /// <summary> Cuts the edge where it meets the given line and keeps the part on the side of its farther end.
        /// Returns null when the edge does not meet the line.</summary>
        /// <param name="line">Trimming line.</param>
        /// <param name="bInfinite">True to take the trimming line as infinite.</param>
        public CustomEdge Trim(Line line, bool bInfinite)
        {
            double dTolerance = UserMode._dTolerance;
            Point3D pInter = null;

            if (_iEdgeType == EdgeType.Arc)
            {
                // Circle through the three points, cut by the line in the plane of the arc.
                Arc arc = new Arc(_p0, _pm, _p1, false);
                Point3D center = arc.Center;
                double dRadius = arc.Radius;
                Vector3D vDir = new Vector3D(line.StartPoint, line.EndPoint);
                if (vDir.IsZero)
                    return null;
                vDir.Normalize();
                Vector3D vToCenter = new Vector3D(line.StartPoint, center);
                double t = Vector3D.Dot(vToCenter, vDir);
                Point3D pFoot = line.StartPoint + vDir * t;
                double dDist = pFoot.DistanceTo(center);
                if (dDist > dRadius + dTolerance)
                    return null;
                double h = Math.Sqrt(Math.Max(0, dRadius * dRadius - dDist * dDist));
                double tInter = 0;
                foreach (Point3D p in new Point3D[] { pFoot + vDir * h, pFoot - vDir * h })
                {
                    if (!bInfinite && !IsOnSegment(p, line.StartPoint, line.EndPoint, dTolerance))
                        continue;
                    // Parameter of the point on the arc (its ends within the tolerance).
                    if (p.DistanceTo(_p0) < dTolerance)
                        tInter = arc.Domain.t0;
                    else if (p.DistanceTo(_p1) < dTolerance)
                        tInter = arc.Domain.t1;
                    else if (!arc.Project(p, out tInter))
                        continue;
                    pInter = p;
                    break;
                }
                if (pInter == null)
                    return null;

                bool bKeepStart = pInter.DistanceTo(_p1) < pInter.DistanceTo(_p0);
                Point3D pStart = bKeepStart ? _p0 : pInter;
                Point3D pEnd = bKeepStart ? pInter : _p1;
                // Middle of the kept part, on the arc.
                Point3D pMid = arc.PointAt(bKeepStart ? (arc.Domain.t0 + tInter) / 2 : (tInter + arc.Domain.t1) / 2);
                return new CustomEdge(EdgeType.Arc, pStart, pEnd, pMid);
            }

            List<Point3D> lPoints = _iEdgeType == EdgeType.Curve && _points != null && _points.Count > 1
                ? _points
                : new List<Point3D> { _p0, _p1 };
            int iSegment = -1;
            for (int i = 0; i < lPoints.Count - 1 && pInter == null; i++)
            {
                Point3D p = IntersectLines(lPoints[i], lPoints[i + 1], line.StartPoint, line.EndPoint, dTolerance);
                if (p == null)
                    continue;
                if (!IsOnSegment(p, lPoints[i], lPoints[i + 1], dTolerance))
                    continue;
                if (!bInfinite && !IsOnSegment(p, line.StartPoint, line.EndPoint, dTolerance))
                    continue;
                pInter = p;
                iSegment = i;
            }
            if (pInter == null)
                return null;

            bool bKeepFirst = pInter.DistanceTo(_p1) < pInter.DistanceTo(_p0);
            if (_iEdgeType != EdgeType.Curve)
                return bKeepFirst ? new CustomEdge(_iEdgeType, _p0, pInter) : new CustomEdge(_iEdgeType, pInter, _p1);

            List<Point3D> lNewPoints = new List<Point3D>();
            if (bKeepFirst)
            {
                lNewPoints.AddRange(lPoints.Take(iSegment + 1).Select(p => Copy(p)));
                lNewPoints.Add(pInter);
            }
            else
            {
                lNewPoints.Add(pInter);
                lNewPoints.AddRange(lPoints.Skip(iSegment + 1).Select(p => Copy(p)));
            }
            return new CustomEdge(lNewPoints);
        }

        #endregion

        #region Méthodes privées

        private static Point3D Copy(Point3D p)
        {
            return p == null ? null : new Point3D(p.X, p.Y, p.Z);
        }

        /// <summary> Closest point of the two lines (a0,a1) and (b0,b1) when they meet within the tolerance.</summary>
        private static Point3D IntersectLines(Point3D a0, Point3D a1, Point3D b0, Point3D b1, double dTolerance)
        {
            Vector3D u = new Vector3D(a0, a1);
            Vector3D v = new Vector3D(b0, b1);
            Vector3D w = new Vector3D(b0, a0);
            double a = Vector3D.Dot(u, u);
            double b = Vector3D.Dot(u, v);
            double c = Vector3D.Dot(v, v);
            double d = Vector3D.Dot(u, w);
            double e = Vector3D.Dot(v, w);
            double den = a * c - b * b;
            if (a < 1e-12 || c < 1e-12 || Math.Abs(den) < 1e-12 * a * c)
                return null;
            double s = (b * e - c * d) / den;
            double t = (a * e - b * d) / den;
            Point3D pa = a0 + u * s;
            Point3D pb = b0 + v * t;
            if (pa.DistanceTo(pb) > dTolerance)
                return null;
            return pa;
        }

        private static bool IsOnSegment(Point3D p, Point3D s0, Point3D s1, double dTolerance)
        {
            return p.DistanceTo(s0) + p.DistanceTo(s1) <= s0.DistanceTo(s1) + dTolerance;
        }

        #endregion
    }
}
