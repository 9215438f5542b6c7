/*
 * Pairs a nullable part id with the string RESERVEDBY; both start null.
 */
using System;



namespace CAMData.Data
{
	public class TReservedPart
{

	#region Constants

	#endregion

        #region Table Columns Properties
		
		
		public virtual Nullable<int> IDPART
		{
			get;
			set;
		}
		

		
		

		public virtual string RESERVEDBY
		{
			get;
			set;
		}
		

        #endregion

    }
}
