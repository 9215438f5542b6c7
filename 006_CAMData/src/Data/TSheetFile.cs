using System;

namespace CAMData.Data
{
    /// <summary>
    /// A file associated with a sheet, one row of SHEET_FILES.
    /// </summary>
    [Dapper.Contrib.Extensions.Table("SHEET_FILES")]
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
