using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Common.OpenSaveFile
{
    /// <summary>
    /// Writes and reads an object as an XML file whose root element has a given name
    /// (the .luf designs: RALNEFEN_UNFOLD_V100). The callers name an interface as T (IList&lt;...&gt;),
    /// so the object's own type is the one written and read.
    /// </summary>
    public static class SerializerXML
    {
        public static void SerializeToXMLFile<T>(T obj, string sRootName, string sFileName)
        {
            XmlSerializer serializer = new XmlSerializer(obj == null ? typeof(T) : obj.GetType(), new XmlRootAttribute(sRootName));
            using (StreamWriter writer = new StreamWriter(sFileName, false, Encoding.UTF8))
                serializer.Serialize(writer, obj);
        }

        /// <summary>
        /// Reads the file whose root element may have any name, and returns the object read.
        /// current gives the type read (its own type, else T); it is returned untouched when the file holds nothing.
        /// </summary>
        public static T DeserializeFromXMLFile<T>(T current, string sFileName)
        {
            using (FileStream stream = File.OpenRead(sFileName))
            using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(stream))
            {
                if (reader.MoveToContent() != System.Xml.XmlNodeType.Element)
                    return current;
                XmlSerializer serializer = new XmlSerializer(current == null ? typeof(T) : current.GetType(), new XmlRootAttribute(reader.LocalName));
                return (T)serializer.Deserialize(reader);
            }
        }
    }
}
