/*
 * Pairs a color with a cloned point, so later changes to the caller's point don't move it.
 */
using devDept.Geometry;
using System.Drawing;

namespace UnfoldFileFormat
{
    public class DebugDrawing
    {
        public Point3D _point;
        public Color _color;

        public DebugDrawing(Point3D point, Color color)
        {
            _point = point.Clone() as Point3D;
            _color = color;
        }
    }
}
