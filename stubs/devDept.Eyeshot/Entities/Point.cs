// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>A point entity at Position.</summary>
    [Serializable]
    public class Point : Entity
    {
        public Point3D Position { get; set; }

        public Point(Point3D position) { Position = new Point3D(position.X, position.Y, position.Z); }
        public Point(Point another) : base(another) { Position = (Point3D)another.Position.Clone(); }

        internal override Point3D[] Tessellate(double chordalErr) { return new[] { (Point3D)Position.Clone() }; }

        public override void TransformBy(Transformation transform)
        {
            Position = transform * Position;
            base.TransformBy(transform);
        }

        public override object Clone() { return new Point(this); }
    }
}
