/*
 * Geometry helpers for the unfolding code, built on the devDept.Geometry vector, segment, plane
 * and rotation types. They cover tolerance-based comparisons, oriented angles, nearest points, a
 * quadratic solver and coarse-to-fine minimizers of trigonometric expressions, plus constructions
 * of measurement points around a fold. Tolerances are read from
 * UnfoldSettings.UserMode._dTolerance on every call, so a settings change applies at once. The
 * measurement group indexes the shared ProcSurfaceObjectList.ProcSurfObj list relative to a
 * folding-object index, and ComputeStartMeasure dispatches by measure type to the
 * ComputeEpure/Milieu/Tan builders. Those builders return a main point and also hand back a second
 * point P2 and a normal vNormal2 through out parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using devDept.Eyeshot.Entities;

namespace UnfoldFileFormat
{
    public static partial class MathUtils
    {
        #region Angle oriented functions

        /// <summary>
        /// Returns the distance of the angle from π, so the result is never negative. For example,
        /// π/3 gives 2π/3, and 4π/3 gives π/3.
        /// </summary>
        public static double GetRadComplementary(double dRadAngle)
        {
            return Math.Abs(Math.PI - dRadAngle);
        }

        /// <summary>
        /// Compares component by component with a strict "less than tolerance" test, not by
        /// Euclidean distance. For example, with tolerance 0.01, (1, 0, 0) and (1.005, 0.009, 0)
        /// are equal, but a 0.01 difference on one axis is not.
        /// </summary>
        public static bool AreEqual(Vector3D v1, Vector3D v2, bool bPerformNormalizationBeforeComputing)
        {
            double dTolerance = UnfoldSettings.UserMode._dTolerance;
            // Works on clones so that the optional normalization never changes the caller's
            // vectors.
            Vector3D v1Clone = v1.Clone() as Vector3D;
            Vector3D v2Clone = v2.Clone() as Vector3D;
            if (bPerformNormalizationBeforeComputing)
            {
                v1Clone.Normalize();
                v2Clone.Normalize();
            }

            double deltaX = Math.Abs(v1Clone.X - v2Clone.X);
            double deltaY = Math.Abs(v1Clone.Y - v2Clone.Y);
            double deltaZ = Math.Abs(v1Clone.Z - v2Clone.Z);

            if (deltaX < dTolerance && deltaY < dTolerance && deltaZ < dTolerance)
                return true;
            return false;
        }
        /// <summary>
        /// Only the directions are compared, so the segments' positions play no part. The second
        /// comparison against the negated direction makes segments that point opposite ways count
        /// as colinear too.
        /// </summary>
        public static bool AreColinear(Segment3D seg1, Segment3D seg2)
        {
            double dTolerance = UnfoldSettings.UserMode._dTolerance;
            Vector3D vSeg1 = new Vector3D(seg1.P0, seg1.P1);
            Vector3D vSeg2 = new Vector3D(seg2.P0, seg2.P1);
            vSeg1.Normalize();
            vSeg2.Normalize();
            return (CustomLib3D.DistanceTo(vSeg1, vSeg2) < dTolerance || CustomLib3D.DistanceTo(vSeg1, -1.0 * vSeg2) < dTolerance);
        }

        /// <summary>
        /// Computes the standard right-handed cross product. If either argument is null, the result
        /// is the zero vector rather than null.
        /// </summary>
        public static Vector3D Cross(Vector3D v1, Vector3D v2)
        {
            Vector3D vRet = new Vector3D();

            if ((v1 != null) && (v2 != null))
            {
                vRet.X = (v1.Y * v2.Z - v1.Z * v2.Y);
                vRet.Y = (v1.Z * v2.X - v1.X * v2.Z);
                vRet.Z = (v1.X * v2.Y - v1.Y * v2.X);
            }
            return vRet;
        }

        /// <summary>
        /// Returns an angle in [0, 2π) rather than the unsigned angle from CustomLib3D. The
        /// orientation comes from Cross(v20, v10): when the sum of its normalized components is
        /// negative, the angle becomes 2π minus the angle. For example, v10 = (1,0,0) and v20 =
        /// (0,1,0) give a cross of (0,0,-1), so the result is 2π − π/2 = 3π/2. With the arguments
        /// swapped, the result is π/2. Null input returns 0.
        /// </summary>
        public static double AngleBetween(Vector3D v10, Vector3D v20)
        {
            double retVal = 0.0;
            if ((v10 != null) && (v20 != null))
            {
                var cross = Vector3D.Cross(v20, v10);
                cross.Normalize();

                // The sign test uses the sum of the components, not a fixed axis, so the choice
                // depends on how the cross vector leans across all three axes.
                if (cross.X + cross.Y + cross.Z < 0)
                {
                    retVal = (2 * Math.PI) - CustomLib3D.AngleBetween(v10, v20);
                }
                else
                {
                    retVal = CustomLib3D.AngleBetween(v10, v20);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Clamps the projection of pCandidate onto the segment. The vector from the projection to
        /// P0 tells which side it lies on. For example, with P0=(0,0,0) and P1=(10,0,0): a
        /// projection at (-3,0,0) gives (3,0,0), which matches the P0→P1 direction, so P0 is
        /// returned. A projection at (4,0,0) has length 4 &lt; 10 and is kept. A projection at
        /// (12,0,0) has length 12, so P1 is returned.
        /// </summary>
        public static Point3D GetNearestPoint(Point3D pCandidate, Segment3D segRef)
        {
            double dTolerance = UnfoldSettings.UserMode._dTolerance;
            Point3D ptProjected = pCandidate.ProjectTo(segRef);

            Vector3D vRef = new Vector3D(segRef.P0, segRef.P1);
            Vector3D vRefClone = vRef.Clone() as Vector3D;
            vRefClone.Normalize();

            Vector3D vCandidate = new Vector3D(ptProjected, segRef.P0);
            Vector3D vCandidateClone = vCandidate.Clone() as Vector3D;
            vCandidateClone.Normalize();

            // Same direction as P0→P1 means the projection lies before P0. Otherwise, the length
            // comparison decides whether it falls past P1.
            if (CustomLib3D.DistanceTo(vCandidateClone, vRefClone) < dTolerance)
                ptProjected = segRef.P0.Clone() as Point3D;
            else
                ptProjected = (vCandidate.Length < vRef.Length) ? ptProjected : segRef.P1.Clone() as Point3D;

            return ptProjected;
        }

        /// <summary>
        /// Picks, among lVertices, the vertex closest to pRefPoint. When segRef is given, only
        /// vertices within dTolerance of their projection onto it qualify. Returns null if none
        /// qualifies. Returns the same instance from the list, not a copy.
        /// </summary>
        public static Point3D GetNearestPoint(Point3D pRefPoint, Segment3D segRef, List<Point3D> lVertices, double dTolerance)
        {
            // Starting bound: candidates at 1,000,000 units or more from pRefPoint are never
            // chosen. The strict "<" keeps the first of equally distant vertices.
            double dDist = 1000000.0;
            double dTempDist;

            Point3D pRetVal = null;

            foreach (Point3D pCandidate in lVertices)
            {
                if (segRef == null || pCandidate.ProjectTo(segRef).DistanceTo(pCandidate) < dTolerance)
                {
                    dTempDist = pRefPoint.DistanceTo(pCandidate);
                    if (dTempDist < dDist)
                    {
                        dDist = dTempDist;
                        pRetVal = pCandidate;
                    }
                }
            }

            return pRetVal;
        }

        /// <summary>
        /// Builds a plane that contains seg2 and the direction vNormal, then intersects seg1 with
        /// that plane. Returns true with pOut set when an intersection exists, otherwise false with
        /// pOut null.
        /// </summary>
        public static bool IntersectWithInfinite(Segment3D seg1, Segment3D seg2, Vector3D vNormal, out Point3D pOut)
        {
            pOut = null;
            if (vNormal != null && seg1 != null && seg2 != null)
            {
                Vector3D vSeg2 = new Vector3D(seg2.P0, seg2.P1);

                // The plane normal is perpendicular to both seg2 and vNormal. It is zero when seg2
                // is parallel to vNormal or has zero length, and then no plane can be built.
                Vector3D vTmp = Vector3D.Cross(vSeg2, vNormal);
                if (!vTmp.IsZero)
                {
                    Plane P = new Plane(seg2.P0, vTmp);
                    seg1.IntersectWith(P, out pOut);
                    if (pOut != null)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Wraps Plane.Intersection and adds a looser coincidence test. Parallel planes whose
        /// offset is under 10 times the tolerance are reported as Coincident.
        /// </summary>
        public static planeIntersectionType Intersection(Plane plane1, Plane plane2, out Segment3D segInt)
        {
            planeIntersectionType itype = Plane.Intersection(plane1, plane2, out segInt);
            if (itype.Equals(planeIntersectionType.Parallel))
            {
                Point3D pPlan2Origin = plane2.Origin;
                // Measures the offset by projecting plane2's origin into plane1's 2D frame,
                // mapping it back to 3D, and taking the distance to the original origin.
                Point2D pProjectedOnPlan1 = plane1.Project(pPlan2Origin);
                Point3D pPlan1Projected = plane1.PointAt(pProjectedOnPlan1);
                if (pPlan1Projected.DistanceTo(pPlan2Origin) < 10 * UnfoldSettings.UserMode._dTolerance)
                    itype = planeIntersectionType.Coincident;
            }
            return itype;
        }

        /// <summary>
        /// Decides orientation from the NURBS control polygon projected into the plane's 2D frame,
        /// using the sum of (x2 − x1)(y2 + y1) over every edge, including the closing edge. A
        /// positive sum means clockwise. For example, the square (0,0),(1,0),(1,1),(0,1) sums to
        /// -2, so it is counterclockwise and returns false. The reverse order sums to +2 and
        /// returns true.
        /// </summary>
        public static bool IsPlanarCurveOrientedClockwise(ICurve curve, Plane P)
        {
            bool bRetVal = false;
            List<Point2D> lPts = new List<Point2D>();
            double dSum;

            // An ArgumentOutOfRangeException while reading the control points is treated as "not
            // clockwise".
            try
            {
                foreach (Point4D pt in curve.GetNurbsForm().ControlPoints)
                {
                    lPts.Add(P.Project((Point3D)pt));
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                return false;
            }

            dSum = 0;
            for (int i = 0; i < lPts.Count - 1; ++i)
            {
                dSum += (lPts[i + 1].X - lPts[i].X) * (lPts[i + 1].Y + lPts[i].Y);
            }
            // Closing edge from the last point back to the first, so the polygon is treated as
            // closed even when the curve's end points differ.
            dSum += (lPts[0].X - lPts[lPts.Count - 1].X) * (lPts[0].Y + lPts[lPts.Count - 1].Y);

            if (dSum > 0.0)
                bRetVal = true;
            return bRetVal;
        }

        /// <summary>
        /// Solves ax² + bx + c = 0. It returns -1 for a negative discriminant, with both outputs 0;
        /// 1 for a double root, in dResult1 only; or 2 for two roots. For example, a=1, b=-3, c=2
        /// gives discriminant 1, dResult1 = (3+1)/2 = 2 and dResult2 = (3−1)/2 = 1. With a &gt; 0,
        /// dResult1 is the larger root.
        /// </summary>
        public static int ResolveEquationDegree2(double a, double b, double c, out double dResult1, out double dResult2)
        {
            int roots = -1;

            dResult1 = 0.0;
            dResult2 = 0.0;

            double discriminant = b * b - 4 * a * c;

            if (discriminant >= 0)
            {
                // An exact zero test: a discriminant that is only near zero takes the two-root
                // branch.
                if (discriminant == 0)
                {
                    roots = 1;
                    dResult1 = -b / (2 * a);
                }
                else
                {
                    dResult2 = (-b - Math.Sqrt(discriminant)) / (2 * a);
                    dResult1 = (-b + Math.Sqrt(discriminant)) / (2 * a);
                    roots = 2;
                }
            }

            return roots;
        }

        /// <summary>
        /// Finds the alpha that minimizes |a1·cos(a2α) + b1·sin(b2α) + c1·tan(c2α) + d| by
        /// sampling, without solving analytically. The result is the best sample, not necessarily a
        /// root. The return value is always 0.
        /// </summary>
        public static int ResolveSystem(double a1, double a2, double b1, double b2, double c1, double c2, double d, out double alpha)
        {
            //Resolution approchée de paramètres du premier type
            int retVal = 0;
            const double dStep1 = 0.1;

            double result;
            // Only a sample below this starting bound can replace the default alpha of 0. If every
            // |f| is 100000 or more, alpha comes back as 0.
            double dCurrentMin = 100000;
            double dBestAlpha = 0.0;
            double dStep = dStep1;

            // The coarse pass starts at 0.1, not 0, and steps by 0.1 while below π/2. That gives
            // about 15 samples, from 0.1 to 1.5.
            alpha = dStep;
            while (alpha < Math.PI / 2.0)
            {
                result = Math.Abs(a1 * Math.Cos(a2 * alpha) + b1 * Math.Sin(b2 * alpha) + c1 * Math.Tan(c2 * alpha) + d);
                if (result < dCurrentMin)
                {
                    dCurrentMin = result;
                    dBestAlpha = alpha;
                }
                alpha += dStep;
            }

            // Each refinement pass rescans [best − step, best + step) with a step ten times
            // smaller, until the step is no longer above dSystResPrec. For example, a best of 0.7
            // is rescanned over [0.6, 0.8) at 0.01, then around the new best at 0.001. The minimum
            // carries across passes, so a later sample wins only if it is strictly smaller.
            // Refinement may also step outside the coarse range.
            while (dStep > dSystResPrec)
            {
                double dBorneInf = dBestAlpha - dStep;
                double dBorneSup = dBestAlpha + dStep;
                dStep /= 10.0;
                alpha = dBorneInf;
                while (alpha < dBorneSup)
                {
                    result = Math.Abs(a1 * Math.Cos(a2 * alpha) + b1 * Math.Sin(b2 * alpha) + c1 * Math.Tan(c2 * alpha) + d);
                    if (result < dCurrentMin)
                    {
                        dCurrentMin = result;
                        dBestAlpha = alpha;
                    }
                    alpha += dStep;
                }
            }

            alpha = dBestAlpha;
            return retVal;
        }

        /// <summary>
        /// Same coarse-to-fine minimization, extended with three product terms: cos·sin, cos·tan
        /// and sin·tan. The return value is always 0, and alpha receives the best sample.
        /// </summary>
        public static int ResolveSystem(double a1, double a2, double b1, double b2, double c1, double c2, double d,
            double a10, double a20, double b20, double a100, double a200, double b200, double a1000, double a2000, double b2000,
            out double alpha)
        {
            //Resolution approcher de parametres du 2eme type
            int retVal = 0;
            const double dStep1 = 0.1;

            double result;
            double dCurrentMin = 100000;
            double dBestAlpha = 0.0;
            double dStep = dStep1;

            // This variant scans from 0 up to π, about 32 coarse samples from 0 to 3.1, wider than
            // the π/2 range of the first overload.
            alpha = 0.0;
            while (alpha < Math.PI)
            {
                result = Math.Abs(a1 * Math.Cos(a2 * alpha) + b1 * Math.Sin(b2 * alpha) + c1 * Math.Tan(c2 * alpha) + d +
                    a10 * Math.Cos(a20 * alpha) * Math.Sin(b20 * alpha) +
                    a100 * Math.Cos(a200 * alpha) * Math.Tan(b200 * alpha) +
                    a1000 * Math.Sin(a2000 * alpha) * Math.Tan(b2000 * alpha)
                    );
                if (result < dCurrentMin)
                {
                    dCurrentMin = result;
                    dBestAlpha = alpha;
                }
                alpha += dStep;
            }

            while (dStep > dSystResPrec)
            {
                double dBorneInf = dBestAlpha - dStep;
                double dBorneSup = dBestAlpha + dStep;
                dStep /= 10.0;
                alpha = dBorneInf;
                while (alpha < dBorneSup)
                {
                    result = Math.Abs(a1 * Math.Cos(a2 * alpha) + b1 * Math.Sin(b2 * alpha) + c1 * Math.Tan(c2 * alpha) + d +
                    a10 * Math.Cos(a20 * alpha) * Math.Sin(b20 * alpha) +
                    a100 * Math.Cos(a200 * alpha) * Math.Tan(b200 * alpha) +
                    a1000 * Math.Sin(a2000 * alpha) * Math.Tan(b2000 * alpha)
                    );
                    if (result < dCurrentMin)
                    {
                        dCurrentMin = result;
                        dBestAlpha = alpha;
                    }
                    alpha += dStep;
                }
            }

            alpha = dBestAlpha;
            return retVal;
        }

        /// <summary>
        /// A third minimizer over a sum of nine cosine, sine, tangent and reciprocal terms. It uses
        /// the same coarse 0.1 scan of [0, π/2) followed by tenfold refinement. The return value is
        /// always 0.
        /// </summary>
        public static int ResolveSystem2(double c1, double a10, double c2, double a20, double a21, double c3, double a30, double a31,
            double c4, double a40, double c5, double a50, double c6, double a60, double a61,
            double c7, double a70, double a71, double c8, double a80, double c9, out double alpha)
        {
            //Resolution approcher de parametres du 3eme type
            int retVal = 0;
            const double dStep1 = 0.1;

            double result;
            double dCurrentMin = 100000;
            double dBestAlpha = 0.0;

            alpha = 0.0;
            double dStep = dStep1;
            int iCpt = 0;
            while (alpha < Math.PI / 2.0)
            {
                // Each divisor that is not positive is replaced by 1.0, which avoids dividing by
                // zero at alpha = 0. For example, at α = 0, tan(a31·0) = 0, so the c3 term
                // contributes c3·cos(0) = c3. The c4 term uses a40 twice, which makes it
                // c4·cos²(a40·α).
                result = Math.Abs(
                c1 * Math.Cos(a10 * alpha) +
                c2 * Math.Cos(a20 * alpha) * Math.Cos(a21 * alpha) +
                c3 * Math.Cos(a30 * alpha) / (Math.Tan(a31 * alpha) > 0.0 ? Math.Tan(a31 * alpha) : 1.0) +
                c4 * Math.Cos(a40 * alpha) * Math.Cos(a40 * alpha) +
                c5 * Math.Sin(a50 * alpha) +
                c6 * Math.Cos(a60 * alpha) * Math.Sin(a61 * alpha) +
                c7 * Math.Sin(a70 * alpha) / (Math.Tan(a71 * alpha) > 0.0 ? Math.Tan(a71 * alpha) : 1.0) +
                c8 / (Math.Sin(a80 * alpha) > 0.0 ? Math.Sin(a80 * alpha) : 1.0) +
                c9
                );
                if (result < dCurrentMin)
                {
                    dCurrentMin = result;
                    dBestAlpha = alpha;
                }
                iCpt++;
                // The coarse alpha is computed as iCpt·dStep rather than by repeated addition, so
                // rounding does not accumulate over the scan.
                alpha = iCpt * dStep;
            }

            while (dStep > dSystResPrec)
            {
                double dBorneInf = dBestAlpha - dStep;
                double dBorneSup = dBestAlpha + dStep;
                dStep /= 10.0;
                alpha = dBorneInf;
                while (alpha < dBorneSup)
                {
                    result = Math.Abs(c1 * Math.Cos(a10 * alpha) +
                    c2 * Math.Cos(a20 * alpha) * Math.Cos(a21 * alpha) +
                    c3 * Math.Cos(a30 * alpha) / (Math.Tan(a31 * alpha) > 0.0 ? Math.Tan(a31 * alpha) : 1.0) +
                    c4 * Math.Cos(a40 * alpha) * Math.Cos(a40 * alpha) +
                    c5 * Math.Sin(a50 * alpha) +
                    c6 * Math.Cos(a60 * alpha) * Math.Sin(a61 * alpha) +
                    c7 * Math.Sin(a70 * alpha) / (Math.Tan(a71 * alpha) > 0.0 ? Math.Tan(a71 * alpha) : 1.0) +
                    c8 / (Math.Sin(a80 * alpha) > 0.0 ? Math.Sin(a80 * alpha) : 1.0) +
                    c9
                    );
                    if (result < dCurrentMin)
                    {
                        dCurrentMin = result;
                        dBestAlpha = alpha;
                    }
                    alpha += dStep;
                }
            }

            alpha = dBestAlpha;
            return retVal;
        }
        #endregion

        #region Measurement Computing Functions

        /// <summary>
        /// Shoots a line from the midpoint of the current object's original edge along vDirection.
        /// It returns where that line meets a plane taken from the object two places further on in
        /// ProcSurfObj. Returns null when the list is too short, there is no intersection, or the
        /// point is invalid.
        /// </summary>
        public static Point3D ComputeEpureEXTFromEpureINT(int iCurrentFoldingObject, Point3D pEndExt, Vector3D vDirection)
        {
            // Index 0 becomes -1, so object 0 is read as the current one and object 2 as the
            // next-next one; Count must exceed 2. Any other index i reads i+1 and i+3, and Count
            // must exceed i+3.
            if (iCurrentFoldingObject == 0)
                iCurrentFoldingObject--;

            Point3D ptIntersect;
            ProcSurfaceObject currentObj = ProcSurfaceObjectList.ProcSurfObj[iCurrentFoldingObject + 1];

            if (ProcSurfaceObjectList.ProcSurfObj.Count() > iCurrentFoldingObject + 3)
            {
                ProcSurfaceObject nextnextObj = ProcSurfaceObjectList.ProcSurfObj[iCurrentFoldingObject + 3];

                // The outer plane has normal DepthDirection and passes through pEndExt shifted by
                // one DepthDirection.
                Plane PPlaneOuter = new Plane(pEndExt + nextnextObj.DepthDirection, nextnextObj.DepthDirection);

                Vector3D vVector = vDirection.Clone() as Vector3D;
                vVector.Normalize();
                // The direction is stretched to double.MaxValue so the segment acts as a ray from
                // the edge midpoint.
                vVector.Length = double.MaxValue;
                Point3D ptCurrentObjMid = new Segment3D(currentObj.OrigEdgeP1, currentObj.OrigEdgeP2).MidPoint;
                Segment3D segTemp = new Segment3D(ptCurrentObjMid, ptCurrentObjMid + vVector);
                segTemp.IntersectWith(PPlaneOuter, out ptIntersect);

                if (ptIntersect != null && ptIntersect.IsValid())
                {
                    return ptIntersect;
                }
                return null;
            }

            return null;
        }

        /// <summary>
        /// Like ComputeEpureEXTFromEpureINT, but with three differences. Index 0 is not remapped,
        /// so i=0 reads objects 1 and 3. The plane passes through pEndExt itself. The intersection
        /// is returned without a validity check, and is null when the list is too short or nothing
        /// is hit.
        /// </summary>
        public static Point3D ComputeEpureEXTFromEpureEXT(int iCurrentFoldingObject, Point3D pEndExt, Vector3D vDirection)
        {
            Point3D ptIntersect = null;

            ProcSurfaceObject currentObj = ProcSurfaceObjectList.ProcSurfObj[iCurrentFoldingObject + 1];

            if (ProcSurfaceObjectList.ProcSurfObj.Count() > iCurrentFoldingObject + 3)
            {
                ProcSurfaceObject nextnextObj = ProcSurfaceObjectList.ProcSurfObj[iCurrentFoldingObject + 3];

                Plane PPlaneOuter = new Plane(pEndExt, nextnextObj.DepthDirection);

                Vector3D vVector = vDirection.Clone() as Vector3D;
                vVector.Length = double.MaxValue;

                Point3D ptCurrentObjMid = new Segment3D(currentObj.OrigEdgeP1, currentObj.OrigEdgeP2).MidPoint;

                Segment3D segTemp = new Segment3D(ptCurrentObjMid, ptCurrentObjMid + vVector);
                segTemp.IntersectWith(PPlaneOuter, out ptIntersect);
            }
            return ptIntersect;
        }

        /// <summary>
        /// Computes a start point for a measurement on a folding object, with P2 as a second point.
        /// Without a folding object or its parent, both come from the midpoint of extrudeObj's
        /// original edge. The returned point is a separate copy of P2.
        /// </summary>
        public static Point3D ComputeStartMeasure(ProcSurfaceObject foldingObj, ProcSurfaceObject extrudeObj,
           int iMeasureType, out Point3D P2)
        {
            if (foldingObj != null)
            {
                int iIndexParent = ProcSurfaceObjectList.getProcSurfParentIndex(foldingObj.ObjectName);

                if (iIndexParent > -1)
                {
                    ProcSurfaceObject parentObj = ProcSurfaceObjectList.ProcSurfObj[iIndexParent];
                    // The direction is cloned so that the possible Negate below leaves the
                    // parent's DepthDirection untouched.
                    Vector3D vDirection = parentObj.DepthDirection.Clone() as Vector3D;
                    Plane P1 = new Plane(parentObj.OrigEdgeP1, vDirection);
                    Plane P2FoldingObj = new Plane(foldingObj.OrigEdgeP1, vDirection);

                    Segment3D segInt = null;
                    // Both planes share the normal vDirection. The result therefore tells whether
                    // the folding edge lies in the parent's plane within 10 times the tolerance.
                    // If it does not, the direction is flipped.
                    planeIntersectionType intersectionType = MathUtils.Intersection(P1, P2FoldingObj, out segInt);
                    if (intersectionType.Equals(planeIntersectionType.Parallel))
                        vDirection.Negate();

                    Vector3D vNormal2;
                    Segment3D startSeg = new Segment3D(foldingObj.OrigEdgeP1, foldingObj.OrigEdgeP2);
                    // The angle is stored in degrees and converted to radians here; 90 becomes
                    // π/2. Types 8, 11 and 14–19 all use ComputeEpureEXT, 9 the tangent point, 12
                    // and 13 the outer and inner mid-bend points. Any other type falls back to the
                    // extrudeObj midpoint.
                    switch (iMeasureType)
                    {
                        case 8:
                        case 14:
                        case 15:
                        case 18:
                        case 19:
                            return ComputeEpureEXT(startSeg, foldingObj.Angle * Math.PI / 180, foldingObj.Radius, vDirection, out P2, out vNormal2);
                        case 11:
                        case 16:
                        case 17:
                            return ComputeEpureEXT(startSeg, foldingObj.Angle * Math.PI / 180, foldingObj.Radius, vDirection, out P2, out vNormal2);
                        case 9:
                            return ComputeTanEXT(startSeg, foldingObj.Angle * Math.PI / 180, foldingObj.Radius, vDirection, out P2, out vNormal2);
                        case 12:
                            return ComputeMilieuEXT(startSeg, foldingObj.Angle * Math.PI / 180, foldingObj.Radius, vDirection, out P2, out vNormal2);
                        case 13:
                            return ComputeMilieuINT(startSeg, foldingObj.Angle * Math.PI / 180, foldingObj.Radius, vDirection, out P2, out vNormal2);
                        default:
                            P2 = new Segment3D(extrudeObj.OrigEdgeP1, extrudeObj.OrigEdgeP2).MidPoint;
                            return P2.Clone() as Point3D;
                    }
                }
            }
            else
            {
                P2 = new Segment3D(extrudeObj.OrigEdgeP1, extrudeObj.OrigEdgeP2).MidPoint;
                return P2.Clone() as Point3D;
            }

            P2 = new Segment3D(extrudeObj.OrigEdgeP1, extrudeObj.OrigEdgeP2).MidPoint;
            return P2.Clone() as Point3D;
        }

        /// <summary>
        /// Builds the outer measurement point for a fold on startSeg. The case is chosen by bend
        /// angle: near zero, below π, or π and above. vDepthDirectionParent supplies both a
        /// direction and a length.
        /// </summary>
        public static Point3D ComputeEpureEXT(Segment3D startSeg, double dRadAngle, double dRadius, Vector3D vDepthDirectionParent, out Point3D P2, out Vector3D vNormal2)
        {
            Point3D pRetVal = null;
            P2 = null;
            vNormal2 = null;
            // Flat case. For example, take the midpoint (0,0,0), d=(0,0,2), radius 1 and an edge
            // along x. Then pOrigin=(0,0,-1) and P2 = pOrigin − 3·ẑ = (0,0,-4). The cross product
            // d×edge = (0,2,0) is scaled to length 3, so the result is (0,3,-4), and vNormal2 has
            // d's direction.
            if (dRadAngle < UnfoldSettings.UserMode._dTolerance)
            {
                Point3D pStartMid = startSeg.MidPoint;
                Vector3D vTemp = -1.0 * vDepthDirectionParent;
                vTemp.Length = dRadius;
                Point3D pOrigin = pStartMid + vTemp;
                Vector3D vTemp2 = -1.0 * vDepthDirectionParent;
                vTemp2.Length = vDepthDirectionParent.Length + dRadius;
                P2 = pOrigin + vTemp2;
                Vector3D vDirection = Vector3D.Cross(vDepthDirectionParent, new Vector3D(startSeg.P0, startSeg.P1));
                vDirection.Length = vDepthDirectionParent.Length + dRadius;
                pRetVal = P2 + vDirection;
                vNormal2 = 1.0 * vDepthDirectionParent;
            }
            else if (dRadAngle < Math.PI)
            {
                Vector3D v = -1.0 * vDepthDirectionParent;
                v.Length = dRadius;
                Segment3D segDecal = new Segment3D(startSeg.P0 + v, startSeg.P1 + v);
                // The bend axis is the edge shifted by the radius against the depth direction.
                // Rotating by angle − π turns a π fold into no rotation, and π/2 into −π/2.
                Rotation rotat = new Rotation(dRadAngle - Math.PI, segDecal.P0, segDecal.P1);

                Segment3D seg = new Segment3D(startSeg.P0, startSeg.P1);
                Point3D pOrigin = seg.MidPoint + vDepthDirectionParent;
                // Adding d to the edge vector does not change this cross product, because d×d is
                // zero. The result is a normal to the edge in the fold plane, stretched to 100000
                // each way.
                Vector3D vNorm1 = Vector3D.Cross(new Vector3D(startSeg.P0, startSeg.P1) + vDepthDirectionParent, vDepthDirectionParent);
                vNorm1.Length = 100000;
                Segment3D insideSeg = new Segment3D(pOrigin - vNorm1, pOrigin + vNorm1);

                P2 = pOrigin.Clone() as Point3D;
                P2.TransformBy(rotat);
                vNormal2 = -1.0 * vDepthDirectionParent;
                vNormal2.TransformBy(rotat);
                Plane PEpure2 = new Plane(P2, vNormal2);
                // Returns the point where that long line meets the rotated second plane through
                // P2. If they do not meet, the result is null.
                insideSeg.IntersectWith(PEpure2, out pRetVal);
            }
            else
            {
                // Angle of π or more: the point is one depth above the edge midpoint, and P2 is
                // offset 0.1 perpendicular to the edge. vNormal2 is the same vector object as the
                // argument, so changing one changes the other.
                Point3D pOrigin = startSeg.MidPoint + vDepthDirectionParent;
                Vector3D vNorm1 = Vector3D.Cross(vDepthDirectionParent, new Vector3D(startSeg.P0, startSeg.P1));
                vNorm1.Length = 0.1;
                P2 = (pOrigin + vNorm1) as Point3D;
                vNormal2 = vDepthDirectionParent;

                pRetVal = pOrigin;
            }
            return pRetVal;
        }

        /// <summary>
        /// The inner counterpart of ComputeEpureEXT. A null or zero depth direction returns null
        /// for all three outputs.
        /// </summary>
        public static Point3D ComputeEpureINT(Segment3D startSeg, double dRadAngle, double dRadius, Vector3D vDepthDirectionParent, out Point3D P2, out Vector3D vNormal2)
        {
            Point3D pRetVal = null;
            if (vDepthDirectionParent == null || vDepthDirectionParent.IsZero)
            {
                P2 = null;
                vNormal2 = null;
                return null;
            }

            // Only angles strictly between 0 and π are rotated. Zero, negative and angles of π or
            // more all take the flat branch below.
            if (dRadAngle > 0 && dRadAngle < Math.PI)
            {
                Vector3D v = -1.0 * vDepthDirectionParent;
                v.Length = dRadius;
                Segment3D segDecal = new Segment3D(startSeg.P0 + v, startSeg.P1 + v);
                Rotation rotat = new Rotation(dRadAngle - Math.PI, segDecal.P0, segDecal.P1);

                Segment3D seg = new Segment3D(startSeg.P0, startSeg.P1);
                // Unlike the outer version, the origin is the edge midpoint itself, with no depth
                // offset.
                Point3D pOrigin = seg.MidPoint;
                Vector3D vNorm1 = Vector3D.Cross(new Vector3D(startSeg.P0, startSeg.P1), vDepthDirectionParent);
                vNorm1.Length = 100000;
                Segment3D insideSeg = new Segment3D(pOrigin - vNorm1, pOrigin + vNorm1);

                P2 = pOrigin.Clone() as Point3D;
                P2.TransformBy(rotat);
                vNormal2 = -1.0 * vDepthDirectionParent;
                vNormal2.TransformBy(rotat);
                Plane PEpure2 = new Plane(P2, vNormal2);
                insideSeg.IntersectWith(PEpure2, out pRetVal);
            }
            else
            {
                // Flat branch: returns the edge midpoint, P2 offset 0.1 perpendicular to the edge,
                // and the reversed depth direction as normal.
                Point3D pOrigin = startSeg.MidPoint;
                Vector3D vNorm1 = Vector3D.Cross(vDepthDirectionParent, new Vector3D(startSeg.P0, startSeg.P1));
                vNorm1.Length = 0.1;
                P2 = (pOrigin + vNorm1) as Point3D;
                vNormal2 = -1.0 * vDepthDirectionParent;

                pRetVal = pOrigin;
            }

            return pRetVal;
        }

        /// <summary>
        /// Outer mid-bend point. The midpoint shifted by the depth direction is rotated by half of
        /// (angle − π) about the offset bend axis. P2 and vNormal2 receive the full rotation. For
        /// example, for a π/2 fold the point turns by −π/4 and P2 by −π/2. For a π fold, both equal
        /// the unrotated origin.
        /// </summary>
        public static Point3D ComputeMilieuEXT(Segment3D startSeg, double dRadAngle, double dRadius, Vector3D vDepthDirectionParent, out Point3D P2, out Vector3D vNormal2)
        {
            Vector3D v = -1.0 * vDepthDirectionParent;
            v.Length = dRadius;

            Segment3D segDecal = new Segment3D(startSeg.P0 + v, startSeg.P1 + v);

            Rotation rotat = new Rotation((dRadAngle - Math.PI) / 2.0, segDecal.P0, segDecal.P1);
            Rotation rotat2 = new Rotation(dRadAngle - Math.PI, segDecal.P0, segDecal.P1);

            Point3D pOrigin = new Segment3D(startSeg.P0, startSeg.P1).MidPoint + vDepthDirectionParent;

            Point3D pRetVal = pOrigin.Clone() as Point3D;
            pRetVal.TransformBy(rotat);

            P2 = pOrigin.Clone() as Point3D;
            P2.TransformBy(rotat2);

            // Works on a clone so the rotation does not alter the caller's depth direction.
            vNormal2 = vDepthDirectionParent.Clone() as Vector3D;
            vNormal2.TransformBy(rotat2);

            return pRetVal;
        }

        /// <summary>
        /// The same construction as ComputeMilieuEXT, but it starts from the bare edge midpoint
        /// instead of adding the depth direction.
        /// </summary>
        public static Point3D ComputeMilieuINT(Segment3D startSeg, double dRadAngle, double dRadius, Vector3D vDepthDirectionParent, out Point3D P2, out Vector3D vNormal2)
        {
            Vector3D v = -1.0 * vDepthDirectionParent;
            v.Length = dRadius;
            Segment3D segDecal = new Segment3D(startSeg.P0 + v, startSeg.P1 + v);
            Rotation rotat = new Rotation((dRadAngle - Math.PI) / 2.0, segDecal.P0, segDecal.P1);
            Rotation rotat2 = new Rotation(dRadAngle - Math.PI, segDecal.P0, segDecal.P1);

            Point3D pOrigin = new Segment3D(startSeg.P0, startSeg.P1).MidPoint;

            Point3D pRetVal = pOrigin.Clone() as Point3D;
            pRetVal.TransformBy(rotat);

            P2 = pOrigin.Clone() as Point3D;
            P2.TransformBy(rotat2);

            vNormal2 = vDepthDirectionParent.Clone() as Vector3D;
            vNormal2.TransformBy(rotat2);

            return pRetVal;
        }

        /// <summary>
        /// Builds the tangent point from ComputeEpureEXT's result, and passes that call's P2 and
        /// vNormal2 through unchanged. Returns null when ComputeEpureEXT finds no point.
        /// </summary>
        public static Point3D ComputeTanEXT(Segment3D startSeg, double dRadAngle, double dRadius, Vector3D vDepthDirectionParent, out Point3D P2, out Vector3D vNormal2)
        {
            Point3D pRetVal = null;
            Point3D pTmp = ComputeEpureEXT(startSeg, dRadAngle, dRadius, vDepthDirectionParent, out P2, out vNormal2);
            if (pTmp != null)
            {
                Vector3D v1 = -1.0 * vDepthDirectionParent;
                v1.Length = dRadius;
                // v2 points from the outer point toward P2 and is rescaled to radius + depth
                // length. The result is the edge midpoint moved by the radius against the depth
                // direction, then moved back along v2.
                Vector3D v2 = new Vector3D(pTmp, P2);

                v2.Length = dRadius + vDepthDirectionParent.Length;

                pRetVal = (startSeg.MidPoint + v1) - v2;
            }
            return pRetVal;
        }
        #endregion
    }
}
