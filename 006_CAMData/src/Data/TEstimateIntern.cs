/*
 * Per-part estimate details: a TYPCTR code, two float sizes, a count and three optional operation
 * flags.
 */
namespace CAMData.Data
{
    public class TEstimateIntern
    {
        public virtual int? IDPART { get; set; }
        public virtual short? TYPCTR { get; set; }
        public virtual float? LG { get; set; }
        public virtual float? HT { get; set; }
        public virtual int? NBCTRS { get; set; }
        public virtual bool? DRILLING { get; set; }
        public virtual bool? MILLING { get; set; }
        public virtual bool? TAPPING { get; set; }
    }
}
