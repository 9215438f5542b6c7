using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Reflection;
using log4net;

namespace ACADColorMgr
{

    /// <summary>
    /// Transco couleurs index 256 couleurs ACAD <--> Couleurs RGB Hexa
    /// </summary>
    public class ColorManager
    {
        // Logger
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Several indexes may share one colour; only the first index read for a colour is kept
        /// here, so the reverse lookup of a shared colour returns that first index.
        /// </summary>
        private Dictionary<Color, int> _ColorToACI = new Dictionary<Color, int>();
        private Dictionary<int, Color> _ACIToColor = new Dictionary<int, Color>();
        private Dictionary<int, Color> _PartIndexToColor = new Dictionary<int, Color>();


        public void LoadConfiguration(string ConfigurationFilePath)
        {
            log.Info("Load ACAD colors configuration:" + ConfigurationFilePath);

            if (System.IO.File.Exists(ConfigurationFilePath))
            {
                string[] lines = System.IO.File.ReadAllLines(ConfigurationFilePath, Encoding.Default);
                if (lines.Length > 0)
                {
                    // Both maps are cleared only once the file has at least one line, so a missing
                    // or empty file keeps the previously loaded palette.
                    _ColorToACI.Clear();
                    _ACIToColor.Clear();
                    foreach (string line in lines)
                    {
                        string[] lineParts = line.Split(',');
                        if (lineParts.Length >= 2)
                        {
                            // FromHtml accepts forms such as "#FF0000" or a known colour name; an
                            // unparsable first field throws rather than skipping the line.
                            Color clrColor = ColorTranslator.FromHtml(lineParts[0]);

                            int aci = 0;
                            if (Int32.TryParse(lineParts[1], out aci))
                            {
                                // Conversion inverse impossible (Les couleur sont identiques
                                if (!_ColorToACI.ContainsKey(clrColor))
                                {
                                    _ColorToACI.Add(clrColor, aci);
                                }

                                // Add throws ArgumentException when an index appears twice in the
                                // file, which stops the load partway through with both maps
                                // already cleared.
                                _ACIToColor.Add(aci, clrColor);
                            }
                        }
                    }
                }
                else
                {
                    log.Warn("ACAD colors configuration file empty:" + ConfigurationFilePath);
                }
            }
            else
            {
                log.Error("ACAD colors configuration file not found:" + ConfigurationFilePath);
            }
        }

        /// <summary>
        /// Get the nearest ACAD color position considering color distance
        /// </summary>
        /// <param name="InputColor">Color which has to be converted in ACAD ACI</param>
        /// <returns>An RGB color which exist in the ACAD index 256</returns>         
        public Color GetNearestACADColor(Color InputColor)
        {
            // Recherche de la couleur la plus proche
            Color res = Color.Empty;
            double originalColorR = Convert.ToDouble(InputColor.R);
            double originalColorG = Convert.ToDouble(InputColor.G);
            double originalColorB = Convert.ToDouble(InputColor.B);

            double dR = 0;
            double dG = 0;
            double dB = 0;
            double resd = double.MaxValue;
            double d = 0;

            // Ranks candidates by Euclidean distance in RGB, ignoring alpha. Example: input
            // (10,0,0) against (0,0,0) gives d = 10. With no palette loaded the loop does not run
            // and Color.Empty is returned.
            foreach (Color configColor in _ColorToACI.Keys)
            {
                dR = Math.Pow(Convert.ToDouble(configColor.R) - originalColorR, 2);
                dG = Math.Pow(Convert.ToDouble(configColor.G) - originalColorG, 2);
                dB = Math.Pow(Convert.ToDouble(configColor.B) - originalColorB, 2);
                d = Math.Sqrt(dB + dG + dR);

                // Pour stocker les couleurs en bdd on utilise directement les couleurs d'ACAD
                // => on ne fait pas d'interpolation
                if (d == 0)
                {
                    res = configColor;
                    break;
                }

                // Strict less-than keeps the first candidate found among equal distances, so ties
                // depend on dictionary enumeration order.
                if (d < resd)
                {   // Comparaison couleur la plus proche
                    resd = d;
                    res = configColor;
                }
            }

            return res;
        }

        /// <summary>
        /// Get the ACAD ACI from the provided color/RGB
        /// </summary>
        /// <param name="InputColor">Color to convert in ACAD ACI</param>
        /// <param name="Strict">False => search for the most appling color (gets the most close existing color). True => search for 
        /// the color which has to be the same</param>
        /// <returns>The ACAD ACI associated to the color</returns>
        public int GetACIFromColor(Color InputColor, bool Strict = false)
        {
            // TryGetValue overwrites this default with 0 when the colour is not found; the strict
            // branch puts 7 back for an unmatched colour.
            int aci = 7; // 7 = black
            if (Strict)
            {
                if (!_ColorToACI.TryGetValue(InputColor, out aci))
                    aci = 7;
            }
            else
            {
                // Also yields 0 when no palette is loaded, because the nearest colour is then
                // Color.Empty.
                _ColorToACI.TryGetValue(GetNearestACADColor(InputColor), out aci);
            }

            return aci;
        }

        /// <summary>
        /// Get the most appling color from the ACAD ACI number
        /// </summary>
        /// <param name="InputACI">The ACAD color index</param>
        /// <returns>Associated color EMPTY when ACI not found</returns>
        public Color GetColorFromACI(int InputACI)
        {
            Color res = Color.Empty;
            // A missing index leaves res as default(Color), which equals Color.Empty.
            _ACIToColor.TryGetValue(InputACI, out res);
            return res;
        }

        /// <summary>
        /// Loads the association between ACI and index with specific colors for tool parts        
        /// </summary>
        /// <param name="ConfigurationFilePath"></param>
        public void LoadPartsColor(string ConfigurationFilePath)
        {
            // Fichier balisé en 3 colonnes du type : R,V,B
            // 0,0,255
            // 0,255,0
            // 0,255,255
            // 255,0,0
            // 255,0,160
            // 255,0,255
            // 255,255,0
            // 255,255,255
            log.Info("Load CAM Part colors configuration :" + ConfigurationFilePath);

            // Part indexes start at 1 and follow the order of the data lines, so the first colour
            // line becomes index 1.
            int iIndex = 0;
            if (System.IO.File.Exists(ConfigurationFilePath))
            {
                string[] lines = System.IO.File.ReadAllLines(ConfigurationFilePath, Encoding.Default);
                if (lines.Length > 0)
                {
                    _PartIndexToColor.Clear();

                    foreach (string line in lines)
                    {
                        // Only an exact "R,V,B" header line is skipped; a header with spaces or
                        // different case reaches Convert.ToInt16 and throws.
                        if (line != ("R,V,B"))
                        {
                            string[] lineParts = line.Split(',');
                            if (lineParts.Length >= 3)
                            {
                                // Values above 255 pass ToInt16 but make FromArgb throw
                                // ArgumentException.
                                System.Drawing.Color clrColor = System.Drawing.Color.FromArgb(Convert.ToInt16(lineParts[0]), Convert.ToInt16(lineParts[1]), Convert.ToInt16(lineParts[2]));

                                _PartIndexToColor.Add( ++iIndex, clrColor);
                            }
                        }
                    }
                }
                else
                {
                    log.Warn("CAM Part colors configuration file empty:" + ConfigurationFilePath);
                }
            }
            else
            {
                log.Error("CAM Part colors configuration file not found:" + ConfigurationFilePath);
            }
        }

        /// <summary>
        /// GetColorFromPartColor : Get Color From Tool Color Part
        /// </summary>
        /// <param name="Index">Index of the CAM Part / index in the config file BEFORE providing index here ! </param>
        /// <returns></returns>
        public Color GetColorFromPartColors(int Index)
        {
            // Prise en compte des index sur 1 à N colonnes comme ACAD
            Color res = Color.Empty;
            // Any index past the loaded count is mapped to 0, which is never stored, so the lookup
            // returns Color.Empty; indexes of 0 or below give Empty as well.
            if (Index > _PartIndexToColor.Count())
                Index = 0;
            _PartIndexToColor.TryGetValue(Index, out res);
            return res;
        }
    }
}
