// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Drawing;

namespace devDept.Graphics
{
    /// <summary>A named surface material: the colours it gives under ambient, diffuse and specular light.</summary>
    [Serializable]
    public class Material : ICloneable
    {
        public Material(string name, Color ambient, Color diffuse, Color specular)
        {
            Name = name;
            Ambient = ambient;
            Diffuse = diffuse;
            Specular = specular;
        }

        public string Name { get; set; }
        public Color Ambient { get; set; }
        public Color Diffuse { get; set; }
        public Color Specular { get; set; }

        /// <summary>A new grey steel material on each call, so callers may change their copy.</summary>
        public static Material StainlessSteel
        {
            get { return new Material("StainlessSteel", Color.FromArgb(80, 80, 85), Color.FromArgb(150, 150, 155), Color.FromArgb(220, 220, 220)); }
        }

        /// <summary>A new light grey material on each call.</summary>
        public static Material Silver
        {
            get { return new Material("Silver", Color.FromArgb(100, 100, 100), Color.FromArgb(192, 192, 192), Color.FromArgb(240, 240, 240)); }
        }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
