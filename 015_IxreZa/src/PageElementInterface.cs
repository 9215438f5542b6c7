using System;

namespace IxreZa
{
    /// <summary>
    /// Numeric ids of the drawing styles; each value is the zero-based position of that style's
    /// line in the drawing style file read by IxreZa.
    /// </summary>
    public sealed class IDDrawingStyle
    {
        public const int CutCW = 0;
        public const int Construction = 1;
        public const int Open = 2;
        public const int Marking = 3;
        public const int CutCCW = 4;
        public const int LeadIn = 5;
        public const int LeadOut = 6;
        public const int EmptyRun = 7;
        public const int Protection = 8;
        public const int SheetBorder = 9;
        public const int Offset = 10;
        public const int PartContour = 11;
        public const int Piercing = 12;
        public const int Tapping = 13;
        public const int MarkingArea = 14;
        public const int Milling = 15;
        public const int Bending = 16;
        public const int Preselection6 = 17;
        public const int Preselection7 = 18;
        public const int Marking2 = 19;
        public const int Welding = 20;
        public const int Bevel = 21;
        public const int Preselection11 = 22;
        public const int PReselection12 = 23;
    }

    public class DrawingStyle
    {
        public string Name { get; set; }
        public int LinePatternIndex { get; set; }
        public int ACADColorIndex { get; set; }

        /// <summary>
        /// Writes one drawing style file line, e.g. "Cut",1,7 for Name Cut, pattern 1, colour 7;
        /// IxreZa reads this exact shape back, so keep the quotes and commas.
        /// </summary>
        public override string ToString()
        {
            return String.Format("\"{0}\",{1:##0},{2:##0}", this.Name, this.LinePatternIndex, this.ACADColorIndex);
        }
    }
}
