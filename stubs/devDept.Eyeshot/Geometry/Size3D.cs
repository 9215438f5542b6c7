// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;

namespace devDept.Geometry
{
    /// <summary>The extents of a box along X, Y and Z.</summary>
    [Serializable]
    public class Size3D : Point3D
    {
        public Size3D() { }
        public Size3D(double x, double y, double z) : base(x, y, z) { }
        public Size3D(Point3D min, Point3D max) : base(max.X - min.X, max.Y - min.Y, max.Z - min.Z) { }

        public double Diagonal => Math.Sqrt(X * X + Y * Y + Z * Z);

        /// <summary>The largest of the three extents.</summary>
        public double Max => Math.Max(X, Math.Max(Y, Z));

        public override object Clone() { return new Size3D(X, Y, Z); }

        public override string ToString() { return X + " x " + Y + " x " + Z; }
    }
}
