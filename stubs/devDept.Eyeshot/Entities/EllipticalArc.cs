// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>A piece of an Ellipse, Domain from the start parameter to the end parameter.</summary>
    [Serializable]
    public class EllipticalArc : Ellipse
    {
        public EllipticalArc(Plane plane, Point3D center, double radiusX, double radiusY, double startParam, double endParam)
            : base(plane, center, radiusX, radiusY)
        {
            if (endParam < startParam) endParam += Math.Ceiling((startParam - endParam) / (2 * Math.PI)) * 2 * Math.PI;
            t0 = startParam;
            t1 = endParam;
        }

        /// <summary>Counter-clockwise from startParam to endParam on XY; flip true makes it run back.</summary>
        public EllipticalArc(double x, double y, double z, double radiusX, double radiusY, double startParam, double endParam, bool flip)
            : this(Plane.XY, new Point3D(x, y, z), radiusX, radiusY, startParam, endParam)
        {
            if (flip) Reverse();
        }

        /// <summary>From the direction of start to the direction of end, counter-clockwise in plane; flip true makes it run back.</summary>
        public EllipticalArc(Plane plane, Point3D center, double radiusX, double radiusY, Point3D start, Point3D end, bool flip)
            : base(plane, center, radiusX, radiusY)
        {
            double a = ParameterOf(start), b = ParameterOf(end);
            if (b <= a) b += 2 * Math.PI;
            t0 = a;
            t1 = b;
            if (flip) Reverse();
        }

        public EllipticalArc(EllipticalArc another) : base(another) { }

        public override object Clone() { return new EllipticalArc(this); }
    }
}
