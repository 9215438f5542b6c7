/*
 * Estimate record holding customer links, cost and price figures, transport settings, time totals,
 * margin and discount values, status flags and several dates. The dates are DateTime?, so any of
 * them may be absent.
 */
using System;

namespace CAMData.Data
{
    public class TEstimate
    {
        public virtual int? PFIDAFFAIRE { get; set; }
        public virtual string CODESITE { get; set; }
        public virtual DateTime? DATEVALIDITE { get; set; }
        /// <summary>
        /// IDESTIMATE is the only non-nullable property, so a new instance has 0 here while every
        /// other value starts null.
        /// </summary>
        public virtual int IDESTIMATE { get; set; }
        
        public virtual int? IDCUSTOMER { get; set; }
        public virtual string CUSTOMER { get; set; }
        public virtual string CUSTOMERREF { get; set; }
        public virtual DateTime? CUSTOMERDATE { get; set; }
        public virtual string ESTIMATE { get; set; }
        public virtual float? COST { get; set; }
        public virtual float? PRICEROUND { get; set; }
        
        /// <summary>
        /// CP is int? here, unlike the string CP in TCustomer and TDelivery, so a value taken from
        /// those types must be parsed and loses any leading zeros.
        /// </summary>
        public virtual int? CP { get; set; }
        /// <summary>
        /// COSTLIMIT is int? while the other cost figures are float?, so a fractional limit can't
        /// be stored here.
        /// </summary>
        public virtual int? COSTLIMIT { get; set; }
        public virtual string PAYMENTNUMBER { get; set; }
        public virtual float? COSTTRANSPORT { get; set; }
        
        public virtual bool? COSTTRANSPORTFIXED { get; set; }
        public virtual string OPERATOR { get; set; }
        public virtual string DELAI { get; set; }
        
        public virtual DateTime? DDATE { get; set; }
        
        public virtual bool? INCLUDEDTRANSPORTCOST { get; set; }
        public virtual string COMMENT { get; set; }
        public virtual float? CUSTOMERPERCENT { get; set; }
       
        public virtual bool? CHECKCOSTLIMITRATIO { get; set; }
        public virtual float? TOTALCUTTINGTIME { get; set; }
        public virtual float? TOTALTIME { get; set; }
        public virtual float? CUSTOMERPERCENTMO { get; set; }
        public virtual float? SUBCONTRACTINGPERCENT { get; set; }
        public virtual float? SERVICEPRICE { get; set; }
        
        /// <summary>
        /// SERVICEPRICETYP is a short? code; the meaning of its values is not defined in this
        /// class.
        /// </summary>
        public virtual short? SERVICEPRICETYP { get; set; }
        public virtual string SALESREPRESENTATIVE { get; set; }
        public virtual bool? ARCHIVED { get; set; }
        public virtual int? IDCONTACT { get; set; }
        public virtual string NAME { get; set; }
        public virtual string COSTTRANSPORTDEST { get; set; }
        public virtual string PUSER { get; set; }
        public virtual bool? TRANSFERED { get; set; }
        public virtual string STATE { get; set; }
       
        public virtual DateTime? LASTUSEDATE { get; set; }
        /// <summary>
        /// The last five properties use mixed-case names unlike the rest, and Exported is a short?
        /// rather than a bool? like TRANSFERED and ARCHIVED.
        /// </summary>
        public virtual float? GlobalMargin { get; set; }
        public virtual float? DiscountPrice { get; set; }
        public virtual float? DiscountPurcent { get; set; }
        public virtual short? Exported { get; set; }
    }
}
