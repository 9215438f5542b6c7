// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
namespace devDept.Eyeshot
{
    /// <summary>Shadows drawn in a display style.</summary>
    public enum shadowType
    {
        None,
        Realistic
    }
}
