/*
 * Static geometry helpers for sheet unfolding that read the shared
 * ProcSurfaceObjectList.ProcSurfObj list, where each object supplies original edge endpoints,
 * Direction, DepthDirection, Angle, Radius and parent links. ComputeAngleD15DX turns two
 * dimensions and the sheet thickness into an angle through ResolveSystem, and in some cases adds a
 * parent–child angle measured with GetAxes. GetDepthDirectionFromContour finds two parallel curves
 * one thickness apart in a contour and derives an edge origin, direction, depth and interior
 * radius from them. The remaining methods pick measuring points from an object's edge midpoint or
 * from a child's bend via ComputeEpureEXT/INT, often taking the object at index + 1 as the child
 * or next object.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Linq;
using Entity = devDept.Eyeshot.Entities.Entity;

namespace UnfoldFileFormat
{
	public static partial class MathUtils
	{
		/// <summary>
		/// Angle between parent and child
		/// </summary>
		/// <returns>Return angle in radians</returns>
		public static double ComputeAngleD15DX(int iCurrentFoldingObject, double dDim0, double dDim1,
			int iCota_endFace1, int iCota_endFace2, double dSheetThickness, bool bNegate0)
		{
			// Every branch below fills dCorners through ResolveSystem's out parameter or sets it
			// to PI/2, and some branches then combine it with dParentchildAngle; bChild is only
			// set by the child scans further down.
			double dCorners = 0, dParentchildAngle = 0;
			Vector3D vParentDir, vDepth, vCurrentDir;
			bool bChild = false;

			// The Ezero path corrects the solved angle with the parent's direction for non-root
			// objects; the other mode (EMode region) solves from the dimensions alone apart from
			// the child scan.
			if (UnfoldSettings.UserMode.EDesignMode == UnfoldSettings.ModeType.Ezero)
			{
				// A dDim0 equal to the sheet thickness, or zero, skips solving and yields a right
				// angle (PI/2); the EMode branch checks only the thickness, so dDim0 == 0 is
				// solved there.
				if (dDim0 != dSheetThickness && dDim0 != 0)
				{
					if (bNegate0 == false)
					{
						// Codes 16 and 18 share this branch, but only 16 adds the thickness to
						// dDim1; other codes use the single system further down.
						if ((iCota_endFace2 == 16) || (iCota_endFace2 == 18))
						{
							// The root object, and any object whose parent is the root, use the
							// same 16-argument system, with the thickness as its first term.
							if (iCurrentFoldingObject == 0)
								ResolveSystem(dSheetThickness, 1, 0, 1, -dDim0, 1, (iCota_endFace2 == 16) ? dDim1 + dSheetThickness : dDim1, 0, 1, 1, 0, 1, 1, dSheetThickness, 1, 1, out dCorners);
							else
							{
								// The parent index is used directly as a list index, and a parent
								// of 0 is handled like the root itself.
								int iProcParentIndex = ProcSurfaceObjectList.getProcSurfParentIndex(iCurrentFoldingObject);
								if (iProcParentIndex == 0)
									ResolveSystem(dSheetThickness, 1, 0, 1, -dDim0, 1, (iCota_endFace2 == 16) ? dDim1 + dSheetThickness : dDim1, 0, 1, 1, 0, 1, 1, dSheetThickness, 1, 1, out dCorners);
								else
								{
									// When parent and current share Cota_startFace, the angle
									// between the reversed parent Direction and the current depth
									// axis from GetAxes is added to the solved value.
									if (ProcSurfaceObjectList.ProcSurfObj[iProcParentIndex].Cota_startFace == ProcSurfaceObjectList.ProcSurfObj[iCurrentFoldingObject].Cota_startFace)
									{
										vParentDir = -1 * ProcSurfaceObjectList.ProcSurfObj[iProcParentIndex].Direction;
										vParentDir.Normalize();
										GetAxes(iCurrentFoldingObject, out vCurrentDir, out vDepth);
										dParentchildAngle = CustomLib3D.AngleBetween(vParentDir, vDepth);
										ResolveSystem(dDim0, 1, (iCota_endFace2 == 16) ? -dDim1 - dSheetThickness : -dDim1, 1, 0, 1, dSheetThickness, out dCorners);
										// Example: with a parent–child angle of 1.2 rad (below
										// PI/2 + tolerance) and a solved 0.3, the result is 1.5;
										// with an angle of 2.0 rad the solved 0.3 is returned
										// alone.
										dCorners = (dParentchildAngle < Math.PI / 2 + UnfoldSettings.UserMode._dTolerance) ? dParentchildAngle + dCorners : dCorners;
									}
									else
									{
										// Differing start faces swap dDim0 and dDim1 in the
										// 7-argument form, pass 0 instead of 1 as its sixth
										// argument, and add no parent angle.
										ResolveSystem(dDim1, 1, (iCota_endFace2 == 16) ? -dDim0 - dSheetThickness : -dDim0, 1, 0, 0, dSheetThickness, out dCorners);
									}
								}
							}
						}
						else
						{
							// Unlike the 16/18 case, the first term is 0, and the thickness is
							// added to dDim1 for code 17 instead of 16.
							ResolveSystem(0, 1, 0, 1, -dDim0, 1, (iCota_endFace2 == 17) ? dDim1 + dSheetThickness : dDim1, 0, 1, 1, 0, 1, 1, dSheetThickness, 1, 1, out dCorners);
						}
					}
					else
					{
						if ((iCota_endFace2 == 16) || (iCota_endFace2 == 18))
						{
							// A non-negative dDim1 below the thickness is raised to it: dDim1 =
							// 0.5 with thickness 2 becomes 2; negative values are kept.
							if (dDim1 < dSheetThickness && dDim1 >= 0)
								dDim1 = dSheetThickness;
							// A negative index skips the parent-angle correction and only solves
							// the plain system in the else below.
							if (iCurrentFoldingObject >= 0)
							{
								if (iCurrentFoldingObject == 0)
								{
									// The root has no parent, so the reference direction is the
									// reversed Direction of object 1 when the list holds more than
									// 2 entries, else that of object 0 itself.
									vParentDir = (ProcSurfaceObjectList.ProcSurfObj.Count() > 2) ?
										-1 * ProcSurfaceObjectList.ProcSurfObj[1].Direction :
										-1 * ProcSurfaceObjectList.ProcSurfObj[0].Direction;
									vParentDir.Normalize();
									GetAxes(iCurrentFoldingObject, out vCurrentDir, out vDepth);
									dParentchildAngle = CustomLib3D.AngleBetween(vParentDir, vDepth);
									ResolveSystem(dDim0, 1, -dDim1, 1, 0, 1, dSheetThickness, out dCorners);
									// The absolute value keeps the angle non-negative even when
									// the solved value is negative.
									dCorners = Math.Abs(dParentchildAngle + dCorners);
								}
								else
								{
									int iProcParent = ProcSurfaceObjectList.getProcSurfParentIndex(iCurrentFoldingObject);
									vParentDir = -1 * ProcSurfaceObjectList.ProcSurfObj[iProcParent].Direction;
									vParentDir.Normalize();
									GetAxes(iCurrentFoldingObject, out vCurrentDir, out vDepth);
									dParentchildAngle = CustomLib3D.AngleBetween(vParentDir, vDepth);
									// This branch covers a root parent as well as a parent sharing
									// the current start face.
									if (iProcParent == 0 || ProcSurfaceObjectList.ProcSurfObj[iProcParent].Cota_startFace == ProcSurfaceObjectList.ProcSurfObj[iCurrentFoldingObject].Cota_startFace)
									{
										ResolveSystem(dDim0, 1, -dDim1, 1, 0, 1, dSheetThickness, out dCorners);
										// Three bands of the parent angle: above 3PI/4, PI/2 to
										// 3PI/4, below PI/2. Example: angle 2.5, solved 0.3 gives
										// PI − |PI − 2.8| ≈ 2.8; angle 1.8, solved 0.3 gives |PI −
										// 1.5| ≈ 1.64; angle 1.0 gives 1.3.
										if (dParentchildAngle > 3 * Math.PI / 4)
											dCorners = Math.PI - Math.Abs(Math.PI - dParentchildAngle - dCorners);
										else if (dParentchildAngle >= Math.PI / 2)
											dCorners = Math.Abs(Math.PI - dParentchildAngle + dCorners);
										else
											dCorners = Math.Abs(dParentchildAngle + dCorners);
									}
									else
									{
										ResolveSystem(dDim0, 1, -dDim1, 1, 0, 1, dSheetThickness, out dCorners);
										// The threshold here is PI/2 minus the tolerance. Example:
										// angle 1.0, solved 0.3 falls below it and gives |1.0 + PI
										// − 0.3| ≈ 3.84; angle 2.0 gives |PI − 1.7| ≈ 1.44.
										dCorners = (dParentchildAngle >= Math.PI / 2 - UnfoldSettings.UserMode._dTolerance) ?
											Math.Abs(Math.PI - dParentchildAngle + dCorners) :
											Math.Abs(dParentchildAngle + Math.PI - dCorners);
									}
								}
							}
							else
								ResolveSystem(dDim0, 1, -dDim1, 1, 0, 1, dSheetThickness, out dCorners);
						}
						else
						{
							// bChild becomes true when any object's ParentBlockName equals the
							// ObjectName of the object at iCurrentFoldingObject + 1; with a
							// negative index the scan is skipped and bChild stays false.
							if (iCurrentFoldingObject > -1)
							{
								foreach (ProcSurfaceObject surf in ProcSurfaceObjectList.ProcSurfObj)
								{
									if (surf.ParentBlockName == ProcSurfaceObjectList.ProcSurfObj[iCurrentFoldingObject + 1].ObjectName)
									{
										bChild = true;
										break;
									}
								}
							}
							// With a child, the system takes a negative thickness term and adds
							// the thickness to dDim1 (twice for code 17); without one, the
							// thickness goes to a later term and code 17 adds it to the negated
							// dDim1.
							if (bChild)
							{
								if (iCota_endFace2 == 17)//if e1 component needs to be doubled
									ResolveSystem(dDim1 + dSheetThickness * 2, 1, -dDim0, 1, 0, 1, -dSheetThickness, 0, 1, 1, 0, 1, 1, 0, 1, 1, out dCorners);
								else
									ResolveSystem(dDim1 + dSheetThickness, 1, -dDim0, 1, 0, 1, -dSheetThickness, 0, 1, 1, 0, 1, 1, 0, 1, 1, out dCorners);
							}
							else
							{
								if (iCota_endFace2 == 17)
									ResolveSystem(0, 1, 0, 1, dDim0, 1, -dDim1 - dSheetThickness, 0, 1, 1, 0, 1, 1, dSheetThickness, 1, 1, out dCorners);
								else
									ResolveSystem(0, 1, 0, 1, dDim0, 1, -dDim1, 0, 1, 1, 0, 1, 1, dSheetThickness, 1, 1, out dCorners);
							}
						}
					}
				}
				else
					dCorners = Math.PI / 2;
			}
			else
			{
				#region EMode
				// In this mode only a dDim0 equal to the thickness forces PI/2; a zero dDim0 is
				// still solved.
				if (dDim0 != dSheetThickness)
				{
					if (bNegate0 == false)
					{
						if ((iCota_endFace2 == 16) || (iCota_endFace2 == 18))
							ResolveSystem(dSheetThickness, 1, 0, 1, -dDim0, 1, (iCota_endFace2 == 16) ? dDim1 + dSheetThickness : dDim1, 0, 1, 1, 0, 1, 1, dSheetThickness, 1, 1, out dCorners);
						else
							ResolveSystem(0, 1, 0, 1, -dDim0, 1, (iCota_endFace2 == 17) ? dDim1 + dSheetThickness : dDim1, 0, 1, 1, 0, 1, 1, dSheetThickness, 1, 1, out dCorners);
					}
					else
					{
						// For codes 16 and 18, dDim1 (plus thickness for 16 only) leads the system
						// and dDim0 moves to a later term.
						if ((iCota_endFace2 == 16) || (iCota_endFace2 == 18))
						{
							if ((iCota_endFace2 == 16))
								ResolveSystem(-dDim1 - dSheetThickness, 1, 0, 1, 0, 1, dSheetThickness, 0, 1, 1, dDim0, 1, 1, 0, 1, 1, out dCorners);
							else
								ResolveSystem(-dDim1, 1, 0, 1, 0, 1, dSheetThickness, 0, 1, 1, dDim0, 1, 1, 0, 1, 1, out dCorners);
						}
						else
						{
							// Same child scan as in the Ezero path, keyed on the object at
							// iCurrentFoldingObject + 1.
							if (iCurrentFoldingObject > -1)
							{
								foreach (ProcSurfaceObject surf in ProcSurfaceObjectList.ProcSurfObj)
								{
									if (surf.ParentBlockName == ProcSurfaceObjectList.ProcSurfObj[iCurrentFoldingObject + 1].ObjectName)
									{
										bChild = true;
										break;
									}
								}
							}
							if (bChild)
							{
								if (iCota_endFace2 == 17)//if e1 component needs to be doubled
									ResolveSystem(dDim1 + dSheetThickness * 2, 1, -dDim0, 1, 0, 1, -dSheetThickness, 0, 1, 1, 0, 1, 1, 0, 1, 1, out dCorners);
								else
									ResolveSystem(dDim1 + dSheetThickness, 1, -dDim0, 1, 0, 1, -dSheetThickness, 0, 1, 1, 0, 1, 1, 0, 1, 1, out dCorners);
							}
							else
							{
								if (iCota_endFace2 == 17)
									ResolveSystem(0, 1, 0, 1, dDim0, 1, -dDim1 - dSheetThickness, 0, 1, 1, 0, 1, 1, dSheetThickness, 1, 1, out dCorners);
								else
									ResolveSystem(0, 1, 0, 1, dDim0, 1, -dDim1, 0, 1, 1, 0, 1, 1, dSheetThickness, 1, 1, out dCorners);
							}
						}
					}
				}
				else
					dCorners = Math.PI / 2;
				#endregion
			}

			// The result is in radians, either PI/2 or the value built from ResolveSystem above.
			return dCorners;
		}

		/// <summary>
		/// Casts a segment of 1000 times vCurrentDirection from parentEndP1 and cuts it with the
		/// plane through pCurrentEnd normal to that direction; a hit returns the vector from
		/// parentEndP1 to it, otherwise a copy of the input. Example: parent at origin, direction
		/// (1,0,0), current end (5,3,0): plane x = 5, hit (5,0,0), result (5,0,0).
		/// </summary>
		public static Vector3D UpdateDirectionVector(Point3D parentEndP1, Point3D pCurrentEnd, Vector3D vCurrentDirection)
		{
			// The default is a clone, so the caller's vector is not the one returned when no
			// intersection is found.
			Vector3D vNew = vCurrentDirection.Clone() as Vector3D;
			Plane planeExt = new Plane(pCurrentEnd, vCurrentDirection);
			Segment3D segParentDir = new Segment3D(parentEndP1, parentEndP1 + (1000 * vCurrentDirection));
			Point3D ptInt;
			if (segParentDir.IntersectWith(planeExt, out ptInt))
			{
				vNew = new Vector3D(parentEndP1, ptInt);
			}
			return vNew;
		}

		/// <summary>
		/// Searches the contour for a curve parallel to contourRef.CurveList[index] that shares
		/// none of its endpoints and starts about one thickness from its end; returns 0 when a
		/// depth direction was set and -1 otherwise.
		/// </summary>
		public static int GetDepthDirectionFromContour(
			ICurve contour,
			ref CompositeCurve contourRef,
			int index,
			double dSheetThickness,
			ref Point3D origEdgeP,
			ref double dInteriorRadius,
			out Vector3D vDepthDirection,
			out Vector3D vDirection)
		{
			int iRet = 0;
			// The outputs are reset first, so a failed search yields -1, null vectors and zero
			// radius; origEdgeP keeps the caller's value unless a match is found.
			dInteriorRadius = 0;
			vDepthDirection = null;
			vDirection = null;
			ICurve iCurrent = contourRef.CurveList[index];

			// The type is checked by name, so contours that are not a CompositeCurve skip the
			// search and return -1.
			if (contour != null && contour.GetType().Name.Equals("CompositeCurve"))
			{
				Vector3D vCurrent = new Vector3D(iCurrent.StartPoint, iCurrent.EndPoint);
				vCurrent.Normalize();
				Vector3D vCNext;
				double dTol = UnfoldSettings.UserMode._dTolerance;
				CompositeCurve cc = contour as CompositeCurve;
				for (int iC = 0; iC < cc.CurveList.Count; iC++)
				{
					ICurve iCNext = cc.CurveList[iC];
					vCNext = new Vector3D(iCNext.StartPoint, iCNext.EndPoint);
					vCNext.Normalize();

					// A candidate must be parallel within the tolerance and share no endpoint with
					// the current curve, which excludes the segments that join it.
					if ((Vector3D.AreParallel(vCurrent, vCNext, dTol)) && //is Parallel
						((iCNext.StartPoint != iCurrent.StartPoint) && (iCNext.StartPoint != iCurrent.EndPoint)) &&
						((iCNext.EndPoint != iCurrent.StartPoint) && (iCNext.EndPoint != iCurrent.EndPoint)))
					{
						double dsegmLength = iCurrent.EndPoint.DistanceTo(iCNext.StartPoint);
						// The gap is measured from the current curve's end to the candidate's
						// start and must lie within ±10% of the thickness: for thickness 2,
						// between 1.8 and 2.2.
						if ((dsegmLength < 1.10 * dSheetThickness) && (dsegmLength > 0.9 * dSheetThickness))
						{
							// For two lines, the depth is the cross product of the X axis with the
							// edge direction, so it is perpendicular to both, scaled to the
							// thickness.
							if (iCurrent.GetType().Name.Equals("Line") && iCNext.GetType().Name.Equals("Line"))
							{
								origEdgeP = iCurrent.StartPoint;
								vDirection = new Vector3D(iCurrent.StartPoint, iCurrent.EndPoint);
								vDepthDirection = Vector3D.Cross(Vector3D.AxisX, vDirection);
								vDepthDirection.Length = dSheetThickness;
								break;
							}
							else if (iCurrent.GetType().Name.Equals("Arc") && iCNext.GetType().Name.Equals("Arc"))
							{
								Arc arc1 = iCurrent as Arc;
								Arc arc2 = iCNext as Arc;
								// The curve before the candidate, wrapping to the last curve when
								// iC is 0; if it is a Line, its reversed direction becomes
								// vDirection.
								ICurve prev = (iC == 0) ? cc.CurveList[cc.CurveList.Count - 1] : cc.CurveList[iC - 1];
								if (prev.GetType().Name == "Line")
								{
									vDirection = new Vector3D(prev.EndPoint, prev.StartPoint);
								}

								// The smaller radius is the interior one. Example radii 3 and 5: 3
								// is kept; if the current arc is the smaller, depth is X ×
								// direction from its start point, otherwise −X × direction from
								// the candidate's end point.
								if (arc1.Radius < arc2.Radius)
								{
									dInteriorRadius = arc1.Radius;
									if (vDirection == null)
										vDirection = iCurrent.EndTangent;
									vDepthDirection = Vector3D.Cross(Vector3D.AxisX, vDirection);
									origEdgeP = iCurrent.StartPoint;
								}
								else
								{
									dInteriorRadius = arc2.Radius;
									if (vDirection == null)
										vDirection = iCurrent.EndTangent;
									vDepthDirection = Vector3D.Cross(-1 * Vector3D.AxisX, vDirection);
									origEdgeP = iCNext.EndPoint;
								}
								vDepthDirection.Length = dSheetThickness;
								break;
							}
							else
							{
								// The first qualifying pair of any other curve types ends the
								// search without setting a depth, so the method returns -1.
								break;
							}
						}

					}

				}
			}

			// iRet is 0 here in every case.
			if (vDepthDirection != null)
				return iRet;
			return -1;
		}

		#region RadiusLines
		/// <summary>
		/// Produces two points for a radius line, built from the edge midpoints of consecutive
		/// objects or from one midpoint plus its Direction.
		/// </summary>
		public static void GetRadiusStartEndPoint(int iCurrentObject, bool bExteriorEndPoint, out Point3D pStart, out Point3D pEnd)
		{
			pStart = null;
			pEnd = null;
			// A negative or out-of-range index, or an empty list, leaves both points null.
			if (iCurrentObject > -1 && ProcSurfaceObjectList.ProcSurfObj.Count > 0 && iCurrentObject < ProcSurfaceObjectList.ProcSurfObj.Count)
			{

				if (iCurrentObject == 0)
				{
					// With a single object the line runs from its edge midpoint along its own
					// Direction.
					if (ProcSurfaceObjectList.ProcSurfObj.Count == 1)
					{
						ProcSurfaceObject pso = ProcSurfaceObjectList.ProcSurfObj[0];
						Segment3D s = new Segment3D(pso.OrigEdgeP1, pso.OrigEdgeP2);
						pStart = s.MidPoint;
						pEnd = s.MidPoint + pso.Direction;
					}
					else
					{
						// The root with further objects links its own edge midpoint to that of
						// object 1.
						ProcSurfaceObject pso = ProcSurfaceObjectList.ProcSurfObj[0];
						Segment3D s1 = new Segment3D(pso.OrigEdgeP1, pso.OrigEdgeP2);
						pStart = s1.MidPoint;
						ProcSurfaceObject procSurfacePlusOne = ProcSurfaceObjectList.ProcSurfObj[iCurrentObject + 1];
						Segment3D centralLineO = new Segment3D(procSurfacePlusOne.OrigEdgeP1, procSurfacePlusOne.OrigEdgeP2);
						pEnd = centralLineO.MidPoint;
					}
				}
				else if (iCurrentObject < ProcSurfaceObjectList.ProcSurfObj.Count - 2)
				{
					// Example with 5 objects: indices 1 and 2 link the midpoints of objects i + 1
					// and i + 2; indices 3 and 4 use the branch below.
					ProcSurfaceObject procSurfacePlusOne = ProcSurfaceObjectList.ProcSurfObj[iCurrentObject + 1];
					Segment3D centralLine = new Segment3D(procSurfacePlusOne.OrigEdgeP1, procSurfacePlusOne.OrigEdgeP2);
					pStart = centralLine.MidPoint;
					ProcSurfaceObject procSurfacePlusTwo = ProcSurfaceObjectList.ProcSurfObj[(iCurrentObject + 2)];
					Segment3D centralLineOO = new Segment3D(procSurfacePlusTwo.OrigEdgeP1, procSurfacePlusTwo.OrigEdgeP2);
					pEnd = centralLineOO.MidPoint;
				}
				else
				{
					// Math.Min keeps the index in range: with 5 objects, indices 3 and 4 both read
					// object 4 and extend its midpoint along its Direction.
					ProcSurfaceObject procSurfacePlusOne = ProcSurfaceObjectList.ProcSurfObj[Math.Min(iCurrentObject + 1, ProcSurfaceObjectList.ProcSurfObj.Count - 1)];
					Segment3D centralLine = new Segment3D(procSurfacePlusOne.OrigEdgeP1, procSurfacePlusOne.OrigEdgeP2);
					pStart = centralLine.MidPoint;
					pEnd = centralLine.MidPoint + procSurfacePlusOne.Direction;
				}

			}
		}
		#endregion

		/// <summary>
		/// Returns an exterior or interior reference point for an object: from the bend of the next
		/// object when some object names the current one as parent and the two edges are parallel,
		/// otherwise offset from the current edge midpoint.
		/// </summary>
		public static Point3D GetExtPoint(int iCurrentObject, bool bExteriorEndPoint)
		{
			Point3D pEpureEXT = null;
			if (iCurrentObject > -1 && iCurrentObject < ProcSurfaceObjectList.ProcSurfObj.Count())
			{
				ProcSurfaceObject procSurface = ProcSurfaceObjectList.ProcSurfObj[iCurrentObject];
				string strParentBlock = procSurface.ObjectName;
				if (strParentBlock != null)
				{
					// The loop only confirms that some object names the current one as parent; the
					// bend actually measured is always that of the object at iCurrentObject + 1.
					foreach (ProcSurfaceObject p in ProcSurfaceObjectList.ProcSurfObj)
					{
						if (p.ParentBlockName == strParentBlock)
						{

							ProcSurfaceObject pChild = ProcSurfaceObjectList.ProcSurfObj[iCurrentObject + 1];
							Vector3D v = new Vector3D(procSurface.OrigEdgeP1, procSurface.OrigEdgeP2);
							Vector3D vC = new Vector3D(pChild.OrigEdgeP1, pChild.OrigEdgeP2);
							v.Normalize();
							vC.Normalize();
							if (Vector3D.AreParallel(v, vC, UnfoldSettings.UserMode._dTolerance))
							{
								// Both planes share the current depth as normal; Coincident means
								// both edges lie in one depth plane, otherwise the depth is
								// reversed and the EXT/INT computations are swapped.
								Plane plane1 = new Plane(procSurface.OrigEdgeP1, procSurface.DepthDirection);
								Plane plane2 = new Plane(pChild.OrigEdgeP1, procSurface.DepthDirection);
								Segment3D crossLine = null;
								planeIntersectionType ret = Intersection(plane1, plane2, out crossLine);
								Point3D pA;
								Vector3D vRadialDirection;
								if (ret.Equals(planeIntersectionType.Coincident))
								{
									if (bExteriorEndPoint)
										pEpureEXT = ComputeEpureEXT(new Segment3D(pChild.OrigEdgeP1, pChild.OrigEdgeP2),
											pChild.Angle * Math.PI / 180, pChild.Radius, procSurface.DepthDirection, out pA, out vRadialDirection);
									else
										pEpureEXT = ComputeEpureINT(new Segment3D(pChild.OrigEdgeP1, pChild.OrigEdgeP2),
											pChild.Angle * Math.PI / 180, pChild.Radius, procSurface.DepthDirection, out pA, out vRadialDirection);
								}
								else
								{
									if (bExteriorEndPoint)
										pEpureEXT = ComputeEpureINT(new Segment3D(pChild.OrigEdgeP1, pChild.OrigEdgeP2),
											pChild.Angle * Math.PI / 180, pChild.Radius, -1 * procSurface.DepthDirection, out pA, out vRadialDirection);
									else
										pEpureEXT = ComputeEpureEXT(new Segment3D(pChild.OrigEdgeP1, pChild.OrigEdgeP2),
											pChild.Angle * Math.PI / 180, pChild.Radius, -1 * procSurface.DepthDirection, out pA, out vRadialDirection);
								}
								break;
							}
						}
					}

				}
				// Fallback: the edge midpoint plus Direction, with DepthDirection added as well
				// for the exterior point.
				if (pEpureEXT == null)
				{
					Segment3D cLine = new Segment3D(procSurface.OrigEdgeP1, procSurface.OrigEdgeP2);
					if (bExteriorEndPoint)
						pEpureEXT = cLine.MidPoint + procSurface.DepthDirection + procSurface.Direction;
					else
						pEpureEXT = cLine.MidPoint + procSurface.Direction;
				}

			}
			return pEpureEXT;
		}

		/// <summary>
		/// Same selection as the overload above, but also returns pA, a point on the child's edge
		/// midpoint line, and pB, the point ComputeEpureEXT/INT gives through its out parameter.
		/// </summary>
		public static Point3D GetExtPoint(int iCurrentObject, bool bExteriorEndPoint, out Point3D pA, out Point3D pB)
		{
			Point3D pEpureEXT = null;
			pA = null;
			pB = null;
			if (iCurrentObject > -1 && iCurrentObject < ProcSurfaceObjectList.ProcSurfObj.Count())
			{
				ProcSurfaceObject procSurface = ProcSurfaceObjectList.ProcSurfObj[iCurrentObject];
				string strParentBlock = procSurface.ObjectName;
				if (strParentBlock != null)
				{
					foreach (ProcSurfaceObject p in ProcSurfaceObjectList.ProcSurfObj)
					{
						if (p.ParentBlockName == strParentBlock)
						{

							ProcSurfaceObject pChild = ProcSurfaceObjectList.ProcSurfObj[iCurrentObject + 1];
							Vector3D v = new Vector3D(procSurface.OrigEdgeP1, procSurface.OrigEdgeP2);
							Vector3D vC = new Vector3D(pChild.OrigEdgeP1, pChild.OrigEdgeP2);
							v.Normalize();
							vC.Normalize();
							if (Vector3D.AreParallel(v, vC, UnfoldSettings.UserMode._dTolerance))
							{
								Plane plane1 = new Plane(procSurface.OrigEdgeP1, procSurface.DepthDirection);
								Plane plane2 = new Plane(pChild.OrigEdgeP1, procSurface.DepthDirection);
								Segment3D crossLine = null;
								planeIntersectionType ret = Intersection(plane1, plane2, out crossLine);
								// These locals reach pA and pB only when a parallel child was
								// handled; otherwise the fallback sets both to the result.
								Point3D pA1 = new Point3D(), pB1 = new Point3D();
								Vector3D vRadialDirection;
								if (ret.Equals(planeIntersectionType.Coincident))
								{
									if (bExteriorEndPoint)
									{
										pEpureEXT = ComputeEpureEXT(new Segment3D(pChild.OrigEdgeP1, pChild.OrigEdgeP2),
											pChild.Angle * Math.PI / 180, pChild.Radius, procSurface.DepthDirection, out pB1, out vRadialDirection);
										// For the exterior point, pA is offset by the depth so it
										// sits on the thickness side used by ComputeEpureEXT.
										pA1 = new Segment3D(pChild.OrigEdgeP1, pChild.OrigEdgeP2).MidPoint + procSurface.DepthDirection;
									}
									else
									{
										pEpureEXT = ComputeEpureINT(new Segment3D(pChild.OrigEdgeP1, pChild.OrigEdgeP2),
											pChild.Angle * Math.PI / 180, pChild.Radius, procSurface.DepthDirection, out pB1, out vRadialDirection);
										pA1 = new Segment3D(pChild.OrigEdgeP1, pChild.OrigEdgeP2).MidPoint;
									}
								}
								else
								{
									if (bExteriorEndPoint)
									{
										pEpureEXT = ComputeEpureINT(new Segment3D(pChild.OrigEdgeP1, pChild.OrigEdgeP2),
											pChild.Angle * Math.PI / 180, pChild.Radius, -1 * procSurface.DepthDirection, out pB1, out vRadialDirection);
										pA1 = new Segment3D(pChild.OrigEdgeP1, pChild.OrigEdgeP2).MidPoint;
									}
									else
									{
										pEpureEXT = ComputeEpureEXT(new Segment3D(pChild.OrigEdgeP1, pChild.OrigEdgeP2),
											pChild.Angle * Math.PI / 180, pChild.Radius, -1 * procSurface.DepthDirection, out pB1, out vRadialDirection);
										// In the non-coincident case the depth is reversed, so the
										// exterior pA is offset the other way.
										pA1 = new Segment3D(pChild.OrigEdgeP1, pChild.OrigEdgeP2).MidPoint - procSurface.DepthDirection;
									}
								}
								pA = pA1;
								pB = pB1;
								break;
							}
						}
					}

				}
				if (pEpureEXT == null)
				{
					Segment3D cLine = new Segment3D(procSurface.OrigEdgeP1, procSurface.OrigEdgeP2);
					if (bExteriorEndPoint)
					{
						pEpureEXT = cLine.MidPoint + procSurface.DepthDirection + procSurface.Direction;
					}
					else
					{
						pEpureEXT = cLine.MidPoint + procSurface.Direction;
					}
					// With no parallel child, pA, pB and the result are the same point.
					pA = pEpureEXT;
					pB = pEpureEXT;
				}
			}

			return pEpureEXT;
		}

		/// <summary>
		/// Uses GetFirstParallelChild to pick the child and iEpureType to pick the exterior (8, 14,
		/// 17, 19) or interior (11, 15, 16, 18) computation; any other code, or no child, falls
		/// back to the reference edge midpoint plus Direction.
		/// </summary>
		public static Point3D GetChildEpure(int iCurrentExtrudedPartObject, int iEpureType, out Point3D pA, out Point3D pB, out int iChild)
		{
			Point3D pEpureH = null;
			pA = null;
			pB = null;
			iChild = -1;

			if (iCurrentExtrudedPartObject > -1 && iCurrentExtrudedPartObject < ProcSurfaceObjectList.ProcSurfObj.Count())
			{
				iChild = ProcSurfaceObjectList.GetFirstParallelChild(iCurrentExtrudedPartObject, false);
				ProcSurfaceObject procRef = ProcSurfaceObjectList.ProcSurfObj[iCurrentExtrudedPartObject];

				if (iChild > -1 && iChild < ProcSurfaceObjectList.ProcSurfObj.Count())
				{
					ProcSurfaceObject procChild = ProcSurfaceObjectList.ProcSurfObj[iChild];
					Plane plane1 = new Plane(procRef.OrigEdgeP1, procRef.DepthDirection);
					Plane plane2 = new Plane(procChild.OrigEdgeP1, procRef.DepthDirection);
					Segment3D crossLine = null;
					planeIntersectionType ret = Intersection(plane1, plane2, out crossLine);
					Vector3D vRadialDirection;
					// Parallel planes (distinct depth levels) reverse the depth; otherwise a clone
					// of DepthDirection is used.
					Vector3D vDepthPlus = ret.Equals(planeIntersectionType.Parallel) ?
						-1 * procRef.DepthDirection :
						procRef.DepthDirection.Clone() as Vector3D;
					switch (iEpureType)
					{
						case 8:
						case 14:
						case 17:
						case 19:
							pEpureH = ComputeEpureEXT(new Segment3D(procChild.OrigEdgeP1, procChild.OrigEdgeP2),
								procChild.Angle * Math.PI / 180, procChild.Radius, vDepthPlus, out pB, out vRadialDirection);
							pA = new Segment3D(procChild.OrigEdgeP1, procChild.OrigEdgeP2).MidPoint + vDepthPlus;
							break;
						case 11:
						case 15:
						case 16:
						case 18:
							pEpureH = ComputeEpureINT(new Segment3D(procChild.OrigEdgeP1, procChild.OrigEdgeP2),
								procChild.Angle * Math.PI / 180, procChild.Radius, vDepthPlus, out pB, out vRadialDirection);
							pA = new Segment3D(procChild.OrigEdgeP1, procChild.OrigEdgeP2).MidPoint;
							break;
					}

				}
				// The fallback runs when no child was found or the code matched no case; iChild
				// still reports what GetFirstParallelChild returned.
				if (pEpureH == null)
				{
					Segment3D cLine = new Segment3D(procRef.OrigEdgeP1, procRef.OrigEdgeP2);
					pEpureH = cLine.MidPoint + procRef.Direction;
					pA = pEpureH;
					pB = pEpureH;
				}
			}
			return pEpureH;
		}

		/// <summary>
		/// Same as the overload above, but the exterior or interior computation is chosen from the
		/// MeasurePoint value; other values fall back to the reference edge midpoint plus
		/// Direction.
		/// </summary>
		public static Point3D GetChildEpure(int iCurrentExtrudedPartObject, MeasurePoint mp, out Point3D pA, out Point3D pB, out int iChild)
		{
			Point3D pEpureH = null;
			pA = null;
			pB = null;
			iChild = -1;

			if (iCurrentExtrudedPartObject > -1 && iCurrentExtrudedPartObject < ProcSurfaceObjectList.ProcSurfObj.Count())
			{
				iChild = ProcSurfaceObjectList.GetFirstParallelChild(iCurrentExtrudedPartObject, false);
				ProcSurfaceObject procRef = ProcSurfaceObjectList.ProcSurfObj[iCurrentExtrudedPartObject];

				if (iChild > -1 && iChild < ProcSurfaceObjectList.ProcSurfObj.Count())
				{
					ProcSurfaceObject procChild = ProcSurfaceObjectList.ProcSurfObj[iChild];
					Plane plane1 = new Plane(procRef.OrigEdgeP1, procRef.DepthDirection);
					Plane plane2 = new Plane(procChild.OrigEdgeP1, procRef.DepthDirection);
					Segment3D crossLine = null;
					planeIntersectionType ret = Intersection(plane1, plane2, out crossLine);
					Vector3D vRadialDirection;
					Vector3D vDepthPlus = ret.Equals(planeIntersectionType.Parallel) ?
						-1 * procRef.DepthDirection :
						procRef.DepthDirection.Clone() as Vector3D;
					switch (mp)
					{
						case MeasurePoint.EpureEXT:
						case MeasurePoint.MidEXT:
						case MeasurePoint.TanEXT:
							pEpureH = ComputeEpureEXT(new Segment3D(procChild.OrigEdgeP1, procChild.OrigEdgeP2),
								procChild.Angle * Math.PI / 180, procChild.Radius, vDepthPlus, out pB, out vRadialDirection);
							// The offset equals the edge midpoint plus vDepthPlus, so pA follows
							// the reversed depth when the planes are parallel.
							pA = ret.Equals(planeIntersectionType.Parallel) ? new Segment3D(procChild.OrigEdgeP1, procChild.OrigEdgeP2).MidPoint - procRef.DepthDirection : new Segment3D(procChild.OrigEdgeP1, procChild.OrigEdgeP2).MidPoint + procRef.DepthDirection;
							break;
						case MeasurePoint.EpureINT:
						case MeasurePoint.MidINT:
						case MeasurePoint.Radius:
							pEpureH = ComputeEpureINT(new Segment3D(procChild.OrigEdgeP1, procChild.OrigEdgeP2),
								procChild.Angle * Math.PI / 180, procChild.Radius, vDepthPlus, out pB, out vRadialDirection);
							pA = new Segment3D(procChild.OrigEdgeP1, procChild.OrigEdgeP2).MidPoint;
							break;
					}

				}
				if (pEpureH == null)
				{
					Segment3D cLine = new Segment3D(procRef.OrigEdgeP1, procRef.OrigEdgeP2);
					pEpureH = cLine.MidPoint + procRef.Direction;
					pA = pEpureH;
					pB = pEpureH;
				}
			}
			return pEpureH;
		}

		/// <summary>
		/// Returns the parent's depth direction, negated when the planes through the parent and
		/// current edges with that normal are Parallel; an object without a parent gets a copy of
		/// its own depth, and a negative index gets null.
		/// </summary>
		public static Vector3D GetOrientedDepthDirectionParent(int iFoldingObject)
		{
			Vector3D vDepthPlus;
			if (iFoldingObject > -1)
			{
				ProcSurfaceObject procRef = ProcSurfaceObjectList.ProcSurfObj[iFoldingObject];
				int iParent = ProcSurfaceObjectList.getProcSurfParentIndex(iFoldingObject);
				if (iParent > -1)
				{
					ProcSurfaceObject procParent = ProcSurfaceObjectList.ProcSurfObj[iParent];
					// A clone, so negating it below leaves the parent's DepthDirection unchanged.
					vDepthPlus = procParent.DepthDirection.Clone() as Vector3D;
					Plane plane1 = new Plane(procParent.OrigEdgeP1, vDepthPlus);
					Plane plane2 = new Plane(procRef.OrigEdgeP1, vDepthPlus);
					Segment3D crossLine = null;
					planeIntersectionType ret = Intersection(plane1, plane2, out crossLine);
					if (ret.Equals(planeIntersectionType.Parallel))
					{
						vDepthPlus.Negate();
					}
				}
				else
				{
					vDepthPlus = procRef.DepthDirection.Clone() as Vector3D;
				}
			}
			else
			{
				vDepthPlus = null;
			}
			return vDepthPlus;
		}

	}
}
