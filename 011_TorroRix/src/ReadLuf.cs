using System.Collections.Generic;
using System.ComponentModel;
using Common.OpenSaveFile;
using devDept.Eyeshot;
using UnfoldFileFormat;

namespace TorroRix
{
    /// <summary>
    /// Work unit of a .luf design: the design is read into the viewport when the unit completes (on
    /// the viewport's thread, since reading draws its objects), so that the completion handler then
    /// fits the view and shows the overall size, as for the other readers. A file that is missing or
    /// holds no design fails the unit in DoWork, as a reader's failed read does: the handler then
    /// shows no size.
    /// </summary>
    internal class ReadLuf : WorkUnit
    {
        private string _sFileName;

        public ReadLuf(string sFileName)
        {
            _sFileName = sFileName;
        }

        protected override void DoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            // Throws when the file does not read as a design, as DeSerializeFromXMLFile would.
            SerializerXML.DeserializeFromXMLFile<IList<ProcSurfaceObject>>(new List<ProcSurfaceObject>(), _sFileName);
        }

        protected override void WorkCompleted(devDept.Eyeshot.Environment viewportLayout)
        {
            ProcSurfaceObjectList.DeSerializeFromXMLFile(_sFileName);
        }
    }
}
