using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CysaDex;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using UnfoldFileFormat;
using UnfoldSettings;

namespace RalnefenUnfold.Tests
{
    /// <summary>
    /// What the design tests share: the bent part as the program builds it, its file opened as the
    /// user opens it, and the mouse in the design viewport.
    /// </summary>
    internal static class TestDesign
    {
        /// <summary>
        /// The design and unfold viewports' view model, as 008 makes it, on sheet 2 with inner radius
        /// 2.56; the unfold goes to sFolder as sDestFileName (where the options say, when null).
        /// </summary>
        internal static ViewModelLogic NewUnfoldViewModel(string sFolder, string sDestFileName)
        {
            SettingsManager.Init();
            SettingsManager._settings.Ep = 2;
            SettingsManager._settings.dInteriorRadius = 2.56;
            Directory.CreateDirectory(sFolder);
            UnfoldSettings.ApplicationContext.UnfoldDestFolder = sDestFileName == null ? null : sFolder;
            UnfoldSettings.ApplicationContext.UnfoldDestFileName = sDestFileName;
            ViewModelLogic vm = new ViewModelLogic();
            vm.Init_UCFDesign();
            vm.Init_UCUnfold();
            return vm;
        }

        /// <summary>
        /// Adds through 001 a 100 x 50 plate (with its holes), its outline turned as a DXF opens
        /// (clockwise seen from the depth side), and, when dFlange is not 0, the 90 degree fold and
        /// the dFlange long flange pull mode makes on its right edge (the fold, on the plate's base
        /// face, turns away from the depth, and the flange goes on that way). Returns the plate.
        /// </summary>
        internal static string AddBentPart(double dFlange, List<ICurve> holes = null)
        {
            Point3D[] p = { new Point3D(0, 0, 0), new Point3D(0, 50, 0), new Point3D(100, 50, 0), new Point3D(100, 0, 0) };
            CompositeCurve outline = new CompositeCurve(new List<ICurve>() { new Line(p[0], p[1]), new Line(p[1], p[2]), new Line(p[2], p[3]), new Line(p[3], p[0]) });
            string sPlate = ProcSurfaceObjectList.addProcSurfObj(outline, holes ?? new List<ICurve>(), Vector3D.AxisZ);
            if (dFlange != 0)
            {
                Point3D p1 = p[2], p2 = p[3];
                string sFold = ProcSurfaceObjectList.addProcSurfObj(ref p1, ref p2, Vector3D.AxisX, Vector3D.AxisZ, 90, 0, sPlate, true);
                ProcSurfaceObjectList.addProcSurfObj(ref p1, ref p2, -dFlange * Vector3D.AxisZ, Vector3D.AxisX, 0, 1, sFold, true);
            }
            return sPlate;
        }

        /// <summary>
        /// Writes the design built to sFileName, empties it and opens the file from the recent list.
        /// </summary>
        internal static void SaveAndOpen(ViewModelLogic vm, string sFileName)
        {
            ProcSurfaceObjectList.SerializeToXMLFile(sFileName);
            vm.currentUC.ResetViewport();
            RecentFiles.AddToRecentFiles(sFileName);
            vm.CMDOpenRecent.Execute(Tuple.Create<object, object>(null, "1"));
        }

        /// <summary>A mouse event of the design viewport at the screen point of the world point.</summary>
        internal static void Mouse(string sEvent, Point3D world, MouseButtons button = MouseButtons.Left)
        {
            Model model = ProcSurfaceObjectList.SingleViewportLayout;
            Point3D screen = model.WorldToScreen(world);
            typeof(Control).GetMethod(sEvent, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(model, new object[] { new MouseEventArgs(button, 1, (int)Math.Round(screen.X), (int)Math.Round(screen.Y), 0) });
        }

        /// <summary>A press at the point and a release at releasedAt (the same point when none).</summary>
        internal static void Click(Point3D world, Point3D releasedAt = null)
        {
            Mouse("OnMouseDown", world);
            Mouse("OnMouseUp", releasedAt ?? world);
        }

        internal static double Extent(ProcSurfaceObject obj, Func<Point3D, double> coordinate)
        {
            return obj.ExtContourAdapt.Edges.Max(e => coordinate(e.P0)) - obj.ExtContourAdapt.Edges.Min(e => coordinate(e.P0));
        }
    }
}
