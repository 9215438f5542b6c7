// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
namespace devDept.Eyeshot
{
    /// <summary>The progress bar a workspace shows while a work unit runs; nothing is drawn in the stand-in.</summary>
    public class ProgressBar
    {
    }
}
