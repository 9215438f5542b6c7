// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using devDept.Eyeshot.Entities;

namespace devDept.Geometry
{
    /// <summary>Definition of a plane: plain data holder (see AnalyticSurf).</summary>
    public class PlanarSurf : AnalyticSurf
    {
        public PlanarSurf(Point3D origin, Vector3D normal, Vector3D axis)
        {
            Plane = new Plane(origin, normal);
        }

        public override Surface[] GetSurface(ICurve[] loops, bool reverse = false)
        {
            return Make(new PlanarSurface { Plane = Plane }, loops);
        }
    }
}
