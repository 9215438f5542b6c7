// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Collections.Generic;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>A length measured along the X axis of its plane between two extension line points.</summary>
    [Serializable]
    public class LinearDim : Dimension
    {
        public LinearDim(Plane plane, Point3D extLine1, Point3D extLine2, Point3D dimLinePosition, double textHeight)
            : base(plane, (Point3D)extLine1.Clone(), dimLinePosition, textHeight)
        {
            ExtLine1 = extLine1;
            ExtLine2 = extLine2;
        }

        public LinearDim(LinearDim another) : base(another)
        {
            ExtLine1 = (Point3D)another.ExtLine1.Clone();
            ExtLine2 = (Point3D)another.ExtLine2.Clone();
        }

        public Point3D ExtLine1 { get; set; }
        public Point3D ExtLine2 { get; set; }

        public override double Distance
        {
            get
            {
                Vector3D x = Plane.AxisX;
                return Math.Abs((ExtLine2.X - ExtLine1.X) * x.X + (ExtLine2.Y - ExtLine1.Y) * x.Y + (ExtLine2.Z - ExtLine1.Z) * x.Z);
            }
        }

        /// <summary>The ends of the dimension line: each extension point moved along the plane's Y axis to the line's position.</summary>
        internal void DimensionLine(out Point3D d1, out Point3D d2)
        {
            d1 = Across(ExtLine1);
            d2 = Across(ExtLine2);
        }

        private Point3D Across(Point3D p)
        {
            Vector3D y = Plane.AxisY;
            double t = (DimLinePosition.X - p.X) * y.X + (DimLinePosition.Y - p.Y) * y.Y + (DimLinePosition.Z - p.Z) * y.Z;
            return new Point3D(p.X + t * y.X, p.Y + t * y.Y, p.Z + t * y.Z);
        }

        internal override IEnumerable<Entity> Explode()
        {
            Point3D d1, d2;
            DimensionLine(out d1, out d2);
            yield return ByBlock(new Line((Point3D)ExtLine1.Clone(), d1));
            yield return ByBlock(new Line((Point3D)ExtLine2.Clone(), d2));
            yield return ByBlock(new Line((Point3D)d1.Clone(), (Point3D)d2.Clone()));
            yield return MakeText(Point3D.MidPoint(d1, d2), Plane.AxisX);
        }

        public override void TransformBy(Transformation transform)
        {
            ExtLine1.TransformBy(transform);
            ExtLine2.TransformBy(transform);
            base.TransformBy(transform);
        }

        public override object Clone()
        {
            return new LinearDim(this);
        }
    }
}
