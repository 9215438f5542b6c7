using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CysaDex;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RalnefenUnfoldCore;
using UnfoldFileFormat;
using UnfoldSettings;
using Xunit;

namespace RalnefenUnfold.Tests
{
    /// <summary>
    /// The object-selection jobs and the file opening, through 004's ViewModelLogic. The STEP reader
    /// of the stand-in reads nothing, so the viewport gets what it would give: an assembly block
    /// holding a 100 x 50 x 2 plate twice and an 80 x 40 x 3 box, each made of planar faces.
    /// </summary>
    [Collection("UnfoldSettings")]
    public class ObjectSelectionJobsTests
    {
        private static readonly string _sFolder = Path.Combine(Path.GetTempPath(), "ObjectSelectionJobsTests");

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
            CompositeCurve outline = plate.ExtContourAdapt.CompositeCurve;
            outline.Regen(0.01);
            Assert.Equal(new[] { 50.0, 100.0 }, new[] { outline.BoxSize.X, outline.BoxSize.Y, outline.BoxSize.Z }.Where(d => d > 1e-6).OrderBy(d => d).Select(d => Math.Round(d, 6)));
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
    }
}
