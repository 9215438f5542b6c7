/*
 * Holds one language's caption for a parameter, matched by LANGUAGECODE in TParameter's caption
 * lookups.
 */
namespace CAMData.Data
{
    public class TParameterCaption
    {
        public virtual int? IDPARAMETER { get; set; }

        public virtual string LANGUAGECODE { get; set; }

        public virtual string CAPTION { get; set; }
    }
}
