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

        public MultilineText(Plane textPlane, Point3D insPoint, string textString, double width, double height, double lineSpaceDistance, alignmentType alignment)
            : base(textPlane, insPoint, textString, height, alignment)
        {
            RectWidth = width;
            LineSpaceDistance = lineSpaceDistance;
        }

        public MultilineText(Point3D insPoint, string textString, double width, double height, double lineSpaceDistance)
            : this(Plane.XY, insPoint, textString, width, height, lineSpaceDistance, alignmentType.TopLeft) { }

        public MultilineText(Plane textPlane, string textString, double width, double height, double lineSpaceDistance)
            : this(textPlane, textPlane.Origin, textString, width, height, lineSpaceDistance, alignmentType.TopLeft) { }

        public MultilineText(double x, double y, string textString, double width, double height, double lineSpaceDistance)
            : this(Plane.XY, new Point3D(x, y, 0), textString, width, height, lineSpaceDistance, alignmentType.TopLeft) { }

        public MultilineText(MultilineText another) : base(another)
        {
            RectWidth = another.RectWidth;
            LineSpaceDistance = another.LineSpaceDistance;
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
            double charW = Height * CharWidthRatio * WidthFactor;
            int perLine = RectWidth > 0 && charW > 0 ? Math.Max(1, (int)(RectWidth / charW)) : int.MaxValue;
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
