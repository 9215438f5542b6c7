// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;

namespace devDept.Eyeshot
{
    /// <summary>A dash pattern: positive lengths draw, negative ones skip.</summary>
    [Serializable]
    public class LineType
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public float[] Pattern { get; set; }

        public LineType(string name, float[] pattern) : this(name, "", pattern) { }

        public LineType(string name, string description, float[] pattern)
        {
            Name = name;
            Description = description;
            Pattern = pattern;
        }

        public override string ToString() { return Name; }
    }
}
