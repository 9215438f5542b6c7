// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace devDept.Eyeshot
{
    /// <summary>Curve chaining and region detection.</summary>
    public static class UtilityEx
    {
        /// <summary>
        /// Joins the curves into chains whose pieces meet end to start within gap (reversed
        /// copies where needed). A chain of one piece is that curve; a longer one a CompositeCurve.
        /// </summary>
        public static ICurve[] GetConnectedCurves(this IList<ICurve> curves, double gap)
        {
            List<ICurve> left = curves.Where(c => c != null).ToList();
            List<ICurve> result = new List<ICurve>();
            while (left.Count > 0)
            {
                List<ICurve> chain = new List<ICurve> { left[0] };
                left.RemoveAt(0);
                bool grown = true;
                while (grown && left.Count > 0)
                {
                    grown = false;
                    Point3D start = chain[0].StartPoint, end = chain[chain.Count - 1].EndPoint;
                    if (start.DistanceTo(end) <= gap && chain.Count > 1) break;
                    for (int i = 0; i < left.Count; i++)
                    {
                        ICurve c = left[i];
                        if (end.DistanceTo(c.StartPoint) <= gap) { chain.Add(c); }
                        else if (end.DistanceTo(c.EndPoint) <= gap) { c = Reversed(c); chain.Add(c); }
                        else if (start.DistanceTo(c.EndPoint) <= gap) { chain.Insert(0, c); }
                        else if (start.DistanceTo(c.StartPoint) <= gap) { c = Reversed(c); chain.Insert(0, c); }
                        else continue;
                        left.RemoveAt(i);
                        grown = true;
                        break;
                    }
                }
                result.Add(chain.Count == 1 ? chain[0] : new CompositeCurve(chain, false));
            }
            return result.ToArray();
        }

        /// <summary>
        /// The regions the closed contours bound: each contour inside an even number of others is a
        /// boundary, and the contours directly inside it are its holes. Open contours are left out.
        /// </summary>
        public static Region[] DetectRegionsFromContours(IList<ICurve> contours, double tolerance)
        {
            List<ICurve> closed = GetConnectedCurves(contours.ToList(), tolerance)
                .Where(c => c.StartPoint.DistanceTo(c.EndPoint) <= tolerance && c.Length() > tolerance).ToList();
            List<Point3D[]> polys = closed.Select(c => ((Entity)c).Tessellate(tolerance)).ToList();
            int n = closed.Count;
            int[] depth = new int[n];
            for (int i = 0; i < n; i++)
                for (int j = 0; j < n; j++)
                    if (i != j && Inside(polys[i][0], polys[j])) depth[i]++;
            List<Region> result = new List<Region>();
            for (int i = 0; i < n; i++)
            {
                if (depth[i] % 2 != 0) continue;
                List<ICurve> loops = new List<ICurve> { closed[i] };
                for (int k = 0; k < n; k++)
                    if (depth[k] == depth[i] + 1 && Inside(polys[k][0], polys[i])) loops.Add(closed[k]);
                result.Add(new Region(loops, Plane.XY, false));
            }
            return result.ToArray();
        }

        /// <summary>A reversed copy (the caller's curve stays as it is).</summary>
        private static ICurve Reversed(ICurve c)
        {
            ICurve r = (ICurve)((Entity)c).Clone();
            r.Reverse();
            return r;
        }

        /// <summary>Whether p lies inside the polygon, seen on XY.</summary>
        private static bool Inside(Point3D p, Point3D[] poly)
        {
            bool inside = false;
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
                if ((poly[i].Y > p.Y) != (poly[j].Y > p.Y) &&
                    p.X < (poly[j].X - poly[i].X) * (p.Y - poly[i].Y) / (poly[j].Y - poly[i].Y) + poly[i].X)
                    inside = !inside;
            return inside;
        }
    
        /// <summary>Index of the curve that encloses the others (the one of widest extent), or -1 when there is none.</summary>
        public static int GetOuterIndex(this IList<ICurve> curves, double tolerance)
        {
            int best = -1;
            double bestSize = -1;
            for (int i = 0; i < curves.Count; i++)
            {
                Entity e = curves[i] as Entity;
                Point3D[] pts = e == null ? null : e.Tessellate(tolerance > 0 ? tolerance : 0.01);
                if (pts == null || pts.Length == 0) continue;
                Utility.ComputeBoundingBox(pts, out Point3D min, out Point3D max);
                double size = min.DistanceTo(max);
                if (size > bestSize)
                {
                    bestSize = size;
                    best = i;
                }
            }
            return best;
        }
}
}
