// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using devDept.Eyeshot.Entities;

namespace devDept.Eyeshot.Translators
{
    /// <summary>A work unit that writes entities to a file or a stream.</summary>
    public abstract class WriteFileAsync : WorkUnit
    {
        protected IList<Entity> entities;
        protected LayerKeyedCollection layers;
        protected BlockKeyedCollection blocks;
        protected LineTypeKeyedCollection lineTypes;
        protected TextStyleKeyedCollection textStyles;

        protected WriteFileAsync(WriteParams writeParams, string fileName)
        {
            FileName = fileName;
            Init(writeParams);
        }

        protected WriteFileAsync(WriteParams writeParams, Stream stream)
        {
            Stream = stream;
            Init(writeParams);
        }

        private void Init(WriteParams writeParams)
        {
            // The writer works on its own lists: a document's root block (its entities) is left out of
            // the blocks, so that a writer changing what it writes leaves the document as it was.
            entities = new List<Entity>(writeParams.Entities);
            layers = writeParams.Layers;
            blocks = writeParams.Blocks == null ? null : new BlockKeyedCollection(writeParams.Blocks.Where(b => b.Entities.Owner == null));
            lineTypes = writeParams.LineTypes;
            textStyles = writeParams.TextStyles;
        }

        public string FileName { get; private set; }

        protected Stream Stream { get; private set; }
    }
}
