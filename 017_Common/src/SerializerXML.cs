using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Common.OpenSaveFile
{
    /// <summary>
    /// Writes and reads an object as an XML file whose root element has a given name
    /// (the .luf designs: RALNEFEN_UNFOLD_V100).
    /// </summary>
    public static class SerializerXML
    {
        public static void SerializeToXMLFile<T>(T obj, string sRootName, string sFileName)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T), new XmlRootAttribute(sRootName));
            using (StreamWriter writer = new StreamWriter(sFileName, false, Encoding.UTF8))
                serializer.Serialize(writer, obj);
        }

        /// <summary>
        /// Reads the file whose root element may have any name, and returns the object read.
        /// current is returned untouched when the file holds nothing.
        /// </summary>
        public static T DeserializeFromXMLFile<T>(T current, string sFileName)
        {
            using (FileStream stream = File.OpenRead(sFileName))
            using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(stream))
            {
                if (reader.MoveToContent() != System.Xml.XmlNodeType.Element)
                    return current;
                XmlSerializer serializer = new XmlSerializer(typeof(T), new XmlRootAttribute(reader.LocalName));
                return (T)serializer.Deserialize(reader);
            }
        }
    }
}
