/*
 * Holds one set of estimate settings as a plain record of cost, time, percentage, numbering, path
 * and switch values, with no logic; callers assign the properties and read them back. Every member
 * is a nullable value type or a string, and the empty constructor sets nothing, so a new instance
 * has every property null. All properties are virtual, so a subclass can override any of them.
 */
using System;

namespace CAMData.Data
{

    /// <summary>
    /// Classe mappant la table TEstimateMemoparam
    /// </summary>

    public class TEstimateMemoparam
    {


        /// <summary>
        /// These cost values and the time values further down are float?, whose arithmetic is
        /// lifted: COSTSIMPLEPART * 3 gives null, not 0, when the value was never set, whereas
        /// GetValueOrDefault() would give 0 and hide that the value is missing.
        /// </summary>
        public virtual Nullable<float> COSTSIMPLEPART { get; set; }
        public virtual Nullable<float> COSTMEDIUMPART { get; set; }
        public virtual Nullable<float> COSTCOMPLEXPART { get; set; }
        public virtual Nullable<float> COSTFOLDINGLIGHTPART { get; set; }
        public virtual Nullable<float> COSTFOLDINGMEDIUMPART { get; set; }
        public virtual Nullable<float> COSTFOLDINGHEAVYPART { get; set; }
        public virtual Nullable<float> COSTSHEETHANDLING { get; set; }
        public virtual Nullable<float> LIMITDIMSHEET { get; set; }
        public virtual Nullable<float> LIMITCOSTSHEET { get; set; }
        /// <summary>
        /// MOPURCENT and MATPURCENT are float? here, so a value such as 12.5 is kept; TEstimatePart
        /// declares MATPURCENT as int?, and copying into it needs an explicit cast that truncates
        /// 12.5 to 12.
        /// </summary>
        public virtual Nullable<float> MOPURCENT { get; set; }
        public virtual Nullable<float> MATPURCENT { get; set; }
        public virtual string ESTIMATEPREFIX { get; set; }
        public virtual Nullable<int> ESTIMATEINIT { get; set; }
        /// <summary>
        /// The bool? switches have three states: a test such as CHECKPREFIX == true treats null as
        /// false, while reading CHECKPREFIX.Value when it is null throws InvalidOperationException.
        /// </summary>
        public virtual Nullable<bool> CHECKPREFIX { get; set; }
        public virtual Nullable<int> PAYMENTNUMBERINIT { get; set; }
        public virtual string PAYMENTPREFIX { get; set; }
        public virtual Nullable<bool> CHECKPREFIXPAYMENT { get; set; }
        public virtual string IDCEE { get; set; }
        public virtual Nullable<float> TVA { get; set; }
        public virtual Nullable<bool> CHECKCOSTMINI { get; set; }
        /// <summary>
        /// COSTMINIESTIMATE is int?, unlike the float? costs around it, so a float must be cast
        /// explicitly and loses its fraction: 49.9f becomes 49.
        /// </summary>
        public virtual Nullable<int> COSTMINIESTIMATE { get; set; }
        public virtual Nullable<bool> CHECKCOSTMINIRATIO { get; set; }
        public virtual Nullable<bool> CHECKVARIABLEMARGIN { get; set; }
        public virtual Nullable<float> TIMESIMPLEPART { get; set; }
        public virtual Nullable<float> TIMEMEDIUMPART { get; set; }
        public virtual Nullable<float> TIMECOMPLEXPART { get; set; }
        public virtual Nullable<float> FOLDINGLIGHTPARTTIME { get; set; }
        public virtual Nullable<float> FOLDINGMEDIUMPARTTIME { get; set; }
        public virtual Nullable<float> FOLDINGHEAVYPARTTIME { get; set; }
        public virtual Nullable<float> FOLDINGPREPARATIONCOST { get; set; }
        public virtual Nullable<float> FOLDINGPREPARATIONTIME { get; set; }
        public virtual Nullable<bool> WINTRANSPORTUSED { get; set; }
        public virtual Nullable<bool> WINDRILLINGUSED { get; set; }
        public virtual Nullable<bool> WINMARGINGUSED { get; set; }
        public virtual Nullable<float> OPPURCENT { get; set; }
        public virtual Nullable<bool> CHKINTERNALCTR { get; set; }
        public virtual Nullable<float> LGINTERN { get; set; }
        public virtual Nullable<float> HTINTERN { get; set; }
        /// <summary>
        /// DECIMALENUMBER is short?, limited to -32768 through 32767; an int needs an explicit
        /// cast, and in an unchecked context 40000 wraps to -25536.
        /// </summary>
        public virtual Nullable<short> DECIMALENUMBER { get; set; }
        public virtual Nullable<bool> CHKDRAWINGPREPARATION { get; set; }
        public virtual Nullable<bool> CHKFOLDING { get; set; }
        public virtual Nullable<float> INTERNALRECTOFFSET { get; set; }
        public virtual Nullable<int> LASTINCREMENTARTICLE { get; set; }
        public virtual Nullable<int> INITINCREMENTARTICLE { get; set; }
        public virtual string PREFIXARTICLE { get; set; }
        public virtual Nullable<bool> CHECKINCREMENTARTICLE { get; set; }
        public virtual string PATHPARTBMP { get; set; }
        public virtual Nullable<bool> CHECKPARTBMP { get; set; }
        public virtual Nullable<short> PARTBMPSIZE { get; set; }
        public virtual string PATHBATCH { get; set; }
        public virtual Nullable<bool> ACTIVEBATCH { get; set; }
        public virtual string PATHBATCHCSV { get; set; }
        public virtual string EXTENSIONBATCHCSV { get; set; }
        public virtual Nullable<bool> CHECKBATCHCSVDETAIL { get; set; }
        public virtual Nullable<bool> CHECKBATCHCSV { get; set; }
        public virtual string DEFAULTDELAI { get; set; }
        public virtual Nullable<bool> CHECKNOCOMBOMATERIAL { get; set; }
        public virtual Nullable<bool> CHECKCUTSPEEDPERCENT { get; set; }
        public virtual Nullable<bool> CHECKRELOADFORM { get; set; }
        public virtual Nullable<bool> CHECKNOSAVEDXF { get; set; }
        public virtual Nullable<bool> CHECKBTNQUALITY { get; set; }
        public virtual Nullable<bool> CHECKVIEWSUPPINFO { get; set; }
        public virtual string MATERIALTEXT { get; set; }

        /// <summary>
        /// Constructeur de la classe TEstimateMemoparam
        /// </summary>
        public TEstimateMemoparam()
        {
        }

    }
}
