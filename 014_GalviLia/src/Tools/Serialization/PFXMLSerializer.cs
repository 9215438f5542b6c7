using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.IO;
using CAMData.Data.Serialization;

namespace GalviLia.Tools.Serialization
{
    public class PFXMLSerializer
    {
        /// <summary>
        /// Effettua la seriallizazione dell'oggetto in una stringa XML
        /// </summary>
        /// <returns></returns>
        public string Serialize(object objToSerialize)
        {
            StringWriterUTF8 writer = new StringWriterUTF8();
            // Uses the runtime type, so a subclass is serialized with its own members.
            XmlSerializer xmlSerializer = new XmlSerializer(objToSerialize.GetType());
            xmlSerializer.Serialize(writer, objToSerialize);
            return writer.ToString();
        }

        /// <summary>
        /// Effettua la deserializzazione di una stringa XML in un oggetto dello stesso tipo del prototipo.
        /// </summary>
        /// <returns></returns>
        public object Deserialize(string xml, object SamplePrototype)
        {
            // Null is returned for null or empty input, or when the root element does not match
            // the prototype's type.
            object retVal = null;

            if (!String.IsNullOrEmpty(xml))
            {

                XmlReader xmlReader = XmlReader.Create(new System.IO.StringReader(xml));
                // Only the prototype's type is used, not its values.
                XmlSerializer xmlSerializer = new XmlSerializer(SamplePrototype.GetType());

                if (xmlSerializer.CanDeserialize(xmlReader))
                {
                    retVal = xmlSerializer.Deserialize(xmlReader);
                }
            }
            return retVal;
        }

    }
}
