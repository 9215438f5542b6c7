// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
namespace devDept.Geometry
{
    /// <summary>A triangle given by three vertex indices.</summary>
    public class IndexTriangle
    {
        public IndexTriangle(int v1, int v2, int v3)
        {
            V1 = v1;
            V2 = v2;
            V3 = v3;
        }

        public int V1 { get; set; }
        public int V2 { get; set; }
        public int V3 { get; set; }
    }
}
