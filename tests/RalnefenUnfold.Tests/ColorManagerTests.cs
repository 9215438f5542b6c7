/*
 * Checks ColorManager against palette files written to the temp folder, each line a hex colour and
 * an index. Once a palette is loaded, an index can be looked up as a colour and a colour as an
 * index. The second test loads a good palette, then loads a missing file and an emptied one, and
 * checks that the first palette still answers.
 */
using System.Drawing;
using System.IO;
using ACADColorMgr;
using Xunit;

namespace RalnefenUnfold.Tests
{
    public class ColorManagerTests
    {
        [Fact]
        public void MapsAciToColourAndBackFromPaletteFile()
        {
            // A random file name keeps runs from sharing a palette, and the finally block deletes
            // the file even when an assertion fails.
            string palette = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".cfg");
            File.WriteAllLines(palette, new[] { "#FF0000,1", "#FFFF00,2", "#0000FF,5", "#FFFFFF,7" });
            try
            {
                ColorManager mgr = new ColorManager();
                mgr.LoadConfiguration(palette);

                // Colours are compared as ARGB integers because Color equality also compares names
                // and kinds, not just the components.
                Assert.Equal(Color.FromArgb(255, 255, 0).ToArgb(), mgr.GetColorFromACI(2).ToArgb());
                Assert.Equal(5, mgr.GetACIFromColor(Color.FromArgb(0, 0, 255), false));
                // Not in the palette: the nearest palette colour gives the index.
                Assert.Equal(1, mgr.GetACIFromColor(Color.FromArgb(230, 20, 10)));
            }
            finally
            {
                File.Delete(palette);
            }
        }

        [Fact]
        public void UnknownIndexGivesNoColourAndAMissingOrEmptyPaletteFileKeepsTheLoadedOne()
        {
            string palette = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".cfg");
            File.WriteAllLines(palette, new[] { "#FF0000,1", "#FFFF00,2" });
            try
            {
                ColorManager mgr = new ColorManager();
                mgr.LoadConfiguration(palette);
                // Index 99 is not in the palette, so the lookup gives Color.Empty rather than
                // throwing.
                Assert.Equal(Color.Empty, mgr.GetColorFromACI(99));

                mgr.LoadConfiguration(palette + ".missing");
                File.WriteAllText(palette, "");
                mgr.LoadConfiguration(palette);

                Assert.Equal(Color.FromArgb(255, 255, 0).ToArgb(), mgr.GetColorFromACI(2).ToArgb());
                // The colour (250, 250, 10) is nearer yellow than red, so it gives index 2, which
                // also shows the first palette survived both loads.
                Assert.Equal(2, mgr.GetACIFromColor(Color.FromArgb(250, 250, 10)));
            }
            finally
            {
                File.Delete(palette);
            }
        }
    }
}
