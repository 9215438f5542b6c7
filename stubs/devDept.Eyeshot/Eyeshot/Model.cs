// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System.ComponentModel;
using System.Drawing;
using devDept.Graphics;

namespace devDept.Eyeshot
{
    /// <summary>The 3D document/viewport control (drawing nothing here).</summary>
    public class Model : Environment, ISupportInitialize
    {
        /// <summary>The viewports of the control; the first is the active one.</summary>
        public ViewportList Viewports { get; } = new ViewportList();

        public Viewport ActiveViewport
        {
            get
            {
                if (Viewports.Count == 0) Viewports.Add(new Viewport());
                return Viewports[0];
            }
        }

        /// <summary>
        /// The licence key would unlock the control. The stand-in accepts no key: the control stays
        /// unlicensed (and draws nothing anyway).
        /// </summary>
        public void Unlock(string serialNumber)
        {
        }

        public bool AntiAliasing { get; set; }
        public bool AskForAntiAliasing { get; set; }
        public bool AskForDirect3DLevel9_3 { get; set; }
        public bool AskForHardwareAcceleration { get; set; }

        public DisplayModeSettings Shaded { get; } = new DisplayModeSettings();
        public DisplayModeSettings Rendered { get; } = new DisplayModeSettings();
        public DisplayModeSettings Wireframe { get; } = new DisplayModeSettings();
        public DisplayModeSettings Flat { get; } = new DisplayModeSettings();
        public DisplayModeSettings HiddenLines { get; } = new DisplayModeSettings();

        /// <summary>Sets the active viewport to a standard view (only recorded here).</summary>
        public void SetView(viewType type)
        {
            ActiveViewport.ViewType = type;
        }

        /// <summary>Would fit the camera's clipping planes to the scene; nothing is drawn here.</summary>
        public void AdjustNearAndFarPlanes()
        {
        }

        /// <summary>Draws over the scene after it is drawn; the stand-in never draws, so nothing calls it.</summary>
        protected virtual void DrawOverlay(DrawSceneParams myParams)
        {
        }

        /// <summary>Would draw a text on the overlay at (x, y) in pixels, aligned to that corner.</summary>
        protected void DrawText(int x, int y, string text, Font textFont, Color textColor, Color fillColor, ContentAlignment textAlign)
        {
        }

        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
        }
    }
}
