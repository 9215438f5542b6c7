using devDept.Eyeshot;
using devDept.Eyeshot.Translators;
using IxreZa;
using System.ComponentModel;
using System.IO;
using System.Windows.Controls;

namespace GalviLia.FileIO.Writers
{
    /// <summary>
    /// Writer for saving a 2D drawing to PDF file.
    /// The file is written using ODA SDK format.
    /// </summary>
    public class WritePDF_2D : WriteFileAsync
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="writeParams">Parameters</param>
        /// <param name="fileName">Fully qualified file path</param>
        public WritePDF_2D(WriteParams writeParams, string fileName) : base(writeParams, fileName) { }

        /// <summary>
        /// Implementation that does the actual work. Do not invoke directly.
        /// </summary>
        /// <param name="worker">BackgroundWorker</param>
        /// <param name="doWorkEventArgs">DoWorkEventArgs</param>
        protected override void DoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            // Fixed temporary file in the user's temp folder; two exports running at once would
            // use the same file.
            var tmpExportPath = Path.Combine(IxreZa.IxreZa.DefaultSettings.PFTempUserPath, "tmpexp.dxf");
            if (File.Exists(tmpExportPath))
            {
                // Removing a stale copy makes the existence check after the DXF write show that
                // this run produced it.
                File.Delete(tmpExportPath);
            }

            // writing the dxf
            new PFWriteAutodesk(new WriteAutodeskParams(this.entities, this.layers, this.blocks), tmpExportPath).DoWork();

            if (File.Exists(tmpExportPath))
            {
                // The ODA library must be initialised before its loader is used.
                ODAWrapper.CheckInitTDImage();
                if (File.Exists(FileName))
                {
                    // Any existing target is kept as name.bak in the same folder, replacing an
                    // older backup of that name.
                    var bakFile = Path.Combine(Path.GetDirectoryName(FileName), Path.GetFileNameWithoutExtension(FileName) + ".bak");
                    File.Delete(bakFile);
                    File.Move(FileName, bakFile);
                }

                ODAWrapper.TDImage.DoLoadFile(tmpExportPath);
                ODAWrapper.TDImage.DoExportToPDF(FileName);

                // Success is reported only if the exporter actually created the file; otherwise
                // Result stays unset.
                if (doWorkEventArgs != null && File.Exists(FileName))
                {
                    doWorkEventArgs.Result = true;
                }
            }
            else
            {
                if (doWorkEventArgs != null)
                {
                    doWorkEventArgs.Result = false;
                }
            }
        }
    }
}
