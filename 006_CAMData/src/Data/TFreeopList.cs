/*
 * Holds one free operation list entry as plain nullable values: an IDOP link, TYPA and TYPB,
 * preparation, number and length times, a material id, a default switch and two time-rate ids. It
 * has no logic.
 */
namespace CAMData.Data
{

    /// <summary>
    /// Classe mappant la table TFreeopList
    /// </summary>

    public class TFreeopList
    {


        public virtual int? IDOP { get; set; }
        public virtual string TYPA { get; set; }
        public virtual float? TYPB { get; set; }
        public virtual float? PREPATIME { get; set; }
        public virtual float? NUMBERTIME { get; set; }
        public virtual float? LENGTHTIME { get; set; }
        public virtual int? IDMATERIAL { get; set; }
        public virtual bool? PDEFAULT { get; set; }
        public virtual int? IdTimeRatesPrep { get; set; }
        public virtual int? IdTimeRatesProd { get; set; }
        /// <summary>
        /// OPERAND12 and OPERAND23 are bool? and SELNUM01 to SELNUM03 are float?, with no
        /// evaluation here; how they combine is decided by the code that reads them.
        /// </summary>
        public virtual bool? OPERAND12 { get; set; }
        public virtual bool? OPERAND23 { get; set; }
        public virtual float? SELNUM01 { get; set; }
        public virtual float? SELNUM02 { get; set; }
        public virtual float? SELNUM03 { get; set; }

        /// <summary>
        /// Constructeur de la classe TFreeopList
        /// </summary>
        public TFreeopList()
        {
        }

    }
}
