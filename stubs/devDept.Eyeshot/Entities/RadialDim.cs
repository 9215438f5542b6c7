// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Collections.Generic;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>The radius of a circle or arc; InsertionPoint is its centre.</summary>
    [Serializable]
    public class RadialDim : Dimension
    {
        public RadialDim(Circle circle, Point3D dimLinePosition, double textHeight)
            : base((Plane)circle.Plane.Clone(), (Point3D)circle.Center.Clone(), dimLinePosition, textHeight)
        {
            Radius = circle.Radius;
        }

        public RadialDim(RadialDim another) : base(another)
        {
            Radius = another.Radius;
        }

        public double Radius { get; set; }

        public override double Distance
        {
            get { return Radius; }
        }

        /// <summary>The point of the circle toward the dimension line position.</summary>
        internal Point3D ChordPoint()
        {
            double dx = DimLinePosition.X - InsertionPoint.X, dy = DimLinePosition.Y - InsertionPoint.Y;
            double len = Math.Sqrt(dx * dx + dy * dy);
            if (len < 1e-12) { dx = 1; dy = 0; len = 1; }
            return new Point3D(InsertionPoint.X + Radius * dx / len, InsertionPoint.Y + Radius * dy / len, InsertionPoint.Z);
        }

        internal override IEnumerable<Entity> Explode()
        {
            Point3D q = ChordPoint();
            yield return ByBlock(new Line((Point3D)InsertionPoint.Clone(), (Point3D)DimLinePosition.Clone()));
            yield return MakeText((Point3D)DimLinePosition.Clone(), new Vector3D(q.X - InsertionPoint.X, q.Y - InsertionPoint.Y, 0));
        }

        public override object Clone()
        {
            return new RadialDim(this);
        }
    }
}
