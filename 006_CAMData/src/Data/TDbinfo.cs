/*
 * Holds a pair of text values, a type and its string value.
 */
namespace CAMData.Data
{
    public class TDBInfo
    {
        public virtual string TYPE { get; set; }
        public virtual string STRVALUE { get; set; }
    }
}
