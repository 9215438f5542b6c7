// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
namespace devDept.Eyeshot
{
    /// <summary>The camera of a viewport: only its clipping distance is kept (nothing is drawn).</summary>
    public class Camera
    {
        /// <summary>Distance of the far clipping plane.</summary>
        public double Far { get; set; } = 1000;
    }
}
