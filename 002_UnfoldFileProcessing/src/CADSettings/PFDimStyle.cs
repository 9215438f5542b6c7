/*
 * Holds the style used to draw dimensions: display settings read from and written to the
 * "Settings" section of the application settings, plus sizes derived from a reference size. The
 * constructor loads every setting through RefreshSettings, which needs the shared colorMgr already
 * assigned. SaveSettings writes the same string codes back, so a save followed by a refresh
 * restores the same choices, except colours, which pass through the nearest ACI index. Derived
 * sizes stay zero until Regen is given a drawing size. Setters that affect arrows bump a counter
 * exposed as ArrowTag, so the tag differs after any such change.
 */
using ACADColorMgr;
using System;
using System.Drawing;
using System.Globalization;

namespace UnfoldFileProcessing.CADSettings
{
    [Serializable]
    public class PFDimStyle
    {

        /// <summary>
        /// Static, so all instances share it and it is not part of the serialized state. The
        /// constructor runs RefreshSettings, which dereferences it, so it must be assigned before
        /// the first instance is created; SaveSettings uses it too.
        /// </summary>
        private static ColorManager _colorMgr;
        public static ColorManager colorMgr
        {
            get { return _colorMgr; }
            set { _colorMgr = value; }
        }

        // on peut changer ce nombre à loisir, le principe fonctionne
        // mais pourquoi pas en hexadécimal, comme ça les gens prendront pour un
        // code de couleur
        private int _ArrowVersionCnt = 0;
        /// <summary>
        /// Formats the counter as eight upper-case hex digits, e.g. 26 gives "0000001A". A new
        /// instance reads "00000008": two bumps from the constructor's own assignments and six from
        /// the setters RefreshSettings calls. Each Regen adds two more.
        /// </summary>
        public string ArrowTag
        {
            get
            {
                return _ArrowVersionCnt.ToString("X8").ToUpper();
            }
        }
        /// <summary>
        /// Called by the setters of ReferenceSize, IsInitialized, ArrowLengthRatio, ArrowAngle,
        /// UseDimensionLayer, ArrowsLocation, ArrowsType and DimensionLineColor. It runs even when
        /// the assigned value equals the old one, so the tag changes on every assignment.
        /// </summary>
        private void ChangeArrowTag()
        {
            _ArrowVersionCnt++;

        }

        private double _ReferenceSize;
        /// <summary>
        /// Set to 0 by the constructor and otherwise only by Regen, which never stores less than
        /// 10.
        /// </summary>
        public double ReferenceSize
        {
            get { return _ReferenceSize; }
            private set 
            { 
                _ReferenceSize = value;
                ChangeArrowTag();
            }
        }

        private bool _IsInitialized = false;
        /// <summary>
        /// False from construction until the first Regen, which sets it last.
        /// </summary>
        public bool IsInitialized
        {
            get { return _IsInitialized; }
            private set 
            { 
                _IsInitialized = value;
                ChangeArrowTag();
            }
        }

        /// <summary>
        /// These initial values are replaced in the constructor, because RefreshSettings assigns
        /// every one of them from the settings or from its fallback strings.
        /// </summary>
        private int _Decimals = 2;
        private double _TextSizeRatio = 1.0;
        private double _TextOffsetRatio = 1.0;
        private double _ArrowLengthRatio = 1.0;
        private double _ArrowAngle = 45;
        private double _ExtensionSizeRatio = 1.0;
        private double _OriginOffsetRatio = 1.0;
        private bool _UseDimensionLayer = true;

        private devDept.Eyeshot.Entities.elementPositionType _ArrowsLocation;
        private ArrowType _ArrowsType = ArrowType.Triangle;
        private Color _DimensionTextColor = Color.Black;
        private Color _DimensionLineColor = Color.Black;

        /// <summary>
        /// Assigns IsInitialized and ReferenceSize, then loads all settings. TextSize, TextOffset,
        /// ArrowLength, ExtensionSize and OriginOffset remain 0 until Regen runs.
        /// </summary>
        public PFDimStyle()
        {
            this.IsInitialized = false;
            this.ReferenceSize = 0;
            this.RefreshSettings();
        }

        public int Decimals
        {
            get { return _Decimals; }
            set { _Decimals = value; }
        }

        private bool _AllowTextRotation;
        public bool AllowTextRotation
        {
            get { return _AllowTextRotation; }
            set { _AllowTextRotation = value; }
        }

        /// <summary>
        /// Computed only by Regen from ReferenceSize and TextSizeRatio. Changing the ratio later
        /// has no effect here until Regen runs again.
        /// </summary>
        public double TextSize { get; private set; }

        /// <summary>
        /// Regen divides this ratio by 850, unlike the other ratios. With the fallback 10 and a
        /// reference size of 1700, TextSize is 1700 * 10 / 850 = 20.
        /// </summary>
        public double TextSizeRatio
        {
            get { return _TextSizeRatio; }
            set { _TextSizeRatio = value; }
        }

        public double TextOffset { get; private set; }

        public double TextOffsetRatio
        {
            get { return _TextOffsetRatio; }
            set { _TextOffsetRatio = value; }
        }

        /// <summary>
        /// ArrowLength is ReferenceSize * ArrowLengthRatio as of the last Regen. The ratio setter
        /// below changes ArrowTag at once, but ArrowLength keeps its old value until Regen is
        /// called.
        /// </summary>
        public double ArrowLength { get; private set; }

        public double ArrowLengthRatio
        {
            get { return _ArrowLengthRatio; }
            set
            {
                _ArrowLengthRatio = value;
                ChangeArrowTag();
            }
        }

        public double ArrowAngle
        {
            get { return _ArrowAngle; }
            set
            {
                _ArrowAngle = value;
                ChangeArrowTag();
            }
        }

        public double ExtensionSize { get; private set; }

        public double ExtensionSizeRatio
        {
            get { return _ExtensionSizeRatio; }
            set { _ExtensionSizeRatio = value; }
        }

        public double OriginOffset { get; private set; }

        public double OriginOffsetRatio
        {
            get { return _OriginOffsetRatio; }
            set { _OriginOffsetRatio = value; }
        }

        public bool UseDimensionLayer
        {
            get { return _UseDimensionLayer; }
            set
            {
                _UseDimensionLayer = value;
                ChangeArrowTag();
            }
        }

        private DimensionTextPosition _LinearDimTextPosition;

        /// <summary>
        /// Loaded from the "TextPosLin" code and saved back to it.
        /// </summary>
        public DimensionTextPosition DimTextPosition
        {
            get { return _LinearDimTextPosition; }
            set { _LinearDimTextPosition = value; }
        }

        private DimensionTextPosition _AngularDimTextPosition;

        /// <summary>
        /// Settable only inside the class, and only RefreshSettings assigns it, from the
        /// "TextPosAngle" code.
        /// </summary>
        public DimensionTextPosition AngularDimTextPosition
        {
            get { return _AngularDimTextPosition; }
            private set { _AngularDimTextPosition = value; }
        }

        public devDept.Eyeshot.Entities.elementPositionType ArrowsLocation
        {
            get { return _ArrowsLocation; }
            set
            {
                _ArrowsLocation = value;
                ChangeArrowTag();
            }
        }

        public ArrowType ArrowsType
        {
            get { return _ArrowsType; }
            set
            {
                _ArrowsType = value;
                ChangeArrowTag();
            }
        }

        /// <summary>
        /// Unlike DimensionLineColor, this setter leaves ArrowTag unchanged.
        /// </summary>
        public Color DimensionTextColor
        {
            get { return _DimensionTextColor; }
            set
            {
                _DimensionTextColor = value;
            }
        }

        public Color DimensionLineColor
        {
            get { return _DimensionLineColor; }
            set
            {
                _DimensionLineColor = value;
                ChangeArrowTag();
            }
        }

        #region methods
        /// <summary>
        /// Each value comes from the "Settings" section, with the third argument as the fallback
        /// text. This method does not recompute the derived sizes, so Regen has to run after it for
        /// new ratios to take effect.
        /// </summary>
        public void RefreshSettings()
        {
            int iVal;

            // The return value is ignored. On failure TryParse sets iVal to 0, so non-integer text
            // gives Decimals = 0, not the fallback "0" parsed.
            int.TryParse(
                IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "NombreDecimalesCotation", "0"),
                NumberStyles.Integer,
                CultureInfo.InvariantCulture,
                out iVal);
            this.Decimals = iVal;

            // Only the exact text "1" enables rotation. "true", " 1" or "0" all disable it.
            this.AllowTextRotation = (IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "TexteCotationIncline", "1") == "1");

            // The value set just before each read is overwritten by the read; the effective
            // fallback is the default string passed to GetGALVALIASetting.
            double val = 10.0;
            val = Tools.CustomConverters.StringToDouble(IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "RatioTaillePolice", "10"));
            this.TextSizeRatio = val;

            val = 0.01;
            val = Tools.CustomConverters.StringToDouble(IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "RatioLongueurFleches", "0.01"));
            this.ArrowLengthRatio = val;

            val = 30.0;
            val = Tools.CustomConverters.StringToDouble(IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "RatioAngleFleches", "30"));
            this.ArrowAngle = val;

            val = 0.0025;
            val = Tools.CustomConverters.StringToDouble(IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "RatioDecalageTexte", "0.0025"));
            this.TextOffsetRatio = val;

            val = 0.01;
            val = Tools.CustomConverters.StringToDouble(IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "RatioLongueurAttache", "0.01"));
            this.ExtensionSizeRatio = val;

            val = 0.003;
            val = Tools.CustomConverters.StringToDouble(IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "RatioDecalageOrigine", "0.003"));
            this.OriginOffsetRatio = val;

            this.UseDimensionLayer = (IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "ReserveCalqueCotation", "1") == "1");

            string strVal;
            int intVal;

            // The text is trimmed first. "1", empty or any unrecognised code maps to Centered, so
            // a bad value never throws.
            strVal = IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "TextPosLin", "1").Trim();
            switch (strVal)
            {
                case "2":
                    this.DimTextPosition = DimensionTextPosition.Free;
                    break;
                case "3":
                    this.DimTextPosition = DimensionTextPosition.LeftBelow;
                    break;
                case "4":
                    this.DimTextPosition = DimensionTextPosition.RightAbove;
                    break;
                case "1":
                default:
                    this.DimTextPosition = DimensionTextPosition.Centered;
                    break;
            }

            // Names must match exactly, case included. "triangle" or "dot" fall to the default and
            // give Triangle.
            strVal = IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "TypeFleche", "Triangle").Trim();
            switch (strVal)
            {
                case "Classic":
                    this.ArrowsType = ArrowType.Classic;
                    break;
                case "Triangle":
                    this.ArrowsType = ArrowType.Triangle;
                    break;
                case "FilledTriangle":
                    this.ArrowsType = ArrowType.FilledTriangle;
                    break;
                case "Dot":
                    this.ArrowsType = ArrowType.Dot;
                    break;
                case "FilledDot":
                    this.ArrowsType = ArrowType.FilledDot;
                    break;
                case "Tick":
                    this.ArrowsType = ArrowType.Tick;
                    break;
                default:
                    this.ArrowsType = ArrowType.Triangle;
                    break;
            }

            strVal = IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "TextPosAngle", "1").Trim();
            switch (strVal)
            {
                case "2":
                    this.AngularDimTextPosition = DimensionTextPosition.Free;
                    break;
                case "3":
                    this.AngularDimTextPosition = DimensionTextPosition.LeftBelow;
                    break;
                case "4":
                    this.AngularDimTextPosition = DimensionTextPosition.RightAbove;
                    break;
                case "1":
                default:
                    this.AngularDimTextPosition = DimensionTextPosition.Centered;
                    break;
            }

            // This value is not trimmed, unlike the position codes. Anything other than exactly
            // "1", including the "2" that SaveSettings writes, selects Outside.
            if (IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "SensFleches", "1") == "1")
            {
                this.ArrowsLocation = devDept.Eyeshot.Entities.elementPositionType.Inside;
            }
            else
            {
                this.ArrowsLocation = devDept.Eyeshot.Entities.elementPositionType.Outside;
            }

            intVal = 7;
            // TryParse writes 0 to intVal on failure, so the branch below restores 7. Without it,
            // unparsable text would become ACI index 0.
            if (!int.TryParse(
                    IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "CouleurTexteCotation", "7"),
                    NumberStyles.Integer,
                    CultureInfo.InvariantCulture,
                    out intVal))
            {
                intVal = 7;
            }
            // The integer is taken as an ACI colour index and converted by the shared colorMgr.
            this.DimensionTextColor = colorMgr.GetColorFromACI(intVal);

            intVal = 5;
            if (!int.TryParse(
                    IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "CouleurTraitCotation", "5"),
                    NumberStyles.Integer,
                    CultureInfo.InvariantCulture,
                    out intVal))
            {
                intVal = 5;
            }
            this.DimensionLineColor = colorMgr.GetColorFromACI(intVal);
        }

        /// <summary>
        /// When SaveAll is false, only the linear and angular text positions, the arrow type and
        /// the arrow location are written. The string codes used here mirror the ones
        /// RefreshSettings parses, so the values round-trip.
        /// </summary>
        public void SaveSettings(bool SaveAll = true)
        {
            // uniquement les paramètres visibles dans la fenêtre de réglage,
            // parce que les autres sont mis en place par GalvaliaView et on
            // ne les fait pas bouger
            if (SaveAll)
            {
                // Unlike the ratios below, no culture is given here; the integer is formatted with
                // the current culture.
                IxreZa.IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "NombreDecimalesCotation", this.Decimals.ToString());
                if (this.AllowTextRotation)
                {
                    IxreZa.IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "TexteCotationIncline", "1");
                }
                else
                {
                    IxreZa.IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "TexteCotationIncline", "0");
                }

                // InvariantCulture keeps '.' as the decimal separator whatever the current locale,
                // so, for example, 0.0025 is stored as "0.0025".
                IxreZa.IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "RatioTaillePolice", this.TextSizeRatio.ToString(CultureInfo.InvariantCulture));
                IxreZa.IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "RatioLongueurFleches", this.ArrowLengthRatio.ToString(CultureInfo.InvariantCulture));
                IxreZa.IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "RatioAngleFleches", this.ArrowAngle.ToString(CultureInfo.InvariantCulture));
                IxreZa.IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "RatioDecalageTexte", this.TextOffsetRatio.ToString(CultureInfo.InvariantCulture));
                IxreZa.IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "RatioLongueurAttache", this.ExtensionSizeRatio.ToString(CultureInfo.InvariantCulture));
                IxreZa.IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "RatioDecalageOrigine", this.OriginOffsetRatio.ToString(CultureInfo.InvariantCulture));
                if (this.UseDimensionLayer)
                { IxreZa.IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "ReserveCalqueCotation", "1"); }
                else { IxreZa.IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "ReserveCalqueCotation", "0"); }

                // Colours are stored as the nearest ACI index. A colour outside the palette is
                // snapped, so the next RefreshSettings returns the palette colour, not the exact
                // one that was set.
                IxreZa.IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "CouleurTexteCotation", colorMgr.GetNearestACADColor(this.DimensionTextColor).ToString());
                IxreZa.IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "CouleurTraitCotation", colorMgr.GetNearestACADColor(this.DimensionLineColor).ToString());
            }

            switch (this.DimTextPosition)
            {
                case DimensionTextPosition.Free:
                    IxreZa.IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "TextPosLin", "2");
                    break;
                case DimensionTextPosition.LeftBelow:
                    IxreZa.IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "TextPosLin", "3");
                    break;
                case DimensionTextPosition.RightAbove:
                    IxreZa.IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "TextPosLin", "4");
                    break;
                case DimensionTextPosition.Centered:
                // Any value not listed above is stored as "1", which RefreshSettings reads back as
                // Centered.
                default:
                    IxreZa.IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "TextPosLin", "1");
                    break;
            }

            switch (this.ArrowsType)
            {
                case ArrowType.Classic:
                    IxreZa.IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "TypeFleche", "Classic");
                    break;
                case ArrowType.Triangle:
                    IxreZa.IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "TypeFleche", "Triangle");
                    break;
                case ArrowType.FilledTriangle:
                    IxreZa.IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "TypeFleche", "FilledTriangle");
                    break;
                case ArrowType.Dot:
                    IxreZa.IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "TypeFleche", "Dot");
                    break;
                case ArrowType.FilledDot:
                    IxreZa.IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "TypeFleche", "FilledDot");
                    break;
                case ArrowType.Tick:
                    IxreZa.IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "TypeFleche", "Tick");
                    break;
                // An enum value without its own case is saved as "Triangle", matching the fallback
                // used when loading.
                default:
                    IxreZa.IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "TypeFleche", "Triangle");
                    break;
            }

            switch (this.AngularDimTextPosition)
            {
                case DimensionTextPosition.Free:
                    IxreZa.IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "TextPosAngle", "2");
                    break;
                case DimensionTextPosition.LeftBelow:
                    IxreZa.IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "TextPosAngle", "3");
                    break;
                case DimensionTextPosition.RightAbove:
                    IxreZa.IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "TextPosAngle", "4");
                    break;
                case DimensionTextPosition.Centered:
                default:
                    IxreZa.IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "TextPosAngle", "1");
                    break;
            }

            if (this.ArrowsLocation == devDept.Eyeshot.Entities.elementPositionType.Inside)
            {
                IxreZa.IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "SensFleches", "1");
            }
            else
            {
                // Every location other than Inside is written as "2", which RefreshSettings loads
                // as Outside.
                IxreZa.IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "SensFleches", "2");
            }
        }

        /// <summary>
        /// Sets ReferenceSize from the drawing size and scales every ratio by it. Examples: 0.5
        /// gives 850, 5 gives 10, -100 gives 10 and 1200 stays 1200. With 850 and the fallback
        /// ratios, TextSize = 10, TextOffset = 2.125, ArrowLength = 8.5, ExtensionSize = 8.5 and
        /// OriginOffset = 2.55.
        /// </summary>
        public void Regen(double newReferenceSize)
        {
            double refSize = 10.0;

            // Any magnitude below 2, including 0 and -1.5, is replaced by 850 before the range
            // check below.
            if (Math.Abs(newReferenceSize) < 2.0)
            {
                newReferenceSize = 850.0;
            }

            // Sizes from 2 up to but not including 10, and all values of -2 or less, keep the 10
            // set above, so ReferenceSize is never below 10.
            if (newReferenceSize >= 10.0)
            {
                refSize = newReferenceSize;
            }

            this.ReferenceSize = refSize;
            // TextSize is divided by 850 while the other four sizes are plain products of the
            // reference size and their ratio.
            this.TextSize = refSize * this.TextSizeRatio / 850.0;
            this.TextOffset = refSize * this.TextOffsetRatio;
            this.ArrowLength = refSize * this.ArrowLengthRatio;
            this.ExtensionSize = refSize * this.ExtensionSizeRatio;
            this.OriginOffset = refSize * this.OriginOffsetRatio;
            // Set last, after all derived sizes are filled in. Together with the ReferenceSize
            // assignment it adds two to the ArrowTag counter on every call.
            this.IsInitialized = true;
        }
        #endregion methods
    }
}
