// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using devDept.Eyeshot.Entities;

namespace devDept.Geometry
{
    /// <summary>Definition of a torus: plain data holder (see AnalyticSurf).</summary>
    public class ToroidalSurf : AnalyticSurf
    {
        public ToroidalSurf(Point3D origin, Vector3D axis, Vector3D xAxis, double majorRadius, double minorRadius)
        {
            Plane = FrameOf(origin, axis, xAxis);
            MajorRadius = majorRadius;
            MinorRadius = minorRadius;
        }

        public double MajorRadius { get; set; }
        public double MinorRadius { get; set; }

        public override Surface[] GetSurface(ICurve[] loops, bool reverse = false)
        {
            return Make(new ToroidalSurface { Plane = Plane, Axis = Plane.AxisZ, MajorRadius = MajorRadius, MinorRadius = MinorRadius }, loops);
        }
    }
}
