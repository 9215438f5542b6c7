/*
 * Field order and sizes follow the native structure, since sequential layout maps fields by
 * position; the handler turns it into the preview control's Font with Font.FromLogFont.
 */
using System.Runtime.InteropServices;

namespace TorroRix
{
    // LOGFONT structure (wide characters), as IPreviewHandlerVisuals.SetFont hands it.
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct LOGFONT
    {
        public int lfHeight;
        public int lfWidth;
        public int lfEscapement;
        public int lfOrientation;
        public int lfWeight;
        public byte lfItalic;
        public byte lfUnderline;
        public byte lfStrikeOut;
        public byte lfCharSet;
        public byte lfOutPrecision;
        public byte lfClipPrecision;
        public byte lfQuality;
        public byte lfPitchAndFamily;
        /// <summary>
        /// The face name is held inline as 32 wide characters, as the native structure holds it.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string lfFaceName;
    }
}
