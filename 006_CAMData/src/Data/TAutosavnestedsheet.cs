/*
 * Row shape for one nested sheet in a saved nesting, with nullable counters, surfaces, lengths,
 * times and angles plus a picture held as raw bytes. Apart from the two strings and the byte
 * array, every property is a nullable value type that starts null.
 */
using CAMData.Data.Model;
using Dapper.Contrib.Extensions;

namespace CAMData.Data
{
    public class TAutosavnestedsheet
    {
      
        public virtual int? IDNESTEDSHEET { get; set; }
        public virtual int? IDNESTING { get; set; }
        public virtual int? SHEETINDEX { get; set; }
        public virtual int? IDSHEET { get; set; }
        public virtual float? UTILIZATION { get; set; }
        public virtual int? COPIES { get; set; }
        public virtual int? CUTTED { get; set; }
        public virtual int? NESTEDPARTS { get; set; }
        /// <summary>
        /// SHEETPICTURE is a byte array, so null and an empty array are two distinct states for
        /// code that reads it.
        /// </summary>
        public virtual byte[] SHEETPICTURE { get; set; }
        public virtual float? XO { get; set; }
        public virtual float? YO { get; set; }
        /// <summary>
        /// CUTTINGTIME is int? while TAutosavnestedpart.MANUFACTURINGTIME is float?, so a
        /// fractional value cast into this property loses its fraction.
        /// </summary>
        public virtual int? CUTTINGTIME { get; set; }
        public virtual int? LEADINOUT { get; set; }
        public virtual int? MARKING { get; set; }
        public virtual int? MOVING { get; set; }
        public virtual float? USEDLENGTH { get; set; }
        public virtual float? USEDHEIGHT { get; set; }
        /// <summary>
        /// IDPROGRAM is a string, unlike the other ID properties here, which are int?.
        /// </summary>
        public virtual string IDPROGRAM { get; set; }
        public virtual float? SKELETONSURFACE { get; set; }
        public virtual int? SKELETONHIDE { get; set; }
        public virtual int? INNERCTRINDEX { get; set; }
        public virtual float? PARTSSURFACE { get; set; }
        public virtual float? PARTSWEIGHT { get; set; }
        public virtual float? CUTTINGLENGTH { get; set; }
        public virtual int? NBPERCING { get; set; }
        public virtual int? SHEETANGLE { get; set; }
        public virtual short? SYMXY { get; set; }
        public virtual string PUSER { get; set; }
    }
}
