// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using devDept.Geometry;
using devDept.Graphics;

namespace devDept.Eyeshot
{
    /// <summary>The point of view of a viewport (nothing is drawn in the stand-in).</summary>
    public class Camera
    {
        public enum perspectiveFitType { Quick, Accurate }

        public enum navigationType { Examine }

        public Camera()
        {
        }

        public Camera(Point3D target, double distance, Quaternion rotation, projectionType projectionMode, double fieldOfView, double zoomFactor, bool moveTarget, double nearPlaneDistanceFactor)
        {
            Target = target;
            Distance = distance;
            Rotation = rotation;
            ProjectionMode = projectionMode;
            FieldOfView = fieldOfView;
            ZoomFactor = zoomFactor;
        }

        public Point3D Target { get; set; }
        public double Distance { get; set; }
        public Quaternion Rotation { get; set; }
        public projectionType ProjectionMode { get; set; }
        public double FieldOfView { get; set; }
        public double ZoomFactor { get; set; }

        /// <summary>Distance of the far clipping plane.</summary>
        public double Far { get; set; } = 1000;
    }
}
