/*
 * Turns an object of type T into an XML string with XmlSerializer and back. Serialize writes into
 * a StringWriterUTF8 and returns its text. Deserialize returns default(T) when the input is null
 * or empty.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace CAMData.Data.Serialization
{
    public class GenericXMLSerializer<T>
    {
        public string Serialize(T obj)
        {
            string outstring = string.Empty;
            StringWriterUTF8 writer = new StringWriterUTF8();
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            serializer.Serialize(writer, obj);
            outstring = writer.ToString();
            return outstring;
        }


        public T Deserialize(string xml)
        {
            T item = default(T);
            if (!string.IsNullOrEmpty(xml))
            {
                XmlReader reader = XmlReader.Create(new StringReader(xml));
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                // CanDeserialize checks whether the root element fits T; when it doesn't, item
                // stays default(T) and no exception is thrown.
                if (serializer.CanDeserialize(reader)) item = (T)serializer.Deserialize(reader);
            }
            return item;
        }
    }
}
