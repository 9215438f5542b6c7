using Dapper.Contrib.Extensions;

namespace CAMData.Data
{
	/// <summary>
    /// list of operator in the fabrication plant
    /// </summary>
     [Table("OPERATOR")]
    public class TOperator
    {
		
		 /// <summary>
		 /// Dapper.Contrib treats IDOPERATOR as database generated.
		 /// </summary>
		 [Key]
		 public virtual int IDOPERATOR { get; set; } 
		
		/// <summary>
		/// naming of operater
		/// </summary>
		 public virtual string NAME { get; set; }
    }
}
