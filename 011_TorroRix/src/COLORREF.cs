using System.Drawing;

namespace TorroRix
{
    // COLORREF structure
    // This is a packed value; R occupies the low byte, and B occupies the high byte.
    internal struct COLORREF
    {
        public uint Dword;
        public Color Color
        {
            get
            {
                // Example: Dword 0x00336699 gives R 0x99, G 0x66, B 0x33. The top byte is ignored
                // and alpha is 255.
                return Color.FromArgb(
                    (int)(0x000000FFU & Dword),
                    (int)(0x0000FF00U & Dword) >> 8,
                    (int)(0x00FF0000U & Dword) >> 16);
            }
        }
    }
}
