namespace CopyExtension
{
    public static class CopyObj
    {
        /// <summary>
        /// Copies every property ObjFrom's runtime type declares onto MyObj, so MyObj must be that
        /// type or a subclass; always returns true.
        /// </summary>
        public static bool UpdateFrom(this object MyObj, object ObjFrom)
        {

            foreach (var p in ObjFrom.GetType().GetProperties())
            {
                object value = p.GetValue(ObjFrom, null);
                p.SetValue(MyObj, value);
            }
            return true;
        }
    }
}
