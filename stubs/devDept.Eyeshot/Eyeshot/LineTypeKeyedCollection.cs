// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Collections.ObjectModel;

namespace devDept.Eyeshot
{
    /// <summary>The line types of a document, by name (case-insensitive).</summary>
    public class LineTypeKeyedCollection : KeyedCollection<string, LineType>
    {
        public LineTypeKeyedCollection() : base(StringComparer.OrdinalIgnoreCase) { }

        protected override string GetKeyForItem(LineType item) { return item.Name; }
    }
}
