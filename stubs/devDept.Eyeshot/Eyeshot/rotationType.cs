// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
namespace devDept.Eyeshot
{
    /// <summary>How the view rotates.</summary>
    public enum rotationType
    {
        Turntable,
        Trackball
    }
}
