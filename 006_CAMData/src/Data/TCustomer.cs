/*
 * Customer record bound by Dapper.Contrib's Table attribute to the CUSTOMERS table, holding
 * identity, address, contact, margin and discount data. Many fields come twice: a plain set and a
 * parallel set ending in _F for the same kind of name and address data. INITDAY, NBDAYS,
 * EXPIRATIONMONTHEND and DISCOUNT each also have a numbered second copy. Every property is
 * virtual, and apart from the key, the strings and the byte array, all are nullable.
 */
namespace CAMData.Data
{
    [Dapper.Contrib.Extensions.Table("CUSTOMERS")]
    public class TCustomer
    {
        public virtual float? SAGEX3ENCOURSAUTORISE { get; set; }
        public virtual float? SAGEX3ENCOURSCONSTATE { get; set; }
        
        public virtual bool? SAGEX3PROSPECT { get; set; }
        /// <summary>
        /// Dapper.Contrib treats a [Key] property as generated by the database: Insert leaves it
        /// out of the column list and returns the new value, while Get, Update and Delete use it to
        /// find the row. Being int rather than int?, it holds 0 on a fresh instance.
        /// </summary>
        [Dapper.Contrib.Extensions.Key]
        public virtual int IDCUSTOMER { get; set; }
        public virtual string CUSTOMER { get; set; }
        /// <summary>
        /// SEX is bool? here but a string in TContact, so a value can't pass between the two types
        /// without conversion.
        /// </summary>
        public virtual bool? SEX { get; set; }
        public virtual string NAME { get; set; }
        public virtual string PNAME { get; set; }
        public virtual string PFUNCTION { get; set; }
        public virtual string SECRETARY { get; set; }
        public virtual string ADRESS1 { get; set; }
        public virtual string ADRESS2 { get; set; }
        public virtual string CP { get; set; }
        
        public virtual string TOWN { get; set; }
        public virtual string COUNTRY { get; set; }
        public virtual string COUNTRY_F { get; set; }
        public virtual string CONTACT { get; set; }
        public virtual string STDPHONE { get; set; }
        public virtual string DIRECTPHONE { get; set; }                
        public virtual string FAX { get; set; }
        public virtual string MOBILE { get; set; }
        public virtual string EMAIL { get; set; }
        public virtual string WEB { get; set; }
        public virtual string TVA { get; set; }
        public virtual string SIREN { get; set; }
        public virtual string CODE { get; set; }
        public virtual string POST { get; set; }
        
        public virtual int? IDDESTINATION { get; set; }
        public virtual short? IDBUYMODETEXT { get; set; }
        
        public virtual bool? EXPIRATIONMONTHEND { get; set; }
        
        public virtual short? NBDAYS { get; set; }
        public virtual short? CHECKTVA { get; set; }
        public virtual short? INITDAY { get; set; }
        
        /// <summary>
        /// DOCBUFFER is a raw byte array; null and an empty array are distinct states.
        /// </summary>
        public virtual byte[] DOCBUFFER { get; set; }
        /// <summary>
        /// The _F fields parallel the plain ones above: SEX_F stays bool? like SEX, and FUNCTION_F
        /// pairs with PFUNCTION without its leading P.
        /// </summary>
        public virtual string CUSTOMER_F { get; set; }
        public virtual bool? SEX_F { get; set; }
        public virtual string NAME_F { get; set; }
        public virtual string PNAME_F { get; set; }
        public virtual string FUNCTION_F { get; set; }
        public virtual string SECRETARY_F { get; set; }
        public virtual string ADRESS1_F { get; set; }
        public virtual string ADRESS2_F { get; set; }
        public virtual string CP_F { get; set; }
        public virtual string TOWN_F { get; set; }
        public virtual string FIELD1 { get; set; }
        public virtual string FIELD2 { get; set; }
        public virtual string FIELD3 { get; set; }
        public virtual string FIELD4 { get; set; }
        public virtual string FIELD5 { get; set; }
        public virtual string FIELD6 { get; set; }
        public virtual float? MARGINCOSTESTIMATE { get; set; }
        public virtual float? MARGINCOSTESTIMATEMO { get; set; }
        public virtual float? MARGINCOSTSUBCONTRACTING { get; set; }
        
        public virtual string SHORTCODE { get; set; }
        /// <summary>
        /// These numbered fields are independent of INITDAY, EXPIRATIONMONTHEND, DISCOUNT and
        /// NBDAYS, so setting one of a pair leaves the other untouched.
        /// </summary>
        public virtual short? INITDAY2 { get; set; }
       
        public virtual bool? EXPIRATIONMONTHEND2 { get; set; }
        
        public virtual float? DISCOUNT { get; set; }
        public virtual float? DISCOUNT2 { get; set; }
        
        public virtual short? NBDAYS2 { get; set; }
        public virtual int? COLOR { get; set; }
    }
}
