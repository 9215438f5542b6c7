/*
 * Reads a GEO text file as a background job and turns it into drawing entities, header data and a
 * parameter table. LoadGeo first splits the file into sections: a line starting with "#~" opens
 * one, "##~~" closes it, and lines outside a section are dropped. DecodeBlocks then hands each
 * section, in file order, to a decoder chosen by its code. Those decoders fill FileHeader,
 * TechHeader, PartHeader, GeoParameters and the Points table, and add lines, arcs, circles,
 * composite contours and texts on layers picked by CheckColor. Contour and marking sections look
 * up Points by index, so a points section has to come before them in the file. Finally
 * AddInfoTexts writes the header and parameter values as info texts to the right of the part.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using log4net;
using IxreZa;
using DraleRix;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using UnfoldSettings;
using LineType = devDept.Eyeshot.LineType;

namespace UnfoldFileFormat.Readers
{
    /// <summary>
    /// Lecteur de fichiers GEO
    /// </summary>
    public class ReadGeo : LUFReaderAsync
    {
        /// <summary>
        /// Logger for entry and exit traces and for the warning written when a contour section is
        /// skipped.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Set to "SmallStipples" in LoadGeo. DecodeContours gives this line type to the entities
        /// of contour sections whose dash flag is "1".
        /// </summary>
        private string DashedLinePatternName;
        /// <summary>
        /// Liste des blocs principaux du fichier
        /// </summary>
        List<GeoSection> GeoBlocks;
        /// <summary>
        /// Liste des définitions des couleurs utilisées
        /// </summary>
        private enum PFColorNames
        {
            /// <summary>
            /// Explicit values for the display categories. CheckColor maps Cut, Marking, Bending,
            /// Milling, CounterSink, Tapping, Construction and OpenCut to entries of Styles.
            /// Piercing and Comment have no case there, so they fall to its built-in default style.
            /// </summary>
            Cut = 0,
            Marking = 1,
            Bending = 2,
            Milling = 3,
            Piercing = 4,
            Tapping = 5,
            CounterSink = 6,
            Comment = 7,
            OpenCut = 8,
            Construction = 9,
        }
        /// <summary>
        /// Bloc principal du fichier Geo
        /// </summary>
        class GeoSection
        {
            /// <summary>
            /// Used both for top-level file sections and for the TXT/PKT and LIN/CHA/ARC/FIL/CIR
            /// sub-blocks cut out of them. The content list starts empty and is filled line by line
            /// by whoever is splitting.
            /// </summary>
            public GeoSection(string Code)
            {
                SectionCode = Code;
                Content = new List<string>();
            }
            /// <summary>
            /// For top-level sections this is the text after "#~", for example "31" from a "#~31"
            /// line. For sub-blocks it is the upper-cased keyword.
            /// </summary>
            public string SectionCode { get; set; }

            /// <summary>
            /// Holds the trimmed lines of the block in file order. Decoders index into it by
            /// position, so a line's meaning depends on where it sits.
            /// </summary>
            public List<string> Content { get; set; }
        }
        /// <summary>
        /// Entête du fichier
        /// </summary>
        public class GeoFileHeader
        {

            /// <summary>
            /// First line of section "1", kept as read.
            /// </summary>
            public string GeoVersion { get; set; }

            public int Revision { get; set; }

            public string Date { get; set; }

            /// <summary>
            /// SizeX and SizeY come from the fifth header line, read as two numbers separated by a
            /// space. AddInfoTexts uses them to size and place the info texts.
            /// </summary>
            public double SizeX { get; set; }

            public double SizeY { get; set; }

            public double Surface { get; set; }

            /// <summary>
            /// True unless the seventh header line exists and is something other than "1".
            /// </summary>
            public bool IsUnitMetric { get; set; }

            /// <summary>
            /// Eighth header line. DecodeContours uses it as the minimum circle radius and as the
            /// largest gap allowed between the ends of a closed cut contour. It stays 0 when
            /// absent.
            /// </summary>
            public double Precision { get; set; }

        }
        /// <summary>
        /// Entête de pièce
        /// </summary>
        public class GeoTechHeader
        {
            public string PartID { get; set; }

            public string Comment { get; set; }

            public string Customer { get; set; }

            public string DrawnBy { get; set; }

            public string OrderID { get; set; }

            public string MaterialCode { get; set; }

            /// <summary>
            /// From the seventh line of section "11". AddInfoTexts writes it only when it is
            /// greater than zero.
            /// </summary>
            public double Thickness { get; set; }

            public string Machine { get; set; }

            /// <summary>
            /// From the eleventh line of section "11". AddInfoTexts chooses the ROT text from it:
            /// 0, 2, or anything else.
            /// </summary>
            public int Rotation { get; set; }

            public string MiniNesting { get; set; }
        }
        /// <summary>
        /// Entête de pièce
        /// </summary>
        public class GeoPartHeader
        {
            public string PartID { get; set; }

            public string Technology { get; set; }

            /// <summary>
            /// BoxSize and Reference get only X and Y from the file. Z stays 0.
            /// </summary>
            public Point3D BoxSize { get; set; }

            public Point3D Reference { get; set; }

            public double Surface { get; set; }

        }

        public GeoFileHeader FileHeader { get; private set; }

        public GeoTechHeader TechHeader { get; private set; }

        public GeoPartHeader PartHeader { get; private set; }

        /// <summary>
        /// Filled from section "30" lines of the form key@value. AddInfoTexts reads the TEILANZAHL
        /// and WERKSTOFF keys from it.
        /// </summary>
        public Dictionary<string, string> GeoParameters { get; private set; }

        /// <summary>
        /// Point table keyed by the index given in section "31". Contour and marking sections refer
        /// to points only through these keys.
        /// </summary>
        public Dictionary<int, Point3D> Points { get; private set; }

        /// <summary>
        /// Optional lookup from the WERKSTOFF parameter to another material text. It is null after
        /// construction, and while it is null AddInfoTexts writes MATTYP but no MAT entry.
        /// </summary>
        public Dictionary<string, string> MaterialTypeToMaterial { get; set; }

        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="FilePath"></param>
        public ReadGeo(string FilePath) : base(FilePath)
        {
            UnfoldSettings.LogCustomManager.WriteLog(string.Format("Create new Geo reader for {0}", FilePath),true);
            // Stays null until a caller assigns it, which must happen before the load runs for the
            // MAT info text to appear.
            this.MaterialTypeToMaterial = null;
        }

        /// <summary>
        /// Exécute les opérations d'initialisation.
        /// </summary>
        protected override void Initialize()
        {
            log.Debug("Initialize Enter");
            // The base class is initialized first, then every collection and header this reader
            // fills is replaced with a fresh one. LoadGeo and the decoders write into these
            // without null checks.
            base.Initialize();
            
            this.GeoBlocks = new List<GeoSection>();

            this.FileHeader = new GeoFileHeader();
            this.TechHeader = new GeoTechHeader();
            this.PartHeader = new GeoPartHeader();
            this.GeoParameters = new Dictionary<string, string>();
            this.Points = new Dictionary<int, Point3D>();
            log.Debug("Initialize Exit");
        }

        /// <summary>
        /// Méthode renvoyant un résultat opur le travail en tache de fond
        /// </summary>
        /// <param name="worker">Le processeur en tache de fond</param>
        /// <param name="doWorkEventArgs">The <see cref="T:System.ComponentModel.DoWorkEventArgs" /> instance containing the event data. </param>
        /// <remarks>
        ///   <para>Le travail doit être annulée si la propriété <see cref="P:System.ComponentModel.BackgroundWorker.CancellationPending" /> se vérifie</para>
        /// </remarks>
        protected override void PFDoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            log.Debug("Geo reader PFDoWork Enter");
            // The job result is true by default and becomes false only when LoadGeo returns false.
            // In the code shown that happens only when the file does not exist.
            doWorkEventArgs.Result = true as object;
            if (!this.LoadGeo(base.FileName))
            {
                doWorkEventArgs.Result = false as object;
            }
            log.Debug("Geo reader PFDoWork Exit");
        }

        /// <summary>
        /// Charge le fichier Geo
        /// </summary>
        /// <param name="FilePath">Chemin d'accès du fichier</param>
        /// <returns>Vrai si ok</returns>
        private bool LoadGeo(string FilePath)
        {
            log.Debug(string.Format("LoadGeo Enter for file:{0}", FilePath));
            bool load = false;
            // Layer "0" and the dashed line type are registered before the existence check, so
            // they are added even when the file is missing.
            this.Layers.Add("0", ColorMgr.GetColorFromACI(7));

            // Pour le tracé des traits pointillés: tranche de pointillés
            float[] linePatLat = new float[] { 0f, 2f, 0f, -2f };
            // Adds the "SmallStipples" line type only if it is not already in LineTypes, so
            // repeated loads do not register it twice.
            LineType smallStippled = new LineType("SmallStipples", linePatLat);
            if (!this.LineTypes.Contains(smallStippled))
            {
                this.LineTypes.Add(smallStippled);
            }
            this.DashedLinePatternName = "SmallStipples";


            // A missing file returns false before any progress is reported or any section is read.
            if (!File.Exists(FilePath))
            { return load; }

            // Points at the Content list of the open section, or is null between sections. Lines
            // are stored only while it is set.
            List<string> currentContent = null;
            this.ReadProgess(0, this.ParsingFileText);
            int i = 0;
            // Lecture du fichier et découpage en bloc
            using (StreamReader sr = new StreamReader(FilePath,Encoding.Default))
            {
                while(!sr.EndOfStream)
                {
                    String line = sr.ReadLine();
                    i++;
                    string text = line.Trim();
                    // Lines are trimmed first. "#~31" opens a section with code "31", and any
                    // lines before the next marker are appended to it. A "##~~" line does not
                    // start with "#~", so it reaches the next test and closes the section.
                    if (text.StartsWith("#~"))
                    {
                        this.GeoBlocks.Add(new GeoSection(text.Substring(2)));
                        currentContent = this.GeoBlocks.Last<GeoSection>().Content;
                    }
                    else if (text == "##~~")
                    {
                        // Lines that follow "##~~" and come before the next "#~" line are dropped.
                        currentContent = null;
                    }
                    else if (currentContent != null)
                    {
                        currentContent.Add(text);
                    }
                }
                sr.Close();
            }

            // Décodage des blocs
            this.ReadProgess(50.0, this.LoadingEntitiesText);
            log.Debug("Decode blocks");
            // Decoding runs only after the whole file is split. Sections are decoded in file
            // order, so Points contains only what earlier sections defined.
            this.DecodeBlocks();
            this.ReadProgess(90.0, this.LoadingEntitiesText);
            log.Debug("Add informations");
            // Runs last because it reads the headers and GeoParameters that DecodeBlocks has just
            // filled.
            this.AddInfoTexts();
            load = true;
            return load;
        }

        /// <summary>
        /// Same steps as LoadGeo, except that all lines are read into memory first and progress is
        /// reported after every line using the total line count.
        /// </summary>
        private bool LoadGeoOLD(string FilePath)
        {
            log.Debug(string.Format("LoadGeo Enter for file:{0}", FilePath));
            bool load = false;
            this.Layers.Add("0", ColorMgr.GetColorFromACI(7));

            // Pour le tracé des traits pointillés: tranche de pointillés
            float[] linePatLat = new float[] { 0f, 2f, 0f, -2f };
            LineType smallStippled = new LineType("SmallStipples", linePatLat);
            if (!this.LineTypes.Contains(smallStippled))
            {
                this.LineTypes.Add(smallStippled);
            }
            this.DashedLinePatternName = "SmallStipples";


            if (!File.Exists(FilePath))
            { return load; }

            //Lecture du fichier et découpage en bloc
            List<string> allLines = File.ReadAllLines(FilePath, Encoding.Default).ToList<string>();
            List<string> currentContent = null;
            this.ReadProgess(0, this.ParsingFileText);
            int num = 0;
            foreach (string line in allLines)
            {
                num++;
                string text = line.Trim();
                if (text.StartsWith("#~"))
                {
                    this.GeoBlocks.Add(new GeoSection(text.Substring(2)));
                    currentContent = this.GeoBlocks.Last<GeoSection>().Content;
                }
                else if (text == "##~~")
                {
                    currentContent = null;
                }
                else if (currentContent != null)
                {
                    currentContent.Add(text);
                }
                // Progress here is the number of lines processed against the total count of the
                // list.
                base.UpdateProgress(num, allLines.Count<string>(), this.ParsingFileText, base.CurrentWorker);
            }

            // Décodage des blocs
            this.ReadProgess(50.0, this.LoadingEntitiesText);
            log.Debug("Decode blocks");
            this.DecodeBlocks();
            this.ReadProgess(90.0, this.LoadingEntitiesText);
            log.Debug("Add informations");
            this.AddInfoTexts();
            load = true;
            return load;
        }

        /// <summary>
        /// Décdage des blocs du fichier
        /// </summary>
        private void DecodeBlocks()
        {
            // Sections with codes other than 1, 11, 3, 30, 31, 32, 331 and 371 are ignored. A code
            // that repeats is decoded again: a later "31" block replaces Points, and a later
            // header section overwrites the fields it reaches.
            foreach (GeoSection item in GeoBlocks)
            {
                switch (item.SectionCode)
                {
                    case "1":
                        this.DecodeFileHeader(item);
                        break;
                    case "11":
                        this.DecodeTechHeader(item);
                        break;
                    case "3":
                        this.DecodePartHeader(item);
                        break;
                    case "30":
                        this.DecodeTechDictionary(item);
                        break;
                    case "31":
                        this.DecodePoints(item);
                        break;
                    case "32":
                        this.DecodeMarkingAndText(item);
                        break;
                    case "331":
                    case "371":
                        this.DecodeContours(item);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Décodage du bloc header
        /// </summary>
        /// <param name="section">Le bloc à décoder</param>
        private void DecodeFileHeader(GeoSection section)
        {
            try
            {
                // Each field is read only if its line exists, so a short header leaves the later
                // fields at their defaults. The fourth line is never read.
                if (section.Content.Count >= 1)
                {
                    this.FileHeader.GeoVersion = section.Content[0];
                }
                if (section.Content.Count >= 2)
                {
                    this.FileHeader.Revision = (int)int.Parse(section.Content[1], NumberStyles.Integer, CultureInfo.InvariantCulture);
                }
                if (section.Content.Count >= 3)
                {
                    this.FileHeader.Date = section.Content[2];
                }
                // Line five holds "x y". If any parse in this block throws, the catch ends the
                // header there and the later fields keep their defaults.
                if (section.Content.Count >= 5)
                {
                    string[] s = section.Content[4].Split(new char[]
                    {
                        ' '
                    });
                    this.FileHeader.SizeX = (double)double.Parse(s[0], NumberStyles.Any, CultureInfo.InvariantCulture);
                    this.FileHeader.SizeY = (double)double.Parse(s[1], NumberStyles.Any, CultureInfo.InvariantCulture);
                }
                if (section.Content.Count >= 6)
                {
                    this.FileHeader.Surface = (double)double.Parse(section.Content[5], NumberStyles.Any, CultureInfo.InvariantCulture);
                }
                // Metric is assumed unless a seventh line exists and differs from "1". A header
                // with fewer than seven lines stays metric.
                this.FileHeader.IsUnitMetric = true;
                if (section.Content.Count >= 7 && section.Content[6].Trim() != "1")
                {
                    this.FileHeader.IsUnitMetric = false;
                }
                if (section.Content.Count >= 8)
                {
                    this.FileHeader.Precision = (double)double.Parse(section.Content[7], NumberStyles.Any, CultureInfo.InvariantCulture);
                }
            }
            catch
            {
                // OSEF
            }
        }

        /// <summary>
        /// Décodage bloc Part Header 
        /// </summary>
        /// <param name="section">Bloc à décoder</param>
        private void DecodePartHeader(GeoSection section)
        {
            try
            {
                this.PartHeader.PartID = section.Content[0];
                this.PartHeader.Technology = section.Content[1];
                // BoxSize and Reference are set to fresh zero points before the file values are
                // parsed, so a failed parse leaves zeros rather than values from an earlier
                // section.
                this.PartHeader.BoxSize = new Point3D(0, 0, 0);
                this.PartHeader.Surface = 0;
                this.PartHeader.Reference = new Point3D(0, 0, 0);
                // Line ten holds "width height". Only the first two space-separated values are
                // used.
                String[] t = section.Content[9].Split(new char[] { ' ' });
                this.PartHeader.BoxSize.X = (double)double.Parse(t[0], NumberStyles.Any, CultureInfo.InvariantCulture);
                this.PartHeader.BoxSize.Y = (double)double.Parse(t[1], NumberStyles.Any, CultureInfo.InvariantCulture);
                t = section.Content[10].Split(new char[] { ' ' });
                this.PartHeader.Reference.X = (double)double.Parse(t[0], NumberStyles.Any, CultureInfo.InvariantCulture);
                this.PartHeader.Reference.Y = (double)double.Parse(t[1], NumberStyles.Any, CultureInfo.InvariantCulture);
                this.PartHeader.Surface = (double)double.Parse(section.Content[11], NumberStyles.Any, CultureInfo.InvariantCulture);
            }
            catch { }
        }

        /// <summary>
        /// Décodage bloc Points
        /// </summary>
        /// <param name="section">Bloc à décoder</param>
        private void DecodePoints(GeoSection section)
        {
            // Each "31" section replaces the whole point table. A contour that refers to an index
            // from an earlier points section will therefore not find it.
            this.Points.Clear();
            // Points come in groups of four lines. Only the second line (the index) and the third
            // ("x y") of each group are read. For example, a third line of "10.5 20" stored under
            // index 7 becomes Points[7] = (10.5, 20, 0).
            for (int i = 0; i < section.Content.Count; i = i + 4)
            {
                Int32 pointIndex = int.Parse(section.Content[i + 1], NumberStyles.Integer, CultureInfo.InvariantCulture);
                Point3D pt = new Point3D(0, 0, 0);
                string[] t = section.Content[i + 2].Split(new char[] { ' ' });
                pt.X = (double)double.Parse(t[0], NumberStyles.Any, CultureInfo.InvariantCulture);
                pt.Y = (double)double.Parse(t[1], NumberStyles.Any, CultureInfo.InvariantCulture);
                // Dictionary.Add throws on a repeated index. This method has no catch, so that
                // exception, like a parse failure, leaves this method.
                this.Points.Add(pointIndex, pt);
            }
        }

        /// <summary>
        /// Décodage bloc lignes de marquage, texte ou point de marquages
        /// </summary>
        /// <param name="section">Bloc à décoder</param>
        private void DecodeMarkingAndText(GeoSection section)
        {
            try
            {
                // Extraction des sous blocs
                List<GeoSection> markings = new List<GeoSection>();
                // Set while a TXT or PKT sub-block is open. "|~" closes it, and lines outside a
                // sub-block are ignored.
                GeoSection currentMarking = null;
                foreach (string line in section.Content)
                {
                    string t = line.Trim();
                    // The keywords are matched without regard to case. The upper-cased text
                    // becomes the sub-block code that the TXT/PKT branches below compare against.
                    if (t.ToUpper() == "TXT" || t.ToUpper() == "PKT")
                    {
                        currentMarking = new GeoSection(line.ToUpper());
                        markings.Add(currentMarking);
                    }
                    else if (t == "|~")
                    {
                        currentMarking = null;
                    }
                    else if (currentMarking != null)
                    {
                        currentMarking.Content.Add(t);
                    }
                }
                // Each sub-block has its own try, so a sub-block that fails to parse or refers to
                // an unknown point is skipped and the rest are still drawn.
                foreach (GeoSection textElement in markings)
                {
                    try
                    {
                        Color layerColor = Color.Black;
                        string ColorName = "Default";
                        string[] types = null;
                        // The first token of the first line picks the style: "3" gives Marking,
                        // "5" gives Tapping, and any other value gives Comment.
                        types = textElement.Content[0].Split(new char[] { ' ' });
                        switch (types[0])
                        {
                            case "3":
                                CheckColor(PFColorNames.Marking, out layerColor, out ColorName);
                                break;
                            case "5":
                                CheckColor(PFColorNames.Tapping, out layerColor, out ColorName);
                                break;
                            default:
                                CheckColor(PFColorNames.Comment, out layerColor, out ColorName);
                                break;
                        }
                        // The second line is a key into Points. If the key is missing, the lookup
                        // throws and only this sub-block is dropped.
                        Point3D ptInsert = this.Points[int.Parse(textElement.Content[1], NumberStyles.Integer, CultureInfo.InvariantCulture)];
                        if (textElement.SectionCode == "TXT")
                        {
                            double charHeight = 10;
                            double scaleFactor = 1;
                            double Angle = 0;
                            int nbLines = 0;
                            List<string> textLines = new List<string>();
                            // Third line: character height, then scale factor.
                            types = textElement.Content[2].Split(new char[] { ' ' });
                            // Hauteur caractère
                            charHeight = (double)double.Parse(types[0], NumberStyles.Any, CultureInfo.InvariantCulture);
                            //Coefficient échelle
                            scaleFactor = (double)double.Parse(types[1], NumberStyles.Any, CultureInfo.InvariantCulture);
                            // Fourth line: only the second token is read, as the angle in degrees.
                            types = textElement.Content[3].Split(new char[] { ' ' });
                            // Angle en degrées
                            Angle = (double)double.Parse(types[1], NumberStyles.Any, CultureInfo.InvariantCulture);
                            // Fifth line: the first token is the alignment code and the third is
                            // the number of text lines that follow.
                            types = textElement.Content[4].Split(new char[] { ' ' });
                            //Alignement
                            Text.alignmentType alignment = CheckTextAlignment(types[0]);
                            // Nombre de ligne de texte
                            nbLines = int.Parse(types[2], NumberStyles.Integer, CultureInfo.InvariantCulture);
                            // Text lines start at the sixth line of the sub-block. If the count is
                            // larger than the lines present, the indexing throws and the sub-block
                            // is skipped.
                            for (int i = 5; i < 5 + nbLines; i++)
                            {
                                textLines.Add(textElement.Content[i]);
                            }
                            // The style's name is passed as the layer name, which CheckColor has
                            // already registered.
                            this.AddText(ptInsert, charHeight, scaleFactor, Angle, alignment, textLines, layerColor, ColorName);
                        }
                        if (textElement.SectionCode == "PKT")
                        {
                            // A PKT sub-block is drawn as a circle with a fixed radius around the
                            // referenced point.
                            Circle ptForMarking = new Circle((ptInsert.Clone() as Point3D), 14.2 / 1000);
                            this.AddEntity(ptForMarking, ColorName, layerColor);
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }

        /// <summary>
        /// Décodage des contours (intérieur et extérieur) de pièces
        /// </summary>
        /// <param name="section">Le bloc à décoder</param>
        private void DecodeContours(GeoSection section)
        {
            try
            {
                // Extraction des sous blocs
                List<GeoSection> contours = new List<GeoSection>();
                // Cuts the section into LIN, CHA, ARC, FIL and CIR sub-blocks, matching the
                // keywords without regard to case. "|~" closes the current one.
                GeoSection currentContour = null;
                foreach (string line in section.Content)
                {
                    string t = line.Trim();
                    // Lines that come before the first keyword, or between "|~" and the next
                    // keyword, are not kept.
                    if (t.ToUpper() == "LIN" || t.ToUpper() == "CHA" || t.ToUpper() == "ARC" || t.ToUpper() == "FIL" || t.ToUpper()=="CIR")
                    {
                        currentContour = new GeoSection(t.ToUpper());
                        contours.Add(currentContour);
                    }
                    else if (t == "|~")
                    {
                        currentContour = null;
                    }
                    else if(currentContour != null)
                    {
                        currentContour.Content.Add(t);
                    }
                }

                // Collects the lines and arcs that are chained into one contour at the end.
                // Circles are added directly and never go into this list.
                List<Entity> entList = new List<Entity>(); // Liste des éléménts à former en un contour de découpe
                Color layerColor = Color.Black;
                string ColorName = "Default";
                // Starts true and becomes false as soon as a CIR sub-block appears. From then on
                // none of the collected lines and arcs of this section are added.
                bool continous = true; // Variable firgurant si le contour est ouvert ou non
                bool isClosed = false;
                string lineTypeName = null;
                // The style and the dash flag are read once, from the first line of the first
                // sub-block, and apply to every element in the section. Type "1" also marks the
                // contour as one that must be closed.
                if (contours.Count > 0) // Détermine le type du contour
                {
                    string[] types = null;
                    types = contours[0].Content[0].Split(new char[] { ' ' });
                    switch (types[0].Trim())
                    {
                        case "1":
                            isClosed = true;
                            CheckColor(PFColorNames.Cut, out layerColor, out ColorName);
                            break;
                        case "3":
                            CheckColor(PFColorNames.Marking, out layerColor, out ColorName); 
                            break;
                        case "4":
                            CheckColor(PFColorNames.Bending, out layerColor, out ColorName);
                            break;
                        case "5":
                            CheckColor(PFColorNames.Construction, out layerColor, out ColorName);
                            break;
                        default:
                            CheckColor(PFColorNames.Marking, out layerColor, out ColorName);
                            break;
                    }

                    // A second token of "1" gives the section the dashed line type. If the first
                    // line has only one token, this access throws and the whole section goes to
                    // the catch below.
                    if (types[1].Trim() == "1")
                    {
                        lineTypeName = DashedLinePatternName;

                    }
                }

               
                foreach (GeoSection contourSection in contours)
                {
                    string bloc = contourSection.SectionCode;
                    string[] line1 = null;
                    Point3D ptBeg=null, ptEnd=null, ptCenter = null,ptArc=null;
                    double radius = 0;
                    switch (bloc)
                    {
                        case "LIN":
                        case "CHA":
                            // The second line holds the begin and end point indices. The first
                            // line of each sub-block is read only for the first sub-block, where
                            // it gives the type.
                            line1 = contourSection.Content[1].Split(new char[] { ' ' });
                            ptBeg = this.Points[int.Parse(line1[0], NumberStyles.Integer, CultureInfo.InvariantCulture)];
                            ptEnd = this.Points[int.Parse(line1[1], NumberStyles.Integer, CultureInfo.InvariantCulture)];
                            entList.Add(new Line((ptBeg.Clone() as Point3D), (ptEnd.Clone() as Point3D)));
                            break;
                        case "ARC":
                        case "FIL":
                            // The second line holds the center, begin and end point indices. The
                            // third line is "1" for an anticlockwise arc.
                            line1 = contourSection.Content[1].Split(new char[] { ' ' });
                            ptCenter = this.Points[int.Parse(line1[0], NumberStyles.Integer, CultureInfo.InvariantCulture)];
                            ptBeg = this.Points[int.Parse(line1[1], NumberStyles.Integer, CultureInfo.InvariantCulture)];
                            ptEnd = this.Points[int.Parse(line1[2], NumberStyles.Integer, CultureInfo.InvariantCulture)];
                            // Il faut déterminer un point intermédiaire sur l'arc
                            bool anticlockwise =false;
                            // The comparison is exact, so any value other than "1" means
                            // clockwise.
                            if(contourSection.Content[2]=="1")
                            {
                                anticlockwise = true;
                            }
                            // If begin and end are farther apart than the tolerance, this is an
                            // arc. If they coincide, it is a full circle around the center.
                            if(ptBeg.DistanceTo(ptEnd)>UserMode._dTolerance) // Cas normal d'un arc de rayon non nul
                            {
                                // The arc is built from three points, so a middle point is found.
                                // It lies on the circle, on the line through the center
                                // perpendicular to the begin–end chord. Example: center (0,0),
                                // begin (1,0), end (-1,0) gives a chord direction of (-1,0) and a
                                // perpendicular of (0,-1). Anticlockwise gives (0,1), the upper
                                // half; clockwise gives (0,-1).
                                Vector3D vtBA = new Vector3D(ptEnd.X - ptBeg.X, ptEnd.Y - ptBeg.Y, 0);
                                vtBA.Normalize();
                                // The chord direction is turned by +90 degrees. The rotation sense
                                // of the arc then decides whether this perpendicular is subtracted
                                // from the center or added to it.
                                Vector3D normV = new Vector3D(-vtBA.Y, vtBA.X, 0);
                                if(anticlockwise)
                                {
                                    ptArc = ptCenter - (ptCenter.DistanceTo(ptBeg)) * normV;
                                }
                                else
                                {
                                    ptArc = ptCenter + (ptCenter.DistanceTo(ptBeg)) * normV;
                                }
                                // The radius used for the middle point is the center-to-begin
                                // distance, so the three points lie on the same circle when the
                                // end point is at the same distance.
                                entList.Add(new Arc((ptBeg.Clone() as Point3D), ptArc, (ptEnd.Clone() as Point3D), false));
                                ptArc = null;
                            }
                            else
                            {
                                // A closed arc becomes a standalone circle. It is not part of the
                                // chain, and it is dropped if its radius is not above
                                // FileHeader.Precision. For example, with precision 0 any radius
                                // above zero is drawn.
                                radius = ptCenter.DistanceTo(ptBeg);
                                if (radius > this.FileHeader.Precision)
                                {
                                    
                                    this.AddEntity(new Circle((ptCenter.Clone() as Point3D), radius), ColorName, layerColor);
                                    if (!string.IsNullOrEmpty(lineTypeName))
                                    {
                                        Entity cir;
                                        // Takes the last entry of ReadEntities, expected to be the
                                        // circle just added, to give it the dashed line type.
                                        cir = this.ReadEntities.Last<Entity>();
                                        cir.LineTypeMethod = colorMethodType.byEntity;
                                        cir.LineTypeName = lineTypeName;
                                    }
                                }
                            }
                            break;
                        case "CIR":
                            // The center is a point index on the second line and the radius is a
                            // plain number on the third.
                            continous = false;
                            ptCenter = this.Points[int.Parse(contourSection.Content[1], NumberStyles.Integer, CultureInfo.InvariantCulture)];
                            radius = (double)double.Parse(contourSection.Content[2], NumberStyles.Any, CultureInfo.InvariantCulture);
                            // Circles at or below FileHeader.Precision are skipped. The flag above
                            // is cleared even when the circle itself is skipped.
                            if (radius > this.FileHeader.Precision)
                            {
                                this.AddEntity(new Circle((ptCenter.Clone() as Point3D), radius), ColorName, layerColor);
                                if (!string.IsNullOrEmpty(lineTypeName))
                                {
                                    Entity cir;
                                    cir = this.ReadEntities.Last<Entity>();
                                    cir.LineTypeMethod = colorMethodType.byEntity;
                                    cir.LineTypeName = lineTypeName;
                                }
                            }
                            break;
                        default: break;
                    }
                }

                // Nothing from the chain is added when the section held a CIR sub-block or when no
                // line or arc was collected.
                if(continous && entList.Count>0)
                {
                    // A single element is added as it is, without a composite curve and without
                    // any closure check.
                    if(entList.Count==1)
                    {
                        this.AddEntity(entList[0], ColorName, layerColor);
                        if (!string.IsNullOrEmpty(lineTypeName))
                        {
                            Entity cnt;
                            cnt = this.ReadEntities.Last<Entity>();
                            cnt.LineTypeMethod = colorMethodType.byEntity;
                            cnt.LineTypeName = lineTypeName;
                        }
                    }
                    else
                    {
                        // Several elements are joined in sub-block order into one composite curve,
                        // so the file has to list them end to end.
                        CompositeCurve newContour = new CompositeCurve(from x in entList where x is ICurve select x as ICurve);
                        // Sections that do not have to be closed keep their style. A type "1" cut
                        // keeps it only if the gap between start and end is below
                        // FileHeader.Precision. Example: with precision 0.001 and a gap of 0.5,
                        // the contour is moved to the OpenCut style.
                        if (!isClosed|| (newContour.StartPoint.DistanceTo(newContour.EndPoint))<this.FileHeader.Precision)
                        {
                            this.AddEntity(newContour, ColorName, layerColor);
                            if (!string.IsNullOrEmpty(lineTypeName))
                            {
                                Entity cnt;
                                cnt = this.ReadEntities.Last<Entity>();
                                cnt.LineTypeMethod = colorMethodType.byEntity;
                                cnt.LineTypeName = lineTypeName;
                            }
                        }
                        else
                        {
                            // The contour gets the OpenCut layer and color instead of the Cut
                            // ones, and it is still added.
                            this.CheckColor(PFColorNames.OpenCut, out layerColor, out ColorName);
                            this.AddEntity(newContour, ColorName, layerColor);
                            if (!string.IsNullOrEmpty(lineTypeName))
                            {
                                Entity cnt;
                                cnt = this.ReadEntities.Last<Entity>();
                                cnt.LineTypeMethod = colorMethodType.byEntity;
                                cnt.LineTypeName = lineTypeName;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure abandons the rest of the section. Circles already added before the
                // failure stay in the drawing, but the chained contour is lost.
                log.Warn(string.Format("Contour section {0} could not be decoded and was skipped", section.SectionCode), ex);
            }
        }

        /// <summary>
        /// Ajout des textes d'information sur la pièce faisant partie du fichiers GEO
        /// </summary>
        private void AddInfoTexts()
        {
            // Each key is added at most once, in this order. The order and the key names are what
            // ReaderInfoTextManager receives.
            Dictionary<string, string> Infos = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(this.TechHeader.Customer))
            {
                Infos.Add("CUST", this.TechHeader.Customer);
            }
            // QTY and MATTYP come straight from GeoParameters. Customer, part ID, comment,
            // drawn-by, mini-nesting and machine are added only when they are not empty.
            if (this.GeoParameters.ContainsKey("TEILANZAHL"))
            {
                Infos.Add("QTY", this.GeoParameters["TEILANZAHL"]);
            }
            if (!string.IsNullOrEmpty(this.TechHeader.PartID))
            {
                Infos.Add("GEO_PART_ID", this.TechHeader.PartID);
            }
            if (!string.IsNullOrEmpty(this.TechHeader.Comment))
            {
                Infos.Add("GEO_COMMENT", this.TechHeader.Comment);
            }
            if (!string.IsNullOrEmpty(this.TechHeader.DrawnBy))
            {
                Infos.Add("GEO_BEARBEITER", this.TechHeader.DrawnBy);
            }
            if (!string.IsNullOrEmpty(this.TechHeader.MiniNesting))
            {
                Infos.Add("GEO_MINI_IMB", this.TechHeader.MiniNesting);
            }
           
            // The SYM entry is always added with the same localized text.
            Infos.Add("SYM", IxreZa.IxreZa.DefaultSettings.GetText(248));
            // Rotation 0 and 2 have their own texts. Any other value, including 1, uses the same
            // text as SYM.
            switch (this.TechHeader.Rotation)
            {
                case 0:
                    Infos.Add("ROT", IxreZa.IxreZa.DefaultSettings.GetText(249));
                    break;
                case 1:
                default:
                    Infos.Add("ROT", IxreZa.IxreZa.DefaultSettings.GetText(248));
                    break;
                case 2:
                    Infos.Add("ROT", IxreZa.IxreZa.DefaultSettings.GetText(4311) + "°");
                    break;
            }
            if (this.GeoParameters.ContainsKey("WERKSTOFF"))
            {
                // MAT is added only if a caller has supplied MaterialTypeToMaterial and it holds
                // the WERKSTOFF value. MATTYP is written whenever WERKSTOFF exists.
                if (this.MaterialTypeToMaterial!=null && this.MaterialTypeToMaterial.ContainsKey(this.GeoParameters["WERKSTOFF"]))
                {
                    Infos.Add("MAT", this.MaterialTypeToMaterial[this.GeoParameters["WERKSTOFF"]]);
                }
                Infos.Add("MATTYP", this.GeoParameters["WERKSTOFF"]);
            }
            if (this.TechHeader.Thickness > 0)
            {
                // The "###0.##" format keeps at most two decimals and drops trailing zeros. For
                // example, 1.5 prints as "1.5" and 2 prints as "2".
                Infos.Add("THK", this.TechHeader.Thickness.ToString("###0.##"));
            }
            if (!string.IsNullOrEmpty(this.TechHeader.Machine))
            {
                Infos.Add("MACH", this.TechHeader.Machine);
            }
            // The text height is 1.5% of the part's diagonal. Example: SizeX 300 and SizeY 400
            // give a diagonal of 500 and a text size of 7.5.
            double textSize = 0.015 * Math.Sqrt(this.FileHeader.SizeX * this.FileHeader.SizeX + this.FileHeader.SizeY * this.FileHeader.SizeY);
            // The texts start to the right of the part, 1.5 text heights beyond SizeX, at y 0.
            // With the example above that is (311.25, 0, 0).
            Point3D insertPoint = new Point3D(this.FileHeader.SizeX + 1.5 * textSize, 0, 0);
            UnfoldFileFormat.Texts.Informations.ReaderInfoTextManager.InsertTexts(this, insertPoint, textSize, Infos);
        }

        /// <summary>
        /// Décodage d'un bloc Header de pièce
        /// </summary>
        /// <param name="section">Le bloc à décoder</param>
        private void DecodeTechHeader(GeoSection section)
        {
            try
            {
                this.TechHeader.PartID = section.Content[0];
                this.TechHeader.Comment = section.Content[1];
                this.TechHeader.Customer = section.Content[2];
                this.TechHeader.DrawnBy = section.Content[3];
                this.TechHeader.OrderID = section.Content[4];
                this.TechHeader.MaterialCode = section.Content[5];
                // Thickness and Rotation are the only parsed fields. A bad value stops decoding at
                // that point, so Machine, Rotation and MiniNesting are not set if the thickness
                // fails.
                this.TechHeader.Thickness = (double)double.Parse(section.Content[6], NumberStyles.Any, CultureInfo.InvariantCulture);
                this.TechHeader.Machine = section.Content[9];
                this.TechHeader.Rotation = (int)int.Parse(section.Content[10], NumberStyles.Integer, CultureInfo.InvariantCulture);
                this.TechHeader.MiniNesting = section.Content[11];
            }
            catch { }

        }

        /// <summary>
        /// Ajoute un texte
        /// </summary>
        /// <param name="InsertionPoint">Point d'insertion</param>
        /// <param name="FontSize">Hauteur caractère</param>
        /// <param name="Scale">Facteur d'échelle</param>
        /// <param name="Angle">Angle</param>
        /// <param name="alignment">Position d'ancrage</param>
        /// <param name="Lines">Liste des lignes</param>
        /// <param name="Coul">Couleur</param>
        /// <param name="Layername">Calque</param>
        private void AddText(Point3D InsertionPoint, double FontSize, double Scale, double Angle, Text.alignmentType alignment, List<string> Lines, Color Coul, string Layername)
        {
            // Assemblage du texte
            string txt = "";
            foreach (String s in Lines)
            {
                if (txt != "")
                {
                    txt = txt + System.Environment.NewLine;
                }
                txt = txt + s;
            }

            // Insertion du texte dans le calque correspondant
            Point3D pt= (InsertionPoint.Clone() as Point3D);
            // The step between lines is 1.7 character heights, going down the Y axis.
            Vector3D VecInterligne = new Vector3D(0, -1.7 * FontSize);
            // Left-aligned texts are shifted up so that the last line sits at the insertion point.
            // Example: 3 lines at height 10 move the start up by 34, giving lines at +34, +17 and
            // 0.
            if (alignment==Text.alignmentType.TopLeft||alignment==Text.alignmentType.MiddleLeft||alignment==Text.alignmentType.BottomLeft)
            {
                pt += (double)(1 - Lines.Count) * VecInterligne;
            }
            else if (alignment == Text.alignmentType.TopCenter || alignment == Text.alignmentType.MiddleCenter || alignment == Text.alignmentType.BottomCenter)
            {
                // Centered texts are shifted up by half the block height, so the block is centered
                // on the insertion point. With 3 lines at height 10 that is +17, giving lines at
                // +17, 0 and -17. Right-aligned texts are not shifted, so they run downward from
                // the insertion point.
                pt+= (Lines.Count-1) * 1.7 * FontSize/2 * Vector3D.AxisY;
            }

            List<Text> tempLstText = new List<Text>();
            for (int i = 0; i < Lines.Count; i++)
            {
                // Each line becomes its own Text entity, placed one step below the previous one.
                // The height is 0.85 times the character height, divided by the scale factor.
                Text myText = new Text(pt + i * VecInterligne, Lines[i], FontSize * 0.85 / Scale, alignment);  
                tempLstText.Add(myText);
            }
         
            // The scale is applied only along X, around the shifted start point. Y and Z keep a
            // factor of 1.
            if (Scale != 1)
            {
                foreach(Text t in tempLstText)
                {
                    t.Scale(pt,Scale,1,1);
                }
            }
            // Angles of 0.1 degree or less are ignored. Larger ones are converted from degrees to
            // radians and applied around the shifted start point, so all lines turn as one block.
            if(Math.Abs(Angle)>0.1)
            {
                foreach(Text t in tempLstText)
                {
                    t.Rotate(Math.PI * Angle / 180, Vector3D.AxisZ, pt);
                }
            }
            foreach(Text t in tempLstText)
            {
                // Every line goes onto the layer and color chosen for its sub-block.
                AddEntity(t, Layername, Coul);
            }
        }

        /// <summary>
        /// Décodage du dictionnaire de paramètres
        /// </summary>
        /// <param name="section">Le bloc à décoder</param>
        private void DecodeTechDictionary(GeoSection section)
        {
            try
            {
                // Each "30" section replaces the earlier parameters.
                this.GeoParameters.Clear();
                foreach (string line in section.Content)
                {
                    // Lines without "@" are ignored. For "A@B@C" the key is "A" and the value is
                    // "B", and anything after a second "@" is dropped.
                    if (line.Contains("@"))
                    {
                        string[] elements = line.Split(new char[] { '@' });
                        // A repeated key makes Add throw. The catch then ends the section, keeping
                        // the pairs read so far.
                        this.GeoParameters.Add(elements[0], elements[1]);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Définit la couleur d'affichage
        /// </summary>
        /// <param name="ColorName">Nom du type</param>
        /// <param name="ColorToApply">La couleur à utiliser</param>
        /// <param name="LayerName">Le nom du calque</param>
        private void CheckColor(PFColorNames ColorName, out Color ColorToApply, out string LayerName)
        {
            // Styles[0] is only the starting value, since every case of the switch sets the style.
            DrawingStyle style = this.Styles[0];
            ColorToApply = Color.Black;
            // Built-in fallback style with AutoCAD color index 7 and a localized name. Only the
            // enum values without a case, Piercing and Comment, use it.
            DrawingStyle style2 = new DrawingStyle
            {
                ACADColorIndex = 7,
                LinePatternIndex = 0,
                Name = IxreZa.IxreZa.DefaultSettings.GetText(1131)
            };
            // The categories map to fixed positions in Styles, so that collection needs at least
            // 17 entries. Milling and CounterSink share the same position.
            switch (ColorName)
            {
                case PFColorNames.Marking:
                    style = this.Styles[3];
                    break;
                case PFColorNames.Bending:
                    style = this.Styles[16];
                    break;
                case PFColorNames.Milling:
                    style = this.Styles[15];
                    break;
                case PFColorNames.CounterSink:
                    style = this.Styles[15];
                    break;
                case PFColorNames.Tapping:
                    style = this.Styles[13];
                    break;
                case PFColorNames.Cut:
                    style = this.Styles[0];
                    break;
                case PFColorNames.Construction:
                    style = this.Styles[1];
                    break;
                case PFColorNames.OpenCut:
                    style = this.Styles[2];
                    break;
                default:
                    style = style2;
                    break;
            }
            // The layer is named after the style, and its color is the style's ACI color converted
            // by ColorMgr.
            LayerName = style.Name;
            ColorToApply = ColorMgr.GetColorFromACI(style.ACADColorIndex);
            // A layer is created only the first time a style name is seen. Later calls reuse it,
            // and the existing layer's color is not updated.
            if (this.Layers.Contains(LayerName) == false)
            {
                this.Layers.Add(new Layer(LayerName, ColorToApply));
            }
        }

        /// <summary>
        /// Détermine l'alignement du texte de marquage
        /// </summary>
        /// <param name="GeoAlignment"></param>
        /// <returns></returns>
        private Text.alignmentType CheckTextAlignment(string GeoAlignment)
        {
            Text.alignmentType alignment;
            // Codes are matched as exact strings. Any code not listed here, including one with
            // spaces around it, gives TopCenter.
            switch (GeoAlignment)
            {
                case "9":
                    alignment = Text.alignmentType.TopLeft;
                    break;
                case "12":
                    alignment = Text.alignmentType.TopRight;
                    break;
                case "17":
                    alignment = Text.alignmentType.MiddleLeft;
                    break;
                case "18":
                    alignment = Text.alignmentType.MiddleCenter;
                    break;
                case "20":
                    alignment = Text.alignmentType.MiddleRight;
                    break;
                case "33":
                    alignment = Text.alignmentType.BottomLeft;
                    break;
                case "34":
                    alignment = Text.alignmentType.BottomCenter;
                    break;
                case "36":
                    alignment = Text.alignmentType.BottomRight;
                    break;
                default:
                    alignment = Text.alignmentType.TopCenter;
                    break;
            }
            return alignment;
        }
    }
}
