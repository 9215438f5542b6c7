/*
 * Free text entry with a non-nullable id, the text and an optional suppress flag.
 */
namespace CAMData.Data
{
    public class TEstimateFreetext
    {
        public virtual int IDFREETEXT { get; set; }
        
        public virtual string PFREETEXT { get; set; }
        public virtual bool? SUPPRESS { get; set; }
    }
}
