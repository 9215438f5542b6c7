// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Runtime.Serialization;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>A text wrapped in a rectangle of width RectWidth, lines LineSpaceDistance apart. It holds its data.</summary>
    [Serializable]
    public class MultilineText : Text
    {
        public double RectWidth { get; set; }
        public double LineSpaceDistance { get; set; }
        internal bool Wrap { get; set; } = true;

        private const alignmentType DefaultAlignment = alignmentType.TopLeft;

        /// <summary>The same as RectWidth.</summary>
        public double Width
        {
            get { return RectWidth; }
            set { RectWidth = value; }
        }

        /// <summary>wrap false keeps each line whole whatever RectWidth.</summary>
        public MultilineText(Plane textPlane, Point3D insPoint, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment, string styleName, bool simplify, bool wrap = true)
            : base(textPlane, insPoint, textString, height, alignment, styleName, simplify)
        {
            RectWidth = width;
            LineSpaceDistance = lineSpaceDistance;
            Wrap = wrap;
        }

        public MultilineText(Plane textPlane, Point3D insPoint, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment, string styleName)
            : this(textPlane, insPoint, textString, width, height, lineSpaceDistance, alignment, styleName, false) { }
        public MultilineText(Plane textPlane, Point3D insPoint, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment)
            : this(textPlane, insPoint, textString, width, height, lineSpaceDistance, alignment, null, false) { }
        public MultilineText(Plane textPlane, Point3D insPoint, string textString, double width, double height, double lineSpaceDistance)
            : this(textPlane, insPoint, textString, width, height, lineSpaceDistance, DefaultAlignment, null, false) { }

        public MultilineText(Plane textPlane, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment, string styleName, bool simplify, bool wrap = true)
            : this(textPlane, textPlane.Origin, textString, width, height, lineSpaceDistance, alignment, styleName, simplify, wrap) { }
        public MultilineText(Plane textPlane, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment, string styleName)
            : this(textPlane, textPlane.Origin, textString, width, height, lineSpaceDistance, alignment, styleName, false) { }
        public MultilineText(Plane textPlane, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment)
            : this(textPlane, textPlane.Origin, textString, width, height, lineSpaceDistance, alignment, null, false) { }
        public MultilineText(Plane textPlane, string textString, double width, double height, double lineSpaceDistance)
            : this(textPlane, textPlane.Origin, textString, width, height, lineSpaceDistance, DefaultAlignment, null, false) { }

        /// <summary>insPoint given in the coordinates of sketchPlane.</summary>
        public MultilineText(Plane sketchPlane, Point2D insPoint, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment, string styleName, bool simplify, bool wrap = true)
            : this(sketchPlane, sketchPlane.PointAt(insPoint), textString, width, height, lineSpaceDistance, alignment, styleName, simplify, wrap) { }
        public MultilineText(Plane sketchPlane, Point2D insPoint, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment, string styleName)
            : this(sketchPlane, sketchPlane.PointAt(insPoint), textString, width, height, lineSpaceDistance, alignment, styleName, false) { }
        public MultilineText(Plane sketchPlane, Point2D insPoint, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment)
            : this(sketchPlane, sketchPlane.PointAt(insPoint), textString, width, height, lineSpaceDistance, alignment, null, false) { }

        public MultilineText(Point3D insPoint, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment, string styleName, bool simplify, bool wrap = true)
            : this(Plane.XY, insPoint, textString, width, height, lineSpaceDistance, alignment, styleName, simplify, wrap) { }
        public MultilineText(Point3D insPoint, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment, string styleName)
            : this(Plane.XY, insPoint, textString, width, height, lineSpaceDistance, alignment, styleName, false) { }
        public MultilineText(Point3D insPoint, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment)
            : this(Plane.XY, insPoint, textString, width, height, lineSpaceDistance, alignment, null, false) { }
        public MultilineText(Point3D insPoint, string textString, double width, double height, double lineSpaceDistance)
            : this(Plane.XY, insPoint, textString, width, height, lineSpaceDistance, DefaultAlignment, null, false) { }

        public MultilineText(double x, double y, double z, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment, string styleName, bool simplify, bool wrap = true)
            : this(Plane.XY, new Point3D(x, y, z), textString, width, height, lineSpaceDistance, alignment, styleName, simplify, wrap) { }
        public MultilineText(double x, double y, double z, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment, string styleName)
            : this(Plane.XY, new Point3D(x, y, z), textString, width, height, lineSpaceDistance, alignment, styleName, false) { }
        public MultilineText(double x, double y, double z, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment)
            : this(Plane.XY, new Point3D(x, y, z), textString, width, height, lineSpaceDistance, alignment, null, false) { }
        public MultilineText(double x, double y, double z, string textString, double width, double height, double lineSpaceDistance)
            : this(Plane.XY, new Point3D(x, y, z), textString, width, height, lineSpaceDistance, DefaultAlignment, null, false) { }
        public MultilineText(double x, double y, string textString, double width, double height, double lineSpaceDistance)
            : this(Plane.XY, new Point3D(x, y, 0), textString, width, height, lineSpaceDistance, DefaultAlignment, null, false) { }

        /// <summary>A text without a string yet.</summary>
        protected MultilineText(Plane textPlane, Point3D insPoint, double width, double height, double lineSpaceDistance, alignmentType alignment)
            : this(textPlane, insPoint, "", width, height, lineSpaceDistance, alignment, null, false) { }

        /// <summary>For deserializers that build the object first (006 CAMSerializer).</summary>
        private MultilineText() : base(Plane.XY, Point3D.Origin, "", 0, DefaultAlignment, null, false) { }

        public MultilineText(MultilineText another) : base(another)
        {
            RectWidth = another.RectWidth;
            LineSpaceDistance = another.LineSpaceDistance;
            Wrap = another.Wrap;
        }

        protected MultilineText(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            RectWidth = info.GetDouble("RectWidth");
            LineSpaceDistance = info.GetDouble("LineSpaceDistance");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("RectWidth", RectWidth);
            info.AddValue("LineSpaceDistance", LineSpaceDistance);
        }

        /// <summary>Lines broken at new lines and where the estimated width passes RectWidth.</summary>
        internal override void EstimateSize(out double width, out double height)
        {
            // The size comes from one fixed average character width (Height times CharWidthRatio
            // times WidthFactor) and wraps after a whole number of characters. Eyeshot instead
            // lays the text out with the font's own glyph widths, so this stub's width, line count
            // and height only approximate what the library would give.
            double charW = Height * CharWidthRatio * WidthFactor;
            int perLine = Wrap && RectWidth > 0 && charW > 0 ? Math.Max(1, (int)(RectWidth / charW)) : int.MaxValue;
            int lines = 0, longest = 0;
            foreach (string l in (TextString ?? "").Replace("\r", "").Split('\n'))
            {
                int n = l.Length;
                lines += n == 0 ? 1 : (n + perLine - 1) / perLine;
                longest = Math.Max(longest, Math.Min(n, perLine));
            }
            width = longest * charW;
            height = Height + (Math.Max(1, lines) - 1) * LineSpaceDistance;
        }

        public override object Clone() { return new MultilineText(this); }
    }
}
