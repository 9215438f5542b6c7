/*
 * Static string helpers for file paths, number text, line splitting and a one-tag-per-line XML
 * format. Path helpers split only on backslashes and on the last dot. The number helpers turn
 * parse failures into 0 and always write doubles with a dot. ParseXML reads a single
 * <tag>value</tag> line and decodes the value with XMLToString, the inverse of StringToXML's &#n;
 * encoding; TestFile reads its test lines this way. The splitters differ on empty pieces: Parse
 * drops them, GetData keeps them, and Clean filters a list afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace UnfoldSettings
{
    public static class StringProcess
    {
        /// <summary>
        /// Replaces each of the nine characters \ / : * ? " &lt; &gt; | with an underscore, so
        /// "a:b?.dxf" becomes "a_b_.dxf"; null input returns null.
        /// </summary>
        public static string CleanFileName(string sInputFileName)
        {
            string sOutputFileName = null;
            if(sInputFileName != null)
            {
                sOutputFileName = sInputFileName.Clone() as string;
                sOutputFileName = sOutputFileName.Replace("\\", "_");
                sOutputFileName = sOutputFileName.Replace("/", "_");
                sOutputFileName = sOutputFileName.Replace(":", "_");
                sOutputFileName = sOutputFileName.Replace("*", "_");
                sOutputFileName = sOutputFileName.Replace("?", "_");
                sOutputFileName = sOutputFileName.Replace("\"", "_");
                sOutputFileName = sOutputFileName.Replace("<", "_");
                sOutputFileName = sOutputFileName.Replace(">", "_");
                sOutputFileName = sOutputFileName.Replace("|", "_");
            }
            return sOutputFileName;
        }

        /// <summary>
        /// Returns the text after the last backslash, so "C:\d\part.step" gives "part.step".
        /// Forward slashes are not separators, and a backslash only at index 0 is not split off, so
        /// "\part" comes back whole. Null input throws.
        /// </summary>
        public static string GetShortFileName(string sFileName)
        {
            int iIndex = sFileName.LastIndexOf("\\");
            if (iIndex > 0)
            {
                string sShortFileName = sFileName.Substring(iIndex + 1);
                return sShortFileName;
            }
            else
            {
                return sFileName;
            }
        }

        /// <summary>
        /// Strips the folder with GetShortFileName, then cuts at the last dot, so "C:\d\a.b.dxf"
        /// gives "a.b". A name like ".cfg" keeps its leading dot because a dot at index 0 is
        /// ignored.
        /// </summary>
        public static string GetFilenameWithoutDirectoryAndExtension(string sFileName)
        {
            string sShortFileName = GetShortFileName(sFileName);
            int iIndex = sShortFileName.LastIndexOf('.');
            if (iIndex > 0)
            {
                return sShortFileName.Substring(0, iIndex);
            }
            else
            {
                return sShortFileName;
            }
        }

        public static string GetFolder(string sFileName)
        {
            string sFolder = null;
            if(sFileName != null)
            {
                int iIndex = sFileName.LastIndexOf('\\');
                // Keeps everything up to and including the last backslash, so "C:\t\x.xml" gives
                // "C:\t\". With no backslash the index is -1 and the result is an empty string.
                sFolder = sFileName.Substring(0, iIndex + 1);
            }
            return sFolder;
        }

        public static double GetDouble(string sText)
        {
            double dOut;
            // Commas become dots before an invariant parse, so "1,5" and "1.5" both give 1.5.
            // "1,234.5" turns into "1.234.5" and returns 0, as does any other unparsable text;
            // null input throws at Replace.
            double.TryParse(sText.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out dOut);
            return dOut;
        }

        public static int GetInteger(string sText)
        {
            int iOut;
            // A parse failure, including null input, leaves 0, so 0 cannot be told apart from
            // invalid text.
            int.TryParse(sText, NumberStyles.Integer, CultureInfo.InvariantCulture, out iOut);
            return iOut;
        }

        public static string GetString(double dValue)
        {
            // ToString uses the current culture. Replacing the comma makes 2.5 come out as "2.5"
            // even where the culture writes "2,5", so GetDouble can read it back.
            string sValue = dValue.ToString();
            sValue = sValue.Replace(',', '.');
            return sValue;
        }

        public static string GetBase(string sInput)
        {
            string sBase = null;
            if (sInput != null)
            {
                // Cuts at the last '#', so "part#3" gives "part". With no '#', or a '#' only at
                // index 0 (iId below 1), the whole input is returned.
                int iId = sInput.LastIndexOf('#');
                if (iId < 1)
                {
                    sBase = sInput;
                }
                else
                {
                    sBase = sInput.Substring(0, iId);
                }
            }
            return sBase;
        }

        public static string ChangeFileNameExtension(string sInput, string sNew)
        {
            string sBase = null;

            if (sInput != null)
            {
                // The last dot anywhere in the string is used, and sNew must carry its own dot:
                // "a.step" with ".dxf" gives "a.dxf", and "a" gives "a.dxf".
                int iIndex = sInput.LastIndexOf('.');
                if (iIndex > -1)
                {
                    sBase = sInput.Substring(0, iIndex) + sNew;
                }
                else
                {
                    sBase = sInput + sNew;
                }
            }
            return sBase;
        }

        public static List<string> Parse(string sInput, char cSeparator)
        {
            List<string> lParsedText = new List<string>();

            if (sInput != null)
            {
                int iIndex = 0;
                string sWork = sInput.Clone() as string;
                
                // Each pass cuts off the text up to the next separator and skips pieces of length
                // 0. The remainder is still added even if empty, so "a__b_" gives "a", "b" and "".
                // The loop ends after that final add.
                while (iIndex > -1)
                {
                    iIndex = sWork.IndexOf(cSeparator);
                    if (iIndex >= 0)
                    {
                        if (iIndex > 0)
                        {
                            lParsedText.Add(sWork.Substring(0, iIndex));
                        }
                        sWork = sWork.Substring(iIndex + 1);
                    }
                    else
                    {
                        lParsedText.Add(sWork);
                    }
                }
            }
            return lParsedText;
        }

        public static int ParseXML(string sInput, out string sTag, out string sValue)
        {
            sTag = null;
            sValue = null;

            if (sInput != null)
            {
                string sWork = sInput.Clone() as string;
                int iIndex1 = 0;
                int iIndex2 = 0;
                // Adding 1 to the '<' position and subtracting 1 from the '>' position bounds the
                // tag text, and iIndex1 < iIndex2 requires at least two characters. For
                // "<Name>Test1</Name>" the tag is "Name" and sWork becomes "Test1</Name>"; leading
                // indentation is skipped.
                iIndex1 = sWork.IndexOf('<') + 1;
                iIndex2 = sWork.IndexOf('>') - 1;
                if (iIndex1 > -1 && iIndex2 > -1 && iIndex1 < iIndex2)
                {
                    sTag = sWork.Substring(iIndex1, iIndex2 - iIndex1 + 1);
                    sWork = sWork.Substring(iIndex2 + 2);
                }

                if (sTag != null)
                {
                    string sTestValue = null;

                    iIndex1 = sWork.IndexOf('<') + 1;
                    iIndex2 = sWork.IndexOf('>') - 1;
                    if (iIndex1 > -1 && iIndex2 > -1 && iIndex1 < iIndex2)
                    {
                        sTestValue = sWork.Substring(iIndex1, iIndex2 - iIndex1 + 1);
                    }

                    // The value is kept only when the next tag is exactly the closing tag:
                    // "Test1</Name>" gives "Test1", which is then decoded. "<Na></Na>" yields ""
                    // and still counts as success.
                    if (sTestValue != null)
                    {
                        if (sTestValue == "/" + sTag)
                        {
                            sValue = sWork.Substring(0, iIndex1 - 1);
                            sValue = XMLToString(sValue);
                        }
                    }
                }
            }

            // Returns 0 on success and -1 otherwise. When only the opening tag matched, sTag stays
            // set and sValue stays null.
            if (sTag != null && sValue != null)
                return 0;
            return -1;
        }

        public static bool IsValidSeparator(char caract)
        {
            // True for any character that is not an ASCII digit or letter, so spaces, ';' and
            // accented letters all count as separators.
            bool bIsExcelSeparator = !(
                caract >= '0' && caract <= '9' ||
                caract >= 'A' && caract <= 'Z' ||
                caract >= 'a' && caract <= 'z');

            return bIsExcelSeparator;
        }

        public static string DoubleToXML(double dValue, int decimals)
        {
            // Rounds to the given number of decimals, formats in the current culture, then
            // encodes. For example, 3.14159 with 2 decimals becomes "3&#46;14" where the culture
            // writes a dot.
            double dRoundedValue = Math.Round(dValue, decimals);
            return StringToXML(dRoundedValue.ToString());
        }

        public static string StringToXML(string sInput)
        {
            // Null or empty input returns "", never null; "a b" becomes "a&#32;b".
            string sOutput = "";
            if (!string.IsNullOrEmpty(sInput))
            {
                char c;
                for (int i = 0; i < sInput.Count(); i++)
                {
                    c = sInput[i];
                    // '0' = 48, '9' = 57, 
                    // 'A' = 65, 'Z' = 90, 
                    // 'a' = 97, 'z' = 122
                    if (c >= 48 && c <= 57 || c >= 65 && c <= 90 || c >= 97 && c <= 122)
                    {
                        sOutput = sOutput + c;
                    }
                    else
                    {
                        // Everything except ASCII digits and letters becomes "&#n;" with the full
                        // character code, which XMLToString reads back.
                        sOutput = sOutput + "&#" + (int)c + ";";
                    }
                }
            }
            return sOutput;
        }

        public static string XMLToString(string sInput)
        {
            char c;
            string sOutput = "";
            bool decode = false;
            string sCurrentCar = "";

            if (!string.IsNullOrEmpty(sInput))
            {
                for (int i = 0; i < sInput.Count(); i++)
                {
                    c = sInput[i];
                    // An "&#" starts a code only when at least one character follows it, and i++
                    // skips the '#'. Other ampersands are copied as they are.
                    if (i < sInput.Count() - 2 && c == '&' && sInput[i + 1] == '#')
                    {
                        decode = true;
                        sCurrentCar = "";
                        i++;
                    }
                    else if (decode)
                    {
                        if (c == ';')
                        {
                            decode = false;
                            // The digits collected since "&#" are read as a decimal code, so
                            // "3&#46;14" gives "3.14". Text that does not parse yields character
                            // 0, and a sequence with no closing ';' is dropped.
                            sOutput = sOutput + (char)GetInteger(sCurrentCar);
                        }
                        else
                        {
                            sCurrentCar = sCurrentCar + c;
                        }
                    }
                    else
                    {
                        sOutput = sOutput + c;
                    }
                }
            }

            return sOutput;
        }

        public static List<string> GetData(string sLine, char cSeparator)
        {
            List<string> lDataItems = new List<string>();

            int iIndex = 0;
            while (iIndex > -1)
            {
                // Unlike Parse, this keeps empty pieces: "a,,b," gives "a", "", "b" and "". Null
                // input throws.
                iIndex = sLine.IndexOf(cSeparator);
                if (iIndex > -1)
                {
                    lDataItems.Add(sLine.Substring(0, iIndex));
                    sLine = sLine.Substring(iIndex + 1, sLine.Length - iIndex - 1);
                }
                else
                {
                    lDataItems.Add(sLine);
                }
            }

            return lDataItems;
        }

        public static List<string> GetData(string sLine, char cSeparator1, char cSeparator2)
        {
            List<string> lDataItems = new List<string>();

            int iIndex = 0;
            while (iIndex > -1)
            {
                int iIndex1 = sLine.IndexOf(cSeparator1);
                int iIndex2 = sLine.IndexOf(cSeparator2);
                // cSeparator1 takes priority wherever it occurs, and cSeparator2 is used only once
                // no cSeparator1 is left. Splitting "a;b,c" on ',' then ';' gives "a;b" and "c".
                iIndex = iIndex1 > -1 ? iIndex1 : iIndex2;

                if (iIndex > -1)
                {
                    lDataItems.Add(sLine.Substring(0, iIndex));
                    sLine = sLine.Substring(iIndex + 1, sLine.Length - iIndex - 1);
                }
                else
                {
                    lDataItems.Add(sLine);
                }
            }

            return lDataItems;
        }

        public static List<string> GetFormatData(string sLine)
        {
            List<string> lDataItems = new List<string>();

            int iIndex1 = 0;
            int iIndex2 = 0;
            string sBuFormat;
            string sFormat = sLine.Clone() as string;
            while (iIndex1 > -1 && iIndex2 > -1)
            {
                iIndex1 = sFormat.IndexOf('{');
                iIndex2 = sFormat.IndexOf('}');
                if (iIndex1 > -1 && iIndex2 > -1)
                {
                    // Collects the text between each '{' and the following '}', so "{a}-{b}" gives
                    // "a" and "b". Scanning stops when either brace is missing or a '}' comes
                    // before the next '{'.
                    if (iIndex1 >= iIndex2) break;
                    sBuFormat = sFormat.Substring(iIndex1 + 1, iIndex2 - iIndex1 - 1);
                    lDataItems.Add(sBuFormat);
                    sFormat = sFormat.Substring(iIndex2 + 1);
                }
            }

            return lDataItems;
        }

        public static List<string> Clean(List<string> lData)
        {
            List<string> lDataClean = new List<string>();
            foreach (string sData in lData)
            {
                // Drops entries that are exactly "", "," or a double quote and keeps everything
                // else in order; a null entry throws at Length.
                if (sData.Length <= 1)
                {
                    if (sData == "")
                        continue;
                    if (sData == ",")
                        continue;
                    if (sData == "\"")
                        continue;
                    lDataClean.Add(sData);
                    continue;
                }
                else
                {
                    lDataClean.Add(sData);
                    continue;
                }
            }
            return lDataClean;
        }

        public static bool IsSillyEyeshotName(string sCurrentBlockName, out string sSuggestedBlockName)
        {
            bool bReturn = false;
            sSuggestedBlockName = null;

            if (sCurrentBlockName != null)
            {
                List<string> lParts = Parse(sCurrentBlockName, '_');
                if (lParts.Count > 2)
                {
                    int iLast = GetInteger(lParts.Last());
                    if (iLast > 1)
                    {
                        int iTestIndex = lParts.Count - 2;
                        int iNext;
                        // Walks backwards while each part is one less than the part after it. On
                        // reaching 1, the run is removed but the last number is kept, so
                        // "Block_1_2_3" becomes "Block_3" and "Block_1_2" becomes "Block_2".
                        for (int i = iLast - 1; i > 0 && iTestIndex >= 0; i--)
                        {
                            iNext = GetInteger(lParts[iTestIndex]);
                            if (iNext != iLast - 1)
                            {
                                break;
                            }
                            if ((iNext == 1))
                            {
                                sSuggestedBlockName = lParts[0];
                                for (int j = 1; j < iTestIndex; j++)
                                {
                                    sSuggestedBlockName = sSuggestedBlockName + "_" + lParts[j];
                                }
                                sSuggestedBlockName = sSuggestedBlockName + "_" + lParts.Last();
                                bReturn = true;
                                break;
                            }
                            iLast = iNext;
                            iTestIndex--;
                        }
                    }
                }
                if (bReturn == false)
                {
                    // Without such a run, every '#' is replaced by '_' to form the suggestion.
                    // Otherwise the result is false and sSuggestedBlockName stays null.
                    if (sCurrentBlockName.Contains('#'))
                    {
                        sSuggestedBlockName = sCurrentBlockName.Replace('#', '_');
                        bReturn = true;
                    }
                }
            }

            return bReturn;
        }

        public static bool ContainsUnAuthorizedCharacters(string sInput, List<char> lAutorizedCharacters, char cReplacementCharacter, out string sCleanString)
        {
            bool bIsReplaced = false;

            // ASCII letters and digits are always kept, and any other character missing from
            // lAutorizedCharacters is replaced. For example, "a b/c" with only ' ' authorized and
            // '_' as replacement gives "a b_c" and true.
            char[] cValue = sInput.ToCharArray();

            for (int i = 0; i < cValue.Count(); i++)
            {
                if (cValue[i] >= '0' && cValue[i] <= '9')
                    continue;
                if (cValue[i] >= 'A' && cValue[i] <= 'Z')
                    continue;
                if (cValue[i] >= 'a' && cValue[i] <= 'z')
                    continue;
                if (!lAutorizedCharacters.Contains(cValue[i]))
                {
                    cValue[i] = cReplacementCharacter;
                    bIsReplaced = true;
                }
            }

            sCleanString = new string(cValue);

            return bIsReplaced;
        }

    }
}
