// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>A trimmed tabulated (extruded) surface: plain data holder (see Surface).</summary>
    public class TabulatedSurface : Surface
    {
        public ICurve Directrix { get; set; }
        public Vector3D Generatrix { get; set; }
    }
}
