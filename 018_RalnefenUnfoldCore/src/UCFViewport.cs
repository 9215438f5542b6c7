using System;
using System.Drawing;
using System.Windows.Forms;

using devDept.Eyeshot;

using UnfoldFileFormat;
using UnfoldSettings;

namespace RalnefenUnfoldCore
{
    /// <summary>
    /// What the design, object selection and unfold viewports have alike: the Eyeshot model they
    /// show, their status bar and the display commands of the screens.
    /// </summary>
    public class UCFViewport : UserControl
    {
        internal Model _viewport;

        public event StatusBarEventHandler statusBar;

        public UCFViewport()
        {
            _viewport = new Model();
            _viewport.Dock = DockStyle.Fill;
            _viewport.CurrentBlock.Units = ViewportManager.Units;
            Controls.Add(_viewport);
        }

        protected void OnStatusBar(StatusBarEventArgs args)
        {
            statusBar?.Invoke(args);
        }

        /// <summary>Where the left button went down, for the click or drag its release ends.</summary>
        protected Point _mouseDownPos;
        protected bool _bMouseDown;

        protected void ViewportMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;
            _mouseDownPos = e.Location;
            _bMouseDown = true;
        }

        public void UpdateStatusBar()
        {
            OnStatusBar(new StatusBarEventArgs() { position = "", iComputing = 0 });
        }

        /// <summary>
        /// Display toggles (grid, shaded or wireframe, bounding box): the viewport is drawn again.
        /// </summary>
        public void ToggleGridVisibility()
        {
            _viewport.Invalidate();
        }

        public void DisplayModeToolbarButtonClick(object sender, EventArgs e)
        {
            _viewport.Invalidate();
        }

        public void ShowBoundingBox(bool bShow)
        {
            _viewport.Invalidate();
        }

        public void SetZoomMouseWheel(bool bRevert) { }

        public void MagneticModeChecked(bool bChecked) { }

        /// <summary>What a measure gives: 0 the distance, 1 the angle.</summary>
        protected int _iMeasureMode = SettingsManager.MeshMeasureDMode;

        public void ChangeMeshMeasureMode(int iMode) { _iMeasureMode = iMode; }

        public void InitPrint(bool bVectorized, string sTitle, bool bDisplayBorder, bool bFileExport, Size size)
        {
            PrintLayout.Print(this, sTitle, bDisplayBorder, bFileExport, size);
        }
    }
}
