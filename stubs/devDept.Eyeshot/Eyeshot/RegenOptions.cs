// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
namespace devDept.Eyeshot
{
    /// <summary>How entities added to a document are regenerated (the stand-in always does it at once).</summary>
    public class RegenOptions
    {
        public bool Async { get; set; }
    }
}
