/*
 * Imports a vector drawing (PDF, AI, EPS or PS) into the reader's shared collections of line
 * types, layers, text styles, blocks and entities, on the background worker that PFReaderAsync
 * supplies. PFDoWork chooses one of three paths. PDF and AI files are parsed in-process with
 * ReadPDF. Other extensions are converted to DXF by the external pstoedit program and then read
 * with PFReadAutodesk. When the image flag is set, or when a vector path finds no geometry, the
 * file is shown in its associated viewer and the clipboard image becomes a background picture
 * through ReadBitmap. An optional readerObserver lets the user pick a page, and a selected page of
 * zero or less means every page.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using IxreZa;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using log4net;
using System.Drawing;

namespace GalviLia.FileIO.Readers
{
    public class ReadAdobeVectorGraphics : PFReaderAsync
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// When true, PFDoWork skips vector parsing entirely and goes straight to the
        /// clipboard-capture path.
        /// </summary>
        private bool _OpenPDFAsImage;
        /// <summary>
        /// Optional. When null, no page prompt appears and page 1 is used. When set, it gets
        /// LoadDocument first, and ChoosePage is called only for documents with more than one page.
        /// </summary>
        public IVectorReaderObserver readerObserver { get; set; }

        public ReadAdobeVectorGraphics(string FilePath, bool OpenPDFAsImage = false) : base(FilePath)
        {
            logger.Info(string.Format("Create new 3D reader for {0}, as image = {1}", FilePath, OpenPDFAsImage));
            _OpenPDFAsImage = OpenPDFAsImage;
        }

        protected override void PFDoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            logger.Debug("Vector reader PFDoWork Enter");

            // Result starts true, and only a loader that returns false clears it.
            doWorkEventArgs.Result = true;

            if (_OpenPDFAsImage)
            {
                logger.Info("Open file as bitmap");
                if (!OpenVectorFileAsBitmap(FileName))
                {
                    doWorkEventArgs.Result = false;
                }
            }
            else
            {
                // The extension is upper-cased before the test, so "plan.pdf" and "PLAN.PDF" both
                // take the ReadPDF path. A file with no extension gives "" and falls through to
                // LoadVectorGraphics.
                string ext = Path.GetExtension(FileName).ToUpper();

                if (ext == ".PDF" || ext == ".AI")
                {
                    if (!LoadWithPDFRead(FileName))
                    {
                        doWorkEventArgs.Result = false;
                    }
                }
                else
                {
                    if (!LoadVectorGraphics(FileName))
                    {
                        doWorkEventArgs.Result = false;
                    }
                }
            }
            logger.Debug("Vector reader PFDoWork Exit");
        }

        /// <summary>
        /// Only the four PostScript-family extensions listed below do any work here; for any other
        /// extension the collections stay untouched. The source is copied to a temporary name in
        /// the all-users documents folder, converted there, and the resulting DXF is copied back
        /// beside the source before it is read.
        /// </summary>
        private bool LoadVectorGraphics(string InputFilePath)
        {
            logger.Debug(string.Format("LoadVectorGraphics {0} Enter", InputFilePath));
            bool res = false;
            if (!File.Exists(InputFilePath))
            {
                return res;
            }

            string OutputFileName = Path.GetFileNameWithoutExtension(InputFilePath);
            string folder = Path.GetDirectoryName(InputFilePath);
            string ext = Path.GetExtension(InputFilePath).TrimStart('.');
            string SourceFileType = ext.ToUpper().TrimStart('.');

            if (!string.IsNullOrEmpty(ext))
            {
                if (SourceFileType == "PDF" || SourceFileType == "EPS" || SourceFileType == "PS" || SourceFileType == "AI")
                {
                    // Final DXF name beside the source: C:\d\plan.eps gives C:\d\plan-EPS.DXF. The
                    // all-pages branch replaces this with the page-1 file name.
                    string ConverterOutFile = Path.Combine(folder, OutputFileName + "-" + ext.ToUpper() + ".DXF");
                    #region first convert using pstoedit with autodesk dxf output
                    string InFilePath = string.Empty;
                    string OutFilePath = string.Empty;
                    // The tick count gives the temporary input and output files a fresh suffix on
                    // each call, for example InPDF_<ticks>.eps and OutDXF_<ticks>-eps.DXF. Any
                    // leftover files with those names are deleted before the copy.
                    string sEx = System.DateTime.Now.Ticks.ToString();
                    InFilePath = Path.Combine(IxreZa.IxreZa.DefaultSettings.PFAllUsersDocsPath, "InPDF_" + sEx + "." + ext.ToLower());
                    OutFilePath = Path.Combine(IxreZa.IxreZa.DefaultSettings.PFAllUsersDocsPath, "OutDXF_" + sEx + "-"
                        + ext.ToLower() + ".DXF");

                    if (System.IO.File.Exists(InFilePath))
                    {
                        File.Delete(InFilePath);
                    }
                    if (System.IO.File.Exists(OutFilePath))
                    {
                        File.Delete(OutFilePath);
                    }
                    File.Copy(InputFilePath, InFilePath);

                    // These defaults stand for "page 1 of a one-page document" and stay in effect
                    // when there is no observer or the document has a single page.
                    int SelectedPage = 1;
                    int PageCount = 1;
                    if (readerObserver != null)
                    {
                        logger.Debug("Select pages to convert");
                        readerObserver.LoadDocument(InputFilePath);
                        // PageCount is taken from the observer only in this branch. A one-page
                        // document therefore keeps PageCount = 1 and SelectedPage = 1.
                        if (readerObserver.PageCount > 1)
                        {
                            readerObserver.ChoosePage();
                            SelectedPage = readerObserver.SelectedPage;
                            PageCount = readerObserver.PageCount;
                        }
                        logger.Debug(string.Format("Selected page = {0}", SelectedPage));
                    }

                    // pstoedit.exe is launched by bare name, with this install subfolder as its
                    // working directory.
                    string converterpath = Path.Combine(IxreZa.IxreZa.DefaultSettings.PFInstallPath, "pstoedit");

                    if (SelectedPage <= 0)
                    {
                        logger.Debug("Convert all document pages");
                        string finalFile;
                        double stepPerc = 1;
                        // The page loop spreads progress over 0 to 50. With 4 pages the step is
                        // 12.5, so the pages report 12.5, 25, 37.5 and 50.
                        if (PageCount > 0)
                        {
                            stepPerc = 50.0 / PageCount;
                        }
                        for (int i = 1; i <= PageCount; i++)
                        {
                            ReadProgess(i * stepPerc, string.Format("{0} {1} {2}/{3}", PreparingFileText, IxreZa.IxreZa.DefaultSettings.GetText(2851), i, PageCount));
                            finalFile = Path.Combine(folder, OutputFileName + "-" + ext.ToLower() + "-P" + i + ".DXF");
                            OutFilePath = Path.Combine(IxreZa.IxreZa.DefaultSettings.PFAllUsersDocsPath, "OutDXF_" + sEx + "-"
                                + ext.ToLower() + "-P" + i + ".DXF");
                            // Only the page-1 DXF is read back as geometry later. The DXF files
                            // for the other pages stay on disk beside the source.
                            if (i == 1)
                            {
                                ConverterOutFile = finalFile;
                            }
                            // Both paths are wrapped in quotes so that folders containing spaces
                            // reach the converter as single arguments.
                            string sArg = "-f dxf:-mm -page " + i + " -adt \""
                                + InFilePath + "\" \"" + OutFilePath + "\"";
                            ProcessStartInfo myProcessInfo = new ProcessStartInfo("pstoedit.exe", sArg);
                            myProcessInfo.WorkingDirectory = converterpath;
                            myProcessInfo.WindowStyle = ProcessWindowStyle.Hidden;
                            using (Process ExeProcess = new Process() { StartInfo = myProcessInfo })
                            {
                                if (ExeProcess.Start())
                                {
                                    // Each conversion gets up to 20 seconds. A converter still
                                    // running after that is killed, and if it left no output file,
                                    // the copy below is skipped for that page.
                                    ExeProcess.WaitForExit(20000);

                                    if (!ExeProcess.HasExited)
                                    {
                                        ExeProcess.Kill();
                                    }
                                }
                            }
                            //copy to final destination
                            if (File.Exists(OutFilePath))
                            {
                                // A DXF left from an earlier import under the same page name is
                                // replaced.
                                if (File.Exists(finalFile))
                                {
                                    File.Delete(finalFile);
                                }
                                File.Copy(OutFilePath, finalFile);
                                File.Delete(OutFilePath);
                            }
                        }
                        // The temporary input is removed only after every page has been converted,
                        // because each pstoedit run reads it again.
                        File.Delete(InFilePath);
                    }
                    else
                    {
                        logger.Debug(string.Format("Convert page #{0}", SelectedPage));
                        ReadProgess(20, string.Format("{0} {1} {2}", PreparingFileText, IxreZa.IxreZa.DefaultSettings.GetText(2851), SelectedPage));

                        string sArg = "-f dxf:-mm -page " + SelectedPage + " -adt \""
                            + InFilePath + "\" \"" + OutFilePath + "\"";
                        ProcessStartInfo myProcessInfo = new ProcessStartInfo("pstoedit.exe", sArg);
                        myProcessInfo.WorkingDirectory = converterpath;
                        myProcessInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        using (Process ExeProcess = new Process() { StartInfo = myProcessInfo })
                        {
                            if (ExeProcess.Start())
                            {
                                ExeProcess.WaitForExit(20000);

                                if (!ExeProcess.HasExited)
                                {
                                    ExeProcess.Kill();
                                }
                            }
                        }
                        //copy to final destination
                        if (File.Exists(OutFilePath))
                        {
                            // Any previous output with the same final name is overwritten, and
                            // both temporary files are removed only after the copy succeeds.
                            if (File.Exists(ConverterOutFile))
                            {
                                File.Delete(ConverterOutFile);
                            }
                            File.Copy(OutFilePath, ConverterOutFile);

                            if (File.Exists(InFilePath))
                            {
                                File.Delete(InFilePath);
                            }
                            if (File.Exists(OutFilePath))
                            {
                                File.Delete(OutFilePath);
                            }
                        }
                    }
                    #endregion

                    // The second half of the progress range, 50 to 100, covers reading the DXF
                    // back.
                    ReadProgess(50, ParsingFileText);

                    if (File.Exists(ConverterOutFile))
                    {
                        logger.Debug(string.Format("Load geometry from {0}", ConverterOutFile));
                        // Every Skip flag and Simplify are switched off so that layouts, OLE
                        // objects, proxies and external references are all read. DoWork runs
                        // synchronously on this worker.
                        ReadAutodesk dxfReader = new PFReadAutodesk(ConverterOutFile, null, false)
                        {
                            CADSettings = CADSettings
                        };
                        dxfReader.SkipLayouts = false;
                        dxfReader.SkipOleObjects = false;
                        dxfReader.SkipProxies = false;
                        dxfReader.SkipExternalReferences = false;
                        dxfReader.Simplify = false;
                        dxfReader.DoWork();

                        ReadProgess(75, LoadingEntitiesText);
                        // The DXF counts as having geometry if it holds at least one block or at
                        // least one entity. Its tables are then appended to this reader's
                        // collections.
                        if (dxfReader.Blocks != null && dxfReader.Entities != null)
                        {
                            if (dxfReader.Blocks.Count > 0 || dxfReader.Entities.Length > 0)
                            {
                                res = true;
                                LineTypes.AddRange(dxfReader.LineTypes);
                                Layers.AddRange(dxfReader.Layers);
                                TextStyles.AddRange(dxfReader.TextStyles);
                                Blocks.AddRange(dxfReader.Blocks);
                                ReadEntities.AddRange(dxfReader.Entities);
                            }
                        }
                        dxfReader = null;
                    }


                    // This falls back to the clipboard picture when the converter produced no
                    // file, or produced a DXF with no blocks or entities.
                    if (!res)
                    {
                        logger.Warn("No geometry found, opening file as bitmap");
                        res = OpenVectorFileAsBitmap(InputFilePath);
                    }
                }
            }

            res = true;
            return res;
        }
        /// <summary>
        /// ReadPDF parses the whole document once, producing one entity list per page. All pages
        /// share a single set of layers, blocks and text styles, and only one page's entities are
        /// merged into this reader.
        /// </summary>
        private bool LoadWithPDFRead(string InputFilePath)
        {
            logger.Debug(string.Format("LoadWithPDFRead {0} Enter", InputFilePath));
            bool res = false;
            if (!File.Exists(InputFilePath))
            {
                return res;
            }

            // FileName is set first because ReadPDF below is built from FileName, not from the
            // parameter.
            this.FileName = InputFilePath;
            string OutputFileName = Path.GetFileNameWithoutExtension(InputFilePath);
            string folder = Path.GetDirectoryName(InputFilePath);
            string ext = Path.GetExtension(InputFilePath).TrimStart('.');
            string SourceFileType = ext.ToUpper().TrimStart('.');
            if (!string.IsNullOrEmpty(ext))
            {
                string ConverterOutFile = folder + OutputFileName + "-" + ext.ToUpper() + ".DXF";

                int SelectedPage = 1;
                int PageCount = 1;
                if (readerObserver != null)
                {
                    logger.Debug("Select pages to convert");
                    readerObserver.LoadDocument(InputFilePath);
                    if (readerObserver.PageCount > 1)
                    {
                        readerObserver.ChoosePage();
                        SelectedPage = readerObserver.SelectedPage;
                        PageCount = readerObserver.PageCount;
                    }
                    logger.Debug(string.Format("Selected page = {0}", SelectedPage));
                }


                ReadProgess(10, ParsingFileText);

                ReadPDF pdf = new ReadPDF(FileName);

                // The handler is attached only while DoWork runs, which maps ReadPDF's own 0 to
                // 100 progress into this reader's 10 to 50.
                pdf.ProgressChanged += ReadPDF_ProgressChanged;
                pdf.DoWork();
                pdf.ProgressChanged -= ReadPDF_ProgressChanged;

                ReadProgess(50, ParsingFileText);

                // In all-pages mode every page is written to <name>-<ext>-P<i>.DXF beside the
                // source. Only the first page with entities is merged. For example, if page 1 is
                // empty and pages 2 and 3 have content, page 2 is merged and page 3 is only
                // written to disk.
                if (SelectedPage <= 0)
                {
                    logger.Debug("Convert all document pages");
                    double stepPerc = 1;
                    if (PageCount > 0)
                    {
                        stepPerc = 50.0 / PageCount;
                    }
                    bool FirstLayerMerged = true;
                    for (int i = 1; i <= PageCount; i++)
                    {
                        ReadProgess(i * stepPerc, string.Format("{0} {1} {2}/{3}", PreparingFileText, IxreZa.IxreZa.DefaultSettings.GetText(2851), i, PageCount));
                        string PageFile = Path.Combine(folder, OutputFileName + "-" + ext.ToLower() + "-P" + i + ".DXF");
                        // pdf.Pages is zero-based, so the one-based page i reads index i - 1.
                        new WriteAutodesk(new WriteAutodeskParams(pdf.Pages[i - 1], pdf.Layers, pdf.Blocks, null, pdf.TextStyles), PageFile).DoWork();

                        if (FirstLayerMerged && pdf.Pages[i - 1].Count > 0)
                        {
                            Layers.AddRange(pdf.Layers);
                            TextStyles.AddRange(pdf.TextStyles);
                            Blocks.AddRange(pdf.Blocks);
                            AddEntities(pdf.Pages[i - 1]);
                            ConverterOutFile = PageFile;
                            FirstLayerMerged = false;
                            res = true;
                        }
                    }
                }
                else if (pdf.Pages[SelectedPage - 1].Count > 0)
                {
                    logger.Debug(string.Format("Convert page #{0}", SelectedPage));
                    ReadProgess(20, string.Format("{0} {1} {2}", PreparingFileText, IxreZa.IxreZa.DefaultSettings.GetText(2851), SelectedPage));

                    Layers.AddRange(pdf.Layers);
                    TextStyles.AddRange(pdf.TextStyles);
                    Blocks.AddRange(pdf.Blocks);
                    AddEntities(pdf.Pages[SelectedPage - 1]);

                    ConverterOutFile = ConverterOutFile;
                    res = true;
                }
                pdf = null;

                ReadProgess(100, ParsingFileText);

                if (!res)
                {
                    logger.Warn("No geometry found, opening file as bitmap");
                    res = OpenVectorFileAsBitmap(InputFilePath);
                }
            }

            res = true;
            return res;
        }
        private void ReadPDF_ProgressChanged(object sender, devDept.Eyeshot.ProgressChangedEventArgs e)
        {
            // This maps ReadPDF's progress onto the 10 to 50 band: 0 gives 10, 50 gives 30 and 100
            // gives 50.
            ReadProgess(10 + (e.Progress * 40) / 100, e.Text);
        }

        /// <summary>
        /// Opens the file in its associated viewer and waits for it to close. Whatever image the
        /// user left on the clipboard becomes the background picture. Returns true only
        /// when a picture is added.
        /// </summary>
        private bool OpenVectorFileAsBitmap(string FilePath)
        {
            logger.Debug(string.Format("OpenVectorFileAsBitmap {0} Enter", FilePath));
            bool res = false;
            ReadProgess(20, SettingviewText);
            logger.Debug("Start image capture");
            // This blocks until the viewer process exits, which gives the user time to copy an
            // image of the drawing to the clipboard.
            ShowVectorFile(FilePath, true);
            ReadProgess(40, SettingviewText, true);
            logger.Debug("Get image from clipboard");
            BitmapSource clipboardImageSource = null;
            Exception thex = null;
            System.Drawing.Bitmap bmp = null;
            // The WPF Clipboard must be used from a single-threaded apartment thread, and the
            // background worker's pool thread is not one. A dedicated STA thread is therefore
            // started and joined, so this method waits for the read.
            Thread t = new Thread(() =>
            {
                try
                {
                    clipboardImageSource = Clipboard.GetImage();
                    if (clipboardImageSource != null)
                    {
                        // Conversion to a GDI+ Bitmap happens on the same STA thread that read the
                        // clipboard image.
                        bmp = BitmapFromSource(clipboardImageSource);
                    }
                }
                catch (Exception ex)
                {
                    thex = ex;
                }
            });

            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            t.Join();

            ReadProgess(50, ParsingFileText);

            if (bmp != null)
            {
                logger.Debug("Load bitmap as background picture");
                // A separate ReadBitmap builds the picture. Its public LoadBackground overload
                // initializes it and adds one Picture on its background layer, and those results
                // are then copied into this reader.
                ReadBitmap reader = new ReadBitmap(FilePath);
                reader.LoadBackground(bmp);
                ReadProgess(75, LoadingEntitiesText);
                LineTypes.AddRange(reader.LineTypes);
                Layers.AddRange(reader.Layers);
                TextStyles.AddRange(reader.TextStyles);
                Blocks.AddRange(reader.Blocks);
                ReadEntities.AddRange(reader.Entities);
                res = true;
                return res;
            }
            else
            {
                logger.Warn("Image not found");
            }
            return res;
        }
        /// <summary>
        /// The WPF image is encoded as a BMP frame into memory and loaded into a
        /// System.Drawing.Bitmap, the type that ReadBitmap.LoadBackground accepts.
        /// </summary>
        private Bitmap BitmapFromSource(BitmapSource bitmapsource)
        {
            logger.Debug("Get btimap from bitmapsource");
            Bitmap bitmap;
            using (MemoryStream outStream = new MemoryStream())
            {
                BmpBitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapsource));
                enc.Save(outStream);
                bitmap = new System.Drawing.Bitmap(outStream);
            }
            return bitmap;
        }
        /// <summary>
        /// The file is opened with the shell "OPEN" verb, so the associated application shows it. A
        /// missing file returns without starting anything. With WaitForExit set, the caller blocks
        /// until that application closes.
        /// </summary>
        public void ShowVectorFile(string FilePath, bool WaitForExit = false)
        {
            logger.Debug("Show vector file");
            ProcessStartInfo pt = new ProcessStartInfo(FilePath);
            pt.Verb = "OPEN";
            if (!System.IO.File.Exists(FilePath))
                return;

            using (Process ExeProcess = new Process() { StartInfo = pt })
            {
                // The non-short-circuit & makes Start run even when WaitForExit is false.
                if (ExeProcess.Start() & WaitForExit)
                { ExeProcess.WaitForExit(); }
            }
        }
    }
}
