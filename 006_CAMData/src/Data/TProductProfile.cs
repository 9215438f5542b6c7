/*
 * Plain data holder for a product profile row; IDPRODUCT_PROFILE is its one non-nullable integer,
 * so it reads 0 until set, while PP_TYPE and the other values start null.
 */
using System;



namespace CAMData.Data
{
	public class TProductProfile
{

	#region Constants

	#endregion

        #region Table Columns Properties

		
		
		public virtual Nullable<int> IDMATERIAL
		{
			get;
			set;
		}
		

		
		public virtual int IDPRODUCT_PROFILE
		{
			get;
			set;
		}
		

		

		public virtual string PP_TYPE
		{
			get;
			set;
		}
		
		public virtual Nullable<float> PP_SURFACE
		{
			get;
			set;
		}
		

		
		
		public virtual Nullable<int> IDPRODUCT_TEMPLATE
		{
			get;
			set;
		}
		
		public virtual Nullable<float> PP_MASS
		{
			get;
			set;
		}
		


        #endregion

    }
}
