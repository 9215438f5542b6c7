// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace devDept.Eyeshot.Translators
{
    /// <summary>What a writer writes, with the units of the drawing.</summary>
    public class WriteParamsWithUnits : WriteParams
    {
        public WriteParamsWithUnits(IList<Entity> entities, LayerKeyedCollection layers, BlockKeyedCollection blocks, linearUnitsType units, bool selectedOnly)
            : base(entities, layers, blocks, null, null, units)
        {
        }
    }
}
