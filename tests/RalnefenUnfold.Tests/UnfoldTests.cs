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

namespace RalnefenUnfold.Tests
{
    /// <summary>
    /// The unfold (CMDUnfold, UCFUnfold.Unfold) of a 100 x 50 plate, sheet 2, inner radius 2.56, with a
    /// 90 degree fold on its right edge and a 30 mm flange: the hole, the annotations of 002, the
    /// four-view file and the output folder of the options.
    /// </summary>
    [Collection("UnfoldSettings")]
    public class UnfoldTests
    {
        private static readonly string _sFolder = Path.Combine(Path.GetTempPath(), "UnfoldTests");

        /// <summary>Opens the design (with a round hole of diameter 8 at (30, 25) when bHole) and unfolds it.</summary>
        private static UnfoldEndEventArgs Unfold(string sName, bool bHole = false)
        {
            SettingsManager.Init();
            SettingsManager._settings.Ep = 2;
            SettingsManager._settings.dInteriorRadius = 2.56;
            UnfoldSettings.ApplicationContext.UnfoldDestFolder = null;
            UnfoldSettings.ApplicationContext.UnfoldDestFileName = null;
            Directory.CreateDirectory(_sFolder);
            ViewModelLogic vm = new ViewModelLogic();
            vm.Init_UCFDesign();
            vm.Init_UCUnfold();

            Point3D[] p = { new Point3D(0, 0, 0), new Point3D(100, 0, 0), new Point3D(100, 50, 0), new Point3D(0, 50, 0) };
            CompositeCurve outline = new CompositeCurve(new List<ICurve>() { new Line(p[0], p[1]), new Line(p[1], p[2]), new Line(p[2], p[3]), new Line(p[3], p[0]) });
            List<ICurve> holes = new List<ICurve>();
            if (bHole)
                holes.Add(new Circle(new Point3D(30, 25, 0), 4));
            string sPlate = ProcSurfaceObjectList.addProcSurfObj(outline, holes, Vector3D.AxisZ);
            Point3D p1 = new Point3D(100, 0, 0), p2 = new Point3D(100, 50, 0);
            string sFold = ProcSurfaceObjectList.addProcSurfObj(ref p1, ref p2, Vector3D.AxisX, Vector3D.AxisZ, 90, 0, sPlate, true);
            ProcSurfaceObjectList.addProcSurfObj(ref p1, ref p2, 30 * Vector3D.AxisZ, Vector3D.AxisX, 0, 1, sFold, true);
            string sFileName = Path.Combine(_sFolder, sName + ".luf");
            ProcSurfaceObjectList.SerializeToXMLFile(sFileName);
            vm.currentUC.ResetViewport();
            RecentFiles.AddToRecentFiles(sFileName);
            vm.CMDOpenRecent.Execute(Tuple.Create<object, object>(null, "1"));

            UnfoldEndEventArgs end = null;
            vm.currentUF.UnfoldEnd += args => end = args;
            vm.CMDUnfold.Execute(null);
            return end;
        }

        private static ReadAutodesk Read(string sFileName)
        {
            ReadAutodesk reader = new ReadAutodesk(sFileName);
            reader.DoWork();
            return reader;
        }

        /// <summary>The developed length of the fold, from the bend table's K-factor.</summary>
        private static double Strip()
        {
            double dK = SettingsManager.GetVESettings(true, 2, true).Single(x => Math.Abs(x._dIR - 2.56) < 1e-6)._dKFactor;
            return Math.PI / 2 * (2.56 + dK * 2);
        }

        [Fact]
        public void AHoleOfTheDesignIsACircleOfTheFlatPattern()
        {
            UnfoldEndEventArgs end = Unfold("hole", true);

            Circle hole = Read(end.FilePath).Entities.OfType<Circle>().Single();
            Assert.Equal(4, hole.Radius, 3);
            Assert.Equal(30, hole.Center.X, 3);
            Assert.Equal(25, hole.Center.Y, 3);
            Assert.Equal(4, end.ExternalContourEntitiesCount);
        }

        [Fact]
        public void AnnotatedUnfoldLabelsTheBendFromTheBendFileAndTheTitleBlock()
        {
            SettingsManager.UnfoldFileDrawFoldingLines = true;
            SettingsManager.UnfoldFileDrawCartouche = true;
            try
            {
                UnfoldEndEventArgs end = Unfold("annotated");

                ReadAutodesk reader = Read(end.FilePath);
                List<string> texts = reader.Entities.OfType<Text>().Select(t => t.TextString).ToList();
                Assert.Contains("90° R2.56 V16", texts);
                Assert.Contains("Description: annotated", texts);
                // The bend line, in the middle of the fold's strip.
                Assert.Contains(reader.Entities.OfType<Line>(), l => Math.Abs(l.StartPoint.X - (100 + Strip() / 2)) < 1e-3 && Math.Abs(l.Length() - 50) < 1e-3);
            }
            finally
            {
                SettingsManager.UnfoldFileDrawCartouche = false;
            }
        }

        [Fact]
        public void FourViewLayoutWritesTheFoldedDesignsViewsBesideTheUnfold()
        {
            SettingsManager.LayOutType = (int)enumLayoutType.FourView;
            try
            {
                UnfoldEndEventArgs end = Unfold("views");

                ReadAutodesk reader = Read(Path.Combine(_sFolder, "_4v_views.dxf"));
                Assert.Single(reader.Entities.OfType<BlockReference>(), b => b.BlockName == "4Views");
                // The front view: the plate seen edge on (100 long) and the flange standing 30 high.
                List<Line> views = reader.Blocks["4Views"].Entities.OfType<Line>().ToList();
                Assert.Contains(views, l => Math.Abs(l.StartPoint.Y) < 1e-6 && Math.Abs(l.EndPoint.Y) < 1e-6 && Math.Abs(l.Length() - 100) < 1e-3);
                Assert.Contains(views, l => Math.Abs(l.StartPoint.X - 100) < 1e-6 && Math.Abs(l.EndPoint.X - 100) < 1e-6 && Math.Abs(l.Length() - 30) < 1e-3);
                Assert.True(File.Exists(end.FilePath));
            }
            finally
            {
                SettingsManager.LayOutType = (int)enumLayoutType.SingleView;
            }
        }

        [Fact]
        public void WithoutADestinationTheUnfoldGoesToTheOptionsOutputFolder()
        {
            string sOutput = Path.Combine(_sFolder, "output");
            SettingsManager.CustomOutputDirectory = true;
            SettingsManager.OutputDirectory = sOutput;
            SettingsManager.CreateOutputSubDirectories = 1;
            try
            {
                UnfoldEndEventArgs end = Unfold("optioned");

                Assert.Equal(Path.Combine(sOutput, "optioned_2D", "optioned.dxf"), end.FilePath);
                Assert.Equal(130 + Strip(), Read(end.FilePath).Entities.OfType<Line>().Max(l => Math.Max(l.StartPoint.X, l.EndPoint.X)), 3);
            }
            finally
            {
                SettingsManager.CustomOutputDirectory = false;
                SettingsManager.CreateOutputSubDirectories = 0;
            }
        }
    }
}
