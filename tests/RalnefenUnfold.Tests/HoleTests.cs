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
    /// The hole panel (004's ViewModelHoles over UCFDesign's hole mode) on a bent part: a 100 x 50
    /// plate, sheet 2, inner radius 2.56, its outline turned as a DXF opens, a 90 degree fold on its
    /// right edge and a 30 mm flange going down.
    /// </summary>
    [Collection("UnfoldSettings")]
    public class HoleTests
    {
        private static readonly string _sFolder = Path.Combine(Path.GetTempPath(), "HoleTests");

        [Fact]
        public void AHoleOfThePanelIsCutOnTheFlangeAndUnfoldsOnItsPartOfTheFlat()
        {
            ViewModelLogic vm = NewUnfoldViewModel(_sFolder, "flange.dxf");
            SettingsManager.UnfoldFileDrawBoundingRectangle = false;
            AddBentPart(30);
            SaveAndOpen(vm, Path.Combine(_sFolder, "flange.luf"));
            ProcSurfaceObject flange = ProcSurfaceObjectList.ProcSurfObj[2];

            vm.CMDHole.Execute(null);
            vm.Init_UCHoleDesign();
            vm.SendMessage("HOLE_FACE_SELECTED", new object[] { flange.ObjectName });
            ((ViewModelCircularHole)vm.VMHoleCreate.HoleSettings.ShapeSettings).Diameter = 8;
            vm.VMHoleCreate.Xpos = 10;
            vm.VMHoleCreate.Ypos = 15;
            vm.VMHoleCreate.CMDCreateHoles.Execute(null);

            // The flange's face (x = 100, from z = -2.56 under the fold down to -32.56) in its own frame:
            // X from the fold downwards, Y from its far corner (y = 50) on.
            List<Point3D> hole = ProcSurfaceObjectList.getProcSurObjByName(flange.ObjectName).IntContour.Single().Edges.SelectMany(e => new[] { e.P0, e.P1 }).ToList();
            Assert.All(hole, q => Assert.Equal(100, q.X, 6));
            Assert.Equal(35, (hole.Min(q => q.Y) + hole.Max(q => q.Y)) / 2, 6);
            Assert.Equal(-12.56, (hole.Min(q => q.Z) + hole.Max(q => q.Z)) / 2, 6);
            Assert.Equal(8, hole.Max(q => q.Z) - hole.Min(q => q.Z), 6);

            UnfoldEndEventArgs end = null;
            vm.currentUF.UnfoldEnd += args => end = args;
            vm.CMDUnfold.Execute(null);

            // On the flat: the plate as 001 holds it (cut back under the fold), the fold's strip
            // (angle x (inner radius + K x thickness)), then the flange, 10 in.
            List<CustomEdge> plate = ProcSurfaceObjectList.ProcSurfObj[0].ExtContourAdapt.Edges;
            double dK = SettingsManager.GetVESettings(true, 2, true).Single(x => Math.Abs(x._dIR - 2.56) < 1e-6)._dKFactor;
            double dFlange = plate.Max(e => e.P0.X) - plate.Min(e => e.P0.X) + Math.PI / 2 * (2.56 + dK * 2);
            ReadAutodesk reader = new ReadAutodesk(end.FilePath);
            reader.DoWork();
            Circle flat = reader.Entities.OfType<Circle>().Single();
            Assert.Equal(4, flat.Radius, 3);
            Assert.Equal(dFlange + 10, flat.Center.X, 3);
            Assert.Equal(35, flat.Center.Y, 3);
        }
    }
}
