/*
 * Declares file-naming modes; NameAndExpression is 1 and Expression is 2.
 */
namespace CAMData.Data.PartMetaData
{
    public enum FileNameType
    {
        FNTNameAndIndex = 0,
        FNTExpression = 2,
        FNTNameAndExpression = 1
    }
}
