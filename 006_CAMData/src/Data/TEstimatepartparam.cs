namespace CAMData.Data
{

    /// <summary>
    /// Classe mappant la table TEstimatepartparam
    /// </summary>

    public class TEstimatepartparam
    {


        /// <summary>
        /// Each row is a name and string value pair for a part. Numbers must be parsed from
        /// STRVALUE by the reader.
        /// </summary>
        public virtual int? IDPART { get; set; }
        public virtual string NAME { get; set; }
        public virtual string STRVALUE { get; set; }

        /// <summary>
        /// Constructeur de la classe TEstimatepartparam
        /// </summary>
        public TEstimatepartparam()
        {
        }

    }
}
