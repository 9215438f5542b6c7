using System;
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using UnfoldSettings;

namespace UnfoldFileFormat
{
    /// <summary>
    /// This class helps detect features from objects
    /// </summary>
    public static class FeatureDetection
    {
        /// <summary>
        /// Detect Features Similarities of 2 CustomEntities
        /// </summary>
        /// <param name="ent1"></param>
        /// <param name="ent2"></param>
        /// <param name="vCoplanar"></param>
        /// <param name="bSameEntity"></param>
        /// <param name="bAnalyse"></param>
        /// <returns></returns>
        public static int DetectPlanarSimilarities(CustomEntity ent1, CustomEntity ent2, out Vector3D vCoplanar, out bool bSameEntity, bool bAnalyse = false)
        {
            // bFound records whether ent1 covers the shifted copy of ent2, and bFoundInverted
            // records whether that copy covers ent1. The second test runs only when the first one
            // fails.
            bool bFound = false;
            bool bFoundInverted = false;
            vCoplanar = null;
            bSameEntity = false;
            // The result is -1 for null input, a missing bounding box, a non-planar face, or
            // normals that are not parallel. Otherwise it is 1 when ent1 covers the shifted ent2,
            // 2 when the shifted ent2 covers ent1, and -1 when neither covers the other.
            if (ent1 == null || ent2 == null || ent1.BoundingBox == null || ent2.BoundingBox == null)
                return -1;
            if ((!ent1.IsPlanar) || (!ent2.IsPlanar))
                return -1;
            double dTolerance = UserMode._dTolerance;
            Vector3D v1 = ent1.Normal(0, 0);
            Vector3D v2 = ent2.Normal(0, 0);
            Plane pl1 = new Plane(ent1.ExtEdges.StartPoint, v1);
            Plane pl2 = new Plane(ent2.ExtEdges.StartPoint, v2);
            // The normals are each sampled at (0,0). Testing against both v2 and -v2 lets faces
            // with opposite normals match. For example, (0,0,1) and (0,0,-1) give a distance of 0
            // to -v2, so the pair is accepted.
            if (CustomLib3D.DistanceTo(v1, v2) < dTolerance || CustomLib3D.DistanceTo(v1, -1 * v2) < dTolerance)
            {
                Point2D p = pl2.Project(ent1.ExtEdges.StartPoint);
                // vCoplanar runs from ent1's start point to its projection on ent2's plane. If
                // ent1 starts at z=0 and ent2 lies at z=5, the vector is (0,0,5).
                Vector3D vCp = new Vector3D(ent1.ExtEdges.StartPoint, pl2.PointAt(p));
                vCoplanar = vCp;
                CustomEntity ent = new CustomEntity(ent2);
                // The copy of ent2 is moved by -vCoplanar, which brings it onto ent1's plane. In
                // the example above it moves by (0,0,-5).
                Translation trVCp = new Translation(-1 * vCoplanar);
                ent.TransformBy(trVCp);
                bFound = ent1.Covers(ent, out bSameEntity, true, false);
                if (!bFound)
                    bFoundInverted = ent.Covers(ent1, out bSameEntity, true, false);
            }
            else
            {
                return -1;
            }

            if (bFound)
            {
                return 1;
            }
            else if (bFoundInverted)
            {
                return 2; ;
            }

            return -1;
        }

        /// <summary>
        /// Detect Similarities from two Custom Entities
        /// </summary>
        /// <param name="ent1"></param>
        /// <param name="ent2"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public static int DetectPlanarSimilarities(CustomEntity ent1, CustomEntity ent2, out SurfaceSimilarities result)
        {
            // The result is 0 once the comparison finishes and -1 on any early exit. The result
            // object is created first, so callers always receive one.
            result = new SurfaceSimilarities();
            if (ent1 == null || ent2 == null || ent1.BoundingBox == null || ent2.BoundingBox == null)
                return -1;
            if ((!ent1.IsPlanar) || (!ent2.IsPlanar))
                return -1;

            // The surface type is set before the parallel test. This means a -1 caused by
            // non-parallel normals still leaves the type filled in, with _bAreCoplanar set to
            // false.
            result._surfType = SurfaceType.PLANAR_SURFACE;
            double dTolerance = UserMode._dTolerance;
            Vector3D v1 = ent1.Normal(0, 0);
            Vector3D v2 = ent2.Normal(0, 0);
            Plane pl1 = new Plane(ent1.ExtEdges.StartPoint, v1);
            Plane pl2 = new Plane(ent2.ExtEdges.StartPoint, v2);

            if (CustomLib3D.DistanceTo(v1, v2) < dTolerance || CustomLib3D.DistanceTo(v1, -1 * v2) < dTolerance)
            {
                result._bAreCoplanar = true;
                Point2D p = pl2.Project(ent1.ExtEdges.StartPoint);
                Vector3D vCp = new Vector3D(ent1.ExtEdges.StartPoint, pl2.PointAt(p));
                result._vCoplanar = vCp;
                //calcola Distanza tra Centri
                Point3D cent1 = new Segment3D(ent1.BoundingBox._pA, ent1.BoundingBox._pB).MidPoint;
                Point3D cent2 = new Segment3D(ent2.BoundingBox._pA, ent2.BoundingBox._pB).MidPoint;
                result._dDistBetweenCenters = cent2.DistanceTo(cent1);
            }
            else
            {
                result._bAreCoplanar = false;
                return -1;
            }
            ///
            ///CALCOLO EXT CONTOUR
            ///
            CompositeCurve eEXTLines = (ent1.ExtEdges as CompositeCurve).Clone() as CompositeCurve;
            CompositeCurve eEXTLines2 = (ent2.ExtEdges as CompositeCurve).Clone() as CompositeCurve;
            //quanti hanno eguali e quanti diverse dimensioni eu direzioni?
            foreach (ICurve curve in eEXTLines.CurveList)
            {
                (curve as Entity).Translate(result._vCoplanar);
                bool bTrovato = false;
                bool bTrovatoConOffset = false;
                foreach (ICurve curve2 in eEXTLines2.CurveList)
                {
                    // An exact match means both endpoints agree within tolerance, in either
                    // orientation.
                    if ((curve2.StartPoint.DistanceTo(curve.StartPoint) < dTolerance
                        && (curve2.EndPoint.DistanceTo(curve.EndPoint)) < dTolerance) ||
                        ((curve2.StartPoint.DistanceTo(curve.EndPoint) < dTolerance
                        && (curve2.EndPoint.DistanceTo(curve.StartPoint)) < dTolerance)))
                    {
                        bTrovato = true;
                        result._iEXTLinesWithSameDirection++;
                        break;
                    }
                    // The overlap and direction tests apply only when both curves are of type
                    // Line, checked by type name.
                    if ((curve as Entity).GetType().Name == "Line" && (curve2 as Entity).GetType().Name == "Line")
                    {
                        Segment3D seg1 = new Segment3D(curve.StartPoint, curve.EndPoint);
                        Segment3D seg2 = new Segment3D(curve2.StartPoint, curve2.EndPoint);
                        if (CustomLib2D.AreColinearAndIntersected(seg1, seg2, out Segment3D segInt, out List<Segment3D> segParts, dTolerance))
                        {
                            // An overlap counts as a match only when it is longer than the offset
                            // length. With coplanar faces the offset length is 0, so any overlap
                            // of positive length qualifies. A shorter overlap does not break the
                            // loop, so the search moves on to the next curve2.
                            if (segInt != null && segInt.Length > result._vCoplanar.Length)
                            {
                                bTrovatoConOffset = true;
                                result._iEXTLinesWithSameDirection++;
                                break;
                            }
                        }
                        else
                        {
                            Vector3D v11 = new Vector3D(seg1.P0, seg1.P1);
                            v11.Normalize();
                            Vector3D v22 = new Vector3D(seg2.P0, seg2.P1);
                            v22.Normalize();
                            // A parallel or opposite direction adds to _iEXTLinesWithSameDirection
                            // and stops the search. It does not set either match flag, so the
                            // curve is still counted as a difference.
                            if (CustomLib3D.AreSimilarOrOp(v11, v22))
                            {
                                result._iEXTLinesWithSameDirection++;
                                break;
                            }
                        }
                    }
                }
                if (bTrovato || bTrovatoConOffset)
                {
                    result._iEXTContourSimilarities++;

                }
                else
                {
                    result._iEXTContourDifferences++;

                }
            }
            ///
            ///CONFRONTA HOLES
            ///
            result._bSameHolesNumber = ent1.IntLCCEdges.Count == ent2.IntLCCEdges.Count;
            //fine confronto holes
            result._bSameEXTContour = result._iEXTContourDifferences== 0 && result._iEXTContourSimilarities > 0;
            // _bSameEXTContour needs zero differences and at least one similarity, so an empty
            // contour yields false.
            return 0;
        }
    }
}
