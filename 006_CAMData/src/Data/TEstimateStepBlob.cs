namespace CAMData.Data
{

    /// <summary>
    /// Classe mappant la table TEstimateStepBlob
    /// </summary>

    public class TEstimateStepBlob
    {


        /// <summary>
        /// Both PICTURE and PICTUREBIG are kept per estimate and REF. Either can be null on its
        /// own.
        /// </summary>
        public virtual int? IDESTIMATE { get; set; }
        public virtual int? REF { get; set; }
        public virtual byte[] PICTURE { get; set; }
        public virtual byte[] PICTUREBIG { get; set; }

        /// <summary>
        /// Constructeur de la classe TEstimateStepBlob
        /// </summary>
        public TEstimateStepBlob()
        {
        }

    }
}
