// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
namespace devDept.Eyeshot
{
    /// <summary>Keys held with a mouse button.</summary>
    public enum modifierKeys
    {
        None,
        Shift,
        Ctrl
    }
}
