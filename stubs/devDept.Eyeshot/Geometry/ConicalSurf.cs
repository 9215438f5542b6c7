// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using devDept.Eyeshot.Entities;

namespace devDept.Geometry
{
    /// <summary>Definition of a cone: plain data holder (see AnalyticSurf).</summary>
    public class ConicalSurf : AnalyticSurf
    {
        public ConicalSurf(Point3D origin, Vector3D axis, Vector3D xAxis, double radius, double halfAngle, double height = 0)
        {
            Plane = FrameOf(origin, axis, xAxis);
            Axis = axis;
            Radius = radius;
            HalfAngle = halfAngle;
        }

        public Vector3D Axis { get; set; }
        public double Radius { get; set; }
        public double HalfAngle { get; set; }

        public override Surface[] GetSurface(ICurve[] loops, bool reverse = false)
        {
            return Make(new ConicalSurface { Plane = Plane, Axis = Axis, Center = Plane.Origin, Radius = Radius, HalfAngle = HalfAngle }, loops);
        }
    }
}
