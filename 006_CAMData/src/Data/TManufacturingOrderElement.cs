/*
 * Maps rows of MANUFACTURING_ORDER_ELEMENT, each pointing at a part or an assembly with its
 * delivery and filling quantities. The two subclasses fix TYPE as the discriminator, 0 for a part
 * and 1 for an assembly. They also derive IDELEMENT from the referenced object, so the stored
 * identifier follows whatever object is assigned.
 */
using System;
using Dapper.Contrib.Extensions;

namespace CAMData.Data
{
    [Table("MANUFACTURING_ORDER_ELEMENT")]
    public class MOAssemblyReference : TManufacturingOrderElement
    {
        public MOAssemblyReference()
        {

        }

        /// <summary>
        /// Copies every column except the IDMOELEMENT key, which stays 0. The copy shares the same
        /// Assembly object rather than cloning it.
        /// </summary>
        public MOAssemblyReference(MOAssemblyReference other)
        {
            IDMANUFACTURINGORDER = other.IDMANUFACTURINGORDER;
            Assembly = other.Assembly;
            DELIVERYDATE = other.DELIVERYDATE;
            DELIVEREDQUANTITY = other.DELIVEREDQUANTITY;
            FILLINGQUANTITY = other.FILLINGQUANTITY;
            FILLINGQUANTITYINI = other.FILLINGQUANTITYINI;
            TODELIVER = other.TODELIVER;
            QUANTITY = other.QUANTITY;
        }

        [Computed]
        public virtual TAssembly Assembly { get; set; }

        public override short? TYPE 
        { 
            get 
            {
                return 1;
            } 
            // The setter discards its value, so loading or assigning TYPE can never change the
            // fixed 1.
            set { }
        }

        public override int? IDELEMENT
        {
            get
            {
                if (Assembly != null)
                {
                    return Assembly.IDASSEMBLY;
                }
                return null;
            }
            // A non-null identifier replaces Assembly with a new TAssembly that carries only that
            // IDASSEMBLY and has no name or elements; null leaves the current Assembly untouched.
            set
            {
                if (value != null)
                {
                    Assembly = new TAssembly() { IDASSEMBLY = value.GetValueOrDefault() };
                }
            }
        }
    }

    public class MOPartReference : TManufacturingOrderElement
    {
        public MOPartReference()
        {

        }

        /// <summary>
        /// Works like the assembly copy: the key stays 0 and the Part object is shared.
        /// </summary>
        public MOPartReference(MOPartReference other)
        {
            IDMANUFACTURINGORDER = other.IDMANUFACTURINGORDER;
            Part = other.Part;
            DELIVERYDATE = other.DELIVERYDATE;
            DELIVEREDQUANTITY = other.DELIVEREDQUANTITY;
            FILLINGQUANTITY = other.FILLINGQUANTITY;
            FILLINGQUANTITYINI = other.FILLINGQUANTITYINI;
            TODELIVER = other.TODELIVER;
            QUANTITY = other.QUANTITY;
        }

        [Computed]
        public virtual TPart Part { get; set; }

        public override short? TYPE 
        { 
            get 
            {
                return 0;
            } 
            set { }
        }

        public override int? IDELEMENT
        {
            get
            {
                if (Part != null)
                {
                    return Part.IDPart;
                }
                return null;
            }
            // A non-null identifier builds a TPart that holds only IDPart; null is ignored.
            set
            {
                if (value != null)
                {
                    Part = new TPart() { IDPart = value.GetValueOrDefault() };
                }
            }
        }
    }

    /// <summary>
    /// Base mapping with IDMOELEMENT as the Dapper.Contrib key; TYPE and IDELEMENT are virtual so
    /// the subclasses can override them.
    /// </summary>
    [Table("MANUFACTURING_ORDER_ELEMENT")]
    public class TManufacturingOrderElement
    {
        public virtual int? IDMANUFACTURINGORDER { get; set; }

        [Key]
        public virtual int IDMOELEMENT { get; set; }

        public virtual short? TYPE { get; set; }

        public virtual int? IDELEMENT { get; set; }

        public virtual DateTime? DELIVERYDATE { get; set; }

        public virtual int? QUANTITY { get; set; }

        public virtual int? DELIVEREDQUANTITY { get; set; }

        public virtual int? TODELIVER { get; set; }

        public virtual int? FILLINGQUANTITY { get; set; }

        public virtual int? FILLINGQUANTITYINI { get; set; }
    }
}
