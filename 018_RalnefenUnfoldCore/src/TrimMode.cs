using devDept.Geometry;

namespace RalnefenUnfoldCore
{
    /// <summary>
    /// State of the trim mode of the design: on or off (the panel's plane mode), the cutting plane
    /// picked in the design and the face it came from, all objects or the picked one, and the side
    /// the plane keeps.
    /// </summary>
    public static class TrimMode
    {
        private static bool _bEnabled;
        private static bool _bScene;
        private static bool _bFlipped;
        private static Plane _plane;

        public static bool IsEnable
        {
            get { return _bEnabled; }
        }

        internal static bool IsSceneMode
        {
            get { return _bScene; }
        }

        /// <summary>The cutting plane, turned over when Flip was asked; null until a face is picked.</summary>
        internal static Plane Plane
        {
            get
            {
                if (_plane == null || !_bFlipped)
                    return _plane;
                Plane flipped = (Plane)_plane.Clone();
                flipped.Flip();
                return flipped;
            }
        }

        /// <summary>The object whose face gave the plane (not cut in all-objects mode).</summary>
        internal static string PlaneObjectName { get; private set; }

        /// <summary>
        /// The plane mode on or off: the plane is to be picked again, on its unflipped side.
        /// </summary>
        public static void SetTrimMode(bool bEnable)
        {
            _bEnabled = bEnable;
            _bFlipped = false;
            SetPlane(null, null);
        }

        /// <summary>
        /// bScene: the plane cuts every flat object, not only the picked one.
        /// </summary>
        public static void SetTrimSceneMode(bool bScene)
        {
            _bScene = bScene;
        }

        internal static void SetPlane(Plane plane, string sObjectName)
        {
            _plane = plane;
            PlaneObjectName = sObjectName;
        }

        /// <summary>
        /// The other side of the plane is kept.
        /// </summary>
        public static void FlipPlane()
        {
            _bFlipped = !_bFlipped;
        }
    }
}
