// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System.Collections.Generic;
using devDept.Eyeshot.Control;
using devDept.Eyeshot.Entities;

namespace devDept.Eyeshot
{
    /// <summary>A selected item: the entity (or other object) and the block references above it, innermost on top.</summary>
    public class SelectedItem
    {
        public SelectedItem(Stack<BlockReference> parents, object item)
        {
            Parents = parents ?? new Stack<BlockReference>();
            Item = item;
        }

        public object Item { get; set; }

        public Stack<BlockReference> Parents { get; private set; }

        /// <summary>Marks the item's entity as selected (or not) in the document.</summary>
        public void Select(Workspace workspace, bool value)
        {
            Entity entity = Item as Entity;
            if (entity != null)
                entity.Selected = value;
        }
    }
}
