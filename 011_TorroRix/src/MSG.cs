/*
 * Fields follow the native message structure in order, and IntPtr keeps handles and parameters
 * pointer-sized in 32- and 64-bit processes.
 */
using System;
using System.Runtime.InteropServices;

namespace TorroRix
{
    // MSG structure, as IPreviewHandler.TranslateAccelerator hands it.
    [StructLayout(LayoutKind.Sequential)]
    internal struct MSG
    {
        public IntPtr hwnd;
        public int message;
        public IntPtr wParam;
        public IntPtr lParam;
        public int time;
        public int pt_x;
        public int pt_y;
    }
}
