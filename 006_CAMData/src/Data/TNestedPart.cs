/*
 * Holds one part placement row with nullable position, scale and rotation values and no logic.
 * None of its properties carries a key or table attribute, even though Dapper.Contrib and data
 * annotations are imported.
 */
using System.ComponentModel.DataAnnotations;
using Dapper.Contrib.Extensions;

namespace CAMData.Data
{
    public class TNestedPart
    {
        /// <summary>
        /// This IDNESTING and SHEETINDEX pair matches the pair that TNestedSheet also carries. Both
        /// values are nullable, so a row may have neither.
        /// </summary>
        public virtual int? IDNESTING { get; set; }

        public virtual int? SHEETINDEX { get; set; }

        public virtual int? IDPART { get; set; }

        public virtual float? TX { get; set; }

        public virtual float? TY { get; set; }

        public virtual float? SX { get; set; }

        public virtual float? SY { get; set; }

        public virtual float? R { get; set; }

        public virtual short? TORCHES { get; set; }

        public virtual float? PITCH { get; set; }

        public virtual short? DIRECTION { get; set; }

        public virtual float? MANUFACTURINGTIME { get; set; }

        public virtual bool? HOLE { get; set; }

        public virtual bool? SKELETONHOLE { get; set; }

        public virtual int? INNERCTRINDEX { get; set; }

        public virtual int? IDPIECE { get; set; }
    }
}
