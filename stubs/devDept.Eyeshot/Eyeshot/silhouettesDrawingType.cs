// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
namespace devDept.Eyeshot
{
    /// <summary>When silhouettes are drawn.</summary>
    public enum silhouettesDrawingType
    {
        Never,
        Always
    }
}
