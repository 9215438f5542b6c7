// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>
    /// A planar area bounded by closed contours: the first is the outer boundary, the others are holes.
    /// Only its 2D data is kept (no surface is built).
    /// </summary>
    [Serializable]
    public class Region : Entity
    {
        public List<ICurve> ContourList { get; set; }
        public Plane Plane { get; set; }

        public Region(IList<ICurve> contours, Plane plane, bool sort)
        {
            ContourList = contours.ToList();
            Plane = plane;
            if (sort && ContourList.Count > 1)
            {
                // The largest contour is the boundary.
                ICurve outer = ContourList.OrderByDescending(c => Math.Abs(SignedArea(c))).First();
                ContourList.Remove(outer);
                ContourList.Insert(0, outer);
            }
        }

        public Region(IList<ICurve> contours) : this(contours, PlaneOf(contours), true) { }

        public Region(params ICurve[] contours) : this(contours, PlaneOf(contours), true) { }

        /// <summary>
        /// The plane the first contour lies in: the XY frame (moved to the contour's height) when it
        /// lies parallel to XY; XY when it is not planar.
        /// </summary>
        private static Plane PlaneOf(IList<ICurve> contours)
        {
            Plane plane;
            if (contours.Count == 0 || contours[0] == null || !contours[0].IsPlanar(CurveTools.PointTolerance * 1000, out plane))
                return Plane.XY;
            if (Math.Abs(plane.AxisZ.Z) > 1 - CurveTools.PointTolerance)
                return new Plane(new Point3D(0, 0, plane.Origin.Z), Vector3D.AxisX, Vector3D.AxisY);
            return plane;
        }

        public Region(ICurve contour, Plane plane, bool sort) : this(new[] { contour }, plane, sort) { }

        public Region(Region another) : base(another)
        {
            ContourList = another.ContourList.Select(c => (ICurve)((Entity)c).Clone()).ToList();
            Plane = (Plane)another.Plane.Clone();
        }

        /// <summary>A region bounded by the closed polygon through the points (on XY).</summary>
        public static Region CreatePolygon(IList<Point3D> points)
        {
            List<Point3D> pts = points.ToList();
            if (!CurveTools.SamePoint(pts[0], pts[pts.Count - 1])) pts.Add(pts[0]);
            return new Region(new ICurve[] { new LinearPath(pts) }, Plane.XY, false);
        }

        /// <summary>Signed area of a contour in the region plane (from its tessellation).</summary>
        private double SignedArea(ICurve c)
        {
            Point3D[] v = ((Entity)c).Tessellate(1e-3);
            double s = 0;
            for (int i = 0; i < v.Length; i++)
            {
                Point2D a = Plane.Project(v[i]), b = Plane.Project(v[(i + 1) % v.Length]);
                s += a.X * b.Y - b.X * a.Y;
            }
            return s / 2;
        }

        /// <summary>Area of the boundary less the holes, and its centroid.</summary>
        public double GetArea(out Point3D centroid)
        {
            double area = 0, cx = 0, cy = 0;
            for (int k = 0; k < ContourList.Count; k++)
            {
                Point3D[] v = ((Entity)ContourList[k]).Tessellate(1e-3);
                double s = 0, sx = 0, sy = 0;
                for (int i = 0; i < v.Length; i++)
                {
                    Point2D a = Plane.Project(v[i]), b = Plane.Project(v[(i + 1) % v.Length]);
                    double cr = a.X * b.Y - b.X * a.Y;
                    s += cr; sx += (a.X + b.X) * cr; sy += (a.Y + b.Y) * cr;
                }
                double sign = (k == 0 ? 1 : -1) * Math.Sign(s);
                area += sign * s / 2;
                cx += sign * sx / 6;
                cy += sign * sy / 6;
            }
            centroid = area == 0 ? Plane.Origin : Plane.PointAt(cx / area, cy / area);
            return area;
        }

        internal override Point3D[] Tessellate(double chordalErr)
        {
            return ContourList.SelectMany(c => ((Entity)c).Tessellate(chordalErr)).ToArray();
        }

        public override void TransformBy(Transformation transform)
        {
            foreach (ICurve c in ContourList) ((Entity)c).TransformBy(transform);
            Plane.TransformBy(transform);
            base.TransformBy(transform);
        }

        public override object Clone() { return new Region(this); }
    
        /// <summary>The planar surface bounded by the contours (kept as a plain holder, see Surface).</summary>
        public Surface ConvertToSurface()
        {
            return new PlanarSurface { Plane = (Plane)Plane.Clone(), Edges = ContourList.Select(c => (ICurve)((Entity)c).Clone()).ToList() };
        }
}
}
