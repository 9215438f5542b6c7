// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
namespace devDept.Eyeshot
{
    /// <summary>The 3D document/viewport control (drawing nothing here).</summary>
    public class Model : Environment
    {
    }
}
