// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using devDept.Eyeshot.Control;

namespace devDept.Eyeshot
{
    /// <summary>What Entity.Regen needs: the chordal error of the tessellation and the document.</summary>
    public class RegenParams
    {
        public double ChordalErr { get; set; }
        public Workspace Document { get; set; }

        /// <summary>The document, when it is an Environment.</summary>
        public Environment Environment => Document as Environment;

        internal RegenParams(double chordalErr) { ChordalErr = chordalErr; }

        public RegenParams(double chordalErr, Workspace document)
        {
            ChordalErr = chordalErr;
            Document = document;
        }
    }
}
