using devDept.Geometry;

namespace RalnefenUnfoldCore
{
    /// <summary>
    /// State of the trim mode of the design: on or off, the whole scene or the selected object,
    /// and the side of the trim plane that is kept.
    /// </summary>
    public static class TrimMode
    {
        private static bool _bEnabled;
        private static bool _bSceneMode;
        private static Plane _trimPlane = Plane.XY;

        public static bool IsEnable
        {
            get { return _bEnabled; }
        }

        public static bool IsSceneMode
        {
            get { return _bSceneMode; }
        }

        public static Plane TrimPlane
        {
            get { return _trimPlane; }
        }

        public static void SetTrimMode(bool bEnable)
        {
            _bEnabled = bEnable;
        }

        public static void SetTrimSceneMode(bool bScene)
        {
            _bSceneMode = bScene;
        }

        /// <summary>
        /// The other side of the plane is kept.
        /// </summary>
        public static void FlipPlane()
        {
            _trimPlane.Flip();
        }
    }
}
