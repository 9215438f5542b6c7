/*
 * Each test builds a fresh view model with NewViewModel, writes a bent part to a .luf file in a
 * temp folder with SaveBentPart, and reopens it with the recent-files command, as a user would. It
 * then runs one feature on the design: radius edit with undo, redo and save, unfolding to DXF,
 * mode switching, holes with a linear copy, batch unfolding, or walking a quotation list.
 * SettingsManager, ProcSurfaceObjectList and the modes hold static state, so every test resets the
 * settings and unfold destination first. SaveBentPart empties the design after writing, so what
 * the test opens comes only from the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CysaDex;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using RalnefenUnfoldCore;
using UnfoldFileFormat;
using UnfoldSettings;
using Xunit;

using static RalnefenUnfold.Tests.TestDesign;

namespace RalnefenUnfold.Tests
{
    /// <summary>
    /// 018_RalnefenUnfoldCore driven through 004's ViewModelLogic, as the main window joins them
    /// (the WinForms viewports run under Xvfb; no WPF control is created). The core's state is
    /// static, so these run with the other settings tests, one after the other.
    /// </summary>
    [Collection("UnfoldSettings")]
    public class RalnefenUnfoldCoreTests
    {
        /// <summary>
        /// One folder shared by every test; each test writes files under its own names, so a rerun
        /// overwrites them.
        /// </summary>
        private static readonly string _sFolder = Path.Combine(Path.GetTempPath(), "RalnefenUnfoldCoreTests");

        private static ViewModelLogic NewViewModel()
        {
            // Settings go back to their stored state, and the unfold destination is cleared, so a
            // folder or file name set by an earlier unfold test is not reused.
            SettingsManager.Init();
            UnfoldSettings.ApplicationContext.UnfoldDestFolder = null;
            UnfoldSettings.ApplicationContext.UnfoldDestFileName = null;
            Directory.CreateDirectory(_sFolder);
            ViewModelLogic vm = new ViewModelLogic();
            vm.Init_UCFDesign();
            vm.Init_UCUnfold();
            return vm;
        }

        /// <summary>
        /// Writes the bent part (TestDesign.AddBentPart, with a 30 mm flange when bFold) to sName;
        /// the design is emptied again.
        /// </summary>
        private static string SaveBentPart(ViewModelLogic vm, string sName, bool bFold = true)
        {
            AddBentPart(bFold ? 30 : 0);
            string sFileName = Path.Combine(_sFolder, sName);
            ProcSurfaceObjectList.SerializeToXMLFile(sFileName);
            // The viewport is reset once the file is written, so the later open cannot find the
            // part still in memory.
            vm.currentUC.ResetViewport();
            return sFileName;
        }

        private static void OpenRecent(ViewModelLogic vm, string sFileName)
        {
            // The file is added to the recent list first, because the command opens an entry of
            // that list; the tuple's second item is "1".
            RecentFiles.AddToRecentFiles(sFileName);
            vm.CMDOpenRecent.Execute(Tuple.Create<object, object>(null, "1"));
        }

        [Fact]
        public void DesignOpenedChangedUndoneRedoneSavedAndReadBack()
        {
            ViewModelLogic vm = NewViewModel();
            string sFileName = SaveBentPart(vm, "design.luf");
            OpenRecent(vm, sFileName);
            // The saved part is the plate, the fold and the 30 mm flange.
            Assert.Equal(3, ProcSurfaceObjectList.ProcSurfObj.Count);

            vm.EditRadiusOption = 0;
            vm.CMDEditMode.Execute(null);
            string sFold = vm.EditRadius[0].SRadiusName;
            // The old value is the fold's current radius, so Replace matches exactly that entry.
            vm.EditRadiusOldValue = vm.EditRadius[0].SRadiusValue;
            vm.EditRadiusNewValue = "5";
            vm.EditRadiusReplace.Execute(null);
            vm.ComputeEditRadius.Execute(null);
            Assert.Equal(5, ProcSurfaceObjectList.getProcSurObjByName(sFold).ModifiedRadius);

            // A ModifiedRadius of -1 is what the fold holds before the edit, so undo must bring it
            // back to that.
            vm.CMDUndo.Execute(null);
            Assert.Equal(-1, ProcSurfaceObjectList.getProcSurObjByName(sFold).ModifiedRadius);
            vm.CMDRedo.Execute(null);
            Assert.Equal(5, ProcSurfaceObjectList.getProcSurObjByName(sFold).ModifiedRadius);

            // The save goes to the opened file, so reopening it shows whether the edited radius
            // was written.
            vm.currentUC.SaveButton();
            vm.currentUC.ResetViewport();
            OpenRecent(vm, sFileName);
            Assert.Equal(5, ProcSurfaceObjectList.getProcSurObjByName(sFold).ModifiedRadius);
        }

        [Fact]
        public void UnfoldWritesTheFlatPatternAndRaisesUnfoldEnd()
        {
            ViewModelLogic vm = NewViewModel();
            // Thickness and radius are set before the part is drawn and saved, so the file and the
            // bend-table row looked up below both use 2 and 2.56.
            SettingsManager._settings.Ep = 2;
            SettingsManager._settings.dInteriorRadius = 2.56;
            OpenRecent(vm, SaveBentPart(vm, "unfold.luf"));
            UnfoldSettings.ApplicationContext.UnfoldDestFolder = _sFolder;
            UnfoldSettings.ApplicationContext.UnfoldDestFileName = "flat.dxf";
            // Without the rectangle, every line in the DXF belongs to the part, so its extent is
            // the flat size.
            SettingsManager.UnfoldFileDrawBoundingRectangle = false;
            UnfoldEndEventArgs end = null;
            // The handler only keeps the arguments; the asserts read them right after CMDUnfold
            // returns, so the unfold must finish inside that call.
            vm.currentUF.UnfoldEnd += args => end = args;

            vm.CMDUnfold.Execute(null);

            Assert.Equal(Path.Combine(_sFolder, "flat.dxf"), end.FilePath);
            Assert.Equal(4, end.ExternalContourEntitiesCount);
            // Read back from the lines of the DXF (no bounding rectangle drawn): the plate's flat part as
            // 001 holds it (cut back under the fold by the inner radius: 97.44), the strip of the fold
            // (angle x (inner radius + K x thickness), K of the bend table: 5.13) and the flange as 001
            // holds it (30), by the plate's 50.
            List<ProcSurfaceObject> objects = ProcSurfaceObjectList.ProcSurfObj.ToList();
            double dPlate = objects[0].ExtContourAdapt.Edges.Max(e => e.P0.X) - objects[0].ExtContourAdapt.Edges.Min(e => e.P0.X);
            // The flange stands up from the plate, so its length is measured along Z, while the
            // plate is measured along X.
            double dFlange = objects[2].ExtContourAdapt.Edges.Max(e => e.P0.Z) - objects[2].ExtContourAdapt.Edges.Min(e => e.P0.Z);
            // This picks the bend-table row for thickness 2 whose inner radius is 2.56; Single
            // throws if no row, or more than one, matches within 1e-6.
            double dK = SettingsManager.GetVESettings(true, 2, true).Single(x => Math.Abs(x._dIR - 2.56) < 1e-6)._dKFactor;
            double dStrip = Math.PI / 2 * (2.56 + dK * 2);
            ReadAutodesk reader = new ReadAutodesk(end.FilePath);
            reader.DoWork();
            List<Point3D> outline = reader.Entities.OfType<Line>().SelectMany(l => new[] { l.StartPoint, l.EndPoint }).ToList();
            Assert.Equal(100 - 2.56, dPlate, 6);
            // The flat width is the sum of the three parts; the DXF round trip is only checked to
            // 3 decimals.
            Assert.Equal(dPlate + dStrip + dFlange, outline.Max(q => q.X) - outline.Min(q => q.X), 3);
            Assert.Equal(50, outline.Max(q => q.Y) - outline.Min(q => q.Y), 3);
        }

        [Fact]
        public void ModeButtonShowsItsPanelAndLeavesThePreviousMode()
        {
            ViewModelLogic vm = NewViewModel();
            OpenRecent(vm, SaveBentPart(vm, "modes.luf"));

            vm.CMDTrimMode.Execute(null);
            Assert.True(vm.IsTrimModeVisible);
            Assert.True(TrimMode.IsEnable);

            // Switching to edit mode must turn trim mode off as well as hiding its panel.
            vm.CMDEditMode.Execute(null);
            Assert.False(vm.IsTrimModeVisible);
            Assert.False(TrimMode.IsEnable);
            Assert.True(vm.IsEditModeVisible);
            Assert.Equal(ModeType.EditMode, UserMode.EDesignMode);
        }

        [Fact]
        public void HolesAndALinearCopyAreCutThroughSetHoleParameter()
        {
            ViewModelLogic vm = NewViewModel();
            OpenRecent(vm, SaveBentPart(vm, "holes.luf", false));
            string sPlate = ProcSurfaceObjectList.ProcSurfObj[0].ObjectName;
            // The existing inner contours are counted so the new holes can be told apart from
            // them.
            int iHoles = ProcSurfaceObjectList.ProcSurfObj[0].IntContour.Count;

            vm.CMDHole.Execute(null);
            // The hole view model is created after the hole command; the message then names the
            // plate as the selected face.
            vm.Init_UCHoleDesign();
            vm.SendMessage("HOLE_FACE_SELECTED", new object[] { sPlate });
            ((ViewModelCircularHole)vm.VMHoleCreate.HoleSettings.ShapeSettings).Diameter = 8;
            vm.VMHoleCreate.Xpos = 20;
            vm.VMHoleCreate.Ypos = 25;
            vm.VMHoleCreate.HoleCopySettings.Copies = 3;
            ((ViewModelHoleLinearCopy)vm.VMHoleCreate.HoleCopySettings.CopySettings).Distance = 25;
            vm.VMHoleCreate.CMDCreateHoles.Execute(null);

            // The copies run across the 50 mm plate from 20: at 20 and 45; the third, at 70, would lie
            // off the plate and is not cut.
            List<CustomContour> lHoles = ProcSurfaceObjectList.getProcSurObjByName(sPlate).IntContour;
            Assert.Equal(iHoles + 2, lHoles.Count);
            // The mean Y of a hole's edge start points is its centre, rounded against float noise
            // and sorted before comparing.
            Assert.Equal(new[] { 20.0, 45 }, lHoles.Skip(iHoles).Select(h => Math.Round(h.Edges.Average(e => e.P0.Y), 6)).OrderBy(y => y));
        }

        [Fact]
        public void BatchModeUnfoldsEachDesignOfTheList()
        {
            ViewModelLogic vm = NewViewModel();
            // NewViewModel leaves no destination set, and the asserts expect each flat pattern
            // next to its design under the same base name.
            List<string> lFiles = new List<string>() { SaveBentPart(vm, "batch1.luf"), SaveBentPart(vm, "batch2.luf") };
            vm.Init_UCOS();

            BatchMode.Init(vm.currentUC_OS, true);
            BatchMode.ImportMultiFiles(lFiles, vm.currentUC);

            Assert.True(File.Exists(Path.Combine(_sFolder, "batch1.dxf")));
            Assert.True(File.Exists(Path.Combine(_sFolder, "batch2.dxf")));
        }

        [Fact]
        public void QuotationModeWalksTheFilesOfItsList()
        {
            ViewModelLogic vm = NewViewModel();
            // Each inner list is one quotation entry holding one design.
            List<List<string>> lFiles = new List<List<string>>() { new List<string>() { SaveBentPart(vm, "quote1.luf") }, new List<string>() { SaveBentPart(vm, "quote2.luf") } };
            string sQuotation = Path.Combine(_sFolder, "quote.qlu");
            ExportManager.WriteQLU(sQuotation, lFiles);
            vm.Init_UCOS();

            QuotationMode.Init(sQuotation, vm.currentUC, vm.currentUC_OS);
            // NextFile gives the first entry; loading it, then stepping forward and back, should
            // leave the index at 0.
            QuotationMode.Load(QuotationMode.NextFile());
            Assert.EndsWith("quote1.luf", vm.FileName);
            QuotationMode.LoadNextFile();
            Assert.EndsWith("quote2.luf", vm.FileName);
            QuotationMode.LoadPreviousFile();
            Assert.Equal(0, QuotationMode._iCurrentFileIndex);
        }
    }
}
