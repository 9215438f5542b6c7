// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
namespace devDept.Eyeshot
{
    /// <summary>Standard views a viewport can be set to.</summary>
    public enum viewType
    {
        Top,
        Isometric,
        Trimetric
    }
}
