using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CysaDex;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using RalnefenUnfoldCore;
using UnfoldFileFormat;
using UnfoldSettings;
using Xunit;

namespace RalnefenUnfold.Tests
{
    /// <summary>
    /// The parameters window of 018 (UCFDesign.SettingsButton) opened by 004's commands as the
    /// main window joins them. The window is modal: while it is open, the test fills it from
    /// Application.Idle, as a user would, and presses its buttons.
    /// </summary>
    [Collection("UnfoldSettings")]
    public class ParametersTests
    {
        /// <summary>
        /// Runs the command; fill gets each parameters window it opens (a failure in fill closes
        /// the window and is thrown once the command is back).
        /// </summary>
        private static void WithWindow(Action command, Action<Form> fill)
        {
            Form seen = null;
            Exception failure = null;
            EventHandler idle = (sender, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible);
                if (form != null && form != seen)
                {
                    seen = form;
                    try
                    {
                        fill(form);
                    }
                    catch (Exception ex)
                    {
                        failure = ex;
                        form.Close();
                    }
                }
            };
            Application.Idle += idle;
            try
            {
                command();
            }
            finally
            {
                Application.Idle -= idle;
            }
            Assert.NotNull(seen);
            if (failure != null)
                throw failure;
        }

        private static T Find<T>(Form form, string sName) where T : Control
        {
            return (T)form.Controls.Find(sName, true).Single();
        }

        /// <summary>
        /// Runs the test on a view model made as the main window makes it, over an empty design;
        /// the stored parameters are kept aside and written back, and the design emptied, after.
        /// </summary>
        private static void WithViewModel(Action<ViewModelLogic> test)
        {
            Settings before = SettingsManager.ReadSettings(true);
            List<MaterialEntry> lMaterials = SettingsManager._lMaterialSettings;
            SettingsManager.Init();
            ViewModelLogic vm = new ViewModelLogic();
            vm.Init_UCFDesign();
            vm.Init_UCUnfold();
            vm.currentUC.ResetViewport();
            try
            {
                test(vm);
            }
            finally
            {
                vm.currentUC.ResetViewport();
                SettingsManager._lMaterialSettings = lMaterials;
                SettingsManager.WriteSettings(before, true);
            }
        }

        /// <summary>A 100 x 50 plate, its outline turned as a DXF opens (clockwise seen from above).</summary>
        private static string AddPlate()
        {
            Point3D[] p = { new Point3D(0, 0, 0), new Point3D(0, 50, 0), new Point3D(100, 50, 0), new Point3D(100, 0, 0) };
            CompositeCurve outline = new CompositeCurve(new List<ICurve>() { new Line(p[0], p[1]), new Line(p[1], p[2]), new Line(p[2], p[3]), new Line(p[3], p[0]) });
            return ProcSurfaceObjectList.addProcSurfObj(outline, new List<ICurve>(), Vector3D.AxisZ);
        }

        [Fact]
        public void EditParametersOkStoresThicknessRadiusAndMaterialForTheNextObjects() => WithViewModel(vm =>
        {
            SettingsManager._lMaterialSettings = new List<MaterialEntry>()
            {
                new MaterialEntry("Steel", 2, new List<MaterialToneEntry>() { new MaterialToneEntry("Raw", 1) }, new List<MaterialThicknessEntry>()),
                new MaterialEntry("Copper", 7, new List<MaterialToneEntry>() { new MaterialToneEntry("Red", 1), new MaterialToneEntry("Green", 2) }, new List<MaterialThicknessEntry>()),
            };

            WithWindow(() => vm.CMDSettings.Execute(null), form =>
            {
                Find<TextBox>(form, "TxtEp").Text = "2";
                Find<TextBox>(form, "TxtRadius").Text = "3,5";
                Find<ComboBox>(form, "CmbMaterial").SelectedIndex = 1;
                Find<ComboBox>(form, "CmbTone").SelectedIndex = 1;
                form.AcceptButton.PerformClick();
            });

            Settings stored = SettingsManager.ReadSettings(true);
            Assert.Equal(new object[] { 2.0, 3.5, 7, "Copper", "Green" },
                new object[] { stored.Ep, stored.dInteriorRadius, stored.iMaterialType, stored.sMaterialType, stored.sMaterialTone });

            string sPlate = AddPlate();
            Point3D p1 = new Point3D(100, 50, 0), p2 = new Point3D(100, 0, 0);
            string sFold = ProcSurfaceObjectList.addProcSurfObj(ref p1, ref p2, Vector3D.AxisX, Vector3D.AxisZ, 90, 0, sPlate, true);
            ProcSurfaceObject fold = ProcSurfaceObjectList.getProcSurObjByName(sFold);
            Assert.Equal(2, ProcSurfaceObjectList.getProcSurObjByName(sPlate).SheetThickness);
            Assert.Equal(new object[] { 2.0, 3.5, 7 }, new object[] { fold.SheetThickness, fold.Radius, fold.MaterialType });
        });

        [Fact]
        public void RefusedValuesKeepTheStoredOnesAndCancelChangesNothing() => WithViewModel(vm =>
        {
            Settings settings = SettingsManager._settings;
            double dEp = settings.Ep, dRadius = settings.dInteriorRadius;

            // Box mode asks for the parameters first: Cancel leaves them.
            WithWindow(() => vm.StartBoxMode.Execute(null), form =>
            {
                Find<TextBox>(form, "TxtEp").Text = "4";
                form.CancelButton.PerformClick();
            });
            Assert.Equal(dEp, SettingsManager.ReadSettings(true).Ep);

            // Custom quick measure opens the window on its page; OK with refused values gives them
            // back their stored values and stays open, a second OK stores the rest.
            string[] sAfterRefusal = null;
            int iPage = -1;
            bool bOpenAfterRefusal = false;
            WithWindow(() => vm.ProfileModeQuickMeasureType = QuickMeasureType.Custom, form =>
            {
                iPage = form.Controls.OfType<TabControl>().Single().SelectedIndex;
                Find<TextBox>(form, "TxtEp").Text = "abc";
                Find<TextBox>(form, "TxtRadius").Text = "0";
                Find<TextBox>(form, "TxtCota1").Text = "12";
                Find<TextBox>(form, "TxtCota2").Text = "1.5";
                form.AcceptButton.PerformClick();
                sAfterRefusal = new[] { "TxtEp", "TxtRadius", "TxtCota2" }.Select(s => Find<TextBox>(form, s).Text).ToArray();
                bOpenAfterRefusal = form.DialogResult == DialogResult.None;
                form.AcceptButton.PerformClick();
            });

            settings = SettingsManager.ReadSettings(true);
            Assert.Equal(1, iPage);
            Assert.True(bOpenAfterRefusal);
            Assert.Equal(new[] { StringProcess.GetString(dEp), StringProcess.GetString(dRadius), "-1" }, sAfterRefusal);
            Assert.Equal(new object[] { dEp, dRadius, 12, -1 }, new object[] { settings.Ep, settings.dInteriorRadius, settings.iCota_endFace0, settings.iCota_endFace1 });
        });

        [Fact]
        public void DesignOfAnotherThicknessIsReportedIncompatible() => WithViewModel(vm =>
        {
            string sEp = StringProcess.GetString(SettingsManager._settings.Ep);
            AddPlate();

            WithWindow(() => vm.CMDSettings.Execute(null), form =>
            {
                Find<TextBox>(form, "TxtEp").Text = "1";
                form.AcceptButton.PerformClick();
            });
            Assert.True(vm.AreCurrentParametersIncompatible);

            WithWindow(() => vm.CMDSettings.Execute(null), form =>
            {
                Find<TextBox>(form, "TxtEp").Text = sEp;
                form.AcceptButton.PerformClick();
            });
            Assert.False(vm.AreCurrentParametersIncompatible);
        });
    }
}
