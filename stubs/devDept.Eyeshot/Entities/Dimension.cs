// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>
    /// Base of the dimensions: the measured value, its text (prefix, override, suffix) and the
    /// position of the dimension line. Explode gives the lines and text that draw it.
    /// </summary>
    [Serializable]
    public abstract class Dimension : Entity
    {
        protected Dimension(Plane plane, Point3D insertionPoint, Point3D dimLinePosition, double textHeight)
        {
            Plane = plane;
            InsertionPoint = insertionPoint;
            DimLinePosition = dimLinePosition;
            Height = textHeight;
            ArrowheadSize = textHeight;
        }

        protected Dimension(Dimension another) : base(another)
        {
            Plane = (Plane)another.Plane.Clone();
            InsertionPoint = (Point3D)another.InsertionPoint.Clone();
            DimLinePosition = (Point3D)another.DimLinePosition.Clone();
            Height = another.Height;
            ArrowheadSize = another.ArrowheadSize;
            Precision = another.Precision;
            TextPrefix = another.TextPrefix;
            TextSuffix = another.TextSuffix;
            TextOverride = another.TextOverride;
            DimStyle = another.DimStyle;
            AutodeskProperties = another.AutodeskProperties;
        }

        public Plane Plane { get; protected set; }
        public Point3D InsertionPoint { get; protected set; }
        public Point3D DimLinePosition { get; set; }
        public double Height { get; set; }
        public double ArrowheadSize { get; set; }
        public int Precision { get; set; } = 2;
        public string TextPrefix { get; set; }
        public string TextSuffix { get; set; }
        public string TextOverride { get; set; }
        public string DimStyle { get; set; }
        /// <summary>Colour of the measure text.</summary>
        public System.Drawing.Color TextColor { get; set; } = System.Drawing.Color.Black;
        public AutodeskMiscProperties AutodeskProperties { get; set; }

        /// <summary>The measured value: a length, a radius or a diameter.</summary>
        public abstract double Distance { get; }

        /// <summary>The text shown: an override replaces the value, except for its "&lt;&gt;" marker.</summary>
        internal string DisplayText()
        {
            string value = Math.Round(Distance, Precision, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture);
            string s = string.IsNullOrEmpty(TextOverride) ? value : TextOverride.Replace("<>", value);
            return (TextPrefix ?? "") + s + (TextSuffix ?? "");
        }

        /// <summary>The lines and text that draw the dimension.</summary>
        internal abstract IEnumerable<Entity> Explode();

        internal Text MakeText(Point3D at, Vector3D direction)
        {
            Text t = new Text(Point3D.Origin, DisplayText(), Height, Text.alignmentType.BottomCenter, "Standard");
            double angle = Math.Atan2(direction.Y, direction.X);
            if (angle > Math.PI / 2 + 1e-9 || angle < -Math.PI / 2 + 1e-9) angle += Math.PI;
            if (angle != 0) t.Rotate(angle, Vector3D.AxisZ);
            t.Translate(at.X, at.Y, at.Z);
            return t;
        }

        internal static Line ByBlock(Line l)
        {
            l.ColorMethod = colorMethodType.byParent;
            return l;
        }

        internal override Point3D[] Tessellate(double chordalErr)
        {
            List<Point3D> pts = new List<Point3D>();
            foreach (Entity e in Explode())
            {
                e.Regen(chordalErr);
                if (e.Vertices != null) pts.AddRange(e.Vertices);
            }
            return pts.ToArray();
        }

        public override void TransformBy(Transformation transform)
        {
            Plane.TransformBy(transform);
            InsertionPoint.TransformBy(transform);
            DimLinePosition.TransformBy(transform);
            base.TransformBy(transform);
        }
    }
}
