// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;

namespace devDept.Geometry
{
    /// <summary>A width (X) and height (Y).</summary>
    [Serializable]
    public class Size2D
    {
        public double X;
        public double Y;

        public Size2D(double x, double y) { X = x; Y = y; }

        public double Diagonal => Math.Sqrt(X * X + Y * Y);

        public override string ToString() { return X + " x " + Y; }
    }
}
