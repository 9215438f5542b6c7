/*
 * Plain data holder for a product template row, with no logic; PT_PICTURE keeps raw bytes as an
 * array, and IDPRODUCT_TEMPLATE, being non-nullable, defaults to 0.
 */
using System;



namespace CAMData.Data
{
	public class TProductTemplate
{

	#region Constants

	#endregion

        #region Table Columns Properties

		
		public virtual int IDPRODUCT_TEMPLATE
		{
			get;
			set;
		}
		
		public virtual string PT_DESIGNATION
		{
			get;
			set;
		}
		
		public virtual Nullable<short> PT_GENDER
		{
			get;
			set;
		}
		

		
		public virtual Nullable<short> PT_TYPE
		{
			get;
			set;
		}
		

		
		
		public virtual Nullable<short> PT_DEFAULTPRICEON
		{
			get;
			set;
		}
		
		public virtual byte[] PT_PICTURE
		{
			get;
			set;
		}
		


        #endregion

    }
}
