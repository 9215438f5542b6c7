/*
 * Edits the outline contours of this surface object: it inserts points into contour edges, moves
 * the contour vertex nearest a given point, cuts corners with a straight chamfer or a two-segment
 * notch, and retries a corner curve with a smaller radius. Each editing method compares positions
 * against UserMode._dTolerance, builds a fresh CustomContour edge by edge, and then replaces
 * extContourOrig or extContourAdapt with a copy of it; bExtOrig picks which one. A point lying in
 * the depth plane through _origEdgeP1 is first shifted by minus depthDirection. The end-vertex
 * methods use the edge _origEdgeP1-_origEdgeP2 offset by direction as their reference line.
 */
using System;
using System.Linq;
using devDept.Geometry;
using UnfoldFileFormat;
using UnfoldSettings;

namespace UnfoldFileFormat
{
	public partial class ProcSurfaceObject
	{
		/// <summary>
		/// Adds a point to the adapted contour after projecting it onto the original edge, and
		/// always returns 0. A null point does nothing.
		/// </summary>
		public int AddOrigPoint(Point3D pNewOrig)
		{
			if (pNewOrig != null)
			{
				Segment3D p = new Segment3D(this._origEdgeP1, this._origEdgeP2);
				//check if the point is on the edge
				Point3D pointOnEdge = pNewOrig.ProjectTo(p);
				double dDistP1 = pointOnEdge.DistanceTo(this._origEdgeP1);
				double dDistP2 = pointOnEdge.DistanceTo(this._origEdgeP2);
				// Only the distance to the nearer end matters, and both branches make the same
				// call: the projected point is inserted unless it lies within tolerance of that
				// end, which would add a zero-length edge.
				if (dDistP1 < dDistP2)
				{
					// The segment runs from _origEdgeP2 to OrigEdgeP1, the orientation that
					// AddPoint checks when it decides whether the point lies beyond the original
					// edge.
					if (dDistP1 > UserMode._dTolerance) AddPoint(pointOnEdge, new Segment3D(this._origEdgeP2, this.OrigEdgeP1), false);
				}
				else if (dDistP2 > UserMode._dTolerance) AddPoint(pointOnEdge, new Segment3D(this._origEdgeP2, this.OrigEdgeP1), false);
			}
			return 0;
		}

        /// <summary>
        /// Returns true when each edge of the adapted contour starts within tolerance of where the
        /// previous edge ends. The last-to-first joint is not compared, and an empty or single-edge
        /// contour returns true.
        /// </summary>
        public bool CheckContours()
        
        {
			bool isOk = false;
			for (int i = 1; i < this.extContourAdapt.Edges.Count; i++)
			{
				if (this.extContourAdapt.Edges[i].P0.DistanceTo(this.extContourAdapt.Edges[i-1].P1)>UserMode._dTolerance)
                {
					// isOk marks that a gap was found, so the result is its negation.
					isOk = true;
					break;
                }
            }

			return !isOk;
        }

		/// <summary>
		/// Inserts the projection of pNewVertex into the adapted contour next to the nearest vertex
		/// that lies on the offset original edge, and always returns 0.
		/// </summary>
		public int AddEndVertex(Point3D pNewVertex)
		{
			if (pNewVertex != null)
			{
				//Keep new vertex over the base surface:contour as it was created
				Segment3D edgeOrig = new Segment3D(_origEdgeP1 + direction, _origEdgeP2 + direction);
				// Projecting onto the offset edge keeps the new vertex on the line the contour was
				// built along.
				Point3D pointOnEdge = pNewVertex.ProjectTo(edgeOrig);
				// Starting value for the search; a vertex 1000000 or more away is never selected.
				double d = 1000000;
				double dd;
				Point3D closestPoint = null;
				// Only edges with both ends on the offset edge's line are searched. With strict
				// comparisons, an earlier edge wins a tie, and P0 wins over P1 within one edge.
				for (int i = 0; i < this.extContourAdapt.Edges.Count; i++)
					if (this.extContourAdapt.Edges[i].P0.ProjectTo(edgeOrig).DistanceTo(this.extContourAdapt.Edges[i].P0) < UserMode._dTolerance && this.extContourAdapt.Edges[i].P1.ProjectTo(edgeOrig).DistanceTo(this.extContourAdapt.Edges[i].P1) < UserMode._dTolerance)
					{
						dd = this.extContourAdapt.Edges[i].P0.DistanceTo(pointOnEdge);
						if (dd < d)
						{
							d = dd;
							// A clone is stored, so later changes to contour edges do not move
							// closestPoint.
							closestPoint = (this.extContourAdapt.Edges[i].P0 as Point2D).Clone() as Point3D;
						}
						dd = this.extContourAdapt.Edges[i].P1.DistanceTo(pointOnEdge);
						if (dd < d)
						{
							d = dd;
							closestPoint = (this.extContourAdapt.Edges[i].P1 as Point2D).Clone() as Point3D;
						}
					}
				if (closestPoint != null)
				{
					//check whether the direction towards the closest point is the direction of the original edge
					Vector3D dessusRefuting = new Vector3D(_origEdgeP1, _origEdgeP2);
					dessusRefuting.Normalize();
					Vector3D dessusRearing = new Vector3D(pointOnEdge, closestPoint);
					dessusRearing.Normalize();
					// True when the step from the new point to the closest vertex runs the same
					// way as _origEdgeP1 to _origEdgeP2, compared through the unit vectors and the
					// tolerance.
					bool contourRearing = CustomLib3D.DistanceTo(dessusRefuting, dessusRearing) < UserMode._dTolerance;
					CustomContour cc = new CustomContour();
					if (contourRearing)
					{
						// Same direction: the edge ending at the closest vertex is cut short at
						// the new point. A bridging edge from the new point to the closest vertex
						// is placed before the edge that starts there.
						for (int i = 0; i < this.extContourAdapt.Edges.Count; i++)
						{

							if (this.extContourAdapt.Edges[i].P1.DistanceTo(closestPoint) < UserMode._dTolerance)
							{
								// This assigns to the existing edge object, which is then reused
								// in the new contour.
								this.extContourAdapt.Edges[i].P1 = (pointOnEdge as Point2D).Clone() as Point3D;
								cc.AddEdge(this.extContourAdapt.Edges[i]);
							}
							else if (this.extContourAdapt.Edges[i].P0.DistanceTo(closestPoint) < UserMode._dTolerance)
							{
								cc.AddEdge(new CustomEdge(0, (pointOnEdge as Point2D).Clone() as Point3D, (this.extContourAdapt.Edges[i].P0 as Point2D).Clone() as Point3D, null));
								cc.AddEdge(this.extContourAdapt.Edges[i]);
							}
							else
							{
								cc.AddEdge(this.extContourAdapt.Edges[i]);
							}
						}
					}
					else
					{
						// Opposite direction: the edge starting at the closest vertex is split in
						// two at the new point, and every other edge is kept.
						for (int i = 0; i < this.extContourAdapt.Edges.Count; i++)
						{
							if (this.extContourAdapt.Edges[i].P0.DistanceTo(closestPoint) < UserMode._dTolerance)
							{
								cc.AddEdge(new CustomEdge(0, ((Point2D)this.extContourAdapt.Edges[i].P0).Clone() as Point3D, ((Point2D)pointOnEdge).Clone() as Point3D, null));
								cc.AddEdge(new CustomEdge(0, ((Point2D)pointOnEdge).Clone() as Point3D, ((Point2D)this.extContourAdapt.Edges[i].P1).Clone() as Point3D, null));

							}
							else
							{
								cc.AddEdge(this.extContourAdapt.Edges[i]);
							}

						}
					}
					// The rebuilt edge list replaces the adapted contour, so the original contour
					// stays unchanged.
					this.extContourAdapt = new CustomContour(cc);
				}
			}
			return 0;
		}

		/// <summary>
		/// Runs the same nearest-vertex search as AddEndVertex on the adapted contour. It moves
		/// that vertex onto the projected point with ReplacePoint instead of adding an edge, and
		/// always returns 0.
		/// </summary>
		public int ReplaceEndVertex(Point3D pNewVertex)
		{
			if (pNewVertex != null)
			{
				//Keep new vertex over the base surface:contour as it was created
				Segment3D edgeOrig = new Segment3D(_origEdgeP1 + direction, _origEdgeP2 + direction);
				Point3D pointOnEdge = pNewVertex.ProjectTo(edgeOrig);
				double d = 1000000;
				double dd, d2;
				Point3D closestPoint = null;
				for (int i = 0; i < this.extContourAdapt.Edges.Count; i++)
					if (this.extContourAdapt.Edges[i].P0.ProjectTo(edgeOrig).DistanceTo(this.extContourAdapt.Edges[i].P0) < UserMode._dTolerance && this.extContourAdapt.Edges[i].P1.ProjectTo(edgeOrig).DistanceTo(this.extContourAdapt.Edges[i].P1) < UserMode._dTolerance)
					{
						dd = this.extContourAdapt.Edges[i].P0.DistanceTo(pointOnEdge);
						d2 = this.extContourAdapt.Edges[i].P1.DistanceTo(pointOnEdge);
						if (dd < d)
						{
							d = dd;
							closestPoint = (this.extContourAdapt.Edges[i].P0 as Point2D).Clone() as Point3D;
						}
						if (d2 < d)
						{
							d = d2;
							closestPoint = (this.extContourAdapt.Edges[i].P1 as Point2D).Clone() as Point3D;
						}
					}
				if (closestPoint != null) ReplacePoint(closestPoint, pointOnEdge, false);
			}
			return 0;
		}

		/// <summary>
		/// Moves the nearest adapted-contour vertex onto the projection of pNewVertex, using the
		/// same search and ReplacePoint call as ReplaceEndVertex, and always returns 0.
		/// </summary>
		public int ComputeCornerAdjustment(Point3D pNewVertex, double LOriented)
		{
			if (pNewVertex != null)
			{
				//Keep new vertex over the base surface:contour as it was created
				Segment3D edgeOrig = new Segment3D(_origEdgeP1 + direction, _origEdgeP2 + direction);
				Point3D pointOnEdge = pNewVertex.ProjectTo(edgeOrig);
				double d = 1000000, d2;
				double dd;
				Point3D closestPoint = null;
				for (int i = 0; i < this.extContourAdapt.Edges.Count; i++)
					if (this.extContourAdapt.Edges[i].P0.ProjectTo(edgeOrig).DistanceTo(this.extContourAdapt.Edges[i].P0) < UserMode._dTolerance && this.extContourAdapt.Edges[i].P1.ProjectTo(edgeOrig).DistanceTo(this.extContourAdapt.Edges[i].P1) < UserMode._dTolerance)
					{
						dd = this.extContourAdapt.Edges[i].P0.DistanceTo(pointOnEdge);
						d2 = this.extContourAdapt.Edges[i].P1.DistanceTo(pointOnEdge);
						if (dd < d)
						{
							d = dd;
							closestPoint = (this.extContourAdapt.Edges[i].P0 as Point2D).Clone() as Point3D;
						}
						if (d2 < d)
						{
							d = d2;
							closestPoint = (this.extContourAdapt.Edges[i].P1 as Point2D).Clone() as Point3D;
						}
					}
				if (closestPoint != null)
				{
					ReplacePoint(closestPoint, pointOnEdge, false);
					for (int i = 0; i < this.extContourAdapt.Edges.Count; i++)
					{
						if (this.extContourAdapt.Edges[i].P1.DistanceTo(pointOnEdge) < UserMode._dTolerance)
						{
							break;
						}
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Inserts pCurrentPoint into the edge of the chosen contour that matches currentSeg. It
		/// returns -1 when the point is within tolerance of either end of currentSeg; otherwise it
		/// returns 0 after replacing that contour.
		/// </summary>
		public int AddPoint(Point3D pCurrentPoint, Segment3D currentSeg, bool bExtOrig)
		{
			double dTol = UserMode._dTolerance;
			if (pCurrentPoint.DistanceTo(currentSeg.P0) < dTol || pCurrentPoint.DistanceTo(currentSeg.P1) < dTol) return -1;
			CustomContour extContour = bExtOrig ? this.extContourOrig : this.extContourAdapt;
			CustomContour cc = new CustomContour();

			//check wether the 2 planes are the same
			Plane pl0 = new Plane(_origEdgeP1, this.depthDirection);
			Plane pl1 = new Plane(pCurrentPoint, this.depthDirection);

			//if the planes are the same then move the point in Z+
			Segment3D inter = null;
			planeIntersectionType pIntType = MathUtils.Intersection(pl0, pl1, out inter);
			// The point and the segment are shifted together, so the later distance checks against
			// contour edges still compare like with like.
			if (pIntType.Equals(planeIntersectionType.Coincident))
			{
				pCurrentPoint -= this.depthDirection;
				currentSeg.P0 -= this.depthDirection;
				currentSeg.P1 -= this.depthDirection;
			}

			// recalculate the good segment (formerly using original points)
			if (bExtOrig)
			{
				// With the original contour, the first edge whose line passes within tolerance of
				// the point becomes the segment to split.
				Vector3D vecMp4Mp3 = new Vector3D(currentSeg.P0, currentSeg.P1);
				vecMp4Mp3.Normalize();
				for (int i = 0; i < extContour.Edges.Count(); i++)
				{
					Segment3D currentOrigSeg = new Segment3D(extContour.Edges[i].P0, extContour.Edges[i].P1);
					double dParam = currentOrigSeg.Project(pCurrentPoint);
					if (currentOrigSeg.PointAt(dParam).DistanceTo(pCurrentPoint) < dTol)
					{
						currentSeg = new Segment3D(extContour.Edges[i].P0, extContour.Edges[i].P1);
						break;
					}
				}
			}
			//calcul du jitt sur le segment actuel
			Point3D p0 = null, p1 = null;
			bool onOrigin = false;
			// This holds only when the segment is the original edge taken from _origEdgeP2 to
			// _origEdgeP1, as AddOrigPoint passes it. onOrigin is then set when the point also
			// lies beyond _origEdgeP1 in that direction.
			if (currentSeg.P0.DistanceTo(this._origEdgeP2) < UserMode._dTolerance && currentSeg.P1.DistanceTo(this._origEdgeP1) < UserMode._dTolerance)
			{
				Vector3D origDir = new Vector3D(_origEdgeP2, _origEdgeP1);
				origDir.Normalize();
				Vector3D insDir = new Vector3D(currentSeg.P0, currentSeg.P1);
				insDir.Normalize();
				Vector3D mP2Seg = new Vector3D(_origEdgeP1, pCurrentPoint);
				mP2Seg.Normalize();
				if (CustomLib3D.DistanceTo(origDir, insDir) < UserMode._dTolerance && CustomLib3D.DistanceTo(origDir, mP2Seg) < UserMode._dTolerance)
				{
					onOrigin = true;
				}
				if (CustomLib3D.DistanceTo(origDir, insDir) < UserMode._dTolerance)
				{
					double dDistOMP3 = CustomLib3D.DistanceTo(origDir, -1 * mP2Seg);
					double dTolDegree = UserMode._dTolerance;
				}
			}
			// p1 carries an inserted point into the next iteration so that the following edge
			// starts there. p0 remembers a point that must become the end of the last edge.
			for (int i = 0; i < extContour.Edges.Count(); i++)
			{
				CustomEdge ce = extContour.Edges[i];
				if (p1 != null)
				{
					ce.P0 = (p1 as Point2D).Clone() as Point3D;
					p1 = null;
				}
				// In the onOrigin case only the first edge is split at the point, and every later
				// edge is copied unchanged.
				if (i == 0 && onOrigin != false)
				{
					cc.AddEdge(new CustomEdge(0, ce.P0, pCurrentPoint, null));
					cc.AddEdge(new CustomEdge(0, pCurrentPoint, ce.P1, null));
					continue;
				}

				if (onOrigin == true)
				{
					cc.AddEdge(ce);
					continue;
				}
				// Edges that do not match currentSeg in either orientation are copied unchanged.
				if (!(ce.P0.DistanceTo(currentSeg.P0) < dTol && ce.P1.DistanceTo(currentSeg.P1) < dTol || ce.P0.DistanceTo(currentSeg.P1) < dTol && ce.P1.DistanceTo(currentSeg.P0) < dTol))
				{
					cc.AddEdge(ce);
					continue;
				}
				Vector3D ceDir = new Vector3D(ce.P0, ce.P1);
				ceDir.Normalize();
				Vector3D mP3Seg0 = new Vector3D(ce.P0, pCurrentPoint);
				mP3Seg0.Normalize();
				Vector3D mP3Seg1 = new Vector3D(ce.P1, pCurrentPoint);
				mP3Seg1.Normalize();
				// Direction tests: for edge (0,0)-(10,0), the point (15,0) lies ahead of both
				// ends, so the edge is extended. (4,0) is ahead of P0 but behind P1, so the edge
				// is split. (-3,0) is behind P0.
				if (CustomLib3D.DistanceTo(ceDir, mP3Seg0) < dTol)
				{
					// The point is ahead of both ends: the edge is kept, an edge from P1 to the
					// point follows, and the next edge is made to start at the point.
					if (CustomLib3D.DistanceTo(ceDir, mP3Seg1) < dTol)
					{
						cc.AddEdge(ce);
						cc.AddEdge(new CustomEdge(0, ce.P1, pCurrentPoint, null));
						p1 = pCurrentPoint;
						continue;
					}
					cc.AddEdge(new CustomEdge(0, ce.P0, pCurrentPoint, null));
					cc.AddEdge(new CustomEdge(0, pCurrentPoint, ce.P1, null));
					continue;
				}
				else
				{
					// The point is behind P0: the previous output edge now ends at the point, and
					// a new edge from the point to P0 follows. When this edge comes first, the
					// last edge is closed at the point after the loop.
					if (cc.Edges.Count > 0) cc.Edges.Last().P1 = (pCurrentPoint as Point2D).Clone() as Point3D;
					else p0 = pCurrentPoint;
					cc.AddEdge(new CustomEdge(0, pCurrentPoint, ce.P0, null));
					cc.AddEdge(ce);
				}
			}
			// The matched edge was the last one, so the wrap-around successor is the first edge,
			// which now starts at the inserted point.
			if (p1 != null)
			{
				cc.Edges[0].P0 = (p1 as Point2D).Clone() as Point3D;
			}
			if (p0 != null)
			{
				cc.Edges.Last().P1 = (p0 as Point2D).Clone() as Point3D;
			}
			// The rebuilt list replaces only the contour that bExtOrig selected.
			if (bExtOrig) this.extContourOrig = new CustomContour(cc);
			else this.extContourAdapt = new CustomContour(cc);
			return 0;
		}

		//find the 2 segments concerning the point
		public bool FindEdges(Point3D pCorner, ref Segment3D seg0, ref Segment3D seg1, bool bExtOrig)//P0=pCorner for contour direction reasons
		{
			// Finds the edge ending at pCorner (seg0, in contour order) and the edge starting
			// there (seg1, stored reversed), so both segments end at the corner. A later match
			// overwrites an earlier one, and the result is true only when both were found.
			bool bEdgesFound = false;
			double tol = UserMode._dTolerance;
			seg0 = null;
			seg1 = null;
			CustomContour cc = bExtOrig ? this.extContourOrig : this.extContourAdapt;

			//if the point is on the origin (because of x,0 coordinates) then move it in Z+
			//check wether the 2 planes are the same
			Plane pl0 = new Plane(_origEdgeP1, this.depthDirection);
			Plane pl1 = new Plane(pCorner, this.depthDirection);

			//if the planes are the same then move the point in Z+
			Segment3D inter = null;
			planeIntersectionType pIntType = MathUtils.Intersection(pl0, pl1, out inter);
			if (pIntType.Equals(planeIntersectionType.Coincident))
			{
				pCorner -= this.depthDirection;
			}
			for (int i = 0; i < cc.Edges.Count(); i++)
			{
				CustomEdge ce = cc.Edges[i];
				if (ce.P1.DistanceTo(pCorner) < tol)
				{
					seg0 = new Segment3D(ce.P0, ce.P1);
				}
				else if (ce.P0.DistanceTo(pCorner) < tol)
				{
					// Reversing puts the far end first and the corner last.
					seg1 = new Segment3D(ce.P1, ce.P0);
				}
			}
			if (seg0 != null && seg1 != null) bEdgesFound = true;
			return bEdgesFound;
		}

		/// <summary>
		/// Replaces the contour corner at pCorner with a straight cut: the incoming edge is
		/// shortened by dChamfer0 and the outgoing edge by dChamfer1. Example: corner (10,0) with
		/// edges (0,0)-(10,0) and (10,0)-(10,8), and values 2 and 3, gives (0,0)-(8,0),
		/// (8,0)-(10,3), (10,3)-(10,8). Always returns 0.
		/// </summary>
		public int ComputeChamfer(Point3D pCorner, double dChamfer0, double dChamfer1, bool bExtOrig)
		{
			CustomContour newExtContour = new CustomContour();
			CustomContour extContour = bExtOrig ? this.extContourOrig : this.extContourAdapt;
			double dTol = UserMode._dTolerance;

			//a point of the far face is moved back onto the plane of the contour
			//check wether the 2 planes are the same
			Plane pl0 = new Plane(_origEdgeP1, this.depthDirection);
			Plane pl1 = new Plane(pCorner, this.depthDirection);

			//if the planes are parallel (not the same) then move the point
			Segment3D inter = null;
			planeIntersectionType pIntType = MathUtils.Intersection(pl0, pl1, out inter);
			// Unlike AddPoint and FindEdges, this shift applies when the corner's depth plane is
			// parallel to that of _origEdgeP1 and not the same plane.
			if (pIntType.Equals(planeIntersectionType.Parallel))
			{
				pCorner -= this.depthDirection;
			}

			Point3D NewPoint0 = null;
			Point3D NewPoint1 = null;
			for (int i = 0; i < extContour.Edges.Count(); i++)
			{
				CustomEdge ce = extContour.Edges[i];
				if (ce.P1.DistanceTo(pCorner) < dTol)
				{
					Vector3D segV3D = new Vector3D(ce.P0, ce.P1);
					// Shortening the vector from P0 to the corner leaves its end dChamfer0 before
					// the corner. When the vector becomes zero, the chamfer starts at P0 itself
					// and no stub edge is added.
					segV3D.Length -= dChamfer0;
					if (segV3D.IsZero)
					{
						// If the outgoing edge came first, as when the corner is the contour
						// start, the chamfer edge is added here instead, at the end of the list.
						if (NewPoint1 != null)
						{

							newExtContour.AddEdge(new CustomEdge(0, ce.P0, NewPoint1, null));
						}
						else
						{
							NewPoint0 = ce.P0;
						}
					}
					else
					{
						NewPoint0 = ce.P0 + segV3D;
						newExtContour.AddEdge(new CustomEdge(0, ce.P0, NewPoint0, null));
						if (NewPoint1 != null)
						{
							newExtContour.AddEdge(new CustomEdge(0, NewPoint0, NewPoint1, null));
						}
					}
				}
				else
				if (ce.P0.DistanceTo(pCorner) < dTol)
				{
					Vector3D segV3D = new Vector3D(ce.P1, ce.P0);
					segV3D.Length -= dChamfer1;
					if (segV3D.IsZero)
					{
						if (NewPoint0 != null)
						{
							newExtContour.AddEdge(new CustomEdge(0, NewPoint0, ce.P1, null));
						}
						else
						{
							NewPoint1 = ce.P1;
						}
					}
					else
					{
						// NewPoint1 lies dChamfer1 from the corner along the outgoing edge, since
						// the vector from P1 back to the corner was shortened by dChamfer1.
						NewPoint1 = ce.P1 + segV3D;
						if (NewPoint0 != null)
						{
							newExtContour.AddEdge(new CustomEdge(0, NewPoint0, NewPoint1, null));
						}
						newExtContour.AddEdge(new CustomEdge(0, NewPoint1, ce.P1, null));
					}
				}
				else newExtContour.AddEdge(ce);
			}

			if (bExtOrig) this.extContourOrig = new CustomContour(newExtContour);
			else this.extContourAdapt = new CustomContour(newExtContour);
			return 0;
		}

		/// <summary>
		/// Cuts a parallelogram notch at pCorner. The incoming edge stops dGrugeage0 before the
		/// corner, the outgoing edge starts dGrugeage1 after it, and the inner vertex is NewPoint0
		/// plus the corner-to-NewPoint1 offset. Example: corner (10,0), edges (0,0)-(10,0) and
		/// (10,0)-(10,8), values 2 and 3, gives (0,0)-(8,0), (8,0)-(8,3), (8,3)-(10,3),
		/// (10,3)-(10,8). Always returns 0.
		/// </summary>
		public int ComputeGrugeage(Point3D pCorner, double dGrugeage0, double dGrugeage1, bool bExtOrig)
		{
			CustomContour newExtContour = new CustomContour();
			CustomContour extContour = bExtOrig ? this.extContourOrig : this.extContourAdapt;
			double dTol = UserMode._dTolerance;

			//a point of the far face is moved back onto the plane of the contour
			//check wether the 2 planes are the same
			Plane pl0 = new Plane(_origEdgeP1, this.depthDirection);
			Plane pl1 = new Plane(pCorner, this.depthDirection);

			//if the planes are parallel (not the same) then move the point
			Segment3D inter = null;
			planeIntersectionType pIntType = MathUtils.Intersection(pl0, pl1, out inter);
			if (pIntType.Equals(planeIntersectionType.Parallel))
			{
				pCorner -= this.depthDirection;
			}

			Point3D NewPoint0 = null;
			Point3D NewPoint1 = null;
			Point3D OldPoint1 = null;
			bool bOld = false;
			for (int i = 0; i < extContour.Edges.Count(); i++)
			{
				CustomEdge ce = extContour.Edges[i];
				if (ce.P1.DistanceTo(pCorner) < dTol)
				{
					Vector3D segV3D = new Vector3D(ce.P0, ce.P1);
					segV3D.Length -= dGrugeage0;
					if (segV3D.IsZero)
					{
						// bOld records that the incoming edge was consumed whole, so no stub edge
						// ends at NewPoint0. The outgoing branch then extends the previous edge
						// instead of adding one.
						bOld = true;
						NewPoint0 = ce.P0;
						if (NewPoint1 != null)
						{
							Vector3D ajout = new Vector3D(ce.P1, NewPoint1);
							Point3D newP0 = NewPoint0 + ajout;
							newExtContour.Edges.Last().P1 = newP0;
							// When the incoming edge is the last in the contour, an edge back to
							// the first edge's start closes the outline.
							if (i == extContour.Edges.Count() - 1) newExtContour.AddEdge(new CustomEdge(0, newP0, newExtContour.Edges.First().P0, null));
						}
					}
					else
					{
						NewPoint0 = ce.P0 + segV3D;
						newExtContour.AddEdge(new CustomEdge(0, ce.P0, NewPoint0, null));
						// The outgoing edge was met first, so both notch edges are added here,
						// after the stub.
						if (NewPoint1 != null)
						{
							Vector3D ajout = new Vector3D(ce.P1, NewPoint1);
							Point3D newP1 = NewPoint0 + ajout;
							newExtContour.AddEdge(new CustomEdge(0, NewPoint0, newP1, null));
							newExtContour.AddEdge(new CustomEdge(0, newP1, NewPoint1, null));
						}
					}
				}
				else
				if (ce.P0.DistanceTo(pCorner) < dTol)
				{
					Vector3D segV3D = new Vector3D(ce.P1, ce.P0);
					segV3D.Length -= dGrugeage1;
					if (segV3D.IsZero)
					{
						NewPoint1 = ce.P1;
						if (NewPoint0 != null)
						{
							Vector3D ajout = new Vector3D(ce.P0, ce.P1);
							Point3D newP1 = NewPoint0 + ajout;
							// The incoming edge left no stub, so the edge before it, which ended
							// at NewPoint0, is stretched to the inner vertex.
							if (bOld && newExtContour.Edges.Count > 0)
							{
								newExtContour.Edges.Last().P1 = newP1;
							}
							else
							{
								newExtContour.AddEdge(new CustomEdge(0, NewPoint0, newP1, null));
							}
							// The outgoing edge was consumed whole, so the edge that followed it
							// must start at the inner vertex; OldPoint1 passes that start on.
							OldPoint1 = newP1;
						}
					}
					else
					{
						NewPoint1 = ce.P1 + segV3D;
						if (NewPoint0 != null)
						{
							Vector3D ajout = new Vector3D(ce.P0, NewPoint1);
							Point3D newP1 = NewPoint0 + ajout;
							if (bOld && newExtContour.Edges.Count > 0)
							{
								newExtContour.Edges.Last().P1 = newP1;
							}
							else
							{
								newExtContour.AddEdge(new CustomEdge(0, NewPoint0, newP1, null));
							}
							newExtContour.AddEdge(new CustomEdge(0, newP1, NewPoint1, null));
						}
						newExtContour.AddEdge(new CustomEdge(0, NewPoint1, ce.P1, null));
					}
				}
				else
				if (OldPoint1 != null)
				{
					// A copy is changed, so the source contour's edge keeps its start point.
					CustomEdge newEdge = new CustomEdge(ce);
					newEdge.P0 = OldPoint1;
					newExtContour.AddEdge(newEdge);
					OldPoint1 = null;
				}
				else
				{
					newExtContour.AddEdge(ce);
				}
			}
			// If no edge followed the consumed outgoing edge, the wrap-around successor is the
			// first edge.
			if (OldPoint1 != null) newExtContour.Edges.First().P0 = OldPoint1;
			if (bExtOrig) this.extContourOrig = new CustomContour(newExtContour);
			else this.extContourAdapt = new CustomContour(newExtContour);
			return 0;
		}

		/// <summary>
		/// Returns GetCornerCurve's result for the requested radius. When that finds no solution,
		/// it retries once with half the shorter of the two straight edges meeting at the vertex,
		/// if that is smaller. newRadius is that smaller radius when a retry happens and 0
		/// otherwise.
		/// </summary>
		public Point3D GetCornerCurveAndAdaptRadius(Point3D vertex, double dCurveRadius, out bool NoSolutionFoundWithParameters, out double newRadius)
		{
			NoSolutionFoundWithParameters = false;
			newRadius = 0;
			Point3D curve = GetCornerCurve(vertex, dCurveRadius, out NoSolutionFoundWithParameters);
			if (NoSolutionFoundWithParameters)
			{
				double radius = dCurveRadius;
				double dTol = UserMode._dTolerance;

				//if the point is on the origin (because of x,0 coordinates) then move it in Z+
				//check wether the 2 planes are the same
				Plane pl0 = new Plane(this._origEdgeP1, this.depthDirection);
				Plane pl1 = new Plane(vertex, this.depthDirection);

				//if the planes are the same then move the point in Z+
				Segment3D inter = null;
				planeIntersectionType pIntType = MathUtils.Intersection(pl0, pl1, out inter);
				// The shifted vertex is used for the contour search and for the retry, unlike the
				// first GetCornerCurve call.
				if (pIntType.Equals(planeIntersectionType.Coincident))
				{
					vertex -= this.depthDirection;
				}

				double dTolerance = double.MaxValue;
				dTolerance = this.extContourOrig.DistanceTo(vertex);
				CustomContour extContour = this.extContourOrig;

				// When intContour has entries, the entry of IntContour nearest the vertex replaces
				// the outer contour if it is nearer.
				if (this.intContour.Count > 0)
				{
					var minByAggregate = this.IntContour.Select(
					p =>
					{
						return new { Contour = p, Distance = p.DistanceTo(vertex) };
					}
					).Aggregate((p1, p2) => p1.Distance < p2.Distance ? p1 : p2);
					if (minByAggregate.Distance < dTolerance) extContour = minByAggregate.Contour;
				}
				// The vertex also matches one further shift of minus depthDirection. Only the
				// first matching vertex whose incoming and outgoing edges both have IEdgeType 0
				// sets the radius.
				for (int i = 0; i < extContour.Edges.Count(); i++)
				{
					CustomEdge ce = extContour.Edges[i];
					if (ce.P0.DistanceTo(vertex) < dTol ||ce.P0.DistanceTo(vertex-this.depthDirection)<dTol)
					{
						CustomEdge prevE;
						// For the first edge, the preceding edge wraps around to the last one.
						if (i == 0) prevE = extContour.Edges.Last();
						else prevE = extContour.Edges[i - 1];
						if(prevE.IEdgeType == 0 && ce.IEdgeType == 0)
						{
							Vector3D prevVec = new Vector3D(prevE.P1, prevE.P0);
							Vector3D currVec = new Vector3D(ce.P0, ce.P1);
							radius = Math.Min(prevVec.Length, currVec.Length) / 2d;
							break;
						}
					}
				}
				// Example: edges of length 6 and 10 give radius 3. A request of 4 is retried at 3
				// and newRadius becomes 3. A request of 2 keeps the first result, the flag stays
				// true and newRadius stays 0.
				if (radius < dCurveRadius)
				{
					curve = GetCornerCurve(vertex, radius, out NoSolutionFoundWithParameters);
					newRadius = radius;
				}
			}
			return curve;

		}
	}

}
