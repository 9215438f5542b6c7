/*
 * Reads a delimited text file of coordinates and turns it into lines on the layer of the first
 * drawing style. Initialize loads the parsing settings into fields: the separator, the columns
 * holding start and end coordinates, up to four strings to strip, the first and last data lines,
 * and an optional marker line after which reading begins. LoadXY then scans the file using those
 * fields. When no end columns are mapped it joins each valid point to the previous one; otherwise
 * each row gives one line. The read fails when the file or separator is missing or when no line
 * was added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Eyeshot = devDept.Eyeshot;
using devDept.Geometry;
using IxreZa;
using ACADColorMgr;
using System.IO;
using System.Text;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using log4net;


namespace GalviLia.FileIO.Readers
{
    public class ReadXY : PFReaderAsync
    {
        #region Fields
        /// <summary>
        /// One-based column numbers of the start point; by default X comes from the first column
        /// and Y from the second.
        /// </summary>
        private int iCoordXA = 1;
        private int iCoordYA = 2;
        /// <summary>
        /// End point columns; while both stay 0 the reader works in point mode and chains the
        /// points.
        /// </summary>
        private int iCoordXB = 0;
        private int iCoordYB = 0;
        /// <summary>
        /// Zero-based first and last accepted file lines, derived from the one-based settings.
        /// </summary>
        private int deb;
        private int fin;
        /// <summary>
        /// Becomes true once reading may begin: from the first line when no marker text is set,
        /// otherwise after the marker line.
        /// </summary>
        private bool Commence;
        private string separ = "\t";
        /// <summary>
        /// Up to four strings removed from or replaced in each data line before it is split.
        /// </summary>
        private string[] Ignore = new string[4];
        private string DebText = "";

        /// <summary>
        /// Highest column number mapped in the settings, or -1 when none is mapped.
        /// </summary>
        private int MaxCoordIDX = -1;

        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        /// <summary>
        /// Operation kinds that CheckColor maps to drawing styles; this reader only passes Cut.
        /// </summary>
        private enum PFColorNames
        {
            Cut = 0,
            Marking = 1,
            Bending = 2,
            Milling = 3,
            Piercing = 4,
            Tapping = 5,
            CounterSink = 6,
            Comment = 7,
            OpenCut = 8,
            Construction = 9
        }

        #region Constructor
        /// <summary>
        /// Build a new instance of XY file reader
        /// </summary>
        /// <param name="FilePath"></param>
        public ReadXY(string FilePath) : base(FilePath)
        {
            logger.Info($"Create new XY file reader for {FilePath}");
        }
        #endregion
    
        protected override void Initialize()
        {
            logger.Debug($"Initialize Enter");
            base.Initialize();
                        
            logger.Debug($"Get XY parsing settings");
            string SeparateurXD = IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "CSV_SeparateurXY", "2"); ;
            string Separateur_CharXD = IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "CSV_Separateur_CharXY", "2"); ;

            // Separator codes are 0 for tab, 1 for comma, 2 for semicolon and 3 for the first
            // character of the custom setting; any other value falls back to tab. With code 3 and
            // no custom character, separ stays empty and LoadXY fails.
            switch (SeparateurXD.Trim())
            {
                case "0": separ = "\t"; break;//Par tabulation
                case "1": separ = ","; break;//Par virgule ","=";1";#TAB#=";2"
                case "2": separ = ";"; break;//Par point-virgule
                case "3": separ = ""; if (!string.IsNullOrEmpty(Separateur_CharXD)) separ = Separateur_CharXD[0].ToString(); break;//Par caractere
                default: separ = "\t"; break;
            }

            string[] Combo_Id = IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "CSV_ComboId_XY", "").Split('|');
            // Entry i of the list names what column i holds, so entry 0 is never read. Example:
            // "|1|2|3|4" maps X start to column 1, Y start to 2, X end to 3 and Y end to 4, and
            // MaxCoordIDX becomes 4. If a code repeats, the last column wins; an empty setting
            // keeps the defaults.
            for (int i = 1; i < Combo_Id.Length; i++)
            {
                switch (Combo_Id[i].Trim())
                {
                    case "1": { iCoordXA = i; if (MaxCoordIDX < i) MaxCoordIDX = i; break; }//x deb
                    case "2": { iCoordYA = i; if (MaxCoordIDX < i) MaxCoordIDX = i; break; }//y deb
                    case "3": { iCoordXB = i; if (MaxCoordIDX < i) MaxCoordIDX = i; break; }//x fin
                    case "4": { iCoordYB = i; if (MaxCoordIDX < i) MaxCoordIDX = i; break; }//y fin
                }
            }

            // The ignore strings come from four numbered settings, suffixes 0 to 3.
            for (int i = 0; i <= 3; i++)
            {
                Ignore[i] = IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "CSV_IgnoreXY" + i.ToString(), "");
            }
            // Both values are parsed with int.Parse, so a non-numeric setting throws. A start of 2
            // gives deb=1; an end of 0 gives -1, which is replaced by 1000000 so every later line
            // is accepted.
            deb = int.Parse(IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "CSV_Debut_DonneesXY", "2")) - 1;
            fin = int.Parse(IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "CSV_Fin_DonneesXY", "0")) - 1;
            if (fin < 0) fin = 1000000;
            DebText = IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "CSV_TCommenceLecture", "").Trim();
            // Without marker text, reading may start from the first line.
            if (string.IsNullOrEmpty(DebText)) Commence = true;

            logger.Debug($"Initialize Exit");
        }

        /// <summary>
        /// Worker callback for parsing XY file
        /// </summary>
        /// <param name="worker"></param>
        /// <param name="doWorkEventArgs"></param>
        protected override void PFDoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            logger.Debug("XY file reader PFDoWork Enter");

            // Preset to true and set to false only when LoadXY fails; a null argument skips the
            // report but still parses the file.
            if (doWorkEventArgs != null) doWorkEventArgs.Result = true;

            if (!LoadXY(FileName))
            {
                if (doWorkEventArgs != null) doWorkEventArgs.Result = false;
            }

            logger.Debug("XY file reader PFDoWork Exit");
        }
                
        private bool LoadXY(string FilePath)
        {
            logger.Debug($"LoadXY Enter for file:{FilePath}");
            bool res = false;

            // A missing file or an empty separator fails before any layer is added.
            if (!File.Exists(FilePath)) return res;
            if (string.IsNullOrEmpty(separ)) return res;

            //color of layers
            logger.Debug($"Init color and layers");
            Layers.Add("0", ColorMgr.GetColorFromACI(7));
            Color _Color = Color.Black;
            string _LayerName = "Default";
            // Every line goes to the layer that CheckColor picks for Cut, which is added to the
            // document if missing.
            CheckColor(PFColorNames.Cut, out _Color, out _LayerName);

            logger.Debug($"Parsing file");
            using (StreamReader str = new StreamReader(FilePath, Encoding.Default))
            {
                int iLine = 0;
                string ligne;
                List<Eyeshot.Entities.Line> Segments = new List<Eyeshot.Entities.Line>();
                Point3D PointRef = null;
                bool bLoad = false;
                while ((ligne = str.ReadLine()) != null)
                {
                    iLine++;
                    // Line range check: iLine counts from 1 while deb and fin are 0-based, so a start
                    // setting of 2 gives deb=1 and accepts line 2 onwards, up to and including the end line.
                    if (Commence && iLine > deb && iLine <= fin + 1 && ligne.Trim() != "")
                    {
                        // Each non-empty ignore string is cut once from the start of the line,
                        // then its remaining occurrences become separators. Example: separator ";"
                        // and ignore ":" turn "P1:10:20" into "P1;10;20". Splitting then uses only
                        // the first separator character and drops empty fields, so an empty field
                        // shifts the later columns left.
                        foreach (string sIgnore in Ignore.Where(x => !string.IsNullOrEmpty(x)))
                        {
                            if (ligne.StartsWith(sIgnore)) ligne = ligne.Substring(sIgnore.Length);
                            ligne = ligne.Replace(sIgnore, separ);
                        }
                        //Apply separator
                        string[] list_PointRef = ligne.Split(new char[] { separ[0] }, StringSplitOptions.RemoveEmptyEntries);
                        // Guarantees the highest configured column exists, including the default
                        // start columns when no mapping is configured.
                        if (list_PointRef.Length >= Math.Max(MaxCoordIDX, Math.Max(iCoordXA, iCoordYA)))
                        {
                            // Point mode applies when no end column is mapped; otherwise each row
                            // carries both ends of one line.
                            if(iCoordXB == 0 && iCoordYB == 0)
                            {
                                double tPX = 0, tPY = 0;

                                // The single & evaluates both parses, and the row counts only when
                                // both succeed. Values are trimmed of quotes and spaces and read
                                // with the invariant culture, so '.' is the decimal mark.
                                if (double.TryParse(list_PointRef[iCoordXA - 1].Trim(new char[] { '"', ' ' }), NumberStyles.Any, CultureInfo.InvariantCulture, out tPX) &
                                    double.TryParse(list_PointRef[iCoordYA - 1].Trim(new char[] { '"', ' ' }), NumberStyles.Any, CultureInfo.InvariantCulture, out tPY))
                                {
                                    Point3D SegEnd = new Point3D(tPX, tPY);
                                    // The first valid point only sets the reference, and each
                                    // later one draws a line from the previous point. Example:
                                    // rows (0,0), (10,0), (10,5) give two lines. A row that fails
                                    // to parse leaves the reference as it was, so the next point
                                    // joins across it.
                                    if (PointRef != null)
                                    {
                                        AddEntity(new Eyeshot.Entities.Line(PointRef.X, PointRef.Y, SegEnd.X, SegEnd.Y), _LayerName, _Color);
                                        bLoad = true;
                                    }
                                    PointRef = SegEnd;
                                }
                            }
                            else
                            {
                                double tPX0 = 0, tPY0 = 0, tPX1 = 0, tPY1 = 0;
                                // All four values must parse for the row to add a line; a bad row
                                // is skipped on its own.
                                if (double.TryParse(list_PointRef[iCoordXA - 1].Trim(new char[] { '"', ' ' }), NumberStyles.Any, CultureInfo.InvariantCulture, out tPX0) &
                                double.TryParse(list_PointRef[iCoordYA - 1].Trim(new char[] { '"', ' ' }), NumberStyles.Any, CultureInfo.InvariantCulture, out tPY0) &
                                double.TryParse(list_PointRef[iCoordXB - 1].Trim(new char[] { '"', ' ' }), NumberStyles.Any, CultureInfo.InvariantCulture, out tPX1) &
                                double.TryParse(list_PointRef[iCoordYB - 1].Trim(new char[] { '"', ' ' }), NumberStyles.Any, CultureInfo.InvariantCulture, out tPY1))
                                {
                                    AddEntity(new Eyeshot.Entities.Line(tPX0, tPY0, tPX1, tPY1), _LayerName, _Color);
                                    bLoad = true;
                                }
                            }
                        }
                    }
                    // The marker check runs after the range test, so the marker line itself is
                    // never read as data. iLine counts every line from the start of the file, so
                    // deb and fin are absolute line numbers, not counts after the marker.
                    if (!string.IsNullOrEmpty(DebText))
                    {
                        if (ligne.Trim() == DebText) Commence = true;
                    }
                    else Commence = true;
                }
                // A file that added no line counts as failed; returning here still disposes the
                // reader.
                if (!bLoad) return res;
            }

            logger.Debug($"LoadXY Exit");
            res = true;
            return res;
        }
        
        /// <summary>
        /// Retrieve colors used
        /// </summary>
        /// <param name="ColorName"></param>
        /// <param name="ColorToApply"></param>
        /// <param name="LayerName"></param>
        private void CheckColor(PFColorNames ColorName, out Color ColorToApply, out string LayerName)
        {
            // Starts from the first style so the out values are always set; each known kind then
            // picks a fixed style index.
            DrawingStyle PFLayer = Styles[0];
            ColorToApply = Color.Black;

            // Fallback style with ACI color 7 and a name read through GetText. It is used for
            // Piercing and Comment, which have no case below.
            DrawingStyle V2Layer = new DrawingStyle { ACADColorIndex = 7, LinePatternIndex = 0, Name = IxreZa.IxreZa.DefaultSettings.GetText(1131) };
            //Assign Style to user entity click for multi-sequence layer
            switch (ColorName)
            {
                case PFColorNames.Marking: PFLayer = Styles[3]; break; //3=MARK
                case PFColorNames.Bending: PFLayer = Styles[16]; break;//16=PLI
                case PFColorNames.Milling: PFLayer = Styles[15]; break;//15=FRA
                case PFColorNames.CounterSink: PFLayer = Styles[15]; break;//15=FRA 
                case PFColorNames.Tapping: PFLayer = Styles[13]; break;//13=TAR 
                case PFColorNames.Cut: PFLayer = Styles[0]; break;//0=DE1
                case PFColorNames.Construction: PFLayer = Styles[1]; break;//1=DE2
                case PFColorNames.OpenCut: PFLayer = Styles[2]; break;//2=DE3
                default: PFLayer = V2Layer; break;
            }
            //Style layer name
            LayerName = PFLayer.Name;
            //Style layer color
            ColorToApply = ColorMgr.GetColorFromACI(PFLayer.ACADColorIndex);

            //Add layer to the doc
            if (!Layers.Contains(LayerName)) Layers.Add(new Eyeshot.Layer(LayerName, ColorToApply));
        }

    }
}
