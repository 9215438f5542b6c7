/*
 * Plain data holder for a rule row with machine and material ids, a language code, a rule code and
 * IDRULE; every member is nullable or a string, so all start null.
 */
using System;



namespace CAMData.Data
{
	public class TRule
{

	#region Constants

	#endregion

        #region Table Columns Properties
		public virtual Nullable<int> IDMACHINE
		{
			get;
			set;
		}
		

		public virtual Nullable<int> IDMATERIAL
		{
			get;
			set;
		}
		
		public virtual string LANGUAGECODE
		{
			get;
			set;
		}
		
		public virtual string RULECODE
		{
			get;
			set;
		}
		
		public virtual Nullable<int> IDRULE
		{
			get;
			set;
		}
		

        #endregion

    }
}
