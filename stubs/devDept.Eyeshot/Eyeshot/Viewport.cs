// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
namespace devDept.Eyeshot
{
    /// <summary>One view of a workspace (camera, background, toolbars); nothing is drawn in the stand-in.</summary>
    public class Viewport
    {
        public Camera Camera { get; } = new Camera();
    }
}
