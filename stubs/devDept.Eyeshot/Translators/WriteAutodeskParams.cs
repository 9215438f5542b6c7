// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace devDept.Eyeshot.Translators
{
    /// <summary>What WriteAutodesk writes, and how.</summary>
    public class WriteAutodeskParams : WriteParams
    {
        public WriteAutodeskParams(Environment environment, bool selectedOnly = false, double tolerance = 0.01)
            : base(environment, selectedOnly)
        {
            Tolerance = tolerance;
        }

        public WriteAutodeskParams(IList<Entity> entities, LayerKeyedCollection layers, BlockKeyedCollection blocks,
            object materials = null, TextStyleKeyedCollection textStyles = null, LineTypeKeyedCollection lineTypes = null,
            linearUnitsType units = linearUnitsType.Millimeters, bool selectedOnly = false, object drawings = null,
            bool writeRenamedBlocks = false, double tolerance = 0.01)
            : base(entities, layers, blocks, textStyles, lineTypes, units)
        {
            Tolerance = tolerance;
        }

        /// <summary>Colours are written as the nearest AutoCAD colour index only, without true colour.</summary>
        public bool AciColors { get; set; }

        public WriteAutodesk.versionType Version { get; set; } = WriteAutodesk.versionType.DXF2000;

        /// <summary>Chordal error for curves written as polylines.</summary>
        public double Tolerance { get; set; }
    }
}
