/*
 * Delivery address record with a company field, two address lines, CP, town, country, phone, fax
 * and email, linked to a customer through the nullable IDCUSTOMER.
 */
using Dapper.Contrib.Extensions;

namespace CAMData.Data
{
    public class TDelivery
    {
        public virtual int? IDCUSTOMER { get; set; }
        
        /// <summary>
        /// IDDELIVERY is a plain int, so it reads 0 until set.
        /// </summary>
        public virtual int IDDELIVERY { get; set; }
        public virtual string SOCIETE { get; set; }
        public virtual string ADRESS1 { get; set; }
        public virtual string ADRESS2 { get; set; }
        public virtual string CP { get; set; }
        public virtual string TOWN { get; set; }
        public virtual string COUNTRY { get; set; }
        public virtual string TEL { get; set; }
        public virtual string FAX { get; set; }
        public virtual string EMAIL { get; set; }
    }
}
