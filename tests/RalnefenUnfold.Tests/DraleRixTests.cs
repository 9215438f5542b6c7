/*
 * Tests DraleRix's data loading with no database. The callback gets its materials from LTEXP.txt,
 * or three built-in ones when that file is absent. A pipe kind's template id comes from
 * SettingsDatabase unless that holds -1, and otherwise from the ids given to GetInfos.Init.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DraleRix;
using UnfoldSettings;
using Xunit;

namespace RalnefenUnfold.Tests
{
    /// <summary>
    /// 003_DraleRix: no database runs here, so the materials come from LTEXP.txt.
    /// </summary>
    [Collection("UnfoldSettings")]
    public class DraleRixTests
    {
        /// <summary>
        /// Runs the thread procedure on the calling thread, so the callback has run by the time it
        /// returns; the flag tells a callback that never came apart from one that passed null.
        /// </summary>
        private static List<MaterialEntry> LoadDataBases(out bool bCalledBack)
        {
            List<MaterialEntry> lMaterials = null;
            bool bCalled = false;
            new ThreadInitGalvaliaDataBase((lMaterialSettings, lTMaterials, lTemplates, lProfiles, lTemplateEntries, iRound, iRectangular, iSquare) =>
            {
                lMaterials = lMaterialSettings;
                bCalled = true;
            }).ThreadProc();
            bCalledBack = bCalled;
            return lMaterials;
        }

        [Fact]
        public void WithoutDatabaseTheCallbackGetsTheMaterialsOfLTEXPWrittenWhenMissing()
        {
            FileManagement.CheckDirectory(SettingsManager.GetPathUser(), true);
            string sLTEXP = SettingsManager.GetProfirstPathUser() + "\\LTEXP.txt";
            // Two quoted comma-separated records; the MATTYPE one is expected to become the only
            // tone of the only material.
            File.WriteAllLines(sLTEXP, new[] { "\"MATERIAL\",\"7\",\"Copper\"", "\"MATTYPE\",\"70\",\"Cu-ETP\"" });

            bool bCalledBack;
            List<MaterialEntry> lMaterials = LoadDataBases(out bCalledBack);

            Assert.True(bCalledBack);
            Assert.Equal("Copper", lMaterials.Single().MaterialName);
            Assert.Equal("Cu-ETP", lMaterials.Single().MaterialTones.Single().MaterialToneName);

            // Without the file the callback still comes, with the defaults, and no LTEXP.txt is
            // written back.
            File.Delete(sLTEXP);
            lMaterials = LoadDataBases(out bCalledBack);

            Assert.True(bCalledBack);
            Assert.Equal(new[] { "Steel", "StainlessSteel", "Aluminium" }, lMaterials.Select(x => x.MaterialName));
            Assert.False(File.Exists(sLTEXP));
        }

        [Fact]
        public void TemplateIdOfAProfileKindComesFromTheSettingsElseFromTheDatabase()
        {
            GetInfos.Init(null, null, null, null, 11, 12, 13);
            // Round and rectangular are unset and fall back to 11 and 12; square's setting of 7
            // wins over 13.
            SettingsDatabase.IdRoundPipe = -1;
            SettingsDatabase.IdRectangularPipe = -1;
            SettingsDatabase.IdSquarePipe = 7;
            try
            {
                Assert.Equal(11, GetInfos.GetIDProductTemplate(PRODUCT_NAME.TUBE_ROND));
                Assert.Equal(12, GetInfos.GetIDProductTemplate(PRODUCT_NAME.TUBE_RECTANGULAIRE));
                Assert.Equal(7, GetInfos.GetIDProductTemplate(PRODUCT_NAME.TUBE_CARRE));
                Assert.Equal(SettingsDatabase.IdUPN, GetInfos.GetIDProductTemplate(PRODUCT_NAME.FER_UPN));
                Assert.Equal(-1, GetInfos.GetIDProductTemplate(PRODUCT_NAME.GUTTER));
            }
            finally
            {
                // The ids are static, so the override is undone even when an assertion fails.
                SettingsDatabase.IdSquarePipe = -1;
            }
        }
    }
}
