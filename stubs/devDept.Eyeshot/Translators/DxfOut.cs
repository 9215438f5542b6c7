// Stand-in for the devDept Eyeshot library (not the real product): only the members this project calls.
using System.Globalization;
using System.IO;
using devDept.Geometry;

namespace devDept.Eyeshot.Translators
{
    /// <summary>Writes ASCII DXF group codes and hands out object handles.</summary>
    internal class DxfOut
    {
        private readonly TextWriter _w;
        private int _handle = 0x30;

        public DxfOut(TextWriter w)
        {
            _w = w;
        }

        public int HandSeed { get { return _handle; } }

        public string NewHandle()
        {
            return (_handle++).ToString("X", CultureInfo.InvariantCulture);
        }

        public void Pair(int code, string value)
        {
            _w.Write(code.ToString(CultureInfo.InvariantCulture).PadLeft(3));
            _w.Write("\r\n");
            _w.Write(value ?? "");
            _w.Write("\r\n");
        }

        public void Pair(int code, double value)
        {
            Pair(code, value.ToString("0.0###############", CultureInfo.InvariantCulture));
        }

        public void Pair(int code, int value)
        {
            Pair(code, value.ToString(CultureInfo.InvariantCulture));
        }

        public void Raw(string text)
        {
            _w.Write(text);
        }

        public void Point(int code, Point3D p)
        {
            Pair(code, p.X);
            Pair(code + 10, p.Y);
            Pair(code + 20, p.Z);
        }
    }
}
