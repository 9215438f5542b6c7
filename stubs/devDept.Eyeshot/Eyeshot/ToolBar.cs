// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
namespace devDept.Eyeshot
{
    /// <summary>A row of buttons drawn on a viewport (nothing is drawn in the stand-in).</summary>
    public class ToolBar
    {
        public enum positionType { HorizontalTopLeft }

        public ToolBar(positionType position, bool visible, ToolBarButton[] buttons)
        {
            Position = position;
            Visible = visible;
            Buttons = buttons;
        }

        public positionType Position { get; set; }
        public bool Visible { get; set; }
        public ToolBarButton[] Buttons { get; }
    }
}
