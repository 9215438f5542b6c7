// Stand-in for the WPFLocalizeExtension library: the single dictionary and the culture it localizes with.
using System.Globalization;

namespace WPFLocalizeExtension.Engine
{
    public class LocalizeDictionary
    {
        private static readonly LocalizeDictionary _instance = new LocalizeDictionary();

        public static LocalizeDictionary Instance
        {
            get { return _instance; }
        }

        public CultureInfo Culture { get; set; }
    }
}
