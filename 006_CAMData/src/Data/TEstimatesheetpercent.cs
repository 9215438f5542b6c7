namespace CAMData.Data
{

    /// <summary>
    /// Classe mappant la table TEstimatesheetpercent
    /// </summary>

    public class TEstimatesheetpercent
    {


        /// <summary>
        /// Each row gives a reduction percentage for the surface range from SURFACEINF to
        /// SURFACESUP. Either bound may be null.
        /// </summary>
        public virtual float? SURFACEINF { get; set; }
        public virtual float? SURFACESUP { get; set; }
        public virtual float? REDUCTPERCENT { get; set; }

        /// <summary>
        /// Constructeur de la classe TEstimatesheetpercent
        /// </summary>
        public TEstimatesheetpercent()
        {
        }

    }
}
