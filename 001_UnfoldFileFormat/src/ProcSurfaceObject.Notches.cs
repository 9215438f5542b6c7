/*
 * Edits the outline of a surface object: it cuts notches into an edge of the adapted exterior
 * contour, offsets a span of an edge, or trims the whole face along a notch pattern and rebuilds
 * its contours. The three methods share extContourAdapt, extContourOrig, intContour, the original
 * edge endpoints _origEdgeP1/_origEdgeP2, depthDirection and the bFoldingObject flag. Each one
 * returns false at once for a folding object. Each one first moves both input points back by
 * depthDirection when p1 lies in the plane through _origEdgeP1. Results replace the old contour as
 * a whole, and the old contour is disposed first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Xml.Serialization;
using System.Resources;
using System.Drawing.Imaging;

using System.Xml.XPath;

using devDept.Geometry;
using devDept.Eyeshot.Entities;

using UnfoldSettings;

namespace UnfoldFileFormat
{
    public partial class ProcSurfaceObject
    {
        /// <summary>
        /// Finds each edge of extContourAdapt that holds both points and rebuilds it into a new
        /// contour. It returns true if any edge matched. dWidth and dDepth size the rectangular
        /// detours beside the span. bForce only matters when the span reaches both ends of an edge.
        /// </summary>
        public bool AddNotch(Point3D point1, Point3D point2, double dDepth, double dWidth, bool bForce)
        {
            // Works on clones, so the caller's points keep their values while they are shifted and
            // swapped below.
            Point3D p1 = point1.Clone() as Point3D;
            Point3D p2 = point2.Clone() as Point3D;

            double dTol = UserMode._dTolerance;
            CustomContour newContourAdapt = new CustomContour();
            bool bFound = false;
            Segment3D segment = null;
            // Folding objects are not notched and report false.
            if (bFoldingObject)
                return bFound;
            Plane plane1 = new Plane(_origEdgeP1, depthDirection);
            Plane plane2 = new Plane(p1, depthDirection);
            // Both planes have depthDirection as their normal, so Coincident means p1 lies in the
            // plane of _origEdgeP1. In that case both points step back by one depthDirection
            // before they are matched to edges.
            if (MathUtils.Intersection(plane1, plane2, out segment).Equals(planeIntersectionType.Coincident))
            {
                // planes are coincident
                p1 -= depthDirection;
                p2 -= depthDirection;
            }
            // Crossing the contour normal with the width direction gives a depth direction that
            // lies in the contour plane and is perpendicular to the edge.
            Vector3D vAlter = extContourAdapt.GetNormal();
            // Every edge ends up in newContourAdapt in order, either replaced by notch edges or
            // added unchanged at the bottom of the loop.
            for (int i = 0; i < extContourAdapt.Edges.Count(); i++)
            {
                CustomEdge edge = extContourAdapt.Edges[i];
                segment = new Segment3D(edge.P0, edge.P1);
                if (CustomLib2D.AreIncluded(segment, p1, p2))
                {
                    double dist1 = p1.DistanceTo(edge.P0);
                    double dist2 = p2.DistanceTo(edge.P0);

                    // Orders the pair so that p1 is nearer edge.P0. Example: for an edge from
                    // (0,0) to (10,0) with p1=(7,0) and p2=(3,0), the swap gives p1=(3,0) and
                    // p2=(7,0).
                    if (dist1 > dist2)
                    {
                        Point3D pNew = p1.Clone() as Point3D;
                        p1 = p2.Clone() as Point3D;
                        p2 = pNew;
                    }
                    // dist1 is the room before p1 and dist2 the room after p2. A detour of width
                    // dWidth fits on a side only when its room exceeds dTol + dWidth. Example:
                    // edge length 10, span 3 to 7, width 1, tol 0.01; both rooms are 3 > 1.01, so
                    // both detours are built.
                    dist1 = p1.DistanceTo(edge.P0);
                    dist2 = p2.DistanceTo(edge.P1);

                    // Both sides have room, so the edge becomes nine edges. It runs from edge.P0
                    // to p1Start, one width before p1, then out by dDepth, across by dWidth and
                    // back down to p1. It follows the span p1–p2, makes the mirrored detour ending
                    // at p3Start = p2 + width, and then continues to edge.P1. In the example
                    // above, p1Start is (2,0) and p3Start is (8,0).
                    if (dist1 > dTol + dWidth && dist2 > dTol + dWidth)
                    {
                        Vector3D vWidth = new Vector3D(p1, p2);
                        vWidth.Length = dWidth;
                        Vector3D vWidthRev = vWidth.Clone() as Vector3D;
                        vWidthRev.Negate();

                        Vector3D vDepth = Vector3D.Cross(vAlter, vWidth);
                        vDepth.Length = dDepth;

                        CustomEdge newEdge;
                        Point3D p1Start = p1 + vWidthRev;
                        Point3D p1End = p1Start + vDepth;
                        Point3D p2Start = p1 + vDepth;
                        Point3D p2End = p2 + vDepth;
                        Point3D p3Start = p2 + vWidth;
                        Point3D p3End = p3Start + vDepth;

                        newEdge = new CustomEdge(0, edge.P0, p1Start);
                        newContourAdapt.AddEdge(newEdge);
                        newEdge = new CustomEdge(0, p1Start, p1End);
                        newContourAdapt.AddEdge(newEdge);
                        newEdge = new CustomEdge(0, p1End, p2Start);
                        newContourAdapt.AddEdge(newEdge);
                        newEdge = new CustomEdge(0, p2Start, p1);
                        newContourAdapt.AddEdge(newEdge);
                        newEdge = new CustomEdge(0, p1, p2);
                        newContourAdapt.AddEdge(newEdge);
                        newEdge = new CustomEdge(0, p2, p2End);
                        newContourAdapt.AddEdge(newEdge);
                        newEdge = new CustomEdge(0, p2End, p3End);
                        newContourAdapt.AddEdge(newEdge);
                        newEdge = new CustomEdge(0, p3End, p3Start);
                        newContourAdapt.AddEdge(newEdge);
                        newEdge = new CustomEdge(0, p3Start, edge.P1);
                        newContourAdapt.AddEdge(newEdge);
                        bFound = true;
                        // continue skips the unchanged copy at the end of the loop, because the
                        // edge has already been replaced.
                        continue;
                    }
                    // Only the P0 side has room. The detour is built before p1, and the edge then
                    // runs straight from p1 to edge.P1, so p2 is not used here.
                    if (dist1 > dTol + dWidth)
                    {
                        Vector3D vWidth = new Vector3D(p1, p2);
                        vWidth.Length = dWidth;
                        Vector3D vWidthRev = vWidth.Clone() as Vector3D;
                        vWidthRev.Negate();

                        Vector3D vDepth = Vector3D.Cross(vAlter, vWidth);
                        vDepth.Length = dDepth;

                        CustomEdge newEdge;
                        Point3D p1Start = p1 + vWidthRev;
                        Point3D p1End = p1Start + vDepth;
                        Point3D p2End = p1 + vDepth;

                        newEdge = new CustomEdge(0, edge.P0, p1Start);
                        newContourAdapt.AddEdge(newEdge);
                        newEdge = new CustomEdge(0, p1Start, p1End);
                        newContourAdapt.AddEdge(newEdge);
                        newEdge = new CustomEdge(0, p1End, p2End);
                        newContourAdapt.AddEdge(newEdge);
                        newEdge = new CustomEdge(0, p2End, p1);
                        newContourAdapt.AddEdge(newEdge);
                        newEdge = new CustomEdge(0, p1, edge.P1);
                        newContourAdapt.AddEdge(newEdge);
                        bFound = true;
                        continue;
                    }
                    // Only the P1 side has room. The edge runs straight from edge.P0 to p2, and
                    // the detour from p2 out to p2Start = p2 + width follows.
                    if (dist2 > dTol + dWidth)
                    {
                        Vector3D vWidth = new Vector3D(p1, p2);
                        vWidth.Length = dWidth;
                        Vector3D vWidthRev = vWidth.Clone() as Vector3D;
                        vWidthRev.Negate();

                        Vector3D vDepth = Vector3D.Cross(vAlter, vWidth);
                        vDepth.Length = dDepth;

                        CustomEdge newEdge;
                        Point3D p2End = p2 + vDepth;
                        Point3D p2Start = p2 + vWidth;
                        Point3D p1End = p2Start + vDepth;

                        newEdge = new CustomEdge(0, edge.P0, p2);
                        newContourAdapt.AddEdge(newEdge);
                        newEdge = new CustomEdge(0, p2, p2End);
                        newContourAdapt.AddEdge(newEdge);
                        newEdge = new CustomEdge(0, p2End, p1End);
                        newContourAdapt.AddEdge(newEdge);
                        newEdge = new CustomEdge(0, p1End, p2Start);
                        newContourAdapt.AddEdge(newEdge);
                        newEdge = new CustomEdge(0, p2Start, edge.P1);
                        newContourAdapt.AddEdge(newEdge);
                        bFound = true;
                        continue;
                    }
                    

                    // p1 and p2 distance from points of edge is not greater than dTol + dWidth
                    Segment3D segm = new Segment3D(extContourAdapt.Edges[i].P0, extContourAdapt.Edges[i].P1);
                    // angle1 compares the reversed previous edge with this edge, and angle2
                    // compares this edge with the next edge. Each is π minus the angle between the
                    // two vectors, so both equal π/2 at a right-angle corner. For a straight joint
                    // angle1 is 0 and angle2 is π, because only the previous edge is reversed.
                    Vector3D vec1 = (Vector3D)segm;
                    Vector3D vec2;
                    // The first edge's predecessor is the last edge, which wraps around the closed
                    // contour.
                    if (i == 0)
                        vec2 = new Vector3D(extContourAdapt.Edges[extContourAdapt.Edges.Count - 1].P1, extContourAdapt.Edges[extContourAdapt.Edges.Count - 1].P0);
                    else
                        vec2 = new Vector3D(extContourAdapt.Edges[i - 1].P1, extContourAdapt.Edges[i - 1].P0);
                    double angle1 = Math.PI - Math.Acos(Vector3D.Dot(vec2, vec1) / (vec2.Length * vec1.Length));

                    vec1 = new Vector3D(extContourAdapt.Edges[i].P0, extContourAdapt.Edges[i].P1);
                    Vector3D vec3;
                    // For the last edge, the successor is newContourAdapt.Edges[0], the already
                    // rebuilt first edge, because that edge closes the new contour.
                    if (i == extContourAdapt.Edges.Count - 1)
                        vec3 = new Vector3D(newContourAdapt.Edges[0].P0, newContourAdapt.Edges[0].P1);
                    else
                        vec3 = new Vector3D(extContourAdapt.Edges[i + 1].P0, extContourAdapt.Edges[i + 1].P1);
                    double angle2 = Math.PI - Math.Acos(Vector3D.Dot(vec1, vec3) / (vec1.Length * vec3.Length));
                    
                    // Without bForce no detours are cut. The edge before is stretched to end at
                    // p1, the edge becomes p1–p2, and the edge after is made to start at p2.
                    // newContourAdapt.Edges[i - 1] is taken as the edge before, which matches only
                    // while each earlier edge was copied one-for-one.
                    if (!bForce)
                    {
                        // adjusting the extrema
                        if (i == 0)
                            extContourAdapt.Edges[extContourAdapt.Edges.Count - 1].P1 = p1;
                        else
                            newContourAdapt.Edges[i - 1].P1 = p1;
                        CustomEdge newEdge1 = new CustomEdge(0, p1, p2);
                        newContourAdapt.AddEdge(newEdge1);

                        if (i == extContourAdapt.Edges.Count() - 1)
                            newContourAdapt.Edges[0].P0 = p2;
                        else
                            extContourAdapt.Edges[i + 1].P0 = p2;
                    }
                    else
                    {
                        // With bForce, each corner of the span is handled on its own. A
                        // right-angle corner just joins at the span point; any other corner gets a
                        // detour.
                        Vector3D vWidth = new Vector3D(p1, p2);
                        vWidth.Length = dWidth;

                        Vector3D vDepth = Vector3D.Cross(vAlter, vWidth);
                        vDepth.Length = dDepth;

                        // A corner within the tolerance of square skips the intersection step;
                        // any other corner goes through the plane intersection path.
                        if (Math.Abs(angle1 - Math.PI / 2) > dTol)
                        {
                            CustomEdge newEdge;
                            // p1End lies dDepth from p1, and p1Start lies a further dWidth back
                            // along the edge direction. The edge before is cut where it meets the
                            // plane through p1Start across the width direction. The new edges run
                            // from that cut point to p1Start, across to p1End, down to p1 and
                            // along the span.
                            Point3D p1End = p1 + vDepth;
                            Point3D p1Start = p1End - vWidth;
                            Point3D pIntersection;
                            Plane planeIntersectionEdge = new Plane(p1Start, vWidth);
                            if (i == 0)
                            {
                                // For i == 0 the edge before is the last edge of extContourAdapt,
                                // which has not been copied yet. It is changed in place, and the
                                // change is carried over when the loop reaches it.
                                new Segment3D(extContourAdapt.Edges[extContourAdapt.Edges.Count - 1].P0, extContourAdapt.Edges[extContourAdapt.Edges.Count - 1].P1).IntersectWith(planeIntersectionEdge, out pIntersection);
                                
                                extContourAdapt.Edges[extContourAdapt.Edges.Count - 1].P1 = pIntersection;
                            }
                            else
                            {
                                new Segment3D(newContourAdapt.Edges[i - 1].P0, newContourAdapt.Edges[i - 1].P1).IntersectWith(planeIntersectionEdge, out pIntersection);
                                newContourAdapt.Edges[i - 1].P1 = pIntersection;
                            }
                            newEdge = new CustomEdge(0, pIntersection, p1Start);
                            newContourAdapt.AddEdge(newEdge);

                            newEdge = new CustomEdge(0, p1Start, p1End);
                            newContourAdapt.AddEdge(newEdge);

                            newEdge = new CustomEdge(0, p1End, p1);
                            newContourAdapt.AddEdge(newEdge);

                            newEdge = new CustomEdge(0, p1, p2);
                            newContourAdapt.AddEdge(newEdge);
                        }
                        else
                        {
                            // Square start corner: the edge before simply ends at p1, and the span
                            // follows.
                            if (i == 0)
                                extContourAdapt.Edges[extContourAdapt.Edges.Count - 1].P1 = p1;
                            else
                                newContourAdapt.Edges[i - 1].P1 = p1;

                            CustomEdge newEdge = new CustomEdge(0, p1, p2);
                            newContourAdapt.AddEdge(newEdge);
                        }

                        if (Math.Abs(angle2 - Math.PI / 2) > dTol)
                        {
                            CustomEdge newEdge;
                            // Mirrors the start corner. p2Start lies dDepth from p2 and p2End a
                            // further dWidth along the edge. The edge after is made to start where
                            // it meets the plane through p2End.
                            Point3D p2Start = p2 + vDepth;
                            Point3D p2End = p2Start + vWidth;
                            Point3D pIntersection;
                            Plane planeIntersectionEdge = new Plane(p2End, vWidth);
                            if (i == extContourAdapt.Edges.Count() - 1)
                            {
                                // For the last edge, the first rebuilt edge receives the new start
                                // point, so the contour stays closed.
                                new Segment3D(newContourAdapt.Edges[0].P0, newContourAdapt.Edges[0].P1).IntersectWith(planeIntersectionEdge, out pIntersection);
                                newContourAdapt.Edges[0].P0 = pIntersection;
                            }
                            else
                            {
                                new Segment3D(extContourAdapt.Edges[i + 1].P0, extContourAdapt.Edges[i + 1].P1).IntersectWith(planeIntersectionEdge, out pIntersection);
                                extContourAdapt.Edges[i + 1].P0 = pIntersection;
                            }

                            newEdge = new CustomEdge(0, p2, p2Start);
                            newContourAdapt.AddEdge(newEdge);


                            newEdge = new CustomEdge(0, p2Start, p2End);
                            newContourAdapt.AddEdge(newEdge);


                            newEdge = new CustomEdge(0, p2End, pIntersection);
                            newContourAdapt.AddEdge(newEdge);
                        }
                        else
                        {
                            // Square end corner: the edge after simply starts at p2.
                            if (i == extContourAdapt.Edges.Count() - 1)
                                newContourAdapt.Edges[0].P0 = p2;
                            else
                                extContourAdapt.Edges[i + 1].P0 = p2;
                        }
                    }

                    // Whichever branch ran, the edge counts as found and is not copied unchanged.
                    bFound = true;
                    continue;
                }
                newContourAdapt.AddEdge(edge);
            }
           
            // The old contour is disposed and replaced. When nothing matched, the new contour
            // holds every edge in the original order.
            extContourAdapt.Dispose();
            extContourAdapt = newContourAdapt;
            return bFound;
        }

        /// <summary>
        /// Moves the span point1–point2 of the exterior contour by dLevel along vAlter. The work is
        /// done on a copy of a temporary contour kept in ProcSurfaceObjectList. bExtOrig picks both
        /// that source and whether extContourOrig or extContourAdapt receives the result. Returns
        /// true if an edge held the span.
        /// </summary>
        public bool AlterObject(Point3D point1, Point3D point2, double dLevel, bool bExtOrig, Vector3D vAlter)
        {
            CustomContour extContour;
            CustomContour auxContour = bExtOrig ? ProcSurfaceObjectList.ExtContourOrigTemp : ProcSurfaceObjectList.ExtContourAdaptTemp;
            extContour = new CustomContour(auxContour);
            double dTol = UserMode._dTolerance;
            double dGrid = UserMode.GetGridStep();
            CustomContour newContour = new CustomContour();
            bool bFound = false;
            Segment3D segment = null;
            if (bFoldingObject)
                return bFound;

            Point3D p1 = point1.Clone() as Point3D;
            Point3D p2 = point2.Clone() as Point3D;
            Plane plane1 = new Plane(_origEdgeP1, depthDirection);
            Plane plane2 = new Plane(p1, depthDirection);
            // The coincident case steps both points back by depthDirection, as in AddNotch.
            // Otherwise the two points only swap places.
            if (MathUtils.Intersection(plane1, plane2, out segment).Equals(planeIntersectionType.Coincident))
            {
                // planes are coincident
                p1 -= depthDirection;
                p2 -= depthDirection;
            }
            else
            {
                Point3D pTemp = p1.Clone() as Point3D;
                p1 = p2.Clone() as Point3D;
                p2 = pTemp;
            }

            if (vAlter == null)
                return false;

            // vAlter gets length |dLevel| and is reversed for a negative level. dLevel = -2
            // reverses it and gives it length 2; dLevel = 2 keeps its direction with length 2. The
            // vector passed in is itself negated and resized.
            if (dLevel < 0)
            {
                vAlter.Negate();
                vAlter.Length = -dLevel;
            }
            else
                vAlter.Length = dLevel;

            // Records whether each point lies within dTol of either original edge endpoint, so the
            // original edge can move with the span at the end. The flags are swapped whenever p1
            // and p2 are.
            bool bIsOrigEdgeP1 = false;
            bool bIsOrigEdgeP2 = false;
            if (OrigEdgeP1.DistanceTo(p1) < dTol ||
                OrigEdgeP2.DistanceTo(p1) < dTol)
                bIsOrigEdgeP1 = true;
            if (OrigEdgeP1.DistanceTo(p2) < dTol ||
                OrigEdgeP2.DistanceTo(p2) < dTol)
                bIsOrigEdgeP2 = true;
            Vector3D vNormal = extContour.GetNormal();
            Point3D pEnd = null;
            // pEnd carries a moved end point forward. When an edge's end was offset, the next edge
            // is made to start there before it is tested.
            for (int i = 0; i < extContour.Edges.Count(); i++)
            {
                CustomEdge edge = extContour.Edges[i];
                if (pEnd != null)
                    edge.P0 = pEnd;
                segment = new Segment3D(edge.P0, edge.P1);
                if (CustomLib2D.AreIncluded(segment, p1, p2))
                {
                    // bComSt and bComNd test p1 and p2 against edge.P0; bEnSt and bEnNd test them
                    // against edge.P1.
                    bool bComSt = p1.DistanceTo(edge.P0) < dTol;
                    bool bComNd = p2.DistanceTo(edge.P0) < dTol;
                    bool bEnSt = p1.DistanceTo(edge.P1) < dTol;
                    bool bEnNd = p2.DistanceTo(edge.P1) < dTol;
                    // One point at each end means the whole edge moves.
                    if (bComSt || bComNd)
                    {
                        if (bEnNd || bEnSt)
                        {
                            // Swaps so that p1 sits at edge.P0.
                            if (bComNd || bEnSt)
                            {
                                Point3D pTemp = p1.Clone() as Point3D;
                                p1 = p2.Clone() as Point3D;
                                p2 = pTemp;
                                bool bTemp = bIsOrigEdgeP1;
                                bIsOrigEdgeP1 = bIsOrigEdgeP2;
                                bIsOrigEdgeP2 = bTemp;
                            }

                            // The whole edge shifts by vAlter. The edge before (the last contour
                            // edge for i == 0, otherwise the last one added) now ends at p1 +
                            // vAlter. The next edge starts at p2 + vAlter through pEnd; for the
                            // last edge, the first new edge is updated instead. Example: edge
                            // (0,0)–(10,0) with vAlter (0,2) becomes (0,2)–(10,2).
                            Point3D p1AlterEnds = p1 + vAlter;
                            Point3D p2AlterEnds = p2 + vAlter;
                            if (i == 0)
                                extContour.Edges.Last().P1 = p1AlterEnds;
                            else
                                newContour.Edges.Last().P1 = p1AlterEnds;

                            CustomEdge newEdge1 = new CustomEdge(0, p1AlterEnds, p2AlterEnds);
                            newContour.AddEdge(newEdge1);
                            if (i == extContour.Edges.Count() - 1)
                                newContour.Edges.First().P0 = p2AlterEnds;
                            else
                                pEnd = p2AlterEnds;
                            bFound = true;
                            continue;
                        }
                    }

                    double comDist1 = p1.DistanceTo(edge.P0);
                    double comDist2 = p2.DistanceTo(edge.P0);

                    // Partial span: orders the points and their flags so that p1 is nearer
                    // edge.P0.
                    if (comDist1 > comDist2)
                    {
                        Point3D pNew = p1.Clone() as Point3D;
                        p1 = p2.Clone() as Point3D;
                        p2 = pNew;
                        bool bTemp = bIsOrigEdgeP1;
                        bIsOrigEdgeP1 = bIsOrigEdgeP2;
                        bIsOrigEdgeP2 = bTemp;
                    }
                    comDist1 = p1.DistanceTo(edge.P0);
                    comDist2 = p2.DistanceTo(edge.P1);

                    CustomEdge newEdge;
                    Point3D p1Alter = p1 + vAlter;
                    Point3D p2Alter = p2 + vAlter;
                    // comEdge.P0 = p1
                    if (edge.P0.DistanceTo(p1) < dTol)
                    {
                        CustomEdge prevEdge;
                        if (i > 0)
                            prevEdge = extContour.Edges[i - 1];
                        else
                            prevEdge = extContour.Edges.Last();
                        Segment3D prevSeg = new Segment3D(prevEdge.P0, prevEdge.P1);
                        double par = prevSeg.Project(p1Alter);
                        if (prevSeg.PointAt(par).DistanceTo(p1Alter) < dTol)
                            prevEdge.P1 = p1Alter;
                        else
                        {
                            newEdge = new CustomEdge(0, p1, p1Alter);
                            newContour.AddEdge(newEdge);
                        }
                    }
                    else
                    {
                        // The span starts inside the edge. The untouched piece edge.P0–p1 is kept,
                        // and the outline then steps out to p1Alter.
                        newEdge = new CustomEdge(0, edge.P0, p1);
                        newContour.AddEdge(newEdge);
                        newEdge = new CustomEdge(0, p1, p1Alter);
                        newContour.AddEdge(newEdge);
                    }

                    newEdge = new CustomEdge(0, p1Alter, p2Alter);
                    newContour.AddEdge(newEdge);

                    // Mirrors the start for p2. The next edge, still to be processed (or edge 0
                    // for the last edge), starts at p2Alter if p2Alter lies along it. Otherwise a
                    // joining edge back to edge.P1 is added.
                    if (p2.DistanceTo(edge.P1) < dTol)
                    {
                        CustomEdge nextEdge;
                        if (i < extContour.Edges.Count() - 1)
                            nextEdge = extContour.Edges[i + 1];
                        else
                            nextEdge = extContour.Edges[0];
                        Segment3D nextSeg = new Segment3D(nextEdge.P0, nextEdge.P1);
                        double par = nextSeg.Project(p2Alter);
                        if (nextSeg.PointAt(par).DistanceTo(p2Alter) < dTol)
                            nextEdge.P0 = p2Alter;
                        else
                        {
                            newEdge = new CustomEdge(0, p2Alter, edge.P1);
                            newContour.AddEdge(newEdge);
                        }
                    }
                    else
                    {
                        // The span ends inside the edge. The outline steps back from p2Alter to p2
                        // and finishes at edge.P1.
                        newEdge = new CustomEdge(0, p2Alter, p2);
                        newContour.AddEdge(newEdge);
                        newEdge = new CustomEdge(0, p2, edge.P1);
                        newContour.AddEdge(newEdge);
                    }

                    bFound = true;
                    continue;
                }
                // An edge off the span is merged into the last new edge when
                // CustomLib2D.AreIncluded places that edge's endpoints on this segment. This joins
                // collinear pieces left by the offset. Otherwise the edge is added and pEnd is
                // cleared.
                CustomEdge lastEdge = newContour.Edges.LastOrDefault() as CustomEdge;
                if (lastEdge != null && CustomLib2D.AreIncluded(segment, lastEdge.P0, lastEdge.P1))
                    lastEdge.P1 = edge.P1;
                else
                {
                    newContour.AddEdge(edge);
                    pEnd = null;
                }
            }
            // Original edge endpoints that matched a span point move by the same vector as the
            // span.
            if (bIsOrigEdgeP1)
                _origEdgeP1 += vAlter;
            if (bIsOrigEdgeP2)
                _origEdgeP2 += vAlter;

            if (bExtOrig)
            {
                extContourOrig.Dispose();
                extContourOrig = newContour;
            }
            else
            {
                extContourAdapt.Dispose();
                extContourAdapt = newContour;
            }
            return bFound;
        }

        /// <summary>
        /// Trims the surface from GetSurfaceWithHoles(false) along a pattern through point1–point2,
        /// then rebuilds the exterior and interior contours from the result. point1 and point2 are
        /// written back, possibly moved by CreateTrimPattern3, with any depth shift undone. Returns
        /// false for folding objects, for a missing surface, or for a trimmed result that is not
        /// planar or has no outer boundary.
        /// </summary>
        public bool AddNotchAndFold(ref Point3D point1, ref Point3D point2, 
            Vector3D vStartFolding, Vector3D vNotchFolding, 
            double dNotchDepth, double dNotchWidth,
            int iChildrenNotchFoldingType, bool bDisableVectorFolding, bool bZeroVectorFolding = false)
        {
            bool bPlane = false;
            double dTol = UserMode._dTolerance;
            Point3D p1 = point1.Clone() as Point3D;
            Point3D p2 = point2.Clone() as Point3D;
            CustomContour newContourAdapt = new CustomContour();
            Segment3D segment = null;
            if (bFoldingObject)
                return false;

            // The notch size is stored before any later check, so it stays set even when the
            // method returns false.
            _dNotchDepth = dNotchDepth;
            _dNotchWidth = dNotchWidth;

            Plane plane1 = new Plane(_origEdgeP1, depthDirection);
            Plane plane2 = new Plane(p1, depthDirection);
            if (MathUtils.Intersection(plane1, plane2, out segment).Equals(planeIntersectionType.Coincident))
            {
                // planes are coincident
                p1 -= depthDirection;
                p2 -= depthDirection;
            }

            // p1 sets at most one of bIsOrigEdgeP1/bIsOrigEdgeP2, and p2 at most one of the
            // Folding pair. OrigEdgeP1 is tested first in both cases.
            bool bIsOrigEdgeP1 = false, bIsOrigEdgeP2 = false;
            bool bIsOrigEdgeP1Folding = false, bIsOrigEdgeP2Folding = false;
            if (p1.DistanceTo(OrigEdgeP1) < dTol)
                bIsOrigEdgeP1 = true;
            else if (p1.DistanceTo(OrigEdgeP2) < dTol)
                bIsOrigEdgeP2 = true;

            if (p2.DistanceTo(OrigEdgeP1) < dTol)
                bIsOrigEdgeP1Folding = true;
            else if (p2.DistanceTo(OrigEdgeP2) < dTol)
                bIsOrigEdgeP2Folding  = true;

            CustomEntity customEntity = GetSurfaceWithHoles(false/*bOrig*/);
            if (customEntity == null)
                return false;

            bool bPreventingVector = false;
            CompositeCurve cmpTrimmingPattern;
            bool bPretrim;
            // A single straight line is the pattern when vector folding is disabled, for children
            // folding type 2, or when the folding vector is zero. Its direction flips when the
            // points were depth-shifted, and no pretrim is done. Otherwise CreateTrimPattern3
            // builds the pattern, may move p1 and p2 through ref, and sets bPretrim.
            if (bDisableVectorFolding || iChildrenNotchFoldingType == 2 || bZeroVectorFolding)
            {
                if (MathUtils.Intersection(plane1, plane2, out segment).Equals(planeIntersectionType.Coincident))
                    // planes are coincident
                    cmpTrimmingPattern = CustomLib2D.CreateCompositeCurve(new List<ICurve>() { new Line(p2, p1) });
                else
                    cmpTrimmingPattern = CustomLib2D.CreateCompositeCurve(new List<ICurve>() { new Line(p1, p2) });
                bPretrim = false;
            }
            else
                bPretrim =
                   CreateTrimPattern3(ref p1, ref p2, vStartFolding, vNotchFolding, iChildrenNotchFoldingType,
                        0.1/*length preventing vector*/, bDisableVectorFolding,  out cmpTrimmingPattern, bPlane);
           
            // With a null or empty pattern no trim happens, and the untrimmed surface is used.
            if (cmpTrimmingPattern != null &&
                cmpTrimmingPattern.CurveList != null &&
                cmpTrimmingPattern.CurveList.Count > 0)
            {
                // The side kept is the one the fold's start vector points to, from its edge into this face.
                customEntity = CustomLib3D.Trim(customEntity, cmpTrimmingPattern, false, bPretrim && !vStartFolding.IsZero ? vStartFolding : null, false, false);
            }

            // Only a planar result with an outer boundary is taken. Anything else returns false
            // before any contour is replaced.
            if (customEntity != null && customEntity.IsPlanar && customEntity.ExtEdges != null)
            {
                ExtContourAdapt.Dispose();
                // Original edge endpoints that matched p1 or p2 follow them to their possibly
                // moved positions. p2's update runs last, so it wins if both points matched the
                // same endpoint.
                if (bIsOrigEdgeP1)
                {
                    OrigEdgeP1 = p1;
                } else if (bIsOrigEdgeP2)
                {
                    OrigEdgeP2 = p1;
                }
                if (bIsOrigEdgeP1Folding)
                {
                    OrigEdgeP1 = p2;
                } else if (bIsOrigEdgeP2Folding)
                {
                    OrigEdgeP2 = p2;
                }
                CompositeCurve cmpOut = customEntity.ExtEdges;
                List<CompositeCurve> lstInnerLoop = customEntity.IntLCCEdges;
                if (cmpOut == null)
                    return false;

                // Inner loops that are counter-clockwise on the plane through _origEdgeP1 facing
                // -depthDirection are reversed, so no hole reaches CreateCustomContours
                // counter-clockwise on that plane.
                Plane plane = new Plane(_origEdgeP1, depthDirection * -1);

                CustomICurve customIExt = new CustomICurve(cmpOut);
                
                List<CustomICurve> lstIntICurve = new List<CustomICurve>();
                for (int i = 0; i < lstInnerLoop.Count(); i++)
                {
                    if (MathUtils.IsOrientedCounterClockWise(lstInnerLoop[i], plane))
                        lstInnerLoop[i].Reverse();
                    lstIntICurve.Add(new CustomICurve(lstInnerLoop[i]));
                }
               
                CustomContour newContourExt;
                List<CustomContour> newIntContours;
                
                Point3D startOrig = _origEdgeP1.Clone() as Point3D;
                Point3D endOrig = _origEdgeP2.Clone() as Point3D;
                // Builds the new exterior and inner contours. It may adjust the original edge
                // start and end through ref, and those values are stored back afterwards.
                GeometryUtils.CreateCustomContours(ref startOrig, ref endOrig, customIExt, lstIntICurve, out newContourExt, out newIntContours);
                OrigEdgeP1 = startOrig;
                OrigEdgeP2 = endOrig;
                extContourAdapt = newContourExt;
                
                // Inner contours whose ContourType is not Default are kept by appending them to
                // the new list. The Default ones are replaced by the holes of the trimmed surface.
                foreach (CustomContour contour in intContour)
                {
                    if (contour.ContourType != ContourType.Default)
                        newIntContours.Add(contour);
                }
                IntContour.Clear();
                intContour = newIntContours;
            }
            else
            {
                return false;
            }

            // The planes are unchanged since the start, so this test gives the same answer and
            // undoes the depth shift on the values returned to the caller.
            if (MathUtils.Intersection(plane1, plane2, out segment).Equals(planeIntersectionType.Coincident))
            {
                // planes are coincident
                point1 = p1 + depthDirection;
                point2 = p2 + depthDirection;
            }
            else
            {
                point1 = p1;
                point2 = p2;
            }
            if (bPretrim)
            {
                // With a pretrim, the returned segment is passed to AddSegment.
                AddSegment(point1, point2);
            }
            else if (iChildrenNotchFoldingType == 2)
            {
                if (bPreventingVector)
                {
                    point1 = point1 + vStartFolding;
                    point2 = point2 + vStartFolding;
                    AddSegment(point1, point2);
                }
            }
            // The method returns true when any point matched an original edge endpoint. Otherwise
            // it returns bPlane, which no line assigns after its false initialisation, since it is
            // passed to CreateTrimPattern3 by value.
            if ((!bIsOrigEdgeP1 && !bIsOrigEdgeP2) && (!bIsOrigEdgeP1Folding && !bIsOrigEdgeP2Folding))
                return bPlane;
            return true;
        }
    }
}
