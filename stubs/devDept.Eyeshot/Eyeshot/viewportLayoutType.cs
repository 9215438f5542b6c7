// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
namespace devDept.Eyeshot
{
    /// <summary>How a workspace arranges its viewports.</summary>
    public enum viewportLayoutType
    {
    }
}
