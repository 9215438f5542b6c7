/*
 * Holds nullable lower and upper cost bounds plus three margin values with no logic; MARGINMAT is
 * the only integer among them.
 */
using CAMData.General;

namespace CAMData.Data
{
    public class TMarginCostlimit
    {    
        public virtual float? COSTINF { get; set; }
        public virtual float? COSTSUP { get; set; }
        public virtual int? MARGINMAT { get; set; }
        public virtual float? MARGINMO { get; set; }
        public virtual float? MARGINOP { get; set; }
    }   
}
