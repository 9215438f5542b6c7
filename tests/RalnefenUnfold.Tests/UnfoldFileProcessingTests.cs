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
        /// bend lines, runs UnfoldToPROfirst with the given .PLI lines and reads the DXF it wrote.
        /// </summary>
        private static ReadAutodesk Export(bool bDraw, Entity[] outline, string[] pliLines, string outName, Dictionary<string, string> infos)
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

            UnfoldFileProcessingClass.UnfoldToPROfirst(Path.Combine(dir, "part.dxf"), pliFile, outFile, infos, null, null, null, model);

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
    }
}
