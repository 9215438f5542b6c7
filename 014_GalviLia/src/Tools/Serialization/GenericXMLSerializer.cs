using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace GalviLia.Tools.Serialization
{
    /// <summary>
    /// Una classe per la serializzazione di un tipo personalizzato in XML
    /// </summary>
    public class GenericXMLSerializer<T>
    {
        /// <summary>
        /// Effettua la seriallizazione del tipo personalizzato T in una stringa XML
        /// </summary>
        /// <returns></returns>
        public string Serialize(T obj)
        {
            // The UTF-8 writer makes the XML declaration state utf-8 instead of the utf-16 a plain
            // StringWriter reports.
            StringWriterUTF8 writer = new StringWriterUTF8();
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            xmlSerializer.Serialize(writer, obj);
            return writer.ToString();
        }

        /// <summary>
        /// Effettua la deserializzazione di una stringa XML in un oggetto di tipo T.
        /// </summary>
        /// <returns></returns>
        public T Deserialize(string xml)
        {
            // default(T) is returned for null or empty input, or when the root element does not
            // match T.
            T retVal = default(T);

            if (!String.IsNullOrEmpty(xml))
            {

                XmlReader xmlReader = XmlReader.Create(new System.IO.StringReader(xml));
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));

                // CanDeserialize checks the root element, so XML for another type gives default(T)
                // instead of an exception.
                if (xmlSerializer.CanDeserialize(xmlReader))
                {
                    retVal = (T)xmlSerializer.Deserialize(xmlReader);
                }
            }
            return retVal;
        }
    }
}
