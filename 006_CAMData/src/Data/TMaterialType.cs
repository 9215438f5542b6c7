using Dapper.Contrib.Extensions;
using CAMData.General;
using CAMData.Data.ChangeTracking;

namespace CAMData.Data
{
    /// <summary>
    /// nesting material types
    /// </summary>
    [Table("MATERIAL_TYPE")]
    public class TMaterialType
    {
        /// <summary>
        /// Material type unique identifier.
        /// </summary>
        [Key]
        public virtual int IDMATERIALTYPE { get; set; }

        /// <summary>
        /// Material unique identifier.
        /// </summary>
        public virtual int IDMATERIAL { get; set; }

        /// <summary>
        /// material code (COLD_ROLLED_STEEL, PAINTED_STEEL...).
        /// </summary>
        public virtual string CODE { get; set; }
   
        /// <summary>
        /// comment.
        /// </summary>
        public virtual string COMMENT { get; set; }

    }
}
