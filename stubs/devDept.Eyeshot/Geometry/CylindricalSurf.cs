// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Collections.Generic;
using devDept.Eyeshot.Entities;

namespace devDept.Geometry
{
    /// <summary>
    /// Definition of a cylinder: data holder (see AnalyticSurf), whose surface gets its generatrix: the line of
    /// the cylinder along the axis at the radius from it, in the direction of xAxis, over the axial span of the
    /// loops (else over the height).
    /// </summary>
    public class CylindricalSurf : AnalyticSurf
    {
        private readonly double _height;

        public CylindricalSurf(Point3D origin, Vector3D axis, Vector3D xAxis, double radius, double height = 0)
        {
            Plane = FrameOf(origin, axis, xAxis);
            Axis = axis;
            Radius = radius;
            _height = height;
        }

        public Vector3D Axis { get; set; }
        public double Radius { get; set; }

        public override Surface[] GetSurface(ICurve[] loops, bool reverse = false)
        {
            return Make(new CylindricalSurface { Plane = Plane, Axis = Axis, Center = Plane.Origin, Radius = Radius, Generatrix = GetGeneratrix(loops) }, loops);
        }

        private Line GetGeneratrix(ICurve[] loops)
        {
            Vector3D axis = Axis.Clone() as Vector3D;
            axis.Normalize();
            // The radial direction is the frame's X axis made perpendicular to the axis.
            Vector3D radial = Plane.AxisX - Vector3D.Dot(Plane.AxisX, axis) * axis;
            radial.Normalize();
            Point3D origin = Plane.Origin;

            double tMin = 0, tMax = _height;
            List<Point3D> points = new List<Point3D>();
            if (loops != null)
                foreach (ICurve loop in loops)
                    if (loop != null)
                        points.AddRange(new[] { loop.StartPoint, loop.PointAt(loop.Domain.Mid), loop.EndPoint });
            if (points.Count > 0)
            {
                tMin = double.MaxValue;
                tMax = double.MinValue;
                foreach (Point3D p in points)
                {
                    double t = Vector3D.Dot(new Vector3D(origin, p), axis);
                    tMin = Math.Min(tMin, t);
                    tMax = Math.Max(tMax, t);
                }
            }
            Point3D foot = origin + Radius * radial;
            return new Line(foot + tMin * axis, foot + tMax * axis);
        }
    }
}
