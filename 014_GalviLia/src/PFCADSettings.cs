namespace GalviLia
{
    using System.Drawing;
    using System.Globalization;
    using IxreZa;
    using UnfoldFileProcessing.CADSettings;

    /// <summary>
    /// Classe définissant les propriétés d'exécution de GALVALIA Axess.
    /// </summary> 
    public class PFCADSettings
    {
        /// <summary>
        /// Nouvelle instance du gestionnaire de couleurs.
        /// </summary>
        private static global::ACADColorMgr.ColorManager colorMgr = new global::ACADColorMgr.ColorManager();

        /// <summary>
        /// variable interne pour l'affichage des endPoints.
        /// </summary>
        private bool _ShowEndPoints;

        /// <summary>
        /// Obtient l'instance du gestionnaire de couleurs.
        /// </summary>
        public static ACADColorMgr.ColorManager ColorMgrInstance
        {
            // The field is created at type load and set again by every constructor, so this branch
            // runs only if something else sets it to null.
            get
            {
                if (colorMgr == null)
                {
                    colorMgr = new ACADColorMgr.ColorManager();
                    colorMgr.LoadConfiguration(System.IO.Path.Combine(IxreZa.DefaultSettings.PFInstallPath, "ACADColors.cfg"));
                }

                return colorMgr;
            }
        }

        /// <summary>
        /// variable interne pour l'affichage de l'origine.
        /// </summary>
        private string _DisplayOrigin = "1";

        /// <summary>
        /// Obtient ou définit l'état du mode Origine.
        /// </summary>
        public string DisplayOrigin
        {
            get
            {
                return this._DisplayOrigin;
            }

            set
            {
                if (value != this._DisplayOrigin)
                {
                    this._DisplayOrigin = value;
                }
            }
        }

        /// <summary>
        /// variable interne pour l'affichage de la Grille.
        /// </summary>
        private string _ActiveGrid = "0";

        /// <summary>
        /// Obtient ou définit l'état du mode Grille.
        /// </summary>
        public string ActiveGrid
        {
            get
            {
                return this._ActiveGrid;
            }

            set
            {
                if (value != this._ActiveGrid)
                {
                    this._ActiveGrid = value;
                }
            }
        }

        /// <summary>
        /// variable interne pour l'affichage du pas horizontal de la Grille.
        /// </summary>
        private string _StepXGridString = "5";

        /// <summary>
        /// Obtient ou définit le pas horizontal de la grille.
        /// </summary>
        public string StepXGridString
        {
            get
            {
                return this._StepXGridString;
            }

            set
            {
                if (value != this._StepXGridString)
                {
                    this._StepXGridString = value;
                }
            }
        }

        /// <summary>
        /// variable interne pour l'affichage du pas vertical de la Grille.
        /// </summary>
        private string _StepYGridString = "5";

        /// <summary>
        /// Obtient ou définit le pas vertical de la grille.
        /// </summary>
        public string StepYGridString
        {
            get
            {
                return this._StepYGridString;
            }

            set
            {
                if (value != this._StepYGridString)
                {
                    this._StepYGridString = value;
                }
            }
        }

        /// <summary>
        /// Obtient ou définit une valeur indiquant si les points d'extremité seront affichés.
        /// </summary>
        public bool ShowEndPoints
        {
            get
            {
                return this._ShowEndPoints;
            }

            set
            {
                if (this._ShowEndPoints != value)
                {
                    this._ShowEndPoints = value;
                }
            }
        }

        /// <summary>
        /// variable interne pour l'affichage des regles.
        /// </summary>
        private string _IsRulerOn = "0";

        /// <summary>
        /// Obtient ou définit une valeur indiquant si la règle sera affichée.
        /// </summary>
        public string IsRulerOn
        {
            get
            {
                return this._IsRulerOn;
            }

            set
            {
                if (this._IsRulerOn != value)
                {
                    this._IsRulerOn = value;
                }
            }
        }

        /// <summary>
        /// variable interne pour conserver la couleur de fond de GALVALIA Axess. 
        /// </summary>
        private string _BackgroundColorInt = "255";

        /// <summary>
        /// Obtient ou définit la couleur de fond de GALVALIA Axess.
        /// </summary>
        public string BackgroundColorInt
        {
            get
            {
                return this._BackgroundColorInt;
            }

            set
            {
                if (value != this._BackgroundColorInt)
                {
                    this._BackgroundColorInt = value;
                }
            }
        }

        /// <summary>
        /// variable interne pour conserver la couleur de fond alternative GALVALIA Axess.
        /// </summary>
        private string _ThirdBackgroundColorInt = "254";

        /// <summary>
        /// Obtient ou définit la couleur de fond en option de GALVALIA Axess.
        /// </summary>
        public string ThirdBackgroundColorInt
        {
            get
            {
                return this._ThirdBackgroundColorInt;
            }

            set
            {
                if (value != this._ThirdBackgroundColorInt)
                {
                    this._ThirdBackgroundColorInt = value;
                }
            }
        }

        /// <summary>
        /// variable interne des couleurs de selection.
        /// </summary>
        private string _SelectionColorInt = "6";

        /// <summary>
        /// Obtient ou définit la couleur d'id de la couleur de selection.
        /// </summary>
        public string SelectionColorInt
        {
            get
            {
                return this._SelectionColorInt;
            }

            set
            {
                if (value != this._SelectionColorInt)
                {
                    this._SelectionColorInt = value;
                    // If parsing fails, outInt is 0 and the colour for index 0 is used.
                    int outInt;
                    int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out outInt);
                    // SelectionColor changes only when the index string changes; reloading the
                    // same string keeps whatever colour was set directly.
                    this.SelectionColor = colorMgr.GetColorFromACI(outInt);
                }
            }
        }

        /// <summary>
        /// variable interne des couleurs de survol.
        /// </summary>
        private string _HighlightColorInt = "4";

        /// <summary>
        /// Obtient ou définit la couleur d'id de la couleur de survol.
        /// </summary>
        public string HighlightColorInt
        {
            get
            {
                return this._HighlightColorInt;
            }

            set
            {
                if (value != this._HighlightColorInt)
                {
                    this._HighlightColorInt = value;
                    int outInt;
                    int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out outInt);
                    // Same rule as for selection: an unparsable string resolves through index 0.
                    this.HighlightColor = colorMgr.GetColorFromACI(outInt);
                }
            }
        }

        /// <summary>
        /// variable interne des couleurs de surbrillance.
        /// </summary>
        private Color _SelectionColor = Color.Magenta;

        /// <summary>
        /// variable interne des couleurs de survol.
        /// </summary>
        private Color _HighlightColor = Color.Turquoise;

        /// <summary>
        /// Obtient ou définit la couleur de la selection.
        /// </summary>
        public Color SelectionColor
        {
            get
            {
                return this._SelectionColor;
            }

            set
            {
                if (value != this._SelectionColor)
                {
                    this._SelectionColor = value;
                }
            }
        }

        /// <summary>
        /// Obtient ou définit la couleur de survol des entités.
        /// </summary>
        public Color HighlightColor
        {
            get
            {
                return this._HighlightColor;
            }

            set
            {
                if (value != this._HighlightColor)
                {
                    this._HighlightColor = value;
                }
            }
        }

        /// <summary>
        /// Obtient les paramètres de dimensionnement.
        /// </summary>
        public PFDimStyle DimensionStyle { get; private set; }

        /// <summary>
        /// Obtient les paramètres du module d'auto-dimensionnement.
        /// </summary>
        public PFAutoDimensionSettings AutoDimensionSettings { get; private set; }

        /// <summary>
        /// Charge tous les paramètres.
        /// </summary>
        public void LoadSettings()
        {
            // String settings are kept raw, with no validation; the grid steps stay text.
            this.DisplayOrigin = IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "IndAffOrigine", "1");
            this.ActiveGrid = IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "GrilleActive", "0");
            this.StepXGridString = IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "PasXGrille", "5");
            this.StepYGridString = IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "PasYGrille", "5");
            this.ShowEndPoints = IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "ShowPoints", "0") == "1";
            this.IsRulerOn = IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "AfficherRegles", "0");
            this.BackgroundColorInt = IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "CouleurFond", "255");
            this.ThirdBackgroundColorInt = IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "CouleurFondAlt", "254");
            // With the default "6", the setter sees no change against the initial field, so
            // SelectionColor keeps its initial Magenta rather than a palette lookup.
            this.SelectionColorInt = IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "CouleurSelection", "6");
            this.HighlightColorInt = IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "CouleurSurbrillance", "4");

            // Must come before the PFDimStyle constructor, which reads colours through this
            // static manager.
            PFDimStyle.colorMgr = colorMgr;
            // New style and auto-dimension objects replace the old ones on every load, so
            // references held elsewhere keep the former settings.
            this.DimensionStyle = new PFDimStyle();
            this.AutoDimensionSettings = new PFAutoDimensionSettings();
        }

        /// <summary>
        /// Initialise une nouvelle instance de la class <see cref="PFCADSettings"/>.
        /// </summary>
        public PFCADSettings()
        {
            // Replaces the static manager shared by all instances and by PFDimStyle,
            // reloading the palette each time an instance is built.
            colorMgr = new global::ACADColorMgr.ColorManager();
            // The palette file is read from the install path; it must be loaded before
            // LoadSettings resolves any colour.
            colorMgr.LoadConfiguration(System.IO.Path.Combine(IxreZa.DefaultSettings.PFInstallPath, "ACADColors.cfg"));

            this.LoadSettings();
        }
    }
}
