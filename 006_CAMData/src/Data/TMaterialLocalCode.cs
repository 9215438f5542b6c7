namespace CAMData.Data
{
	/// <summary>
    /// localized code for nesting materials
    /// </summary>
    public class TMaterialLocalCode
    {
		/// <summary>
		/// material unique identifier. Referenced by TMaterial.ID
		/// </summary>
		 public virtual int? IDMATERIAL { get; set; } 
		
		 /// <summary>
		 /// Matched by exact string against GlobalContext.LanguageCode and the "e" fallback in
		 /// TMaterial.Code.
		 /// </summary>
		 public virtual string LANGUAGECODE { get; set; } 
		
		/// <summary>
		/// material code depending on local language.
		/// </summary>
		 public virtual string CODE { get; set; } 
    }
}
