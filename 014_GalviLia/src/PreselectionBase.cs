/*
 * Holds the display settings of one named preselection: colour, line type, line weight, layer and
 * shortcut. It also translates them to and from a 0-based combo index. Two static tables map a
 * 1-based pattern index to a weight and a line type. The ComboLineTypeIndex setter uses both
 * tables to set weight and type together, and its getter rebuilds the index from the current type
 * name and weight. StrokeDashArray turns the line type pattern into a WPF dash string scaled by
 * weight, and the constructor derives a WPF brush and an ACI colour from one System.Drawing
 * colour.
 */
namespace GalviLia
{
    using devDept.Eyeshot;
    using System;
    using System.Linq;
    using System.Windows.Media;

    /// <summary>
    /// Common base, constants for properties storage and chosen preselection
    /// </summary>
    public class PreselectionBase
    {
        /// <summary>
        /// Line thickness constants
        /// </summary>
        public const float Thin = 0.5f;
        /// <summary>
        /// Normal is the reference weight. ComboLineTypeIndex treats exactly 1 as the plain solid
        /// entry, and StrokeDashArray emits dashes only at or above it.
        /// </summary>
        public const float Normal = 1f;
        public const float Heavy = 1.5f;
        public const float Thick = 2f;

        /// <summary>
        /// Line type for all possible dashed type
        /// </summary>
        public static readonly LineType LP_BigStipples = new LineType("BigStipples", new[] { 0.0f, 4.0f, 0.0f, -4.0f });
        /// <summary>
        /// ComboLineTypeIndex matches these patterns by their name strings, so a changed name here
        /// no longer maps to its combo index.
        /// </summary>
        public static readonly LineType LP_SmallStipples = new LineType("SmallStipples", new[] { 0.0f, 2.0f, 0.0f, -2.0f });
        public static readonly LineType LP_OneBigOneSmallStipples = new LineType("OneBigOneSmallStipples", new[] { 0.0f, 4.0f, -3.0f, 2.0f, -3.0f });
        public static readonly LineType LP_OneBigTwoSmallStipples = new LineType("OneBigTwoSmallStipples", new[] { 4.0f, -3.0f, 2.0f, -3.0f, 2.0f, -3.0f });

        /// <summary>
        /// Internal properties
        /// </summary>
        private const double _Tolerance = 0.01;

        private string _Name;
        private ColorDesc _SelectedColorDesc;
        private LineType _LineType;
        /// <summary>
        /// Default weight; the constructor overwrites it.
        /// </summary>
        private float _LineWeight = GalviLia.PreselectionBase.Normal;
        private Layer _Layer;
        private string _Shortcut;
        private int _ComboLineTypeIndex;
        private bool _IsCurrent;
        /// <summary>
        /// Index 1, and any index outside 1 to 6, gives Normal; indices 2 to 6 give Thin, so every
        /// dashed entry is drawn thin.
        /// </summary>
        public static float LineWeightFromPatternIndex(int PatternIndex1Based)
        {
            float retval;
            if (PatternIndex1Based == 1) {retval = Normal;}
            else if (PatternIndex1Based == 2) { retval = Thin; }
            else if (PatternIndex1Based == 3) { retval = Thin; }
            else if (PatternIndex1Based == 4) { retval = Thin; }
            else if (PatternIndex1Based == 5) { retval = Thin; }
            else if (PatternIndex1Based == 6) { retval = Thin; }
            else { retval = Normal; }
            return retval;
        }

        /// <summary>
        /// Indices 3 to 6 select the four dashed patterns in declaration order. Every other index
        /// returns null, meaning no explicit line type.
        /// </summary>
        public static LineType LineTypeFromPatternIndex(int PatternIndex1Based)
        {
            LineType retval;
            if (PatternIndex1Based == 1) { retval = null; }
            else if (PatternIndex1Based == 1) { retval = null; }
            else if (PatternIndex1Based == 3) { retval = LP_BigStipples; }
            else if (PatternIndex1Based == 4) { retval = LP_SmallStipples; }
            else if (PatternIndex1Based == 5) { retval = LP_OneBigOneSmallStipples; }
            else if (PatternIndex1Based == 6) { retval = LP_OneBigTwoSmallStipples; }
            else { retval = null; }
            return retval;
        }
        /// <summary>
        /// Public properties
        /// </summary>
        public virtual string Name { get { return _Name; } set { if (_Name != value) { _Name = value; } } }
        public virtual ColorDesc SelectedColorDesc { get { return _SelectedColorDesc; } set { if (_SelectedColorDesc != value) { _SelectedColorDesc = value; } } }
        public virtual LineType LineType { get { return _LineType; } set { if (_LineType != value) { _LineType = value; } } }

        public virtual string StrokeDashArray
        {
            get
            {
                // Null means no dash array at all. That differs from the empty string returned for
                // a thin line.
                if (LineType == null)
                    return null;

                string dash = "";
                // Pattern signs are dropped, and parts under 0.01, such as the zeros, are skipped.
                foreach (float dashPart in LineType.Pattern.Select(x => Math.Abs(x)))
                {
                    if (LineWeight >= Normal)
                    {
                        // WPF measures dash entries in multiples of stroke thickness, so dividing
                        // by the weight keeps on-screen lengths steady. Example: BigStipples at
                        // weight 1 gives "8 8", and at weight 2 it gives "4 4". Below Normal no
                        // part passes, so a Thin dashed line yields "".
                        float val = 2 * dashPart / LineWeight;
                        if (dashPart >= _Tolerance)
                        {
                            if (dash.Length > 0)
                                dash += " " + val.ToString(System.Globalization.CultureInfo.InvariantCulture);
                            else
                                dash = val.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }
                }
                return dash;
            }
        }
        public virtual float LineWeight { get { return _LineWeight; } set { if (_LineWeight != value) { _LineWeight = value; } } }
        public virtual Layer Layer { get { return _Layer; } set { if (_Layer != value) { _Layer = value; } } }
        public virtual string Shortcut { get { return _Shortcut; } set { if (_Shortcut != value) { _Shortcut = value; } } }

        public virtual int ComboLineTypeIndex
        {
            get
            {
                // The getter recomputes and caches the index on every read. A known pattern name
                // wins; otherwise a weight of exactly 1 gives 0 and any other weight gives 1.
                if (LineType != null)
                {
                    if (LineType.Name == "BigStipples")
                        _ComboLineTypeIndex = 2;
                    else if (LineType.Name == "SmallStipples")
                        _ComboLineTypeIndex = 3;
                    else if (LineType.Name == "OneBigOneSmallStipples")
                        _ComboLineTypeIndex = 4;
                    else if (LineType.Name == "OneBigTwoSmallStipples")
                        _ComboLineTypeIndex = 5;
                    else if (LineWeight == 1)
                        _ComboLineTypeIndex = 0;
                    else
                        _ComboLineTypeIndex = 1;
                }
                else
                {
                    if (LineWeight == 1)
                        _ComboLineTypeIndex = 0;
                    else
                        _ComboLineTypeIndex = 1;
                }
                return _ComboLineTypeIndex;
            }
            // The setter adds 1 before the table lookups. Example: setting 2 gives BigStipples
            // with weight Thin, and reading back returns 2. Setting 1 gives a null type with
            // weight Thin, read back as 1. The equality check compares against the last cached
            // index, not the current line type.
            set { if (_ComboLineTypeIndex != value) { _ComboLineTypeIndex = value; LineWeight = LineWeightFromPatternIndex(value + 1); LineType = LineTypeFromPatternIndex(value + 1); } }
        }

        public virtual bool IsCurrent { get { return _IsCurrent; } set { if (value != _IsCurrent) { _IsCurrent = value; } } }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">name of the preselection</param>
        /// <param name="C">Color</param>
        /// <param name="Type">line type</param>
        /// <param name="Weight">line weight</param>
        /// <param name="calque">layer</param>
        public PreselectionBase(string name, System.Drawing.Color C, LineType Type, float Weight, Layer calque)
        {
            // Values are assigned through the virtual setters, so an override in a derived class
            // already runs during construction.
            Name = name;
            // The WPF brush uses the same A, R, G and B channels as the input colour. The ACI
            // colour comes from the shared colour manager in PFCADSettings.
            SelectedColorDesc = new ColorDesc()
            {
                ARGBColor = C,
                Brush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(C.A, C.R, C.G, C.B)),
                ACIColor = PFCADSettings.ColorMgrInstance.GetACIFromColor(C, false)

            };
            LineType = Type;
            LineWeight = Weight;
            Layer = calque;
        }
    }
}
