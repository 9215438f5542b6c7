namespace GalviLia
{
    using System.Globalization;
    using System.Windows.Media;
    using ACADColorMgr;
    using devDept.Eyeshot.Entities;
    using GalviLia.Tools;
    using IxreZa;

    /// <summary>
    /// Gestion des dimensions ajoutées au dessin.
    /// </summary>
    [global::System.Serializable]
    public class PFDimStyle
    {
        /// <summary>
        /// Gestionnaire des couleurs de dessin.
        /// </summary>
        private static ColorManager _colorMgr;

        /// <summary>
        /// La version utilisée pour définir les flèches lors du dimensionnement.
        /// </summary>
        private int _ArrowVersionCnt;

        /// <summary>
        /// La dimension de référence utilisée pour calculer les *xxx-ratios* définissant les caractéristiques des cotes.
        /// </summary>
        private double _ReferenceSize;

        /// <summary>
        /// Indique si la dimension de référence a été établie.
        /// </summary>
        private bool _IsInitialized;

        /// <summary>
        /// Indique si la cota peut être rapprochée de la direction de cotation ou si elle est perpendiculaire au dessin.
        /// </summary>
        private bool _AllowTextRotation;

        /// <summary>
        /// Position du texte de la cote de type linéaire.
        /// </summary>
        private DimensionTextPosition _LinearDimTextPosition;

        /// <summary>
        /// Position du texte de la cote de type angulaire.
        /// </summary>
        private DimensionTextPosition _AngularDimTextPosition;

        /// <summary>
        /// Position des flèches par rapport à la cote.
        /// </summary>
        private elementPositionType _ArrowsLocation;

        /// <summary>
        /// Obtient ou définit le <see cref="ColorManager"/> servant à résoudre les couleurs ACI en couleur <see cref="System.Drawing.Color"/>.
        /// </summary>
        public static ColorManager colorMgr
        {
            // Shared by every instance and never created here; it must be assigned before any
            // constructor or RefreshSettings runs, since both resolve colours through it.
            get
            {
                return _colorMgr;
            }

            set
            {
                _colorMgr = value;
            }
        }

        /// <summary>
        /// Calcule le tag de version des flèches utilisées pour la représentation des cotes.
        /// </summary>
        public string ArrowTag
        {
            // Eight uppercase hex digits of a counter that rises on every change to an
            // arrow-related setting, e.g. 26 changes give "0000001A". ToUpper adds nothing,
            // because "X8" already yields uppercase.
            get { return this._ArrowVersionCnt.ToString("X8").ToUpper(); }
        }

        /// <summary>
        /// Modifie le tag de version des flèches utilisées pour la représentation des cotes.
        /// </summary>
        private void ChangeArrowTag()
        {
            // Unchecked increment: after int.MaxValue it wraps to negative, and "X8" then prints
            // the two's-complement bits, so the tag stays eight digits long.
            this._ArrowVersionCnt++;
        }

        /// <summary>
        /// Obtient la dimension de référence à partir de laquelle sont paramétrées les caractéristiques du dimensionnement.
        /// </summary>
        public double ReferenceSize
        {
            get
            {
                return this._ReferenceSize;
            }

            // Any assignment bumps the arrow tag, even when the value is unchanged.
            private set
            {
                this._ReferenceSize = value;
                this.ChangeArrowTag();
            }
        }

        /// <summary>
        /// Indique si le dimensionnement a été initialisé.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                return this._IsInitialized;
            }

            // Bumps the arrow tag like ReferenceSize, so both the constructor and Regen advance it
            // twice.
            private set
            {
                this._IsInitialized = value;
                this.ChangeArrowTag();
            }
        }

        /// <summary>
        /// Nombre de décimales affichées dans la cotation. [IxreZa["Settings", "NombreDecimalesCotation", "0"]]
        /// </summary>
        private int _Decimals = 2;

        /// <summary>
        /// Rapport de taille du texte. [IxreZa["Settings", "RatioTaillePolice", "10"]].
        /// </summary>
        private double _TextSizeRatio = 1.0;

        /// <summary>
        /// Rapport de décalage du texte. [IxreZa["Settings", "RatioDecalageTexte", "0.0025"]].
        /// </summary>
        private double _TextOffsetRatio = 1.0;

        /// <summary>
        /// Rapport de longueur des flèches. [IxreZa["Settings", "RatioLongueurFleches", "0.01"]].
        /// </summary>
        private double _ArrowLengthRatio = 1.0;

        /// <summary>
        /// Angle des flèches. [IxreZa["Settings", "RatioAngleFleches", "30"]] (45 pour 90°).
        /// </summary>
        private double _ArrowAngle = 45.0;

        /// <summary>
        /// Longueur des attaches. [IxreZa["Settings", "RatioLongueurAttache", "0.01"]].
        /// </summary>
        private double _ExtensionSizeRatio = 1.0;

        /// <summary>
        /// Taille du décalage de l'origine. [IxreZa["Settings", "RatioDecalageOrigine" , "0.003"]].
        /// </summary>
        private double _OriginOffsetRatio = 1.0;

        /// <summary>
        /// Utiliser le calque cotation pour les dimensions. [IxreZa["Settings", "ReserveCalqueCotation", "1"]] (1).
        /// </summary>
        private bool _UseDimensionLayer = true;

        /// <summary>
        /// Type des flèches utilisées pour les dessins. [IxreZa["Settings", "TypeFleche", "Triangle"]].
        /// </summary>
        private ArrowType _ArrowsType = ArrowType.Triangle;

        /// <summary>
        /// Couleur du texte des cotations. [IxreZa["Settings", "CouleurTexteCotation", "7"]] (Black).
        /// </summary>
        private global::System.Drawing.Color _DimensionTextColor = global::System.Drawing.Color.Black;

        /// <summary>
        /// Couleur des lignes de cotation sauf pour index couleur 7. [IxreZa["Settings", "CouleurTraitCotation", "5"]] (Black).
        /// </summary>
        private global::System.Drawing.Color _DimensionLineColor = global::System.Drawing.Color.Black;

        /// <summary>
        /// Initialise une nouvelle instance de la classe <see cref="PFDimStyle"/>.
        /// </summary>
        public PFDimStyle()
        {
            // Order matters: both setters bump the arrow tag before RefreshSettings, which runs
            // through colorMgr.
            this.IsInitialized = false;
            this.ReferenceSize = 0.0;
            // Throws if the static colorMgr has not been assigned, because RefreshSettings calls
            // it for the colours.
            this.RefreshSettings();
        }

        /// <summary>
        /// Obtient ou définit le nombre de décimales affichées dans la cotation.
        /// </summary>
        public int Decimals
        {
            get
            {
                return this._Decimals;
            }

            set
            {
                this._Decimals = value;
            }
        }

        /// <summary>
        /// Obtient ou définit une valeur indiquant si la cota peut être rapprochée de la direction de cotation ou bien si elle est toujours perpendiculaire au dessin.
        /// </summary>
        public bool AllowTextRotation
        {
            get { return this._AllowTextRotation; }
            set { this._AllowTextRotation = value; }
        }

        /// <summary>
        /// Obtient ou définit le rapport de taille du texte de cotation.
        /// </summary>
        public double TextSizeRatio
        {
            get
            {
                return this._TextSizeRatio;
            }

            set
            {
                this._TextSizeRatio = value;
            }
        }

        /// <summary>
        /// Obtient ou définit le rapport de décalage du texte des cotations.
        /// </summary>
        public double TextOffsetRatio
        {
            get
            {
                return this._TextOffsetRatio;
            }

            set
            {
                this._TextOffsetRatio = value;
            }
        }

        /// <summary>
        /// Obtient ou définit le rapport de longueur des flèches.
        /// </summary>
        public double ArrowLengthRatio
        {
            get
            {
                return this._ArrowLengthRatio;
            }

            // A change to the arrow length ratio bumps the arrow tag. Text, extension and origin
            // ratios do not.
            set
            {
                this._ArrowLengthRatio = value;
                this.ChangeArrowTag();
            }
        }

        /// <summary>
        /// Obtient ou définit l'angle qui détermine la pointe des flèches.
        /// </summary>
        public double ArrowAngle
        {
            get
            {
                return this._ArrowAngle;
            }

            set
            {
                this._ArrowAngle = value;
                this.ChangeArrowTag();
            }
        }

        /// <summary>
        /// Obtient ou définit le rapport de longueur des attaches (ratio).
        /// </summary>
        public double ExtensionSizeRatio
        {
            get
            {
                return this._ExtensionSizeRatio;
            }

            set
            {
                this._ExtensionSizeRatio = value;
            }
        }

        /// <summary>
        /// Obtient ou définit le facteur de décalage de l'origine des cotations (ratio).
        /// </summary>
        public double OriginOffsetRatio
        {
            get
            {
                return this._OriginOffsetRatio;
            }

            set
            {
                this._OriginOffsetRatio = value;
            }
        }

        /// <summary>
        /// Obtient ou définit une valeur indiquant s'il y a lieu d'utiliser le calque de cotation pour les cotes.
        /// </summary>
        public bool UseDimensionLayer  // IxreZa["Settings", "ReserveCalqueCotation", "1"] (1)
        {
            get
            {
                return this._UseDimensionLayer;
            }

            // Bumps the arrow tag even though this is about the layer, not arrow geometry.
            set
            {
                this._UseDimensionLayer = value;
                this.ChangeArrowTag();
            }
        }

        /// <summary>
        /// Obtient ou définit la position de texte des cotes de type linéaires.
        /// </summary>
        public DimensionTextPosition DimTextPosition
        {
            get
            {
                return this._LinearDimTextPosition;
            }

            set
            {
                this._LinearDimTextPosition = value;
            }
        }

        /// <summary>
        /// Obtient ou définit la position du texte des cotes de type angulaires.
        /// </summary>
        public DimensionTextPosition AngularDimTextPosition
        {
            get
            {
                return this._AngularDimTextPosition;
            }

            // Only RefreshSettings sets this; there is no public way to change the angular text
            // position.
            private set
            {
                this._AngularDimTextPosition = value;
            }
        }

        /// <summary>
        /// Obtient ou définit la position des flèches par rapport à la cotation.
        /// </summary>
        public elementPositionType ArrowsLocation
        {
            get { return this._ArrowsLocation; }
            // Bumps the arrow tag on every assignment, whether the value changed or not.
            set { this._ArrowsLocation = value; this.ChangeArrowTag(); }
        }

        /// <summary>
        /// Obtient ou définit le type de flèche à utiliser pour les cotes.
        /// </summary>
        public ArrowType ArrowsType
        {
            get
            {
                return this._ArrowsType;
            }

            set
            {
                this._ArrowsType = value;
                this.ChangeArrowTag();
            }
        }

        /// <summary>
        /// Obtient ou définit la couleur du texte des cotations.
        /// </summary>
        public global::System.Drawing.Color DimensionTextColor
        {
            get
            {
                return this._DimensionTextColor;
            }

            // Text colour does not bump the arrow tag, unlike DimensionLineColor below.
            set
            {
                this._DimensionTextColor = value;
            }
        }

        /// <summary>
        /// Obtient ou définit la couleur des lignes de cotation sauf pour index couleur 7.
        /// </summary>
        public global::System.Drawing.Color DimensionLineColor
        {
            get
            {
                return this._DimensionLineColor;
            }

            set
            {
                this._DimensionLineColor = value;
                this.ChangeArrowTag();
            }
        }

        /// <summary>
        /// Obtient la taille du texte de cotation à l'échelle du projet.
        /// </summary>
        public double TextSize { get; private set; }

        /// <summary>
        /// Obtient le décalage de texte de la cotation à partir du texte de cotation.
        /// </summary>
        public double TextOffset { get; private set; }

        /// <summary>
        /// Obtient la taille relative de chaque flèche.
        /// </summary>
        public double ArrowLength { get; private set; }

        /// <summary>
        /// Obtient la longueur de chaque attache de la cote.
        /// </summary>
        public double ExtensionSize { get; private set; }

        /// <summary>
        /// Obtient la longueur du décalage de l'origine des cotations.
        /// </summary>
        public double OriginOffset { get; private set; }

        /// <summary>
        /// Charge les paramètres à partir de la configuration statique dans le registre.
        /// </summary>
        public void RefreshSettings()
        {
            // +-------------+---+-----------------------------------------------+
            // |String name  |N° |IxreZa name                                |
            // +-------------+---+-----------------------------------------------+
            // |IntNbDecCot  |37 |NombreDecimalesCotation                        |
            // |BoolIncCotTxt|41 |TexteCotationIncline                           |
            // |AngCotTxt    |42 |RatioTaillePolice                              |
            // |AngCotFle    |43 |RatioLongueurFleches                           |
            // |AngCotFleAng |44 |RatioAngleFleches                              |
            // |AngCotTxtOff |45 |RatioDecalageTexte                             |
            // |AngCotRep    |46 |RatioLongueurAttache                           |
            // |AngCotOri    |47 |RatioDecalageOrigine                           |
            // |BoolCalQCot  |94 |ReserveCalqueCotation                          |
            // |IntCouTxtCot |95 |CouleurTexteCotation                           |
            // |IntCouTraCot |96 |CouleurTraitCotation                           |
            // +-------------+---+----------------------------------------------+

            int outInt = 0;
            // If parsing fails, TryParse leaves outInt at 0, so an unreadable value gives zero
            // decimals rather than the initial 2.
            int.TryParse(IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "NombreDecimalesCotation", "0"), NumberStyles.Integer, CultureInfo.InvariantCulture, out outInt);
            this.Decimals = outInt;
            // Only the exact string "1" counts as true; any other stored value, " 1" included,
            // disables rotation.
            this.AllowTextRotation = IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "TexteCotationIncline", "1") == "1";
            double outDouble = 10.0;
            // The assignment of 10.0 above is overwritten at once; the fallback comes only from
            // the default string passed to the store. The same holds for each ratio below.
            outDouble = CustomConverters.StringToDouble(IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "RatioTaillePolice", "10"));
            this.TextSizeRatio = outDouble;
            outDouble = 0.01;
            outDouble = CustomConverters.StringToDouble(IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "RatioLongueurFleches", "0.01"));
            this.ArrowLengthRatio = outDouble;
            outDouble = 30.0;
            outDouble = CustomConverters.StringToDouble(IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "RatioAngleFleches", "30"));
            this.ArrowAngle = outDouble;
            outDouble = 0.0025;
            outDouble = CustomConverters.StringToDouble(IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "RatioDecalageTexte", "0.0025"));
            this.TextOffsetRatio = outDouble;
            outDouble = 0.01;
            outDouble = CustomConverters.StringToDouble(IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "RatioLongueurAttache", "0.01"));
            this.ExtensionSizeRatio = outDouble;
            outDouble = 0.003;
            outDouble = CustomConverters.StringToDouble(IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "RatioDecalageOrigine", "0.003"));
            this.OriginOffsetRatio = outDouble;
            // Each of these setter calls bumps the arrow tag, so one refresh advances it several
            // times.
            this.UseDimensionLayer = IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "ReserveCalqueCotation", "1") == "1";
            // Trimmed so padded values still match. Anything not listed, empty included, falls
            // through to Centered.
            string TextPosLin = IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "TextPosLin", "1").Trim();
            switch (TextPosLin)
            {
                case "1": default: this.DimTextPosition = DimensionTextPosition.Centered; break;
                case "2": this.DimTextPosition = DimensionTextPosition.Free; break;
                case "3": this.DimTextPosition = DimensionTextPosition.LeftBelow; break;
                case "4": this.DimTextPosition = DimensionTextPosition.RightAbove; break;
            }

            // Matching is case-sensitive, so "triangle" falls back to Triangle through the default
            // branch, not through its own case.
            string TypeFleche = IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "TypeFleche", "Triangle").Trim();
            switch (TypeFleche)
            {
                case "Triangle": default: this.ArrowsType = ArrowType.Triangle; break;
                case "Classic": this.ArrowsType = ArrowType.Classic; break;
                case "FilledTriangle": this.ArrowsType = ArrowType.FilledTriangle; break;
                case "Dot": this.ArrowsType = ArrowType.Dot; break;
                case "FilledDot": this.ArrowsType = ArrowType.FilledDot; break;
                case "Tick": this.ArrowsType = ArrowType.Tick; break;
            }

            string TextPosAngle = IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "TextPosAngle", "1").Trim();
            switch (TextPosAngle)
            {
                case "1": default: this.AngularDimTextPosition = DimensionTextPosition.Centered; break;
                case "2": this.AngularDimTextPosition = DimensionTextPosition.Free; break;
                case "3": this.AngularDimTextPosition = DimensionTextPosition.LeftBelow; break;
                case "4": this.AngularDimTextPosition = DimensionTextPosition.RightAbove; break;
            }

            // Any value other than "1" means Outside, although SaveSettings writes "2" for that
            // case.
            if (IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "SensFleches", "1") == "1")
            {
                this.ArrowsLocation = elementPositionType.Inside;
            }
            else
            {
                this.ArrowsLocation = elementPositionType.Outside;
            }

            int ACIColor = 7;
            // On a parse failure TryParse sets ACIColor to 0, not 7, so the colour for index 0 is
            // looked up.
            int.TryParse(IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "CouleurTexteCotation", "7"), NumberStyles.Integer, CultureInfo.InvariantCulture, out ACIColor);
            this.DimensionTextColor = colorMgr.GetColorFromACI(ACIColor);
            ACIColor = 5;
            // The 5 assigned above is likewise replaced by 0 if the stored text is not an integer.
            int.TryParse(IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "CouleurTraitCotation", "5"), NumberStyles.Integer, CultureInfo.InvariantCulture, out ACIColor);
            this.DimensionLineColor = colorMgr.GetColorFromACI(ACIColor);
        }

        /// <summary>
        /// Enregistre les paramètres courant de dimensionnement.
        /// </summary>
        /// <param name="SaveAll">Indicateur permettant de limiter la sauvegarde aux propriétés de dimension uniquement.</param>
        public void SaveSettings(bool SaveAll = true)
        {
            // With SaveAll false, only text positions, arrow type and arrow direction are written.
            if (SaveAll)
            {
                // Decimals is written with the current culture, while the ratios below use the
                // invariant culture.
                IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "NombreDecimalesCotation", this.Decimals.ToString());
                if (this.AllowTextRotation)
                {
                    IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "TexteCotationIncline", "1");
                }
                else
                {
                    IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "TexteCotationIncline", "0");
                }

                IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "RatioTaillePolice", this.TextSizeRatio.ToString(CultureInfo.InvariantCulture));
                IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "RatioLongueurFleches", this.ArrowLengthRatio.ToString(CultureInfo.InvariantCulture));
                IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "RatioAngleFleches", this.ArrowAngle.ToString(CultureInfo.InvariantCulture));
                IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "RatioDecalageTexte", this.TextOffsetRatio.ToString(CultureInfo.InvariantCulture));
                IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "RatioLongueurAttache", this.ExtensionSizeRatio.ToString(CultureInfo.InvariantCulture));
                IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "RatioDecalageOrigine", this.OriginOffsetRatio.ToString(CultureInfo.InvariantCulture));
                if (this.UseDimensionLayer)
                {
                    IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "ReserveCalqueCotation", "1");
                }
                else
                {
                    IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "ReserveCalqueCotation", "0");
                }

                // Colours are stored as the nearest palette index, so a colour outside the palette
                // does not survive a save and reload exactly.
                IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "CouleurTexteCotation", colorMgr.GetNearestACADColor(this.DimensionTextColor).ToString());
                IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "CouleurTraitCotation", colorMgr.GetNearestACADColor(this.DimensionLineColor).ToString());
            }

            // Position du texte de cotation linéaire dans la mise en plan
            switch (this.DimTextPosition)
            {
                // Mirrors the read mapping in RefreshSettings. Keep both switches in step when
                // adding a position.
                case DimensionTextPosition.Centered: default: IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "TextPosLin", "1"); break;
                case DimensionTextPosition.Free: IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "TextPosLin", "2"); break;
                case DimensionTextPosition.LeftBelow: IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "TextPosLin", "3"); break;
                case DimensionTextPosition.RightAbove: IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "TextPosLin", "4"); break;
            }

            // Type de flèche du dimensionnement
            switch (this.ArrowsType)
            {
                case ArrowType.Triangle: default: IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "TypeFleche", "Triangle"); break;
                case ArrowType.Classic: IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "TypeFleche", "Classic"); break;
                case ArrowType.FilledTriangle: IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "TypeFleche", "FilledTriangle"); break;
                case ArrowType.Dot: IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "TypeFleche", "Dot"); break;
                case ArrowType.FilledDot: IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "TypeFleche", "FilledDot"); break;
                case ArrowType.Tick: IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "TypeFleche", "Tick"); break;
            }

            // Position du texte de cotation angulaire dans la mise en plan
            switch (this.AngularDimTextPosition)
            {
                case DimensionTextPosition.Centered: default: IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "TextPosAngle", "1"); break;
                case DimensionTextPosition.Free: IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "TextPosAngle", "2"); break;
                case DimensionTextPosition.LeftBelow: IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "TextPosAngle", "3"); break;
                case DimensionTextPosition.RightAbove: IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "TextPosAngle", "4"); break;
            }

            // Sens des flèches. Dedans ou Dehors
            if (this.ArrowsLocation == elementPositionType.Inside)
            {
                IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "SensFleches", "1");
            }
            else
            {
                // Written as "2", but RefreshSettings treats every value other than "1" as
                // Outside.
                IxreZa.DefaultSettings.SaveGALVALIASetting("Settings", "SensFleches", "2");
            }
        }

        /// <summary>
        /// Recalcule les parametres du dimensionnement à partir de la dimension de référence.
        /// </summary>
        /// <param name="newReferenceSize">Nouvelle dimension de référence mise en oeuvre dans le dessin.</param>
        public void Regen(double newReferenceSize)
        {
            double refSize = 10.0;
            // Near-zero input, under 2 in absolute value, is replaced by the standard 850 drawing
            // size.
            if (System.Math.Abs(newReferenceSize) < 2)
            {
                // 850 est la mis en plan normalisée de largeur 170mm
                newReferenceSize = 850.0;
            }

            // Values from 2 up to 10, and negatives up to -2, keep refSize at 10. Only sizes of 10
            // or more are used as given.
            if (newReferenceSize >= 10.0)
            {
                refSize = newReferenceSize;
            }

            this.ReferenceSize = refSize;
            // Only the text size is scaled down by 850. For example refSize 850 with ratio 10
            // gives 10, while the other lengths are refSize times the ratio (850 × 0.01 gives an
            // arrow length of 8.5).
            this.TextSize = refSize * TextSizeRatio / 850.0;
            this.TextOffset = refSize * TextOffsetRatio;
            this.ArrowLength = refSize * ArrowLengthRatio;
            this.ExtensionSize = refSize * ExtensionSizeRatio;
            this.OriginOffset = refSize * OriginOffsetRatio;
            // Set last, so IsInitialized turns true only after every derived length is computed.
            this.IsInitialized = true;
        }
    }
}
