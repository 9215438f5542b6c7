using System;
using System.ComponentModel.DataAnnotations;
using Dapper.Contrib.Extensions;
namespace CAMData.Data
{
	/// <summary>
    /// keep all descriptionfor a sheet cutting 
    /// </summary>
    public class TNesting
    {
		/// <summary>
		/// A plain int with no Key attribute, unlike the nullable ids elsewhere in this class.
		/// </summary>
		public virtual int IDNESTING { get; set; } 
		
		/// <summary>
		/// optional string for easy retrieval  by user
		/// </summary>
		public virtual string CODE { get; set; } 
		
		public virtual DateTime? CREATIONDATE { get; set; } 
		
		public virtual DateTime? LASTCHANGEDATE { get; set; } 
		
		/// <summary>
		/// The related  production order - or production document - unique identifier.
		/// </summary>
		public virtual int? IDMANUFACTURINGORDER { get; set; } 
		
		/// <summary>
		/// average for all nested sheets
		/// </summary>
		public virtual float? UTILIZATION { get; set; } 
		
		/// <summary>
		/// UTILIZATION here is the average over the nested sheets, so it must change whenever they
		/// change.
		/// </summary>
		public virtual int? NESTEDPARTS { get; set; } 
		
		/// <summary>
		/// Material unique identifier. Material used in this nesting technology.
		/// </summary>
		public virtual int? IDMATERIAL { get; set; } 
		
		/// <summary>
		/// The nessting type unique identifier. Item of this material 
		/// </summary>
		public virtual int? IDMATERIALTYPE { get; set; } 
		
		/// <summary>
		/// uniue ID of the thickness from the to be cut thickness list
		/// </summary>
		public virtual int? IDTHICKNESS { get; set; } 
		
		/// <summary>
		/// sheet reference : TOP BOTTOM LEFT RIGHT
		/// </summary>
		public virtual string REFERENCECORNER { get; set; } 
		
		public virtual short? ANGLEMODE { get; set; } 
		
		/// <summary>
		/// The angle list is free text; its format is set by whatever code reads it.
		/// </summary>
		public virtual string ANGLES { get; set; } 
		
		public virtual float? CUTTERDIAMETER { get; set; } 
		
		public virtual bool? FILLHOLES { get; set; } 
		
		public virtual bool? INFINITESHEETSQUANTITIES { get; set; } 
		
		public virtual int? MAXTORCHESNUMBER { get; set; } 
		
		public virtual float? MINPITCH { get; set; } 
		
		 public virtual int? IDMACHINE { get; set; } 
		
		 public virtual string TECHNOLOGY { get; set; } 
		
		/// <summary>
		/// group nesting only (IDNESTING are different)
		/// </summary>
		public virtual int? IDGROUP { get; set; }
    }
}
