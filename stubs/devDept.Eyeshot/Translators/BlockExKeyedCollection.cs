// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Collections.ObjectModel;

namespace devDept.Eyeshot.Translators
{
    /// <summary>The blocks ReadAutodesk imports, by name (case-insensitive).</summary>
    public class BlockExKeyedCollection : KeyedCollection<string, BlockEx>
    {
        public BlockExKeyedCollection() : base(StringComparer.OrdinalIgnoreCase) { }

        protected override string GetKeyForItem(BlockEx item) { return item.Name; }
    }
}
