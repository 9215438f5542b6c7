// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>A circular arc: a Circle whose Domain runs from the start angle t0 to the end angle t1 (t1 > t0).</summary>
    [Serializable]
    public class Arc : Circle
    {
        public Arc(Plane plane, Point3D center, double radius, double startAngle, double endAngle)
            : base(plane, center, radius)
        {
            SetAngles(startAngle, endAngle);
        }

        /// <summary>Arc from angle 0 to angle (radians).</summary>
        public Arc(Plane plane, Point3D center, double radius, double angle) : this(plane, center, radius, 0, angle) { }

        public Arc(Point3D center, double radius, double startAngle, double endAngle)
            : this(Plane.XY, center, radius, startAngle, endAngle) { }

        public Arc(double x, double y, double z, double radius, double startAngle, double endAngle)
            : this(Plane.XY, new Point3D(x, y, z), radius, startAngle, endAngle) { }

        /// <summary>Arc in plane around center, counter-clockwise from the direction of start to the direction of end.</summary>
        public Arc(Plane plane, Point3D center, double radius, Point3D start, Point3D end)
            : base(plane, center, radius)
        {
            Project(start, out double a);
            Project(end, out double b);
            if (b <= a) b += 2 * Math.PI;
            SetAngles(a, b);
        }

        /// <summary>The arc from first through mid to last; flip true makes it run from last to first.</summary>
        public Arc(Point3D first, Point3D mid, Point3D last, bool flip = false)
        {
            SetThroughPoints(first, mid, last);
            Project(last, out double b);
            // SetThroughPoints orients the plane first -> mid -> last counter-clockwise and puts first at angle 0.
            SetAngles(0, b < CurveTools.ParamTolerance ? 2 * Math.PI : b);
            if (flip) Reverse();
        }

        public Arc(Arc another) : base(another) { }

        /// <summary>For deserializers that build the object first (006 CAMSerializer).</summary>
        private Arc() { }

        private void SetAngles(double startAngle, double endAngle)
        {
            if (endAngle < startAngle)
                endAngle += Math.Ceiling((startAngle - endAngle) / (2 * Math.PI)) * 2 * Math.PI;
            t0 = startAngle;
            t1 = endAngle;
        }

        public override bool IsClosed => Math.Abs(t1 - t0 - 2 * Math.PI) < 1e-10;

        public Point3D MidPoint => PointAt((t0 + t1) / 2);

        public double AngleInRadians => t1 - t0;
        public double AngleInDegrees => Utility.RadToDeg(t1 - t0);

        /// <summary>Moves the start (startOrEnd true) or end angle to the direction of point.</summary>
        public override bool TrimBy(Point3D point, bool startOrEnd)
        {
            Project(point, out double t);
            if (startOrEnd)
            {
                if (t >= t1) return false;
                t0 = t;
            }
            else
            {
                if (t <= t0) return false;
                t1 = t;
            }
            RegenMode = regenType.RegenAndCompile;
            return true;
        }

        public override object Clone() { return new Arc(this); }
    }
}
