namespace GalviLia.FileIO
{
    /// <summary>
    /// Allow to defined if writer know the format
    /// </summary>
    public enum WriterType
    {
        /// <summary>
        /// Append new writers at the end so existing numeric values stay stable.
        /// </summary>
        wtDefault,
        wtCAD,
        wtGEO,
        wtPDF,
        wtPDF_3D,
        wtDSTV,
        wtSVG
    }
}
