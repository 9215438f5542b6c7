/*
 * Maps one SHEET_FIELDS row through Dapper.Contrib: six free-text fields and a comment for a sheet
 * id.
 */
using System;

namespace CAMData.Data
{
    [Dapper.Contrib.Extensions.Table("SHEET_FIELDS")]
    public class TSheetField
    {

        /// <summary>
        /// With ExplicitKey, the caller sets IDSHEET on insert instead of the database generating
        /// it.
        /// </summary>
        [Dapper.Contrib.Extensions.ExplicitKey]
        public virtual System.Int32 IDSHEET { get; set; }

        public virtual System.String FIELD1 { get; set; }

        public virtual System.String FIELD2 { get; set; }

        public virtual System.String FIELD3 { get; set; }

        public virtual System.String FIELD4 { get; set; }

        public virtual System.String FIELD5 { get; set; }

        public virtual System.String FIELD6 { get; set; }

        public virtual System.String COMMENT { get; set; }
    }
}
