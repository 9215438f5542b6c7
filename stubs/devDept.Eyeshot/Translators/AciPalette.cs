// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Drawing;

namespace devDept.Eyeshot.Translators
{
    /// <summary>
    /// The AutoCAD Color Index as RGB: 1 to 9 are the named colours, 10 to 249 run through 24 hues
    /// in five shades, each shade full or half saturated, and 250 to 255 are greys.
    /// </summary>
    internal static class AciPalette
    {
        private static readonly Color[] _colors = Build();

        private static Color[] Build()
        {
            Color[] c = new Color[256];
            c[0] = Color.Black;
            c[1] = Color.FromArgb(255, 0, 0);
            c[2] = Color.FromArgb(255, 255, 0);
            c[3] = Color.FromArgb(0, 255, 0);
            c[4] = Color.FromArgb(0, 255, 255);
            c[5] = Color.FromArgb(0, 0, 255);
            c[6] = Color.FromArgb(255, 0, 255);
            c[7] = Color.FromArgb(255, 255, 255);
            c[8] = Color.FromArgb(128, 128, 128);
            c[9] = Color.FromArgb(192, 192, 192);

            double[] shade = { 1.0, 0.8, 0.6, 0.5, 0.3 };
            for (int i = 10; i < 250; i++)
            {
                double hue = ((i / 10) - 1) * 15.0;
                double value = shade[(i % 10) / 2];
                double saturation = (i % 2 == 0) ? 1.0 : 0.5;
                c[i] = FromHsv(hue, saturation, value);
            }

            int[] greys = { 51, 91, 132, 173, 214, 255 };
            for (int i = 0; i < 6; i++)
            {
                c[250 + i] = Color.FromArgb(greys[i], greys[i], greys[i]);
            }
            return c;
        }

        private static Color FromHsv(double hue, double saturation, double value)
        {
            double c = value * saturation;
            double x = c * (1 - Math.Abs((hue / 60.0) % 2 - 1));
            double m = value - c;
            double r = 0, g = 0, b = 0;
            if (hue < 60) { r = c; g = x; }
            else if (hue < 120) { r = x; g = c; }
            else if (hue < 180) { g = c; b = x; }
            else if (hue < 240) { g = x; b = c; }
            else if (hue < 300) { r = x; b = c; }
            else { r = c; b = x; }
            return Color.FromArgb((int)Math.Round((r + m) * 255), (int)Math.Round((g + m) * 255), (int)Math.Round((b + m) * 255));
        }

        public static Color ToColor(int aci)
        {
            aci = Math.Abs(aci);
            if (aci < 1 || aci > 255) return Color.Black;
            return _colors[aci];
        }

        /// <summary>The nearest index from 1 to 255; black counts as 7, the colour AutoCAD draws white or black.</summary>
        public static int FromColor(Color color)
        {
            if (color.R == 0 && color.G == 0 && color.B == 0) return 7;
            int best = 7;
            int bestDist = int.MaxValue;
            for (int i = 1; i < 256; i++)
            {
                int dr = _colors[i].R - color.R, dg = _colors[i].G - color.G, db = _colors[i].B - color.B;
                int d = dr * dr + dg * dg + db * db;
                if (d < bestDist)
                {
                    bestDist = d;
                    best = i;
                }
            }
            return best;
        }
    }
}
