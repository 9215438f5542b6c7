/*
 * Builds cylindrical bend surfaces between pairs of intersecting planar sheet faces, together with
 * the planar-surface helpers it relies on. AddCylindersToIntersectionsSub walks the intersection
 * records of one face and pairs each with the matching record on the partner face, marking both as
 * processed. It adapts both faces through AdaptObject, writes them back into the shared entity
 * list, and then uses ComputeCylinderAxis and IsInteriorSurface to place the cylinder.
 * ComputeCylinderAxis offsets the shared trim toward each face by radius times tan(half the normal
 * angle), then intersects lines along the two normals to locate the axis. The Copy overloads
 * rebuild a planar surface, and the CreatePlanarSurface overloads turn contours or a parallelogram
 * into an Eyeshot region, keeping the result only when it converts to a PlanarSurface.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EyeShotSurface = devDept.Eyeshot.Entities.Surface;

namespace UnfoldFileFormat
{
    public static partial class CustomLib3D
    {
        /// <summary>
        /// Lists the cylinders to intersections sub.
        /// </summary>
        /// <param name="indexA">The index a.</param>
        /// <param name="lIntersections">The l intersections.</param>
        /// <param name="lCustomEntities">The l custom entities.</param>
        /// <param name="dSuggestedInteriorRadius">The d suggested interior radius.</param>
        /// <param name="dSheetThickness">The d sheet thickness.</param>
        /// <param name="bAdaptRadius">if set to <c>true</c> [b adapt radius].</param>
        /// <returns>List&lt;CustomEntity&gt;.</returns>
        public static List<CustomEntity> AddCylindersToIntersectionsSub(int indexA, List<IntersectionOneSide> lIntersections, ref List<CustomEntity> lCustomEntities, double dSuggestedInteriorRadius, double dSheetThickness, bool bAdaptRadius)
        {
            // Collects only the new cylinder entities; adapted planar faces are not added here but
            // are written back into lCustomEntities in place, so the caller sees both effects.
            List<CustomEntity> lResult = new List<CustomEntity>();

            // When false, B's trim quad is stretched by 0.01 along its trim direction, the same as
            // A's; when true, it would be stretched by 100.
            const bool DECAL_TRIMS_PER_ENTITES_SEPAREMENT = false;
            // Passed unchanged to both AdaptObject calls.
            const bool GET_MANAGED_RADIUS_NEGATIVE = false;
            // Selects which of the two cylinder-building branches runs below.
            const bool FLAG_MANAGES_TRIMS_A_REVERSE_A_AND_B_ORDERED_SENSE = true;

            // Null lists or a negative index give an empty result, and the entity list is left
            // untouched.
            if (lCustomEntities != null && lIntersections != null && indexA > -1)
            {
                // A non-planar face A yields no cylinders at all.
                if (lCustomEntities[indexA].IsPlanar == false)
                    return lResult;
                {
                    //On recupère toutes les intersections de A
                    IntersectionOneSide Intersection = lIntersections[indexA];
                    // Each slot indexB_Index indexes the parallel lists _lIndexB, _lProcessed,
                    // _lvY, _lNewRadius, _lStartTrim and _lEndTrim of A's record.
                    for (int indexB_Index = 0; indexB_Index < Intersection._lIndexB.Count(); indexB_Index++)
                    {
                        //Lancer les calculs d'adaptation de l'intersection avec les info de rayons passif (si possible)
                        int indexB = Intersection._lIndexB[indexB_Index];
                        // Skips slots with no partner (negative index), slots already handled from
                        // either side, and slots whose _lvY vector is zero.
                        if ((indexB > -1) && !Intersection._lProcessed[indexB_Index] && Intersection._lvY[indexB_Index].IsZero == false)
                        {
                            // The slot is marked before any work, so a pair whose adaptation or
                            // cylinder creation fails later is never retried by a subsequent call.
                            Intersection._lProcessed[indexB_Index] = true;
                            CustomEntity cEntA = lCustomEntities[indexA];
                            CustomEntity cEntB = lCustomEntities[indexB];
                            // A non-planar partner leaves this slot marked as processed but
                            // produces nothing.
                            if (cEntB.IsPlanar == true)
                            {
                                PlanarSurface PlanarSA = cEntA.GetSurface() as PlanarSurface;
                                PlanarSurface PlanarSB = cEntB.GetSurface() as PlanarSurface;
                                // The value stored in _lNewRadius for this pair is used below as
                                // the cylinder radius and the axis offset.
                                double dUnitsSheetThickness = Intersection._lNewRadius[indexB_Index];
                                Vector3D vNormalA = Intersection._lvY[indexB_Index];
                                Segment3D curveInter1 = Intersection._lStartTrim[indexB_Index];
                                Segment3D curveInter2 = Intersection._lEndTrim[indexB_Index];
                                Segment3D segInter2 = null;
                                Segment3D segInter1 = null;
                                Vector3D vNormalB = null;
                                //On recherche la face B qui correspond à A dans les contacts
                                for (int t = 0; t < lIntersections[indexB]._lIndexB.Count; t++)
                                {
                                    if ((lIntersections[indexB]._lIndexB[t] == indexA) && (lIntersections[indexB]._lProcessed[t] == false))
                                    {
                                        vNormalB = lIntersections[indexB]._lvY[t];
                                        segInter1 = lIntersections[indexB]._lStartTrim[t];
                                        segInter2 = lIntersections[indexB]._lEndTrim[t];
                                        // Marking B's slot stops a later call for indexB from
                                        // building a second cylinder for the same pair.
                                        lIntersections[indexB]._lProcessed[t] = true;
                                        break;
                                    }
                                }
                                // Both start trims must exist; otherwise both slots remain marked
                                // as processed and no geometry changes.
                                if (curveInter1 != null && segInter1 != null)
                                {
                                    // Passed to both AdaptObject calls as false.
                                    const bool FLAG_VERIFY_ADAPTATION = false;

                                    // Correction sur PlanarSA
                                    CustomEntity cEntTmpModifyA = new CustomEntity(cEntA);
                                    // Correction sur PlanarSB
                                    CustomEntity cEntTmpModifyB = new CustomEntity(cEntB);

                                    // Unit-free nudges of 0.01: for a trim from (0,0,0) to
                                    // (10,0,0), v01 is (0.01,0,0), so the quad's first edge runs
                                    // from (-0.01,0,0) to (10.01,0,0).
                                    Vector3D v01 = new Vector3D(curveInter1.P0, curveInter1.P1);
                                    v01.Length = 0.01;
                                    // v02 moves the end-trim corners 0.01 against vNormalA, so the
                                    // quad passed to AdaptObject is not degenerate where the two
                                    // trims coincide.
                                    Vector3D v02 = -1.0 * vNormalA;
                                    v02.Length = 0.01;

                                    // On suggère PlanarSA avec extrusion sur vNormalA
                                    CustomEntity retCA = AdaptObject(curveInter1.P0 - v01, curveInter1.P1 + v01, curveInter2.P0 + v02 + v01, curveInter2.P1 + v02 - v01, cEntTmpModifyA, FLAG_VERIFY_ADAPTATION, _dTolerance, GET_MANAGED_RADIUS_NEGATIVE);
                                    // When AdaptObject returns null, face A keeps its original
                                    // entity and face B is not adapted.
                                    if (retCA != null)
                                    {
                                        retCA.Color = cEntA.Color;
                                        // A is replaced in the caller's list right away, before B
                                        // is adapted or the cylinder is built, so it stays
                                        // replaced even if a later step fails.
                                        lCustomEntities[indexA] = retCA;
                                        v01 = new Vector3D(segInter1.P0, segInter1.P1);
                                        // Same construction as for A, but from B's own trims and
                                        // vNormalB, so each face is cut along its own intersection
                                        // edges.
                                        v01.Length = DECAL_TRIMS_PER_ENTITES_SEPAREMENT ? 100 : 0.01;
                                        v02 = -1.0 * vNormalB;
                                        v02.Length = 0.01;


                                        CustomEntity retCB = AdaptObject(segInter1.P0 - v01, segInter1.P1 + v01, segInter2.P0 + v02 + v01, segInter2.P1 + v02 - v01, cEntTmpModifyB, FLAG_VERIFY_ADAPTATION, _dTolerance, GET_MANAGED_RADIUS_NEGATIVE);
                                        if (retCB != null)
                                        {
                                            retCB.Color = cEntB.Color;
                                            // B is replaced only after A was successfully
                                            // replaced.
                                            lCustomEntities[indexB] = retCB;
                                            // On calcule la jonction entre curveInter1 et segInter1 avec en azimuth vNormalA et vNormalB
                                            // On fait une moyenne pour obtenir un axe dans le plan en fonction des deux normales veritables
                                            Vector3D vCrossReality = 0.5 * (cEntTmpModifyA).PlanarPlane.AxisZ + 0.5 * (cEntTmpModifyB).PlanarPlane.AxisZ;
                                            // Example: normals (0,0,1) and (1,0,0) average to
                                            // (0.5,0,0.5), which becomes about (0.707,0,0.707)
                                            // after normalizing; normals pointing in exactly
                                            // opposite directions would average to zero.
                                            vCrossReality.Normalize();
                                            // Maps P1, P0 and P1 plus A's normal onto P1, P0 and
                                            // P1 plus the averaged direction, rotating the copy of
                                            // A about the end trim so that its normal becomes
                                            // vCrossReality.
                                            Align3D align11 = new Align3D(curveInter2.P1, curveInter2.P1,
                                                                         curveInter2.P0, curveInter2.P0,
                                                                         curveInter2.P1 + cEntTmpModifyA.PlanarPlane.AxisZ,
                                                                         curveInter2.P1 + vCrossReality);
                                            cEntTmpModifyA.TransformBy(align11);
                                            // Applies the same rotation to the copy of B about its
                                            // own end trim, so both copies share the averaged
                                            // orientation before they are joined.
                                            Align3D align22 = new Align3D(segInter2.P1, segInter2.P1,
                                                                           segInter2.P0, segInter2.P0,
                                                                           segInter2.P1 + cEntTmpModifyB.PlanarPlane.AxisZ,
                                                                           segInter2.P1 + vCrossReality);
                                            cEntTmpModifyB.TransformBy(align22);
                                            // A null join skips the cylinder for this pair,
                                            // although both faces have already been adapted in
                                            // lCustomEntities.
                                            CustomEntity retC = JoinPlanar(cEntTmpModifyA, cEntTmpModifyB, false);
                                            if (retC != null)
                                            {
                                                CylindricalSurface cylSurf = null;

                                                // With the constant set to true, this branch builds
                                                // the cylinder from the unrotated trim endpoints of
                                                // both faces.
                                                if (FLAG_MANAGES_TRIMS_A_REVERSE_A_AND_B_ORDERED_SENSE == true)
                                                {
                                                    // Faire le curveTrim
                                                    Point3D pA1 = (curveInter1.P1.Clone() as Point3D);
                                                    Point3D pA0 = (curveInter1.P0.Clone() as Point3D);
                                                    Point3D pB1 = (segInter1.P1.Clone() as Point3D);
                                                    Point3D pB0 = (segInter1.P0.Clone() as Point3D);
                                                    // Makes pB1 the B endpoint nearer to pA0. Example:
                                                    // pA0 at (0,0,0), pB0 at (0,1,0) and pB1 at (10,1,0)
                                                    // give distances of about 10.05 and 1, so the two
                                                    // are swapped.
                                                    if (pA0.DistanceTo(pB1) > pA0.DistanceTo(pB0))
                                                    {
                                                        Point3D tmpB1 = (pB1.Clone() as Point3D);
                                                        pB1 = pB0;
                                                        pB0 = tmpB1;
                                                    }
                                                    // Uses the original entities captured before
                                                    // adaptation, not the adapted ones now in the list.
                                                    bool bInteriorSurface = IsInteriorSurface(curveInter2, cEntA, cEntB);
                                                    Vector3D vOrthA;
                                                    Vector3D vOrthB;
                                                    // Computes the axis with the pair radius; the two
                                                    // orthogonal offset vectors returned here are not
                                                    // used in this branch.
                                                    Segment3D segCylinderLength = ComputeCylinderAxis(curveInter2, cEntA, cEntB, dUnitsSheetThickness, out vOrthA, out vOrthB);
                                                    cylSurf = CreateCylindricalSurface(pA1, pA0, pB1, pB0, segCylinderLength, dUnitsSheetThickness, bInteriorSurface);
                                                    // A failed cylinder skips the pair, which stays
                                                    // marked as processed.
                                                    if (cylSurf == null)
                                                        continue;
                                                }
                                                else
                                                {
                                                    Point3D pA1 = (curveInter1.P1.Clone() as Point3D);
                                                    Point3D pA0 = (curveInter1.P0.Clone() as Point3D);
                                                    Point3D pB1 = (segInter1.P1.Clone() as Point3D);
                                                    Point3D pB0 = (segInter1.P0.Clone() as Point3D);
                                                    pA1.TransformBy(align11);
                                                    pA0.TransformBy(align11);
                                                    pB1.TransformBy(align22);
                                                    pB0.TransformBy(align22);
                                                    if (pA0.DistanceTo(pB1) > pA0.DistanceTo(pB0))
                                                    {
                                                        Point3D tmpB1 = (pB1.Clone() as Point3D);
                                                        pB1 = pB0;
                                                        pB0 = tmpB1;
                                                    }
                                                    v01 = new Vector3D(pA1, pA0);
                                                    v01.Length = FLAG_MANAGES_TRIMS_A_REVERSE_A_AND_B_ORDERED_SENSE ? 0.05 : 0.05;
                                                    v02 = new Vector3D(pA0, pB1);
                                                    v02.Length = 0.05;

                                                    CustomEntity cEntSheetMonoRS = CutSurface(pA1, pA0, pB1, pB0, retC, false, false);
                                                    if (cEntSheetMonoRS == null)
                                                        continue;
                                                    Align3D align = new Align3D(pA0, curveInter1.P0,
                                                                                pA1, curveInter1.P1,
                                                                                pA0 + vCrossReality,
                                                                                curveInter1.P0 + cEntTmpModifyB.PlanarPlane.AxisZ);
                                                    cEntSheetMonoRS.TransformBy(align);
                                                    bool bInteriorSurface = IsInteriorSurface(curveInter2, cEntA, cEntB);
                                                    Vector3D vOrthA;
                                                    Vector3D vOrthB;
                                                    Segment3D segCylinderAxis = ComputeCylinderAxis(curveInter2, cEntA, cEntB, dUnitsSheetThickness, out vOrthA, out vOrthB);

                                                    Segment3D curveTrim = new Segment3D(curveInter1.P0, curveInter1.P1);

                                                    double dAngle = CustomLib3D.AngleBetween(PlanarSA.Plane.AxisZ, PlanarSB.Plane.AxisZ);
                                                    double dCorrName = MathUtils.GetRadComplementary(dAngle) * dUnitsSheetThickness / (2 * vOrthA.Length);
                                                    cylSurf = CreateCylindricalSurface(cEntSheetMonoRS, dUnitsSheetThickness, curveTrim, segCylinderAxis, dCorrName, retCA.Normal(0, 0), bInteriorSurface);
                                                    if (cylSurf == null)
                                                        continue;
                                                }
                                                // The cylinder takes face A's colour.
                                                cylSurf.ColorMethod = colorMethodType.byLayer;
                                                cylSurf.Color = cEntA.Color;
                                                // Reverses the cylinder's U direction before it is
                                                // stored.
                                                cylSurf.ReverseU();
                                                // Tags the cylinder with its source pair, for
                                                // example "3;7" for faces 3 and 7.
                                                cylSurf.EntityData = indexA.ToString() + ";" + indexB;
                                                // Wraps the cylinder in a CustomEntity with fixed
                                                // boolean flags.
                                                lResult.Add(new CustomEntity(cylSurf, false, false, true, true));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Empty whenever no pair produced a cylinder, even if faces were adapted in
            // lCustomEntities.
            return lResult;
        }
        /// <summary>
        /// Copies the specified reference surf.
        /// </summary>
        /// <param name="refSurf">The reference surf.</param>
        /// <returns>PlanarSurface.</returns>
        private static PlanarSurface Copy(PlanarSurface refSurf)
        {
            // Returns null if the source surface, its plane or its control points are missing.
            PlanarSurface planarSurface = null;
            if (refSurf != null && refSurf.Plane != null && refSurf.ControlPoints != null){
                Plane plane;
                // A plane whose normal is shorter than _dTolerance is treated as unusable and
                // rebuilt from the corner control point [0,0] and the directions toward [0,1] and
                // [1,0].
                if (refSurf.Plane.AxisZ.Length > _dTolerance)
                    plane = refSurf.Plane;
                else
                    plane = new Plane(Copy(refSurf.ControlPoints[0, 0]),
                                      new Vector3D(Copy(refSurf.ControlPoints[0, 0]), Copy(refSurf.ControlPoints[0, 1])),
                                      new Vector3D(Copy(refSurf.ControlPoints[0, 0]), Copy(refSurf.ControlPoints[1, 0])));
                // Reuses the source's degrees, knot vectors and control points; only the plane may
                // differ.
                planarSurface = new PlanarSurface(refSurf.DegreeU, refSurf.KnotVectorU, refSurf.DegreeV, refSurf.KnotVectorV, refSurf.ControlPoints, plane);
            }
            return planarSurface;
        }

        /// <summary>
        /// Copies the specified point.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns>Point3D.</returns>
        private static Point3D Copy(Point4D point)
        {
            // The X, Y and Z coordinates are taken as they are; the W component is dropped. A null
            // point gives null.
            Point3D p = null;
            if (point != null)
                p = new Point3D(point.X, point.Y, point.Z);
            return p;
        }

        /// <summary>
        /// Checks the radius.
        /// </summary>
        /// <param name="dRadius">The d radius.</param>
        /// <param name="cEntA">The c ent a.</param>
        /// <param name="cEntB">The c ent b.</param>
        /// <returns><c>true</c> if XXXX, <c>false</c> otherwise.</returns>
        private static bool CheckRadius(double dRadius, CustomEntity cEntA, CustomEntity cEntB)
        {
            // Returns false when either entity or either bounding box is missing.
            bool retVal = false;
            if (cEntA != null && cEntA.BoundingBox != null && cEntB != null && cEntB.BoundingBox != null)
            {
                // Verifier que le rayon est admissible (cad contenu dans les deux)
                List<double> lDimsA = new List<double>() { cEntA.BoundingBox._dBoxSizeX, cEntA.BoundingBox._dBoxSizeY, cEntA.BoundingBox._dBoxSizeZ };
                // After sorting, index 1 holds the median box size; for a flat face with one
                // near-zero extent, this is its smaller in-plane size.
                lDimsA.Sort();
                List<double> lDimsB = new List<double>() { cEntB.BoundingBox._dBoxSizeX, cEntB.BoundingBox._dBoxSizeY, cEntB.BoundingBox._dBoxSizeZ };
                lDimsB.Sort();

                double dAngle = CustomLib3D.AngleBetween(cEntA.PlanarPlane.AxisZ, cEntB.PlanarPlane.AxisZ);
                // Angle times radius is the bend arc length when the angle is in radians. Example:
                // pi/2 and radius 2 give about 3.14, so both median sizes must exceed 3.14.
                double dMaxRadius = dAngle * dRadius;
                retVal = lDimsA[1] > dMaxRadius && lDimsB[1] > dMaxRadius;
            }
            return retVal;
        }

        /// <summary>
        /// Determines whether [is interior surface] [the specified curve inter1].
        /// </summary>
        /// <param name="curveInter1">The curve inter1.</param>
        /// <param name="cEntA">The c ent a.</param>
        /// <param name="cEntB">The c ent b.</param>
        /// <returns><c>true</c> if [is interior surface] [the specified curve inter1]; otherwise, <c>false</c>.</returns>
        static bool IsInteriorSurface(Segment3D curveInter1, CustomEntity cEntA, CustomEntity cEntB)
        {
            // Defaults to true whenever the planes are missing or the axis cannot be computed.
            bool bResult = true;

            if (cEntA != null && cEntB != null && cEntA.PlanarPlane != null && cEntB.PlanarPlane != null)
            {
                Vector3D vOrthA;
                Vector3D vOrthB;
                // Calcul de l'axe du cylindre initial theorique pour evaluer si on est sur face interieure
                Segment3D segCylinderAxis = ComputeCylinderAxis(curveInter1, cEntA, cEntB, 1, out vOrthA, out vOrthB);
                if (segCylinderAxis != null)
                {
                    // Drops the axis start point onto A's plane, giving the foot of the
                    // perpendicular from the axis to the face.
                    Point2D pProj = cEntA.PlanarPlane.Project(segCylinderAxis.P0);
                    Point3D pProj3D = cEntA.PlanarPlane.PointAt(pProj) as Point3D;
                    Vector3D vAxisCylToInter = new Vector3D(pProj3D, segCylinderAxis.P0);
                    vAxisCylToInter.Normalize();
                    // True when the direction from the face to the axis matches A's normal within
                    // _dTolerance, that is, when the axis lies on the side A's normal points to.
                    bResult = DistanceTo(vAxisCylToInter, cEntA.PlanarPlane.AxisZ) < _dTolerance;
                }
            }
            return bResult;
        }

        /// <summary>
        /// Compute the cylinder reduced axis.
        /// </summary>
        /// <param name="segInter">Initial axis (should be the intersection trim)</param>
        /// <param name="cEntA">One of the entities where the cylinder will be joined</param>
        /// <param name="cEntB">The other entitiy where the cylinder will be joined</param>
        /// <param name="dRadius">The radius of the cylinder</param>
        /// <param name="vOrthA">Tha z vector that indicates the space between the intersection trim and the external trim (i.e. the original vertex (not taking into account the radius) for cEntA </param>
        /// <param name="vOrthB">Tha z vector that indicates the space between the intersection trim and the external trim (i.e. the original vertex (not taking into account the radius) for cEntB </param>
        /// <returns>The new segment3D of the upper curve of the cylinder (i.e. the new curve of the new cylinder axis)</returns>
        public static Segment3D ComputeCylinderAxis(Segment3D segInter, CustomEntity cEntA, CustomEntity cEntB, double dRadius,
                                                     out Vector3D vOrthA, out Vector3D vOrthB)
        {
            // The out vectors stay null whenever the entities, planes or barycenters are missing,
            // and the axis stays null unless both end intersections are found.
            vOrthA = null;
            vOrthB = null;
            Segment3D segCylinderAxis = null;
            if (cEntA != null && cEntB != null && cEntA.PlanarPlane != null && cEntB.PlanarPlane != null)
            {
                double dAngle = CustomLib3D.AngleBetween(cEntA.PlanarPlane.AxisZ, cEntB.PlanarPlane.AxisZ);
                Point3D pProjA = CustomLib2D.GetBaryCenter(cEntA.ExtEdges);
                // The tangent distance of a fillet of radius r is r times tan(half the angle).
                // Example: a 90 degree angle with r = 2 gives 2; an angle of 0 gives 0.
                double dCosOffset = dAngle != 0 ? dRadius * Math.Tan(0.5 * dAngle) : 0;
                if (pProjA != null)
                {
                    // Points from the barycenter's foot on segInter toward the barycenter of A's
                    // outer edges, so the offset moves into face A.
                    vOrthA = new Vector3D(pProjA.ProjectTo(segInter), pProjA);
                    vOrthA.Length = dCosOffset;
                }
                Point3D pProjB = CustomLib2D.GetBaryCenter(cEntB.ExtEdges);
                if (pProjB != null)
                {
                    vOrthB = new Vector3D(pProjB.ProjectTo(segInter), pProjB);
                    vOrthB.Length = dCosOffset;
                }

                // Intersection lignes à 2*dRadius
                if (vOrthA != null && vOrthB != null)
                {
                    // Clones the normals so that resizing them does not change the entities'
                    // planes.
                    Vector3D vRaxisA = cEntA.PlanarPlane.AxisZ.Clone() as Vector3D;
                    Vector3D vRaxisB = cEntB.PlanarPlane.AxisZ.Clone() as Vector3D;
                    vRaxisA.Length = 2 * dRadius;
                    vRaxisB.Length = 2 * dRadius;
                    // Each line runs through the offset point along its face's normal and reaches
                    // 2r to either side, so the fillet centre at distance r from both faces falls
                    // within both lines.
                    Line Legne1D = new Line(segInter.P0 + vOrthA - vRaxisA, segInter.P0 + vOrthA + vRaxisA);
                    Line Legne2D = new Line(segInter.P0 + vOrthB - vRaxisB, segInter.P0 + vOrthB + vRaxisB);
                    // Example: faces z=0 and x=0 meeting along the y axis with r = 2 give offset
                    // points (2,0,0) and (0,0,2); the lines intersect at (2,0,2), which is 2 from
                    // each face.
                    Point3D[] inters1 = CustomLib2D.Intersection(Legne1D, Legne2D, _dTolerance);

                    // Repeats the construction at the other end of the trim, giving the second end
                    // of the axis.
                    Line Legne1F = new Line(segInter.P1 + vOrthA - vRaxisA, segInter.P1 + vOrthA + vRaxisA);
                    Line Legne2F = new Line(segInter.P1 + vOrthB - vRaxisB, segInter.P1 + vOrthB + vRaxisB);
                    Point3D[] inters2 = CustomLib2D.Intersection(Legne1F, Legne2F, _dTolerance);

                    // Both ends must intersect; the first point returned at each end defines the
                    // axis segment.
                    if (inters1 != null && inters1.Count() > 0 && inters2 != null && inters2.Count() > 0)
                        segCylinderAxis = new Segment3D(inters1[0], inters2[0]);
                }
            }
            return segCylinderAxis;
        }
        /// <summary>
        /// Creates the planar surface. Results are undefined
        /// </summary>
        /// <param name="lContours">The l contours.</param>
        /// <param name="currentPlane">The current plane.</param>
        /// <returns>PlanarSurface.</returns>
        public static PlanarSurface CreatePlanarSurface(List<ICurve> lContours, Plane currentPlane = null)
        {
            // Returns null for a null or empty list, or when the first contour is a point.
            PlanarSurface pS = null;

            bool bFlagRegion = lContours != null && lContours.Count > 0 && !lContours[0].IsPoint;
            if (bFlagRegion)
            {
                Region region;
                // Without a plane, the Region works out its own plane from the contours; otherwise
                // it uses the given plane.
                if (currentPlane == null)
                    region = new Region(lContours);
                else
                    region = new Region(lContours, currentPlane, false);

                if (region != null)
                {
                    // A NullReferenceException raised during conversion is swallowed and gives a
                    // null result.
                    try
                    {
                        EyeShotSurface surfRes = region.ConvertToSurface();
                        // The surface is kept only when its runtime type name is exactly
                        // PlanarSurface; any other surface type gives null.
                        if (surfRes != null && surfRes.GetType().Name == "PlanarSurface")
                        {
                            pS = surfRes as PlanarSurface;
                        }
                    }
                    catch (NullReferenceException)
                    {
                    }
                }
            }
            return pS;
        }
        /// <summary>
        /// Creates the planar surface. Results are undefined
        /// </summary>
        /// <param name="contour">The contour.</param>
        /// <param name="currentPlane">The current plane.</param>
        /// <returns>PlanarSurface.</returns>
        public static PlanarSurface CreatePlanarSurface(ICurve contour, Plane currentPlane = null)
        {
            // Returns null for a null contour, for an empty CompositeCurve, or when the conversion
            // is not planar.
            PlanarSurface pS = null;
            Region region = null;
            if (contour != null)
            {
                // An empty composite curve is rejected before a Region is built from it.
                if (contour.GetType().Name == "CompositeCurve")
                {
                    CompositeCurve ccTest = contour as CompositeCurve;
                    if (ccTest.CurveList.Count == 0)
                        return null;
                }
                if (currentPlane == null)
                    region = new Region(contour);
                else
                    region = new Region(contour, currentPlane, false);

                if (region != null && region.ContourList != null && region.ContourList.Count > 0 && region.ContourList[0] != null)
                {
                    // A first contour no longer than _dTolerance is treated as degenerate and
                    // yields null.
                    double dLength = region.ContourList[0].Length();
                    if (dLength > _dTolerance)
                    {
                        EyeShotSurface surfRes = region.ConvertToSurface();
                        // Only a conversion whose runtime type name is exactly PlanarSurface is
                        // accepted.
                        if (surfRes != null && surfRes.GetType().Name == "PlanarSurface")
                        {
                            pS = region.ConvertToSurface() as PlanarSurface;
                        }
                    }
                }
            }
            return pS;
        }

        /// <summary>
        /// Creates the planar surface.
        /// </summary>
        /// <param name="pStart">The p start.</param>
        /// <param name="vX">The v x.</param>
        /// <param name="vY">The v y.</param>
        /// <returns>PlanarSurface.</returns>
        public static PlanarSurface CreatePlanarSurface(Point3D pStart, Vector3D vX, Vector3D vY)
        {
            // The four lines form a closed parallelogram. Example: pStart (0,0,0), vX (2,0,0) and
            // vY (0,3,0) give corners (0,0,0), (2,0,0), (2,3,0) and (0,3,0).
            Line lineX = new Line(pStart, pStart + vX);
            Line lineY = new Line(lineX.EndPoint, lineX.EndPoint + vY);
            Line lineMX = new Line(lineY.EndPoint, lineY.EndPoint - vX);
            Line lineMY = new Line(lineMX.EndPoint, pStart);

            List<ICurve> lContours = new List<ICurve>(){lineX,lineY,lineMX,lineMY};
            // The plane normal is the cross product of vX and vY, (0,0,6) in the example above, so
            // the region's orientation follows the order of vX and vY.
            Plane currentPlane = new Plane(pStart,Vector3D.Cross(vX, vY));
            return CustomLib3D.CreatePlanarSurface(lContours, currentPlane);
        }
    }
}
