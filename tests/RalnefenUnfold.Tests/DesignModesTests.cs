using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CysaDex;
using RalnefenUnfoldCore;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using UnfoldFileFormat;
using UnfoldSettings;
using Xunit;

using static RalnefenUnfold.Tests.TestDesign;

namespace RalnefenUnfold.Tests
{
    /// <summary>
    /// The design modes driven as a user does: a mode button of 004's ViewModelLogic, then mouse
    /// events on the design viewport at the screen point of a known corner, edge or face (from the
    /// view's world-to-screen mapping). Each change is taken back by Undo.
    /// </summary>
    [Collection("UnfoldSettings")]
    public class DesignModesTests
    {
        private static readonly string _sFolder = Path.Combine(Path.GetTempPath(), "DesignModesTests");

        private static List<ProcSurfaceObject> Objects => ProcSurfaceObjectList.ProcSurfObj.ToList();

        /// <summary>
        /// Opens a 100 x 50 plate (in XY, 10 thick along +Z, seen from above), its outline turned as
        /// a DXF opens (clockwise seen from above), and, with bFold, the fold and 40 long flange pull
        /// mode makes on its right edge (the fold's edge as the outline runs, the flange going on the
        /// way 001 turns the fold: down, away from the depth), with the holes given.
        /// </summary>
        private static ViewModelLogic OpenPlate(bool bFold, List<ICurve> holes = null)
        {
            SettingsManager.Init();
            Directory.CreateDirectory(_sFolder);
            ViewModelLogic vm = new ViewModelLogic();
            vm.Init_UCFDesign();
            vm.currentUC.Size = new Size(800, 600);
            vm.currentUC.ResetViewport();
            AddBentPart(bFold ? 40 : 0, holes);
            SaveAndOpen(vm, Path.Combine(_sFolder, "plate.luf"));
            return vm;
        }

        [Fact]
        public void CreateAndProfileModesBuildFromTheClickedPoints()
        {
            ViewModelLogic vm = OpenPlate(false);
            vm.currentUC.ResetViewport();
            // Three corners of an outline left unfinished, then New and Box: the next outline starts afresh.
            vm.currentUC.CreateModeButton();
            foreach (Point3D p in new[] { new Point3D(0, -40, 0), new Point3D(60, -40, 0), new Point3D(60, -20, 0) })
                Click(p);
            vm.currentUC.StartModeButton();
            vm.currentUC.CreateModeButton();
            foreach (Point3D p in new[] { new Point3D(0, 0, 0), new Point3D(60, 0, 0), new Point3D(60, 30, 0), new Point3D(0, 30, 0) })
                Click(p);
            Assert.Empty(Objects);
            Click(new Point3D(0, 0, 0));
            ProcSurfaceObject plate = Assert.Single(Objects);
            Assert.Equal(6, ProcSurfaceObjectList.SingleViewportLayout.Blocks[plate.ObjectName].Entities.Count);
            Assert.Equal(4, plate.ExtContourAdapt.Edges.Count);
            Assert.Equal(60, Extent(plate, p => p.X), 6);
            Assert.Equal(30, Extent(plate, p => p.Y), 6);
            vm.CMDUndo.Execute(null);
            Assert.Empty(Objects);

            // Profile: the Z line 0,0 - 60,0 - 60,30 - 100,30 (ended by a click back on its last point), 40 wide.
            vm.currentUC.ProfilModeButton();
            UserMode.ProfilModeSet.Width = 40;
            foreach (Point3D p in new[] { new Point3D(0, 0, 0), new Point3D(60, 0, 0), new Point3D(60, 30, 0), new Point3D(100, 30, 0), new Point3D(100, 30, 0) })
                Click(p);
            Assert.Equal(5, Objects.Count);
            Assert.True(Objects[1].FoldingObject);
            Assert.Equal(40, Extent(Objects[2], p => p.Z), 6);
            Assert.Equal(0, Extent(Objects[2], p => p.X), 6);
            // The middle flange's sheet goes on from its fold's end, outside the line (x 60 to 60 + thickness);
            // the second fold stands on that outer face and turns right, the last flange on the line y = 30.
            double dThickness = Objects[2].SheetThickness;
            Assert.Equal(dThickness, Objects[2].DepthDirection.X, 6);
            Assert.Equal(60 + dThickness, Objects[3].OrigEdgeP1.X, 6);
            Assert.Equal(60 + dThickness + Objects[3].Radius, Objects[4].OrigEdgeP1.X, 6);
            Assert.Equal(30, Objects[4].OrigEdgeP1.Y, 6);
            Assert.True(Objects[4].Direction.X > 0);
            vm.CMDUndo.Execute(null);
            Assert.Empty(Objects);
        }

        [Fact]
        public void UndoAfterAFullHistoryTakesBackOnlyTheNewStep()
        {
            // 50 plates fill the 50-step history; three are undone, one more is drawn, and Undo
            // takes back that one alone, not one of the three undone before.
            ViewModelLogic vm = OpenPlate(false);
            vm.currentUC.CreateModeButton();
            for (int i = 0; i < 51; i++)
            {
                double x = (i % 10) * 20, y = -40 - (i / 10) * 20;
                foreach (Point3D p in new[] { new Point3D(x, y, 0), new Point3D(x + 10, y, 0), new Point3D(x + 10, y + 10, 0), new Point3D(x, y + 10, 0), new Point3D(x, y, 0) })
                    Click(p);
            }
            Assert.Equal(52, Objects.Count);
            for (int i = 0; i < 3; i++)
                vm.CMDUndo.Execute(null);
            Assert.Equal(49, Objects.Count);
            foreach (Point3D p in new[] { new Point3D(0, 20, 0), new Point3D(10, 20, 0), new Point3D(10, 30, 0), new Point3D(0, 30, 0), new Point3D(0, 20, 0) })
                Click(p);
            Assert.Equal(50, Objects.Count);
            vm.CMDUndo.Execute(null);
            Assert.Equal(49, Objects.Count);
        }

        [Fact]
        public void PullAndNotchModesAddAFoldAndAFlangeOnTheFreeEdgeUnderTheMouse()
        {
            ViewModelLogic vm = OpenPlate(false);
            vm.currentUC.PullModeButton();
            Click(new Point3D(200, 25, 0));
            Click(new Point3D(50, 25, 0));
            Assert.Single(Objects);

            // Dragged 30 from the right edge; that edge is then taken.
            Click(new Point3D(100, 25, 0), new Point3D(130, 25, 0));
            Assert.Equal(3, Objects.Count);
            Click(new Point3D(100, 25, 0));
            Assert.Equal(3, Objects.Count);
            Assert.True(Objects[1].FoldingObject);
            Assert.Equal(Objects[1].ObjectName, Objects[2].ParentBlockName);
            Assert.Equal(30, Extent(Objects[2], p => p.Z), 6);
            Assert.Equal(50, Extent(Objects[2], p => p.Y), 6);

            vm.CMDUndo.Execute(null);
            Assert.Single(Objects);

            // Notch mode: the fold on the left edge is a relief bend, cut with the settings' notch.
            SettingsManager._settings.dNotchWidth = 4;
            SettingsManager._settings.dNotchDepth = 3;
            vm.currentUC.NotchModeButton();
            Click(new Point3D(0, 25, 0));
            Assert.Equal(3, Objects.Count);
            Assert.Equal(1, Objects[1].CreationMode);
            Assert.Equal(2, Objects[1].NotchFoldingType);
            Assert.Equal(0, Objects[1].ExtContourAdapt.Edges.Max(e => e.P0.X), 6);
            vm.CMDUndo.Execute(null);
            Assert.Single(Objects);
        }

        [Fact]
        public void CornerModesRoundChamferAndNotchTheCornerUnderTheMouse()
        {
            ViewModelLogic vm = OpenPlate(false);
            SettingsManager._settings.dCornerAdjustmentRadius = 5;
            SettingsManager._settings.dNotchWidth = 4;
            SettingsManager._settings.dNotchDepth = 3;
            ProcSurfaceObject plate = Objects[0];

            vm.currentUC.SmoothCornerModeButton();
            Click(new Point3D(50, 25, 10));
            Assert.Equal(4, Objects[0].ExtContourAdapt.Edges.Count);
            Click(new Point3D(0, 0, 10));
            Assert.Contains(Objects[0].ExtContourAdapt.Edges, e => e.IEdgeType == 1 && e.P0.DistanceTo(new Point3D(5, 0, 0)) < 1e-6);

            vm.currentUC.ChamferModeButton();
            Click(new Point3D(0, 50, 10));
            Assert.Contains(Objects[0].ExtContourAdapt.Edges, e => e.P0.DistanceTo(new Point3D(0, 45, 0)) < 1e-6 && e.P1.DistanceTo(new Point3D(5, 50, 0)) < 1e-6);

            vm.currentUC.GrugeageModeButton();
            Click(new Point3D(100, 50, 10));
            Assert.Contains(Objects[0].ExtContourAdapt.Edges, e => e.P0.DistanceTo(new Point3D(96, 47, 0)) < 1e-6);
            Assert.Equal(8, Objects[0].ExtContourAdapt.Edges.Count);

            for (int i = 0; i < 3; i++)
                vm.CMDUndo.Execute(null);
            Assert.Equal(4, Objects[0].ExtContourAdapt.Edges.Count);
            Assert.All(Objects[0].ExtContourAdapt.Edges, e => Assert.Equal(0, e.IEdgeType));
        }

        [Fact]
        public void DeleteAndFilmModesActOnThePickedObjectAndFace()
        {
            ViewModelLogic vm = OpenPlate(true);
            vm.currentUC.ProtectiveFilmButton();
            Click(new Point3D(50, 25, 10));
            Assert.Equal(1, Objects[0].ProtectiveFilm);
            vm.CMDUndo.Execute(null);
            Assert.Equal(-1, Objects[0].ProtectiveFilm);

            vm.currentUC.DeleteModeButton();
            Click(new Point3D(-50, 25, 10));
            Assert.Equal(3, Objects.Count);
            Click(new Point3D(50, 25, 10));
            Assert.Empty(Objects);
            vm.CMDUndo.Execute(null);
            Assert.Equal(3, Objects.Count);
        }

        [Fact]
        public void DeleteModeRemovesTheHoleBesideTheClick()
        {
            ViewModelLogic vm = OpenPlate(true, new List<ICurve>() { new Circle(new Point3D(30, 25, 0), 4) });
            vm.currentUC.DeleteModeButton();
            // On the face, 1 mm beside the d8 hole's edge (within the pick tolerance).
            Click(new Point3D(35, 25, 10));
            Assert.Equal(3, Objects.Count);
            Assert.Empty(Objects[0].IntContour);
        }

        [Fact]
        public void DeleteModeGivesThePlateItsEdgeBackWithTheFlange()
        {
            ViewModelLogic vm = OpenPlate(true);
            Assert.True(Objects[0].ExtContourAdapt.Edges.Max(e => e.P0.X) < 99);
            vm.currentUC.DeleteModeButton();
            // On the flange, which is seen edge on from above.
            Click(new Point3D(Objects[2].ExtContourAdapt.Edges[0].P0.X, 25, -20));
            ProcSurfaceObject plate = Assert.Single(Objects);
            Assert.Equal(100, Extent(plate, p => p.X), 6);
            Assert.Equal(50, Extent(plate, p => p.Y), 6);
        }

        [Fact]
        public void MeasureAndHoleModesReportWhatIsUnderTheMouse()
        {
            ViewModelLogic vm = OpenPlate(false);
            string sMeasure = null;
            vm.currentUC.statusBar += args => sMeasure = args.position;
            vm.currentUC.MeasureModeButton();
            Click(new Point3D(0.5, 0.5, 10));
            Click(new Point3D(99.5, 49.5, 10));
            Assert.Equal(StringProcess.GetString(Math.Round(Math.Sqrt(100 * 100 + 50 * 50), 3)), sMeasure);

            vm.CMDHole.Execute(null);
            vm.Init_UCHoleDesign();
            Click(new Point3D(50, 25, 10));
            Assert.NotNull(vm.VMHoleCreate);
            Mouse("OnMouseMove", new Point3D(30, 20, 10), MouseButtons.None);
            double dX = vm.VMHoleCreate.Xpos, dY = vm.VMHoleCreate.Ypos;
            Assert.True(dX > 0 && dY > 0);
            vm.currentUC.AddHolesButton();
            Assert.Single(Objects[0].IntContour);
            vm.CMDUndo.Execute(null);
            Assert.Empty(Objects[0].IntContour);
        }

        [Fact]
        public void TrimModeCutsThePickedObjectByThePlaneOfThePickedFace()
        {
            ViewModelLogic vm = OpenPlate(false);
            // A plate standing across the first one at x = 60 (its outline clockwise seen from +X, its
            // depth side), seen from a corner.
            Point3D[] p = { new Point3D(60, -10, -20), new Point3D(60, -10, 20), new Point3D(60, 60, 20), new Point3D(60, 60, -20) };
            string sWall = ProcSurfaceObjectList.addProcSurfObj(new CompositeCurve(new List<ICurve>() { new Line(p[0], p[1]), new Line(p[1], p[2]), new Line(p[2], p[3]), new Line(p[3], p[0]) }), new List<ICurve>(), Vector3D.AxisX);
            ProcSurfaceObjectList.AddToDrawingList(sWall);
            ProcSurfaceObjectList.RefreshAndDrawObjects();
            ProcSurfaceObjectList.SingleViewportLayout.SetView(viewType.Isometric);
            ProcSurfaceObjectList.SingleViewportLayout.ZoomFit();

            vm.CMDTrimMode.Execute(null);
            Click(new Point3D(60, 25, 18));
            Click(new Point3D(20, 25, 10));
            Assert.Equal(60, Objects[0].ExtContourAdapt.Edges.Min(e => e.P0.X), 6);
            Assert.Equal(100, Objects[0].ExtContourAdapt.Edges.Max(e => e.P0.X), 6);
            vm.CMDUndo.Execute(null);
            Assert.Equal(0, Objects[0].ExtContourAdapt.Edges.Min(e => e.P0.X), 6);

            TrimMode.FlipPlane();
            Click(new Point3D(60, 25, 18));
            Click(new Point3D(80, 25, 10));
            Assert.Equal(0, Objects[0].ExtContourAdapt.Edges.Min(e => e.P0.X), 6);
            Assert.Equal(60, Objects[0].ExtContourAdapt.Edges.Max(e => e.P0.X), 6);
        }
    }
}
