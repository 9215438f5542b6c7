/*
 * A plain data holder that pairs a TYPE string with a STRVALUE string.
 */
namespace CAMData.Data
{
    public class TDBInfo
    {
        /* Properties */
        public virtual string TYPE { get; set; }
        public virtual string STRVALUE { get; set; }

        /* Constructors */
        public TDBInfo() { }
    }
}
