/*
 * Order line mapped by Dapper.Contrib to MANUFACTURING_ORDER_DETAIL, with quantities, resource ids
 * and navigation objects marked [Computed] so they are not written as columns. Assigning PartModel
 * fills any missing machine, rule, material, material type and thickness ids from the part and
 * always replaces IDPART. The copy constructor relies on that setter.
 */
using CAMData.Data.Model;
using Dapper.Contrib.Extensions;

namespace CAMData.Data
{
    [Table("MANUFACTURING_ORDER_DETAIL")]
    public class TManufacturingOrderDetail
    {
        /// <summary>
        /// Backing field that lets the PartModel setter run its fallback logic after storing the
        /// value.
        /// </summary>
        private TPart _PartModel;
        public TManufacturingOrderDetail()
        {

        }

        /// <summary>
        /// other must be non-null because its members are read directly. The ids are copied before
        /// PartModel, so when the setter runs the ?? checks find them already set and keep other's
        /// values; IDPART, however, is replaced by other.PartModel.IDPart whenever that part is
        /// non-null.
        /// </summary>
        public TManufacturingOrderDetail(TManufacturingOrderDetail other)
        {
            this.IDMANUFACTURINGORDER = other.IDMANUFACTURINGORDER;
            this.IDMACHINE = other.IDMACHINE;
            this.IDMATERIAL = other.IDMATERIAL;
            this.IDMATERIALTYPE = other.IDMATERIALTYPE;
            this.IDPART = other.IDPART;
            this.IDRULE = other.IDRULE;
            this.IDTHICKNESS = other.IDTHICKNESS;
            this.DELIVEREDQUANTITY = other.DELIVEREDQUANTITY;
            this.FILLINGQUANTITY = other.FILLINGQUANTITY;
            this.FILLINGQUANTITYINI = other.FILLINGQUANTITYINI;
            this.MOMachine = other.MOMachine;
            this.MOMaterial = other.MOMaterial;
            this.MORule = other.MORule;
            this.PartModel = other.PartModel;
            this.QUANTITY = other.QUANTITY;
            this.TODELIVER = other.TODELIVER;
        }

        /// <summary>
        /// [Computed] makes Dapper.Contrib skip the property on Insert and Update.
        /// </summary>
        [Computed]
        public Material MOMaterial { get; set; }
        [Computed]
        public CAMData.Data.Model.Machine MOMachine { get; set; }
        [Computed]
        public TCutRule MORule { get; set; }
        [Computed]
        public TPart PartModel {
            get { return _PartModel; }
            set
            {
                _PartModel = value;
                // Assigning null stores null but leaves every id as it was.
                if (_PartModel != null)
                {
                    // Each id keeps a value already present and takes the part's only when its own
                    // is null. Machine and rule fall back to 0 when both are null, so IDRULE null
                    // with part IDRULE null gives 0, while material, material type and thickness
                    // stay null instead. A later part changes none of these once they are set.
                    IDMACHINE = IDMACHINE ?? _PartModel.IDMACHINE ?? 0;
                    IDRULE = IDRULE ?? _PartModel.IDRULE ?? 0;
                    IDMATERIAL = IDMATERIAL ?? _PartModel.IDMATERIAL;
                    IDMATERIALTYPE = IDMATERIALTYPE ?? _PartModel.IDMATERIALTYPE;
                    IDTHICKNESS = IDTHICKNESS ?? _PartModel.IDTHICKNESS;
                    // IDPART is always overwritten, so it follows the most recently assigned part.
                    IDPART = _PartModel.IDPart;
                }
            }
        }

        public virtual int? IDMANUFACTURINGORDER { get; set; }
        public virtual int? IDPART { get; set; }
        public virtual int? QUANTITY { get; set; }
        public virtual int? DELIVEREDQUANTITY { get; set; }
        public virtual int? TODELIVER { get; set; }
        public virtual int? FILLINGQUANTITYINI { get; set; }
        public virtual int? FILLINGQUANTITY { get; set; }
        public virtual int? IDMATERIAL { get; set; }
        public virtual int? IDMATERIALTYPE { get; set; }
        public virtual int? IDTHICKNESS { get; set; }
        
        public virtual int? IDMACHINE { get; set; }
        public virtual int? IDRULE { get; set; }
        public virtual short? PRIORITY { get; set; }
       
    }
}
