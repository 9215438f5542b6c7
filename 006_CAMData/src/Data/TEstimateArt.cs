/*
 * One line of an estimate: estimate id, reference, quantity, price, weight, cutting and total
 * times, and descriptive text, all nullable.
 */
namespace CAMData.Data
{
    public class TEstimateArt
    {
        public virtual int? IDESTIMATE { get; set; }
        public virtual int? REF { get; set; }
        public virtual int? QUANTITY { get; set; }
        public virtual float? PRICEHT { get; set; }
        public virtual float? WEIGHT { get; set; }
        public virtual float? TOTALCUTTINGTIME { get; set; }
        public virtual float? TOTALTIME { get; set; }
        
        public virtual string ARTCODE { get; set; }
        public virtual string DESCRIPTION { get; set; }
        public virtual string COMMENT { get; set; }
    }
}
