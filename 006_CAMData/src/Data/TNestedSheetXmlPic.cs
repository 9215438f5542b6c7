/*
 * Pairs a nested sheet identifier with a string payload, with no logic.
 */
namespace CAMData.Data
{
    public class TNestedSheetXmlPic
    {
		
		 public virtual int? IDNESTEDSHEET { get; set; } 
		
		 public virtual string XMLPIC { get; set; }
    }
}
