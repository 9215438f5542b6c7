namespace GalviLia
{
    using System.Windows.Media;

    /// <summary>
    /// Conteneur des propriétés d'un controle de selection de couleur.
    /// </summary>
    public class ColorDesc
    {
        /// <summary>
        /// Représentation de la couleur sous forme de couleur GDI+.
        /// </summary>
        public global::System.Drawing.Color ARGBColor { get; set; }

        /// <summary>
        /// Représentation de la couleur sous forme de <see cref="SolidColorBrush"/>.
        /// </summary>
        public SolidColorBrush Brush { get; set; }

        /// <summary>
        /// Index de la couleur en vigueur dans la palette ACI.
        /// </summary>
        public int ACIColor { get; set; }

        /// <summary>
        /// Chaine correspondant à la couleur ARGB entière.
        /// </summary>
        public string ColorARGB
        {
            // Builds a WPF colour from the GDI+ channels so the string comes out in WPF's hex form
            // with alpha first, e.g. opaque red gives "#FFFF0000".
            get { return global::System.Windows.Media.Color.FromArgb(ARGBColor.A, ARGBColor.R, ARGBColor.G, ARGBColor.B).ToString(); }
        }
    }
}
