// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;

namespace devDept.Geometry
{
    /// <summary>Moves the frame of one plane onto the frame of another.</summary>
    [Serializable]
    public class Align3D : Transformation
    {
        public Align3D(Plane from, Plane to)
        {
            Transformation toWorld = new Transformation(to.Origin, to.AxisX, to.AxisY, to.AxisZ);
            Transformation fromWorld = new Transformation(from.Origin, from.AxisX, from.AxisY, from.AxisZ);
            fromWorld.Invert();
            Matrix = Multiply(toWorld, fromWorld).Matrix;
        }
    }
}
