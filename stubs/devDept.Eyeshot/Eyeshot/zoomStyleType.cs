// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
namespace devDept.Eyeshot
{
    /// <summary>Where a zoom step is centred.</summary>
    public enum zoomStyleType
    {
        AtCursorLocation
    }
}
