// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
namespace devDept.Eyeshot
{
    /// <summary>A colour legend of a viewport (nothing is drawn in the stand-in).</summary>
    public class Legend
    {
    }
}
