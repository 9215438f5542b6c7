// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>A trimmed torus: plain data holder (see Surface).</summary>
    public class ToroidalSurface : Surface
    {
        public Vector3D Axis { get; set; } = Vector3D.AxisZ;
        public double MajorRadius { get; set; }
        public double MinorRadius { get; set; }
    }
}
