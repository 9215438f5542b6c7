/*
 * Maps a file path to the reader or writer that handles it. GetReader and GetWriter honor an
 * explicit type by delegating to the ByReaderType and ByWriterType methods. Otherwise they
 * classify the extension through the shared ExtensionManager and take the first matching category
 * in a fixed order. The typed methods build the object directly, several only when
 * QuataRel.LConfiguration reports the named feature. Callers get null, not an exception, when
 * nothing matches. Default is a process-wide instance whose manager gets context 1 at
 * construction.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Translators;
using GalviLia.FileIO.Extensions;
using System;
using System.IO;

namespace GalviLia.FileIO
{
    public class FileIOManager
    {
        /// <summary>
        /// Field initializers run before the constructor body, so SetContext(1) there already has a
        /// manager to call.
        /// </summary>
        private ExtensionManager _extensionManager = new ExtensionManager();

        public static FileIOManager Default = new FileIOManager();

        public FileIOManager()
        {
            extensionManager.SetContext(1);
        }

        /// <summary>
        /// A manager assigned here keeps whatever context it already has. SetContext below applies
        /// a context to it.
        /// </summary>
        public ExtensionManager extensionManager
        {
            get { return _extensionManager; }
            set { _extensionManager = value; }
        }

        public void SetContext(int Context)
        {
            extensionManager.SetContext(Context);
        }

        public ReadFileAsync GetReader(string FilePath, ReaderType readerType = ReaderType.rtDefault)
        {
            ReadFileAsync fileReader = null;

            // Gives the extension without its dot, so "C:\a\Part.stp" gives "stp". A null or empty
            // path gives "", which is then tested like any other extension.
            string ext = string.IsNullOrEmpty(FilePath) ? "" : Path.GetExtension(FilePath).TrimStart('.');
            // An explicit type wins and the extension is ignored, so rtXY reads even a .dxf path
            // with ReadXY.
            if (readerType != ReaderType.rtDefault)
            {
                fileReader = GetReaderByReaderType(FilePath, readerType);
            }
            else if (extensionManager.IsCAD(ext))
            {
                // CAD is tested first, so an extension classed as both CAD and another category
                // still gets this reader. Its settings match the rtCAD case below.
                fileReader = new GalviLia.FileIO.Readers.PFReadAutodesk(FilePath, null, false)
                {
                    SkipLayouts = false,
                    SkipExternalReferences = false,
                    SkipOleObjects = false,
                    SkipProxies = false,
                    ExplodeDimensions = true
                };
            }
            else if (extensionManager.Is3D(ext) && (extensionManager.GetExtensionDesc(ext).Extension == "step;stp" || extensionManager.GetExtensionDesc(ext).Extension == "iges;igs"))
            {
                // STEP and IGES go to ReadLUF only when the descriptor's raw Extension string is
                // exactly "step;stp" or "iges;igs". Any other 3D descriptor, even one listing the
                // same extensions in another order, falls through to Read3D.
                fileReader = new GalviLia.FileIO.Readers.ReadLUF(FilePath);
            }
            else if (extensionManager.Is3D(ext))
            {
                fileReader = new GalviLia.FileIO.Readers.Read3D(FilePath);
            }
            else if (extensionManager.IsBitmap(ext))
            {
                // Bitmap extensions go to ReadWithPFArtist here, whereas rtBitmap in
                // GetReaderByReaderType builds ReadBitmap.
                fileReader = new GalviLia.FileIO.Readers.ReadWithPFArtist(FilePath);
            }
            else if (extensionManager.IsDSTV(ext))
            {
                fileReader = new GalviLia.FileIO.Readers.ReadDSTV(FilePath);
            }
            else if (extensionManager.IsGeo(ext))
            {
                fileReader = new GalviLia.FileIO.Readers.ReadGeo(FilePath);
            }
            else if (extensionManager.IsMetaFile(ext))
            {
                fileReader = new GalviLia.FileIO.Readers.ReadMetafile(FilePath);
            }
            else if (extensionManager.IsPDF(ext) || extensionManager.IsVectorGfx(ext))
            {
                // PDF and other vector formats share one reader, built with the same false
                // argument as the rtVector case.
                fileReader = new GalviLia.FileIO.Readers.ReadAdobeVectorGraphics(FilePath, false);
            }
            else if (extensionManager.IsXY(ext))
            {
                fileReader = new GalviLia.FileIO.Readers.ReadXY(FilePath);
            }
            else if (extensionManager.IsDWF(ext))
            {
                fileReader = new ReadDWF(FilePath);
            }
            else if (extensionManager.IsGCode(ext))
            {
                fileReader = new ReadGCode(FilePath, true);
            }

            // Unlike the typed path, the extension branches call no HasFeature check. An extension
            // that fits no category leaves this null.
            return fileReader;
        }

        public ReadFileAsync GetReaderByReaderType(string FilePath, ReaderType readerType = ReaderType.rtDefault)
        {
            ReadFileAsync fileReader = null;

            // rtDefault, rtCAD and any value not listed below all produce the CAD reader. Each
            // gated case returns null when its feature is missing.
            switch (readerType)
            {
                case ReaderType.rtDefault:
                case ReaderType.rtCAD:
                default:
                    fileReader = new GalviLia.FileIO.Readers.PFReadAutodesk(FilePath, null, false)
                    {
                        SkipLayouts = false,
                        SkipExternalReferences = false,
                        SkipOleObjects = false,
                        SkipProxies = false,
                        ExplodeDimensions = true
                    };
                    break;
                case ReaderType.rt3D:
                    // Gated on Import3D, as is rtLUF. rtDSTV, rtGEO and rtDWF share the Geo
                    // feature, rtMetafile and rtVector share Lettering, and rtGCode and rtNCProsim
                    // share NCSim.
                    if (QuataRel.LConfiguration.HasFeature("Import3D"))
                        fileReader = new GalviLia.FileIO.Readers.Read3D(FilePath);
                    break;
                case ReaderType.rtArtist:
                    // rtArtist and rtXY need no feature.
                    fileReader = new GalviLia.FileIO.Readers.ReadWithPFArtist(FilePath);
                    break;
                case ReaderType.rtBitmap:
                    if (QuataRel.LConfiguration.HasFeature("Bitmap"))
                        fileReader = new GalviLia.FileIO.Readers.ReadBitmap(FilePath);
                    break;
                case ReaderType.rtDSTV:
                    if (QuataRel.LConfiguration.HasFeature("Geo"))
                        fileReader = new GalviLia.FileIO.Readers.ReadDSTV(FilePath);
                    break;
                case ReaderType.rtGEO:
                    if (QuataRel.LConfiguration.HasFeature("Geo"))
                        fileReader = new GalviLia.FileIO.Readers.ReadGeo(FilePath);
                    break;
                case ReaderType.rtMetafile:
                    if (QuataRel.LConfiguration.HasFeature("Lettering"))
                        fileReader = new GalviLia.FileIO.Readers.ReadMetafile(FilePath);
                    break;
                case ReaderType.rtVector:
                    if (QuataRel.LConfiguration.HasFeature("Lettering"))
                        fileReader = new GalviLia.FileIO.Readers.ReadAdobeVectorGraphics(FilePath, false);
                    break;
                case ReaderType.rtXY:
                    fileReader = new GalviLia.FileIO.Readers.ReadXY(FilePath);
                    break;
                case ReaderType.rtDWF:
                    if (QuataRel.LConfiguration.HasFeature("Geo"))
                        fileReader = new ReadDWF(FilePath);
                    break;
                case ReaderType.rtGCode:
                    if (QuataRel.LConfiguration.HasFeature("NCSim"))
                        fileReader = new ReadGCode(FilePath, true);
                    break;
                case ReaderType.rtNCProsim:
                    if (QuataRel.LConfiguration.HasFeature("NCSim"))
                        fileReader = new GalviLia.FileIO.Readers.ReadNC(FilePath);
                    break;
                case ReaderType.rtLUF:
                    if (QuataRel.LConfiguration.HasFeature("Import3D"))
                        fileReader = new GalviLia.FileIO.Readers.ReadLUF(FilePath);
                    break;
            }

            return fileReader;
        }

        public WriteFileAsync GetWriter(devDept.Eyeshot.Environment Model, string FilePath, WriterType writerType = WriterType.wtDefault)
        {
            WriteFileAsync fileWriter = null;

            // Gives the extension without its dot, in the case it was written. It only matters
            // when writerType is wtDefault.
            string Ext = Path.GetExtension(FilePath).TrimStart('.');

            if (writerType != WriterType.wtDefault)
            {
                fileWriter = GetWriterByWriterType(Model, FilePath, writerType);
            }
            else if (extensionManager.IsCAD(Ext))
            {
                // Categories are tested in this order: CAD, DSTV, Geo, SVG, then PDF or vector.
                // The first hit wins, and no match returns null. wtPDF_3D is reachable only by
                // passing it explicitly.
                fileWriter = GetWriterByWriterType(Model, FilePath, WriterType.wtCAD);
            }
            else if (extensionManager.IsDSTV(Ext))
            {
                fileWriter = GetWriterByWriterType(Model, FilePath, WriterType.wtDSTV);
            }
            else if (extensionManager.IsGeo(Ext))
            {
                fileWriter = GetWriterByWriterType(Model, FilePath, WriterType.wtGEO);
            }
            else if (extensionManager.IsSvg(Ext))
            {
                fileWriter = GetWriterByWriterType(Model, FilePath, WriterType.wtSVG);
            }
            else if (extensionManager.IsPDF(Ext) || extensionManager.IsVectorGfx(Ext))
            {
                // Vector extensions are written with the 2D PDF writer as well.
                fileWriter = GetWriterByWriterType(Model, FilePath, WriterType.wtPDF);
            }

            return fileWriter;
        }

        public WriteFileAsync GetWriterByWriterType(devDept.Eyeshot.Environment Model, string FilePath, WriterType readerType = WriterType.wtDefault)
        {
            WriteFileAsync fileWriter = null;

            // readerType holds the writer type. wtDefault, wtCAD and any unlisted value fall to
            // the Autodesk writer.
            switch (readerType)
            {
                case WriterType.wtDefault:
                case WriterType.wtCAD:
                default:
                    devDept.Eyeshot.Translators.WriteAutodeskParams WAParams;
                    // A Drawings environment gets the overload taking the drawing with false and
                    // 1. Any other environment is cast to Model for the plain overload. ACI colors
                    // are switched on in both cases.
                    if (Model is devDept.Eyeshot.Drawings)
                    {
                        WAParams = new devDept.Eyeshot.Translators.WriteAutodeskParams(Model as devDept.Eyeshot.Drawings, false, 1);
                    }
                    else
                    {
                        WAParams = new devDept.Eyeshot.Translators.WriteAutodeskParams(Model as devDept.Eyeshot.Model);
                    }
                    WAParams.AciColors = true;
                    fileWriter = new GalviLia.FileIO.Writers.PFWriteAutodesk(WAParams, FilePath);
                    break;
                case WriterType.wtGEO:
                    if (QuataRel.LConfiguration.HasFeature("Geo"))
                        fileWriter = new GalviLia.FileIO.Writers.WriteGEO(new GalviLia.FileIO.Writers.WriteGeoParams(Model, false), FilePath);
                    break;
                case WriterType.wtDSTV:
                    if (QuataRel.LConfiguration.HasFeature("Geo"))
                        fileWriter = new GalviLia.FileIO.Writers.WriteDSTV(new WriteParams(Model, false), FilePath);
                    break;
                case WriterType.wtPDF_3D:
                    // Needs both the Geo feature and a Model environment, so a Drawings
                    // environment gets null.
                    if (QuataRel.LConfiguration.HasFeature("Geo") && Model is devDept.Eyeshot.Model)
                        fileWriter = new Write3DPDF(new Write3DPdfParams(Model as devDept.Eyeshot.Model), FilePath);
                    break;
                case WriterType.wtPDF:
                    // wtPDF and wtSVG are not gated by any feature.
                    fileWriter = new GalviLia.FileIO.Writers.WritePDF_2D(new WriteParams(Model, false), FilePath);
                    break;
                case WriterType.wtSVG:
                    fileWriter = new GalviLia.FileIO.Writers.WriteSVG(new WriteParams(Model, false), FilePath);
                    break;
            }

            return fileWriter;
        }
    }
}
