/*
 * Row shape for one placed part in a saved nesting: nesting id, sheet index and part id, then
 * placement values, head and direction settings, hole flags, a time and material ids, with a user
 * string.
 */
using Dapper.Contrib.Extensions;

namespace CAMData.Data
{
    public class TAutosavnestedpart
    {
        public virtual int? IDNESTING { get; set; }
        public virtual int? SHEETINDEX {get;set;}
        public virtual int? IDPART { get; set; }
        /// <summary>
        /// TX, TY, SX, SY and R are separate nullable single-precision floats; each can be null
        /// independently, so readers must check them one by one.
        /// </summary>
        public virtual float? TX { get; set; }
        public virtual float? TY { get; set; }
        public virtual float? SX { get; set; }
        public virtual float? SY { get; set; }
        public virtual float? R { get; set; }
        /// <summary>
        /// TORCHES is short? and PITCH is float?, whereas NHeadsConfiguration uses int Heads and
        /// double Pitch, so moving values between the two types needs explicit narrowing casts.
        /// </summary>
        public virtual short? TORCHES { get; set; }
        public virtual float? PITCH { get; set; }
        public virtual short? DIRECTION { get; set; }
        public virtual float? MANUFACTURINGTIME { get; set; }
        public virtual bool? HOLE { get; set; }
        public virtual bool? SKELETONHOLE { get; set; }
        public virtual int? INNERCTRINDEX { get; set; }
        public virtual int? IDPIECE { get; set; }
        public virtual int? IDMATERIAL { get; set; }
        public virtual int? IDMATERIALTYPE { get; set; }
        public virtual int? IDTHICKNESS { get; set; }
        public virtual string PUSER { get; set; }
    }
}
