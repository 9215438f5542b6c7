/*
 * Holds one sheet picture row that ties IDESTIMATE, IDPART, IDIMB and ISHEET to the sheet's
 * LGSHEET and HTSHEET, a MULTIPLICITE count and two byte-array payloads. It has no logic. Every
 * member is nullable, so a new instance carries no ids, and PICTURE and NESTEDPARTS start null.
 */
using System;

namespace CAMData.Data
{

    /// <summary>
    /// Classe mappant la table TEstimateNsheetPicture
    /// </summary>

    public class TEstimateNsheetPicture
    {


        public virtual Nullable<int> IDESTIMATE { get; set; }
        public virtual Nullable<int> IDPART { get; set; }
        public virtual Nullable<int> IDIMB { get; set; }
        public virtual Nullable<int> ISHEET { get; set; }
        public virtual Nullable<int> LGSHEET { get; set; }
        public virtual Nullable<int> HTSHEET { get; set; }
        public virtual byte[] PICTURE { get; set; }
        public virtual Nullable<int> MULTIPLICITE { get; set; }
        public virtual byte[] NESTEDPARTS { get; set; }

        /// <summary>
        /// Constructeur de la classe TEstimateNsheetPicture
        /// </summary>
        public TEstimateNsheetPicture()
        {
        }

    }
}
