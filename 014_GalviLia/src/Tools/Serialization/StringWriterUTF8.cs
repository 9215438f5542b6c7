using System.IO;
using System.Text;

namespace GalviLia.Tools.Serialization
{
    /// <summary>
    /// StringWriter che dichiara la codifica UTF-8
    /// </summary>
    public class StringWriterUTF8 : StringWriter
    {
        /// <summary>
        /// Only the declared encoding changes. The text is still held as a .NET string.
        /// </summary>
        public override Encoding Encoding
        {
            get
            {
                return Encoding.UTF8;
            }
        }
    }
}
