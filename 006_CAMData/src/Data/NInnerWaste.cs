/*
 * Adds to NWaste one nested part with its contour, a head number and a list of further nested
 * parts, all plain properties that start null or 0.
 */
using CAMData.CAMGeometry;
using System.Collections.Generic;

namespace CAMData.Data
{
    public class NInnerWaste : NWaste
    {
        public NNestedPart NestedPart { get; set; }
        public int HeadNumber { get; set; }
        public NCContour NestedPartContour { get; set; }
        public List<NNestedPart> IncludedParts { get; set; }
    }
}
