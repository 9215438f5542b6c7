// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Collections.Generic;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>The diameter of a circle; InsertionPoint is its centre.</summary>
    [Serializable]
    public class DiametricDim : Dimension
    {
        private double _radius;

        public DiametricDim(Circle circle, Point3D dimLinePosition, double textHeight)
            : base((Plane)circle.Plane.Clone(), (Point3D)circle.Center.Clone(), dimLinePosition, textHeight)
        {
            _radius = circle.Radius;
        }

        public DiametricDim(DiametricDim another) : base(another)
        {
            _radius = another._radius;
        }

        public override double Distance
        {
            get { return 2 * _radius; }
        }

        /// <summary>The two ends of the diameter through the dimension line position (q1 on its side).</summary>
        internal void Chord(out Point3D q1, out Point3D q2)
        {
            double dx = DimLinePosition.X - InsertionPoint.X, dy = DimLinePosition.Y - InsertionPoint.Y;
            double len = Math.Sqrt(dx * dx + dy * dy);
            if (len < 1e-12) { dx = 1; dy = 0; len = 1; }
            q1 = new Point3D(InsertionPoint.X + _radius * dx / len, InsertionPoint.Y + _radius * dy / len, InsertionPoint.Z);
            q2 = new Point3D(InsertionPoint.X - _radius * dx / len, InsertionPoint.Y - _radius * dy / len, InsertionPoint.Z);
        }

        internal override IEnumerable<Entity> Explode()
        {
            Point3D q1, q2;
            Chord(out q1, out q2);
            yield return ByBlock(new Line(q1, q2));
            yield return MakeText((Point3D)DimLinePosition.Clone(), new Vector3D(q1.X - q2.X, q1.Y - q2.Y, 0));
        }

        public override object Clone()
        {
            return new DiametricDim(this);
        }
    }
}
