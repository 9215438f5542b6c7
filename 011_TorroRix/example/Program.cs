using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace TorroRix.Example
{
    /// <summary>
    /// Does what Explorer does with a preview handler, for the file named on the command line:
    /// creates the handler, hands it the path, a window and a rectangle, asks for the preview, waits
    /// for the file to load, prints the overall size the preview shows, and unloads it.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: TorroRix.Example <file>");
                return 2;
            }
            string path = Path.GetFullPath(args[0]);

            using (Form form = new Form { ClientSize = new Size(640, 480), Text = "TorroRix preview" })
            {
                form.Show();

                TorroRixPreviewHandler handler = new TorroRixPreviewHandler();
                ((IInitializeWithFile)handler).Initialize(path, 0);

                IPreviewHandler preview = handler;
                RECT rect = MakeRect(0, 0, form.ClientSize.Width, form.ClientSize.Height);
                preview.SetWindow(form.Handle, ref rect);
                preview.DoPreview();

                // The preview window, as the host sees it, and the viewport inside it.
                IntPtr hwnd;
                ((IOleWindow)handler).GetWindow(out hwnd);
                PreviewHandlerControl control = (PreviewHandlerControl)Control.FromHandle(hwnd);
                CustomModel model = control._vObjectSelectionViewport;

                // Waits until no work runs and the size is shown (30 s at most).
                Stopwatch watch = Stopwatch.StartNew();
                while ((model.IsBusy || string.IsNullOrEmpty(model.DisplayedText)) && watch.Elapsed.TotalSeconds < 30)
                {
                    Application.DoEvents();
                    Thread.Sleep(50);
                }

                string size = model.DisplayedText;
                Console.WriteLine("{0}: {1}", Path.GetFileName(path), string.IsNullOrEmpty(size) ? "no size shown" : size);

                preview.Unload();
                return string.IsNullOrEmpty(size) ? 1 : 0;
            }
        }

        // RECT is filled by the host in native memory; here it is built the same way.
        private static RECT MakeRect(int left, int top, int right, int bottom)
        {
            IntPtr p = Marshal.AllocHGlobal(16);
            try
            {
                Marshal.WriteInt32(p, 0, left);
                Marshal.WriteInt32(p, 4, top);
                Marshal.WriteInt32(p, 8, right);
                Marshal.WriteInt32(p, 12, bottom);
                return (RECT)Marshal.PtrToStructure(p, typeof(RECT));
            }
            finally
            {
                Marshal.FreeHGlobal(p);
            }
        }
    }
}
