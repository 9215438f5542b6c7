/*
 * Maps one MATERIAL row through Dapper.Contrib, keyed by IDMATERIAL. It also exposes a Code
 * property that is never persisted and picks a display code from the LocalCodes list for
 * GlobalContext.LanguageCode, keeping the result in a per-instance cache.
 */
using System.Collections.Generic;
using Dapper.Contrib.Extensions;
using CAMData.General;
using System.Linq;
using CAMData.Data.ChangeTracking;

namespace CAMData.Data
{
    /// <summary>
    /// nesting materials
    /// </summary>
    [Table("MATERIAL")]
    public class TMaterial
    {
        /// <summary>
        /// Material unique identifier.
        /// </summary>
        [Key]
        public virtual int IDMATERIAL { get; set; }


        /// <summary>
        /// material code (COLD_ROLLED_STEEL, PAINTED_STEEL...).
        /// </summary>
        public virtual string TYPE { get; set; }
      

        /// <summary>
        /// DENSITY.
        /// </summary>
        public virtual double? DENSITY { get; set; }

        /// <summary>
        /// price per cut kilogram?
        /// </summary>
        public virtual double? SCRAPPRICE { get; set; }


        /// <summary>
        /// date of last call to the method TScrapPrice.GetBestPriceKg
        /// </summary>
        public virtual System.DateTime? SCRAPDATE { get; set; }

        #region children

        /// <summary>
        /// Computed keeps this list out of Dapper.Contrib writes. It must be non-null before Code
        /// is read whenever the cache is refreshed, because the getter enumerates it without a null
        /// check.
        /// </summary>
        [Computed]
        public virtual IList<TMaterialLocalCode> LocalCodes { get; set; }

        #endregion

        #region not mapped

        private string _lastLanguage = "";
        /// <summary>
        /// Holds the last resolved code. The getter recomputes when this is empty or when
        /// _lastLanguage differs from the current language.
        /// </summary>
        private string _Code = "";
        [Dapper.Contrib.Extensions.Computed]
        public virtual string Code
        {
            get
            {
                // Starting from TYPE means that, when LocalCodes has no entries, the raw TYPE is
                // returned and cached.
                string result = this.TYPE;
                if (string.IsNullOrEmpty(_Code) || _lastLanguage != GlobalContext.LanguageCode)
                {
                    // The lookup order is the current language, then "e", then the first entry in
                    // list order. For example, with entries "f" and "d" and current language "i",
                    // neither "i" nor "e" matches, so the "f" entry wins.
                    var matLocalCode = this.LocalCodes.FirstOrDefault(lc => lc.LANGUAGECODE == GlobalContext.LanguageCode);
                    if (matLocalCode == null)
                    {
                        // find eng
                        matLocalCode = this.LocalCodes.FirstOrDefault(lc => lc.LANGUAGECODE == "e");
                        if (matLocalCode == null)
                        {
                            matLocalCode = this.LocalCodes.FirstOrDefault();
                        }
                    }
                    if (matLocalCode != null)
                    {
                        result = matLocalCode.CODE;
                    }
                    // The result is cached even when it came from TYPE. If that value is null or
                    // empty, the cache stays empty and the next read searches again.
                    _Code = result;
                }
                else
                {
                    // A cache hit returns without touching LocalCodes, so edits to that list are
                    // not seen until the cache is refreshed.
                    result = _Code;
                }
                return result;
            }
        }
        #endregion

    }
}
