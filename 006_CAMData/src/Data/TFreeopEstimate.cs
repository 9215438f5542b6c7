/*
 * Holds one free operation as applied to an estimate: IDOPE identifies it, IDOPPART, IDESTIMATE,
 * REF and IDOP link it, and the rest are quantities, times, a margin, prices, ordering, switches
 * and text. Only IDOPE is non-nullable, so a new instance has IDOPE 0 and every other member null.
 */
namespace CAMData.Data
{

    /// <summary>
    /// Classe mappant la table TFreeopEstimate
    /// </summary>

    public class TFreeopEstimate
    {


        public virtual int IDOPE { get; set; }
        public virtual int? IDOPPART { get; set; }
        public virtual int? IDESTIMATE { get; set; }
        public virtual int? REF { get; set; }
        public virtual int? IDOP { get; set; }
        /// <summary>
        /// PREPANUMBER, PLENGTH and the later PNUMBER are float?, so fractional quantities such as
        /// 2.5 are kept; multiplying any of them by a null time yields null rather than 0.
        /// </summary>
        public virtual float? PREPANUMBER { get; set; }
        public virtual float? PLENGTH { get; set; }
        public virtual float? PREPATIME { get; set; }
        public virtual float? FABTIME { get; set; }
        public virtual float? MARGIN { get; set; }
        public virtual bool? CHECKSUBCONTRACTING { get; set; }
        public virtual float? PRICE { get; set; }
        public virtual float? CALCULATEPRICE { get; set; }
        public virtual short? NUMLINE { get; set; }
        public virtual bool? CHECKFIXED { get; set; }
        public virtual short? ORDERLINE { get; set; }
        public virtual bool? REALIZED { get; set; }
        public virtual short? REPFOROPASSOCIATE { get; set; }
        public virtual short? REPOPASSOCIATE { get; set; }
        public virtual bool? CHECKPRICEALL { get; set; }
        public virtual float? MARGINPRICE { get; set; }
        public virtual string PARAMS { get; set; }
        public virtual string DESCRIPTION { get; set; }
        public virtual string COMMENT { get; set; }
        public virtual float? PNUMBER { get; set; }
        public virtual float? SUBCONTRACTINGDELAY { get; set; }

        /// <summary>
        /// Constructeur de la classe TFreeopEstimate
        /// </summary>
        public TFreeopEstimate()
        {
        }

    }
}
