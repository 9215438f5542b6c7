using System;

namespace CAMData.Data
{
    /// <summary>
    /// Mapped to the same table name as TSheetSpecificOffset, so both classes read and write
    /// SHEET_SPECIFIC_OFFSETS.
    /// </summary>
    [Dapper.Contrib.Extensions.Table("SHEET_SPECIFIC_OFFSETS")]
    public class TSheetFile
    {
        /// <summary>
        /// Key marks a database-generated id that Dapper.Contrib leaves out of inserts.
        /// </summary>
        [Dapper.Contrib.Extensions.Key]
        public virtual System.Int32 IDSHEET_FILES { get; set; }

        public virtual System.Int32? IDSHEET { get; set; }

        public virtual System.String ASSOCIEFFILE { get; set; }

        public virtual System.DateTime? FILES_DATE { get; set; }
    }
}
