/*
 * Output-file options that default to no subdirectory, name-plus-index naming and an empty
 * pattern; DoAddIncrement starts false and OutPutFilePath starts null. The virtual properties let
 * subclasses override them.
 */
namespace CAMData.Data.PartMetaData
{
    public class MDFileSettings
    {
        public MDFileSettings()
        {
            DoAddSubDir = false;
            NameType = FileNameType.FNTNameAndIndex;
            FileNamePattern = "";
        }

        public virtual bool DoAddSubDir { get; set; }
        public virtual FileNameType NameType { get; set; }
        public virtual string FileNamePattern { get; set; }
        public virtual bool DoAddIncrement { get; set; }
        public virtual string OutPutFilePath { get; set; }
    }
}
