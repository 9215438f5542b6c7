/*
 * Plain data holder for a price record; every property is nullable and has no behaviour, so an
 * unset id, price or date reads as null rather than as zero.
 */
using System;



namespace CAMData.Data
{
	public class TProductPrice
{

	#region Constants

	#endregion

        #region Table Columns Properties
		public virtual Nullable<int> IDMATERIALTYPE
		{
			get;
			set;
		}
		

		

		public virtual Nullable<int> IDPRODUCTTEMPLATE
		{
			get;
			set;
		}
		
		public virtual Nullable<int> IDVARIANT
		{
			get;
			set;
		}
		
		public virtual Nullable<float> PP_PRICE
		{
			get;
			set;
		}
		

		
        public virtual Nullable<DateTime> PP_DATE
		{
			get;
			set;
		}
		

        #endregion

    }
}
