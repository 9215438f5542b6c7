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

        /// <summary>Adds each item in turn.</summary>
        public void AddRange(System.Collections.Generic.IEnumerable<Layer> items)
        {
            foreach (Layer item in items) Add(item);
        }

        /// <summary>Adds a layer of that name (and colour); returns its index.</summary>
        public int Add(string name)
        {
            Add(new Layer(name));
            return Count - 1;
        }

        public int Add(string name, System.Drawing.Color color)
        {
            Add(new Layer(name, color));
            return Count - 1;
        }
    }
}
