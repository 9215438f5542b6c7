/*
 * COM interface through which the host passes the preview's background color, font and text color,
 * the colors as packed COLORREF values.
 */
using System.Runtime.InteropServices;

namespace TorroRix
{
    [ComImport]
    [Guid("8327b13c-b63f-4b24-9b8a-d010dcc3f599")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IPreviewHandlerVisuals
    {
        void SetBackgroundColor(COLORREF color);
        void SetFont(ref LOGFONT plf);
        void SetTextColor(COLORREF color);
    }
}
