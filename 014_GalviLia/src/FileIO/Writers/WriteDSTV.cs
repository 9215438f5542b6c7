/*
 * Background writer with no behavior of its own: its DoWork simply runs the WriteFileAsync base
 * work with the given parameters and file name.
 */
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using System.ComponentModel;

namespace GalviLia.FileIO.Writers
{
    public class WriteDSTV : WriteFileAsync
    {
        public WriteDSTV(WriteParams writeParams, string fileName) : base(writeParams, fileName)
        {
        }

        protected override void DoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            base.DoWork(worker, doWorkEventArgs);
        }
    }
}
