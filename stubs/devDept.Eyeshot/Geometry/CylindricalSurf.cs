// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using devDept.Eyeshot.Entities;

namespace devDept.Geometry
{
    /// <summary>Definition of a cylinder: plain data holder (see AnalyticSurf).</summary>
    public class CylindricalSurf : AnalyticSurf
    {
        public CylindricalSurf(Point3D origin, Vector3D axis, Vector3D xAxis, double radius, double height = 0)
        {
            Plane = FrameOf(origin, axis, xAxis);
            Axis = axis;
            Radius = radius;
        }

        public Vector3D Axis { get; set; }
        public double Radius { get; set; }

        public override Surface[] GetSurface(ICurve[] loops, bool reverse = false)
        {
            return Make(new CylindricalSurface { Plane = Plane, Axis = Axis, Center = Plane.Origin, Radius = Radius }, loops);
        }
    }
}
