/*
 * Draws the viewport's control into a bitmap of the chosen size. The bitmap is then either saved
 * as a PNG beside the design file (or in the temp folder) or printed as one page, with the title
 * above the picture and the picture scaled into the page margins. The shared static _printDocument
 * gets its page handler only for the length of one call.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;

using UnfoldFileFormat;

namespace RalnefenUnfoldCore
{
    /// <summary>
    /// Printing of a viewport: the picture of the control at the size chosen in the print
    /// window, under its title, printed through _printDocument or written beside the design.
    /// </summary>
    public static class PrintLayout
    {
        public static PrintDocument _printDocument = new PrintDocument();

        internal static void Print(Control viewport, string sTitle, bool bDisplayBorder, bool bFileExport, Size size)
        {
            Bitmap picture = new Bitmap(size.Width, size.Height);
            // The first child control is drawn when there is one; otherwise the viewport itself is
            // drawn.
            Control control = viewport.Controls.Count > 0 ? viewport.Controls[0] : viewport;
            control.DrawToBitmap(picture, new Rectangle(0, 0, size.Width, size.Height));

            if (bFileExport)
            {
                string sFileName = ViewportManager._viewportDesign_FileName.FullFileName;
                // Without a design file name the picture goes to the temp folder, and an empty
                // title saves it as print.png.
                string sDirectory = string.IsNullOrEmpty(sFileName) ? Path.GetTempPath() : Path.GetDirectoryName(sFileName);
                picture.Save(Path.Combine(sDirectory, (string.IsNullOrEmpty(sTitle) ? "print" : UnfoldSettings.StringProcess.CleanFileName(sTitle)) + ".png"), ImageFormat.Png);
                return;
            }

            PrintPageEventHandler handler = (sender, e) =>
            {
                Rectangle bounds = e.MarginBounds;
                e.Graphics.DrawString(sTitle ?? "", SystemFonts.CaptionFont, Brushes.Black, bounds.Left, bounds.Top);
                // The top 30 units are kept for the title, and one scale keeps the picture's
                // proportions: margins 700x1000 and a 1400x700 picture give min(0.5, 970/700) =
                // 0.5, so it is drawn 700x350.
                float fScale = System.Math.Min((float)bounds.Width / picture.Width, (float)(bounds.Height - 30) / picture.Height);
                Rectangle target = new Rectangle(bounds.Left, bounds.Top + 30, (int)(picture.Width * fScale), (int)(picture.Height * fScale));
                e.Graphics.DrawImage(picture, target);
                if (bDisplayBorder)
                    e.Graphics.DrawRectangle(Pens.Black, target);
            };
            _printDocument.PrintPage += handler;
            _printDocument.Print();
            // Detaching the handler keeps later prints from drawing this picture again.
            _printDocument.PrintPage -= handler;
        }
    }
}
