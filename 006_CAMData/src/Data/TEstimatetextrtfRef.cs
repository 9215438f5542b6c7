namespace CAMData.Data
{

    /// <summary>
    /// Classe mappant la table TEstimatetextrtfRef
    /// </summary>

    public class TEstimatetextrtfRef
    {


        /// <summary>
        /// IDREFRTF is non-nullable here, so a new instance holds 0 until it is assigned.
        /// </summary>
        public virtual int IDREFRTF { get; set; }
        public virtual string LIBELLE { get; set; }
        /// <summary>
        /// SUPPRESS is nullable, so a null value must be treated as either kept or suppressed by
        /// the reader.
        /// </summary>
        public virtual bool? SUPPRESS { get; set; }
        public virtual byte[] TEXTRTF { get; set; }

        /// <summary>
        /// Constructeur de la classe TEstimatetextrtfRef
        /// </summary>
        public TEstimatetextrtfRef()
        {
        }

    }
}
