// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;

namespace devDept.Geometry
{
    /// <summary>A direction in the plane; Vector3D derives from it.</summary>
    [Serializable]
    public class Vector2D : Point2D
    {
        public Vector2D() { }
        public Vector2D(double x, double y) : base(x, y) { }
        public Vector2D(Vector2D another) : base(another) { }

        /// <summary>Turns the vector as a direction: translations do not move it.</summary>
        public override void TransformBy(Transformation transform)
        {
            Vector3D v = transform.ApplyToVector(new Vector3D(X, Y, 0));
            X = v.X; Y = v.Y;
        }

        public override object Clone() { return new Vector2D(X, Y); }

    }
}
