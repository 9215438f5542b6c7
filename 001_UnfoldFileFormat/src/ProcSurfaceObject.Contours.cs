using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Reflection.Emit;
using UnfoldSettings;
using log4net;
using System.Runtime.ConstrainedExecution;
using System.Drawing.Imaging;

namespace UnfoldFileFormat
{
	public partial class ProcSurfaceObject
	{

		#region holes

		/// <summary>
		/// Add holes to the procedural surface.
		/// </summary>
		/// <param name="bAddMatterMode">true to add matter, false to remove matter</param>
		public int AddHoles(List<CompositeCurve> HolesContours, bool bAddMatterMode)
		{
			double tol = UnfoldSettings.UserMode._dTolerance;
			int nrHoles = 0;

			CompositeCurve curve = null;
			List<CompositeCurve> compCurves = null;
			UpdateCompositeCurvesFromCustomContours(ref curve, ref compCurves);

			// get the plane of the curve, consider that its a planar curve
			Plane plane;
			// The outline is assumed to be planar. When no plane is found, nothing is added and 0
			// is returned.
			curve.IsPlanar(tol, out plane);
			if (plane == null)
			{
				return 0;
			}
			PlanarSurface surfCrv = CustomLib3D.CreatePlanarSurface(curve, null);


			//iterate through holes contours
			foreach (CompositeCurve holesContour in HolesContours)
			{
				CompositeCurve cc = holesContour.Clone() as CompositeCurve;
				bool bIntSurf = false;
				bool bIntExt = false;

				//make sure the holesContour is in the plane of the procedural surface
				bool bReverse;
				// bReverse is true when the contour already lies in the surface plane. A contour
				// off the plane is moved back by depthDirection and its direction is reversed.
				if (cc.IsInPlane(plane, UnfoldSettings.UserMode._dTolerance))
				{
					bReverse = true; ;
				}
				else
				{
					bReverse = false;
				}
				if (bReverse == false)
				{
					cc.Translate(-1 * this.depthDirection);
					cc.Reverse();
				}

				// check if it is an hole - first check if already exists as int curve
				foreach (CompositeCurve cntr in compCurves)
				{
					Point3D[] ipts = CustomLib2D.Intersection(cntr, cc, 0.0001);
					if (ipts != null && ipts.Length > 0)
					{

						bIntSurf = true;
						break;
					}
				}


				// second check if it is an hole - first check if already exists as int curve
				Point3D[] ipts1 = CustomLib2D.Intersection(curve, cc, 0.0001);
				if (ipts1 != null && ipts1.Length > 0)
				{
					bIntExt = true;
				}

				// Only a contour that cuts the outer outline, touches no existing inner contour,
				// and crosses the outline exactly twice is merged into the outline. Other crossing
				// contours are ignored.
				if (bIntExt && ipts1 != null && !bIntSurf)
				{

					// get i points, depending on number of intersections
					if (ipts1.Sum(r => 1) == 2)
					{
						Point3D[] ipts = ipts1;

						// check if the i points are on the extremas of one of the segments of the ext contour (e.g. the points forming the ret to be added is supposed to be a hole not an addition of material outside the surface)
						double dtol = UnfoldSettings.UserMode._dTolerance;
						for (int n = 0; n < ExtContourAdapt.Edges.Count(); n++)
						{
							if (ExtContourAdapt.Edges[n].IEdgeType == EdgeType.Line)
							{

								Segment3D ext = new Segment3D(ExtContourAdapt.Edges[n].P0, ExtContourAdapt.Edges[n].P1);
								double u0 = ext.ClosestPointTo(ipts[0]);
								double u1 = ext.ClosestPointTo(ipts[1]);

								// check if one of the points of the shape are on the segment, if so the other exrtemity of the shape should be the next edge otherwise it is invalid
								if (ext.PointAt(u0).DistanceTo(ipts[0]) < dtol && ext.PointAt(u1).DistanceTo(ipts[1]) < dtol)
								{
									Double dP1A = ExtContourAdapt.Edges[n].P0.DistanceTo(ipts[0]);
									Double dP1B = ExtContourAdapt.Edges[n].P0.DistanceTo(ipts[1]);

									// The two crossing points are ordered so that ipts[0] is
									// nearer to P0 of the outline edge they lie on. This matches
									// the direction in which ModifyExtContour splices the new
									// edges in.
									if (dP1B < dP1A)
									{
										Point3D ptTemp = ipts[0].Clone() as Point3D;
										ipts[0] = ipts[1].Clone() as Point3D;
										ipts[1] = ptTemp;
									}

									break;
								}
							}
						}

						// clone the sketch of the holes
						// create a "master" plane from where we will determine to which side the region is to be removed, up or down - always down for the moment, thus need to reverse the castellation plane for it to work
						Vector3D v = Vector3D.Cross(new Vector3D(ipts[0], ipts[1]), this.depthDirection);
						Plane pln2 = new Plane(ipts[0], v);

						// the procedural surface to remove has to have the same plane as this one, we are going to consider this depth direction to be the same as the initial surface we are removing regions from - if not then we have a problem
						Plane pln = new Plane(ipts[0], this.depthDirection);
						PlanarSurface surfHole = CustomLib3D.CreatePlanarSurface(cc, pln);
						// The trim keeps one side of the cut line. Which side depends on
						// bAddMatterMode, so the same contour either adds a tab or removes a
						// notch.
						ssiFailureType failType = surfHole.TrimBy(new Line(ipts[0], ipts[1]), !bAddMatterMode);
						if (failType.Equals(ssiFailureType.Ok2D))
						{
							ICurve[] edges = surfHole.ExtractEdges();
							if (edges != null)
							{
								ModifyExtContour(edges, ipts[0], ipts[1]);
								nrHoles = nrHoles + 1;
							}
						}
					}

				}
				// else verify if the hole does not intercepts the surface
				else
				{

					// A contour that does not cross the outline becomes an inner contour only if
					// its start point lies on the surface. A contour wholly outside is dropped.
					Point3D point = cc.PointAt(0.0);

					if (point != null)
					{
						// Projection of the point over the surface
						double u, v;
						surfCrv.ClosestPointTo(point, out u, out v);

						if (surfCrv.PointAt(u, v).DistanceTo(point) < UnfoldSettings.UserMode._dTolerance)
						{
							CustomContour cntrHolder = new CustomContour(cc, plane);
							this.intContour.Add(cntrHolder);
							compCurves.Add(cc);
							nrHoles = nrHoles + 1;
						}
					}
				}
			}

			ViewportManager.BSceneChanges = true;
			return nrHoles;
		}

		private int ModifyExtContour(ICurve[] edges, Point3D pStart, Point3D pEnd)
		{
			// <summary>
			// changes the orig contour by the new one considering the new picked holes
			//  edges - edges resulting of trim by a line by castellation
			//  pStart, pEnd - points from the line where the castellation was trimmed
			// It is necessary to remove the trimmed edge by the line and substitute by the array of edges
			// </summary>
			double tol = UnfoldSettings.UserMode._dTolerance;
			bool reverse = false;
			int iAdapEdgeIndex = -1;

			// remove from edges the line in the same location as points o creation of the holes, in order to verify directioon for adding the edges in the right order
			List<ICurve> edges1 = new List<ICurve>();

			for (int n = 0; n < edges.Count(); n++)
			{
				// The edge that lies exactly along the cut line, in either direction, is the trim
				// line itself. It is left out so that only the new boundary edges are spliced in.
				if (edges[n].GetType().Name.Equals("Line"))
				{
					if (edges[n].StartPoint.DistanceTo(pStart) < tol && edges[n].EndPoint.DistanceTo(pEnd) < tol ||
						edges[n].StartPoint.DistanceTo(pEnd) < tol && edges[n].EndPoint.DistanceTo(pStart) < tol
					)
					{
					}
					else
					{
						edges1.Add(edges[n]);
					}
				}
				else
				{
					edges1.Add(edges[n]);
				}
			}

			if (edges1.Sum(r => 1) == 0)
			{
				return -1;
			}

			// If the first kept edge starts farther from pStart than the last edge ends, the chain
			// runs from pEnd to pStart. It is reversed below so it runs from pStart to pEnd.
			if (edges1.First().StartPoint.DistanceTo(pStart) > edges1.Last().EndPoint.DistanceTo(pStart))
			{
				reverse = true;
			}

			// find the edge of the arrays of edges where to insert the holes
			for (int n = 0; n < ExtContourAdapt.Edges.Count(); n++)
			{
				if (ExtContourAdapt.Edges[n].IEdgeType == EdgeType.Line)
				{
					Segment3D ext = new Segment3D(ExtContourAdapt.Edges[n].P0, ExtContourAdapt.Edges[n].P1);
					double u0 = ext.ClosestPointTo(pStart);
					double u1 = ext.ClosestPointTo(pEnd);

					// check if one of the points of the shape are on the segment, if so the other exrtemity of the shape should be the next edge otherwise it is invalid
					if (ext.PointAt(u0).DistanceTo(pStart) < tol && ext.PointAt(u1).DistanceTo(pEnd) < tol
					)
					{
						iAdapEdgeIndex = n;
						break;
					}
				}
			}

			// if it is found then change the Edges
			if (iAdapEdgeIndex > -1)
			{
				if (reverse)
				{
					List<ICurve> ed1a = new List<ICurve>();
					for (int n = edges1.Count() - 1; n > -1; n--)
					{
						edges1[n].Reverse();
						ed1a.Add(edges1[n]);
					}
					edges1 = ed1a;
				}

				CustomContour cnt = new CustomContour();

				for (int n = 0; n < ExtContourAdapt.Edges.Count(); n++)
				{
					// The matched outline edge is split into P0→pStart, then the new edges, then
					// pEnd→P1. This keeps the contour closed.
					if (n == iAdapEdgeIndex)
					{
						cnt.AddEdge(new CustomEdge(EdgeType.Line, ExtContourAdapt.Edges[n].P0, pStart, null));
						foreach (ICurve edge in edges1)
						{
							if (edge.GetType().Name.Equals("Line"))
							{
								Line ln = edge as Line;
								cnt.AddEdge(new CustomEdge(EdgeType.Line, ln.StartPoint, ln.EndPoint, null));
							}
							else if (edge.GetType().Name.Equals("Curve"))
							{
								Curve cv = edge as Curve;
								// A Curve edge is reduced to a single line through its first two
								// vertices.
								cnt.AddEdge(new CustomEdge(EdgeType.Line, cv.Vertices[0], cv.Vertices[1], null));

							}
							else if (edge.GetType().Name.Equals("Arc"))
							{
								Arc ar = edge as Arc;
								cnt.AddEdge(new CustomEdge(EdgeType.Arc, ar.StartPoint, ar.EndPoint, ar.MidPoint));
							}
						}
						cnt.AddEdge(new CustomEdge(EdgeType.Line, pEnd, ExtContourAdapt.Edges[n].P1, null));
					}
					else
					{
						cnt.AddEdge(ExtContourAdapt.Edges[n]);
					}
				}
				extContourAdapt = cnt;
			}

			return 0;
		}       // ModifyExtContour

		#endregion

		#region contours

		/// <summary>
		/// creates the original and adaptative contours for the procedural surface
		/// </summary>
		public void CreateContours()
		{
			extContourOrig.Dispose();
			// The outline is a closed rectangle P1 → P1+direction → P2+direction → P2 → P1. For
			// example, P1=(0,0), P2=(10,0), direction=(0,5) gives corners (0,0), (0,5), (10,5),
			// (10,0).
			extContourOrig.AddEdge(new CustomEdge(EdgeType.Line, _origEdgeP1, _origEdgeP1 + direction, null));
			extContourOrig.AddEdge(new CustomEdge(EdgeType.Line, _origEdgeP1 + direction, _origEdgeP2 + direction, null));
			extContourOrig.AddEdge(new CustomEdge(EdgeType.Line, _origEdgeP2 + direction, _origEdgeP2, null));
			extContourOrig.AddEdge(new CustomEdge(EdgeType.Line, _origEdgeP2, _origEdgeP1, null));

			extContourAdapt.Dispose();
			// The adaptive contour starts as a copy of the original, so later edits to one do not
			// change the other.
			extContourAdapt = new CustomContour(extContourOrig);
		}

		/// <summary>
		/// Creates the original and adaptative contours and move the holes aligned with the new surface contours
		/// </summary>
		public void CreateContoursAndUpdateHoles(Point3D prevOrigEdgeP1, Point3D prevOrigEdgeP2)
		{
			if (!FoldingObject && intContour.Count() > 0)
			{
				Point3D p1A = prevOrigEdgeP1;
				// The old far corner is read before the contour is rebuilt, because the rebuild
				// replaces it.
				Point3D p1a = extContourOrig.Edges[0].P1.Clone() as Point3D;
				Point3D p1C, p1c;
				Point3D p2A = prevOrigEdgeP2;

				extContourOrig.Dispose();
				extContourOrig.AddEdge(new CustomEdge(EdgeType.Line, _origEdgeP1, _origEdgeP1 + direction, null));
				extContourOrig.AddEdge(new CustomEdge(EdgeType.Line, _origEdgeP1 + direction, _origEdgeP2 + direction, null));
				extContourOrig.AddEdge(new CustomEdge(EdgeType.Line, _origEdgeP2 + direction, _origEdgeP2, null));
				extContourOrig.AddEdge(new CustomEdge(EdgeType.Line, _origEdgeP2, _origEdgeP1, null));

				extContourAdapt.Dispose();
				extContourAdapt = new CustomContour(extContourOrig);

				p1C = extContourOrig.Edges[0].P0.Clone() as Point3D;
				p1c = extContourOrig.Edges[0].P1.Clone() as Point3D;
				Point3D p2C = extContourOrig.Edges.Last().P0.Clone() as Point3D;

				// The transform maps the old edge frame (P1, far corner, P2) onto the new one.
				// Holes keep their position relative to the panel.
				Transformation trans = new Align3D(p1A, p1C, p1a, p1c, p2A, p2C);

				// move also the holes
				foreach (CustomContour cntr in intContour)
				{
					cntr.Transform(trans);
				}
			}
			else
			{
				extContourOrig.Dispose();
				extContourOrig.AddEdge(new CustomEdge(EdgeType.Line, _origEdgeP1, _origEdgeP1 + direction, null));
				extContourOrig.AddEdge(new CustomEdge(EdgeType.Line, _origEdgeP1 + direction, _origEdgeP2 + direction, null));
				extContourOrig.AddEdge(new CustomEdge(EdgeType.Line, _origEdgeP2 + direction, _origEdgeP2, null));
				extContourOrig.AddEdge(new CustomEdge(EdgeType.Line, _origEdgeP2, _origEdgeP1, null));

				extContourAdapt.Dispose();
				extContourAdapt = new CustomContour(extContourOrig);
			}
		}

		/// <summary>
		/// Updates the original contour based on the ext adaptative one, and remove holes that remain outside
		/// </summary>
		public void UpdateContours()
		{
			UpdateContours(false);
		}

		/// <summary>
		/// Updates the original contour based on the ext adaptative one
		/// </summary>
		public void UpdateContours(bool bIgnoreHoles)
		{
			double dTol = UserMode._dTolerance;
			if (intContour != null && !bIgnoreHoles)
			{
				CompositeCurve curve = this.extContourAdapt.CompositeCurve;
				Plane plane = new Plane(this._origEdgeP1, -1 * this.depthDirection);
				PlanarSurface surfCrv = CustomLib3D.CreatePlanarSurface(curve, plane);
				// The loop runs backwards because contours are removed from the list while it is
				// iterated.
				for (int n = this.intContour.Count - 1; n >= 0; n--)
				{
					CustomContour cont = this.intContour[n];
					CompositeCurve cc = cont.CompositeCurve;

					// check if it is still inside the new surface extremas, otherwise invalidate it
					Point3D[] ipts = CustomLib2D.Intersection(curve, cc, 0.0001);
					if (ipts != null && ipts.Length > 0)
					{
						// remove the contour 
						this.intContour.Remove(cont);
					}
					else
					{
						// A hole whose extrusion along depthDirection no longer meets the surface
						// lies outside the panel and is removed.
						Surface[] surfHolder = cc.ExtrudeAsSurface(this.depthDirection);
						ICurve[] ints = null;

						ssiFailureType rez = surfHolder[0].IntersectWith(surfCrv, UserMode._dTolerance, out ints);
						if (rez.Equals(ssiFailureType.Ok2D) && ints.Length == 0)
						{
							// remove the contour 
							this.intContour.Remove(cont);
						}
					}
				}
			}
		}

		/// <summary>
		/// Computes curve on one of the ext contour vertices with specified radius
		/// </summary>
		/// <param name="dCurveRadius">radius in length units</param>
		public int ComputeCurve(Point3D vertex, double dCurveRadius, bool bExtOrig)
		{
			double dTol = UnfoldSettings.UserMode._dTolerance;
			CustomContour extContourN = new CustomContour();
			CustomContour extCont = bExtOrig ? this.extContourOrig : this.extContourAdapt;

			double dist = double.MaxValue;
			Plane plane = new Plane(this._origEdgeP1, this.depthDirection);
			Plane pln = new Plane(vertex, this.depthDirection);
			Segment3D intcurve = null;
			planeIntersectionType rez = MathUtils.Intersection(plane, pln, out intcurve);
			// A point on a parallel plane is treated as lying on the far face. It is shifted back
			// by depthDirection onto the plane of the original contour.
			if (rez.Equals(planeIntersectionType.Parallel))
			{
				// not in the same plane, project it over the same plane as the orig contour
				vertex = vertex - this.depthDirection;
			}

			dist = extCont.DistanceTo(vertex);
			CustomContour extContOnVert = extCont;
			// The rounded vertex may belong to an inner contour. The contour closest to the
			// vertex, outer or inner, is the one that gets rebuilt.
			if (intContour.Count > 0)
			{
				var extTemp = IntContour.Select(p => new
				{
					Contour = p,
					Distance = p.DistanceTo(vertex)
				}).Aggregate((p1, p2) => p1.Distance < p2.Distance ? p1 : p2);
				if (extTemp.Distance < dist)
				{
					extContOnVert = extTemp.Contour;
				}
			}

			for (int n = 0; n < extContOnVert.Edges.Count(); n++)
			{
				CustomEdge edgeN = extContOnVert.Edges[n];
				if (edgeN.P0.DistanceTo(vertex) < dTol)
				{
					CustomEdge edgePrev;
					if (extContourN.Edges.Count() == 0)
					{
						edgePrev = extContOnVert.Edges.Last();
					}
					else
					{
						edgePrev = extContourN.Edges.Last();
					}

					Vector3D v1 = new Vector3D(edgePrev.P1, edgePrev.P0);
					Vector3D v2 = new Vector3D(edgeN.P0, edgeN.P1);

					Vector3D v3 = v1.Clone() as Vector3D;
					Vector3D v4 = v2.Clone() as Vector3D;
					v3.Normalize();
					v4.Normalize();
					double d = CustomLib3D.AngleBetween(v3, v4);

					// Rx is the distance along the corner bisector from the vertex to the point
					// where a circle of radius dCurveRadius touches both edges; d is the interior
					// angle. For a 90° corner and a radius of 2, Rx = 2 / sin(45°) ≈ 2.83. As d
					// approaches 0, Rx grows without bound.
					double Rx = dCurveRadius / Math.Sin(d / 2.0);


					Vector3D vX = null;
					vX = v1.Clone() as Vector3D;
					// Rotate v1 by the corner angle and compare the result with v2. This shows
					// which way the rotation turns, so the half-angle rotation below starts from
					// the edge that puts vX on the bisector whichever way the corner winds.
					vX.TransformBy(new Rotation(CustomLib3D.AngleBetween(v3, v4), vertex, vertex + this.depthDirection));
					vX.Length = v2.Length;
					if (CustomLib3D.DistanceTo(vX, v2) < dTol)
					{
						vX = v1.Clone() as Vector3D;
					}
					else
					{
						vX = v2.Clone() as Vector3D;
					}
					vX.TransformBy(new Rotation(d / 2.0, vertex, vertex + this.depthDirection));
					vX.Length = Rx;
					Point3D testPl2 = vertex + vX;

					Segment3D s1 = new Segment3D(edgePrev.P0, edgePrev.P1);
					Segment3D s2 = new Segment3D(edgeN.P0, edgeN.P1);
					double p11 = s1.Project(testPl2);
					double p21 = s2.Project(testPl2);


					// The candidate point is kept only if it projects inside both edges, with
					// parameters in [0,1] within tolerance. Otherwise the opposite direction is
					// tried. If neither fits, testPl2 becomes null and no arc is built for this
					// corner.
					if (p11.CompareTo(-1 * dTol) < 0 || p11.CompareTo(1 + dTol) > 0 || p21.CompareTo(-1 * dTol) < 0 || p21.CompareTo(1 + dTol) > 0)
					{
						testPl2 = vertex - vX;
						p11 = s1.Project(testPl2);
						p21 = s2.Project(testPl2);
						if (p11.CompareTo(-1 * dTol) < 0 || p11.CompareTo(1 + dTol) > 0 || p21.CompareTo(0 + dTol) < 0 || p21.CompareTo(1 + dTol) > 0)
						{
							testPl2 = null;
						}
					}
					if (testPl2 != null)
					{
						// Tangent points that land within tolerance of an edge end are snapped
						// onto that end. This lets the checks below tell a fully consumed edge
						// from a shortened one.
						Point3D project1 = testPl2.ProjectTo(new Segment3D(edgePrev.P1, edgePrev.P0));
						if (project1.DistanceTo(edgePrev.P0) < dTol)
						{
							project1 = edgePrev.P0.Clone() as Point3D;
						}
						if (project1.DistanceTo(edgePrev.P1) < dTol)
						{
							project1 = edgePrev.P1.Clone() as Point3D;
						}
						Vector3D offsetTestPl = vX.Clone() as Vector3D;
						offsetTestPl.Length = dCurveRadius;
						Point3D center = testPl2 - offsetTestPl;
						Point3D project2 = testPl2.ProjectTo(new Segment3D(edgeN.P0, edgeN.P1));
						if (project2.DistanceTo(edgeN.P0) < dTol)
						{
							project2 = edgeN.P0.Clone() as Point3D;
						}
						if (project2.DistanceTo(edgeN.P1) < dTol)
						{
							project2 = edgeN.P1.Clone() as Point3D;
						}

						// On the first vertex the previous edge is the contour's last edge, which
						// has not been copied into extContourN yet. That edge is trimmed or
						// removed directly in extContOnVert.
						if (extContourN.Edges.Count() == 0)
						{
							// when first entering do the first edge to be added differently
							if (edgePrev.P0.DistanceTo(project1) < dTol)
							{
								extContOnVert.Edges.Remove(extContOnVert.Edges[extContOnVert.Edges.Count() - 1]);
							}
							else
							{
								extContOnVert.Edges[extContOnVert.Edges.Count() - 1] = new CustomEdge(EdgeType.Line, edgePrev.P0, project1, null);
							}
							extContourN.AddEdge(new CustomEdge(EdgeType.Arc, project1, project2, center));
							if (edgeN.P1.DistanceTo(project2) > dTol)
							{
								extContourN.AddEdge(new CustomEdge(EdgeType.Line, project2, edgeN.P1, null));
							}
						}
						else
						{
							// for the rest of the edges consider that the X points are at the same locations as the precedent edge
							if (edgePrev.P0.DistanceTo(project1) < dTol)
							{
								extContourN.Edges.Remove(extContourN.Edges[extContourN.Edges.Count() - 1]);
							}
							else
							{
								extContourN.Edges[extContourN.Edges.Count() - 1] = new CustomEdge(EdgeType.Line, edgePrev.P0, project1, null);
							}
							extContourN.AddEdge(new CustomEdge(EdgeType.Arc, project1, project2, center));

							if (edgeN.P1.DistanceTo(project2) > dTol)
							{
								extContourN.AddEdge(new CustomEdge(EdgeType.Line, project2, edgeN.P1, null));
							}
						}
					}
				}
				else
				{
					extContourN.AddEdge(edgeN);
				}
			}
			// update new contour
			if (extContOnVert.Equals(extCont))
			{
				// ext adapt contour is being updated
				if (bExtOrig)
				{
					this.extContourOrig = new CustomContour(extContourN);
				}
				else
				{
					this.extContourAdapt = new CustomContour(extContourN);
				}
			}
			else
			{
				// int contour is being updated
				intContour.Remove(extContOnVert);
				intContour.Add(extContourN);
			}
			return 0;
		}

		public int ReplacePoint(Point3D pCurrentPoint, Point3D pNewPoint, bool bExtOrig)
		{
			double dTol = UnfoldSettings.UserMode._dTolerance;
			// A move shorter than the tolerance is rejected with -1, and no contour is rebuilt.
			if (pCurrentPoint.DistanceTo(pNewPoint) < dTol)
			{
				return -1;
			}

			CustomContour extCont = bExtOrig ? this.extContourOrig : this.extContourAdapt;
			CustomContour extContourN = new CustomContour();

			Plane plane = new Plane(this._origEdgeP1, this.depthDirection);
			Plane pln = new Plane(pCurrentPoint, this.depthDirection);
			Segment3D intcurve = null;
			planeIntersectionType rez = MathUtils.Intersection(plane, pln, out intcurve);
			if (rez.Equals(planeIntersectionType.Parallel))
			{
				// not in the same plane, project it over the same plane as the orig contour
				pCurrentPoint = pCurrentPoint - this.depthDirection;
				pNewPoint = pNewPoint - this.depthDirection;
			}

			for (int n = 0; n < extCont.Edges.Count(); n++)
			{
				CustomEdge edgeN = extCont.Edges[n];
				// Edges are changed in place, so the source contour's edge objects are modified
				// too. Only one end of each edge is tested, with P1 taking precedence.
				if (edgeN.P1.DistanceTo(pCurrentPoint) < dTol)
				{
					edgeN.P1 = pNewPoint.Clone() as Point3D;
				}
				else if (edgeN.P0.DistanceTo(pCurrentPoint) < dTol)
				{
					edgeN.P0 = pNewPoint.Clone() as Point3D;
				}
				extContourN.AddEdge(edgeN);
			}
			// update new contour
			// ext adapt contour is being updated
			if (bExtOrig)
			{
				this.extContourOrig = new CustomContour(extContourN);
			}
			else
			{
				this.extContourAdapt = new CustomContour(extContourN);
			}
			return 0;
		}

		/// <summary>
		/// replaces a point with next (destroying both original and new contours) it's really delete the current point
		/// </summary>
		public int DeletePoint(Point3D pCurrentPoint, bool bExtOrig)
		{
			double dTol = UnfoldSettings.UserMode._dTolerance;

			CustomContour extCont = bExtOrig ? this.extContourOrig : this.extContourAdapt;
			CustomContour extContourN = new CustomContour();

			Plane plane = new Plane(this._origEdgeP1, this.depthDirection);
			Plane pln = new Plane(pCurrentPoint, this.depthDirection);
			Segment3D intcurve = null;
			planeIntersectionType rez = MathUtils.Intersection(plane, pln, out intcurve);
			if (rez.Equals(planeIntersectionType.Parallel))
			{
				// not in the same plane, project it over the same plane as the orig contour
				pCurrentPoint = pCurrentPoint - this.depthDirection;
			}

			Point3D pNewPoint = null;
			for (int n = 0; n < extCont.Edges.Count(); n++)
			{
				CustomEdge edgeN = extCont.Edges[n];
				// The edge that ends at the deleted point is dropped. Its start point becomes the
				// start of the following edge, which joins the two neighbours.
				if (edgeN.P1.DistanceTo(pCurrentPoint) < dTol)
				{
					pNewPoint = edgeN.P0;
					continue;
				}
				else if (edgeN.P0.DistanceTo(pCurrentPoint) < dTol)
				{
					// if no new point has yet been entered this means that it is the first one of the contour, in this case change the order, i.e. take the last edge P0 and insert here
					if (pNewPoint == null)
					{
						edgeN.P0 = extCont.Edges.Last().P0;
						extContourN.AddEdge(edgeN);
					}
					else
					{
						edgeN.P0 = pNewPoint;
						extContourN.AddEdge(edgeN);
					}
					continue;
				}
				extContourN.AddEdge(edgeN);
			}
			// update new contour
			// ext adapt contour is being updated
			if (bExtOrig)
			{
				this.extContourOrig = new CustomContour(extContourN);
			}
			else
			{
				this.extContourAdapt = new CustomContour(extContourN);
			}

			// update new edge direction, if deleted the first point, it is the orig edge that is being worked
			if (pCurrentPoint.DistanceTo(OrigEdgeP1) < dTol)
			{
				for (int n = 0; n < extContourN.Edges.Count(); n++)
				{
					if (extContourN.Edges[n].P1.DistanceTo(_origEdgeP2) < dTol)
					{
						OrigEdgeP1 = extContourN.Edges[n].P0;
						return 0;
					}
				}
			}

			// update new end edge direction, if deleted the second point, it is the new orig end that is being worked
			else if (pCurrentPoint.DistanceTo(OrigEdgeP2) < dTol)
			{
				for (int n = 0; n < extContourN.Edges.Count(); n++)
				{
					if (extContourN.Edges[n].P0.DistanceTo(_origEdgeP1) < dTol)
					{
						OrigEdgeP2 = extContourN.Edges[n].P1;
						return 0;
					}
				}
			}
			return 0;
		}

		#endregion

		#region folding

		public int ReplaceOrig(Point3D pNewOrig, bool bUpdateContour = true)
		{
			if (pNewOrig != null)
			{
				Segment3D seg = new Segment3D(this._origEdgeP1, this._origEdgeP2);
				// The new point is projected onto the original edge. Whichever end is nearer is
				// replaced, and the other end stays fixed.
				Point3D project = pNewOrig.ProjectTo(seg);
				if (bUpdateContour)
				{
					if (project.DistanceTo(_origEdgeP1) < project.DistanceTo(_origEdgeP2))
					{
						// The adaptive contour vertex is moved before the field changes, because
						// ReplacePoint looks the vertex up by the old position.
						this.ReplacePoint(_origEdgeP1, project, false);
						_origEdgeP1 = project;
					}
					else
					{
						this.ReplacePoint(_origEdgeP2, project, false);
						_origEdgeP2 = project;
					}
				}
				else
				{
					if (project.DistanceTo(_origEdgeP1) < project.DistanceTo(_origEdgeP2))
					{
						_origEdgeP1 = project;
					}
					else
					{
						_origEdgeP2 = project;
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Find the unfolded location of the end point after folding
		/// </summary>
		public Point3D getEndUnfoldedVertex(Point3D pEndFoldedVertex)
		{
			Point3D pInitial, pEnd;
			this.getEndSurfaceFolding(out pInitial, out pEnd);
			Vector3D v1 = new Vector3D(pInitial, pEnd);
			v1.Normalize();
			Point3D pTransform = null;
			// The distance from the nearer end of the folded end edge is laid off along that
			// edge's direction, starting from the matching unfolded corner. For example, a folded
			// point 3 from pInitial, in the same direction as v1, maps to OrigEdgeP1 + Direction +
			// 3·v1.
			if (pInitial.DistanceTo(pEndFoldedVertex) < pEnd.DistanceTo(pEndFoldedVertex))
			{
				Vector3D v2 = new Vector3D(pInitial, pEndFoldedVertex);
				double len1 = v2.Length;
				v2.Normalize();
				// find the same direction
				if (CustomLib3D.DistanceTo(v1, v2) < UserMode._dTolerance)
				{
					pTransform = OrigEdgeP1 + Direction + v1 * len1;
				}
				else
				{
					pTransform = OrigEdgeP1 + Direction - v1 * len1;
				}
			}
			else
			{
				Vector3D v2 = new Vector3D(pEndFoldedVertex, pEnd);
				double len1 = v2.Length;
				v2.Normalize();
				// find the same direction
				if (CustomLib3D.DistanceTo(v1, v2) < UserMode._dTolerance)
				{
					pTransform = OrigEdgeP2 + Direction - v1 * len1;
				}
				else
				{
					pTransform = OrigEdgeP2 + Direction + v1 * len1;
				}
			}

			Segment3D end = new Segment3D(OrigEdgeP1 + Direction, OrigEdgeP2 + this.direction);
			Point3D transformproj = pTransform.ProjectTo(end);
			double d = transformproj.DistanceTo(pTransform);
			double dTol = UserMode._dTolerance;

			return pTransform;
		}

		#endregion
	}
}
