// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
namespace devDept.Graphics
{
    /// <summary>Camera projection.</summary>
    public enum projectionType
    {
        Perspective
    }
}
