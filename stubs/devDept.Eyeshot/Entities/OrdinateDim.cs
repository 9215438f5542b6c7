// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Collections.Generic;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>
    /// The coordinate of DefiningPoint from the plane's origin: along the plane's X axis when
    /// IsVertical (the leader runs along Y), along its Y axis otherwise. The leader runs from
    /// DefiningPoint to DimLinePosition.
    /// </summary>
    [Serializable]
    public class OrdinateDim : Dimension
    {
        public OrdinateDim(Plane plane, Point3D definingPoint, Point3D leaderEndPoint, bool isVertical, double textHeight)
            : base(plane, (Point3D)definingPoint.Clone(), leaderEndPoint, textHeight)
        {
            DefiningPoint = definingPoint;
            IsVertical = isVertical;
        }

        public OrdinateDim(OrdinateDim another) : base(another)
        {
            DefiningPoint = (Point3D)another.DefiningPoint.Clone();
            IsVertical = another.IsVertical;
        }

        public Point3D DefiningPoint { get; set; }
        public bool IsVertical { get; set; }

        public override double Distance
        {
            get
            {
                double u, v;
                Plane.Project(DefiningPoint, out u, out v);
                return IsVertical ? u : v;
            }
        }

        internal override IEnumerable<Entity> Explode()
        {
            yield return ByBlock(new Line((Point3D)DefiningPoint.Clone(), (Point3D)DimLinePosition.Clone()));
            yield return MakeText((Point3D)DimLinePosition.Clone(), new Vector3D(DimLinePosition.X - DefiningPoint.X, DimLinePosition.Y - DefiningPoint.Y, 0));
        }

        public override void TransformBy(Transformation transform)
        {
            DefiningPoint.TransformBy(transform);
            base.TransformBy(transform);
        }

        public override object Clone()
        {
            return new OrdinateDim(this);
        }
    }
}
