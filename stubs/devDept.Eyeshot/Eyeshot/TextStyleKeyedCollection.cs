// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Collections.ObjectModel;

namespace devDept.Eyeshot
{
    /// <summary>The text styles of a document, by name (case-insensitive).</summary>
    public class TextStyleKeyedCollection : KeyedCollection<string, TextStyle>
    {
        public TextStyleKeyedCollection() : base(StringComparer.OrdinalIgnoreCase) { }

        protected override string GetKeyForItem(TextStyle item) { return item.Name; }
    }
}
