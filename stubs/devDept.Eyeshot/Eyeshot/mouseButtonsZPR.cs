// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
namespace devDept.Eyeshot
{
    /// <summary>Mouse buttons for zoom, pan and rotate.</summary>
    public enum mouseButtonsZPR
    {
        None,
        Left,
        Middle
    }
}
