// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System.IO;

namespace devDept.Eyeshot.Translators
{
    /// <summary>A file reader for drawing formats (2D entities, tables and blocks).</summary>
    public abstract class ReadFileAsyncWithDrawings : ReadFileAsyncWithBlocksAndLayers
    {
        protected ReadFileAsyncWithDrawings(string fileName) : base(fileName)
        {
        }

        protected ReadFileAsyncWithDrawings(Stream stream) : base(stream)
        {
        }
    }
}
