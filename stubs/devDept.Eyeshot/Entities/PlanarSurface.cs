// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>A trimmed plane: plain data holder (see Surface).</summary>
    public class PlanarSurface : Surface
    {
        public PlanarSurface() { }

        public PlanarSurface(int degreeU, double[] knotVectorU, int degreeV, double[] knotVectorV, Point4D[,] controlPoints, Plane plane)
            : base(degreeU, knotVectorU, degreeV, knotVectorV, controlPoints)
        {
            Plane = plane;
        }

        public override bool IsPlanar(double tolerance, out Plane plane)
        {
            plane = Plane;
            return true;
        }

        /// <summary>The same surface without its particular kind.</summary>
        public Surface GetGeneric()
        {
            Surface s = new Surface(DegreeU, KnotVectorU, DegreeV, KnotVectorV, ControlPoints) { Plane = Plane, Edges = Edges };
            return s;
        }
    }
}
