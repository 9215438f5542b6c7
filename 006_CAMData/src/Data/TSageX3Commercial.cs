/*
 * Plain data holder that pairs the integer PFIDCOMMERCIAL with the strings IDCOMMERCIAL, CODESITE
 * and NOMPRENOM, with no logic.
 */
namespace CAMData.Data
{
	public class TSageX3Commercial
{

	#region Constants

	#endregion

        #region Table Columns Properties

		
		public virtual int PFIDCOMMERCIAL
		{
			get;
			set;
		}
		
		public virtual string IDCOMMERCIAL
		{
			get;
			set;
		}
		

		

		public virtual string CODESITE
		{
			get;
			set;
		}
		

		
		public virtual string NOMPRENOM
		{
			get;
			set;
		}
		

        #endregion

    }
}
