// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Collections.ObjectModel;

namespace devDept.Eyeshot
{
    /// <summary>The blocks of a document, by name (case-insensitive).</summary>
    public class BlockKeyedCollection : KeyedCollection<string, Block>
    {
        public BlockKeyedCollection() : base(StringComparer.OrdinalIgnoreCase) { }

        public BlockKeyedCollection(System.Collections.Generic.IEnumerable<Block> blocks) : this()
        {
            foreach (Block b in blocks) Add(b);
        }

        /// <summary>The name of the block that holds the document's own entities.</summary>
        internal string RootBlockName { get; private set; }

        public void SetRootBlock(string name) { RootBlockName = name; }

        protected override string GetKeyForItem(Block item) { return item.Name; }

        /// <summary>Adds each item in turn.</summary>
        public void AddRange(System.Collections.Generic.IEnumerable<Block> items)
        {
            foreach (Block item in items) Add(item);
        }
    }
}
