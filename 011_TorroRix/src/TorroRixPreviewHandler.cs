using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace TorroRix
{
    /// <summary>
    /// The COM class the preview host (Explorer's prevhost.exe) creates: it takes the file path
    /// (IInitializeWithFile), the host window and rectangle (SetWindow), and shows the file in a
    /// TorroRixPreviewHandlerControl on DoPreview. Registered with regasm /codebase, which calls
    /// Register below.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("0126deda-49ec-4143-abe1-3aeb79b48333")]
    [ProgId("TorroRix.PreviewHandler")]
    [PreviewHandler("TorroRix CAD Preview Handler", ".dxf;.dwg;.bak;.geo;.nc;.nc1;.emf;.wmf;.3d162;.luf;.stp;.step;.igs;.iges;.stl", "{6d2b5079-2f0b-48dd-ab7f-97cec514d30b}")]
    public sealed class TorroRixPreviewHandler : IPreviewHandler, IInitializeWithFile, IOleWindow, IObjectWithSite, IPreviewHandlerVisuals
    {
        // Category key under an extension's shellex that names its preview handler.
        private const string PreviewHandlerCategory = "{8895b1c6-b41f-4c1c-a562-0d564250836f}";

        private readonly TorroRixPreviewHandlerControl _previewControl;
        private FileInfo _file;
        private IntPtr _parentHwnd;
        private Rectangle _windowBounds;
        private object _unkSite;

        public TorroRixPreviewHandler()
        {
            _previewControl = new TorroRixPreviewHandlerControl();
            _previewControl.Visible = false;
        }

        void IInitializeWithFile.Initialize(string pszFilePath, uint grfMode)
        {
            _file = new FileInfo(pszFilePath);
        }

        void IPreviewHandler.SetWindow(IntPtr hwnd, ref RECT rect)
        {
            _parentHwnd = hwnd;
            _windowBounds = rect.ToRectangle();
            // A window of this process (a managed host) takes the control as a child; a native
            // host window (prevhost) is set as its parent.
            Control host = Control.FromHandle(_parentHwnd);
            if (host != null)
                host.Controls.Add(_previewControl);
            else
                SetParent(_previewControl.Handle, _parentHwnd);
            _previewControl.Bounds = _windowBounds;
        }

        void IPreviewHandler.SetRect(ref RECT rect)
        {
            _windowBounds = rect.ToRectangle();
            _previewControl.Bounds = _windowBounds;
        }

        void IPreviewHandler.DoPreview()
        {
            _previewControl.Visible = true;
            _previewControl.Load(_file);
        }

        void IPreviewHandler.Unload()
        {
            _previewControl.Visible = false;
            _previewControl.Unload();
        }

        void IPreviewHandler.SetFocus()
        {
            _previewControl.Focus();
        }

        void IPreviewHandler.QueryFocus(out IntPtr phwnd)
        {
            phwnd = _previewControl.ContainsFocus ? _previewControl.Handle : IntPtr.Zero;
        }

        // The preview has no keyboard shortcuts of its own: S_FALSE leaves every key to the host.
        uint IPreviewHandler.TranslateAccelerator(ref MSG pmsg)
        {
            return 1;
        }

        void IOleWindow.GetWindow(out IntPtr phwnd)
        {
            phwnd = _previewControl.Handle;
        }

        void IOleWindow.ContextSensitiveHelp(bool fEnterMode)
        {
            throw new NotImplementedException();
        }

        void IObjectWithSite.SetSite(object pUnkSite)
        {
            _unkSite = pUnkSite;
        }

        void IObjectWithSite.GetSite(ref Guid riid, out object ppvSite)
        {
            ppvSite = _unkSite;
        }

        void IPreviewHandlerVisuals.SetBackgroundColor(COLORREF color)
        {
            _previewControl.BackColor = color.Color;
        }

        void IPreviewHandlerVisuals.SetFont(ref LOGFONT plf)
        {
            _previewControl.Font = Font.FromLogFont(plf);
        }

        void IPreviewHandlerVisuals.SetTextColor(COLORREF color)
        {
            _previewControl.ForeColor = color.Color;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        /// <summary>
        /// Registers the class as the preview handler of each extension of its PreviewHandler
        /// attribute: its name and AppID (the surrogate host) under its CLSID, its entry in the list
        /// of preview handlers, and the handler key under each extension.
        /// </summary>
        [ComRegisterFunction]
        public static void Register(Type t)
        {
            PreviewHandlerAttribute attr = (PreviewHandlerAttribute)Attribute.GetCustomAttribute(t, typeof(PreviewHandlerAttribute));
            if (attr == null)
                return;

            string clsid = t.GUID.ToString("B");
            using (RegistryKey key = Registry.ClassesRoot.CreateSubKey("CLSID\\" + clsid))
            {
                key.SetValue("DisplayName", attr.Name);
                key.SetValue("AppID", attr.AppId);
                key.SetValue("DisableLowILProcessIsolation", 1);
            }
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\PreviewHandlers"))
            {
                key.SetValue(clsid, attr.Name);
            }
            foreach (string extension in attr.Extension.Split(';'))
            {
                using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(extension + "\\shellex\\" + PreviewHandlerCategory))
                {
                    key.SetValue(null, clsid);
                }
            }
        }

        [ComUnregisterFunction]
        public static void Unregister(Type t)
        {
            PreviewHandlerAttribute attr = (PreviewHandlerAttribute)Attribute.GetCustomAttribute(t, typeof(PreviewHandlerAttribute));
            if (attr == null)
                return;

            string clsid = t.GUID.ToString("B");
            foreach (string extension in attr.Extension.Split(';'))
            {
                Registry.ClassesRoot.DeleteSubKey(extension + "\\shellex\\" + PreviewHandlerCategory, false);
            }
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\PreviewHandlers", true))
            {
                if (key != null)
                    key.DeleteValue(clsid, false);
            }
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey("CLSID\\" + clsid, true))
            {
                if (key != null)
                {
                    key.DeleteValue("DisplayName", false);
                    key.DeleteValue("AppID", false);
                    key.DeleteValue("DisableLowILProcessIsolation", false);
                }
            }
        }
    }
}
