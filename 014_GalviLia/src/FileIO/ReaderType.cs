namespace GalviLia.FileIO
{
    /// <summary>
    /// Allow to defined if reader know the format
    /// </summary>
    public enum ReaderType
    {
        /// <summary>
        /// Value order matters if stored numerically; add new members at the end.
        /// </summary>
        rtDefault,
        rtCAD,
        rt3D,
        rtDSTV,
        rtGEO,
        rtBitmap,
        rtArtist,
        rtMetafile,
        rtVector,
        rtXY,
        rtDWF,
        rtGCode,
        rtNCProsim,
        rtLUF
    }
}
