// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Collections.Generic;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>
    /// The angle at the plane's origin, counter-clockwise in the plane from the direction of ExtLine1
    /// to that of ExtLine2, drawn as an arc through DimLinePosition. Distance is in degrees.
    /// </summary>
    [Serializable]
    public class AngularDim : Dimension
    {
        public AngularDim(Plane plane, Point3D extLine1, Point3D extLine2, Point3D dimLinePosition, double textHeight)
            : base(plane, (Point3D)plane.Origin.Clone(), dimLinePosition, textHeight)
        {
            ExtLine1 = extLine1;
            ExtLine2 = extLine2;
        }

        /// <summary>The vertex, the two extension points and the dimension line position as coordinates in the plane.</summary>
        public AngularDim(Plane plane, Point2D center, Point2D extLine1, Point2D extLine2, Point2D dimLinePosition, double textHeight)
            : this(new Plane(plane.PointAt(center), plane.AxisX, plane.AxisY), plane.PointAt(extLine1), plane.PointAt(extLine2), plane.PointAt(dimLinePosition), textHeight)
        {
        }

        public AngularDim(AngularDim another) : base(another)
        {
            ExtLine1 = (Point3D)another.ExtLine1.Clone();
            ExtLine2 = (Point3D)another.ExtLine2.Clone();
        }

        public Point3D ExtLine1 { get; set; }
        public Point3D ExtLine2 { get; set; }

        /// <summary>The vertex of the angle: the plane's origin.</summary>
        public Point3D Origin
        {
            get { return Plane.Origin; }
        }

        /// <summary>The radius of the dimension arc: the distance from the vertex to the dimension line position.</summary>
        public double Radius
        {
            get { return Origin.DistanceTo(DimLinePosition); }
        }

        /// <summary>The dimension arc, from the direction of ExtLine1 to that of ExtLine2.</summary>
        public Arc UnderlyingArc
        {
            get { return new Arc(Plane, (Point3D)Origin.Clone(), Radius, ExtLine1, ExtLine2); }
        }

        public override double Distance
        {
            get
            {
                double u1, v1, u2, v2;
                Plane.Project(ExtLine1, out u1, out v1);
                Plane.Project(ExtLine2, out u2, out v2);
                double a = Math.Atan2(v2, u2) - Math.Atan2(v1, u1);
                if (a <= 0) a += 2 * Math.PI;
                return a * 180.0 / Math.PI;
            }
        }

        internal override IEnumerable<Entity> Explode()
        {
            Arc arc = UnderlyingArc;
            arc.ColorMethod = colorMethodType.byParent;
            yield return arc;
            yield return ByBlock(new Line((Point3D)ExtLine1.Clone(), arc.StartPoint));
            yield return ByBlock(new Line((Point3D)ExtLine2.Clone(), arc.EndPoint));
            Point3D mid = arc.MidPoint;
            yield return MakeText(mid, new Vector3D(Origin.Y - mid.Y, mid.X - Origin.X, 0));
        }

        public override void TransformBy(Transformation transform)
        {
            ExtLine1.TransformBy(transform);
            ExtLine2.TransformBy(transform);
            base.TransformBy(transform);
        }

        public override object Clone()
        {
            return new AngularDim(this);
        }
    }
}
