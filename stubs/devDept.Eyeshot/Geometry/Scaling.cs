// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;

namespace devDept.Geometry
{
    [Serializable]
    public class Scaling : Transformation
    {
        public Scaling(double factor) { Scaling(Point3D.Origin, factor, factor, factor); }
        public Scaling(double sx, double sy, double sz) { Scaling(Point3D.Origin, sx, sy, sz); }
        public Scaling(Point3D center, double sx, double sy, double sz) { Scaling(center, sx, sy, sz); }
    }
}
