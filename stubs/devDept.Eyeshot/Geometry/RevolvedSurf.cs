// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using devDept.Eyeshot.Entities;

namespace devDept.Geometry
{
    /// <summary>Definition of a surface of revolution: plain data holder (see AnalyticSurf).</summary>
    public class RevolvedSurf : AnalyticSurf
    {
        public RevolvedSurf(Point3D origin, Vector3D axis, Vector3D xAxis, ICurve generatrix)
        {
            Plane = FrameOf(origin, axis, xAxis);
            Axis = axis;
            Generatrix = generatrix;
        }

        public Vector3D Axis { get; set; }
        public ICurve Generatrix { get; set; }
    }
}
