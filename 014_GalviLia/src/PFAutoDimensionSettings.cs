namespace GalviLia
{
    using GalviLia.Tools;
    using IxreZa;
    using UnfoldFileProcessing.Tools;

    /// <summary>
    /// Propriétés régissant le comportement du module d'auto-dimensionnement.
    /// </summary>
    public class PFAutoDimensionSettings
    {
        /// <summary>
        /// Obtient ou définit une valeur indiquant si les cotes annexes seront posées en fonction d'un point de référence.
        /// </summary>
        public bool UseReferencePoint { get; set; }

        /// <summary>
        /// Obtient ou définit une valeur indiquant si les rayons de même valeur sont définis avec une seule cote.
        /// </summary>
        public bool UseSingleDimensionForSameRadii { get; set; }

        /// <summary>
        /// Read from key IndCotCtrArrondi with default "1", so this flag is true unless the stored
        /// value is exactly "1" is replaced by something else.
        /// </summary>
        public bool DoNotAddFilletDimension { get; set; }

        /// <summary>
        /// Obtient ou définit une valeur indiquant si la boîte englobante de la zone sélectionnée doit être cotée.
        /// </summary>
        public bool AddBoundingBoxDimensions { get; set; }

        /// <summary>
        /// Obtient ou définit une valeur indiquant si les petits rayons doivent être ignorés pour l'auto-dimensionnement.
        /// </summary>
        public bool AvoidSmallRadii { get; set; }

        /// <summary>
        /// Obtient ou définit la valeur minimum pour le dimensionnement des rayons.
        /// </summary>
        public double DimensionMinRadius { get; set; }

        /// <summary>
        /// Initialise une nouvelle instance de la classe <see cref="PFAutoDimensionSettings"/>.
        /// </summary>
        public PFAutoDimensionSettings()
        {
            // Settings are read once at construction; later changes in the store are seen only
            // after another call to RefreshSettings.
            this.RefreshSettings();
        }

        /// <summary>
        /// Charge les paramètres à partir de la configuration statique dans le registre.
        /// </summary>
        public void RefreshSettings()
        {
            // Active l'utilisation du point de saisie par défaut
            // Utilise un point de saisie par défaut pour le placement des cotations annexes.
            this.UseReferencePoint = IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "IndCotRef", "1") == "1";

            // Use single dimension for same radii
            // Réplique la dernière série de cotations effectuée pour les rayons ayant la même valeur
            this.UseSingleDimensionForSameRadii = IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "IndCotRIdem", "1") == "1";

            // Cote rectangulaire
            // Sélectionne la cote rectangulaire capable pour la zone encadrée par l'utilisateur
            this.AddBoundingBoxDimensions = IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "IndRectCapable", "1") == "1";

            // Autres rayons
            // Cote les éventuels rayons hors contour.
            this.DoNotAddFilletDimension = IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "IndCotCtrArrondi", "1") == "1";

            // Omettre petits rayons
            // Fixe un seuil de valeur au-dessous duquel les rayons ne seront pas cotés.
            this.AvoidSmallRadii = IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "IndCotRSup", "1") == "1";

            // Valeur minimum
            // Spécifie le seuil de valeur au-dessous duquel les rayons ne seront pas cotés.
            double dimMinRadius = 10.0;
            // The 10.0 set just above is always overwritten here; the fallback only comes from the
            // default string "10" that the store returns when the key is absent.
            dimMinRadius = CustomConverters.StringToDouble(IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "RCotMin", "10"));
            // No lower bound is applied, so a stored zero or negative value reaches
            // DimensionMinRadius as it is.
            this.DimensionMinRadius = dimMinRadius;
        }
    }
}
