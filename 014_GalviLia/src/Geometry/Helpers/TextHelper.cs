/*
 * Builds a closed rectangular outline around a Text or MultilineText entity. Each overload
 * regenerates a copy placed at the origin and takes its bounding box as a rectangle. It then
 * rotates that rectangle by the source's X-axis angle in XY and moves it to the source insertion
 * point.
 */
using devDept.Eyeshot.Entities;
using devDept.Eyeshot;
using devDept.Geometry;

namespace GalviLia.Geometry.Helpers
{
    public class TextHelper
    {
        private const double _RegenTolerance = 0.1;
        public static CompositeCurve CreateRectangle(Text text, devDept.Eyeshot.Environment Model)
        {
            // Create temporary text as copy of passed one
            Text TempText = new Text(0, 0, text.TextString, text.Height);
            TempText.Alignment = text.Alignment;
            TempText.StyleName = text.StyleName;
            // Regenerating the copy fills BoxMin and BoxSize in local axes and leaves the passed
            // entity untouched.
            TempText.Regen(new RegenParams(_RegenTolerance, Model));

            // Create bounding box
            CompositeCurve TextCC = CompositeCurve.CreateRectangle(
                TempText.BoxMin.X, TempText.BoxMin.Y,
                TempText.BoxSize.X, TempText.BoxSize.Y,
                0, false
                );
            // Rotating about Z through the origin must come before the translation, or the
            // rectangle would swing around the world origin. For example, a 10 by 2 box turned 90°
            // spans x -2..0 and y 0..10 before it is moved.
            TextCC.Rotate(text.Plane.AxisX.AngleInXY, Vector3D.AxisZ);
            TextCC.Translate(text.InsertionPoint.X, text.InsertionPoint.Y, text.InsertionPoint.Z);
            return TextCC;
        }

        public static CompositeCurve CreateRectangle(MultilineText mtext, devDept.Eyeshot.Environment Model)
        {
            // Create temporary text as copy of passed one
            MultilineText TempText = new MultilineText(0, 0, mtext.TextString, mtext.RectWidth, mtext.Height, mtext.LineSpaceDistance);
            TempText.Alignment = mtext.Alignment;
            TempText.StyleName = mtext.StyleName;
            TempText.Regen(new RegenParams(_RegenTolerance, Model));

            // Create bounding box
            CompositeCurve TextCC = CompositeCurve.CreateRectangle(
                TempText.BoxMin.X, TempText.BoxMin.Y,
                TempText.BoxSize.X, TempText.BoxSize.Y,
                0, false
                );
            // Same steps as the Text overload. The copy keeps the source's rectangle width and
            // line spacing, so its line breaks match.
            TextCC.Rotate(mtext.Plane.AxisX.AngleInXY, Vector3D.AxisZ);
            TextCC.Translate(mtext.InsertionPoint.X, mtext.InsertionPoint.Y, mtext.InsertionPoint.Z);
            return TextCC;
        }
    }
}
