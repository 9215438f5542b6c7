/*
 * Groups a head count, a pitch and a reference head as plain settable values.
 */
using CAMData.Data.Model;

namespace CAMData.Data
{
    public class NHeadsConfiguration
    {
        public int Heads { get; set; }
        public double Pitch { get; set; }
        public ReferenceHead ReferenceHead { get; set; }
    }
}
