using System;

namespace CAMData.Data
{
    /// <summary>
    /// Sheet format row; dimensions and material references are all nullable.
    /// </summary>
    [Dapper.Contrib.Extensions.Table("SHEET_FORMAT")]
    public class TSheetFormat
    {
        /// <summary>
        /// Key keeps the id out of inserts and identifies the row for get, update and delete, so the database must supply it.
        /// </summary>
        [Dapper.Contrib.Extensions.Key]
        public virtual System.Int32 IDSHEETFORMAT { get; set; }

        public virtual System.Nullable<System.Boolean> STANDARD { get; set; }

        public virtual System.Nullable<System.Int32> IDMATERIAL { get; set; }

        public virtual System.Nullable<System.Int32> IDMATERIALTYPE { get; set; }

        public virtual System.Nullable<System.Int32> IDTHICKNESS { get; set; }

        public virtual System.Nullable<System.Single> PLENGTH { get; set; }

        public virtual System.Nullable<System.Single> PHEIGHT { get; set; }

        /// <summary>
        /// Computed keeps this display string out of inserts and updates; it is only filled when a
        /// query returns a matching column.
        /// </summary>
        [Dapper.Contrib.Extensions.Computed]
        public System.String pLengthXpHeight { get; set; }
    }
}
