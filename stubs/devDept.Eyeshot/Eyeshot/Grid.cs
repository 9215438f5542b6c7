// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System.Drawing;
using devDept.Geometry;

namespace devDept.Eyeshot
{
    /// <summary>The grid drawn on a plane of a viewport (nothing is drawn in the stand-in).</summary>
    public class Grid
    {
        public Grid(Point2D min, Point2D max, double step, Plane plane, Color lineColor, Color majorLineColor, Color borderColor,
            bool autoSize, bool autoStep, bool alwaysBehind, bool fillColorVisible, int minNumberOfLines, int maxNumberOfLines, int majorLinesEvery,
            Color axisLineColor, Color fillColor, bool visible)
        {
            Min = min;
            Max = max;
            Step = step;
            Plane = plane;
            Visible = visible;
        }

        public Point2D Min { get; set; }
        public Point2D Max { get; set; }
        public double Step { get; set; }
        public Plane Plane { get; set; }
        public bool Visible { get; set; }
    }
}
