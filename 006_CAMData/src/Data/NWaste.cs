/*
 * Base for waste pieces: the sheet it came from, a reuse flag, its geometry held as a TSheet and a
 * quantity.
 */
using CAMData.CAMGeometry;

namespace CAMData.Data
{
    public class NWaste
    {
        public NNestedSheet CurrentNestedSheet { get; set; }
        public bool IsReused { get; set; }
        public TSheet WasteGeometry { get; set; }
        public int Quantity { get; set; }
    }
}
