// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
namespace devDept.Graphics
{
    /// <summary>What a drawing pass hands to the control's draw methods (nothing is drawn in the stand-in).</summary>
    public class DrawSceneParams
    {
    }
}
