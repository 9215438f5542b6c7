using IxreZa;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using QuataRel;
using Eyeshot = devDept.Eyeshot;
using System.IO;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Reflection;
using log4net;
using Color = System.Drawing.Color;

namespace GalviLia.FileIO.Readers
{
    /// <summary>
    /// ReadWithPFArtist is a reader for --object-- wrapper(...) . It allows to call PFArtist through a process to
    /// open and convert specific format extension ( image extensions: gif, jpg, bmp, tiff, others vector extensions hpgl and wxy)
    /// to another geometry format structure (DWG)
    /// </summary>
    public class ReadWithPFArtist : PFReaderAsync
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public string LastFilePath { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="FilePath">Input file path</param>
        public ReadWithPFArtist(string FilePath) : base(FilePath)
        {
            logger.Info($"Create new PFArtist wrapper reader for {FilePath}");
        }

        /// <summary>
        /// Perform the PFArtist wrapper 
        /// </summary>
        /// <param name="worker"></param>
        /// <param name="doWorkEventArgs"></param>
        protected override void PFDoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            logger.Debug("PFArtist wrapper reader PFDoWork Enter");

            // Result is always set, so this reader requires non-null event args.
            doWorkEventArgs.Result = true;
            this.LastFilePath = "";
            // Without the "Lettering" feature pfart runs in demo mode and nothing is imported.
            if (!PFArtistLoadBitmap(this.FileName,!QuataRel.LConfiguration.HasFeature("Lettering")))
            {
                doWorkEventArgs.Result = false;
            }
            logger.Debug("PFArtitst wrapper reader PFDoWork Exit");
        }


        /// <summary>
        /// Run a command through a process to launch PFArtist
        /// IsDemo allow to use advanced feature if licence is valid
        /// </summary>
        /// <param name="FilePath"></param>
        /// <param name="IsDemo"></param>
        /// <returns></returns>
        private bool PFArtistLoadBitmap(string FilePath, bool IsDemo = true)
        {
            logger.Debug($"PFArtistLoadBitmap Enter for file:{FilePath}");

            bool res = false;
            // The default placeholder image is not passed on, so pfart starts with no input file.
            if (FilePath == Path.Combine(IxreZa.IxreZa.DefaultSettings.PFInstallPath, "SIM\\pointArret.gif")) FilePath = "";

            string cmd = "";
            if (IsDemo) cmd += " pfartdemo"; else cmd += " pfartv9";
            if (File.Exists(FilePath)) cmd += " \"" + FilePath + "\"";
            // Captured before launch so that only a result file written by this run is accepted.
            DateTime dStart = DateTime.Now;

            ProcessStartInfo pi = new ProcessStartInfo(Path.Combine(IxreZa.IxreZa.DefaultSettings.PFInstallPath, "pfart.exe"), cmd);
            pi.WorkingDirectory = IxreZa.IxreZa.DefaultSettings.PFTempUserPath;

            using (Process pf = new Process() { StartInfo = pi })
            {
                if (pf.Start())
                {
                    ReadProgess(20.0d, SettingviewText, false);
                    // Blocks until the user closes pfart; there is no timeout.
                    pf.WaitForExit();
                }
            }
            // Demo mode always reports failure, even after pfart ran.
            if (IsDemo) return res;

            string sFllInputName = IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "PFArt_Ret", "").Trim();

            ReadProgess(50.0d, ParsingFileText, false);
            // The output path comes from the settings entry PFArt_Ret; a stale file older than
            // dStart is ignored.
            if (File.Exists(sFllInputName) && File.GetLastWriteTime(sFllInputName) > dStart)
            {
                Eyeshot.Translators.ReadAutodesk read = new PFReadAutodesk(sFllInputName, null, false) { CADSettings = CADSettings };
                read.SkipLayouts = false;
                read.SkipOleObjects = false;
                read.SkipProxies = false;
                read.SkipExternalReferences = false;
                // All skip options are off so that layouts, OLE objects, proxies and xrefs from
                // the converted drawing are kept.
                read.Simplify = false;

                read.DoWork();

                ReadProgess(75.0d, LoadingEntitiesText, false);

                // *** Merge read entities with loaded entities
                bool bEntitiesFound = false;
                if (read.Blocks != null && read.Entities != null)
                {
                    if (read.Blocks.Count > 0 || read.Entities.Length > 0)
                    {
                        logger.Debug($"Get geometry entities");
                        bEntitiesFound = true;
                        // Tables are merged before the entities so that layer, style and block
                        // references resolve.
                        LineTypes.AddRange(read.LineTypes);
                        Layers.AddRange(read.Layers);
                        TextStyles.AddRange(read.TextStyles);
                        Blocks.AddRange(read.Blocks);

                        //we store converted entities
                        ReadEntities.AddRange(read.Entities);
                    }
                }

                res = bEntitiesFound;
                if ( res ) LastFilePath = sFllInputName;

                read = null;
            }

            logger.Debug($"PFArtistLoadBitmap Exit");
            return res;
        }
    }
}
