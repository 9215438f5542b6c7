using System.ComponentModel.DataAnnotations.Schema;
using Dapper.Contrib.Extensions;
using CAMData.CAMTrajectory;
using System;
using System.Runtime.CompilerServices;
using System.Security.Permissions;

namespace CAMData.Data.Model
{
    /// <summary>
    /// Onglet Chanfrein
    /// </summary>
    public class TechChamfer : TTSubsetBase
    {
        /// <summary>
        /// Traitement des boucles
        /// </summary>
        [System.ComponentModel.DefaultValue(LoopType.Triangle)]
        [MachineParameter("CHMFLOOPTYPE", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public LoopType LoopType
        {
            // Enum values are stored through the generic accessor, so renumbering LoopType changes
            // the meaning of values already saved.
            get { return GetProperty<LoopType>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Longueur des segments de boucles
        /// </summary>
        [MachineParameter("CHMFLOOPSEGSLENGTH", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double LoopSegmentsLength
        {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Angle limite des segments de boucles
        /// </summary>
        [MachineParameter("CHMFLOOPLIMITANGLE", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double LoopLimitAngle
        {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }


        /// <summary>
        /// Distance de correction de Z pour le centre
        /// </summary>
        [MachineParameter("CHMFCENTERDELTAZ", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double DeltaZCenter
        {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Activer la gestion de la hauteur
        /// </summary>
        [MachineParameter("CHMFMECHZCTRL", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public bool IsMachanicalHeightControlEnabled
        {
            // Switches between mechanical height control and the non-mechanical end distance
            // defined further down.
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Gestion de hauteur de chanfrein - Type de gestion verticale
        /// </summary>
        [System.ComponentModel.DefaultValue(HeightControlType.Standard)]
        [MachineParameter("CHMFVERTICALHEIGHTCTRL", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public HeightControlType VerticalHeightControl
        {
            // Vertical and chamfer height control share the HeightControlType enum but are stored
            // under separate codes.
            get { return GetProperty<HeightControlType>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Gestion de hauteur de chanfrein - Type de hauteur de référence
        /// </summary>
        [System.ComponentModel.DefaultValue(HeightControlType.Standard)]
        [MachineParameter("CHMFCHMFHEIGHTCTRL", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public HeightControlType ChamferHeightControl
        {
            get { return GetProperty<HeightControlType>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Gestion de hauteur de chanfrein - Distance de hauteur de gestion
        /// </summary>
        [MachineParameter("CHMFHEIGHTCTRLDIST", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double HeightControlDistance
        {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Gestion de hauteur de chanfrein - Distance séquentielle de la hauteur de référence
        /// </summary>
        [MachineParameter("CHMFSEQHEIGHTCTRLDIST", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double SequentialHeightControlDistance
        {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Gestion de hauteur de chanfrein - Distance minimum de contour pour ajuster la distance séquentielle
        /// </summary>
        [MachineParameter("CHMFSEQHEIGHTCTRLMINLENGTH", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double SeqHeightControlMinMeasureLength
        {
            // Contours shorter than this length keep the sequential distance unchanged, as the
            // summary describes.
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Gestion de hauteur de chanfrein - Distance de gestion en fin de contour non mécanique
        /// </summary>
        [MachineParameter("CHMFNONMECHHEIGHTCTRLEND DIST", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double NonMechanicalHeightCtrlEndDistance
        {
            // The code contains a space; lookups must use exactly this string, space included.
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Gestion de hauteur de chanfrein - Distance d'attaque verticale
        /// </summary>
        [MachineParameter("CHMFDISTVERTICALATTACK", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double VerticalLeadInDistance
        {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Détection de surface
        /// </summary>
        [MachineParameter("CHMFSURFDETECT", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public bool DoSurfaceDetection
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Distance de début de détection de surface
        /// </summary>
        [MachineParameter("CHMFDISTSURFDETECTSTART", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double SurfaceDetectionStartDistance
        {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Distance de fin de détection de surface
        /// </summary>
        [MachineParameter("CHMFDISTSURFDETECTEND", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double SurfaceDetectionEndDistance
        {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Renforcement de la gestion du kerf
        /// </summary>
        [MachineParameter("CHMFKERFMGT", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public bool DoKerf
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }


        /// <summary>
        /// Correction angulaire du kerf
        /// </summary>
        [System.ComponentModel.DefaultValue(AngleCorrectionType.None)]
        [MachineParameter("CHMFANGLECORRMGT", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public AngleCorrectionType AngularCorrection
        {
            // Stored as the AngleCorrectionType enum; renumbering it changes saved meanings.
            get { return GetProperty<AngleCorrectionType>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Type de compensation de constante d'arrêt 
        /// </summary>
        [System.ComponentModel.DefaultValue(KACType.None)]
        [MachineParameter("CHMFKAC", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public KACType KAC
        {
            // Stop-constant compensation type; the two booleans below refine how it applies to
            // vertical and inclined segments.
            get { return GetProperty<KACType>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Appliquer la CAS sur les segments verticaux
        /// </summary>
        [MachineParameter("CHMFKACVERTICALCUT", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public bool DoKACForVerticalCut
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Gérer le kerf pendant le calcul de compensation d'arrêt pour les segments inclinés
        /// </summary>
        [MachineParameter("CHMFKAC_ANGLE_KERF", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public bool DoKACAngleKerf
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Mode de vérification des angles aux start et lead out
        /// true : un point tangent est appliqué si nécessaire
        /// false: un pt G01 est appliqué entre les segments
        /// </summary>
        [MachineParameter("CHMFSTTGMOD", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public bool CheckTangentStartAngle
        {
            // The choice is binary: true inserts a tangent point when needed, false inserts a G01
            // point between segments.
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Distance de déclenchement du calcul du tangent shift pour le segment suivant
        /// </summary>
        [MachineParameter("CHMFDISTGETNEXTTG", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public double NextTangentCallDistance
        {
            get { return GetProperty<double>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Tenir compte du MIN et MAX pour les axes rotatifs
        /// </summary>
        [MachineParameter("CHMFMINCMAXCINC", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public bool DoSpecifyMinMacForCAxis
        {
            // Applies to the rotary C axis despite the generic summary wording.
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }


        /// <summary>
        /// Mode rotation Z automatique
        /// </summary>
        [MachineParameter("CHMFZAUTOROT", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public bool IsZRotationAutomatic
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Ordonnancer les contours à la reconnaissance
        /// </summary>
        [MachineParameter("CHMFORDER", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public bool DoOrder
        {
            // Ordering and sorting at recognition are separate flags and can be enabled
            // independently.
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Trier les contours à la reconnaissance
        /// </summary>
        [MachineParameter("CHMFSORT", MaterialLinked = true, ThicknessLinked = true, RuleLinked = true)]
        public bool AutoSortContours
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }
    }
}
