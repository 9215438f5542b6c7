/*
 * Maps a SHEET_GEOMETRY row: a byte array stored under an IDSHEET that the caller supplies.
 */
using System;

namespace CAMData.Data
{
    [Dapper.Contrib.Extensions.Table("SHEET_GEOMETRY")]
    public class TSheetGeometry
    {

        [Dapper.Contrib.Extensions.ExplicitKey]
        public virtual System.Int32 IDSHEET { get; set; }

        public virtual System.Byte[] GEOMETRY { get; set; }
    }
}
