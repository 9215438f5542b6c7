/*
 * Native RECT with four sequential ints for its edges; ToRectangle converts those edges into a
 * Rectangle with a width and a height.
 */
using System.Drawing;
using System.Runtime.InteropServices;

namespace TorroRix
{
    // RECT structure
    [StructLayout(LayoutKind.Sequential)]
    internal struct RECT
    {
        public readonly int left, top, right, bottom;

        public Rectangle ToRectangle()
        {
            return Rectangle.FromLTRB(left, top, right, bottom);
        }
    }
}
