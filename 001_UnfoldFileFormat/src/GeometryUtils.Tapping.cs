/*
 * Finds tapped holes, chamfers and countersinks on sheet-metal faces, and rebuilds the contours of
 * planar faces from the surfaces around them. DetectTapping matches a full cylinder against
 * single-circle inner loops of a planar face. CheckCounterSinking pairs inner loops of two planar
 * faces that lie one sheet thickness apart, copies missing circles across to the other face, and
 * uses up conical candidates with help from CheckCounterSinkingSub and RemoveCircleFromList.
 * IsValidCylindricalContourSurface filters cylinders against the bottom and top planes, and the
 * two UpdateCustomEntityFromContoursSurfaces overloads project curves onto a planar face as
 * "chamfer" loops. The shared state is _entities, indexed by int, plus the EntityData string tags;
 * CheckCounterSinking reads these tags to skip loops that are already classified.
 */
using System;
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Collections.Concurrent;

namespace UnfoldFileFormat
{
    public partial class GeometryUtils
    {
        #region Etape 060 : Partie pour lb Tap ou taraudage Etape (25) ---------------------

            /// <summary>
            /// Returns true with ccTapping set when a single-circle inner loop of the planar
            /// entBottom sits at one end of the straight full cylinder entCandidateRef and the two
            /// radii differ by a tapping ratio. The optional trans places the cylinder in the
            /// bottom face's frame before the comparison.
            /// </summary>
            private bool DetectTapping(
            CustomEntity entBottom,
            CustomEntity entCandidateRef,
            Vector3D vNormalBottom,
            double dSheetThickness, out CompositeCurve ccTapping,
            Transformation trans = null)
        {
            bool bValid = false;
            ccTapping = null;
            // If any precondition fails, the method returns false and ccTapping stays null.
            if (entBottom != null && entCandidateRef != null &&
                entCandidateRef.IsCylindrical && vNormalBottom != null &&
                entBottom.IsPlanar && entBottom.IntLCCEdges.Count > 0 &&
                entCandidateRef.IsFullCylinder() && entCandidateRef.Generatrix != null)
            {
                CustomEntity refCyl = null;
                // TransformBy is applied to a new CustomEntity built from the candidate, not to
                // the candidate itself. A null or identity transformation uses the candidate
                // directly.
                if (trans != null && !trans.IsIdentity())
                {
                    refCyl = new CustomEntity(entCandidateRef);
                    refCyl.TransformBy(trans);
                }
                else
                {
                    refCyl = entCandidateRef;
                }

                    // Only a straight generatrix is handled. The type is matched by its runtime
                    // name, so any other curve type gives false.
                    if (refCyl.Generatrix.GetType().Name =="Line")
                    {
                        // Projecting the generatrix endpoints onto the axis segment gives the axis
                        // points at the two ends of the cylinder. These are compared with the
                        // circle centres below.
                        Segment3D refAxe = new Segment3D(refCyl.Center - refCyl.Axis, refCyl.Center + refCyl.Axis);
                        Line refGenerator = new Line(
                            refCyl.Generatrix.StartPoint.ProjectTo(refAxe),
                            refCyl.Generatrix.EndPoint.ProjectTo(refAxe));

                        foreach (CompositeCurve cc in entBottom.IntLCCEdges)
                        {
                            // Only loops made of exactly one Circle can be a hole that the
                            // cylinder threads through.
                            if (cc.CurveList.Count == 1 && cc.CurveList[0].GetType().Name == "Circle")
                            {
                                Circle refCircle = cc.CurveList[0] as Circle;
                                // The centre must lie within an absolute distance of 1 from either
                                // cylinder end; _dTolerance is not used here.
                                if (refGenerator.StartPoint.DistanceTo(refCircle.Center) < 1 ||
                                    refGenerator.EndPoint.DistanceTo(refCircle.Center) < 1)
                                {
                                    // A cylinder 5 to 30 percent larger than the circle gives the
                                    // outer tapping size. For example, circle radius 2.5 and
                                    // cylinder radius 3.0 give a ratio of 1.2. The new circle of
                                    // radius 3.0 is returned tagged "tapping".
                                    if (refCyl.Radius > 1.05 * refCircle.Radius &&
                                        refCyl.Radius < 1.30 * refCircle.Radius)
                                    {
                                        bValid = true;
                                        Circle tappingCircle = new Circle(refCircle.Plane, refCircle.Center, refCyl.Radius);
                                        ccTapping = new CompositeCurve(tappingCircle);
                                        ccTapping.EntityData = "tapping";
                                        // The first matching loop ends the search, so at most one
                                        // loop is tagged per call.
                                        break;
                                    }
                                    else if (refCyl.Radius < 0.95 * refCircle.Radius &&
                                        refCyl.Radius > 0.70 * refCircle.Radius)
                                    {
                                        // A cylinder 70 to 95 percent of the circle radius lands
                                        // here. For example, circle 3.0 and cylinder 2.5 give a
                                        // ratio of 0.83. Here the existing loop cc gets the
                                        // "tapping" tag and the returned circle has none. Ratios
                                        // between 0.95 and 1.05, or outside 0.70 to 1.30, match
                                        // neither branch, and the scan goes on.
                                        bValid = true;
                                        Circle tappingCircle = new Circle(refCircle.Plane, refCircle.Center, refCyl.Radius);
                                        ccTapping = new CompositeCurve(tappingCircle);
                                        ccTapping.EntityData = null;
                                        cc.EntityData = "tapping";
                                        break;
                                    }
                                }
                            }
                        }
                    }
            }
            return bValid;
        }
        #endregion
        #region Etape 070 : Pour Champfer ou chanfrein Etape (30) ---------------------
        /// <summary>
        /// Decides whether a planar candidate face, tilted against a planar top or bottom face, is
        /// a chamfer that is short enough. Its height is taken from its outer edges and compared
        /// with the sheet thickness stretched by the tilt angle.
        /// </summary>
        private bool DetectChamferInPlanarEntities(
         CustomEntity bottomOrTopEntity,
         CustomEntity candidateEntity,
         double dSheetThickness, List<Point3D> lInterVertices)
        {
            bool bValid = false;
            // Both faces must be planar and have bounding boxes; otherwise the result is false.
            if (bottomOrTopEntity.IsPlanar && candidateEntity.IsPlanar &&
                bottomOrTopEntity.BoundingBox != null && candidateEntity.BoundingBox != null)
            {
                Vector3D v1 = bottomOrTopEntity.PlanarPlane.AxisZ;
                Vector3D v2 = candidateEntity.PlanarPlane.AxisZ;
                // Normals that are parallel or opposite cannot form a chamfer, so such faces
                // return false.
                if (!CustomLib3D.AreSimilarOrOp(v1, v2))
                {
                    // The angle is measured against the reversed first normal and then folded into
                    // the range 0 to pi/2, so the direction of each normal does not matter.
                    double dAngle = CustomLib3D.AngleBetween((-1.0 * v1), v2);
                    if (dAngle > (Math.PI / 2.0))
                    {
                        dAngle = Math.PI - dAngle;
                    }
                    // The direction of the segment that CustomLib2D.MaximizeSeg derives from
                    // lInterVertices is the reference direction for the candidate's edges.
                    Segment3D maxSeg = CustomLib2D.MaximizeSeg(lInterVertices);
                    // Right angles within _dTolerance are rejected. This also keeps
                    // Math.Cos(dAngle) away from zero in the threshold below.
                    if ((maxSeg != null) && Math.Abs(dAngle - (Math.PI / 2.0)) > _dTolerance)
                    {
                        double dChampHeight = 0.0;
                        Vector3D vMax = new Vector3D(maxSeg.P0, maxSeg.P1); vMax.Normalize();
                        bool bFirstCoincident = false;
                        // Walks the outer edges in order. A Line parallel or opposite to vMax sets
                        // the flag, and the next non-parallel Line after it gives the chamfer
                        // height. Non-Line curves are ignored.
                        for (int i = 0; i < candidateEntity.ExtEdges.CurveList.Count; i++)
                        {
                            if (candidateEntity.ExtEdges.CurveList[i].GetType().Name == "Line")
                            {
                                Vector3D v = new Vector3D(candidateEntity.ExtEdges.CurveList[i].StartPoint,
                                    candidateEntity.ExtEdges.CurveList[i].EndPoint);
                                v.Normalize();
                                if (CustomLib3D.AreSimilarOrOp(vMax, v)) // Same direction
                                {
                                    bFirstCoincident = true;
                                    continue;
                                }
                                // A later parallel Line is skipped by the continue above, so only
                                // a non-parallel Line can supply the height.
                                if (bFirstCoincident)
                                {
                                    dChampHeight = candidateEntity.ExtEdges.CurveList[i].Length();
                                    break;
                                }
                            }
                        }
                        // Example: a thickness of 2 at pi/4 gives 2 / 0.707, about 2.83. A height
                        // of 2.0 passes and 3.0 fails. If no height was found, dChampHeight stays
                        // 0.0 and the test passes.
                        double dMinChampHeight = Math.Abs(dSheetThickness / Math.Cos(dAngle));
                        bValid = (dChampHeight < dMinChampHeight || Math.Abs(dChampHeight - dMinChampHeight) < _dTolerance) ? true : false;
                    }
                }
            }
            return bValid;
        }
        #endregion
        #region Etape 40 eliminate Counter-sinkings Etape (12) ---------------------
        /// <summary>
        /// Pairs the inner loops of the planar main and top faces to recognise through holes and
        /// countersinks. It moves matching conical candidates out of the two possible lists into
        /// lRemovedList, and only at the end appends the new hole and countersink loops to both
        /// faces.
        /// </summary>
        private void CheckCounterSinking(int iRefMainEntity, int iTopSurface,
            double dSheetThickness,
            List<int> lPossibleBottomCounterSinking,
            List<int> lPossibleTopCounterSinking,
            ref List<int> lRemovedList)
        {
            if (iRefMainEntity > -1 && iTopSurface > -1 &&
                _entities[iRefMainEntity].IsPlanar &&
                _entities[iTopSurface].IsPlanar)
            {
                // The main plane origin projected onto the top plane gives the direction between
                // the faces. Rescaling to the thickness turns, for example, a raw (0,0,2.1) with
                // thickness 2 into (0,0,2). vEpaisseur therefore points from the main face to the
                // top face.
                Point3D ptMainOrg = _entities[iRefMainEntity].PlanarPlane.Origin;
                Point3D ptTopOrg = _entities[iTopSurface].PlanarPlane.PointAt(
                    _entities[iTopSurface].PlanarPlane.Project(ptMainOrg));
                Vector3D vEpaisseur = new Vector3D(ptMainOrg, ptTopOrg);
                vEpaisseur.Length = dSheetThickness;

                CustomEntity refMainEntity = _entities[iRefMainEntity];
                CustomEntity topEntity = _entities[iTopSurface];
                Point3D refOrigMainBase, refOrigTopBase;
                double dChamferLen, dTopLen;
                // New loops are gathered here and added to IntLCCEdges only after the loops.
                // Adding during the foreach over IntLCCEdges would make List enumeration throw.
                List<CompositeCurve> lCCBaseSoutes = new List<CompositeCurve>();
                List<CompositeCurve> lCCTopSoutes = new List<CompositeCurve>();
                foreach (CompositeCurve ccMainBase in refMainEntity.IntLCCEdges)
                {
                    // Loops that already carry a tag, such as "tapping", "hole" or
                    // "CounterSinking", are skipped. This keeps each loop from being paired twice.
                    if (ccMainBase.EntityData != null)
                    {
                        continue;
                    }
                    // Regen is called when BoxMin is null so that the box corners exist; the
                    // midpoint of the box stands in as the loop centre.
                    if (ccMainBase.BoxMin == null)
                    {
                        ccMainBase.Regen(_dTolerance);
                    }
                    refOrigMainBase = new Segment3D(ccMainBase.BoxMin, ccMainBase.BoxMax).MidPoint;
                    dChamferLen = ccMainBase.Length();
                    foreach (CompositeCurve ccTopBase in topEntity.IntLCCEdges)
                    {
                        if (ccTopBase.EntityData != null)
                        {
                            continue;
                        }
                        if (ccTopBase.BoxMin == null)
                        {
                            ccTopBase.Regen(_dTolerance);
                        }
                        refOrigTopBase = new Segment3D(ccTopBase.BoxMin, ccTopBase.BoxMax).MidPoint;
                        // Loops pair when their centres are one thickness apart within
                        // _dTolerance. For example, with thickness 2, centres 2.0 apart pair, and
                        // 2.5 apart do not.
                        if (Math.Abs(refOrigTopBase.DistanceTo(refOrigMainBase) - dSheetThickness) < _dTolerance)
                        {
                            ccMainBase.EntityData = "hole";
                            ccTopBase.EntityData = "hole";
                            dTopLen = ccTopBase.Length();
                            // Equal lengths mean a straight hole, and both loops keep "hole".
                            // Otherwise the longer loop becomes "CounterSinking", and a reversed
                            // copy of the shorter loop is moved across the thickness onto that
                            // face as its "hole". For example, lengths 31.4 and 18.8 put a copy of
                            // the top loop onto the main face.
                            if (Math.Abs(dChamferLen - dTopLen) > _dTolerance)
                            {
                                if (dChamferLen > dTopLen)
                                {
                                    ccMainBase.EntityData = "CounterSinking";
                                    CompositeCurve cc = ccTopBase.Clone() as CompositeCurve;
                                    cc.Translate(-1.0 * vEpaisseur); cc.Reverse();
                                    cc.EntityData = "hole"; lCCBaseSoutes.Add(cc);
                                }
                                else
                                {
                                    ccTopBase.EntityData = "CounterSinking";
                                    CompositeCurve cc = ccMainBase.Clone() as CompositeCurve;
                                    cc.Translate(vEpaisseur); cc.Reverse();
                                    cc.EntityData = "hole"; lCCTopSoutes.Add(cc);
                                }
                            }

                            //Removes from other possibility
                            foreach (int i in lPossibleBottomCounterSinking)
                            {
                                // A conical bottom candidate matches when its centre, projected
                                // onto the main plane, is within the display tolerance of the loop
                                // centre and its outer edges intersect the loop. The cone's top
                                // radius then becomes a hole circle on both faces, each replacing
                                // an equal circle already queued.
                                CustomEntity bno = _entities[i];
                                if (bno.IsConical)
                                {
                                    Point3D refOrigRef;
                                    refOrigRef = refMainEntity.PlanarPlane.PointAt(
                                        refMainEntity.PlanarPlane.Project(bno.Center));
                                    if (refOrigRef.DistanceTo(refOrigMainBase) < UnfoldSettings.UserMode._dDisplayTolerance &&
                                        CustomLib2D.IntersectionCompositeCurve(bno.ExtEdges, ccMainBase, 0.0001))
                                    {
                                        double dRadiusTop = bno.GetConicalTopRadius();
                                        Circle circle = new Circle(refMainEntity.PlanarPlane, refOrigRef, dRadiusTop);
                                        CompositeCurve ccCircle = CustomLib2D.CreateCompositeCurve(circle);
                                        ccCircle.EntityData = "hole";
                                        RemoveCircleFromList(ref lCCBaseSoutes, circle);
                                        lCCBaseSoutes.Add(ccCircle);

                                        CompositeCurve cc = ccCircle.Clone() as CompositeCurve;
                                        cc.Translate(vEpaisseur); cc.Reverse();
                                        cc.EntityData = "hole";
                                        RemoveCircleFromList(ref lCCTopSoutes, cc.CurveList[0] as Circle);
                                        lCCTopSoutes.Add(cc);

                                        ccMainBase.EntityData = "CounterSinking";
                                        // This removes an item from the list being enumerated. The
                                        // break right after it is required, because the next step
                                        // of the foreach would throw.
                                        lPossibleBottomCounterSinking.RemoveAt(lPossibleBottomCounterSinking.IndexOf(i));
                                        lRemovedList.Add(i);
                                        break;
                                    }
                                }
                            }
                            foreach (int i in lPossibleTopCounterSinking)
                            {
                                CustomEntity to = _entities[i];
                                if (to.IsConical)
                                {
                                    Point3D refOrigRef, refOrigJonction;
                                    refOrigRef = topEntity.PlanarPlane.PointAt(
                                        topEntity.PlanarPlane.Project(to.Center));
                                    // A top cone is checked against the main loop centre shifted
                                    // by one thickness, not against the top loop's own box centre.
                                    refOrigJonction = refOrigMainBase + vEpaisseur;
                                    if (refOrigRef.DistanceTo(refOrigJonction) < UnfoldSettings.UserMode._dDisplayTolerance &&
                                        CustomLib2D.IntersectionCompositeCurve(to.ExtEdges, ccTopBase, 0.0001))
                                    {
                                        double dRadiusTop = to.GetConicalTopRadius();
                                        Circle circle = new Circle(topEntity.PlanarPlane, refOrigRef, dRadiusTop);
                                        CompositeCurve ccCircle = CustomLib2D.CreateCompositeCurve(circle);
                                        ccCircle.EntityData = "hole";
                                        RemoveCircleFromList(ref lCCTopSoutes, circle);
                                        lCCTopSoutes.Add(ccCircle);

                                        CompositeCurve cc = ccCircle.Clone() as CompositeCurve;
                                        cc.Translate(-1.0 * vEpaisseur); cc.Reverse();
                                        cc.EntityData = "hole";
                                        RemoveCircleFromList(ref lCCBaseSoutes, cc.CurveList[0] as Circle);
                                        lCCBaseSoutes.Add(cc);

                                        ccTopBase.EntityData = "CounterSinking";
                                        lPossibleTopCounterSinking.RemoveAt(lPossibleTopCounterSinking.IndexOf(i));
                                        lRemovedList.Add(i);
                                        break;
                                    }
                                }
                            }
                            // Each main loop pairs with at most one top loop.
                            break;
                        }
                    }
                }
                // Check Surplus appartenant à la base
                CheckCounterSinkingSub(lPossibleBottomCounterSinking, refMainEntity, ref lCCBaseSoutes, ref lRemovedList);

                // Check Surplus appartenant à la surface 2
                CheckCounterSinkingSub(lPossibleTopCounterSinking, topEntity, ref lCCTopSoutes, ref lRemovedList);

                // The deferred loops are appended here, after every enumeration of IntLCCEdges has
                // finished.
                refMainEntity.IntLCCEdges.AddRange(lCCBaseSoutes);
                topEntity.IntLCCEdges.AddRange(lCCTopSoutes);
            }

        }
        /// <summary>
        /// Removes the first loop in lCCAdd made of a single Circle whose centre and radius match
        /// circleRef within _dTolerance. Only the index is recorded inside the foreach, and the
        /// removal happens after it, so the enumeration is never changed. A null list or circle, or
        /// no match, leaves lCCAdd unchanged.
        /// </summary>
        private void RemoveCircleFromList(ref List<CompositeCurve> lCCAdd, Circle circleRef)
        {
            if (lCCAdd != null && circleRef != null)
            {
                int iUp = -1;
                foreach (CompositeCurve ccLast in lCCAdd)
                {
                    if (ccLast.CurveList.Count == 1 && ccLast.CurveList[0].GetType().Name == "Circle")
                    {
                        Circle circleLast = ccLast.CurveList[0] as Circle;
                        if (circleRef.Center.DistanceTo(circleLast.Center) < _dTolerance &&
                            Math.Abs(circleRef.Radius - circleLast.Radius) < _dTolerance)
                        {
                            iUp = lCCAdd.IndexOf(ccLast);
                            break;
                        }
                    }
                }
                if (iUp > -1)
                {
                    lCCAdd.RemoveAt(iUp);
                }
            }
        }
        /// <summary>
        /// Handles conical candidates that CheckCounterSinking did not pair. A cone whose axis is
        /// parallel or opposite to the surface normal, and whose projected centre matches an Arc on
        /// the surface's outer edges, adds a hole circle of the cone's top radius. It also adds a
        /// "CounterSinking" circle of the cone's Radius, and its index goes into lRemovedList.
        /// lPossibleCounterSinking itself is not modified.
        /// </summary>
        private void CheckCounterSinkingSub(List<int> lPossibleCounterSinking, CustomEntity refSurface, ref List<CompositeCurve> lCCAdd, ref List<int> lRemovedList)
        {
            List<Point3D> lTestOrg = new List<Point3D>();
            foreach (int i in lPossibleCounterSinking)
            {
                CustomEntity ceSurplus = _entities[i];
                if (ceSurplus.IsConical &&
                    CustomLib3D.AreSimilarOrOp(ceSurplus.Axis, refSurface.PlanarPlane.AxisZ))
                {
                    Point3D refOrgProj = refSurface.PlanarPlane.PointAt(
                        refSurface.PlanarPlane.Project(ceSurplus.Center));
                    bool bFound = false;
                    // lTestOrg holds the centres already handled, so a second cone at the same
                    // projected centre adds nothing.
                    foreach (Point3D x in lTestOrg)
                    {
                        if (x.DistanceTo(refOrgProj) < _dTolerance)
                        {
                            bFound = true;
                            break;
                        }
                    }
                    if (!bFound)
                    {
                        foreach (var item in refSurface.ExtEdges.CurveList)
                        {
                            if (item.GetType().Name == "Arc")
                            {
                                Arc va = item as Arc;
                                if (refOrgProj.DistanceTo(va.Center) < _dTolerance)
                                {
                                    double dRadATrou = ceSurplus.GetConicalTopRadius();
                                    bool bHoleExist = false;
                                    // The hole circle is added only if lCCAdd does not already
                                    // hold a "hole" circle with the same radius and centre. The
                                    // "CounterSinking" circle below is added in either case.
                                    foreach (var vaExp in lCCAdd)
                                    {
                                        if (vaExp.EntityData == "hole" && vaExp.CurveList.Count == 1 &&
                                            vaExp.CurveList[0].GetType().Name == "Circle")
                                        {
                                            Circle vaCircle = vaExp.CurveList[0] as Circle;
                                            if (Math.Abs(vaCircle.Radius - dRadATrou) < _dTolerance &&
                                                va.Center.DistanceTo(vaCircle.Center) < _dTolerance)
                                            {
                                                bHoleExist = true;
                                            }
                                        }
                                    }

                                    if (!bHoleExist)
                                    {
                                        Circle circleABas = new Circle(refSurface.PlanarPlane, refOrgProj, dRadATrou);
                                        CompositeCurve ccCircleABas = CustomLib2D.CreateCompositeCurve(circleABas);
                                        ccCircleABas.EntityData = "hole";
                                        lCCAdd.Add(ccCircleABas);
                                    }

                                    Circle circleLarge = new Circle(refSurface.PlanarPlane, refOrgProj, ceSurplus.Radius);
                                    CompositeCurve ccBaseLarge = CustomLib2D.CreateCompositeCurve(circleLarge);
                                    ccBaseLarge.EntityData = "CounterSinking";
                                    lCCAdd.Add(ccBaseLarge);

                                    lTestOrg.Add(refOrgProj);
                                    lRemovedList.Add(i);
                                    // Only the first matching Arc is used for each cone.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
        #region Etape 090 : Filter la listes de Surfaces --- Etape (40, 41) --------------------------------
        /// <summary>
        /// Uses the two segments from AnalyseAngle to decide whether a cylinder bounds the sheet
        /// between bottomPlane and topPlane. If AnalyseAngle gives no segments, the result is
        /// false.
        /// </summary>
        private bool IsValidCylindricalContourSurface(CustomEntity cylEntity, Plane bottomPlane, Plane topPlane)
        {
            Segment3D segAss1, segAss2;
            bool bValid = false;
            double dResAngle; cylEntity.AnalyseAngle(out dResAngle, out segAss1, out segAss2);
            if (segAss1 != null && segAss2 != null)
            {
                Point3D refOrgSeg1P0 = bottomPlane.PointAt(bottomPlane.Project(segAss1.P0));
                Point3D refOrgSeg1P1 = bottomPlane.PointAt(bottomPlane.Project(segAss1.P1));
                // Case one: segAss1 lies in the bottom plane within tolerance. segAss2 must then
                // sit at the same offset from that plane at both ends, so that it is parallel to
                // it.
                if (refOrgSeg1P0.DistanceTo(segAss1.P0) < UnfoldSettings.UserMode._dTolerance &&
                    refOrgSeg1P1.DistanceTo(segAss1.P1) < UnfoldSettings.UserMode._dTolerance)
                {
                    //Partie bas (Base)
                    Vector3D vV0 = new Vector3D(bottomPlane.PointAt(bottomPlane.Project(segAss2.P0)), segAss2.P0);
                    Vector3D vV1 = new Vector3D(bottomPlane.PointAt(bottomPlane.Project(segAss2.P1)), segAss2.P1);
                    if (CustomLib3D.DistanceTo(vV0, vV1) < UnfoldSettings.UserMode._dTolerance)
                    {
                        Vector3D vAX = vV0.Clone() as Vector3D; vAX.Normalize();
                        // The offset must lie nearer to -AxisZ than to AxisZ by
                        // CustomLib3D.DistanceTo. For the result to be true, the height of segAss2
                        // must not exceed the distance from segAss1 to the top plane. For example,
                        // a height of 1.5 with a top plane 2 away is valid.
                        if (CustomLib3D.DistanceTo(vAX, bottomPlane.AxisZ) > CustomLib3D.DistanceTo(-1.0 * vAX, bottomPlane.AxisZ))
                        {
                            double dT0 = segAss1.P0.DistanceTo(topPlane.PointAt(topPlane.Project(segAss1.P0)));
                            double dT1 = segAss2.P0.DistanceTo(bottomPlane.PointAt(bottomPlane.Project(segAss2.P0)));
                            bValid = (dT1 <= dT0) ? true : false;
                        }
                    }
                }
                else
                {
                    // Partie haut (Surface 2) 
                    Point3D refOrgSeg1P0Up = topPlane.PointAt(topPlane.Project(segAss2.P0));
                    // Case two: segAss2 lies in the top plane. Offsets measured from its
                    // projection on the top plane to segAss1 must be equal, and must point against
                    // the top normal.
                    Point3D refOrgSeg1P1Up = topPlane.PointAt(topPlane.Project(segAss2.P1));
                    if (refOrgSeg1P0Up.DistanceTo(segAss2.P0) < UnfoldSettings.UserMode._dTolerance &&
                           refOrgSeg1P1Up.DistanceTo(segAss2.P1) < UnfoldSettings.UserMode._dTolerance)
                    {
                        Vector3D vV0Up = new Vector3D(topPlane.PointAt(topPlane.Project(segAss2.P0)), segAss1.P0);
                        Vector3D vV1Up = new Vector3D(topPlane.PointAt(topPlane.Project(segAss2.P1)), segAss1.P1);
                        if (CustomLib3D.DistanceTo(vV0Up, vV1Up) < UnfoldSettings.UserMode._dTolerance)
                        {
                            Vector3D vAXUp = vV0Up.Clone() as Vector3D; vAXUp.Normalize();
                            if (CustomLib3D.DistanceTo(vAXUp, topPlane.AxisZ) > CustomLib3D.DistanceTo(-1.0 * vAXUp, topPlane.AxisZ))
                            {
                                double dTUp0 = segAss2.P0.DistanceTo(bottomPlane.PointAt(bottomPlane.Project(segAss2.P0)));
                                double dTUp1 = segAss1.P0.DistanceTo(topPlane.PointAt(topPlane.Project(segAss1.P0)));
                                // The result is true when segAss1's distance to the top plane does
                                // not exceed segAss2's distance to the bottom plane.
                                bValid = (dTUp1 <= dTUp0) ? true : false;
                            }
                        }
                    }
                }
            }
            return bValid;
        }
        #endregion
        #region Etape 150 : mis a jours des surfaces internes des surfaces planaires Etape (90) ------
        /// <summary>
        /// Rebuilds the outline of planar face iSurf from the outer edges of the surfaces listed in
        /// lContourSurf. Those curves are projected onto the face's plane, merged with the face's
        /// current outline and split into loops again. The face is updated only if its new outer
        /// loop is longer.
        /// </summary>
        private void UpdateCustomEntityFromContoursSurfaces(int iSurf, List<int> lContourSurf)
        {
            if (iSurf > -1 && lContourSurf != null)
            {
                CustomEntity refEntity = _entities[iSurf];
                if (!refEntity.IsPlanar || refEntity.PlanarPlane == null)
                {
                    return;
                }
                List<ICurve> lICurveBridge = new List<ICurve>();
                for (int i = 0; i < lContourSurf.Count; i++)
                {
                    CustomEntity ce = _entities[lContourSurf[i]];
                    if (ce.ExtEdges != null)
                    {
                        lICurveBridge.AddRange(ce.ExtEdges.CurveList);
                    }
                }
                CompositeCurve ccExt; List<CompositeCurve> ccInt;
                // The first extraction turns the loose edges of all contour surfaces into one
                // outer loop and several inner loops. If there is no outer loop, nothing changes.
                CustomLib2D.ExtractLoops3D(lICurveBridge, out ccExt, out ccInt, false, false, true, true, false, true);
                if (ccExt != null)
                {
                    List<ICurve> lICCTemp = new List<ICurve>();
                    Entity ent;
                    List<Point3D> lTestPts = new List<Point3D>();
                    List<ICurve> lSrcCurves = new List<ICurve>();
                    lSrcCurves.AddRange(ccExt.CurveList);
                    foreach(CompositeCurve cc in ccInt)
                    {
                        lSrcCurves.AddRange(cc.CurveList);
                    }
                    foreach (ICurve v in lSrcCurves)
                    {
                        ent = v as Entity;
                        // Regen is called only when a curve has no vertices yet, so its projection
                        // can be built from its points.
                        if (ent.Vertices == null)
                        {
                            ent.Regen(UnfoldSettings.UserMode._dTolerance);
                        }
                        lTestPts.Clear();

                        foreach (var y in ent.Vertices)
                        {
                            lTestPts.Add(refEntity.PlanarPlane.PointAt(
                                refEntity.PlanarPlane.Project(y)));
                        }
                        // A straight edge perpendicular to the plane projects to two coincident
                        // points. It is skipped so that no zero-length curve reaches CustomEdge.
                        if (lTestPts.Count == 2 && lTestPts[0].DistanceTo(lTestPts[1]) < UnfoldSettings.UserMode._dTolerance)
                        {
                            continue;
                        }
                        CustomEdge ce = new CustomEdge(lTestPts);
                        lICCTemp.Add(ce.GetCurve());
                    }
                    if (lICCTemp.Count > 0)
                    {
                        if (lICCTemp.Count > 0)
                        {
                            List<ICurve> lRefSources = new List<ICurve>();
                            lRefSources.AddRange(refEntity.ExtEdges.CurveList);
                            lRefSources.AddRange(lICCTemp);
                            // DetectDuplicate is given the face outline plus the projected curves,
                            // and the curves it returns in lO become "chamfer" loops if the update
                            // is applied.
                            List<ICurve> lO = DetectDuplicate(lRefSources);
                            CustomLib2D.ExtractLoops3D(lRefSources, out ccExt, out ccInt,
                                false, false, true, true, false, true);
                            // The replacement needs the new perimeter to be longer by more than
                            // the tolerance. For example, 100 growing to 104 is accepted, while
                            // 100 to 100.0005 with a tolerance of 0.001 is not.
                            if (ccExt != null && ccExt.Length() > _entities[iSurf].ExtEdges.Length() &&
                                Math.Abs(ccExt.Length() - _entities[iSurf].ExtEdges.Length()) > UnfoldSettings.UserMode._dTolerance)
                            {
                                _entities[iSurf].ExtEdges = ccExt;
                                foreach (ICurve item in lO)
                                {
                                    CompositeCurve cc = CustomLib2D.CreateCompositeCurve(item);
                                    cc.EntityData = "chamfer";
                                    _entities[iSurf].IntLCCEdges.Add(cc);
                                }
                                foreach (CompositeCurve item in ccInt)
                                {
                                    item.EntityData = "chamfer";
                                    _entities[iSurf].IntLCCEdges.Add(item);
                                }

                                // Once their edges are part of this face, the contour surfaces are
                                // hidden.
                                for (int i = 0; i < lContourSurf.Count; i++)
                                {
                                    CustomEntity ce = _entities[lContourSurf[i]];
                                    ce.IsVisible = false;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Projects each given curve onto the plane of face iSurf and adds each surviving curve as
        /// its own "chamfer" inner loop. The outer edges and the other entities are left unchanged.
        /// </summary>
        private void UpdateCustomEntityFromContoursSurfaces(int iSurf, List<ICurve> lCurvesIntersectOtherSide)
        {
            if (iSurf > -1 && lCurvesIntersectOtherSide != null)
            {
                CustomEntity refEntity = _entities[iSurf];
                if (!refEntity.IsPlanar || refEntity.PlanarPlane == null)
                {
                    return;
                }                
                List<ICurve> lICCTemp = new List<ICurve>();
                Entity ent;
                List<Point3D> lTestPts = new List<Point3D>();
                foreach (ICurve v in lCurvesIntersectOtherSide)
                {
                    ent = v as Entity;
                    if (ent.Vertices == null)
                    {
                        ent.Regen(UnfoldSettings.UserMode._dTolerance);
                    }
                    lTestPts.Clear();

                    foreach (var y in ent.Vertices)
                    {
                        lTestPts.Add(refEntity.PlanarPlane.PointAt(
                            refEntity.PlanarPlane.Project(y)));
                    }
                    // As in the other overload, a curve that collapses to two coincident points on
                    // the plane is dropped.
                    if (lTestPts.Count == 2 && lTestPts[0].DistanceTo(lTestPts[1]) < UnfoldSettings.UserMode._dTolerance)
                    {
                        continue;
                    }
                    CustomEdge ce = new CustomEdge(lTestPts);
                    lICCTemp.Add(ce.GetCurve());
                }
                if (lICCTemp.Count > 0)
                {                   
                    CompositeCurve cc = null;
                    if (lICCTemp.Count > 0)
                    {
                        foreach (ICurve item in lICCTemp)
                        {
                            cc = CustomLib2D.CreateCompositeCurve(item);
                            cc.EntityData = "chamfer";
                            _entities[iSurf].IntLCCEdges.Add(cc);
                        }
                    }
                }
            }
        }

        #endregion   
    }
}
