/*
 * Groups the inputs and result of a common cut between two nested parts: the sheet, the settings,
 * both parts, the shared cut segment, and the matching segment on each part.
 */
namespace CAMData.CAMTrajectory
{
    public class TRCommonCutDefinition
    {

        //All member with Classname
        public Data.NNestedSheet CurrentNestedSheet { get; set; }
        public Data.Model.CommonCutParameters CommonCutSettings { get; set; }
        public Data.NNestedPart Part1 { get; set; }
        public Data.NNestedPart Part2 { get; set; }
        public Geometry.Classes.NSegment CommonCut { get; set; }
        public Geometry.Classes.NSegment CommonOnPart1 { get; set; }
        public Geometry.Classes.NSegment CommonOnPart2 { get; set; }
    }
}
