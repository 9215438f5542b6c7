using System.IO;

namespace TorroRix
{
    /// <summary>
    /// The preview control of the program's CAD files: the file goes to ReadFile, which picks the
    /// reader by its extension.
    /// </summary>
    public class TorroRixPreviewHandlerControl : FileBasedPreviewHandlerControl
    {
        public override void Load(FileInfo file)
        {
            ReadFile(file);
        }
    }
}
