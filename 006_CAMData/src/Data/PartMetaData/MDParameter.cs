/*
 * A code, pattern and default value, each starting as an empty string; MetaDataDictionary keys
 * these entries by Code.
 */
namespace CAMData.Data.PartMetaData
{
    public class MDParameter
    {
        public MDParameter()
        {
            Code = "";
            Pattern = "";
            Default = "";
        }

        public string Code { get; set; }
        public string Pattern { get; set; }
        public string Default { get; set; }
    }
}
