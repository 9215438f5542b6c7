// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;

namespace devDept.Geometry
{
    /// <summary>The extents of a box along X, Y and Z.</summary>
    [Serializable]
    public class Size3D
    {
        public double X;
        public double Y;
        public double Z;

        public Size3D() { }
        public Size3D(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Size3D(Point3D min, Point3D max) { X = max.X - min.X; Y = max.Y - min.Y; Z = max.Z - min.Z; }

        public override string ToString() { return X + " x " + Y + " x " + Z; }
    }
}
