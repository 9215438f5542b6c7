// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.

namespace devDept.Geometry
{
    /// <summary>Definition of a NURBS surface: plain data holder (see AnalyticSurf).</summary>
    public class NurbsSurf : AnalyticSurf
    {
        public NurbsSurf(int degreeU, double[] knotVectorU, int degreeV, double[] knotVectorV, Point4D[,] controlPoints)
        {
            DegreeU = degreeU;
            KnotVectorU = knotVectorU;
            DegreeV = degreeV;
            KnotVectorV = knotVectorV;
            ControlPoints = controlPoints;
        }

        public int DegreeU { get; set; }
        public int DegreeV { get; set; }
        public double[] KnotVectorU { get; set; }
        public double[] KnotVectorV { get; set; }
        public Point4D[,] ControlPoints { get; set; }
    }
}
