// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;

namespace devDept.Geometry
{
    /// <summary>
    /// Base of the surface definitions of a Brep face. Plain data holder: GetSurface makes the trimmed
    /// surface of that kind as a holder bounded by the given curves, without trimming it.
    /// </summary>
    public class AnalyticSurf
    {
        /// <summary>Frame of the definition; its AxisZ is the axis or the normal.</summary>
        public Plane Plane { get; set; } = Plane.XY;

        public virtual Surface[] GetSurface(ICurve[] loops, bool reverse = false)
        {
            return Make(new Surface { Plane = Plane }, loops);
        }

        protected static Surface[] Make(Surface surface, ICurve[] loops)
        {
            surface.Edges = loops == null ? new List<ICurve>() : loops.ToList();
            return new Surface[] { surface };
        }

        protected static Plane FrameOf(Point3D origin, Vector3D axis, Vector3D xAxis)
        {
            Vector3D y = Vector3D.Cross(axis, xAxis);
            return y.IsZero ? new Plane(origin, axis) : new Plane(origin, xAxis, y);
        }
    }
}
