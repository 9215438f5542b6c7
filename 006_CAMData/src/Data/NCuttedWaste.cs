/*
 * Extends NWaste with a list of cut curves; the empty constructor sets nothing, so Cuts starts
 * null.
 */
using CAMData.Geometry.Classes;
using System.Collections.Generic;

namespace CAMData.Data
{
    public class NCuttedWaste : NWaste
    {
        public List<NCompositeCurve> Cuts { get; set; }

        public NCuttedWaste()
        {
            
        }
    }
}
