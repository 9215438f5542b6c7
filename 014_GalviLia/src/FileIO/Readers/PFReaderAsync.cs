/*
 * Base class for background file readers that collect entities into a working list and publish
 * them when the read finishes. The constructor loads drawing styles, the colour configuration and
 * progress captions from the default settings. DoWork prepares the collections and hands control
 * to the subclass's PFDoWork, which fills the list through the AddEntity and AddEntities helpers
 * and reports through ReadProgess. DoWork then renames text styles so that no name holds a comma,
 * closes the stream and copies the list into Entities unless the work result is false. The working
 * list and CurrentWorker are set only while DoWork runs, so the helpers and progress reporting
 * work only inside PFDoWork.
 */
using devDept.Eyeshot.Entities;
using GalviLia.CADSettings;
using IxreZa;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using ACADColorMgr;
using UnfoldFileFormat.Texts.Informations;
using devDept.Eyeshot;
using System.Drawing;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Diagnostics;

using log4net.Config;
using System.Reflection;
using log4net;
using Region = devDept.Eyeshot.Entities.Region;

namespace GalviLia.FileIO.Readers
{
    public abstract class PFReaderAsync : devDept.Eyeshot.Translators.ReadFileAsyncWithDrawings, ISettingsContainer
    {
        /// <summary>
        /// Create a logger for use in this class
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        protected List<DrawingStyle> Styles;
        protected ColorManager ColorMgr;
        protected int EntMaxIndex;

        public PFReaderAsync(string FilePath) : base(FilePath)
        {
            logger.Debug("Init Drawing Styles");
            Styles = IxreZa.IxreZa.DefaultSettings.DrawingStyles;
            logger.Debug("Init ACAD color manager");
            ColorMgr = new ColorManager();
            // The colour configuration is read from a file in the install folder, and it is loaded
            // before the manager is handed to ReaderInfoTextManager below.
            ColorMgr.LoadConfiguration(Path.Combine(IxreZa.IxreZa.DefaultSettings.PFInstallPath, "ACADColors.cfg"));
            logger.Debug("Init ReaderInfoTextManager");
            ReaderInfoTextManager.Initialize(ColorMgr, IxreZa.IxreZa.DefaultSettings);

            // Progress captions are looked up once here and shown by ReadProgess at each stage of
            // the read.
            PreparingFileText = IxreZa.IxreZa.DefaultSettings.GetText(854);
            SettingviewText = IxreZa.IxreZa.DefaultSettings.GetText(4553);
            ParsingFileText = IxreZa.IxreZa.DefaultSettings.GetText(4554);
            LoadingEntitiesText = IxreZa.IxreZa.DefaultSettings.GetText(4555);
        }
        /// <summary>
        /// define the supported linear units
        /// </summary>
        public override devDept.Geometry.supportedLinearUnitsType SupportedLinearUnitsType
        {
            get
            {
                // every supported linear unit flag
                return (devDept.Geometry.supportedLinearUnitsType)0x1FFFFF;
            }
        }

        /// <summary>
        /// Working list filled during PFDoWork; Initialize creates it and DoWork sets it back to
        /// null at the end, so adding entities outside that window throws.
        /// </summary>
        protected List<Entity> ReadEntities
        {
            get;
            set;
        }

        public PFCADSettings CADSettings
        {
            get;
            set;
        }

        /// <summary>
        /// Each table collection is created only when it is null, so any collection already
        /// assigned is kept and added to; the entity list is always replaced with a fresh empty
        /// one.
        /// </summary>
        protected virtual void Initialize()
        {
            logger.Debug("Initialize Enter");
            if (LineTypes == null)
                LineTypes = new LineTypeKeyedCollection();
            if (TextStyles == null)
                TextStyles = new TextStyleKeyedCollection();
            if (Layers == null)
                Layers = new LayerKeyedCollection();
            if (Blocks == null)
                Blocks = new BlockKeyedCollection();

            ReadEntities = new List<Entity>();
            logger.Debug("Initialize Exit");
        }

        protected override void DoWork(System.ComponentModel.BackgroundWorker worker, System.ComponentModel.DoWorkEventArgs doWorkEventArgs)
        {
            logger.Debug("File reader DoWork Enter");
            ReadProgess(0, PreparingFileText);

            // Stored so that ReadProgess can report through this worker while PFDoWork runs; it is
            // cleared again once the read ends.
            CurrentWorker = worker;
            Initialize();
            logger.Debug("File reader Read start");
            PFDoWork(worker, doWorkEventArgs);
            // Runs while ReadEntities still holds the read entities, so their style names are
            // rewritten before they are copied to Entities.
            FilterTextStylesNames();
            try
            {
                // Errors from closing are swallowed so that the result check and the entity
                // transfer below still run.
                if (Stream != null)
                {
                    Stream.Close();
                }
            }
            catch
            { }

            // Only an explicit boolean false counts as failure; a null or non-boolean result is
            // treated as success and the entities are published, while on failure Entities keeps
            // whatever it held before.
            if (doWorkEventArgs != null && doWorkEventArgs.Result is bool && (bool)doWorkEventArgs.Result == false)
            {
                logger.Warn(string.Format("Reader failed for file:{0}",FileName));
                // The translation was aborted
            }
            else
            {
                logger.Debug("File reader get entities");
                Entities = ReadEntities.ToArray();
            }
            ReadEntities = null;
            this.ReadProgess(100, "Loaded", true);
            CurrentWorker = null;
            logger.Debug("File reader DoWork Exit");
        }

        /// <summary>
        /// Builds separate old-to-new name maps for model and drawing text styles, then points
        /// every Text in the blocks, entities, working list and drawing blocks at the new name.
        /// Each Text's style must be in the matching collection, because the maps are indexed
        /// directly.
        /// </summary>
        protected virtual void FilterTextStylesNames()
        {
            // Textstyles should not contains , in name to allow sorting/filtering of text entities
            // Fix Blocks Text style name 
            Dictionary<string, string> ModelTSCorrespondance = new Dictionary<string, string>();
            Dictionary<string, string> DrawingsTSCorrespondance = new Dictionary<string, string>();

            if (TextStyles != null)
                foreach (var item in TextStyles.ToList())
                {
                    FilterTSName(item, TextStyles, ref ModelTSCorrespondance);
                }
            if (DrawingsTextStyles != null)
                foreach (var item in DrawingsTextStyles.ToList())
                {
                    FilterTSName(item, DrawingsTextStyles, ref DrawingsTSCorrespondance);
                }

            if (Blocks != null)
                foreach (var item in Blocks)
                {
                    foreach (var ent in item.Entities.Where(x => x is Text).Select(x => x as Text))
                        ent.StyleName = ModelTSCorrespondance[ent.StyleName];
                }
            if (Entities != null)
                foreach (var ent in Entities.Where(x => x is Text).Select(x => x as Text))
                    ent.StyleName = ModelTSCorrespondance[ent.StyleName];
            if (ReadEntities != null)
                foreach (var ent in ReadEntities.Where(x => x is Text).Select(x => x as Text))
                    ent.StyleName = ModelTSCorrespondance[ent.StyleName];
            if (DrawingsBlocks != null)
                foreach (var item in DrawingsBlocks)
                {
                    foreach (var ent in item.Entities.Where(x => x is Text).Select(x => x as Text))
                        ent.StyleName = DrawingsTSCorrespondance[ent.StyleName];
                }
        }

        /// <summary>
        /// Replaces commas with underscores and, while the result is already a value in the map,
        /// appends _1, _2 and so on. For example a style named A,B becomes A_B, and a later style
        /// already named A_B then finds A_B taken and becomes A_B_1. A name already in the map is
        /// left alone.
        /// </summary>
        protected virtual void FilterTSName(TextStyle ts, TextStyleKeyedCollection TSList, ref Dictionary<string, string> TSCorresp)
        {
            var Nname = ts.Name.Replace(',', '_');
            string TsName = Nname;

            if (!TSCorresp.ContainsKey(ts.Name))
            {
                int i = 0;
                while (TSCorresp.ContainsValue(TsName))
                {
                    i++;
                    TsName = Nname + "_" + i.ToString();
                }
                TSCorresp.Add(ts.Name, TsName);
                if (TsName != ts.Name)
                {
                    // Removed and re-added so that the keyed collection indexes the style under
                    // its new name.
                    TSList.Remove(ts.Name);
                    ts.Name = TsName;
                    TSList.Add(ts);
                }
            }
        }

        /// <summary>
        /// Ignores a null entity or an empty layer name. A missing layer is created with the given
        /// colour, while an existing layer keeps its own colour; the entity shows the given colour
        /// itself because its colour method is byEntity.
        /// </summary>
        public void AddEntity(Entity ent, string LayerName, Color color)
        {
            if (ent == null || String.IsNullOrEmpty(LayerName))
                return;
            if (!Layers.Contains(LayerName))
            {
                Layer layer = new Layer(LayerName, color);
                this.Layers.Add(layer);
            }
            ent.LayerName = LayerName;
            ent.ColorMethod = colorMethodType.byEntity;
            ent.Color = color;
            this.ReadEntities.Add(ent);
        }

        /// <summary>
        /// Unlike the coloured overload, this one does not check the layer name for empty, and it
        /// leaves the entity's colour settings as they are.
        /// </summary>
        public void AddEntity(Entity ent, string LayerName)
        {
            if (ent == null)
                return;
            if (!Layers.Contains(LayerName))
            {
                Layer layer = new Layer(LayerName);
                this.Layers.Add(layer);
            }
            ent.LayerName = LayerName;
            this.ReadEntities.Add(ent);
        }

        /// <summary>
        /// Colours the entity directly and leaves its layer unchanged.
        /// </summary>
        public void AddEntity(Entity ent, Color color)
        {
            if (ent == null)
                return;
            ent.ColorMethod = colorMethodType.byEntity;
            ent.Color = color;
            this.ReadEntities.Add(ent);
        }

        public void AddEntity(Entity ent)
        {
            if (ent == null)
                return;

            this.ReadEntities.Add(ent);
        }

        /// <summary>
        /// A Region is not added itself; each contour that is an Entity is added with the region's
        /// layer and colour, so a region with an empty layer name adds nothing. Any other entity is
        /// added as it is.
        /// </summary>
        public void AddEntities(IEnumerable<Entity> inputEntities)
        {
            foreach (var ent in inputEntities)
            {
                if (ent is Region)
                {
                    var reg = ent as Region;
                    foreach (var crv in reg.ContourList)
                    {
                        if (crv is Entity)
                        {
                            AddEntity(crv as Entity, reg.LayerName, reg.Color);
                        }
                    }
                }
                else
                {
                    ReadEntities.Add(ent);
                }
            }
        }

        /// <summary>
        /// Reports only while a worker is set; the percentage is truncated to an int on a scale of
        /// 100.
        /// </summary>
        protected void ReadProgess(double Percent, string Text, bool Forceupdate = false)
        {
            if (CurrentWorker != null)
                UpdateProgress((int)Percent, 100, Text, CurrentWorker, Forceupdate);
        }

        protected abstract void PFDoWork(System.ComponentModel.BackgroundWorker worker, System.ComponentModel.DoWorkEventArgs doWorkEventArgs);

        public string PreparingFileText { get; set; }

        public string SettingviewText { get; set; }

        public string ParsingFileText { get; set; }

        public string LoadingEntitiesText { get; set; }

        protected BackgroundWorker CurrentWorker;
    }
}
