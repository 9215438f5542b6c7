/*
 * Checks the part-detection exports (CSV, XML and QLU), part-name parsing, updates to
 * param_mat.txt, failed design-file reads, outline editing, the geometry helpers for cylinders,
 * bends, cones and holes, and the K-factor rules. Most tests build a small shape or setting in
 * memory, call one static entry point and check its output or the shared state it leaves. The
 * class is in the UnfoldSettings collection, so xUnit runs it one test at a time with the settings
 * tests. They all write the static SettingsManager fields and the user folder. Tests that use
 * ProcSurfaceObjectList call Display.Init with a new model first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using DraleRix;
using UnfoldFileFormat;
using UnfoldSettings;
using Xunit;

namespace RalnefenUnfold.Tests
{
    /// <summary>
    /// 001_UnfoldFileFormat: the part detection exports and the material file. They share the
    /// static settings with the UnfoldSettings tests, so they run in the same collection.
    /// </summary>
    [Collection("UnfoldSettings")]
    public class UnfoldFileFormatTests
    {
        /// <summary>
        /// Builds one detected part with known values: block BLOCK_1, alias Bracket, quantity 4,
        /// material Steel with tone S235, and model Flat bar 40x5. The export test expects these
        /// values back from each format.
        /// </summary>
        private static PartDetectionTreeItem DetectedPart()
        {
            PartDetectionTreeItem item = new PartDetectionTreeItem("BLOCK_1");
            item.AliasName = "Bracket";
            item.Quantity = 4;
            item.SelectedMaterialType = new MaterialEntry("Steel", 3, new List<MaterialToneEntry> { new MaterialToneEntry("S235", 7) }, new List<MaterialThicknessEntry>());
            item.SelectedModel = new ProductTemplateEntry("Flat bar", "40x5");
            return item;
        }

        [Fact]
        public void DetectedPartsAreExportedToCsvXmlAndQlu()
        {
            // The exports take a list of groups of parts. Here there is one group with one part,
            // so the CSV should hold a header and one row, and the XML one Part element.
            List<List<PartDetectionTreeItem>> parts = new List<List<PartDetectionTreeItem>> { new List<PartDetectionTreeItem> { DetectedPart() } };
            string sFolder = Path.Combine(Path.GetTempPath(), "UnfoldFileFormatTests");
            Directory.CreateDirectory(sFolder);
            string sCsv = Path.Combine(sFolder, "parts.csv"), sXml = Path.Combine(sFolder, "parts.xml"), sQlu = Path.Combine(sFolder, "parts.qlu");

            ExportManager.ExportToCSV(sCsv, parts);
            ExportManager.ExportToXML(sXml, parts);
            // The QLU export is given a PartDetection in ObjectSelection._PartDetection, built
            // here over an empty block collection, before it is called.
            ObjectSelection._PartDetection = new PartDetection(new devDept.Eyeshot.BlockKeyedCollection(), false);
            ExportManager.ExportToQLU(sQlu, parts);

            // A CSVSeparator of 0 gives ';' and any other value gives a tab. The test picks the
            // separator the same way, so it passes under either stored setting.
            char cSeparator = SettingsManager.CSVSeparator == 0 ? ';' : '\t';
            string[] csv = File.ReadAllLines(sCsv, Encoding.Default);
            // Two lines are expected: the header and the single part's row.
            Assert.Equal(2, csv.Length);
            // The row's fields in order are alias, a flag, model name, model size, quantity, a
            // zero, material type and tone, then an empty last field.
            Assert.Equal(new[] { "Bracket", "False", "Flat bar", "40x5", "4", "0", "Steel", "S235", "" }, csv[1].Split(cSeparator));

            string xml = File.ReadAllText(sXml, Encoding.Default);
            Assert.Contains("<PartName>Bracket</PartName>", xml);
            Assert.Contains("<Quantity>4</Quantity>", xml);
            Assert.Contains("<MaterialTone>S235</MaterialTone>", xml);
            // Loading the file with XDocument also checks that it is well-formed XML, and that the
            // root holds exactly one Part element.
            Assert.Single(System.Xml.Linq.XDocument.Load(sXml).Root.Elements("Part"));

            // After the QLU round trip the block name comes back as PartName, apart from the
            // alias. The list of files is not checked.
            ExportManager.ReadQLU(sQlu, out List<string> lFiles, out List<List<PartDetectionTreeItem>> read);
            PartDetectionTreeItem readPart = read.Single().Single();
            Assert.Equal("BLOCK_1", readPart.PartName);
            Assert.Equal("Bracket", readPart.AliasName);
            Assert.Equal(4, readPart.Quantity);
        }

        [Fact]
        public void StandardOfAPartNameIsFoundAfterItsLettersInsideAWord()
        {
            // In "Armature M8" the letters M and the size 8 come back as the type "M 8", with a
            // space inserted. sModel is not checked.
            PartDetectionUtilities.DetectModelType("Armature M8", out string sModel, out string sType);
            Assert.Equal("M 8", sType);
        }

        [Fact]
        public void UpdateMaterialSettingsWritesTheChosenMaterialToParamMat()
        {
            // Replaces the material list with one Steel entry of type 3 and two tones, S235 (7)
            // and S355 (8). A tone's number is what gets written into param_mat.txt.
            SettingsManager._lMaterialSettings = new List<MaterialEntry>
            {
                new MaterialEntry("Steel", 3, new List<MaterialToneEntry> { new MaterialToneEntry("S235", 7), new MaterialToneEntry("S355", 8) }, new List<MaterialThicknessEntry>())
            };
            // The user folder is created in case the test runs on an empty store.
            string sParamMat = Path.Combine(SettingsManager.GetPathUser(), "param_mat.txt");
            Directory.CreateDirectory(SettingsManager.GetPathUser());
            File.WriteAllText(sParamMat, "Steel;3;S235;0;quantity=1" + Environment.NewLine, Encoding.Default);

            // Choosing S355 for type 3 should turn "Steel;3;S235;0;quantity=1" into
            // "Steel;3;S355;8;quantity=1". The tone name and its number change, the other fields
            // stay, and the file still has one line.
            MaterialUtilities.UpdateMaterialSettings(3, "S355");

            Assert.Equal("Steel;3;S355;8;quantity=1", File.ReadAllLines(sParamMat, Encoding.Default).Single());
            // The in-memory settings take the new tone as well as the file.
            Assert.Equal("S355", SettingsManager._settings.sMaterialTone);
        }

        [Fact]
        public void SetMaterialTypeOfAnUnlistedTypeKeepsParamMat()
        {
            SettingsManager._lMaterialSettings = new List<MaterialEntry>
            {
                new MaterialEntry("Steel", 3, new List<MaterialToneEntry> { new MaterialToneEntry("S235", 7) }, new List<MaterialThicknessEntry>())
            };
            string sParamMat = Path.Combine(SettingsManager.GetPathUser(), "param_mat.txt");
            Directory.CreateDirectory(SettingsManager.GetPathUser());
            File.WriteAllText(sParamMat, "Steel;3;S235;7;quantity=1" + Environment.NewLine, Encoding.Default);

            // Brass is not in the material list, so the file must keep its single line exactly as
            // written.
            MaterialUtilities.SetMaterialType("Brass", null);

            Assert.Equal("Steel;3;S235;7;quantity=1", File.ReadAllLines(sParamMat, Encoding.Default).Single());
        }

        [Fact]
        public void ReadingAMissingOrCorruptDesignFileFailsAndKeepsTheDesign()
        {
            Display.Init(new devDept.Eyeshot.Model());
            // A closed 100 x 50 rectangle of four lines gives the design one object, so the failed
            // reads below have something to keep.
            List<ICurve> sides = new List<ICurve> { new Line(0, 0, 100, 0), new Line(100, 0, 100, 50), new Line(100, 50, 0, 50), new Line(0, 50, 0, 0) };
            ProcSurfaceObjectList.addProcSurfObj(new CompositeCurve(sides), new List<ICurve>(), Vector3D.AxisZ);
            IList<ProcSurfaceObject> design = ProcSurfaceObjectList.ProcSurfObj;
            int iCount = design.Count;
            string sCorrupt = Path.Combine(Path.GetTempPath(), "UnfoldFileFormatTests.corrupt.luf");
            // The corrupt file opens the root and an object and then stops inside an element, so
            // it is not well-formed.
            File.WriteAllText(sCorrupt, "<RALNEFEN_UNFOLD_V1><ProcSurfaceObject><ObjectName>P");

            // A missing file and a corrupt file both return -1.
            Assert.Equal(-1, ProcSurfaceObjectList.DeSerializeFromXMLFile(Path.Combine(Path.GetTempPath(), "no such design.luf")));
            Assert.Equal(-1, ProcSurfaceObjectList.DeSerializeFromXMLFile(sCorrupt));

            // Assert.Same checks that the list instance was not replaced, and the count that
            // nothing was added or removed.
            Assert.Same(design, ProcSurfaceObjectList.ProcSurfObj);
            Assert.Equal(iCount, design.Count);
        }

        [Fact]
        public void DeletingTheVertexInAStraightSideReportsTheOutlineRebuilt()
        {
            Display.Init(new devDept.Eyeshot.Model());
            // A 100 x 50 rectangle with an extra vertex at (50, 0) on its bottom side: five sides,
            // two of them in line.
            Point3D[] p = { new Point3D(0, 0, 0), new Point3D(0, 50, 0), new Point3D(100, 50, 0), new Point3D(100, 0, 0), new Point3D(50, 0, 0) };
            List<ICurve> sides = new List<ICurve> { new Line(p[0], p[1]), new Line(p[1], p[2]), new Line(p[2], p[3]), new Line(p[3], p[4]), new Line(p[4], p[0]) };
            ProcSurfaceObject plate = ProcSurfaceObjectList.getProcSurObjByName(ProcSurfaceObjectList.addProcSurfObj(new CompositeCurve(sides), new List<ICurve>(), Vector3D.AxisZ));

            // Deleting the side from (50, 0) to (0, 0) returns true, and the adapted outer contour
            // has four edges, one fewer than the five drawn.
            Assert.True(plate.DeleteSegment(p[4], p[0]));
            Assert.Equal(4, plate.ExtContourAdapt.Edges.Count);
        }

        /// <summary>
        /// Two rims 100 apart and a small circle in the upper rim's plane: the outline of the
        /// cylinder is cut along its axis, between the rims' centres.
        /// </summary>
        [Fact]
        public void CylinderOutlineRunsAlongTheAxisOfTheRimsFarthestApart()
        {
            // Two radius-50 rims on the Z axis at z = 0 and z = 100, and a radius-5 circle at (20,
            // 0, 100) in the upper rim's plane. The big rims are the pair farthest apart.
            List<ICurve> rims = new List<ICurve>
            {
                new Circle(new Plane(Point3D.Origin, Vector3D.AxisZ), Point3D.Origin, 50),
                new Circle(new Plane(new Point3D(0, 0, 100), Vector3D.AxisZ), new Point3D(0, 0, 100), 50),
                new Circle(new Plane(new Point3D(20, 0, 100), Vector3D.AxisZ), new Point3D(20, 0, 100), 5),
            };
            // segWeldLast is static. It is reset to null so that nothing from earlier calls is
            // carried into this extraction.
            CustomLib2D.segWeldLast = null;

            CustomLib2D.ExtractLoops3D(rims, out CompositeCurve outline, out List<CompositeCurve> holes);

            Assert.NotNull(outline);
            // The outline must hold exactly two lines whose ends differ by 100 in Z (within 1e-6):
            // the two edges of the cut, each running from rim to rim. holes is not checked.
            Assert.Equal(2, outline.CurveList.Count(c => c is Line && Math.Abs(Math.Abs(c.EndPoint.Z - c.StartPoint.Z) - 100) < 1e-6));
        }

        /// <summary>
        /// A 90° bend of radius 10 around the Y axis, 50 wide, with a cut-out on it: the cut-out
        /// is kept as an inner contour of the bend's surface.
        /// </summary>
        [Fact]
        public void CutOutOnABendIsKeptOnItsCylindricalSurface()
        {
            // P(deg, y) is the point at angle deg on a radius-10 circle in the XZ plane, moved to
            // y. For example, P(90, 50) = (0, 50, 10).
            Func<double, double, Point3D> P = (dDeg, y) => new Point3D(10 * Math.Cos(dDeg * Math.PI / 180), y, 10 * Math.Sin(dDeg * Math.PI / 180));
            // The two sides are arcs from 0° to 90° at y = 0 and y = 50. The second is drawn from
            // 90° back to 0°.
            List<List<ICurve>> sides = new List<List<ICurve>> { new List<ICurve> { new Arc(P(0, 0), P(45, 0), P(90, 0)) }, new List<ICurve> { new Arc(P(90, 50), P(45, 50), P(0, 50)) } };
            List<Plane> orthoPlanes = new List<Plane> { new Plane(Point3D.Origin, Vector3D.AxisZ), new Plane(Point3D.Origin, Vector3D.AxisX) };
            // The cut-out spans 30° to 60° and y from 20 to 30, with two arcs and two lines, all
            // on the same cylinder.
            List<CompositeCurve> cutOuts = new List<CompositeCurve>
            {
                new CompositeCurve(new List<ICurve> { new Arc(P(30, 20), P(45, 20), P(60, 20)), new Line(P(60, 20), P(60, 30)), new Arc(P(60, 30), P(45, 30), P(30, 30)), new Line(P(30, 30), P(30, 20)) }, false)
            };

            // cutOuts is passed by ref, and rest is not checked. The tolerance is 0.001.
            List<CylindricalSurface> bends = MathUtils.CreateCylindricalSurfaces(sides, new Surface(), ref cutOuts, out List<List<ICurve>> rest, orthoPlanes, 0.001);

            // There must be exactly one bend surface, and one of its edges must have its
            // mid-domain point at P(45, 20), the middle of the cut-out's lower arc. The cut-out is
            // then removed from cutOuts.
            Assert.Contains(Assert.Single(bends).ExtractEdges(), c => c.PointAt(c.Domain.Mid).DistanceTo(P(45, 20)) < 1e-6);
            Assert.Empty(cutOuts);
        }

        /// <summary>
        /// A quarter of a cone frustum (radius 50 at the base, 25 at 50 above) moved 10 along X:
        /// its surface is rebuilt as the same cone, moved.
        /// </summary>
        [Fact]
        public void MovedConeIsRebuiltAsTheSameCone()
        {
            // atan(0.5) makes the radius shrink by 1 for every 2 of height: 50 at z = 0, 25 at z =
            // 50, and 0 at z = 100.
            double dHalfAngle = Math.Atan(0.5);
            // P(deg, z) is the point at angle deg on the cone at height z, with radius 50 - z/2.
            Func<double, double, Point3D> P = (dDeg, z) => new Point3D((50 - z / 2) * Math.Cos(dDeg * Math.PI / 180), (50 - z / 2) * Math.Sin(dDeg * Math.PI / 180), z);
            CompositeCurve sector = new CompositeCurve(new List<ICurve> { new Arc(P(0, 0), P(45, 0), P(90, 0)), new Line(P(90, 0), P(90, 50)), new Arc(P(90, 50), P(45, 50), P(0, 50)), new Line(P(0, 50), P(0, 0)) }, false);
            ConicalSurface cone = (ConicalSurface)new ConicalSurf(Point3D.Origin, Vector3D.AxisZ, Vector3D.AxisX, 50, dHalfAngle).GetSurface(new ICurve[] { sector })[0];
            // The tip and the generatrix are set by hand. The tip is at z = 100, where 50 - 100/2
            // = 0, and the generatrix runs along 0° from the base to z = 50.
            cone.Tip = new Point3D(0, 0, 100);
            cone.Generatrix = new Line(P(0, 0), P(0, 50));
            CustomEntity ent = new CustomEntity(cone);

            ent.TransformBy(new Translation(10, 0, 0));

            // After a 10-unit move along X, the surface must still be a ConicalSurface with the
            // same half angle and base radius (to 6 places), and its centre must move from the
            // origin to (10, 0, 0).
            ConicalSurface moved = Assert.IsType<ConicalSurface>(ent.GetSurface());
            Assert.Equal(dHalfAngle, moved.HalfAngle, 6);
            Assert.Equal(50, moved.Radius, 6);
            Assert.True(moved.Center.DistanceTo(new Point3D(10, 0, 0)) < 1e-6);
        }

        /// <summary>
        /// A hole compared with a hole of the same centre and radius: it is found similar, as the
        /// same contour.
        /// </summary>
        [Fact]
        public void AHoleIsSimilarToAnIdenticalHole()
        {
            // Each call builds a new radius-5 circle at (20, 10), so two separate objects with
            // equal geometry are compared.
            Func<CustomContour> Hole = () => new CustomContour(new List<ICurve> { new Circle(new Plane(new Point3D(20, 10, 0), Vector3D.AxisZ), new Point3D(20, 10, 0), 5) }, ContourType.Default);

            // With a tolerance of 0.01, the single match goes to lSame. lSameEdges and lSameCenter
            // are not checked.
            Assert.True(Hole().GetSimilarHole(new List<CustomContour> { Hole() }, out List<CustomContour> lSame, out List<CustomContour> lSameEdges, out List<CustomContour> lSameCenter, 0.01));
            Assert.Single(lSame);
        }

        /// <summary>
        /// A square hole compared with the same square drawn the other way round: it is found
        /// similar, as the same contour.
        /// </summary>
        [Fact]
        public void ASquareHoleIsSimilarToTheSameSquare()
        {
            Point3D[] p = { new Point3D(0, 0, 0), new Point3D(10, 0, 0), new Point3D(10, 10, 0), new Point3D(0, 10, 0) };
            CustomContour square = new CustomContour(new List<ICurve> { new Line(p[0], p[1]), new Line(p[1], p[2]), new Line(p[2], p[3]), new Line(p[3], p[0]) }, ContourType.Default);
            // The reversed square visits the same corners in the opposite order, starting from
            // p[0].
            CustomContour reversed = new CustomContour(new List<ICurve> { new Line(p[0], p[3]), new Line(p[3], p[2]), new Line(p[2], p[1]), new Line(p[1], p[0]) }, ContourType.Default);

            // The match must still land in lSame, even though the two squares run in opposite
            // directions.
            Assert.True(square.GetSimilarHole(new List<CustomContour> { reversed }, out List<CustomContour> lSame, out List<CustomContour> lSameEdges, out List<CustomContour> lSameCenter, 0.01));
            Assert.Single(lSame);
        }

        /// <summary>
        /// The K-factor of a bend: forced, else the bend table's row of the radius, else the
        /// formula with the material's coefficient, kept within [1/3, 0.5].
        /// </summary>
        [Theory]
        [InlineData(1, 1, 2.0, 2.56, 0.42)]    // forced value
        [InlineData(0, 3, 2.0, 2.56, 0.353)]   // row of the bend table (VE.txt), whatever the material
        [InlineData(0, 3, 2.0, 10.0, 0.4648)]  // formula, coefficient 0.93
        [InlineData(0, 2, 2.0, 10.0, 0.5)]     // formula, coefficient 1.05, capped
        [InlineData(0, 1, 2.0, 1.0, 0.3333)]   // formula, raised to 1/3
        public void KFactorOfABend(int iForceValues, int iMaterialType, double dThickness, double dRadius, double dKFactor)
        {
            // settings is the shared static object. Three of its fields are saved and restored in
            // finally, so the rest of the collection sees them unchanged.
            Settings settings = SettingsManager._settings;
            int iForced = settings.iForceValues;
            double dForcedK = settings.KFactor, dCoeff = settings.dMaterialToneCoeff;
            settings.iForceValues = iForceValues;
            settings.KFactor = 0.42;
            // With the coefficient at -1, the rows expect it to come from the material type: 0.93
            // for type 3 and 1.05 for type 2.
            settings.dMaterialToneCoeff = -1;
            try
            {
                // The result is compared to 3 places. Thickness 2 with radius 2.56 hits a table
                // row and gives 0.353. Radius 10 has no row, so the formula is used: 0.4648 for
                // type 3, and 0.5 for type 2 once capped. Radius 1 with type 1 is raised to
                // 0.3333.
                Assert.Equal(dKFactor, MaterialUtilities.ComputeKFactor(iMaterialType, dThickness, dRadius), 3);
            }
            finally
            {
                settings.iForceValues = iForced;
                settings.KFactor = dForcedK;
                settings.dMaterialToneCoeff = dCoeff;
            }
        }
    }
}
