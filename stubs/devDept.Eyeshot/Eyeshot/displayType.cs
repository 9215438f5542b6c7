// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
namespace devDept.Eyeshot
{
    /// <summary>Display styles of a viewport.</summary>
    public enum displayType
    {
        Wireframe,
        Shaded,
        Rendered,
        Flat,
        HiddenLines
    }
}
