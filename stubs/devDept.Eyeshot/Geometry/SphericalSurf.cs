// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.

namespace devDept.Geometry
{
    /// <summary>Definition of a sphere: plain data holder (see AnalyticSurf).</summary>
    public class SphericalSurf : AnalyticSurf
    {
        public SphericalSurf(Point3D origin, Vector3D axis, Vector3D xAxis, double radius)
        {
            Plane = FrameOf(origin, axis, xAxis);
            Radius = radius;
        }

        public double Radius { get; set; }
    }
}
