/*
 * Maps a SHEET_SPECIFIC_OFFSETS row with nullable min and max offsets in X and Y plus POFFSET,
 * keyed by IDSHEET.
 */
using System;

namespace CAMData.Data
{
    [Dapper.Contrib.Extensions.Table("SHEET_SPECIFIC_OFFSETS")]
    public class TSheetSpecificOffset
    {
        /// <summary>
        /// The key is nullable but is still an ExplicitKey, so the caller must set it before
        /// inserting.
        /// </summary>
        [Dapper.Contrib.Extensions.ExplicitKey]
        public virtual System.Nullable<System.Int32> IDSHEET { get; set; }

        public virtual System.Nullable<System.Single> OFFSETXMIN { get; set; }

        public virtual System.Nullable<System.Single> OFFSETXMAX { get; set; }

        public virtual System.Nullable<System.Single> OFFSETYMIN { get; set; }

        public virtual System.Nullable<System.Single> OFFSETYMAX { get; set; }

        public virtual System.Nullable<System.Single> POFFSET { get; set; }

        /// <summary>
        /// Computed keeps this column out of Dapper.Contrib inserts and updates, so it only gets a
        /// value on reads.
        /// </summary>
        [Dapper.Contrib.Extensions.Computed]
        public virtual System.Int32 IDSHEET_SPECIFIC_OFFSETS { get; set; }
    }
}
