// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System.ComponentModel;
using devDept.Eyeshot.Entities;

namespace devDept.Eyeshot.Translators
{
    /// <summary>STL reader. Plain: the triangles would make a mesh of the CAD kernel, so nothing is read.</summary>
    public class ReadSTL : ReadFileAsync
    {
        public ReadSTL(string fileName, bool smooth = false) : base(fileName)
        {
        }

        protected override void DoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            Entities = new Entity[0];
        }
    }
}
