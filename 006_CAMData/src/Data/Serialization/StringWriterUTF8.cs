/*
 * A StringWriter that reports UTF-8 as its Encoding, so XML written through it declares utf-8
 * instead of utf-16.
 */
using System.IO;
using System.Text;


namespace CAMData.Data.Serialization
{
    public class StringWriterUTF8 : StringWriter
    {
        public override Encoding Encoding
        {
            get
            {
                return Encoding.UTF8;
            }
        }
    }
}
