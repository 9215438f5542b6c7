/*
 * Declares an empty chamfer manager with only a parameterless constructor and no state.
 */
using CAMData.CAMGeometry;
using CAMData.Data;

namespace CAMData.CAMChamfer
{
    public class ChamferManager
    {
        public ChamferManager() { }
    }
}
