// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
namespace devDept.Eyeshot
{
    /// <summary>Centre the view rotates about.</summary>
    public enum rotationCenterType
    {
        ViewportCenter,
        CursorLocation
    }
}
