// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using devDept.Geometry;

namespace devDept.Eyeshot
{
    /// <summary>A rectangle of the given size laid along AxisX and AxisY from Origin.</summary>
    [Serializable]
    public class OrientedBoundingRect
    {
        public Point2D Origin { get; }
        public Vector3D AxisX { get; }
        public Vector3D AxisY { get; }
        public Size2D Size { get; }

        public OrientedBoundingRect(Point2D origin, Vector3D axisX, Vector3D axisY, double width, double height)
        {
            Origin = origin;
            AxisX = axisX;
            AxisY = axisY;
            Size = new Size2D(width, height);
        }

        /// <summary>The frame of the rectangle: its local X, Y to the world (Z kept).</summary>
        public Transformation Transformation
        {
            get { return new Transformation(new Point3D(Origin.X, Origin.Y, 0), AxisX, AxisY, Vector3D.AxisZ); }
        }
    }
}
