// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Collections.ObjectModel;

namespace devDept.Eyeshot
{
    /// <summary>The layers of a document, by name (case-insensitive).</summary>
    public class LayerKeyedCollection : KeyedCollection<string, Layer>
    {
        public LayerKeyedCollection() : base(StringComparer.OrdinalIgnoreCase) { }

        protected override string GetKeyForItem(Layer item) { return item.Name; }

        public bool TryGetValue(string name, out Layer layer)
        {
            layer = Contains(name) ? this[name] : null;
            return layer != null;
        }
    }
}
