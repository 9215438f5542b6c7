// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
namespace devDept.Eyeshot
{
    /// <summary>Shape of the origin symbol.</summary>
    public enum originSymbolStyleType
    {
        Ball
    }
}
