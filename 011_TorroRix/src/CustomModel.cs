/*
 * An Eyeshot Model subclass that shows a preview in either a 3D layout or a 2D layout, with
 * toolbar buttons that cycle through display styles. The constructor builds the background presets
 * and the display-mode table, initialises the settings, unlocks Eyeshot, and wires the static
 * toolbar buttons. A button click stores an index in the shared settings and then calls
 * SetDisplayFileType, which reads that index back to choose the background and the display mode
 * through SetDisplayMode. Status text set by DisplayText is drawn on every overlay pass.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using System.Drawing;
using System.Collections.Generic;
using log4net;
using devDept.Graphics;
using System;
using System.Diagnostics;


namespace TorroRix
{
    // The EyeShot Preview Handler class is derived from the EyeShot's Model class.
    // In this case it has been defined as a control in order to have the EyeShot Preview
    // Handler integrated into Windows Explorer.

    public class CustomModel : Model
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(CustomModel));
        // ---------------
        //  Private data
        // ---------------
        private string _sText;
        /// <summary>
        /// True while the 2D layout is shown; it chooses the background, the visible toolbar button
        /// and the overlay text colors.
        /// </summary>
        private bool _b2DMode;

        private BackgroundSettings _backgroundSettings_blue;
        private BackgroundSettings _backgroundSettings_black;
        private BackgroundSettings _backgroundSettings_white;
        private BackgroundSettings _backgroundSettings_gray;

        /// <summary>
        /// Indexed by Display2DModeFromPH: 0 gray, 1 black, 2 white. CheckColors relies on this
        /// order.
        /// </summary>
        private List<BackgroundSettings> _l2DBackgroundSettings;

        /// <summary>
        /// Static, so all instances share it; each constructor reassigns the same five entries.
        /// Display3DModeFromPH indexes it, and the 3D button cycles through it in this order.
        /// </summary>
        private static displayType[] _lDisplayTypes;


        public CustomModel()
        {
            _sText = null;
            _b2DMode = false;

            log.Info("TorroRix - CustomModel");

            _backgroundSettings_blue = new BackgroundSettings(backgroundStyleType.LinearGradient, Color.FromArgb(245, 245, 245), Color.White, Color.FromArgb(102, 163, 210), .75);

            _backgroundSettings_black = new BackgroundSettings(backgroundStyleType.SingleColor, Color.Black, Color.Black, Color.Black, 0);
            _backgroundSettings_white = new BackgroundSettings(backgroundStyleType.SingleColor, Color.White, Color.White, Color.White, 0);
            _backgroundSettings_gray = new BackgroundSettings(backgroundStyleType.SingleColor, Color.Gray, Color.Gray, Color.Gray, 0);


            _l2DBackgroundSettings = new List<BackgroundSettings>
            { _backgroundSettings_gray, _backgroundSettings_black, _backgroundSettings_white };

            _lDisplayTypes = new displayType[]
            { displayType.Shaded, displayType.Rendered, displayType.Wireframe, displayType.Flat, displayType.HiddenLines};

            log.Info("SettingsManager Initialization...");
            // On a negative result the rest of setup is skipped. The licence, display settings and
            // toolbar handlers then stay unset.
            if (UnfoldSettings.SettingsManager.Init() < 0)
            {
                log.Error("Application error during SettingsManager Initialization");
                return;
            }
            log.Info("SettingsManager Initialization: done");

            // The licence key comes from the settings just initialised, so this call must follow
            // Init.
            Unlock(UnfoldSettings.SettingsManager.EyeShotLic);


            ConfigureDisplay();

            // Toolbars
            CustomToolbar._AboutButton.Click += AboutToolbarButtonClick;
            // The buttons are static fields set by CustomToolbar.CreateToolbar, so that method
            // must have run before this constructor or these fields are null.
            CustomToolbar._Display3DModeButton.Click += Display3DModeToolbarButtonClick;
            CustomToolbar._Display2DModeButton.Click += Display2DModeToolbarButtonClick;

            log.Info("TorroRix - CustomModel: done");
        }

        /// <summary>
        /// Setting this changes only the flag; SetDisplayFileType also updates the background, the
        /// display mode and the buttons.
        /// </summary>
        public bool Is2DMode
        {
            get { return _b2DMode; }
            set {  _b2DMode = value; }
        }


        public void AboutToolbarButtonClick(object sender, EventArgs e)
        {
            Process.Start("https://www.galvalia.example");
        }
        /// <summary>
        /// Finds the index of the current display mode and stores the next one, wrapping from last
        /// to first: Flat (3) gives HiddenLines (4), and HiddenLines gives Shaded (0). A mode that
        /// is not in the table leaves iPos at 0, so the next one is Rendered.
        /// </summary>
        public void Display3DModeToolbarButtonClick(object sender, EventArgs e)
        {
            int iPos = 0;
            for (int i = 0; i < _lDisplayTypes.Length; i++)
            {
                if (ActiveViewport.DisplayMode == _lDisplayTypes[i])
                {
                    iPos = i;
                    break;
                }
            }

            int iNextPos = iPos == (_lDisplayTypes.Length - 1) ? 0 : iPos + 1;
            UnfoldSettings.SettingsManager.Display3DModeFromPH = iNextPos;

            SetDisplayFileType(false);
        }


        /// <summary>
        /// Cycles the stored 2D index 0, 1, 2, 0, which keeps it a valid index into
        /// _l2DBackgroundSettings.
        /// </summary>
        public void Display2DModeToolbarButtonClick(object sender, EventArgs e)
        {
            int iDisplayMode = UnfoldSettings.SettingsManager.Display2DModeFromPH;
            iDisplayMode = iDisplayMode == 2 ? 0 : iDisplayMode + 1;
            UnfoldSettings.SettingsManager.Display2DModeFromPH = iDisplayMode;

            SetDisplayFileType(true);
            // Runs after the background changes so that entity colors follow the new background.
            CheckColors();
        }

        /// <summary>
        /// Swaps colors that would vanish on the current 2D background. On black (index 1), black
        /// layers, entities and dimension text become white. On white (index 2), white becomes
        /// black. On gray (index 0), nothing changes. Colors are compared by ToArgb, so alpha
        /// counts and named and numeric colors match.
        /// </summary>
        public void CheckColors()
        {
            bool bReplace = false;
            Color oldColor = Color.Black;
            Color newColor = Color.White;

            if (UnfoldSettings.SettingsManager.Display2DModeFromPH == 1)
            {
                bReplace = true;
            }
            else if (UnfoldSettings.SettingsManager.Display2DModeFromPH == 2)
            {
                oldColor = Color.White;
                newColor = Color.Black;
                bReplace = true;
            }

            if (bReplace)
            {
                RegenParams regenParams = new RegenParams(UnfoldSettings.UserMode._dTolerance, this);

                foreach (Layer layer in Layers)
                {
                    if (layer.Color.ToArgb() == oldColor.ToArgb())
                        layer.Color = newColor;
                }
                foreach (Entity entity in Entities)
                {
                    if (entity.Color.ToArgb() == oldColor.ToArgb())
                    {
                        // Switched to by-entity so that the entity's own new color is drawn rather
                        // than its layer's color.
                        entity.ColorMethod = colorMethodType.byEntity;
                        entity.Color = newColor;
                    }

                    // Matches the exact runtime type name only, so a subclass of LinearDim is not
                    // handled here.
                    if (entity.GetType().Name == "LinearDim")
                    {
                        LinearDim dim = entity as LinearDim;
                        if (dim.TextColor.ToArgb() == oldColor.ToArgb())
                            dim.TextColor = newColor;
                    }
                }
            }
        }
        // SetDisplayMode
        // 
        // Purpose:
        //  Configure the preview handler to the chosen display-mode.
        //  This implementation uses hard-defaults, but you can easily add custom UI
        //  If you want to allow the user to customize the rendering.

        public void SetDisplayMode(displayType dType)
        {
            ActiveViewport.DisplayMode = dType;

            // Anti-aliasing is turned on only for Rendered, and only when the setting asks for it.
            if (dType == displayType.Rendered)
            {
                AntiAliasing = UnfoldSettings.SettingsManager.AskForAntiAliasing;
            }
            else
            {
                AntiAliasing = false;
            }
            // Forces a redraw so the new mode shows at once.
            Invalidate();
        }

        // DisplayText
        // Purpose:
        //   Draw a string on the overlay region representing some status information.

        public void DisplayText(string sText)
        {
            // Only stores the text; it appears on the next overlay draw, and null hides it.
            _sText = sText;
        }

        // The status text last given to DisplayText, the one the overlay shows.
        public string DisplayedText
        {
            get { return _sText; }
        }

        public void SetDisplayFileType(bool bIs2D = false)
        {
            _b2DMode = bIs2D;

            if (_b2DMode)
            {
                // The 2D index from settings selects gray, black or white; a value outside 0..2
                // throws here. The 2D layout always uses Rendered.
                ActiveViewport.Background = _l2DBackgroundSettings[UnfoldSettings.SettingsManager.Display2DModeFromPH];
                SetDisplayMode(displayType.Rendered);

                CustomToolbar._Display3DModeButton.Visible = false;
                CustomToolbar._Display2DModeButton.Visible = true;
            }
            else
            {
                // The 3D layout always uses the blue gradient, and its display mode comes from the
                // stored index, which must lie in 0..4.
                ActiveViewport.Background = _backgroundSettings_blue;
                SetDisplayMode(_lDisplayTypes[UnfoldSettings.SettingsManager.Display3DModeFromPH]);

                CustomToolbar._Display3DModeButton.Visible = true;
                CustomToolbar._Display2DModeButton.Visible = false;
            }
        }


        /// <summary>
        /// Fixed options are applied to every display mode once, at construction, so switching
        /// modes later only changes which set is active.
        /// </summary>
        private void ConfigureDisplay()
        {
            // Shaded customization
            Shaded.ShadowMode = shadowType.None;
            Shaded.ShowInternalWires = false;
            Shaded.SilhouettesDrawingMode = silhouettesDrawingType.Always;

            // Rendered / shaded reflective floor
            Rendered.ShowEdges = false;
            Rendered.RealisticShadowQuality = realisticShadowQualityType.High;
            Rendered.ShadowMode = shadowType.Realistic;
            Rendered.SilhouettesDrawingMode = silhouettesDrawingType.Always;
            Rendered.EnvironmentMapping = false;

            // Wireframe
            Wireframe.ShowInternalWires = false;
            Wireframe.SilhouettesDrawingMode = silhouettesDrawingType.Always;

            // Flat-shaded
            Flat.ShowInternalWires = false;
            Flat.SilhouettesDrawingMode = silhouettesDrawingType.Always;

            // HiddenLines
            HiddenLines.ShowInternalWires = false;
            HiddenLines.SilhouettesDrawingMode = silhouettesDrawingType.Always;
        }

        protected override void DrawOverlay(DrawSceneParams myParams)
        {

            // The status text is drawn before the base overlay, so the base overlay's items are
            // painted over it.
            DrawInformation();

            base.DrawOverlay(myParams);
        }

        private void DrawInformation()
        {
            if (_sText != null)
            {
                float fFontSize = 12;
                Font f = new Font("Arial", fFontSize, FontStyle.Italic);

                // Text and fill colors are swapped between the 2D and 3D layouts; the text is
                // anchored bottom-left, and the font is built on each draw.
                if (_b2DMode)
                {
                    DrawText(0, 0, _sText, f, Color.Black, Color.White, ContentAlignment.BottomLeft);
                }
                else
                {
                    DrawText(0, 0, _sText, f, Color.White, Color.Black, ContentAlignment.BottomLeft);
                }
            }
        }
    }
}
