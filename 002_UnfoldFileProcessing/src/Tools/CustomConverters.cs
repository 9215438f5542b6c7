/*
 * Parses numeric text into double or float under the invariant culture after turning every comma
 * into a dot, and returns 0 instead of throwing when the text does not parse.
 */
using System;

namespace UnfoldFileProcessing.Tools
{
    public class CustomConverters
    {
        public static double StringToDouble(string sText)
        {
            double dResult;

            System.Globalization.NumberStyles style = System.Globalization.NumberStyles.Float;
            IFormatProvider provider = System.Globalization.CultureInfo.InvariantCulture; // decimal point
            string sTempText = sText;
            // "2,5" becomes "2.5" and parses to 2.5. Text holding both separators, such as
            // "1,234.5", becomes "1.234.5", fails to parse and gives 0. A null sText throws here.
            sTempText = sTempText.Replace(",", "."); // to fix bad analyze strings
            // The bool from TryParse is ignored. On failure the out value is 0, and that is what
            // is returned.
            double.TryParse(sTempText, style, provider, out dResult);

            return dResult;
        }

        static public float StringToFloat(string sText)
        {
            float fResult;

            System.Globalization.NumberStyles style = System.Globalization.NumberStyles.Float;
            IFormatProvider provider = System.Globalization.CultureInfo.InvariantCulture; // decimal point
            string sTempText = sText;
            sTempText = sTempText.Replace(",", "."); // to fix bad analyze strings
            float.TryParse(sTempText, style, provider, out fResult);

            return fResult;
        }

        public static double StringToDouble_Any(string sText)
        {
            double dResult;

            // NumberStyles.Any accepts more than Float, for example parentheses for negatives:
            // "(2.5)" gives −2.5.
            System.Globalization.NumberStyles style = System.Globalization.NumberStyles.Any;
            IFormatProvider provider = System.Globalization.CultureInfo.InvariantCulture; // decimal point
            string sTempText = sText;
            sTempText = sTempText.Replace(",", "."); // to fix bad analyze strings
            double.TryParse(sTempText, style, provider, out dResult);

            return dResult;
        }
    }
}
