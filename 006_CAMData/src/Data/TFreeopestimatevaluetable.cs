namespace CAMData.Data
{

    /// <summary>
    /// Classe mappant la table TFreeopestimatevaluetable
    /// </summary>

    public class TFreeopestimatevaluetable
    {


        /// <summary>
        /// Each row stores one variable value for one estimate operation. IDVAR is a short, as
        /// IDVARIABLE is in TFreeopVar.
        /// </summary>
        public virtual int? IDOPE { get; set; }
        public virtual short? IDVAR { get; set; }
        public virtual float? PVALUE { get; set; }

        /// <summary>
        /// Constructeur de la classe TFreeopestimatevaluetable
        /// </summary>
        public TFreeopestimatevaluetable()
        {
        }

    }
}
