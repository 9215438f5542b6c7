// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;

namespace devDept.Geometry
{
    [Serializable]
    public class Translation : Transformation
    {
        public Translation(double dx, double dy, double dz = 0) { Translation(dx, dy, dz); }
        public Translation(Vector3D delta) { Translation(delta.X, delta.Y, delta.Z); }
    }
}
