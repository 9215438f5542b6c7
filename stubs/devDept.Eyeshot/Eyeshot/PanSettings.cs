// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
namespace devDept.Eyeshot
{
    /// <summary>How the mouse pans a viewport (nothing is drawn in the stand-in).</summary>
    public class PanSettings
    {
        public PanSettings(MouseButton mouseButton, int stepFactor, bool enabled)
        {
            MouseButton = mouseButton;
            Enabled = enabled;
        }

        public MouseButton MouseButton { get; set; }
        public bool Enabled { get; set; }
    }
}
