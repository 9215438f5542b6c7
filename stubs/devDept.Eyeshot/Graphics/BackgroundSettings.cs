// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System.Drawing;

namespace devDept.Graphics
{
    /// <summary>A viewport background: its style and colours (nothing is drawn in the stand-in).</summary>
    public class BackgroundSettings
    {
        public BackgroundSettings(backgroundStyleType styleMode, Color color, Color topColor, Color bottomColor, double intermediatePosition)
        {
            StyleMode = styleMode;
            Color = color;
            TopColor = topColor;
            BottomColor = bottomColor;
            IntermediatePosition = intermediatePosition;
        }

        public BackgroundSettings(backgroundStyleType styleMode, Color color, Color topColor, Color bottomColor, double intermediatePosition, Image image, colorThemeType colorTheme, double intermediateColorPosition)
            : this(styleMode, color, topColor, bottomColor, intermediatePosition)
        {
            Image = image;
            ColorTheme = colorTheme;
        }

        public backgroundStyleType StyleMode { get; set; }
        public Color Color { get; set; }
        public Color TopColor { get; set; }
        public Color BottomColor { get; set; }
        public double IntermediatePosition { get; set; }
        public Image Image { get; set; }
        public colorThemeType ColorTheme { get; set; }
    }
}
