// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using devDept.Geometry;

namespace devDept.Eyeshot
{
    /// <summary>An axis-aligned box given by its two corners.</summary>
    public class BoundingBox
    {
        public Point3D Min { get; set; }
        public Point3D Max { get; set; }
    }
}
