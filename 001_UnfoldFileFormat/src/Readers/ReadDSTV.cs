/*
 * Reads a DSTV text file describing a steel part and turns its blocks into Eyeshot 2D entities
 * placed on styled layers. LoadDSTV first repairs bare-LF line endings through a temporary copy,
 * then reads and trims the lines and sorts them into per-block lists keyed by two-character block
 * codes. It then decodes the blocks in a fixed order: the header first, because it sets Length,
 * Height, Thickness and IsSheet for the later steps, then the AK, IK, KO and PU contours, the BO
 * holes and the KA bends. LastPlane is shared across the rows of one block so that a row without a
 * plane letter reuses the previous one. CheckColor turns each block code into a style colour and a
 * layer.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Eyeshot = devDept.Eyeshot;
using Geometry = devDept.Geometry;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Linq;
using System.Drawing;
using UnfoldSettings;
using IxreZa;
using UnfoldFileFormat;
using UnfoldFileFormat.Texts.Informations;
using System.Linq.Expressions;
namespace UnfoldFileFormat.Readers
{
    /// <summary>
    /// DSTV file format documentation can be found here : http://trimble.jp/support/DSTV_CAM_GB.pdf.
    /// </summary>

    public class ReadDSTV : LUFReaderAsync
    {
        #region class Tapping
        /// <summary>
        /// Pairs an outer diameter with the smaller inner diameter drawn inside a tapped hole.
        /// DecodeTrous uses the first entry whose DExt lies within 2% of the hole diameter.
        /// </summary>
        private class Tapping
        {
            public double DExt { get; set; }
            public double DInt { get; set; }
        }
        #endregion
        #region properties
        /// <summary>
        /// Each list holds the trimmed data lines of one block, filled by LoadDSTV. ST, BO, SI, AK
        /// and KA each use one shared list, so a repeated header appends to the same list.
        /// </summary>
        public List<string> ST_Header { get; set; }
        public List<string> BO_Holes { get; set; }
        public List<string> SI_TextMarking { get; set; }
        public List<string> AK_External { get; set; }
        /// <summary>
        /// IK, PU and KO get a new inner list for every header line. Each occurrence is therefore
        /// decoded as a separate contour, with its own start point.
        /// </summary>
        public List<List<string>> IK_Internal { get; set; }
        public List<List<string>> PU_Powder { get; set; }
        public List<List<string>> KO_Marking { get; set; }
        public List<string> KA_Bending { get; set; }
        /// <summary>
        /// Receives the SC, TO, UE and PR header lines, two-character codes made of one of the
        /// letters E, B, S, A, I, P or K followed by a digit, and the data lines that follow them.
        /// </summary>
        public List<string> RemainingBlocks { get; set; }
        /// <summary>
        /// Set by DecodeHeader from header indexes 8, 9 and 12. They stay 0 when the header has six
        /// lines or fewer. DecodeContours uses Length and Height for a fallback outline, and
        /// DecodeTrous uses Thickness to detect partial-depth holes.
        /// </summary>
        public double Length { get; set; }
        public double Height { get; set; }
        public double Thickness { get; set; }
        /// <summary>
        /// True only when header index 7 is exactly "B". DecodeHeader returns this value, so
        /// LoadDSTV stops after the header for any other part.
        /// </summary>
        public bool IsSheet { get; set; }
        #endregion
        #region variables
        /// <summary>
        /// ligne de contour
        /// model :
        /// V   [{oOsS}<X>] [{uUqQ}<Q>] <t> <w> <radius> [<bevel_angle_top> [<bevel_height_top> [<bevel_angle_bottom> <bevel_height_bottom>]]] 
        /// </summary>
        private const string strRegExCTR = @"(?<PLANE>[ovuh]?)\s*(?<X>[+-]?\d*\.?\d*)(?<DIM>[o\ssu])\s*(?<Q>[+-]?\d*\.?\d*)(?<NOTCH>[t\sw]?)\s*(?<RADIUS>[+-]?\d*\.?\d*)\s*(?<TOP_BEVEL_ANGLE>[+-]?\d*\.?\d*)\s*(?<TOP_BEVEL_HEIGHT>[+-]?\d*\.?\d*)\s*(?<BOTTOM_BEVEL_ANGLE>[+-]?\d*\.?\d*)\s*(?<BOTTOM_BEVEL_HEIGHT>[+-]?\d*\.?\d*)", strRegExKOPU = @"(?<PLANE>[ovuh])\s*(?<X>[+-]?\d*\.?\d*)(?<DIM>[o\ssu])\s*(?<Q>[+-]?\d*\.?\d*)\s*(?<R>[+-]?\d*\.?\d*)", strRegExBO = @"(?<PLANE>[ovuh])\s*(?<X>[+-]?\d*\.?\d*)(?<DIM>[o\ssu])\s*(?<Q>[+-]?\d*\.?\d*)(?<HOLETYPE>[\sglms])\s*(?<D>[+-]?\d*\.?\d*)\s*(?<T>[+-]?\d*\.?\d*)(?<SLOTTED>[\sl]?)\s*(?<B>[+-]?\d*\.?\d*)\s*(?<H>[+-]?\d*\.?\d*)\s*(?<W>[+-]?\d*\.?\d*)", strRegExKA = @"(?<X1>[+-]?\d*\.?\d*)\s*(?<Y1>[+-]?\d*\.?\d*)\s*(?<X2>[+-]?\d*\.?\d*)\s*(?<Y2>[+-]?\d*\.?\d*)\s*(?<ANGLE>[+-]?\d*\.?\d*)\s*(?<RADIUS>\d*\.?\d*)", strRegExSI = @"(?<PLANE>[ovuh])\s*(?<X>[+-]?\d*\.?\d*)(?<DIM>[o\ssu])\s*(?<Q>[+-]?\d*\.?\d*)\s*(?<W>[+-]?\d*\.?\d*)\s*(?<HEIGHT>\d*)(?<ORIENTATION>[r\sz])\s*(?<TEXT>.*)";
        /// <summary>
        /// Holds the name of the dashed line type registered by LoadDSTV. It is given to plane-"h"
        /// rows of KO and PU contours, to plane-"h" holes of partial depth and to bends with a
        /// negative angle, so LoadDSTV must set it before any decode step runs.
        /// </summary>
        private string DashedLinePatternName;
        /// <summary>
        /// Filled once by the constructor in ascending DExt order. The lookup in DecodeTrous takes
        /// the first match.
        /// </summary>
        private List<Tapping> Tappings;
        /// <summary>
        /// Contour rows hold an optional plane letter, X, a dimension flag (o, s, u or whitespace),
        /// Q, an optional notch flag (t, w or whitespace), a radius and up to four bevel numbers.
        /// Example: "v 100.00u 50.00 0.00" gives PLANE v, X 100.00, DIM u, Q 50.00, NOTCH a space
        /// and RADIUS 0.00. The patterns are not anchored and their numeric groups may match empty
        /// text, which TryParse reads as 0.
        /// </summary>
        readonly Regex regExCTR = new Regex(strRegExCTR);
        readonly Regex regExKOPU = new Regex(strRegExKOPU);
        /// <summary>
        /// Hole rows hold a required plane letter, X, the dimension flag, Q, one hole-type
        /// character (g, l, m, s or whitespace), diameter D, depth T, an optional slot flag l, and
        /// then the slot extents B and H and the angle W. Example: "v 200.00s 60.00 22.00 0.00"
        /// gives X 200, Q 60, a blank hole type, D 22 and T 0.
        /// </summary>
        readonly Regex regExBO = new Regex(strRegExBO);
        /// <summary>
        /// Bend rows are six numbers: the two line end points, a signed angle and an unsigned
        /// radius.
        /// </summary>
        readonly Regex regExKA = new Regex(strRegExKA);
        /// <summary>
        /// Text rows hold the plane, X, the dimension flag and Q, then an angle W, an integer
        /// HEIGHT made of digits only, an orientation character (r, z or whitespace), and the rest
        /// of the line as TEXT.
        /// </summary>
        readonly Regex regExSI = new Regex(strRegExSI);
        // Pour gérer l'absence de plan du coté droit
        private string LastPlane = "";

        /// <summary>
        /// A log4net logger named after ReadDSTV. It is used for the Debug traces of the load
        /// steps.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
        #region constructor
        /// <summary>
        /// The base class receives the path, which LoadDSTV later reads back as base.FileName. The
        /// tapping table is filled here so that it exists before any hole is decoded.
        /// </summary>
        public ReadDSTV(string FilePath)
            : base(FilePath)
        {
            LogCustomManager.WriteLog(string.Format("Create new DSTV reader for {0}", FilePath), true);
            InitTappings();
        }
        #endregion
        #region methods
        /// <summary>
        /// Replaces Tappings with a fixed table of DExt/DInt pairs, with DExt increasing from one
        /// entry to the next.
        /// </summary>
        private void InitTappings()
        {
            log.Debug("initTappings");
            //http://www.gekaplast.be/pagina/oplijsten-voor-inwendige-schroeven
            Tappings = new List<Tapping>();
            Tappings.Add(new Tapping() { DExt = 2.0, DInt = 1.6 });
            Tappings.Add(new Tapping() { DExt = 2.5, DInt = 2.1 });
            Tappings.Add(new Tapping() { DExt = 3.0, DInt = 2.5 });
            Tappings.Add(new Tapping() { DExt = 3.5, DInt = 2.9 });
            Tappings.Add(new Tapping() { DExt = 4.0, DInt = 3.3 });
            Tappings.Add(new Tapping() { DExt = 4.5, DInt = 3.7 });
            Tappings.Add(new Tapping() { DExt = 5.0, DInt = 4.2 });
            Tappings.Add(new Tapping() { DExt = 6.0, DInt = 5.0 });
            Tappings.Add(new Tapping() { DExt = 7.0, DInt = 6.0 });
            Tappings.Add(new Tapping() { DExt = 8.0, DInt = 6.8 });
            Tappings.Add(new Tapping() { DExt = 9.0, DInt = 7.8 });
            Tappings.Add(new Tapping() { DExt = 10.0, DInt = 8.5 });
            Tappings.Add(new Tapping() { DExt = 11.0, DInt = 9.5 });
            Tappings.Add(new Tapping() { DExt = 12.0, DInt = 10.2 });
            Tappings.Add(new Tapping() { DExt = 14.0, DInt = 12.0 });
            Tappings.Add(new Tapping() { DExt = 16.0, DInt = 14.0 });
            Tappings.Add(new Tapping() { DExt = 18.0, DInt = 15.5 });
            Tappings.Add(new Tapping() { DExt = 20.0, DInt = 17.5 });
            Tappings.Add(new Tapping() { DExt = 22.0, DInt = 19.5 });
            Tappings.Add(new Tapping() { DExt = 24.0, DInt = 21.0 });
            Tappings.Add(new Tapping() { DExt = 27.0, DInt = 24.0 });
            Tappings.Add(new Tapping() { DExt = 30.0, DInt = 26.5 });
            Tappings.Add(new Tapping() { DExt = 33.0, DInt = 29.5 });
            Tappings.Add(new Tapping() { DExt = 36.0, DInt = 32.0 });
            Tappings.Add(new Tapping() { DExt = 39.0, DInt = 35.0 });
            Tappings.Add(new Tapping() { DExt = 42.0, DInt = 37.5 });
            Tappings.Add(new Tapping() { DExt = 45.0, DInt = 40.5 });
            Tappings.Add(new Tapping() { DExt = 48.0, DInt = 43.0 });
            Tappings.Add(new Tapping() { DExt = 52.0, DInt = 47.0 });
        }
        /// <summary>
        /// Allocates empty block lists and zeroes the part dimensions. LoadDSTV calls Add on these
        /// lists, so this method must have run before a load or those calls fail on null lists.
        /// </summary>
        protected override void Initialize()
        {
            log.Debug("DSTV reader initialize");
            base.Initialize();
            ST_Header = new List<string>();
            BO_Holes = new List<string>();
            SI_TextMarking = new List<string>();
            AK_External = new List<string>();
            IK_Internal = new List<List<string>>();
            PU_Powder = new List<List<string>>();
            KO_Marking = new List<List<string>>();
            KA_Bending = new List<string>();
            RemainingBlocks = new List<string>();
            IsSheet = false;
            Length = 0.0;
            Height = 0.0;
            Thickness = 0.0;
        }
        /// <summary>
        /// Runs on the BackgroundWorker. Result starts as true and becomes false only when LoadDSTV
        /// reports failure; no exception from LoadDSTV is caught here.
        /// </summary>
        protected override void PFDoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            log.Debug("DSTV reader PFDoWork Enter");
            doWorkEventArgs.Result = true;
            if (!LoadDSTV(base.FileName))
                doWorkEventArgs.Result = false;
            log.Debug("DSTV reader PFDoWork Exit");
        }
        /// <summary>
        /// Returns true only when every step finishes. It returns false when the file is missing,
        /// when the header is not a sheet, or when a decode step returns false. Progress goes from
        /// 0 while the text is split into blocks, to 50 at the header and 95 at the end.
        /// </summary>
        private bool LoadDSTV(string FilePath)
        {
            log.Debug(string.Format("LoadDSTV file:{0}", FilePath));
            //Read header
            bool OutputError = false;
            // Layer "0" is registered before anything else, using ACI colour 7.
            Layers.Add("0", ColorMgr.GetColorFromACI(7));
            float[] LineTypeParams ={
                0.0f,
                2.0f,
                0.0f,
                -2.0f
            };
            // The dashed line type is added only when the drawing does not already contain it. Its
            // name is kept for the decode steps.
            Eyeshot.LineType DSTVDash = new Eyeshot.LineType("SmallStipples", LineTypeParams);
            if (!LineTypes.Contains(DSTVDash))
                LineTypes.Add(DSTVDash);
            DashedLinePatternName = DSTVDash.Name;

            // The result flag is still false here, so a missing file ends the load before any
            // stream is opened.
            if (!File.Exists(FilePath))
                return OutputError;

            int PreviousChar = 0;
            int CurrentChar = 0;
            CurrentChar = 0;

            #region traitement des problemes avec les fichiers DSTV qui contiennent des caractéres 13,13,10
            //------------------------------
            int CLFCLF = 0;
            // The first pass looks only up to the first LF byte. When the byte before it is CR,
            // the file is treated as CRLF and nothing is copied. A bare LF sets CLFCLF to 1. A
            // file with no LF at all leaves CLFCLF at 0.
            using (FileStream fsIn = new System.IO.FileStream(FilePath, FileMode.Open, FileAccess.Read))
            {
                fsIn.Seek(0, SeekOrigin.Begin);
                for (int i = 0; i < fsIn.Length; i++)
                {
                    PreviousChar = CurrentChar;
                    CurrentChar = fsIn.ReadByte();
                    if (CurrentChar == 10)
                    {
                        if (PreviousChar == 13)
                            break;
                        CLFCLF = 1;
                        break;
                    }
                }
                fsIn.Close();
            }
            byte chCR = 13;
            string strDestFilePath = Path.Combine(IxreZa.IxreZa.DefaultSettings.PFUserPath, "lectdxf1.tmp");
            // Writes a copy named "lectdxf1.tmp" under the user path, with a CR byte inserted
            // before every LF whose previous byte is not CR. For example "AK\nv" becomes
            // "AK\r\nv". FileMode.Create overwrites the copy left by an earlier load.
            if (CLFCLF == 1)
            {
                using (FileStream fsOut = new System.IO.FileStream(strDestFilePath, FileMode.Create))
                {
                    using (FileStream fsIn = new System.IO.FileStream(FilePath, FileMode.Open, FileAccess.Read))
                    {
                        for (int i = 0; i < (int)fsIn.Length; i++)
                        {
                            PreviousChar = CurrentChar;
                            CurrentChar = fsIn.ReadByte();
                            if ((CurrentChar == 10) && (PreviousChar != 13))
                                fsOut.WriteByte(chCR);
                            fsOut.WriteByte((byte)CurrentChar);
                        }
                    }
                }
            }
            // From here on the reader works on the repaired copy when one was written, and on the
            // original file otherwise.
            string strFileToRead = "";
            if (CLFCLF == 1)
                strFileToRead = strDestFilePath;
            else
                strFileToRead = FilePath;
            //nettoyage du fichier texte
            ReadProgess(0.0, ParsingFileText, false);
            // All lines are read at once with the system default encoding. Lines starting with
            // "**" are dropped before trimming, so a "**" line with leading spaces is kept as
            // data. The other lines are trimmed so that block codes compare exactly.
            List<string> ListeLignes = File.ReadAllLines(strFileToRead, System.Text.Encoding.Default)
                .Where(x => ! x.StartsWith("**"))
                .Select(x => x.Trim())
                .ToList();

            // CurrentBlock is the list that receives data lines. It stays null until the first
            // recognised header, so any lines before that header are discarded. ElemType is used
            // only in the console trace.
            List<string> CurrentBlock = null;
            string ElemType = "";
            #endregion

            log.Debug("Decode DSTV blocks");
            int i1 = 0;
            foreach (var Content in ListeLignes)
            {
                i1++;
                // "EN" ends the parse and every later line is ignored. The test runs before
                // ToUpper, so only the uppercase form stops the parse.
                if (Content == "EN") //end of content
                {
                    CurrentBlock = null;
                    ElemType = "";
                    break;
                }
                else if (Content.Length == 2)
                {
                    // Every two-character line is first tried as a block header. ToUpper lets
                    // lowercase codes such as "ak" select a block too.
                    switch (Content.ToUpper())
                    {
                        case "ST":
                            CurrentBlock = ST_Header;
                            ElemType = "ST";
                            break;
                        case "BO":
                            CurrentBlock = BO_Holes;
                            ElemType = "BO";
                            break;
                        case "SI":
                            CurrentBlock = SI_TextMarking;
                            ElemType = "SI";
                            break;
                        case "AK":
                            CurrentBlock = AK_External;
                            ElemType = "AK";
                            break;
                        // A new inner list is started here, as for PU and KO, so that one DSTV
                        // file can hold several inner contours.
                        case "IK":
                            CurrentBlock = new List<string>();
                            IK_Internal.Add(CurrentBlock);
                            ElemType = "IK";
                            break;
                        case "PU":
                            CurrentBlock = new List<string>();
                            PU_Powder.Add(CurrentBlock);
                            ElemType = "PU";
                            break;
                        case "KO":
                            CurrentBlock = new List<string>();
                            KO_Marking.Add(CurrentBlock);
                            ElemType = "KO";
                            break;
                        case "KA":
                            CurrentBlock = KA_Bending;
                            ElemType = "KA";
                            break;
                        //minimum get
                        case "SC":
                        // The header line itself is stored in RemainingBlocks together with its
                        // data. ElemType keeps its previous value.
                        case "TO":
                        case "UE":
                        case "PR":
                            CurrentBlock = RemainingBlocks;
                            RemainingBlocks.Add(Content);
                            break;
                        // A line such as "B1" or "E0" (one listed letter plus a digit) is
                        // redirected to RemainingBlocks. Any other two-character line, such as
                        // "10", is data for the current block.
                        default:
                            if ((Content.StartsWith("E") || Content.StartsWith("B") || Content.StartsWith("S") || Content.StartsWith("A") || Content.StartsWith("I") || Content.StartsWith("P") || Content.StartsWith("K"))
                                && (Content.EndsWith("0") || Content.EndsWith("1") || Content.EndsWith("2") || Content.EndsWith("3") || Content.EndsWith("4") || Content.EndsWith("5") || Content.EndsWith("6") || Content.EndsWith("7") || Content.EndsWith("8") || Content.EndsWith("9")))
                            {
                                CurrentBlock = RemainingBlocks;
                                RemainingBlocks.Add(Content);
                            }
                            else if (CurrentBlock != null)
                                CurrentBlock.Add(Content);
                            break;
                    }
                }
                else
                {
                    // Longer lines, and empty ones, are appended to the current block. They are
                    // dropped when no header has been seen yet.
                    if (CurrentBlock != null)
                    {
                        Console.WriteLine(string.Format("BC({0})   :{1}", ElemType, Content));
                        CurrentBlock.Add(Content);
                    }
                }
                // Progress is reported once for every line, based on its position in the list of
                // lines.
                UpdateProgress(i1, ListeLignes.Count, ParsingFileText, CurrentWorker);
            }
            ReadProgess(50.0, LoadingEntitiesText, false);
            // The header is decoded before everything else because the AK fallback outline needs
            // Length and Height and the hole styling needs Thickness. A header that is not a sheet
            // ends the load with false.
            if (!DecodeHeader(ST_Header))
                return OutputError;
            ReadProgess(55.0, LoadingEntitiesText, false);
            // LastPlane is cleared before each block so that a row with no plane letter never
            // inherits one from the previous block.
            LastPlane = "";
            if (!DecodeContours("AK", AK_External))
                return OutputError;
            ReadProgess(60.0, LoadingEntitiesText, false);
            // Each inner contour gets its own DecodeContours call. Because the start point is
            // local to that call, no segment joins one contour to the next.
            foreach (var item in IK_Internal)
            {
                LastPlane = "";
                if (!DecodeContours("IK", item))
                    return OutputError;
            }
            ReadProgess(70.0, LoadingEntitiesText, false);
            foreach (var item in KO_Marking)
            {
                LastPlane = "";
                if (!DecodeContours("KO", item))
                    return OutputError;
            }
            ReadProgess(80.0, LoadingEntitiesText, false);
            foreach (var item in PU_Powder)
            {
                LastPlane = "";
                if (!DecodeContours("PU", item))
                    return OutputError;
            }
            ReadProgess(85.0, LoadingEntitiesText, false);
            LastPlane = "";
            // Holes are decoded after all contours and before the bends.
            if (!DecodeTrous("BO", BO_Holes))
                return OutputError;
            ReadProgess(90.0, LoadingEntitiesText, false);
            LastPlane = "";
            if (!DecodePlis("KA", KA_Bending))
                return OutputError;
            ReadProgess(95.0, LoadingEntitiesText, false);
            LastPlane = "";
            // Reaching this point means every decode step returned true.
            OutputError = true;
            return OutputError;
        }

        /// <summary>
        /// Treats the rows as the vertices of a polyline. The first usable row only sets the start
        /// point, and each later one adds a line or an arc from the previous vertex. The radius
        /// read on a row is kept in Bulge and shapes the segment that leaves that vertex. Rows
        /// whose notch flag is t or w are not vertices. The method returns true in every path.
        /// </summary>
        private bool DecodeContours(string BlockName, List<string> Content)
        {
            bool OutputError = true;
            Geometry.Point3D PStart = new Geometry.Point3D(0.00, 0.00, 0.0);
            Geometry.Point3D PEnd = new Geometry.Point3D(0.00, 0.00, 0.0);
            double Bulge = 0.0;
            bool CurrentStateDefined = false;
            Color ColorToApply = Color.Gray;
            string LayerName = "Default";
            // One colour and one layer serve the whole block; CheckColor also creates the layer if
            // the drawing lacks it.
            CheckColor(BlockName, out ColorToApply, out LayerName);
            Regex ParsingExpression = regExCTR;
            bool EntitiesCreated = false;
            foreach (var ContentElement in Content)
            {
                //recup parametres pour creer la ligne
                Match m = ParsingExpression.Match(ContentElement);
                // Rows that do not match the pattern are skipped.
                if (m.Success)
                {
                    var ListeGroupes = ParsingExpression.GetGroupNames();
                    double X = 0.0; // position
                    double Q = 0.0;
                    double RADIUS = 0.0;
                    double TOP_BEVEL_ANGLE = 0.0;
                    double TOP_BEVEL_HEIGHT = 0.0;
                    double BOTTOM_BEVEL_ANGLE = 0.0;
                    double BOTTOM_BEVEL_HEIGHT = 0.0;
                    string DIM = m.Groups["DIM"].Value;
                    string NOTCH = m.Groups["NOTCH"].Value;
                    // Parsing des bims
                    string PLANE = m.Groups["PLANE"].Value;
                    // A row that omits the plane takes LastPlane. A row that gives a plane updates
                    // LastPlane for the rows that follow it.
                    if (string.IsNullOrEmpty(PLANE))
                    {
                        if (!string.IsNullOrEmpty(LastPlane))
                            PLANE = LastPlane;
                    }
                    else
                        LastPlane = PLANE;

                    // InvariantCulture makes "." the decimal separator. An empty or unparsable
                    // group leaves the out value at 0.
                    double.TryParse(m.Groups["X"].Value,
                        NumberStyles.Any, CultureInfo.InvariantCulture, out X);
                    double.TryParse(m.Groups["Q"].Value,
                        NumberStyles.Any, CultureInfo.InvariantCulture, out Q);
                    double.TryParse(m.Groups["RADIUS"].Value,
                        NumberStyles.Any, CultureInfo.InvariantCulture, out RADIUS);
                    double.TryParse(m.Groups["TOP_BEVEL_ANGLE"].Value,
                        NumberStyles.Any, CultureInfo.InvariantCulture, out TOP_BEVEL_ANGLE);
                    double.TryParse(m.Groups["TOP_BEVEL_HEIGHT"].Value,
                        NumberStyles.Any, CultureInfo.InvariantCulture, out TOP_BEVEL_HEIGHT);
                    double.TryParse(m.Groups["BOTTOM_BEVEL_ANGLE"].Value,
                        NumberStyles.Any, CultureInfo.InvariantCulture, out BOTTOM_BEVEL_ANGLE);
                    double.TryParse(m.Groups["BOTTOM_BEVEL_HEIGHT"].Value,
                        NumberStyles.Any, CultureInfo.InvariantCulture, out BOTTOM_BEVEL_HEIGHT);

                    Eyeshot.Entities.Entity en = null;
                    string lTypeName = null;
                    // Only KO and PU rows on plane "h" get the dashed type. AK and IK outlines
                    // stay solid on every plane.
                    if (PLANE == "h" && BlockName != "AK" && BlockName != "IK")
                        lTypeName = DashedLinePatternName;
                    else
                        lTypeName = null;
                    PEnd.X = X;
                    PEnd.Y = Q;
                    // Only a row whose notch flag is blank after Trim becomes a vertex. A notch
                    // row changes PEnd, but the next vertex overwrites it.
                    if (string.IsNullOrEmpty(NOTCH.Trim()))
                    {
                        if (CurrentStateDefined)
                        {
                            // A zero radius gives a straight segment. PStart and PEnd are changed
                            // on later rows, so the entity receives Clone() results rather than
                            // these two objects.
                            if (Bulge == 0.0)
                            {
                                AddEntity(new Eyeshot.Entities.Line(PStart.Clone() as Geometry.Point3D, PEnd.Clone() as Geometry.Point3D), LayerName, ColorToApply);
                                if (!string.IsNullOrEmpty(lTypeName)) { en = ReadEntities.Last(); en.LineTypeMethod = Eyeshot.Entities.colorMethodType.byEntity; en.LineTypeName = lTypeName; }
                                EntitiesCreated = true;
                            }
                            else
                            {
                                // The arc is built through three points. Its middle point is the
                                // chord midpoint moved along the chord's left normal, which is
                                // (-dy, dx) normalised.
                                var MidPoint = new Geometry.Point3D((PStart.X + PEnd.X) / 2.0, (PStart.Y + PEnd.Y) / 2.0);
                                var TranslationDirection = new Geometry.Vector3D(-(PEnd.Y - PStart.Y), PEnd.X - PStart.X);
                                TranslationDirection.Normalize();
                                var ChordHalfLenth = PEnd.DistanceTo(PStart) / 2.0;
                                // initial bulge is negative because the cutting tool moves  on the side of the cutting line with no material.
                                var TriCoteA = Math.Abs(Bulge * Bulge - ChordHalfLenth * ChordHalfLenth);
                                // The offset is the arc's sagitta |r| - sqrt(|r^2 - h^2|), with
                                // the sign opposite to Bulge. For a chord from (0,0) to (10,0), h
                                // is 5: r = 5 gives DeltaH -5 and a middle point of (5,-5), a
                                // semicircle below; r = -5 gives (5,5); r = 10 gives sqrt(75) =
                                // 8.66, DeltaH -1.34 and the minor arc. Math.Abs keeps the root
                                // defined when |r| < h.
                                var DeltaH = -Math.Sign(Bulge) * (Math.Abs(Bulge) - Math.Sqrt(TriCoteA));
                                var ArcMidPt = MidPoint + DeltaH * TranslationDirection;
                                AddEntity(new Eyeshot.Entities.Arc(PStart.Clone() as Geometry.Point3D, ArcMidPt.Clone() as Geometry.Point3D, PEnd.Clone() as Geometry.Point3D, false), LayerName, ColorToApply);
                                EntitiesCreated = true;
                                if (!string.IsNullOrEmpty(lTypeName)) { en = ReadEntities.Last(); en.LineTypeMethod = Eyeshot.Entities.colorMethodType.byEntity; en.LineTypeName = lTypeName; }
                            }
                        }
                        // The current vertex becomes the start of the next segment, and its radius
                        // is stored for that segment. CurrentStateDefined marks that a first
                        // vertex exists.
                        PStart.X = PEnd.X;
                        PStart.Y = PEnd.Y;
                        Bulge = RADIUS;
                        CurrentStateDefined = true;
                    }
                }
            }

            // When AK produced no segment (for example it had only one vertex) and the header
            // gives both dimensions above 0.1, a rectangle is drawn instead. For 1000 x 500 its
            // corners are (0,0), (1000,0), (1000,500) and (0,500).
            if (!EntitiesCreated && BlockName == "AK" && Length > 0.10 && Height > 0.10)
            {
                AddEntity(new Eyeshot.Entities.Line(0.0, 0.0, Length, 0), LayerName, ColorToApply);
                AddEntity(new Eyeshot.Entities.Line(Length, 0.0, Length, Height), LayerName, ColorToApply);
                AddEntity(new Eyeshot.Entities.Line(Length, Height, 0, Height), LayerName, ColorToApply);
                AddEntity(new Eyeshot.Entities.Line(0, Height, 0, 0), LayerName, ColorToApply);
            }
            return OutputError;

        }

        /// <summary>
        /// Decodes each matching BO row. The row's hole type and depth choose the style, then the
        /// row becomes a circle, a pair of tapping circles or a slot contour centred at (X,Q). The
        /// method returns true in every path.
        /// </summary>
        private bool DecodeTrous(string BlockName, List<string> Content)
        {
            bool OutputError = true;
            Color ColorToApply = Color.Gray;
            string LayerName = "Default";
            Geometry.Point3D PCenter = new Geometry.Point3D(0.00, 0.00, 0.0);
            // This block colour is only a starting value. Each matched row picks its own style in
            // the switch below.
            CheckColor(BlockName, out ColorToApply, out LayerName);
            Regex ParsingExpression = regExBO;
            foreach (var ContentElement in Content)
            {
                //recup parametres pour creer la ligne
                Match m = ParsingExpression.Match(ContentElement);
                if (m.Success)
                {
                    var ListeGroupes = ParsingExpression.GetGroupNames();
                    var X = 0.0;
                    var Q = 0.0;
                    var HOLETYPE = m.Groups["HOLETYPE"].Value;
                    var SLOTTED = m.Groups["SLOTTED"].Value;
                    // Parsing des bims
                    string PLANE = m.Groups["PLANE"].Value;
                    if (string.IsNullOrEmpty(PLANE))
                    {
                        if (!string.IsNullOrEmpty(LastPlane))
                            PLANE = LastPlane;
                    }
                    else
                        LastPlane = PLANE;


                    double D = 0;
                    double.TryParse(m.Groups["X"].Value, NumberStyles.Any, CultureInfo.InvariantCulture, out X);
                    double.TryParse(m.Groups["Q"].Value, NumberStyles.Any, CultureInfo.InvariantCulture, out Q);
                    double.TryParse(m.Groups["D"].Value, NumberStyles.Any, CultureInfo.InvariantCulture, out D);
                    var T = 0.0;
                    double.TryParse(m.Groups["T"].Value, NumberStyles.Any, CultureInfo.InvariantCulture, out T);
                    var B = 0.0;
                    double.TryParse(m.Groups["B"].Value, NumberStyles.Any, CultureInfo.InvariantCulture, out B);
                    var H = 0.0;
                    double.TryParse(m.Groups["H"].Value, NumberStyles.Any, CultureInfo.InvariantCulture, out H);
                    var W = 0.0;
                    double.TryParse(m.Groups["W"].Value, NumberStyles.Any, CultureInfo.InvariantCulture, out W);

                    // PCenter is one object reused across rows. Entities therefore receive clones
                    // of it or new points computed by the vector sums.
                    PCenter.X = X;
                    PCenter.Y = Q;
                    string lTypeName = null;
                    Eyeshot.Entities.Entity en=null;
                    // A hole is dashed when it lies on plane "h" and its depth T is strictly
                    // between 0.1 and Thickness - 0.1. With Thickness 10, T = 5 is dashed while T
                    // = 0 and T = 9.95 are solid. With Thickness 0, no depth qualifies.
                    if (PLANE == "h" && T > 0.10 && T < Thickness - 0.10)
                        lTypeName = DashedLinePatternName;
                    else
                        lTypeName = null;
                    // A blank type gives SINK at partial depth and BO otherwise. The types g and l
                    // give TAP, m gives MARK, and s gives MILL when W is nonzero and SINK
                    // otherwise.
                    switch (HOLETYPE.Trim())
                    {
                        case "":
                            if (T > 0.10 && T < Thickness - 0.10)
                                CheckColor("SINK", out ColorToApply, out LayerName);
                            else
                                CheckColor(BlockName, out ColorToApply, out LayerName);
                            break;
                        case "g":
                        case "l":
                            // pour taraudage
                            CheckColor("TAP", out ColorToApply, out LayerName);
                            break;
                        case "m":
                            CheckColor("MARK", out ColorToApply, out LayerName);
                            break;
                        case "s":
                            if (W != 0.0)
                                CheckColor("MILL", out ColorToApply, out LayerName);
                            else
                                CheckColor("SINK", out ColorToApply, out LayerName);
                            break;
                    }

                    // A blank slot flag gives a round hole, and the flag l sends the row to the
                    // slot branch.
                    if (SLOTTED.Trim() == "")
                    {
                        // A tapped hole is drawn as an outer circle of diameter D in the TAP
                        // colour plus an inner circle taken from the table. The tolerance is 2% of
                        // D: with D = 10 the tolerance is 0.2, which matches DExt 10.0 and gives
                        // an inner diameter of 8.5.
                        if ((HOLETYPE == "g") || (HOLETYPE == "l"))
                        {
                            // Show tapping like is in reality
                            var CurrentTapping = Tappings.Where(x => Math.Abs(x.DExt - D) < 0.02 * D).FirstOrDefault();
                            // When no table entry matches, the inner diameter is 0.85 x D. For
                            // example D = 13 has a tolerance of 0.26, the entries 12 and 14 are
                            // both 1 away, so the inner diameter is 11.05.
                            double DTappingInit = 0.0;
                            if (CurrentTapping != null)
                                DTappingInit = CurrentTapping.DInt;
                            else
                                DTappingInit = 0.85 * D;
                            // Hole entities are added with a colour only, through the AddEntity
                            // overload that takes no layer name.
                            AddEntity(new Eyeshot.Entities.Circle(PCenter.Clone() as Geometry.Point3D, D / 2.0), ColorToApply);
                            if (!string.IsNullOrEmpty(lTypeName)) { en = ReadEntities.Last(); en.LineTypeMethod = Eyeshot.Entities.colorMethodType.byEntity; en.LineTypeName = lTypeName; }
                            // The inner circle uses the BO style colour instead of the tapping
                            // colour.
                            CheckColor(BlockName, out ColorToApply, out LayerName);
                            AddEntity(new Eyeshot.Entities.Circle(PCenter.Clone() as Geometry.Point3D, DTappingInit / 2.0), ColorToApply);
                            if (!string.IsNullOrEmpty(lTypeName)) { en = ReadEntities.Last(); en.LineTypeMethod = Eyeshot.Entities.colorMethodType.byEntity; en.LineTypeName = lTypeName; }
                        }
                        else
                        {
                            // Any other round hole is a single circle of radius D/2 in the chosen
                            // colour; D = 22 gives a radius of 11.
                            AddEntity(new Eyeshot.Entities.Circle(PCenter.Clone() as Geometry.Point3D, D / 2.0), ColorToApply);
                            if (!string.IsNullOrEmpty(lTypeName)) { en = ReadEntities.Last(); en.LineTypeMethod = Eyeshot.Entities.colorMethodType.byEntity; en.LineTypeName = lTypeName; }
                        }
                    }
                    else
                    {
                        // Slotted hole
                        CheckColor(BlockName, out ColorToApply, out LayerName);
                        // DHoriz and DVertical stretch the slot by B along X and by H along Y. R,
                        // DR, DT and DDT are half-diameter offsets to the right, left, up and down
                        // of an arc centre.
                        var DHoriz = new Geometry.Vector3D(B, 0, 0);
                        var DVertical = new Geometry.Vector3D(0, H, 0);
                        var R = new Geometry.Vector3D(D / 2.0, 0, 0);
                        var DR = new Geometry.Vector3D(-D / 2.0, 0, 0);
                        var DT = new Geometry.Vector3D(0, D / 2.0, 0);
                        var DDT = new Geometry.Vector3D(0, -D / 2.0, 0);

                        List<Eyeshot.Entities.ICurve> Cotours = new List<Eyeshot.Entities.ICurve>();
                        // When D > 0.01 the slot ends are rounded. Otherwise the slot is a plain B
                        // x H rectangle whose corner sits at the centre point.
                        if (D > 0.01)
                        {
                            // When both extents are below 0.01 the slot is a plain circle. It is
                            // added directly, so W does not rotate it.
                            if ((B < 0.01) && (H < 0.01))
                            {
                                // draw a circle
                                AddEntity(new Eyeshot.Entities.Circle(PCenter.Clone() as Geometry.Point3D, D / 2.0), ColorToApply);
                                if (!string.IsNullOrEmpty(lTypeName)) { en = ReadEntities.Last(); en.LineTypeMethod = Eyeshot.Entities.colorMethodType.byEntity; en.LineTypeName = lTypeName; }
                            }
                            else if (H < 0.01)
                            {
                                // A horizontal slot is a left half-arc from 90 to 270 degrees, a
                                // bottom line, a right half-arc centred B further on, and a top
                                // line back. With D = 20 and B = 50 at (0,0), the lines lie at y =
                                // -10 and y = 10 and the slot is 70 long overall.
                                Cotours.Add(new Eyeshot.Entities.Arc(PCenter.Clone() as Geometry.Point3D, D / 2.0, Math.PI / 2.0, 3.0 * Math.PI / 2.0));
                                Cotours.Add(new Eyeshot.Entities.Line(PCenter + DDT, PCenter + DDT + DHoriz));
                                Cotours.Add(new Eyeshot.Entities.Arc(PCenter + DHoriz, D / 2.0, -Math.PI / 2.0, Math.PI / 2.0));
                                Cotours.Add(new Eyeshot.Entities.Line(PCenter + DT + DHoriz, PCenter + DT));
                            }
                            else if (B < 0.01)
                            {
                                // A vertical slot follows the same pattern along Y: a bottom
                                // half-arc from -180 to 0 degrees, the right side, a top half-arc
                                // centred H higher, and the left side.
                                Cotours.Add(new Eyeshot.Entities.Arc(PCenter.Clone() as Geometry.Point3D, D / 2.0, -Math.PI, 0.0));
                                Cotours.Add(new Eyeshot.Entities.Line(PCenter + R, PCenter + R + DVertical));
                                Cotours.Add(new Eyeshot.Entities.Arc(PCenter + DVertical, D / 2.0, 0.0, Math.PI));
                                Cotours.Add(new Eyeshot.Entities.Line(PCenter + DR + DVertical, PCenter + DR));

                            }
                            else
                            {
                                // With both extents set, the slot is a rounded rectangle. Four
                                // quarter arcs centred at PCenter, +B, +B+H and +H are joined
                                // counterclockwise by straight sides, starting at the bottom left,
                                // for an outer size of (B+D) x (H+D).
                                Cotours.Add(new Eyeshot.Entities.Arc(PCenter.Clone() as Geometry.Point3D, D / 2.0, Math.PI, 3.0 * Math.PI / 2.0));
                                Cotours.Add(new Eyeshot.Entities.Line(PCenter + DDT, PCenter + DDT + DHoriz));
                                Cotours.Add(new Eyeshot.Entities.Arc(PCenter + DHoriz, D / 2.0, -Math.PI / 2.0, 0.0));
                                Cotours.Add(new Eyeshot.Entities.Line(PCenter + R + DHoriz,PCenter +  R + DHoriz + DVertical));
                                Cotours.Add(new Eyeshot.Entities.Arc(PCenter +DHoriz +DVertical, D / 2.0, 0.0, Math.PI / 2.0));
                                Cotours.Add(new Eyeshot.Entities.Line(PCenter + DT + DHoriz + DVertical, PCenter + DT + DVertical));
                                Cotours.Add(new Eyeshot.Entities.Arc(PCenter +DVertical, D / 2.0, Math.PI / 2.0, Math.PI));
                                Cotours.Add(new Eyeshot.Entities.Line(PCenter + DR + DVertical, PCenter + DR));
                            }
                        }
                        else
                        {
                            // With D <= 0.01 the rectangle is made of four straight lines running
                            // from PCenter through +B and +B+H to +H.
                            Cotours.Add(new Eyeshot.Entities.Line(PCenter.Clone() as Geometry.Point3D, PCenter + DHoriz));
                            Cotours.Add(new Eyeshot.Entities.Line(PCenter + DHoriz, PCenter + DHoriz + DVertical));
                            Cotours.Add(new Eyeshot.Entities.Line(PCenter + DHoriz + DVertical, PCenter + DVertical));
                            Cotours.Add(new Eyeshot.Entities.Line(PCenter + DVertical, PCenter.Clone() as Geometry.Point3D));
                        }

                        // The pieces become one CompositeCurve, rotated by W degrees about the
                        // hole centre; W = 90 gives pi/2 radians and W = 0 leaves it unchanged.
                        if (Cotours.Count > 0)
                        {
                            var ActiveContour = new Eyeshot.Entities.CompositeCurve(Cotours);
                            ActiveContour.Rotate(Math.PI * W / 180.0, Geometry.Vector3D.AxisZ, PCenter);
                            AddEntity(ActiveContour, ColorToApply);
                            if (!string.IsNullOrEmpty(lTypeName)) { en = ReadEntities.Last(); en.LineTypeMethod = Eyeshot.Entities.colorMethodType.byEntity; en.LineTypeName = lTypeName; }
                        }
                        // end of traitement sections rectangulaires
                    }
                }

            }
            return OutputError;
        }
        /// <summary>
        /// Each KA row becomes a straight line from (X1,Y1) to (X2,Y2) in the Bending style.
        /// Missing numbers read as 0, and the method returns true in every path.
        /// </summary>
        private bool DecodePlis(string BlockName, List<string> Content)
        {
            bool OutputError = true;
            Color ColorToApply = Color.Gray;
            string LayerName = "Default";
            Geometry.Point3D PCenter = new Geometry.Point3D(0.00, 0.00, 0.0);
            CheckColor(BlockName, out ColorToApply, out LayerName);
            Regex ParsingExpression = regExKA;
            foreach (var ContentElement in Content)
            {
                //recup parametres pour creer la ligne
                Match m = ParsingExpression.Match(ContentElement);
                if (m.Groups != null)
                {
                    var ListeGroupes = ParsingExpression.GetGroupNames();
                    double X1 = 0.0; // position
                    double Y1 = 0.0;
                    double X2 = 0.0; // position
                    double Y2 = 0.0;
                    double ANGLE = 0.0;
                    double RADIUS = 0.0;

                    double.TryParse(m.Groups["X1"].Value,
                        NumberStyles.Any, CultureInfo.InvariantCulture, out X1);
                    double.TryParse(m.Groups["Y1"].Value,
                        NumberStyles.Any, CultureInfo.InvariantCulture, out Y1);
                    double.TryParse(m.Groups["X2"].Value,
                        NumberStyles.Any, CultureInfo.InvariantCulture, out X2);
                    double.TryParse(m.Groups["Y2"].Value,
                        NumberStyles.Any, CultureInfo.InvariantCulture, out Y2);
                    double.TryParse(m.Groups["ANGLE"].Value,
                        NumberStyles.Any, CultureInfo.InvariantCulture, out ANGLE);
                    double.TryParse(m.Groups["RADIUS"].Value,
                        NumberStyles.Any, CultureInfo.InvariantCulture, out RADIUS);

                    string lTypeName = null;
                    // Only the sign of the angle matters for the line type: -90 gives a dashed
                    // line and 90 a solid one.
                    if (ANGLE < 0)
                        lTypeName = DashedLinePatternName;
                    else
                        lTypeName = null;
                    // Bend lines are drawn at z = 0, like every other entity in this reader.
                    AddEntity(new Eyeshot.Entities.Line(X1, Y1, 0, X2, Y2, 0), LayerName, ColorToApply);
                    Eyeshot.Entities.Entity en = null;
                    if (!string.IsNullOrEmpty(lTypeName)) { en = ReadEntities.Last(); en.LineTypeMethod = Eyeshot.Entities.colorMethodType.byEntity; en.LineTypeName = lTypeName; }
                }
            }
            return OutputError;
        }
        /// <summary>
        /// Builds a Text entity from each SI row at (X,Q), using HEIGHT as the text height and the
        /// rest of the row as the text. Rows with a plane letter update LastPlane, and rows without
        /// one reuse it. The method returns true in every path.
        /// </summary>
        private bool DecodeMarquageTexte(string BlockName, List<string> Content)
        {
            bool OutputError = true;
            Color ColorToApply = Color.Gray;
            string LayerName = "Default";
            Geometry.Point3D PCenter = new Geometry.Point3D(0.00, 0.00, 0.0);
            CheckColor(BlockName, out ColorToApply, out LayerName);
            // The SI pattern captures the height as digits only, so "10" gives a height of 10, and
            // the text runs to the end of the row.
            Regex ParsingExpression = regExSI;
            foreach (var ContentElement in Content)
            {
                //recup parametres pour creer la ligne
                Match m = ParsingExpression.Match(ContentElement);
                if (m.Groups != null)
                {
                    var ListeGroupes = ParsingExpression.GetGroupNames();
                    string PLANE = m.Groups["PLANE"].Value;
                    if (string.IsNullOrEmpty(PLANE))
                    {
                        if (!string.IsNullOrEmpty(LastPlane))
                            PLANE = LastPlane;
                    }
                    else
                        LastPlane = PLANE;

                    string DIM = m.Groups["DIM"].Value;
                    string ORIENTATION = m.Groups["ORIENTATION"].Value;
                    string TEXT = m.Groups["TEXT"].Value;
                    double X = 0.0;
                    double Q = 0.0;
                    double W = 0.0;
                    double HEIGHT = 0.0;
                    double.TryParse(m.Groups["X"].Value, NumberStyles.Any, CultureInfo.InvariantCulture, out X);
                    double.TryParse(m.Groups["Q"].Value, NumberStyles.Any, CultureInfo.InvariantCulture, out Q);
                    double.TryParse(m.Groups["W"].Value, NumberStyles.Any, CultureInfo.InvariantCulture, out W);
                    double.TryParse(m.Groups["HEIGHT"].Value, NumberStyles.Any, CultureInfo.InvariantCulture, out HEIGHT);

                    Eyeshot.Entities.Text TG = new Eyeshot.Entities.Text(X, Q, 0.0, TEXT, HEIGHT);
                    // The text is rotated about its insertion point only when |W| exceeds 0.1
                    // degrees; W = 45 gives pi/4 radians.
                    if (Math.Abs(W) > 0.10)
                        TG.Rotate(Math.PI * W / 180.0, Geometry.Vector3D.AxisZ, TG.InsertionPoint);
                    AddEntity(TG, LayerName, ColorToApply);

                }
            }
            return OutputError;

        }
        /// <summary>
        /// Reads the header by position and returns IsSheet, so the result is false for any part
        /// whose sheet flag is not "B". Indexes not handled (6, 10, 11, 13 to 19, and above 23) are
        /// ignored.
        /// </summary>
        private bool DecodeHeader(List<string> HeaderContent)
        {
            // default response
            bool OutputError = false;

            // parse header
            Dictionary<string, string> HeaderInfos = new Dictionary<string, string>();
            // At least six lines are required. Otherwise nothing is set, the method returns false,
            // and the dimensions keep the zeros from Initialize.
            if ((HeaderContent != null) && (HeaderContent.Count > 5))
            {
                for (int i = 0; i < HeaderContent.Count; i++)
                {
                    // Indexes 0 to 3 become FIELD1 to FIELD4 and indexes 20 to 23 become COMMENT1
                    // to COMMENT4 (i - 19 gives 1 to 4). Each index is visited once, so no key is
                    // added twice to the dictionary.
                    switch (i)
                    {
                        case 0:
                        case 1:
                        case 2:
                        case 3:
                            HeaderInfos.Add("FIELD" + (i + 1).ToString(), HeaderContent[i]);
                            break;
                        case 4:
                            HeaderInfos.Add("MATTYP", HeaderContent[i]);
                            break;
                        case 5:
                            HeaderInfos.Add("QTY", HeaderContent[i]);
                            break;
                        case 7:
                            IsSheet = HeaderContent[i] == "B";
                            break;
                        case 8:
                            Length = StringProcess.GetDouble(HeaderContent[i]);
                            break;
                        case 9:
                            Height = StringProcess.GetDouble(HeaderContent[i]);
                            break;
                        case 12:
                            HeaderInfos.Add("THK", HeaderContent[i]);
                            Thickness = StringProcess.GetDouble(HeaderContent[i]);
                            break;
                        case 20:
                        case 21:
                        case 22:
                        case 23:
                            HeaderInfos.Add("COMMENT" + (i - 19).ToString(), HeaderContent[i]);
                            break;
                    }
                }

                // build texts
                OutputError = IsSheet;
                if (IsSheet)
                {
                    // The info text height is 1.5% of the part diagonal, and the text starts 1.5
                    // heights to the right of the part. For 1000 x 500 the diagonal is 1118.03,
                    // the height 16.77 and the text x position 1025.16.
                    var heightt = 0.015 * Math.Sqrt(Length * Length + Height * Height);
                    Geometry.Point3D RefPoint = new Geometry.Point3D(Length + 1.5 * heightt, 0);
                    ReaderInfoTextManager.InsertTexts(this, RefPoint, heightt, HeaderInfos);
                }
            }
            return OutputError;
        }
        /// <summary>
        /// Select a style depending on the entity type. The corresponding style is added in the drawing.
        /// </summary>
        /// <param name="BlockName"></param>
        /// <param name="ColorToApply"></param>
        /// <param name="LayerName"></param>
        private void CheckColor(string BlockName, out Color ColorToApply, out string LayerName)
        {
            // Starts from the Default style and replaces it when the block code names another one.
            // PU, SI, KO and MARK use Marking, KA uses Bending, MILL and SINK use Milling, and TAP
            // uses Tapping. Any other code, including BO, IK and AK, keeps Default.
            IxreZa.DrawingStyle AppliedStyle = base.Styles[(int)UnfoldingStylesIndexes.Default];
            ColorToApply = System.Drawing.Color.Black;
            switch (BlockName)
            {

                case "PU":
                    AppliedStyle = Styles[(int)UnfoldingStylesIndexes.Marking];
                    break;
                case "SI":
                    AppliedStyle = Styles[(int)UnfoldingStylesIndexes.Marking];
                    break;
                case "KO":
                    AppliedStyle = Styles[(int)UnfoldingStylesIndexes.Marking];
                    break;
                case "MARK":
                    AppliedStyle = Styles[(int)UnfoldingStylesIndexes.Marking];
                    break;
                case "KA":
                    AppliedStyle = Styles[(int)UnfoldingStylesIndexes.Bending];
                    break;
                case "MILL":
                    AppliedStyle = Styles[(int)UnfoldingStylesIndexes.Milling];
                    break;
                case "SINK":
                    AppliedStyle = Styles[(int)UnfoldingStylesIndexes.Milling];
                    break;
                case "TAP":
                    AppliedStyle = Styles[(int)UnfoldingStylesIndexes.Tapping];
                    break;
                case "BO":
                    AppliedStyle = Styles[(int)UnfoldingStylesIndexes.Default];
                    break;
                case "IK":
                    AppliedStyle = Styles[(int)UnfoldingStylesIndexes.Default];
                    break;
                case "AK":
                    AppliedStyle = Styles[(int)UnfoldingStylesIndexes.Default];
                    break;
                default:
                    AppliedStyle = Styles[(int)UnfoldingStylesIndexes.Default];
                    break;
            }
            // The layer is named after the style, so codes that share a style also share one layer
            // and one ACI-derived colour.
            LayerName = AppliedStyle.Name;
            // Apply style
            ColorToApply = ColorMgr.GetColorFromACI(AppliedStyle.ACADColorIndex);

            // Check the layer
            if (!this.Layers.Contains(LayerName))
            {
                // A missing layer is created with the style colour, so later calls with the same
                // style find it and add nothing.
                Layers.Add(new Eyeshot.Layer(LayerName, ColorToApply));
            }
        }
        #endregion
    }
}
