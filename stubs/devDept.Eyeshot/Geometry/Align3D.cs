// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;

namespace devDept.Geometry
{
    /// <summary>Moves the frame of one plane onto the frame of another.</summary>
    [Serializable]
    public class Align3D : Transformation
    {
        /// <summary>
        /// Moves the frame of three points onto the frame of three others, given pairwise
        /// (first from, first to, second from, second to, third from, third to): the first point
        /// goes onto its pair, the direction toward the second onto its pair's, the third fixes the turn.
        /// </summary>
        public Align3D(Point3D from1, Point3D to1, Point3D from2, Point3D to2, Point3D from3, Point3D to3)
            : this(new Plane(from1, from2, from3), new Plane(to1, to2, to3)) { }

        public Align3D(Plane from, Plane to)
        {
            Transformation toWorld = new Transformation(to.Origin, to.AxisX, to.AxisY, to.AxisZ);
            Transformation fromWorld = new Transformation(from.Origin, from.AxisX, from.AxisY, from.AxisZ);
            fromWorld.Invert();
            Matrix = Multiply(toWorld, fromWorld).Matrix;
        }
    }
}
