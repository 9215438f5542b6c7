/*
 * Selects, from a set of drawing entities, a contour that starts at the first connected element,
 * and collects the remaining elements that pass a bounding-box test and
 * SelectKeep_SuppressCtrsOutsideCtrExterne, returning the defects found along the way. SelectKeep
 * first builds connected elements and gives solid ones a common line type. It then removes
 * overlapping lines, circles, arcs, composite curves and other curves. Next it moves the tracked
 * starting curve Ctr0 to the front. From there it either uses a closed composite or circle
 * directly, or searches a chain with ExeSelectJointTree and turns it into one contour by
 * reorienting, exploding, trimming, connecting and removing loops. When one kind of curve reaches
 * 20000 elements, the overlay and segment-merging passes run on GridList cells instead of the
 * whole list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using ACADColorMgr.WPF;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using GalviLia.Geometry.CurveConverters;
using GalviLia.Geometry.Data;
using log4net;

namespace GalviLia.Geometry.Keep {
	public partial class KeepUtilities : WorkUnit {

		// ------------------- FONCTION PRINCIPALE -------------------

		public List<GalviLia.Geometry.Data.Defect> SelectKeep(Model DevDeptModel, List<Entity> AllLst, ref List<ICurve> Contours, double PrecisionKEEP, ref List<Entity> oLstSelectEntity, ref List<Entity> oLstSuppEntity) {
			// Returns null when no connected element exists, when AllLst is empty or when contour
			// building leaves no curve; when no loop is found it returns the defects early without
			// adding anything to oLstSelectEntity.
			Dictionary<ColorsMapping.IDKEEPColors, Color> KeepColors = PFC.DefaultMappings;
			Color ConstructionColors = PFC.DefaultMappings[ColorsMapping.IDKEEPColors.Construction];
			bool StopOnInternContours = true;
			double toCACurvesAccuracy = 0;
			Color cutColors = PFC.DefaultMappings[ColorsMapping.IDKEEPColors.CutCW];
			List<Data.Defect> oDefects = new List<Data.Defect>();
			CurveTools CRV = new CurveTools();
			//variante devdept
			List<Data.JointElement> AllJntElts = CRV.GetConnectedCurves(AllLst, DevDeptModel);
			// " " is a sentinel for no solid line type seen yet; null instead means a solid
			// element had no line type name.
			string LineTypNameCtrExt = " ";
			// Iterates a copy via ToList so elements with a null curve can be removed from
			// AllJntElts inside the loop; the first named solid element sets the shared name, and
			// a solid element without one forces null and ends the scan.
			foreach (Data.JointElement JE in AllJntElts.ToList()) {
				if (JE.Ic == null) {
					AllJntElts.Remove(JE);
				}
				if (JE.SolidLine & JE.LineTypeName == null) {
					LineTypNameCtrExt = null;
					break;
				} else if (JE.SolidLine & LineTypNameCtrExt == " ") {
					LineTypNameCtrExt = JE.LineTypeName;
				}
			}
			// Every solid element and its underlying entity receive that common line type name,
			// which may be null.
			foreach (Data.JointElement JE in AllJntElts) {
				if (JE.SolidLine) {
					JE.LineTypeName = LineTypNameCtrExt;
					((Entity)JE.Ic).LineTypeName = LineTypNameCtrExt;
				}
			}
			// Indexing an empty list throws, so an input with no connected elements makes the
			// method return null here.
			try {
				ClickEnt.LineTypName = AllJntElts[0].LineTypeName;
			} catch {
				return null;
			}
			// The first element's color overwrites the CutCW entry of KeepColors, which later
			// colors the resulting contour.
			ClickEnt.Color = AllJntElts[0].Color;
			KeepColors[ColorsMapping.IDKEEPColors.CutCW] = ClickEnt.Color;

			ClickEnt.SolidLine = false;

			// The first element counts as solid when it has no line type name or when its model
			// line type has an empty pattern.
			if (ClickEnt.LineTypName != null) {
				if (DevDeptModel.LineTypes[ClickEnt.LineTypName].Pattern.Length == 0) {
					ClickEnt.SolidLine = true;
				}
			} else {
				ClickEnt.SolidLine = true;
			}

			List<Data.JointElement> AllSelection = new List<Data.JointElement>();
			double LengthMax = 0;
			double PrecisionKEEPDef = PrecisionKEEP;
			if (AllLst.Count == 0) {
				return null;
			}
			ICurve Ctr = null;
			Entity BBox = null;
			Stopwatch myStopWatch = new Stopwatch();
			myStopWatch.Start();
			ICurve Ctr0 = AllJntElts[0].Ic;
			// Example: with 25000 lines, the lines are split out, GridList divides them into cells
			// plus the Tampon list, each list is deduplicated separately and appended after the
			// non-line elements; below 20000 the whole list is processed in one call.
			if (AllJntElts.ToList().Where(X => X.Ic is Line).ToList().Count() < 20000) {
				// Ctr0 is passed by ref, so each pass may update which curve is the starting one,
				// and the later search for it uses the latest value.
				DelOverlayLines(ref AllJntElts, ClickEnt.Color, ref Ctr0, true);
			} else {
				List<Data.JointElement> Tampon = new List<Data.JointElement>();
				List<Data.JointElement> AllTampon = AllJntElts.Where(X => !(X.Ic is Line)).ToList();
				List<Data.JointElement> AllTampon2 = AllJntElts.Where(X => X.Ic is Line).ToList();
				List<List<Data.JointElement>> newgrid = GridList(AllTampon2, ref Tampon);
				AllJntElts = AllTampon;
				newgrid.Add(Tampon);
				foreach (List<Data.JointElement> curlist in newgrid) {
					List<Data.JointElement> newcurlist = curlist;
					DelOverlayLines(ref newcurlist, ClickEnt.Color, ref Ctr0, true);
					AllJntElts.AddRange(newcurlist);
				}
			}
			myStopWatch.Stop();
			Console.WriteLine("DelOverlayLines() tps = " + myStopWatch.ElapsedMilliseconds);

			myStopWatch = new Stopwatch();
			myStopWatch.Start();
			// Same size-based split as for lines, applied to circles.
			if (AllJntElts.ToList().Where(X => IsCircle(X.Ic)).ToList().Count() < 20000) {
				DelOverlayCircles(ref AllJntElts, ClickEnt.Color, ref Ctr0, true);
			} else {
				List<Data.JointElement> Tampon = new List<Data.JointElement>();
				List<Data.JointElement> AllTampon = AllJntElts.Where(X => !IsCircle(X.Ic)).ToList();
				List<Data.JointElement> AllTampon2 = AllJntElts.Where(X => IsCircle(X.Ic)).ToList();
				List<List<Data.JointElement>> newgrid = GridList(AllTampon2, ref Tampon);
				AllJntElts = AllTampon;
				newgrid.Add(Tampon);
				foreach (List<Data.JointElement> curlist in newgrid) {
					List<Data.JointElement> newcurlist = curlist;
					DelOverlayCircles(ref newcurlist, ClickEnt.Color, ref Ctr0, true);
					AllJntElts.AddRange(newcurlist);
				}
			}
			myStopWatch.Stop();
			Console.WriteLine("DelOverlayCircles() tps = " + myStopWatch.ElapsedMilliseconds);

			myStopWatch = new Stopwatch();
			myStopWatch.Start();
			// Same split applied to arcs; the overlay passes after this one always run on the
			// whole list.
			if (AllJntElts.ToList().Where(X => X.Ic is Arc).ToList().Count() < 20000) {
				DelOverlayArcs(ref AllJntElts, ClickEnt.Color, ref Ctr0, true);
			} else {
				List<Data.JointElement> Tampon = new List<Data.JointElement>();
				List<Data.JointElement> AllTampon = AllJntElts.Where(X => !(X.Ic is Arc)).ToList();
				List<Data.JointElement> AllTampon2 = AllJntElts.Where(X => X.Ic is Arc).ToList();
				List<List<Data.JointElement>> newgrid = GridList(AllTampon2, ref Tampon);
				AllJntElts = AllTampon;
				newgrid.Add(Tampon);
				foreach (List<Data.JointElement> curlist in newgrid) {
					List<Data.JointElement> newcurlist = curlist;
					DelOverlayArcs(ref newcurlist, ClickEnt.Color, ref Ctr0, true);
					AllJntElts.AddRange(newcurlist);
				}
			}
			myStopWatch.Stop();
			Console.WriteLine("DelOverlayArcs() tps = " + myStopWatch.ElapsedMilliseconds);
			myStopWatch = new Stopwatch();
			myStopWatch.Start();
			DelOverlayArcsCircles(ref AllJntElts, ClickEnt.Color, ref Ctr0);
			myStopWatch.Stop();
			Console.WriteLine("DelOverlayArcsCircles() tps = " + myStopWatch.ElapsedMilliseconds);
			//supprimer circles qui overlapent des arcs

			myStopWatch = new Stopwatch();
			myStopWatch.Start();
			DelOverlayCompositeCurves(ref AllJntElts, ClickEnt.Color, ref Ctr0);
			myStopWatch.Stop();
			Console.WriteLine("DelOverlayCompositeCurves() tps = " + myStopWatch.ElapsedMilliseconds);
			//supprimer compocurviees qui overlapent des arcs

			myStopWatch = new Stopwatch();
			myStopWatch.Start();
			DelOverlayCurves(ref AllJntElts, ClickEnt.Color, ref Ctr0, true);
			myStopWatch.Stop();
			Console.WriteLine("DelOverlayCurves() tps = " + myStopWatch.ElapsedMilliseconds);
			//supprimer compocurvies qui overlapent des autres entites

			myStopWatch = new Stopwatch();
			myStopWatch.Start();
			//trouver la copie
			foreach (Data.JointElement JE in AllJntElts) {
				// Moves the starting curve to index 0, where the closed checks and the joint-tree
				// search read it; the break right after changing the list is needed, since
				// continuing the foreach would throw.
				if (JE.Ic == Ctr0) {
					AllJntElts.Remove(JE);
					AllJntElts.Insert(0, JE);
					break;
				}
			}
			bool Okboucle = false;
			bool closed = false;
			bool isCircleClosed = false;
			// A closed composite curve or a circle at the front is already a contour, so the
			// joint-tree search is skipped.
			if (AllJntElts[0].Ic is CompositeCurve && AllJntElts[0].Ic.IsClosed) {
				Okboucle = true;
				closed = true;
			} else if (IsCircle(AllJntElts[0].Ic)) {
				Okboucle = true;
				isCircleClosed = true;
			} else {
				// Up to three attempts: without stopping on inner contours, then with
				// StopOnInternContours and fresh defects, then after RemplaceSegREC and
				// ComputeArcs rework segments and arcs, with a cleared selection; only the last
				// attempt's defects are kept.
				Okboucle = ExeSelectJointTree(AllJntElts, ref AllSelection, _Tolerance, PrecisionKEEPDef, ref LengthMax, ref oDefects, false);
				//si pas closed
				if (StopOnInternContours & !Okboucle) {
					oDefects = new List<Data.Defect>();
					Okboucle = ExeSelectJointTree(AllJntElts, ref AllSelection, _Tolerance, PrecisionKEEPDef, ref LengthMax, ref oDefects, StopOnInternContours);
				}
				if (!Okboucle) {
					RemplaceSegREC(ref AllJntElts, _Tolerance, true, Ctr0 is Line, true);
					ComputeArcs(ref AllJntElts, _Tolerance, true, Ctr0 is Arc, true);
					oDefects = new List<Data.Defect>();
					AllSelection = new List<Data.JointElement>();

					oDefects = new List<Data.Defect>();
					Okboucle = ExeSelectJointTree(AllJntElts, ref AllSelection, _Tolerance, PrecisionKEEPDef, ref LengthMax, ref oDefects, StopOnInternContours);
				}
			}
			myStopWatch.Stop();
			Console.WriteLine("ExeSelectJointTree() tps = " + myStopWatch.ElapsedMilliseconds);
			List<ICurve> Curves = new List<ICurve>();

			if (closed & AllJntElts[0].Ic is LinearPath) {
				AllJntElts[0].Ic = AllJntElts[0].Ic.GetNurbsForm();
			}

			// A closed circle or closed composite becomes the contour as is; a failed search
			// returns the defects without selecting anything.
			if (isCircleClosed) {
				Ctr = AllJntElts[0].Ic;
			} else if ((Okboucle & closed)) {
				Ctr = AllJntElts[0].Ic;
			} else if (Okboucle & !closed) {
				// For an open chain, each selected element's original entity goes to
				// oLstSelectEntity while its JointElement gets a clone and leaves AllJntElts, so
				// the processing below changes clones rather than those entities.
				RemplaceSegREC(ref AllJntElts, _Tolerance, true, false, true);
				foreach (Data.JointElement E in AllSelection) {
					Entity CtrClone = (Entity)E.Ic;
					oLstSelectEntity.Add(CtrClone);
					CtrClone = (Entity)CtrClone.Clone();
					E.Ic = CtrClone as ICurve;
					AllJntElts.Remove(E);
				}

				myStopWatch = new Stopwatch();
				myStopWatch.Start();
				//reversion contours
				Curves = ReverseOrNotListJointElements(AllSelection, PrecisionKEEPDef);
				myStopWatch.Stop();
				Console.WriteLine("ReverseOrNotListJointElements() tps = " + myStopWatch.ElapsedMilliseconds);

				myStopWatch = new Stopwatch();
				myStopWatch.Start();
				ExplodeListCCurvesInListCurves(ref Curves);
				myStopWatch.Stop();
				Console.WriteLine("ExplodeCCurvesInListCurves() tps = " + myStopWatch.ElapsedMilliseconds);

				//traitement des extremites des polycurves 
				myStopWatch = new Stopwatch();
				myStopWatch.Start();
				TrimExtendListCurves(ref Curves, PrecisionKEEPDef);
				myStopWatch.Stop();
				Console.WriteLine("TrimExtendListCurves() tps = " + myStopWatch.ElapsedMilliseconds);

				//connection du dernier et du premier elt de la liste pour en faire 1 seul
				myStopWatch = new Stopwatch();
				myStopWatch.Start();
				ConnectListCurves(ref Curves, PrecisionKEEPDef);
				myStopWatch.Stop();
				Console.WriteLine("ConnectListCurves() tps = " + myStopWatch.ElapsedMilliseconds);

				//Suppression de points isolés...clean aligned lines.....
				CleanAlignedLines(ref Curves);


				//traitement des boucles (si curve par curve plutot que objets ajoutes 2par2)
				myStopWatch = new Stopwatch();
				myStopWatch.Start();
				// toCACurvesAccuracy is set to 0 above, so this loop suppression runs and the
				// ComputeAE_CA branch below is not taken.
				if (toCACurvesAccuracy == 0) {
					SuppressLoops(ref Curves, PrecisionKEEPDef, ref oDefects);
				}
				myStopWatch.Stop();
				Console.WriteLine("SuppressLoops() tps = " + myStopWatch.ElapsedMilliseconds);

				myStopWatch = new Stopwatch();
				myStopWatch.Start();
				// Several curves are reconnected with _Tolerance, cleaned of loops again, given a
				// closed orientation and joined into one CompositeCurve; a single curve is used
				// directly and an empty list returns null.
				if (Curves.Count > 1) {
					if (toCACurvesAccuracy > 0) {
						//création dossiers d deplacement CA points pour curves ouvertes non tangentes 
						Curves = OptimizeCurve.ComputeAE_CA(Curves, toCACurvesAccuracy, ref memCurvesToCA);
					}
					ConnectListCurves(ref Curves, _Tolerance);
					SuppressLoops(ref Curves, PrecisionKEEPDef, ref oDefects);
					ReverseOrNotListICurvesClosed(ref Curves);
					Ctr = new CompositeCurve(Curves.ToList(), false);
				} else if (Curves.Count == 1) {
					Ctr = Curves[0];
				} else {
					return null;
				}
				myStopWatch.Stop();
				Console.WriteLine("New CompositeCurve(, True) tps = " + myStopWatch.ElapsedMilliseconds);
			} else {
				return oDefects;
			}
			// The contour gets the CutCW color, the first element's color set above, and is
			// regenerated before its BoxMin and BoxMax are read below.
			BBox = Ctr as Entity;
			BBox.ColorMethod = colorMethodType.byEntity;
			BBox.Color = KeepColors[ColorsMapping.IDKEEPColors.CutCW];
			BBox.Regen(_RegenTolerance);
			int nbct = AllJntElts.Count();
			// Walks backwards so RemoveAt does not shift elements not yet visited; an element is
			// dropped when its box lies wholly beyond the contour's, e.g. contour X from 0 to 100
			// and segment BoxMin.X of 120 is removed, while a segment from 90 to 130 stays.
			while (nbct > 0) {
				nbct -= 1;
				Entity Segm = AllJntElts[nbct].Ic as Entity;
				InitEntityBoxes(Segm);
				if (Segm.BoxMin.X > BBox.BoxMax.X || Segm.BoxMin.Y > BBox.BoxMax.Y || Segm.BoxMax.X < BBox.BoxMin.X || Segm.BoxMax.Y < BBox.BoxMin.Y) {
					AllJntElts.RemoveAt(nbct);
				}
			}

			// LinearPath elements are converted to NURBS form before segment merging.
			for (int i = 0, loopTo = AllJntElts.Count() - 1; i <= loopTo; i++) {
				if (AllJntElts[i].Ic is LinearPath) {
					AllJntElts[i].Ic = AllJntElts[i].Ic.GetNurbsForm();
				}
			}

			myStopWatch = new Stopwatch();
			myStopWatch.Start();
			// Same 20000-line split as in the overlay passes, here for RemplaceSegREC.
			if ((AllJntElts).ToList().Where(X => X.Ic is Line).Count() < 20000) {
				RemplaceSegREC(ref AllJntElts, _Tolerance, true, false, true);
			} else {
				List<Data.JointElement> Tampon = new List<Data.JointElement>();
				List<Data.JointElement> AllTampon = AllJntElts.Where(X => !(X.Ic is Line)).ToList();
				List<Data.JointElement> AllTampon2 = AllJntElts.Where(X => X.Ic is Line).ToList();

				List<List<Data.JointElement>> newgrid = GridList(AllTampon2, ref Tampon);
				AllJntElts = AllTampon;
				newgrid.Add(Tampon);
				foreach (List<Data.JointElement> curlist in newgrid) {
					List<Data.JointElement> newcurlist = curlist;
					RemplaceSegREC(ref newcurlist, _Tolerance, true, false, true);
					AllJntElts.AddRange(newcurlist);
				}
			}
			myStopWatch.Stop();
			Console.WriteLine("RemplaceSegREC() tps = " + myStopWatch.ElapsedMilliseconds);

			myStopWatch = new Stopwatch();
			myStopWatch.Start();

			myStopWatch.Stop();
			Console.WriteLine("CreateCtrs() tps = " + myStopWatch.ElapsedMilliseconds);

			myStopWatch = new Stopwatch();
			myStopWatch.Start();

			// Whatever this leaves in AllJntElts is appended to oLstSelectEntity after any
			// selected originals added earlier.
			SelectKeep_SuppressCtrsOutsideCtrExterne(Ctr, ref AllJntElts);

			for (int i = 0, loopTo1 = AllJntElts.Count() - 1; i <= loopTo1; i++) {
				oLstSelectEntity.Add(AllJntElts[i].Ic as Entity);
			}

			return oDefects;
		}    //fin selectKEEP

		/// <summary>
		/// Integer counters, one per kind of correction, all zero in a default instance.
		/// </summary>
		public struct DEF_EltsCorrectedStats {
			public int Boucles;
			public int ExtentTrim;
			public int Overlapped;
			public int ChangeToConstructColor;
			public int CorrectClosedCtr;
			public int ClosedInternsChangedToConstructColor;
			public int OpenInternsChangedToConstructColor;
		}
	}
}
