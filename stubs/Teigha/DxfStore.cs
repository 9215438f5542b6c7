// Stand-in for the ODA Teigha .NET library: the drawing a database keeps, held as the ASCII DXF
// group codes it was read from, and written back out by OdDbDatabase.writeFile.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Teigha.TD
{
    /// <summary>
    /// Holds a drawing as the ASCII DXF group-code pairs it was read from, split into named
    /// sections, each with head pairs before its first code 0 pair and items that each begin at a
    /// code 0 pair. Text is read and written in the encoding that the header's $ACADVER and
    /// $DWGCODEPAGE select.
    /// </summary>
    internal class DxfPair
    {
        public DxfPair(int code, string value)
        {
            Code = code;
            Value = value;
        }

        public int Code;
        public string Value;
    }

    internal class DxfSection
    {
        public string Name;
        public List<DxfPair> Head = new List<DxfPair>();
        public List<List<DxfPair>> Items = new List<List<DxfPair>>();
    }

    internal static class DxfText
    {
        internal static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        internal static List<DxfPair> ReadPairs(string fileName)
        {
            byte[] head = new byte[22];
            int n;
            using (FileStream fs = File.OpenRead(fileName))
            {
                n = fs.Read(head, 0, head.Length);
            }
            string start = Encoding.ASCII.GetString(head, 0, n);
            // This stub refuses binary DXF and DWG input; the library reads both.
            if (start.StartsWith("AC10") || start.StartsWith("AutoCAD Binary DXF"))
            {
                throw new OdError("eNotImplemented: only ASCII DXF drawings can be read");
            }

            string acadVer, codePage;
            SniffHeader(fileName, out acadVer, out codePage);
            string[] lines = File.ReadAllLines(fileName, EncodingOf(acadVer, codePage));
            List<DxfPair> pairs = new List<DxfPair>(lines.Length / 2);
            for (int i = 0; i + 1 < lines.Length; i += 2)
            {
                int code;
                if (!int.TryParse(lines[i].Trim(), NumberStyles.Integer, Inv, out code))
                {
                    throw new OdError("eDwgObjectImproperlyRead: bad group code at line " + (i + 1).ToString(Inv));
                }
                pairs.Add(new DxfPair(code, lines[i + 1].TrimEnd('\r')));
            }
            return pairs;
        }

        /// <summary>The version and code page the header declares (null when it does not).</summary>
        private static void SniffHeader(string fileName, out string acadVer, out string codePage)
        {
            acadVer = null;
            codePage = null;
            using (StreamReader r = new StreamReader(fileName, Encoding.ASCII))
            {
                string previous = null;
                for (int i = 0; i < 2000; i++)
                {
                    string line = r.ReadLine();
                    if (line == null || line.Trim() == "ENDSEC") break;
                    if (previous != null && (previous.Trim() == "$ACADVER" || previous.Trim() == "$DWGCODEPAGE"))
                    {
                        // This line is the group code; the value follows.
                        string value = (r.ReadLine() ?? "").Trim();
                        if (previous.Trim() == "$ACADVER") acadVer = value;
                        else codePage = value;
                        line = null;
                    }
                    previous = line;
                }
            }
        }

        /// <summary>
        /// Drawings from release 2007 (AC1021) on are UTF-8; older ones use the Windows code page
        /// their header names (ANSI_1252 when it names none). Never with a byte order mark.
        /// </summary>
        internal static Encoding EncodingOf(string acadVer, string codePage)
        {
            if (acadVer != null && string.CompareOrdinal(acadVer, "AC1021") >= 0) return new UTF8Encoding(false);
            int number;
            if (codePage == null || !codePage.StartsWith("ANSI_") || !int.TryParse(codePage.Substring(5), NumberStyles.Integer, Inv, out number)) number = 1252;
            try
            {
                return Encoding.GetEncoding(number);
            }
            catch (Exception)
            {
                return Encoding.Default.GetPreamble().Length > 0 ? new UTF8Encoding(false) : Encoding.Default;
            }
        }

        internal static List<DxfSection> Split(List<DxfPair> pairs)
        {
            List<DxfSection> sections = new List<DxfSection>();
            DxfSection current = null;
            List<DxfPair> item = null;
            foreach (DxfPair p in pairs)
            {
                if (p.Code == 0 && p.Value == "SECTION")
                {
                    current = new DxfSection();
                    item = null;
                    continue;
                }
                if (current == null)
                {
                    if (p.Code == 0 && p.Value == "EOF") break;
                    continue;
                }
                if (current.Name == null && p.Code == 2)
                {
                    current.Name = p.Value.Trim();
                    continue;
                }
                if (p.Code == 0 && p.Value == "ENDSEC")
                {
                    sections.Add(current);
                    current = null;
                    item = null;
                    continue;
                }
                if (p.Code == 0)
                {
                    item = new List<DxfPair>();
                    current.Items.Add(item);
                }
                if (item == null) current.Head.Add(p);
                else item.Add(p);
            }
            if (sections.Count == 0)
            {
                throw new OdError("eDwgObjectImproperlyRead: no DXF section found");
            }
            return sections;
        }

        internal static void Write(TextWriter w, int code, string value)
        {
            w.Write(code.ToString(Inv).PadLeft(3));
            w.Write("\r\n");
            w.Write(value ?? "");
            w.Write("\r\n");
        }

        internal static string Num(double d)
        {
            return d.ToString("R", Inv);
        }

        internal static double ToDouble(string s)
        {
            double d;
            double.TryParse(s == null ? "" : s.Trim(), NumberStyles.Float, Inv, out d);
            return d;
        }
    }

    public class OdError : Exception
    {
        public OdError(string message) : base(message)
        {
        }
    }
}
