/*
 * Converts SheetGeometry to and from a binary blob made of a header followed by arrays of points,
 * contour elements, contour headers and hole positions, all stored as packed sequential structs.
 * Serializing writes the external contour first, then each hole model with its outer cuts and
 * placements, then the remaining non-external contours. It appends to the lists of a
 * SerializationContext, so every stored index is a position in one of those lists. Deserializing
 * reads the header and points, rejects any version other than -2, and reads the other arrays in
 * the same order. It then rebuilds NCContour curves and regroups them into hole models through
 * IDCtrRef. A static ColorManager, loaded once from the install path, colours the rebuilt
 * contours.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using CAMData.CAMGeometry;
using CAMData.Data.Model.Sheet;
using System.Runtime.InteropServices;
using ACADColorMgr;
using IxreZa;

namespace CAMData.Data.Serialization
{
    /// <summary>
    /// Class that handle SheetBlob geometry serialization
    /// </summary>
    public class LegacySheetSerializer
    {
        #region SheetBlob structures

        /// <summary>
        /// Context given during serialize/deserialize
        /// Contains temporary data
        /// </summary>
        class SerializationContext
        {
            //Sheet geometry to serialize
            public SheetGeometry ToSerialize;

            //Points data and running index
            public List<SheetPoint> Points = new List<SheetPoint>();

            //Contours element data and running index
            public List<SheetCtrElem> Elements = new List<SheetCtrElem>();

            //Contours data and running index
            public List<SheetCtrHeader> Contours = new List<SheetCtrHeader>();

            //Contours positionning data and running index
            public List<SheetCtrPosition> ContourPositions = new List<SheetCtrPosition>();
        }

        // Element header structure
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SheetCtrElem
        {
            /// <summary>
            /// Element kinds are 1 for a segment, 2 for a full circle, INVERTBIT (32) for a
            /// clockwise arc and 33 for a counter-clockwise arc; RebuildContour throws on any other
            /// value.
            /// </summary>
            public int TypeCtr;
            /// <summary>
            /// IDXPt1, IDXPt2 and IDXCenter index the point array. Circles store -1 in IDXPt2, and
            /// segments leave IDXCenter at 0; RebuildContour does not check or read those unused
            /// slots.
            /// </summary>
            public int IDXPt1;
            public int IDXPt2;
            public int IDXCenter;
        }

        //Contour header structure
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SheetCtrHeader
        {
            /// <summary>
            /// IDXStartElem and NBElems select a contiguous run of the element array, with one
            /// element per curve of the contour.
            /// </summary>
            public int IDXStartElem;
            public int NBElems;
            /// <summary>
            /// The serializer always writes 0 here, and rebuilding does not read it.
            /// </summary>
            public int TypCtr;
            /// <summary>
            /// Zero for a hole or stand-alone contour; otherwise zero-based index of the owning hole
            /// contour in the contour array.
            /// </summary>
            public int IDCtrRef;
        }

        //Contour positioning structure
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SheetCtrPosition
        {
            /// <summary>
            /// IDXCtr is the position of the hole contour in the contour array. NbTorches and Ecart
            /// become the SheetHole Heads and Pitch, and Tx through Angle become its NCPosition.
            /// </summary>
            public int IDXCtr;
            public int NbTorches;
            public double Ecart;
            public double Tx;
            public double Ty;
            public double Sx;
            public double Sy;
            public double Angle;
        }

        //SheetBlob header structure
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SheetHeader
        {
            /// <summary>
            /// Only version -2 is written and accepted; the counts give the lengths of the arrays
            /// that follow in the order points, elements, contours, positions.
            /// </summary>
            public int Version;
            public int NbCtrs;
            public int NbPts;
            public int NBElems;
            public int NBPositions;
            /// <summary>
            /// Mirror code: 0 means no mirror, 1 means Sx is -1, 2 means Sy is -1, and 3 means
            /// both; the serializer also writes 3 for any other Sx/Sy combination.
            /// </summary>
            public double SymXY;
            public double Angle;
        }

        //Point coordinates structure
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SheetPoint
        {
            /// <summary>
            /// Only X and Y are stored, so any Z of the source curves is dropped.
            /// </summary>
            public double X;
            public double Y;
        }

        #endregion SheetBlob structures

        #region SheetBlob constants
        //contour tolerance positionning
        private const double Precision = 0.01;
        //blob type of contour handled
        private const int CMilling = 15;
        private const int CBending = 16;
        private const int CWelding = 20;
        private const int CBevel = 21;
        private const int CProtection = 8;
        private const int CSheet = 9;
        private const int COffset = 10;

        //Color manager used to colorize rebuilt contours
        private static ColorManager ColorManager;

        //
        //contour type of data
        // 
        public const int TOOLPOSMASK = 3;
        /// <summary>
        /// Tool position values that fit within TOOLPOSMASK, the two lowest bits.
        /// </summary>
        public const int TOOLPOSAUTO = 0;
        public const int TOOLPOS1 = 1;
        public const int TOOLPOS2 = 2;
        public const int TOOLPOS3 = 3;

        /// <summary>
        /// 0x1C covers bits 2 to 4, so PARTGEOM, SPGEOM, LIGEOM, LOGEOM and PARTPROTECTION are all
        /// values under this mask.
        /// </summary>
        public const int CUTGEOMMASK = 0x1C;
        public const int PARTGEOM = 0;
        public const int SPGEOM = 0x4;
        public const int LIGEOM = 0x8;
        public const int LOGEOM = 0xC;
        public const int PARTPROTECTION = 0x10;
        /// <summary>
        /// 0x20 is also the element type for clockwise arcs; 33 is INVERTBIT combined with 1 and
        /// marks counter-clockwise arcs.
        /// </summary>
        public const int INVERTBIT = 0x20;

        public const int CHMFMASK = 0x40;
        public const int HCNO = 0x80;
        public const int HCFORCE = 0x100;

        public const int GPCTRSIZE = 28;
        /// <summary>
        /// SHTELEMSIZE, GPPTSIZE and SHTCTRPOSSIZE equal the packed byte sizes of SheetCtrElem (4
        /// ints), SheetPoint (2 doubles) and SheetCtrPosition (2 ints and 6 doubles).
        /// </summary>
        public const int SHTELEMSIZE = 16;
        public const int GPPTSIZE = 16;
        public const int SHTHEADERSIZE = 16;
        public const int SHTCTRPOSSIZE = 56;
        public const int GPDESCSIZE = 8;

        //
        // Table des Caractres descriptifs
        //
        public const int GPBLKFNCALLXML = 1000;
        public const int GPCHAMFERSDESC = 1001;
        public const int GPBLKCOMMENTXML = 1002;
        public const int GPBLKEXDATA = 1003;
        public const int GPCHAMFERDESCSIZE = 256;
        #endregion

        /// <summary>
        /// Runs once, before the class is first used. If loading ACADColors.cfg throws, the type
        /// initializer fails, and every later use of this class raises TypeInitializationException.
        /// </summary>
        static LegacySheetSerializer()
        {
            ColorManager = new ColorManager();
            ColorManager.LoadConfiguration(Path.Combine(IxreZa.IxreZa.DefaultSettings.PFInstallPath, "ACADColors.cfg"));
        }

        #region Deserialization helpers

        /// <summary>
        /// Rebuild sheet from 4 arrays : contours, elements, positions and points
        /// </summary>
        /// <param name="Contours"></param>
        /// <param name="Elements"></param>
        /// <param name="Positions"></param>
        /// <param name="Points"></param>
        /// <returns></returns>
        static SheetGeometry BuildSheetGeometry(
            ref SheetCtrHeader[] Contours,
            ref SheetCtrElem[] Elements,
            ref SheetCtrPosition[] Positions,
            ref SheetPoint[] Points)
        {
            var toreturn = new SheetGeometry();

            // index is the position of the current contour in Contours, the same numbering the
            // serializer writes into IDXCtr and IDCtrRef.
            var index = 0;
            var first_contour = true;
            // Maps a hole contour's index to its hole model, so a later contour whose IDCtrRef
            // names that index is attached as an outer cut; the owner must come before its cuts,
            // as the serializer writes them.
            var holeModelsByContour = new Dictionary<int, SheetHoleModel>();
            foreach (var currentContour in Contours)
            {
                var c = RebuildContour(currentContour, ref Elements, ref Points);

                //First contour should be external marker
                if (first_contour && c.Type == ContourType.Internal)
                {
                    // Only closed rebuilt contours are Internal, so the flag clears at the first
                    // closed contour. If earlier contours are open, they go to the branches below,
                    // and the first closed one is the one promoted to External.
                    c.Type = ContourType.External;
                    toreturn.Add(c);
                    first_contour = false;
                }
                // Base case, this is a Hole contour
                else if (currentContour.IDCtrRef == 0)
                {
                    //Create a new SheetHoleModel with hole and attach it to the geometry
                    var toadd = new SheetHoleModel();
                    // Every other contour stored with IDCtrRef 0 lands here, including the plain
                    // internal contours the serializer appends last; each becomes a hole model
                    // even if no position names its index.
                    toadd.Hole = c;
                    toreturn.AddHoleModel(toadd);
                    holeModelsByContour[index] = toadd;

                    //Search for positions and add them with reference to current geometry
                    var poss = Positions.Where(x => x.IDXCtr == index);
                    if (poss != null)
                    {
                        foreach (var p in poss)
                        {
                            var hole = new SheetHole { HoleModel = toadd, Position = new NCPosition { Tx = p.Tx, Ty = p.Ty, Sx = p.Sx, Sy = p.Sy, Angle = p.Angle }, Heads = p.NbTorches, Pitch = p.Ecart };
                            toreturn.AddHole(hole);
                        }
                    }
                    else
                    {
                        throw new Exception("Unable to find hole position");
                    }
                }
                else
                {
                    //Contour is not hole so find the HoleModel associated and add it to the sheet geometry
                    SheetHoleModel owner;
                    // An IDCtrRef that names no known hole model, such as one pointing at the
                    // external contour or a later contour, adds the contour directly to the sheet.
                    if (holeModelsByContour.TryGetValue(currentContour.IDCtrRef, out owner))
                    {
                        owner.AddOuterCut(c);
                    }
                    else
                    {
                        toreturn.Add(c);
                    }
                }

                // Incremented for every contour, the external one included, so the count stays
                // aligned with the serializer's numbering.
                index++;
            }

            return toreturn;
        }

        // Rebuild contour from header, an array of elements and points
        static NCContour RebuildContour(SheetCtrHeader ctrHeader, ref SheetCtrElem[] Elements, ref SheetPoint[] Points)
        {
            // These checks turn bad indices from the blob into an explicit exception instead of an
            // out-of-range access.
            if (ctrHeader.IDXStartElem < 0 || ctrHeader.IDXStartElem >= Elements.Length)
            {
                throw new Exception("Part blob corruption: Invalid contour first element index");
            }

            // The long cast keeps start plus count from overflowing int; for example, start 10
            // with NBElems int.MaxValue is rejected instead of wrapping to a negative sum.
            if (ctrHeader.NBElems < 0 || (long)ctrHeader.IDXStartElem + ctrHeader.NBElems > Elements.Length)
            {
                throw new Exception("Part blob corruption: Invalid contour element index");
            }

            if (!IsValidPointIndex(Elements[ctrHeader.IDXStartElem].IDXPt1, Points))
            {
                throw new Exception("Part blob corruption: Invalid contour first point index");
            }

            List<ICurve> curves = new List<ICurve>();

            for (int i = ctrHeader.IDXStartElem; i < ctrHeader.IDXStartElem + ctrHeader.NBElems; i++)
            {
                // Every rebuilt curve gets fixed defaults of quality 0, no attribute and cut.
                byte Quality = 0;
                bool Cutted = true;
                TrajectoryAttribute Attribute = TrajectoryAttribute.None;

                SheetCtrElem element = Elements[i];

                // Full circles have no second point, and segments have no centre, so only the
                // indices each kind actually uses are checked.
                bool needsSecondPoint = element.TypeCtr != 2;
                bool needsCenter = element.TypeCtr != 1;
                if (!IsValidPointIndex(element.IDXPt1, Points)
                    || (needsSecondPoint && !IsValidPointIndex(element.IDXPt2, Points))
                    || (needsCenter && !IsValidPointIndex(element.IDXCenter, Points)))
                {
                    throw new Exception("Part blob corruption: Invalid contour point index");
                }

                //Full circle
                if (element.TypeCtr == 2)
                {
                    var center = Points[element.IDXCenter];
                    var start = Points[element.IDXPt1];

                    // The radius is the distance from the centre to the stored point, and the arc
                    // spans 0 to 2π; for example, centre (0,0) and point (5,0) give radius 5.
                    var c = new NCArc(center.X, center.Y, Math.Sqrt((start.X - center.X) * (start.X - center.X) + (start.Y - center.Y) * (start.Y - center.Y)), 0, 2 * Math.PI);
                    curves.Add(c);
                }
                //Segment
                else if (element.TypeCtr == 1)
                {
                    var c = new NCSegment(Points[element.IDXPt1].X, Points[element.IDXPt1].Y, Points[element.IDXPt2].X, Points[element.IDXPt2].Y);
                    curves.Add(c);
                }
                //CW arcs
                else if (element.TypeCtr == INVERTBIT)
                {
                    // The stored points are swapped so the arc is rebuilt from IDXPt2 to IDXPt1,
                    // covering the same span in the opposite direction.
                    var c = RebuildArc(ref Points[element.IDXCenter], ref Points[element.IDXPt2], ref Points[element.IDXPt1]);
                    curves.Add(c);
                }
                //CCW arcs
                else if (element.TypeCtr == 33)
                {
                    var c = RebuildArc(ref Points[element.IDXCenter], ref Points[element.IDXPt1], ref Points[element.IDXPt2]);
                    curves.Add(c);
                }
                else
                {
                    throw new Exception("Invalid contour element type");
                }

                var trajectory = curves.LastOrDefault() as INCTrajectory;
                trajectory.Quality = Quality;
                trajectory.Attribute = Attribute;
                trajectory.IsCutted = Cutted;
            }

            var toreturn = new NCContour(curves);
            toreturn.ColorMethod = colorMethodType.byLayer;

            // Closed contours become Internal with the colour of drawing style 0; open ones become
            // OpenOpen with the colour of style 2.
            if (toreturn.IsClosed)
            {
                toreturn.Type = ContourType.Internal;
                toreturn.Color = ColorManager.GetColorFromACI(IxreZa.IxreZa.DefaultSettings.DrawingStyles[0].ACADColorIndex);
            }
            else
            {
                toreturn.Type = ContourType.OpenOpen;
                toreturn.Color = ColorManager.GetColorFromACI(IxreZa.IxreZa.DefaultSettings.DrawingStyles[2].ACADColorIndex);
            }

            toreturn.Quality = 0;
            toreturn.IsCutted = true;
            return toreturn;
        }

        // Check that a point index refers to an existing point
        private static bool IsValidPointIndex(int index, SheetPoint[] Points)
        {
            return index >= 0 && index < Points.Length;
        }

        // Rebuild an arc from given center, start and end point
        static NCArc RebuildArc(ref SheetPoint center, ref SheetPoint start, ref SheetPoint end)
        {
            //Start angle
            double dX = 0.0;
            double dY = 0.0;
            double sa = 0.0;
            double ea = 0.0;
            double radius = 0.0;

            // Each angle comes from atan(dY/dX), with π added when dX is negative. Example: centre
            // (0,0) and start (-1,1) give atan(-1) = -π/4, then 3π/4. When |dX| is at most
            // Precision, the point is treated as straight up or down (±π/2). Results therefore lie
            // in [-π/2, 3π/2).
            dX = start.X - center.X;
            dY = start.Y - center.Y;

            radius = Math.Sqrt(dX * dX + dY * dY);

            if (Math.Abs(dX) > Precision)
            {
                sa = Math.Atan(dY / dX);
                if (dX < 0.0)
                    sa += Math.PI;
            }
            else
            {
                if (dY > 0)
                    sa = Math.PI / 2;
                else
                    sa = -Math.PI / 2;
            }

            //End angle
            dX = end.X - center.X;
            dY = end.Y - center.Y;
            if (Math.Abs(dX) > Precision)
            {
                ea = Math.Atan(dY / dX);
                if (dX < 0.0)
                    ea += Math.PI;
            }
            else
            {
                if (dY > 0)
                    ea = Math.PI / 2;
                else
                    ea = -Math.PI / 2;
            }

            // Handle ccw/cw angle
            if (ea < sa)
                sa -= 2 * Math.PI;

            return new NCArc(center.X, center.Y, radius, sa, ea);
        }
        #endregion Deserialization helpers

        #region Serialization helpers
        // Prepare the Header, Positions elements and points
        static void PrepareContourSerialization(NCContour contour, SerializationContext context, int IndexCtr, int IndexCtrRef = 0)
        {
            // The header is a struct, so the list holds a copy; all of its fields are set before
            // it is added.
            var header = new SheetCtrHeader();

            double length = 0.0;

            header.TypCtr = 0; //0x100 = HC1 , 0x200 = HC2, 0x300 = HC3

            //Refers to parent contour or 0 if none
            header.IDCtrRef = IndexCtrRef;

            //Current position in indexes, will be incremented as we add components to index
            header.IDXStartElem = context.Elements.Count;

            // Exactly one element is appended per curve in the loop below, so NBElems matches the
            // run that starts at IDXStartElem.
            header.NBElems = contour.CurveList.Count;

            context.Contours.Add(header);

            // Holds the end of the previous curve. A following curve that starts within 0.0001 of
            // it reuses that point's index instead of writing a duplicate point.
            Point3D startPoint = null;

            foreach (var curve in contour.CurveList)
            {
                SheetCtrElem element = new SheetCtrElem();

                if (curve is NCArc && curve.IsClosed)
                {
                    //Circles
                    NCArc arc = curve as NCArc;

                    // A circle stores its centre and then its rightmost point (centre plus radius
                    // along X); RebuildContour recovers the radius as the distance between them.
                    element.IDXCenter = context.Points.Count;
                    SheetPoint center = new SheetPoint()
                    {
                        X = arc.Center.X,
                        Y = arc.Center.Y
                    };

                    context.Points.Add(center);

                    element.IDXPt1 = context.Points.Count;
                    SheetPoint right = new SheetPoint()
                    {
                        X = arc.Center.X + arc.Radius,
                        Y = arc.Center.Y
                    };

                    context.Points.Add(right);

                    element.IDXPt2 = -1;
                    element.TypeCtr = 2;

                    // A circle has no single end point, so the next curve always writes its own
                    // start point.
                    startPoint = null;

                }
                else if (curve is NCArc)
                {
                    // Arcs
                    NCArc arc = curve as NCArc;

                    element.IDXCenter = context.Points.Count;
                    SheetPoint center = new SheetPoint()
                    {
                        X = arc.Center.X,
                        Y = arc.Center.Y
                    };

                    context.Points.Add(center);

                    // The sign of the arc plane's Z axis sets the direction: +Z or zero gives 33
                    // (counter-clockwise), and negative gives INVERTBIT (clockwise).
                    if (arc.Plane.AxisZ.Z >= 0.0)
                        element.TypeCtr = 33; // ccw
                    else
                        element.TypeCtr = INVERTBIT; // cw

                    if (startPoint == null || (startPoint.DistanceTo(arc.StartPoint) > 0.0001))
                    {
                        // For an arc that does not continue from the previous end, both start and
                        // end are appended: with n points before, IDXPt1 is n and IDXPt2 is n+1.
                        element.IDXPt1 = context.Points.Count;
                        SheetPoint start = new SheetPoint()
                        {
                            X = arc.StartPoint.X,
                            Y = arc.StartPoint.Y
                        };

                        context.Points.Add(start);

                        if (startPoint == null || (startPoint.DistanceTo(arc.StartPoint) > 0.0001))
                        {
                            element.IDXPt2 = context.Points.Count;
                            SheetPoint end = new SheetPoint()
                            {
                                X = arc.EndPoint.X,
                                Y = arc.EndPoint.Y
                            };

                            context.Points.Add(end);
                        }
                        else
                        {
                            element.IDXPt2 = context.Points.Count - 2;
                        }

                    }
                    else
                    {
                        element.IDXPt1 = context.Points.Count - 2;
                        element.IDXPt2 = context.Points.Count;

                        SheetPoint end = new SheetPoint()
                        {
                            X = arc.EndPoint.X,
                            Y = arc.EndPoint.Y
                        };

                        context.Points.Add(end);
                    }

                    // This arc's end becomes the point the next curve is compared against.
                    startPoint = (Point3D)arc.EndPoint.Clone();
                }
                else
                {
                    element.TypeCtr = 1;
                    var segment = curve as NCSegment;

                    SheetPoint pEnd;

                    // Example: joined segments A→B and B→C write points A, B and C with elements
                    // (0,1) and (1,2), because the second segment reuses index Count - 1.
                    if (startPoint == null || (startPoint.DistanceTo(segment.StartPoint) > 0.0001))
                    {
                        element.IDXPt1 = context.Points.Count;
                        SheetPoint point = new SheetPoint()
                        {
                            X = segment.StartPoint.X,
                            Y = segment.StartPoint.Y
                        };
                        context.Points.Add(point);
                    }
                    else
                    {
                        element.IDXPt1 = context.Points.Count - 1;
                    }

                    element.IDXPt2 = context.Points.Count;

                    pEnd = new SheetPoint()
                    {
                        X = segment.EndPoint.X,
                        Y = segment.EndPoint.Y
                    };
                    context.Points.Add(pEnd);

                    // Built from the stored X and Y, so the next comparison uses the end point as
                    // it was written.
                    startPoint = new Point3D(pEnd.X, pEnd.Y);
                }

                context.Elements.Add(element);
                length += curve.Length();
            }
        }

        // Prepare holes contours and internals one by one
        // add them when indexing a contour and take care of counters indexes
        // hole models, then holes, then the other as we get control on the order
        // of contours indexing.
        static void PrepareHolesSerialization(SerializationContext context, ref int Index)
        {
            // Index arrives by reference already counting the external contour, and the numbering
            // continues into the caller.
            if (context.ToSerialize.HoleModels != null && context.ToSerialize.HoleModels.Count > 0)
            {
                // Handle holes contours
                foreach (var h in context.ToSerialize.HoleModels)
                {
                    // hc keeps the hole contour's index; it is written as IDCtrRef on each outer
                    // cut and as IDXCtr on each position. Example: with the external contour at 0,
                    // the first hole is 1, its two cuts are 2 and 3 with IDCtrRef 1, and the next
                    // hole is 4.
                    var hc = Index;

                    PrepareContourSerialization(h.Hole, context, Index, 0);
                    Index++;

                    // Handle inner contours
                    if (h.OuterCuts != null && h.OuterCuts.Count > 0)
                    {
                        foreach (var oc in h.OuterCuts)
                        {
                            PrepareContourSerialization(oc, context, Index, hc);
                            Index++;
                        }
                    }

                    // Handle counter positions
                    var holes = context.ToSerialize.Holes.Where(x => x.HoleModel == h);
                    if (holes != null)
                    {
                        // Handle repetitions of holes
                        foreach (var l in holes)
                        {
                            var ctrpos = new SheetCtrPosition
                            {
                                IDXCtr = hc,
                                Angle = l.Position.Angle,
                                Tx = l.Position.Tx,
                                Ty = l.Position.Ty,
                                Sx = l.Position.Sx,
                                Sy = l.Position.Sy,
                                NbTorches = (int)l.Heads,
                                Ecart = l.Pitch
                            };

                            context.ContourPositions.Add(ctrpos);
                        }
                    }
                }

                Index++;
            }

            // Handle other contours, internals, traces, marks...
            foreach (var cnt in context.ToSerialize.Contours.Where(x => x.Type != ContourType.External))
            {
                PrepareContourSerialization(cnt, context, Index, 0);
                Index++;
            }
        }

        #endregion Serialization helpers

        #region Public API

        /// <summary>
        /// Serialize a SheetGeometry to a stream
        /// </summary>
        /// <param name="destination"></param>
        /// <param name="instance"></param>
        public static void SerializeSheetGeometry(Stream destination, SheetGeometry instance)
        {
            // The context collects the arrays that SerializeContours fills and then writes out.
            var context = new SerializationContext
            {
                ToSerialize = instance
            };

            SerializeContours(destination, context);
        }

        // Stream SheetGeometry back to SheetBlob
        private static void SerializeContours(Stream destination, SerializationContext context)
        {
            // A null destination writes nothing and raises no error.
            if (destination == null)
            {
                return;
            }

            // partid counts contours. The external contour takes 0 and holes start at 1, so no
            // hole ever has index 0, the value IDCtrRef uses for no owner.
            var partid = 0;

            // Handle external contour, fill up arrays
            PrepareContourSerialization(context.ToSerialize.External, context, partid, 0);
            partid++;

            // Handle holes and internals contours, fill up arrays
            PrepareHolesSerialization(context, ref partid);


            // Initialize SheetBlob Header
            SheetHeader dataBlock = new SheetHeader();

            // -2 is the only version DeserializeSheetGeometry accepts.
            dataBlock.Version = -2;

            dataBlock.NbCtrs = context.Contours.Count;
            dataBlock.NBElems = context.Elements.Count;
            dataBlock.NbPts = context.Points.Count;
            dataBlock.NBPositions = context.ContourPositions.Count;

            dataBlock.Angle = context.ToSerialize.Orientation.Angle;
            // Only exact ±1 scale pairs get codes 0 to 2; any other combination, including both
            // mirrored, is stored as 3.
            if (context.ToSerialize.Orientation.Sx == 1 && context.ToSerialize.Orientation.Sy == 1)
            {
                dataBlock.SymXY = 0;
            }
            else if (context.ToSerialize.Orientation.Sx == -1 && context.ToSerialize.Orientation.Sy == 1)
            {
                dataBlock.SymXY = 1;
            }
            else if (context.ToSerialize.Orientation.Sx == 1 && context.ToSerialize.Orientation.Sy == -1)
            {
                dataBlock.SymXY = 2;
            }
            else
            {
                dataBlock.SymXY = 3;
            }

            // Finaly write block to stream
            MemoryStreamHelper.WriteStruct(destination, dataBlock);

            // The write order of header, points, elements, contours and positions is the same
            // order DeserializeSheetGeometry reads them back.
            MemoryStreamHelper.WriteStructArray(destination, context.Points.ToArray());
            MemoryStreamHelper.WriteStructArray(destination, context.Elements.ToArray());
            MemoryStreamHelper.WriteStructArray(destination, context.Contours.ToArray());
            MemoryStreamHelper.WriteStructArray(destination, context.ContourPositions.ToArray());
        }

        /// <summary>
        /// Deserialize a SheetBlob from stream and build the corresponding SheetGeometry
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static SheetGeometry DeserializeSheetGeometry(Stream source)
        {
            // The method returns null when the header is missing or its counts are unusable.
            SheetGeometry toreturn = null;


            #region SheetBlob Header
            // Deserialize Main Header
            var header = MemoryStreamHelper.ReadStruct<SheetHeader>(source);
            if (header == null)
            {
                return toreturn;
            }

            // Test for deserialized data correctness
            if (header.Value.NbCtrs <= 0 || header.Value.NBElems <= 0 || header.Value.NbPts <= 0 || header.Value.NBPositions < 0)
            {
                return toreturn;
            }

            // Read Points
            var points = MemoryStreamHelper.ReadStructArray<SheetPoint>(source, header.Value.NbPts);

            // The version is checked only after the points have been read, so the stream has
            // already advanced past them when this throws.
            if (header.Value.Version != -2)
            {
                throw new Exception("Sheet blob version not handled, use legacy application to upgrade blob geometry version first");
            }
                

            // Read Elements
            var elements = MemoryStreamHelper.ReadStructArray<SheetCtrElem>(source, header.Value.NBElems);
            // Read Contours
            var contours = MemoryStreamHelper.ReadStructArray<SheetCtrHeader>(source, header.Value.NbCtrs);
            // Read Positions
            var positions = MemoryStreamHelper.ReadStructArray<SheetCtrPosition>(source, header.Value.NBPositions);
            #endregion SheetBlob Header

            // Orientation is applied after the geometry is built, so the rebuilt contours keep
            // their stored coordinates.
            toreturn = BuildSheetGeometry(ref contours, ref elements, ref positions, ref points);

            // Get rotation informations
            toreturn.Orientation.Angle = header.Value.Angle;

            // Get mirror infos
            if (header.Value.SymXY == 1 || header.Value.SymXY == 3)
                toreturn.Orientation.Sx = -1;

            if (header.Value.SymXY == 2 || header.Value.SymXY == 3)
                toreturn.Orientation.Sy = -1;

            return toreturn;
        }
        #endregion Public API
    }
}
