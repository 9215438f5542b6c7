/*
 * Maps a SHEET_PICTURE row: a byte array stored under an IDSHEET that the caller supplies.
 */
using System;

namespace CAMData.Data
{
    [Dapper.Contrib.Extensions.Table("SHEET_PICTURE")]
    public class TSheetPicture
    {

        [Dapper.Contrib.Extensions.ExplicitKey]
        public virtual System.Int32 IDSHEET { get; set; }

        public virtual System.Byte[] PICTURE { get; set; }
    }
}
