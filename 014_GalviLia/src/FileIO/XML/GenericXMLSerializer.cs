/*
 * Converts objects of type T to and from XML text with XmlSerializer, keeping no state between
 * calls. Deserialize returns default(T) instead of reading when the input is null or empty, or
 * when its root does not match T.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace GalviLia.FileIO.XML
{
    public class GenericXMLSerializer<T>
    {
        /// <summary>
        /// SERIALIZE
        /// </summary>
        public string Serialize(T obj)
        {
            string xml = string.Empty;

            StringWriter sw = new StringWriter();
            XmlSerializer s = new XmlSerializer(typeof(T));
            s.Serialize(sw, obj);
            xml = sw.ToString();

            return xml;
        }

        /// <summary>
        /// DESERIALIZE
        /// </summary>
        public T Deserialize(string xml)
        {
            T returnObject;
            returnObject = default(T);

            if (!String.IsNullOrEmpty(xml))
            {
                XmlReader reader = XmlReader.Create(new StringReader(xml));
                XmlSerializer s = new XmlSerializer(typeof(T));

                // CanDeserialize checks whether the document's root element is the one expected
                // for T; a mismatch leaves the default value.
                if (s.CanDeserialize(reader))
                {
                    returnObject = (T)s.Deserialize(reader);
                }
            }

            return returnObject;
        }

    }
}
