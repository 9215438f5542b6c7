using Dapper.Contrib.Extensions;
using CAMData.Data.ChangeTracking;
using System;


namespace CAMData.Data
{
	/// <summary>
    /// Manufacturing order
    /// </summary>
    public class TOrderT
    {
		/// <summary>
		/// the unique identifier
		/// </summary>
		public virtual int? IDORDER { get; set; } 
		
		/// <summary>
		/// the unique order code
		/// </summary>
		 public virtual string ORDERCODE { get; set; } 
		
		/// <summary>
		/// ID of the customer (can be null)
		/// </summary>
		 public virtual int? IDCUSTOMER { get; set; } 
		
		/// <summary>
		/// Creatiuon date
		/// </summary>
		 public virtual DateTime? CREATIONDATE { get; set; } 
		
		/// <summary>
		/// order date
		/// </summary>
		 public virtual DateTime? ORDERDATE { get; set; } 
		
		/// <summary>
		/// State - is it send to fabrication ,nesting done, in fabrication, etc....
		/// </summary>
		 public virtual short? STATE { get; set; } 
		
		/// <summary>
		/// usefull for customer order traking
		/// </summary>
		 public virtual string CUSTOMERORDERCODE { get; set; } 
		
		/// <summary>
		/// show the contact unique identifier for this order
		/// </summary>
		 public virtual int? IDCONTACT { get; set; } 
		
		 public virtual DateTime? LASTUSEDATE { get; set; } 
    }
}
