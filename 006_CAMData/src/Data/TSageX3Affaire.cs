/*
 * Plain data holder for one record with the integer key PFIDAFFAIRE and the string ids IDAFFAIRE,
 * IDCLIENT, IDCOMMERCIAL and IDCONTACT; CLOTURE is a nullable flag and NOMAFFAIRE a string.
 */
using System;



namespace CAMData.Data
{
	public class TSageX3Affaire
{

	#region Constants

	#endregion

        #region Table Columns Properties

		
		public virtual int PFIDAFFAIRE
		{
			get;
			set;
		}
		
		public virtual string IDAFFAIRE
		{
			get;
			set;
		}
		

		
		
		public virtual Nullable<bool> CLOTURE
		{
			get;
			set;
		}
		

		
		public virtual string IDCLIENT
		{
			get;
			set;
		}
		
		public virtual string IDCOMMERCIAL
		{
			get;
			set;
		}
		
		public virtual string IDCONTACT
		{
			get;
			set;
		}
		
		public virtual string NOMAFFAIRE
		{
			get;
			set;
		}
		

        #endregion

    }
}
