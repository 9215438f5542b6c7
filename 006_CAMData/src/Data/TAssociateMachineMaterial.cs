/*
 * Row of five nullable ids for a material, material type, thickness, machine and rule; any of them
 * may be null on its own.
 */
namespace CAMData.Data
{
    public class TAssociateMachineMaterial
    {
        public virtual int? IDMATERIAL { get; set; }
        public virtual int? IDMATERIALTYPE { get; set; }
        public virtual int? IDTHICKNESS { get; set; }
        public virtual int? IDMACHINE { get; set; }
        public virtual int? IDRULE { get; set; }
    }
}
