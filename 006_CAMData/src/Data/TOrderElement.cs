using System;

namespace CAMData.Data
{
    /// <summary>
    /// One line of an order. The FIELD1 to FIELD6 strings carry a nesting id, a sheet index,
    /// placement values and a date as text, so they must be parsed before use.
    /// </summary>
    public class TOrderElement
    {
		
		 public virtual int? IDORDERELEMENT { get; set; } 
		
		/// <summary>
		/// The order unique identifier.
		/// </summary>
		 public virtual int? IDORDER { get; set; } 
		
		/// <summary>
		/// main positions, customers delivery positions
		/// </summary>
		 public virtual int? PPOSITION { get; set; } 
		
		/// <summary>
		/// In imported fil vision it represents EXTENSION. Linked parts vision represents STATE
		/// </summary>
		 public virtual short? SUBPOSITION { get; set; } 
		
		 public virtual string ELEMENTCODE { get; set; } 
		
		 public virtual DateTime? DELIVERYDATE { get; set; } 
		
		 /// <summary>
		 /// QUANTITY, DELIVEREDQUANTITY, TODELIVER and CUTTED are separate columns; nothing here
		 /// keeps them consistent with one another.
		 /// </summary>
		 public virtual int? QUANTITY { get; set; } 
		
		 public virtual int? DELIVEREDQUANTITY { get; set; } 
		
		 public virtual int? TODELIVER { get; set; } 
		
		 public virtual int? CUTTED { get; set; } 
		
		/// <summary>
		/// Declared thicknes not used (if defined by part)
		/// </summary>
		 public virtual short? STATE { get; set; } 
		
		/// <summary>
		/// nesting unique identifier
		/// </summary>
		 public virtual string FIELD1 { get; set; } 
		
		/// <summary>
		/// index of nested sheet in nesting
		/// </summary>
		 public virtual string FIELD2 { get; set; } 
		
		/// <summary>
		/// x placement
		/// </summary>
		 public virtual string FIELD3 { get; set; } 
		
		/// <summary>
		/// y placement
		/// </summary>
		 public virtual string FIELD4 { get; set; } 
		
		/// <summary>
		/// nothing not used
		/// </summary>
		 public virtual string FIELD5 { get; set; } 
		
		/// <summary>
		/// the parts creation date
		/// </summary>
		 public virtual string FIELD6 { get; set; } 
		
		/// <summary>
		/// if true, copy element field to assigned part
		/// </summary>
		 public virtual bool? SETFIELDSTOPART { get; set; } 
		
		/// <summary>
		/// the Part unique identifier.
		/// </summary>
		 public virtual int? IDPART { get; set; } 
		
		/// <summary>
		/// Material unique identifier.
		/// </summary>
		 public virtual int? IDMATERIAL { get; set; } 
		
		/// <summary>
		/// The material type unique identifier. Item of thisr material.
		/// </summary>
		 public virtual int? IDMATERIALTYPE { get; set; } 
		
		/// <summary>
		/// The thickness unique identifier.
		/// </summary>
		 public virtual int? IDTHICKNESS { get; set; } 
		
		 public virtual string DRAWINGPATH { get; set; } 
		
		/// <summary>
		/// machine unique identifier
		/// </summary>
		 public virtual int? IDMACHINE { get; set; } 
		
		 public virtual int? IDRULE { get; set; } 
		
		/// <summary>
		/// 0 no, 1 X 2 Y 3 XY
		/// </summary>
		 public virtual short? SYMETRY { get; set; } 
		
		/// <summary>
		/// true to use entry positions rotation scheme
		/// </summary>
		 public virtual bool? ROTATION { get; set; } 
		
		/// <summary>
		/// If linked element, description, else description set in BasketingDocument
		/// </summary>
		 public virtual string DESCRIPTION { get; set; }
    }
}
