/*
 * Holds one statistics record keyed by material, date, material type and thickness. It carries
 * four nullable weight values.
 */
using System;

namespace CAMData.Data
{
     public class TStatsMaterial
    {
        public virtual System.Nullable<System.Int32> IDMATERIAL { get; set; }
        public virtual System.Nullable<System.DateTime> PDATE { get; set; }
        public virtual System.Nullable<System.Int32> IDMATERIALTYPE { get; set; }
        public virtual System.Nullable<System.Int32> IDTHICKNESS { get; set; }

        /// <summary>
        /// The property names are spelled as they stand, WAISTEWEIGHT and SHEETWEITGH included, so
        /// they must match the column names exactly.
        /// </summary>
        public virtual System.Nullable<System.Single> WAISTEWEIGHT { get; set; }
        public virtual System.Nullable<System.Single> REUSABLEWAISTEWEIGHT { get; set; }
        public virtual System.Nullable<System.Single> SHEETWEITGH { get; set; }
        public virtual System.Nullable<System.Single> PARTSWEIGHT { get; set; }
    }
}
