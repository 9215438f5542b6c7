// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using devDept.Geometry;

namespace devDept.Eyeshot
{
    /// <summary>How the mouse rotates a viewport (nothing is drawn in the stand-in).</summary>
    public class RotateSettings
    {
        public RotateSettings(MouseButton mouseButton, double stepAngle, bool enabled, double rotationSensitivity, rotationType rotationMode, rotationCenterType rotationCenter, Point3D center, bool showCenter)
        {
            MouseButton = mouseButton;
            Enabled = enabled;
            RotationMode = rotationMode;
            RotationCenter = rotationCenter;
            Center = center;
        }

        public MouseButton MouseButton { get; set; }
        public bool Enabled { get; set; }
        public rotationType RotationMode { get; set; }
        public rotationCenterType RotationCenter { get; set; }
        public Point3D Center { get; set; }
    }
}
