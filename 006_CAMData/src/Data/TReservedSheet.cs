/*
 * Pairs a nullable sheet id with the string RESERVEDBY and a QUANTITY; all three values start
 * null.
 */
using System;



namespace CAMData.Data
{
	public class TReservedSheet
{

	#region Constants

	#endregion

        #region Table Columns Properties

		
		
		public virtual Nullable<int> IDSHEET
		{
			get;
			set;
		}
		

		
		
		public virtual string RESERVEDBY
		{
			get;
			set;
		}
		

		
		public virtual Nullable<int> QUANTITY
		{
			get;
			set;
		}
		

        #endregion

    }
}
