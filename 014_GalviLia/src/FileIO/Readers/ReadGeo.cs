/*
 * Reads a line-based GEO text file and turns it into drawing entities, headers and parameters.
 * LoadGeo splits the file into sections that open with "#~code" and close with "##~~".
 * DecodeBlocks then walks those sections in file order and hands each one, by its code, to a
 * decoder. The decoders fill the three header objects, the parameter dictionary and the point
 * table, or build lines, arcs, circles, composite curves and texts from point numbers. Texts and
 * contours look their points up in Points and compare sizes against FileHeader.Precision, so a
 * point section and the file header must come earlier in the file than the sections that use them.
 * CheckColor chooses a style and layer for each entity kind, and AddInfoTexts places summary texts
 * beside the sheet at the end.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using log4net;
using GalviLia.Texts.Informations;
using IxreZa;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using static GalviLia.ACADColorMgr.EyeshotColorMgr;

namespace GalviLia.FileIO.Readers
{
    /// <summary>
    /// GEO Files reader Class
    /// </summary>
    public class ReadGeo : PFReaderAsync
    {
        #region Internal Types
        /// <summary>
        /// File Section Class, used for Geo reading
        /// </summary>
        class GeoSection
        {
            /// <summary>
            /// Section creation
            /// </summary>
            /// <param name="Code">Section Code</param>
            public GeoSection(string Code)
            {
                // A section keeps its code and its raw trimmed lines. The same type is reused for
                // the TXT/PKT and LIN/CHA/ARC/FIL/CIR sub-blocks found inside sections, where the
                // code is the upper-cased keyword.
                SectionCode = Code;
                // Content starts empty and is filled by the caller while it scans lines, so the
                // decoders index it by line position within the section.
                Content = new List<string>();
            }

            /// <summary>
            /// Section code
            /// </summary>
            public string SectionCode { get; set; }
            /// <summary>
            /// Section content, each line is a parameters
            /// </summary>
            public List<string> Content { get; set; }
        }

        /// <summary>
        /// GEO file header
        /// </summary>
        public class GeoFileHeader
        {
            /// <summary>
            /// GEO Version
            /// </summary>
            public string GeoVersion { get; set; }
            /// <summary>
            /// File Revision number
            /// </summary>
            public int Revision { get; set; }
            /// <summary>
            /// Date string
            /// </summary>
            public string Date { get; set; }
            /// <summary>
            /// X size of the sheet
            /// </summary>
            public double SizeX { get; set; }
            /// <summary>
            /// Y size of the sheet
            /// </summary>
            public double SizeY { get; set; }
            /// <summary>
            /// Surface of the sheet
            /// </summary>
            public double Surface { get; set; }
            /// <summary>
            /// Unit of the file : true = Metric, false = Imperial
            /// </summary>
            public bool IsUnitMetric { get; set; }
            /// <summary>
            /// Tolerance of the file
            /// </summary>
            public double Precision { get; set; }
        }
        /// <summary>
        /// GEO Technology Header
        /// </summary>
        public class GeoTechHeader
        {
            /// <summary>
            /// Part ID
            /// </summary>
            public string PartID { get; set; }
            /// <summary>
            /// Comment
            /// </summary>
            public string Comment { get; set; }
            /// <summary>
            /// Client
            /// </summary>
            public string Customer { get; set; }
            /// <summary>
            /// Programmer
            /// </summary>
            public string DrawnBy { get; set; }
            /// <summary>
            /// Order Number
            /// </summary>
            public string OrderID { get; set; }
            /// <summary>
            /// Material Code
            /// </summary>
            public string MaterialCode { get; set; }
            /// <summary>
            /// Material thickness
            /// </summary>
            public double Thickness { get; set; }
            /// <summary>
            /// Machine Program
            /// </summary>
            public string Machine { get; set; }
            /// <summary>
            /// Rotation
            /// </summary>
            public int Rotation { get; set; }
            /// <summary>
            /// Mini Nesting Plate name
            /// </summary>
            public string MiniNesting { get; set; }
        }

        /// <summary>
        /// Geo Header
        /// </summary>
        public class GeoPartHeader
        {
            /// <summary>
            /// Part ID
            /// </summary>
            public string PartID { get; set; }
            /// <summary>
            /// Unfolding technology Code
            /// </summary>
            public string Technology { get; set; }
            /// <summary>
            /// Size in X and Y
            /// </summary>
            public Point3D BoxSize { get; set; }
            /// <summary>
            /// Part Reference
            /// </summary>
            public Point3D Reference { get; set; }
            /// <summary>
            /// Part Surface
            /// </summary>
            public double Surface { get; set; }
        }

        /// <summary>
        /// GEO reader PF colors
        /// </summary>
        private enum PFColorNames
        {
            /// <summary>
            /// Color for close contour
            /// </summary>
            Cut,
            /// <summary>
            /// Marking color
            /// </summary>
            Marking,
            /// <summary>
            /// Bending line color
            /// </summary>
            Bending,
            /// <summary>
            /// Milling activity color
            /// </summary>
            Milling,
            /// <summary>
            /// Piercing color
            /// </summary>
            Piercing,
            /// <summary>
            /// Tapping color
            /// </summary>
            Tapping,
            /// <summary>
            /// Countersink color
            /// </summary>
            CounterSink,
            /// <summary>
            /// Comment color
            /// </summary>
            Comment,
            /// <summary>
            /// Open contour color
            /// </summary>
            OpenCut,
            /// <summary>
            /// Construction entity color
            /// </summary>
            Construction
        }
        #endregion

        #region FileLogger
        /// <summary>
        /// File Logger
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region Properties and Fields

        #region Fields
        /// <summary>
        /// File raw content
        /// </summary>
        List<GeoSection> GeoBlocks;
        /// <summary>
        /// Dashed LinePattern name
        /// </summary>
        string DashedLinePatternName;
        #endregion

        /// <summary>
        /// GEO File header
        /// </summary>
        public GeoFileHeader FileHeader { get; private set; }
        /// <summary>
        /// GEO Technology header
        /// </summary>
        public GeoTechHeader TechHeader { get; private set; }
        /// <summary>
        /// GEO File header
        /// </summary>
        public GeoPartHeader PartHeader { get; private set; }
        /// <summary>
        /// GEO File parameters
        /// </summary>
        public Dictionary<string, string> GeoParameters { get; private set; }
        /// <summary>
        /// GEO file points
        /// </summary>
        public Dictionary<int, Point3D> Points { get; private set; }
        /// <summary>
        /// Indicates the link between material code and material description
        /// in order to use material description in cartouche
        /// </summary>
        public Dictionary<string, string> MaterialTypeToMaterial { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Create a new GEO reader
        /// </summary>
        /// <param name="FilePath">File path</param>
        public ReadGeo(string FilePath) : base(FilePath)
        {
            // The path is only logged here; the actual reading happens later in PFDoWork.
            logger.Info($"Create new Geo reader for {FilePath}");
            // Stays null until a caller supplies the mapping; AddInfoTexts then adds a "MAT" entry
            // only when this dictionary holds the file's material code.
            MaterialTypeToMaterial = null;
        }

        #endregion

        #region Load Functions
        #region Generic Parsing

        /// <summary>
        /// Initialize Reading
        /// </summary>
        protected override void Initialize()
        {
            // Every collection is recreated on each read, so a reader used twice never mixes
            // sections, points or parameters from an earlier file.
            logger.Debug("Initialize Enter");
            // The base initialization runs first, and the GEO-specific collections are created
            // after it.
            base.Initialize();
            //Initialize collections
            GeoBlocks = new List<GeoSection>();
            FileHeader = new GeoFileHeader();
            TechHeader = new GeoTechHeader();
            PartHeader = new GeoPartHeader();
            GeoParameters = new Dictionary<string, string>();
            Points = new Dictionary<int, Point3D>();
            logger.Debug("Initialize Exit");
        }
        /// <summary>
        /// Worker process
        /// </summary>
        /// <param name="worker">worker BG class</param>
        /// <param name="doWorkEventArgs">Working args</param>
        protected override void PFDoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            // The result defaults to true and only becomes false when LoadGeo reports failure.
            // Exceptions thrown by LoadGeo are not caught in this method.
            logger.Debug("Geo reader PFDoWork Enter");
            
            //Initialize Result
            if (doWorkEventArgs != null) doWorkEventArgs.Result = true;
            //Call main sub
            if (!LoadGeo(FileName) && doWorkEventArgs != null) doWorkEventArgs.Result = false;
            logger.Debug("Geo reader PFDoWork Exit");
        }
        /// <summary>
        /// Load Geo File
        /// </summary>
        /// <param name="FilePath">File Path</param>
        /// <returns>True for Successful Load, False for not</returns>
        private bool LoadGeo(string FilePath)
        {
            // Returns false only when the file does not exist. Otherwise it returns true, even if
            // individual sections failed to decode inside their own catch blocks.
            logger.Debug($"LoadGeo Enter for file:{FilePath}");
            bool ReadSuccess = false;

            // Configure Layer
            Layers.Add("0", ColorMgr.GetColorFromACI(7));
            //Dashed Line In Red
            float[] pattern = new float[] { 0, 2, 0, -2 };
            // The layer "0" and the "SmallStipples" line type are registered before the
            // file-existence check, so they are set up even when the file is missing.
            LineType SmallStipple = new LineType("SmallStipples", pattern, null);
            // The line type is added only if the LineTypes collection does not already contain it.
            if (!LineTypes.Contains(SmallStipple)) LineTypes.Add(SmallStipple);
            // DecodeContours assigns this pattern name to entities whose first-block style line
            // has "1" as its second token.
            DashedLinePatternName = "SmallStipples";

            // A missing file returns false here, before any section parsing.
            if (!File.Exists(FilePath))
                return ReadSuccess;

            //Initialize content Array
            List<string> contentarray = File.ReadAllLines(FilePath, System.Text.Encoding.Default).ToList();

            //Parsing all file lines
            List<string> CurrentSectionLines = null;
            // Parsing is reported from 0 percent, with per-line updates. Decoding is later
            // reported at 50 percent and the info texts at 90 percent.
            ReadProgess(0, ParsingFileText, false);
            int Index = 0;
            foreach (string CurLine in contentarray)
            {
                Index++;
                string TrimmedLine = CurLine.Trim();
                // A line such as "#~31" starts a new section with code "31". A new "#~" line also
                // ends whatever section was open, without any closing marker.
                if (TrimmedLine.StartsWith("#~"))
                {
                    // The section is appended before its lines are read, so GeoBlocks keeps
                    // sections in file order. DecodeBlocks relies on that order.
                    GeoBlocks.Add(new GeoSection(TrimmedLine.Substring(2)));
                    CurrentSectionLines = GeoBlocks.Last().Content;
                }
                else if (TrimmedLine == "##~~")
                    CurrentSectionLines = null;
                else if (CurrentSectionLines != null)
                {
                    // Only lines inside an open section are kept, stored trimmed. Lines before the
                    // first "#~" or after a "##~~" are dropped.
                    CurrentSectionLines.Add(TrimmedLine);
                }
                UpdateProgress(Index, contentarray.Count, ParsingFileText, CurrentWorker, false);
            }

            ReadProgess(50, LoadingEntitiesText, false);

            logger.Debug("Decode blocks");
            // Decoding happens only after the whole file has been split, so every section is
            // complete when its decoder runs.
            DecodeBlocks();

            ReadProgess(90, LoadingEntitiesText, false);

            logger.Debug("Add informations");
            // Add first texts
            AddInfoTexts();

            ReadSuccess = true;
            return ReadSuccess;
        }

        #endregion

        #region Read specific function
        /// <summary>
        /// Calls each methods to decode avaliable blocks, 
        /// </summary>
        private void DecodeBlocks()
        {
            foreach (GeoSection currentblock in GeoBlocks)
            {
                // Dispatch is by exact string match on the section code, and codes not listed here
                // are ignored. Sections are processed one after another in file order. For
                // example, a "32" text section placed before the "31" point section would find
                // Points empty.
                switch (currentblock.SectionCode)
                {
                    case "1":
                        DecodeFileHeader(currentblock);
                        break;
                    case "11":
                        DecodeTechHeader(currentblock);
                        break;
                    case "3":
                        DecodePartHeader(currentblock);
                        break;
                    case "30":
                        DecodeTechDictionary(currentblock);
                        break;
                    case "31":
                        DecodePoints(currentblock);
                        break;
                    case "32":
                        DecodeMarkingAndText(currentblock);
                        break;
                    case "331":
                        // Sections "331" and "371" are both decoded as contours.
                        DecodeContours(currentblock);
                        break;
                    case "371":
                        DecodeContours(currentblock);
                        break;
                }

            }
        }

        #region Header Reading
        /// <summary>
        /// Decode FileHeader Section
        /// </summary>
        /// <param name="section">section to decode</param>
        private void DecodeFileHeader(GeoSection section)
        {
            try
            {
                // Each field is read only when its line exists, and line index 3 is never read. A
                // parse failure aborts the rest of the section in the empty catch, leaving earlier
                // fields set and later ones at their defaults.
                if (section.Content.Count >= 1) FileHeader.GeoVersion = section.Content[0];
                if (section.Content.Count >= 2) FileHeader.Revision = int.Parse(section.Content[1], NumberStyles.Integer, CultureInfo.InvariantCulture);
                if (section.Content.Count >= 3) FileHeader.Date = section.Content[2];
                if (section.Content.Count >= 5)
                {
                    // The size line holds X and Y separated by a single space, e.g. "300 400"
                    // gives SizeX 300 and SizeY 400.
                    string[] split = section.Content[4].Split(' ');
                    FileHeader.SizeX = double.Parse(split[0], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture);
                    FileHeader.SizeY = double.Parse(split[1], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture);
                }
                if (section.Content.Count >= 6) FileHeader.Surface = double.Parse(section.Content[5], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture);
                // The unit is metric by default and stays metric when the line is absent. Only a
                // seventh line whose trimmed value differs from "1" switches it to imperial.
                FileHeader.IsUnitMetric = true;
                if (section.Content.Count >= 7 && section.Content[6].Trim() != "1") FileHeader.IsUnitMetric = false;
                // Precision stays 0 when this line is missing. In that case any circle with a
                // positive radius is drawn, and a kerf contour counts as closed only when its end
                // point exactly coincides with its start point.
                if (section.Content.Count >= 8) FileHeader.Precision = double.Parse(section.Content[7], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture);
            }
            catch { }
        }

        /// <summary>
        /// Decode PartHeader Section
        /// </summary>
        /// <param name="section">section to decode</param>
        private void DecodePartHeader(GeoSection section)
        {
            try
            {
                // Line indexes 2 to 8 are skipped. A section with fewer than twelve lines throws,
                // and the exception is swallowed by the empty catch.
                PartHeader.PartID = section.Content[0];
                PartHeader.Technology = section.Content[1];
                // Box size, surface and reference are reset before parsing, so a failure part-way
                // leaves zeros rather than values from an earlier part section.
                PartHeader.BoxSize = new Point3D(0, 0, 0);
                PartHeader.Surface = 0;
                PartHeader.Reference = new Point3D(0, 0, 0);
                string[] split = section.Content[9].Split(' ');
                PartHeader.BoxSize.X = double.Parse(split[0], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture);
                PartHeader.BoxSize.Y = double.Parse(split[1], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture);
                split = section.Content[10].Split(' ');
                PartHeader.Reference.X = double.Parse(split[0], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture);
                PartHeader.Reference.Y = double.Parse(split[1], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture);
                PartHeader.Surface = double.Parse(section.Content[11], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture);
            }
            catch { }
        }

        #endregion

        #region Point Reading

        /// <summary>
        /// Decode Point section
        /// </summary>
        /// <param name="section">section to decode</param>
        private void DecodePoints(GeoSection section)
        {
            // Each point section replaces the whole table. If a file has two point sections, only
            // the later one remains for sections decoded after it.
            Points.Clear(); 
            // A Point section = 4 Lines : N° code / N° Point / Coords / N°CAO
            for (int i = 0; i<section.Content.Count; i+=4)
            {
                // Only the second line (point number) and third line (coordinates) of each
                // four-line group are used. This method has no try block: a duplicate point number
                // makes Dictionary.Add throw, and a line count that is not a multiple of four
                // makes indexing throw. Both exceptions propagate out of DecodeBlocks and LoadGeo.
                int NumPoint = int.Parse(section.Content[i + 1], NumberStyles.Integer, CultureInfo.InvariantCulture);
                Point3D CoordPoint = new Point3D(0,0,0);
                string[] split = section.Content[i + 2].Split(' ');
                CoordPoint.X = double.Parse(split[0], NumberStyles.Any, CultureInfo.InvariantCulture);
                CoordPoint.Y = double.Parse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture);
                // Points are stored in 2D with Z left at 0, keyed by the file's own point number.
                Points.Add(NumPoint, CoordPoint);
            }
        }
        #endregion

        #region Text Reading
        /// <summary>
        /// Read Text Section
        /// </summary>
        /// <param name="section">Section to decode</param>
        private void DecodeMarkingAndText(GeoSection section)
        {
            try
            {
                //Parse Texts Markings to extract texts blocks within colection
                List<GeoSection> TextBlocks = new List<GeoSection>();
                // Sub-blocks open on a "TXT" or "PKT" line, in any letter case, and close on "|~".
                // Lines outside a sub-block are ignored.
                GeoSection CurrentSection = null;
                // Line configuration
                foreach (string CurLine in section.Content)
                {
                    string TrimmedLine = CurLine.Trim();
                    if (TrimmedLine.ToUpper() == "TXT" || TrimmedLine.ToUpper() == "PKT")
                    {
                        CurrentSection = new GeoSection(CurLine.ToUpper());
                        TextBlocks.Add(CurrentSection);
                    }
                    else if (TrimmedLine == "|~")
                        CurrentSection = null;
                    else if (CurrentSection != null)
                    {
                        CurrentSection.Content.Add(TrimmedLine);
                    }
                }

                //Parsing texts
                foreach (GeoSection currenttext in TextBlocks)
                {
                    // Each text block has its own try block, so a malformed text or an unknown
                    // point number skips only that block and the remaining blocks are still drawn.
                    try
                    {
                        //Check text type Read And Decode text type / layer
                        Color TextColor = Color.Black;
                        string LayerName = "Default";
                        string[] split = null;
                        split = currenttext.Content[0].Split(' ');
                        // The first token of the block's first line selects the style. "3" gives
                        // marking, "5" gives tapping, and any other value gives the comment style.
                        switch (split[0])
                        {
                            case "3":
                                CheckColor(PFColorNames.Marking, out TextColor, out LayerName);
                                break;
                            case "5":
                                CheckColor(PFColorNames.Tapping, out TextColor, out LayerName);
                                break;
                            default:
                                CheckColor(PFColorNames.Comment, out TextColor, out LayerName);
                                break;
                        }
                        //Read (X,Y)
                        Point3D TextPosition = Points[int.Parse(currenttext.Content[1], NumberStyles.Integer, CultureInfo.InvariantCulture)];
                        // Text Section
                        if (currenttext.SectionCode == "TXT")
                        {
                            double Hauteur = 10;
                            double Scale = 1;
                            double Angle = 0;
                            int Nbreligne = 0;
                            List<string> lslignes = new List<string>();
                            //Read parameters
                            split = currenttext.Content[2].Split(' ');
                            // The third line gives height and scale, and the fourth line's second
                            // token gives the angle in degrees.
                            Hauteur = double.Parse(split[0], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture);
                            Scale = double.Parse(split[1], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture);
                            split = currenttext.Content[3].Split(' ');
                            Angle = double.Parse(split[1], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture);

                            split = currenttext.Content[4].Split(' ');
                            // On the fifth line, the first token is the alignment code and the
                            // third token is the number of text lines. The text itself follows
                            // from line index 5 onward.
                            Text.alignmentType Alignement = CheckTextAlignment(split[0]);
                            // With a count of 0 the list stays empty. AddText then creates no
                            // entities, so the block adds nothing.
                            Nbreligne = int.Parse(split[2], NumberStyles.Integer, CultureInfo.InvariantCulture);
                            for (int i = 5; i < 5 + Nbreligne; i++)
                            {
                                lslignes.Add(currenttext.Content[i]);
                            }
                            // Add Text to file
                            AddText(TextPosition, Hauteur, Scale, Angle, Alignement, lslignes, TextColor,LayerName);
                        }
                        // Points Section
                        else if (currenttext.SectionCode == "PKT")
                        {
                            //Lets draw a small circle for test purpose
                            AddEntity(new Circle((Point3D)TextPosition.Clone(), 0.0142), LayerName, TextColor);
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }
        /// <summary>
        /// Add Text To entities form an alignment point, and the direction
        /// </summary>
        /// <param name="InsertionPoint"></param>
        /// <param name="FontSize"></param>
        /// <param name="Angle"></param>
        /// <param name="alignment"></param>
        /// <param name="Lines"></param>
        /// <param name="Scale"></param>
        private void AddText(Point3D InsertionPoint, double FontSize, double Scale, double Angle, Text.alignmentType alignment, List<string> Lines, Color Coul, string Layername)
        {
            // Create Whole text
            string AllLines = "";
            // The lines are joined with Environment.NewLine into AllLines, but the entities below
            // are built from the individual lines.
            foreach (string currentline in Lines)
            {
                if (AllLines != "")
                    AllLines += Environment.NewLine;
                AllLines += currentline;
            }
            // The insertion point is cloned, so moving BasePoint never changes the shared entry in
            // Points.
            Point3D BasePoint = (Point3D)InsertionPoint.Clone();
            //Text Size Object Solid size
            Vector3D diffsv = new Vector3D(0, -1.7 * FontSize);
            // Text Alignment to apply depending on geo format
            if (alignment == Text.alignmentType.TopLeft || alignment == Text.alignmentType.TopCenter || alignment == Text.alignmentType.TopRight)
            {
                // For top alignments the base moves up by (count − 1) line pitches, where one
                // pitch is 1.7 × FontSize. With 3 lines and FontSize 10 the pitch is 17, so the
                // base rises by 34. The lines then sit at +34, +17 and 0, which puts the last line
                // at the insertion point.
                BasePoint = BasePoint + ((1 - Lines.Count) * diffsv);
            }
            else if (alignment == Text.alignmentType.MiddleLeft || alignment == Text.alignmentType.MiddleCenter || alignment == Text.alignmentType.MiddleRight)
            {
                // For middle alignments the base rises by half the block height. With 3 lines and
                // FontSize 10 it rises by 17, so the lines sit at +17, 0 and −17 around the
                // insertion point. Bottom and baseline alignments get no shift, so their first
                // line sits on the insertion point and later lines go downward.
                BasePoint = BasePoint + ((Lines.Count - 1) * 1.7 * FontSize / 2 * Vector3D.AxisY);
            }

            // Add texts to collection
            List<Text> ListTextEntities = new List<Text>();
            for (int i = 0; i < Lines.Count; i++)
            {
                // Each line is placed one pitch below the previous one. Its height is FontSize ×
                // 0.85 divided by Scale.
                Text currenttext = new Text(BasePoint + i * diffsv, Lines[i], FontSize * 0.85 / Scale, alignment);
                ListTextEntities.Add(currenttext);
            }
            //Apply scale and angles
            if (Scale != 1)
            {
                // After the height is divided by Scale, each entity is stretched along X by Scale
                // about BasePoint. Y and Z keep factor 1.
                foreach (Text currenttext in ListTextEntities)
                    currenttext.Scale(BasePoint, Scale, 1, 1);
            }
            // Angles with magnitude 0.1 degrees or less are not applied. Larger angles are
            // converted from degrees to radians and rotate all lines about BasePoint, around the Z
            // axis.
            if (Math.Abs(Angle) > 0.1)
            {
                foreach (Text currenttext in ListTextEntities)
                    currenttext.Rotate((Math.PI * Angle / 180), Vector3D.AxisZ, BasePoint);
            }
            foreach (Text currenttext in ListTextEntities)
                AddEntity(currenttext, Layername, Coul);
        }

        #endregion

        #region Drawing header reading
        /// <summary>
        /// Decode Technology Header
        /// </summary>
        /// <param name="section">section to decode</param>
        private void DecodeTechHeader(GeoSection section)
        {
            try
            {
                // Fields are read by fixed line index, and line indexes 7 and 8 are skipped. Any
                // missing or unparsable line stops the section in the empty catch, and fields
                // already set keep their values.
                TechHeader.PartID = section.Content[0];
                TechHeader.Comment = section.Content[1];
                TechHeader.Customer = section.Content[2];
                TechHeader.DrawnBy = section.Content[3];
                TechHeader.OrderID = section.Content[4];
                TechHeader.MaterialCode = section.Content[5];
                TechHeader.Thickness = double.Parse(section.Content[6], System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture);
                TechHeader.Machine = section.Content[9];
                TechHeader.Rotation = int.Parse(section.Content[10], NumberStyles.Integer, CultureInfo.InvariantCulture);
                TechHeader.MiniNesting = section.Content[11];
            }
            catch { }
        }

        /// <summary>
        /// Decode Geo Dictionary
        /// </summary>
        /// <param name="section">section to decode</param>
        private void DecodeTechDictionary(GeoSection section)
        {
            try
            {
                // Each dictionary section replaces all earlier parameters.
                GeoParameters.Clear();
                foreach (string curparam in section.Content)
                {
                    // Lines without '@' are skipped. For a line like "KEY@VALUE@X", only the first
                    // two parts are used.
                    if (curparam.Contains('@'))
                    {
                        string[] split = curparam.Split('@');
                        // A repeated key makes Add throw. The catch then ends the section, and
                        // later lines are not read.
                        GeoParameters.Add(split[0], split[1]);
                    }
                }
            }
            catch { }

        }
        #endregion
        #endregion

        #region Specific entities reading
        #region Contour
        /// <summary>
        /// Read all contours and add them to the collection
        /// </summary>
        /// <param name="section">Section to read</param>
        private void DecodeContours(GeoSection section)
        {
            try
            {
                //Parse Texts Markings to extract texts blocks within colection
                List<GeoSection> LineBlocks = new List<GeoSection>();
                // The scanning is the same as for texts, but a sub-block opens on LIN, CHA, ARC,
                // FIL or CIR and closes on "|~". Its section code is stored trimmed and
                // upper-cased.
                GeoSection CurrentSection = null;
                // Line configuration
                foreach (string CurLine in section.Content)
                {
                    string TrimmedLine = CurLine.Trim();
                    if (TrimmedLine.ToUpper() == "LIN" || TrimmedLine.ToUpper() == "CHA" ||
                        TrimmedLine.ToUpper() == "ARC" || TrimmedLine.ToUpper() == "FIL"
                        || TrimmedLine.ToUpper() == "CIR")
                    {
                        CurrentSection = new GeoSection(TrimmedLine.ToUpper());
                        LineBlocks.Add(CurrentSection);
                    }
                    else if (TrimmedLine == "|~")
                        CurrentSection = null;
                    else if (CurrentSection != null)
                    {
                        CurrentSection.Content.Add(TrimmedLine);
                    }
                }

                List<Entity> ContourEntities = new List<Entity>();
                Color ContourColor = Color.Black;
                string ContourLayerName = "Default";
                //Read first section to determine if open of not
                bool IsClosed = true;
                bool IsKerf = false;
                string LayerType = null;
                // Only the first sub-block's first line sets the style for the whole section. Its
                // first token picks cut (kerf), marking, construction or bending, with marking as
                // the default. A second token of "1" selects the dashed line type.
                if (LineBlocks.Count > 0)
                {
                    string[] split = LineBlocks[0].Content[0].Split(' ');
                    switch (split[0].Trim())
                    {
                        case "1": //Kerf
                            IsKerf = true;
                            CheckColor(PFColorNames.Cut, out ContourColor, out ContourLayerName);
                            break;
                        case "3": //Marking
                            CheckColor(PFColorNames.Marking, out ContourColor, out ContourLayerName);
                            break;
                        case "5": //Construction
                            CheckColor(PFColorNames.Construction, out ContourColor, out ContourLayerName);
                            break;
                        case "4": //Bending
                            CheckColor(PFColorNames.Bending, out ContourColor, out ContourLayerName);
                            break;
                        default: // Marking
                            CheckColor(PFColorNames.Marking, out ContourColor, out ContourLayerName);
                            break;
                    }
                    if (split[1].Trim() == "1") LayerType = DashedLinePatternName;
                }
                foreach (GeoSection currentinwardcontour in LineBlocks)
                {
                    string LineType = currentinwardcontour.SectionCode;
                    string[] split = null;
                    Point3D P1 = null;
                    Point3D P2 = null;
                    Point3D CenterPoint = null;
                    Point3D ThirdPointArc = null;
                    double Radius = 0;
                    int Sens;
                    switch (LineType)
                    {
                        //Line
                        case "LIN":
                        case "CHA":
                            split = currentinwardcontour.Content[1].Split(' ');
                            // The second line of a LIN or CHA block holds the start and end point
                            // numbers. Both points are cloned, so the line never shares a Point3D
                            // with the table.
                            P1 = Points[int.Parse(split[0], NumberStyles.Integer, CultureInfo.InvariantCulture)];
                            P2 = Points[int.Parse(split[1], NumberStyles.Integer, CultureInfo.InvariantCulture)];
                            ContourEntities.Add(new Line((Point3D)P1.Clone(), (Point3D)P2.Clone()));
                            break;
                        //Arc
                        case "ARC":
                        case "FIL":
                            split = currentinwardcontour.Content[1].Split(' ');
                            // The second line of an ARC or FIL block holds the centre, start and
                            // end point numbers. The third line is "1" for one direction; any
                            // other value selects the other direction.
                            CenterPoint = Points[int.Parse(split[0], NumberStyles.Integer, CultureInfo.InvariantCulture)];
                            P1 = Points[int.Parse(split[1], NumberStyles.Integer, CultureInfo.InvariantCulture)];
                            P2 = Points[int.Parse(split[2], NumberStyles.Integer, CultureInfo.InvariantCulture)];
                            //GET SENS
                            if (currentinwardcontour.Content[2] == "1") Sens = 1;
                            else Sens = 0;
                            //Get Third Point to ensure we don't have huge arc
                            Vector3D lineVector = new Vector3D(P2.X - P1.X, P2.Y - P1.Y);
                            // A third point on the arc is needed because an arc through start and
                            // end can take either of two sides. The perpendicular is the chord
                            // direction turned 90 degrees counter-clockwise. For example, with
                            // start (10,0), end (−10,0) and centre (0,0), the perpendicular is
                            // (0,−1). Direction "1" then gives the third point (0,10), and any
                            // other value gives (0,−10).
                            lineVector.Normalize();
                            Vector3D Perpendicular = new Vector3D(-lineVector.Y, lineVector.X);
                            if (Sens != 0)
                                ThirdPointArc = (Point3D)CenterPoint - (CenterPoint.DistanceTo(P1) * Perpendicular);
                            else
                                ThirdPointArc = (Point3D)CenterPoint + (CenterPoint.DistanceTo(P1) * Perpendicular);
                            // Start, third and end points define the arc through three points,
                            // with its radius equal to the centre-to-start distance.
                            ContourEntities.Add(new Arc((Point3D)P1.Clone(),ThirdPointArc,(Point3D)P2.Clone(),false));
                            ThirdPointArc = null;
                            break;
                        //Circle
                        case "CIR":
                            // Once any CIR block appears, IsClosed is false. As a result, none of
                            // the lines or arcs collected from this section are added after the
                            // loop.
                            IsClosed = false;
                            CenterPoint = Points[int.Parse(currentinwardcontour.Content[1], NumberStyles.Integer, CultureInfo.InvariantCulture)];
                            Radius = double.Parse(currentinwardcontour.Content[2], NumberStyles.Any, CultureInfo.InvariantCulture);
                            // Circles are added immediately rather than collected. A circle whose
                            // radius does not exceed FileHeader.Precision is dropped.
                            if (Radius > this.FileHeader.Precision)
                            {
                                AddEntity(new Circle((Point3D)CenterPoint.Clone(), Radius), LayerName: ContourLayerName, Coul: ContourColor);
                                if (!string.IsNullOrEmpty(LayerType))
                                {
                                    // This relies on AddEntity having appended the circle to
                                    // ReadEntities, so the dashed line type can be set on that
                                    // last entity.
                                    Entity lastEntity = ReadEntities.Last();
                                    lastEntity.LineTypeMethod = colorMethodType.byEntity;
                                    lastEntity.LineTypeName = LayerType;
                                }
                            }
                            break;
                    }
                }
                //If we read a huge Circle jump next block (and we have only one block
                if (IsClosed && ContourEntities.Count > 0)
                {
                    // A single collected entity is added as it is, without being wrapped in a
                    // composite curve.
                    if (ContourEntities.Count == 1)
                    {
                        AddEntity(ContourEntities[0], LayerName: ContourLayerName, Coul: ContourColor);
                        if (!string.IsNullOrEmpty(LayerType))
                        {
                            Entity lastEntity = ReadEntities.Last();
                            lastEntity.LineTypeMethod = colorMethodType.byEntity;
                            lastEntity.LineTypeName = LayerType;
                        }
                    }
                    else
                    {
                        // Only the entities that implement ICurve are chained, in the order their
                        // blocks appear in the section.
                        CompositeCurve AssembledCurve = new CompositeCurve(ContourEntities.Where(x => x as ICurve != null).Select(x => x as ICurve));
                        // Contours that are not kerf keep their first-block style whether or not
                        // they close. A kerf contour counts as closed when its end lies within
                        // Precision of its start. For example, with Precision 0.01, a gap of 0.5
                        // sends the curve to the open-cut branch.
                        if (!IsKerf || AssembledCurve.StartPoint.DistanceTo(AssembledCurve.EndPoint) < this.FileHeader.Precision)
                        {
                            AddEntity(AssembledCurve, LayerName: ContourLayerName, Coul: ContourColor);
                            if (!string.IsNullOrEmpty(LayerType))
                            {
                                Entity lastEntity = ReadEntities.Last();
                                lastEntity.LineTypeMethod = colorMethodType.byEntity;
                                lastEntity.LineTypeName = LayerType;
                            }
                        }
                        else // so an open contour
                        {
                            //Else it's an open contour
                            CheckColor(PFColorNames.OpenCut, out ContourColor, out ContourLayerName);
                            // The open-cut style and layer replace the kerf style only for this
                            // curve.
                            AddEntity(AssembledCurve, LayerName: ContourLayerName, Coul: ContourColor);
                            if (!string.IsNullOrEmpty(LayerType))
                            {
                                Entity lastEntity = ReadEntities.Last();
                                lastEntity.LineTypeMethod = colorMethodType.byEntity;
                                lastEntity.LineTypeName = LayerType;
                            }
                        }
                    }
                }
            }
            catch { }
        }
        #endregion

        #region Information Texts
        /// <summary>
        /// Add Informations Texts to Entities
        /// </summary>
        private void AddInfoTexts()
        {
            //TextInfos dictionnaries
            Dictionary<string, string> ls = new Dictionary<string, string>();
            //Customer info
            if (!string.IsNullOrEmpty(TechHeader.Customer))
                ls.Add("CUST", TechHeader.Customer);
            //Qty Info
            if (GeoParameters.ContainsKey("TEILANZAHL"))
                ls.Add("QTY", GeoParameters["TEILANZAHL"]);
            //Part ID
            if (!string.IsNullOrEmpty(TechHeader.PartID))
                ls.Add("IDPART", TechHeader.PartID);
            //Drawing Comment
            if (!string.IsNullOrEmpty(TechHeader.Comment))
                ls.Add("DRAWINGCOMMENT", TechHeader.Comment);
            //Drawn By
            if (!string.IsNullOrEmpty(TechHeader.DrawnBy))
                ls.Add("PROGRAMMER", TechHeader.DrawnBy);
            //Mini Nesting
            if (!string.IsNullOrEmpty(TechHeader.MiniNesting))
                ls.Add("MINIIMB", TechHeader.MiniNesting);
            //Symetry
            ls.Add("SYM", IxreZa.IxreZa.DefaultSettings.GetText(248));
            //Rotation
            switch (TechHeader.Rotation)
            {
                // Rotation code 0 uses text 249 and code 2 uses text 4311 followed by a degree
                // sign. Code 1 and any other value use text 248, the same text always used for
                // "SYM".
                case 0:
                    ls.Add("ROT", IxreZa.IxreZa.DefaultSettings.GetText(249));
                    break;
                case 1:
                default:
                    ls.Add("ROT", IxreZa.IxreZa.DefaultSettings.GetText(248));
                    break;
                case 2:
                    ls.Add("ROT", IxreZa.IxreZa.DefaultSettings.GetText(4311) + "°");
                    break;
            }
            //Material
            if (GeoParameters.ContainsKey("WERKSTOFF"))
            {
                // "MAT" is added only when the caller's mapping contains the code. "MATTYP" is
                // added whenever the parameter exists.
                if (MaterialTypeToMaterial != null && MaterialTypeToMaterial.ContainsKey(GeoParameters["WERKSTOFF"]))
                {
                    ls.Add("MAT", MaterialTypeToMaterial[GeoParameters["WERKSTOFF"]]);
                }
                ls.Add("MATTYP", GeoParameters["WERKSTOFF"]);
            }
            if (TechHeader.Thickness > 0)
                ls.Add("THK", TechHeader.Thickness.ToString("###0.##"));
            if (!string.IsNullOrEmpty(TechHeader.Machine))
                ls.Add("MACH", TechHeader.Machine);



            //Deterine text size
            double TextSize = 0.015 * Math.Sqrt(FileHeader.SizeX * FileHeader.SizeX + FileHeader.SizeY * FileHeader.SizeY);
            Point3D origin = new Point3D(FileHeader.SizeX + 1.5 * TextSize, 0);

            //Insert Texts
            ReaderInfoTextManager.InsertTexts(this, origin, TextSize, ls);
        }


        #endregion
        #endregion
        #endregion

        #region Utilities

        #region AddEntity
        /// <summary>
        /// Set proper color and layer
        /// </summary>
        /// <param name="ColorName">Color name to apply</param>
        ///  <param name="ColorToApply">Color to apply to draw entity</param>
        ///  <param name="LayerName">Name of the Layer to apply</param>
        private void CheckColor(PFColorNames ColorName, out Color ColorToApply, out string LayerName)
        {
            // The starting value is always replaced in the switch. The cases read Styles entries
            // up to index 16, so Styles needs at least 17 entries when bending is requested.
            DrawingStyle styletoapply = Styles[0];
            ColorToApply = Color.Black;
            // DefaultStyle is used only for kinds the switch does not list, which here means
            // Comment and Piercing. It uses ACI colour 7, line pattern 0 and the name from
            // settings text 1131.
            DrawingStyle DefaultStyle = new DrawingStyle()
            {
                ACADColorIndex = 7,
                LinePatternIndex = 0,
                Name = IxreZa.IxreZa.DefaultSettings.GetText(1131)
            };
            switch (ColorName)
            {
                case PFColorNames.Marking:
                    styletoapply = Styles[3];
                    break;
                case PFColorNames.Bending:
                    styletoapply = Styles[16];
                    break;
                case PFColorNames.Milling:
                    styletoapply = Styles[15];
                    break;
                case PFColorNames.CounterSink:
                    styletoapply = Styles[15];
                    break;
                case PFColorNames.Tapping:
                    styletoapply = Styles[13];
                    break;
                case PFColorNames.Cut:
                    styletoapply = Styles[0];
                    break;
                case PFColorNames.Construction:
                    styletoapply = Styles[1];
                    break;
                case PFColorNames.OpenCut:
                    styletoapply = Styles[2];
                    break;
                default:
                    styletoapply = DefaultStyle;
                    break;
            }
            // The style name doubles as the layer name. The layer is created with the style's
            // colour the first time that name is seen, and reused after that.
            LayerName = styletoapply.Name;
            ColorToApply = ColorMgr.GetColorFromACI(styletoapply.ACADColorIndex);
            if (!Layers.Contains(LayerName))
                Layers.Add(new Layer(LayerName, ColorToApply));

        }

        /// <summary>
        /// Get Converted Text Alignment from Geo file
        /// </summary>
        /// <param name="GeoAlignment">Geo Alignment</param>
        /// <returns>PF Alignment</returns>
        private Text.alignmentType CheckTextAlignment(string GeoAlignment)
        {
            // Every branch of the switch overwrites this initial value. An unknown or missing code
            // therefore yields MiddleLeft, never BaselineLeft.
            Text.alignmentType PFAlignment = Text.alignmentType.BaselineLeft;
            switch (GeoAlignment)
            {
                // The GEO alignment codes map to Eyeshot alignments: 9, 17 and 33 give the top
                // row, 18 and 34 the middle row, and 12, 20 and 36 the bottom row.
                case "9":
                    PFAlignment = Text.alignmentType.TopLeft;
                    break;
                case "12":
                    PFAlignment = Text.alignmentType.BottomLeft;
                    break;
                case "17":
                    PFAlignment = Text.alignmentType.TopCenter;
                    break;
                case "18":
                    PFAlignment = Text.alignmentType.MiddleCenter;
                    break;
                case "20":
                    PFAlignment = Text.alignmentType.BottomCenter;
                    break;
                case "33":
                    PFAlignment = Text.alignmentType.TopRight;
                    break;
                case "34":
                    PFAlignment = Text.alignmentType.MiddleRight;
                    break;
                case "36":
                    PFAlignment = Text.alignmentType.BottomRight;
                    break;
                default:
                    PFAlignment = Text.alignmentType.MiddleLeft;
                    break;
            }
            return PFAlignment;
        }
        #endregion

        #endregion
    }
}
