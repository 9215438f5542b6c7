// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.Serialization;
using devDept.Eyeshot.Control;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>
    /// A single-line text: string, height, alignment and style, placed at InsertionPoint in its Plane.
    /// It holds its data; its box is estimated from the character count (no font is read).
    /// </summary>
    [Serializable]
    public class Text : Entity
    {
        /// <summary>Where the insertion point sits on the text box.</summary>
        public enum alignmentType
        {
            TopLeft,
            TopCenter,
            TopRight,
            MiddleLeft,
            MiddleCenter,
            MiddleRight,
            BottomLeft,
            BottomCenter,
            BottomRight,
            BaselineLeft,
            BaselineCenter,
            BaselineRight
        }

        /// <summary>Width of a character relative to the height, for the estimated box.</summary>
        internal const double CharWidthRatio = 0.6;

        private Plane _plane = Plane.XY;

        public string TextString { get; set; }
        public double Height { get; set; }
        public alignmentType Alignment { get; set; } = alignmentType.BaselineLeft;
        public string StyleName { get; set; } = "Default";
        internal double WidthFactor { get; set; } = 1;

        /// <summary>The text plane; its origin is the insertion point.</summary>
        public Plane Plane
        {
            get { return _plane; }
            set { _plane = value; RegenMode = regenType.RegenAndCompile; }
        }

        public Point3D InsertionPoint
        {
            get { return _plane.Origin; }
            set { _plane = new Plane(value, _plane.AxisX, _plane.AxisY); RegenMode = regenType.RegenAndCompile; }
        }

        public Text(Plane textPlane, Point3D insPoint, string textString, double height, alignmentType alignment, string styleName, bool simplify)
        {
            _plane = new Plane(insPoint, textPlane.AxisX, textPlane.AxisY);
            TextString = textString;
            Height = height;
            Alignment = alignment;
            if (styleName != null) StyleName = styleName;
        }

        public Text(Plane textPlane, Point3D insPoint, string textString, double height, alignmentType alignment, string styleName)
            : this(textPlane, insPoint, textString, height, alignment, styleName, false) { }
        public Text(Plane textPlane, Point3D insPoint, string textString, double height, alignmentType alignment)
            : this(textPlane, insPoint, textString, height, alignment, null, false) { }
        public Text(Plane textPlane, Point3D insPoint, string textString, double height)
            : this(textPlane, insPoint, textString, height, alignmentType.BaselineLeft, null, false) { }

        public Text(Plane textPlane, string textString, double height, alignmentType alignment, string styleName, bool simplify)
            : this(textPlane, textPlane.Origin, textString, height, alignment, styleName, simplify) { }
        public Text(Plane textPlane, string textString, double height, alignmentType alignment, string styleName)
            : this(textPlane, textPlane.Origin, textString, height, alignment, styleName, false) { }
        public Text(Plane textPlane, string textString, double height, alignmentType alignment)
            : this(textPlane, textPlane.Origin, textString, height, alignment, null, false) { }
        public Text(Plane textPlane, string textString, double height)
            : this(textPlane, textPlane.Origin, textString, height, alignmentType.BaselineLeft, null, false) { }

        /// <summary>insPoint given in the coordinates of sketchPlane.</summary>
        public Text(Plane sketchPlane, Point2D insPoint, string textString, double height, alignmentType alignment, string styleName, bool simplify)
            : this(sketchPlane, sketchPlane.PointAt(insPoint), textString, height, alignment, styleName, simplify) { }
        public Text(Plane sketchPlane, Point2D insPoint, string textString, double height, alignmentType alignment, string styleName)
            : this(sketchPlane, sketchPlane.PointAt(insPoint), textString, height, alignment, styleName, false) { }
        public Text(Plane sketchPlane, Point2D insPoint, string textString, double height, alignmentType alignment)
            : this(sketchPlane, sketchPlane.PointAt(insPoint), textString, height, alignment, null, false) { }
        public Text(Plane sketchPlane, Point2D insPoint, string textString, double height)
            : this(sketchPlane, sketchPlane.PointAt(insPoint), textString, height, alignmentType.BaselineLeft, null, false) { }

        public Text(Point3D insPoint, string textString, double height, alignmentType alignment, string styleName, bool simplify)
            : this(Plane.XY, insPoint, textString, height, alignment, styleName, simplify) { }
        public Text(Point3D insPoint, string textString, double height, alignmentType alignment, string styleName)
            : this(Plane.XY, insPoint, textString, height, alignment, styleName, false) { }
        public Text(Point3D insPoint, string textString, double height, alignmentType alignment)
            : this(Plane.XY, insPoint, textString, height, alignment, null, false) { }
        public Text(Point3D insPoint, string textString, double height)
            : this(Plane.XY, insPoint, textString, height, alignmentType.BaselineLeft, null, false) { }

        public Text(double x, double y, double z, string textString, double height, alignmentType alignment, string styleName, bool simplify)
            : this(Plane.XY, new Point3D(x, y, z), textString, height, alignment, styleName, simplify) { }
        public Text(double x, double y, double z, string textString, double height, alignmentType alignment, string styleName)
            : this(Plane.XY, new Point3D(x, y, z), textString, height, alignment, styleName, false) { }
        public Text(double x, double y, double z, string textString, double height, alignmentType alignment)
            : this(Plane.XY, new Point3D(x, y, z), textString, height, alignment, null, false) { }
        public Text(double x, double y, double z, string textString, double height)
            : this(Plane.XY, new Point3D(x, y, z), textString, height, alignmentType.BaselineLeft, null, false) { }
        public Text(double x, double y, string textString, double height)
            : this(Plane.XY, new Point3D(x, y, 0), textString, height, alignmentType.BaselineLeft, null, false) { }

        /// <summary>For deserializers that build the object first (006 CAMSerializer).</summary>
        private Text() { }

        public Text(Text another) : base(another)
        {
            _plane = (Plane)another._plane.Clone();
            TextString = another.TextString;
            Height = another.Height;
            Alignment = another.Alignment;
            StyleName = another.StyleName;
            WidthFactor = another.WidthFactor;
        }

        /// <summary>A text without a string yet.</summary>
        protected Text(Plane textPlane, Point3D insPoint, double height, alignmentType alignment)
            : this(textPlane, insPoint, "", height, alignment, null, false) { }

        protected Text(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            double[] f = (double[])info.GetValue("Frame", typeof(double[]));
            _plane = new Plane(new Point3D(f[0], f[1], f[2]), new Vector3D(f[3], f[4], f[5]), new Vector3D(f[6], f[7], f[8]));
            TextString = info.GetString("TextString");
            Height = info.GetDouble("Height");
            Alignment = (alignmentType)info.GetInt32("Alignment");
            StyleName = info.GetString("StyleName");
            WidthFactor = info.GetDouble("WidthFactor");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Frame", new[] { _plane.Origin.X, _plane.Origin.Y, _plane.Origin.Z, _plane.AxisX.X, _plane.AxisX.Y, _plane.AxisX.Z, _plane.AxisY.X, _plane.AxisY.Y, _plane.AxisY.Z });
            info.AddValue("TextString", TextString);
            info.AddValue("Height", Height);
            info.AddValue("Alignment", (int)Alignment);
            info.AddValue("StyleName", StyleName);
            info.AddValue("WidthFactor", WidthFactor);
        }

        /// <summary>Estimated width and height of the text box (in plane units).</summary>
        internal virtual void EstimateSize(out double width, out double height)
        {
            // This stub estimates the width from the character count, while Eyeshot measures the
            // string with the style's font.
            width = (TextString ?? "").Length * Height * CharWidthRatio * WidthFactor;
            height = Height;
        }

        /// <summary>The four corners of the estimated box, placed by the alignment.</summary>
        internal override Point3D[] Tessellate(double chordalErr)
        {
            // This stub returns only the four corners of the estimated box, whereas Eyeshot
            // tessellates the glyphs themselves.
            EstimateSize(out double w, out double h);
            string a = Alignment.ToString();
            double x0 = a.EndsWith("Left") ? 0 : a.EndsWith("Center") ? -w / 2 : -w;
            double y0 = a.StartsWith("Top") ? -h : a.StartsWith("Middle") ? -h / 2 : 0;
            return new[] { _plane.PointAt(x0, y0), _plane.PointAt(x0 + w, y0), _plane.PointAt(x0 + w, y0 + h), _plane.PointAt(x0, y0 + h) };
        }

        /// <summary>Cap height of a font relative to its em size, to turn Height into a font size.</summary>
        private const double CapHeightRatio = 0.72;

        /// <summary>
        /// The glyph outlines as closed polylines in the text plane, drawn with the font of the
        /// text style (System.Drawing), flattened to chordalErr and placed by the alignment.
        /// </summary>
        private List<Point3D[]> Outlines(double chordalErr, Workspace document)
        {
            string family = "Arial";
            FontStyle style = FontStyle.Regular;
            if (document != null && StyleName != null && document.TextStyles.Contains(StyleName))
            {
                TextStyle ts = document.TextStyles[StyleName];
                if (!string.IsNullOrEmpty(ts.FontFamilyName)) family = ts.FontFamilyName;
                style = ts.Style;
            }
            List<Point3D[]> result = new List<Point3D[]>();
            if (string.IsNullOrEmpty(TextString)) return result;
            FontFamily ff;
            try { ff = new FontFamily(family); } catch (ArgumentException) { ff = FontFamily.GenericSansSerif; }
            if (!ff.IsStyleAvailable(style)) style = FontStyle.Regular;
            // Drawn large then scaled down, so GDI+ rounding does not show.
            const float em = 1000f;
            double scale = Height / (em * CapHeightRatio);
            double baseline = em * ff.GetCellAscent(style) / ff.GetEmHeight(style);
            List<PointF[]> subpaths = new List<PointF[]>();
            using (GraphicsPath path = new GraphicsPath())
            {
                path.AddString(TextString, ff, (int)style, em, new PointF(0, 0), StringFormat.GenericTypographic);
                path.Flatten(new Matrix(), (float)Math.Max(0.01, chordalErr / scale));
                if (path.PointCount == 0) return result;
                PointF[] pts = path.PathPoints;
                byte[] types = path.PathTypes;
                List<PointF> cur = new List<PointF>();
                for (int i = 0; i < pts.Length; i++)
                {
                    if ((types[i] & 0x7) == 0 && cur.Count > 0) { subpaths.Add(cur.ToArray()); cur = new List<PointF>(); }
                    cur.Add(pts[i]);
                }
                if (cur.Count > 0) subpaths.Add(cur.ToArray());
            }
            double minX = subpaths.SelectMany(s => s).Min(p => p.X), maxX = subpaths.SelectMany(s => s).Max(p => p.X);
            double w = (maxX - minX) * scale * WidthFactor;
            string a = Alignment.ToString();
            double x0 = a.EndsWith("Left") ? 0 : a.EndsWith("Center") ? -w / 2 : -w;
            double y0 = a.StartsWith("Top") ? -Height : a.StartsWith("Middle") ? -Height / 2 : 0;
            foreach (PointF[] sp in subpaths)
            {
                List<Point3D> poly = sp.Select(p => _plane.PointAt(x0 + (p.X - minX) * scale * WidthFactor, y0 + (baseline - p.Y) * scale)).ToList();
                if (poly.Count < 3) continue;
                poly.Add((Point3D)poly[0].Clone());
                result.Add(poly.ToArray());
            }
            return result;
        }

        /// <summary>The outlines as closed curves (LinearPath).</summary>
        public ICurve[] ConvertToCurves(Workspace document)
        {
            return Outlines(0.01 * Height, document).Select(p => (ICurve)MakePath(p)).ToArray();
        }

        private LinearPath MakePath(Point3D[] points)
        {
            LinearPath lp = new LinearPath(points);
            lp.CopyAttributesFrom(this);
            return lp;
        }

        public override void TransformBy(Transformation transform)
        {
            Vector3D y = transform * _plane.AxisY;
            double scale = y.Length;
            _plane.TransformBy(transform);
            Height *= scale;
            base.TransformBy(transform);
        }

        public override object Clone() { return new Text(this); }
    }
}
