/*
 * Turns a raster image into one unlit Picture entity on a dedicated, non-exportable layer. The
 * picture is sized in millimetres from its pixel size and the screen DPI. It runs either as a
 * background reader over FileName through PFDoWork, or directly through the public LoadBackground
 * overloads for a path or a Bitmap. The Initialized flag makes sure the base Initialize has run
 * before a picture is added; PFDoWork clears the flag afterwards.
 */
using devDept.Eyeshot.Entities;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using log4net;

namespace GalviLia.FileIO.Readers
{
    public class ReadBitmap : PFReaderAsync
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// This is set by Initialize and checked by both private LoadBackground overloads, so a
        /// direct call on a fresh reader still initializes first.
        /// </summary>
        private bool Initialized;

        public ReadBitmap(string FilePath) : base(FilePath)
        {
            logger.Info(string.Format("Create new Bitmap reader for {0}", FilePath));
        }

        protected override void Initialize()
        {
            logger.Debug("Initialize Enter");
            base.Initialize();
            Initialized = true;
            logger.Debug("Initialize Exit");
        }

        protected override void PFDoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            logger.Debug("PFDowork read bitmap Enter");

            doWorkEventArgs.Result = true;

            if (!LoadBackground(FileName, false))
            {
                doWorkEventArgs.Result = false;
            }

            // Cleared so that the next run of this reader initializes again.
            Initialized = false;

            logger.Debug("PFDowork read bitmap Exit");
        }
        public bool LoadBackground(string FilePath)
        {
            logger.Debug("Public LoadBackground Enter");
            return LoadBackground(FilePath, true);
        }
        /// <summary>
        /// ForceEntities also copies ReadEntities into Entities. The public overloads pass true,
        /// while PFDoWork passes false.
        /// </summary>
        private bool LoadBackground(string FilePath, bool ForceEntities)
        {
            logger.Debug(string.Format("LoadBackground Enter File:{0}, Force Entities={1}", FilePath, ForceEntities));
            bool res = false;
            if (!Initialized)
            {
                Initialize();
            }

            if (!File.Exists(FilePath))
            {
                return res;
            }

            Bitmap bmp = new Bitmap(FilePath);

            res = LoadBackground(bmp, ForceEntities);

            logger.Debug("LoadBackground Exit");
            return res;
        }
        public bool LoadBackground(Bitmap bmp)
        {
            logger.Debug("Public LoadBackground from bitmap object");
            return LoadBackground(bmp, true);
        }
        private bool LoadBackground(Bitmap bmp, bool ForceEntities)
        {
            logger.Debug(string.Format("LoadBackground from bitmap object Force Entities={0}", ForceEntities));
            if (!Initialized)
            {
                Initialize();
            }

            // Pixels are converted to millimetres using the desktop DPI. At 96 DPI, a 960 by 480
            // pixel image becomes 254 by 127 mm.
            double width_mm = 100.0;
            double height_mm = 100.0;
            using (var gfx = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                double dpiX = gfx.DpiX;
                double dpiY = gfx.DpiY;
                width_mm = (bmp.Width / dpiX) * 25.4;
                height_mm = (bmp.Height / dpiY) * 25.4;
            }
            logger.Debug("Create background picture");
            var _Picture = new Picture(devDept.Geometry.Plane.XY, width_mm, height_mm, bmp, false);
            _Picture.Lighted = false;
            _Picture.LayerName = CheckBackgroundLayer();
            ReadEntities.Add(_Picture);
            if (ForceEntities)
            {
                Entities = ReadEntities.ToArray();
            }
            logger.Debug("LoadBackground from bitmap object Exit");
            return true;
        }

        /// <summary>
        /// Any existing "BackgroundPicture" layer is removed and added again, so the layer is
        /// always black and excluded from export regardless of its earlier settings.
        /// </summary>
        private string CheckBackgroundLayer()
        {
            logger.Debug("Check background layer: BackgroundPicture");
            string BackgroundLayerName = "BackgroundPicture";
            if (Layers.Contains(BackgroundLayerName))
            {
                Layers.Remove(BackgroundLayerName);
            }
            Layers.Add(BackgroundLayerName);
            devDept.Eyeshot.Layer BackgroundLayer = Layers[BackgroundLayerName];
            BackgroundLayer.Color = Color.Black;
            BackgroundLayer.Exportable = false;
            return BackgroundLayerName;
        }
    }
}
