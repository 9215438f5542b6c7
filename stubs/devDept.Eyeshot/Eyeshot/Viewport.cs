// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System.Drawing;
using devDept.Graphics;

namespace devDept.Eyeshot
{
    /// <summary>One view of a workspace (camera, background, toolbars); nothing is drawn in the stand-in.</summary>
    public class Viewport
    {
        /// <summary>The views saved in a viewport (nothing is kept in the stand-in).</summary>
        public class SavedViewsManager
        {
            public SavedViewsManager(int maxCount)
            {
            }
        }

        public Viewport()
        {
        }

        /// <summary>
        /// showEdges, showCurveDirection, showNormals, showSilhouettes and hiddenLines are accepted
        /// but ignored in this stub, unlike Eyeshot, whose viewport applies them to how the view is
        /// drawn.
        /// </summary>
        public Viewport(Point location, Size size, BackgroundSettings background, Camera camera, ToolBar[] toolBars, displayType displayMode,
            bool showEdges, bool showCurveDirection, bool showNormals, bool showSilhouettes, Grid[] grids, bool hiddenLines,
            RotateSettings rotate, ZoomSettings zoom, PanSettings pan, NavigationSettings navigation, SavedViewsManager savedViews, viewType initialView)
        {
            Location = location;
            Size = size;
            Background = background;
            Camera = camera;
            ToolBars = toolBars;
            DisplayMode = displayMode;
            Grids = grids;
            Rotate = rotate;
            Zoom = zoom;
            Pan = pan;
            Navigation = navigation;
            SavedViews = savedViews;
            ViewType = initialView;
        }

        public Point Location { get; set; }
        public Size Size { get; set; }
        public BackgroundSettings Background { get; set; }
        public Camera Camera { get; set; } = new Camera();
        public ToolBar[] ToolBars { get; set; }
        public ToolBar ToolBar => ToolBars != null && ToolBars.Length > 0 ? ToolBars[0] : null;
        public displayType DisplayMode { get; set; }
        public Grid[] Grids { get; set; }
        public Grid Grid => Grids != null && Grids.Length > 0 ? Grids[0] : null;
        public RotateSettings Rotate { get; set; }
        public ZoomSettings Zoom { get; set; }
        public PanSettings Pan { get; set; }
        public NavigationSettings Navigation { get; set; }
        public SavedViewsManager SavedViews { get; set; }
        public CoordinateSystemIcon CoordinateSystemIcon { get; set; }
        public Legend[] Legends { get; set; } = new Legend[0];
        public OriginSymbol[] OriginSymbols { get; set; } = new OriginSymbol[1];
        public ViewCubeIcon ViewCubeIcon { get; set; } = new ViewCubeIcon();

        /// <summary>The standard view last set.</summary>
        public viewType ViewType { get; set; }
    }
}
