// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>A square piece of a plane, centred on its origin (shown as a marker; nothing draws it).</summary>
    public class PlanarEntity : Entity
    {
        public PlanarEntity(Plane plane, float size)
        {
            Plane = plane;
            Size = size;
            double h = size / 2.0;
            Vertices = new Point3D[] { plane.PointAt(-h, -h), plane.PointAt(h, -h), plane.PointAt(h, h), plane.PointAt(-h, h) };
            Regen(0);
        }

        public Plane Plane { get; private set; }

        public float Size { get; private set; }

        public override object Clone()
        {
            return new PlanarEntity((Plane)Plane.Clone(), Size);
        }
    }
}
