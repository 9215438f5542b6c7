using devDept.Eyeshot;

namespace TorroRix
{
    /// <summary>
    /// Work unit of a .luf design: the design is read into the viewport when the unit completes (on
    /// the viewport's thread, since reading draws its objects), so that the completion handler then
    /// fits the view and shows the overall size, as for the other readers.
    /// </summary>
    internal class ReadLuf : WorkUnit
    {
        private string _sFileName;

        public ReadLuf(string sFileName)
        {
            _sFileName = sFileName;
        }

        protected override void WorkCompleted(devDept.Eyeshot.Environment viewportLayout)
        {
            UnfoldFileFormat.ProcSurfaceObjectList.DeSerializeFromXMLFile(_sFileName);
        }
    }
}
