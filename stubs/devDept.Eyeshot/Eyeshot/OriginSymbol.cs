// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System.Drawing;

namespace devDept.Eyeshot
{
    /// <summary>The symbol drawn at the origin of a viewport (nothing is drawn in the stand-in).</summary>
    public class OriginSymbol
    {
        public OriginSymbol(int size, originSymbolStyleType style, Color labelColor, Color arrowColorX, Color arrowColorY, Color arrowColorZ,
            string labelOrigin, string labelAxisX, string labelAxisY, string labelAxisZ, bool visible, Font labelFont, bool lighting)
        {
            Style = style;
            LabelFont = labelFont;
            Visible = visible;
        }

        public originSymbolStyleType Style { get; set; }
        public Font LabelFont { get; set; }
        public bool Visible { get; set; }
    }
}
