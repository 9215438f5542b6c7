/*
 * Checks the settings store: first start on an empty store, writing options and reading them back,
 * bend-table lookups by thickness, the recent-files list, default line types, shortening of long
 * paths and XML text escaping. The tests share SettingsManager's static state, so the class is in
 * the UnfoldSettings collection with the file-format tests and they run one at a time. Most tests
 * call an Init method first so they start from a known state rather than from what an earlier test
 * left.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Microsoft.Win32;
using UnfoldSettings;
using Xunit;

namespace RalnefenUnfold.Tests
{
    /// <summary>
    /// 007_UnfoldSettings: the tests share the static settings, so they run one after the other.
    /// </summary>
    [Collection("UnfoldSettings")]
    public class UnfoldSettingsTests
    {
        [Fact]
        public void InitOnAFreshStoreThenOptionsAreWrittenAndReadBack()
        {
            // Passing false makes the delete succeed even when the key is absent, so Init always
            // meets an empty store.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\bralerix\RalnefenUnfold\Parameters", false);

            // On an empty store, Init returns 0 with the defaults: grid step 10, DEMO level, no
            // license and dimensions off.
            Assert.Equal(0, SettingsManager.Init());
            Assert.Equal(10, UserMode.GetGridStep());
            Assert.Equal(LType.DEMO, SettingsManager.LevelType);
            Assert.Null(SettingsManager.EyeShotLic);
            Assert.False(SettingsManager.UnfoldFileDrawDimensions);

            SettingsManager.UnfoldFileDrawDimensions = true;
            SettingsManager.BatchMinSize = 12.5;
            SettingsManager.DXFFileNameSeparator = "-";
            SettingsManager.LayoutView2 = ViewType.American;
            Settings settings = SettingsManager.ReadSettings(false);
            settings.Ep = 3;
            SettingsManager.WriteSettings(settings, true);
            // Replacing _settings drops the in-memory copy, so the assertions below read the
            // stored values.
            SettingsManager._settings = new Settings();

            Assert.True(SettingsManager.UnfoldFileDrawDimensions);
            Assert.Equal(12.5, SettingsManager.BatchMinSize);
            Assert.Equal("-", SettingsManager.DXFFileNameSeparator);
            Assert.Equal(ViewType.American, SettingsManager.LayoutView2);
            Assert.Equal(3, SettingsManager.ReadSettings(true).Ep);
        }

        [Fact]
        public void GetVESettingsGivesTheBendLinesOfAThicknessAndTheKFactorOfARadius()
        {
            // For thickness 2 the table gives four bend lines. The one with inner radius 2.56 is
            // the chosen line, with K-factor 0.353, the same row the K-factor test hits.
            List<VELineSettings> lines = SettingsManager.GetVESettings(true, 2, true);

            Assert.Equal(new[] { 12.0, 16.0, 20.0, 24.0 }, lines.Select(x => x._dVE));
            VELineSettings line = lines.Single(x => x._dIR == 2.56);
            Assert.True(line._bChoice);
            Assert.Equal(0.353, line._dKFactor, 3);
        }

        [Fact]
        public void RecentFilesKeepsTheMostRecentEntries()
        {
            // With a limit of 3, adding five files and reloading keeps the last three, oldest
            // first.
            SettingsManager.MaxNumberOfRecentFiles = 3;
            RecentFiles.Init();
            foreach (string sFile in new[] { "a.luf", "b.luf", "c.luf", "d.luf", "e.luf" })
                RecentFiles.AddToRecentFiles(sFile);

            RecentFiles.Init();

            Assert.Equal(new[] { "c.luf", "d.luf", "e.luf" }, RecentFiles.SRecentFiles);
        }

        [Fact]
        public void LineTypesManagerGivesTheDefaultLineTypes()
        {
            LineTypesManager.InitLineTypesManager("");

            Assert.Equal("93", LineTypesManager.GetColorIndex(eLineType.COUPE));
            Assert.Equal(Color.FromArgb(126, 189, 126).ToArgb(), LineTypesManager.GetColor(eLineType.COUPE).ToArgb());
            Assert.Equal("40", LineTypesManager.GetColorIndex(eLineType.PLIAGE));
            Assert.Equal("BORDER2", LineTypesManager._lineTypes[(int)eLineType.CONSTRUCTION].LinePattern.PatternName);
            Assert.Equal("4Views", LineTypesManager._lineTypes[(int)eLineType.QUATRE_VUES].LineTypeName);
        }

        [Fact]
        public void GetVESettingsReadsTheLinesOfANewThicknessWithoutReload()
        {
            SettingsManager.GetVESettings(true, 2, true);

            // After thickness 2 is loaded, asking for 2.5 without a reload still gives its lines.
            // Thickness 7 has none and gives an empty list.
            Assert.Equal(new[] { 15.0, 20.0, 25.0, 30.0 }, SettingsManager.GetVESettings(false, 2.5, true).Select(x => x._dVE));
            Assert.Empty(SettingsManager.GetVESettings(false, 7, true));
        }

        [Fact]
        public void RecentFilesSkipsOnlyARepeatOfTheNewestEntry()
        {
            SettingsManager.MaxNumberOfRecentFiles = 3;
            RecentFiles.Init();
            // The last a repeats the newest entry and is dropped, while the earlier repeat after b
            // is kept, which gives a, b, a.
            foreach (string sFile in new[] { "a.luf", "b.luf", "a.luf", "a.luf" })
                RecentFiles.AddToRecentFiles(sFile);

            RecentFiles.Init();

            Assert.Equal(new[] { "a.luf", "b.luf", "a.luf" }, RecentFiles.SRecentFiles);
        }

        [Fact]
        public void ValidFullFileNameShortensANameWhoseFolderEndsThreeBelowTheLimit()
        {
            // 247 letters plus a backslash make a 248-character folder, so the full name runs past
            // 250. The result must fit in 250 characters and start with the folder cut to 242
            // letters plus "#1".
            string sFolder = new string('a', 247) + "\\";

            string sOutput;
            Assert.False(FileManagement.ValidFullFileName(sFolder + "plate.dxf", out sOutput));

            Assert.True(sOutput.Length <= 250);
            Assert.StartsWith(new string('a', 242) + "#1\\", sOutput);
        }

        [Fact]
        public void StringToXMLKeepsCharactersAbove255()
        {
            // ô, € and the last character must survive the round trip; the last two are above 255.
            Assert.Equal("T\u00F4le 2 \u20AC \u94A2", StringProcess.XMLToString(StringProcess.StringToXML("T\u00F4le 2 \u20AC \u94A2")));
        }
    }
}
