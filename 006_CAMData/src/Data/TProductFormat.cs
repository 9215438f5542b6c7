/*
 * Plain data holder for one product format row, with no logic; IDPRODUCT_FORMAT is its only
 * non-nullable value, so it reads 0 until set, while every other property reads null.
 */
using System;



namespace CAMData.Data
{
	public class TProductFormat
{

	#region Constants

	#endregion

        #region Table Columns Properties

        public virtual Nullable<short> PF_TYPE
		{
			get;
			set;
		}
		

		
		
		public virtual Nullable<bool> PF_DEFAULT
		{
			get;
			set;
		}
		

		
		public virtual Nullable<float> PF_LONGUEUR
		{
			get;
			set;
		}
		
		public virtual int IDPRODUCT_FORMAT
		{
			get;
			set;
		}
		
		public virtual Nullable<float> PF_LARGEUR
		{
			get;
			set;
		}
		

		
		
		public virtual Nullable<bool> PF_STANDARD
		{
			get;
			set;
		}
		

        #endregion

    }
}
