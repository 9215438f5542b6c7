/*
 * Computes intersections between pairs of 3D segments, scales curves away from a base segment, and
 * snaps points to a grid. There are three intersection routines. IntersectWithSub and
 * IntersectWithAdv first check for collinear overlap or shared endpoints, then solve for the
 * crossing with cross-product ratios. IntersectWithOLD builds an orthonormal frame from three of
 * the four endpoints with DefCpl3Pts, moves the points into it with AbsLoc, intersects them in 2D
 * with InterLn2D and maps the result back with LocAbs. ScaleNonUniform sends every curve of a
 * CompositeCurve through ScaleSub, and SnapToGrid rounds X and Y to the user grid step.
 */
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using System.Windows.Forms;
using System;
using System.Collections.Generic;
using System.Drawing;
using Base = devDept.Eyeshot.Entities;
using Geo2D = devDept.Geometry;

namespace UnfoldFileFormat
{
	public static partial class CustomLib2D
	{
		#region IntersectWith
		/// <param name="dTolerance_10_4">La tolérance à apporter pour la vérification doit être la propre à son usage ici egal à 10-4 car la précison du marquage est généralement à 3 chiffres</param>
		private static Point3D[] IntersectWithSub(Segment3D segA, Segment3D segB, bool bVerify = false, double dTolerance_10_4 = 0.0001)
		{
			Geo2D.Vector3D v1 = new Vector3D(segA.P0, segA.P1);
			Geo2D.Vector3D v2 = new Vector3D(segB.P0, segB.P1);
			// v3 = v1 × v2; its length is near zero for parallel segments, and it serves as the
			// denominator for the crossing parameter below.
			Geo2D.Vector3D v3 = Vector3D.Cross(v1, v2);

			Segment3D colinearSegment;
			List<Segment3D> lNotColinearSegment;
			// The collinear test uses a tolerance ten times _dTolerance; when it yields an overlap
			// segment, its ends and midpoint are returned, so callers get three points instead of
			// one.
			double dTolerance = _dTolerance * 10;

			AreColinearAndIntersected(segA, segB, out colinearSegment, out lNotColinearSegment, dTolerance);
			if (colinearSegment != null)
			{
				return new Point3D[3] { colinearSegment.P0, colinearSegment.P1, colinearSegment.MidPoint };
			}

			// Only non-parallel pairs reach the crossing computation; parallel pairs without a
			// collinear overlap fall through to null.
			if (v3.Length > _dTolerance)
			{
				// Endpoints that coincide within _dTolerance short-circuit the computation, and
				// the point is always taken from segA.
				if (segA.P0.DistanceTo(segB.P0) < _dTolerance)
				{
					return new Point3D[1] { segA.P0 };
				}
				else if(segA.P0.DistanceTo(segB.P1) < _dTolerance)
				{
					return new Point3D[1] { segA.P0 };
				}
				else if (segA.P1.DistanceTo(segB.P0) < _dTolerance)
				{
					return new Point3D[1] { segA.P1 };
				}
				else if (segA.P1.DistanceTo(segB.P1) < _dTolerance)
				{
					return new Point3D[1] { segA.P1 };
				}

				Vector3D v1Mod = v1.Clone() as Vector3D;
				Vector3D v2Mod = v2.Clone() as Vector3D;

				Vector3D v0P0P0 = new Vector3D(segB.P0.X - segA.P0.X, segB.P0.Y - segA.P0.Y, segB.P0.Z - segA.P0.Z);
				// If the crossing is X = A0 + t·v1, then (B0 − A0) × v2 = t·(v1 × v2), so v3P0P0
				// is parallel to v3 and the ratio of their lengths is t.
				Vector3D v3P0P0 = Vector3D.Cross(v0P0P0, v2);

				Vector3D v0P1P1 = new Vector3D(segB.P1.X - segA.P1.X, segB.P1.Y - segA.P1.Y, segB.P1.Z - segA.P1.Z);
				Vector3D v3P1P1 = Vector3D.Cross(v0P1P1, v2);

				if (v3P0P0.IsZero == false)
				{
					Vector3D v3_1 = v3P0P0;
					Vector3D v3_2 = v3.Clone() as Vector3D;
					Vector3D vParallelTest = v3_1.Clone() as Vector3D;

					v3_2.Normalize();
					vParallelTest.Normalize();

					// Requiring the same orientation as v3 keeps t non-negative; an opposite
					// orientation means the lines cross behind segA.P0, and the method returns
					// null.
					if (CustomLib3D.DistanceTo(v3_2, 1d * vParallelTest) < _dTolerance)
					{
						double dNorm3_1 = Math.Sqrt(v3_1.X * v3_1.X + v3_1.Y * v3_1.Y + v3_1.Z * v3_1.Z);
						// Example: segA (0,0,0)-(2,0,0) and segB (1,-1,0)-(1,1,0) give v3 =
						// (0,0,4) and v3P0P0 = (0,0,2), so t = 2/4 = 0.5; the segB check then
						// gives 2/4 = 0.5, and the result is (1,0,0).
						double dNorm3_2 = Math.Abs(dNorm3_1) < _dTolerance ? 0 : dNorm3_1 / Math.Sqrt(v3.X * v3.X + v3.Y * v3.Y + v3.Z * v3.Z);
						double dMin3_1 = v3_1.X + v3_1.Y + v3_1.Z;
						double dMax3 = v3.X + v3.Y + v3.Z;

						// The pair is kept only when the component sums of v3_1 and v3 agree in
						// sign, meaning both are below −_dTolerance or both are at or above it.
						bool bToDelete = ((dMin3_1 < -_dTolerance && dMax3 < -_dTolerance) || dMin3_1 >= -_dTolerance && dMax3 >= -_dTolerance) ? false : true;

						// Only the upper bound on t needs checking here, because a ratio of
						// lengths cannot be negative.
						if (bToDelete == false
						    && (dNorm3_2 < 1 + dTolerance_10_4)
						)
						{
							Point3D cutPoint = segA.P0 + dNorm3_2 * v1Mod;

							double dMinP2 = (cutPoint.X - segB.P0.X) * v2.X + (cutPoint.Y - segB.P0.Y) * v2.Y + (cutPoint.Z - segB.P0.Z) * v2.Z;
							double dMaxP2 = v2.X * v2.X + v2.Y * v2.Y + v2.Z * v2.Z;

							// The dot products of the offset and of v2 with v2 give the parameter
							// along segB.
							double dNormP2 = dMinP2 / dMaxP2;

							// dNormP2 is the crossing's parameter along segB; it must lie in [0,1]
							// widened by dTolerance_10_4.
							if (dNormP2 > -dTolerance_10_4
							    && dNormP2 < 1 + dTolerance_10_4)
							{
								return new Point3D[1] { cutPoint };
							}
						}
					}
				}
				else if (v3P1P1.IsZero == false)
				{
					Vector3D v3_2 = v3P1P1;
					v3.Negate();
					Vector3D v3_1 = v3.Clone() as Vector3D;
					Vector3D vParallelTest = v3_2.Clone() as Vector3D;

					v3_1.Normalize();
					vParallelTest.Normalize();

					if (CustomLib3D.DistanceTo(v3_1, 1d * vParallelTest) < _dTolerance)
					{
						double dMin3_2 = v3_2.X + v3_2.Y + v3_2.Z;
						double dMax3 = v3.X + v3.Y + v3.Z;

						// For parallel vectors every component has the same ratio, so the ratio of
						// component sums gives s.
						double dNorm3_2 = dMin3_2 / dMax3;

						if (dNorm3_2 > -dTolerance_10_4
						    && dNorm3_2 < 1 + dTolerance_10_4)
						{
							Point3D cutPoint = segA.P1 - dNorm3_2 * v1Mod;

							// This parameter is measured back from segB.P1, so it is 0 at P1 and 1
							// at P0.
							double dMinP2 = (segB.P1.X - cutPoint.X) * v2.X + (segB.P1.Y - cutPoint.Y) * v2.Y + (segB.P1.Z - cutPoint.Z) * v2.Z;
							double dMaxP2 = v2.X * v2.X + v2.Y * v2.Y + v2.Z * v2.Z;

							double dNormP2 = dMinP2 / dMaxP2;

							if (dNormP2 > -dTolerance_10_4
							    && dNormP2 < 1 + dTolerance_10_4)
							{
								return new Point3D[1] { cutPoint };
							}
						}
					}
					
				}
			}

			return null;
		}

		/// <summary>
		/// Returns three points for a collinear overlap, two when both ends of one segment lie on
		/// the other, one for a touch or crossing, and null otherwise.
		/// </summary>
		public static Point3D[] IntersectWithAdv(Segment3D segA, Segment3D segB, bool bVerify = false)
		{
			Geo2D.Vector3D v1 = new Vector3D(segA.P0, segA.P1);
			Geo2D.Vector3D v2 = new Vector3D(segB.P0, segB.P1);
			Geo2D.Vector3D v3 = Vector3D.Cross(v1, v2);

			// For parallel segments only the overlap test runs; disjoint parallel segments return
			// null.
			if (v3.Length < _dTolerance)
			{
				Segment3D colinearSegment;
				List<Segment3D> lNotColinearSegment;
				double dTolerance = _dTolerance * 10;

				AreColinearAndIntersected(segA, segB, out colinearSegment, out lNotColinearSegment, dTolerance);
				if (colinearSegment != null)
				{
					return new Point3D[3] { colinearSegment.P0, colinearSegment.P1, colinearSegment.MidPoint };
				}
			}
			else
			{
				// An endpoint of segA lying on segB (a T-junction) is returned exactly rather than
				// computed; if both ends lie on segB, both are returned.
				Point3D procP1 = segA.P0.ProjectTo(segB);
				Point3D procP2 = segA.P1.ProjectTo(segB);

				if (procP1.DistanceTo(segA.P0) < _dTolerance)
				{
					if (procP2.DistanceTo(segA.P1) < _dTolerance)
					{
						return new Point3D[2] { segA.P0, segA.P1 };
					}
					else
					{
						return new Point3D[1] { segA.P0 };   
					}
				}
				else if (procP2.DistanceTo(segA.P1) < _dTolerance)
				{
					return new Point3D[1] { segA.P1 };
				}

				// The same endpoint test is repeated with the roles of the segments swapped.
				procP1 = segB.P0.ProjectTo(segA);
				procP2 = segB.P1.ProjectTo(segA);

				if (procP1.DistanceTo(segB.P0) < _dTolerance)
				{
					if (procP2.DistanceTo(segB.P1) < _dTolerance)
					{
						return new Point3D[2] { segB.P0, segB.P1 };
					}
					else
					{
						return new Point3D[1] { segB.P0 };   
					}
				}
				else if (procP2.DistanceTo(segB.P1) < _dTolerance)
				{
					return new Point3D[1] { segB.P1 };
				}

				Vector3D v1Mod = v1.Clone() as Vector3D;
				Vector3D v2Mod = v2.Clone() as Vector3D;

				Vector3D v0P0P0 = new Vector3D(segB.P0.X - segA.P0.X, segB.P0.Y - segA.P0.Y, segB.P0.Z - segA.P0.Z);
				Vector3D v3P0P0 = Vector3D.Cross(v0P0P0, v2);

				if (v3P0P0.IsZero == false)
				{
					Vector3D v3_1 = v3.Clone() as Vector3D;
					Vector3D v3_2 = v3P0P0;
					Vector3D vParallelTest = v3_2.Clone() as Vector3D;

					v3_1.Normalize();

					vParallelTest.Normalize();

					// Either orientation is accepted because the next ratio is a signed
					// projection: t comes out negative when the crossing lies behind segA.P0, and
					// the range test rejects it.
					if (CustomLib3D.DistanceTo(v3_1, -1d * vParallelTest) < _dTolerance
					    || CustomLib3D.DistanceTo(v3_1, 1d * vParallelTest) < _dTolerance
					)
					{
						// v3_2 and v3 are parallel here, so their ratio comes from the projection.
						double dNorm3_2 = Vector3D.Dot(v3_2, v3) / Vector3D.Dot(v3, v3);

						// Example: segA (0,0,0)-(2,0,0) with segB (3,-1,0)-(3,1,0) gives v3P0P0 =
						// (0,0,6) and t = 6/4 = 1.5, which is beyond segA, so the result is null.
						if (dNorm3_2 > -_dTolerance
						    && dNorm3_2 < 1 + _dTolerance)
						{
							Point3D cutPoint = segA.P0 + dNorm3_2 * v1Mod;

							double dMinP2 = (cutPoint.X - segB.P0.X) * v2.X + (cutPoint.Y - segB.P0.Y) * v2.Y + (cutPoint.Z - segB.P0.Z) * v2.Z;
							double dMaxP2 = v2.X * v2.X + v2.Y * v2.Y + v2.Z * v2.Z;

							double dNormP2 = dMinP2 / dMaxP2;

							if (dNormP2 > -_dTolerance
							    && dNormP2 < 1 + _dTolerance)
							{
								return new Point3D[1] { cutPoint };
							}
						}
					}
				}
				else
				{
					// Reached when B0 − A0 runs along v2, meaning A0 lies on segB's line; from
					// here on v2 is normalized in place and no longer carries segB's length.
					Vector3D v0P2Mod = v0P0P0.Clone() as Vector3D;
					
					v0P2Mod.Normalize(); v2.Normalize();

					// The test holds when B0 − A0 points opposite to v2, meaning A0 sits on the B1
					// side of B0. Since v3P0P0 counted as zero, the ratio below is near zero and
					// the point returned is at or next to segA.P0.
					if (CustomLib3D.DistanceTo(v2, -1 * v0P2Mod) < _dTolerance)
					{
						double dNorm3_2 = Math.Sqrt((v3P0P0.X * v3P0P0.X + v3P0P0.Y * v3P0P0.Y + v3P0P0.Z * v3P0P0.Z) / (v3.X * v3.X + v3.Y * v3.Y + v3.Z * v3.Z));

						return new Point3D[1] { segA.P0 + dNorm3_2 * v1Mod };
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the crossing point, or null when no frame can be built or InterLn2D does not
		/// report code 2.
		/// </summary>
		public static Point3D IntersectWithOLD(Segment3D seg1, Segment3D seg2)
		{
			Point3D intersectPoint = null;
			double[] PlanPts = new double[12];
			double[] p1 = new double[3];
			double[] p2 = new double[3];

			p1[0] = seg1.P0.X;
			p1[1] = seg1.P0.Y;
			p1[2] = seg1.P0.Z;

			p2[0] = seg1.P1.X;
			p2[1] = seg1.P1.Y;
			p2[2] = seg1.P1.Z;

			double[] p3 = new double[3];
			double[] p4 = new double[3];

			p3[0] = seg2.P0.X;
			p3[1] = seg2.P0.Y;
			p3[2] = seg2.P0.Z;

			p4[0] = seg2.P1.X;
			p4[1] = seg2.P1.Y;
			p4[2] = seg2.P1.Z;

			// The frame comes from seg1's ends and seg2.P0, falling back to seg2.P1 when P0 is
			// collinear with seg1; if both are collinear, for example all four points on one line,
			// the result is null.
			if (DefCpl3Pts(p1, p2, p3, ref PlanPts) == true ||
			    DefCpl3Pts(p1, p2, p4, ref PlanPts) == true)
			{
				double[] Pa = new double[3];
				double[] Pb = new double[3];

				// AbsLoc does not subtract the frame origin, and LocAbs below is called with vect
				// = 1 so the origin is not added back; the round trip is a pure rotation.
				AbsLoc(p1, ref Pa, PlanPts);
				AbsLoc(p2, ref Pb, PlanPts);

				double[] Pc = new double[3];
				double[] Pd = new double[3];

				AbsLoc(p3, ref Pc, PlanPts);
				AbsLoc(p4, ref Pd, PlanPts);

				double[] ua = new double[] { Pb[0] - Pa[0], Pb[1] - Pa[1], Pb[2] - Pa[2] };
				double[] ub = new double[] { Pd[0] - Pc[0], Pd[1] - Pc[1], Pd[2] - Pc[2] };

				double[] COr = new double[3];
				// Any out-of-plane offset between the two segments shows up as local Z and is
				// checked through c inside InterLn2D.
				int result = InterLn2D(Pa, ua, Pc, ub, ref COr);

				if (result == 2)
				{
					double[] res = new double[] { COr[0], COr[1], COr[2] };

					double[] Ic = new double[3];
					LocAbs(1, res, PlanPts, ref Ic);
					intersectPoint = new Point3D(Ic[0], Ic[1], Ic[2]);
				}
			}

			return intersectPoint;
		}

		#region NormalPart

		/// <summary>
		/// Vector Subtraction (res vect = vect1 - vect2).
		/// </summary>
		/// <param name="v3">res vect</param>
		/// <param name="v1"></param>
		/// <param name="v2"></param>
		private static void subvec(double[] v3, double[] v1, double[] v2)
		{
			v3[0] = v1[0] - v2[0];
			v3[1] = v1[1] - v2[1];
			v3[2] = v1[2] - v2[2];
		}


		/// <summary>
		/// Normalize vector
		/// </summary>
		/// <param name="v2">res vector</param>
		/// <param name="v1"></param>
		/// <returns>
		/// true : It's ok
		/// false : null vector
		/// </returns>
		private static bool norvec(double[] v2, double[] v1)
		{
			// On a zero-length input it returns false and leaves v2 unchanged.
			double norm = Math.Sqrt(v1[0] * v1[0] + v1[1] * v1[1] + v1[2] * v1[2]);
			if (norm > 0.0)
			{
				v2[0] = v1[0] / norm;
				v2[1] = v1[1] / norm;
				v2[2] = v1[2] / norm;
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Writes the unit vector into three slots starting at iStartIndice, which lets DefCpl3Pts
		/// fill the axes of its 12-value frame.
		/// </summary>
		private static bool norvec(double[] v2, double[] v1, int iStartIndice)
		{
			double norm = Math.Sqrt(v1[0] * v1[0] + v1[1] * v1[1] + v1[2] * v1[2]);
			if (norm > 0.0)
			{
				v2[iStartIndice] = v1[0] / norm;
				v2[iStartIndice + 1] = v1[1] / norm;
				v2[iStartIndice + 2] = v1[2] / norm;
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Norm (lenght) of vector
		/// </summary>
		/// <param name="v"></param>
		/// <returns></returns>
		private static double normvec(double[] v)
		{
			return Math.Sqrt(v[0] * v[0] + v[1] * v[1] + v[2] * v[2]);
		}

		/// <summary>
		/// Vector product (res vect = vect1 * vect2).
		/// </summary>
		/// <param name="v3"></param>
		/// <param name="v1"></param>
		/// <param name="v2"></param>
		private static void pvec(double[] v3, double[] v1, double[] v2)
		{
			// Standard cross product v1 × v2.
			v3[0] = v1[1] * v2[2] - v1[2] * v2[1];
			v3[1] = -v1[0] * v2[2] + v1[2] * v2[0];
			v3[2] = v1[0] * v2[1] - v1[1] * v2[0];
		}

		/// <summary>
		/// Define a the coordinate system of 3points in three-dimensional space -- Determination of a coordinate system of three-dimensional space ( Ep[12]) defined by three points.
		/// </summary>
		/// <param name="p1">parameter point 1</param>
		/// <param name="p2">parameter point 2</param>
		/// <param name="p3">parameter point 3</param>
		/// <param name="Rep">3Dspace point return</param>
		/// <returns>
		/// true : it's ok
		/// false : error
		/// </returns>
		private static bool DefCpl3Pts(double[] p1, double[] p2, double[] p3, ref double[] Rep)
		{
			// Builds Rep as origin p1 [0..2], unit X along p2 − p1 [3..5], unit in-plane Y [6..8]
			// and unit normal Z [9..11], which together form a right-handed orthonormal frame.
			double[] trans = new double[3];
			double[] v1p1p3 = new double[3];
			double[] transnor = new double[3];
			double[] v2p2p3 = new double[3];
			double[] transinter = new double[3];

			subvec(trans, p2, p1);
			double norTrans = normvec(trans);

			subvec(v1p1p3, p3, p1);
			pvec(transnor, v1p1p3, trans);
			// A near-zero cross product means the three points are collinear and no plane is
			// defined.
			if (normvec(transnor) < 1E-10)
			{
				return false; //p1, p2 and p3 are aligned
			}

			// transinter = trans × (p3 − p1) is the plane normal, the negation of transnor.
			transinter[0] = trans[1] * v1p1p3[2] - trans[2] * v1p1p3[1];
			transinter[1] = trans[2] * v1p1p3[0] - trans[0] * v1p1p3[2];
			transinter[2] = trans[0] * v1p1p3[1] - trans[1] * v1p1p3[0];
			// v2p2p3 = normal × trans is the component of p3 − p1 perpendicular to trans, so the
			// local Y axis points toward p3's side.
			v2p2p3[0] = -trans[1] * transinter[2] + trans[2] * transinter[1];
			v2p2p3[1] = -trans[2] * transinter[0] + trans[0] * transinter[2];
			v2p2p3[2] = -trans[0] * transinter[1] + trans[1] * transinter[0];
			double norInter, norv2;
			norInter = normvec(transinter);
			norv2 = normvec(v2p2p3);
			// These length checks guarantee that all three norvec calls below succeed.
			if ((norTrans > 1E-30) && (norv2 > 1E-30) && (norInter > 1E-30))
			{
				Rep[0] = p1[0];
				Rep[1] = p1[1];
				Rep[2] = p1[2];
				norvec(Rep, trans, 3);
				norvec(Rep, v2p2p3, 6);
				norvec(Rep, transinter, 9);
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Determination of the absolute coordinates in the coordinate system defined by Ep ( Rep). Local and absolute coordinates
		/// </summary>
		/// <param name="Rabs">absolute coordinate</param>
		/// <param name="Rep">coordonées absolues de Rep (plan défini)</param>
		/// <param name="Rloc"></param>
		private static void AbsLoc(double[] Rabs, ref double[] Rloc, double[] Rep)
		{
			// With index fixed at 0, the origin terms vanish and coordinates are taken relative to
			// the absolute origin.
			int index = 0; //on fixe a 0 > ok ca marche 
			double xx, yy, zz, XX, YY, ZZ;
			//valeurs locales non relatives
			xx = Rabs[0] - Rep[0] * index;
			yy = Rabs[1] - Rep[1] * index;
			zz = Rabs[2] - Rep[2] * index;
			// Cramer's rule solves Rabs = x·X + y·Y + z·Z for the axes stored in Rep; for the
			// orthonormal right-handed frame from DefCpl3Pts, delta is 1.
			double delta = Rep[3] * (Rep[7] * Rep[11] - Rep[8] * Rep[10]) - Rep[4] * (Rep[6] * Rep[11] - Rep[9] * Rep[8]) + Rep[5] * (Rep[6] * Rep[10] - Rep[9] * Rep[7]); //determinant de la matrice
			XX = xx * (Rep[7] * Rep[11] - Rep[8] * Rep[10]) - yy * (Rep[6] * Rep[11] - Rep[9] * Rep[8]) + zz * (Rep[6] * Rep[10] - Rep[9] * Rep[7]);
			YY = Rep[3] * (yy * Rep[11] - zz * Rep[10]) - Rep[4] * (xx * Rep[11] - zz * Rep[9]) + Rep[5] * (xx * Rep[10] - yy * Rep[9]);
			ZZ = Rep[3] * (zz * Rep[7] - yy * Rep[8]) - Rep[4] * (zz * Rep[6] - xx * Rep[8]) + Rep[5] * (yy * Rep[6] - xx * Rep[7]);
			if (Math.Abs(delta) > 1E-100)
			{
				Rloc[0] = XX / delta;
				Rloc[1] = YY / delta;
				Rloc[2] = ZZ / delta;
			}
			else
			{
				// With a degenerate frame, the absolute coordinates are copied unchanged.
				Rloc[0] = xx;
				Rloc[1] = yy;
				Rloc[2] = zz;
			}
		}

		/// <summary>
		/// Determination of the absolute coordinates in the coordinate system defined by Ep.
		/// </summary>
		/// <param name="vect">0 if it's a point, other value for a vector</param>
		/// <param name="Rloc">Local coordinate</param>
		/// <param name="Rabs"></param>
		private static void LocAbs(int vect, double[] Rloc, double[] Rep, ref double[] Rabs)
		{
			// Inverse of AbsLoc: combines the three axes weighted by the local coordinates.
			Rabs[0] = Rloc[0] * Rep[3] + Rloc[1] * Rep[6] + Rloc[2] * Rep[9];
			Rabs[1] = Rloc[0] * Rep[4] + Rloc[1] * Rep[7] + Rloc[2] * Rep[10];
			Rabs[2] = Rloc[0] * Rep[5] + Rloc[1] * Rep[8] + Rloc[2] * Rep[11];

			// The origin is added only for points (vect == 0).
			if (vect == 0)
			{
				Rabs[0] = Rabs[0] + Rep[0];
				Rabs[1] = Rabs[1] + Rep[1];
				Rabs[2] = Rabs[2] + Rep[2];
			}
		}


		/// <summary>
		/// Calculation of the intersection of two straight-lines in two-dimensional space
		/// </summary>
		/// <param name="p1">Point 1 = Pa </param>
		/// <param name="v1">Direct vector 1 = ua</param>
		/// <param name="p2">Point 2 = Pc</param>
		/// <param name="v2">Direct vector 2 = ub</param>
		/// <param name="Res">Point of intersection</param>
		/// <returns>
		/// 2 : Ok
		/// 1 : No intersection
		/// 0 : Parallel lines
		/// </returns>
		private static int InterLn2D(double[] p1, double[] v1, double[] p2, double[] v2, ref double[] Res)
		{
			// det is the 2D cross product of the directions in XY; Z is ignored for solvability.
			double det = v1[0] * v2[1] - v1[1] * v2[0];
			if (Math.Abs(det) < 1E-6)
			{
				return 0; //2 line parrallels
			}
			else
			{
				// This solves p1 + t·v1 = p2 + k·v2 in XY, where k is the parameter on the second
				// line.
				double k = ((p2[0] - p1[0]) * v1[1] - (p2[1] - p1[1]) * v1[0]) / det;
				double t;
				// Dividing by the larger component of v1 avoids a near-zero divisor.
				if (Math.Abs(v1[0]) > Math.Abs(v1[1]))
				{
					t = (p2[0] - p1[0] + v2[0] * k) / v1[0];
				}
				else
				{
					t = (p2[1] - p1[1] + v2[1] * k) / v1[1];
				}

				// c is the Z gap between the two lines at their XY crossing.
				double c = p2[2] - p1[2] + v2[2] * k - v1[2] * t;

				// Res is written even when the function then returns 1.
				Res[0] = p1[0] + v1[0] * t;
				Res[1] = p1[1] + v1[1] * t;
				Res[2] = p1[2] + v1[2] * t;

				// Example: p1 (0,0,0), v1 (2,0,0), p2 (1,-1,0), v2 (0,2,0) give det 4, k 0.5, t
				// 0.5 and c 0, so Res is (1,0,0) and the code is 2.
				if (t > -0.001 && t < 1.001 && k > -0.001 && k < 1.001 && c > -0.001 && c < 0.001)
				{
					return 2;
				}
				else
				{
					return 1;
				}
			}
		}
		#endregion

		#region Curves
		public static CompositeCurve CreateCompositeCurve(List<ICurve> lCurves)
		{
			return new CompositeCurve(lCurves, false);
		}
		public static CompositeCurve CreateCompositeCurve(ICurve curve)
		{
			return new CompositeCurve(new List<ICurve>() { curve }, false);
		}
		/// <summary>
		/// Returns null for a null cc; otherwise each curve is rebuilt by ScaleSub in order.
		/// </summary>
		public static CompositeCurve ScaleNonUniform(CompositeCurve cc, Segment3D segBase, double dScaleY)
		{
			CompositeCurve cc2 = null;
			if (cc != null)
			{
				List<ICurve> lCurves = new List<ICurve>();
				ICurve curveUp;

				foreach (ICurve curveDown in cc.CurveList)
				{
					curveUp = ScaleSub(curveDown as Entity, segBase, dScaleY) as ICurve;
					lCurves.Add(curveUp);
				}

				cc2 = CreateCompositeCurve(lCurves);
			}

			return cc2;
		}
		public static Entity ScaleSub(Entity curve, Segment3D segBase, double dScaleY)
		{
			// Returns null when curve or segBase is null or dScaleY is 0; a scale of 1 returns a
			// clone.
			Entity curve2 = null;

			if (curve != null && segBase != null && dScaleY != 0)
			{
				if (dScaleY == 1)
				{
					curve2 = curve.Clone() as Entity;
				}
				else
				{
					Vector3D v3Base = new Vector3D(segBase.P0, segBase.P1);
					v3Base.Normalize();

					// The match is on the exact type name, so subclasses of Line take the vertex
					// path.
					if (curve.GetType().Name == "Line")
					{
						Line line = curve as Line;

						// Each point becomes proj + dScaleY·(p − proj), scaling its offset from
						// its projection onto segBase; for example, segBase on the X axis, point
						// (3,2,0) and scale 1.5 give (3,3,0).
						Vector3D v3P0 = new Vector3D(line.StartPoint.ProjectTo(segBase), line.StartPoint);
						Point3D p2P0 = line.StartPoint + v3P0 * (dScaleY - 1);
						Vector3D v3P1 = new Vector3D(line.EndPoint.ProjectTo(segBase), line.EndPoint);
						Point3D p2P1 = line.EndPoint + v3P1 * (dScaleY - 1);

						curve2 = new Line(p2P0, p2P1);
					}
					else
					{
						List<Point3D> lPoints = new List<Point3D>();

						// Regen fills Vertices with _dTolerance when the entity has none yet.
						if (curve.Vertices == null)
						{
							curve.Regen(_dTolerance);
						}

						foreach (Point3D pt in curve.Vertices)
						{
							Vector3D v3P0 = new Vector3D(pt.ProjectTo(segBase), pt);
							Point3D p2P0 = pt + v3P0 * (dScaleY - 1);

							lPoints.Add(p2P0);
						}

						// The result is a degree-2 Curve built from the moved vertices, whatever
						// the input entity type was.
						curve2 = new Curve(2, lPoints);
					}
				}
			}

			return curve2;
		}
		#endregion

		#region SnapToGrid
		public static void SnapToGrid(ref Point3D p)
		{
			if (p != null)
			{
				// X and Y round to the nearest multiple of the step, while Z is untouched;
				// Math.Round rounds halves to even, so with step 5, X 12.6 becomes 15 and X 12.5
				// becomes 10. A step of 0 makes both coordinates NaN.
				int iStep = UnfoldSettings.UserMode.GetGridStep();
				p.X = Math.Round(p.X / iStep) * iStep;
				p.Y = Math.Round(p.Y / iStep) * iStep;
			}
		}
		#endregion


		#endregion
	}
}
