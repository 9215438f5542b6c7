/*
 * Reads title-block information from drawing text entities into a dictionary of MetaData keyed by
 * field codes such as MAT, QTY or FIELD1, and serves the values back through a string indexer.
 * LoadMetaDataFromTexts resets the dictionary through InitDicoPF, then hands each line of text to
 * ChargeCartoucheTOL, which offers that line to every known field. PutValue matches a label at the
 * start of the line or a "#nn" code, PutValueMidPos matches a label anywhere, and both store into
 * the dictionary's entries. Symmetry, rotation and due-date lines get their own parsing. LoadXML
 * separately fills CartouMDataInsertTxts from an XML file under the user's application data
 * folder.
 */
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using IxreZa;
using System.IO;
using System.Xml.Serialization;
using GalviLia.Tools.Serialization;
using System;

namespace GalviLia.Texts.Informations
{
    public class PartInfoManager
    {
        /// <summary>
        /// Maps field code to parsed entry. InitDicoPF replaces the whole dictionary on each
        /// LoadMetaDataFromTexts.
        /// </summary>
        public SerializableDictionary<string, MetaData> PartMetaData { get; set; }

        /// <summary>
        /// Never returns null: a missing dictionary, a missing key and a null value all read as an
        /// empty string, so an absent field looks the same as an empty one.
        /// </summary>
        public string this[string ValueCode]
        {
            get
            {
                return FindInfoValue(ValueCode);
            }
        }

        private string FindInfoValue(string ValueCode)
        {
            if (PartMetaData != null && PartMetaData.ContainsKey(ValueCode))
            {
                var metaData = PartMetaData[ValueCode];
                if (metaData.Value != null)
                    return metaData.Value;
                else
                    return "";
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// Ends with a backslash because LoadXML appends the file name by plain string
        /// concatenation, not Path.Combine.
        /// </summary>
        private string XmlPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "Bralerix\\PROFIRST_V11\\");
        public PartInfoManager()
        {
            PartMetaData = new SerializableDictionary<string, MetaData>();
        }


        /// <summary>
        /// Returns true when at least one line matched any field. Every entity that is not a Text
        /// is cast to MultilineText and split into lines, so the list is expected to hold only
        /// those two kinds.
        /// </summary>
        public bool LoadMetaDataFromTexts(IEnumerable<Entity> lstTexts)
        {
            bool oRetour = false;
            //OUTIL POUR CHARGER LE CARTOUCHE
            InitDicoPF();
            foreach (Entity et in lstTexts)
            {
                if (et is Text)
                {
                    // ChargeCartoucheTOL sits before the || so every line is still parsed after
                    // oRetour has become true.
                    oRetour = ChargeCartoucheTOL((et as Text).TextString) || oRetour;
                }
                else
                {
                    // "\r\n" is listed before "\n" so Windows line ends split as one separator and
                    // no line keeps a trailing carriage return. Empty lines are kept and passed on
                    // as well.
                    string[] strLines = ((et as MultilineText).TextString).Split(new string[] { "\r\n", "\n" }, System.StringSplitOptions.None).ToList().ToArray();
                    foreach (string strLine in strLines)
                    {
                        oRetour = ChargeCartoucheTOL(strLine) || oRetour;
                    }
                }
            }
            return oRetour;
        }


        /// <summary>
        /// Seeds every key that ChargeCartoucheTOL writes by index, such as MAT or DESC, so
        /// PutValueMidPos does not hit a missing key. DELAY_* keys are seeded as well.
        /// </summary>
        private void InitDicoPF()
        {
            // A fresh dictionary means no value from an earlier load carries over, and every
            // seeded key starts empty.
            PartMetaData = new SerializableDictionary<string, MetaData>();

            AddCartouTxt("CUST", IxreZa.IxreZa.DefaultSettings.GetText(228), "");
            AddCartouTxt("QTY", IxreZa.IxreZa.DefaultSettings.GetText(240), "");
            AddCartouTxt("MAT", IxreZa.IxreZa.DefaultSettings.GetText(1313), "");
            AddCartouTxt("MATTYP", IxreZa.IxreZa.DefaultSettings.GetText(236), "");
            AddCartouTxt("THK", IxreZa.IxreZa.DefaultSettings.GetText(237), "");
            AddCartouTxt("MACH", IxreZa.IxreZa.DefaultSettings.GetText(2747), "");
            AddCartouTxt("RULE", IxreZa.IxreZa.DefaultSettings.GetText(2748), "");
            AddCartouTxt("FIELD1", IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "PartUserLabel1", IxreZa.IxreZa.DefaultSettings.GetText(1647)), "");
            AddCartouTxt("FIELD2", IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "PartUserLabel2", IxreZa.IxreZa.DefaultSettings.GetText(1648)), "");
            AddCartouTxt("FIELD3", IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "PartUserLabel3", IxreZa.IxreZa.DefaultSettings.GetText(1649)), "");
            AddCartouTxt("FIELD4", IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "PartUserLabel4", IxreZa.IxreZa.DefaultSettings.GetText(1650)), "");
            AddCartouTxt("FIELD5", IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "PartUserLabel5", IxreZa.IxreZa.DefaultSettings.GetText(1651)), "");
            AddCartouTxt("FIELD6", IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "PartUserLabel6", IxreZa.IxreZa.DefaultSettings.GetText(1652)), "");
            AddCartouTxt("DESC", IxreZa.IxreZa.DefaultSettings.GetText(1030), "");
            AddCartouTxt("SYM", IxreZa.IxreZa.DefaultSettings.GetText(238), "");
            AddCartouTxt("ROT", IxreZa.IxreZa.DefaultSettings.GetText(239), "");
            AddCartouTxt("MAUTO", IxreZa.IxreZa.DefaultSettings.GetText(1895), "");
            AddCartouTxt("FAUTO", IxreZa.IxreZa.DefaultSettings.GetText(2007), "");
            AddCartouTxt("SHAPE", "Shape", "");
            // All three date keys share label text 241, and only the due-date branch of
            // ChargeCartoucheTOL fills their values.
            AddCartouTxt("DELAY_YEAR", IxreZa.IxreZa.DefaultSettings.GetText(241), "");
            AddCartouTxt("DELAY_MONTH", IxreZa.IxreZa.DefaultSettings.GetText(241), "");
            AddCartouTxt("DELAY_DAY", IxreZa.IxreZa.DefaultSettings.GetText(241), "");
        }

        /// <summary>
        /// Upserts the entry. An existing entry keeps its MetaData object and only gets a new label
        /// pattern and value. A missing key gets a new MetaData whose parameter code is the key
        /// itself, so PutValue also works for keys InitDicoPF did not seed.
        /// </summary>
        private void AddCartouTxt(string KeyDico, string Libelle, string strValue = "")
        {
            if (PartMetaData.ContainsKey(KeyDico))
            {
                PartMetaData[KeyDico].MDParameter.Pattern = Libelle;
                PartMetaData[KeyDico].Value = strValue;
            }
            else
            {
                MetaData Md = new MetaData(new CAMData.Data.PartMetaData.MDParameter() { Code = KeyDico }, null, false);
                Md.MDParameter.Pattern = Libelle;
                Md.Value = strValue;
                PartMetaData.Add(KeyDico, Md);
            }
        }

        /// <summary>
        /// Tries three matches in order and stops at the first: the label plus a colon at the very
        /// start, the bare label at the start, or a "#nn" code equal to CodeTOL. With a label
        /// "Qty", "Qty:12" passes a count of 2, the length of "12", while "Qty 12" passes 3 and
        /// keeps the leading space. The flags are only ever set, never cleared, so the returned
        /// oTrouve is the total across all calls in ChargeCartoucheTOL.
        /// </summary>
        public bool PutValue(string keyDico, string Text, object ilibelle, string CodeTOL, ref bool oTrouve, ref bool oTrouveTOL)
        {
            // leCode is the first three characters, such as "#22", only for lines longer than
            // three characters that start with '#'; otherwise it is "~". An empty CodeTOL can
            // never equal it, so "" switches the code match off.
            string leCode = "~";
            if (Text.Length > 3 && Text.Substring(0, 1) == "#")
            {
                leCode = Text.Substring(0, 3);
            }

            string Libelle = "";
            // An int is a text id looked up in the default settings, and any other value is cast
            // to string, so callers may pass either.
            if (ilibelle is int)
            {
                Libelle = IxreZa.IxreZa.DefaultSettings.GetText((int)ilibelle);
            }
            else
            {
                Libelle = (string)ilibelle;
            }

            if (Text.IndexOf(Libelle + ":") == 0)
            {
                AddCartouTxt(keyDico, Libelle, StringExtensions.Right(Text, Text.Length - Libelle.Length - 1));
                oTrouve = true;
                oTrouveTOL = true;
            }
            else if (Text.IndexOf(Libelle) == 0)
            {
                AddCartouTxt(keyDico, Libelle, StringExtensions.Right(Text, Text.Length - Libelle.Length));
                oTrouve = true;
                oTrouveTOL = true;
            }
            else if (CodeTOL == leCode)
            {
                // Takes everything after the first colon: "#22:5" has its colon at index 3, giving
                // a count of 5 − 3 − 1 = 1 for "5". This path sets only oTrouve, and only for a
                // non-empty value, leaving oTrouveTOL unchanged.
                AddCartouTxt(keyDico, Libelle, StringExtensions.Right(Text, Text.Length - Text.IndexOf(":") - 1));
                if (PartMetaData[keyDico].Value.Length > 0)
                {
                    oTrouve = true;
                }
            }
            return oTrouve;
        }

        /// <summary>
        /// Unlike PutValue, this accepts the label anywhere in the line and keeps everything after
        /// its first occurrence, including a following colon: with a label "Mat", "Part Mat:S235"
        /// gives ":S235". The entry is assigned directly, so its label pattern stays as seeded.
        /// </summary>
        public void PutValueMidPos(string keyDico, string Text, int ilibelle, string CodeTOL, ref bool oTrouve, ref bool oTrouveTOL)
        {
            if (Text.IndexOf(IxreZa.IxreZa.DefaultSettings.GetText(ilibelle)) >= 0)
            {
                int Idx = Text.IndexOf(IxreZa.IxreZa.DefaultSettings.GetText(ilibelle)) + IxreZa.IxreZa.DefaultSettings.GetText(ilibelle).Length;
                PartMetaData[keyDico].Value = Text.Substring(Idx, Text.Length - Idx);
                oTrouve = true;
                oTrouveTOL = true;
            }
        }

        /// <summary>
        /// Two flags are kept apart. bTrouveTol records label matches and decides whether the
        /// fallback labels are tried. The CUST match and the fallback and user-label matches go
        /// into bTrouveFlash instead, so they never suppress that check.
        /// </summary>
        public bool ChargeCartoucheTOL(string ab)
        {
            string strxy = IxreZa.IxreZa.DefaultSettings.GetText(248).ToUpper();
            string strx = IxreZa.IxreZa.DefaultSettings.GetText(249).ToUpper();
            string stry = IxreZa.IxreZa.DefaultSettings.GetText(250).ToUpper();

            bool bTrouve = false;
            bool bTrouveTol = false;
            bool bTrouveFlash = false;

            string leCode = "~";
            if (ab.Length > 3 && ab.Substring(0, 1) == "#")
            {
                leCode = ab.Substring(0, 3);
            }
            PutValue("CUST", ab, 228, "#10", ref bTrouve, ref bTrouveFlash);
            PutValueMidPos("MAT", ab, 1313, "", ref bTrouve, ref bTrouveTol);
            PutValue("MATTYP", ab, 236, "#16", ref bTrouve, ref bTrouveTol);
            PutValue("THK", ab, 237, "#17", ref bTrouve, ref bTrouveTol);
            PutValue("QTY", ab, 240, "#22", ref bTrouve, ref bTrouveTol);
            PutValue("MACH", ab, 2747, "", ref bTrouve, ref bTrouveTol);
            PutValue("RULE", ab, 2748, "", ref bTrouve, ref bTrouveTol);
            PutValue("MAUTO", ab, 1895, "", ref bTrouve, ref bTrouveTol);
            PutValue("FAUTO", ab, 2007, "", ref bTrouve, ref bTrouveTol);

            string temp = "";
            // Symmetry: the value after the label, or after the first colon for code #20, is
            // upper-cased and mapped: "XY" to 0, "X" to 1, "Y" to 2, the localized X or Y names or
            // "KEINE" to 3, and the localized XY name to 1. Literal tests run first, so a
            // localized name equal to one of them gets the literal's code. Anything else stores an
            // empty string, and the line still counts as found.
            if (ab.IndexOf(IxreZa.IxreZa.DefaultSettings.GetText(238)) == 0 || leCode == "#20")
            {
                if (ab.IndexOf(IxreZa.IxreZa.DefaultSettings.GetText(238)) == 0)
                {
                    temp = StringExtensions.Right(ab, ab.Length - IxreZa.IxreZa.DefaultSettings.GetText(238).Length);
                }
                else
                {
                    temp = StringExtensions.Right(ab, ab.Length - ab.IndexOf(":") - 1);
                }
                string symm = "";
                string testtEmp = temp.ToUpper();

                if (testtEmp == "XY")
                {
                    symm = "0";
                }
                else if (testtEmp == "X")
                {
                    symm = "1";
                }
                else if (testtEmp == "Y")
                {
                    symm = "2";
                }
                else if (testtEmp == strx || testtEmp == stry || testtEmp == "KEINE")
                {
                    symm = "3";
                }
                else if (testtEmp == strxy)
                {
                    symm = "1";
                }
                AddCartouTxt("SYM", IxreZa.IxreZa.DefaultSettings.GetText(238), symm);
                bTrouve = true;
                bTrouveTol = true;
            }

            // Rotation works the same way, with code #21. The localized XY and X names compare
            // upper-cased and give 1 and 0. The degree forms compare exactly as written, where %%D
            // is the AutoCAD code for the degree sign: 180 gives 2, 90 gives 3, and "1 + 180" or
            // any value starting with text 4311 gives 1180.
            if (ab.IndexOf(IxreZa.IxreZa.DefaultSettings.GetText(239)) == 0 || leCode == "#21")
            {
                temp = "";
                if (ab.IndexOf(IxreZa.IxreZa.DefaultSettings.GetText(239)) == 0)
                {
                    temp = StringExtensions.Right(ab, ab.Length - IxreZa.IxreZa.DefaultSettings.GetText(239).Length);
                }
                else
                {
                    temp = StringExtensions.Right(ab, ab.Length - ab.IndexOf(":") - 1);
                }

                string rot = "";
                string testtEmp = temp.ToUpper();
                if (testtEmp == strxy)
                {
                    rot = "1";
                }
                else if (testtEmp == strx)
                {
                    rot = "0";
                }
                else if (temp == "180%%D" || temp == "180°")
                {
                    rot = "2";
                }
                else if (temp == "90%%D" || temp == "90°")
                {
                    rot = "3";
                }
                else if (temp == "1 + 180%%D" || temp == "1 + 180°" || temp == IxreZa.IxreZa.DefaultSettings.GetText(4311) || temp == IxreZa.IxreZa.DefaultSettings.GetText(4311) + "°" || temp == IxreZa.IxreZa.DefaultSettings.GetText(4311) + "%%D")
                {
                    rot = "1180";
                }
                else if (temp.IndexOf(IxreZa.IxreZa.DefaultSettings.GetText(4311)) == 0)
                {
                    rot = "1180";
                }

                AddCartouTxt("ROT", IxreZa.IxreZa.DefaultSettings.GetText(239), rot);
                bTrouve = true;
                bTrouveTol = true;
            }
            // Due date in the form "A:yy M:mm J:dd". Year, month and day go into DELAY_YEAR,
            // DELAY_MONTH and DELAY_DAY. Those keys are seeded by InitDicoPF; if they are missing
            // the assignment throws and the catch then drops the date. The line still counts as
            // found.
            if (ab.IndexOf(IxreZa.IxreZa.DefaultSettings.GetText(241)) == 0 || leCode == "#23")
            {
                System.Text.RegularExpressions.Regex wxpX = new System.Text.RegularExpressions.Regex(@" A:\s*[0-9]+\s*M:\s*[0-9]+\s*J:\s*[0-9]+", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                // Drops as many leading characters as label text 241 has, also when the line was
                // matched by code #23.
                string delayText = StringExtensions.Right(ab, ab.Length - IxreZa.IxreZa.DefaultSettings.GetText(241).Length);
                var result = wxpX.Match(delayText);
                if (result.Groups != null)
                {
                    //MASK  A:00 M:00 J:00
                    System.Text.RegularExpressions.Regex wxpX1 = new System.Text.RegularExpressions.Regex(@"A:\s*(?<YEAR>.*)\s*M:\s*(?<MONTH>.*)\s*J:\s*(?<DAY>.*)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    // The groups are greedy, so each keeps the spaces before the next letter: "
                    // A:24 M:06 J:15" gives "24 ", "06 " and "15". When nothing matches, each
                    // group reads as an empty string.
                    result = wxpX1.Match(delayText);
                    if (result.Groups != null)
                    {
                        try
                        {
                            PartMetaData["DELAY_YEAR"].Value = result.Groups["YEAR"].Value;
                            PartMetaData["DELAY_MONTH"].Value = result.Groups["MONTH"].Value;
                            PartMetaData["DELAY_DAY"].Value = result.Groups["DAY"].Value;
                        }
                        catch
                        {

                        }
                    }
                }
                bTrouve = true;
            }

            // With LimiteTxtTOL set to "1" or "2", FIELD1 to FIELD6 and DESC are also matched by
            // labels 229 to 235 and their codes. FIELD5 has no code, so it matches by label only.
            if (IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "LimiteTxtTOL", "0") == "1" || IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "LimiteTxtTOL", "0") == "2")
            {
                PutValue("FIELD1", ab, 229, "#11", ref bTrouve, ref bTrouveTol);
                PutValue("FIELD2", ab, 230, "#12", ref bTrouve, ref bTrouveTol);
                PutValue("FIELD3", ab, 231, "#13", ref bTrouve, ref bTrouveTol);
                PutValue("FIELD4", ab, 232, "#14", ref bTrouve, ref bTrouveTol);
                PutValue("FIELD5", ab, 233, "", ref bTrouve, ref bTrouveTol);
                PutValue("FIELD6", ab, 234, "#19", ref bTrouve, ref bTrouveTol);
                PutValue("DESC", ab, 235, "#18", ref bTrouve, ref bTrouveTol);
            }

            // Runs after the block above, so a DESC match here replaces one found there.
            PutValueMidPos("DESC", ab, 1030, "", ref bTrouve, ref bTrouveTol);
            // A match replaces the seeded "Shape" pattern with text 1450.
            PutValue("SHAPE", ab, 1450, "", ref bTrouve, ref bTrouveTol);

            // Runs only when no earlier step set bTrouveTol; code-only matches, CUST and the due
            // date do not set it. Texts 3680 to 3683 are the same ids ModelInfoTextManager uses as
            // prefixes for IDPART, DRAWINGCOMMENT, PROGRAMMER and MINIIMB, stored here into FIELD1
            // to FIELD4.
            if (!bTrouveTol)
            {
                PutValue("FIELD1", ab, IxreZa.IxreZa.DefaultSettings.GetText(3680), "", ref bTrouve, ref bTrouveFlash);
                PutValue("FIELD2", ab, IxreZa.IxreZa.DefaultSettings.GetText(3681), "", ref bTrouve, ref bTrouveFlash);
                PutValue("FIELD3", ab, IxreZa.IxreZa.DefaultSettings.GetText(3682), "", ref bTrouve, ref bTrouveFlash);
                PutValue("FIELD4", ab, IxreZa.IxreZa.DefaultSettings.GetText(3683), "", ref bTrouve, ref bTrouveFlash);
            }

            // Verification TOUJOURS champ Fixe
            PutValue("FIELD1", ab, IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "PartUserLabel1", IxreZa.IxreZa.DefaultSettings.GetText(1647)), "", ref bTrouve, ref bTrouveFlash);
            // These user labels match the ones InitDicoPF seeds. A match overwrites any earlier
            // value for that field.
            PutValue("FIELD2", ab, IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "PartUserLabel2", IxreZa.IxreZa.DefaultSettings.GetText(1648)), "", ref bTrouve, ref bTrouveFlash);
            PutValue("FIELD3", ab, IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "PartUserLabel3", IxreZa.IxreZa.DefaultSettings.GetText(1649)), "", ref bTrouve, ref bTrouveFlash);
            PutValue("FIELD4", ab, IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "PartUserLabel4", IxreZa.IxreZa.DefaultSettings.GetText(1650)), "", ref bTrouve, ref bTrouveFlash);
            PutValue("FIELD5", ab, IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "PartUserLabel5", IxreZa.IxreZa.DefaultSettings.GetText(1651)), "", ref bTrouve, ref bTrouveFlash);
            PutValue("FIELD6", ab, IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "PartUserLabel6", IxreZa.IxreZa.DefaultSettings.GetText(1652)), "", ref bTrouve, ref bTrouveFlash);

            // True if any step above matched this line.
            return bTrouve;
        }

        #region Xml

        public SerializableDictionary<string, MetaData> CartouMDataInsertTxts { get; set; }

        /// <summary>
        /// Always starts from an empty dictionary, so a missing CARTOU_TXTS.xml leaves the property
        /// empty instead of keeping an earlier load. The file is deserialized as the same
        /// dictionary type, and the using block closes the reader.
        /// </summary>
        public void LoadXML()
        {
            XmlSerializer xSerial = new XmlSerializer(typeof(SerializableDictionary<string, MetaData>));
            CartouMDataInsertTxts = new SerializableDictionary<string, MetaData>();
            if (File.Exists(XmlPath + "CARTOU_TXTS.xml"))
            {
                using (StreamReader sr = new StreamReader(XmlPath + "CARTOU_TXTS.xml"))
                {
                    CartouMDataInsertTxts = xSerial.Deserialize(sr) as SerializableDictionary<string, MetaData>;
                }
            }
        }

        #endregion Xml

        #region Xml CARTOUCHE PERSONNALISE

        public void LoadXML_CartouchePersonnalise()
        {
        }

        #endregion Xml CARTOUCHE PERSONNALISE
    }
}
