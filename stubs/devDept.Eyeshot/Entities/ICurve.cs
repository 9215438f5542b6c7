// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System.Collections.Generic;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>A parametric curve: PointAt(t) for t in Domain.</summary>
    public interface ICurve
    {
        Point3D StartPoint { get; }
        Point3D EndPoint { get; }
        Interval Domain { get; }
        bool IsClosed { get; }
        /// <summary>True when the curve has (almost) no length.</summary>
        bool IsPoint { get; }
        Vector3D StartTangent { get; }
        Vector3D EndTangent { get; }

        double Length();
        Point3D PointAt(double t);
        Vector3D TangentAt(double t);
        Vector3D NormalAt(double t);
        void Reverse();

        bool Project(Point3D point, out double t);
        bool ClosestPointTo(Point3D point, out double t);
        bool GetParamFromLength(double length, ref double t);
        bool GetLengthFromParam(double t, ref double length);

        bool SubCurve(double startParam, double endParam, out ICurve sub);
        bool SubCurve(Point3D startPt, Point3D endPt, out ICurve sub);
        bool SplitAt(double t, out ICurve lower, out ICurve upper);
        bool SplitBy(Point3D pt, out ICurve lower, out ICurve upper);
        bool SplitBy(IList<Point3D> points, out ICurve[] segments);

        ICurve[] Offset(double amount, Vector3D planeNormal, double tolerance, bool trim);
        Point3D[] IntersectWith(ICurve other);
        ICurve[] GetIndividualCurves();
        bool IsLinear(double tolerance, out Segment3D segment);
        bool IsPlanar(double tolerance, out Plane plane);
        Curve GetNurbsForm();
        bool TrimBy(Point3D point, bool startOrEnd);
    }
}
