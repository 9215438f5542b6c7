using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using TorroRix;
using UnfoldFileFormat;
using UnfoldSettings;
using Xunit;

namespace RalnefenUnfold.Tests
{
    [Collection("UnfoldSettings")]
    public class PreviewHandlerTests
    {
        // A 100 x 50 flat part in each format the handler reads here. (EMF/WMF: Mono's GDI+ does
        // not enumerate metafile records, so ReadMetafile cannot run under Mono.)
        private static readonly Dictionary<string, string> Files = new Dictionary<string, string>
        {
            { "part.dxf", "0\nSECTION\n2\nHEADER\n9\n$ACADVER\n1\nAC1009\n0\nENDSEC\n0\nSECTION\n2\nENTITIES\n"
                + "0\nLINE\n8\n0\n10\n0\n20\n0\n11\n100\n21\n0\n0\nLINE\n8\n0\n10\n100\n20\n0\n11\n100\n21\n50\n"
                + "0\nLINE\n8\n0\n10\n100\n20\n50\n11\n0\n21\n50\n0\nLINE\n8\n0\n10\n0\n20\n50\n11\n0\n21\n0\n0\nENDSEC\n0\nEOF\n" },
            { "part.geo", "#~31\nP\n1\n0 0\n|~\nP\n2\n100 0\n|~\nP\n3\n100 50\n|~\nP\n4\n0 50\n|~\n##~~\n"
                + "#~331\nLIN\n1 0\n1 2\n|~\nLIN\n1 0\n2 3\n|~\nLIN\n1 0\n3 4\n|~\nLIN\n1 0\n4 1\n|~\n##~~\n" },
            { "part.nc1", "ST\nORDER1\nDRAWING1\nPHASE1\nPART1\nS235JR\n1\nPL10\nB\n100.00\n50.00\n0.00\n0.00\n10.00\n"
                + "AK\nv 0.00u 0.00 0.00\nv 100.00u 0.00 0.00\nv 100.00u 50.00 0.00\nv 0.00u 50.00 0.00\nv 0.00u 0.00 0.00\nEN\n" },
            { "part.3d162", "thick2\n0;0;0;0;1;0;50;0\n100;0;0;0;1;100;50;0\n" },
            // Its two segments meet at (0, 50, 0), so the one face is a triangle.
            { "triangle.3d162", "thick2\n0;0;0;0;1;0;50;0\n100;0;0;0;1;0;50;0\n" },
            // A backup file that is no DXF drawing.
            { "part.bak", "not a drawing\n" },
        };

        [Theory]
        [InlineData("part.dxf", "100 x 50")]
        // In a folder whose name ends in another handled extension: the file's own extension decides.
        [InlineData("x.step/part.dxf", "100 x 50")]
        [InlineData("part.geo", "100 x 50")]
        [InlineData("part.nc1", "100 x 50")]
        [InlineData("part.3d162", "100 x 50 x 2")]
        [InlineData("triangle.3d162", "100 x 50 x 2")]
        [InlineData("part.luf", "100 x 50 x 3")]
        [InlineData("part.bak", "Invalid DXF file")]
        public void PreviewShowsTheOverallSizeOrThatTheFileIsInvalid(string fileName, string size)
        {
            string dir = Path.Combine(Path.GetTempPath(), "PreviewHandlerTests");
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));

            using (Form form = new Form { ClientSize = new Size(320, 240) })
            {
                form.Show();
                TorroRixPreviewHandler handler = new TorroRixPreviewHandler();

                if (fileName.EndsWith(".luf"))
                {
                    // The design file: one 100 x 50 plate of sheet 3 drawn by the program, saved as .luf
                    // (the design alone: what other tests left in it is cleared).
                    SettingsManager.Init();
                    SettingsManager._settings.Ep = 3;
                    ProcSurfaceObjectList.Load(null, false);
                    List<ICurve> sides = new List<ICurve> { new Line(0, 0, 100, 0), new Line(100, 0, 100, 50), new Line(100, 50, 0, 50), new Line(0, 50, 0, 0) };
                    ProcSurfaceObjectList.addProcSurfObj(new CompositeCurve(sides), new List<ICurve>(), Vector3D.AxisZ);
                    ProcSurfaceObjectList.SerializeToXMLFile(path);
                }
                else
                {
                    File.WriteAllText(path, Files[Path.GetFileName(fileName)]);
                }

                // What Explorer does: the file, the window and its rectangle, then the preview.
                ((IInitializeWithFile)handler).Initialize(path, 0);
                GCHandle pin = GCHandle.Alloc(new[] { 0, 0, 320, 240 }, GCHandleType.Pinned);
                RECT rect = (RECT)Marshal.PtrToStructure(pin.AddrOfPinnedObject(), typeof(RECT));
                pin.Free();
                IPreviewHandler preview = handler;
                preview.SetWindow(form.Handle, ref rect);
                preview.DoPreview();

                IntPtr hwnd;
                ((IOleWindow)handler).GetWindow(out hwnd);
                CustomModel model = ((PreviewHandlerControl)Control.FromHandle(hwnd))._vObjectSelectionViewport;
                Stopwatch watch = Stopwatch.StartNew();
                while ((model.IsBusy || string.IsNullOrEmpty(model.DisplayedText)) && watch.Elapsed.TotalSeconds < 20)
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }

                Assert.Equal(size, model.DisplayedText);
                preview.Unload();
            }
        }
    }
}
