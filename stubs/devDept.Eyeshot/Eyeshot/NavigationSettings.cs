// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using devDept.Geometry;

namespace devDept.Eyeshot
{
    /// <summary>How the camera is walked through a viewport (nothing is drawn in the stand-in).</summary>
    public class NavigationSettings
    {
        public NavigationSettings(Camera.navigationType mode, MouseButton mouseButton, Point3D min, Point3D max, double speed, double rotationSpeed, double acceleration)
        {
            Mode = mode;
            MouseButton = mouseButton;
            Min = min;
            Max = max;
        }

        public Camera.navigationType Mode { get; set; }
        public MouseButton MouseButton { get; set; }
        public Point3D Min { get; set; }
        public Point3D Max { get; set; }
    }
}
