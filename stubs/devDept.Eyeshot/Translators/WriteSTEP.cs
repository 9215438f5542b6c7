// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System.ComponentModel;

namespace devDept.Eyeshot.Translators
{
    /// <summary>STEP writer. Plain: writing STEP needs the CAD kernel, so no file is written.</summary>
    public class WriteSTEP : WriteFileAsync
    {
        public WriteSTEP(WriteParamsWithUnits writeParams, string fileName) : base(writeParams, fileName)
        {
        }

        protected override void DoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
        }
    }
}
