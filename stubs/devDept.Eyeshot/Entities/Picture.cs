// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System.Drawing;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>
    /// A raster image laid on a plane: a width by height rectangle from the plane's origin along its
    /// X and Y axes. Nothing is drawn in the stand-in; its extents come from the rectangle.
    /// </summary>
    public class Picture : Entity
    {
        public Picture(Plane plane, double width, double height, Bitmap image, bool lighted)
        {
            Plane = (Plane)plane.Clone();
            Width = width;
            Height = height;
            Image = image;
            Lighted = lighted;
        }

        public Picture(Picture another) : base(another)
        {
            Plane = (Plane)another.Plane.Clone();
            Width = another.Width;
            Height = another.Height;
            Image = another.Image;
            Lighted = another.Lighted;
        }

        public Plane Plane { get; private set; }
        public double Width { get; private set; }
        public double Height { get; private set; }
        public Bitmap Image { get; private set; }
        public bool Lighted { get; set; }

        internal override Point3D[] Tessellate(double chordalErr)
        {
            return new[] { Plane.PointAt(0, 0), Plane.PointAt(Width, 0), Plane.PointAt(Width, Height), Plane.PointAt(0, Height) };
        }

        public override void TransformBy(Transformation transform)
        {
            Plane.TransformBy(transform);
            base.TransformBy(transform);
        }

        public override object Clone() { return new Picture(this); }
    }
}
