/*
 * Holds a DXF name pattern and a list of pattern strings, both of which start empty rather than
 * null after construction.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CAMData.Data.PartMetaData
{
    public class MDAdvancedSettings
    {
        public MDAdvancedSettings()
        {
            DXFNamePattern = "";
            Patterns = new List<string>();
        }

        public string DXFNamePattern { get; set; } //Name pattern of DXF file, no default settings
        /// <summary>
        /// Each list entry is written as a plain string element, which is the form
        /// ConvertXMLToNewFmt rewrites typed anyType string entries into.
        /// </summary>
        [XmlArrayItem(typeof(string))]
        public List<string> Patterns { get; set; }
    }

}
