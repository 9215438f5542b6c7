using System.IO;
using RalnefenUnfoldCore;
using UnfoldFileFormat;
using UnfoldSettings;
using Xunit;

namespace RalnefenUnfold.Tests
{
    /// <summary>
    /// The object-selection viewport: an import builds the object tree and starts the part-detection
    /// auto-save; the part-detection button starts part detection over the imported blocks.
    /// </summary>
    [Collection("UnfoldSettings")]
    public class ObjectSelectionTests
    {
        [Fact]
        public void ImportThenPartDetectionButtonStartsSelectionAutoSaveAndPartDetection()
        {
            Assert.Equal(0, SettingsManager.Init());
            SettingsManager.UseAutoSaveForDetection = true;
            ObjectSelection._PartDetection = null; // none left on by an earlier test: the button toggles it
            string sFile = Path.Combine(Path.GetTempPath(), "ObjectSelectionTests.stp");
            File.WriteAllText(sFile, "");

            UCFObjectSelection objectSelection = new UCFObjectSelection();
            objectSelection.Import3DFile(sFile, true);

            Assert.NotNull(ObjectSelection.Root);
            Assert.True(AutoQLUSaveManger.IsReady);

            objectSelection.OSDisplayModeButton(0);

            Assert.NotNull(ObjectSelection._PartDetection);
            Assert.True(ObjectSelection._PartDetection._bEnable);
            Assert.Equal(ObjectSelectionDisplayMode.PARTS_DETECT_VIEW, SettingsManager.OSDisplayMode);
            SettingsManager.UseAutoSaveForDetection = false;
            AutoQLUSaveManger.Reset();
        }
    }
}
