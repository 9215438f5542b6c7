// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
namespace devDept.Graphics
{
    /// <summary>Colour theme of the viewport decorations.</summary>
    public enum colorThemeType
    {
        Auto
    }
}
