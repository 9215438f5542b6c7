using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using CysaDex;
using RalnefenUnfoldCore;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using UnfoldFileFormat;
using UnfoldSettings;
using Xunit;

using static RalnefenUnfold.Tests.TestDesign;

namespace RalnefenUnfold.Tests
{
    /// <summary>
    /// The unfold of a design made as a user makes it: the design modes under the mouse (as in
    /// DesignModesTests), then CMDUnfold, the flat pattern read back from the DXF.
    /// </summary>
    [Collection("UnfoldSettings")]
    public class DesignedUnfoldTests
    {
        private static readonly string _sFolder = Path.Combine(Path.GetTempPath(), "DesignedUnfoldTests");

        [Fact]
        public void APlateClickedAndPulledOnTwoEdgesUnfoldsToTheStripsAndFlangesOf001sModel()
        {
            ViewModelLogic vm = NewUnfoldViewModel(_sFolder, "clicked.dxf");
            SettingsManager.UnfoldFileDrawBoundingRectangle = false;
            vm.currentUC.Size = new Size(800, 600);
            vm.currentUC.ResetViewport();

            // A 100 x 50 plate clicked counter-clockwise seen from above, then a 30 mm flange pulled on its
            // right edge and a 20 mm one on its left edge.
            vm.currentUC.CreateModeButton();
            foreach (Point3D p in new[] { new Point3D(0, 0, 0), new Point3D(100, 0, 0), new Point3D(100, 50, 0), new Point3D(0, 50, 0), new Point3D(0, 0, 0) })
                Click(p);
            vm.currentUC.PullModeButton();
            Click(new Point3D(100, 25, 0), new Point3D(130, 25, 0));
            Click(new Point3D(0, 25, 0), new Point3D(-20, 25, 0));
            List<ProcSurfaceObject> objects = ProcSurfaceObjectList.ProcSurfObj.ToList();
            Assert.Equal(new[] { false, true, false, true, false }, objects.Select(o => o.FoldingObject));
            // 001 cuts the plate back under each fold by the inner radius, and each flange goes on the way
            // its fold turns (down, away from the plate's depth), not up into the fold.
            double dPlate = Extent(objects[0], p => p.X);
            Assert.Equal(100 - 2 * 2.56, dPlate, 6);
            Assert.All(new[] { objects[2], objects[4] }, f => Assert.True(f.ExtContourAdapt.Edges.Max(e => e.P0.Z) <= -2.56 + 1e-6));

            UnfoldEndEventArgs end = null;
            vm.currentUF.UnfoldEnd += args => end = args;
            vm.CMDUnfold.Execute(null);

            // The plate as 001 holds it, each fold's strip of angle x (inner radius + K x thickness) with K
            // of the bend table, and each flange as 001 holds it (30 and 20), by the plate's 50.
            double dK = SettingsManager.GetVESettings(true, 2, true).Single(x => Math.Abs(x._dIR - 2.56) < 1e-6)._dKFactor;
            double dStrip = Math.PI / 2 * (2.56 + dK * 2);
            ReadAutodesk reader = new ReadAutodesk(end.FilePath);
            reader.DoWork();
            List<Point3D> outline = reader.Entities.OfType<Line>().SelectMany(l => new[] { l.StartPoint, l.EndPoint }).ToList();
            Assert.Equal(4, end.ExternalContourEntitiesCount);
            Assert.Equal(dPlate + 2 * dStrip + Extent(objects[2], p => p.Z) + Extent(objects[4], p => p.Z), outline.Max(q => q.X) - outline.Min(q => q.X), 3);
            Assert.Equal(50, outline.Max(q => q.Y) - outline.Min(q => q.Y), 3);
        }

        [Fact]
        public void AProfileTurning45DegreesFoldsBy45()
        {
            ViewModelLogic vm = NewUnfoldViewModel(_sFolder, "profile45.dxf");
            SettingsManager.UnfoldFileDrawBoundingRectangle = false;
            SettingsManager.UnfoldFileDrawFoldingLines = true;
            vm.currentUC.Size = new Size(800, 600);
            vm.currentUC.ResetViewport();
            // The line 0,0 - 60,0 - 90,30 (ended by a click back on its last point), 50 wide.
            vm.currentUC.ProfilModeButton();
            UserMode.ProfilModeSet.Width = 50;
            foreach (Point3D p in new[] { new Point3D(0, 0, 0), new Point3D(60, 0, 0), new Point3D(90, 30, 0), new Point3D(90, 30, 0) })
                Click(p);
            UnfoldEndEventArgs end = null;
            vm.currentUF.UnfoldEnd += args => end = args;
            vm.CMDUnfold.Execute(null);

            // The plate as 001 cuts it back under the fold, the strip of a 45 degree fold and the flange's 30 x sqrt(2);
            // the bend file gives the turn's angle.
            double dK = SettingsManager.GetVESettings(true, 2, true).Single(x => Math.Abs(x._dIR - 2.56) < 1e-6)._dKFactor;
            double dStrip = Math.PI / 4 * (2.56 + dK * 2);
            ReadAutodesk reader = new ReadAutodesk(end.FilePath);
            reader.DoWork();
            List<Point3D> outline = reader.Entities.OfType<Line>().SelectMany(l => new[] { l.StartPoint, l.EndPoint }).ToList();
            Assert.Equal(Extent(ProcSurfaceObjectList.ProcSurfObj[0], p => p.X) + dStrip + 30 * Math.Sqrt(2), outline.Max(q => q.X) - outline.Min(q => q.X), 3);
            Assert.Equal("-45 R=2.56 V=16", File.ReadLines(Path.ChangeExtension(end.FilePath, ".PLI")).First());
        }
    }
}
