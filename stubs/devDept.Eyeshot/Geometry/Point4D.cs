// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;

namespace devDept.Geometry
{
    /// <summary>A weighted (homogeneous) point, as NURBS control points are.</summary>
    [Serializable]
    public class Point4D : Point3D
    {
        public double W = 1;

        public Point4D(double x, double y, double z, double w) : base(x, y, z) { W = w; }
        public Point4D(Point3D p, double w) : base(p) { W = w; }
        public Point4D(Point4D another) : base(another) { W = another.W; }

        public override object Clone() { return new Point4D(this); }
    }
}
