/*
 * Groups metadata parameters, file settings and advanced settings for XML serialization. The
 * parameters sit in a string-keyed dictionary that implements IXmlSerializable, because
 * XmlSerializer cannot handle Dictionary types directly. The dictionary writes each MDParameter as
 * its own element and, on reading, keys each one by its Code. ConvertXMLToNewFmt rewrites text in
 * which parameters and strings appear as typed anyType elements into MDParameter and string
 * elements, matching what this class reads and writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;

namespace CAMData.Data.PartMetaData
{
    /// <summary>
    /// Part compiling class for MetaData emission
    /// </summary>
    public class MDParserSettings
    {
        public MDParserSettings()
        {
            MetaData = new MetaDataDictionary();
            FileSettings = new MDFileSettings();
            Advanced = new MDAdvancedSettings();
        }

        public class MetaDataDictionary : Dictionary<String, MDParameter>, IXmlSerializable
        {
            /// <summary>
            /// A single static serializer instance is shared by every dictionary for both reading
            /// and writing.
            /// </summary>
            private static XmlSerializer MDParameterSerializer =
            new XmlSerializer(typeof(MDParameter));

            public System.Xml.Schema.XmlSchema GetSchema()
            {
                return null;
            }

            public void ReadXml(XmlReader reader)
            {
                // A self-closing container has no children and no end tag, so it is consumed and
                // the method returns; otherwise the loop below would search past it for an end
                // element.
                if (reader.IsEmptyElement)
                {
                    reader.Read();
                    return;
                }
                reader.Read();
                while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    // Each Deserialize call consumes one whole MDParameter element and leaves the
                    // reader on the next sibling or on the container's end tag; Add throws if two
                    // parameters share a Code.
                    MDParameter m = MDParameterSerializer.Deserialize(reader) as MDParameter;
                    if (m != null)
                        this.Add(m.Code, m);
                }
                // Consumes the container's end tag so the outer serializer resumes at the
                // following element.
                reader.Read();
            }

            public void WriteXml(XmlWriter writer)
            {
                // Keys are not written separately: ReadXml rebuilds them from each value's Code,
                // so an entry stored under a key that differs from its Code comes back under the
                // Code.
                foreach (var key in this.Keys)
                {
                    MDParameterSerializer.Serialize(writer, this[key]);
                }
            }

        }


        public MetaDataDictionary MetaData { get; set; }
        public MDFileSettings FileSettings { get; set; }
        public MDAdvancedSettings Advanced { get; set; }

        /// <summary>
        /// Works line by line and expects each opening and closing anyType tag on its own line.
        /// Last remembers which closing tag the next bare end tag should become. Example: a line
        /// holding the typed MDParameter opening tag becomes a plain MDParameter opening tag and
        /// sets Last, so a later line holding only the anyType end tag becomes the MDParameter end
        /// tag. A string entry whose closing tag is on the same line is rewritten in place.
        /// Carriage returns are stripped, and each line is re-emitted with AppendLine.
        /// </summary>
        public static string ConvertXMLToNewFmt(string XML)
        {
            string Last = "";
            System.Text.StringBuilder whole = new StringBuilder();
            foreach (string line in XML.Split('\n'))
            {
                string content = line.Replace("\r", "");
                if (content.Contains("<anyType xsi:type=\"MDParameter\">"))
                {
                    content = content.Replace("<anyType xsi:type=\"MDParameter\">", "<MDParameter>");
                    Last = "</MDParameter>";
                }
                else if (content.Contains("<anyType xsi:type=\"xsd:string\">"))
                {
                    content = content.Replace("<anyType xsi:type=\"xsd:string\">", "<string>");
                    if (content.Contains("</anyType>"))
                        content = content.Replace("</anyType>", "</string>");
                    else
                        Last = "</string>";
                }
                else if (content.Contains("</anyType>"))
                {
                    content = content.Replace("</anyType>", Last);
                    Last = "";
                }
                whole.AppendLine(content);
            }

            return whole.ToString();
        }

    }


}
