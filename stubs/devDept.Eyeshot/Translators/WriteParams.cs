// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace devDept.Eyeshot.Translators
{
    /// <summary>What a file writer writes: the entities and the tables they refer to.</summary>
    public class WriteParams
    {
        public WriteParams(Environment environment, bool selectedOnly = false)
        {
            IEnumerable<Entity> source = environment.Entities;
            if (selectedOnly) source = source.Where(e => e.Selected);
            Entities = source.ToList();
            Layers = environment.Layers;
            Blocks = environment.Blocks;
            LineTypes = environment.LineTypes;
            TextStyles = environment.TextStyles;
            Units = environment.CurrentBlock != null ? environment.CurrentBlock.Units : linearUnitsType.Millimeters;
        }

        protected WriteParams(IList<Entity> entities, LayerKeyedCollection layers, BlockKeyedCollection blocks,
            TextStyleKeyedCollection textStyles, LineTypeKeyedCollection lineTypes, linearUnitsType units)
        {
            Entities = entities == null ? new List<Entity>() : entities.ToList();
            Layers = layers;
            Blocks = blocks;
            TextStyles = textStyles;
            LineTypes = lineTypes;
            Units = units;
        }

        internal IList<Entity> Entities { get; private set; }
        internal LayerKeyedCollection Layers { get; private set; }
        internal BlockKeyedCollection Blocks { get; private set; }
        internal LineTypeKeyedCollection LineTypes { get; private set; }
        internal TextStyleKeyedCollection TextStyles { get; private set; }
        internal linearUnitsType Units { get; private set; }
    }
}
