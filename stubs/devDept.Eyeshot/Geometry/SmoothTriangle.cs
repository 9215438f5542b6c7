// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
namespace devDept.Geometry
{
    /// <summary>A mesh triangle by three vertex indices whose normals are taken per vertex.</summary>
    public class SmoothTriangle : IndexTriangle
    {
        public SmoothTriangle(int v1, int v2, int v3) : base(v1, v2, v3)
        {
        }
    }
}
