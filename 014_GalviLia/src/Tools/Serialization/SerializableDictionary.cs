/*
 * Dictionary that XmlSerializer can read and write. WriteXml emits each entry as an item element
 * holding a key element and a value element, each filled by an XmlSerializer for TKey or TValue.
 * ReadXml walks the same layout back into the dictionary. For a Dictionary<string, int> holding
 * "a" → 1, the entry is written as item, then key wrapping string "a", then value wrapping int 1.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace GalviLia.Tools.Serialization
{
    /// <summary>
    /// Root element name used when the dictionary itself is serialized as the document root.
    /// </summary>
    [XmlRoot("Dictionary")]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        /// <summary>
        /// IXmlSerializable expects null here; the layout is defined only by ReadXml and WriteXml.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));
            // Must be read before Read: an empty wrapper has no end tag, so once it is consumed
            // there is nothing left to read.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();
            if (wasEmpty)
                return;
            // Loops until the wrapper's end tag; MoveToContent at the end of each pass skips
            // whitespace between items.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement("item");
                reader.ReadStartElement("key");
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadStartElement("value");
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();
                // Add throws on a duplicate key, and existing entries are kept, so reading into a
                // non-empty dictionary merges into it.
                this.Add(key, value);
                reader.ReadEndElement();
                reader.MoveToContent();
            }
            // Consumes the wrapper's end tag so the caller's reader is left after the dictionary.
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));
            foreach (TKey key in Keys)
            {
                writer.WriteStartElement("item");
                writer.WriteStartElement("key");
                keySerializer.Serialize(writer, key);
                writer.WriteEndElement();
                writer.WriteStartElement("value");
                TValue value = this[key];
                valueSerializer.Serialize(writer, value);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }
    }
}
