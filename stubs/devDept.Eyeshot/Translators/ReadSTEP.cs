// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System.ComponentModel;
using devDept.Eyeshot.Entities;

namespace devDept.Eyeshot.Translators
{
    /// <summary>STEP reader. Plain: reading STEP needs the CAD kernel, so nothing is read (no entities, blocks or layers).</summary>
    public class ReadSTEP : ReadFileAsyncWithBlocksAndLayers
    {
        public ReadSTEP(string fileName) : base(fileName)
        {
        }

        /// <summary>Would merge the faces of the kernel's result; nothing is read here.</summary>
        public bool Simplify { get; set; }

        protected override void DoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            Entities = new Entity[0];
            Blocks = new BlockKeyedCollection();
            Layers = new LayerKeyedCollection();
        }
    }
}
