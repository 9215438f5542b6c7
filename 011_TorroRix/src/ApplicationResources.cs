using System.Drawing;

namespace TorroRix
{
    /// <summary>
    /// The toolbar images. Placeholders: the product's images are not in the repository, so each is
    /// a blank (transparent) 32 x 32 picture.
    /// </summary>
    internal static class ApplicationResources
    {
        internal static Bitmap logogalvalia
        {
            get { return new Bitmap(32, 32); }
        }

        internal static Bitmap displaymode
        {
            get { return new Bitmap(32, 32); }
        }

        internal static Bitmap display2dmode
        {
            get { return new Bitmap(32, 32); }
        }
    }
}
