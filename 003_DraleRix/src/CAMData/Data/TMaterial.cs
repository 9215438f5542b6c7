/*
 * Holds one material record: an integer key, a type string, and optional density, scrap price and
 * scrap date.
 */
using System;

namespace CAMData.Data
{
    using System;
    
    public class TMaterial
    {
        public virtual int IDMATERIAL { get; set; }
        public virtual string TYPE { get; set; }
        /// <summary>
        /// These three nullable values start as null until they are set.
        /// </summary>
        public virtual Nullable<double> DENSITY { get; set; }
        public virtual Nullable<double> SCRAPPRICE { get; set; }
        public virtual Nullable<System.DateTime> SCRAPDATE { get; set; }
    }
}
