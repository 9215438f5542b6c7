// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>A planar area bounded by closed contours (the first is the outer one). Drawn and written as its contours.</summary>
    [Serializable]
    public class Region : Entity
    {
        public Region(params ICurve[] contours)
        {
            ContourList = contours.ToList();
        }

        public Region(Region another) : base(another)
        {
            ContourList = another.ContourList.Select(c => (ICurve)((Entity)c).Clone()).ToList();
        }

        public List<ICurve> ContourList { get; private set; }

        /// <summary>The region inside the closed polygon through the given points.</summary>
        public static Region CreatePolygon(Point3D[] points)
        {
            List<Point3D> closed = points.ToList();
            if (closed.Count > 0 && closed[0].DistanceTo(closed[closed.Count - 1]) > 0) closed.Add((Point3D)closed[0].Clone());
            return new Region(new LinearPath(closed.ToArray()));
        }

        internal override Point3D[] Tessellate(double chordalErr)
        {
            List<Point3D> pts = new List<Point3D>();
            foreach (ICurve c in ContourList)
            {
                Entity e = c as Entity;
                if (e == null) continue;
                e.Regen(chordalErr);
                if (e.Vertices != null) pts.AddRange(e.Vertices.Select(p => (Point3D)p.Clone()));
            }
            return pts.ToArray();
        }

        public override void TransformBy(Transformation transform)
        {
            foreach (ICurve c in ContourList) ((Entity)c).TransformBy(transform);
            base.TransformBy(transform);
        }

        public override object Clone()
        {
            return new Region(this);
        }
    }
}
