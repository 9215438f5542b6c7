namespace CopyExtension
{
    public static class CopyObj
    {
        /// <summary>
        /// Copies every readable, writable, non-indexed property ObjFrom's runtime type declares onto MyObj, so MyObj must be that
        /// type or a subclass; always returns true.
        /// </summary>
        public static bool UpdateFrom(this object MyObj, object ObjFrom)
        {

            foreach (var p in ObjFrom.GetType().GetProperties())
            {
                if (!p.CanRead || !p.CanWrite || p.GetIndexParameters().Length > 0) continue;
                object value = p.GetValue(ObjFrom, null);
                p.SetValue(MyObj, value);
            }
            return true;
        }
    }
}
