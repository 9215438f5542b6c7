/*
 * Top of the nesting graph: its database record, material, manufacturing order, and the order
 * details and sheets chosen for it.
 */
using CAMData.Data.Model;
using System.Collections.Generic;

namespace CAMData.Data
{
    public class NNesting
    {
        public TNesting DBNesting { get; set; }
        public Material Material { get; set; }
        public TManufacturingOrder ManufacturingOrder { get; set; }
        public List<TManufacturingOrderDetail> PartModels { get; set; }
        public List<TSheet> SelectedSheets { get; set; }
        /// <summary>
        /// Declared without an access modifier, so unlike the other members this list can't be read
        /// or set from outside the class.
        /// </summary>
        List<NNestedSheet> NestedSheets { get; set; }
    }
}
