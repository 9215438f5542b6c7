using IxreZa;
using log4net;
using GalviLia.FileIO.Readers;


namespace GalviLia.FileIO.Extensions
{
    /// <summary>
    /// Explicit values are kept; 6 is unused and 89/99 are sentinels, so do not renumber.
    /// </summary>
    public enum ExtensionCategories
    {
        /// <summary>
        /// exbd_2d.tos, exbd_3d.tos
        /// </summary>
        ecCAD = 0,
        /// <summary>
        /// exbd_bmp.tos
        /// </summary>
        ecCAM = 1,
        /// <summary>
        /// exbd_3d.tos
        /// </summary>
        ec3D = 2,
        ecBITMAP = 3,
        /// <summary>
        /// exbd_wmf.tos
        /// </summary>
        ecVECTOR_GRAPHICS = 4,
        ecMETAFILE = 5,
        ecDSTV = 7,
        /// <summary>
        /// exbd_pdf.tos
        /// </summary>
        ecPDF = 8,
        ecDWF = 9,
        ecGCODE = 10,
        /// <summary>
        /// lign200.tos
        /// </summary>
        ecEXTENSION_GROUP = 89,
        /// <summary>
        /// Used when no category matches an extension.
        /// </summary>
        ecUNDEFINED = 99
    }
}
