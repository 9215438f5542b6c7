/*
 * Record of five non-nullable ints for ids and a quantity plus a geometry byte array; the ints
 * start at 0 and the array at null.
 */
namespace CAMData.Data
{
    public class TEstimateCc
    {
        public virtual int IDPART { get; set; }
        public virtual int IDESTIMATE { get; set; }
        public virtual int IDIMB { get; set; }
        public virtual int IDPARTORI { get; set; }
        public virtual int ORYPARTQTY { get; set; }
        public virtual byte[] GEOMETRY { get; set; }
    }
}
