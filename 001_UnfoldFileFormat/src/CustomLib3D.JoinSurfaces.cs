/*
 * Finds where separate faces of a part meet and merges faces that belong together. It pairs planar
 * faces that share a straight edge, records a bend radius and cylinder axis for each side, and
 * trims the overlapping bend strips before cylinders are added. It also matches a cylindrical or
 * conical face with its opposite face across the sheet thickness. It merges coplanar planar faces,
 * and cylindrical or conical faces on one axis. The methods share the static `_dTolerance` and
 * `UnfoldSettings.UserMode`, and several of them replace entries in the caller's lists in place.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using log4net.Core;
using Point3D = devDept.Geometry.Point3D;
using Vector2D = devDept.Geometry.Vector2D;
using Vector3D = devDept.Geometry.Vector3D;

namespace UnfoldFileFormat
{
	public static partial class CustomLib3D
	{

		/// <summary>
		/// Looks for the first pair of straight exterior edges of faces i and j that are colinear
		/// and overlap by more than tolerance. On a hit, each face with a computed axis gets an
		/// entry in `lResult` under its own index, naming the other face as partner. Both indices
		/// are then added to `lLinked`, and the method returns true. At most one link is recorded
		/// per call. The pair is skipped only when both indices were already linked.
		/// </summary>
		private static bool DetectIntersectionSub1(int i, int j, List<CustomEntity> lCustomEntities, double dSuggestedInteriorRadius, double dSheetThickness, bool bAdaptRadius, ref List<int> lLinked, ref List<IntersectionOneSide> lResult)
		{
			var bLinkFound = false;
			if (lCustomEntities[j].IsPlanar)
			{
				// If we have already computed i first then no need to check
				// If we have already computed j first then no need to check
				if (!lLinked.Contains(i) || !lLinked.Contains(j))
				{
					var currentEntity = lCustomEntities[i];
					var candidateEntity = lCustomEntities[j];

					if (currentEntity.IsPlanar && candidateEntity.IsPlanar)
					{
						currentEntity.GetSurface();
						candidateEntity.GetSurface();
						// To manage two parallel bending
						Segment3D inter1 = null;
						Segment3D inter2 = null;
						List<ICurve> currentExtEdges = currentEntity.ExtEdges.CurveList;
						List<ICurve> candidateExtEdges = candidateEntity.ExtEdges.CurveList;
						foreach(var extEdgeCurrent in currentExtEdges)
						{
							foreach(var extEdgeCandidate in candidateExtEdges)
							{
								// Only edges whose runtime type is `Line` are compared, so arcs
								// and other curve edges never produce a link.
								if (extEdgeCurrent.GetType().Name == "Line" && extEdgeCandidate.GetType().Name == "Line")
								{
									var segExtEdgeCurrent = new Segment3D(extEdgeCurrent.StartPoint, extEdgeCurrent.EndPoint);
									var segExtEdgeCandidate = new Segment3D(extEdgeCandidate.StartPoint, extEdgeCandidate.EndPoint);

									if (CustomLib2D.AreColinearAndIntersected(segExtEdgeCurrent, segExtEdgeCandidate, out var segInter, out var in1, _dTolerance))
									{
										if (segInter != null)
										{
											// Overlaps no longer than tolerance are rejected, so
											// faces that touch only at a point are not linked.
											if (segInter.Length > _dTolerance)
											{
												var vInterDir = new Vector3D(segInter.P0, segInter.P1);
												vInterDir.Normalize();
												var vDirEdgeRef = new Vector3D(segExtEdgeCurrent.P0, segExtEdgeCurrent.P1);
												vDirEdgeRef.Normalize();
												var vDirEdgeCand = new Vector3D(segExtEdgeCandidate.P0, segExtEdgeCandidate.P1);
												vDirEdgeCand.Normalize();

												// Interior face
												var bCurrentInteriorSurface = IsInteriorSurface(segExtEdgeCurrent, currentEntity, candidateEntity);
												// The radius is the suggested radius when
												// `CheckRadius` accepts it, otherwise the minimum
												// fold radius. With `bAdaptRadius`, an exterior side
												// adds the sheet thickness: for example, 2 plus 1.5
												// gives 3.5. The same radius is stored for both
												// faces.
												var bCurrentAdapt = CheckRadius(dSuggestedInteriorRadius, currentEntity, candidateEntity);
												var dRadCur = bCurrentAdapt ? dSuggestedInteriorRadius : UnfoldSettings.UserMode._dMinFoldRadius;
												if (bAdaptRadius)
												{
													dRadCur = bCurrentInteriorSurface ? dRadCur : dRadCur + dSheetThickness;
												}

												ComputeCylinderAxis(segInter, currentEntity, candidateEntity, dRadCur, out var vCylAxisCurrent, out var vCylAxisCandidate);

												if (vCylAxisCurrent != null)
												{
													// Reverses the overlap when it points against this
													// face's own edge. For an edge direction of (1,0,0)
													// and an overlap of (-1,0,0), the distance to
													// `vInterDir` is larger than the distance to its
													// negation, so the reversed overlap is used.
													var bReverseCurrent = DistanceTo(vInterDir, vDirEdgeRef) > DistanceTo(-1 * vInterDir, vDirEdgeRef);
													inter1 = DetectIntersectionSub2(currentEntity.ExtEdges, bReverseCurrent ? new Segment3D(segInter.P1, segInter.P0) : segInter, vCylAxisCurrent, currentEntity.PlanarPlane);
													// The stored bisecting segment always runs opposite
													// to the segment passed to `DetectIntersectionSub2`.
													var segBis1 = bReverseCurrent ? segInter : new Segment3D(segInter.P1, segInter.P0);
													lResult[i].AddIntersection(j, inter1, segBis1, vCylAxisCurrent, dRadCur);
												}

												if (vCylAxisCandidate != null)
												{
													// we use seginter to have a coherent trim sense with the first.
													var bReverseCandidate = DistanceTo(vInterDir, vDirEdgeCand) > DistanceTo(-1 * vInterDir, vDirEdgeCand);
													inter2 = DetectIntersectionSub2(candidateEntity.ExtEdges, bReverseCandidate ? new Segment3D(segInter.P1, segInter.P0) : segInter, vCylAxisCandidate, candidateEntity.PlanarPlane);
													var segBis2 = bReverseCandidate ? segInter : new Segment3D(segInter.P1, segInter.P0);
													lResult[j].AddIntersection(i, inter2, segBis2, vCylAxisCandidate, dRadCur);
												}

												if (!lLinked.Contains(i))
												{
													lLinked.Add(i);
												}

												if (!lLinked.Contains(j))
												{
													lLinked.Add(j);
												}

												bLinkFound = true;
												// This break leaves only the candidate loop; the
												// check after it leaves the loop over the current
												// face's edges.
												break;
											}
										}
									}
								}
							}
							if (bLinkFound)
							{
								break;
							}
						}
					}
				}
			}
			return bLinkFound;
		}
		/// <summary>
		/// Builds a strip edge parallel to `segInterOrigin`, shifted by `vOrth`, and clips it
		/// against the contour. A line through the shifted overlap is extended by one overlap
		/// length at each end and optionally projected onto `planeRef`. It is intersected with
		/// every contour curve, and `MaximizeSeg` turns the hits into the widest segment. The
		/// result is projected onto `planeRef` when one is given.
		/// </summary>
		private static Segment3D DetectIntersectionSub2(CompositeCurve extContour, Segment3D segInterOrigin, Vector3D vOrth, Plane planeRef = null)
		{
			Segment3D result = null;
			const double minTolAngle = 1.1780972450961724;

			if (extContour != null && segInterOrigin != null && vOrth != null)
			{
				var vInter = new Vector3D(segInterOrigin.P0, segInterOrigin.P1);
				Line line;
				if (planeRef != null)
				{
					// Example: for an overlap from (0,0,0) to (10,0,0), `vInter` is (10,0,0), so
					// the probe line runs from (-10,0,0)+`vOrth` to (20,0,0)+`vOrth`. This lets it
					// reach contour edges beyond the overlap's ends.
					var startpoint = planeRef.PointAt(planeRef.Project(segInterOrigin.P0 - vInter + vOrth));
					var endpoint = planeRef.PointAt(planeRef.Project(segInterOrigin.P1 + vInter + vOrth));
					line = new Line(startpoint, endpoint);
				}
				else
				{
					line = new Line(segInterOrigin.P0 - vInter + vOrth, segInterOrigin.P1 + vInter + vOrth);
				}

				var lPoints = new List<Point3D>();
				foreach (var extCurve in extContour.CurveList)
				{
					var lInter = CustomLib2D.Intersection(extCurve, line, _dTolerance);
					if (lInter != null)
					{
						if (lInter.Count() > 0)
						{
							lPoints.AddRange(lInter);
						}
					}
				}
				var segMax = CustomLib2D.MaximizeSeg(lPoints);
				var start = (Point3D)null;
				var end = (Point3D)null;
				if (segMax != null)
				{
					if (segMax.Length > 0)
					{
						// Pairs each end of the widest segment with the nearer end of the overlap,
						// so the start and end keep the overlap's direction.
						var bReverse = segInterOrigin.P0.DistanceTo(segMax.P0) > segInterOrigin.P0.DistanceTo(segMax.P1);
						var vDir0 = new Vector3D(segInterOrigin.P0, bReverse ? segMax.P1 : segMax.P0);
						vDir0.Normalize();
						var angle0 = Vector3D.AngleBetween(vDir0, vOrth);
						// When the direction from an overlap end to its hit point makes more than
						// the threshold angle with `vOrth`, that end falls back to the plain
						// shifted point, not the hit.
						var bIs0Vertical = angle0 > minTolAngle;
						var vDir1 = new Vector3D(segInterOrigin.P1, bReverse ? segMax.P0 : segMax.P1);
						vDir1.Normalize();
						var angle1 = Vector3D.AngleBetween(vDir1, vOrth);
						var bIs1Vertical = angle1 > minTolAngle;

						start = bIs0Vertical ? (segInterOrigin.P0 + vOrth) : (bReverse ? segMax.P1 : segMax.P0);
						end = bIs1Vertical ? (segInterOrigin.P1 + vOrth) : (bReverse ? segMax.P0 : segMax.P1);
					}
				}

				// With no usable contour hits, the result is simply the overlap translated by
				// `vOrth`.
				if (start == null)
				{
					start = segInterOrigin.P0 + vOrth;
					end = segInterOrigin.P1 + vOrth;
				}
				result = planeRef != null
					? new Segment3D(planeRef.PointAt(planeRef.Project(start)), planeRef.PointAt(planeRef.Project(end)))
					: new Segment3D(start, end);
			}
			return result;
		}

		/// <summary>
		/// Runs `DetectIntersections`, then adjusts the start trims where two bends of the same
		/// face cross. Cylinders are built only after every entry has been adjusted.
		/// `lCustomEntities` is passed by reference to the helpers, and the returned list is the
		/// entities as they end up, followed by all cylinders.
		/// </summary>
		public static List<CustomEntity> AddCylindersToIntersections(ref List<CustomEntity> lCustomEntities, double dSuggestedInteriorRadius, double dSheetThickness, bool bAdaptRadius, List<ConstraintOneSide> lConstraints)
		{
			var lInputEntities = new List<CustomEntity>();
			var lResult = DetectIntersections(ref lCustomEntities, dSuggestedInteriorRadius, dSheetThickness, bAdaptRadius, ref lConstraints);
			var lCylinders = new List<CustomEntity>();
			foreach (var onIntersection in lResult)
			{
				// rechercher si intersection de l'une des deux droites d ou l'une des deux etait deja existant. Si oui IntersectWith sur les deux cylindres correspondant
				// Avec le resultat, recuperer le pt d'intersection. calculer vecteur pt Origine vers x et ajouter a place de ce local. recalculer
				// trouver la deuxieme intersection

				for (var i = 0; i < onIntersection._lStartTrim.Count(); i++)
				{
					var indexA = onIntersection._indexA;
					for (var j = i; j < onIntersection._lStartTrim.Count(); j++)
					{
						var pt = CustomLib2D.IntersectWith(onIntersection._lStartTrim[i], onIntersection._lStartTrim[j], false, 0.0001);
						if (pt != null)
						{
							if (pt.Count() == 1)
							{
								var indexB = onIntersection._lIndexB[i];
								for (var k = 0; k < lResult[indexB]._lIndexB.Count; k++)
								{
									if (lResult[indexB]._lIndexB[k] == indexA)
									{
										Vector3D vectorToAdded;
										// Cuts the trim at the crossing on its nearer end and
										// shifts the partner's trim by the same vector at the
										// opposite end. Example: a trim from (0,0,0) to (10,0,0)
										// crossed at (2,0,0) becomes (2,0,0)–(10,0,0), and the
										// partner's P1 moves by (2,0,0).
										if (pt[0].DistanceTo(onIntersection._lStartTrim[i].P0) < pt[0].DistanceTo(onIntersection._lStartTrim[i].P1))
										{
											vectorToAdded = new Vector3D(onIntersection._lStartTrim[i].P0, pt[0]);
											onIntersection._lStartTrim[i] = new Segment3D(pt[0], onIntersection._lStartTrim[i].P1);
											lResult[indexB]._lStartTrim[k] = new Segment3D(lResult[indexB]._lStartTrim[k].P0, lResult[indexB]._lStartTrim[k].P1 + vectorToAdded);
										}
										else
										{
											vectorToAdded = new Vector3D(onIntersection._lStartTrim[i].P1, pt[0]);
											onIntersection._lStartTrim[i] = new Segment3D(onIntersection._lStartTrim[i].P0, pt[0]);
											lResult[indexB]._lStartTrim[k] = new Segment3D(lResult[indexB]._lStartTrim[k].P0 + vectorToAdded, lResult[indexB]._lStartTrim[k].P1);
										}
										// The end trim is rebuilt from the new start trim,
										// reversed and moved by minus `_lvY`, so start and end
										// trims stay paired after each cut.
										onIntersection._lEndTrim[i] = new Segment3D(onIntersection._lStartTrim[i].P1 - onIntersection._lvY[i], onIntersection._lStartTrim[i].P0 - onIntersection._lvY[i]);
										lResult[indexB]._lEndTrim[k] = new Segment3D(lResult[indexB]._lStartTrim[k].P1 - lResult[indexB]._lvY[k], lResult[indexB]._lStartTrim[k].P0 - lResult[indexB]._lvY[k]);
										break;
									}
								}

								// Repeats the same cut for trim j, which crossed trim i at the
								// same point.
								indexB = onIntersection._lIndexB[j];
								for (var k = 0; k < lResult[indexB]._lIndexB.Count; k++)
								{
									if (lResult[indexB]._lIndexB[k] == indexA)
									{
										Vector3D vectorToAdded;
										if (pt[0].DistanceTo(onIntersection._lStartTrim[j].P0) < pt[0].DistanceTo(onIntersection._lStartTrim[j].P1))
										{
											vectorToAdded = new Vector3D(onIntersection._lStartTrim[j].P0, pt[0]);
											onIntersection._lStartTrim[j] = new Segment3D(pt[0], onIntersection._lStartTrim[j].P1);
											lResult[indexB]._lStartTrim[k] = new Segment3D(lResult[indexB]._lStartTrim[k].P0, lResult[indexB]._lStartTrim[k].P1 + vectorToAdded);
										}
										else
										{
											vectorToAdded = new Vector3D(onIntersection._lStartTrim[j].P1, pt[0]);
											onIntersection._lStartTrim[j] = new Segment3D(onIntersection._lStartTrim[j].P0, pt[0]);
											lResult[indexB]._lStartTrim[k] = new Segment3D(lResult[indexB]._lStartTrim[k].P0 + vectorToAdded, lResult[indexB]._lStartTrim[k].P1);
										}
										onIntersection._lEndTrim[j] = new Segment3D(onIntersection._lStartTrim[j].P1 - onIntersection._lvY[j], onIntersection._lStartTrim[j].P0 - onIntersection._lvY[j]);
										lResult[indexB]._lEndTrim[k] = new Segment3D(lResult[indexB]._lStartTrim[k].P1 - lResult[indexB]._lvY[k], lResult[indexB]._lStartTrim[k].P0 - lResult[indexB]._lvY[k]);
										break;
									}
								}
							}
						}
					}
				}
				
			}
			foreach (var onIntersection in lResult)
			{
				var listCylindersForA = AddCylindersToIntersectionsSub(onIntersection._indexA, lResult, ref lCustomEntities, dSuggestedInteriorRadius, dSheetThickness,
					bAdaptRadius);
				if (listCylindersForA.Count > 0)
				{
					lCylinders.AddRange(listCylindersForA);
				}
			}

			lInputEntities.AddRange(lCustomEntities);
			lInputEntities.AddRange(lCylinders);

			return lInputEntities;
		}

		/// <summary>
		/// Returns the index of the face across the sheet from a cylinder or cone, or -1 when none
		/// is found or the reference is neither. A candidate must be of the same kind, visible and
		/// not excepted. Its axis must be parallel in either sense, and its centre must coincide or
		/// lie along the axis. Its radius must differ by roughly 0.5 to 2 thicknesses. When a match
		/// differs by other than one thickness, a warning is added and both chamfer lists are
		/// cleared.
		/// </summary>
		public static int GetOppositeCylSurface(int iRefMainEntity, double dSheetThickness, List<CustomEntity> lEntities, List<int> exceptedEntities, double dTolerance, ref List<WarningInfo> Warnings, ref List<int> _iInteriorSurfaceChamfered, ref List<int> _iExteriorSurfaceChamfered)
		{
			var iIdxOppositeSurface = -1;
			if (!lEntities[iRefMainEntity].IsCylindrical && !lEntities[iRefMainEntity].IsConical)
			{
				return iIdxOppositeSurface;
			}
			var referenceEntity = lEntities[iRefMainEntity];
			var maxDistanceBetweenCenter = referenceEntity.Generatrix.Length();
			var defectLevel = 10000.0;
			var iChanfrein = false;
			for (var i = 0; i < lEntities.Count(); i++)
			{
				// Prev ou Next sur cylinder
				if ((lEntities[i].IsCylindrical && lEntities[iRefMainEntity].IsCylindrical) ||
				    (lEntities[i].IsConical && lEntities[iRefMainEntity].IsConical))
				{
					if (i != iRefMainEntity && lEntities[i].IsVisible && !exceptedEntities.Contains(i))
					{
						var candidateEntity = lEntities[i];
						var dRadiusDiff = Math.Abs(candidateEntity.Radius - referenceEntity.Radius);
						// Frontal
						if (DistanceTo(referenceEntity.Axis, candidateEntity.Axis) < dTolerance || DistanceTo(referenceEntity.Axis, -1 * candidateEntity.Axis) < dTolerance)
						{
							var axToCenter = new Vector3D(referenceEntity.Center, candidateEntity.Center);
							var axToCenterrefl = ((Vector2D)axToCenter).Clone() as Vector3D;
							axToCenterrefl.Normalize();

							// Centers count as aligned when they coincide within tolerance, or
							// when the normalized center-to-center vector matches the axis in
							// either direction.
							if (axToCenter.Length < _dTolerance ||  DistanceTo(referenceEntity.Axis, axToCenterrefl) < dTolerance || DistanceTo(referenceEntity.Axis, -1 * axToCenterrefl) < dTolerance)
							{
								// Example with thickness 2 and tolerance 0.01: the radius
								// difference must lie between 0.99 and 4.01. A difference of 2 is
								// a clean match, while 3 is accepted but flags a chamfer.
								if (dRadiusDiff < (2 * dSheetThickness + dTolerance) && dRadiusDiff > (0.5 * dSheetThickness - dTolerance))
								{
									var gen = new Segment3D(referenceEntity.Center - referenceEntity.Axis, referenceEntity.Center + referenceEntity.Axis);
									var projGenRef = new Segment3D(referenceEntity.Generatrix.StartPoint.ProjectTo(gen), referenceEntity.Generatrix.EndPoint.ProjectTo(gen));
									var gen2bis = new Segment3D(candidateEntity.Center - candidateEntity.Axis, candidateEntity.Center + candidateEntity.Axis);
									var projGenCand = new Segment3D(candidateEntity.Generatrix.StartPoint.ProjectTo(gen2bis), candidateEntity.Generatrix.EndPoint.ProjectTo(gen2bis));
									// Projects both generatrices onto their axes and pairs the
									// candidate's P0 with the nearer reference end and P1 with the
									// other. The sum of the two gaps measures how well the faces
									// line up.
									var i1 = projGenCand.P0.DistanceTo(projGenRef.P0);
									var i2 = projGenCand.P0.DistanceTo(projGenRef.P1);
									var dMin1 = (i1 < i2) ? i1 : i2;
									var dMin2 = (i1 < i2) ? projGenCand.P1.DistanceTo(projGenRef.P1) : projGenCand.P1.DistanceTo(projGenRef.P0);

									if (dMin1 < maxDistanceBetweenCenter && dMin2 < maxDistanceBetweenCenter)
									{
										var totalDistance = dMin1 + dMin2;
										// A near-zero sum is taken at once. Otherwise the smallest
										// sum seen so far wins, and both ends must lie within the
										// reference generatrix length.
										if (totalDistance < _dTolerance)
										{
											iIdxOppositeSurface = i;
											iChanfrein = !(dRadiusDiff < dSheetThickness + dTolerance) ||
											!(dRadiusDiff > dSheetThickness - dTolerance);
											break;
										}
										else if (totalDistance < defectLevel)
										{
											defectLevel = totalDistance;
											iIdxOppositeSurface = i;
											iChanfrein = !(dRadiusDiff < dSheetThickness + dTolerance) ||
											             !(dRadiusDiff > dSheetThickness - dTolerance);
										}
									}
								}
							}
						}
					}
				}
			}

			if (iChanfrein && Warnings != null)
			{
				Warnings.Add(WarningInfo.BAD_3D_FOLD_MODELIZATION);
				_iInteriorSurfaceChamfered.Clear();
				_iExteriorSurfaceChamfered.Clear();
			}

			return iIdxOppositeSurface;
		}

		public static List<devDept.Eyeshot.Entities.Surface> Offset(List<devDept.Eyeshot.Entities.Surface> lSurfaces, double dAmount)
		{
			var result = new List<devDept.Eyeshot.Entities.Surface>();
			return result;
		}

		/// <summary>
		/// Merges faces greedily: each face not yet absorbed tries every other face in order. A
		/// successful merge replaces the entry in `lInputEntities`, so the caller's list is
		/// modified, and marks the absorbed index. Faces tested before a merge are not retried
		/// against the enlarged face.
		/// </summary>
		public static List<CustomEntity> JoinPlanarSurfaces(List<CustomEntity> lInputEntities, bool bUseHoles = true)
		{
			var lResult = new List<CustomEntity>();
			var lProcessed = new List<int>();

			if (lInputEntities != null)
			{
				for(var i = 0; i < lInputEntities.Count; i++)
				{
					if (!lProcessed.Contains(i))
					{
						var currentEntity = lInputEntities[i];
						for (var j = 0; j < lInputEntities.Count; j++)
						{
							if (j != i)
							{
								if (!lProcessed.Contains(j))
								{
									var candidateEntity = lInputEntities[j];
									var mergedSurface = JoinPlanarSurfacesSub(currentEntity, candidateEntity, bUseHoles);
									if (mergedSurface != null)
									{
										lInputEntities[i] = mergedSurface;
										currentEntity = mergedSurface;
										lProcessed.Add(j);
									}
								}
							}
						}
					}
				}

				// Keeps the input order and drops only the absorbed entries.
				for (var i = 0; i < lInputEntities.Count; i++)
				{
					if (!lProcessed.Contains(i))
					{
						lResult.Add(lInputEntities[i]);
					}
				}
			}
			return lResult;
		}

		/// <summary>
		/// Returns true at the first pair of straight edges that are colinear and overlap within
		/// tolerance. `Curve` edges take part only when `IsLinear` turns them into a segment. On a
		/// false result, `segInter` holds whatever the last comparison wrote, or null if none ran.
		/// </summary>
		public static bool DetectCommonEdges(CustomEntity surfRef, CustomEntity surfCandidate, bool bUseHoles, out Segment3D segInter)
		{
			var bFind = false;
			var extEdgesRef = surfRef.ExtractEdges(bUseHoles);
			var extEdgesCandidate = surfCandidate.ExtractEdges(bUseHoles);
			var planeRef = surfRef.Normal(0, 0);
			segInter = null;

			foreach(var edgeRef in extEdgesRef)
			{
				var bContinue = false;
				Segment3D segProcessRef = null;
				if (edgeRef.GetType().Name == "Line")
				{
					bContinue = true;
					segProcessRef = new Segment3D(edgeRef.StartPoint, edgeRef.EndPoint);
				}
				else if (edgeRef.GetType().Name == "Curve")
				{
					var tempCurve = edgeRef as Curve;
					bContinue = tempCurve.IsLinear(_dTolerance, out segProcessRef);
				}


				if (bContinue)
				{
					foreach (var edgeCandidate in extEdgesCandidate)
					{
						var bSecond = false;
						Segment3D segProcessCandidate = null;
						if (edgeCandidate.GetType().Name == "Line")
						{
							bSecond = true;
							segProcessCandidate = new Segment3D(edgeCandidate.StartPoint, edgeCandidate.EndPoint);
						}
						else if (edgeCandidate.GetType().Name == "Curve")
						{
							var tempCurve2 = edgeCandidate as Curve;
							bSecond = tempCurve2.IsLinear(_dTolerance, out segProcessCandidate);
						}
						if (bSecond)
						{
							if (CustomLib2D.AreColinearAndIntersected(segProcessRef, segProcessCandidate, out segInter, out var in1, _dTolerance))
							{
								bFind = true;
								break;
							}
						}
					}
				}
				if (bFind)
				{
					break;
				}
			}
			return bFind;
		}

		/// <summary>
		/// Merges only two planar faces whose normals at (0,0) point the same way within tolerance,
		/// so coplanar faces with opposite normals are kept apart. They must also share a straight
		/// edge. Returns null otherwise, or when `JoinPlanar` fails.
		/// </summary>
		private static CustomEntity JoinPlanarSurfacesSub(CustomEntity currentEntity, CustomEntity candidateEntity, bool bUseHoles = true)
		{
			CustomEntity resultEntity = null;
			if (candidateEntity.IsPlanar && currentEntity.IsPlanar)
			{
				if (DistanceTo(currentEntity.Normal(0, 0), candidateEntity.Normal(0, 0)) < _dTolerance)
				{
					if (DetectCommonEdges(currentEntity, candidateEntity, bUseHoles, out var segInter))
					{
						var mergedEntity = JoinPlanar(currentEntity, candidateEntity, false);
						if (mergedEntity != null)
						{
							resultEntity = mergedEntity;
						}
					}
				}
			}

			return resultEntity;
		}

		/// <summary>
		/// Scans candidates from `iStartIndex` and merges at most one into the current face. It
		/// returns 1 after that merge and 0 when none is found. The merged face replaces
		/// `_entities[iCurrentEntity]`. The absorbed face stays in `_entities` and is only added to
		/// `lEntitiesToRemove`, which also excludes it from later scans.
		/// </summary>
		public static int JoinSurfacesSubForNonPlanarSurfaces(int iCurrentEntity, int iStartIndex, List<CustomEntity> _entities, ref List<CustomEntity> lEntitiesToRemove, ref int _iJoinCylindricalSurf, ref int _iJoinConicalSurf, double dWeld = 0d, bool bAddProcessedColor = false)
		{
			var currentEntity = _entities[iCurrentEntity];
			var vertRef = currentEntity.Vertices;
			CustomEntity candidateEntity = null;
			var color = Color.Orange;
			for (var j = iStartIndex; j < _entities.Count(); j++)
			{
				candidateEntity = _entities[j];
				if (j != iCurrentEntity && _entities[j].IsVisible)
				{
					if (!lEntitiesToRemove.Contains(_entities[j]))
					{
						if (candidateEntity.IsCylindrical && currentEntity.IsCylindrical)
						{
							var cylSurf1 = candidateEntity;
							var cylSurf2 = currentEntity;
							if (cylSurf2.SameAxis(cylSurf1))
							{
								var iNbDetected = DetectCommonVerticesNumber(vertRef, candidateEntity.Vertices);
								// Cylinders need a shared axis and more than one common vertex; a
								// single shared vertex is not enough.
								if (iNbDetected > 1)
								{
									// A nonzero weld value is replaced by radius × π/360, the arc
									// length of half a degree. For a radius of 10 this gives about
									// 0.0873. A zero value stays zero.
									dWeld = dWeld == 0d ? 0d : Math.PI / 360 * cylSurf2.Radius;
									var computedCyl = JoinCyl(cylSurf2, cylSurf1, dWeld);
									if (computedCyl != null)
									{
										if (computedCyl.ExtEdges != null)
										{
											_entities[iCurrentEntity] = computedCyl;
											if (bAddProcessedColor)
											{
												_entities[iCurrentEntity].Color = color;
											}
											lEntitiesToRemove.Add(_entities[j]);
											_iJoinCylindricalSurf++;
											return 1;
										}
									}
								}
							}
						}
						else if (candidateEntity.IsConical && currentEntity.IsConical)
						{
							var cylSurf1 = candidateEntity;
							var cylSurf2 = currentEntity;
							if (cylSurf2.SameAxis(cylSurf1))
							{
								// Cones must also match in radius and tip position within the
								// display tolerance before vertices are compared.
								if (Math.Abs(cylSurf2.Radius - cylSurf1.Radius) < UnfoldSettings.UserMode._dDisplayTolerance)
								{
									if (cylSurf2.Tip.DistanceTo(cylSurf1.Tip) < UnfoldSettings.UserMode._dDisplayTolerance)
									{
										var iNbDetected = DetectCommonVerticesNumber(vertRef, candidateEntity.Vertices);
										if (iNbDetected > 1)
										{
											var computedCyl = JoinConical(cylSurf2, cylSurf1);
											if (computedCyl != null)
											{
												var ent = new CustomEntity(computedCyl, false, false, true, true);
												if (ent.ExtEdges != null)
												{
													_entities[iCurrentEntity] = ent;
													if (bAddProcessedColor)
													{
														_entities[iCurrentEntity].Color = color;
													}
													lEntitiesToRemove.Add(_entities[j]);
													_iJoinConicalSurf++;
													return 1;
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Combines the exterior and interior edge loops of both faces with
		/// `DispatchInteriorExteriorEdges`, using `dWeld`. Returns a copy of the first face
		/// carrying the combined loops, with its angle recomputed and its geometry regenerated.
		/// Returns null when either input is null or no exterior edges result.
		/// </summary>
		public static CustomEntity JoinCyl(CustomEntity cylSurf10, CustomEntity cylSurf20, double dWeld = 0d)
		{
			var dTolerance = UnfoldSettings.UserMode._dTolerance;
			CustomEntity customEntity = null;

			if (cylSurf10 != null && cylSurf20 != null)
			{
				DispatchInteriorExteriorEdges(new List<CustomEntity>() {cylSurf10, cylSurf20},
							out var extEdges, out var lIntLCEdges, out _, dWeld);

				if (extEdges != null)
				{
					customEntity = new CustomEntity(cylSurf10)
					{
						ExtEdges = extEdges,
						IntLCCEdges = lIntLCEdges
					};
					customEntity.AnalyseAngle(out var dAngleRad, out var s0, out var s1, false);
					customEntity.AngleRad = dAngleRad;
					customEntity.Regen();
				}
			}
			return customEntity;
		}

		public static devDept.Eyeshot.Entities.Surface JoinConical(CustomEntity cylSurf10, CustomEntity cylSurf20)
		{
			devDept.Eyeshot.Entities.Surface result = null;
			var dTolerance = UnfoldSettings.UserMode._dTolerance;

			if (cylSurf10 != null && cylSurf20 != null)
			{
				var extEdges = new devDept.Eyeshot.Entities.CompositeCurve();
				// Uses a fixed weld value of 0.1 for cones, not a caller-supplied one.
				DispatchInteriorExteriorEdges(new List<CustomEntity>() { cylSurf10, cylSurf20 }, out extEdges, out var lIntLCEdges, out var _, 0.1);
				var surf = JoinConicalSub(extEdges, lIntLCEdges, cylSurf10, dTolerance);
				result = surf;

			}
			return result;
		}

		/// <summary>
		/// Rebuilds a trimmed conical surface from the exterior loop followed by the interior
		/// loops. The reference direction comes from the straight exterior edge end farthest from
		/// the axis. The result is accepted only when `GetSurface` yields exactly one surface,
		/// which then takes the colour settings of `cylSurf10`.
		/// </summary>
		public static devDept.Eyeshot.Entities.Surface JoinConicalSub(CompositeCurve extEdges, List<CompositeCurve> intLCEdges, CustomEntity cylSurf10, double dTolerance)
		{
			devDept.Eyeshot.Entities.Surface result = null;
			if (extEdges != null && intLCEdges != null)
			{
				var lEdges = new List<CompositeCurve>();
				lEdges.Add(extEdges);
				lEdges.AddRange(intLCEdges);
				var segAx = new Segment3D(cylSurf10.Center - cylSurf10.Axis, cylSurf10.Center + cylSurf10.Axis);
				Vector3D vMax = null;
				foreach (var ext in extEdges.CurveList)
				{
					if (ext.GetType().Name == "Line")
					{
						// The axis is approximated by the segment `Center` ± `Axis`, and v runs
						// from an endpoint's foot on that segment out to the endpoint.
						var v0 = new Vector3D(ext.StartPoint.ProjectTo(segAx), ext.StartPoint);
						var v1 = new Vector3D(ext.EndPoint.ProjectTo(segAx), ext.EndPoint);

						var v = v0.Length > v1.Length ? v0 : v1;
						if (vMax == null || v.Length > vMax.Length)
						{
							vMax = v;
						}
					}
				}
				if (vMax != null)
				{
					vMax.Normalize();
					var conicalSurf = new ConicalSurf(cylSurf10.PlanarPlane.Origin, cylSurf10.Axis, vMax, cylSurf10.Radius, cylSurf10.HalfAngle, 0);
					if (conicalSurf != null)
					{
						devDept.Eyeshot.Entities.Surface[] lSailsurfaces;
						try
						{
							lSailsurfaces = conicalSurf.GetSurface(lEdges.ToArray(), false);
							if (lSailsurfaces != null)
							{
								if (lSailsurfaces.Count() == 1)
								{
									result = lSailsurfaces[0];
									result.ColorMethod = cylSurf10.ColorMethod;
									result.Color = cylSurf10.Color;
									result.Regen(dTolerance);
								}
							}
						}
						catch (IndexOutOfRangeException)
						{
							lSailsurfaces = null;
						}
					}
				}
			}
			return result;
		}
	}
}
