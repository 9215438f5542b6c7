// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System.ComponentModel;
using devDept.Eyeshot.Entities;

namespace devDept.Eyeshot.Translators
{
    /// <summary>IGES reader. Plain: reading IGES needs the CAD kernel, so nothing is read (no entities, blocks or layers).</summary>
    public class ReadIGES : ReadFileAsyncWithBlocksAndLayers
    {
        public ReadIGES(string fileName, bool loadWires) : base(fileName)
        {
        }

        protected override void DoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            Entities = new Entity[0];
            Blocks = new BlockKeyedCollection();
            Layers = new LayerKeyedCollection();
        }
    }
}
