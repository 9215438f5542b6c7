/*
 * Describes how a line is drawn. LineType bundles a name, a colour index kept both as text and as
 * a parsed integer, a LinePattern and a Color, and LinePattern pairs a name with a float array.
 * Only the three-argument LineType constructor derives the integer index and Color from the text,
 * through LineTypesManager.GetColor. The setters store each value independently, so changing
 * ColorIndex later leaves ColorIntegerIndex and Color as they were.
 */
using System;
using System.Drawing;

namespace UnfoldSettings
{
    public class LineType
    {
        private string _sLineTypeName;
        private string _sColorIndex;
        private int _iColorIndex;
        private LinePattern _LinePattern;
        private Color _Color;

        public string LineTypeName
        {
            get { return _sLineTypeName; }
            set { _sLineTypeName = value; }
        }

        public string ColorIndex
        {
            get { return _sColorIndex; }
            set { _sColorIndex = value; }
        }

        public int ColorIntegerIndex
        {
            get { return _iColorIndex; }
            set { _iColorIndex = value; }
        }

        public LinePattern LinePattern
        {
            get { return _LinePattern; }
            set { _LinePattern = value; }
        }

        public Color Color
        {
            get { return _Color; }
            set { _Color = value; }
        }

        public LineType()
        {
            _sLineTypeName = null;
            _sColorIndex = null;
            _LinePattern = null;
            _iColorIndex = 0;
            // The default constructor uses Black directly rather than calling GetColor.
            _Color = Color.Black;
        }

        public LineType(string sLineTypeName, string sColorIndex, LinePattern LinePattern)
        {
            _sLineTypeName = sLineTypeName;
            _sColorIndex = sColorIndex;
            _LinePattern = LinePattern;

            if (_sColorIndex != null)
            {
                // TryParse writes 0 into the field when the text is not an integer; for example,
                // "12" gives 12 while "red" gives 0.
                Int32.TryParse(_sColorIndex, out _iColorIndex);
            }
            else
            {
                _iColorIndex = 0;
            }


            _Color = LineTypesManager.GetColor(_iColorIndex);
        }
    }

    public class LinePattern
    {
        private string _sPatternName;
        private float[] _fPattern;

        public string PatternName
        {
            get { return _sPatternName; }
            set { _sPatternName = value; }
        }

        public float[] Pattern
        {
            // The array is returned as stored, not copied.
            get { return _fPattern; }
            set { _fPattern = value; }
        }

        public LinePattern()
        {
            _sPatternName = null;
            _fPattern = null;
        }

        public LinePattern(string sPatternName, float[] fPattern)
        {
            _sPatternName = sPatternName;
            _fPattern = fPattern;
        }
    }
}
