// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
namespace devDept.Eyeshot.Entities
{
    /// <summary>Surface.Offset with an out result.</summary>
    public static class SurfaceOffsetExtension
    {
        public static bool Offset(this Surface surface, double amount, double tolerance, out Surface offset)
        {
            offset = null;
            return surface.Offset(amount, tolerance, ref offset);
        }
    }
}
