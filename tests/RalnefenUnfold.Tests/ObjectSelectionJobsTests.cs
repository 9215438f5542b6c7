using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Size = System.Drawing.Size;
using CysaDex;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RalnefenUnfoldCore;
using UnfoldFileFormat;
using UnfoldFileFormat.AI;
using UnfoldSettings;
using Xunit;

namespace RalnefenUnfold.Tests
{
    /// <summary>
    /// The object-selection jobs and the file opening, through 004's ViewModelLogic. The STEP reader
    /// of the stand-in reads nothing, so the viewport gets what it would give: an assembly block
    /// holding a 100 x 50 x 2 plate twice and an 80 x 40 x 3 box, each made of planar faces (and a
    /// bent bracket of planar and cylindrical faces).
    /// </summary>
    [Collection("UnfoldSettings")]
    public class ObjectSelectionJobsTests : IDisposable
    {
        private static readonly string _sFolder = Path.Combine(Path.GetTempPath(), "ObjectSelectionJobsTests");

        // A conversion stores the sheet thickness it finds: the stored parameters are written back.
        private readonly Settings _before;

        public ObjectSelectionJobsTests()
        {
            SettingsManager.Init();
            _before = SettingsManager.ReadSettings(true);
        }

        public void Dispose()
        {
            SettingsManager.WriteSettings(_before, true);
        }

        private static ViewModelLogic NewViewModel()
        {
            SettingsManager.Init();
            UnfoldSettings.ApplicationContext.UnfoldDestFolder = null;
            UnfoldSettings.ApplicationContext.UnfoldDestFileName = null;
            Directory.CreateDirectory(_sFolder);
            ViewModelLogic vm = new ViewModelLogic();
            vm.Init_UCFDesign();
            vm.Init_UCUnfold();
            vm.Init_UCOS();
            return vm;
        }

        /// <summary>
        /// The six faces of a dX x dY x dZ box, each a planar surface bounded by its rectangle.
        /// </summary>
        private static Block Box(string sName, double dX, double dY, double dZ)
        {
            Block block = new Block(sName);
            Point3D o = new Point3D(0, 0, 0);
            Vector3D[] axes = { Vector3D.AxisX * dX, Vector3D.AxisY * dY, Vector3D.AxisZ * dZ };
            for (int i = 0; i < 3; i++)
            {
                Vector3D u = axes[(i + 1) % 3], v = axes[(i + 2) % 3], w = axes[i];
                foreach (bool bFar in new[] { false, true })
                {
                    Point3D p = bFar ? o + w : o;
                    Vector3D a = bFar ? u : v, b = bFar ? v : u;
                    Point3D[] c = { p, p + a, p + a + b, p + b, p };
                    Plane plane = new Plane(p, a, b);
                    block.Entities.Add(new Region(new LinearPath(c), plane, false).ConvertToSurface());
                }
            }
            return block;
        }

        /// <summary>
        /// Puts the assembly into the object-selection viewport, as the STEP reader would, and
        /// builds its tree.
        /// </summary>
        private static Model ImportAssembly(ViewModelLogic vm)
        {
            Model model = (Model)vm.currentUC_OS.Controls[0];
            vm.currentUC_OS.ResetViewport();
            model.Blocks.Add(Box("Plate", 100, 50, 2));
            model.Blocks.Add(Box("Box", 80, 40, 3));
            Block assembly = new Block("Assembly");
            assembly.Entities.Add(new BlockReference(new Point3D(0, 0, 0), "Plate", 0));
            assembly.Entities.Add(new BlockReference(new Point3D(0, 0, 100), "Plate", 0));
            assembly.Entities.Add(new BlockReference(new Point3D(200, 0, 0), "Box", 0));
            model.Blocks.Add(assembly);
            model.Entities.Add(new BlockReference(new Point3D(0, 0, 0), "Assembly", 0));
            vm.currentUC_OS.InitObjectSelectionWindow(true);
            return model;
        }

        private static TreeItem Find(TreeItem item, string sBlockName)
        {
            return item.Title == sBlockName ? item : item.Items.Select(child => Find(child, sBlockName)).FirstOrDefault(found => found != null);
        }

        private static void SelectPart(string sBlockName)
        {
            ObjectSelection.SelectEntity(Find(ObjectSelection.Root, sBlockName));
        }

        /// <summary>The sizes of the outline of a design's object, the smaller first.</summary>
        private static IEnumerable<double> Sizes(ProcSurfaceObject obj)
        {
            CompositeCurve outline = obj.ExtContourAdapt.CompositeCurve;
            outline.Regen(0.01);
            return new[] { outline.BoxSize.X, outline.BoxSize.Y, outline.BoxSize.Z }.Where(d => d > 1e-6).OrderBy(d => d).Select(d => Math.Round(d, 6));
        }

        [Fact]
        public void ConvertOfAPlanarPartGivesItsPlateAndAFailureKeepsTheDesign()
        {
            ViewModelLogic vm = NewViewModel();
            Model model = ImportAssembly(vm);
            int iFoldProcess = 0;
            vm.currentUC_OS.FoldProcess += args => iFoldProcess++;

            SelectPart("Plate");
            vm.CMDConvert.Execute(null);
            ProcSurfaceObject plate = Assert.Single(ProcSurfaceObjectList.ProcSurfObj);
            Assert.Equal(2, plate.SheetThickness, 6);
            Assert.Equal(new[] { 50.0, 100.0 }, Sizes(plate));
            Assert.Equal(1, iFoldProcess);

            // A part of one face only is no sheet: the plate stays, no success is raised.
            Block face = new Block("Face");
            face.Entities.Add(Box("Tmp", 30, 30, 1).Entities[0]);
            model.Blocks.Add(face);
            ((Block)model.Blocks["Assembly"]).Entities.Add(new BlockReference(new Point3D(0, 300, 0), "Face", 0));
            vm.currentUC_OS.InitObjectSelectionWindow(true);
            SelectPart("Face");
            vm.CMDConvert.Execute(null);
            Assert.Equal(2, Assert.Single(ProcSurfaceObjectList.ProcSurfObj).SheetThickness, 6);
            Assert.EndsWith("Plate.luf", vm.FileName);
            Assert.Equal(1, iFoldProcess);
        }

        /// <summary>
        /// The faces of a bracket 50 deep along Y: a 100 long plate of 2 bent up at 90 degrees with
        /// inner radius 2 into a 30 high flange (outside sizes), the bend as two cylindrical faces,
        /// and its two sides.
        /// </summary>
        private static Block Bracket()
        {
            // Its profile in the plane XZ, around the outside and back along the inside.
            Point3D c = new Point3D(96, 0, 4);
            double s = Math.Sqrt(0.5);
            Point3D[] p = { new Point3D(0, 0, 0), new Point3D(96, 0, 0), new Point3D(100, 0, 4), new Point3D(100, 0, 30), new Point3D(98, 0, 30), new Point3D(98, 0, 4), new Point3D(96, 0, 2), new Point3D(0, 0, 2) };
            List<ICurve> profile = p.Select((q, i) => (ICurve)new Line(q, p[(i + 1) % p.Length])).ToList();
            profile[1] = new Arc(p[1], c + 4 * new Vector3D(s, 0, -s), p[2]);
            profile[5] = new Arc(p[5], c + 2 * new Vector3D(s, 0, -s), p[6]);
            Vector3D w = 50 * Vector3D.AxisY;
            Block block = new Block("Bracket");
            foreach (ICurve edge in profile)
            {
                ICurve back = (ICurve)((Entity)edge).Clone();
                ((Entity)back).Translate(w);
                back.Reverse();
                CompositeCurve loop = new CompositeCurve(new List<ICurve>() { edge, new Line(edge.EndPoint, back.StartPoint), back, new Line(back.EndPoint, edge.StartPoint) });
                Arc arc = edge as Arc;
                block.Entities.Add(arc != null ? new CylindricalSurf(c, Vector3D.AxisY, new Vector3D(c, edge.StartPoint), arc.Radius).GetSurface(new ICurve[] { loop })[0]
                    : new Region(loop, new Plane(edge.StartPoint, Vector3D.AxisY, new Vector3D(edge.StartPoint, edge.EndPoint)), false).ConvertToSurface());
            }
            CompositeCurve side = new CompositeCurve(profile), other = (CompositeCurve)side.Clone();
            other.Translate(w);
            block.Entities.Add(new Region(side, new Plane(p[0], Vector3D.AxisX, Vector3D.AxisZ), false).ConvertToSurface());
            block.Entities.Add(new Region(other, new Plane(p[0] + w, Vector3D.AxisZ, Vector3D.AxisX), false).ConvertToSurface());
            return block;
        }

        [Fact]
        public void ConvertOfABentPartTakesEachFaceOnce()
        {
            ViewModelLogic vm = NewViewModel();
            Model model = (Model)vm.currentUC_OS.Controls[0];
            vm.currentUC_OS.ResetViewport();
            model.Blocks.Add(Bracket());
            model.Entities.Add(new BlockReference(new Point3D(0, 0, 0), "Bracket", 0));
            vm.currentUC_OS.InitObjectSelectionWindow(true);
            SelectPart("Bracket");
            vm.CMDConvert.Execute(null);

            // The plate up to the bend (96 x 50), the fold (90 degrees, radius 2) and the flange
            // beyond it (26 x 50).
            List<ProcSurfaceObject> objects = ProcSurfaceObjectList.ProcSurfObj.ToList();
            Assert.Equal(new[] { false, true, false }, objects.Select(obj => obj.FoldingObject));
            Assert.Equal(new[] { 50.0, 96 }, Sizes(objects[0]));
            Assert.Equal(new[] { 26.0, 50 }, Sizes(objects[2]));
            Assert.Equal(90, objects[1].GetCylindricalRadAngle() * 180 / Math.PI, 6);
            Assert.Equal(2, objects[1].Radius, 6);

            // Unfolded: 96, the bend's strip (angle x (radius + K x thickness)) and 26.
            UnfoldSettings.ApplicationContext.UnfoldDestFolder = _sFolder;
            UnfoldSettings.ApplicationContext.UnfoldDestFileName = "bracket.dxf";
            vm.CMDUnfold.Execute(null);
            double dStrip = Math.PI / 2 * (2 + MathUtils.ComputeKFactor(objects[1].MaterialType, 2, 2) * 2);
            Assert.Equal(96 + dStrip + 26, Width(Path.Combine(_sFolder, "bracket.dxf")), 3);
        }

        [Fact]
        public void EditGeometryMovesTheSelectedPlacementAndDeleteRemovesARootPart()
        {
            ViewModelLogic vm = NewViewModel();
            Model model = ImportAssembly(vm);
            model.Blocks.Add(Box("Loose", 30, 20, 1));
            model.Entities.Add(new BlockReference(new Point3D(0, 300, 0), "Loose", 0));
            vm.currentUC_OS.InitObjectSelectionWindow(true);

            // The second plate of the assembly moves 15 along X; the first stays.
            TreeItem second = Find(ObjectSelection.Root, "Assembly").Items[1];
            ObjectSelection.SelectEntity(second);
            vm.currentUC_OS.EditGeometryMode = true;
            vm.ObjectTransfTranValueX = "15";
            vm.currentUC_OS.SaveTransformation();
            BlockReference[] plates = ((Block)model.Blocks["Assembly"]).Entities.OfType<BlockReference>().Where(br => br.BlockName == "Plate").ToArray();
            Assert.Equal(new[] { 0.0, 15.0 }, plates.Select(br => br.Transformation.Apply(new Point3D(0, 0, 0)).X));
            vm.currentUC_OS.EditGeometryMode = false;

            SelectPart("Loose");
            Assert.True(vm.currentUC_OS.DeleteSelectedBlocks());
            Assert.DoesNotContain(model.Entities.OfType<BlockReference>(), br => br.BlockName == "Loose");
            Assert.Null(Find(ObjectSelection.Root, "Loose"));
            Assert.NotNull(Find(ObjectSelection.Root, "Box"));
        }

        /// <summary>A press and a release of the left button on the world point, in the object-selection viewport.</summary>
        private static void Click(Model model, Point3D world)
        {
            Point3D screen = model.WorldToScreen(world);
            foreach (string sEvent in new[] { "OnMouseDown", "OnMouseUp" })
                typeof(Control).GetMethod(sEvent, BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(model, new object[] { new MouseEventArgs(MouseButtons.Left, 1, (int)Math.Round(screen.X), (int)Math.Round(screen.Y), 0) });
        }

        [Fact]
        public void AClickSelectsThePartAndOneSideEditsTheFoldAtTheLocationClicked()
        {
            ViewModelLogic vm = NewViewModel();
            vm.currentUC_OS.Size = new Size(800, 600);
            Model model = ImportAssembly(vm);
            // One side of a 100 x 50 sheet with a 30 high flange on its right edge, beside the assembly.
            Block skin = new Block("Skin");
            Point3D o = new Point3D(0, 0, 0), q = new Point3D(100, 0, 0);
            skin.Entities.Add(new Region(new LinearPath(new[] { o, new Point3D(100, 0, 0), new Point3D(100, 50, 0), new Point3D(0, 50, 0), o }), new Plane(o, Vector3D.AxisX, Vector3D.AxisY), false).ConvertToSurface());
            skin.Entities.Add(new Region(new LinearPath(new[] { q, new Point3D(100, 0, 30), new Point3D(100, 50, 30), new Point3D(100, 50, 0), q }), new Plane(q, Vector3D.AxisZ, Vector3D.AxisY), false).ConvertToSurface());
            model.Blocks.Add(skin);
            model.Entities.Add(new BlockReference(new Point3D(0, 300, 0), "Skin", 0));
            vm.currentUC_OS.InitObjectSelectionWindow(true);
            model.ZoomFit();
            List<string> lSelected = new List<string>();
            vm.currentUC_OS.ViewportSelectionChanged += args => lSelected = args._sValue;
            List<int> lStates = new List<int>();
            IntEventHandler onState = args => lStates.Add(args._iValue);
            OneSideMode._OneSideEditFoldChanged += onState;

            Click(model, new Point3D(230, 20, 3));
            Assert.Equal(new[] { "Box" }, lSelected);
            Click(model, new Point3D(50, 325, 0));
            Assert.Equal(new[] { "Skin" }, lSelected);

            vm.currentUC_OS.OneSideModeButton();
            double dThickness;
            Assert.Equal(2, vm.currentUC_OS.OneSideModeValidateSelection(out dThickness));
            vm.currentUC_OS.ButtonOneSideEditFoldLocation(true);
            Click(model, new Point3D(99, 325, 0));   // on the fold location: it holds a fold
            vm.currentUC_OS.OneSideEditFold(false);
            Click(model, new Point3D(99, 325, 0));   // now without: one can be made
            Click(model, new Point3D(40, 325, 0));   // away from it: nothing
            Assert.Equal(new[] { 0, 2, 0, 1, 0 }, lStates);
            OneSideMode._OneSideEditFoldChanged -= onState;

            // Without the fold the flange stays apart; with it, plate, fold and flange. The
            // thickness goes along the normals (auto), half on each side (middle) or against them
            // (opposite): the plate's face below lies at 0, -1 or -2, the flange's outside at 100, 101 or 102.
            vm.currentUC_OS.SetSheetThickness(2);
            SettingsManager.OneSideCreationMethod = 0;
            vm.currentUC_OS.OneSideModeConvert();
            Assert.Single(ProcSurfaceObjectList.ProcSurfObj);
            Click(model, new Point3D(99, 325, 0));
            vm.currentUC_OS.OneSideEditFold(true);
            UnfoldSettings.ApplicationContext.UnfoldDestFolder = _sFolder;
            UnfoldSettings.ApplicationContext.UnfoldDestFileName = "oneside.dxf";
            for (int iMethod = 0; iMethod < 3; iMethod++)
            {
                SettingsManager.OneSideCreationMethod = iMethod;
                vm.currentUC_OS.OneSideModeConvert();
                Assert.Equal(new[] { false, true, false }, ProcSurfaceObjectList.ProcSurfObj.Select(obj => obj.FoldingObject));
                ProcSurfaceObject plate = ProcSurfaceObjectList.ProcSurfObj[0], fold = ProcSurfaceObjectList.ProcSurfObj[1], flange = ProcSurfaceObjectList.ProcSurfObj[2];
                Point3D p = plate.ExtContourAdapt.CompositeCurve.StartPoint, f = flange.ExtContourAdapt.CompositeCurve.StartPoint;
                Assert.Equal(-iMethod, Math.Min(p.Z, p.Z + plate.DepthDirection.Z), 6);
                Assert.Equal(100 + iMethod, Math.Max(f.X, f.X + flange.DepthDirection.X), 6);
                // Unfolded, one outline: the plate's 100 and the flange's 30 (outside sizes, iMethod more),
                // each less the fold's inner radius and the thickness, and the fold's strip.
                double dK = SettingsManager.GetVESettings(true, 2, true).Single(x => Math.Abs(x._dIR - fold.Radius) < 1e-6)._dKFactor;
                vm.CMDUnfold.Execute(null);
                Assert.Equal(100 + iMethod - (fold.Radius + 2) + Math.PI / 2 * (fold.Radius + dK * 2) + 30 + iMethod - (fold.Radius + 2), Width(Path.Combine(_sFolder, "oneside.dxf")), 3);
            }
            SettingsManager.OneSideCreationMethod = 0;
        }

        /// <summary>
        /// A design of one dX x dY plate, written through 001; the design is emptied again.
        /// </summary>
        private static string SavePlate(ViewModelLogic vm, string sName, double dX, double dY)
        {
            Point3D[] p = { new Point3D(0, 0, 0), new Point3D(dX, 0, 0), new Point3D(dX, dY, 0), new Point3D(0, dY, 0) };
            ProcSurfaceObjectList.addProcSurfObj(new CompositeCurve(p.Select((pt, i) => (ICurve)new Line(pt, p[(i + 1) % 4])).ToList()), new List<ICurve>(), Vector3D.AxisZ);
            string sFileName = Path.Combine(_sFolder, sName);
            ProcSurfaceObjectList.SerializeToXMLFile(sFileName);
            vm.currentUC.ResetViewport();
            return sFileName;
        }

        /// <summary>
        /// A DXF holding the dX x dY rectangle on layer 0.
        /// </summary>
        private static string SaveSheetDXF(string sName, double dX, double dY)
        {
            string sFileName = Path.Combine(_sFolder, sName);
            string sLines = string.Concat(new[] { new[] { 0, 0, dX, 0 }, new[] { dX, 0, dX, dY }, new[] { dX, dY, 0, dY }, new[] { 0, dY, 0, 0 } }
                .Select(c => $"0\nLINE\n8\n0\n10\n{c[0]}\n20\n{c[1]}\n30\n0\n11\n{c[2]}\n21\n{c[3]}\n31\n0\n"));
            File.WriteAllText(sFileName, "0\nSECTION\n2\nTABLES\n0\nTABLE\n2\nLAYER\n0\nLAYER\n2\n0\n70\n0\n62\n7\n0\nENDTAB\n0\nENDSEC\n"
                + "0\nSECTION\n2\nENTITIES\n" + sLines + "0\nENDSEC\n0\nEOF\n");
            return sFileName;
        }

        /// <summary>
        /// The longer side of the outline of the design's only object, or of the outline 001
        /// reads from the DXF sDXF.
        /// </summary>
        private static double Width(string sDXF = null)
        {
            ICurve outline = sDXF == null ? ProcSurfaceObjectList.ProcSurfObj.Single().ExtContourAdapt.CompositeCurve : null;
            if (sDXF != null)
                ProcSurfaceObjectList.LoadDXF(sDXF, Vector3D.AxisZ, out outline, out _);
            if (outline == null)
                return 0;
            ((Entity)outline).Regen(0.01);
            return Math.Round(Math.Max(((Entity)outline).BoxSize.X, ((Entity)outline).BoxSize.Y), 6);
        }

        [Fact]
        public void OpenReplacesTheDesignAndABadFileKeepsIt()
        {
            ViewModelLogic vm = NewViewModel();
            string sFirst = SavePlate(vm, "first.luf", 100, 50), sSecond = SavePlate(vm, "second.luf", 70, 20);
            string sDXF = SaveSheetDXF("sheet.dxf", 120, 30);
            string sCorrupt = Path.Combine(_sFolder, "corrupt.luf");
            File.WriteAllText(sCorrupt, "<RALNEFEN_UNFOLD_V1><ProcSurfaceObject>");

            foreach (var open in new[] { Tuple.Create(sFirst, 100.0), Tuple.Create(sDXF, 120.0), Tuple.Create(sSecond, 70.0) })
            {
                RecentFiles.AddToRecentFiles(open.Item1);
                vm.CMDOpenRecent.Execute(Tuple.Create<object, object>(null, "1"));
                Assert.Equal(open.Item2, Width());
            }

            // The corrupt file (second in the recent list) keeps the design and its place.
            RecentFiles.AddToRecentFiles(sCorrupt);
            RecentFiles.AddToRecentFiles(sSecond);
            vm.CMDOpenRecent.Execute(Tuple.Create<object, object>(null, "2"));
            Assert.Equal(70.0, Width());
            Assert.EndsWith("second.luf", vm.FileName);
            Assert.Equal(sSecond, RecentFiles.SRecentFiles.Last());
        }

        [Fact]
        public void AULFBatchUnfoldsEachDesignItLists()
        {
            ViewModelLogic vm = NewViewModel();
            string sOut = Path.Combine(_sFolder, "ulf");
            Directory.CreateDirectory(sOut);
            foreach (string sOld in Directory.GetFiles(sOut))
                File.Delete(sOld);
            string sList = Path.Combine(_sFolder, "list.ulf");
            File.WriteAllLines(sList, new[] { "# designs", SavePlate(vm, "ulf1.luf", 100, 50), Path.Combine(_sFolder, "missing.luf"), SavePlate(vm, "ulf2.luf", 70, 20), SaveSheetDXF("ulf3.dxf", 120, 30) });
            string sOne = Path.Combine(_sFolder, "one.ulf");
            File.WriteAllLines(sOne, new[] { SavePlate(vm, "ulf4.luf", 80, 40) });
            UnfoldSettings.ApplicationContext.UnfoldDestFolder = sOut;

            // 008 hands the list over as it is, in a one-item list.
            BatchMode.Init(vm.currentUC_OS, true);
            BatchMode.ImportMultiFiles(new List<string>() { sList }, vm.currentUC);

            Assert.Equal(new[] { "ulf1.dxf", "ulf2.dxf", "ulf3.dxf" }, Directory.GetFiles(sOut, "*.dxf").Select(Path.GetFileName).OrderBy(s => s));
            Assert.Equal(new[] { 100.0, 70.0, 120.0 }, new[] { "ulf1.dxf", "ulf2.dxf", "ulf3.dxf" }.Select(s => Width(Path.Combine(sOut, s))));

            // A list of one design, opened from the recent list in the object selection, is
            // batched too (008 hands the design viewport's list to the batch).
            vm.currentUC.Import3DFileListChanged += args => BatchMode.ImportMultiFiles(args._sValue, vm.currentUC);
            RecentFiles.AddToRecentFiles(sOne);
            vm.OSTabIsSelected = true;
            vm.CMDOpenRecent.Execute(Tuple.Create<object, object>(null, "1"));
            Assert.Equal(80.0, Width(Path.Combine(sOut, "ulf4.dxf")));
        }

        [Fact]
        public void AWeldIsMadeBetweenTwoFacesClickedAndSemiAutoWeldsTheOthersThatMeet()
        {
            ViewModelLogic vm = NewViewModel();
            vm.currentUC_OS.Size = new Size(800, 600);
            Model model = ImportAssembly(vm);
            AIManager.Reset();
            // The box lies on the first plate, 10 from its edges: its four sides meet the plate.
            ((Block)model.Blocks["Assembly"]).Entities.Add(new BlockReference(new Point3D(10, 5, 2), "Box", 0));
            vm.currentUC_OS.InitObjectSelectionWindow(true);
            model.SetView(viewType.Isometric);
            model.ZoomFit();

            // Stitches of 30 every 40 along the seams (40 and 80 long).
            vm.currentUC_OS.WeldingModeButton();
            vm.currentUC_OS._weldingMode.SetWeldingThicknessFromGUI(1);
            vm.currentUC_OS._weldingMode.SetWeldingLengthFromGUI(30);
            vm.currentUC_OS._weldingMode.SetWeldingSpacingFromGUI(10);
            vm.currentUC_OS._weldingMode.SetCreationType(WeldingCreationType.MANUAL);
            Click(model, new Point3D(5, 2.5, 2));     // the plate's top face
            Click(model, new Point3D(50, 5, 3.5));    // the front side of the box
            Assert.Equal(60.0, Assert.Single(AIManager.Welding).GetWeldingLength());

            vm.currentUC_OS._weldingMode.SetCreationType(WeldingCreationType.SEMIAUTO);
            vm.currentUC_OS._weldingMode.ProcessSemiAuto();

            Assert.Equal(new[] { 30.0, 30.0, 60.0, 60.0 }, AIManager.Welding.Select(w => w.GetWeldingLength()).OrderBy(d => d));
            Assert.All(AIManager.Welding, w => Assert.Equal(1, w._dWeldingThickness));
            Assert.Equal(6, ((Block)model.Blocks["Welding 1"]).Entities.Count);   // one bead per stitch

            // One side on the welded plate: each Create gives the same 100 x 50 sheet of 2, and the
            // plate's own faces stay where they are.
            Func<string> faces = () => string.Join(" ", ((Block)model.Blocks["Plate"]).Entities.OfType<Surface>().SelectMany(face => face.ExtractEdges()).Select(c => c.StartPoint));
            string sFaces = faces();
            SelectPart("Plate");
            vm.currentUC_OS.OneSideModeButton();
            vm.currentUC_OS.OneSideModeValidateSelection(out _);
            vm.currentUC_OS.SetSheetThickness(2);
            for (int i = 0; i < 2; i++)
            {
                vm.currentUC_OS.OneSideModeConvert();
                ProcSurfaceObject sheet = Assert.Single(ProcSurfaceObjectList.ProcSurfObj);
                Assert.Equal(new[] { 50.0, 100 }, Sizes(sheet));
                Assert.Equal(2, Math.Abs(sheet.DepthDirection.Z), 6);
            }
            Assert.Equal(sFaces, faces());
            AIManager.Reset();
            WeldingSettings._dWeldingLength = WeldingSettings._dWeldingSpacing = 0;
        }
    }
}
