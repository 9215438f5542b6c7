using System.IO;

namespace TorroRix
{

    // FileBasedPreviewHandlerControl inherits from PreviewHandlerControl and
    // takes care of the overhead of handling a FileInfo preview, including 
    // file load monitoring (in Load) and provide convenience helpers for raising events.


    // Inherit from FileBasedPreviewHandlerControl to create a FileInfo-based preview handler.
    // Only two methods need to be overridden: DoPreview and Unload.
    // InitializeComponent can optionally be overridden to add further initialization code.
    public abstract class FileBasedPreviewHandlerControl : PreviewHandlerControl
    {
        // Load
        // 
        // Purpose:
        //  Take the contents of a preview handler stream and make a temporary copy of
        //  it, making a FileInfo-based preview control safe to use.

        // Parameters:
        //  stream = Incoming data stream to make a copy of.

        public sealed override void Load(Stream stream)
        {
            // GetTempFileName creates an empty file and returns its path; OpenWrite then writes
            // over it from the start.
            string tmpFile = Path.GetTempFileName();
            WriteLog("FileBasedPreviewHandlerControl(): write async copy");

            // Copies in 1 KB chunks until Read returns 0, the end of the stream. An empty stream
            // gives an empty file.
            using (var outStream = File.OpenWrite(tmpFile))
            {
                var buffer = new byte[1024];
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) != 0)
                {
                    outStream.Write(buffer, 0, read);
                }
            }
            WriteLog("FileBasedPreviewHandlerControl(): write async copy: end");
            // Hands the copy to the FileInfo overload, so subclasses only ever load from a file on
            // disk.
            Load(new FileInfo(tmpFile));
        }

        // MakeTemporaryCopy
        // 
        // Purpose:
        //  Create a temporary copy of some file.

        // Parameters:
        //  file = File to copy from.

        // Return value:
        //  New, temporary file instance.

        protected static FileInfo MakeTemporaryCopy(FileInfo file)
        {
            // Copy from an existing FileInfo to a temporary file
            string source = file.FullName;
            // The source extension is passed on for the name of the temporary file.
            string temp = PreviewHandlerControl.CreateTempPath(Path.GetExtension(file.Name));

            using (var destStream = File.OpenWrite(temp))
            using (var sourceStream =
                new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete | FileShare.Write))
            {
                var buffer = new byte[4096];
                int read;
                // Only the bytes actually read are written, so a short final read is copied
                // exactly.
                while ((read = sourceStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    destStream.Write(buffer, 0, read);
                }
            }

            return new FileInfo(temp);
        }
    }
}
