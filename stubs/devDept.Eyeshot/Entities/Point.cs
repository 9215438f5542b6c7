// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Runtime.Serialization;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>A point entity at Position.</summary>
    [Serializable]
    public class Point : Entity
    {
        public Point3D Position { get; set; }

        /// <summary>The same as Position.</summary>
        public Point3D StartPoint => Position;

        public Point(Point3D position) { Position = new Point3D(position.X, position.Y, position.Z); }
        public Point(double x, double y, double z = 0) { Position = new Point3D(x, y, z); }
        public Point(Point another) : base(another) { Position = (Point3D)another.Position.Clone(); }

        protected Point(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            Position = new Point3D((double[])info.GetValue("Position", typeof(double[])));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Position", Position.ToArray());
        }

        internal override Point3D[] Tessellate(double chordalErr) { return new[] { (Point3D)Position.Clone() }; }

        public override void TransformBy(Transformation transform)
        {
            Position = transform * Position;
            base.TransformBy(transform);
        }

        public override object Clone() { return new Point(this); }
    }
}
