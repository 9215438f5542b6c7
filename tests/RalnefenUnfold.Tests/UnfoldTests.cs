using System;
using System.Collections.Generic;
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
            ViewModelLogic vm = NewUnfoldViewModel(_sFolder, null);

            List<ICurve> holes = new List<ICurve>();
            if (bHole)
                holes.Add(new Circle(new Point3D(30, 25, 0), 4));
            AddBentPart(30, holes);
            SaveAndOpen(vm, Path.Combine(_sFolder, sName + ".luf"));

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

        /// <summary>The plate's flat length as 001 holds it: 100 cut back under the fold by the inner radius.</summary>
        private static double Plate()
        {
            List<CustomEdge> edges = ProcSurfaceObjectList.ProcSurfObj[0].ExtContourAdapt.Edges;
            return edges.Max(e => e.P0.X) - edges.Min(e => e.P0.X);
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
                // The fold turns away from the depth side, the side the flat pattern is seen from: a negative angle.
                Assert.Contains("-90° R2.56 V16", texts);
                Assert.Contains("Description: annotated", texts);
                // The bend line, in the middle of the fold's strip.
                Assert.Contains(reader.Entities.OfType<Line>(), l => Math.Abs(l.StartPoint.X - (Plate() + Strip() / 2)) < 1e-3 && Math.Abs(l.Length() - 50) < 1e-3);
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
                BlockReference reference = Assert.Single(reader.Entities.OfType<BlockReference>(), b => b.BlockName == "4Views");
                // The views, where the reference puts them, lie beside the unfold, not on it.
                List<Line> views = reference.Explode(reader.Blocks).OfType<Line>().ToList();
                devDept.Eyeshot.Environment.EvaluateBoundingBox(views.ToList<Entity>(), out Point3D viewsMin, out Point3D viewsMax);
                devDept.Eyeshot.Environment.EvaluateBoundingBox(reader.Entities.Where(e => e != reference).ToList(), out Point3D unfoldMin, out Point3D unfoldMax);
                Assert.True(viewsMax.X < unfoldMin.X || viewsMin.X > unfoldMax.X);
                // The front view: the plate seen edge on (as long as 001 holds it), the fold's quarter arc of
                // radius 2.56 from its end down to the flange, and the flange hanging 30 deep.
                Line plate = views.First(l => Math.Abs(l.StartPoint.Y - l.EndPoint.Y) < 1e-6 && Math.Abs(l.Length() - Plate()) < 1e-3);
                Point3D centre = new Point3D(Math.Max(plate.StartPoint.X, plate.EndPoint.X), plate.StartPoint.Y - 2.56, 0);
                List<double> arc = views.Where(l => Math.Abs(l.StartPoint.DistanceTo(centre) - 2.56) < 1e-6 && Math.Abs(l.EndPoint.DistanceTo(centre) - 2.56) < 1e-6)
                    .SelectMany(l => new[] { l.StartPoint, l.EndPoint }).Select(q => Math.Atan2(q.Y - centre.Y, q.X - centre.X) * 180 / Math.PI).ToList();
                Assert.Equal(0, arc.Min(), 6);
                Assert.Equal(90, arc.Max(), 6);
                Assert.Contains(views, l => Math.Abs(l.StartPoint.X - centre.X - 2.56) < 1e-6 && Math.Abs(l.EndPoint.X - centre.X - 2.56) < 1e-6
                    && Math.Abs(Math.Max(l.StartPoint.Y, l.EndPoint.Y) - centre.Y) < 1e-6 && Math.Abs(l.Length() - 30) < 1e-3);
                Assert.True(File.Exists(end.FilePath));
            }
            finally
            {
                SettingsManager.LayOutType = (int)enumLayoutType.SingleView;
            }
        }

        [Fact]
        public void TheUnfoldOfADesignOpenedFromADXFLeavesTheDXFAndGoesBesideIt()
        {
            ViewModelLogic vm = NewUnfoldViewModel(_sFolder, null);
            string sDXF = Path.Combine(_sFolder, "plateA.dxf");
            Point3D[] p = { new Point3D(0, 0, 0), new Point3D(120, 0, 0), new Point3D(120, 80, 0), new Point3D(0, 80, 0) };
            new WriteAutodesk(new WriteAutodeskParams(p.Select((q, i) => (Entity)new Line(q, p[(i + 1) % 4])).ToList(), new LayerKeyedCollection(), new BlockKeyedCollection()), sDXF).DoWork();
            string sSource = File.ReadAllText(sDXF);
            RecentFiles.AddToRecentFiles(sDXF);
            vm.CMDOpenRecent.Execute(Tuple.Create<object, object>(null, "1"));

            UnfoldEndEventArgs end = null;
            vm.currentUF.UnfoldEnd += args => end = args;
            vm.CMDUnfold.Execute(null);

            // The 120 x 80 outline opened stays as it was; its flat pattern goes to the sub folder beside it.
            Assert.Equal(sSource, File.ReadAllText(sDXF));
            Assert.Equal(Path.Combine(_sFolder, "plateA_2D", "plateA.dxf"), end.FilePath);
            List<Point3D> outline = Read(end.FilePath).Entities.OfType<Line>().SelectMany(l => new[] { l.StartPoint, l.EndPoint }).ToList();
            Assert.Equal(120, outline.Max(q => q.X) - outline.Min(q => q.X), 3);
            Assert.Equal(80, outline.Max(q => q.Y) - outline.Min(q => q.Y), 3);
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
                Assert.Equal(Plate() + Strip() + 30, Read(end.FilePath).Entities.OfType<Line>().Max(l => Math.Max(l.StartPoint.X, l.EndPoint.X)), 3);
            }
            finally
            {
                SettingsManager.CustomOutputDirectory = false;
                SettingsManager.CreateOutputSubDirectories = 0;
            }
        }
    }
}
