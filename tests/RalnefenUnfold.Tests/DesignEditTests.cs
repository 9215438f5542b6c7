using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using CysaDex;
using devDept.Eyeshot;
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
    /// The design's edits through 004's ViewModelLogic and the core: bend radius, split, DXF
    /// opened as a plate.
    /// </summary>
    [Collection("UnfoldSettings")]
    public class DesignEditTests
    {
        private static readonly string _sFolder = Path.Combine(Path.GetTempPath(), "DesignEditTests");

        private static ViewModelLogic NewViewModel()
        {
            SettingsManager.Init();
            Directory.CreateDirectory(_sFolder);
            ViewModelLogic vm = new ViewModelLogic();
            vm.Init_UCFDesign();
            vm.Init_UCUnfold();
            vm.currentUC.ResetViewport();
            return vm;
        }

        /// <summary>
        /// Opens the file as the user does from the recent list; a .luf is first written from
        /// the design built.
        /// </summary>
        private static void Open(ViewModelLogic vm, string sFileName)
        {
            if (sFileName.EndsWith(".luf"))
            {
                ProcSurfaceObjectList.SerializeToXMLFile(sFileName);
                vm.currentUC.ResetViewport();
            }
            RecentFiles.AddToRecentFiles(sFileName);
            vm.CMDOpenRecent.Execute(Tuple.Create<object, object>(null, "1"));
        }

        /// <summary>
        /// A 100 x 50 plate with a hole, and on its right and left edges a 90 degree fold of
        /// radius 10 and a 20 mm flange. The outline runs as a DXF opens (clockwise seen along
        /// the depth) and each fold's edge as the outline runs. Returns the plate's name.
        /// </summary>
        private static string BuildFoldedPlate()
        {
            Point3D[] p = { new Point3D(0, 0, 0), new Point3D(0, 50, 0), new Point3D(100, 50, 0), new Point3D(100, 0, 0) };
            CompositeCurve outline = new CompositeCurve(new List<ICurve>() { new Line(p[0], p[1]), new Line(p[1], p[2]), new Line(p[2], p[3]), new Line(p[3], p[0]) });
            string sPlate = ProcSurfaceObjectList.addProcSurfObj(outline, new List<ICurve>() { new Circle(Plane.XY, new Point3D(50, 25, 0), 5) }, Vector3D.AxisZ);
            foreach (Vector3D vOut in new[] { Vector3D.AxisX, -1 * Vector3D.AxisX })
            {
                Point3D p1 = vOut.X > 0 ? p[2] : p[0], p2 = vOut.X > 0 ? p[3] : p[1];
                string sFold = ProcSurfaceObjectList.addProcSurfObj(ref p1, ref p2, vOut, Vector3D.AxisZ, 90, 0, sPlate, true, 10);
                ProcSurfaceObjectList.addProcSurfObj(ref p1, ref p2, -20 * Vector3D.AxisZ, vOut, 0, 1, sFold, true);
            }
            return sPlate;
        }

        /// <summary>
        /// A dWidth x dHeight plate clicked in create mode, a dFlange flange pulled on its right edge and,
        /// when dSecond is not 0, a dSecond flange pulled on that flange's lower edge (seen from a corner),
        /// folds of radius 10.
        /// </summary>
        private static void DrawPlateAndFlanges(ViewModelLogic vm, double dWidth, double dHeight, double dFlange, double dSecond)
        {
            SettingsManager._settings.dInteriorRadius = 10;
            vm.currentUC.Size = new Size(800, 600);
            vm.currentUC.ResetViewport();
            vm.currentUC.CreateModeButton();
            foreach (Point3D p in new[] { new Point3D(0, 0, 0), new Point3D(dWidth, 0, 0), new Point3D(dWidth, dHeight, 0), new Point3D(0, dHeight, 0), new Point3D(0, 0, 0) })
                Click(p);
            vm.currentUC.PullModeButton();
            UserMode.ProfilModeSet.Width = dFlange;
            Click(new Point3D(dWidth, dHeight / 2, 0));
            if (dSecond == 0)
                return;
            ProcSurfaceObjectList.SingleViewportLayout.SetView(viewType.Isometric);
            ProcSurfaceObjectList.SingleViewportLayout.ZoomFit();
            UserMode.ProfilModeSet.Width = dSecond;
            double dLowest = ProcSurfaceObjectList.ProcSurfObj[2].ExtContourAdapt.Edges.Min(e => e.P0.Z);
            Click(new Point3D(dWidth, dHeight / 2, dLowest));
        }

        /// <summary>The edit panel, option Keep: each radius sOld replaced by sNew, then Compute.</summary>
        private static void EditRadius(ViewModelLogic vm, string sOld, string sNew)
        {
            vm.EditRadiusOption = 0;
            vm.CMDEditMode.Execute(null);
            vm.EditRadiusOldValue = sOld;
            vm.EditRadiusNewValue = sNew;
            vm.EditRadiusReplace.Execute(null);
            vm.ComputeEditRadius.Execute(null);
        }

        [Fact]
        public void RadiusChangeKeepsThePlateWholeAndMovesTheFlanges()
        {
            ViewModelLogic vm = NewViewModel();
            string sPlate = BuildFoldedPlate();
            Open(vm, Path.Combine(_sFolder, "radius.luf"));
            ProcSurfaceObject fold = ProcSurfaceObjectList.ProcSurfObj[1], flange = ProcSurfaceObjectList.ProcSurfObj[2];
            double dFoldX = fold.OrigEdgeP1.X;
            Assert.Equal(-10, flange.OrigEdgeP1.Z, 6);

            EditRadius(vm, "10", "3");

            ProcSurfaceObject plate = ProcSurfaceObjectList.getProcSurObjByName(sPlate);
            fold = ProcSurfaceObjectList.ProcSurfObj[1];
            flange = ProcSurfaceObjectList.ProcSurfObj[2];
            Assert.Equal(3, fold.Radius);
            Assert.Equal(4, plate.ExtContourAdapt.Edges.Count);
            Assert.Single(plate.IntContour);
            // The plate's flat part now reaches the new fold's start, and the fold its flange.
            Assert.True(fold.OrigEdgeP1.X > dFoldX);
            Assert.Equal(new[] { 0.0, 50.0 }, plate.ExtContourAdapt.Edges.Select(e => Math.Round(e.P0.Y, 6)).Distinct().OrderBy(y => y));
            Assert.Equal(fold.OrigEdgeP1.X, plate.ExtContourAdapt.Edges.Max(e => e.P0.X), 6);
            Assert.Equal(-3, flange.OrigEdgeP1.Z, 6);
            Assert.Equal(-23, flange.ExtContourAdapt.Edges.Min(e => e.P0.Z), 6);
        }

        [Fact]
        public void RadiusChangeAndSplitOnAChainMoveEachFoldWithTheFaceItStandsOn()
        {
            ViewModelLogic vm = NewViewModel();
            DrawPlateAndFlanges(vm, 100, 50, 30, 20);
            Assert.Equal(new[] { false, true, false, true, false }, ProcSurfaceObjectList.ProcSurfObj.Select(o => o.FoldingObject));

            EditRadius(vm, "10", "3");

            // The second fold stands where the first flange now ends, and the second flange on its end.
            List<ProcSurfaceObject> objects = ProcSurfaceObjectList.ProcSurfObj.ToList();
            Point3D pEnd1, pEnd2;
            objects[3].getEndSurfaceFolding(out pEnd1, out pEnd2);
            Assert.Equal(3, objects[3].Radius);
            Assert.Equal(objects[2].ExtContourAdapt.Edges.Min(e => e.P0.Z), objects[3].OrigEdgeP1.Z, 6);
            Assert.Equal(0, objects[4].OrigEdgeP1.DistanceTo(pEnd1), 6);
            Assert.Equal(objects[3].OrigEdgeP1.Z - 3, objects[4].ExtContourAdapt.Edges.Max(e => e.P0.Z), 6);

            // The first fold split in 4 (radius 1): the first flange moves onto the last new fold's end, and the
            // second fold and flange go with it, still turning inwards.
            vm.currentUC.ComputeSplitRadius(objects[1].ObjectName, 1, 4, vm.currentUC_OS);
            objects = ProcSurfaceObjectList.ProcSurfObj.ToList();
            Assert.Equal(13, objects.Count);
            objects[11].getEndSurfaceFolding(out pEnd1, out pEnd2);
            Assert.Equal(objects[10].OrigEdgeP1.X, objects[11].OrigEdgeP1.X, 6);
            Assert.Equal(objects[10].ExtContourAdapt.Edges.Min(e => e.P0.Z), objects[11].OrigEdgeP1.Z, 6);
            Assert.Equal(0, objects[12].OrigEdgeP1.DistanceTo(pEnd1), 6);
            Assert.Equal(objects[11].OrigEdgeP1.X - 3, objects[12].ExtContourAdapt.Edges.Max(e => e.P0.X), 6);
        }

        [Fact]
        public void LargeRadiusKeepsTheDrawnPlatesFourCorners()
        {
            // A 100 x 60 plate with a 40 flange, alone or followed by a 15 flange turning back under the
            // plate: the plate keeps its corners, cut back to the fold's start at 100 - R.
            foreach (double dSecond in new[] { 0.0, 15 })
                foreach (double dRadius in new[] { 50.0, 60 })
                {
                    ViewModelLogic vm = NewViewModel();
                    DrawPlateAndFlanges(vm, 100, 60, 40, dSecond);
                    EditRadius(vm, "10", dRadius.ToString());
                    Assert.Equal(new[] { "0 0", "0 60", (100 - dRadius) + " 0", (100 - dRadius) + " 60" },
                        ProcSurfaceObjectList.ProcSurfObj[0].ExtContourAdapt.Edges.Select(e => Math.Round(e.P0.X, 6) + " " + Math.Round(e.P0.Y, 6)).OrderBy(c => c));
                }
        }

        [Fact]
        public void SplitTurnsTheFoldIntoThePartsAsked()
        {
            ViewModelLogic vm = NewViewModel();
            BuildFoldedPlate();
            Open(vm, Path.Combine(_sFolder, "split.luf"));
            vm.EditRadiusOption = 0;
            vm.CMDEditMode.Execute(null);
            string sFold = vm.EditRadius[0].SRadiusName;
            ProcSurfaceObject flange = ProcSurfaceObjectList.ProcSurfObj[2];
            Point3D pFlange = flange.OrigEdgeP1.Clone() as Point3D;

            vm.currentUC.ComputeSplitRadius(sFold, 3, 3, vm.currentUC_OS);

            // A half fold, then three parts each followed by a fold, the last one a half fold.
            List<ProcSurfaceObject> lChain = ProcSurfaceObjectList.ProcSurfObj.Skip(1).Take(7).ToList();
            Assert.Null(ProcSurfaceObjectList.getProcSurObjByName(sFold));
            Assert.Equal(new[] { true, false, true, false, true, false, true }, lChain.Select(o => o.FoldingObject));
            Assert.All(lChain.Where(o => o.FoldingObject), o => Assert.Equal(3, o.Radius));
            Assert.Equal(new[] { 15.0, 30, 30, 15 }, lChain.Where(o => o.FoldingObject).Select(o => Math.Round(o.GetCylindricalRadAngle() * 180 / Math.PI, 6)));
            Assert.Equal(5, vm.EditRadius.Count);
            // The flange hangs on the last fold, still downwards and near where the fold's arc ended.
            Assert.Same(flange, ProcSurfaceObjectList.ProcSurfObj[8]);
            Assert.Equal(lChain.Last().ObjectName, flange.ParentBlockName);
            Assert.Equal(-1, flange.Direction.Z / flange.Direction.Length, 6);
            Assert.InRange(flange.OrigEdgeP1.DistanceTo(pFlange), 0, 5);
        }

        [Fact]
        public void SplitAfterARadiusChangeKeepsThePlateAndUnfoldsToOneOutline()
        {
            ViewModelLogic vm = NewUnfoldViewModel(_sFolder, "split55.dxf");
            // A 110 x 60 plate clicked in create mode and a 40 mm flange pulled on its right edge; radius 55 through
            // the edit panel, so that the fold takes as much as the plate keeps, then the row picked in the grid and
            // its fold split in 4 (radius 1.92).
            DrawPlateAndFlanges(vm, 110, 60, 40, 0);
            EditRadius(vm, "10", "55");
            vm.currentUC.EditRadiusObjectSelected(vm.EditRadius[0].SRadiusName);
            vm.currentUC.ComputeSplitRadius(vm.EditRadiusSelectedItem.SRadiusName, 1.92, 4, vm.currentUC_OS);

            // The plate ends where the first new fold starts, 1.92 before the radius 55 fold's start.
            Assert.Equal(new[] { "0 0", "0 60", "53.08 0", "53.08 60" },
                ProcSurfaceObjectList.ProcSurfObj[0].ExtContourAdapt.Edges.Select(e => Math.Round(e.P0.X, 6) + " " + Math.Round(e.P0.Y, 6)).OrderBy(c => c));
            UnfoldEndEventArgs end = null;
            vm.currentUF.UnfoldEnd += args => end = args;
            vm.CMDUnfold.Execute(null);
            ReadAutodesk reader = new ReadAutodesk(end.FilePath);
            reader.DoWork();
            List<Point3D> outline = reader.Entities.OfType<Line>().SelectMany(l => new[] { l.StartPoint, l.EndPoint }).ToList();
            Assert.Equal(4, end.ExternalContourEntitiesCount);
            Assert.Equal(0, outline.Min(q => q.X), 6);
            Assert.Equal(178.91, outline.Max(q => q.X), 2);
            Assert.Equal(60, outline.Max(q => q.Y) - outline.Min(q => q.Y), 6);
        }

        [Fact]
        public void DxfRectangleOpensWithItsCornersAndHole()
        {
            ViewModelLogic vm = NewViewModel();
            string sFileName = Path.Combine(_sFolder, "plate.dxf");
            Point3D[] p = { new Point3D(0, 0, 0), new Point3D(100, 0, 0), new Point3D(100, 50, 0), new Point3D(0, 50, 0) };
            string sDxf = "0\nSECTION\n2\nTABLES\n0\nTABLE\n2\nLAYER\n0\nLAYER\n2\n0\n70\n0\n62\n7\n6\nCONTINUOUS\n0\nENDTAB\n0\nENDSEC\n0\nSECTION\n2\nENTITIES\n";
            for (int i = 0; i < 4; i++)
                sDxf += string.Format("0\nLINE\n8\n0\n10\n{0}\n20\n{1}\n11\n{2}\n21\n{3}\n", p[i].X, p[i].Y, p[(i + 1) % 4].X, p[(i + 1) % 4].Y);
            File.WriteAllText(sFileName, sDxf + "0\nCIRCLE\n8\n0\n10\n30\n20\n25\n40\n5\n0\nENDSEC\n0\nEOF\n");

            // The design viewport shown, as in the running program: 001 reads the DXF at once.
            Assert.NotEqual(IntPtr.Zero, ProcSurfaceObjectList.SingleViewportLayout.Handle);
            Open(vm, sFileName);

            ProcSurfaceObject plate = Assert.Single(ProcSurfaceObjectList.ProcSurfObj);
            Assert.Equal(p.Select(c => c.X + "," + c.Y).OrderBy(s => s), plate.ExtContourAdapt.Edges.Select(e => e.P0.X + "," + e.P0.Y).OrderBy(s => s));
            Assert.Equal(30, Assert.Single(plate.IntContour).Edges.Average(e => e.P0.X), 6);
            // The plate's creation is one step: one Undo takes it back, Redo brings it again.
            vm.CMDUndo.Execute(null);
            Assert.Empty(ProcSurfaceObjectList.ProcSurfObj);
            vm.CMDRedo.Execute(null);
            Assert.Single(ProcSurfaceObjectList.ProcSurfObj);
        }

        [Fact]
        public void DxfHoleRunsOppositeToTheOutline()
        {
            NewViewModel();
            string sFileName = Path.Combine(_sFolder, "hole.dxf");
            string sDxf = "0\nSECTION\n2\nTABLES\n0\nTABLE\n2\nLAYER\n0\nLAYER\n2\n0\n70\n0\n62\n7\n6\nCONTINUOUS\n0\nENDTAB\n0\nENDSEC\n0\nSECTION\n2\nENTITIES\n";
            double[] x = { 0, 100, 100, 0 }, y = { 0, 0, 50, 50 };
            for (int i = 0; i < 4; i++)
                sDxf += string.Format("0\nLINE\n8\n0\n10\n{0}\n20\n{1}\n11\n{2}\n21\n{3}\n", x[i], y[i], x[(i + 1) % 4], y[(i + 1) % 4]);
            File.WriteAllText(sFileName, sDxf + "0\nCIRCLE\n8\n0\n10\n30\n20\n25\n40\n5\n0\nENDSEC\n0\nEOF\n");

            ProcSurfaceObjectList.LoadDXF(sFileName, Vector3D.AxisZ, out ICurve outline, out List<ICurve> holes);

            // Seen against the depth, the outline runs counterclockwise and the hole clockwise.
            Plane plane = new Plane(Point3D.Origin, -1 * Vector3D.AxisZ);
            Assert.False(MathUtils.IsPlanarCurveOrientedClockwise(outline, plane));
            Assert.True(MathUtils.IsPlanarCurveOrientedClockwise(Assert.Single(holes), plane));
        }
    }
}
