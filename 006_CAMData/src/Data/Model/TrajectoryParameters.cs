using System;
using System.ComponentModel;

namespace CAMData.Data.Model
{
    /// <summary>
    /// Type de découpe pour les plaques
    /// </summary>
    public enum SheetCutType
    {
        /// <summary>
        /// StopAndGo is the first member, so default(SheetCutType) is StopAndGo.
        /// </summary>
        StopAndGo,                      //Découpe CNC
        ConstantSpeedCut                //Découpe à vitesse constante
    }
    /// <summary>
    /// Classe des unités utilisées pour le clamp en D
    /// </summary>
    public enum LIOSize
    {
        /// <summary>
        /// PCT is the first member, so default(LIOSize) is PCT. FromLIOSizeString relies on this.
        /// </summary>
        PCT,            //Pourcentage du kerf
        MM              //MilliMètre
    }
    /// <summary>
    /// Extension du type enum
    /// </summary>
    public static class LIOSizeExt
    {
        /// <summary>
        /// Permet de récupérer la valeur correspondant au type enum pour la base de données
        /// </summary>
        public static string DBParameterValue(this LIOSize EnumValue)
        {
            // Returns the member name, "PCT" or "MM", as stored in the database. A value outside
            // the enum gives null.
            return Enum.GetName(typeof(LIOSize), EnumValue);
        }
    }
    /// <summary>
    /// Classe regroupant les paramètres de trajectoire
    /// </summary>
    public class TrajectoryParameters: PGSubsetBase
    {
        #region Subsets
        /// <summary>
        /// Paramètres des trous parfaits
        /// </summary>
        [PGSubSet]
        public PerfectHoleParameters PerfectHoleSettings { get; set; } = new PerfectHoleParameters();
        /// <summary>
        /// Paramètres de tri des trajectoire pour les pièces
        /// </summary>
        [PGSubSet]
        public PartSortParameters PartSortSettings { get; set; } = new PartSortParameters();
        /// <summary>
        /// Paramètres de tri des trajectoire pour les contours internes
        /// </summary>
        [PGSubSet]
        public InternalContourSortParameters InternalContourSortSettings { get; set; } = new InternalContourSortParameters();
        /// <summary>
        /// Paramètres de reprise pour les lead-in CNC
        /// </summary>
        [PGSubSet]
        public LeadInCommonParameters LeadInRetrySettings { get; set; } = new LeadInCommonParameters();
        /// <summary>
        /// Paramètres relatifs pour la thermodissipation des passages de contour
        /// </summary>
        [PGSubSet]
        public ThermalDissipationParameters ThermalDissipationSettings { get; set; } = new ThermalDissipationParameters();
        /// <summary>
        /// Paramètres génériques pour les cut-commun
        /// </summary>
        [PGSubSet]
        public CommonCutParameters CommonCutSettings { get; set; } = new CommonCutParameters();
        /// <summary>
        /// Paramètres génériques pour les découpes de plaque
        /// </summary>
        [PGSubSet]
        public SheetCutParameters SheetCutSettings { get; set; } = new SheetCutParameters();
        /// <summary>
        /// Paramètres génériques pour les cut-skeleton
        /// </summary>
        [PGSubSet]
        public SkeletonCutParameters SkeletonCutSettings { get; set; } = new SkeletonCutParameters();
        #endregion
        #region Properties

        /// <summary>
        /// Machine courante, propagée aux sous-ensembles de paramètres
        /// </summary>
        public override Machine CurrentMachine
        {
            // Each subset is created inline at construction, so the propagation below finds
            // non-null subsets unless one has been set to null.
            get
            {
                return base.CurrentMachine;
            }
            set
            {
                // The base is set first, then each listed subset, so the listed subsets read their
                // parameters from the same machine as this object.
                base.CurrentMachine = value;
                PerfectHoleSettings.CurrentMachine = value;
                InternalContourSortSettings.CurrentMachine = value;
                ThermalDissipationSettings.CurrentMachine = value;
                CommonCutSettings.CurrentMachine = value;
                SheetCutSettings.CurrentMachine = value;
                SkeletonCutSettings.CurrentMachine = value;
            }
        }

        #region View
        /// <summary>
        /// Type de mesure utilisée pour positionner les clamps
        /// </summary>
        [DefaultValue(LIOSize.MM)]
        [MachineParameter("LIOUNIT")]
        public LIOSize LIOMeasureType
        {
            get
            {
                // Stored as the enum name by LIOSizeExt. Read back through FromLIOSizeString, an
                // unknown name falls back to PCT.
                return this.GetProperty<LIOSize>("LIOMeasureType");
            }
            set
            {
                this.SetProperty<LIOSize>(value,"LIOMeasureType");
            }
        }

        #endregion

        /// <summary>
        /// Defaults to true when the machine does not define CIRCLE2ARCS.
        /// </summary>
        [DefaultValue(true)]
        [MachineParameter("CIRCLE2ARCS")]
        public bool CircleToArcs
        {
            get
            {
                return this.GetProperty<bool>("CircleToArcs");
            }
            set
            {
                this.SetProperty<bool>(value, "CircleToArcs");
            }
        }

        /// <summary>
        /// The radius bounds default to 0 and 100000 when the machine does not define them.
        /// </summary>
        [DefaultValue(100000.0)]
        [MachineParameter("MAX_ARC_RADIUS")]
        public double MaxArcRadius
        {
            get
            {
                return this.GetProperty<double>("MaxArcRadius");
            }
            set
            {
                this.SetProperty<double>(value,"MaxArcRadius");
            }
        }

        [DefaultValue(0.0)]
        [MachineParameter("MIN_ARC_RADIUS")]
        public double MinArcRadius
        {
            get
            {
                return this.GetProperty<double>("MinArcRadius");
            }
            set
            {
                this.SetProperty<double>(value,"MinArcRadius");
            }
        }

        [DefaultValue(false)]
        [MachineParameter("AUTOF")]
        public bool AllowAutoFillet
        {
            get
            {
                return this.GetProperty<bool>("AllowAutoFillet");
            }
            set
            {
                this.SetProperty<bool>(value,"AllowAutoFillet");
            }
        }

        [DefaultValue(false)]
        [MachineParameter("MARKINGFIRST")]
        public bool MarkingFirst
        {
            get
            {
                return this.GetProperty<bool>("MarkingFirst");
            }
            set
            {
                this.SetProperty<bool>(value,"MarkingFirst");
            }
        }
        /// <summary>
        /// The three "first" flags all default to false when not defined on the machine.
        /// </summary>
        [DefaultValue(false)]
        [MachineParameter("EVT6XXFIRST")]
        public bool Evt6XXFirst
        {
            get
            {
                return this.GetProperty<bool>("Evt6XXFirst");
            }
            set
            {
                this.SetProperty<bool>(value,"Evt6XXFirst");
            }
        }
        [DefaultValue(false)]
        [MachineParameter("MKINDEXESFIRST")]
        public bool MarkIndexesFirst
        {
            get
            {
                return this.GetProperty<bool>("MarkIndexesFirst");

            }
            set
            {
                this.SetProperty<bool>(value,"MarkIndexesFirst");
            }
        }
        /// <summary>
        /// Orientation des contours en fonction du sens qui arrange le matériau
        /// </summary>
        [DefaultValue(CAMData.Geometry.Interfaces.CurveOrientation.Undefined)]
        [MachineParameter("CTRORIENTDEF")]
        public CAMData.Geometry.Interfaces.CurveOrientation DefaultcontourOrientation
        {
            get
            {
                return this.GetProperty<CAMData.Geometry.Interfaces.CurveOrientation>("DefaultcontourOrientation");
            }
            set
            {
                this.SetProperty<CAMData.Geometry.Interfaces.CurveOrientation>(value,"DefaultcontourOrientation");
            }
        }
        /// <summary>
        /// Epaisseur pour passer en CCW
        /// </summary>
        [DefaultValue(0.0)]
        [MachineParameter("THICKCCWSS")]
        public double ThickCCWSS
        {
            get
            {
                return this.GetProperty<double>("ThickCCWSS");
            }
            set
            {
                this.SetProperty<double>(value,"ThickCCWSS");
            }

        }
        /// <summary>
        /// Choix du type d'inox à utiliser
        /// </summary>
        [DefaultValue(3.0)]
        [MachineParameter("MATERIALINOX")]
        public int MaterialInox
        {
            get
            {
                return this.GetProperty<int>("MaterialInox");
            }
            set
            {
                this.SetProperty<int>(value,"MaterialInox");
            }
        }
        /// <summary>
        /// Gestion ou non de la largeur de découpe par le CN
        /// </summary>
        [DefaultValue(false)]
        [MachineParameter("CUTTINGWIDTHMGT")]
        public bool ManageCuttingWidth
        {
            get
            {
                return this.GetProperty<bool>("ManageCuttingWidth");
            }
            set
            {
                this.SetProperty<bool>(value, "ManageCuttingWidth");
            }
        }

        /// <summary>
        /// Faut-il graver ?
        /// </summary>
        public bool DoFilmBurning
        {
            // There is no MachineParameter attribute here, unlike its neighbours, although it
            // still goes through GetProperty and SetProperty.
            get
            {
                return this.GetProperty<bool>("DoFilmBurning");
            }
            set
            {
                this.SetProperty<bool>(value, "DoFilmBurning");
            }
        }
        /// <summary>
        /// Si graver, quelle est la technologie à appliquer par défaut
        /// </summary>
        public string FilmBurningParameterName
        {
            // A plain auto-property. It is not read from or written to the machine parameters.
            get;
            set;
        }
        /// <summary>
        /// Longueur avant la fin
        /// </summary>
        [MachineParameter("BEFOREEND")]
        public double LengthBeforeEnd
        {
            get
            {
                return this.GetProperty<double>("LengthBeforeEnd");
            }
            set
            {
                this.SetProperty<double>(value, "LengthBeforeEnd");
            }
        }

        /// <summary>
        /// Gestion de ZUP
        /// </summary>
        [MachineParameter("ZUPMANAGEMENT")]
        public bool ZUPManagement
        {
            get
            {
                return this.GetProperty<bool>("ZUPManagement");
            }
            set
            {
                this.SetProperty<bool>(value, "ZUPManagement");
            }
        }
        #endregion

        #region Méthodes

        /// <summary>
        /// Null or empty input gives PCT. Parsing is case-sensitive, so "mm" fails and also gives
        /// PCT, because a failed TryParse leaves default(LIOSize). A numeric string such as "1"
        /// parses as MM.
        /// </summary>
        public static LIOSize FromLIOSizeString(string SizeString)
        {
            if(!string.IsNullOrEmpty(SizeString))
            {
                LIOSize size = LIOSize.PCT;
                Enum.TryParse<LIOSize>(SizeString, out size);
                return size;
            }
            return LIOSize.PCT;
        }
        /// <summary>
        /// Inverse of FromLIOSizeString for defined values: MM gives "MM" and parsing "MM" gives MM
        /// again.
        /// </summary>
        public static string FromClampPosition(LIOSize SizeType)
        {
            return SizeType.DBParameterValue();
        }
        #endregion
    }
    /// <summary>
    /// Attribut allant avec la classe des paramètres
    /// Marque la propriété pour son initialisation automatique
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple =false)]
    public class TTSubSetAttribute : System.Attribute
    {

    }
}
