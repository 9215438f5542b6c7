/*
 * String helpers that take the right-hand tail of a string and test whether text parses as a
 * number.
 */
using System;
using System.Globalization;
using System.Linq;

namespace GalviLia.Texts
{
    public static class StringExtensions
    {
        /// <summary>
        /// Restituisce max i Length caratteri più a destra
        /// </summary>
        /// <param name="str"></param>
        /// <param name="Length"></param>
        /// <returns></returns>
        public static string Right(this string str, Int32 Length )
        {
            string retValue = str;
            // When Length exceeds the string, the whole string comes back; e.g. "abcdef".Right(2)
            // takes Substring(4, 2) = "ef", while Right(10) returns "abcdef".
            if ( Length <= str.Length )
            {
                retValue = str.Substring(str.Length - Length, Length);
            }
            return retValue;
        }

        public static bool IsNumeric( this string str)
        {
            double d;
            // Invariant culture means the dot is the decimal separator whatever the machine
            // locale.
            return double.TryParse(str, NumberStyles.Any, CultureInfo.InvariantCulture, out d);
        }

    }
}
