/*
 * Turns an unfolded sheet drawing held in a Model into an annotated drawing file. UnfoldToPROfirst
 * is the entry point and runs the private steps in order, each behind its own setting: bounding
 * rectangle and overall dimensions, folding-line labels and marks from a text file, circle and arc
 * dimensions, a title block, an optional imported block of views with dimensions from a second
 * text file, layer cleanup, then export. The steps share static state: the current model, the
 * folding lines found, the text height and decimals, and a dimension style built once at type init
 * from settings. Separate public helpers rebuild curves: fitting vertex chains with lines, arcs
 * and circles, and removing duplicate or overlapping lines and arcs.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using UnfoldFileProcessing.CADSettings;
using UnfoldFileProcessing.Dimensions;
using UnfoldFileProcessing.FileIO.Writers;
using UnfoldFileProcessing.Tools;
using UnfoldSettings;
using IxreZa;
using Environment = devDept.Eyeshot.Environment;
using LineType = devDept.Eyeshot.LineType;
using System.Globalization;
using UnfoldFileProcessing.Texts.Informations;


#region Definitions
namespace UnfoldFileProcessing
{
	public static class UnfoldFileProcessingClass
	{
		/// <summary>
		/// Tag written into EntityData of the bounding-box dimensions; their layer is set
		/// separately, and DrawCirclesAndArcsInfos writes the same text from its own local string.
		/// </summary>
		private const string DimensionLayerName = "AutoDimension";

		/// <summary>
		/// Orientation tags matched against the eighth comma-separated field of each measurement
		/// line in Draw4vDimensions, after its double quotes are trimmed.
		/// </summary>
		private static class DimensionTypes
		{
			public const string Horizontal = "HORZ";
			public const string Vertical = "VERT";
			public const string Parallel = "PARALLEL";
		}

		/// <summary>
		/// Text height for folding labels, circle dimension placement and the title block;
		/// DrawBoundingBox overwrites it with the dimension style's text size, so the default 6
		/// holds only when that step returns early.
		/// </summary>
		private static double textHeight = 6;
		/// <summary>
		/// Copied once when the type initializes, so later changes to the user setting are not
		/// seen; used for degenerate-length, near-vertical and same-radius tests.
		/// </summary>
		private static double tolerance = UnfoldSettings.UserMode._dTolerance;
		/// <summary>
		/// Decimal places for dimension text and bend radius labels, read from settings at the
		/// start of each UnfoldToPROfirst call; it is floored before use as a rounding count.
		/// </summary>
		private static double nbDecimal = 0;
		/// <summary>
		/// Filled by SearchFoldingLine in model order and consumed by DecorateAllFoldingLines,
		/// which pairs the i-th entry with the i-th line of the fold file; reset at each
		/// UnfoldToPROfirst call.
		/// </summary>
		private static List<Line> foldingLines = new List<Line>();
		/// <summary>
		/// When true, the styled rectangle, folding lines and fold marks are moved to a layer named
		/// after their drawing style, created if missing; set in the static constructor.
		/// </summary>
		private static bool MatchPFLayer = false;

		/// <summary>
		/// Named dash patterns; only their names are put on entities, chosen by a drawing style's
		/// LinePatternIndex from 3 to 6.
		/// </summary>
		private static LineType LP_BigStipples = new LineType("BigStipples", new float[] { 0, 4, 0, -4 });
		private static LineType LP_SmallStipples = new LineType("SmallStipples", new float[] { 0, 2, 0, -2 });
		private static LineType LP_OneBigOneSmallStipples = new LineType("OneBigOneSmallStipples", new float[] { 0, 4, -3, 2, -3 });
		private static LineType LP_OneBigTwoSmallStipples = new LineType("OneBigTwoSmallStipples", new float[] { 4, -3, 2, -3, 2, -3 });

		private static IxreZa.IxreZa _PROFIRSTSettings = null;
		/// <summary>
		/// Built on first access: the default settings are reinitialized for the version parsed
		/// from the current version string, then cached. PreselectionsPF's initializer is the first
		/// caller, during type init; static initializers run in text order, so _PROFIRSTSettings is
		/// already null when that happens.
		/// </summary>
		public static IxreZa.IxreZa PROFIRSTSettings
		{
			get
			{
				if (_PROFIRSTSettings == null)
				{
					string version = IxreZa.IxreZa.DefaultSettings.CurrentPFVersion;
					// The int cast truncates the parsed value, so only its whole part selects the
					// settings.
					int profirstVersion = (int)CustomConverters.StringToDouble(version);
					IxreZa.IxreZa.InitDefaultSettings(profirstVersion);
					_PROFIRSTSettings = IxreZa.IxreZa.DefaultSettings;
				}

				return _PROFIRSTSettings;
			}
		}

		/// <summary>
		/// One entry per drawing style, filled in the static constructor: name, color index, dash
		/// pattern (null for solid) and line weight.
		/// </summary>
		public static List<Tuple<string, int, LineType, float>> PreselectionTupleList = new List<Tuple<string, int, LineType, float>>();

		/// <summary>
		/// Drawing styles from settings, read later by fixed position: index 1 for the bounding
		/// rectangle, 3 for fold marks and 16 for folding lines. DrawBoundingBox checks the count
		/// first; DecorateLine indexes 3 and 16 without a check, so the list must reach index 16
		/// when folds are decorated.
		/// </summary>
		private static List<DrawingStyle> PreselectionsPF = PROFIRSTSettings.DrawingStyles;

		/// <summary>
		/// Shared dimension style: built in the static constructor, rescaled by UnfoldToPROfirst
		/// from the drawing size, and used by the overall dimensions, fold labels, view offset and
		/// measurement dimensions.
		/// </summary>
		private static PFDimStyle dimStyle = null;

		/// <summary>
		/// Model of the current UnfoldToPROfirst call. It is kept after the call returns so
		/// ReleaseResources can hand it to the reader's exit handler.
		/// </summary>
		private static Model newModel = null;

		#region Methods
		/// <summary>
		/// Sets the color manager on PFDimStyle before the first instance is created and refreshed,
		/// then maps each drawing style to a tuple. Pattern index 1 and any unknown value give
		/// weight 1.5 solid, 2 gives weight 1 solid, and 3 to 6 give weight 1 with a dash pattern;
		/// DrawBoundingBox and DecorateLine repeat this mapping.
		/// </summary>
		static UnfoldFileProcessingClass()
		{
			PFDimStyle.colorMgr = LineTypesManager._colorMgr;
			dimStyle = new PFDimStyle();
			dimStyle.RefreshSettings();

			foreach (var item in PreselectionsPF)
			{
				float weight = 1.0f;
				string s = item.Name;
				int color = item.ACADColorIndex;
				LineType line = null;
				switch (item.LinePatternIndex)
				{
					case 1:
					default:
						weight = 1.5f;
						line = null;
						break;
					case 2:
						weight = 1f;
						line = null;
						break;
					case 3:
						weight = 1f;
						line = LP_BigStipples;
						break;
					case 4:
						weight = 1f;
						line = LP_SmallStipples;
						break;
					case 5:
						weight = 1f;
						line = LP_OneBigOneSmallStipples;
						break;
					case 6:
						weight = 1f;
						line = LP_OneBigTwoSmallStipples;
						break;
				}

				PreselectionTupleList.Add(new Tuple<string, int, LineType, float>(s, color, line, weight));

				// The layer-save setting is read again for each style, so only its value counts.
				// Any trimmed value other than "0" turns layer matching on, and with no drawing
				// styles the flag stays false.
				string laySave = PROFIRSTSettings.GetGALVALIASetting("Settings", "PF_LayerSave", "0").Trim();
				if (laySave == "0")
				{
					MatchPFLayer = false;
				}
				else
				{
					MatchPFLayer = true;
				}
			}
		}

		#region ReleaseResources 
		/// <summary>
		/// Passes the last processed model to the reader's static exit handler with no event
		/// arguments; before any UnfoldToPROfirst call that model is null.
		/// </summary>
		public static void ReleaseResources()
		{
			ReadAutodesk.OnApplicationExit(newModel, null);
		}
		#endregion



		/// <summary>
		/// Imports the views file as one block placed beside the model and returns true once a
		/// block reference is added. Offset is set to (0,0) before anything else, so callers always
		/// receive a vector. A file with no entities, or none visible, returns false without
		/// touching the model.
		/// </summary>
		private static bool Insert4Views(Model model, string Path4V, out Vector3D Offset)
		{
			bool result = false;
			Offset = new Vector3D(0, 0);

			var readerAuto = new ReadAutodesk(Path4V);
			readerAuto.Simplify = false;
			model.DoWork(readerAuto);

			if (readerAuto.Entities.Count() == 0)
			{
				return result;
			}

			double MinX = double.MaxValue;
			double MinY = double.MaxValue;
			double MaxX = double.MinValue;
			double MaxY = double.MinValue;
			// Regenerating each visible entity fills BoxMin and BoxMax, which both extent loops
			// read.
			RegenParams regenPara = new RegenParams(0.001, model);

			foreach (var item in readerAuto.Entities)
			{
				if (item.Visible)
				{
					item.Regen(regenPara);
					if (item.BoxMin.X < MinX)
					{
						MinX = item.BoxMin.X;
					}
					if (item.BoxMin.Y < MinY)
					{
						MinY = item.BoxMin.Y;
					}
					if (item.BoxMax.X > MaxX)
					{
						MaxX = item.BoxMax.X;
					}
					if (item.BoxMax.Y > MaxY)
					{
						MaxY = item.BoxMax.Y;
					}
				}
			}

			// The sentinels survive only when no imported entity was visible.
			if (MinX == double.MaxValue || MinY == double.MaxValue || MaxX == double.MinValue || MaxY == double.MinValue)
			{
				return result;
			}

			double minX = double.MaxValue;
			double minY = double.MaxValue;
			double maxX = double.MinValue;
			double maxY = double.MinValue;

			model.Entities.Regen();
			foreach (var item in model.Entities)
			{
				if (item.Visible)
				{
					item.Regen(regenPara);

					if (item.BoxMin.X < minX)
					{
						minX = item.BoxMin.X;
					}
					if (item.BoxMin.Y < minY)
					{
						minY = item.BoxMin.Y;
					}
					if (item.BoxMax.X > maxX)
					{
						maxX = item.BoxMax.X;
					}
					if (item.BoxMax.Y > maxY)
					{
						maxY = item.BoxMax.Y;
					}
				}
			}

			// With no visible model entity the offset stays zero and the views keep their own
			// coordinates.
			if (minX != double.MaxValue && minY != double.MaxValue && maxX != double.MinValue && maxY != double.MinValue)
			{
				// Centres the views vertically on the model and puts them to its right, with a gap
				// of a tenth of the views' half width plus twice the text size. Example: views X 0
				// to 100, model X 0 to 200, text size 5 give Offset.X = 50 − 100 − (55 + 100 + 10)
				// = −215, so the views span 215 to 315, 15 past the model's right edge.
				Offset.X = (MaxX + MinX) / 2 - (maxX + minX) / 2 - (1.1 * (MaxX - MinX) / 2 + (maxX - minX) / 2 + 2 * dimStyle.TextSize);
				Offset.Y = (MaxY + MinY) / 2 - (maxY + minY) / 2;
			}

			BlockReference br = null;
			if (readerAuto.Entities.Count() > 0)
			{
				// Layers, line types, materials, text styles and blocks from the file are copied
				// into the model first, so the block's entities find their definitions there.
				readerAuto.FillLayers(model);
				readerAuto.FillLineTypes(model);
				readerAuto.FillMaterials(model);
				readerAuto.FillTextStyles(model);

				readerAuto.FillBlocks(model);

				string blockName = "4Views";
				// The block's base point is Offset and the reference is inserted at the origin, so
				// every view entity is drawn shifted by −Offset; Draw4vDimensions subtracts the
				// same vector from its coordinates.
				Block newBlock = new Block(blockName, new Point3D(Offset.X, Offset.Y))
				{
					Units = readerAuto.Units,
				};

				foreach (var ent in readerAuto.Entities)
				{
					// Linear paths are split into separate lines inside the block; the exact type
					// name is compared, so a derived type is added unchanged.
					if (ent.GetType().Name == "LinearPath")
					{
						LinearPath LP = ent as LinearPath;
						newBlock.Entities.AddRange(LP.ConvertToLines());
					}
					else
					{
						newBlock.Entities.Add(ent);
					}
				}
				model.Blocks.Add(newBlock);
				br = new BlockReference(0, 0, 0, blockName, 0);
				// The reference goes on layer 0, which CleanEmptyLayers never removes.
				br.LayerName = "0";
			}

			if (br != null)
			{
				model.Entities.Add(br);
				result = true;
			}

			return result;
		}

		/// <summary>
		/// Returns the signed angle at iP1 from the direction to iP2 to the direction to iP3, in
		/// radians from −π to π, positive when iP3 lies counterclockwise of iP2. Either vector
		/// shorter than 1e-6 gives 0. Callers pass the middle point first, so three points in a
		/// straight run give ±π: iP1 (1,0), iP2 (2,0), iP3 (0,0) give π.
		/// </summary>
		public static double Convexite(Point3D iP1, Point3D iP2, Point3D iP3)
		{
			Point2D v1 = new Point2D();
			Point2D v2 = new Point2D();
			double long_v1;
			double long_v2;
			double sinus;

			double convexite = 0;

			v1.X = iP2.X - iP1.X;
			v1.Y = iP2.Y - iP1.Y;
			long_v1 = Math.Sqrt(v1.X * v1.X + v1.Y * v1.Y);

			v2.X = iP3.X - iP1.X;
			v2.Y = iP3.Y - iP1.Y;
			long_v2 = Math.Sqrt(v2.X * v2.X + v2.Y * v2.Y);
			if (Math.Abs(long_v1) < 0.000001 || Math.Abs(long_v2) < 0.000001)
			{
				return 0;
			}

			if (Math.Abs(long_v1 * long_v2) > 1e-12)
			{
				convexite = GArcCos((v1.X * v2.X + v1.Y * v2.Y) / (long_v1 * long_v2));
			}

			// Cross product of the two vectors; its sign sets the turn direction, and values
			// within 0.0001 of zero keep the positive angle.
			sinus = v1.X * v2.Y - v2.X * v1.Y;
			if (sinus < 0 && Math.Abs(sinus) > 0.0001)
			{
				convexite = -convexite;
			}

			return convexite;
		}

		/// <summary>
		/// Wraps iVal into [0, iPeriode) using a floored quotient, so negatives wrap upward:
		/// GModulo(−π/2, 2π) = −π/2 + 2π = 3π/2. A period below 0.01 returns 0.
		/// </summary>
		public static double GModulo(double iVal, double iPeriode)
		{
			if (iPeriode < 0.01)
				return (0);

			return iVal - Math.Floor(iVal / iPeriode) * iPeriode;
		}

		/// <summary>
		/// Arc cosine computed as π/2 − atan(x/√(1−x²)) for |x| &lt; 1. At or past ±1 it clamps to
		/// 0 for x ≥ 1 and π for x ≤ −1, so a cosine pushed just outside [−1, 1] by rounding yields
		/// an angle rather than NaN.
		/// </summary>
		private static double GArcCos(double iX)
		{
			double result;

			if (Math.Abs(iX) < 1)
				result = System.Math.PI / 2.0 - Math.Atan(iX / Math.Sqrt(Math.Abs(1 - iX * iX)));
			else
				result = (Math.Sign(iX) - 1) * -1 * Math.PI / 2.0;

			return result;
		}

		/// <summary>
		/// Returns the chord from the first to the last point when every point lies within
		/// iTolerance of that chord, otherwise null; fewer than three points also give null.
		/// </summary>
		private static Line IsDeviationOK(List<Point3D> iListePoints, double iTolerance)
		{
			bool result = true;
			if (iListePoints.Count >= 3)
			{
				Line li = new Line(iListePoints[0], iListePoints[iListePoints.Count - 1]);

				double param;


				foreach (Point3D p in iListePoints)
				{
					li.ClosestPointTo(p, out param);
					if (li.PointAt(param).DistanceTo(p) > iTolerance)
					{
						result = false;
						break;
					}
				}

				if (result)
				{
					return li;
				}
			}

			return null;
		}

		/// <summary>
		/// Merges a new line with the last line already emitted when the two are nearly collinear.
		/// If the new line's start lies within iPrecision of the chord from the last line's start
		/// to the new line's end, the new line's start moves back to the last line's start and the
		/// last line is dropped. Example: last (0,0)-(5,0), new (5,0.005)-(10,0), precision 0.01
		/// leave one line (0,0)-(10,0). The new line is changed in place.
		/// </summary>
		private static void CASuppAlignedLine(object tmpNewEntPrec, ref List<ICurve> lstCA, double iPrecision)
		{
			if (lstCA.Count > 0 && tmpNewEntPrec is Line && lstCA[lstCA.Count - 1] is Line)
			{
				//Regarde si on peut faire un line avec les précédents
				Line tmpNewLine = new Line(lstCA[lstCA.Count - 1].StartPoint, (tmpNewEntPrec as Line).EndPoint);

				double param;
				tmpNewLine.ClosestPointTo((tmpNewEntPrec as Line).StartPoint, out param);
				double dist = tmpNewLine.PointAt(param).DistanceTo((tmpNewEntPrec as Line).StartPoint);
				if (dist <= iPrecision)
				{
					(tmpNewEntPrec as Line).StartPoint.X = lstCA[lstCA.Count - 1].StartPoint.X;
					(tmpNewEntPrec as Line).StartPoint.Y = lstCA[lstCA.Count - 1].StartPoint.Y;
					lstCA.RemoveAt(lstCA.Count - 1);
				}
			}
		}

		/// <summary>
		/// Methode d'approximation d'entités peu nombreuses
		/// </summary>
		/// <param name="ilstCurves">Liste des entités à approximer</param>
		/// <param name="iPrecision">Tolérance d'approximation</param>
		/// <param name="lstCurvesReplaceByCA">Liste complétée par les entités remplacées</param>
		/// <returns>Liste des entités approximées</returns>
		public static List<ICurve> ComputeAE_CA_OldVersion(List<ICurve> ilstCurves, double iPrecision, ref List<ICurve> lstCurvesReplaceByCA)
		{
			//Si tolerance = 0, alors, on n'a pas le droit à l'approximation circulaire
			if (iPrecision == 0)
			{
				return ilstCurves;
			}

			// Works on one flat chain of points: the curves are sampled and joined, nearly
			// straight points are thinned out, then the chain is refitted greedily with lines and
			// arcs that stay within iPrecision, or with a circle when it closes on itself.
			// ilstCurves must hold at least one curve, as its first entry supplies the color and
			// line type given to the output.
			List<Point3D> lstPts = new List<Point3D>();
			List<ICurve> lstApproCurve = new List<ICurve>();

			System.Drawing.Color col = (ilstCurves[0] as Entity).Color;
			string linetypename = (ilstCurves[0] as Entity).LineTypeName;

			int j = 0;
			// Each curve is sampled at a tenth of the tolerance, and its last vertex is dropped
			// except on the final curve, because the next curve starts there; the curves are
			// expected end to end in chain order.
			foreach (var item in ilstCurves)
			{
				j++;
				(item as Entity).Regen(iPrecision / 10);
				Point3D[] vertices = (item as Entity).Vertices;
				lstPts.AddRange(vertices);

				if (j < ilstCurves.Count())
				{
					lstPts.RemoveAt(lstPts.Count() - 1);
				}
			}

			int i = lstPts.Count;
			double angle;
			Line tmpLine;
			double param;
			double dist;

			// Walks from the end, removing each middle point whose turn is within 0.0017 rad of
			// straight and which lies within iPrecision of the chord between its neighbours.
			// Convexite gives about ±π for a straight run, so |π − GModulo(angle, 2π)| is near 0
			// there. Going backwards keeps the indices still to visit valid after RemoveAt.
			while ((--i) > 1)
			{
				angle = Convexite(lstPts[i - 1], lstPts[i], lstPts[i - 2]);
				angle = System.Math.Abs(Math.PI - GModulo(angle, Math.PI * 2));
				if (angle < 0.0017)
				{
					tmpLine = new Line(lstPts[i - 2], lstPts[i]);
					tmpLine.ClosestPointTo(lstPts[i - 1], out param);
					dist = tmpLine.PointAt(param).DistanceTo(lstPts[i - 1]);
					if (dist <= iPrecision)
					{
						lstPts.RemoveAt(i - 1);
					}
				}
			}

			// A chain thinned to its two end points becomes a single line, which takes the color
			// but not the line type.
			if (lstPts.Count == 2)
			{
				Entity tmpNewLine = new Line(lstPts[0], lstPts[1]);
				tmpNewLine.Color = col;
				lstApproCurve.Add(tmpNewLine as ICurve);
				return lstApproCurve;
			}

			// debut is the index where the current piece starts. Each outer pass grows a window of
			// points from it, one point per inner step, until the fit fails, then emits the last
			// piece that fitted and restarts at that piece's end point.
			int debut = 0;
			bool termine = false;
			Arc tmpNewArc = null;
			object tmpNewEnt = null;
			object tmpNewEntPrec = null;

			while (!termine)
			{
				termine = true;
				List<Point3D> lstPtsPourArc = new List<Point3D>();
				lstPtsPourArc.Add(lstPts[debut]);
				tmpNewEnt = null;
				tmpNewEntPrec = null;
				bool createLine = false;

				for (int k = debut; k < lstPts.Count - 1; k++)
				{
					lstPtsPourArc.Add(lstPts[k + 1]);

					if (tmpNewEnt != null)
					{
						tmpNewEntPrec = tmpNewEnt;
					}

					tmpNewEnt = null;
					tmpNewArc = null;

					// From three points on, the turn at the newest point decides: a turn of 0.5
					// rad or more from straight ends the piece, and a smaller one tries an arc
					// through the window's first, middle and last points.
					if (lstPtsPourArc.Count > 2)
					{
						angle = Convexite(lstPtsPourArc[lstPtsPourArc.Count - 2], lstPtsPourArc[lstPtsPourArc.Count - 1], lstPtsPourArc[lstPtsPourArc.Count - 3]);
						angle = System.Math.Abs(Math.PI - GModulo(angle, Math.PI * 2));

						if (angle < 0.5)
						{
							// An even count has no single central point, so the midpoint of the
							// two central ones is used; for 4 points that is the midpoint of
							// indices 1 and 2.
							if (lstPtsPourArc.Count % 2 == 0)
							{
								//Ajout d'un point milieu entre les points milieux
								Point3D ptMil = new Point3D((lstPtsPourArc[(lstPtsPourArc.Count / 2 - 1)].X + lstPtsPourArc[(lstPtsPourArc.Count / 2)].X) / 2, (lstPtsPourArc[(lstPtsPourArc.Count / 2 - 1)].Y + lstPtsPourArc[(lstPtsPourArc.Count / 2)].Y) / 2);

								// The three-point arc constructor throws when the points give no
								// arc; the catch then checks whether the window has closed on
								// itself.
								try
								{
									tmpNewArc = new Arc(lstPtsPourArc[0], ptMil, lstPtsPourArc[lstPtsPourArc.Count - 1]);
									tmpNewEnt = tmpNewArc;
								}
								catch
								{
									// Window ends within 0.01 of each other are read as a full
									// circle, with ptMil taken as the point opposite the start:
									// the centre is their midpoint and the radius half their
									// distance. The circle joins the pieces already emitted and
									// the list is returned at once, without extending
									// lstCurvesReplaceByCA.
									if (lstPtsPourArc[0].DistanceTo(lstPtsPourArc[lstPtsPourArc.Count - 1]) < 0.01)
									{
										angle = Convexite(lstPtsPourArc[0], lstPtsPourArc[1], lstPtsPourArc[lstPtsPourArc.Count - 2]);
										angle = System.Math.Abs(Math.PI - GModulo(angle, Math.PI * 2));

										if (angle < 0.5)
										{
											double radius = lstPtsPourArc[0].DistanceTo(ptMil) / 2;
											Point3D ptCenter = new Point3D((lstPtsPourArc[0].X + ptMil.X) / 2, (lstPtsPourArc[0].Y + ptMil.Y) / 2);
											Circle tmpNewCircle = new Circle(ptCenter, radius);
											tmpNewCircle.Color = col;
											tmpNewCircle.LineTypeName = linetypename;

											lstApproCurve.Add(tmpNewCircle);
											return lstApproCurve;
										}
									}
									else
									{
										createLine = true;
									}
								}
							}
							else
							{
								//1 seul point milieu inculant au calcul
								Point3D ptMil = new Point3D(lstPtsPourArc[(lstPtsPourArc.Count / 2)].X, lstPtsPourArc[(lstPtsPourArc.Count / 2)].Y);
								// An odd count uses the central point itself as the through point,
								// index 2 of 5; a throwing constructor is handled as in the even
								// branch.
								try
								{
									tmpNewArc = new Arc(lstPtsPourArc[0], ptMil, lstPtsPourArc[lstPtsPourArc.Count - 1]);
									tmpNewEnt = tmpNewArc;
								}
								catch
								{
									if (lstPtsPourArc[0].DistanceTo(lstPtsPourArc[lstPtsPourArc.Count - 1]) < 0.01)
									{
										angle = Convexite(lstPtsPourArc[0], lstPtsPourArc[1], lstPtsPourArc[lstPtsPourArc.Count - 2]);
										angle = System.Math.Abs(Math.PI - GModulo(angle, Math.PI * 2));

										if (angle < 0.5)
										{
											double radius = lstPtsPourArc[0].DistanceTo(ptMil) / 2;
											Point3D ptCenter = new Point3D((lstPtsPourArc[0].X + ptMil.X) / 2, (lstPtsPourArc[0].Y + ptMil.Y) / 2);
											Circle tmpNewCircle = new Circle(ptCenter, radius);
											tmpNewCircle.Color = col;
											tmpNewCircle.LineTypeName = linetypename;

											lstApproCurve.Add(tmpNewCircle);
											return lstApproCurve;
										}
									}
									else
									{
										createLine = true;
									}
								}
							}
						}
						else
						{
							createLine = true;
						}
					}

					// The arc must stay within iPrecision of every window point and of every
					// midpoint between neighbouring points, so a coarse arc cannot pass just by
					// touching the sampled points.
					if (tmpNewEnt != null)
					{
						if (lstPtsPourArc.Count > 3)
						{
							createLine = false;

							int j11 = 0;
							foreach (var item in lstPtsPourArc)
							{
								double distCenter = Math.Abs((item.DistanceTo((tmpNewArc as Arc).Center) - (tmpNewArc as Arc).Radius));
								if (distCenter > iPrecision)
								{
									createLine = true;
									break;
								}
								if (j11 < lstPtsPourArc.Count - 1)
								{
									Point3D pMiddle = new Point3D((lstPtsPourArc[j11].X + lstPtsPourArc[j11 + 1].X) / 2, (lstPtsPourArc[j11].Y + lstPtsPourArc[j11 + 1].Y) / 2);
									distCenter = Math.Abs(pMiddle.DistanceTo((tmpNewArc as Arc).Center) - (tmpNewArc as Arc).Radius);
									if (distCenter > iPrecision)
									{
										createLine = true;
										break;
									}
								}

								j11++;
							}
						}
						else if (lstPtsPourArc.Count == 3)
						{
							Point3D pMiddle = new Point3D((lstPtsPourArc[0].X + lstPtsPourArc[1].X) / 2, (lstPtsPourArc[0].Y + lstPtsPourArc[1].Y) / 2);
							double distCenter = Math.Abs(pMiddle.DistanceTo((tmpNewArc as Arc).Center) - (tmpNewArc as Arc).Radius);
							if (distCenter > iPrecision)
							{
								createLine = true;
							}

							if (!createLine)
							{
								pMiddle = new Point3D((lstPtsPourArc[1].X + lstPtsPourArc[2].X) / 2, (lstPtsPourArc[1].Y + lstPtsPourArc[2].Y) / 2);
								distCenter = Math.Abs(pMiddle.DistanceTo((tmpNewArc as Arc).Center) - (tmpNewArc as Arc).Radius);
								if (distCenter > iPrecision)
								{
									createLine = true;
								}
							}
						}

						Line tmpLi;
						tmpLi = IsDeviationOK(lstPtsPourArc, 0.008);

						if (tmpLi != null)
						{
							if (createLine)
							{
								tmpNewEnt = tmpLi;
							}
						}

						// When the fit fails, the previous piece is emitted, merged with an
						// aligned previous line, and the window restarts at its second-to-last
						// point, the last one that piece covered. Example: from debut 0 the fit
						// fails with points 0 to 4 in the window, the piece covered 0 to 3, so
						// debut becomes 0 + 5 − 2 = 3. The oldDebut check forces a step of one
						// when the sum does not move.
						if (createLine)
						{
							// Pieces of length 1e-6 or less are not emitted.
							if ((tmpNewEntPrec as ICurve).Length() > 0.000001)
							{
								CASuppAlignedLine(tmpNewEntPrec, ref lstApproCurve, 0.01);
								(tmpNewEntPrec as Entity).Color = col;
								(tmpNewEntPrec as Entity).LineTypeName = linetypename;
								lstApproCurve.Add(tmpNewEntPrec as ICurve);
							}

							int oldDebut = debut;
							debut = debut + lstPtsPourArc.Count - 2;
							if (oldDebut == debut)
							{
								debut++;
							}
							termine = false;

							break;
						}

						if (k == lstPts.Count)
						{
							if ((tmpNewEnt as ICurve).Length() > 0.000001)
							{
								CASuppAlignedLine(tmpNewEnt, ref lstApproCurve, 0.01);
								(tmpNewEnt as Entity).Color = col;
								(tmpNewEnt as Entity).LineTypeName = linetypename;
								lstApproCurve.Add(tmpNewEnt as ICurve);
							}
							termine = true;
						}
					}
					else
					{
						// A two-point window never tries an arc; it becomes the candidate line,
						// and only when it is the chain's last segment is it emitted and the loop
						// ended.
						if (lstPtsPourArc.Count == 2)
						{
							tmpNewEntPrec = new Line(lstPtsPourArc[0], (Point3D)(lstPtsPourArc[1] as Point2D).Clone());

							if (debut != lstPts.Count - 2)
							{
								continue;
							}

							if ((tmpNewEntPrec as ICurve).Length() > 0.000001)
							{
								CASuppAlignedLine(tmpNewEntPrec, ref lstApproCurve, 0.01);
								(tmpNewEntPrec as Entity).Color = col;
								(tmpNewEntPrec as Entity).LineTypeName = linetypename;
								lstApproCurve.Add(tmpNewEntPrec as ICurve);
							}
							termine = true;

							break;
						}

						// The turn was too sharp for an arc: the previous piece is emitted and the
						// window restarts exactly as on a failed arc.
						if (createLine)
						{
							//On s'éloigne trop, donc on s'est avancé, il faut se reculer la prochaine fois...
							if ((tmpNewEntPrec as ICurve).Length() > 0.000001)
							{
								CASuppAlignedLine(tmpNewEntPrec, ref lstApproCurve, 0.01);
								(tmpNewEntPrec as Entity).Color = col;
								(tmpNewEntPrec as Entity).LineTypeName = linetypename;
								lstApproCurve.Add(tmpNewEntPrec as ICurve);
							}

							int oldDebut = debut;
							debut = debut + lstPtsPourArc.Count - 2;
							if (oldDebut == debut)
							{
								debut++;
							}
							termine = false;

							break;
						}
					}
				}
			}

			// The candidate left when the loop ends is appended if it is not degenerate.
			if (tmpNewEnt != null && (tmpNewEnt as ICurve).Length() > 0.000001)
			{
				(tmpNewEnt as Entity).Color = col;
				(tmpNewEnt as Entity).LineTypeName = linetypename;
				lstApproCurve.Add(tmpNewEnt as ICurve);
			}

			// A lone arc whose ends lie within 0.1 of each other is replaced by a full circle with
			// the same centre and radius.
			if (lstApproCurve.Count() == 1)
			{
				Entity tmpEnt = lstApproCurve[0] as Entity;
				if (tmpEnt is Arc && ((tmpEnt as Arc).StartPoint.DistanceTo((tmpEnt as Arc).EndPoint) < 0.1))
				{
					Circle tmpCircle = new Circle(((tmpEnt as Arc).Center), (tmpEnt as Arc).Radius);
					lstApproCurve.RemoveAt(0);
					(tmpCircle as Entity).Color = col;
					(tmpCircle as Entity).LineTypeName = linetypename;
					lstApproCurve.Add(tmpCircle);
				}
			}

			// On success the input curves are added to lstCurvesReplaceByCA, when given, and the
			// approximation is returned; an empty result returns the input list itself.
			if (lstApproCurve.Count > 0)
			{
				if (lstCurvesReplaceByCA != null)
				{
					lstCurvesReplaceByCA.AddRange(ilstCurves);
				}

				return lstApproCurve;
			}
			return ilstCurves;
		}

		public static void DelOverlayLines(Model iModel)
		{
			List<Entity> lstAllEntityInModel = iModel.Entities.Where(P => P is Line).ToList();
			List<List<Entity>> lstAllEntityInModelGroupByColor = new List<List<Entity>>();
			lstAllEntityInModelGroupByColor = lstAllEntityInModel.GroupBy(P => P.Color).Select(P => P.ToList()).ToList();

			// BoxMin and BoxMax are read below for a quick overlap test, so lines not yet
			// regenerated are regenerated first.
			foreach (Entity item in lstAllEntityInModel)
			{
				if (item.BoxMin == null)
				{
					item.Regen(0.01);
				}
			}

			foreach (List<Entity> item in lstAllEntityInModelGroupByColor)
			{
				List<Entity> lstAllEntityInModelOrderByStartingPoint = item.OrderBy(P => (P as Line).Length()).ToList();
				int j = lstAllEntityInModelOrderByStartingPoint.Count();
				while (j > 0)
				{
					j--;
					int k = j - 1;
					Entity tmp1 = lstAllEntityInModelOrderByStartingPoint[j];
					Line tmpline1 = tmp1 as Line;

					double tolerance = tmpline1.Length() / 10;
					if (tolerance > 0.05)
					{
						tolerance = 0.05;
					}

					while (k >= 0)
					{
						Entity tmp2 = lstAllEntityInModelOrderByStartingPoint[k];
						Line tmpline2 = tmp2 as Line;
						// Bounding boxes grown by the tolerance must overlap before end points are
						// compared.
						if (tmpline2.BoxMin.X <= tmpline1.BoxMax.X + tolerance && tmpline1.BoxMin.X <= tmpline2.BoxMax.X + tolerance && tmpline2.BoxMin.Y <= tmpline1.BoxMax.Y + tolerance && tmpline1.BoxMin.Y <= tmpline2.BoxMax.Y + tolerance)
						{
							if ((tmpline2.StartPoint.DistanceTo(tmpline1.StartPoint) < tolerance && tmpline2.EndPoint.DistanceTo(tmpline1.EndPoint) < tolerance) || (tmpline2.StartPoint.DistanceTo(tmpline1.EndPoint) < tolerance && tmpline2.EndPoint.DistanceTo(tmpline1.StartPoint) < tolerance))
							{
								// Only the entry at index j is removed and j then moves down, so
								// the indices still to visit stay valid.
								lstAllEntityInModelOrderByStartingPoint.Remove(tmp1);
								iModel.Entities.Remove(tmp1);

								break;
							}
						}
						k--;
					}
				}
			}
		}

		/// <summary>
		/// Annotates unfoldViewport in place and writes it to OutputFileName, or to
		/// OutputFileName4V when that is given and differs. Nothing is drawn or written when the
		/// model is null or empty. Any exception from a step is rethrown unchanged to the caller.
		/// </summary>
		public static void UnfoldToPROfirst(string fileName, string pliFileName, string OutputFileName, Dictionary<string, string> DrawingInfos, string FileName4V = null, string mesFileName = null, string OutputFileName4V = null, Model unfoldViewport = null)
		{
			try
			{
				newModel = unfoldViewport;
				foldingLines = new List<Line>();
				nbDecimal = CustomConverters.StringToDouble(PROFIRSTSettings.GetGALVALIASetting("Settings", "NombreDecimalesCotation", "2"));

				if (newModel != null)
				{
					Point3D minOrigin = null;
					Point3D maxOrigin = null;
					Point3D minModel = null;
					Point3D maxModel = null;
					// The dimension style is sized from the diagonal of the geometry without texts
					// and dimensions, so earlier annotations do not inflate it; both boxes are
					// evaluated again after a regen and redraw when any corner comes back null.
					List<Entity> entitiesSansDim = newModel.Entities.Where(x => x.Visible && !(x is Text) && !(x is MultilineText) && !(x is PFDim) && !(x is Dimension)).ToList();
					newModel.Entities.Regen();
					Environment.EvaluateBoundingBox(entitiesSansDim, out minOrigin, out maxOrigin);
					Environment.EvaluateBoundingBox(newModel.Entities, out minModel, out maxModel);

					if (minModel == null || minOrigin == null || maxModel == null || maxOrigin == null)
					{
						newModel.Entities.Regen();
						newModel.Invalidate();
						Environment.EvaluateBoundingBox(entitiesSansDim, out minOrigin, out maxOrigin);
						Environment.EvaluateBoundingBox(newModel.Entities, out minModel, out maxModel);
					}

					dimStyle.Regen(minOrigin.DistanceTo(maxOrigin));
				}

				if (newModel != null && newModel.Entities != null && newModel.Entities.Count() > 0)
				{
					// Order matters: DrawBoundingBox sets textHeight for later labels,
					// SearchFoldingLine fills foldingLines for DecorateAllFoldingLines, and
					// DrawCartouche runs after the dimension steps so its extent includes them.
					DrawBoundingBox(newModel);

					SearchFoldingLine(newModel);

					if (pliFileName != null)
					{
						DecorateAllFoldingLines(pliFileName, newModel);
					}

					if (UnfoldSettings.SettingsManager.UnfoldFileDrawCirclesAndArcsInfos)
					{
						DrawCirclesAndArcsInfos(newModel);
					}

					if (UnfoldSettings.SettingsManager.UnfoldFileDrawCartouche)
					{
						DrawCartouche(newModel, DrawingInfos);
					}

					Vector3D translation = null;
					if (!string.IsNullOrEmpty(FileName4V) && File.Exists(FileName4V))
					{
						// With a separate views output, the drawing is first written without the
						// views to OutputFileName, replacing any old file; the views and their
						// dimensions then reach only the second file.
						if (OutputFileName4V != null	&& OutputFileName4V != OutputFileName)
						{
							newModel.ZoomFit(10);
							newModel.Invalidate();

							UnfoldSettings.FileManagement.Delete(OutputFileName);
							WriteAutodeskParams param1 = new WriteAutodeskParams(newModel);
							param1.AciColors = true;

							WriteFileAsync VExport1 = new PFWriteAutodesk(param1, OutputFileName);
							newModel.DoWork(VExport1);
						}

						// translation is always assigned here, (0,0) when the views file yields
						// nothing visible, so Draw4vDimensions receives a vector.
						Insert4Views(newModel, FileName4V, out translation);


						if (!string.IsNullOrEmpty(mesFileName) && File.Exists(mesFileName))
						{
							Draw4vDimensions(newModel, mesFileName, translation);
						}
					}

					// Runs after the views block is added, so layers used only inside blocks are
					// kept.
					CleanEmptyLayers(newModel);


					newModel.ZoomFit(10);
					newModel.Invalidate();

					string ExportFile;
					// Same target choice as above: the views file when it is given and differs
					// from the main output.
					if (OutputFileName4V != null	&& OutputFileName4V != OutputFileName)
					{
						ExportFile = OutputFileName4V;
					}
					else
					{
						ExportFile = OutputFileName;
					}

					// Any existing target is deleted before writing, and colors are written as
					// indexed colors.
					UnfoldSettings.FileManagement.Delete(ExportFile);
					WriteAutodeskParams param = new WriteAutodeskParams(newModel);
					param.AciColors = true;
					WriteFileAsync VExport = new PFWriteAutodesk(param, ExportFile);
					newModel.DoWork(VExport);
				}
			}
			catch (Exception)
			{
				// The caller learns of a failed step from the exception, as the written file may then be
				// missing or incomplete.
				throw;
			}
		}

		/// <summary>
		/// Removes each layer other than "0" that neither a model entity nor a block entity uses.
		/// The loop runs backwards so RemoveAt does not shift layers still to be checked.
		/// </summary>
		private static void CleanEmptyLayers(Model model)
		{
			IList<string> layerPF = new List<string>();
			string defPoint = "Defpoints";
			List<Entity> entityDefPoint = new List<Entity>();

			entityDefPoint = (model.Entities.Where(x => x.LayerName == defPoint)).ToList();
			layerPF = model.Entities.Select(x => x.LayerName).Distinct().ToList();

			foreach (var item in model.Blocks)
			{
				List < string > lnBlock = item.Entities.Select(x => x.LayerName).Distinct().ToList();
				foreach (var ln in lnBlock)
				{
					if (!layerPF.Contains(ln))
					{
						layerPF.Add(ln);
					}
				}
			}

			for (int i = model.Layers.Count - 1; i >= 0; i--)
			{
				if (model.Layers[i].Name != "0")
				{
					if (!layerPF.Contains(model.Layers[i].Name))
					{
						model.Layers.RemoveAt(i);
					}
				}
			}
		}

		/// <summary>
		/// Empties the model's block table and sets the current block's units to millimeters; a
		/// null model is ignored.
		/// </summary>
		public static void ClearBlocks(Model model)
		{
			if (model != null)
			{
				model.Blocks.Clear();
				model.CurrentBlock.Units = linearUnitsType.Millimeters;
			}
		}

		/// <summary>
		/// Adds a rectangle around the drawing's geometry and, per settings, a horizontal and a
		/// vertical overall dimension. Texts and dimensions are left out of the rectangle's extent,
		/// while the dimension positions use the extent of all entities so they sit outside
		/// existing annotations. Nothing is drawn when there is no such geometry or its diagonal is
		/// within tolerance.
		/// </summary>
		private static void DrawBoundingBox(Model model)
		{
			model.Entities.Regen();
			model.Invalidate();
			Point3D min = null;
			Point3D max = null;
			Point3D origCartouche = null;
			Point3D termCartouche = null;
			List<Entity> entitiesSaufTexte = model.Entities.Where(x => x.Visible && !(x is Text) && !(x is MultilineText) && !(x is PFDim) && !(x is Dimension)).ToList();
			if (entitiesSaufTexte == null || entitiesSaufTexte.Count() == 0)
			{
				return;
			}

			textHeight = dimStyle.TextSize;

			if (max == null || min == null || termCartouche == null || origCartouche == null)
			{
				model.Entities.Regen();
				model.Invalidate();
				Environment.EvaluateBoundingBox(entitiesSaufTexte, out min, out max);
				Environment.EvaluateBoundingBox(model.Entities, out origCartouche, out termCartouche);
			}

			if (max != null && min != null && max.DistanceTo(min) > tolerance)
			{
				//coordonnées des angles
				Point3D down_left = new Point3D(min.X, max.Y);
				Point3D up_right = new Point3D(max.X, min.Y);

				// The four lines run from min to (max.X, min.Y), to max, to (min.X, max.Y) and
				// back to min.
				Line rectUp = new Line(min, up_right);
				Line rectLeft = new Line(up_right, max);
				Line rectDown = new Line(max, down_left);
				Line rectRight = new Line(down_left, min);

				// Per-entity color, line type and weight let the drawing-style values below take
				// effect instead of layer defaults.
				rectUp.ColorMethod = colorMethodType.byEntity;
				rectLeft.ColorMethod = colorMethodType.byEntity;
				rectDown.ColorMethod = colorMethodType.byEntity;
				rectRight.ColorMethod = colorMethodType.byEntity;

				rectUp.LineTypeMethod = colorMethodType.byEntity;
				rectLeft.LineTypeMethod = colorMethodType.byEntity;
				rectDown.LineTypeMethod = colorMethodType.byEntity;
				rectRight.LineTypeMethod = colorMethodType.byEntity;

				rectUp.LineWeightMethod = colorMethodType.byEntity;
				rectLeft.LineWeightMethod = colorMethodType.byEntity;
				rectDown.LineWeightMethod = colorMethodType.byEntity;
				rectRight.LineWeightMethod = colorMethodType.byEntity;


				// Styled from the drawing style at index 1 with the same pattern mapping as the
				// static constructor; with fewer than two styles the lines keep their default look
				// and layer.
				if (PreselectionsPF != null && PreselectionsPF.Count() > 1)
				{
					System.Drawing.Color col = LineTypesManager._colorMgr.GetColorFromACI(PreselectionsPF[1].ACADColorIndex);
					float weight = -1.0f;
					LineType type = null;
					string layerName = PreselectionsPF[1].Name;

					rectUp.Color = col;
					rectLeft.Color = col;
					rectDown.Color = col;
					rectRight.Color = col;

					switch (PreselectionsPF[1].LinePatternIndex)
					{
						case 1:
						default:
							weight = 1.5f;
							type = null;
							break;
						case 2:
							weight = 1f;
							type = null;
							break;
						case 3:
							weight = 1f;
							type = LP_BigStipples;
							break;
						case 4:
							weight = 1f;
							type = LP_SmallStipples;
							break;
						case 5:
							weight = 1f;
							type = LP_OneBigOneSmallStipples;
							break;
						case 6:
							weight = 1f;
							type = LP_OneBigTwoSmallStipples;
							break;
					}

					if (weight != -1f)
					{
						rectUp.LineWeight = weight;
						rectLeft.LineWeight = weight;
						rectDown.LineWeight = weight;
						rectRight.LineWeight = weight;
					}

					if (type != null)
					{
						rectUp.LineTypeName = type.Name;
						rectLeft.LineTypeName = type.Name;
						rectDown.LineTypeName = type.Name;
						rectRight.LineTypeName = type.Name;
					}
					
					if (MatchPFLayer && layerName != null)
					{
						if (!model.Layers.Contains(layerName))
						{
							model.Layers.Add(new Layer(layerName));
						}
						rectUp.LayerName = layerName;
						rectLeft.LayerName = layerName;
						rectDown.LayerName = layerName;
						rectRight.LayerName = layerName;
					}
				}

				// The rectangle lines are added only when this setting is on; the dimensions below
				// depend only on the extents.
				if (UnfoldSettings.SettingsManager.UnfoldFileDrawBoundingRectangle)
				{
					model.Entities.Add(rectUp);
					model.Entities.Add(rectLeft);
					model.Entities.Add(rectDown);
					model.Entities.Add(rectRight);
				}

				//Dessin des dimensions
				if (UnfoldSettings.SettingsManager.UnfoldFileDrawDimensions)
				{
					// The horizontal dimension measures the top edge from (min.X, max.Y) to max,
					// its text centred 1.5 text sizes above the all-entities box. The vertical one
					// uses a plane whose X axis is the world Y axis, measures the left edge from
					// min up to (min.X, max.Y), and sits 1.5 text sizes left of that box.
					Point3D pointOfPositionMilieuVerticale = new Point3D((termCartouche.X + origCartouche.X) / 2, termCartouche.Y + dimStyle.TextSize * 1.5);

					PFLinearDim dimHor = PFLinearDim.CreateNew(model, dimStyle, Plane.XY, new Point3D(min.X, max.Y), max, pointOfPositionMilieuVerticale);
					dimHor.EntityData = DimensionLayerName;
					dimHor.LayerName = IxreZa.IxreZa.DefaultSettings.Texts[374];
					Plane planeOri = new Plane(Point3D.Origin, Vector3D.AxisY, -1 * Vector3D.AxisX);
					pointOfPositionMilieuVerticale = new Point3D(origCartouche.X - dimStyle.TextSize * 1.5, (origCartouche.Y + termCartouche.Y) / 2);

					PFLinearDim dimVer = PFLinearDim.CreateNew(model, dimStyle, planeOri, min, new Point3D(min.X, max.Y), pointOfPositionMilieuVerticale);
					dimVer.EntityData = DimensionLayerName;
					dimVer.LayerName = IxreZa.IxreZa.DefaultSettings.Texts[374];

					model.Entities.Add(dimHor);
					model.Entities.Add(dimVer);
				}

				model.Invalidate();
			}
		}

		/// <summary>
		/// Appends to foldingLines each solid line, with no line type name, whose color equals the
		/// folding color, in model order. It does not clear the list; UnfoldToPROfirst resets it.
		/// </summary>
		private static void SearchFoldingLine(Model model)
		{
			foreach (Entity item in model.Entities)
			{
				if (item is Line && item.Color == LineTypesManager.GetColor(eLineType.PLIAGE) && item.LineTypeName == null)
				{
					foldingLines.Add(item as Line);
				}
			}
		}

		/// <summary>
		/// Reads one label per line from the fold file and, only when the file has exactly as many
		/// lines as foldingLines, labels and restyles each folding line by position. A missing
		/// file, a name not ending in .PLI in any letter case, or a count mismatch leaves the
		/// drawing unchanged. Each folding line is replaced by a styled clone built by
		/// DecorateLine.
		/// </summary>
		private static void DecorateAllFoldingLines(string pliFileName, Model model)
		{
			if (foldingLines != null && foldingLines.Count() > 0 && File.Exists(pliFileName) && pliFileName.ToUpper().EndsWith(".PLI"))
			{
				String[] colorTab = File.ReadAllLines(pliFileName);

				TextStyle tx;
				// Labels use a "COTATION" text style made once from the default font setting, with
				// bold, italic and underline each switched on by a "1".
				if (!model.TextStyles.Contains("COTATION"))
				{
					string fontPllorOutput = PROFIRSTSettings.GetGALVALIASetting("Settings", "DefautNom", "Arial");
					tx = new TextStyle("COTATION", fontPllorOutput, System.Drawing.FontStyle.Regular);
					if (PROFIRSTSettings.GetGALVALIASetting("Settings", "DefautGras", "0") == "1")
					{
						tx.Style |= System.Drawing.FontStyle.Bold;
					}

					if (PROFIRSTSettings.GetGALVALIASetting("Settings", "DefautItalique", "0") == "1")
					{
						tx.Style |= System.Drawing.FontStyle.Italic;
					}

					if (PROFIRSTSettings.GetGALVALIASetting("Settings", "DefautSouligne", "0") == "1")
					{
						tx.Style |= System.Drawing.FontStyle.Underline;
					}

					model.TextStyles.Add(tx);
				}
				else
				{
					tx = model.TextStyles["COTATION"];
				}


				if (colorTab.Count() == foldingLines.Count())
				{
					for (int i = 0; i < colorTab.Count(); i++)
					{
						Line folding = foldingLines[i].Clone() as Line;
						Point3D middleX = new Point3D((folding.StartPoint.X + folding.EndPoint.X) / 2, (folding.StartPoint.Y + folding.EndPoint.Y) / 2);

						double angle;
						string text = ChangeText(colorTab[i], out angle);

						Text angleTxt = new Text(Point3D.Origin, text, textHeight, Text.alignmentType.TopCenter, tx.Name);
						Vector3D directionFoldingLine = new Vector3D(folding.StartPoint, folding.EndPoint);
						directionFoldingLine.Normalize();
						// The rotation keeps the label parallel to its line and readable: acos of
						// the direction's X signed by its Y, ±π mapped to 0, near-vertical taken
						// as π/2, then folded into [−π/2, π/2]. Example: direction (−0.707, 0.707)
						// gives 3π/4, which folds to 3π/4 − π = −π/4.
						double rotationAngle = Vector3D.AngleBetween(directionFoldingLine, Vector3D.AxisX);
						if (Math.Abs(directionFoldingLine.X) > tolerance)
						{
							rotationAngle = Math.Acos(directionFoldingLine.X);
							rotationAngle *= Math.Sign(directionFoldingLine.Y);

							if (Math.Abs((Math.Abs(rotationAngle) - Math.PI)) < tolerance)
							{
								rotationAngle = 0;
							}
						}
						else
						{
							rotationAngle = Math.PI / 2;
						}

						if (rotationAngle < -Math.PI / 2)
						{
							rotationAngle += Math.PI;
						}
						else if (rotationAngle > Math.PI / 2)
						{
							rotationAngle -= Math.PI;
						}

						angleTxt.Rotate(rotationAngle, Vector3D.AxisZ);

						// (−sin, cos) is the unit normal to the left of the text direction, so the
						// label sits TextOffset from the line's midpoint on that side; at angle 0
						// it moves straight up.
						Vector3D translateVector = new Vector3D(-1 * Math.Sin(rotationAngle), Math.Cos(rotationAngle));
						angleTxt.Translate(middleX.X + dimStyle.TextOffset * translateVector.X, middleX.Y + dimStyle.TextOffset * translateVector.Y);

						// Labels always take color index 7, whatever the drawing styles say.
						System.Drawing.Color col = LineTypesManager._colorMgr.GetColorFromACI(7);
						(angleTxt as Entity).ColorMethod = colorMethodType.byEntity;
						(angleTxt as Entity).Color = col;
						(angleTxt as Entity).LayerName = IxreZa.IxreZa.DefaultSettings.Texts[374];
						model.Entities.Add(angleTxt);

						// The styled clone is added and the original removed, so each fold is
						// drawn once.
						DecorateLine(angle, folding, model);

						model.Entities.Remove(foldingLines[i]);
					}
				}
			}
		}

		/// <summary>
		/// Styles a folding line from the drawing style at index 16, dashed when the bend angle is
		/// negative, and adds end marks styled from the style at index 3. CoefHP is the length of a
		/// segment laid over the line at each end and CoefEP the length of a mark perpendicular to
		/// it; both come from settings with commas turned into dots before parsing.
		/// </summary>
		private static void DecorateLine(double angle, Line line, Model model)
		{
			List<Entity> entToAdd = new List<Entity>();

			Point3D startPoint = line.StartPoint;
			Point3D endPoint = line.EndPoint;


			bool pointill = false;
			if (angle < 0)
			{
				pointill = true;
			}

			double CoefHP;
			double CoefEP;

			string tempSMar = PROFIRSTSettings.GetGALVALIASetting("Settings", "TPliMarquage", "5");
			string tempSSym = PROFIRSTSettings.GetGALVALIASetting("Settings", "TPliSymbol", "2");

			tempSMar = tempSMar.Replace(',', '.');
			tempSSym = tempSSym.Replace(',', '.');

			CoefHP = CustomConverters.StringToDouble(tempSMar);
			CoefEP = CustomConverters.StringToDouble(tempSSym);

			double LongueurLi = line.Length();

			(line as Entity).LineWeightMethod = colorMethodType.byEntity;
			(line as Entity).LineTypeMethod = colorMethodType.byEntity;
			(line as Entity).ColorMethod = colorMethodType.byEntity;

			// Line color comes from the color index of the drawing style at index 16.
			System.Drawing.Color col = LineTypesManager._colorMgr.GetColorFromACI(PreselectionsPF[16].ACADColorIndex);
			(line as Entity).Color = col;

			// Only the weight follows this style's pattern index; the dash comes from the angle's
			// sign below.
			switch (PreselectionsPF[16].LinePatternIndex)
			{
				case 1:
				default:
					(line as Entity).LineWeight = 1.5f;
					break;
				case 2:
					(line as Entity).LineWeight = 1f;
					break;
				case 3:
					(line as Entity).LineWeight = 1f;
					break;
				case 4:
					(line as Entity).LineWeight = 1f;
					break;
				case 5:
					(line as Entity).LineWeight = 1f;
					break;
				case 6:
					(line as Entity).LineWeight = 1f;
					break;
			}


			if (pointill)
			{
				(line as Entity).LineTypeName = "BigStipples";
			}
			else
			{
				(line as Entity).LineTypeName = null;
			}

			if (MatchPFLayer && PreselectionsPF[16].Name != null)
			{
				if (!model.Layers.Contains(PreselectionsPF[16].Name))
				{
					model.Layers.Add(PreselectionsPF[16].Name);
				}
				(line as Entity).LayerName = PreselectionsPF[16].Name;
			}

			entToAdd.Add(line);

			// Marks need a line longer than tolerance and a nonzero CoefHP. CoefHP shrinks on
			// short lines so the two end segments leave a gap: length 8 with CoefHP 5 fails 8 < 11
			// and gets 8/2 − 1 = 3; lines of length 2 or less get CoefHP ≤ 0 and no overlay
			// segments.
			if (LongueurLi > tolerance && CoefHP != 0)
			{
				if (LongueurLi < ((2 * CoefHP) + 1))
				{
					CoefHP = LongueurLi / 2 - 1;
				}

				// Unit direction of the line; (−vecY, vecX) is its left normal, used for the
				// perpendicular marks.
				double vecX = (endPoint.X - startPoint.X) / LongueurLi;
				double vecY = (endPoint.Y - startPoint.Y) / LongueurLi;
				Point3D pFeuilleA = null;
				Point3D pFeuilleB = null;

				List<Line> lstHP = new List<Line>();

				if (CoefHP > 0)
				{
					pFeuilleA = new Point3D(startPoint.X, startPoint.Y);
					pFeuilleB = new Point3D(startPoint.X + vecX * CoefHP, startPoint.Y + vecY * CoefHP);
					lstHP.Add(new Line(pFeuilleA, pFeuilleB));

					pFeuilleA = new Point3D(endPoint.X, endPoint.Y);
					pFeuilleB = new Point3D(endPoint.X - vecX * CoefHP, endPoint.Y - vecY * CoefHP);
					lstHP.Add(new Line(pFeuilleA, pFeuilleB));
				}

				// Perpendicular marks of length CoefEP stand on the left side, CoefHP in from each
				// end; the test fails only when CoefEP is near zero.
				if (Math.Abs(vecY * CoefEP) > tolerance || Math.Abs(-vecX * CoefEP) > tolerance)
				{
					pFeuilleA = new Point3D(startPoint.X + vecX * CoefHP, startPoint.Y + vecY * CoefHP);
					pFeuilleB = new Point3D(startPoint.X + vecX * CoefHP - vecY * CoefEP, startPoint.Y + vecY * CoefHP + vecX * CoefEP);
					lstHP.Add(new Line(pFeuilleA, pFeuilleB));

					pFeuilleA = new Point3D(endPoint.X - vecX * CoefHP, endPoint.Y - vecY * CoefHP);
					pFeuilleB = new Point3D(endPoint.X - vecX * CoefHP - vecY * CoefEP, endPoint.Y - vecY * CoefHP + vecX * CoefEP);
					lstHP.Add(new Line(pFeuilleA, pFeuilleB));
				}

				// For a negative angle each perpendicular mark gets a hook of length CoefEP from
				// its tip, pointing toward the nearer end of the line.
				if (pointill)
				{
					if (Math.Abs(vecX * CoefEP) > tolerance || Math.Abs(vecY * CoefEP) > tolerance)
					{
						pFeuilleA = new Point3D(startPoint.X + vecX * CoefHP - vecY * CoefEP, startPoint.Y + vecY * CoefHP + vecX * CoefEP);
						pFeuilleB = new Point3D(startPoint.X + vecX * CoefHP - vecY * CoefEP - vecX * CoefEP, startPoint.Y + vecY * CoefHP + vecX * CoefEP - vecY * CoefEP);
						lstHP.Add(new Line(pFeuilleA, pFeuilleB));

						pFeuilleA = new Point3D(endPoint.X - vecX * CoefHP - vecY * CoefEP, endPoint.Y - vecY * CoefHP + vecX * CoefEP);
						pFeuilleB = new Point3D(endPoint.X - vecX * CoefHP - vecY * CoefEP + vecX * CoefEP, endPoint.Y - vecY * CoefHP + vecX * CoefEP + vecY * CoefEP);
						lstHP.Add(new Line(pFeuilleA, pFeuilleB));
					}
				}

				if (lstHP != null && lstHP.Count() > 0)
				{
					foreach (Line item in lstHP)
					{
						(item as Entity).LineWeightMethod = colorMethodType.byEntity;
						(item as Entity).LineTypeMethod = colorMethodType.byEntity;
						(item as Entity).ColorMethod = colorMethodType.byEntity;

						(item as Entity).Color = LineTypesManager._colorMgr.GetColorFromACI(PreselectionsPF[3].ACADColorIndex);

						// Same pattern mapping as the static constructor, here also setting the
						// dash name.
						switch (PreselectionsPF[3].LinePatternIndex)
						{
							case 1:
							default:
								(item as Entity).LineWeight = 1.5f;
								(item as Entity).LineTypeName = null;
								break;
							case 2:
								(item as Entity).LineWeight = 1f;
								(item as Entity).LineTypeName = null;
								break;
							case 3:
								(item as Entity).LineWeight = 1f;
								(item as Entity).LineTypeName = LP_BigStipples.Name;
								break;
							case 4:
								(item as Entity).LineWeight = 1f;
								(item as Entity).LineTypeName = LP_SmallStipples.Name;
								break;
							case 5:
								(item as Entity).LineWeight = 1f;
								(item as Entity).LineTypeName = LP_OneBigOneSmallStipples.Name;
								break;
							case 6:
								(item as Entity).LineWeight = 1f;
								(item as Entity).LineTypeName = LP_OneBigTwoSmallStipples.Name;
								break;

						}

						if (MatchPFLayer && PreselectionsPF[3].Name != null)
						{
							if (!model.Layers.Contains(PreselectionsPF[3].Name))
							{
								model.Layers.Add(PreselectionsPF[3].Name);
							}
							(item as Entity).LayerName = PreselectionsPF[3].Name;
						}

						entToAdd.Add(item);
					}
				}


			}

			// The restyled line and its marks are added in one call; the list always holds at
			// least the line.
			if (entToAdd != null && entToAdd.Count() > 0)
			{
				model.Entities.AddRange(entToAdd);
			}

			model.Invalidate();
		}

		/// <summary>
		/// Builds a fold label from one line of the fold file and returns the bend angle through
		/// angleValue. After commas become dots the text is split on spaces: the first word is the
		/// angle, shown with a degree sign; the second becomes the radius "R" part; an optional
		/// third becomes a "V" part. Example: "90 ab12,3456" with 2 decimals gives "90° R12.35".
		/// With fewer than two words the original text is returned and the angle stays 0.
		/// </summary>
		private static string ChangeText(string text, out double angleValue)
		{
			string result = text;

			angleValue = 0;

			text = text.Replace(',', '.');

			string[] words = text.Split(' ');
			string angle;
			string rayon;
			string vertical;

			if (words != null && words.Count() > 1)
			{
				angle = words[0];

				angleValue = CustomConverters.StringToDouble(angle);

				angle = angle + "°";

				rayon = words[1];

				// The first two characters of the second word are dropped; a word shorter than two
				// characters makes Remove throw.
				rayon = rayon.Remove(0, 2);

				double up = CustomConverters.StringToDouble(rayon);
				// nbDecimal is floored to whole places; midpoints round away from zero and the
				// value is printed with the invariant culture, so the label always uses a dot.
				up = Math.Round(up, (int)Math.Floor(nbDecimal), MidpointRounding.AwayFromZero);
				rayon = up.ToString(CultureInfo.InvariantCulture);
				rayon = rayon.Insert(0, "R");

				result = angle + " " + rayon;

				// Only exactly three words add the V part; a fourth word leaves just angle and
				// radius.
				if (words.Count() == 3)
				{
					vertical = words[2];

					vertical = vertical.Remove(0, 2);

					vertical = vertical.Insert(0, "V");

					result = result + " " + vertical;
				}
			}

			return result;
		}

		/// <summary>
		/// Adds a diameter dimension to full circles and a radius dimension to arcs, including arcs
		/// inside composite curves, labelling each distinct radius once. radiusList is shared, so a
		/// circle and an arc with radii within tolerance get one label, the circle's. It uses its
		/// own local dimension style rather than the shared one.
		/// </summary>
		private static void DrawCirclesAndArcsInfos(Model model)
		{
			List<Entity> circles = model.Entities.Where(x => x is Circle && !(x is Arc)).ToList();

			List<Entity> arcs = model.Entities.Where(x => x is Arc).ToList();

			List<Entity> composites = model.Entities.Where(x => x is CompositeCurve).ToList();

			List<double> radiusList = new List<double>();

			string layerName = "AutoDimension";

			List<Entity> entities = model.Entities.Where(x => x.Visible).ToList();
			if (entities == null || entities.Count() == 0)
			{
				return;
			}

			PFDimStyle dimStyle = new PFDimStyle();
			PFDimStyle.colorMgr = LineTypesManager._colorMgr;

			// A new style is sized from the diagonal of the visible entities when not yet
			// initialized.
			if (!dimStyle.IsInitialized)
			{
				model.Entities.Regen();
				Environment.EvaluateBoundingBox(entities, out Point3D down_left, out Point3D up_right);
				if (up_right == null || down_left == null)
				{
					model.Entities.Regen();
					model.Invalidate();
					Environment.EvaluateBoundingBox(entities, out down_left, out up_right);
				}
				dimStyle.Regen(down_left.DistanceTo(up_right));
			}

			dimStyle.Decimals = (int)nbDecimal;
			dimStyle.ArrowsType = CADSettings.ArrowType.Classic;
			dimStyle.ArrowsLocation = elementPositionType.Inside;
			dimStyle.DimensionTextColor = LineTypesManager._colorMgr.GetColorFromACI(7);
			// With the "IndCotRSup" setting at "1", only radii above the "RCotMin" limit are
			// labelled; "1" and 10 are the fallbacks passed.
			bool ignRSup = IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "IndCotRSup", "1") == "1";
			double diLimRSup = 10;
			diLimRSup = CustomConverters.StringToDouble(IxreZa.IxreZa.DefaultSettings.GetGALVALIASetting("Settings", "RCotMin", "10"));


			double ilimRsup = diLimRSup;
			if (circles != null && circles.Count() > 0)
			{
				foreach (var item in circles)
				{
					Circle tmpCircle = item as Circle;
					double radius = tmpCircle.Radius;
					if (radiusList.Count() == 0 || !radiusList.Any(x => Math.Abs(x - radius) < tolerance))
					{
						if (!ignRSup || radius > ilimRsup)
						{
							// The dimension refers to a copy on the XY plane, not to the drawing's
							// own circle.
							Circle dupliCircle = new Circle(Plane.XY, tmpCircle.Center, tmpCircle.Radius);

							// Text goes up and right of the circle: radius 10 and text height 6
							// give x = cx + 22·0.7 + 12 = cx + 27.4 and y = cy + 15.4 − 6 = cy +
							// 9.4.
							var xX = tmpCircle.Center.X + (radius + 2 * textHeight) * 0.7 + 2 * textHeight;
							var yY = tmpCircle.Center.Y + (radius + 2 * textHeight) * 0.7 - textHeight;

							Point3D txtLocation = new Point3D(xX, yY);

							PFDiametricDim PFDim = PFDiametricDim.CreateNew(model, dimStyle, dupliCircle, txtLocation);
							PFDim.EntityData = layerName;
							PFDim.LayerName = IxreZa.IxreZa.DefaultSettings.Texts[374];

							radiusList.Add(radius);

							model.Entities.Add(PFDim);
						}
					}
				}
			}

			if (composites != null && composites.Count() > 0)
			{
				foreach (var item in composites)
				{
					CompositeCurve tmp = item as CompositeCurve;
					// Arcs inside composite curves join the arc list and are labelled like free
					// arcs.
					if (tmp.CurveList.Any(x => x is Arc))
					{
						foreach (var lst in tmp.CurveList)
						{
							Entity ent = lst as Entity;
							if (ent is Arc)
							{
								arcs.Add(ent as Arc);
							}
						}
					}
				}
			}

			if (arcs != null && arcs.Count() > 0)
			{
				foreach (var item in arcs)
				{
					Arc tmpArc = item as Arc;
					double radius = tmpArc.Radius;
					if (radiusList.Count() == 0 || !radiusList.Any(x => Math.Abs(x - radius) < tolerance))
					{
						if (!ignRSup || radius > ilimRsup)
						{
							// Arcs also need a radius below the user's maximum arc dimension
							// radius; circles have no such cap.
							if (radius < UnfoldSettings.UserMode._dMaxArcDimensionRadius)
							{
								Arc dupliArc = new Arc(Plane.XY, tmpArc.Center, tmpArc.Radius, tmpArc.StartPoint, tmpArc.EndPoint);

								// The leader point is taken 1% of the domain before the arc's
								// midpoint, then moved 1.5 text sizes away from the centre along
								// each axis so the text clears the arc.
								tmpArc.ClosestPointTo(tmpArc.MidPoint, out double param);
								Point3D arcPoint = tmpArc.PointAt(param - tmpArc.Domain.Length / 100);

								if (arcPoint.X > tmpArc.Center.X)
								{
									arcPoint.X += 1.5 * dimStyle.TextSize;
								}
								else
								{
									arcPoint.X -= 1.5 * dimStyle.TextSize;
								}

								if (arcPoint.Y > tmpArc.Center.Y)
								{
									arcPoint.Y += 1.5 * dimStyle.TextSize;
								}
								else
								{
									arcPoint.Y -= 1.5 * dimStyle.TextSize;
								}

								PFRadialDim PFRad = PFRadialDim.CreateNew(model, dimStyle, dupliArc, arcPoint);
								PFRad.EntityData = layerName;
								PFRad.LayerName = IxreZa.IxreZa.DefaultSettings.Texts[374];
								radiusList.Add(radius);

								model.Entities.Add(PFRad);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds the linear dimensions listed in the measurement file, one per comma-separated line
		/// of at least 8 fields: kind, x1, y1, x2, y2, text x, text y, quoted orientation. Only
		/// kind "LinearDim" with orientation HORZ, VERT or PARALLEL gives a dimension; other lines
		/// are skipped. Coordinates are shifted by −Translation, the shift applied to the views
		/// block, so the dimensions land on the views.
		/// </summary>
		private static void Draw4vDimensions(Model model, string mesFilePath, Vector3D Translation)
		{
			if (!File.Exists(mesFilePath))
			{
				return;
			}

			var tfMes = File.ReadAllLines(mesFilePath);
			// VERT dimensions use a plane turned 90° about Z, whose X axis is the world Y axis.
			Plane planeYX = Plane.XY.Clone() as Plane;
			planeYX.Rotate(Math.PI * 0.5, Vector3D.AxisZ);

			PFLinearDim dim = null;
			foreach (var line in tfMes)
			{
				string[] vals = line.Split(',');
				if (vals.Length >= 8)
				{
					double x1 = 0;
					double y1 = 0;
					double x2 = 0;
					double y2 = 0;
					double xP = 0;
					double yP = 0;
					// A field that fails to parse leaves 0, the value TryParse sets on failure,
					// and the line is still used.
					double.TryParse(vals[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out x1);
					double.TryParse(vals[2], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out y1);
					double.TryParse(vals[3], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out x2);
					double.TryParse(vals[4], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out y2);
					double.TryParse(vals[5], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out xP);
					double.TryParse(vals[6], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out yP);
					dim = null;
					if (vals[0] == "LinearDim")
					{
						//horizontal, vertical, parallèle
						string p1 = vals[7].Trim('"');
						switch (p1)
						{
							case DimensionTypes.Horizontal:
								dim = PFLinearDim.CreateNew(model, dimStyle, Plane.XY, new Point3D(x1 - Translation.X, y1 - Translation.Y), new Point3D(x2 - Translation.X, y2 - Translation.Y), new Point3D(xP - Translation.X, yP - Translation.Y));
								break;
							case DimensionTypes.Vertical:
								dim = PFLinearDim.CreateNew(model, dimStyle, planeYX, new Point3D(x1 - Translation.X, y1 - Translation.Y), new Point3D(x2 - Translation.X, y2 - Translation.Y), new Point3D(xP - Translation.X, yP - Translation.Y));
								break;
							case DimensionTypes.Parallel:
								Vector3D dir = new Vector3D(x2 - x1, y2 - y1);
								dir.Normalize();
								double angle = dir.AngleInXY;
								// The parallel direction is flipped when it points left, keeping
								// the plane's X axis within ±90° of world X so the text is not
								// upside down; dir2 is its left normal. Example: (−1, 0) has angle
								// π and becomes (1, 0).
								if (angle < -Math.PI / 2)
								{
									dir.Negate();
								}
								else if (angle > Math.PI / 2)
								{
									dir.Negate();
								}
								Vector3D dir2 = new Vector3D(-dir.Y, dir.X);
								Plane pln = new Plane(Point3D.Origin, dir, dir2);
								dim = PFLinearDim.CreateNew(model, dimStyle, pln, new Point3D(x1 - Translation.X, y1 - Translation.Y), new Point3D(x2 - Translation.X, y2 - Translation.Y), new Point3D(xP - Translation.X, yP - Translation.Y));
								break;
							default:
								break;
						}

					}

					if (dim != null)
					{
						dim.LayerName = IxreZa.IxreZa.DefaultSettings.Texts[374];
						model.Entities.Add(dim);
					}
				}
			}
		}

		/// <summary>
		/// Places the title-block texts from DrawingInfos with their origin 2 units right of the
		/// visible extent's right edge and level with its bottom. ModelInfoTextManager is
		/// initialized on each call before inserting, and textHeight sets the text size.
		/// </summary>
		private static void DrawCartouche(Model model, Dictionary<string, string> DrawingInfos)
		{
			model.Entities.Regen();
			model.Invalidate();
			List<Entity> allEntities = model.Entities.Where(x => x.Visible).ToList();
			if (allEntities == null || allEntities.Count() == 0)
			{
				return;
			}

			Environment.EvaluateBoundingBox(allEntities, out Point3D orig, out Point3D term);
			if (term == null || orig == null)
			{
				model.Entities.Regen();
				model.Invalidate();
				Environment.EvaluateBoundingBox(allEntities, out orig, out term);
			}

			if (term != null && orig != null)
			{
				Point3D P0 = new Point3D(term.X + 2, orig.Y); // Cartouche en bas a droite

				ModelInfoTextManager.Initialize(UnfoldSettings.LineTypesManager._colorMgr, PROFIRSTSettings);
				ModelInfoTextManager.InsertTexts(model, P0, textHeight, DrawingInfos);
			}
		}

		/// <summary>
		/// True only for full circles: Arc is excluded separately because it also passes the Circle
		/// test.
		/// </summary>
		public static bool IsCircle(ICurve Ic)
		{
			bool result = Ic is Circle && !(Ic is Arc);
			return result;
		}

		/// <summary>
		/// Removes arcs that duplicate an earlier arc of the same color: radius, centre and
		/// midpoint within 0.05 and end points matching in either direction. Scanning runs from the
		/// end, and the later arc of a matching pair leaves both the group and the model.
		/// </summary>
		public static void DelOverlayArcs(Model imodel)
		{
			List<Entity> lstAllArcsInModel = imodel.Entities.Where(P => P is Arc).ToList();
			List<List<Entity>> lstAllArcsInModelGroupByColor = lstAllArcsInModel.GroupBy(P => P.Color).Select(P => P.ToList()).ToList();

			double tolerance = 0.05;

			foreach (List<Entity> item in lstAllArcsInModelGroupByColor)
			{
				int j = item.Count;
				while (j > 0)
				{
					j--;
					Entity tmp1 = item[j];
					Arc arc1 = tmp1 as Arc;

					for (int k = j - 1; k >= 0; k--)
					{
						Entity tmp2 = item[k];
						Arc arc2 = tmp2 as Arc;
						// Comparing midpoints as well as ends tells a duplicate apart from the
						// complementary arc that shares the same ends.
						if (Math.Abs(arc2.Radius - arc1.Radius) < tolerance && arc2.Center.DistanceTo(arc1.Center) < tolerance && arc2.MidPoint.DistanceTo(arc1.MidPoint) < tolerance)
						{
							if ((arc2.StartPoint.DistanceTo(arc1.StartPoint) < tolerance && arc2.EndPoint.DistanceTo(arc1.EndPoint) < tolerance) || (arc2.StartPoint.DistanceTo(arc1.EndPoint) < tolerance && arc2.EndPoint.DistanceTo(arc1.StartPoint) < tolerance))
							{
								item.Remove(tmp1);
								imodel.Entities.Remove(tmp1);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Merges arcs of the same color, line type, centre and radius, each group sorted by radius
		/// and scanned from the largest down. A pair becomes a circle when together they span more
		/// than 359° with each one's ends on the other; an arc lying inside the other is removed;
		/// arcs overlapping at one end are fused. After any change j is reset to the list count, so
		/// the scan restarts and fused arcs are tested again.
		/// </summary>
		public static void ComputeArcs(Model iModel)
		{
			List<Entity> lstAllArcsInModel = iModel.Entities.Where(P => P is Arc).ToList();
			List<List<Entity>> lstAllArcsInModelGroupByColor = new List<List<Entity>>();
			lstAllArcsInModelGroupByColor = lstAllArcsInModel.GroupBy(P => P.Color).Select(P => P.ToList()).ToList();

			foreach (List<Entity> item in lstAllArcsInModelGroupByColor)
			{
				List<Entity> lstArcsOrderByRadius = item.OrderBy(P => (P as Arc).Radius).ToList();
				double tolerance = 0.05;
				int j = lstArcsOrderByRadius.Count;
				while (j > 1)
				{
					j--;
					int k = j - 1;
					Entity tmp1 = lstArcsOrderByRadius[j];
					if (IsCircle(tmp1 as ICurve))
					{
						continue;
					}

					Arc arc1 = tmp1 as Arc;
					if (arc1.BoxMax == null)
					{
						arc1.Regen(0.01);
					}

					while (k >= 0)
					{
						Entity tmp2 = lstArcsOrderByRadius[k];
						Arc arc2 = tmp2 as Arc;
						if (arc2 != null)
						{
							// The list is sorted by radius, so once an arc is more than 0.1
							// smaller, none further down can match.
							if (arc1.Radius - arc2.Radius > 0.1)
							{
								break;
							}

							if (tmp2.LineTypeName == tmp1.LineTypeName && Math.Abs(arc2.Radius - arc1.Radius) < tolerance && arc2.Center.DistanceTo(arc1.Center) < tolerance)
							{
								if (arc2.BoxMax == null)
								{
									arc2.Regen(0.01);
								}

								// Bounding boxes must touch before the closest-point distances are
								// computed.
								if (arc1.BoxMin.X <= arc2.BoxMax.X && arc1.BoxMin.Y <= arc2.BoxMax.Y && arc2.BoxMin.X <= arc1.BoxMax.X && arc2.BoxMin.Y <= arc1.BoxMax.Y)
								{
									double param;
									// distStart1 and distEnd1 tell whether arc1's ends lie on
									// arc2; distStart2 and distEnd2 tell whether arc2's ends lie
									// on arc1.
									arc1.ClosestPointTo(arc2.StartPoint, out param);
									double distStart2 = arc1.PointAt(param).DistanceTo(arc2.StartPoint);
									arc1.ClosestPointTo(arc2.EndPoint, out param);
									double distEnd2 = arc1.PointAt(param).DistanceTo(arc2.EndPoint);
									arc2.ClosestPointTo(arc1.StartPoint, out param);
									double distStart1 = arc2.PointAt(param).DistanceTo(arc1.StartPoint);
									arc2.ClosestPointTo(arc1.EndPoint, out param);
									double distEnd1 = arc2.PointAt(param).DistanceTo(arc1.EndPoint);

									// Les deux arcs forment un cercle complet
									if (Math.Abs(arc1.AngleInDegrees + arc2.AngleInDegrees) > 359 && distStart1 < tolerance && distEnd1 < tolerance && distStart2 < tolerance && distEnd2 < tolerance)
									{
										Entity circle = new Circle(arc1.Center, arc1.Radius);
										circle.Color = tmp2.Color;
										circle.ColorMethod = tmp2.ColorMethod;
										circle.LineTypeMethod = tmp2.LineTypeMethod;
										circle.LineTypeName = tmp2.LineTypeName;
										circle.LayerName = tmp2.LayerName;
										lstArcsOrderByRadius.Remove(tmp1);
										lstArcsOrderByRadius.Remove(tmp2);
										iModel.Entities.Remove(tmp1);
										iModel.Entities.Remove(tmp2);
										iModel.Entities.Add(circle);
										j = lstArcsOrderByRadius.Count;
										break;
									}

									// Un arc est contenu dans l'autre
									if (arc1.AngleInDegrees < arc2.AngleInDegrees && distStart1 < tolerance && distEnd1 < tolerance)
									{
										lstArcsOrderByRadius.Remove(tmp1);
										iModel.Entities.Remove(tmp1);
										j = lstArcsOrderByRadius.Count;
										break;
									}

									if (arc2.AngleInDegrees < arc1.AngleInDegrees && distStart2 < tolerance && distEnd2 < tolerance)
									{
										lstArcsOrderByRadius.Remove(tmp2);
										iModel.Entities.Remove(tmp2);
										j = lstArcsOrderByRadius.Count;
										break;
									}

									// Les arcs se chevauchent : fusion en un seul arc
									Arc newArc = null;
									// Fusing uses a three-point arc: it starts at arc2's end not
									// on arc1, passes through arc2's other end, and finishes at
									// arc1's end not on arc2. Example: arc1's start on arc2 and
									// arc2's end on arc1 give the arc from arc2.StartPoint through
									// arc2.EndPoint to arc1.EndPoint.
									if (distStart1 < tolerance)
									{
										if (distStart2 < tolerance)
										{
											newArc = new Arc(arc2.EndPoint, arc2.StartPoint, arc1.EndPoint);
										}
										else if (distEnd2 < tolerance)
										{
											newArc = new Arc(arc2.StartPoint, arc2.EndPoint, arc1.EndPoint);
										}
									}

									if (newArc == null && distEnd1 < tolerance)
									{
										if (distStart2 < tolerance)
										{
											newArc = new Arc(arc2.EndPoint, arc2.StartPoint, arc1.StartPoint);
										}
										else if (distEnd2 < tolerance)
										{
											newArc = new Arc(arc2.StartPoint, arc2.EndPoint, arc1.StartPoint);
										}
									}

									if (newArc != null)
									{
										newArc.Color = tmp1.Color;
										newArc.ColorMethod = tmp1.ColorMethod;
										newArc.LineTypeName = tmp1.LineTypeName;
										newArc.LayerName = tmp1.LayerName;
										newArc.LineTypeMethod = tmp1.LineTypeMethod;
										// The fused arc takes j's slot before both originals are
										// removed, then the scan restarts from the top of the
										// list.
										lstArcsOrderByRadius.Insert(j, newArc);
										lstArcsOrderByRadius.Remove(tmp1);
										lstArcsOrderByRadius.Remove(tmp2);
										iModel.Entities.Remove(tmp1);
										iModel.Entities.Remove(tmp2);
										iModel.Entities.Add(newArc);
										j = lstArcsOrderByRadius.Count;
										break;
									}
								}
							}
						}
						k--;
					}
				}
			}
		}

		/// <summary>
		/// Replaces each pair of arcs sharing centre, radius, color, weight and line type, with end
		/// points matching in either order, by one circle carrying arc1's style; an arc2 already
		/// paired is skipped. Removals and additions are collected first and applied after the
		/// scan, so the arc list does not change while it is read.
		/// </summary>
		private static void ReplaceArc(Model model)
		{
			if (model != null && model.Entities != null && model.Entities.Count() > 0)
			{
				List<Entity> arcs = model.Entities.Where(x => x is Arc).ToList();
				if (arcs != null && arcs.Count() > 0)
				{
					List<Entity> circlesToAdd = new List<Entity>();
					List<Entity> arcsToRemove = new List<Entity>();
					for (int i = 0; i < arcs.Count() - 1; i++)
					{
						Arc arc1 = arcs[i] as Arc;
						for (int j = i + 1; j < arcs.Count(); j++)
						{
							Arc arc2 = arcs[j] as Arc;
							if (!arcsToRemove.Contains(arc2) && arc1.Center.DistanceTo(arc2.Center) < tolerance && Math.Abs(arc1.Radius - arc2.Radius) < tolerance && arc1.Color == arc2.Color && arc1.LineWeight == arc2.LineWeight && arc1.LineTypeName == arc2.LineTypeName)
							{
								if ((arc1.StartPoint.DistanceTo(arc2.StartPoint) < tolerance && arc1.EndPoint.DistanceTo(arc2.EndPoint) < tolerance) || (arc1.StartPoint.DistanceTo(arc2.EndPoint) < tolerance && arc1.EndPoint.DistanceTo(arc2.StartPoint) < tolerance))
								{
									Circle circle = new Circle(arc1.Center, arc1.Radius);
									circle.ColorMethod = arc1.ColorMethod;
									circle.LineTypeMethod = arc1.LineTypeMethod;
									circle.LineWeightMethod = arc1.LineWeightMethod;
									circle.Color = arc1.Color;
									circle.LineTypeName = arc1.LineTypeName;
									circle.LineWeight = arc1.LineWeight;
									circle.LayerName = arc1.LayerName;
									arcsToRemove.Add(arc1);
									arcsToRemove.Add(arc2);
									circlesToAdd.Add(circle);
									break;
								}
							}
						}
					}

					if (arcsToRemove != null && arcsToRemove.Count() > 0)
					{
						foreach (Entity item in arcsToRemove)
						{
							model.Entities.Remove(item);
						}
					}

					if (circlesToAdd != null && circlesToAdd.Count() > 0)
					{
						model.Entities.AddRange(circlesToAdd);
					}
				}
			}
		}
		#endregion
	}

}
#endregion
