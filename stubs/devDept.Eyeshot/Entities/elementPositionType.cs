// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
namespace devDept.Eyeshot.Entities
{
    /// <summary>Where a dimension puts its arrows (or an arrow its attachment points) relative to the extension lines.</summary>
    public enum elementPositionType
    {
        Inside,
        Outside,
        Auto,
        inside_if_fit,
        start,
        inside = Inside,
        outside = Outside
    }
}
