/*
 * Reads a 3D file by running an external viewer program that exports it to a drawing file and
 * leaves that file's path in a registry value. The drawing is then loaded with PFReadAutodesk, and
 * its tables and entities are merged into this reader. PFDoWork sets the work result to false when
 * nothing is loaded, so the base DoWork publishes no entities.
 */
using System.Collections.Generic;
using System.Diagnostics;
using IxreZa;
using System.ComponentModel;
using GalviLia.CADSettings;
using Common.RegistryManager;
using System.IO;
using System.Reflection;
using log4net;

namespace GalviLia.FileIO.Readers
{
    public class Read3D : PFReaderAsync
    {
        /// <summary>
        /// Create a logger for use in this class
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public Read3D(string FilePath) : base(FilePath)
        {
            logger.Info(string.Format("Create new 3D reader for {0}", FilePath));
        }

        protected override void PFDoWork(System.ComponentModel.BackgroundWorker worker, System.ComponentModel.DoWorkEventArgs doWorkEventArgs)
        {
            logger.Debug(string.Format("PFDoWork Read 3D file:{0}", FileName));
            doWorkEventArgs.Result = true;
            if(!Load3DWithViewer(FileName))
            {
                doWorkEventArgs.Result = false;
            }
            logger.Debug("PFDoWork Exit");
        }

        private bool Load3DWithViewer(string FilePath)
        {
            logger.Debug("Load3DWithViewer Enter");
            bool retvalue = false;
            var exePath = Path.Combine(IxreZa.IxreZa.DefaultSettings.PFInstallPath, "PowerNesting\\GalvaLia_Viewer.exe");
            string md_file = "";
            string cmdname = "Galvalia2014";
            // The export path value is emptied before launch, so a path left by an earlier run is
            // not read back if the viewer exports nothing.
            RegistryMgr.SaveRegistryStrValue(Path.Combine("HKEY_CURRENT_USER\\Software\\VB and VBA Program Settings\\", "GalvaliaViewer\\Settings"), "ExportFile", md_file, false);
            string arg = "";
            // The file path is passed in quotes and only when the file exists; otherwise the
            // viewer starts with the command name alone.
            if (File.Exists(FilePath))
                arg = " \"" + FilePath + "\"";
            ProcessStartInfo startInfo = new ProcessStartInfo(exePath, cmdname + arg);
            Process myProcess = new Process();
            myProcess.StartInfo = startInfo;
            using (myProcess)
            {
                ReadProgess(20, SettingviewText);
                if (myProcess.Start())
                {
                    // Blocks the worker thread until the viewer closes, because the export path is
                    // read only after that.
                    myProcess.WaitForExit();
                }
            }
            ReadProgess(50, ParsingFileText);

            md_file = RegistryMgr.GetRegistryStrValue(Path.Combine("HKEY_CURRENT_USER\\Software\\VB and VBA Program Settings\\", "GalvaliaViewer\\Settings"), "ExportFile", "", false);
            if (File.Exists(md_file))
            {
                // Every skip option is turned off and Simplify is disabled, and the nested reader
                // runs synchronously on this thread with this reader's CAD settings.
                devDept.Eyeshot.Translators.ReadAutodesk reader = new PFReadAutodesk(md_file, null, false) { CADSettings = this.CADSettings };
                reader.SkipLayouts = false;
                reader.SkipOleObjects = false;
                reader.SkipProxies = false;
                reader.SkipExternalReferences = false;
                reader.Simplify = false;
                reader.DoWork();

                ReadProgess(75, LoadingEntitiesText);
                bool isReaderLoaded = false;
                if (reader.Blocks != null && reader.Entities != null)
                {
                    // The read counts as loaded when the drawing has any block or any top-level
                    // entity, and only then are its line types, layers, text styles, blocks and
                    // entities copied in. Otherwise, or when the export file is missing, false is
                    // returned.
                    if (reader.Blocks.Count > 0 || reader.Entities.Length > 0)
                    {
                        isReaderLoaded = true;
                        LineTypes.AddRange(reader.LineTypes);
                        Layers.AddRange(reader.Layers);
                        TextStyles.AddRange(reader.TextStyles);
                        Blocks.AddRange(reader.Blocks);

                        ReadEntities.AddRange(reader.Entities);
                    }
                }
                retvalue = isReaderLoaded;
                reader = null;
            }
            return retvalue;
        }
    }
}
