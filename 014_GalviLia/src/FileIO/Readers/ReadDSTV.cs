/*
 * Reads a DSTV NC text file describing a sheet part and turns its blocks into Eyeshot entities on
 * styled layers. LoadDSTV first fixes line endings where needed and splits the lines into
 * per-block string lists: header, outer and inner contours, laser and powder marking, holes, bends
 * and text. It then decodes the header before any geometry, so that Length, Height and Thickness
 * are known to the later decoders. Each decoder parses its rows with a named-group regex and
 * shares the LastPlane carry-over. It gets color and layer from CheckColor, adds entities through
 * AddEntity, and sometimes restyles the last item of ReadEntities as dashed. PFDoWork is the
 * background-worker entry and reports the load outcome through the DoWork result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using log4net;
using GalviLia.Tools;
using IxreZa;

namespace GalviLia.FileIO.Readers
{
    /// <summary>
    /// Reader built on PFReaderAsync. After a load the public block lists stay filled, so callers
    /// can inspect the raw rows of each block as well as the entities made from them.
    /// </summary>
    public class ReadDSTV : PFReaderAsync
    {
        /// <summary>
        /// Name of the dashed line type used for geometry on the hidden side. LoadDSTV sets it
        /// before any decoder runs, and the decoders assign it to an entity only when it is
        /// non-empty.
        /// </summary>
        private string DashedLineTypeName;        
        /** ST Bloc de l'entete*/
        public List<string> ST_Header { get; set; }
        /** BO Bloc des trous */
        public List<string> BO_Holes { get; set; }
        /** SI Bloc du texte en marquage ou decoupe(automatique si DXF) */
        public List<string> SI_TextMarking { get; set; }
        /** AK Bloc des contours exterieurs */
        public List<string> AK_External { get; set; }
        /** IK Bloc des contours interieurs  */
        public List<List<string>> IK_Internal { get; set; }
        /** PU Bloc des zones de marquage en poudre */
        public List<List<string>> PU_Powder { get; set; }
        /** KO Bloc des zones de marquage */
        public List<List<string>> KO_Marking { get; set; }
        /** KA Bloc des pliages*/
        public List<string> KA_Bending { get; set; }
        /** TO,UE,PR,SC */
        /** TO tool coordinates */
        /** UE middle line axis*/
        /** PR reglages des fenetres de traitement */
        /** SC points de rencontre de l'axe milieu de la piece pour panneau brut development*/
        public List<string> RemainingBlocks { get; set; }
        /// <summary>
        /// Set from the ninth ST row (index 8). Together with Height it sizes the fallback
        /// rectangle drawn when the AK block yields no segment, and it places the header info text
        /// to the right of the part.
        /// </summary>
        public double Length { get; set; }
        /// <summary>
        /// Set from the tenth ST row (index 9). Both Height and Length must exceed 0.1 for the
        /// fallback outline rectangle to be drawn.
        /// </summary>
        public double Height { get; set; }

        /// <summary>
        /// Set from the thirteenth ST row (index 12). A hole whose depth lies strictly between 0.1
        /// and Thickness minus 0.1 counts as blind. For example, with Thickness 19 a depth of 10 is
        /// blind but a depth of 19 is not.
        /// </summary>
        public double Thickness { get; set; }
        /// <summary>
        /// True only when the eighth ST row (index 7) is exactly "B". DecodeHeader returns this
        /// flag, so the load stops right after the header for any part that is not a sheet.
        /// </summary>
        public bool IsSheet { get; set; }
        private static readonly ILog logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        //RegularExpression Group PLANE = o,u,v,h for Block top bottom, left and right

        /** CTR v 247.5o 50t 0 0 0 0 0 ; 131cu 85q 30w 0= Ptx cad matid0 */
        private const string strRegExCTR = @"(?<PLANE>[ovuh]?)\s*(?<X>[+-]?\d*\.?\d*)(?<DIM>[o\ssu])\s*(?<Q>[+-]?\d*\.?\d*)(?<NOTCH>[t\sw]?)\s*(?<RADIUS>[+-]?\d*\.?\d*)\s*(?<TOP_BEVEL_ANGLE>[+-]?\d*\.?\d*)\s*(?<TOP_BEVEL_HEIGHT>[+-]?\d*\.?\d*)\s*(?<BOTTOM_BEVEL_ANGLE>[+-]?\d*\.?\d*)\s*(?<BOTTOM_BEVEL_HEIGHT>[+-]?\d*\.?\d*)";
        /// <summary>
        /// Contour row pattern: an optional plane letter, X, a one-character DIM marker, Q, an
        /// optional notch marker (t, w or whitespace), then radius and four bevel numbers. Every
        /// numeric group may match an empty string.
        /// </summary>
        private Regex regExCTR = new Regex(@"(?<PLANE>[ovuh]?)\s*(?<X>[+-]?\d*\.?\d*)(?<DIM>[o\ssu])\s*(?<Q>[+-]?\d*\.?\d*)(?<NOTCH>[t\sw]?)\s*(?<RADIUS>[+-]?\d*\.?\d*)\s*(?<TOP_BEVEL_ANGLE>[+-]?\d*\.?\d*)\s*(?<TOP_BEVEL_HEIGHT>[+-]?\d*\.?\d*)\s*(?<BOTTOM_BEVEL_ANGLE>[+-]?\d*\.?\d*)\s*(?<BOTTOM_BEVEL_HEIGHT>[+-]?\d*\.?\d*)");
        /** KOPU v 1096cu 105q 200= Ptx cad matid0*/
        private const string strRegExKOPU = @"(?<PLANE>[ovuh])\s*(?<X>[+-]?\d*\.?\d*)(?<DIM>[o\ssu])\s*(?<Q>[+-]?\d*\.?\d*)\s*(?<R>[+-]?\d*\.?\d*)";
        /// <summary>
        /// Pattern for marking-zone rows: a required plane letter, X, a one-character DIM marker, Q
        /// and one further number R.
        /// </summary>
        private Regex regExKOPU = new Regex(@"(?<PLANE>[ovuh])\s*(?<X>[+-]?\d*\.?\d*)(?<DIM>[o\ssu])\s*(?<Q>[+-]?\d*\.?\d*)\s*(?<R>[+-]?\d*\.?\d*)");
        /** BO o 15cu 20q l 6.2d1 0t1= Trou taraude cad matid0 name:TAP*/
        /** BO v 1100cu 421q l 6.9d1 1t1= Trou taraude cad matid0 name:TAP*/
        /** BO v 1050.724cu 131.522q 9.2d 10.4d 10.4d* 16.0d* 0.0d 90.0d= rail matid0*/
        /** BO v 290cu 10q m 8d2 0t1= Gravage repere cad matid0 name:MARK*/
        /** BO v 960cu 45.5q t 13.5d= Trou chant cad matid0 name:SINK*/
        /** BO v 12.03w++ 12.03q s 9.2d 10.4d 10.4d* 16.0d* 0.0d 90.0d M90**/
        // BO v 1125cu 50q t 18.5d= Lamello Trou chant cad matid0 name:SINK
        // BO v 50.8d 1125.016cu 200q t 8.5d ; 168.262cu 50q t 8.5d ; 1124.492cu 320q t 8.5d= Lamello Trous chant cad matid0 name:SINK
        private const string strRegExBO = @"(?<PLANE>[ovuh])\s*(?<X>[+-]?\d*\.?\d*)(?<DIM>[o\ssu])\s*(?<Q>[+-]?\d*\.?\d*)(?<HOLETYPE>[\sglms])\s*(?<D>[+-]?\d*\.?\d*)\s*(?<T>[+-]?\d*\.?\d*)(?<SLOTTED>[\sl]?)\s*(?<B>[+-]?\d*\.?\d*)\s*(?<H>[+-]?\d*\.?\d*)\s*(?<W>[+-]?\d*\.?\d*)";
        /// <summary>
        /// Hole row pattern: required plane, X, DIM marker and Q, then a one-character HOLETYPE
        /// (whitespace, g, l, m or s), diameter D and depth T. These are followed by an optional
        /// slot flag l and the slot width B, height H and angle W.
        /// </summary>
        private Regex regExBO = new Regex(@"(?<PLANE>[ovuh])\s*(?<X>[+-]?\d*\.?\d*)(?<DIM>[o\ssu])\s*(?<Q>[+-]?\d*\.?\d*)(?<HOLETYPE>[\sglms])\s*(?<D>[+-]?\d*\.?\d*)\s*(?<T>[+-]?\d*\.?\d*)(?<SLOTTED>[\sl]?)\s*(?<B>[+-]?\d*\.?\d*)\s*(?<H>[+-]?\d*\.?\d*)\s*(?<W>[+-]?\d*\.?\d*)");
        /** KA 22.0790u 299.33cu* 1218.33cu* 176.26u* 0.0a2 3i2 0a3 3i3 0a1= Ligne pliage cad matid0*/
        /** KA 18.5596u 1150.27cu 1220.5cu 176.26u -90 0 0 * **/
        /** KA 39.5596u 1454.76cu 1220.5cu 0 -90 0 0 **/
        private const string strRegExKA = @"(?<X1>[+-]?\d*\.?\d*)\s*(?<Y1>[+-]?\d*\.?\d*)\s*(?<X2>[+-]?\d*\.?\d*)\s*(?<Y2>[+-]?\d*\.?\d*)\s*(?<ANGLE>[+-]?\d*\.?\d*)\s*(?<RADIUS>\d*\.?\d*)";
        /// <summary>
        /// Bend row pattern of six numbers: start point X1 Y1, end point X2 Y2, an angle that may
        /// be signed, and an unsigned radius. Unlike the other patterns it has no plane group.
        /// </summary>
        private Regex regExKA = new Regex(@"(?<X1>[+-]?\d*\.?\d*)\s*(?<Y1>[+-]?\d*\.?\d*)\s*(?<X2>[+-]?\d*\.?\d*)\s*(?<Y2>[+-]?\d*\.?\d*)\s*(?<ANGLE>[+-]?\d*\.?\d*)\s*(?<RADIUS>\d*\.?\d*)");
        /** SI v 434cu 115q 7 0 loire**/
        /** SI v 910cu 22q 7 r loirez**/
        private const string strRegExSI = @"(?<PLANE>[ovuh])\s*(?<X>[+-]?\d*\.?\d*)(?<DIM>[o\ssu])\s*(?<Q>[+-]?\d*\.?\d*)\s*(?<W>[+-]?\d*\.?\d*)\s*(?<HEIGHT>\d*)(?<ORIENTATION>[r\sz])\s*(?<TEXT>.*)";
        /// <summary>
        /// Text row pattern: plane, X, DIM marker, Q, angle W, an integer HEIGHT, an orientation
        /// character (r, whitespace or z), and the rest of the row captured as TEXT.
        /// </summary>
        private Regex regExSI = new Regex(@"(?<PLANE>[ovuh])\s*(?<X>[+-]?\d*\.?\d*)(?<DIM>[o\ssu])\s*(?<Q>[+-]?\d*\.?\d*)\s*(?<W>[+-]?\d*\.?\d*)\s*(?<HEIGHT>\d*)(?<ORIENTATION>[r\sz])\s*(?<TEXT>.*)");

        /// <summary>
        /// Pair of diameters for a tapped hole. DExt is compared with the hole's D value, and DInt
        /// is the diameter of the inner circle drawn inside the outer one.
        /// </summary>
        private class Tapping
        {
            public double DExt {get;set;}
            public double DInt { get; set; }
        }
        /// <summary>
        /// Lookup table filled once by InitTappings from the constructor. DecodeTrous searches it
        /// in list order and takes the first entry within tolerance.
        /// </summary>
        private List<Tapping> Tappings;
        /// <summary>
        /// Only logs and builds the tapping table. The file itself is read later, in PFDoWork,
        /// through the base class FileName.
        /// </summary>
        public ReadDSTV(string FilePath) : base(FilePath)
        {
            logger.Info($"Create new DSTV reader for {FilePath}");
            InitTappings();
        }

        /// <summary>
        /// Fills Tappings in ascending DExt order. DecodeTrous accepts an entry when its DExt is
        /// within 2 percent of the hole diameter. For example, D 10.1 matches DExt 10.0 because 0.1
        /// is below 0.02 × 10.1 = 0.202.
        /// </summary>
        private void InitTappings()
        {
            logger.Debug($"initTappings");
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
        /// Resets every block list and the header values, so a new read never sees rows or sizes
        /// from a previous one. IK, PU and KO are lists of lists because each occurrence of those
        /// headers opens its own contour.
        /// </summary>
        protected override void Initialize()
        {
            logger.Debug($"DSTV reader initialize");
            base.Initialize();
            ST_Header = new List<string>();
            BO_Holes  = new List<string>();
            SI_TextMarking  = new List<string>();
            AK_External  = new List<string>();
            IK_Internal  = new List<List<string>>();
            PU_Powder  = new List<List<string>>();
            KO_Marking  = new List<List<string>>();
            KA_Bending  = new List<string>();
            RemainingBlocks = new List<string>();
            IsSheet = false;
            Length = 0;
            Height=0;
            Thickness =0;
        }
        /// <summary>
        /// Sets the worker result to true up front and changes it to false only when LoadDSTV
        /// reports failure. A null event argument is tolerated: the load still runs and only the
        /// result assignment is skipped.
        /// </summary>
        protected override void PFDoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            logger.Debug($"DSTV reader PFDoWork Enter");
            if (doWorkEventArgs != null)
            { 
                doWorkEventArgs.Result = true;              
            }
            // ouvrir le fichier DSTV
            if (!LoadDSTV(FileName))
            {
                if (doWorkEventArgs != null)
                {
                    doWorkEventArgs.Result = false;
                }
            }
            logger.Debug($"DSTV reader PFDoWork Exit");
        }

        /// <summary>
        /// Plane letter carried from row to row: a row without its own plane reuses the last one
        /// seen. LoadDSTV clears it before each block list, so the carry never crosses from one
        /// block or contour into the next.
        /// </summary>
        private string LastPlane = "";
        /// <summary>
        /// Runs in two phases. Raw lines are first sorted into block lists; these are then decoded
        /// in a fixed order: header, AK, each IK, each KO, each PU, BO, KA, SI. Returns false when
        /// the file does not exist or when the header step fails.
        /// </summary>
        private bool LoadDSTV(string FilePath) 
        {
            logger.Debug($"LoadDSTV file:{FilePath}");
            bool res = false;
            // Layer "0" with ACI color index 7 is added before any decoder adds its own styled
            // layers through CheckColor.
            Layers.Add("0", ColorMgr.GetColorFromACI(7));
            // add new linetype                                
            float[] pattern3 = new float[] { 0.0f, 2.0f, 0.0f, -2.0f };
            LineType lt3 = new LineType("SmallStipples", pattern3);
            if (!LineTypes.Contains(lt3))
                LineTypes.Add(lt3);
            DashedLineTypeName = "SmallStipples";
            // A missing file returns false before any byte is read, leaving the block lists empty
            // and no entities added.
            if (!File.Exists(FilePath))
            {
                return res;
            }
            int previous_char = 0;
            int current_char = 0;
            current_char = 0;
            int is_lf_sans_cr = 0;
            // Scans bytes only up to the first LF. If the byte before that LF is CR the file is
            // treated as CRLF; otherwise is_lf_sans_cr is set. A file with no LF at all keeps the
            // flag at 0 and is read as it is.
            using (FileStream fso = new FileStream(FilePath, FileMode.Open, FileAccess.Read))
            {
                fso.Seek(0, SeekOrigin.Begin);
                for (long ndx = 0; ndx < fso.Length; ndx++)
                {
                    previous_char = current_char;
                    current_char = fso.ReadByte();
                    if (current_char == 10) //  10=LF 
                    {
                        if (previous_char == 13) // 13=CR (carriage return)                           
                            break;
                        else
                        {
                            is_lf_sans_cr = 1;
                            break;
                        }
                    }
                }
            }
            byte cr = 13;
            // Fixed temporary file name under the user path. It is overwritten by every load that
            // needs line-ending conversion.
            string TempFilePath = Path.Combine(QuataRel.ReferencedFilesHelpers.GetPFUserPath(), "lectdxf1.tmp");
            // test du fichier pour voir s'il y a des LF sans CR ... Si oui, correction.
            if (is_lf_sans_cr == 1) {
                using (FileStream tfso = new FileStream(TempFilePath, FileMode.Create))
                {
                    using (FileStream fso = new FileStream(FilePath, FileMode.Open, FileAccess.Read))
                    {
                        for (long ndx = 0; ndx < fso.Length;ndx++)
                        {
                            previous_char = current_char;
                            current_char = fso.ReadByte();
                            if ((current_char == 10) && (previous_char != 13))
                            {
                                tfso.WriteByte(cr);
                            }
                            tfso.WriteByte((byte) current_char);
                        }
                    }
                }
            }
            // Every later step reads the converted copy when a conversion took place, and the
            // original file otherwise.
            string FilePathToRead="";
            if (is_lf_sans_cr == 1){
                FilePathToRead = TempFilePath;
            }
            else{
                FilePathToRead = FilePath;
            }
            ReadProgess(0, ParsingFileText);
            // Reads with the system default encoding and drops every line starting with "**",
            // which are comment rows. The remaining lines are trimmed, so indentation cannot
            // defeat the two-character header test below.
            var fichier = File.ReadAllLines(FilePathToRead,Encoding.Default).Where(x=> !x.StartsWith(@"**")).Select(x=> x.Trim()).ToList();
            // FallingBlock is the list that receives data rows. It stays null until the first
            // recognized header, so any rows before a header are dropped.
            List<string> FallingBlock = null;
            string BlockType="";
            logger.Debug($"Decode DSTV blocks");
            int SeqNb = 0;
            foreach (var item in fichier)
            {
                SeqNb++;
                // An exact "EN" row ends parsing, and later rows are ignored. The comparison is
                // case-sensitive, unlike the block-header switch below.
                if (item == "EN")
                {
                    FallingBlock = null;
                    BlockType = "";
                    break;
                }
                // Only rows of exactly two characters can switch the target list. Header names are
                // compared after conversion to upper case, so "bo" also opens the hole block.
                if (item.Length == 2)
                {
                    switch (item.ToUpper())
                    {
                        case "ST":
                            FallingBlock = ST_Header; BlockType = "ST";
                            break;
                        case "BO":
                            FallingBlock = BO_Holes; BlockType = "BO";
                            break;
                        case "SI":
                            FallingBlock = SI_TextMarking; BlockType = "SI";
                            break;
                        case "AK":
                            FallingBlock = AK_External; BlockType = "AK";
                            break;
                        case "IK":
                            // IK, PU and KO each open a fresh list and append it to their
                            // collection. For example, two IK headers produce two inner contours
                            // that are decoded separately, each starting with a cleared LastPlane.
                            FallingBlock = new List<string>(); IK_Internal.Add(FallingBlock); BlockType = "IK";
                            break;
                        case "PU":
                            FallingBlock = new List<string>(); PU_Powder.Add(FallingBlock); BlockType = "PU";
                            break;
                        case "KO":
                            FallingBlock = new List<string>(); KO_Marking.Add(FallingBlock); BlockType = "KO";
                            break;
                        case "KA":
                            FallingBlock = KA_Bending; BlockType = "KA";
                            break;
                        // These headers and the rows after them are stored together in
                        // RemainingBlocks, the header row included. They are kept as text only and
                        // are not decoded into entities.
                        case "SC":
                        case "TO":
                        case "UE":
                        case "PR":
                            FallingBlock = RemainingBlocks;
                            RemainingBlocks.Add(item);
                            break;
                        default:
                            // A two-character row that is not a known header is routed to
                            // RemainingBlocks when it starts with E, B, S, A, I, P or K and ends
                            // with "0". Any other two-character row is treated as data for the
                            // current block.
                            if (item.StartsWith("E") || item.StartsWith("B") || item.StartsWith("S") || item.StartsWith("A") || item.StartsWith("I") || item.StartsWith("P") || item.StartsWith("K"))
                            {
                                if (item.EndsWith("0") || item.StartsWith("1") || item.StartsWith("2") || item.StartsWith("3") || item.StartsWith("4") || item.StartsWith("5") || item.StartsWith("6") || item.StartsWith("7") || item.StartsWith("8") || item.StartsWith("9"))
                                {
                                    FallingBlock = RemainingBlocks;
                                    RemainingBlocks.Add(item);
                                    break;
                                }
                            }
                            if (FallingBlock != null)
                            {
                                FallingBlock.Add(item);
                            }
                            break;                        
                    }
                }
                else
                {
                    // Rows of any length other than two are data for the current block. This
                    // includes rows that trim to empty, which are added to the list like any other
                    // row.
                    if (FallingBlock != null)
                    {
                        Console.WriteLine($@"BC({BlockType})   :{item}");
                        FallingBlock.Add(item);
                    }
                }
                // Progress is reported per line during parsing. The fixed values from 50 to 95
                // below cover the decoding steps.
                UpdateProgress(SeqNb, fichier.Count, ParsingFileText);
            }
            // Read all DATA
            ReadProgess(50, LoadingEntitiesText);

            // The header is decoded first because Length, Height and Thickness feed the AK
            // fallback rectangle and the blind-hole depth test. A header that is not a sheet ends
            // the load here with false.
            if (!DecodeHeader(ST_Header))  return res;
            ReadProgess(55, LoadingEntitiesText);
            // decodage des contours
            LastPlane = "";
            // In this code only DecodeHeader can return false. Each decoder call still goes
            // through the same early-return path, so a failing step leaves the remaining blocks
            // undrawn.
            if (!DecodeContours("AK", AK_External)) return res;                       
            ReadProgess(60, LoadingEntitiesText);
            foreach (var item in IK_Internal)
            {
                LastPlane = "";
                if (!DecodeContours("IK",item)) return res;
            }
            // decodage des markings au laser
            ReadProgess(70, LoadingEntitiesText);
            foreach (var item in KO_Marking)
            {
                LastPlane = "";
                if (!DecodeContours("KO",item))      return res;
            }
            // decodage des markings en poudre
            ReadProgess(80, LoadingEntitiesText);
            foreach (var item in PU_Powder)
            {
                LastPlane = "";
                if (!DecodeContours("PU",item))   return res;
            }
            // decodage des trous
            ReadProgess(85, LoadingEntitiesText);
            // Holes are decoded after all contours. LastPlane is cleared first, so the first hole
            // row does not inherit a plane from the last contour.
            LastPlane = "";
            if (!DecodeTrous("BO", BO_Holes)) return res;
            // decodage des pliures
            ReadProgess(90, LoadingEntitiesText);
            LastPlane = "";
            // Bend lines come after the holes. DecodePlis takes no plane from the rows, but
            // LastPlane is still reset for consistency with the other steps.
            if (!DecodePlis("KA", KA_Bending)) return res;            
            // decodage des textes
            ReadProgess(95, LoadingEntitiesText);
            LastPlane = "";
            // Text marking is decoded last. Its entities go onto the style layer chosen for "SI".
            if (!DecodeMarquageTexte("SI", SI_TextMarking)) return res;
            res = true;
            return res;
        }

        /// <summary>
        /// Walks the rows as a polyline. The first accepted row only sets the start point. Each
        /// later accepted row draws from the previous point to its own, using the radius stored
        /// with the previous row: zero gives a line and any other value gives an arc. Rows that
        /// fail the regex are skipped.
        /// </summary>
        private bool DecodeContours(string BlockName, List<string> Content)
        {
            bool res = true;
            Point3D P1 = new Point3D(0, 0, 0);
            Point3D P2 = new Point3D(0, 0, 0);
            double rayon = 0;
            bool startocj = false;
            Color BlockColor = Color.Gray;
            string ContourLayerName = "Default";
            // Chooses color and layer once for the whole block, e.g. the "AK" and "IK" styles or
            // the shared marking style for "KO" and "PU".
            CheckColor(BlockName, out BlockColor, out ContourLayerName);
            Regex regExp = regExCTR;
            bool ExternalContourDrawn = false;
            foreach (var item in Content)
            {
                // Rows that do not match the pattern are skipped.
                Match PatternFound =regExp.Match(item);
                if (PatternFound.Success)
                {
                    var groupNames = regExp.GetGroupNames();
                    double XPTX = 0;
                    double QPTX = 0;
                    double R1 = 0;
                    var DIM = (PatternFound).Groups["DIM"].Value;
                    var NOTCH = (PatternFound).Groups["NOTCH"].Value;
                    var PLANE = (PatternFound).Groups["PLANE"].Value;
                    // A row with an empty plane inherits LastPlane. A row with its own plane
                    // updates LastPlane for the rows that follow in the same block.
                    if (String.IsNullOrEmpty(PLANE))
                    {
                        if (!String.IsNullOrEmpty(LastPlane))
                        {
                            PLANE = LastPlane;
                        }
                    }
                    else
                    {
                        LastPlane = PLANE;
                    }
                    XPTX = (PatternFound).Groups["X"].Value.StringToDouble_Any();
                    QPTX = (PatternFound).Groups["Q"].Value.StringToDouble_Any();
                    R1 = (PatternFound).Groups["RADIUS"].Value.StringToDouble_Any();
                    var TOP_BEVEL_ANGLE     = (PatternFound).Groups["TOP_BEVEL_ANGLE"].Value.StringToDouble_Any();
                    var TOP_BEVEL_HEIGHT    = (PatternFound).Groups["TOP_BEVEL_HEIGHT"].Value.StringToDouble_Any();
                    var BOTTOM_BEVEL_ANGLE  = (PatternFound).Groups["BOTTOM_BEVEL_ANGLE"].Value.StringToDouble_Any();
                    var BOTTOM_BEVEL_HEIGHT =(PatternFound).Groups["BOTTOM_BEVEL_HEIGHT"].Value.StringToDouble_Any();

                    string linetype = null;
                    // The dashed type applies only to plane h on KO and PU blocks. AK and IK
                    // contours stay solid on every plane.
                    if (PLANE == "h" && BlockName!="AK" && BlockName!="IK")
                    {
                        linetype = DashedLineTypeName;
                    }
                    else{
                        linetype = null;
                    }

                    P2.X = XPTX;
                    P2.Y = QPTX;
                    // When the NOTCH group holds t or w, the row neither draws anything nor moves
                    // the current point. A whitespace or empty notch makes the row a normal
                    // vertex.
                    if (String.IsNullOrEmpty(NOTCH.Trim())){
                        // add arc
                        if (startocj)
                        {
                            // The radius read on the previous vertex row decides the segment type:
                            // exactly zero gives a straight line from P1 to P2.
                            if (rayon == 0)
                            {
                                AddEntity(new devDept.Eyeshot.Entities.Line(P1.Clone() as Point3D, P2.Clone() as Point3D), ContourLayerName, BlockColor);
                                if (!String.IsNullOrEmpty(linetype))
                                {
                                    // AddEntity is expected to append to ReadEntities, so the last
                                    // entry is the line just added. That entry gets an
                                    // entity-level line type instead of the layer's line type.
                                    Entity lastEntity= ReadEntities.Last();
                                    lastEntity.LineTypeMethod = colorMethodType.byEntity;
                                    lastEntity.LineTypeName = linetype;
                                }
                                ExternalContourDrawn = true;
                            }
                            else
                            {
                                Circle A = new Circle(P1, Math.Abs(rayon));
                                Circle B = new Circle(P2, Math.Abs(rayon));
                                A.IntersectWith(B);
                                // Builds a third point on the arc. Pc is the chord midpoint and Vd
                                // is the unit left normal of P1→P2, reversed on plane h. For
                                // example, P1 (0,0), P2 (10,0) and radius 5 give Vd (0,1), hauteur
                                // −5 and P3 (5,−5); radius −5 gives P3 (5,5).
                                Point3D Pc = new Point3D((P1.X + P2.X) / 2, (P1.Y + P2.Y) / 2);
                                Vector3D Vd = new Vector3D(-(P2.Y - P1.Y), P2.X - P1.X);
                                Vd.Normalize();
                                if (PLANE == "h")
                                    Vd = -1 * Vd;
                                var demi_cord = P2.DistanceTo(P1) / 2.0;
                                // Sagitta of the arc: |r| minus the distance from the circle
                                // center to the chord, negated for a positive radius. With r 5 and
                                // a half chord of 3 this gives −(5 − 4) = −1. The Abs inside Sqrt
                                // avoids a negative root when the chord is longer than the
                                // diameter.
                                var hauteur = -Math.Sign(rayon) * (Math.Abs(rayon) - Math.Sqrt(Math.Abs(rayon * rayon - demi_cord * demi_cord)));
                                var P3 = Pc + hauteur * Vd;
                                // The arc is made from three points (start P1, middle P3, end P2).
                                // Clones are passed because P1 and P2 are reused and overwritten
                                // on the next row.
                                AddEntity(new devDept.Eyeshot.Entities.Arc(P1.Clone() as Point3D, P3.Clone() as Point3D, P2.Clone() as Point3D, false), ContourLayerName, BlockColor);
                                ExternalContourDrawn = true;
                                if (!String.IsNullOrEmpty(linetype))
                                {
                                    Entity lastEntity= ReadEntities.Last();
                                    lastEntity.LineTypeMethod = colorMethodType.byEntity;
                                    lastEntity.LineTypeName = linetype;
                                }
                            }
                        }

                        // P2 becomes the start of the next segment, and the radius read on this
                        // row applies to that next segment, not to the one just drawn.
                        P1.X = P2.X;
                        P1.Y = P2.Y;
                        rayon = R1;
                        startocj = true;
                    }
                }
            }

            // Just if no external contour is drawn, draw simple rectangle
            if (!ExternalContourDrawn && BlockName=="AK" && Length>0.1 && Height>0.1)
            {
                AddEntity(new devDept.Eyeshot.Entities.Line(0,0,Length,0), ContourLayerName, BlockColor);
                AddEntity(new devDept.Eyeshot.Entities.Line(Length,0,Length,Height), ContourLayerName, BlockColor);
                AddEntity(new devDept.Eyeshot.Entities.Line(Length,Height,0,Height), ContourLayerName, BlockColor);
                AddEntity(new devDept.Eyeshot.Entities.Line(0,Height,0,0), ContourLayerName, BlockColor);
            }
            return res;
        }
        /// <summary>
        /// Draws one shape per matching BO row: a plain circle, a tapped pair of circles, or a
        /// rotated slot outline. The style is chosen per row from the hole type, the depth and the
        /// angle. The dashed type marks blind holes on plane h.
        /// </summary>
        private bool DecodeTrous(string BlockName, List<string> Content)
        {
            bool res = true;
            Color BlockColor = Color.Gray;
            string ContourLayerName = "Default";
            Point3D P1 = new Point3D(0, 0, 0);
            CheckColor(BlockName, out BlockColor, out ContourLayerName);
            Regex regExp = regExBO;
            foreach (var item in Content)
            {
                Match PatternFound = regExp.Match(item);
                if (PatternFound.Success)
                {
                    var groupNames = regExp.GetGroupNames();
                    double X = 0;
                    double Q = 0;
                    double Diam = 0;
                    double Longueur = 0;
                    double Largeur=0;
                    double Hauteur=0;
                    double Angle=0;
                    var dim = (PatternFound).Groups["HOLETYPE"].Value;
                    var slotted = (PatternFound).Groups["SLOTTED"].Value;
                    // Same plane carry-over as in DecodeContours. LastPlane is shared with the
                    // other decoders but is reset by LoadDSTV before this block.
                    var plane = (PatternFound).Groups["PLANE"].Value;
                    if (String.IsNullOrEmpty(plane))
                    {
                        if (!String.IsNullOrEmpty(LastPlane))
                        {
                            plane = LastPlane;
                        }
                    }
                    else
                    {
                        LastPlane = plane;
                    }


                    X = (PatternFound).Groups["X"].Value.StringToDouble_Any();
                    Q = (PatternFound).Groups["Q"].Value.StringToDouble_Any();
                    Diam = (PatternFound).Groups["D"].Value.StringToDouble_Any();
                    Longueur = (PatternFound).Groups["T"].Value.StringToDouble_Any();
                    Largeur = (PatternFound).Groups["B"].Value.StringToDouble_Any();
                    Hauteur = (PatternFound).Groups["H"].Value.StringToDouble_Any();
                    Angle= (PatternFound).Groups["W"].Value.StringToDouble_Any();
                    P1.X = X;
                    P1.Y = Q;
                    string linetype = null;
                    // Dashed only for plane h holes whose depth T is strictly between 0.1 and
                    // Thickness minus 0.1. With Thickness 0 no depth passes, so nothing is dashed.
                    if (plane == "h" && Longueur > 0.1 && Longueur < Thickness - 0.1)
                    {
                        linetype = DashedLineTypeName;

                    }
                    else{
                        linetype = null;
                    }

                    // Style by hole type. Blank with blind depth uses SINK, otherwise BO. g and l
                    // use TAP, m uses MARK, and s uses SINK when the angle is 0 and MILL
                    // otherwise. Any other value keeps the color set by the previous row or by the
                    // initial call.
                    switch (dim.Trim())
                    {
                        case "":
                            if (Longueur > 0.1 && Longueur < Thickness - 0.1)
                            {
                                CheckColor("SINK", out BlockColor, out ContourLayerName);
                            }
                            else
                            {
                                CheckColor(BlockName, out BlockColor, out ContourLayerName);
                            }
                            break;
                        case "g":
                        case "l":
                            CheckColor("TAP", out BlockColor, out ContourLayerName);
                            break;
                        case "m":
                            CheckColor("MARK", out BlockColor, out ContourLayerName);
                            break;
                        case "s":
                            if (Angle == 0)
                            {
                                    CheckColor("SINK", out BlockColor, out ContourLayerName);
                            }
                            else
                            {
                                    CheckColor("MILL", out BlockColor, out ContourLayerName);
                            }
                            break;
                        default:
                            break;
                    }
                    // A whitespace or empty slot flag means a round hole. Only the tapped types g
                    // and l get the extra inner circle.
                    if (slotted.Trim()=="")
                    {
                        if (dim == "g" || dim == "l")
                        {
                            // Takes the first table entry whose DExt lies within 2 percent of D.
                            // With no match the inner diameter is 85 percent of D. For example, D
                            // 8 gives 6.8 from the table, while D 7.5 matches no entry and gives
                            // 6.375.
                            Tapping t = Tappings.Where(x => Math.Abs(x.DExt - Diam) < 0.02*Diam).FirstOrDefault();
                            double DiamInt = 0.0;
                            if (t != null)
                            {
                                DiamInt = t.DInt;
                            }
                            else
                            {
                                DiamInt = 0.85 * Diam;
                            }
                            // The outer circle is drawn in the TAP color. Circles in this method
                            // use the AddEntity overload without a layer name.
                            AddEntity(new Circle(P1.Clone() as Point3D, Diam / 2), BlockColor);
                            if (!String.IsNullOrEmpty(linetype))
                            {
                                Entity lastEntity= ReadEntities.Last();
                                lastEntity.LineTypeMethod = colorMethodType.byEntity;
                                lastEntity.LineTypeName = linetype;
                            }
                            // Switches back to the BO style, so the inner circle is drawn in the
                            // plain hole color instead of the TAP color.
                            CheckColor(BlockName, out BlockColor, out ContourLayerName);
                            AddEntity(new Circle(P1.Clone() as Point3D, DiamInt / 2), BlockColor);
                            if (!String.IsNullOrEmpty(linetype))
                            {
                                Entity lastEntity= ReadEntities.Last();
                                lastEntity.LineTypeMethod = colorMethodType.byEntity;
                                lastEntity.LineTypeName = linetype;
                            }
                        }
                        else
                        {
                            AddEntity(new Circle(P1.Clone() as Point3D, Diam / 2), BlockColor);
                            if (!String.IsNullOrEmpty(linetype))
                            {
                                Entity lastEntity= ReadEntities.Last();
                                lastEntity.LineTypeMethod = colorMethodType.byEntity;
                                lastEntity.LineTypeName = linetype;
                            }
                        }
                    }
                    else
                    {
                        // Slotted hole: the outline is built from P1, with Vx spanning width B
                        // along X and Vny spanning height H along Y. Vdx, Vndx, Vdy and Vndy
                        // offset by the radius D/2 in each axis direction.
                        CheckColor(BlockName, out BlockColor, out ContourLayerName);
                        Vector3D Vx = new Vector3D(Largeur, 0, 0);
                        Vector3D Vny = new Vector3D(0, Hauteur, 0);
                        Vector3D Vdx = new Vector3D(Diam / 2, 0, 0);
                        Vector3D Vndx = new Vector3D(-Diam / 2, 0, 0);
                        Vector3D Vdy = new Vector3D(0, Diam / 2, 0);
                        Vector3D Vndy = new Vector3D(0, -Diam / 2, 0);
                        List<ICurve> cc = new List<ICurve>();
                        if (Diam > 0.01)
                        {
                            // Both extents near zero make the slot degenerate into a plain circle
                            // of diameter D at P1.
                            if (Largeur< 0.01 && Hauteur< 0.01)
                            {
                                AddEntity(new Circle(P1.Clone() as Point3D, Diam / 2), BlockColor);
                                if (!String.IsNullOrEmpty(linetype))
                                {
                                    Entity lastEntity= ReadEntities.Last();
                                    lastEntity.LineTypeMethod = colorMethodType.byEntity;
                                    lastEntity.LineTypeName = linetype;
                                }
                            }
                            else if (Hauteur < 0.01)
                            {
                                // Horizontal slot: left half arc around P1, bottom line, right
                                // half arc around P1+Vx, top line back. For example, D 10 and B 20
                                // at (100,50) run the lines at y 45 and y 55 from x 100 to 120.
                                cc.Add(new Arc(P1.Clone() as Point3D,  Diam / 2,Math.PI/2.0,Math.PI*3/2));
                                cc.Add(new Line(P1 + Vndy, P1 + Vndy + Vx));
                                cc.Add(new Arc(P1 + Vx, Diam / 2, -Math.PI/2.0, Math.PI/2.0));
                                cc.Add(new Line(P1 + Vdy + Vx, P1 + Vdy));
                            }
                            else if (Largeur< 0.01)
                            {
                                // Vertical slot: lower half arc around P1, right line up by H,
                                // upper half arc around P1+Vny, left line back down.
                                cc.Add(new Arc(P1.Clone() as Point3D,  Diam / 2,-Math.PI,0));
                                cc.Add(new Line(P1 + Vdx, P1 + Vdx + Vny));
                                cc.Add(new Arc(P1 + Vny, Diam / 2,0,Math.PI));
                                cc.Add(new Line(P1 + Vndx + Vny, P1 + Vndx));
                            }
                            else // les 2 nez
                            {
                                    // Width and height both set: a rounded rectangle with quarter
                                    // arcs centered at the four corners P1, P1+Vx, P1+Vx+Vny and
                                    // P1+Vny, joined by straight sides offset by D/2.
                                    cc.Add(new Arc(P1.Clone() as Point3D,  Diam / 2,Math.PI,Math.PI*3/2));
                                    cc.Add(new Line(P1 + Vndy, P1 + Vndy + Vx));
                                    cc.Add(new Arc(P1 + Vx, Diam / 2,-Math.PI/2.0,0));
                                    cc.Add(new Line(P1+Vdx+Vx, P1 + Vdx+Vx + Vny));
                                    cc.Add(new Arc(P1+Vx+Vny, Diam / 2,0,Math.PI/2.0));
                                    cc.Add(new Line(P1 + Vdy+Vx +Vny, P1 + Vdy+Vny));
                                    cc.Add(new Arc(P1 + Vny, Diam / 2, Math.PI/2.0,Math.PI));
                                    cc.Add(new Line(P1 + Vndx+Vny, P1 + Vndx));                               
                            }
                        }
                        else
                        {
                            // lamelles en bout. Dessin rectangle
                            cc.Add(new Line(P1.Clone() as Point3D, P1 + Vx));
                            cc.Add(new Line(P1 + Vx, P1 + Vx + Vny));
                            cc.Add(new Line(P1 + Vx + Vny, P1 + Vny));
                            cc.Add(new Line(P1 + Vny, P1.Clone() as Point3D));
                        }                        
                        
                        if (cc.Count > 0)
                        {
                            // The curves are joined into one composite, which is rotated by angle
                            // W (degrees converted to radians) about P1 around the Z axis. For
                            // example, W 90 turns a horizontal slot upright around its first
                            // center.
                            var comp1 = new CompositeCurve(cc);
                            comp1.Rotate(Angle * Math.PI / 180, Vector3D.AxisZ, P1);
                            AddEntity(comp1, BlockColor);
                            if (!String.IsNullOrEmpty(linetype))
                            {
                                Entity lastEntity= ReadEntities.Last();
                                lastEntity.LineTypeMethod = colorMethodType.byEntity;
                                lastEntity.LineTypeName = linetype;
                            }
                        }
                    }

                }
            }
            return res;
        }

        /// <summary>
        /// Turns each KA row into one straight bend line from (X1,Y1) to (X2,Y2) at z 0, on the KA
        /// style layer. Rows whose angle is negative are drawn with the dashed type.
        /// </summary>
        private bool DecodePlis(string BlockName, List<string> Content)
        {
            bool res = true;
            Color BlockColor = Color.Gray;
            string ContourLayerName = "Default";
            Point3D P1 = new Point3D(0, 0, 0);
            CheckColor(BlockName, out BlockColor, out ContourLayerName);
            Regex regExp = regExKA;
            foreach (var item in Content)
            {
                Match PatternFound = regExp.Match(item);
                if (PatternFound.Groups != null)
                {
                    var groupNames = regExp.GetGroupNames();
                    double X = 0;
                    double Y = 0;
                    double X1 = 0;
                    double Y1 = 0;
                    double Radius = 0;
                    double Angle = 0;
                    X = PatternFound.Groups["X1"].Value.StringToDouble_Any();
                    Y = PatternFound.Groups["Y1"].Value.StringToDouble_Any();
                    X1 = PatternFound.Groups["X2"].Value.StringToDouble_Any();
                    Y1 = PatternFound.Groups["Y2"].Value.StringToDouble_Any();
                    Angle = PatternFound.Groups["ANGLE"].Value.StringToDouble_Any();
                    Radius = PatternFound.Groups["RADIUS"].Value.StringToDouble_Any();
                    string linetype = null;
                    // A negative bend angle selects the dashed type, and zero or positive angles
                    // stay solid. For example, the row "… -90 0 0" gives a dashed line.
                    if (Angle < 0 )
                    {
                        linetype = DashedLineTypeName;

                    }
                    else{
                        linetype = null;
                    }
                    // Bend lines use the overload with a layer name, so they land on the layer
                    // from CheckColor("KA").
                    AddEntity(new devDept.Eyeshot.Entities.Line(X, Y, 0, X1, Y1, 0), ContourLayerName, BlockColor);
                    if (!String.IsNullOrEmpty(linetype))
                    {
                        Entity lastEntity= ReadEntities.Last();
                        lastEntity.LineTypeMethod = colorMethodType.byEntity;
                        lastEntity.LineTypeName = linetype;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Places each SI row as a single-line Text entity at (X, Q, 0), with its height taken from
        /// the HEIGHT group and rotated by the W angle. It carries LastPlane over the same way as
        /// the other decoders.
        /// </summary>
        private bool DecodeMarquageTexte(string BlockName, List<string> Content)
        {
            bool res = true;
            Color BlockColor = Color.Gray;
            string ContourLayerName = "Default";
            Point3D P1 = new Point3D(0, 0, 0);
            CheckColor(BlockName, out BlockColor, out ContourLayerName);
            Regex regExp = regExSI;
            foreach (var item in Content)
            {
                Match PatternFound = regExp.Match(item);
                if (PatternFound.Groups != null)
                {
                    var groupNames = regExp.GetGroupNames();
                    var plane = PatternFound.Groups["PLANE"].Value;
                    if (String.IsNullOrEmpty(plane))
                    {
                        if (!String.IsNullOrEmpty(LastPlane))
                        {
                            plane = LastPlane;
                        }
                    }
                    else
                    {
                        LastPlane = plane;
                    }
                    var DIM = PatternFound.Groups["DIM"].Value;
                    var Orientation = PatternFound.Groups["ORIENTATION"].Value;
                    var TEXT = PatternFound.Groups["TEXT"].Value;
                    double X = 0;
                    double Q = 0;
                    double Angle = 0;
                    double Hauteur = 0;
                    X = PatternFound.Groups["X"].Value.StringToDouble_Any();
                    Q = PatternFound.Groups["Q"].Value.StringToDouble_Any();
                    Angle = PatternFound.Groups["W"].Value.StringToDouble_Any();
                    Hauteur = PatternFound.Groups["HEIGHT"].Value.StringToDouble_Any();
                    // plane = h = fond de panneau xy plan 
                    // plane = o = haut du panneau, xy plan, z = hauteur panneau
                    // plane = u = bas du panneau, xy plan, z = 0
                    // plane = v = cote panneau Yz plan, z = 0
                    devDept.Eyeshot.Entities.Text TxtToAdd = new devDept.Eyeshot.Entities.Text(X, Q, 0, TEXT, Hauteur);
                    // The rotation is about the text's insertion point and is skipped for angles
                    // within 0.1 degree of zero, so near-zero values leave the text unrotated.
                    if(Math.Abs(Angle)>0.1)
                       TxtToAdd.Rotate(Angle * Math.PI/180,Vector3D.AxisZ,TxtToAdd.InsertionPoint);
                    AddEntity(TxtToAdd, ContourLayerName, BlockColor);

                }
            }
            return res;
        }

        /// <summary>
        /// Maps fixed ST row positions to header values and to info fields for the text block. It
        /// returns true only for a sheet, so the header decides whether the geometry is loaded.
        /// </summary>
        private bool DecodeHeader(List<string> HeaderContent)
        {
            bool res = false;
            Dictionary<string, string> InfoDictionnary = new Dictionary<string, string>();
            if (HeaderContent != null)
            {
                // At least six header rows are needed; with fewer, the method returns false and
                // nothing else is decoded. Rows beyond index 23 are ignored.
                if (HeaderContent.Count > 5)
                {
                    for (int ndx = 0; ndx < HeaderContent.Count; ndx++)
                    {
                        switch (ndx)
                        {
                            //case 0: Version
                            //case 1: BLANK
                            //case 2: Profiel
                            //case 3: Artikelnummer - Ausziehnummer Pneumatisch Schema
                            case 0:
                            case 1:
                            case 2:
                            case 3:
                                // Indices 0 to 3 become FIELD1 to FIELD4, and indices 20 to 23
                                // become COMMENT1 to COMMENT4. Each key is used once, so
                                // Dictionary.Add cannot meet a duplicate.
                                InfoDictionnary.Add($@"FIELD{ndx + 1}", HeaderContent[ndx]);
                                break;
                            //case 4: staaltype ou ps ()
                            case 4:
                                InfoDictionnary.Add("MATTYP", HeaderContent[ndx]);
                                break;
                            //case 5:  aantal ou QTY (nombre de pièces)
                            case 5:
                                InfoDictionnary.Add("QTY", HeaderContent[ndx]);
                                break;
                            //case 6: positiekode ou POS.NR => Position at the mother assembly, used to help assembler => Mark
                            //case 7: Block B; plaat
                            case 7:
                                // Exact match on "B": a lower-case "b" or any other text marks the
                                // part as not a sheet.
                                if (HeaderContent[ndx] == "B")
                                    IsSheet = true;
                                else
                                    IsSheet = false;
                                break;
                            case 8:
                                double L = 0.1;
                                L = HeaderContent[ndx].StringToDouble_Any();
                                this.Length = L;
                                break;
                            case 9:
                                double H = 0.1;
                                H = HeaderContent[ndx].StringToDouble_Any();
                                this.Height = H;
                                break;
                            //case 10: X-bewerking; profile W = length, XFT
                            //case 11: Y-bewerking; profile W = length, XFT
                            //case 12: Z-bewerking ... Dikte des AB ... Déclaration épaisseur
                            case 12:
                                double Thk = 0.1;
                                InfoDictionnary.Add("THK", HeaderContent[ndx]);
                                Thk = HeaderContent[ndx].StringToDouble_Any();
                                this.Thickness = Thk;
                                break;
                            //case 13: blancko breedte=largeur ouverture mandril ou 0
                            //case 14: hoogte => hauteur ouvertures mandrils
                            //case 15: X-spiegeling
                            //case 16: Y-spiegeling
                            //case 17: positie van fort ou aanzet
                            //case 18: warmwalsen ou hr : Laminé à chaud : clwc clwh            
                            //case 19: oppervlak blancka
                            case 20:
                            case 21:
                            case 22:
                            case 23:
                                InfoDictionnary.Add($"COMMENT{ndx - 19}", HeaderContent[ndx]);
                                break;
                        }
                    }
                    // The header's result is the sheet flag itself. The info texts are only
                    // inserted for sheets.
                    res = this.IsSheet;
                    if (IsSheet)
                    {
                        // The text height is 1.5 percent of the part diagonal, and the text starts
                        // 1.5 heights to the right of the part. For example, Length 1000 and
                        // Height 500 give a diagonal of 1118.03, a height of 16.77 and an origin x
                        // of 1025.16.
                        var txtHeigth = 0.015 * Math.Sqrt(Length * Length + Height * Height);
                        Point3D txtOrigin = new Point3D(Length + 1.5 * txtHeigth, 0, 0);
                        GalviLia.Texts.Informations.ReaderInfoTextManager.InsertTexts(this, txtOrigin, txtHeigth, InfoDictionnary);
                    }

                }
            }
            return res;
        }
        /// <summary>
        /// Maps a block or hole-kind name to an entry of Styles and returns that style's name as
        /// the layer and its ACI index as the color. The layer is created on first use. Unlisted
        /// names such as "Default" fall back to Styles[0].
        /// </summary>
        private void CheckColor(string BlockName, out Color ColorToApply, out string LayerName)
        {
            // Styles must hold at least 17 entries, because "KA" reads index 16. A shorter list
            // makes the indexer fail on that name.
            DrawingStyle ColorInfo=Styles[0];
            ColorToApply = Color.Black;
            switch (BlockName)
            {
                case "AK":
                    ColorInfo=Styles[0]; 
                    break;
                case "IK":
                    ColorInfo=Styles[0];
                    break;
                case "BO":
                    ColorInfo=Styles[0];
                    break;
                case "TAP":
                    ColorInfo=Styles[13];
                    break;
                case "SINK":
                    ColorInfo=Styles[15];
                    break;
                case "MILL":
                    ColorInfo=Styles[15];
                    break;
                case "KA":
                    ColorInfo=Styles[16];
                    break;
                case "PU":
                case "SI":
                case "KO":
                case "MARK":
                    ColorInfo=Styles[3];
                    break;
            }
            LayerName = ColorInfo.Name;
            ColorToApply = ColorMgr.GetColorFromACI(ColorInfo.ACADColorIndex);
            // The layer is added only when missing, so repeated calls for the same style reuse one
            // layer with the color from its first creation.
            if (!Layers.Contains(LayerName))
            {
                Layers.Add(new Layer(LayerName, ColorToApply));
            }
        }
    }
}
