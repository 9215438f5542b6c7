// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>A trimmed cylinder: plain data holder (see Surface).</summary>
    public class CylindricalSurface : Surface
    {
        public Vector3D Axis { get; set; } = Vector3D.AxisZ;
        public Point3D Center { get; set; } = Point3D.Origin;
        public double Radius { get; set; }
        public ICurve Generatrix { get; set; }
    }
}
