/*
 * Row shape for saved run parameters: machine as text, head count, a force-space flag, four side
 * values and an offset as float?, a user, a type string and an order id.
 */
using Dapper.Contrib.Extensions;

namespace CAMData.Data
{
    public class TAutosavparam
    {
        public virtual string MACHINE { get; set; }
        public virtual int? NBHEADS { get; set; }
        public virtual bool? FORCESPACE { get; set; }
        /// <summary>
        /// The four side values are separate nullable floats, so each may be null on its own.
        /// </summary>
        public virtual float? PRIGHT { get; set; }
        public virtual float? PUPPER { get; set; }
        public virtual float? PLEFT { get; set; }
        public virtual float? PLOWER { get; set; }
        public virtual float? POFFSET { get; set; }
        public virtual string PUSER { get; set; }
        public virtual string CAMTYPE { get; set; }
        public virtual int? IDMANUFACTURINGORDER { get; set; }
    }
}
