// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System.Drawing;

namespace devDept.Eyeshot
{
    /// <summary>How the mouse zooms a viewport (nothing is drawn in the stand-in).</summary>
    public class ZoomSettings
    {
        public ZoomSettings(MouseButton mouseButton, int stepFactor, bool enabled, zoomStyleType style, bool reverse, double sensitivity, Color rubberBandColor,
            Camera.perspectiveFitType perspectiveFitMode, bool acceleration, int zoomFitMargin, bool zoomOnCursor)
        {
            MouseButton = mouseButton;
            Enabled = enabled;
            Style = style;
            Reverse = reverse;
        }

        public MouseButton MouseButton { get; set; }
        public bool Enabled { get; set; }
        public zoomStyleType Style { get; set; }
        public bool Reverse { get; set; }
    }
}
