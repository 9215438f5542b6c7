/*
 * Callback signatures that hand back either a list of section curve arrays or a list of per-part
 * statistics.
 */
using System.Collections.Generic;

using devDept.Eyeshot.Entities;

namespace UnfoldFileFormat
{
    namespace Threading
    {
        public delegate void SectionAnalysisResult_Callback_Delegate( List<ICurve[]> lSections );
        public delegate void ComputeStatisticsResult_Callback_Delegate( List<PartStatistics> lStats );
    }
}
