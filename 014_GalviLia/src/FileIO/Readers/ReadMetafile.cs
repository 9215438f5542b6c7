/*
 * Turns the vector records of a metafile into drawing entities on a single layer. LoadMetafile
 * makes sure layer "0" and the layer of the first drawing style exist, stores that layer's name
 * and color in shared fields, then has GDI+ enumerate the metafile and hand each record to
 * MetafileCallback. The callback decodes rectangle, move, line, ellipse, pie, polygon and polyline
 * records from their raw bytes, negating each Y value. It adds the matching entity with the stored
 * layer and color. The coordinate fields persist between callbacks, so a move record sets the
 * start point that following line records draw from.
 */
using Eyeshot = devDept.Eyeshot;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Drawing;
using ACADColorMgr;
using IxreZa;
using System.IO;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using log4net;

namespace GalviLia.FileIO.Readers
{
    /// <summary>
    /// Reader for metafile
    /// </summary>
    public class ReadMetafile : PFReaderAsync
    {
        /// <summary>
        /// Layer color and name, set by LoadMetafile before enumeration starts and applied to every
        /// entity the callback adds.
        /// </summary>
        Color _Color;
        string _LayerName;
        /// <summary>
        /// Current position and last corner pair in metafile units, kept across callbacks: MoveTo
        /// sets X0/Y0, and LineTo draws to X1/Y1 and then moves X0/Y0 there.
        /// </summary>
        int X0;
        int Y0;
        int X1;
        int Y1;
        /// <summary>
        /// Rebuilt for each rectangle record to hold its four sides.
        /// </summary>
        List<Line> Segments;
        /// <summary>
        /// Largest width and height difference still treated as a circle. Both come from
        /// whole-number coordinates, so in practice only equal sizes give a circle.
        /// </summary>
        const double _Tolerance = 0.01;
        static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Build a new instance of metafile reader
        /// </summary>
        /// <param name="FilePath">Metafile path</param>
        public ReadMetafile(string FilePath) : base(FilePath)
        {
            logger.Info($"Create new Metafile reader for {FilePath}");
        }

        /// <summary>
        /// Reports success through the worker result. It is preset to true and set to false only
        /// when LoadMetafile fails; a null argument skips the report but the file is still loaded.
        /// </summary>
        protected override void PFDoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            logger.Debug("Metafile reader PFDoWork Enter");
                        
            if (doWorkEventArgs != null) doWorkEventArgs.Result = true;

            if (!LoadMetafile(FileName))
            {
                if (doWorkEventArgs != null) doWorkEventArgs.Result = false;
            }

            logger.Debug("Metafile reader PFDoWork Exit");
        }

        /// <summary>
        /// Returns false only when the file does not exist. Once enumeration runs, the result is
        /// true whatever records were found.
        /// </summary>
        private bool LoadMetafile(string FilePath)
        {
            logger.Debug($"LoadMetafile Enter for file:{FilePath}");
            bool res = false;
                        
            if (!File.Exists(FilePath)) return res;
            
            //drawing style
            logger.Debug($"Init drawing layer and color");
            Layers.Add("0", ColorMgr.GetColorFromACI(7));
            Color DefaultColor = Color.Red;
            string DefaultLayerName = "Default";
            // The layer of the first drawing style becomes the target of all entities; it is added
            // only when no layer of that name exists yet.
            DrawingStyle InfoLayer = Styles[0];
            DefaultLayerName = InfoLayer.Name;
            DefaultColor = ColorMgr.GetColorFromACI(InfoLayer.ACADColorIndex);
            if (!Layers.Contains(DefaultLayerName)) Layers.Add(new Eyeshot.Layer(DefaultLayerName, DefaultColor));

            // Stored in fields because the enumeration callback has no parameters for them.
            _Color = DefaultColor;
            _LayerName = DefaultLayerName;

            //read metafile and convert element to pfcad entity
            logger.Debug($"Enumerate Metafile");
            using (Metafile metafile = new Metafile(FilePath))
            {
                Graphics.EnumerateMetafileProc enumerateMetafileProc = new Graphics.EnumerateMetafileProc(MetafileCallback);
                Point point = new Point(0, 0);

                // The 100x100 bitmap only supplies a Graphics object to run the enumeration and is
                // discarded right after.
                using (Bitmap bmp = new Bitmap(100, 100))
                using (Graphics graphics = Graphics.FromImage(bmp))
                {
                    graphics.EnumerateMetafile(metafile, point, enumerateMetafileProc);
                }
            }

            logger.Debug($"LoadMetafile Exit");
            res = true;
            return res;
        }

        /// <summary>
        /// Called once per record. Returning true lets enumeration go on, so an unknown or skipped
        /// record never stops the read.
        /// </summary>
        bool MetafileCallback(EmfPlusRecordType recordType, int flags, int dataSize, IntPtr data, PlayRecordCallback callbackData)
        {
            byte[] dataArray = null;
            double height;
            double width;
            double cy;
            double cx;
            double endx;
            double endy;
            double startx;
            double starty;
            Vector3D SegRef;
            Vector3D SegEnd;
            double SegRefAngle;
            double SegEndAngle;
            int iCount;
            Point3D[] pts;

            // Records without a data block carry no parameters and are ignored.
            if (data != IntPtr.Zero)
            {
                //Copy the unmanaged record to a managed byte buffer
                //that can be used by PlayRecord.
                dataArray = new byte[dataSize];
                Marshal.Copy(data, dataArray, 0, dataSize);

                using (MemoryStream ms = new MemoryStream(dataArray))
                using (BinaryReader br = new BinaryReader(ms))
                {
                    switch (recordType)
                    {
                        case EmfPlusRecordType.WmfRectangle:
                            Segments = new List<Line>();

                            // The record stores its parameters in reverse order (bottom, right,
                            // top, left), so the first pair read is the far corner. Example:
                            // bottom 50, right 80, top 10, left 20 give X0=20, Y0=-10, X1=80,
                            // Y1=-50 and four lines forming a closed loop.
                            Y1 = -br.ReadInt16();
                            X1 = br.ReadInt16();
                            Y0 = -br.ReadInt16();
                            X0 = br.ReadInt16();

                            Segments.Add(new Line(X0, Y0, X1, Y0));
                            Segments.Add(new Line(X1, Y0, X1, Y1));
                            Segments.Add(new Line(X1, Y1, X0, Y1));
                            Segments.Add(new Line(X0, Y1, X0, Y0));

                            // The four sides are joined into one composite curve so the rectangle
                            // is added as a single entity.
                            CompositeCurve curve = new CompositeCurve(Segments);

                            AddEntity(curve, _LayerName, _Color);
                            break;
                        // Moves the current position without drawing anything.
                        case EmfPlusRecordType.WmfMoveTo:
                            Y0 = -br.ReadInt16();
                            X0 = br.ReadInt16();
                            break;
                        case EmfPlusRecordType.WmfLineTo:
                            Y1 = -br.ReadInt16();
                            X1 = br.ReadInt16();

                            // The end point becomes the new current position, so consecutive
                            // LineTo records draw from the previous end.
                            AddEntity(new Eyeshot.Entities.Line(X0, Y0, X1, Y1), _LayerName, _Color);
                            X0 = X1;
                            Y0 = Y1;
                            break;
                        case EmfPlusRecordType.WmfEllipse:
                            Y1 = -br.ReadInt16();
                            X1 = br.ReadInt16();
                            Y0 = -br.ReadInt16();
                            X0 = br.ReadInt16();

                            // Absolute differences make the corner order irrelevant, and the
                            // center is the lower corner plus half the size. Example: left 0, top
                            // 0, right 40, bottom 40 give Y0=0 and Y1=-40, width and height 40,
                            // center (20,-20), and a circle of radius 20.
                            width = Math.Abs(X0 - X1);
                            height = Math.Abs(Y0 - Y1);

                            cx = Math.Min(X0, X1) + width / 2;
                            cy = Math.Min(Y0, Y1) + height / 2;

                            if (Math.Abs(width - height) > _Tolerance)
                            {
                                AddEntity(new Eyeshot.Entities.Ellipse(cx, cy, 0, width / 2, height / 2), _LayerName, _Color);
                            }
                            else
                            {
                                AddEntity(new Eyeshot.Entities.Circle(cx, cy, 0, width / 2), _LayerName, _Color);
                            }
                            break;
                        case EmfPlusRecordType.WmfPie:
                            startx = 0;
                            starty = 0;
                            endx = 0;
                            // Each radial point is read as a negated Y followed by an X, so startx
                            // and endx hold the Y values and starty and endy the X values. The
                            // bounding box is then handled as in the ellipse record.
                            startx = -br.ReadInt16();
                            starty = br.ReadInt16();
                            endx = -br.ReadInt16();
                            endy = br.ReadInt16();
                            Y1 = -br.ReadInt16();
                            X1 = br.ReadInt16();
                            Y0 = -br.ReadInt16();
                            X0 = br.ReadInt16();

                            width = Math.Abs(X0 - X1);
                            height = Math.Abs(Y0 - Y1);
                            cx = Math.Min(X0, X1) + width / 2;
                            cy = Math.Min(Y0, Y1) + height / 2;

                            //Angle of ref segment
                            SegRef = new Vector3D(starty - cx, startx - cy, 0);
                            // Direction from the center to each radial point: X comes from
                            // starty/endy and Y from startx/endx.
                            SegEnd = new Vector3D(endy - cx, endx - cy, 0);
                            SegRefAngle = Vector3D.AngleBetween(Vector3D.AxisX, SegRef);
                            SegEndAngle = Vector3D.AngleBetween(Vector3D.AxisX, SegEnd);
                            // AngleBetween only returns 0 to pi, so a vector below the X axis is
                            // mapped to 2*pi minus that angle, giving a full 0 to 2*pi angle.
                            // Example: vector (0,-10) gives pi/2, which becomes 3*pi/2.
                            if (SegRef.Y < 0) SegRefAngle = 2 * Math.PI - SegRefAngle;
                            if (SegEnd.Y < 0) SegEndAngle = 2 * Math.PI - SegEndAngle;

                            // Only the elliptical arc between the two angles is added; no lines to
                            // the center are drawn.
                            AddEntity(new Eyeshot.Entities.EllipticalArc(cx, cy, 0, width / 2, height / 2, SegRefAngle, SegEndAngle, true), _LayerName, _Color);
                            break;
                        case EmfPlusRecordType.WmfPolygon:
                        case EmfPlusRecordType.WmfPolyline:
                            //Poly or Polyine
                            iCount = br.ReadInt16();
                            // Each point takes two 16-bit values (4 bytes), so the count is
                            // checked against the bytes left, and a negative or larger count skips
                            // the whole record. Example: 12 bytes left allow at most 3 points.
                            if (iCount < 0 || iCount > (ms.Length - ms.Position) / (2 * sizeof(short))) break;
                            pts = new Point3D[iCount];

                            for (int i = 0; i < iCount; i++)
                            {
                                // Polygon points are stored as x then y, unlike the other records;
                                // polygons are closed after the loop.
                                X0 = br.ReadInt16();
                                Y0 = -br.ReadInt16();
                                pts[i] = new Point3D(X0, Y0);
                            }

                            // Only polygons get their first point appended again, so the path ends
                            // where it started; an empty polygon is left as it is.
                            if (recordType == EmfPlusRecordType.WmfPolygon && iCount > 0) pts = pts.Concat(new[] { pts[0] }).ToArray();

                            AddEntity(new Eyeshot.Entities.LinearPath(pts), _LayerName, _Color);
                            break;
                    }
                }
            }

            return true;
        }
    }
}
