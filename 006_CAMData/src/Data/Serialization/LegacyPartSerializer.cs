/*
 * Writes a part's contours, texts and comments to a packed binary format and reads them back. On
 * write, SerializePartGeometry orders contours by type, and PrepareContourSerialization flattens
 * each one into point, element and contour-header tables kept in a SerializationContext.
 * Fragments, lead-ins, lead-outs, chamfers and function calls are queued under the 1-based number
 * of the contour they belong to. The geometry block is written first, then tagged blocks for
 * calls, chamfers and comments, because the later blocks are filled while the contours are
 * prepared. On read, DeserializePartGeometry checks counts against the stream, loads the tables
 * and blocks, rebuilds contours, reattaches sub-contours by parent number, and turns text-printing
 * contours back into texts.
 */
using CAMData.CAMGeometry;
using CAMData.Data.Model;
using ACADColorMgr;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using IxreZa;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace CAMData.Data.Serialization
{
	/// <summary>
	/// All members are static. The one ColorManager created in the static constructor converts
	/// between colors and color indices in both directions.
	/// </summary>
	public class LegacyPartSerializer
	{
		/// <summary>
		/// Working state for a single write. Points, Elements and Contours become the three tables
		/// of the geometry block, and contour headers point into the other two tables by index. The
		/// tuple lists hold extra data keyed by the 1-based number of the contour that produced it.
		/// </summary>
		class SerializationContext
		{
			public PartGeometry ToSerialize;

			public List<PartPoint> Points = new List<PartPoint>();
			public List<PartCtrElem> Elements = new List<PartCtrElem>();
			public List<PartCtrHeader> Contours = new List<PartCtrHeader>();
			/// <summary>
			/// Item1 is the 1-based number of the contour the call is attached to.
			/// </summary>
			public List<Tuple<int, NCFunctionCall>> FunctionCalls = new List<Tuple<int, NCFunctionCall>>();
			/// <summary>
			/// Items are the contour number, the 1-based index of the first and last matching curve
			/// (0 when no curve matched), and the chamfer itself.
			/// </summary>
			public List<Tuple<int, int, int, MChamferDefinition>> ChamferDefinitions = new List<Tuple<int, int, int, MChamferDefinition>>();
			/// <summary>
			/// Top-level contours in write order; a contour's position here plus one is the number
			/// that other records use to refer to it.
			/// </summary>
			public List<NCContour> OrderedContours = new List<NCContour>();
			/// <summary>
			/// Pending sub-contours: the parent's 1-based number, a sort key (the parent's cut
			/// sequence number, -1 for forced lead-ins and lead-outs, int.MaxValue when the parent
			/// has no cut position), and the contour.
			/// </summary>
			public List<Tuple<int, int, NCContour>> SubContours = new List<Tuple<int, int, NCContour>>();
		}

		/// <summary>
		/// Distance tolerance used to match chamfer ends to curves, to place function calls on a
		/// rebuilt contour, and as the near-zero x threshold in RebuildArc.
		/// </summary>
		private const double Precision = 0.01;
		/// <summary>
		/// Records are packed with no padding so their sizes match the GP*SIZE constants; two
		/// doubles make 16 bytes here.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct PartPoint
		{
			public double X;
			public double Y;
		}

		/// <summary>
		/// Leads the geometry block, 12 bytes. The fields run contours, points, elements, but the
		/// tables that follow are written points, elements, contours.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct PartBlkHeader
		{
			public int NbCtrs;
			public int NbPts;
			public int NBElems;
		}

		/// <summary>
		/// 28 bytes: four Int16 then five Int32. IDXStartElem and NBElems select a run of the
		/// element table. IDXStartPt is -1 when there is no start position. CtrRef is the parent's
		/// 1-based number, or 0 for no parent. OrdreCoupe is the 1-based cut position, or -1.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct PartCtrHeader
		{
			public Int16 DrawingType;
			public Int16 Color;
			public Int16 Quality;
			public Int16 Parameters;
			public Int32 OrdreCoupe;
			public Int32 CtrRef;
			public Int32 IDXStartPt;
			public Int32 IDXStartElem;
			public Int32 NBElems;
		}

		/// <summary>
		/// 16 bytes. TypeCtr 1 is a segment from IDXPt1 to IDXPt2. TypeCtr 2 is a full circle given
		/// by IDXCenter and one point on it, with IDXPt2 set to -1. 0x21 and 0x20 are arcs from
		/// IDXPt1 to IDXPt2 around IDXCenter: 0x21 when the arc's plane normal has Z &gt;= 0, 0x20
		/// otherwise. Quality is negative for an uncut element and equals GPBLKFNCALLXML for loop
		/// elements.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct PartCtrElem
		{
			public Int16 TypeCtr;
			public Int16 Quality;
			public Int32 IDXPt1;
			public Int32 IDXPt2;
			public Int32 IDXCenter;
		}

		/// <summary>
		/// Header of each tagged block after the geometry. TypeElem is one of the block codes, and
		/// NBElems is a byte count for text blocks or a record count for the chamfer block.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct PartBlkDesc
		{
			public Int32 NBElems;
			public Int32 TypeElem;
		}

		/// <summary>
		/// Chamfer record: three Int32, thirty doubles and an Int32 flag, so 12 + 240 + 4 = 256
		/// bytes, matching GPCHAMFERDESCSIZE.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct GPChamferDesc
		{
			public Int32 IDXCtrOriginal;
			public Int32 IDXStartEnt;
			public Int32 IDXEndEnt;
			public double STUPAngle;
			public double STUPHeight;
			public double STUPCAngle;
			public double STDOWNAngle;
			public double STDOWNHeight;
			public double STDOWNCAngle;
			public double ENDUPAngle;
			public double ENDUPHeight;
			public double ENDUPCAngle;
			public double ENDDOWNAngle;
			public double ENDDOWNHeight;
			public double ENDDOWNCAngle;
			public double STUPLeadInOutLenght;
			public double STDOWNLeadInOutLenght;
			public double STLeadInOutLenght;
			public double ENDUPLeadInOutLenght;
			public double ENDDOWNLeadInOutLenght;
			public double ENDLeadInOutLenght;
			public double STUPLeadInOutAngle;
			public double STDOWNLeadInOutAngle;
			public double STLeadInOutAngle;
			public double ENDUPLeadInOutAngle;
			public double ENDDOWNLeadInOutAngle;
			public double ENDLeadInOutAngle;
			public double ENDUPLeadInOutDeltaLength;
			public double ENDDOWNLeadInOutDeltaLength;
			public double ENDLeadInOutDeltaLength;
			public double STUPLeadInOutDeltaLenght;
			public double STDOWNLeadInOutDeltaLenght;
			public double STLeadInOutDeltaLenght;
			public Int32 Flags;
		}

		/// <summary>
		/// Indices into DefaultSettings.DrawingStyles. A contour whose color matches one of these
		/// styles is written with color 32000 plus the index. ContourTypeFromColorIndex maps that
		/// code back to a type, and RebuildContour maps it back to the style's color.
		/// </summary>
		private const int CMilling = 15;
		private const int CBending = 16;
		private const int CWelding = 20;
		private const int CBevel = 21;
		private const int CProtection = 8;
		private const int CSheet = 9;
		private const int COffset = 10;

		/// <summary>
		/// Bit layout of PartCtrHeader.Parameters: the low two bits hold tool position, CUTGEOMMASK
		/// holds the geometry kind, and higher bits hold the reverse, chamfer-angle and hole-cut
		/// flags. GetContourParameters and RebuildContour use the literal values rather than these
		/// names.
		/// </summary>
		public const int TOOLPOSMASK = 3;
		public const int TOOLPOSAUTO = 0;
		public const int TOOLPOS1 = 1;
		public const int TOOLPOS2 = 2;
		public const int TOOLPOS3 = 3;
		public const int CUTGEOMMASK = 28;
		public const int PARTGEOM = 0;
		public const int SPGEOM = 4;
		public const int LIGEOM = 8;
		public const int LOGEOM = 12;
		public const int PARTPROTECTION = 16;
		public const int INVERTBIT = 32;
		public const int CHMFMASK = 64;
		public const int HCNO = 128;
		public const int HCFORCE = 256;
		/// <summary>
		/// Byte sizes of the packed structs above.
		/// </summary>
		public const int GPCTRSIZE = 28;
		public const int GPELEMSIZE = 16;
		public const int GPPTSIZE = 16;
		public const int GPHEADERSIZE = 12;
		public const int GPDESCSIZE = 8;
		/// <summary>
		/// Codes for PartBlkDesc.TypeElem. GPBLKFNCALLXML is also stored as an element's Quality to
		/// mark loop elements. A block whose type is not one of the three handled in
		/// DeserializePartGeometry, GPBLKEXDATA included, ends the block scan.
		/// </summary>
		public const int GPBLKFNCALLXML = 1000;
		public const int GPCHAMFERSDESC = 1001;
		public const int GPBLKCOMMENTXML = 1002;
		public const int GPBLKEXDATA = 1003;
		public const int GPCHAMFERDESCSIZE = 256;

		private static ACADColorMgr.ColorManager ColorManager;
		/// <summary>
		/// Loads the color table from ACADColors.cfg in the install path once per process; every
		/// color conversion in this class goes through it.
		/// </summary>
		static LegacyPartSerializer()
		{
			ColorManager = new ACADColorMgr.ColorManager();
			ColorManager.LoadConfiguration(Path.Combine(IxreZa.IxreZa.DefaultSettings.PFInstallPath, "ACADColors.cfg"));
		}

		#region Serialize

		/// <summary>
		/// External goes first, and the reader relabels the first contour it decodes as Internal to
		/// External. The remaining contours follow, grouped by type in the order listed, so a
		/// contour whose type is not listed here is not written.
		/// </summary>
		public static void SerializePartGeometry(Stream destination, PartGeometry instance)
		{
			SerializationContext context = new SerializationContext()
			{
				ToSerialize = instance
			};

			context.OrderedContours.Add(instance.External);

			context.OrderedContours.AddRange(instance.Contours.Where(x => x.Type == ContourType.Internal));
			context.OrderedContours.AddRange(instance.Contours.Where(x => x.Type == ContourType.FlyCut));
			context.OrderedContours.AddRange(instance.Contours.Where(x => x.Type == ContourType.Marking));
			context.OrderedContours.AddRange(instance.Contours.Where(x => x.Type == ContourType.HoleCut));
			context.OrderedContours.AddRange(instance.Contours.Where(x => x.Type == ContourType.OpenOpen));
			context.OrderedContours.AddRange(instance.Contours.Where(x => x.Type == ContourType.OpenClosed));

			context.OrderedContours.AddRange(instance.Contours.Where(x => x.Type == ContourType.Evt600));
			context.OrderedContours.AddRange(instance.Contours.Where(x => x.Type == ContourType.Evt610));
			context.OrderedContours.AddRange(instance.Contours.Where(x => x.Type == ContourType.Milling));
			context.OrderedContours.AddRange(instance.Contours.Where(x => x.Type == ContourType.Bending));
			context.OrderedContours.AddRange(instance.Contours.Where(x => x.Type == ContourType.Welding));
			context.OrderedContours.AddRange(instance.Contours.Where(x => x.Type == ContourType.Bevel));

			context.OrderedContours.AddRange(instance.Contours.Where(x => x.Type == ContourType.Protection));
			context.OrderedContours.AddRange(instance.Contours.Where(x => x.Type == ContourType.SheetContour));
			context.OrderedContours.AddRange(instance.Contours.Where(x => x.Type == ContourType.Offset));

			context.OrderedContours.AddRange(instance.Contours.Where(x => x.Type == ContourType.Preselection6));
			context.OrderedContours.AddRange(instance.Contours.Where(x => x.Type == ContourType.Preselection7));
			context.OrderedContours.AddRange(instance.Contours.Where(x => x.Type == ContourType.Preselection11));
			context.OrderedContours.AddRange(instance.Contours.Where(x => x.Type == ContourType.PReselection12));

			// SerializeContours has to run first, because it fills the call and chamfer lists that
			// the next two methods write.
			SerializeContours(destination, context);
			SerializeFunctionCalls(destination, context);
			SerializeChamfersDefinitions(destination, context);
			SerializeComments(destination, context);
		}

		/// <summary>
		/// Top-level contours get numbers 1..n in OrderedContours order, texts continue that
		/// numbering, and sub-contours take the numbers after the texts. Sub-contours are taken one
		/// at a time from a list that PrepareContourSerialization may append to, so fragments and
		/// lead-ins of sub-contours are written as well.
		/// </summary>
		private static void SerializeContours(Stream destination, SerializationContext context)
		{
			if (destination == null)
				return;

			int IdxCtr = 0;

			foreach (var contour in context.OrderedContours)
			{
				PrepareContourSerialization(contour, context, IdxCtr);
				IdxCtr++;
			}

			// Each text line takes the next contour number, advancing IdxCtr through the ref
			// parameter.
			PrepareTextSerialization(context, ref IdxCtr);

			// OrderBy is stable. Forced lead-ins and lead-outs (-1) come first, then fragments by
			// their parent's cut position, and fragments of parents with no cut position
			// (int.MaxValue) come last.
			context.SubContours = context.SubContours.OrderBy(x => x.Item2).ToList();

			while (context.SubContours.Count > 0)
			{
				var subContour = context.SubContours[0];
				context.SubContours.RemoveAt(0);
				// subContour.Item1 is the parent's 1-based number and becomes the child's CtrRef.
				PrepareContourSerialization(subContour.Item3, context, IdxCtr, subContour.Item1, true);
				IdxCtr++;
			}

			// The table order written here must match DeserializePartGeometry, which reads points,
			// then elements, then contours.
			PartBlkHeader blkHeader = new PartBlkHeader();

			blkHeader.NbCtrs = context.Contours.Count;
			blkHeader.NBElems = context.Elements.Count;
			blkHeader.NbPts = context.Points.Count;

			MemoryStreamHelper.WriteStruct<PartBlkHeader>(destination, blkHeader);
			MemoryStreamHelper.WriteStructArray<PartPoint>(destination, context.Points.ToArray());
			MemoryStreamHelper.WriteStructArray<PartCtrElem>(destination, context.Elements.ToArray());
			MemoryStreamHelper.WriteStructArray<PartCtrHeader>(destination, context.Contours.ToArray());
		}

		/// <summary>
		/// Appends one contour header, an optional start point and one element per curve to the
		/// shared tables. Everything tied to this contour is queued under stuff, its number.
		/// Element point indices are absolute positions in context.Points, so the tables are only
		/// ever appended to, never reordered.
		/// </summary>
		private static void PrepareContourSerialization(NCContour contour, SerializationContext context, int IndexCtr, int IndexCtrOriginal = 0, bool IsSubContour = false)
		{
			// stuff is the contour's 1-based number. For example, IndexCtr 0 (the external
			// contour) gives 1, which the reader matches with its own counter that starts at 1.
			var stuff = IndexCtr + 1;

			if (contour.Fragments != null && contour.Fragments.Count > 0)
			{
				// Fragments of a contour that is absent from the part's cut order sort after all
				// others.
				int parentContourIndex = int.MaxValue;

				if (context.ToSerialize.OrderedContours != null && context.ToSerialize.OrderedContours.Contains(contour))
					parentContourIndex = GetContourSequenceNumber(contour, context.ToSerialize);

				foreach (var fragment in contour.Fragments)
					context.SubContours.Add(new Tuple<int, int, NCContour>(stuff, parentContourIndex, fragment));
			}

			if (contour.ForcedLeadIn != null)
			{
				// The lead-in is translated by minus the start position, so its stored coordinates
				// are relative to that point. The reader moves it back by the parent's start
				// position.
				var lin = new NCContour(contour.ForcedLeadIn);

				if (contour.StartPosition != null)
					lin.Translate(-contour.StartPosition.X, -contour.StartPosition.Y);

				context.SubContours.Add(new Tuple<int, int, NCContour>(stuff, -1, lin));
			}

			// Lead-outs are stored in absolute coordinates, unlike lead-ins.
			if (contour.ForcedLeadOut != null)
				context.SubContours.Add(new Tuple<int, int, NCContour>(stuff, -1, contour.ForcedLeadOut));

			if (contour.Chamfers != null)
			{
				// Each chamfer is located by the first curve that starts within Precision of its
				// start point and the first curve that ends within Precision of its end point.
				// Indices are 1-based so that 0 means not found; a chamfer spanning the 3rd to 5th
				// curves stores 3 and 5.
				foreach (var chamfer in contour.Chamfers)
				{
					int startEntIdx = 0;
					int endEntIdx = 0;
					int idxint = 1;

					foreach (var curve in contour.CurveList)
					{
						// The == 0 tests keep the first match when several curves share an
						// endpoint.
						if (curve.StartPoint.DistanceTo(chamfer.StartPoint) < Precision && startEntIdx == 0)
							startEntIdx = idxint;

						if (curve.EndPoint.DistanceTo(chamfer.EndPoint) < Precision && endEntIdx == 0)
							endEntIdx = idxint;

						if (startEntIdx != 0 && endEntIdx != 0)
							break;

						idxint++;
					}

					context.ChamferDefinitions.Add(new Tuple<int, int, int, MChamferDefinition>(stuff, startEntIdx, endEntIdx, chamfer));
				}
			}

			if (contour.FunctionCalls != null && contour.FunctionCalls.Count > 0)
			{
				foreach (var fn in contour.FunctionCalls)
					context.FunctionCalls.Add(new Tuple<int, NCFunctionCall>(stuff, fn));
			}

			PartCtrHeader ctrHeader = new PartCtrHeader();

			// Colors equal to certain drawing-style colors are replaced by 32000 plus the style
			// index, so the reader can recover the contour type; for example, a contour in the
			// bending style color is written as 32016. The tests run in the listed order, so if
			// two of these styles share a color index the earlier one wins.
			ctrHeader.Color = (Int16)ColorManager.GetACIFromColor(contour.Color, false);

			if (ctrHeader.Color == IxreZa.IxreZa.DefaultSettings.DrawingStyles[CBending].ACADColorIndex)
				ctrHeader.Color = 32016;
			else if (ctrHeader.Color == IxreZa.IxreZa.DefaultSettings.DrawingStyles[CMilling].ACADColorIndex)
				ctrHeader.Color = 32015;
			else if (ctrHeader.Color == IxreZa.IxreZa.DefaultSettings.DrawingStyles[CWelding].ACADColorIndex)
				ctrHeader.Color = 32020;
			else if (ctrHeader.Color == IxreZa.IxreZa.DefaultSettings.DrawingStyles[CBevel].ACADColorIndex)
				ctrHeader.Color = 32021;
			else if (ctrHeader.Color == IxreZa.IxreZa.DefaultSettings.DrawingStyles[CProtection].ACADColorIndex)
				ctrHeader.Color = 32008;
			else if (ctrHeader.Color == IxreZa.IxreZa.DefaultSettings.DrawingStyles[CSheet].ACADColorIndex)
				ctrHeader.Color = 32009;
			else if (ctrHeader.Color == IxreZa.IxreZa.DefaultSettings.DrawingStyles[COffset].ACADColorIndex)
				ctrHeader.Color = 32010;

			ctrHeader.DrawingType = 1;

			// CtrRef is 0 for top-level contours, which the reader treats as no parent.
			ctrHeader.CtrRef = IndexCtrOriginal;

			// Any negative quality reads back as not cut. A chamfer contour with fragments is
			// written as -1 and becomes cut again on read if any of its fragments is cut.
			if (contour.IsChamfer && contour.Fragments != null && contour.Fragments.Count > 0)
				ctrHeader.Quality = -1;
			else
				ctrHeader.Quality = (Int16)(contour.IsCutted ? contour.Quality : -1);

			// Chamfer contours get no cut position; other contours get their 1-based place in the
			// part's OrderedContours, or -1.
			if (contour.IsChamfer)
				ctrHeader.OrdreCoupe = -1;
			else
				ctrHeader.OrdreCoupe = GetContourSequenceNumber(contour, context.ToSerialize);

			ctrHeader.Parameters = (Int16)GetContourParameters(contour, IsSubContour);
			// This contour's elements start at the current end of the element table and take
			// NBElems consecutive slots, one per curve added below.
			ctrHeader.IDXStartElem = context.Elements.Count;
			ctrHeader.IDXStartPt = -1;
			ctrHeader.NBElems = contour.CurveList.Count;

			// The start position, when present, is stored as a single point and referenced by
			// IDXStartPt.
			if (contour.StartPosition != null)
			{
				ctrHeader.IDXStartPt = context.Points.Count;

				var poi = new PartPoint()
				{
					X = contour.StartPosition.X,
					Y = contour.StartPosition.Y
				};

				context.Points.Add(poi);
			}

			context.Contours.Add(ctrHeader);

			// length adds up curve lengths so that chamfer-angle calls can record their distance
			// from the contour start. p2 holds the previous curve's end point so that a connected
			// curve can reuse it instead of adding a duplicate point.
			double length = 0.0;
			Point3D p2 = null;

			foreach (ICurve ent in contour.CurveList)
			{
				// Each curve has to implement both INCTrajectory and INCContourElement; the casts
				// are used without checks.
				INCTrajectory trj = ent as INCTrajectory;
				INCContourElement ctrt = ent as INCContourElement;

				PartCtrElem elem = new PartCtrElem();

				// Loop elements are marked by storing GPBLKFNCALLXML as quality, and the reader
				// rebuilds LoopStart, LoopMiddle and LoopEnd from runs of marked elements.
				// Otherwise an uncut element stores its quality negated.
				if ((trj.Attribute & TrajectoryAttribute.LoopStart) == TrajectoryAttribute.LoopStart ||
					(trj.Attribute & TrajectoryAttribute.LoopMiddle) == TrajectoryAttribute.LoopMiddle ||
					(trj.Attribute & TrajectoryAttribute.LoopEnd) == TrajectoryAttribute.LoopEnd)
					elem.Quality = GPBLKFNCALLXML;
				else if (!trj.IsCutted)
					elem.Quality = (Int16)(-trj.Quality);
				else
					elem.Quality = trj.Quality;

				// The element record has no slot for chamfer angles, so they are written as a
				// CHMFENTITYANGLES call at the curve's start point, with the length along the
				// contour at which that curve starts. The reader uses that length to find the
				// curve again.
				if (ctrt.CHMFAngles != null)
				{
					var fn = new NCFunctionCall();

					fn.Event = new NCEvent("CHMFENTITYANGLES");
					fn.Event.Parameters.Add("STARTB", ctrt.CHMFAngles.StartB);
					fn.Event.Parameters.Add("STARTC", ctrt.CHMFAngles.StartC);
					fn.Event.Parameters.Add("ENDB", ctrt.CHMFAngles.EndB);
					fn.Event.Parameters.Add("ENDC", ctrt.CHMFAngles.EndC);
					fn.Position = ent.StartPoint.Clone() as Point3D;
					fn.LengthFromContourStart = length;

					context.FunctionCalls.Add(new Tuple<int, NCFunctionCall>(stuff, fn));

				}

				// A closed arc is a full circle: type 2, stored as its center and the point one
				// radius along +X. Clearing p2 stops the next curve from reusing a point.
				if (ent is NCArc && ent.IsClosed)
				{
					var arc = ent as NCArc;

					elem.IDXCenter = context.Points.Count;

					var poi1 = new PartPoint()
					{
						X = arc.Center.X,
						Y = arc.Center.Y
					};

					context.Points.Add(poi1);

					elem.IDXPt1 = context.Points.Count;

					var poi2 = new PartPoint()
					{
						X = arc.Center.X + arc.Radius,
						Y = arc.Center.Y,
					};

					context.Points.Add(poi2);

					elem.IDXPt2 = -1;
					elem.TypeCtr = 2;
					p2 = null;
				}
				else if (ent is NCArc)
				{
					var arc = ent as NCArc;
					elem.IDXCenter = context.Points.Count;

					var poi1 = new PartPoint()
					{
						X = arc.Center.X,
						Y = arc.Center.Y
					};

					context.Points.Add(poi1);

					// Direction comes from the sign of the arc plane's normal: Z >= 0 gives 0x21,
					// negative Z gives 0x20.
					if (arc.Plane.AxisZ.Z >= 0)
					{
						elem.TypeCtr = 0x21;
					}
					else
					{
						elem.TypeCtr = 0x20;
					}

					// An arc that does not start within 0.0001 of the previous end gets both its
					// start and end points added.
					if (p2 == null || p2.DistanceTo(arc.StartPoint) > 0.0001)
					{
						elem.IDXPt1 = context.Points.Count;

						var poi2 = new PartPoint()
						{
							X = arc.StartPoint.X,
							Y = arc.StartPoint.Y,
						};

						context.Points.Add(poi2);

						if (p2 == null || p2.DistanceTo(arc.StartPoint) > 0.0001)
						{
							elem.IDXPt2 = context.Points.Count;

							var poi3 = new PartPoint()
							{
								X = arc.EndPoint.X,
								Y = arc.EndPoint.Y,
							};

							context.Points.Add(poi3);
						}
						else
						{
							elem.IDXPt2 = context.Points.Count - 2;
						}
					}
					else
					{
						// Connected arc: the previous end point sits just before the center that
						// was just added, and only the end point is added. For example, with 10
						// points where index 9 is the previous end, the center becomes 10, IDXPt1
						// is 9 and IDXPt2 is 11.
						elem.IDXPt1 = context.Points.Count - 2;
						elem.IDXPt2 = context.Points.Count;

						var poi2 = new PartPoint()
						{
							X = arc.EndPoint.X,
							Y = arc.EndPoint.Y,
						};

						context.Points.Add(poi2);
					}

					p2 = arc.EndPoint.Clone() as Point3D;
				}
				else
				{
					// Any curve that is not an NCArc is treated as an NCSegment and written from
					// its start point to its end point.
					elem.TypeCtr = 1;

					var seg = ent as NCSegment;

					if (p2 == null || p2.DistanceTo(seg.StartPoint) > 0.0001)
					{
						elem.IDXPt1 = context.Points.Count;

						var poi2 = new PartPoint()
						{
							X = seg.StartPoint.X,
							Y = seg.StartPoint.Y,
						};

						context.Points.Add(poi2);
					}
					else
					{
						// Connected segment: the previous end point is the last point in the
						// table.
						elem.IDXPt1 = context.Points.Count - 1;
					}

					elem.IDXPt2 = context.Points.Count;

					var poi = new PartPoint()
					{
						X = seg.EndPoint.X,
						Y = seg.EndPoint.Y,
					};

					context.Points.Add(poi);

					// p2 is rebuilt from the stored X and Y only.
					p2 = new Point3D(poi.X, poi.Y);
				}

				context.Elements.Add(elem);

				// Added after the element, so the chamfer-angle call above records the length up
				// to this curve's start.
				length += ent.Length();
			}
		}

		/// <summary>
		/// Packs contour flags into the Int16 Parameters field: 32 for reverse cut, 128 or 256 for
		/// hole-cut state, 1, 2 or 3 for right, none or left compensation, 64 when the first curve
		/// has chamfer angles, and a geometry kind of 4, 8, 12 or 16. For example, a reversed
		/// lead-in with left compensation gives 32 + 3 + 8 = 43.
		/// </summary>
		private static int GetContourParameters(NCContour contour, bool IsSubContour = false)
		{
			int ctrParameters = 0;

			if (contour.ReverseCut)
				ctrParameters += 32;

			if (contour.HoleCutState == HoleCutType.NoCut)
				ctrParameters += 128;

			if (contour.HoleCutState == HoleCutType.Force)
				ctrParameters += 256;

			// Other compensation values add nothing and read back as tcUndefined.
			switch (contour.ToolCompensation)
			{
				case ToolCorrection.tcRight:
					ctrParameters += 1;
					break;
				case ToolCorrection.tcNone:
					ctrParameters += 2;
					break;
				case ToolCorrection.tcLeft:
					ctrParameters += 3;
					break;
			}

			// Only the first curve is checked for chamfer angles.
			if (contour.CurveList != null && contour.CurveList.Count > 0 && contour.CurveList[0] is INCContourElement && (contour.CurveList[0] as INCContourElement).CHMFAngles != null)
				ctrParameters += 64;

			switch (contour.Type)
			{
				case ContourType.LeadIn:
					ctrParameters += 8;
					break;
				case ContourType.LeadOut:
					ctrParameters += 12;
					break;
				// Top-level protection contours also get 16. The reader therefore treats them as
				// sub-contours and, since they have no parent, adds them back to the part.
				case ContourType.Protection:
					ctrParameters += 16;
					break;
				case ContourType.MarkingReference:
				case ContourType.MarkingAera:
					ctrParameters += 4;
					break;
				default:
					if (IsSubContour)
						ctrParameters += 4;
					break;
			}

			return ctrParameters;
		}

		/// <summary>
		/// Returns the 1-based position of the contour in geom.OrderedContours, comparing entries
		/// with ==, so the third entry gives 3. Returns -1 when the contour is absent or the list
		/// is null or empty.
		/// </summary>
		private static int GetContourSequenceNumber(NCContour contour, PartGeometry geom)
		{
			int orderedContour = -1;

			if (geom.OrderedContours != null && geom.OrderedContours.Count > 0)
			{
				int idx = 1;

				foreach (var orderedCurve in geom.OrderedContours)
				{
					if (orderedCurve == contour)
					{
						orderedContour = idx;
						break;
					}

					idx++;
				}
			}

			return orderedContour;
		}
		/// <summary>
		/// Multi-line texts go first, then single-line texts. Each line becomes its own one-element
		/// contour with a PRINT_TEXT call and takes the next contour number through IndexCtr.
		/// </summary>
		private static void PrepareTextSerialization(SerializationContext context, ref int IndexCtr)
		{
			if (context.ToSerialize.AlphaNumMulti != null)
			{
				foreach (var text in context.ToSerialize.AlphaNumMulti)
					AddTextFunctionCalls(context, text, ref IndexCtr);
			}

			if (context.ToSerialize.AlphaNumSimple != null)
			{
				foreach (var text in context.ToSerialize.AlphaNumSimple)
					AddTextFunctionCall(context, text, ref IndexCtr);
			}
		}

		/// <summary>
		/// Writes a text as a contour colored with drawing style 12 and attaches a PRINT_TEXT call
		/// holding the label, angle, position, height and an estimated width. The contour gets no
		/// cut position or parameters. MarkOnOff gives the line's place in a multi-line text: 0 for
		/// a single text, 1 for the first line, 2 for a middle line, 3 for the last line.
		/// </summary>
		private static void AddTextFunctionCall(SerializationContext context, NCText text, ref int IndexCtr, double MarkOnOff = 0)
		{
			//1. Store parent contour
			var contour = new PartCtrHeader();

			contour.Color = (short)IxreZa.IxreZa.DefaultSettings.DrawingStyles[12].ACADColorIndex;
			// Quality -1 marks a text not yet done; on read it becomes IsDone false.
			contour.Quality = (Int16)(text.IsDone ? text.Quality : -1);
			contour.NBElems = 1;
			contour.IDXStartElem = context.Elements.Count;
			contour.IDXStartPt = -1;

			context.Contours.Add(contour);

			//2. Store inner contour
			var elem = new PartCtrElem();
			// The single element is a type-2 circle of radius 2.5 centered at the insertion point.
			// It gives the contour geometry, while the text itself travels in the call.
			elem.TypeCtr = 0x02;
			elem.IDXCenter = context.Points.Count;

			var poi = new PartPoint()
			{
				X = text.InsertionPoint.X,
				Y = text.InsertionPoint.Y,
			};

			context.Points.Add(poi);

			elem.IDXPt1 = context.Points.Count;

			var poi2 = new PartPoint()
			{
				X = text.InsertionPoint.X + 2.5,
				Y = text.InsertionPoint.Y,
			};

			context.Points.Add(poi2);

			elem.IDXPt2 = -1;

			context.Elements.Add(elem);

			//3. Store function path
			var fn = new NCFunctionCall();

			fn.Event = new NCEvent("PRINT_TEXT");
			fn.Event.Parameters.Add("LABEL", text.TextString);
			// The angle is stored in degrees rounded to one decimal; the reader converts it back
			// to radians.
			fn.Event.Parameters.Add("ANGLE", Math.Round(180 * text.Plane.AxisX.AngleInXY / Math.PI, 1));
			fn.Event.Parameters.Add("X", text.InsertionPoint.X);
			fn.Event.Parameters.Add("Y", text.InsertionPoint.Y);
			fn.Event.Parameters.Add("TEXTHEIGHT", text.Height);
			// Width estimate: half the height per character plus a quarter of the height per gap
			// between characters. For example, height 10 and 4 characters give 20 + 7.5 = 27.5.
			fn.Event.Parameters.Add("TEXTWIDTH", 0.5 * text.Height * text.TextString.Length + 0.25 * text.Height * (text.TextString.Length - 1));
			fn.Event.Parameters.Add("F", -1.0);
			fn.Event.Parameters.Add("Q", -1.0);
			fn.Event.Parameters.Add("MARKONOFF", MarkOnOff);
			// A length of -1 means the call is not placed along the contour; the reader tries to
			// place calls whose length is <= 0.
			fn.LengthFromContourStart = -1;
			fn.Position = text.InsertionPoint.Clone() as Point3D;

			// IndexCtr + 1 is the 1-based number of the header added above.
			context.FunctionCalls.Add(new Tuple<int, NCFunctionCall>(IndexCtr + 1, fn));

			IndexCtr++;
		}

		private static void AddTextFunctionCalls(SerializationContext context, NCMultilineText text, ref int IndexCtr)
		{
			StringReader reader = new StringReader(text.TextString);

			string line = reader.ReadLine();

			string next = null;

			double angle = text.Plane.AxisX.AngleInXY;
			// For example, angle 0 and spacing 5 give a step of (0, -5).
			Vector3D vec = text.LineSpaceDistance * new Vector3D(Math.Cos(angle - Math.PI / 2), Math.Sin(angle - Math.PI / 2));
			Point3D ip = text.InsertionPoint.Clone() as Point3D;

			bool isFirst = true;

			while (line != null)
			{
				var t = new NCText(ip.X, ip.Y, line, text.Height);

				// The line is built horizontally at ip and then rotated about ip, so it follows
				// the original angle.
				t.Rotate(angle, Vector3D.AxisZ, ip);
				t.Color = text.Color;
				t.Quality = text.Quality;
				t.IsDone = text.IsDone;

				// Reading one line ahead shows whether the current line is the last.
				next = reader.ReadLine();

				if (isFirst)
				{
					if (next == null)
						AddTextFunctionCall(context, t, ref IndexCtr);
					else
						AddTextFunctionCall(context, t, ref IndexCtr, 1);
					isFirst = false;
				}
				else
				{
					if (next == null)
						AddTextFunctionCall(context, t, ref IndexCtr, 3);
					else
						AddTextFunctionCall(context, t, ref IndexCtr, 2);
				}

				// vec already has length LineSpaceDistance, so each line is one spacing further
				// on; the reader measures line spacing from the stored points rather than
				// this value.
				ip = ip + vec;

				line = next;
			}
		}

		/// <summary>
		/// Writes all calls as one text block. First comes one &lt;F&gt; definition per distinct
		/// function name, giving each parameter as S or N followed by its name. Then comes one
		/// &lt;C&gt; entry per call: contour number, name, X, Y, length from contour start, and the
		/// values in the definition's key order, for example
		/// &lt;C&gt;3|PRINT_TEXT|10|20|-1|AB|...&lt;/C&gt;. Numbers use invariant culture. No block
		/// is written when there are no calls.
		/// </summary>
		private static void SerializeFunctionCalls(Stream destination, SerializationContext context)
		{
			if (destination == null || context.FunctionCalls == null || context.FunctionCalls.Count == 0)
				return;

			Dictionary<string, NCEvent> defins = new Dictionary<string, NCEvent>();
			StringBuilder defintxt = new StringBuilder();
			StringBuilder insstxt = new StringBuilder();

			foreach (var fn in context.FunctionCalls)
			{
				// The first call with a given name fixes the definition. Later calls with that
				// name are written in that definition's key order, so they must have the same
				// parameter keys.
				if (!defins.ContainsKey(fn.Item2.Event.FunctionName))
				{
					defintxt.Append($"<F>{fn.Item2.Event.FunctionName}");

					foreach (var prm in fn.Item2.Event.Parameters)
					{
						if (prm.Value is string)
							defintxt.Append("|S|");
						else
							defintxt.Append("|N|");

						defintxt.Append(prm.Key);
					}

					defintxt.Append("</F>");

					defins.Add(fn.Item2.Event.FunctionName, fn.Item2.Event);
				}

				var ev = defins[fn.Item2.Event.FunctionName];

				insstxt.Append($"<C>{fn.Item1}|{fn.Item2.Event.FunctionName}|{fn.Item2.Position.X.ToString(CultureInfo.InvariantCulture)}|{fn.Item2.Position.Y.ToString(CultureInfo.InvariantCulture)}|{fn.Item2.LengthFromContourStart.ToString(CultureInfo.InvariantCulture)}");

				// Any value that is not a string is cast to double without a check.
				foreach (var prm in ev.Parameters.Keys)
					insstxt.Append($"|{(fn.Item2.Event.Parameters[prm] is string ? fn.Item2.Event.Parameters[prm] : ((double)fn.Item2.Event.Parameters[prm]).ToString(CultureInfo.InvariantCulture))}");

				insstxt.Append("</C>");
			}

			string functionText = $"<FNS>{defintxt.ToString()}{insstxt.ToString()}</FNS>";

			PartBlkDesc blkDesc = new PartBlkDesc();

			blkDesc.TypeElem = GPBLKFNCALLXML;
			// NBElems is the byte count of the text under Encoding.Default, and the reader uses it
			// as the block length in bytes.
			blkDesc.NBElems = Encoding.Default.GetByteCount(functionText);

			MemoryStreamHelper.WriteStruct(destination, blkDesc);
			MemoryStreamHelper.WriteTextBytes(destination, functionText);
		}

		/// <summary>
		/// Copies each queued chamfer's up, down and vertical cut values into a fixed 256-byte
		/// record and writes all records as one block. Unlike the other sections, this block is
		/// written even when there are no chamfers, with a count of 0.
		/// </summary>
		private static void SerializeChamfersDefinitions(Stream destination, SerializationContext context)
		{
			if (destination == null)
				return;

			List<GPChamferDesc> chamfDefins = new List<GPChamferDesc>();

			foreach (var chamf in context.ChamferDefinitions)
			{
				GPChamferDesc desc = new GPChamferDesc();

				desc.ENDDOWNAngle = chamf.Item4.DownCut.EndAngle;
				desc.ENDDOWNCAngle = chamf.Item4.DownCut.EndAzimuth;
				desc.ENDDOWNHeight = chamf.Item4.DownCut.EndHeight;
				desc.ENDDOWNLeadInOutAngle = chamf.Item4.DownCut.EndLIOAngle;
				desc.ENDDOWNLeadInOutDeltaLength = chamf.Item4.DownCut.EndLIODeltaLength;
				desc.ENDDOWNLeadInOutLenght = chamf.Item4.DownCut.EndLIOLength;
				desc.ENDLeadInOutAngle = chamf.Item4.VerticalCut.EndLIOAngle;
				desc.ENDLeadInOutDeltaLength = chamf.Item4.VerticalCut.EndLIODeltaLength;
				desc.ENDLeadInOutLenght = chamf.Item4.VerticalCut.EndLIOLength;
				desc.ENDUPAngle = chamf.Item4.UpCut.EndAngle;
				desc.ENDUPCAngle = chamf.Item4.UpCut.EndAzimuth;
				desc.ENDUPHeight = chamf.Item4.UpCut.EndHeight;
				desc.ENDUPLeadInOutAngle = chamf.Item4.UpCut.EndLIOAngle;
				desc.ENDUPLeadInOutDeltaLength = chamf.Item4.UpCut.EndLIODeltaLength;
				desc.ENDUPLeadInOutLenght = chamf.Item4.UpCut.EndLIOLength;
				desc.STDOWNAngle = chamf.Item4.DownCut.StartAngle;
				desc.STDOWNCAngle = chamf.Item4.DownCut.StartAzimuth;
				desc.STDOWNHeight = chamf.Item4.DownCut.StartHeight;
				desc.STDOWNLeadInOutAngle = chamf.Item4.DownCut.StartLIOAngle;
				desc.STDOWNLeadInOutDeltaLenght = chamf.Item4.DownCut.StartLIODeltaLength;
				desc.STDOWNLeadInOutLenght = chamf.Item4.DownCut.StartLIOLength;
				desc.STLeadInOutAngle = chamf.Item4.VerticalCut.StartLIOAngle;
				desc.STLeadInOutDeltaLenght = chamf.Item4.VerticalCut.StartLIODeltaLength;
				desc.STLeadInOutLenght = chamf.Item4.VerticalCut.StartLIOLength;
				desc.STUPAngle = chamf.Item4.UpCut.StartAngle;
				desc.STUPCAngle = chamf.Item4.UpCut.StartAzimuth;
				desc.STUPHeight = chamf.Item4.UpCut.StartHeight;
				desc.STUPLeadInOutAngle = chamf.Item4.UpCut.StartLIOAngle;
				desc.STUPLeadInOutDeltaLenght = chamf.Item4.UpCut.StartLIODeltaLength;
				desc.STUPLeadInOutLenght = chamf.Item4.UpCut.StartLIOLength;
				// Flag bit 1 is set only when Attributes equals MergeAdjacent exactly.
				desc.Flags = (chamf.Item4.Attributes == ChamferAttribute.MergeAdjacent) ? 1 : 0;
				// The indices are copied as queued: the 1-based contour number and the 1-based
				// curve indices.
				desc.IDXCtrOriginal = chamf.Item1;
				desc.IDXStartEnt = chamf.Item2;
				desc.IDXEndEnt = chamf.Item3;

				chamfDefins.Add(desc);
			}

			PartBlkDesc blkDesc = new PartBlkDesc();

			blkDesc.TypeElem = GPCHAMFERSDESC;
			blkDesc.NBElems = chamfDefins.Count;

			MemoryStreamHelper.WriteStruct(destination, blkDesc);
			MemoryStreamHelper.WriteStructArray(destination, chamfDefins.ToArray());

		}

		/// <summary>
		/// Writes each comment as &lt;TXT&gt;text|color index|1|X|Y|angle in
		/// degrees|height|estimated width&lt;/TXT&gt; inside &lt;PC&gt;...&lt;/PC&gt;. The block is
		/// skipped when Comments is null, but an empty list still writes an empty
		/// &lt;PC&gt;&lt;/PC&gt;.
		/// </summary>
		private static void SerializeComments(Stream destination, SerializationContext context)
		{
			if (destination == null || context.ToSerialize.Comments == null)
				return;

			StringBuilder comments = new StringBuilder();

			comments.Append($"<PC>");

			foreach (var text in context.ToSerialize.Comments)
			{
				comments.Append($"<TXT>");
				comments.Append(text.TextString);
				comments.Append("|");
				comments.Append(ColorManager.GetACIFromColor(text.Color, false));
				comments.Append("|");
				comments.Append("1");
				comments.Append("|");
				comments.Append(text.InsertionPoint.X.ToString(CultureInfo.InvariantCulture));
				comments.Append("|");
				comments.Append(text.InsertionPoint.Y.ToString(CultureInfo.InvariantCulture));
				comments.Append("|");
				comments.Append(Math.Round(180 * text.Plane.AxisX.AngleInXY / Math.PI, 1).ToString(CultureInfo.InvariantCulture));
				comments.Append("|");
				comments.Append(text.Height.ToString(CultureInfo.InvariantCulture));
				comments.Append("|");
				comments.Append((0.5 * text.Height * text.TextString.Length + 0.25 * text.Height * (text.TextString.Length - 1)).ToString(CultureInfo.InvariantCulture));
				comments.Append("</TXT>");
			}

			comments.Append($"</PC>");

			string commentsText = comments.ToString();
			PartBlkDesc blkDesc = new PartBlkDesc();

			blkDesc.TypeElem = GPBLKCOMMENTXML;
			blkDesc.NBElems = Encoding.Default.GetByteCount(commentsText);

			MemoryStreamHelper.WriteStruct(destination, blkDesc);
			MemoryStreamHelper.WriteTextBytes(destination, commentsText);

		}
		#endregion
		#region Deserialize

		/// <summary>
		/// Returns null when the header is missing, when any count is zero or negative, or when the
		/// three tables would run past the end of a seekable stream. Tagged blocks are then read
		/// until ReadStruct gives no value or a block is unknown or too long; a later block of the
		/// same type replaces an earlier one. Corrupt indices found while building contours throw.
		/// </summary>
		public static PartGeometry DeserializePartGeometry(Stream source)
		{
			PartGeometry result = null;

			var blkHeader = MemoryStreamHelper.ReadStruct<PartBlkHeader>(source);

			if (!blkHeader.HasValue)
				return result;

			// A part with no points, elements or contours is treated as unreadable, not as empty.
			if (blkHeader.Value.NbCtrs <= 0 || blkHeader.Value.NBElems <= 0 || blkHeader.Value.NbPts <= 0)
				return result;

			// Counts are widened to long before multiplying so that large counts cannot overflow
			// int. For example, 1000 points, 500 elements and 50 contours need 16000 + 8000 + 1400
			// = 25400 bytes.
			if (!FitsInStream(source, (long)blkHeader.Value.NbPts * GPPTSIZE + (long)blkHeader.Value.NBElems * GPELEMSIZE + (long)blkHeader.Value.NbCtrs * GPCTRSIZE))
				return result;

			var Points = MemoryStreamHelper.ReadStructArray<PartPoint>(source, blkHeader.Value.NbPts);
			var Elements = MemoryStreamHelper.ReadStructArray<PartCtrElem>(source, blkHeader.Value.NBElems);
			var Contours = MemoryStreamHelper.ReadStructArray<PartCtrHeader>(source, blkHeader.Value.NbCtrs);

			GPChamferDesc[] Chamfers = null;
			string Functions = null;
			string Comments = null;

			var blkDesc = MemoryStreamHelper.ReadStruct<PartBlkDesc>(source);

			while (blkDesc.HasValue)
			{
				bool keepReading = false;

				// Chamfer blocks count 256-byte records, and text blocks count bytes; 3 chamfers
				// need 768 bytes.
				long blkSize = (long)blkDesc.Value.NBElems * (blkDesc.Value.TypeElem == GPCHAMFERSDESC ? GPCHAMFERDESCSIZE : 1);

				// A negative count, or a block longer than what is left of a seekable stream,
				// stops the scan and keeps the blocks already read.
				if (blkDesc.Value.NBElems < 0 || !FitsInStream(source, blkSize))
					break;

				switch (blkDesc.Value.TypeElem)
				{
					case GPBLKFNCALLXML:
						Functions = MemoryStreamHelper.ReadTextBytes(source, blkDesc.Value.NBElems);
						keepReading = true;
						break;
					case GPCHAMFERSDESC:
						Chamfers = MemoryStreamHelper.ReadStructArray<GPChamferDesc>(source, blkDesc.Value.NBElems);
						keepReading = true;
						break;
					case GPBLKCOMMENTXML:
						Comments = MemoryStreamHelper.ReadTextBytes(source, blkDesc.Value.NBElems);
						keepReading = true;
						break;
				}

				if (!keepReading)
					break;

				blkDesc = MemoryStreamHelper.ReadStruct<PartBlkDesc>(source);
			}

			var chamfDefins = DecodeChamfersDefinitions(ref Chamfers);
			var fnCalls = DecodeFunctionCalls(ref Functions);

			result = BuildPartGeometry(ref Contours, ref Elements, ref Points, ref chamfDefins, ref fnCalls);

			// Comments is null when there is no comment block.
			result.Comments = DecodeComments(ref Comments);

			// Has to run after BuildPartGeometry, because it looks for text contours among the
			// rebuilt contours and the calls attached to them.
			ConvertCallsToMarkingTexts(result);

			return result;
		}

		/// <summary>
		/// Negative sizes never fit. For a null or non-seekable stream the remaining length is
		/// unknown, so the check passes and the read itself has to cope with short data.
		/// </summary>
		private static bool FitsInStream(Stream source, long byteCount)
		{
			if (byteCount < 0)
				return false;

			if (source == null || !source.CanSeek)
				return true;

			return byteCount <= source.Length - source.Position;
		}

		/// <summary>
		/// Throws rather than letting an index from the blob reach outside the point table.
		/// </summary>
		private static void CheckPointIndex(int index, PartPoint[] Points)
		{
			if (index < 0 || index >= Points.Length)
				throw new Exception("Part blob corruption: Invalid contour element point index");
		}

		/// <summary>
		/// Rebuilds each contour in file order with a counter that starts at 1, matching the
		/// writer's numbering. Calls and chamfers are attached by that number, and each contour is
		/// added to the part unless it is a sub-contour. Sub-contours are then attached to their
		/// parents by CtrRef, and the cut order is rebuilt from OrdreCoupe.
		/// </summary>
		private static PartGeometry BuildPartGeometry(ref PartCtrHeader[] Contours, ref PartCtrElem[] Elements, ref PartPoint[] Points, ref List<Tuple<int, int, int, MChamferDefinition>> ChamfersDefinitions, ref List<Tuple<int, NCFunctionCall>> FunctionCalls)
		{
			PartGeometry result = new PartGeometry();

			// Tuple items from RebuildContour are: contour, 0-based parent index or -1, 0-based
			// cut position or -1, sub-contour flag, and first-curve chamfer-angle flag.
			List<Tuple<NCContour, int, int, bool, bool>> Sublist = new List<Tuple<NCContour, int, int, bool, bool>>();
			List<Tuple<NCContour, int, int, bool, bool>> ParentSorting = new List<Tuple<NCContour, int, int, bool, bool>>();

			int index = 0;
			// Only the first contour decoded as Internal becomes External, which relies on the
			// writer putting External first.
			bool isExternal = true;
			List<NCContour> allContours = new List<NCContour>();

			foreach (var contour in Contours)
			{
				index++;

				var element = RebuildContour(contour, ref Elements, ref Points);
				allContours.Add(element.Item1);

				if (isExternal && element.Item1.Type == ContourType.Internal)
				{
					element.Item1.Type = ContourType.External;
					isExternal = false;
				}

				if (FunctionCalls != null)
				{
					// Calls are matched on the contour number written as Item1. The contour keeps
					// the list only when it has at least one call.
					var filteredFns = FunctionCalls.Where(x => x.Item1 == index).Select(x => x.Item2).ToList();

					if (filteredFns.Count > 0)
						element.Item1.FunctionCalls = filteredFns;

					// A call with no stored length gets one when the contour passes within
					// Precision of the call's position; otherwise its value is left unchanged.
					foreach (var fn in filteredFns.Where(x => x.LengthFromContourStart <= 0))
					{
						double tmax = 0, tfn = 0;
						element.Item1.ClosestPointTo(fn.Position, out tmax);
						if (element.Item1.PointAt(tmax).DistanceTo(fn.Position) < Precision && element.Item1.GetLengthFromParam(tmax, ref tfn))
							fn.LengthFromContourStart = tfn;
					}

					var chmfEntAngle = filteredFns.Where(x => x.Event.FunctionName == "CHMFENTITYANGLES").ToList();

					foreach (var chm in chmfEntAngle)
					{
						var chmfAngles = new NCCHMFAngles()
						{
							StartB = (double)chm.Event.Parameters["STARTB"],
							StartC = (double)chm.Event.Parameters["STARTC"],
							EndB = (double)chm.Event.Parameters["ENDB"],
							EndC = (double)chm.Event.Parameters["ENDC"]
						};

						// The chamfer-angle call's length finds the curve it was written for. If
						// no contour element starts there, the call stays in the contour's list.
						var ent = element.Item1.GetElementStartingAt(chm.LengthFromContourStart) as INCContourElement;

						if (ent != null)
						{
							ent.CHMFAngles = chmfAngles;
							// filteredFns is the same list object assigned to FunctionCalls above,
							// so this removal also drops the call from the contour once its angles
							// are on the curve.
							filteredFns.Remove(chm);
						}
					}
				}

				if (ChamfersDefinitions != null)
				{
					var filteredChamfers = ChamfersDefinitions.Where(x => x.Item1 == index).ToList();

					if (filteredChamfers.Count > 0)
					{
						element.Item1.Chamfers = new List<MChamferDefinition>();

						foreach (var fChamf in filteredChamfers)
						{
							// Chamfer end points are not stored; they are taken from the start of
							// the first curve and the end of the last curve.
							if (fChamf.Item2 >= 0 && fChamf.Item3 >= 0 && element.Item1.CurveList.Count > fChamf.Item2 && element.Item1.CurveList.Count > fChamf.Item3)
							{
								fChamf.Item4.StartPoint = element.Item1.CurveList[fChamf.Item2].StartPoint.Clone() as Point3D;
								fChamf.Item4.EndPoint = element.Item1.CurveList[fChamf.Item3].EndPoint.Clone() as Point3D;
								element.Item1.Chamfers.Add(fChamf.Item4);
							}
						}
					}
				}

				if (element != null)
				{
					// Sub-contours are attached in a second pass, once allContours holds every
					// contour.
					if (element.Item4)
						Sublist.Add(element);
					else
						result.Add(element.Item1);

					// Any contour with a cut position is kept for rebuilding the cut order.
					if (element.Item3 >= 0)
						ParentSorting.Add(element);
				}
			}

			foreach (var sub in Sublist)
			{
				NCContour parent = null;

				// The parent index is the 0-based CtrRef; it indexes every contour read, in file
				// order, so sub-contours may also refer to other sub-contours.
				if (sub.Item2 >= 0 && sub.Item2 < allContours.Count)
					parent = allContours[sub.Item2];

				if ((parent == null) && (sub.Item2 >= 0))
					throw new Exception("Fragment parent contour not found!");

				// Lead-ins were stored relative to the parent's start position and are moved back
				// to absolute coordinates here.
				if (sub.Item1.Type == ContourType.LeadIn)
				{
					if (parent.StartPosition != null)
						sub.Item1.Translate(parent.StartPosition.X, parent.StartPosition.Y);

					parent.ForcedLeadIn = sub.Item1;
				}
				else if (sub.Item1.Type == ContourType.LeadOut)
					parent.ForcedLeadOut = sub.Item1;
				else if (sub.Item1.Type == ContourType.Protection && parent == null)
					result.Add(sub.Item1);
				else if (sub.Item1.Type == ContourType.Protection)
					throw new NotImplementedException("Protection contour not implemented");
				else
				{
					// Anything else becomes a fragment. A parent stored as uncut is marked cut
					// when any of its fragments is cut.
					if (parent.Fragments == null)
						parent.Fragments = new List<NCContour>();

					parent.Fragments.Add(sub.Item1);

					if (!parent.IsCutted && sub.Item1.IsCutted)
						parent.IsCutted = sub.Item1.IsCutted;

					// Chamfer parents are written with OrdreCoupe -1, so this is the only way they
					// get back into OrderedContours.
					if (parent.IsChamfer)
					{
						if (result.OrderedContours == null)
						{
							result.OrderedContours = new List<NCContour>();
							result.OrderedContours.Add(parent);
						}
						else if (!result.OrderedContours.Contains(parent))
							result.OrderedContours.Add(parent);
					}
				}
			}

			// Ordered contours are rebuilt from the stored cut positions, keeping only top-level
			// contours (no parent reference) with a position >= 0; chamfer parents collected in
			// the loop above are kept after them.
			if (ParentSorting.Count > 0)
			{
				var chamferParents = result.OrderedContours;
				result.OrderedContours = ParentSorting.Where(x => x.Item2 < 0 && !(x.Item3 < 0)).OrderBy(x => x.Item3).Select(x => x.Item1).ToList();
				// Contains is checked against the new list, so a chamfer parent that also has a
				// cut position is not listed twice.
				if (chamferParents != null)
					result.OrderedContours.AddRange(chamferParents.Where(x => !result.OrderedContours.Contains(x)).ToList());
			}
			return result;
		}

		/// <summary>
		/// Checks the header's element range and start point index against the tables, rebuilds one
		/// curve per element, then decodes color, quality, cut position, flags and parent reference
		/// from the header. A bad index or an unknown element type throws, while a negative
		/// IDXStartPt only means there is no start position.
		/// </summary>
		private static Tuple<NCContour, int, int, bool, bool> RebuildContour(PartCtrHeader ctrHeader, ref PartCtrElem[] Elements, ref PartPoint[] Points)
		{
			if (ctrHeader.IDXStartElem < 0 || ctrHeader.IDXStartElem >= Elements.Length)
				throw new Exception("Part blob corruption: Invalid contour first element index");

			if ((long)ctrHeader.IDXStartElem + ctrHeader.NBElems > Elements.Length)
				throw new Exception("Part blob corruption: Invalid contour element index");

			if (ctrHeader.IDXStartPt >= Points.Length)
				throw new Exception("Part blob corruption: Invalid contour first point index");

			List<ICurve> entities = new List<ICurve>();
			INCTrajectory lastEntity = null;

			for (int i = ctrHeader.IDXStartElem; i < ctrHeader.IDXStartElem + ctrHeader.NBElems; i++)
			{
				var ctrelem = Elements[i];

				byte quality = 0;
				bool cutted = true;
				var attribute = TrajectoryAttribute.None;

				// Loop attributes are compared by equality, not as flags. Three marked elements in
				// a row after an ordinary one read back as LoopStart, LoopMiddle and LoopEnd, and
				// each keeps quality 0 and stays cut.
				if (ctrelem.Quality == GPBLKFNCALLXML)
				{
					if (lastEntity == null || (lastEntity.Attribute != TrajectoryAttribute.LoopStart &&
						lastEntity.Attribute != TrajectoryAttribute.LoopEnd &&
						lastEntity.Attribute != TrajectoryAttribute.LoopMiddle))
					{
						attribute = TrajectoryAttribute.LoopStart;
					}
					else if (lastEntity != null && lastEntity.Attribute == TrajectoryAttribute.LoopStart)
					{
						attribute = TrajectoryAttribute.LoopMiddle;
					}
					else if (lastEntity != null && lastEntity.Attribute == TrajectoryAttribute.LoopMiddle)
					{
						attribute = TrajectoryAttribute.LoopEnd;
					}
				}
				else if (ctrelem.Quality < 0)
				{
					quality = (byte)Math.Abs(ctrelem.Quality);
					cutted = false;
				}
				else
					quality = (byte)ctrelem.Quality;

				// Full circle: the radius is the distance from the center to the stored point, and
				// the circle spans 0 to 2π.
				if (ctrelem.TypeCtr == 2)
				{
					CheckPointIndex(ctrelem.IDXCenter, Points);
					CheckPointIndex(ctrelem.IDXPt1, Points);

					var center = Points[ctrelem.IDXCenter];
					var firstPoint = Points[ctrelem.IDXPt1];

					var arc = new NCArc(center.X, center.Y, Math.Sqrt((firstPoint.X - center.X) * (firstPoint.X - center.X) + (firstPoint.Y - center.Y) * (firstPoint.Y - center.Y)), 0, 2 * Math.PI);

					entities.Add(arc);
				}
				else if (ctrelem.TypeCtr == 1)
				{
					CheckPointIndex(ctrelem.IDXPt1, Points);
					CheckPointIndex(ctrelem.IDXPt2, Points);

					var segment = new NCSegment(Points[ctrelem.IDXPt1].X, Points[ctrelem.IDXPt1].Y, Points[ctrelem.IDXPt2].X, Points[ctrelem.IDXPt2].Y);

					entities.Add(segment);
				}
				else if (ctrelem.TypeCtr == 0x20)
				{
					CheckPointIndex(ctrelem.IDXCenter, Points);
					CheckPointIndex(ctrelem.IDXPt1, Points);
					CheckPointIndex(ctrelem.IDXPt2, Points);

					var center = Points[ctrelem.IDXCenter];
					var firstP = Points[ctrelem.IDXPt1];
					var lastP = Points[ctrelem.IDXPt2];

					var arc = RebuildArc(ref center, ref lastP, ref firstP);

					entities.Add(arc);
				}
				else if (ctrelem.TypeCtr == 0x21)
				{
					CheckPointIndex(ctrelem.IDXCenter, Points);
					CheckPointIndex(ctrelem.IDXPt1, Points);
					CheckPointIndex(ctrelem.IDXPt2, Points);

					var center = Points[ctrelem.IDXCenter];
					var firstP = Points[ctrelem.IDXPt1];
					var lastP = Points[ctrelem.IDXPt2];

					var arc = RebuildArc(ref center, ref firstP, ref lastP);

					entities.Add(arc);
				}
				else
					throw new Exception("Invalid contour element type");

				// The quality, loop attribute and cut flag are applied to the curve just built.
				lastEntity = entities.LastOrDefault() as INCTrajectory;
				lastEntity.Quality = quality;
				lastEntity.Attribute = attribute;
				lastEntity.IsCutted = cutted;
			}

			var ctr = new NCContour(entities);

			// The type comes from the raw color index, before codes of 32000 and above are turned
			// back into style colors; the geometry-kind bits below may override it.
			ctr.Type = ContourTypeFromColorIndex(ctrHeader.Color);
			ctr.ColorMethod = colorMethodType.byEntity;
			// For example, 32016 becomes the color of drawing style 16; any other value is used as
			// a color index directly.
			ctr.Color = ColorManager.GetColorFromACI(ctrHeader.Color >= 32000 ? IxreZa.IxreZa.DefaultSettings.DrawingStyles[ctrHeader.Color - 32000].ACADColorIndex : ctrHeader.Color);

			var quality2 = Convert.ToByte(0);

			ctr.IsCutted = true;

			// Negative quality means not cut, and values above 5 become 255; for example, 3 stays
			// 3 and 7 becomes 255.
			if (ctrHeader.Quality < 0)
				ctr.IsCutted = false;
			else if (ctrHeader.Quality > 5)
				quality2 = 255;
			else
				quality2 = Convert.ToByte(ctrHeader.Quality);

			ctr.Quality = quality2;

			int orderedCutPosition = -1;

			// OrdreCoupe is 1-based in the blob; 0 or a negative value means no cut position.
			if (ctrHeader.OrdreCoupe > 0)
				orderedCutPosition = ctrHeader.OrdreCoupe - 1;

			if ((ctrHeader.Parameters & 0x20) == 0x20)
				ctr.ReverseCut = true;
			else
				ctr.ReverseCut = false;

			if ((ctrHeader.Parameters & 128) == 128)
				ctr.HoleCutState = HoleCutType.NoCut;

			if ((ctrHeader.Parameters & 256) == 256)
				ctr.HoleCutState = HoleCutType.Force;

			ctr.ToolCompensation = ToolCorrection.tcUndefined;

			// Both low bits set (3) is tested first, because 3 also passes the 1 and 2 tests.
			if ((ctrHeader.Parameters & 3) == 3)
				ctr.ToolCompensation = ToolCorrection.tcLeft;
			else if ((ctrHeader.Parameters & 1) == 1)
				ctr.ToolCompensation = ToolCorrection.tcRight;
			else if ((ctrHeader.Parameters & 2) == 2)
				ctr.ToolCompensation = ToolCorrection.tcNone;

			bool chmfEntAngle = false;

			if ((ctrHeader.Parameters & 0x40) == 0x40)
				chmfEntAngle = true;

			bool subContour = false;

			// Kinds 4, 8, 12 and 16 all mark a sub-contour, and 8, 12 and 16 also set its type.
			// For example, Parameters 43 = 32 + 8 + 3 gives a reversed lead-in with left
			// compensation.
			switch (ctrHeader.Parameters & 0x1C)
			{
				case 4:
					subContour = true;
					break;
				case 8:
					subContour = true;
					ctr.Type = ContourType.LeadIn;
					break;
				case 12:
					subContour = true;
					ctr.Type = ContourType.LeadOut;
					break;
				case 16:
					subContour = true;
					ctr.Type = ContourType.Protection;
					break;
			}

			int parentContourCopy = -1;

			// The 1-based parent number becomes a 0-based index into the rebuilt contour list, so
			// 1 gives 0.
			if (ctrHeader.CtrRef > 0)
				parentContourCopy = ctrHeader.CtrRef - 1;

			if (ctrHeader.IDXStartPt >= 0 && ctrHeader.IDXStartPt < Points.Length)
				ctr.StartPosition = new Point3D(Points[ctrHeader.IDXStartPt].X, Points[ctrHeader.IDXStartPt].Y);

			return new Tuple<NCContour, int, int, bool, bool>(ctr, parentContourCopy, orderedCutPosition, subContour, chmfEntAngle);
		}


		/// <summary>
		/// Maps a stored color index to a contour type: first a fixed set of indices, then the
		/// 32000-based style codes written by PrepareContourSerialization. Any other value gives
		/// ContourType.None.
		/// </summary>
		private static ContourType ContourTypeFromColorIndex(int ColorIndex)
		{
			ContourType type = ContourType.None;

			switch (ColorIndex)
			{
				case 93:
				case 98:
					type = ContourType.Internal;
					break;
				case 40:
					type = ContourType.LeadIn;
					break;
				case 7:
					type = ContourType.LeadOut;
					break;
				case 1:
					type = ContourType.Marking;
					break;
				case 4:
					type = ContourType.OpenOpen;
					break;
				case 240:
					type = ContourType.Evt600;
					break;
				case 242:
					type = ContourType.Evt610;
					break;
				case 244:
					type = ContourType.MarkingAera;
					break;
				default:
					if (ColorIndex == 32015)
						type = ContourType.Milling;
					else if (ColorIndex == 32016)
						type = ContourType.Bending;
					else if (ColorIndex == 32020)
						type = ContourType.Welding;
					else if (ColorIndex == 32021)
						type = ContourType.Bevel;
					else if (ColorIndex == 32008)
						type = ContourType.Protection;
					else if (ColorIndex == 32009)
						type = ContourType.SheetContour;
					else if (ColorIndex == 32010)
						type = ContourType.Offset;
					break;
			}

			return type;
		}

		/// <summary>
		/// Angles come from each point's offset to the center: atan(vy/vx), plus π when vx is
		/// negative, or ±π/2 when |vx| is within Precision. If the end angle is below the start
		/// angle, the start is lowered by 2π so the arc runs counterclockwise. The radius uses the
		/// start point only. For example, center (0,0), start (0,1) and end (1,0) give π/2 and 0,
		/// so the start becomes -3π/2 and the arc sweeps 3π/2.
		/// </summary>
		private static NCArc RebuildArc(ref PartPoint center, ref PartPoint start, ref PartPoint end)
		{
			double vx = 0;
			double vy = 0;
			double angleStart = 0;
			double angleEnd = 0;

			vx = start.X - center.X;
			vy = start.Y - center.Y;

			double r = Math.Sqrt(vx * vx + vy * vy);

			if (Math.Abs(vx) > (Precision))
			{
				angleStart = Math.Atan(vy / vx);
				if (vx < 0) angleStart += Math.PI;
			}
			else
			{
				if (vy > 0) angleStart = Math.PI / 2;
				else angleStart = -Math.PI / 2;
			}

			vx = end.X - center.X;
			vy = end.Y - center.Y;

			if (Math.Abs(vx) > (Precision))
			{
				angleEnd = Math.Atan(vy / vx);

				if (vx < 0)
					angleEnd += Math.PI;
			}
			else
			{
				if (vy > 0)
					angleEnd = Math.PI / 2;
				else
					angleEnd = -Math.PI / 2;
			}

			if (angleEnd < angleStart)
				angleStart -= 2 * Math.PI;

			return new NCArc(center.X, center.Y, r, angleStart, angleEnd);
		}

		/// <summary>
		/// Copies each record back into an MChamferDefinition field by field. Returns null when
		/// there are no records.
		/// </summary>
		private static List<Tuple<int, int, int, MChamferDefinition>> DecodeChamfersDefinitions(ref GPChamferDesc[] Chamfers)
		{
			if (Chamfers == null || Chamfers.Length == 0)
				return null;

			List<Tuple<int, int, int, MChamferDefinition>> result = new List<Tuple<int, int, int, MChamferDefinition>>();

			foreach (var chamf in Chamfers)
			{
				MChamferDefinition def = new MChamferDefinition();

				def.UpCut.StartAngle = chamf.STUPAngle;
				def.UpCut.StartHeight = chamf.STUPHeight;
				def.UpCut.StartAzimuth = chamf.STUPCAngle;
				def.UpCut.StartLIOAngle = chamf.STUPLeadInOutAngle;
				def.UpCut.StartLIOLength = chamf.STUPLeadInOutLenght;
				def.UpCut.StartLIODeltaLength = chamf.STUPLeadInOutDeltaLenght;

				def.UpCut.EndAngle = chamf.ENDUPAngle;
				def.UpCut.EndHeight = chamf.ENDUPHeight;
				def.UpCut.EndAzimuth = chamf.ENDUPCAngle;
				def.UpCut.EndLIOAngle = chamf.ENDUPLeadInOutAngle;
				def.UpCut.EndLIOLength = chamf.ENDUPLeadInOutLenght;
				def.UpCut.EndLIODeltaLength = chamf.ENDUPLeadInOutDeltaLength;

				def.DownCut.StartAngle = chamf.STDOWNAngle;
				def.DownCut.StartHeight = chamf.STDOWNHeight;
				def.DownCut.StartAzimuth = chamf.STDOWNCAngle;
				def.DownCut.StartLIOAngle = chamf.STDOWNLeadInOutAngle;
				def.DownCut.StartLIOLength = chamf.STDOWNLeadInOutLenght;
				def.DownCut.StartLIODeltaLength = chamf.STDOWNLeadInOutDeltaLenght;

				def.DownCut.EndAngle = chamf.ENDDOWNAngle;
				def.DownCut.EndHeight = chamf.ENDDOWNHeight;
				def.DownCut.EndAzimuth = chamf.ENDDOWNCAngle;
				def.DownCut.EndLIOAngle = chamf.ENDDOWNLeadInOutAngle;
				def.DownCut.EndLIOLength = chamf.ENDDOWNLeadInOutLenght;
				def.DownCut.EndLIODeltaLength = chamf.ENDDOWNLeadInOutDeltaLength;

				def.DownCut.StartLIOAngle = chamf.STDOWNLeadInOutAngle;
				def.DownCut.StartLIOLength = chamf.STDOWNLeadInOutLenght;
				def.DownCut.StartLIODeltaLength = chamf.STDOWNLeadInOutDeltaLenght;

				def.DownCut.EndLIOAngle = chamf.ENDDOWNLeadInOutAngle;
				def.DownCut.EndLIOLength = chamf.ENDDOWNLeadInOutLenght;
				def.DownCut.EndLIODeltaLength = chamf.ENDDOWNLeadInOutDeltaLength;

				if ((chamf.Flags & 1) == 1)
					def.Attributes = ChamferAttribute.MergeAdjacent;
				else
					def.Attributes = ChamferAttribute.None;

				// Entity indices are written 1-based (0 means no match was found), so they are
				// shifted to 0-based here; an unmatched index becomes -1 and the chamfer is later
				// dropped by the CurveList bounds check.
				var mChamf = new Tuple<int, int, int, MChamferDefinition>(chamf.IDXCtrOriginal, chamf.IDXStartEnt - 1, chamf.IDXEndEnt - 1, def);

				result.Add(mChamf);
			}

			return result;
		}

		/// <summary>
		/// Parses the block written by SerializeFunctionCalls in two passes. &lt;F&gt; definitions
		/// give each function's parameter names and types, where N is numeric and anything else is
		/// a string. Each &lt;C&gt; entry is then split on '|' and its values are assigned in
		/// definition order. Calls to an undefined function are skipped. A call with only contour,
		/// name and position gets length -1 and no parameters. Numbers are parsed in invariant
		/// culture.
		/// </summary>
		private static List<Tuple<int, NCFunctionCall>> DecodeFunctionCalls(ref string xmlFnCalls)
		{
			if (string.IsNullOrEmpty(xmlFnCalls))
				return null;

			List<string> fn1 = new List<string>();
			List<string> fn2 = new List<string>();

			List<Tuple<int, NCFunctionCall>> result = null;

			double defaultNumber = 0.0;
			string defaultString = "";

			Dictionary<string, NCEvent> defins = new Dictionary<string, NCEvent>();

			string pattern1 = "<F>(.*?)<\\/F>";

			// The non-greedy pattern takes each <F>...</F> pair separately. The one capture group
			// holds the inner text, which is added only when it is not empty.
			foreach (Match match in Regex.Matches(xmlFnCalls, pattern1))
			{
				for (int i = 1; i < match.Groups.Count; i++)
				{
					if (!string.IsNullOrEmpty(match.Groups[i].Value))
						fn1.Add(match.Groups[i].Value);
				}
			}

			foreach (var def in fn1)
			{
				var clefs = def.Split('|');

				if (clefs.Length == 0 || string.IsNullOrEmpty(clefs[0]))
					continue;

				var fn = new NCEvent(clefs[0]);

				// Fields after the name come in type/name pairs, and a trailing unpaired field is
				// ignored. For example, PRINT_TEXT|S|LABEL|N|ANGLE gives LABEL as a string and
				// ANGLE as a number.
				for (int i = 1; i < clefs.Length - 1; i += 2)
				{
					var typ = clefs[i];
					var key = clefs[i + 1];

					if (typ == "N")
						fn.Parameters.Add(key, defaultNumber);
					else
						fn.Parameters.Add(key, defaultString);
				}

				// When a name is defined more than once, the first definition wins.
				if (!defins.ContainsKey(fn.FunctionName))
					defins.Add(fn.FunctionName, fn);
			}

			string pattern2 = "<C>(.*?)<\\/C>";

			foreach (Match match in Regex.Matches(xmlFnCalls, pattern2))
			{
				for (int i = 1; i < match.Groups.Count; i++)
				{
					if (!string.IsNullOrEmpty(match.Groups[i].Value))
						fn2.Add(match.Groups[i].Value);
				}
			}

			foreach (var def in fn2)
			{
				var clefs = def.Split('|');

				if (clefs.Length <= 3 || string.IsNullOrEmpty(clefs[0]))
					continue;

				if (result == null)
					result = new List<Tuple<int, NCFunctionCall>>();

				if (defins.ContainsKey(clefs[1]))
				{
					var fn = new NCFunctionCall();

					// A new event is built under the same name, because the definition's
					// parameters are only typed defaults (0.0 or an empty string).
					fn.Event = new NCEvent(defins[clefs[1]].FunctionName);
					fn.Position = new Point3D(double.Parse(clefs[2], NumberStyles.Any, CultureInfo.InvariantCulture), double.Parse(clefs[3], NumberStyles.Any, CultureInfo.InvariantCulture));

					if (clefs.Length > 4)
					{
						fn.LengthFromContourStart = double.Parse(clefs[4], NumberStyles.Any, CultureInfo.InvariantCulture);

						int idx = 5;

						// Values are matched to definition keys by position, starting at field 5.
						// If the call has fewer values, the remaining parameters are left out.
						foreach (var val in defins[clefs[1]].Parameters)
						{
							if (clefs.Length <= idx)
								break;

							if (val.Value is double)
								fn.Event.Parameters.Add(val.Key, double.Parse(clefs[idx], NumberStyles.Any, CultureInfo.InvariantCulture));
							else
								fn.Event.Parameters.Add(val.Key, clefs[idx]);

							idx++;
						}
					}
					else
						fn.LengthFromContourStart = -1.0;

					// int.Parse throws when the first field is not an integer.
					var callObj = new Tuple<int, NCFunctionCall>(int.Parse(clefs[0]), fn);

					result.Add(callObj);
				}
			}

			return result;
		}

		/// <summary>
		/// Extracts each &lt;TXT&gt; entry and splits it on '|', skipping entries with fewer than 8
		/// fields. Fields 0, 1, 3, 4, 5 and 6 give text, color index, X, Y, angle in degrees and
		/// height; fields 2 and 7 are not read. Returns null when there is no comment block.
		/// </summary>
		private static List<Text> DecodeComments(ref string xmlComments)
		{
			if (string.IsNullOrEmpty(xmlComments))
				return null;

			List<string> com = new List<string>();

			string pattern = "<TXT>(.*?)<\\/TXT>";

			foreach (Match match in Regex.Matches(xmlComments, pattern))
			{
				for (int i = 1; i < match.Groups.Count; i++)
				{
					if (!string.IsNullOrEmpty(match.Groups[i].Value))
						com.Add(match.Groups[i].Value);
				}
			}

			List<Text> result = new List<Text>();

			foreach (var comment in com)
			{
				var clefs = comment.Split('|');

				if (clefs.Length < 8)
					continue;

				Text txt = new Text(double.Parse(clefs[3], NumberStyles.Any, CultureInfo.InvariantCulture), double.Parse(clefs[4], NumberStyles.Any, CultureInfo.InvariantCulture), clefs[0], double.Parse(clefs[6], NumberStyles.Any, CultureInfo.InvariantCulture));

				txt.Rotate(double.Parse(clefs[5], NumberStyles.Any, CultureInfo.InvariantCulture) * Math.PI / 180, Vector3D.AxisZ, txt.Plane.Origin);

				txt.ColorMethod = colorMethodType.byEntity;
				txt.Color = ColorManager.GetColorFromACI(int.Parse(clefs[1]));

				result.Add(txt);
			}

			return result;
		}

		/// <summary>
		/// Where the line through the insertion point along the text direction crosses y = 0, so
		/// texts on the same line get the same value. Returns 0 for nearly horizontal text. For
		/// example, direction (1,1) at point (3,2) gives 3 - 2 = 1.
		/// </summary>
		private static double ParallelGroupXCriteria(Text text)
		{
			if (Math.Abs(text.Plane.AxisX.Y) < 0.0001)
				return 0;

			return text.InsertionPoint.X - text.InsertionPoint.Y * text.Plane.AxisX.X / text.Plane.AxisX.Y;
		}

		/// <summary>
		/// Where that line crosses x = 0; returns 0 for nearly vertical text. For example,
		/// direction (1,1) at point (3,2) gives 2 - 3 = -1.
		/// </summary>
		private static double ParallelGroupYCriteria(Text text)
		{
			if (Math.Abs(text.Plane.AxisX.X) < 0.0001)
				return 0;

			return text.InsertionPoint.Y - text.InsertionPoint.X * text.Plane.AxisX.Y / text.Plane.AxisX.X;
		}

		/// <summary>
		/// Turns each Evt600 contour that holds exactly one PRINT_TEXT call back into a text and
		/// removes the contour from the part. Texts with MARKONOFF 0 become simple texts. The
		/// others are grouped into runs that become one multi-line text when they share an angle,
		/// and separate simple texts otherwise. AlphaNumSimple is replaced outright, while
		/// multi-line texts are added to the existing AlphaNumMulti list.
		/// </summary>
		private static void ConvertCallsToMarkingTexts(PartGeometry partGeometry)
		{
			// The matches are copied to a list first, so removing contours inside the loop does
			// not disturb the enumeration.
			var callContours = partGeometry.Contours.Where(x => x.Type == ContourType.Evt600 && x.FunctionCalls != null && x.FunctionCalls.Count == 1 && x.FunctionCalls[0].Event.FunctionName == "PRINT_TEXT").ToList();

			List<List<NCText>> outColorGroups = new List<List<NCText>>();
			List<NCText> AlphaNumSimple = new List<NCText>();
			// Every rebuilt text gets the color of drawing style 3, whatever the contour's color
			// was.
			var color = ColorManager.GetColorFromACI(IxreZa.IxreZa.DefaultSettings.DrawingStyles[3].ACADColorIndex);

			foreach (var ctrText in callContours)
			{
				partGeometry.Remove(ctrText);

				var text = new NCText((double)ctrText.FunctionCalls[0].Event.Parameters["X"], (double)ctrText.FunctionCalls[0].Event.Parameters["Y"], (string)ctrText.FunctionCalls[0].Event.Parameters["LABEL"], (double)ctrText.FunctionCalls[0].Event.Parameters["TEXTHEIGHT"]);

				text.Quality = ctrText.Quality;

				// A text written with quality -1 reads back as not cut, so IsDone round-trips
				// through IsCutted.
				text.IsDone = ctrText.IsCutted;

				text.Rotate((double)ctrText.FunctionCalls[0].Event.Parameters["ANGLE"] * Math.PI / 180, Vector3D.AxisZ, text.InsertionPoint);
				text.ColorMethod = colorMethodType.byEntity;
				text.Color = color;

				if ((double)ctrText.FunctionCalls[0].Event.Parameters["MARKONOFF"] > 0)
				{
					// MARKONOFF 1 starts the lines of a new multi-line text; 2 and 3 continue it.
					if ((double)ctrText.FunctionCalls[0].Event.Parameters["MARKONOFF"] == 1 || outColorGroups.Count == 0)
						outColorGroups.Add(new List<NCText>());
					outColorGroups.Last().Add(text);
				}
				else
					AlphaNumSimple.Add(text);
			}

			foreach (var outColors in outColorGroups)
			{
				if (outColors.Count > 1)
				{
					// Angles are compared exactly with Distinct. Lines with different angles
					// cannot form one rotated block, so they stay separate simple texts.
					var distinctAngles = outColors.Select(x => x.Plane.AxisX.AngleInXY).Distinct().Count();
					if (distinctAngles > 1)
					{
						foreach (var txt in outColors)
							AlphaNumSimple.Add(txt);
					}
					else
					{
						var first = outColors.First();

						var angle = first.Plane.AxisX.AngleInXY;

						IEnumerable<Text> orderedText = null;

						// Lines are sorted by the axis intercept that changes with their offset:
						// the Y intercept when the direction is more than 0.1 rad from vertical,
						// the X intercept otherwise. For example, text at angle 0 sorts by
						// descending Y, so the highest line comes first.
						if (Math.Abs(angle) > Math.PI / 2 + 0.1)
							orderedText = outColors.OrderBy(x => ParallelGroupYCriteria(x));
						else if (Math.Abs(angle) < Math.PI / 2 - 0.1)
							orderedText = outColors.OrderByDescending(x => ParallelGroupYCriteria(x));
						else if (angle > 0)
							orderedText = outColors.OrderBy(x => ParallelGroupXCriteria(x));
						else
							orderedText = outColors.OrderByDescending(x => ParallelGroupXCriteria(x));

						// Spacing is the distance from the first to the last line divided by the gap
						// count, e.g. 3 lines 20 apart end to end give 10.
						var lineHeight = orderedText.First().InsertionPoint.DistanceTo(orderedText.Last().InsertionPoint) / (outColors.Count - 1);

						string textString = "";
						bool isFirst = true;
						int maxLength = int.MinValue;

						foreach (var orderedTxt in orderedText)
						{
							if (isFirst)
							{
								textString = orderedTxt.TextString;
								isFirst = false;
							}
							else
							{
								textString = textString + "\n" + orderedTxt.TextString;
							}

							if (orderedTxt.TextString.Length > maxLength)
								maxLength = orderedTxt.TextString.Length;
						}

						// The width is 1.2 times the longest line's character count times the
						// height; lines of 4 and 6 characters at height 5 give 36.
						var multiTxt = new NCMultilineText(orderedText.First().InsertionPoint, textString, 1.2 * maxLength * first.Height, first.Height, lineHeight);
						// The block is built at the first line's insertion point and then rotated
						// by the shared angle about that point.
						multiTxt.Rotate(angle, Vector3D.AxisZ, multiTxt.InsertionPoint);

						multiTxt.Quality = first.Quality;
						multiTxt.IsDone = first.IsDone;

						partGeometry.AlphaNumMulti.Add(multiTxt);
					}
				}
				else
				{
					// A run of a single line stays a simple text.
					foreach (var txt in outColors)
						AlphaNumSimple.Add(txt);
				}
			}

			partGeometry.AlphaNumSimple = AlphaNumSimple;
		}
		#endregion
	}
}
