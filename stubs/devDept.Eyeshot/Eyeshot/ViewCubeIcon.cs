// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System.Drawing;
using devDept.Geometry;

namespace devDept.Eyeshot
{
    /// <summary>The view cube of a viewport (nothing is drawn in the stand-in).</summary>
    public class ViewCubeIcon
    {
        public Font Font { get; set; }
        public Quaternion InitialRotation { get; set; }
        public bool Visible { get; set; } = true;
    }
}
