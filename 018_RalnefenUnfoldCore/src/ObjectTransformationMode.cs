namespace RalnefenUnfoldCore
{
    /// <summary>
    /// Transformation of the selected objects in the object selection viewport (edit geometry):
    /// Enter validates the transformation typed in the text boxes.
    /// </summary>
    public static class ObjectTransformationMode
    {
        private static UCFObjectSelection _viewport;

        public static bool IsEnable
        {
            get { return _viewport != null; }
        }

        internal static void Enable(UCFObjectSelection viewport)
        {
            _viewport = viewport;
        }

        public static bool OnEnterKey()
        {
            if (_viewport == null)
                return false;
            _viewport.SaveTransformation();
            return true;
        }
    }
}
