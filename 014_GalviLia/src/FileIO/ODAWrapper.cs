/*
 * Lazily creates one shared TeighaImage and switches its GUI off on every check, including for an
 * existing instance.
 */
using ODA_module;
using PFCADDWGView.Model;

namespace GalviLia.FileIO
{
    public class ODAWrapper
    {
        public static TeighaImage TDImage;
        public static void CheckInitTDImage()
        {
            if(TDImage==null)
            {
                TDImage = new TeighaImage();
            }
            TDImage.UseGUI = false;
        }
    }
}
