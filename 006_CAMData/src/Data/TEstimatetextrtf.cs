namespace CAMData.Data
{

    /// <summary>
    /// Classe mappant la table TEstimatetextrtf
    /// </summary>

    public class TEstimatetextrtf
    {


        /// <summary>
        /// IDREFRTF points to a row in TEstimatetextrtfRef. TEXTRTF holds the text as bytes, so the
        /// encoding is decided by whoever writes it.
        /// </summary>
        public virtual int? IDRTF { get; set; }
        public virtual int? IDESTIMATE { get; set; }
        public virtual int? REF { get; set; }
        public virtual int? IDPART { get; set; }
        public virtual int? IDREFRTF { get; set; }
        public virtual byte[] TEXTRTF { get; set; }

        /// <summary>
        /// Constructeur de la classe TEstimatetextrtf
        /// </summary>
        public TEstimatetextrtf()
        {
        }

    }
}
