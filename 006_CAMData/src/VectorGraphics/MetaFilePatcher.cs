/*
 * Writes a copy of a metafile with brush colours changed. The source is replayed record by record
 * into a new EMF-only metafile through Graphics.EnumerateMetafile, and a callback edits
 * brush-creation records before playing each record. One overload recolours only brushes whose RGB
 * matches a given old colour; the other recolours only the first brush-creation record it meets.
 * The recorded metafile is saved with CopyEnhMetaFile. Instance fields carry the colours, the
 * source metafile and a once-only flag from PatchMetafileColor into its callback, so one instance
 * must not run two patches at the same time.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using CAMData.Geometry.Interfaces;

namespace CAMData.VectorGraphics
{
    public class MetaFilePatcher
    {
        /// <summary>
        /// Win32 call that copies an enhanced-metafile handle to a file path and returns a handle
        /// to the copy.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern IntPtr CopyEnhMetaFile(IntPtr hemfSrc, string lpszFile);

        /// <summary>
        /// Releases an enhanced-metafile handle; both the source and the copied handle are freed
        /// after saving.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern bool DeleteEnhMetaFile(IntPtr hemf);

        /// <summary>
        /// Source metafile being enumerated. It is set just before enumeration so the callback can
        /// play each record through it into the destination.
        /// </summary>
        private Metafile metafileInput;

        /// <summary>
        /// Once-only flag for the single-colour overload; it is reset at the start of each call.
        /// </summary>
        private bool ColorChanged;

        private Color _oldColor = Color.Transparent;
        private Color _newColor = Color.Transparent;

        public MetaFilePatcher()
        { }

        /// <summary>
        /// Converts pixels to millimetres at 25.4 mm per inch divided by the header DPI. For
        /// example, 96 px at 96 DPI gives 25.4 mm.
        /// </summary>
        private static RectangleF PixelsToMillimetres(Metafile metafile, RectangleF r)
        {
            MetafileHeader header = metafile.GetMetafileHeader();
            return new RectangleF(r.X * 25.4f / header.DpiX, r.Y * 25.4f / header.DpiY,
                r.Width * 25.4f / header.DpiX, r.Height * 25.4f / header.DpiY);
        }

        public bool PatchMetafileColor(string MetafilePath, string OutputFilePath, Color newColor, Color oldColor)
        {
            bool bResult = false;

            // Any existing output is removed first.
            if (File.Exists(OutputFilePath))
                File.Delete(OutputFilePath);

            this._oldColor = oldColor;
            this._newColor = newColor;

            using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
            {
                RectangleF rect;
                using (Metafile metafileTarget = Metafile.FromFile(MetafilePath) as Metafile)
                {
                    GraphicsUnit units = GraphicsUnit.Millimeter;
                    // Bounds are requested in millimetres, but GetBounds can report pixels through
                    // the ref argument, in which case they are converted so the destination frame
                    // is in millimetres.
                    rect = metafileTarget.GetBounds(ref units);
                    if (units == GraphicsUnit.Pixel)
                        rect = PixelsToMillimetres(metafileTarget, rect);
                    // A screen device context is borrowed to create the destination metafile and
                    // is released only after that metafile has been disposed.
                    IntPtr hDC = g.GetHdc();
                    using (Metafile metafileDest = new Metafile(hDC, rect, MetafileFrameUnit.Millimeter, EmfType.EmfOnly))
                    {
                        using (Graphics gDest = Graphics.FromImage(metafileDest))
                        {
                            gDest.PageUnit = GraphicsUnit.Millimeter;
                            Graphics.EnumerateMetafileProc proc = new Graphics.EnumerateMetafileProc(MetafileCallback);
                            metafileInput = metafileTarget;
                            // Enumeration plays every source record into gDest, passing each one
                            // through MetafileCallback first.
                            gDest.EnumerateMetafile(metafileTarget, rect, proc);
                        }

                        // The recorded EMF handle is copied to the output path, then both handles
                        // are freed.
                        IntPtr enhmetafiletDest = metafileDest.GetHenhmetafile();
                        IntPtr alteredEnhMetafile = CopyEnhMetaFile(enhmetafiletDest, OutputFilePath);

                        DeleteEnhMetaFile(enhmetafiletDest);
                        DeleteEnhMetaFile(alteredEnhMetafile);
                    }
                }

                g.ReleaseHdc();
            }
            return bResult;
        }

        /// <summary>
        /// Copies the unmanaged record data into a managed array so it can be edited. The record,
        /// changed or not, is then played into the destination, and true is returned so enumeration
        /// continues.
        /// </summary>
        private bool MetafileCallback(EmfPlusRecordType recordType, int flags, int dataSize,
            IntPtr data, PlayRecordCallback callbackData)
        {
            byte[] dataArray = null;
            if (data != IntPtr.Zero)
            {
                dataArray = new byte[dataSize];
                System.Runtime.InteropServices.Marshal.Copy(data, dataArray, 0, dataSize);
            }

            switch (recordType)
            {
                case EmfPlusRecordType.EmfCreateBrushIndirect:
                    // Bytes 8–10 of an EMF brush record, or 2–4 of a WMF one, are compared as R,
                    // G, B with the old colour and replaced only on a full match; alpha is neither
                    // compared nor written.
                    if (dataArray[8] == _oldColor.R && dataArray[9] == _oldColor.G && dataArray[10] == _oldColor.B)
                    {
                        dataArray[8] = _newColor.R;
                        dataArray[9] = _newColor.G;
                        dataArray[10] = _newColor.B;
                    }
                    break;

                case EmfPlusRecordType.WmfCreateBrushIndirect:
                    if (dataArray[2] == _oldColor.R && dataArray[3] == _oldColor.G && dataArray[4] == _oldColor.B)
                    {
                        dataArray[2] = _newColor.R;
                        dataArray[3] = _newColor.G;
                        dataArray[4] = _newColor.B;
                    }
                    break;

                default:
                    //Rest of metafile is unchanged.
                    break;
            }

            // Every record is replayed, including ones that were not edited, so the output keeps
            // all of the drawing.
            metafileInput.PlayRecord(recordType, flags, dataSize, dataArray);

            return true;
        }

        public bool PatchMetafileColor(string MetafilePath, string OutputFilePath, Color newColor)
        {
            bool bResult = false;

            if (File.Exists(OutputFilePath))
                File.Delete(OutputFilePath);

            this._newColor = newColor;
            // Resetting the flag lets each call recolour exactly one brush.
            ColorChanged = false;

            using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
            {
                RectangleF rect;
                using (Metafile metafileTarget = Metafile.FromFile(MetafilePath) as Metafile)
                {
                    GraphicsUnit units = GraphicsUnit.Millimeter;
                    rect = metafileTarget.GetBounds(ref units);
                    if (units == GraphicsUnit.Pixel)
                        rect = PixelsToMillimetres(metafileTarget, rect);
                    IntPtr hDC = g.GetHdc();
                    using (Metafile metafileDest = new Metafile(hDC, rect, MetafileFrameUnit.Millimeter, EmfType.EmfOnly))
                    {
                        using (Graphics gDest = Graphics.FromImage(metafileDest))
                        {
                            gDest.PageUnit = GraphicsUnit.Millimeter;
                            Graphics.EnumerateMetafileProc proc = new Graphics.EnumerateMetafileProc(MetafileCallbackOneTime);
                            metafileInput = metafileTarget;
                            gDest.EnumerateMetafile(metafileTarget, rect, proc);
                        }

                        IntPtr enhmetafiletDest = metafileDest.GetHenhmetafile();
                        IntPtr alteredEnhMetafile = CopyEnhMetaFile(enhmetafiletDest, OutputFilePath);

                        DeleteEnhMetaFile(enhmetafiletDest);
                        DeleteEnhMetaFile(alteredEnhMetafile);
                    }
                }

                g.ReleaseHdc();
            }
            return bResult;
        }

        /// <summary>
        /// Recolours the first brush-creation record of either kind, whatever its current colour,
        /// then sets the flag so every later brush passes through unchanged.
        /// </summary>
        private bool MetafileCallbackOneTime(EmfPlusRecordType recordType, int flags, int dataSize,
            IntPtr data, PlayRecordCallback callbackData)
        {
            byte[] dataArray = null;
            if (data != IntPtr.Zero)
            {
                dataArray = new byte[dataSize];
                System.Runtime.InteropServices.Marshal.Copy(data, dataArray, 0, dataSize);
            }

            switch (recordType)
            {
                case EmfPlusRecordType.EmfCreateBrushIndirect:
                    if (!ColorChanged)
                    {
                        dataArray[8] = _newColor.R;
                        dataArray[9] = _newColor.G;
                        dataArray[10] = _newColor.B;
                        ColorChanged = true;
                    }
                    break;

                case EmfPlusRecordType.WmfCreateBrushIndirect:
                    if (!ColorChanged)
                    {
                        dataArray[2] = _newColor.R;
                        dataArray[3] = _newColor.G;
                        dataArray[4] = _newColor.B;
                        ColorChanged = true;
                    }
                    break;

                default:
                    //Rest of metafile is unchanged.
                    break;
            }

            metafileInput.PlayRecord(recordType, flags, dataSize, dataArray);

            return true;
        }
    }
}
