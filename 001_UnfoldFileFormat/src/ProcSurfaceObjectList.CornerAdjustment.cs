/*
 * Builds replacement corner geometry for a folding object whose fold meets another folding object
 * with the same bend angle, and splices it into the object's ExtContourAdapt contour. Both public
 * methods first apply the same checks: the object must be a folding object, must have at least one
 * neighbour, and both it and its first neighbour must sit under a parent block. Each then walks
 * the neighbour list and chooses an exterior or interior construction. It generates a curved
 * profile with GenerateSinForm, trims it against a plane set dadj from the corner, and replaces
 * the straight edge at that corner. Objects are read from the shared procSurfObj list by the
 * indices that getProcSurfObjIndex and getProcSurfParentIndex return. The methods return 0 when
 * nothing changed, 1 after a replacement, and the first one returns -1 on a zero corner offset.
 */
using log4net;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using UnfoldSettings;
using UnfoldFileFormat;
using devDept.Eyeshot.Translators;
namespace UnfoldFileFormat
{
    public partial class ProcSurfaceObjectList
    {
        #region methods
        /// <summary>
        /// Returns 0 when no adjustment applies, 1 when at least one corner was replaced, and -1
        /// when a corner offset vector is zero. Corner chains are built per qualifying neighbour
        /// but kept in two shared variables, one for the start corner and one for the end corner.
        /// They are spliced once after the loop, so only the last chain built for each corner
        /// reaches the contour.
        /// </summary>
        public static int ComputeCornerAdjustmentForFoldingObject(ProcSurfaceObject obj1)
        {
            int iModif = 0;
            if (!obj1.FoldingObject)
                return iModif;//no adjustement required
            // Corner offset is CornerAdjustmentRadius when positive, else 0.01, then capped at
            // 0.375 × Radius. Example: Radius 2 with CornerAdjustmentRadius 1 gives min(1, 0.75) =
            // 0.75; Radius 0.02 with no setting gives min(0.01, 0.0075) = 0.0075.
            double dadj = (obj1.CornerAdjustmentRadius > 0.0) ? obj1.CornerAdjustmentRadius : 0.01;
            dadj = (dadj > 0.375 * obj1.Radius) ? 0.375 * obj1.Radius : dadj;
            Point3D pOrigEdgeP1 = obj1.OrigEdgeP1;
            Point3D pOrigEdgeP2 = obj1.OrigEdgeP2;
            if (obj1.SNeighbourList.Count() > 0)//take as reference the first neighboor of the list
            {
                // These indices into procSurfObj feed only the block order test below; iSec is
                // looked up again for every neighbour inside the loop.
                int iPrinc = getProcSurfObjIndex(obj1.ObjectName);
                int iSec = getProcSurfObjIndex(obj1.SNeighbourList.First().NeighboorName);

                double dTolerance = UserMode._dTolerance;

                Point3D pSecP1 = null;
                Point3D pSecP2 = null;
                Point3D pSelP;
                Point3D pSelEnd;
                Point3D pnewPStart = null;
                Point3D pnewPStartSec = null;
                Point3D pArcEnd = null;
                Point3D pnewPEnd = null;
                Point3D pnewPEndSec = null;
                // bExt selects the exterior construction, built on the folding end surfaces and
                // then moved back, over the interior one, built on the original edges. iAdj 2
                // flips the curve and widens the radius passed to ComputeLAdjusted.
                bool bExt = true;
                int iAdj = 0;
                int iParentPrinc = getProcSurfParentIndex(obj1.ObjectName);
                int iParentSec = getProcSurfParentIndex(obj1.SNeighbourList.First().NeighboorName);
                // Both the object and its first neighbour need a parent index above -1; otherwise
                // the method returns 0 with the contour untouched.
                if(iParentPrinc>-1 && iParentSec>-1) //folding object within a block
                {
                    if (iParentPrinc == iParentSec) //both forlding objects are within the same sketch block
                    {
                        // Same block: a first neighbour detected as UpDown or UpDownDT means no
                        // adjustment at all, and any other detection type uses the interior
                        // construction.
                        if (obj1.SNeighbourList.First().DetectionType == DetectionType.UpDown || obj1.SNeighbourList.First().DetectionType == DetectionType.UpDownDT)
                            return iModif;
                        else
                            bExt = false;
                    }
                    else //the folding objects are within different sketch blocks
                    {
                        Vector3D vDepOrientPrinc = procSurfObj[iParentPrinc].DepthDirection.Clone() as Vector3D;
                        Vector3D vDepOrientSec = procSurfObj[iParentSec].DepthDirection.Clone() as Vector3D;
                        // Parents whose depth directions lie within the user tolerance of each
                        // other use the interior construction.
                        if (CustomLib3D.DistanceTo(vDepOrientPrinc, vDepOrientSec) < UserMode._dTolerance)
                            bExt = false;

                        // Order test on procSurfObj. If the entry right after the neighbour is
                        // this object's parent block, the interior construction with iAdj 2 is
                        // used. If the entry right after this object is the neighbour's parent
                        // block, the exterior one with iAdj 2 is used. The bounds checks keep the
                        // +1 index inside the list.
                        if (iSec + 1 < procSurfObj.Count && procSurfObj[iSec + 1].ObjectName == obj1.ParentBlockName)
                        {
                            bExt = false;
                            iAdj = 2;
                        }
                        else if (iPrinc + 1 < procSurfObj.Count && procSurfObj[iPrinc + 1].ObjectName == procSurfObj[iSec].ParentBlockName)
                        {
                            bExt = true;
                            iAdj = 2;
                        }
                    }
                }
                else
                    return iModif;

                double Radius = obj1.Radius;
                // Radius and tFinite are overwritten by ComputeLAdjusted for each neighbour; their
                // product scales the generated curve.
                double tFinite = 1;
                double dAngle = obj1.Angle * Math.PI / 180.0;
                CustomContour oCustomContourAdj = null;
                CustomContour oCustomContourAdj2 = null;
                bool bAdj1 = false;
                bool bAdj2 = false;
                // pSelP and pSelEnd are the ends of this object's folding end surface. The curve
                // direction, the exterior projections and the final translation all come from
                // them, so without them no corner is built.
                obj1.getEndSurfaceFolding(out pSelP, out pSelEnd);
                if (pSelP == null || pSelEnd == null)
                    return iModif;
                foreach (NeighboorDetection _DetectedType in obj1.SNeighbourList)
                {
                    // Only plain UpDown entries are skipped here; UpDownDT neighbours go on to the
                    // angle test. Entries naming the object itself are skipped as well.
                    if (_DetectedType.DetectionType == DetectionType.UpDown)
                        continue;

                    if (_DetectedType.NeighboorName == obj1.ObjectName)
                        continue;

                    string sElmt = _DetectedType.NeighboorName;
                    pnewPStart = null;
                    pnewPEnd = null;
                    // iAdj is set again on every pass, whatever the block order test gave. It is 2
                    // only when the first entry of the list was detected as BissectorExt, and 0
                    // otherwise.
                    iAdj = (obj1.SNeighbourList[0].DetectionType == DetectionType.BissectorExt) ? 2 : 0;
                    Vector3D vDirFolding = obj1.GetParentOrientedDepthDirection();
                    // Only a folding neighbour whose bend angle differs by less than the user
                    // tolerance gets a corner.
                    if (Math.Abs(obj1.Angle - getProcSurfObjAngle(sElmt)) < dTolerance &&
                        getProcSurfObjIsFoldingObject(sElmt))
                    {
                        Radius = obj1.Radius;
                        tFinite = 1;

                        iSec = getProcSurfObjIndex(sElmt);
                        if (iSec >= 0)
                        {
                            ProcSurfaceObject objSec = procSurfObj[iSec];
                            Point3D pSecStart;
                            Point3D pSecEnd;
                            objSec.getEndSurfaceFolding(out pSecStart, out pSecEnd);
                            if (pSecStart == null || pSecEnd == null)
                                continue;

                            pSecP1 = objSec.OrigEdgeP1;
                            pSecP2 = objSec.OrigEdgeP2;
                            Vector3D vDirFoldingSec = objSec.GetParentOrientedDepthDirection();

                            Point3D pEnd = new Point3D();
                            // Choose the end point on the neighbour. With iAdj 2 on the exterior
                            // side it is the own edge end closest to the neighbour edge; when
                            // exterior, both edges are offset by their folding depth before
                            // projecting; otherwise pSelP is projected onto the neighbour's
                            // folding end.
                            if (iAdj == 2 && bExt)
                            {
                                Segment3D segment = new Segment3D(pSecP1, pSecP2);
                                Point3D pIPrinc = pOrigEdgeP1.ProjectTo(segment);
                                pEnd = pIPrinc.DistanceTo(pOrigEdgeP1) < pIPrinc.DistanceTo(pOrigEdgeP2) ? pOrigEdgeP1.Clone() as Point3D : pOrigEdgeP2.Clone() as Point3D;
                            }
                            else if (bExt)
                            {
                                Segment3D segment = new Segment3D(pSecP1 + vDirFoldingSec, pSecP2 + vDirFoldingSec);
                                Point3D pIPrinc = (pOrigEdgeP1 + vDirFolding).ProjectTo(segment);
                                pEnd = pIPrinc.DistanceTo(pOrigEdgeP1) < pIPrinc.DistanceTo(pOrigEdgeP2) ? pOrigEdgeP1 + vDirFolding : pOrigEdgeP2 + vDirFolding;
                            }
                            else
                            {
                                Segment3D segment = new Segment3D(pSecStart, pSecEnd);
                                pEnd = pSelP.ProjectTo(segment);
                            }
                            if (pEnd == null)
                                continue;

                            Segment3D segSel = new Segment3D(pSelP, pSelEnd);
                            Segment3D segSec = new Segment3D(pSecStart, pSecEnd);
                            // pIntSec is pSelP dropped onto the neighbour's folding end segment;
                            // it becomes the corner base in the exterior case.
                            Point3D pIntSec = pSelP.ProjectTo(segSec);
                            if (pIntSec == null)
                                continue;

                            // ddist1 and ddist2 are the distances from this object's P1 and P2 to
                            // the nearer end of the neighbour's original edge, and the smaller one
                            // picks the corner. Example: P1 0.1 away and P2 50 away builds the
                            // start corner at P1; a tie also picks P1.
                            double ddist1 = obj1.OrigEdgeP1.DistanceTo(pSecP1);
                            ddist1 = (obj1.OrigEdgeP1.DistanceTo(pSecP2) < ddist1) ? obj1.OrigEdgeP1.DistanceTo(pSecP2) : ddist1;
                            double ddist2 = obj1.OrigEdgeP2.DistanceTo(pSecP1);
                            ddist2 = (obj1.OrigEdgeP2.DistanceTo(pSecP2) < ddist2) ? obj1.OrigEdgeP2.DistanceTo(pSecP2) : ddist2;
                            if (ddist1 <= ddist2)
                            {
                                pnewPStart = bExt ? pIntSec : pOrigEdgeP1.Clone() as Point3D;
                                // pEnd is dropped onto the plane through the corner base normal to
                                // DepthDirection, so the offset vector from base to pnewPStartSec
                                // stays perpendicular to the depth direction.
                                Plane plan = new Plane(pnewPStart, obj1.DepthDirection);
                                Point2D paramPEnd = plan.Project(pEnd);
                                pnewPStartSec = plan.PointAt(paramPEnd);
                            }
                            else
                            {
                                pnewPEnd = bExt ? pIntSec : pOrigEdgeP2.Clone() as Point3D;
                                Plane plan = new Plane(pnewPEnd, obj1.DepthDirection);
                                Point2D paramPEnd = plan.Project(pEnd);
                                pnewPEndSec = plan.PointAt(paramPEnd);
                            }

                            if (bExt)
                            {
                                // ComputeLAdjusted gives the curve radius and tFinite for the two
                                // segments, using the folding end segments when exterior and the
                                // original edges when interior. With iAdj 2 the sheet thickness is
                                // added first, e.g. Radius 2 and thickness 1 pass 3.
                                ComputeLAdjusted(pSelP, pSelEnd, pSecStart, pSecEnd, (iAdj == 2) ? obj1.Radius + obj1.SheetThickness : obj1.Radius,
                                    out Radius, out tFinite, out double dX);
                            }
                            else
                            {
                                ComputeLAdjusted(pOrigEdgeP1, pOrigEdgeP2, pSecP1, pSecP2, (iAdj == 2) ? obj1.Radius + obj1.SheetThickness : obj1.Radius,
                                    out Radius, out tFinite, out double dX);
                            }

                            // Start corner: pStart lies dadj from the base toward the neighbour,
                            // and pExtMark lies a further dadj sideways along v1, the cross
                            // product of that offset and the depth direction.
                            if (pnewPStart != null && pnewPStartSec != null)
                            {
                                Vector3D vStart = new Vector3D(pnewPStart, pnewPStartSec);
                                if (vStart.IsZero)
                                {
                                    // A zero offset cannot be scaled to dadj, so the method stops
                                    // with -1. No ExtContourAdapt replacement has been made yet by
                                    // this call, since splicing only runs after the loop.
                                    return -1;
                                }
                                vStart.Length = dadj;
                                Point3D pStart = pnewPStart + vStart;
                                Vector3D v1 = Vector3D.Cross(vStart, obj1.DepthDirection);
                                v1.Length = dadj;
                                Vector3D v2 = new Vector3D(pSelEnd, pSelP);
                                List<Point3D> arcPoints;
                                Point3D pExtMark;
                                // With iAdj 2 the curve runs back along the fold end (-v2) and
                                // against Direction. Otherwise it runs along v2, against Direction
                                // on the exterior side and along Direction on the interior side.
                                if (iAdj == 2)
                                {
                                    arcPoints = GenerateSinForm(pnewPStart, -1.0 * v2, -1 * obj1.Direction, dAngle, obj1.Radius, 1.0 * tFinite * Radius);
                                    pExtMark = pStart + v1;
                                }
                                else
                                {
                                    arcPoints = bExt ? GenerateSinForm(pnewPStart, v2, -1 * obj1.Direction, dAngle, obj1.Radius, tFinite * Radius) :
                                        GenerateSinForm(pnewPStart, v2, obj1.Direction, dAngle, obj1.Radius, tFinite * Radius);
                                    pExtMark = pStart + v1;
                                }

                                // An empty curve leaves the start corner as it was for this
                                // neighbour.
                                if (arcPoints.Count() <= 0)
                                    continue;

                                Curve arc = new Curve(2, arcPoints);
                                pArcEnd = arcPoints.Last().Clone() as Point3D;
                                // The plane through pExtMark with normal v1 cuts the curve at the
                                // point where the straight offset part of the chain meets it.
                                Point3D[] pIntSel = arc.IntersectWith(new Plane(pExtMark, v1), tolerance);
                                // No cut: the corner becomes one straight edge between the curve
                                // end and the base. It runs from curve end to base on the exterior
                                // side and from base to curve end on the interior side.
                                if (pIntSel == null || pIntSel.Count() == 0)
                                {
                                    oCustomContourAdj = new CustomContour();
                                    if (bExt)
                                        oCustomContourAdj.AddEdge(new CustomEdge(0, pArcEnd, pnewPStart));
                                    else
                                        oCustomContourAdj.AddEdge(new CustomEdge(0, pnewPStart, pArcEnd));
                                }
                                else
                                {
                                    // With a cut, the first intersection is used and GetSegment
                                    // trims the curve at it. The exterior chain is the reversed
                                    // trimmed curve and then a line into the base. The interior
                                    // chain is a kind-1 edge from the base to pExtMark with
                                    // pextMark as its third point, a line to pInt, and then the
                                    // trimmed curve.
                                    Point3D pInt = pIntSel[0];
                                    Vector3D ext = new Vector3D(pStart, new Segment3D(pnewPStart, pExtMark).MidPoint);
                                    ext.Length = dadj;
                                    // ext points from pStart toward the midpoint of base and
                                    // pExtMark with length dadj; iAdj 2 puts the third point on
                                    // the opposite side of pStart.
                                    Point3D pextMark = (iAdj == 2) ? pStart - ext : pStart + ext;
                                    List<Point3D> arcPointsTrim = GetSegment(arcPoints, pInt);
                                    oCustomContourAdj = new CustomContour();
                                    if (bExt)
                                    {
                                        List<Point3D> arcPointsInv = MathUtils.InverseOrder(arcPointsTrim);
                                        oCustomContourAdj.AddEdge(new CustomEdge(arcPointsInv, true));
                                        oCustomContourAdj.AddEdge(new CustomEdge(0, pInt, pnewPStart));
                                    }
                                    else
                                    {
                                        oCustomContourAdj.AddEdge(new CustomEdge(1, pnewPStart, pExtMark, pextMark));
                                        oCustomContourAdj.AddEdge(new CustomEdge(0, pExtMark, pInt));
                                        oCustomContourAdj.AddEdge(new CustomEdge(arcPointsTrim, true));
                                    }
                                }
                                // Exterior chains are built on the folding end surface. The
                                // translation maps P1's foot on that surface, stepped back by
                                // Direction, onto P1 itself, which moves the chain onto the
                                // original edge.
                                if (bExt)
                                {
                                    Segment3D segmentPlie = new Segment3D(pSelP, pSelEnd);
                                    Point3D pPlie = pOrigEdgeP1.ProjectTo(segmentPlie);
                                    Vector3D translation = new Vector3D(pPlie - obj1.Direction, pOrigEdgeP1);
                                    oCustomContourAdj.Translate(translation);
                                }
                                bAdj1 = true;
                            }
                            // End corner: built like the start corner at pnewPEnd, but with v2End
                            // running from pSelP to pSelEnd and the side mark pExtEndMark taken
                            // with -v1.
                            if (pnewPEnd != null && pnewPEndSec != null)
                            {
                                Vector3D vEnd = new Vector3D(pnewPEnd, pnewPEndSec);
                                if (vEnd.IsZero)
                                {
                                    return -1;
                                }
                                vEnd.Length = dadj;
                                Point3D pend = pnewPEnd + vEnd;
                                Vector3D v1 = Vector3D.Cross(vEnd, obj1.DepthDirection);
                                v1.Length = dadj;
                                Vector3D v2End = new Vector3D(pSelP, pSelEnd);
                                List<Point3D> arcPointsEnd;
                                Point3D pExtEndMark;
                                if (iAdj == 2)
                                {
                                    arcPointsEnd = GenerateSinForm(pnewPEnd, -1.0 * v2End, -1 * obj1.Direction, dAngle, obj1.Radius, tFinite * Radius);
                                    pExtEndMark = pend - v1;
                                }
                                else
                                {
                                    arcPointsEnd = bExt ? GenerateSinForm(pnewPEnd, v2End, -1 * obj1.Direction, dAngle, obj1.Radius, tFinite * Radius) :
                                        GenerateSinForm(pnewPEnd, v2End, obj1.Direction, dAngle, obj1.Radius, tFinite * Radius);
                                    pExtEndMark = pend - v1;
                                }

                                if (arcPointsEnd.Count() > 0)
                                {
                                    Curve arcEnd = new Curve(2, arcPointsEnd);
                                    // From here pSecStart holds the end of the generated curve
                                    // rather than the neighbour's folding end.
                                    pSecStart = arcPointsEnd.Last().Clone() as Point3D;

                                    Point3D[] pIntSelEnd = arcEnd.IntersectWith(new Plane(pExtEndMark, v1), tolerance);
                                    if (pIntSelEnd == null || pIntSelEnd.Count() == 0)
                                    {
                                        oCustomContourAdj2 = new CustomContour();
                                        if (bExt)
                                            oCustomContourAdj2.AddEdge(new CustomEdge(0, pnewPEnd, pSecStart));
                                        else
                                            oCustomContourAdj2.AddEdge(new CustomEdge(0, pSecStart, pnewPEnd));
                                    }
                                    else
                                    {
                                        Point3D pInt = pIntSelEnd[0];
                                        Vector3D ext = new Vector3D(pend, new Segment3D(pnewPEnd, pExtEndMark).MidPoint);
                                        ext.Length = dadj;
                                        Point3D pextMark = (iAdj == 2) ? pend - ext : pend + ext;
                                        List<Point3D> arcPointsTrim = GetSegment(arcPointsEnd, pInt);
                                        oCustomContourAdj2 = new CustomContour();
                                        // Edge order mirrors the start corner. The exterior chain
                                        // leaves the base toward pInt and then follows the trimmed
                                        // curve. The interior chain follows the reversed curve,
                                        // goes to pExtEndMark and ends with the kind-1 edge back
                                        // into the base.
                                        if (bExt)
                                        {
                                            oCustomContourAdj2.AddEdge(new CustomEdge(0, pnewPEnd, pInt));
                                            oCustomContourAdj2.AddEdge(new CustomEdge(arcPointsTrim, true));
                                        }
                                        else
                                        {
                                            List<Point3D> arcPointsInv = MathUtils.InverseOrder(arcPointsTrim);
                                            oCustomContourAdj2.AddEdge(new CustomEdge(arcPointsInv, true));
                                            oCustomContourAdj2.AddEdge(new CustomEdge(0, pInt, pExtEndMark));
                                            oCustomContourAdj2.AddEdge(new CustomEdge(1, pExtEndMark, pnewPEnd, pextMark));
                                        }
                                    }
                                    if (bExt)
                                    {
                                        Segment3D segmentPlie = new Segment3D(pSelP, pSelEnd);
                                        Point3D pPlie = pOrigEdgeP1.ProjectTo(segmentPlie);
                                        Vector3D translation = new Vector3D(pPlie - obj1.Direction, pOrigEdgeP1);
                                        oCustomContourAdj2.Translate(translation);
                                    }
                                    bAdj2 = true;
                                }
                            }
                        }
                    }
                }

                // The straight edge P1→P1+Direction is replaced by the start chain and
                // P2+Direction→P2 by the end chain. Either replacement alone is enough to report
                // 1.
                if (bAdj1 || bAdj2)
                {
                    if (bAdj1)
                        obj1.ExtContourAdapt.Replace(new CustomEdge(0, pOrigEdgeP1, pOrigEdgeP1 + obj1.Direction), oCustomContourAdj.Edges);
                    if (bAdj2)
                        obj1.ExtContourAdapt.Replace(new CustomEdge(0, pOrigEdgeP2 + obj1.Direction, pOrigEdgeP2), oCustomContourAdj2.Edges);
                    iModif = 1;
                }
            }
            return iModif;
        }

        
        /// <summary>
        /// Variant that picks exterior or interior from the detection types in the neighbour list
        /// and derives the curve radius from the bend angle instead of ComputeLAdjusted. It builds
        /// one corner per qualifying neighbour and splices each into ExtContourAdapt at once. It
        /// returns 0 when nothing changed and 1 after any replacement.
        /// </summary>
        public static int ComputeCornerAdjustmentForFoldingObjectNew(ProcSurfaceObject obj1)
        {
            int iModif = 0;
            if (!obj1.FoldingObject)
                return iModif;//no adjustement required

            // Same offset rule as the method above: a positive CornerAdjustmentRadius or 0.01,
            // capped at 0.375 × Radius.
            double dadj = (obj1.CornerAdjustmentRadius > 0.0) ? obj1.CornerAdjustmentRadius : 0.01;
            dadj = (dadj > 0.375 * obj1.Radius) ? 0.375 * obj1.Radius : dadj;
            Point3D pOrigEdgeP1 = obj1.OrigEdgeP1;
            Point3D pOrigEdgeP2 = obj1.OrigEdgeP2;

            if (obj1.SNeighbourList.Count() > 0)//take as reference the first neighboor of the list
            {
                int iPrinc = getProcSurfObjIndex(obj1.ObjectName);
                int iSec = getProcSurfObjIndex(obj1.SNeighbourList.First().NeighboorName);
                double dTolerance = UserMode._dTolerance;

                Point3D pSecP1 = null;
                bool bExt = true;
                int iAdj = 0;

                int iParentPrinc = getProcSurfParentIndex(obj1.ObjectName);
                int iParentSec = getProcSurfParentIndex(obj1.SNeighbourList.First().NeighboorName);
                if (iParentPrinc > -1 && iParentSec > -1) //folding object within a block
                {
                    // Unlike the method above, a shared parent block does not end the method early
                    // for UpDown neighbours; it only selects the interior construction.
                    if (iParentPrinc == iParentSec) //both forlding objects are within the same sketch block
                        bExt = false;
                    else //the folding objects are within different sketch blocks
                    {
                        Vector3D vDepOrientPrinc = procSurfObj[iParentPrinc].DepthDirection.Clone() as Vector3D;
                        Vector3D vDepOrientSec = procSurfObj[iParentSec].DepthDirection.Clone() as Vector3D;
                        if (CustomLib3D.DistanceTo(vDepOrientPrinc, vDepOrientSec) < UserMode._dTolerance)
                            bExt = false;

                        // Same block order test on procSurfObj as above, giving iAdj 2 with
                        // interior or exterior construction.
                        if (iSec + 1 < procSurfObj.Count && procSurfObj[iSec + 1].ObjectName == obj1.ParentBlockName)
                        {
                            bExt = false;
                            iAdj = 2;
                        }
                        else if (iPrinc + 1 < procSurfObj.Count && procSurfObj[iPrinc + 1].ObjectName == procSurfObj[iSec].ParentBlockName)
                        {
                            bExt = true;
                            iAdj = 2;
                        }
                    }
                }
                else
                    return iModif;

                double dAngle = obj1.Angle * Math.PI / 180.0;
                obj1.getEndSurfaceFolding(out Point3D pSelP, out Point3D pSelEnd);
                if (pSelP == null || pSelEnd == null)
                    return iModif;

                // The block-based bExt and iAdj are replaced here, and the parent checks above
                // only decide whether the method goes on. The first BissectorInt or BissectorExt
                // entry in the list decides. BissectorInt gives exterior with iAdj 0, and
                // BissectorExt gives exterior with iAdj 2. With neither, the interior construction
                // with iAdj 0 is used.
                bExt = false;
                iAdj = 0;
                foreach (NeighboorDetection _DetectedType in obj1.SNeighbourList)
                {
                    if (_DetectedType.DetectionType == DetectionType.BissectorInt)
                    {
                        bExt = true;
                        break;
                    }
                    else if(_DetectedType.DetectionType == DetectionType.BissectorExt)
                    {
                        bExt = true;
                        iAdj = 2;
                        break;
                    }
                }

                foreach (NeighboorDetection _DetectedType in obj1.SNeighbourList)
                {
                    if (_DetectedType.DetectionType == DetectionType.UpDown)
                        continue;

                    if (_DetectedType.NeighboorName == obj1.ObjectName)
                        continue;

                    string sElmt = _DetectedType.NeighboorName;
                    // A fresh contour for each neighbour, since each one is spliced into
                    // ExtContourAdapt before the next pass.
                    CustomContour oCustomContourAdj = null;
                    Point3D pnewPEnd = null;
                    Vector3D vDirFolding = obj1.GetParentOrientedDepthDirection();
                    // Same-angle folding neighbours only; unlike the method above, a difference
                    // exactly equal to the tolerance still qualifies.
                    if (Math.Abs(obj1.Angle - getProcSurfObjAngle(sElmt)) <= dTolerance &&
                        getProcSurfObjIsFoldingObject(sElmt))
                    {
                        iSec = getProcSurfObjIndex(sElmt);
                        if (iSec >= 0)
                        {
                            ProcSurfaceObject objSec = procSurfObj[iSec];

                            objSec.getEndSurfaceFolding(out Point3D pSecStart, out Point3D pSecEnd);

                            if (pSecStart == null || pSecEnd == null)
                                continue;

                            pSecP1 = objSec.OrigEdgeP1;
                            Point3D pSecP2 = objSec.OrigEdgeP2;
                            Vector3D vDirFoldingSec = objSec.GetParentOrientedDepthDirection();

                            // bOrder is true when P1 is at least as close as P2 to the neighbour's
                            // original edge ends. It picks the corner point, the curve direction,
                            // the sign of v1, the edge order and which straight edge is replaced.
                            double ddist1 = obj1.OrigEdgeP1.DistanceTo(pSecP1);
                            ddist1 = (obj1.OrigEdgeP1.DistanceTo(pSecP2) < ddist1) ? obj1.OrigEdgeP1.DistanceTo(pSecP2) : ddist1;
                            double ddist2 = obj1.OrigEdgeP2.DistanceTo(pSecP1);
                            ddist2 = (obj1.OrigEdgeP2.DistanceTo(pSecP2) < ddist2) ? obj1.OrigEdgeP2.DistanceTo(pSecP2) : ddist2;
                            bool bOrder = ddist1 <= ddist2;

                            Segment3D selSegmentExt = new Segment3D(pSecStart, pSecEnd);
                            Segment3D secSegmentExt = new Segment3D(pSecP1, pSecP2);
                            Point3D pnewPStart = null;
                            Point3D pEnd = null;
                            Point3D pnewPStartSec = null;
                            Point3D pEndsec = null;
                            double Radius;
                            // Exterior with iAdj 2: both neighbour segments are shifted by depth,
                            // and points are projected in the shifted frame and shifted back.
                            // Exterior with iAdj 0: the base is pSelP projected on the neighbour's
                            // folding end. Interior: the base is the chosen corner point, and pEnd
                            // is pSelP projected on the neighbour's folding end.
                            if (bExt)
                            {
                                if (iAdj == 2)
                                {
                                    selSegmentExt = new Segment3D(pSecStart + objSec.DepthDirection, pSecEnd + objSec.DepthDirection);
                                    pnewPStart = (pSelP + obj1.DepthDirection).ProjectTo(selSegmentExt) - obj1.DepthDirection;

                                    pnewPStartSec = pnewPStart.Clone() as Point3D;
                                    secSegmentExt = new Segment3D(pSecP1 + vDirFoldingSec, pSecP2 + vDirFoldingSec);
                                    pEnd = (pOrigEdgeP1 + vDirFolding).ProjectTo(secSegmentExt) - vDirFolding;
                                    pEndsec = pEnd.Clone() as Point3D;
                                    Radius = pnewPStart.DistanceTo(pEndsec.ProjectTo(selSegmentExt));
                                }
                                else
                                {
                                    pnewPStart = pSelP.ProjectTo(selSegmentExt);
                                    pnewPStartSec = pnewPStart.Clone() as Point3D;
                                    pEnd = pOrigEdgeP1.ProjectTo(secSegmentExt);
                                    pEndsec = (bOrder) ? pOrigEdgeP1.Clone() as Point3D : pOrigEdgeP2.Clone() as Point3D;
                                    Radius = pnewPStart.DistanceTo(pEndsec.ProjectTo(selSegmentExt));
                                }
                            }
                            else
                            {
                                pnewPStartSec = pOrigEdgeP1.ProjectTo(secSegmentExt);
                                pnewPStart = bOrder ? pOrigEdgeP1.Clone() as Point3D : pOrigEdgeP2.Clone() as Point3D;
                                pEndsec = pSelP.ProjectTo(selSegmentExt);
                                pEnd = pEndsec.Clone() as Point3D;
                                Radius = pnewPStart.DistanceTo(pEndsec.ProjectTo(secSegmentExt));
                            }

                            #region create section data to use the section method
                            Plane plan = new Plane(pnewPStart, obj1.DepthDirection);
                            Point2D paramPEnd = plan.Project(pEndsec);
                            plan.PointAt(paramPEnd);
                            // The bend angle is folded into 0..π/2: 120° (2.094 rad) becomes π −
                            // 2.094 = 60°, while 90° stays 90°.
                            double danglehalf = (dAngle <= CustomLib3D._dHalfPI) ? dAngle : Math.PI - dAngle;

                            // Curve radius from the bend: R / (1 + sin a) with iAdj 2, else R ·
                            // sin a. Example with R 2: at 90°, sin 1 gives 1 and 2; at 30°, sin
                            // 0.5 gives 1.333 and 1.
                            Radius = (iAdj == 2) ? obj1.Radius / (1.0 + Math.Sin(danglehalf)) : obj1.Radius * Math.Sin(danglehalf);
                            #endregion


                            // vec1 runs from pSelEnd to pSelP when bOrder and the other way
                            // otherwise. iAdj 2 negates it. Exterior curves bend against Direction
                            // and interior ones along it.
                            Vector3D vec1 = (bOrder) ? new Vector3D(pSelEnd, pSelP) : new Vector3D(pSelP, pSelEnd);
                            Vector3D v1Section = (iAdj == 2) ? -1.0 * vec1 : vec1.Clone() as Vector3D;

                            Vector3D vDirSection = (bExt) ? -1.0 * obj1.Direction : 1.0 * obj1.Direction;
                            // vStart goes from pnewPStartSec to pEnd, scaled to dadj. pstart is
                            // the base stepped along it, and v1, perpendicular to it and to the
                            // depth direction, has its sign set by bOrder.
                            Vector3D vStart = new Vector3D(pnewPStartSec, pEnd);
                            vStart.Length = dadj;
                            Point3D pstart = pnewPStart + vStart;
                            Vector3D v1 = (bOrder) ? Vector3D.Cross(obj1.DepthDirection, vStart) : Vector3D.Cross(vStart, obj1.DepthDirection);
                            v1.Length = dadj;
                            List<Point3D> arcPoints = GenerateSinForm(pnewPStart, v1Section, vDirSection, dAngle, obj1.Radius, Radius);
                           
                            // Side of the mark: exterior with iAdj 0 gives pstart + v1, and
                            // exterior with iAdj 2 gives pstart − v1. Interior, which always has
                            // iAdj 0 here, gives pstart − v1.
                            Point3D pextMark = (bExt ^ iAdj == 2) ? pstart + v1 : pstart - v1;
                            if (arcPoints.Count() > 0)
                            {
                                Curve arc = new Curve(2, arcPoints);
                                pnewPEnd = arcPoints.Last().Clone() as Point3D;

                                #region search corner adjustment data

                                Point3D[] pIntSel = arc.IntersectWith(new Plane(pextMark, v1), tolerance);

                                // No cut: the whole curve forms the corner. It is kept as
                                // generated when exactly one of bExt and bOrder is true, and
                                // reversed otherwise.
                                if (pIntSel == null || pIntSel.Count() == 0)
                                {
                                    oCustomContourAdj = new CustomContour();
                                    if (bExt ^ bOrder)
                                        oCustomContourAdj.AddEdge(new CustomEdge(arcPoints, true));
                                    else
                                    {
                                        List<Point3D> arcPointsInv = MathUtils.InverseOrder(arcPoints);
                                        oCustomContourAdj.AddEdge(new CustomEdge(arcPointsInv, true));
                                    }
                                }
                                else
                                {
                                    // With a cut, GetSegment trims the curve at the first
                                    // intersection, and pCornerMark sits dadj from pstart toward
                                    // the midpoint of base and mark. The chain is a kind-1 edge
                                    // from the base to pextMark through pCornerMark, a line to
                                    // pInt and the trimmed curve. The same chain is reversed when
                                    // bExt and bOrder agree.
                                    Point3D pInt = pIntSel[0];
                                    Vector3D ext = new Vector3D(pstart, new Segment3D(pnewPStart, pextMark).MidPoint);
                                    ext.Length = dadj;
                                    Point3D pCornerMark = pstart + ext;
                                    List<Point3D> arcPointsTrim = GetSegment(arcPoints, pInt);
                                    oCustomContourAdj = new CustomContour();

                                    if (bExt ^ bOrder)
                                    {
                                        oCustomContourAdj.AddEdge(new CustomEdge(1, pnewPStart, pextMark, pCornerMark));
                                        oCustomContourAdj.AddEdge(new CustomEdge(0, pextMark, pInt));
                                        oCustomContourAdj.AddEdge(new CustomEdge(arcPointsTrim, true));
                                    }
                                    else
                                    {
                                        List<Point3D> arcPointsInv = MathUtils.InverseOrder(arcPointsTrim);
                                        oCustomContourAdj.AddEdge(new CustomEdge(arcPointsInv, true));
                                        oCustomContourAdj.AddEdge(new CustomEdge(0, pInt, pextMark));
                                        oCustomContourAdj.AddEdge(new CustomEdge(1, pextMark, pnewPStart, pCornerMark));
                                    }
                                }
                                // As above, exterior chains built on the folding end surface are
                                // moved so that P1's foot on it, stepped back by Direction, lands
                                // on P1.
                                if (bExt)
                                {
                                    Segment3D segmentPlie = new Segment3D(pSelP, pSelEnd);
                                    Point3D pPlie = pOrigEdgeP1.ProjectTo(segmentPlie);
                                    Vector3D translation = new Vector3D(pPlie - obj1.Direction, pOrigEdgeP1);
                                    oCustomContourAdj.Translate(translation);
                                }
                                // Spliced at once for this neighbour: the edge P1→P1+Direction
                                // when bOrder, else P2+Direction→P2.
                                if (bOrder)
                                {
                                    obj1.ExtContourAdapt.Replace(new CustomEdge(0, pOrigEdgeP1, pOrigEdgeP1 + obj1.Direction), oCustomContourAdj.Edges);
                                }
                                else
                                {
                                    obj1.ExtContourAdapt.Replace(new CustomEdge(0, pOrigEdgeP2 + obj1.Direction, pOrigEdgeP2), oCustomContourAdj.Edges);
                                }
                                iModif = 1;

                                #endregion
                            }
                        }
                    }
                }
            }
            return iModif;
        }
        private static void AnalyseCornerAdjustment(Point3D pStart, Point3D pCenter, Point3D b, Curve arc, Vector3D v1)
        {
        }
        #endregion
    }
}
