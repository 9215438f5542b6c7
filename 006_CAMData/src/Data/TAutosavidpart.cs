/*
 * Row shape with nullable int values for a part id, quantity, nesting id and the material,
 * material type and thickness ids, so a missing value is null rather than 0.
 */
using Dapper.Contrib.Extensions;

namespace CAMData.Data
{
    public class TAutosavidpart
    {
        
        public virtual int? IDPART { get; set; }
        
        public virtual int? QUANTITY { get; set; }
        
        public virtual int? IDNESTING { get; set; }
        
        public virtual int? IDMATERIAL { get; set; }
        
        public virtual int? IDMATERIALTYPE { get; set; }
        
        public virtual int? IDTHICKNESS { get; set; }
    }
}
