/*
 * Plain record for a contact with text fields for title, function, names, phones and email, tied
 * to a customer or a supplier by nullable ids.
 */
namespace CAMData.Data
{
    public class TContact
    {
        public virtual string SAGEX3IDCONTACT { get; set; }
        public virtual int? IDCUSTOMER { get; set; }
        
        public virtual string TITRE { get; set; }
        public virtual string PFUNCTION { get; set; }
        public virtual string NAME { get; set; }
        public virtual string PNAME { get; set; }
        public virtual string DIRECTPHONE { get; set; }
        public virtual string FAX { get; set; }
        public virtual string MOBILE { get; set; }
        public virtual string EMAIL { get; set; }
        public virtual string SEX { get; set; }
        /// <summary>
        /// IDCONTACT is a non-nullable int, so a new instance holds 0 until set, while IDCUSTOMER
        /// and IDSUPPLIER may stay null.
        /// </summary>
        public virtual int IDCONTACT { get; set; }
        
        public virtual int? IDSUPPLIER { get; set; }
        public virtual string Passwd { get; set; }
    }
}
