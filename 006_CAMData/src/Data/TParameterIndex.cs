/*
 * Marked Obsolete so any uses are flagged; it holds a name and a nullable identifier.
 */
using System;

namespace CAMData.Data
{
    [Obsolete]
    public class TParameterIndex
    {
        public string NAME { get; set; }

        public int? IDPARAMETERINDEX { get; set; }
    }
}
