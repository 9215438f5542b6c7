// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System.Drawing;

namespace devDept.Eyeshot
{
    /// <summary>The axes icon in a corner of a viewport (nothing is drawn in the stand-in).</summary>
    public class CoordinateSystemIcon
    {
        public CoordinateSystemIcon(Color labelColor, Color arrowColorX, Color arrowColorY, Color arrowColorZ, string labelOrigin, string labelAxisX, string labelAxisY, string labelAxisZ,
            bool visible, coordinateSystemPositionType position, int size, bool lighting)
        {
            Position = position;
            Visible = visible;
        }

        public coordinateSystemPositionType Position { get; set; }
        public Font LabelFont { get; set; }
        public bool Visible { get; set; }
    }
}
