using System.Collections.Generic;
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
    /// The licence level and the autosave restore, through the settings and the core as the program
    /// reaches them.
    /// </summary>
    [Collection("UnfoldSettings")]
    public class SmallJobsTests
    {
        [Fact]
        public void ALevelWrittenInTheStoreRaisesNoLicence()
        {
            SettingsManager.Init();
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
            AutoLUFSaveManager.AutoSave(false);
            vm.currentUC.ResetViewport();

            vm.currentUC.CheckAutosave();
            vm.currentUC.AutoSaveAnswer(DialogResult.Yes);

            Assert.Single(ProcSurfaceObjectList.ProcSurfObj);
            Assert.True(ViewportManager.BSceneChanges);
            Assert.Equal(LocalizationResources.NoName, ViewportManager._viewportDesign_FileName.ShortFileName);
            AutoLUFSaveManager.ResetAutoSave();
        }
    }
}
