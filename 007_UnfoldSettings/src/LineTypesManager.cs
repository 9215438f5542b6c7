/*
 * Builds and serves a process-wide table of drawing line kinds. Each kind pairs a name with a
 * color index string and a dash pattern, and a 256-entry palette turns integer indices into
 * System.Drawing colors. InitLineTypesManager must run first: it rebuilds the pattern list, the
 * palette and the line-kind list, taking colors and patterns from a comma-separated file, from
 * registry values or from fixed defaults. The lookups then read this shared static state.
 * GetColorIndex and GetColor(eLineType) treat the enum value as a list position, and GetColor(int)
 * uses the palette or, for the PROFIRST caller, the ColorManager. Calling the enum lookups before
 * initialization fails on a null list.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using ACADColorMgr;
using System.IO;
namespace UnfoldSettings
{
    /// <summary>
    /// Holds only static members, so one set of lists serves the whole process.
    /// InitLineTypesManager assigns new lists instead of clearing the old ones, so code that kept a
    /// reference to an earlier list keeps seeing that list's old contents after a later
    /// initialization.
    /// </summary>
    public static class LineTypesManager
    {
        /// <summary>
        /// lineType liste
        /// </summary>
        public static List<LineType> _lineTypes;

        /// <summary>
        /// liste pattern
        /// </summary>
        public static List<LinePattern> _lPatterns;

        /// <summary>
        /// Null pattern
        /// </summary>
        public static float[] fDefaultStroke = null;

        /// <summary>
        /// BigStipples
        /// </summary>
        public static float[] fBigStipples = new float[] { 0.0f, 4.0f, 0.0f, -4.0f };

        /// <summary>
        /// SmallStipples
        /// </summary>
        public static float[] fSmallStipples = new float[] { 0.0f, 2.0f, 0.0f, -2.0f };

        /// <summary>
        /// OneBigOneSmallStipples
        /// </summary>
        public static float[] fOneBigOneSmallStipples = new float[] { 4.0f, -3.0f, 2.0f, -3.0f };
        /// <summary>
        /// Same values as fOneBigOneSmallStipples with one extra pair appended, six entries in all.
        /// Pattern construction receives whatever reference this field and the other pattern fields
        /// hold at the time of the call, so assigning a new array to one of these fields afterwards
        /// leaves already built patterns unchanged until the next initialization.
        /// </summary>
        public static float[] fOneBigTwoSmallStipples = new float[] { 4.0f, -3.0f, 2.0f, -3.0f, 2.0f, -3.0f };

        /// <summary>
        /// tableau des couleurs
        /// </summary>
        private static Color[] _lColorTable;

        /// <summary>
        /// color manager
        /// </summary>
        public static ColorManager _colorMgr = new ColorManager();

        /// <summary>
        /// Rebuilds all three lists from scratch on each call, so an earlier call's entries are
        /// dropped. Three sources are possible. An empty or null path, or a path to a missing
        /// file, uses the registry or fixed defaults, depending on ApplicationContext.CallerApp.
        /// An existing file supplies the colors and pattern positions.
        /// </summary>
        public static int InitLineTypesManager(string sColorFilePath)
        {
            // Never reassigned below, so the method returns -1 whichever branch runs; problems
            // such as a short color file show up as exceptions rather than through this value.
            int iReturn = -1;

            // New lists on each call mean repeated initializations replace entries rather than
            // appending duplicates after the old ones.
            _lineTypes = new List<LineType>();
            // The palette is built before any branch is chosen, so GetColor(int) has a table even
            // when a later step in this method throws.
            _lColorTable = GetTabCouleurs();
            _lPatterns = new List<LinePattern>();

            // The order of these Add calls fixes positions 0 to 10. The line-kind entries below
            // and the pattern numbers read from a color file both refer to these positions.
            // Position 0 always gets a null array. Position 1 gets whatever fDefaultStroke holds
            // at call time, which is null unless other code assigned it.
            _lPatterns.Add(new LinePattern("fThickStroke", null));
            _lPatterns.Add(new LinePattern("fThinStroke", fDefaultStroke));
            _lPatterns.Add(new LinePattern("BigStipples", fBigStipples));
            _lPatterns.Add(new LinePattern("SmallStipples", fSmallStipples));
            _lPatterns.Add(new LinePattern("OneBigTwoSmallStipples", fOneBigTwoSmallStipples));
            _lPatterns.Add(new LinePattern("OneBigOneSmallStipples", fOneBigOneSmallStipples));
            // These three patterns use literal arrays created anew on each call, unlike the
            // field-backed patterns above, so changing a public field cannot reach them.
            _lPatterns.Add(new LinePattern("fPattern", new float[] { 0.75f, -0.125f, 0.125f, -0.125f }));
            _lPatterns.Add(new LinePattern("fPatternAdjCorner", new float[] { 0.01f, -0.01f, 0.01f, -0.01f }));
            _lPatterns.Add(new LinePattern("fSinkingPattern", new float[] { 0.5f, -0.5f, 0.5f, -0.5f }));
            // DASHED2 and BORDER2 reuse the arrays of SmallStipples and OneBigOneSmallStipples
            // under other names. Positions 3 and 9 are therefore built from the same array
            // reference, and so are positions 5 and 10.
            _lPatterns.Add(new LinePattern("DASHED2", fSmallStipples));
            _lPatterns.Add(new LinePattern("BORDER2", fOneBigOneSmallStipples));
            // A null path, an empty path and a path to a nonexistent file all lead to the built-in
            // values; file content is read only in the branch further down.
            if (string.IsNullOrEmpty(sColorFilePath) || !File.Exists(sColorFilePath))
            {
                // A null CallerApp selects registry overrides for some kinds. Any non-null value,
                // PROFIRST included, takes the fixed defaults in the else branch.
                if (ApplicationContext.CallerApp==null)
                {
                    // Registry values are read under the Settings subkey of the root that
                    // SettingsManager returns, with an empty string passed as the third argument.
                    // Any null or empty result falls back to the fixed index written beside each
                    // read.
                    string sRegistryPath = Path.Combine(SettingsManager.GetRalnefenRoot() , "Settings");
                    string value = Common.RegistryManager.RegistryMgr.GetRegistryStrValue(sRegistryPath, "Coupe", "", false);
                    // Example: if the Coupe value is missing or empty, coupe gets color index
                    // "93"; if it holds "7", coupe gets "7". The value is stored as read, with no
                    // check that it is a number or lies in 0 to 255.
                    _lineTypes.Add(new LineType("coupe", string.IsNullOrEmpty(value) ? "93" : value, _lPatterns[1]));
                    value= Common.RegistryManager.RegistryMgr.GetRegistryStrValue(sRegistryPath, "Construction", "", false);
                    // Here construction takes pattern position 10 (BORDER2), while the
                    // fixed-default branch gives it position 5 (OneBigOneSmallStipples); both
                    // positions were built from the same array.
                    _lineTypes.Add(new LineType("construction", string.IsNullOrEmpty(value) ? "5" : value, _lPatterns[10]));
                    value= Common.RegistryManager.RegistryMgr.GetRegistryStrValue(sRegistryPath, "Ouvert", "", false);
                    _lineTypes.Add(new LineType("ouvert", string.IsNullOrEmpty(value) ? "4" : value, _lPatterns[1]));
                    // marquage, fraisurage, gravure, coupe_anti_horaire, chanfreinage and
                    // taraudage get fixed colors on this path, with no registry value consulted.
                    _lineTypes.Add(new LineType("marquage", "1", _lPatterns[1]));
                    _lineTypes.Add(new LineType("fraisurage", "246", _lPatterns[1]));
                    // The Marquage registry value sets the color of the pliage entry, with "40" as
                    // its fallback. It does not change the marquage entry added above, whose color
                    // stays "1".
                    value = Common.RegistryManager.RegistryMgr.GetRegistryStrValue(sRegistryPath, "Marquage", "", false);
                    _lineTypes.Add(new LineType("pliage", string.IsNullOrEmpty(value) ? "40" : value, _lPatterns[1]));
                    _lineTypes.Add(new LineType("gravure", "132", _lPatterns[1]));
                    _lineTypes.Add(new LineType("coupe_anti_horaire", "3", _lPatterns[1]));
                    _lineTypes.Add(new LineType("chanfreinage", "254", _lPatterns[1]));
                    _lineTypes.Add(new LineType("taraudage", "242", _lPatterns[1]));
                }
                else
                {
                    // Same ten kinds in the same order as the registry branch, so list positions 0
                    // to 9 name the same kind on every path; only the colors and the construction
                    // pattern differ.
                    _lineTypes.Add(new LineType("coupe", "93", _lPatterns[1]));
                    _lineTypes.Add(new LineType("construction", "5", _lPatterns[5]));
                    _lineTypes.Add(new LineType("ouvert", "4", _lPatterns[1]));
                    _lineTypes.Add(new LineType("marquage", "1", _lPatterns[1]));
                    _lineTypes.Add(new LineType("fraisurage", "246", _lPatterns[1]));
                    _lineTypes.Add(new LineType("pliage", "40", _lPatterns[1]));
                    _lineTypes.Add(new LineType("gravure", "132", _lPatterns[1]));
                    _lineTypes.Add(new LineType("coupe_anti_horaire", "3", _lPatterns[1]));
                    _lineTypes.Add(new LineType("chanfreinage", "254", _lPatterns[1]));
                    _lineTypes.Add(new LineType("taraudage", "242", _lPatterns[1]));
                    
                }
            }
            else if (File.Exists(sColorFilePath))
            {
                // Loads the shared ColorManager from a fixed file next to the executable, not from
                // sColorFilePath, and does so again on every call that takes this branch.
                _colorMgr.LoadConfiguration(Path.Combine(SettingsManager.PathExe, "ACADColors.cfg"));
                // Encoding.Default follows the runtime and system settings, so non-ASCII text in
                // the file may be read differently on different machines.
                using (StreamReader sr = new StreamReader(sColorFilePath, Encoding.Default))
                {
                    string ReadLine;
                    // The two lists grow in step, one pair per accepted line, so the same position
                    // in both always refers to the same file line.
                    List<string> lsColors = new List<string>();
                    List<int> liIndexPattern = new List<int>();
                    // Reads to the end of the stream. An empty file leaves both lists empty, and
                    // the first lookup below then throws.
                    while (!sr.EndOfStream)
                    {
                        ReadLine = sr.ReadLine();
                        // StringProcess.GetData splits each line on commas. A null result or fewer
                        // than three fields skips the line, so blank or short lines take up no
                        // position and do not shift the row numbers used below.
                        List<string> lsData = StringProcess.GetData(ReadLine, ',');
                        if (lsData != null && lsData.Count >= 3)
                        {
                            int idex;
                            // Only the second-last and last fields are used, so any fields before
                            // them are ignored. Example: "a,b,2,93" gives pattern position 2 and
                            // color "93". When parsing fails, TryParse leaves idex at 0, which
                            // selects fThickStroke with its null array.
                            int.TryParse(lsData[lsData.Count - 2], out idex);
                            liIndexPattern.Add(idex);
                            // The color stays as text exactly as GetData returned it; nothing here
                            // checks that it is a valid index.
                            lsColors.Add(lsData.Last());
                        }
                    }
                    // The reader is closed before the lookups below, and the using block also
                    // disposes it if anything inside throws.
                    sr.Close();
                    // The lookups need at least 22 accepted lines because position 21 is read. A
                    // shorter file throws ArgumentOutOfRangeException here or below, as does a
                    // pattern number outside 0 to 10. The patterns and palette are then already
                    // rebuilt and _lineTypes is left partly filled.
                    _lineTypes.Add(new LineType("coupe", lsColors[0], _lPatterns[liIndexPattern[0]]));
                    _lineTypes.Add(new LineType("construction", lsColors[1], _lPatterns[liIndexPattern[1]]));
                    _lineTypes.Add(new LineType("ouvert", lsColors[2], _lPatterns[liIndexPattern[2]]));
                    _lineTypes.Add(new LineType("marquage", lsColors[3], _lPatterns[liIndexPattern[3]]));
                    // File rows are not taken in list order. Counting accepted lines from 0,
                    // fraisurage reads row 15, pliage 16, gravure 17, coupe_anti_horaire 4,
                    // chanfreinage 21 and taraudage 13. Rows 5 to 12, 14, 18 to 20 and anything
                    // after 21 are parsed but not used.
                    _lineTypes.Add(new LineType("fraisurage", lsColors[15], _lPatterns[liIndexPattern[15]]));
                    _lineTypes.Add(new LineType("pliage", lsColors[16], _lPatterns[liIndexPattern[16]]));
                    _lineTypes.Add(new LineType("gravure", lsColors[17], _lPatterns[liIndexPattern[17]]));
                    _lineTypes.Add(new LineType("coupe_anti_horaire", lsColors[4], _lPatterns[liIndexPattern[4]]));
                    _lineTypes.Add(new LineType("chanfreinage", lsColors[21], _lPatterns[liIndexPattern[21]]));
                    // After this line ten entries exist at positions 0 to 9, in the same kind
                    // order as the built-in branches, even though the file rows behind them come
                    // in another order.
                    _lineTypes.Add(new LineType("taraudage", lsColors[13], _lPatterns[liIndexPattern[13]]));
                }
            }
            // These four entries are appended on every path. With all ten kinds present they land
            // at positions 10 to 13.
            _lineTypes.Add(new LineType("4Views", "18", _lPatterns[1]));
            // These trailing entries have fixed colors and the position 1 pattern whatever source
            // filled the entries before them.
            _lineTypes.Add(new LineType("VE_CONTACT", "60", _lPatterns[1]));
            _lineTypes.Add(new LineType("hachures", "1", _lPatterns[1]));
            _lineTypes.Add(new LineType("surface", "7", _lPatterns[1]));
            // Reached only when no lookup above threw, in which case the list holds the ten kinds
            // plus the four trailing entries.
            return iReturn;
        }
        /// <summary>
        /// Byte-per-channel color record; in this class it is used only by GetTabCouleursRGBA.
        /// </summary>
        private struct RGBA
        {
            public byte R, G, B, A;
            /// <summary>
            /// Takes ints and narrows each to a byte with an explicit cast. In the default
            /// unchecked context a value outside 0 to 255 keeps only its low 8 bits, so 256 becomes
            /// 0 and -1 becomes 255. Alpha defaults to 255, fully opaque.
            /// </summary>
            public RGBA(int R, int G, int B, int A = 255)
            {
                this.R = (byte)R;
                this.G = (byte)G;
                this.B = (byte)B;
                this.A = (byte)A;
            }
        }
        /// <summary>
        /// Fills a 256-entry RGBA table, one assignment per index, with the same red, green and
        /// blue values that GetTabCouleurs gives each index. A change to one table needs the
        /// matching change in the other to keep them in step.
        /// </summary>
        private static RGBA[] GetTabCouleursRGBA()
        {
            // Every index from 0 to 255 is assigned below, and each entry takes the default alpha
            // of 255.
            RGBA[] lColorTable = new RGBA[256];
            lColorTable[0] = new RGBA(0, 0, 0);
            lColorTable[1] = new RGBA(255, 0, 0);
            lColorTable[2] = new RGBA(255, 255, 0);
            lColorTable[3] = new RGBA(0, 255, 0);
            lColorTable[4] = new RGBA(0, 255, 255);
            lColorTable[5] = new RGBA(0, 0, 255);
            lColorTable[6] = new RGBA(255, 0, 255);
            lColorTable[7] = new RGBA(255, 255, 255);
            lColorTable[8] = new RGBA(65, 65, 65);
            lColorTable[9] = new RGBA(128, 128, 128);
            lColorTable[10] = new RGBA(255, 0, 0);
            lColorTable[11] = new RGBA(255, 170, 170);
            lColorTable[12] = new RGBA(189, 0, 0);
            lColorTable[13] = new RGBA(189, 126, 126);
            lColorTable[14] = new RGBA(129, 0, 0);
            lColorTable[15] = new RGBA(129, 86, 86);
            lColorTable[16] = new RGBA(104, 0, 0);
            lColorTable[17] = new RGBA(104, 69, 69);
            lColorTable[18] = new RGBA(79, 0, 0);
            lColorTable[19] = new RGBA(79, 53, 53);
            lColorTable[20] = new RGBA(255, 63, 0);
            lColorTable[21] = new RGBA(255, 191, 170);
            lColorTable[22] = new RGBA(189, 46, 0);
            lColorTable[23] = new RGBA(189, 141, 126);
            lColorTable[24] = new RGBA(129, 31, 0);
            lColorTable[25] = new RGBA(129, 96, 86);
            lColorTable[26] = new RGBA(104, 25, 0);
            lColorTable[27] = new RGBA(104, 78, 69);
            lColorTable[28] = new RGBA(79, 19, 0);
            lColorTable[29] = new RGBA(79, 59, 53);
            lColorTable[30] = new RGBA(255, 127, 0);
            lColorTable[31] = new RGBA(255, 212, 170);
            lColorTable[32] = new RGBA(189, 94, 0);
            lColorTable[33] = new RGBA(189, 157, 126);
            lColorTable[34] = new RGBA(129, 64, 0);
            lColorTable[35] = new RGBA(129, 107, 86);
            lColorTable[36] = new RGBA(104, 52, 0);
            lColorTable[37] = new RGBA(104, 86, 69);
            lColorTable[38] = new RGBA(79, 39, 0);
            lColorTable[39] = new RGBA(79, 66, 53);
            lColorTable[40] = new RGBA(255, 191, 0);
            lColorTable[41] = new RGBA(255, 234, 170);
            lColorTable[42] = new RGBA(189, 141, 0);
            lColorTable[43] = new RGBA(189, 173, 126);
            lColorTable[44] = new RGBA(129, 96, 0);
            lColorTable[45] = new RGBA(129, 118, 86);
            lColorTable[46] = new RGBA(104, 78, 0);
            lColorTable[47] = new RGBA(104, 95, 69);
            lColorTable[48] = new RGBA(79, 59, 0);
            lColorTable[49] = new RGBA(79, 73, 53);
            lColorTable[50] = new RGBA(255, 255, 0);
            lColorTable[51] = new RGBA(255, 255, 170);
            lColorTable[52] = new RGBA(189, 189, 0);
            lColorTable[53] = new RGBA(189, 189, 126);
            lColorTable[54] = new RGBA(129, 129, 0);
            lColorTable[55] = new RGBA(129, 129, 86);
            lColorTable[56] = new RGBA(104, 104, 0);
            lColorTable[57] = new RGBA(104, 104, 69);
            lColorTable[58] = new RGBA(79, 79, 0);
            lColorTable[59] = new RGBA(79, 79, 53);
            lColorTable[60] = new RGBA(191, 255, 0);
            lColorTable[61] = new RGBA(234, 255, 170);
            lColorTable[62] = new RGBA(141, 189, 0);
            lColorTable[63] = new RGBA(173, 189, 126);
            lColorTable[64] = new RGBA(96, 129, 0);
            lColorTable[65] = new RGBA(118, 129, 86);
            lColorTable[66] = new RGBA(78, 104, 0);
            lColorTable[67] = new RGBA(95, 104, 69);
            lColorTable[68] = new RGBA(59, 79, 0);
            lColorTable[69] = new RGBA(73, 79, 53);
            lColorTable[70] = new RGBA(127, 255, 0);
            lColorTable[71] = new RGBA(212, 255, 170);
            lColorTable[72] = new RGBA(94, 189, 0);
            lColorTable[73] = new RGBA(157, 189, 126);
            lColorTable[74] = new RGBA(64, 129, 0);
            lColorTable[75] = new RGBA(107, 129, 86);
            lColorTable[76] = new RGBA(52, 104, 0);
            lColorTable[77] = new RGBA(86, 104, 69);
            lColorTable[78] = new RGBA(39, 79, 0);
            lColorTable[79] = new RGBA(66, 79, 53);
            lColorTable[80] = new RGBA(63, 255, 0);
            lColorTable[81] = new RGBA(191, 255, 170);
            lColorTable[82] = new RGBA(46, 189, 0);
            lColorTable[83] = new RGBA(141, 189, 126);
            lColorTable[84] = new RGBA(31, 129, 0);
            lColorTable[85] = new RGBA(96, 129, 86);
            lColorTable[86] = new RGBA(25, 104, 0);
            lColorTable[87] = new RGBA(78, 104, 69);
            lColorTable[88] = new RGBA(19, 79, 0);
            lColorTable[89] = new RGBA(59, 79, 53);
            lColorTable[90] = new RGBA(0, 255, 0);
            lColorTable[91] = new RGBA(170, 255, 170);
            lColorTable[92] = new RGBA(0, 189, 0);
            lColorTable[93] = new RGBA(126, 189, 126);
            lColorTable[94] = new RGBA(0, 129, 0);
            lColorTable[95] = new RGBA(86, 129, 86);
            lColorTable[96] = new RGBA(0, 104, 0);
            lColorTable[97] = new RGBA(69, 104, 69);
            lColorTable[98] = new RGBA(0, 79, 0);
            lColorTable[99] = new RGBA(53, 79, 53);
            lColorTable[100] = new RGBA(0, 255, 63);
            lColorTable[101] = new RGBA(170, 255, 191);
            lColorTable[102] = new RGBA(0, 189, 46);
            lColorTable[103] = new RGBA(126, 189, 141);
            lColorTable[104] = new RGBA(0, 129, 31);
            lColorTable[105] = new RGBA(86, 129, 96);
            lColorTable[106] = new RGBA(0, 104, 25);
            lColorTable[107] = new RGBA(69, 104, 78);
            lColorTable[108] = new RGBA(0, 79, 19);
            lColorTable[109] = new RGBA(53, 79, 59);
            lColorTable[110] = new RGBA(0, 255, 127);
            lColorTable[111] = new RGBA(170, 255, 212);
            lColorTable[112] = new RGBA(0, 189, 94);
            lColorTable[113] = new RGBA(126, 189, 157);
            lColorTable[114] = new RGBA(0, 129, 64);
            lColorTable[115] = new RGBA(86, 129, 107);
            lColorTable[116] = new RGBA(0, 104, 52);
            lColorTable[117] = new RGBA(69, 104, 86);
            lColorTable[118] = new RGBA(0, 79, 39);
            lColorTable[119] = new RGBA(53, 79, 66);
            lColorTable[120] = new RGBA(0, 255, 191);
            lColorTable[121] = new RGBA(170, 255, 234);
            lColorTable[122] = new RGBA(0, 189, 141);
            lColorTable[123] = new RGBA(126, 189, 173);
            lColorTable[124] = new RGBA(0, 129, 96);
            lColorTable[125] = new RGBA(86, 129, 118);
            lColorTable[126] = new RGBA(0, 104, 78);
            lColorTable[127] = new RGBA(69, 104, 95);
            lColorTable[128] = new RGBA(0, 79, 59);
            lColorTable[129] = new RGBA(53, 79, 73);
            lColorTable[130] = new RGBA(0, 255, 255);
            lColorTable[131] = new RGBA(170, 255, 255);
            lColorTable[132] = new RGBA(0, 189, 189);
            lColorTable[133] = new RGBA(126, 189, 189);
            lColorTable[134] = new RGBA(0, 129, 129);
            lColorTable[135] = new RGBA(86, 129, 129);
            lColorTable[136] = new RGBA(0, 104, 104);
            lColorTable[137] = new RGBA(69, 104, 104);
            lColorTable[138] = new RGBA(0, 79, 79);
            lColorTable[139] = new RGBA(53, 79, 79);
            lColorTable[140] = new RGBA(0, 191, 255);
            lColorTable[141] = new RGBA(170, 234, 255);
            lColorTable[142] = new RGBA(0, 141, 189);
            lColorTable[143] = new RGBA(126, 173, 189);
            lColorTable[144] = new RGBA(0, 96, 129);
            lColorTable[145] = new RGBA(86, 118, 129);
            lColorTable[146] = new RGBA(0, 78, 104);
            lColorTable[147] = new RGBA(69, 95, 104);
            lColorTable[148] = new RGBA(0, 59, 79);
            lColorTable[149] = new RGBA(53, 73, 79);
            lColorTable[150] = new RGBA(0, 127, 255);
            lColorTable[151] = new RGBA(170, 212, 255);
            lColorTable[152] = new RGBA(0, 94, 189);
            lColorTable[153] = new RGBA(126, 157, 189);
            lColorTable[154] = new RGBA(0, 64, 129);
            lColorTable[155] = new RGBA(86, 107, 129);
            lColorTable[156] = new RGBA(0, 52, 104);
            lColorTable[157] = new RGBA(69, 86, 104);
            lColorTable[158] = new RGBA(0, 39, 79);
            lColorTable[159] = new RGBA(53, 66, 79);
            lColorTable[160] = new RGBA(0, 63, 255);
            lColorTable[161] = new RGBA(170, 191, 255);
            lColorTable[162] = new RGBA(0, 46, 189);
            lColorTable[163] = new RGBA(126, 141, 189);
            lColorTable[164] = new RGBA(0, 31, 129);
            lColorTable[165] = new RGBA(86, 96, 129);
            lColorTable[166] = new RGBA(0, 25, 104);
            lColorTable[167] = new RGBA(69, 78, 104);
            lColorTable[168] = new RGBA(0, 19, 79);
            lColorTable[169] = new RGBA(53, 59, 79);
            lColorTable[170] = new RGBA(0, 0, 255);
            lColorTable[171] = new RGBA(170, 170, 255);
            lColorTable[172] = new RGBA(0, 0, 189);
            lColorTable[173] = new RGBA(126, 126, 189);
            lColorTable[174] = new RGBA(0, 0, 129);
            lColorTable[175] = new RGBA(86, 86, 129);
            lColorTable[176] = new RGBA(0, 0, 104);
            lColorTable[177] = new RGBA(69, 69, 104);
            lColorTable[178] = new RGBA(0, 0, 79);
            lColorTable[179] = new RGBA(53, 53, 79);
            lColorTable[180] = new RGBA(63, 0, 255);
            lColorTable[181] = new RGBA(191, 170, 255);
            lColorTable[182] = new RGBA(46, 0, 189);
            lColorTable[183] = new RGBA(141, 126, 189);
            lColorTable[184] = new RGBA(31, 0, 129);
            lColorTable[185] = new RGBA(96, 86, 129);
            lColorTable[186] = new RGBA(25, 0, 104);
            lColorTable[187] = new RGBA(78, 69, 104);
            lColorTable[188] = new RGBA(19, 0, 79);
            lColorTable[189] = new RGBA(59, 53, 79);
            lColorTable[190] = new RGBA(127, 0, 255);
            lColorTable[191] = new RGBA(212, 170, 255);
            lColorTable[192] = new RGBA(94, 0, 189);
            lColorTable[193] = new RGBA(157, 126, 189);
            lColorTable[194] = new RGBA(64, 0, 129);
            lColorTable[195] = new RGBA(107, 86, 129);
            lColorTable[196] = new RGBA(52, 0, 104);
            lColorTable[197] = new RGBA(86, 69, 104);
            lColorTable[198] = new RGBA(39, 0, 79);
            lColorTable[199] = new RGBA(66, 53, 79);
            lColorTable[200] = new RGBA(191, 0, 255);
            lColorTable[201] = new RGBA(234, 170, 255);
            lColorTable[202] = new RGBA(141, 0, 189);
            lColorTable[203] = new RGBA(173, 126, 189);
            lColorTable[204] = new RGBA(96, 0, 129);
            lColorTable[205] = new RGBA(118, 86, 129);
            lColorTable[206] = new RGBA(78, 0, 104);
            lColorTable[207] = new RGBA(95, 69, 104);
            lColorTable[208] = new RGBA(59, 0, 79);
            lColorTable[209] = new RGBA(73, 53, 79);
            lColorTable[210] = new RGBA(255, 0, 255);
            lColorTable[211] = new RGBA(255, 170, 255);
            lColorTable[212] = new RGBA(189, 0, 189);
            lColorTable[213] = new RGBA(189, 126, 189);
            lColorTable[214] = new RGBA(129, 0, 129);
            lColorTable[215] = new RGBA(129, 86, 129);
            lColorTable[216] = new RGBA(104, 0, 104);
            lColorTable[217] = new RGBA(104, 69, 104);
            lColorTable[218] = new RGBA(79, 0, 79);
            lColorTable[219] = new RGBA(79, 53, 79);
            lColorTable[220] = new RGBA(255, 0, 191);
            lColorTable[221] = new RGBA(255, 170, 234);
            lColorTable[222] = new RGBA(189, 0, 141);
            lColorTable[223] = new RGBA(189, 126, 173);
            lColorTable[224] = new RGBA(129, 0, 96);
            lColorTable[225] = new RGBA(129, 86, 118);
            lColorTable[226] = new RGBA(104, 0, 78);
            lColorTable[227] = new RGBA(104, 69, 95);
            lColorTable[228] = new RGBA(79, 0, 59);
            lColorTable[229] = new RGBA(79, 53, 73);
            lColorTable[230] = new RGBA(255, 0, 127);
            lColorTable[231] = new RGBA(255, 170, 212);
            lColorTable[232] = new RGBA(189, 0, 94);
            lColorTable[233] = new RGBA(189, 126, 157);
            lColorTable[234] = new RGBA(129, 0, 64);
            lColorTable[235] = new RGBA(129, 86, 107);
            lColorTable[236] = new RGBA(104, 0, 52);
            lColorTable[237] = new RGBA(104, 69, 86);
            lColorTable[238] = new RGBA(79, 0, 39);
            lColorTable[239] = new RGBA(79, 53, 66);
            lColorTable[240] = new RGBA(255, 0, 63);
            lColorTable[241] = new RGBA(255, 170, 191);
            lColorTable[242] = new RGBA(189, 0, 46);
            lColorTable[243] = new RGBA(189, 126, 141);
            lColorTable[244] = new RGBA(129, 0, 31);
            lColorTable[245] = new RGBA(129, 86, 96);
            lColorTable[246] = new RGBA(104, 0, 25);
            lColorTable[247] = new RGBA(104, 69, 78);
            lColorTable[248] = new RGBA(79, 0, 19);
            lColorTable[249] = new RGBA(79, 53, 59);
            lColorTable[250] = new RGBA(51, 51, 51);
            lColorTable[251] = new RGBA(80, 80, 80);
            lColorTable[252] = new RGBA(105, 105, 105);
            lColorTable[253] = new RGBA(130, 130, 130);
            lColorTable[254] = new RGBA(190, 190, 190);
            lColorTable[255] = new RGBA(255, 255, 255);
            return lColorTable;
        }
        /// <summary>
        /// Builds the palette that InitLineTypesManager stores in _lColorTable and that
        /// GetColor(int) reads for callers other than PROFIRST. Each entry is created with
        /// Color.FromArgb(alpha, red, green, blue) and an alpha of 255, so the colors are opaque.
        /// </summary>
        private static Color[] GetTabCouleurs()
        {
            // A new array on every call, so each initialization gets its own palette rather than
            // sharing one instance with earlier calls.
            Color[] lColorTable = new Color[256];
            lColorTable[0] = Color.FromArgb(255, 0, 0, 0);
            lColorTable[1] = Color.FromArgb(255, 255, 0, 0);
            lColorTable[2] = Color.FromArgb(255, 255, 255, 0);
            lColorTable[3] = Color.FromArgb(255, 0, 255, 0);
            lColorTable[4] = Color.FromArgb(255, 0, 255, 255);
            lColorTable[5] = Color.FromArgb(255, 0, 0, 255);
            lColorTable[6] = Color.FromArgb(255, 255, 0, 255);
            lColorTable[7] = Color.FromArgb(255, 255, 255, 255);
            lColorTable[8] = Color.FromArgb(255, 65, 65, 65);
            lColorTable[9] = Color.FromArgb(255, 128, 128, 128);
            lColorTable[10] = Color.FromArgb(255, 255, 0, 0);
            lColorTable[11] = Color.FromArgb(255, 255, 170, 170);
            lColorTable[12] = Color.FromArgb(255, 189, 0, 0);
            lColorTable[13] = Color.FromArgb(255, 189, 126, 126);
            lColorTable[14] = Color.FromArgb(255, 129, 0, 0);
            lColorTable[15] = Color.FromArgb(255, 129, 86, 86);
            lColorTable[16] = Color.FromArgb(255, 104, 0, 0);
            lColorTable[17] = Color.FromArgb(255, 104, 69, 69);
            lColorTable[18] = Color.FromArgb(255, 79, 0, 0);
            lColorTable[19] = Color.FromArgb(255, 79, 53, 53);
            lColorTable[20] = Color.FromArgb(255, 255, 63, 0);
            lColorTable[21] = Color.FromArgb(255, 255, 191, 170);
            lColorTable[22] = Color.FromArgb(255, 189, 46, 0);
            lColorTable[23] = Color.FromArgb(255, 189, 141, 126);
            lColorTable[24] = Color.FromArgb(255, 129, 31, 0);
            lColorTable[25] = Color.FromArgb(255, 129, 96, 86);
            lColorTable[26] = Color.FromArgb(255, 104, 25, 0);
            lColorTable[27] = Color.FromArgb(255, 104, 78, 69);
            lColorTable[28] = Color.FromArgb(255, 79, 19, 0);
            lColorTable[29] = Color.FromArgb(255, 79, 59, 53);
            lColorTable[30] = Color.FromArgb(255, 255, 127, 0);
            lColorTable[31] = Color.FromArgb(255, 255, 212, 170);
            lColorTable[32] = Color.FromArgb(255, 189, 94, 0);
            lColorTable[33] = Color.FromArgb(255, 189, 157, 126);
            lColorTable[34] = Color.FromArgb(255, 129, 64, 0);
            lColorTable[35] = Color.FromArgb(255, 129, 107, 86);
            lColorTable[36] = Color.FromArgb(255, 104, 52, 0);
            lColorTable[37] = Color.FromArgb(255, 104, 86, 69);
            lColorTable[38] = Color.FromArgb(255, 79, 39, 0);
            lColorTable[39] = Color.FromArgb(255, 79, 66, 53);
            lColorTable[40] = Color.FromArgb(255, 255, 191, 0);
            lColorTable[41] = Color.FromArgb(255, 255, 234, 170);
            lColorTable[42] = Color.FromArgb(255, 189, 141, 0);
            lColorTable[43] = Color.FromArgb(255, 189, 173, 126);
            lColorTable[44] = Color.FromArgb(255, 129, 96, 0);
            lColorTable[45] = Color.FromArgb(255, 129, 118, 86);
            lColorTable[46] = Color.FromArgb(255, 104, 78, 0);
            lColorTable[47] = Color.FromArgb(255, 104, 95, 69);
            lColorTable[48] = Color.FromArgb(255, 79, 59, 0);
            lColorTable[49] = Color.FromArgb(255, 79, 73, 53);
            lColorTable[50] = Color.FromArgb(255, 255, 255, 0);
            lColorTable[51] = Color.FromArgb(255, 255, 255, 170);
            lColorTable[52] = Color.FromArgb(255, 189, 189, 0);
            lColorTable[53] = Color.FromArgb(255, 189, 189, 126);
            lColorTable[54] = Color.FromArgb(255, 129, 129, 0);
            lColorTable[55] = Color.FromArgb(255, 129, 129, 86);
            lColorTable[56] = Color.FromArgb(255, 104, 104, 0);
            lColorTable[57] = Color.FromArgb(255, 104, 104, 69);
            lColorTable[58] = Color.FromArgb(255, 79, 79, 0);
            lColorTable[59] = Color.FromArgb(255, 79, 79, 53);
            lColorTable[60] = Color.FromArgb(255, 191, 255, 0);
            lColorTable[61] = Color.FromArgb(255, 234, 255, 170);
            lColorTable[62] = Color.FromArgb(255, 141, 189, 0);
            lColorTable[63] = Color.FromArgb(255, 173, 189, 126);
            lColorTable[64] = Color.FromArgb(255, 96, 129, 0);
            lColorTable[65] = Color.FromArgb(255, 118, 129, 86);
            lColorTable[66] = Color.FromArgb(255, 78, 104, 0);
            lColorTable[67] = Color.FromArgb(255, 95, 104, 69);
            lColorTable[68] = Color.FromArgb(255, 59, 79, 0);
            lColorTable[69] = Color.FromArgb(255, 73, 79, 53);
            lColorTable[70] = Color.FromArgb(255, 127, 255, 0);
            lColorTable[71] = Color.FromArgb(255, 212, 255, 170);
            lColorTable[72] = Color.FromArgb(255, 94, 189, 0);
            lColorTable[73] = Color.FromArgb(255, 157, 189, 126);
            lColorTable[74] = Color.FromArgb(255, 64, 129, 0);
            lColorTable[75] = Color.FromArgb(255, 107, 129, 86);
            lColorTable[76] = Color.FromArgb(255, 52, 104, 0);
            lColorTable[77] = Color.FromArgb(255, 86, 104, 69);
            lColorTable[78] = Color.FromArgb(255, 39, 79, 0);
            lColorTable[79] = Color.FromArgb(255, 66, 79, 53);
            lColorTable[80] = Color.FromArgb(255, 63, 255, 0);
            lColorTable[81] = Color.FromArgb(255, 191, 255, 170);
            lColorTable[82] = Color.FromArgb(255, 46, 189, 0);
            lColorTable[83] = Color.FromArgb(255, 141, 189, 126);
            lColorTable[84] = Color.FromArgb(255, 31, 129, 0);
            lColorTable[85] = Color.FromArgb(255, 96, 129, 86);
            lColorTable[86] = Color.FromArgb(255, 25, 104, 0);
            lColorTable[87] = Color.FromArgb(255, 78, 104, 69);
            lColorTable[88] = Color.FromArgb(255, 19, 79, 0);
            lColorTable[89] = Color.FromArgb(255, 59, 79, 53);
            lColorTable[90] = Color.FromArgb(255, 0, 255, 0);
            lColorTable[91] = Color.FromArgb(255, 170, 255, 170);
            lColorTable[92] = Color.FromArgb(255, 0, 189, 0);
            lColorTable[93] = Color.FromArgb(255, 126, 189, 126);
            lColorTable[94] = Color.FromArgb(255, 0, 129, 0);
            lColorTable[95] = Color.FromArgb(255, 86, 129, 86);
            lColorTable[96] = Color.FromArgb(255, 0, 104, 0);
            lColorTable[97] = Color.FromArgb(255, 69, 104, 69);
            lColorTable[98] = Color.FromArgb(255, 0, 79, 0);
            lColorTable[99] = Color.FromArgb(255, 53, 79, 53);
            lColorTable[100] = Color.FromArgb(255, 0, 255, 63);
            lColorTable[101] = Color.FromArgb(255, 170, 255, 191);
            lColorTable[102] = Color.FromArgb(255, 0, 189, 46);
            lColorTable[103] = Color.FromArgb(255, 126, 189, 141);
            lColorTable[104] = Color.FromArgb(255, 0, 129, 31);
            lColorTable[105] = Color.FromArgb(255, 86, 129, 96);
            lColorTable[106] = Color.FromArgb(255, 0, 104, 25);
            lColorTable[107] = Color.FromArgb(255, 69, 104, 78);
            lColorTable[108] = Color.FromArgb(255, 0, 79, 19);
            lColorTable[109] = Color.FromArgb(255, 53, 79, 59);
            lColorTable[110] = Color.FromArgb(255, 0, 255, 127);
            lColorTable[111] = Color.FromArgb(255, 170, 255, 212);
            lColorTable[112] = Color.FromArgb(255, 0, 189, 94);
            lColorTable[113] = Color.FromArgb(255, 126, 189, 157);
            lColorTable[114] = Color.FromArgb(255, 0, 129, 64);
            lColorTable[115] = Color.FromArgb(255, 86, 129, 107);
            lColorTable[116] = Color.FromArgb(255, 0, 104, 52);
            lColorTable[117] = Color.FromArgb(255, 69, 104, 86);
            lColorTable[118] = Color.FromArgb(255, 0, 79, 39);
            lColorTable[119] = Color.FromArgb(255, 53, 79, 66);
            lColorTable[120] = Color.FromArgb(255, 0, 255, 191);
            lColorTable[121] = Color.FromArgb(255, 170, 255, 234);
            lColorTable[122] = Color.FromArgb(255, 0, 189, 141);
            lColorTable[123] = Color.FromArgb(255, 126, 189, 173);
            lColorTable[124] = Color.FromArgb(255, 0, 129, 96);
            lColorTable[125] = Color.FromArgb(255, 86, 129, 118);
            lColorTable[126] = Color.FromArgb(255, 0, 104, 78);
            lColorTable[127] = Color.FromArgb(255, 69, 104, 95);
            lColorTable[128] = Color.FromArgb(255, 0, 79, 59);
            lColorTable[129] = Color.FromArgb(255, 53, 79, 73);
            lColorTable[130] = Color.FromArgb(255, 0, 255, 255);
            lColorTable[131] = Color.FromArgb(255, 170, 255, 255);
            lColorTable[132] = Color.FromArgb(255, 0, 189, 189);
            lColorTable[133] = Color.FromArgb(255, 126, 189, 189);
            lColorTable[134] = Color.FromArgb(255, 0, 129, 129);
            lColorTable[135] = Color.FromArgb(255, 86, 129, 129);
            lColorTable[136] = Color.FromArgb(255, 0, 104, 104);
            lColorTable[137] = Color.FromArgb(255, 69, 104, 104);
            lColorTable[138] = Color.FromArgb(255, 0, 79, 79);
            lColorTable[139] = Color.FromArgb(255, 53, 79, 79);
            lColorTable[140] = Color.FromArgb(255, 0, 191, 255);
            lColorTable[141] = Color.FromArgb(255, 170, 234, 255);
            lColorTable[142] = Color.FromArgb(255, 0, 141, 189);
            lColorTable[143] = Color.FromArgb(255, 126, 173, 189);
            lColorTable[144] = Color.FromArgb(255, 0, 96, 129);
            lColorTable[145] = Color.FromArgb(255, 86, 118, 129);
            lColorTable[146] = Color.FromArgb(255, 0, 78, 104);
            lColorTable[147] = Color.FromArgb(255, 69, 95, 104);
            lColorTable[148] = Color.FromArgb(255, 0, 59, 79);
            lColorTable[149] = Color.FromArgb(255, 53, 73, 79);
            lColorTable[150] = Color.FromArgb(255, 0, 127, 255);
            lColorTable[151] = Color.FromArgb(255, 170, 212, 255);
            lColorTable[152] = Color.FromArgb(255, 0, 94, 189);
            lColorTable[153] = Color.FromArgb(255, 126, 157, 189);
            lColorTable[154] = Color.FromArgb(255, 0, 64, 129);
            lColorTable[155] = Color.FromArgb(255, 86, 107, 129);
            lColorTable[156] = Color.FromArgb(255, 0, 52, 104);
            lColorTable[157] = Color.FromArgb(255, 69, 86, 104);
            lColorTable[158] = Color.FromArgb(255, 0, 39, 79);
            lColorTable[159] = Color.FromArgb(255, 53, 66, 79);
            lColorTable[160] = Color.FromArgb(255, 0, 63, 255);
            lColorTable[161] = Color.FromArgb(255, 170, 191, 255);
            lColorTable[162] = Color.FromArgb(255, 0, 46, 189);
            lColorTable[163] = Color.FromArgb(255, 126, 141, 189);
            lColorTable[164] = Color.FromArgb(255, 0, 31, 129);
            lColorTable[165] = Color.FromArgb(255, 86, 96, 129);
            lColorTable[166] = Color.FromArgb(255, 0, 25, 104);
            lColorTable[167] = Color.FromArgb(255, 69, 78, 104);
            lColorTable[168] = Color.FromArgb(255, 0, 19, 79);
            lColorTable[169] = Color.FromArgb(255, 53, 59, 79);
            lColorTable[170] = Color.FromArgb(255, 0, 0, 255);
            lColorTable[171] = Color.FromArgb(255, 170, 170, 255);
            lColorTable[172] = Color.FromArgb(255, 0, 0, 189);
            lColorTable[173] = Color.FromArgb(255, 126, 126, 189);
            lColorTable[174] = Color.FromArgb(255, 0, 0, 129);
            lColorTable[175] = Color.FromArgb(255, 86, 86, 129);
            lColorTable[176] = Color.FromArgb(255, 0, 0, 104);
            lColorTable[177] = Color.FromArgb(255, 69, 69, 104);
            lColorTable[178] = Color.FromArgb(255, 0, 0, 79);
            lColorTable[179] = Color.FromArgb(255, 53, 53, 79);
            lColorTable[180] = Color.FromArgb(255, 63, 0, 255);
            lColorTable[181] = Color.FromArgb(255, 191, 170, 255);
            lColorTable[182] = Color.FromArgb(255, 46, 0, 189);
            lColorTable[183] = Color.FromArgb(255, 141, 126, 189);
            lColorTable[184] = Color.FromArgb(255, 31, 0, 129);
            lColorTable[185] = Color.FromArgb(255, 96, 86, 129);
            lColorTable[186] = Color.FromArgb(255, 25, 0, 104);
            lColorTable[187] = Color.FromArgb(255, 78, 69, 104);
            lColorTable[188] = Color.FromArgb(255, 19, 0, 79);
            lColorTable[189] = Color.FromArgb(255, 59, 53, 79);
            lColorTable[190] = Color.FromArgb(255, 127, 0, 255);
            lColorTable[191] = Color.FromArgb(255, 212, 170, 255);
            lColorTable[192] = Color.FromArgb(255, 94, 0, 189);
            lColorTable[193] = Color.FromArgb(255, 157, 126, 189);
            lColorTable[194] = Color.FromArgb(255, 64, 0, 129);
            lColorTable[195] = Color.FromArgb(255, 107, 86, 129);
            lColorTable[196] = Color.FromArgb(255, 52, 0, 104);
            lColorTable[197] = Color.FromArgb(255, 86, 69, 104);
            lColorTable[198] = Color.FromArgb(255, 39, 0, 79);
            lColorTable[199] = Color.FromArgb(255, 66, 53, 79);
            lColorTable[200] = Color.FromArgb(255, 191, 0, 255);
            lColorTable[201] = Color.FromArgb(255, 234, 170, 255);
            lColorTable[202] = Color.FromArgb(255, 141, 0, 189);
            lColorTable[203] = Color.FromArgb(255, 173, 126, 189);
            lColorTable[204] = Color.FromArgb(255, 96, 0, 129);
            lColorTable[205] = Color.FromArgb(255, 118, 86, 129);
            lColorTable[206] = Color.FromArgb(255, 78, 0, 104);
            lColorTable[207] = Color.FromArgb(255, 95, 69, 104);
            lColorTable[208] = Color.FromArgb(255, 59, 0, 79);
            lColorTable[209] = Color.FromArgb(255, 73, 53, 79);
            lColorTable[210] = Color.FromArgb(255, 255, 0, 255);
            lColorTable[211] = Color.FromArgb(255, 255, 170, 255);
            lColorTable[212] = Color.FromArgb(255, 189, 0, 189);
            lColorTable[213] = Color.FromArgb(255, 189, 126, 189);
            lColorTable[214] = Color.FromArgb(255, 129, 0, 129);
            lColorTable[215] = Color.FromArgb(255, 129, 86, 129);
            lColorTable[216] = Color.FromArgb(255, 104, 0, 104);
            lColorTable[217] = Color.FromArgb(255, 104, 69, 104);
            lColorTable[218] = Color.FromArgb(255, 79, 0, 79);
            lColorTable[219] = Color.FromArgb(255, 79, 53, 79);
            lColorTable[220] = Color.FromArgb(255, 255, 0, 191);
            lColorTable[221] = Color.FromArgb(255, 255, 170, 234);
            lColorTable[222] = Color.FromArgb(255, 189, 0, 141);
            lColorTable[223] = Color.FromArgb(255, 189, 126, 173);
            lColorTable[224] = Color.FromArgb(255, 129, 0, 96);
            lColorTable[225] = Color.FromArgb(255, 129, 86, 118);
            lColorTable[226] = Color.FromArgb(255, 104, 0, 78);
            lColorTable[227] = Color.FromArgb(255, 104, 69, 95);
            lColorTable[228] = Color.FromArgb(255, 79, 0, 59);
            lColorTable[229] = Color.FromArgb(255, 79, 53, 73);
            lColorTable[230] = Color.FromArgb(255, 255, 0, 127);
            lColorTable[231] = Color.FromArgb(255, 255, 170, 212);
            lColorTable[232] = Color.FromArgb(255, 189, 0, 94);
            lColorTable[233] = Color.FromArgb(255, 189, 126, 157);
            lColorTable[234] = Color.FromArgb(255, 129, 0, 64);
            lColorTable[235] = Color.FromArgb(255, 129, 86, 107);
            lColorTable[236] = Color.FromArgb(255, 104, 0, 52);
            lColorTable[237] = Color.FromArgb(255, 104, 69, 86);
            lColorTable[238] = Color.FromArgb(255, 79, 0, 39);
            lColorTable[239] = Color.FromArgb(255, 79, 53, 66);
            lColorTable[240] = Color.FromArgb(255, 255, 0, 63);
            lColorTable[241] = Color.FromArgb(255, 255, 170, 191);
            lColorTable[242] = Color.FromArgb(255, 189, 0, 46);
            lColorTable[243] = Color.FromArgb(255, 189, 126, 141);
            lColorTable[244] = Color.FromArgb(255, 129, 0, 31);
            lColorTable[245] = Color.FromArgb(255, 129, 86, 96);
            lColorTable[246] = Color.FromArgb(255, 104, 0, 25);
            lColorTable[247] = Color.FromArgb(255, 104, 69, 78);
            lColorTable[248] = Color.FromArgb(255, 79, 0, 19);
            lColorTable[249] = Color.FromArgb(255, 79, 53, 59);
            lColorTable[250] = Color.FromArgb(255, 51, 51, 51);
            lColorTable[251] = Color.FromArgb(255, 80, 80, 80);
            lColorTable[252] = Color.FromArgb(255, 105, 105, 105);
            lColorTable[253] = Color.FromArgb(255, 130, 130, 130);
            lColorTable[254] = Color.FromArgb(255, 190, 190, 190);
            lColorTable[255] = Color.FromArgb(255, 255, 255, 255);
            return lColorTable;
        }
        /// <summary>
        /// Looks up a color by integer index. The PROFIRST check is an exact, case-sensitive string
        /// comparison and runs before any range test. That caller therefore gets whatever the
        /// ColorManager returns for every index, including values outside 0 to 255.
        /// </summary>
        public static Color GetColor(int iAutodeskColorIndex)
        {
            if (ApplicationContext.CallerApp=="PROFIRST")
            {
                return _colorMgr.GetColorFromACI(iAutodeskColorIndex);
            }
            else if (iAutodeskColorIndex > -1 && iAutodeskColorIndex < 256 && _lColorTable != null)
            {
                // Reached only for indices 0 to 255 once the palette exists. Example: index 5
                // returns entry 5 of the table built by GetTabCouleurs.
                return _lColorTable[iAutodeskColorIndex];
            }
            else
            {
                // Covers negative indices, indices of 256 or more, and calls made before
                // InitLineTypesManager; for example, -1 and 300 both give Color.Black.
                return Color.Black;
            }
        }
        /// <summary>
        /// The enum value is used as a list position. A value at or beyond the number of added
        /// entries throws ArgumentOutOfRangeException.
        /// </summary>
        public static string GetColorIndex(eLineType eLType)
        {
            // Returns the color index string stored at that position, such as "93" for the first
            // entry when built from defaults; the string is not parsed here. Before
            // InitLineTypesManager has run, _lineTypes is null and this throws
            // NullReferenceException.
            return _lineTypes[(int)eLType].ColorIndex;
        }
        public static Color GetColor(eLineType eLType)
        {
            // Same position rule and the same failures as GetColorIndex; returns the Color
            // property of the entry stored at that position.
            return _lineTypes[(int)eLType].Color;
        }
    }
}
