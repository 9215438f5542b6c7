using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using UnfoldFileProcessing;
using UnfoldSettings;
using Xunit;

namespace RalnefenUnfold.Tests
{
    public class UnfoldFileProcessingTests
    {
        /// <summary>
        /// Sets the four UnfoldFileDraw* options, adds to the outline a hole of diameter 24 and two
        /// bend lines, runs UnfoldToPROfirst with the given .PLI lines (and four-view file) and reads the DXF it wrote.
        /// </summary>
        private static ReadAutodesk Export(bool bDraw, Entity[] outline, string[] pliLines, string outName, Dictionary<string, string> infos, string views4V = null)
        {
            // Without an install folder in the registry, IxreZa reads logicad3.dae and logicad.txe
            // from the current folder: the test host runs in the output folder, where the test
            // project copies them.
            SettingsManager.Init();
            SettingsManager.UnfoldFileDrawBoundingRectangle = bDraw;
            SettingsManager.UnfoldFileDrawDimensions = bDraw;
            SettingsManager.UnfoldFileDrawCirclesAndArcsInfos = bDraw;
            SettingsManager.UnfoldFileDrawCartouche = bDraw;

            string dir = Path.Combine(Path.GetTempPath(), "UnfoldFileProcessingTests");
            Directory.CreateDirectory(dir);
            string pliFile = Path.Combine(dir, outName + ".PLI");
            string outFile = Path.Combine(dir, outName + ".dxf");
            File.WriteAllLines(pliFile, pliLines);

            Model model = new Model();
            model.Entities.AddRange(outline);
            model.Entities.Add(new Circle(new Point3D(30, 30), 12));
            foreach (double x in new[] { 50.0, 75.0 })
            {
                Line bend = new Line(new Point3D(x, 0), new Point3D(x, 60));
                bend.ColorMethod = colorMethodType.byEntity;
                bend.Color = LineTypesManager.GetColor(eLineType.PLIAGE);
                model.Entities.Add(bend);
            }

            UnfoldFileProcessingClass.UnfoldToPROfirst(Path.Combine(dir, "part.dxf"), pliFile, outFile, infos, views4V, null, null, model);

            ReadAutodesk reader = new ReadAutodesk(outFile);
            reader.DoWork();
            return reader;
        }

        [Fact]
        public void UnfoldToPROfirstWritesDxfWithDimensionsBendLabelsAndTitleBlock()
        {
            // A 100 x 60 flat part, as four lines.
            Entity[] outline =
            {
                new Line(new Point3D(0, 0), new Point3D(100, 0)), new Line(new Point3D(100, 0), new Point3D(100, 60)),
                new Line(new Point3D(100, 60), new Point3D(0, 60)), new Line(new Point3D(0, 60), new Point3D(0, 0))
            };
            ReadAutodesk reader = Export(true, outline, new[] { "90 R=2,5", "-45 R=1" }, "part_out",
                new Dictionary<string, string> { { "CUST", "ACME" }, { "QTY", "4" } });

            List<double> lengths = reader.Entities.OfType<LinearDim>().Select(d => Math.Round(d.Distance, 3)).OrderBy(d => d).ToList();
            Assert.Equal(new[] { 60.0, 100.0 }, lengths);
            Assert.Equal(24.0, Math.Round(reader.Entities.OfType<DiametricDim>().Single().Distance, 3));

            List<string> texts = reader.Entities.OfType<Text>().Select(t => t.TextString).ToList();
            Assert.Contains("90° R2.5", texts);
            Assert.Contains("-45° R1", texts);
            Assert.Contains("Customer: ACME", texts);
            Assert.Contains("Quantity: 4", texts);
        }

        [Fact]
        public void UnfoldToPROfirstWithTheOptionsOffAndABendFileOfAnotherCountWritesThePartAlone()
        {
            // A 100 x 60 flat part as one polyline; the bend file has one line for two bend lines.
            Entity[] outline = { new LinearPath(new[] { new Point3D(0, 0), new Point3D(100, 0), new Point3D(100, 60), new Point3D(0, 60), new Point3D(0, 0) }) };
            ReadAutodesk reader = Export(false, outline, new[] { "90 R=2,5" }, "plain_out",
                new Dictionary<string, string> { { "CUST", "ACME" } });

            Assert.Empty(reader.Entities.OfType<Dimension>());
            Assert.Empty(reader.Entities.OfType<Text>());
            Assert.Equal(2, reader.Entities.OfType<Line>().Count());
        }

        [Fact]
        public void UnfoldToPROfirstWithABendLineWithoutItsRadiusThrows()
        {
            // The second line of the bend file has no radius value after "R", so its label cannot be made.
            Entity[] outline = { new LinearPath(new[] { new Point3D(0, 0), new Point3D(100, 0), new Point3D(100, 60), new Point3D(0, 60), new Point3D(0, 0) }) };
            Assert.Throws<ArgumentOutOfRangeException>(() => Export(false, outline, new[] { "90 R=2,5", "-45 R" }, "badbend_out", new Dictionary<string, string>()));
        }

        [Fact]
        public void UnfoldToPROfirstPutsTheFourViewsRightOfTheUnfold()
        {
            // A 40 x 20 views file centred on the 100 x 60 part, as 018's FourViews lays it.
            string views = Path.Combine(Path.GetTempPath(), "UnfoldFileProcessingTests", "views.dxf");
            Directory.CreateDirectory(Path.GetDirectoryName(views));
            Point3D[] p = { new Point3D(30, 20), new Point3D(70, 20), new Point3D(70, 40), new Point3D(30, 40) };
            new WriteAutodesk(new WriteAutodeskParams(p.Select((q, i) => (Entity)new Line(q, p[(i + 1) % 4])).ToList(), new LayerKeyedCollection(), new BlockKeyedCollection()), views).DoWork();
            Entity[] outline = { new LinearPath(new[] { new Point3D(0, 0), new Point3D(100, 0), new Point3D(100, 60), new Point3D(0, 60), new Point3D(0, 0) }) };
            ReadAutodesk reader = Export(false, outline, new[] { "90 R=2,5", "-45 R=1" }, "views_out", new Dictionary<string, string>(), views);

            BlockReference reference = Assert.Single(reader.Entities.OfType<BlockReference>(), b => b.BlockName == "4Views");
            devDept.Eyeshot.Environment.EvaluateBoundingBox(reference.Explode(reader.Blocks).ToList(), out Point3D viewsMin, out Point3D viewsMax);
            devDept.Eyeshot.Environment.EvaluateBoundingBox(reader.Entities.Where(e => e != reference).ToList(), out Point3D unfoldMin, out Point3D unfoldMax);
            Assert.True(viewsMin.X > unfoldMax.X);
            Assert.Equal((unfoldMin.Y + unfoldMax.Y) / 2, (viewsMin.Y + viewsMax.Y) / 2, 6);
        }
    }
}
