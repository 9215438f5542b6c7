// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Drawing;

namespace devDept.Eyeshot
{
    /// <summary>A named font setting for texts.</summary>
    [Serializable]
    public class TextStyle
    {
        public string Name { get; set; }
        public string FontFamilyName { get; set; }
        public FontStyle Style { get; set; }
        public double WidthFactor { get; set; } = 1;

        public TextStyle(string name, string fontFamilyName, FontStyle style = FontStyle.Regular, double widthFactor = 1)
        {
            Name = name;
            FontFamilyName = fontFamilyName;
            Style = style;
            WidthFactor = widthFactor;
        }

        public override string ToString() { return Name; }
    }
}
