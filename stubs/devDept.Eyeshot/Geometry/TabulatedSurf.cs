// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using devDept.Eyeshot.Entities;

namespace devDept.Geometry
{
    /// <summary>Definition of a tabulated (extruded) surface: plain data holder (see AnalyticSurf).</summary>
    public class TabulatedSurf : AnalyticSurf
    {
        public TabulatedSurf(ICurve directrix, Vector3D generatrix)
        {
            Directrix = directrix;
            Generatrix = generatrix;
        }

        public ICurve Directrix { get; set; }
        public Vector3D Generatrix { get; set; }
    }
}
