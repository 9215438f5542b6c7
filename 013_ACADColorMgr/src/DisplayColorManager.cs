using System.Drawing;

namespace ACADColorMgr
{
    public class DisplayColorManager
    {
        public DisplayColorManager()
        {
            AllowInvertedColor = true;

            BackgroundColor = Color.Black;

        }

        public Color BackgroundColor { get; set; }

        /// <summary>
        /// XOR with 0xffffff flips the RGB bits and keeps alpha; for example black (0,0,0) becomes
        /// white (255,255,255).
        /// </summary>
        public Color InvertedBackgroundColor { get { return Color.FromArgb(BackgroundColor.ToArgb() ^ 0xffffff); } }

        public Color GetDisplayColor(Color OriginalColor)
        {
            // Compare only the ARGB values, so a named colour and an equal FromArgb value
            // match.
            if (OriginalColor.ToArgb() == BackgroundColor.ToArgb())
                return InvertColor(OriginalColor); // if pure background color => return inverted color
            else
                return OriginalColor; // else return unchanged color
        }

        public Color InvertColor(Color ColorToInvert)
        {
            return Color.FromArgb(ColorToInvert.ToArgb() ^ 0xffffff);
        }

        public bool AllowInvertedColor { get; set; }
    }
}
