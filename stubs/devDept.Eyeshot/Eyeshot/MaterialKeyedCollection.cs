// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System.Collections.ObjectModel;
using devDept.Graphics;

namespace devDept.Eyeshot
{
    /// <summary>Materials keyed by name.</summary>
    public class MaterialKeyedCollection : KeyedCollection<string, Material>
    {
        protected override string GetKeyForItem(Material item)
        {
            return item.Name;
        }
    }
}
