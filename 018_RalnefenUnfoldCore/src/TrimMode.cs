namespace RalnefenUnfoldCore
{
    /// <summary>
    /// State of the trim mode of the design: on or off.
    /// </summary>
    public static class TrimMode
    {
        private static bool _bEnabled;

        public static bool IsEnable
        {
            get { return _bEnabled; }
        }

        public static void SetTrimMode(bool bEnable)
        {
            _bEnabled = bEnable;
        }

        public static void SetTrimSceneMode(bool bScene)
        {
        }

        /// <summary>
        /// The other side of the plane is kept.
        /// </summary>
        public static void FlipPlane()
        {
        }
    }
}
