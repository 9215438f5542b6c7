// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System.Collections.Generic;

namespace devDept.Eyeshot.Translators
{
    /// <summary>What ReadAutodesk hands to ReadEntity while it converts one owner's entities.</summary>
    public class ReadEntityData
    {
        internal ReadEntityData(string ownerName)
        {
            OwnerName = ownerName;
        }

        /// <summary>The block the entities belong to ("*Model_Space" for the drawing itself).</summary>
        internal string OwnerName { get; private set; }
    }
}
