/*
 * Turns Eyeshot Brep solids into CustomEntity surfaces and rebuilds the boundary contours of
 * curved faces so they can be unfolded. ConvertToSurfaces routes to ConvertToSurfacesSub2, which
 * tessellates the whole solid into surfaces. ConvertToSurfacesSub1 instead walks each face through
 * ConvertFaceToSurface, which clones and orients the edge curves and splits them into one outer
 * contour and interior contours. DispatchInteriorExteriorEdgesForNonPlanarSurface pools the
 * contours of several curved surfaces and, for cylinders, joins two base contours into one closed
 * outline through DispatchInteriorExteriorEdgesForNonPlanarSurfaceSub. Smaller helpers project
 * contours onto planes, measure how far they leave a plane, and compare vectors and planes using
 * the shared _dTolerance value of the partial class.
 */
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using Point = System.Drawing.Point;
using System.Linq;

namespace UnfoldFileFormat
{
    public static partial class CustomLib3D
    {
        #region Edge manipulation

        /// <summary>
        /// Collects all outer edge curves of the given surfaces, re-extracts one outer contour plus
        /// interior contours from them, then tries to rebuild a cylinder as one closed outline.
        /// Returns 0 when the list has at least one entry. For a null or empty list it returns -1,
        /// with extEdges null and intEdges empty. The first surface alone decides whether the
        /// cylinder treatment applies, so a mixed list is handled according to that first surface's
        /// kind.
        /// </summary>
        public static int DispatchInteriorExteriorEdgesForNonPlanarSurface(List<CustomEntity> lSurfaces, out CompositeCurve extEdges, out List<CompositeCurve> intEdges, out bool bIsCylinder, double dWeld, out CylindricalSurface newFulllCylinder)
        {
            int resultFlag = -1;
            extEdges = null;
            intEdges = new List<CompositeCurve>();
            bIsCylinder = false;
            // The tolerance comes from the user settings rather than the shared _dTolerance, so
            // the closing tolerances passed further down scale with the user value.
            double dTolerance = UnfoldSettings.UserMode._dTolerance;
            newFulllCylinder = null;

            if (lSurfaces != null && lSurfaces.Count > 0)
            {
                CustomEntity customEntity1 = lSurfaces[0];

                List<ICurve> lAllCurves = new List<ICurve>();
                // Entities without outer edges are skipped entirely, so their interior contours
                // are not carried over either.
                foreach (CustomEntity customEntity in lSurfaces)
                {
                    if (customEntity != null && customEntity.ExtEdges != null)
                    {
                        lAllCurves.AddRange(customEntity.ExtEdges.CurveList as List<ICurve>);
                        intEdges.AddRange(customEntity.IntLCCEdges);
                    }
                }

                List<CompositeCurve> lIntEdges;
                // All outer curves are pooled before extraction, so adjacent patches of one
                // surface can be chained into a single outer contour. Any contours beyond the
                // outer one are appended after the entities' own interior edges.
                CustomLib2D.ExtractLoops3D(lAllCurves, out extEdges, out lIntEdges, true, false, true, true, false, true);
                intEdges.AddRange(lIntEdges);
                resultFlag = 0;

                // Correct the normal for full cylinders, by taking into account all the contours (some cylinders do not have 2 plans but 3.. with 2 tangent plans)
                {
                    // Runs only when the first surface is cylindrical and at least one interior
                    // contour exists. A cylinder that already came out as a single outer contour
                    // is left as it is.
                    if (customEntity1.IsCylindrical && extEdges != null && intEdges.Count > 0)
                    {
                        List<CompositeCurve> lAllContours = new List<CompositeCurve>() { extEdges };
                        lAllContours.AddRange(intEdges);
                        bool bFull = false;
                        List<ICurve> curvesForFinalCurve = new List<ICurve>();
                        List<CompositeCurve> lAbnormalOpenCurves = new List<CompositeCurve>();
                        List<ICurve> curvesAbnormalOpenCurves = new List<ICurve>();

                        List<int> lTreatedIntCurves = new List<int>();
                        // Two closed contours are taken as the two rims of a full cylinder without
                        // any geometric check. With any other count, contours must be paired by
                        // AreBaseContours against the axis.
                        if (lAllContours.Count == 2 && CustomLib2D.IsClosedCurve(lAllContours[0]) && CustomLib2D.IsClosedCurve(lAllContours[1]))
                        {
                            bFull = true;
                            curvesForFinalCurve.AddRange(lAllContours[0].CurveList);
                            curvesForFinalCurve.AddRange(lAllContours[1].CurveList);
                        }
                        else
                        {
                            // Pairs each untreated contour with the first later untreated one that
                            // AreBaseContours accepts, and marks both indices so neither is paired
                            // again. For example, with contours 0, 1 and 2 where only 0 and 2
                            // match, 0 and 2 are joined and 1 is handled as unpaired when the
                            // outer loop reaches it.
                            for (int i = 0; i < lAllContours.Count; i++)
                            {
                                if (!lTreatedIntCurves.Contains(i))
                                {
                                    bool bFound = false;

                                    for (int j = i + 1; j < lAllContours.Count; j++)
                                    {
                                        if (!lTreatedIntCurves.Contains(j))
                                        {
                                            // The axis segment runs from Center+Axis to
                                            // Center-Axis, so its length is twice the length of
                                            // the Axis vector. It is rebuilt for every candidate
                                            // pair but does not depend on the loop variables.
                                            Segment3D lineCyl = new Segment3D(customEntity1.Center + customEntity1.Axis, customEntity1.Center - customEntity1.Axis);
                                            Segment3D frontierSegment;
                                            if (AreBaseContours(lAllContours[i], lAllContours[j], lineCyl, out frontierSegment))
                                            {
                                                curvesForFinalCurve.AddRange(lAllContours[i].CurveList);
                                                curvesForFinalCurve.AddRange(lAllContours[j].CurveList);
                                                bFull = true;
                                                bFound = true;
                                                lTreatedIntCurves.Add(i);
                                                lTreatedIntCurves.Add(j);
                                                break;
                                            }
                                        }
                                    }

                                    // An unpaired open contour has its curves merged into the new
                                    // outline. An unpaired closed contour is kept apart and
                                    // becomes an interior contour if a full cylinder is found.
                                    if (!bFound)
                                    {
                                        if (!CustomLib2D.IsClosedCurve(lAllContours[i]))
                                        {
                                            curvesAbnormalOpenCurves.AddRange(lAllContours[i].CurveList);
                                        }
                                        else
                                        {
                                            lAbnormalOpenCurves.Add(lAllContours[i]);
                                        }
                                        lTreatedIntCurves.Add(i);
                                    }
                                }
                            }
                        }

                        // When no pair was found, extEdges and intEdges keep the values produced
                        // by the extraction above.
                        if (bFull)
                        {
                            // Creation of the new complete curve
                            bIsCylinder = true;
                            curvesForFinalCurve.AddRange(curvesAbnormalOpenCurves);
                            // The new outline is one composite holding both rims plus the leftover
                            // open curves. It is not yet a single connected loop; the further
                            // correction below tries to produce one.
                            extEdges = CustomLib2D.CreateCompositeCurve(curvesForFinalCurve);

                            // Reset the curves with abnormal open curves...
                            intEdges = lAbnormalOpenCurves;
                        }

                        resultFlag = 0;
                    }

                    // Specific treatment for full cylinder and cone
                    {
                        Segment3D lineCyl = null;
                        if (customEntity1.IsCylindrical || customEntity1.IsConical)
                        {
                            // This axis segment points from Center-Axis to Center+Axis, the
                            // reverse of the one used for pairing above.
                            lineCyl = new Segment3D(customEntity1.Center - customEntity1.Axis, customEntity1.Center + customEntity1.Axis);
                        }

                        // Further correction
                        {
                            // Further correction for closing the cylindrical surface when no "full" cylinder but 
                            // at least one closing edge curve...
                            {
                                // Runs only for a rebuilt cylinder with a non-zero weld value.
                                // When dWeld is 0.0, the combined outline from above is returned
                                // untouched.
                                if (bIsCylinder && dWeld != 0.0 && lineCyl != null) //no weld <=> old unfold
                                {
                                    List<CompositeCurve> foundNewCC;
                                    bool bFullCylinder;
                                    // First tries a closing tolerance of five times the user
                                    // tolerance, and falls back to ten times only when nothing
                                    // closes. With a tolerance of 0.01 that means 0.05 first, then
                                    // 0.1.
                                    DispatchInteriorExteriorEdgesForNonPlanarSurfaceSub(extEdges, out foundNewCC, out bFullCylinder, lineCyl, dWeld, 5.0 * dTolerance);
                                    if (foundNewCC.Count == 0)
                                    {
                                        DispatchInteriorExteriorEdgesForNonPlanarSurfaceSub(extEdges, out foundNewCC, out bFullCylinder, lineCyl, dWeld, 10.0 * dTolerance);
                                    }

                                    // The result replaces extEdges only when exactly one contour
                                    // came back. Zero or several contours leave the combined
                                    // outline from above in place.
                                    if (foundNewCC.Count == 1)
                                    {
                                        extEdges = foundNewCC[0];
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return resultFlag;
        }

        /// <summary>
        /// Splits a combined cylinder outline into closed contours and, when exactly two base
        /// contours result, merges them into one with CustomLib2D.CreateOneContourForCylinderOrCone
        /// using the frontier segment and the weld value. The first pass sorts out self-closed
        /// curves and twin seam curves. The second pass chains the remaining open curves end to
        /// start, and the last step checks the chains against the axis. bFullCylinder reports
        /// whether that merge produced a contour.
        /// </summary>
        public static int DispatchInteriorExteriorEdgesForNonPlanarSurfaceSub(ICurve refCurve, out List<CompositeCurve> lNewCC, out bool bFullCylinder,
            Segment3D segCylAxis, double dWeld, double dClosingTolerance)
        {
            bFullCylinder = false;
            int resultFlag = -1;
            lNewCC = new List<CompositeCurve>();
            double dTolerance = UnfoldSettings.UserMode._dTolerance;

            // The type is checked by name, so a single non-composite curve comes back wrapped in
            // its own composite with no further processing.
            if (refCurve.GetType().Name != "CompositeCurve")
            {
                lNewCC.Add(CustomLib2D.CreateCompositeCurve(new List<ICurve>() { refCurve }));
            }
            else
            {
                CompositeCurve refCC = refCurve as CompositeCurve;

                List<CompositeCurve> lFoundNewCC = new List<CompositeCurve>();
                List<ICurve> lCurvesToDispatch = new List<ICurve>();

                List<int> lTreatedIndicesCurves = new List<int>();
                for (int i = 0; i < refCC.CurveList.Count; i++)
                {
                    if (!lTreatedIndicesCurves.Contains(i))
                    {
                        // Simple closed curves do not necessitate dispatch...
                        if (refCC.CurveList[i].StartPoint.DistanceTo(refCC.CurveList[i].EndPoint) < dClosingTolerance)
                        {
                            if (refCC.CurveList[i].Length() > dClosingTolerance) // Line of zero length
                            {
                                lFoundNewCC.Add(CustomLib2D.CreateCompositeCurve(refCC.CurveList[i]));
                            }
                        }
                        else if (refCC.CurveList[i].GetType().Name == "Line")
                        {
                            // Search for the line anti parallel
                            bool bFoundLines = false;
                            // Looks for a later line with the same end points, in either
                            // direction, which marks a seam traversed twice. When one is found,
                            // neither line is queued, so the seam disappears from the rebuilt
                            // contours.
                            for (int j = i + 1; j < refCC.CurveList.Count; j++)
                            {
                                if (!lTreatedIndicesCurves.Contains(j) && refCC.CurveList[j].GetType().Name == "Line")
                                {
                                    if ((refCC.CurveList[i].StartPoint.DistanceTo(refCC.CurveList[j].EndPoint) < dClosingTolerance
                                        && refCC.CurveList[i].EndPoint.DistanceTo(refCC.CurveList[j].StartPoint) < dClosingTolerance)
                                        || (refCC.CurveList[i].StartPoint.DistanceTo(refCC.CurveList[j].StartPoint) < dClosingTolerance
                                        && refCC.CurveList[i].EndPoint.DistanceTo(refCC.CurveList[j].EndPoint) < dClosingTolerance))
                                    {
                                        lTreatedIndicesCurves.Add(j);
                                        bFoundLines = true;
                                        // Do not use both lines => the resulting composite curve may lead to a wrong geometry (big but wrong triangulation, with no specific error)... 
                                        break;
                                    }
                                }
                            }
                            if (!bFoundLines)
                            {
                                lCurvesToDispatch.Add(refCC.CurveList[i]);
                            }
                        }
                        else if (refCC.CurveList[i].GetType().Name == "Arc")
                        {
                            // Arcs are matched the same way, except that a reversed twin must also
                            // share its midpoint, so two arcs with common ends that bulge to
                            // different sides are not taken as a seam. A twin running in the same
                            // direction needs no midpoint check.
                            bool bFoundArc = false;
                            Arc refArc = refCC.CurveList[i] as Arc;

                            for (int j = i + 1; j < refCC.CurveList.Count; j++)
                            {
                                if (refCC.CurveList[j].GetType().Name == "Arc" && !lTreatedIndicesCurves.Contains(j))
                                {
                                    Arc currArc = refCC.CurveList[j] as Arc;

                                    if ((refArc.MidPoint.DistanceTo(currArc.MidPoint) < dClosingTolerance
                                        && refCC.CurveList[i].StartPoint.DistanceTo(refCC.CurveList[j].EndPoint) < dClosingTolerance
                                        && refCC.CurveList[i].EndPoint.DistanceTo(refCC.CurveList[j].StartPoint) < dClosingTolerance)
                                        || (refCC.CurveList[i].StartPoint.DistanceTo(refCC.CurveList[j].StartPoint) < dClosingTolerance
                                        && refCC.CurveList[i].EndPoint.DistanceTo(refCC.CurveList[j].EndPoint) < dClosingTolerance))
                                    {
                                        // It is really extremely border for now...
                                        // It is better not to take into account the "zero tickness cylinder"
                                        // because the resting cylinder can be juged as full cylinder, and then added to the others cylinders...
                                        lTreatedIndicesCurves.Add(j);
                                        bFoundArc = true;
                                        // Do not use both arcs => the resulting composite curve may lead to a wrong geometry (big but wrong triangulation, with no specific error)... 
                                        break;
                                    }
                                }
                            }

                            if (!bFoundArc)
                            {
                                lCurvesToDispatch.Add(refCC.CurveList[i]);
                            }
                        }
                        else
                        {
                            // Every other curve type, such as a spline, is queued for chaining
                            // without a twin search.
                            lCurvesToDispatch.Add(refCC.CurveList[i]);
                        }

                        lTreatedIndicesCurves.Add(i);
                    }
                }

                // The treated list is reused for the second pass and now holds indices into
                // lCurvesToDispatch rather than into the composite.
                lTreatedIndicesCurves.Clear();
                // Here lets dispatch all the non closed curves here...
                for (int i = 0; i < lCurvesToDispatch.Count; i++)
                {
                    if (!lTreatedIndicesCurves.Contains(i))
                    {
                        // Each chain starts from the next untreated queued curve and grows by
                        // appending the first later untreated curve whose start or end meets the
                        // chain's current end within the closing tolerance. The scan restarts
                        // after every append and stops when a full scan finds nothing.
                        List<ICurve> newAddedCurves = new List<ICurve>()
                        {
                            lCurvesToDispatch[i]
                        };

                        bool bFound = true;
                        while (bFound)
                        {
                            bFound = false;

                            for (int j = i + 1; j < lCurvesToDispatch.Count; j++)
                            {
                                if (lCurvesToDispatch[j].StartPoint.DistanceTo(newAddedCurves.Last().EndPoint) < dClosingTolerance
                                    && !lTreatedIndicesCurves.Contains(j))
                                {
                                    // A line that meets the chain within the closing tolerance but
                                    // farther than the user tolerance is rebuilt to start exactly
                                    // at the chain end, keeping its direction and length. For
                                    // example, with tolerance 0.01 and closing tolerance 0.05, a
                                    // chain ending at (10,0,0) and a line from (10,0.03,0) to
                                    // (10,5,0) give a new line from (10,0,0) to (10,4.97,0).
                                    if (lCurvesToDispatch[j].StartPoint.DistanceTo(newAddedCurves.Last().EndPoint) > dTolerance
                                        && lCurvesToDispatch[j].GetType().Name == "Line")
                                    {
                                        Vector3D vectextend = new Vector3D(lCurvesToDispatch[j].StartPoint, lCurvesToDispatch[j].EndPoint);
                                        lCurvesToDispatch[j] = new Line(newAddedCurves.Last().EndPoint, newAddedCurves.Last().EndPoint + vectextend);
                                    }

                                    newAddedCurves.Add(lCurvesToDispatch[j]);
                                    lTreatedIndicesCurves.Add(j);
                                    bFound = true;
                                    break;
                                }
                                else if (lCurvesToDispatch[j].EndPoint.DistanceTo(newAddedCurves.Last().EndPoint) < dClosingTolerance
                                    && !lTreatedIndicesCurves.Contains(j))
                                {
                                    // A curve met by its end is turned around. A line with a gap
                                    // is rebuilt reversed, starting at the chain end; any other
                                    // curve, including a line with no real gap, is reversed in
                                    // place.
                                    if (lCurvesToDispatch[j].EndPoint.DistanceTo(newAddedCurves.Last().EndPoint) > dTolerance
                                        && lCurvesToDispatch[j].GetType().Name == "Line")
                                    {
                                        Vector3D vectextend = new Vector3D(lCurvesToDispatch[j].EndPoint, lCurvesToDispatch[j].StartPoint);
                                        lCurvesToDispatch[j] = new Line(newAddedCurves.Last().EndPoint, newAddedCurves.Last().EndPoint + vectextend);
                                    }
                                    else
                                    {
                                        lCurvesToDispatch[j].Reverse();
                                    }

                                    newAddedCurves.Add(lCurvesToDispatch[j]);
                                    lTreatedIndicesCurves.Add(j);
                                    bFound = true;
                                    break;
                                }
                            }
                        }

                        // Add only if the result is closed!
                        if (newAddedCurves.Count > 1 && newAddedCurves.Last().EndPoint.DistanceTo(newAddedCurves.First().StartPoint) < dClosingTolerance)
                        {
                            lFoundNewCC.Add(CustomLib2D.CreateCompositeCurve(newAddedCurves));
                        }

                        lTreatedIndicesCurves.Add(i);
                    }
                }

                // Only exactly two closed contours can be merged; any other count is returned as
                // found.
                if (lFoundNewCC.Count == 2 && segCylAxis != null)
                {
                    Segment3D frontierSegment;

                    if (AreBaseContours(lFoundNewCC[0], lFoundNewCC[1], segCylAxis, out frontierSegment))
                    {
                        CompositeCurve newCCCyl = CustomLib2D.CreateOneContourForCylinderOrCone(lFoundNewCC[0], lFoundNewCC[1], frontierSegment, dWeld, null);
                        // If the merge returns null, nothing is added, so the caller sees zero
                        // contours and may retry with the looser tolerance.
                        if (newCCCyl != null)
                        {
                            lNewCC.Add(newCCCyl);
                            bFullCylinder = true;
                        }
                    }
                    else
                    {
                        lNewCC.AddRange(lFoundNewCC);
                    }
                }
                else
                {
                    lNewCC.AddRange(lFoundNewCC);
                }
            }

            return resultFlag;
        }
        #endregion

        /// <summary>
        /// Projects every curve of a composite onto a plane by projecting the vertices of its
        /// tessellation and rebuilding a curve from them, then joins the results into a new
        /// composite. Returns null when either argument is null.
        /// </summary>
        public static CompositeCurve Project(CompositeCurve inputCC, Plane planeRef)
        {
            CompositeCurve resultCC = null;
            if (inputCC != null && planeRef != null)
            {
                List<ICurve> lInputCurve = inputCC.CurveList;
                List<ICurve> lResultingCurves = new List<ICurve>();

                foreach (ICurve inputCurve in lInputCurve)
                {
                    Entity inputEntity = inputCurve as Entity;
                    // Curves without tessellation are first regenerated with the shared tolerance
                    // so that their vertices exist; this regenerates the input entity itself.
                    if (inputEntity.Vertices == null)
                    {
                        inputEntity.Regen(_dTolerance);
                    }
                    List<Point3D> lVertices = new List<Point3D>();
                    lVertices.AddRange(inputEntity.Vertices.ToList<Point3D>());
                    List<Point3D> lProjVertices = new List<Point3D>();
                    foreach (Point3D ptInput in lVertices)
                    {
                        // Project yields plane coordinates and PointAt maps them back to 3D, so
                        // each point drops perpendicularly onto the plane.
                        Point2D projPoint = planeRef.Project(ptInput);
                        lProjVertices.Add(planeRef.PointAt(projPoint));
                    }

                    ICurve projectedCurve;
                    // A curve tessellated to exactly two vertices becomes a line. Otherwise an arc
                    // is fitted to the projected points; if that fails, as when a tilted circle
                    // projects to an ellipse, a degree-3 curve is built from the points.
                    if (lProjVertices.Count == 2)
                    {
                        projectedCurve = new Line(lProjVertices[0], lProjVertices[1]);
                    }
                    else
                    {
                        projectedCurve = CustomLib2D.ConvertToArc(lProjVertices, _dTolerance);
                        if (projectedCurve == null) // The curve may be a sort of ellipice...
                        {
                            projectedCurve = new Curve(3, lProjVertices);
                        }

                    }

                    if (projectedCurve != null)
                    {
                        lResultingCurves.Add(projectedCurve);
                    }
                }

                resultCC = CustomLib2D.CreateCompositeCurve(lResultingCurves);
            }

            return resultCC;
        }

        /// <summary>
        /// Reports whether a composite leaves a plane by more than dBias. Each tessellation vertex
        /// is projected onto the plane, its distance to that foot point is compared with dBias, and
        /// the scan stops at the first vertex over the limit. For example, with the plane z=0 and
        /// dBias 0.1, a vertex at (1,2,0.3) is 0.3 away and yields true. Null arguments or an empty
        /// composite give false.
        /// </summary>
        public static bool CheckBias(CompositeCurve inputCC, Plane planeRef, double dBias)
        {
            bool bResult = false;
            if (inputCC != null && planeRef != null)
            {
                List<ICurve> lInputCurve = inputCC.CurveList;

                foreach (ICurve inputCurve in lInputCurve)
                {
                    Entity inputEntity = inputCurve as Entity;
                    if (inputEntity.Vertices == null)
                    {
                        inputEntity.Regen(_dTolerance);
                    }
                    List<Point3D> lVertices = new List<Point3D>();
                    lVertices.AddRange(inputEntity.Vertices.ToList<Point3D>());

                    // Only tessellation vertices are tested, so how far a curve may bulge between
                    // them depends on the regeneration tolerance.
                    foreach (Point3D ptInput in lVertices)
                    {
                        Point2D projPoint = planeRef.Project(ptInput);
                        if (planeRef.PointAt(projPoint).DistanceTo(ptInput) > dBias)
                        {
                            bResult = true;
                            break;
                        }
                    }

                    if (bResult)
                    {
                        break;
                    }
                }
            }

            return bResult;
        }

        #region Translation/Rotation

        /// <summary>
        /// Wraps Eyeshot's Align3D transformation built from three point pairs in the given order,
        /// and returns null instead of building it if any point is null.
        /// </summary>
        public static Transformation Align3D(
          Point3D p1A,
          Point3D p1B,
          Point3D p2A,
          Point3D p2B,
          Point3D p3A,
          Point3D p3B)
        {
            Transformation resultTrans = null;
            if (p1A != null && p1B != null && p2A != null && p2B != null && p3A != null && p3B != null)
            {
                resultTrans = new Align3D(p1A, p1B, p2A, p2B, p3A, p3B);
            }

            return resultTrans;
        }

        /// <summary>
        /// Euclidean distance between two screen points; for example, (0,0) and (3,4) give 5.
        /// </summary>
        public static double DistanceTo(Point pointA, Point pointB) => Math.Sqrt(Math.Pow(pointA.X - pointB.X, 2) + Math.Pow(pointA.Y - pointB.Y, 2));

        /// <summary>
        /// Distance between the tips of two vectors treated as points; returns 0.0 when either
        /// vector is null.
        /// </summary>
        public static double DistanceTo(Vector3D v1, Vector3D v2)
        {
            double dResult = 0.0;
            if (v1 != null && v2 != null)
            {
                dResult = v1.AsPoint.DistanceTo(v2.AsPoint);
            }

            return dResult;
        }

        public static bool AreSimilarOrOp(Vector3D v1, Vector3D v2) => AreSimilarOrOp(v1, v2, _dTolerance);

        /// <summary>
        /// True when the vectors match or are opposite within tolerance. Because tips are compared,
        /// this works as a direction test only for vectors of equal length: (0,0,1) and (0,0,-1)
        /// match, but (0,0,1) and (0,0,2) do not.
        /// </summary>
        public static bool AreSimilarOrOp(Vector3D v1, Vector3D v2, double dTolerance) => DistanceTo(v1, v2) < dTolerance || DistanceTo(v1, -1.0 * v2) < dTolerance;

        /// <summary>
        /// Planes coincide when their normals are parallel or antiparallel and the origin of plane1
        /// lies on plane2 within the shared tolerance. Parallel planes that share one point are the
        /// same plane, so no other point needs testing.
        /// </summary>
        public static bool AreCoincident(Plane plane1, Plane plane2)
        {
            bool bResult = false;
            if (plane1 != null && plane2 != null && AreSimilarOrOp(plane1.AxisZ, plane2.AxisZ))
            {
                Point3D ptProj = plane2.PointAt(plane2.Project(plane1.Origin));
                bResult = ptProj.DistanceTo(plane1.Origin) < _dTolerance;
            }

            return bResult;
        }
        #endregion

        #region Manage Brep => Solid Surfaces...

        /// <summary>
        /// Rebuilds a Brep and normalises loop orientation in place: on every face the first loop
        /// is forced to positive sense and every other loop to negative sense, then the solid is
        /// regenerated and rebuilt. Returns false as soon as a face cannot be converted to
        /// surfaces, and loops of faces handled before that point stay modified. A null input
        /// returns true.
        /// </summary>
        public static bool repairBrep(ref Brep input)
        {
            if (input != null)
            {
                List<List<Surface>> lFaces = new List<List<Surface>>();
                List<Vector3D> lNormals = new List<Vector3D>();

                input.Rebuild(0, false);

                int ortho = 0;
                int notOrtho = 0;

                List<int> loopNotRev = new List<int>();

                for (int iFace = 0; iFace < input.Faces.Count(); iFace++)
                {
                    Brep.Face currFace = input.Faces[iFace];
                    Surface[] tess = currFace.ConvertToSurface();

                    if (tess == null || tess.Count() == 0)
                    {
                        return false;
                    }
                    lFaces.Add(tess.ToList());
                    lNormals.Add(tess[0].Normal(0.5, 0.5));

                    if (currFace.Sense)
                    {
                        ortho++;
                    }
                    else
                    {
                        notOrtho++;
                    }

                    for (int iLoop = 0; iLoop < currFace.Loops.Count(); iLoop++)
                    {
                        // Reverse the external boundaries and set the internal loops to wrong...
                        if (iLoop == 0)
                        {
                            // Loop 0 is treated as the outer boundary, so the order of loops
                            // within each face decides which boundary is forced positive.
                            if (!currFace.Loops[iLoop].Sense)
                            {
                                currFace.Loops[iLoop].Sense = true;
                            }
                        }
                        else
                        {
                            if (currFace.Loops[iLoop].Sense)
                            {
                                currFace.Loops[iLoop].Sense = false;

                                for (int iSegment = 0; iSegment < currFace.Loops[iLoop].Segments.Count(); iSegment++)
                                {
                                    Brep.OrientedEdge currSeg = currFace.Loops[iLoop].Segments[iSegment];
                                    if (!loopNotRev.Contains(currSeg.CurveIndex))
                                    {
                                        loopNotRev.Add(currSeg.CurveIndex);
                                    }
                                }
                            }
                        }
                    }
                }

                // Regeneration and the second rebuild run only after every face has had its loop
                // senses set.
                input.RegenMode = regenType.CompileOnly;
                input.Regen(_dTolerance);
                input.Rebuild(0, false);
            }

            return true;
        }

        /// <summary>
        /// Public entry point that delegates to ConvertToSurfacesSub2, so the result is the solid's
        /// tessellated surfaces rather than the face-by-face conversion of ConvertToSurfacesSub1.
        /// </summary>
        public static List<CustomEntity> ConvertToSurfaces(Brep solid)
        {
            return ConvertToSurfacesSub2(solid);
        }

        /// <summary>
        /// Converts face by face through ConvertFaceToSurface and keeps only planar, cylindrical,
        /// conical and toroidal results that have an outer contour. Faces of other kinds, and
        /// cylindrical hole faces removed by the simplification, are left out of the list.
        /// </summary>
        public static List<CustomEntity> ConvertToSurfacesSub1(Brep solid, bool bAnalyse = false)
        {
            List<CustomEntity> lReturnSurfaces = new List<CustomEntity>();

            if (solid != null)
            {
                CustomEntity lSurface;
                // Solids with more than 1000 faces switch on the hole simplification in
                // ConvertFaceToSurface.
                bool bSimplifyHoleMod = solid.Faces.Count() > 1000;

                int cyl = 0;
                int cone = 0;
                int planar = 0;
                int tab = 0;
                int nurbs = 0;
                int toro = 0;

                foreach (Brep.Face face in solid.Faces)
                {
                    if (face.Surface.GetType().Name == "CylindricalSurf")
                    {
                        cyl++;
                    }
                    else if (face.Surface.GetType().Name == "ConicalSurf")
                    {
                        cone++;
                    }
                    else if (face.Surface.GetType().Name == "PlanarSurf")
                    {
                        planar++;
                    }
                    else if (face.Surface.GetType().Name == "TabulatedSurf")
                    {
                        tab++;
                    }
                    else if (face.Surface.GetType().Name == "NurbsSurf")
                    {
                        nurbs++;
                    }
                    else if (face.Surface.GetType().Name == "ToroidalSurf")
                    {
                        toro++;
                    }
                }

                int inc = 0;
                foreach (Brep.Face face in solid.Faces)
                {
                    lSurface = ConvertFaceToSurface(face, solid, bSimplifyHoleMod, bAnalyse);

                    if (lSurface != null && lSurface.ExtEdges != null)
                    {
                        if (lSurface.IsPlanar || lSurface.IsCylindrical || lSurface.IsConical || lSurface.IsToroidal)
                        {
                            lReturnSurfaces.Add(lSurface);
                            inc++;
                        }
                    }
                }
            }

            return lReturnSurfaces;
        }

        /// <summary>
        /// Builds a CustomEntity for one Brep face. Each loop's edges are cloned from the solid,
        /// turned to follow the loop, and split by ExtractLoops3D into an outer contour and
        /// interior contours. When several loops yield an outer contour, the largest by area wins
        /// and the others become interior contours.
        /// </summary>
        public static CustomEntity ConvertFaceToSurface(Brep.Face face, Brep solid, bool bSimplifyHoleModelization, bool bAnalyse)
        {
            List<CompositeCurve> edgesExt = new List<CompositeCurve>();
            List<CompositeCurve> edgesInt = new List<CompositeCurve>();

            foreach (Brep.Loop loop in face.Loops)
            {
                List<ICurve> lNewCurves = new List<ICurve>();
                foreach (Brep.OrientedEdge edge in loop.Segments)
                {
                    // Edge curves are cloned so that reversing one for this face leaves the
                    // solid's shared edge unchanged for the neighbouring face that also uses it.
                    ICurve newCurve = (solid.Edges[edge.CurveIndex].Curve as Entity).Clone() as ICurve;
                    if (!edge.Sense)
                    {
                        newCurve.Reverse();
                    }
                    lNewCurves.Add(newCurve);
                }

                if (lNewCurves.Count > 0)
                {
                    // Conical and toroidal faces are extracted with bAutoDral false; all other
                    // surface kinds use true.
                    bool bAutoDral = face.Surface.GetType().Name != "ConicalSurf" && face.Surface.GetType().Name != "ToroidalSurf";
                    CustomLib2D.ExtractLoops3D(lNewCurves, out CompositeCurve retOne, out List<CompositeCurve> retMore, bAnalyse, false, true, bAutoDral, false, true);
                    if (retOne != null)
                    {
                        edgesExt.Add(retOne);
                    }
                    edgesInt.AddRange(retMore);
                }
            }


            CompositeCurve extEdge = null;

            if (edgesExt.Count > 0)
            {
                if (edgesExt.Count == 1)
                {
                    extEdge = edgesExt[0];
                }
                else
                {
                    int indexOfMax = 0;
                    double dMaxArea = 0;
                    // Ties keep the earlier contour because only a strictly larger area replaces
                    // the maximum. If every area is 0, the first contour is kept.
                    for (int iExt = 0; iExt < edgesExt.Count; iExt++)
                    {
                        double dArea = ComputeArea(edgesExt[iExt].CurveList);
                        if (dMaxArea < dArea)
                        {
                            dMaxArea = dArea;
                            indexOfMax = iExt;
                        }
                    }

                    for (int iExt = 0; iExt < edgesExt.Count; iExt++)
                    {
                        if (iExt == indexOfMax)
                        {
                            extEdge = edgesExt[iExt];
                        }
                        else
                        {
                            edgesInt.Add(edgesExt[iExt]);
                        }
                    }
                }
            }

            // In simplification mode, a cylindrical face with exactly one interior contour is
            // dropped by returning null when both its contours convert to circles, as for the wall
            // of a round hole between two circular rims.
            if (bSimplifyHoleModelization && face.Surface.GetType().Name == "CylindricalSurf")
            {
                if (edgesInt.Count == 1 && CustomLib2D.ConvertToCircle(extEdge.CurveList, _dTolerance) != null
                    && CustomLib2D.ConvertToCircle(edgesInt[0].CurveList, _dTolerance) != null)
                {
                    return null;
                }
            }

            return new CustomEntity(extEdge, edgesInt, face.Surface, bAnalyse);
        }

        /// <summary>
        /// Tessellates the whole solid into surfaces with the shared tolerance and wraps each in a
        /// CustomEntity with fixed flags; faces are not processed individually. A null solid or a
        /// null surface array yields an empty list.
        /// </summary>
        public static List<CustomEntity> ConvertToSurfacesSub2(Brep solid)
        {
            List<CustomEntity> lReturnSurfaces = new List<CustomEntity>();

            if (solid != null)
            {
                Surface[] nurbsSurf = solid.ConvertToSurfaces(_dTolerance);
                if (nurbsSurf != null)
                {
                    foreach (Surface surf in nurbsSurf)
                    {
                        CustomEntity currEntity = new CustomEntity(surf, false, false, true, true);
                        if (currEntity != null)
                        {
                            lReturnSurfaces.Add(currEntity);
                        }
                    }
                }
            }

            return lReturnSurfaces;
        }

        /// <summary>
        /// Rebuilds the solid with the shared tolerance, then converts each face to surfaces
        /// separately and wraps every surface as ConvertToSurfacesSub2 does. Faces whose conversion
        /// returns null are skipped.
        /// </summary>
        public static List<CustomEntity> ConvertToSurfacesSub3(Brep solid)
        {
            List<CustomEntity> lReturnSurfaces = new List<CustomEntity>();

            if (solid != null)
            {
                solid.Rebuild(_dTolerance, false);

                foreach (Brep.Face currFace in solid.Faces)
                {
                    Surface[] surfs = currFace.ConvertToSurface();
                    if (surfs != null)
                    {
                        foreach (Surface surf in surfs)
                        {
                            CustomEntity currEntity = new CustomEntity(surf, false, false, true, true);
                            if (currEntity != null)
                            {
                                lReturnSurfaces.Add(currEntity);
                            }
                        }
                    }
                }
            }

            return lReturnSurfaces;
        }
        #endregion
    }
}
