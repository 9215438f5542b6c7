/*
 * Abstract base for a file reader that runs on a BackgroundWorker and gathers Eyeshot entities
 * into a list before publishing them. The constructor loads drawing styles and the ACAD color
 * configuration from IxreZa.IxreZa.DefaultSettings, then reads the localized progress texts.
 * DoWork stores the worker, resets the collections through Initialize, and hands parsing to the
 * subclass's PFDoWork. PFDoWork fills ReadEntities through the AddEntity overloads. Afterwards the
 * list is published to Entities unless the result is an explicit false, and it is then dropped.
 */
using ACADColorMgr;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using ZalnoBex;
using IxreZa;
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using UnfoldFileFormat.Texts.Informations;
using devDept.Geometry;

namespace UnfoldFileFormat.Readers
{
    /// <summary>
    /// Classe de lecture LUF (Version 1)
    /// </summary>
    public abstract class LUFReaderAsync : ReadFileAsyncWithDrawings
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected List<DrawingStyle> Styles;
        protected ColorManager ColorMgr;
        protected int EntMaxIndex;
        /// <summary>
        /// Set only while DoWork runs, so ReadProgess does nothing outside it.
        /// </summary>
        protected BackgroundWorker CurrentWorker;

        /// <summary>
        /// Subclasses parse here and signal failure by setting doWorkEventArgs.Result to false.
        /// </summary>
        protected abstract void PFDoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs);

        //text display when widi_progress is initialized
        public string PreparingFileText { get; set; }
        public string SettingviewText { get; set; }
        public string ParsingFileText { get; set; }
        public string LoadingEntitiesText { get; set; }

        public LUFReaderAsync(string FilePath) : base(FilePath)
        {
            log.Debug("Init Drawing Styles");
            Styles = IxreZa.IxreZa.DefaultSettings.DrawingStyles;
            log.Debug("Init ACAD color manager");
            // The color manager is loaded before ReaderInfoTextManager.Initialize, which receives
            // it.
            ColorMgr = new ColorManager();
            ColorMgr.LoadConfiguration(Path.Combine(IxreZa.IxreZa.DefaultSettings.PFInstallPath, "ACADColors.cfg"));
            log.Debug("Init ReaderInfoTextManager");
            ReaderInfoTextManager.Initialize(ColorMgr, IxreZa.IxreZa.DefaultSettings);

            //Init progression translation
            PreparingFileText = IxreZa.IxreZa.DefaultSettings.GetText((int)TextPFIndex.TEXT_INDEX_PREPARE);
            SettingviewText = IxreZa.IxreZa.DefaultSettings.GetText((int)TextPFIndex.TEXT_INDEX_APPLYTOVIEW);
            ParsingFileText = IxreZa.IxreZa.DefaultSettings.GetText((int)TextPFIndex.TEXT_INDEX_PARSING);
            LoadingEntitiesText = IxreZa.IxreZa.DefaultSettings.GetText((int)TextPFIndex.TEXT_INDEX_LOAD);

        }

        public override supportedLinearUnitsType SupportedLinearUnitsType
        {
            get { return supportedLinearUnitsType.All; }
        }

        protected List<Entity> ReadEntities { get; set; }

        /// <summary>
        /// Init the eyeshot lists
        /// </summary>
        protected virtual void Initialize()
        {
            log.Debug("Initialize Enter");
            // Fresh collections mean a repeated DoWork does not carry over layers or entities from
            // an earlier read.
            LineTypes = new LineTypeKeyedCollection();
            TextStyles = new TextStyleKeyedCollection();
            Layers = new LayerKeyedCollection();
            Blocks = new BlockKeyedCollection();
            ReadEntities = new List<Entity>();
            log.Debug("Initialize Exit");
        }

        /// <summary>
        /// Initialise les listes
        /// lance la fonction de lecture des entités
        /// récupère les entités lues
        /// </summary>
        protected override void DoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            log.Debug("File reader DoWork Enter");

            ReadProgess(0, PreparingFileText);

            CurrentWorker = worker;
            Initialize();
            log.Debug("File reader Read start");
            PFDoWork(worker, doWorkEventArgs);

            // Only a boxed false counts as failure; a null or non-bool Result takes the success
            // branch and publishes whatever was added.
            if (doWorkEventArgs.Result is bool && (!(bool)doWorkEventArgs.Result))
            {
                log.Warn($"Reader failed for file:{FileName}");
            }
            else
            {
                log.Debug("File reader get entities");
                Entities = ReadEntities.ToArray();
            }
            // The list is released on both paths, so AddEntity calls after DoWork would hit a null
            // list.
            ReadEntities = null;

            // Forced to 100 even when reading failed, so the progress display always completes.
            ReadProgess(100, "Loaded", true);
            CurrentWorker = null;
            CloseStream();
            log.Debug("File reader DoWork Exit");

        }

        #region ENTITE_TOOLS_FUNCTIONS

        /// <summary>
        /// Skips a null entity or an empty layer name. A new layer takes this color, but an
        /// existing layer keeps its own. The entity is switched to byEntity so its color overrides
        /// the layer's.
        /// </summary>
        public void AddEntity(Entity ent, string LayerName, Color color)
        {
            if (ent == null || string.IsNullOrEmpty(LayerName))
            {
                return;
            }
            if (!Layers.Contains(LayerName))
            {
                Layer l = new Layer(LayerName, color);
                Layers.Add(l);
            }

            ent.LayerName = LayerName;
            ent.ColorMethod = colorMethodType.byEntity;
            ent.Color = color;
            ReadEntities.Add(ent);
        }

        /// <summary>
        /// Assigns the layer but leaves the entity's color method and color unchanged.
        /// </summary>
        public void AddEntity(Entity ent, string LayerName)
        {
            if (ent == null)
            {
                return;
            }
            if (!Layers.Contains(LayerName))
            {
                Layer l = new Layer(LayerName);
                Layers.Add(l);
            }

            ent.LayerName = LayerName;
            ReadEntities.Add(ent);
        }

        /// <summary>
        /// Leaves the layer unchanged and forces the entity's own color.
        /// </summary>
        public void AddEntity(Entity ent, Color color)
        {
            if (ent == null)
            {
                return;
            }
            ent.ColorMethod = colorMethodType.byEntity;
            ent.Color = color;
            ReadEntities.Add(ent);
        }

        public void AddEntity(Entity ent)
        {
            if (ent == null)
            {
                return;
            }
            ReadEntities.Add(ent);
        }

        /// <summary>
        /// Percent is truncated to an int on a scale of 100, so 42.9 is reported as 42.
        /// </summary>
        protected void ReadProgess(double Percent, string Text, bool Forceupdate = false)
        {
            if (CurrentWorker != null)
            {
                UpdateProgress((int)Percent, 100, Text, CurrentWorker, Forceupdate);
            }
        }
        #endregion
    }
}
