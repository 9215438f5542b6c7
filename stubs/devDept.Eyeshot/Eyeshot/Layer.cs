// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Drawing;

namespace devDept.Eyeshot
{
    /// <summary>A drawing layer: entities with ColorMethod byLayer take its colour, line type and weight.</summary>
    [Serializable]
    public class Layer
    {
        public string Name { get; set; }
        public Color Color { get; set; } = Color.Black;
        public string LineTypeName { get; set; } = "Continuous";
        public bool Visible { get; set; } = true;
        /// <summary>False keeps the layer out of written files.</summary>
        public bool Exportable { get; set; } = true;

        public Layer(string name) { Name = name; }

        public Layer(string name, Color color)
        {
            Name = name;
            Color = color;
        }

        public override string ToString() { return Name; }
    }
}
