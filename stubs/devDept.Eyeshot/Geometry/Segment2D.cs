// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;

namespace devDept.Geometry
{
    /// <summary>A segment in the plane from P0 to P1.</summary>
    [Serializable]
    public class Segment2D : ICloneable
    {
        public Point2D P0;
        public Point2D P1;

        public Segment2D() { P0 = new Point2D(); P1 = new Point2D(); }
        public Segment2D(Point2D p0, Point2D p1) { P0 = p0; P1 = p1; }

        public object Clone() { return new Segment2D((Point2D)P0.Clone(), (Point2D)P1.Clone()); }
    }
}
