// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using devDept.Geometry;
using devDept.Graphics;

namespace devDept.Eyeshot
{
    /// <summary>
    /// The point of view of a viewport (nothing is drawn in the stand-in). The view is orthographic:
    /// Target is the world point at the centre of the view, ZoomFactor the pixels per world unit, and
    /// Rotation turns the camera's axes (X right, Y up, Z towards the eye) into the world; none is the
    /// top view.
    /// </summary>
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
        public double ZoomFactor { get; set; } = 1;

        /// <summary>Distance of the far clipping plane.</summary>
        public double Far { get; set; } = 1000;

        /// <summary>The camera's axes in the world: right, up, and towards the eye (the view looks along -toEye).</summary>
        internal void GetFrame(out Vector3D right, out Vector3D up, out Vector3D toEye)
        {
            Quaternion q = Rotation ?? new Quaternion(0, 0, 0, 1);
            double x = q.X, y = q.Y, z = q.Z, w = q.W;
            double n = Math.Sqrt(x * x + y * y + z * z + w * w);
            if (n < 1e-12) { x = y = z = 0; w = n = 1; }
            x /= n; y /= n; z /= n; w /= n;
            right = new Vector3D(1 - 2 * (y * y + z * z), 2 * (x * y + z * w), 2 * (x * z - y * w));
            up = new Vector3D(2 * (x * y - z * w), 1 - 2 * (x * x + z * z), 2 * (y * z + x * w));
            toEye = new Vector3D(2 * (x * z + y * w), 2 * (y * z - x * w), 1 - 2 * (x * x + y * y));
        }

        /// <summary>The rotation that turns the camera's axes into the given orthonormal axes.</summary>
        internal static Quaternion FromFrame(Vector3D right, Vector3D up, Vector3D toEye)
        {
            double m00 = right.X, m11 = up.Y, m22 = toEye.Z, trace = m00 + m11 + m22;
            if (trace > 0)
            {
                double s = Math.Sqrt(trace + 1) * 2;
                return new Quaternion((up.Z - toEye.Y) / s, (toEye.X - right.Z) / s, (right.Y - up.X) / s, s / 4);
            }
            if (m00 > m11 && m00 > m22)
            {
                double s = Math.Sqrt(1 + m00 - m11 - m22) * 2;
                return new Quaternion(s / 4, (up.X + right.Y) / s, (toEye.X + right.Z) / s, (up.Z - toEye.Y) / s);
            }
            if (m11 > m22)
            {
                double s = Math.Sqrt(1 + m11 - m00 - m22) * 2;
                return new Quaternion((up.X + right.Y) / s, s / 4, (toEye.Y + up.Z) / s, (toEye.X - right.Z) / s);
            }
            double s2 = Math.Sqrt(1 + m22 - m00 - m11) * 2;
            return new Quaternion((toEye.X + right.Z) / s2, (toEye.Y + up.Z) / s2, s2 / 4, (right.Y - up.X) / s2);
        }
    }
}
