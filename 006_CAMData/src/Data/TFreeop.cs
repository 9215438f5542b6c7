/*
 * Holds one free operation definition: codes, a designation as both an id and a byte array, type
 * and calculation selectors, a margin, time-rate ids and values, text labels and switches. Only
 * IDOP is non-nullable, so a new instance has IDOP 0 while all other members are null.
 */
namespace CAMData.Data
{

    /// <summary>
    /// Classe mappant la table TFreeop
    /// </summary>

    public class TFreeop
    {


        public virtual int IDOP { get; set; }
        public virtual int? SINGLECODE { get; set; }
        public virtual string SHORTCODE { get; set; }
        public virtual string FREECODE { get; set; }
        public virtual int? IDDESIGNATION { get; set; }
        public virtual byte[] DESIGNATION { get; set; }
        public virtual short? OPTYP { get; set; }
        public virtual short? CALCULATIONCHOICE { get; set; }
        public virtual short? OPDEF { get; set; }
        public virtual float? MARGIN { get; set; }
        public virtual bool? CHECKSUBCONTRACTING { get; set; }
        /// <summary>
        /// IDTIMERATEPREP and IDTIMERATEOP are stored beside TIMERATEPREP and TIMERATEOP; nothing
        /// here keeps a rate in step with its id, so changing an id leaves the stored float
        /// unchanged.
        /// </summary>
        public virtual int? IDTIMERATEPREP { get; set; }
        public virtual int? IDTIMERATEOP { get; set; }
        public virtual float? TIMERATEPREP { get; set; }
        public virtual float? TIMERATEOP { get; set; }
        public virtual bool? HIDDENDESIGNATION { get; set; }
        public virtual short? PRICETYP { get; set; }
        public virtual bool? CHECKASSOCIATE { get; set; }
        /// <summary>
        /// IDOPASSOCIATE is independent of CHECKASSOCIATE; setting the switch to false does not
        /// clear the id.
        /// </summary>
        public virtual int? IDOPASSOCIATE { get; set; }
        public virtual bool? INSERTBEFORE { get; set; }
        public virtual string TYPETEXT { get; set; }
        public virtual string NUMBERTEXT { get; set; }
        public virtual string LENGTHTEXT { get; set; }
        public virtual string PREPATEXT { get; set; }
        public virtual bool? NOMULTLGOPBYNB { get; set; }
        public virtual short? Hidden { get; set; }

        /// <summary>
        /// Constructeur de la classe TFreeop
        /// </summary>
        public TFreeop()
        {
        }

    }
}
