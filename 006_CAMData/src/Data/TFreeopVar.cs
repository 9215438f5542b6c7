namespace CAMData.Data
{

    /// <summary>
    /// Classe mappant la table TFreeopVar
    /// </summary>

    public class TFreeopVar
    {


        /// <summary>
        /// Each row gives a message for one variable of an operation.
        /// </summary>
        public virtual int? IDOP { get; set; }
        public virtual short? IDVARIABLE { get; set; }
        public virtual string MSG { get; set; }

        /// <summary>
        /// Constructeur de la classe TFreeopVar
        /// </summary>
        public TFreeopVar()
        {
        }

    }
}
