// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using devDept.Geometry;

namespace devDept.Eyeshot.Translators
{
    /// <summary>A block as ReadAutodesk imports it, with where it came from.</summary>
    public class BlockEx : Block
    {
        public BlockEx(string name) : base(name)
        {
        }

        public BlockEx(string name, Point3D basePoint) : base(name, basePoint)
        {
        }

        /// <summary>The file the block was read from.</summary>
        public string BlockSource { get; set; }

        public string Description { get; set; }

        /// <summary>True once the block's entities have been read.</summary>
        public bool IsResolved { get; set; }
    }
}
