// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
namespace devDept.Eyeshot.Entities
{
    /// <summary>The forms of Surface.Offset and Surface.IntersectWith that hand their result back through out.</summary>
    public static class SurfaceExtensions
    {
        public static bool Offset(this Surface surface, double amount, double tolerance, out Surface offset)
        {
            offset = null;
            return surface.Offset(amount, tolerance, ref offset);
        }

        public static ssiFailureType IntersectWith(this Surface surface, Surface other, double tolerance, out ICurve[] intersections)
        {
            intersections = null;
            return surface.IntersectWith(other, tolerance, ref intersections);
        }
    }
}
