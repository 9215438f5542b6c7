// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;

namespace devDept.Geometry
{
    /// <summary>Rotation by an angle in radians about an axis, through the origin or a given center.</summary>
    [Serializable]
    public class Rotation : Transformation
    {
        public Rotation(double angle, Vector3D axis) { Rotation(angle, axis, Point3D.Origin); }
        public Rotation(double angle, Vector3D axis, Point3D center) { Rotation(angle, axis, center); }

        /// <summary>Rotation about the axis from axisStart to axisEnd.</summary>
        public Rotation(double angle, Point3D axisStart, Point3D axisEnd) { Rotation(angle, new Vector3D(axisStart, axisEnd), axisStart); }
    }
}
