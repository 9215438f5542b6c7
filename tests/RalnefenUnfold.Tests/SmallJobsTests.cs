/*
 * Three checks of settings and core behaviour, each starting from SettingsManager.Init and run in
 * the shared "UnfoldSettings" collection. A level name written straight into the registry store
 * must still read back as DEMO and refuse tube quotation. An autosave written and then restored
 * with a Yes answer must bring back the design as changed, unsaved and unnamed. Printing to a file
 * must write a PNG beside the design at the requested size.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Common.RegistryManager;
using CysaDex;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using UnfoldFileFormat;
using UnfoldSettings;
using Xunit;
using ZalnoBex;

namespace RalnefenUnfold.Tests
{
    /// <summary>
    /// The licence level, the autosave restore and the print capture, through the settings and the
    /// core as the program reaches them.
    /// </summary>
    [Collection("UnfoldSettings")]
    public class SmallJobsTests
    {
        [Fact]
        public void ALevelWrittenInTheStoreRaisesNoLicence()
        {
            SettingsManager.Init();
            // The tube product flag is turned on so that only the stored level decides the answer;
            // the finally block turns it off again because settings are shared between tests.
            SettingsManager.UseQuotationExportTubeProduct = true;
            try
            {
                foreach (string sLevel in new[] { "Tube", "Hollow" })
                {
                    RegistryMgr.SaveParameter("LevelType", sLevel);

                    Assert.Equal(LType.DEMO, SettingsManager.LevelType);
                    Assert.False(SettingsManager.CanQuotationUnfoldTube());
                }
            }
            finally
            {
                SettingsManager.UseQuotationExportTubeProduct = false;
                // Empties the stored level so later tests find nothing left in the shared store.
                RegistryMgr.SaveParameter("LevelType", "");
            }
        }

        [Fact]
        public void ARestoredAutosaveIsAChangedDesignNotSavedYet()
        {
            SettingsManager.Init();
            ViewModelLogic vm = new ViewModelLogic();
            vm.Init_UCFDesign();
            List<ICurve> sides = new List<ICurve> { new Line(0, 0, 100, 0), new Line(100, 0, 100, 50), new Line(100, 50, 0, 50), new Line(0, 50, 0, 0) };
            ProcSurfaceObjectList.addProcSurfObj(new CompositeCurve(sides), new List<ICurve>(), Vector3D.AxisZ);
            // The autosave is written before the viewport is emptied, so the restore has one plate
            // to bring back.
            AutoLUFSaveManager.AutoSave(false);
            vm.currentUC.ResetViewport();

            vm.currentUC.CheckAutosave();
            vm.currentUC.AutoSaveAnswer(DialogResult.Yes);

            Assert.Single(ProcSurfaceObjectList.ProcSurfObj);
            Assert.True(ViewportManager.BSceneChanges);
            Assert.Equal(LocalizationResources.NoName, ViewportManager._viewportDesign_FileName.ShortFileName);
            // Clears the autosave so later tests are not offered it.
            AutoLUFSaveManager.ResetAutoSave();
        }
    
        [Fact]
        public void PrintToFileCapturesTheViewportAtTheSizeChosenBesideTheDesign()
        {
            SettingsManager.Init();
            ViewModelLogic vm = new ViewModelLogic();
            vm.Init_UCFDesign();
            string sFolder = Path.Combine(Path.GetTempPath(), "SmallJobsTests");
            Directory.CreateDirectory(sFolder);
            // Gives the design a path, so the print is written into its folder.
            ViewportManager._viewportDesign_FileName.SetViewportFileName(Path.Combine(sFolder, "plate.luf"), true, true);

            // What WPrinting does for an export to a file.
            vm.currentUC.InitPrint(false, "plate print", false, true, new Size(200, 100));

            // The PNG takes its name from the title passed to InitPrint.
            using (Image picture = Image.FromFile(Path.Combine(sFolder, "plate print.png")))
                Assert.Equal(new Size(200, 100), picture.Size);
            vm.currentUC.ResetViewport();
        }
    }
}
