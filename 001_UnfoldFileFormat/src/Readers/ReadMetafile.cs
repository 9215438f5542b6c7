/*
 * Reads a Windows metafile from disk and turns its WMF drawing records into Eyeshot entities on
 * the reader's layers. PFDoWork calls LoadMetafile and puts its boolean into the background work
 * result. LoadMetafile prepares layer "0" and a layer named after the first drawing style, and
 * stores that layer name and color in fields. It then has GDI+ enumerate the file, one record at a
 * time, into MetafileCallback. The callback decodes 16-bit parameters into lines, curves and
 * paths, and keeps X0/Y0 as a current point shared between records. Record types not handled in
 * its switch are ignored.
 */
using System.Reflection;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Drawing;
using Point = System.Drawing.Point;
using System.Drawing.Imaging;
using System.Drawing.Design;
using System.IO;
using System.Drawing.Text;
using System.Collections.Generic;
using log4net;
using System;
using ZalnoBex;
using System.Diagnostics;
using UnfoldSettings;
using devDept.Geometry;

using UnfoldFileFormat;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using System.Linq;
using IxreZa;
using ACADColorMgr;

namespace UnfoldFileFormat.Readers
{
    public class ReadMetafile : LUFReaderAsync
    {
        #region attribs
        /// <summary>
        /// Logger named after this class, used for entry and exit traces.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Color and layer for every entity the callback adds. LoadMetafile fills both before
        /// enumeration starts, so the callback must not run before that.
        /// </summary>
        Color _Color;
        String _LayerName;
        /// <summary>
        /// X0/Y0 act as the current pen point across records. Every handled record writes them, so
        /// each one changes where the next LineTo starts.
        /// </summary>
        int X0, Y0, X1, Y1;
        /// <summary>
        /// Scratch list, replaced with a new list for each rectangle record.
        /// </summary>
        List<Line> Segments;
        #endregion

        #region constructors

        /// <summary>
        /// Only logs the new reader; loading happens later, in PFDoWork.
        /// </summary>
        public ReadMetafile(string FilePath)
            : base(FilePath)
        {
            UnfoldSettings.LogCustomManager.WriteLog(string.Format("Create new Metafile reader for {0}", FilePath), true);

        }
        #endregion

        protected override void PFDoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            log.Debug("Metafile reader PFDoWork Enter");

            // Result starts true and becomes false only when LoadMetafile returns false.
            doWorkEventArgs.Result = true;

            if (!LoadMetafile(FileName))
                doWorkEventArgs.Result = false;

            log.Debug("Metafile reader PFDoWork Enter");
        }

        private bool LoadMetafile(string FilePath)
        {
            log.Debug(string.Format("LoadMetafile Enter for file:{0}", FilePath));
            bool ItWorked = false;
            // A missing file is the only case that returns false. The method has no catch, so an
            // error while opening or enumerating an existing file leaves as an exception.
            if (!System.IO.File.Exists(FilePath)) return ItWorked;

            //Init inner layer
            log.Debug("Init drawing layer and color");

            Layers.Add("0", ColorMgr.GetColorFromACI(7));

            Color col = Color.Red;
            string Name = "Default";
            // The first configured drawing style gives the layer name and ACI color. The starting
            // values Red and "Default" are always overwritten.
            IxreZa.DrawingStyle Style = Styles[0];

            Name = Style.Name;
            col = ColorMgr.GetColorFromACI(Style.ACADColorIndex);

            if (!Layers.Contains(Name))
                Layers.Add(new Layer(Name, col));

            _Color = col;
            _LayerName = Name;


            log.Debug("Enumerate Metafile");

            using (Metafile mf = new Metafile(FilePath))
            {
                // The bitmap only supplies a Graphics object to enumerate against. The callback
                // never plays the records back, so nothing is drawn onto it.
                Graphics.EnumerateMetafileProc enumMetafileMethod = new Graphics.EnumerateMetafileProc(MetafileCallback);
                Point destPoint = new Point(0, 0);
                Bitmap bmp = new Bitmap(100, 100);
                using (var gBMP = Graphics.FromImage(bmp))
                {
                    gBMP.EnumerateMetafile(mf, destPoint, enumMetafileMethod);
                }
            }
            log.Debug("LoadMetafile Exit");
            ItWorked = true;
            return ItWorked;
        }

        private bool MetafileCallback(EmfPlusRecordType recordType, int flags, int dataSize, IntPtr data, PlayRecordCallback callbackData)
        {
            byte[] dataArray = null;
            // Records that carry no parameter data produce no entity.
            if (data != IntPtr.Zero)
            {
                // Copy the unmanaged record to a managed byte buffer

                dataArray = new byte[dataSize];
                Marshal.Copy(data, dataArray, 0, dataSize);
                using (var ms = new MemoryStream(dataArray))
                {
                    using (var reader = new BinaryReader(ms))
                    {

                        // WMF stores record parameters last to first. So y is read before x for a
                        // point, and a box's bottom and right come before its top and left.
                        switch (recordType)
                        {
                            case EmfPlusRecordType.WmfMoveTo:
                                // MoveTo only sets the current point and creates no entity.
                                Y0 = reader.ReadInt16();
                                X0 = reader.ReadInt16();
                                break;
                            case EmfPlusRecordType.WmfLineTo:
                                Y1 = reader.ReadInt16();
                                X1 = reader.ReadInt16();
                                // A line runs from the current point; after a LineTo the current
                                // point moves to its end, so chained LineTo records form a path.
                                AddEntity(new devDept.Eyeshot.Entities.Line(X0, Y0, X1, Y1), _LayerName, _Color);
                                X0 = X1;
                                Y0 = Y1;
                                break;

                            case EmfPlusRecordType.WmfRectangle:
                                Segments = new List<Line>();
                                // Y1/X1 take the bottom-right corner and Y0/X0 the top-left. For
                                // example, left 0, top 0, right 10, bottom 5 gives the closed loop
                                // (0,0)→(10,0)→(10,5)→(0,5)→(0,0), joined into one CompositeCurve.
                                Y1 = reader.ReadInt16();
                                X1 = reader.ReadInt16();
                                Y0 = reader.ReadInt16();
                                X0 = reader.ReadInt16();
                                Segments.Add(new devDept.Eyeshot.Entities.Line(X0, Y0, X1, Y0));
                                Segments.Add(new devDept.Eyeshot.Entities.Line(X1, Y0, X1, Y1));
                                Segments.Add(new devDept.Eyeshot.Entities.Line(X1, Y1, X0, Y1));
                                Segments.Add(new devDept.Eyeshot.Entities.Line(X0, Y1, X0, Y0));

                                CompositeCurve Poly = new CompositeCurve(Segments);
                                AddEntity(Poly, _LayerName, _Color);

                                break;

                            case EmfPlusRecordType.WmfEllipse:

                                Y1 = reader.ReadInt16();
                                X1 = reader.ReadInt16();
                                Y0 = reader.ReadInt16();
                                X0 = reader.ReadInt16();
                                // The center is the midpoint of the box and the radii are half its
                                // sides; for example, the box 0,0 to 10,4 gives center (5,2) and
                                // radii 5 and 2. Coordinates are whole numbers, so unequal sides
                                // give an Ellipse and equal sides give a Circle.
                                double widthE = Math.Abs(X0 - X1);
                                double heightE = Math.Abs(Y0 - Y1);
                                double xcE = Math.Min(X0, X1) + widthE / 2;
                                double ycE = Math.Min(Y0, Y1) + heightE / 2;

                                if (Math.Abs(widthE - heightE) > 1e-3)
                                    AddEntity(new devDept.Eyeshot.Entities.Ellipse(xcE, ycE, 0, widthE / 2, heightE / 2), _LayerName, _Color);
                                else
                                    AddEntity(new devDept.Eyeshot.Entities.Circle(xcE, ycE, 0, widthE / 2), _LayerName, _Color);
                                break;

                            case EmfPlusRecordType.WmfPie:

                                double x1R = 0;
                                double x2R = 0;
                                double y1R = 0;
                                double y2R = 0;

                                // The pie record holds the end radial point, then the start point,
                                // then the box, each as y before x; the first pair read here goes
                                // to the start angle, because y is not flipped here: the
                                // counter-clockwise sweep of the y-down page runs from the end
                                // point back to the start point in these coordinates.
                                y1R = reader.ReadInt16();
                                x1R = reader.ReadInt16();
                                y2R = reader.ReadInt16();
                                x2R = reader.ReadInt16();

                                Y1 = reader.ReadInt16();
                                X1 = reader.ReadInt16();
                                Y0 = reader.ReadInt16();
                                X0 = reader.ReadInt16();

                                // The arc uses the same center and half-side radii as an ellipse
                                // drawn in the same box.
                                double widthR = Math.Abs(X0 - X1);
                                double heightR = Math.Abs(Y0 - Y1);
                                double xcR = Math.Min(X0, X1) + widthR / 2;
                                double ycR = Math.Min(Y0, Y1) + heightR / 2;

                                Vector3D uu = new Vector3D(x1R - xcR, y1R - ycR, 0);
                                Vector3D uu2 = new Vector3D(x2R - xcR, y2R - ycR, 0);


                                // Each angle runs from +X to its radial vector. When the vector's
                                // Y is negative, the angle is replaced by 2π minus it, so a value
                                // of π/2 for the vector (0,-1) becomes 3π/2.
                                double angleStart = CustomLib3D.AngleBetween(Vector3D.AxisX, uu);
                                double angleEnd = CustomLib3D.AngleBetween(Vector3D.AxisX, uu2);
                                if (uu.Y < 0) angleStart = 2 * Math.PI - angleStart;
                                if (uu2.Y < 0) angleEnd = 2 * Math.PI - angleEnd;

                                AddEntity(new devDept.Eyeshot.Entities.EllipticalArc(xcR, ycR, 0, widthR / 2, heightR / 2, angleStart, angleEnd, true), _LayerName, _Color);
                                break;


                            case EmfPlusRecordType.WmfPolygon:
                            case EmfPlusRecordType.WmfPolyline:

                                // The point count comes first, followed by that many pairs, read x
                                // first and then y.
                                int countPL = reader.ReadInt16();
                                Point3D[] points = new Point3D[countPL];

                                for (int i = 0; i < countPL; ++i)
                                {
                                    // Each vertex also overwrites X0/Y0, so a later LineTo starts
                                    // from the last vertex.
                                    X0 = reader.ReadInt16();
                                    Y0 = reader.ReadInt16();
                                    points[i] = new Point3D(X0, Y0, 0);
                                }
                                // A polygon is closed by repeating its first point at the end.
                                if (recordType == EmfPlusRecordType.WmfPolygon && countPL > 0)
                                    points = points.Concat(new[] { points[0] }).ToArray();
                                AddEntity(new devDept.Eyeshot.Entities.LinearPath(points), _LayerName, _Color);
                                break;

                            // Poly-polygon records are accepted but produce no entity.
                            case EmfPlusRecordType.WmfPolyPolygon:
                                break;
                        }
                    }
                }
            }

            // Returning true makes GDI+ continue with the remaining records.
            return true;
        }
    }
}
