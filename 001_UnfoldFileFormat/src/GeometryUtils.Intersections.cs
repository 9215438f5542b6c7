/*
 * Finds the straight segment along which a bend surface meets a neighbouring face of a sheet part,
 * and derives the point orderings and thickness vectors used around it. The three warning-object
 * methods test bend edges against the contour edges of a ProcSurfaceObject, both in place and
 * shifted by DepthDirection, and pass the matched points to MathUtils.CreateMaximizedSegment.
 * Intersection and IntersectionOLD choose entities from index lists by chamfer state, and
 * IntersectionOLD falls back to GetIntersection. CheckPoints snaps points onto a folding edge, and
 * GetDepthDirection builds the thickness vector.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using DraleRix;
using System;
using System.Collections.Generic;
using System.Linq;
using UnfoldSettings;

namespace UnfoldFileFormat
{
  public partial class GeometryUtils
  {
    /// <summary>
    /// Allows to Compute the Intersection between a folding surface and another surface
    /// </summary>
    /// <param name="bottomFoldingSurface"></param>
    /// <param name="topFoldingSurface"></param>
    /// <param name="candidateObj"></param>
    /// <param name="bParentInteriorSurface"></param>
    /// <param name="bFoldWithHole"></param>
    /// <returns></returns>
    private Segment3D ComputeIntersectionForWarningFoldingObject(Entity bottomFoldingSurface, Entity topFoldingSurface, ProcSurfaceObject candidateObj, out bool bParentInteriorSurface, out bool bFoldWithHole)
    {
      // The display tolerance applies here, not UserMode._dTolerance as in ComputeSubIntersection;
      // both ends of a surface edge must lie closer than this to a contour edge's line for that
      // edge to match.
      var dTolerance = this._dDisplayTolerance;
      bFoldWithHole = false;
      // The flag starts true and is cleared only when the top surface produces a match below.
      bParentInteriorSurface = true;
      List<Point3D> intersections;
      List<Point3D> lineIntersections = lineIntersections = new List<Point3D>();
      ICurve[] bottomEdges = (bottomFoldingSurface as Surface).ExtractEdges();
      // Every bottom edge is paired with every outer contour edge, so a contour edge is added once
      // for each bottom edge that lies on it, and the stored points are the contour edge's own
      // ends.
      for (int ii = 0; ii < bottomEdges.Count(); ii++)
        foreach (var candidateEdge in candidateObj.ExtContourOrig.Edges)
        {
          var segSeg_2ndPass = new Segment3D(candidateEdge.P0, candidateEdge.P1);
          var ptProj = bottomEdges[ii].StartPoint.ProjectTo(segSeg_2ndPass);
          var ptProj2 = bottomEdges[ii].EndPoint.ProjectTo(segSeg_2ndPass);
          var dist1 = bottomEdges[ii].StartPoint.DistanceTo(ptProj);
          var dist2 = bottomEdges[ii].EndPoint.DistanceTo(ptProj2);
          if (dist1 < dTolerance && dist2 < dTolerance)
          {
            lineIntersections.Add(candidateEdge.P0);
            lineIntersections.Add(candidateEdge.P1);
          }
        }
      // One match contributes exactly two points, so a count above two means several matches, and
      // that is reported through bFoldWithHole.
      if (lineIntersections.Count() > 2) bFoldWithHole = true;
      // The bottom result is kept only as a fallback for when the top surface gives no segment,
      // and it is checked for null below.
      var intS3DExt = MathUtils.CreateMaximizedSegment(lineIntersections);
      var iPos = 0;
      // An is var pattern matches any value, null included, so this condition only names the top
      // surface's edge array and the block always runs.
      if ((topFoldingSurface as Surface).ExtractEdges() is var intcurve)
      {
        List<Point3D> intersections2 = new List<Point3D>();
        for (var ii = 0; ii < intcurve.Count(); ii++)
          foreach (var candidateEdge in candidateObj.ExtContourOrig.Edges)
          {
            var segSeg_2ndPass = new Segment3D(candidateEdge.P0, candidateEdge.P1);
            var ptProj = intcurve[ii].StartPoint.ProjectTo(segSeg_2ndPass);
            var ptProj2 = intcurve[ii].EndPoint.ProjectTo(segSeg_2ndPass);
            var dist1 = intcurve[ii].StartPoint.DistanceTo(ptProj);
            var dist2 = intcurve[ii].EndPoint.DistanceTo(ptProj2);
            // Unlike the bottom pass, this pass stores the top surface edge's own endpoints rather
            // than the contour edge's, and iPos holds the index of the last matching top edge.
            if (dist1 < dTolerance && dist2 < dTolerance)
            {
              intersections2.Add(intcurve[ii].StartPoint);
              intersections2.Add(intcurve[ii].EndPoint);
              iPos = ii;
            }
          }
        var intS3DInt = MathUtils.CreateMaximizedSegment(intersections2);
        if (intersections2.Count() > 2) bFoldWithHole = true;
        // A top-surface match takes precedence over the bottom result and marks the segment as not
        // on the parent's interior surface.
        if (intS3DInt != null) bParentInteriorSurface = false;
        var intS3D = intS3DInt ?? intS3DExt;
        if (intS3DInt == null && intS3DExt == null) return null;

        if (!bParentInteriorSurface)
        {
          // Top results are moved by DepthDirection: a match from (0,0,0) to (10,0,0) with
          // DepthDirection (0,0,2) is returned as (0,0,2) to (10,0,2).
          return new Segment3D(intS3D.P0 + candidateObj.DepthDirection, intS3D.P1 + candidateObj.DepthDirection);
        }
        return intS3D;
      }
      return null;

    }

    /// <summary>
    /// Allows to Compute the Intersection between a folding surface and another surface
    /// </summary>
    /// <param name="bottomFoldingSurface"></param>
    /// <param name="topFoldingSurface"></param>
    /// <param name="candidateObj"></param>
    /// <param name="bParentInteriorSurface"></param>
    /// <param name="bFoldWithHole"></param>
    /// <returns></returns>
    private Segment3D ComputeIntersectionForWarningFoldingObject2(Entity bottomFoldingSurface, Entity topFoldingSurface, ProcSurfaceObject candidateObj, out bool bParentInteriorSurface, out bool bFoldWithHole)
    {
      // Only the bottom surface is scanned in this method, and an outer contour edge moved by
      // DepthDirection takes the place of the opposite face.
      var dTolerance = this._dDisplayTolerance;
      bFoldWithHole = false;
      bParentInteriorSurface = true;

      List<Point3D> intersections;
      List<Point3D> lineIntersections = lineIntersections = new List<Point3D>();

      if ((bottomFoldingSurface as Surface).ExtractEdges() is var intcurve)
      {
        for (var ii = 0; ii < intcurve.Count(); ii++)
        {
          // Curves are filtered by their runtime class name, so only curves whose type is named
          // exactly Line are compared, and only against contour edges with IEdgeType 0.
          if (intcurve[ii].GetType().Name == "Line")
          {

            foreach (var candidateEdge in candidateObj.ExtContourOrig.Edges)
            {
              if (candidateEdge.IEdgeType == 0)
              {
                var segSeg_2ndPass = new Segment3D(candidateEdge.P0, candidateEdge.P1);
                var ptProj = intcurve[ii].StartPoint.ProjectTo(segSeg_2ndPass);
                var ptProj2 = intcurve[ii].EndPoint.ProjectTo(segSeg_2ndPass);
                var dist1 = ptProj.DistanceTo(intcurve[ii].StartPoint);
                var dist2 = ptProj2.DistanceTo(intcurve[ii].EndPoint);
                if (dist1 < dTolerance && dist2 < dTolerance)
                {
                  // Of the two overlapping lines, the shorter one's ends are kept. A contour edge
                  // 4 long against a bend edge 10 long stores the contour ends, while a contour
                  // edge 12 long stores the bend edge ends.
                  if (segSeg_2ndPass.Length < intcurve[ii].StartPoint.DistanceTo(intcurve[ii].EndPoint))
                  {
                    lineIntersections.Add(candidateEdge.P0);
                    lineIntersections.Add(candidateEdge.P1);
                  }
                  else
                  {
                    lineIntersections.Add(intcurve[ii].StartPoint);
                    lineIntersections.Add(intcurve[ii].EndPoint);
                  }
                }
                else
                {
                  // When the bend edge does not lie on the contour edge, the same test is repeated
                  // with the edge moved by DepthDirection, which covers a bend edge on the far
                  // face of the sheet.
                  var segSeg_2ndPassParent = new Segment3D(candidateEdge.P0 + candidateObj.DepthDirection, candidateEdge.P1 + candidateObj.DepthDirection);
                  var ptProjParent = intcurve[ii].StartPoint.ProjectTo(segSeg_2ndPassParent);
                  var ptProjParent2 = intcurve[ii].EndPoint.ProjectTo(segSeg_2ndPassParent);
                  var dist1Parent = ptProjParent.DistanceTo(intcurve[ii].StartPoint);
                  var dist2Parent = ptProjParent2.DistanceTo(intcurve[ii].EndPoint);
                  if (dist1Parent < dTolerance && dist2Parent < dTolerance)
                  {
                    if (segSeg_2ndPassParent.Length < intcurve[ii].StartPoint.DistanceTo(intcurve[ii].EndPoint))
                    {
                      lineIntersections.Add(segSeg_2ndPassParent.P0);
                      lineIntersections.Add(segSeg_2ndPassParent.P1);
                    }
                    else
                    {
                      lineIntersections.Add(intcurve[ii].StartPoint);
                      lineIntersections.Add(intcurve[ii].EndPoint);
                    }
                    // Once cleared by a shifted match, the flag is not set back to true anywhere
                    // in this method.
                    bParentInteriorSurface = false;
                  }
                }
              }
            }
          }
        }
      }
      // A single match of two points returns null. An empty list still goes to
      // CreateMaximizedSegment, and three or more points also set bFoldWithHole.
      if (lineIntersections.Count == 2) return null;
      if (lineIntersections.Count() > 2) bFoldWithHole = true;
      var lineSegment = MathUtils.CreateMaximizedSegment(lineIntersections);
      return lineSegment;
    }

    /// <summary>
    /// Allows to Compute the Intersection between a folding surface and another surface
    /// </summary>
    /// <param name="bottomFoldingSurface"></param>
    /// <param name="candidateObj"></param>
    /// <param name="bParentInteriorSurface"></param>
    /// <param name="bFoldWithHole"></param>
    /// <returns></returns>
    private Segment3D ComputeIntersectionForWarningFoldingObject3(CustomEntity bottomFoldingSurface, ProcSurfaceObject candidateObj, out bool bParentInteriorSurface, out bool bFoldWithHole)
    {
      bFoldWithHole = false;
      bParentInteriorSurface = true;

      List<Point3D> intersections = new List<Point3D>();
      List<Point3D> lineIntersections = new List<Point3D>();

      // Edges come from the CustomEntity itself, so the result is indexable, unlike the casts to
      // Surface used above.
      var intcurve = bottomFoldingSurface.ExtractEdges(true);
      for (var ii = 0; ii < intcurve.Count(); ii++)
      {
        if (intcurve[ii].GetType().Name == "Line")
        {
          intersections = new List<Point3D>();
          // Both lists are reset for each Line edge. After the loop they hold the matches of the
          // first bend edge that yields two or more points in either list, or else of the last
          // Line edge tried.
          lineIntersections = new List<Point3D>();

          foreach (var candidateEdge in candidateObj.ExtContourOrig.Edges)
          {
            // The argument order matters. lineIntersections receives the lpSegInter points, from
            // edges matching end to end, and intersections receives the lpLineInter points, from
            // partial overlaps.
            ComputeSubIntersection(candidateEdge, intcurve[ii], ref lineIntersections, ref intersections, candidateObj.DepthDirection, ref bParentInteriorSurface);
          }
          if (lineIntersections.Count > 1 || intersections.Count > 1) break;
        }
      }

      // With fewer than three points on the outer contour, the inner contours (holes) are searched
      // instead, and the outer result is kept only when no inner contour matches.
      if (lineIntersections.Count < 3 && intersections.Count < 3)
      {
        // The outer-contour results are saved so they can be restored when no inner contour
        // matches.
        var outerLineIntersections = lineIntersections;
        var outerIntersections = intersections;
        for (var ii = 0; ii < intcurve.Count(); ii++)
        {
          if (intcurve[ii].GetType().Name == "Line")
          {
            // Each inner contour is tried with fresh lists. The inner break leaves the contour
            // loop and the outer break stops the edge loop on the same test, so the first matching
            // pair of bend edge and contour wins.
            foreach (var candidateContour in candidateObj.IntContour)
            {
              intersections = new List<Point3D>();
              lineIntersections = new List<Point3D>();
              foreach (var candidateEdge in candidateContour.Edges)
              {
                ComputeSubIntersection(candidateEdge, intcurve[ii], ref lineIntersections, ref intersections, candidateObj.DepthDirection, ref bParentInteriorSurface);
              }
              if (lineIntersections.Count > 1 || intersections.Count > 1) break;
            }

            if (lineIntersections.Count > 1 || intersections.Count > 1) break;
          }
        }

        // Inner contours that gave fewer than two points in both lists are discarded in favour of
        // the saved outer result.
        if (lineIntersections.Count < 2 && intersections.Count < 2)
        {
          lineIntersections = outerLineIntersections;
          intersections = outerIntersections;
        }

        if (lineIntersections.Count < 2 && intersections.Count < 2) return null;
      }
      else
      {
        // This branch is reached only when a list holds three or more points, so bFoldWithHole is
        // always set here; the inner-contour branch never sets it.
        if (lineIntersections.Count() > 2 || intersections.Count() > 2) bFoldWithHole = true;
      }

      // End-to-end matches are preferred; partial-overlap points are used only when
      // lineIntersections has fewer than two points.
      var intS3D = lineIntersections.Count > 1 ? MathUtils.CreateMaximizedSegment(lineIntersections) : MathUtils.CreateMaximizedSegment(intersections);
      return intS3D;
    }

    /// <summary>
    /// Tests one bend curve against one contour edge, first in place and then shifted by the depth
    /// vector, and appends two points to one of the lists. Edges with non-zero IEdgeType are
    /// ignored. Because each hit overwrites bParentInteriorSurface, the last hit across a series of
    /// calls decides it: true for an in-place hit, false for a shifted one.
    /// </summary>
    private void ComputeSubIntersection(CustomEdge edge, ICurve currentEdge, ref List<Point3D> lpSegInter, ref List<Point3D> lpLineInter, Vector3D candidateObjDepthDirection, ref bool bParentInteriorSurface)
    {
      double dTolerance = UserMode._dTolerance;

      if (edge.IEdgeType == 0)
      {
        Segment3D segExt_2ndPass = new Segment3D(edge.P0, edge.P1);
        Point3D ptProj = currentEdge.StartPoint.ProjectTo(segExt_2ndPass);
        Point3D ptProj2 = currentEdge.EndPoint.ProjectTo(segExt_2ndPass);
        Double dist1 = currentEdge.StartPoint.DistanceTo(ptProj);
        Double dist2 = currentEdge.EndPoint.DistanceTo(ptProj2);
        if (dist1 < dTolerance && dist2 < dTolerance)
        {
          // Ends are compared in both orientations. Edge (0,0,0)-(10,0,0) and curve
          // (10,0,0)-(0,0,0) match through the second pair of tests, so the curve's direction does
          // not matter.
          if ((edge.P0.DistanceTo(currentEdge.StartPoint) < dTolerance &&
                      edge.P1.DistanceTo(currentEdge.EndPoint) < dTolerance)
                      || (edge.P1.DistanceTo(currentEdge.StartPoint) < dTolerance &&
                      edge.P0.DistanceTo(currentEdge.EndPoint) < dTolerance))
          {
            lpSegInter.Add(edge.P0);
            lpSegInter.Add(edge.P1);
          }
          else
          {
            lpLineInter.Add(currentEdge.StartPoint);
            lpLineInter.Add(currentEdge.EndPoint);
          }
          bParentInteriorSurface = true;
        }
        else
        {
          // The shifted edge is rebuilt from P0 and P1 plus the depth vector, so it keeps the
          // original edge's length and direction.
          Segment3D segExt = new Segment3D(edge.P0 + candidateObjDepthDirection, edge.P1 + candidateObjDepthDirection);
          ptProj = currentEdge.StartPoint.ProjectTo(segExt);
          ptProj2 = currentEdge.EndPoint.ProjectTo(segExt);
          dist1 = currentEdge.StartPoint.DistanceTo(ptProj);
          dist2 = currentEdge.EndPoint.DistanceTo(ptProj2);
          if (dist1 < dTolerance && dist2 < dTolerance)
          {
            if ((segExt.P0.DistanceTo(currentEdge.StartPoint) < dTolerance &&
                       segExt.P1.DistanceTo(currentEdge.EndPoint) < dTolerance)
                       || (segExt.P1.DistanceTo(currentEdge.StartPoint) < dTolerance &&
                       segExt.P0.DistanceTo(currentEdge.EndPoint) < dTolerance))
            {
              // On a shifted match the curve's own ends are stored; they lie on the shifted edge,
              // not on the original contour.
              lpSegInter.Add(currentEdge.StartPoint);
              lpSegInter.Add(currentEdge.EndPoint);
            }
            else
            {
              lpLineInter.Add(currentEdge.StartPoint);
              lpLineInter.Add(currentEdge.EndPoint);
            }
            bParentInteriorSurface = false;
          }
        }
      }
    }

    /// <summary>
    /// Allows to Compute the Intersection between a folding surface and another surface
    /// </summary>
    /// <param name="objectIndexFoldedPartList"></param>
    /// <param name="objectIndexExtrudedPartList"></param>
    /// <param name="vCurrentDepthDirection"></param>
    /// <param name="iParent"></param>
    /// <param name="bParentInteriorSurface"></param>
    /// <param name="iZeroRadiusFoldingSurface"></param>
    /// <returns></returns>
    public Segment3D IntersectionOLD(List<int> objectIndexFoldedPartList, List<int> objectIndexExtrudedPartList, Vector3D vCurrentDepthDirection, int iParent, bool bParentInteriorSurface, int iZeroRadiusFoldingSurface)
    {
      var dTolerance = UnfoldSettings.UserMode._dTolerance;

      Boolean bChamfered;
      // With iZeroRadiusFoldingSurface 0, chamfering is looked up in the interior or exterior
      // chamfer set for iParent, depending on the side. Any other value decides it directly, and
      // only 1 gives true.
      if (iZeroRadiusFoldingSurface == 0)
      {
        bChamfered = (bParentInteriorSurface && _iInteriorSurfaceChamfered.Contains(iParent)) || (!bParentInteriorSurface && _iExteriorSurfaceChamfered.Contains(iParent));
      }
      else
      {
        bChamfered = (iZeroRadiusFoldingSurface == 1);
      }

      // Chamfered cases use the last entity of each index list, the others the first, so both
      // lists must be non-empty.
      CustomEntity currentFoldSurface = (bChamfered) ? _entities[objectIndexFoldedPartList.Last()] : _entities[objectIndexFoldedPartList[0]];
      CustomEntity currentExtrudedSurface = (bChamfered) ? _entities[objectIndexExtrudedPartList.Last()] : _entities[objectIndexExtrudedPartList[0]];

      List<Point3D> points = new List<Point3D>();
      // Every fold vertex within tolerance of any extruded vertex is collected, and a fold vertex
      // near two extruded vertices is added twice.
      foreach (Point3D itPt1 in currentFoldSurface.Vertices)
      {
        foreach (Point3D itPt2 in currentExtrudedSurface.Vertices)
        {
          if (itPt1.DistanceTo(itPt2) < dTolerance)
          {
            points.Add(itPt1);
          }
        }
      }
      if (points.Count() < 2 && currentFoldSurface.IsCylindrical)
      {
        CustomEntity refCurrentFolSurface = currentFoldSurface;
        // The fallback tries only the inner indices 1 to Count-2, and only cylinders that share
        // the first surface's center and axis within tolerance.
        for (Int32 x = 1; x < objectIndexFoldedPartList.Count() - 1; x++)
        {
          // points is cleared for every index, so without a break it ends up holding the last
          // index's matches, possibly none.
          points.Clear();
          if (_entities[objectIndexFoldedPartList[x]].IsCylindrical)
          {
            CustomEntity refCurrentFoldSurface = _entities[objectIndexFoldedPartList[x]];
            if (refCurrentFoldSurface.Center.DistanceTo(refCurrentFolSurface.Center) < dTolerance && CustomLib3D.DistanceTo(refCurrentFoldSurface.Axis, refCurrentFolSurface.Axis) < dTolerance)
            {
              foreach (Point3D itPt1 in _entities[objectIndexFoldedPartList[x]].Vertices)
              {
                foreach (Point3D itPt2 in currentExtrudedSurface.Vertices)
                {
                  if (itPt1.DistanceTo(itPt2) < dTolerance)
                  {
                    points.Add(itPt1);
                  }
                }
              }
              if (points.Count() > 1)
              {
                break;
              }
            }
          }
        }
      }

      if (points.Count() < 2)
      {
        // With fewer than two shared vertices, the edge-based GetIntersection is used instead; it
        // returns null for a fold surface that is not cylindrical.
        var segment1 = GetIntersection(currentFoldSurface, currentExtrudedSurface);

        if (bChamfered && segment1 != null)
        {
          // A chamfered result is moved back by the depth vector, and its ends are swapped, so P1
          // becomes the new start.
          return new Segment3D(segment1.P1 - vCurrentDepthDirection, segment1.P0 - vCurrentDepthDirection);
        }

        return segment1;
      }
      else
      {

        // This search finds the farthest pair of points by checking every pair. For (0,0,0),
        // (5,0,0) and (10,0,0) it returns (0,0,0) and (10,0,0). The first two points are kept when
        // no other pair is strictly farther apart.
        Point3D ptStart = points[0];
        Point3D ptEnd = points[1];
        var dbigdist = ptStart.DistanceTo(ptEnd);

        for (var i = 0; i < points.Count; i++)
        {
          for (var j = 0; j < points.Count; j++)
          {
            if (j != i)
            {
              var temp = points[i].DistanceTo(points[j]);
              if (temp > dbigdist)
              {
                dbigdist = temp;
                ptStart = (Point3D)points[i].Clone();
                ptEnd = (Point3D)points[j].Clone();
              }
            }
          }
        }

        if (!bChamfered)
        {
          return new Segment3D(ptStart.Copy(), ptEnd.Copy());
        }
        else
        {
          // The chosen ends are moved back by the depth vector and not swapped here, unlike the
          // GetIntersection fallback above.
          return new Segment3D(ptStart - vCurrentDepthDirection, ptEnd - vCurrentDepthDirection);
        }
      }
    }

    /// <summary>
    /// Allows to Compute the Intersection between a folding surface and another surface
    /// </summary>
    /// <param name="objectIndexFoldedPartList"></param>
    /// <param name="objectIndexExtrudedPartList"></param>
    /// <param name="vCurrentDepthDirection"></param>
    /// <param name="iParent"></param>
    /// <param name="bParentInteriorSurface"></param>
    /// <param name="iZeroRadiusFoldingSurface"></param>
    /// <returns></returns>
    public Segment3D Intersection(List<int> objectIndexFoldedPartList, List<int> objectIndexExtrudedPartList, Vector3D vCurrentDepthDirection, int iParent, bool bParentInteriorSurface, int iZeroRadiusFoldingSurface)
    {
      var dTolerance = UnfoldSettings.UserMode._dTolerance;

      Boolean bChamfered;
      if (iZeroRadiusFoldingSurface == 0)
      {
        bChamfered = (bParentInteriorSurface && _iInteriorSurfaceChamfered.Contains(iParent)) || (!bParentInteriorSurface && _iExteriorSurfaceChamfered.Contains(iParent));
      }
      else
      {
        bChamfered = (iZeroRadiusFoldingSurface == 1);
      }

      CustomEntity currentFoldSurface = (bChamfered) ? _entities[objectIndexFoldedPartList.Last()] : _entities[objectIndexFoldedPartList[0]];
      CustomEntity currentExtrudedSurface = (bChamfered) ? _entities[objectIndexExtrudedPartList.Last()] : _entities[objectIndexExtrudedPartList[0]];

      // Instead of matching vertices, this version relies on CustomEntity.IntersectWith returning
      // overlap segments between the two entities.
      List<Segment3D> segments = currentFoldSurface.IntersectWith(currentExtrudedSurface);
      if (segments.Count() < 2 && currentFoldSurface.IsCylindrical)
      {
        CustomEntity refCurrentFoldSurface = currentFoldSurface;
        // The same inner-index fallback as the vertex version, except that a candidate replaces
        // segments only when it yields at least one, so an earlier result is never overwritten by
        // an empty one. The loop stops once two or more segments are held.
        for (Int32 x = 1; x < objectIndexFoldedPartList.Count() - 1; x++)
        {
          if (_entities[objectIndexFoldedPartList[x]].IsCylindrical)
          {
            CustomEntity currentFoldSurface2 = _entities[objectIndexFoldedPartList[x]];
            if (currentFoldSurface2.Center.DistanceTo(refCurrentFoldSurface.Center) < dTolerance && CustomLib3D.DistanceTo(currentFoldSurface2.Axis, refCurrentFoldSurface.Axis) < dTolerance)
            {
              List<Segment3D> segments2 = currentFoldSurface2.IntersectWith(currentExtrudedSurface);
              if (segments2.Count() > 0) segments = segments2;
              if (segments.Count() > 1)
              {
                break;
              }
            }
          }
        }
      }

      // No overlap from the chosen surface or from any fallback cylinder gives null before the
      // segments are merged.
      if (segments.Count() == 0) return null;

      Segment3D segSeg = MathUtils.CreateMaximizedSegment(segments);

      if (!bChamfered)
      {
        return new Segment3D(segSeg.P0.Copy(), segSeg.P1.Copy());
      }
      // The chamfered result keeps its P0/P1 order and is moved back by the depth vector:
      // (0,0,2)-(10,0,2) with the vector (0,0,2) becomes (0,0,0)-(10,0,0).
      return new Segment3D(segSeg.P0 - vCurrentDepthDirection, segSeg.P1 - vCurrentDepthDirection);
    }

    private Segment3D GetIntersection(CustomEntity foldingSurface, CustomEntity extrudedPartSurface)
    {
      var dTolerance = this._dDisplayTolerance;
      if (foldingSurface == null || extrudedPartSurface == null || (!foldingSurface.IsCylindrical))
      {
        return null;
      }

      CustomEntity arcEntity = foldingSurface;
      Vector3D arcEntityAxis = (Vector3D)arcEntity.Axis.Clone();
      // A normalized copy of the axis is compared with normalized edge directions, so edge length
      // has no effect on the parallel test.
      arcEntityAxis.Normalize();

      List<ICurve> arcEdges = arcEntity.ExtractEdges(true);
      Vector3D edgeDir;

      List<Segment3D> foldSegs = new List<Segment3D>();

      // Keeps the bend's straight edges that run parallel to its axis; both signs are tested, so
      // an edge running either way along the axis counts.
      foreach (ICurve cur in arcEdges)
      {
        if (cur.GetType().Name.Equals("Line"))
        {
          edgeDir = new Vector3D(cur.StartPoint, cur.EndPoint);
          edgeDir.Normalize();
          if (CustomLib3D.DistanceTo(arcEntityAxis, edgeDir) < dTolerance || CustomLib3D.DistanceTo(arcEntityAxis, -1.0 * edgeDir) < dTolerance)
          {
            foldSegs.Add(new Segment3D(cur.StartPoint, cur.EndPoint));
          }
        }
      }

      CustomEntity extEntity = extrudedPartSurface;

      List<ICurve> extEdges = extEntity.ExtractEdges(true);
      // Returns the first straight extruded edge that runs along the axis and whose ends both
      // project within tolerance onto a kept bend edge. The extruded edge's own ends are returned,
      // so the result may be shorter than the bend edge.
      foreach (ICurve cur in extEdges)
      {
        if (cur.GetType().Name.Equals("Line"))
        {
          Point3D ptProj, ptProj2;
          edgeDir = new Vector3D(cur.StartPoint, cur.EndPoint);
          edgeDir.Normalize();
          if (CustomLib3D.DistanceTo(arcEntityAxis, edgeDir) < dTolerance || CustomLib3D.DistanceTo(arcEntityAxis, -1.0 * edgeDir) < dTolerance)
          {
            foreach (Segment3D curSeg in foldSegs)
            {
              ptProj = cur.StartPoint.ProjectTo(curSeg);
              ptProj2 = cur.EndPoint.ProjectTo(curSeg);
              if (ptProj.DistanceTo(cur.StartPoint) < dTolerance && ptProj2.DistanceTo(cur.EndPoint) < dTolerance)
              {
                return new Segment3D(cur.StartPoint, cur.EndPoint);
              }
            }
          }
        }
      }
      // Null here means no extruded axial edge lay on any axial bend edge.
      return null;
    }

    /// <summary>
    /// Swaps the two points in place when the vector from P1 to P2 does not match Cross(vDirection,
    /// vDepthDirection) according to MathUtils.AreEqual; any null argument leaves both unchanged.
    /// For vDirection (1,0,0) and vDepthDirection (0,0,1), the reference vector is (0,-1,0).
    /// </summary>
    public static void CheckCounterClockwise(ref Point3D pOrigEdgeP1, ref Point3D pOrigEdgeP2, Vector3D vDepthDirection, Vector3D vDirection)
    {
      if (pOrigEdgeP1 != null && pOrigEdgeP2 != null && vDirection != null && vDepthDirection != null)
      {
        Vector3D vTestOrient = Vector3D.Cross(vDirection, vDepthDirection);
        Vector3D vCurrentOrient = new Vector3D(pOrigEdgeP1, pOrigEdgeP2);
        if (!MathUtils.AreEqual(vTestOrient, vCurrentOrient, true))
        {
          Point3D pTemp = pOrigEdgeP1;
          pOrigEdgeP1 = pOrigEdgeP2;
          pOrigEdgeP2 = pTemp;
        }
      }
    }

    private SamplingDetection CheckPoints(string sFoldingObject, Point3D P1FoldingPartEnd, Point3D P2FoldingPartEnd, ref Point3D P1ExtrudedPart, ref Point3D P2ExtrudedPart)
    {
      var samplingDetection = SamplingDetection.None;

      Segment3D foldingPart = new Segment3D(P1FoldingPartEnd, P2FoldingPartEnd);

      // Both extruded points are replaced by the points at their projection parameters on the
      // folding part, so all later distances are measured along that segment.
      var paramP1 = foldingPart.Project(P1ExtrudedPart);
      P1ExtrudedPart = foldingPart.PointAt(paramP1);
      paramP1 = foldingPart.Project(P2ExtrudedPart);
      P2ExtrudedPart = foldingPart.PointAt(paramP1);

      var dTolerance = UserMode._dTolerance;

      Double dist11 = P1FoldingPartEnd.DistanceTo(P1ExtrudedPart);
      Double dist12 = P1FoldingPartEnd.DistanceTo(P2ExtrudedPart);
      Double dist21 = P2FoldingPartEnd.DistanceTo(P1ExtrudedPart);
      Double dist22 = P2FoldingPartEnd.DistanceTo(P2ExtrudedPart);

      // This branch runs when at least one folding end is farther than tolerance from both
      // extruded points. For folding part (0,0,0)-(10,0,0) and extruded points (2,0,0) and
      // (10,0,0), dist11=2, dist12=10, dist21=8 and dist22=0, giving P1Corner.
      if ((dist11 > dTolerance && dist12 > dTolerance) || (dist21 > dTolerance && dist22 > dTolerance))
      {
        // The extruded points are reordered only when both crosswise distances are shorter, so
        // that P1 pairs with P1 before the corners are classified.
        if (dist12 < dist11 && dist21 < dist22)
        {
          Point3D pTemp = P1ExtrudedPart.Clone() as Point3D;
          P1ExtrudedPart = P2ExtrudedPart.Clone() as Point3D;
          P2ExtrudedPart = pTemp;
        }

        dist11 = P1FoldingPartEnd.DistanceTo(P1ExtrudedPart);
        dist22 = P2FoldingPartEnd.DistanceTo(P2ExtrudedPart);

        if (dist11 > dTolerance && dist22 > dTolerance)
        {
          samplingDetection = SamplingDetection.P1P2Corners;
        }
        else if (dist11 > dTolerance)
        {
          samplingDetection = SamplingDetection.P1Corner;
        }
        else
        {
          samplingDetection = SamplingDetection.P2Corner;
        }
      }
      else if
      (dist12 < dTolerance && dist21 < dTolerance)
      {
        // Both folding ends are covered crosswise, so the points are snapped exactly onto the ends
        // with their order swapped, and None is returned.
        P1ExtrudedPart = P2FoldingPartEnd.Clone() as Point3D;
        P2ExtrudedPart = P1FoldingPartEnd.Clone() as Point3D;
      }
      else
      {
        // All remaining covered cases copy the folding ends exactly, which removes the small gap
        // that the tolerance allowed.
        P1ExtrudedPart = P1FoldingPartEnd.Clone() as Point3D;
        P2ExtrudedPart = P2FoldingPartEnd.Clone() as Point3D;
      }

      return samplingDetection;
    }

    private Vector3D GetDepthDirection(CustomEntity bottomSurface, CustomEntity topSurface, double dSheetThickness, bool bSkipWarning = false, Vector3D vParentDepthDirection = null)
    {
      // Stays null when bottomSurface is null, when it is neither a cylinder nor a plane with a
      // planar top, or when AnalyseAngle yields no segExt.
      Vector3D vDepthDirection = null;

      if (bottomSurface != null)
      {
        if (bottomSurface.IsCylindrical)
        {
          bottomSurface.AnalyseAngle(out double dAngle, out Segment3D segInt, out Segment3D segExt, false);
          if (segExt != null)
          {
            // Projecting segExt.P0 onto a segment along the bend axis gives the foot of its
            // perpendicular, so the vector from that foot to the point is radial, and it is then
            // scaled to the sheet thickness.
            Segment3D boundingSegment = new Segment3D(bottomSurface.Center - bottomSurface.Axis, bottomSurface.Center + bottomSurface.Axis);
            var ptProj = segExt.P0.ProjectTo(boundingSegment);
            vDepthDirection = new Vector3D(ptProj, segExt.P0);
            vDepthDirection.Length = dSheetThickness;

            // When this radial direction is similar or opposite to the parent's according to
            // AreSimilarOrOp, the vector is rebuilt from segInt.P0 instead.
            if (vParentDepthDirection != null && CustomLib3D.AreSimilarOrOp(vParentDepthDirection, vDepthDirection))
            {
              ptProj = segInt.P0.ProjectTo(boundingSegment);
              vDepthDirection = new Vector3D(ptProj, segInt.P0);
              vDepthDirection.Length = dSheetThickness;
            }
          }
        }
        else if (bottomSurface.IsPlanar && topSurface != null && topSurface.IsPlanar)
        {
          Plane projectionPlane = (Plane)topSurface.PlanarPlane;
          Point3D ptProj = bottomSurface.ExtEdges.StartPoint;
          // The start of the bottom face's outer edges is projected onto the top plane, and the
          // vector from that point to its projection measures the gap between the faces.
          var ptS2D = projectionPlane.Project(ptProj);
          Point3D _ptProj = (Point3D)projectionPlane.PointAt(ptS2D);
          vDepthDirection = new Vector3D(ptProj, _ptProj);

          // A gap that differs from the thickness by more than the display tolerance is corrected.
          // With thickness 2, a gap of 2.05 triggers the warning unless bSkipWarning is set and is
          // rescaled to 2, while a gap of 3.5 exceeds 3 and returns null with no warning. A
          // thickness of 0 or less keeps the measured gap.
          if ((dSheetThickness > 0) && Math.Abs(vDepthDirection.Length - dSheetThickness) > _dDisplayTolerance)
          {
            if (vDepthDirection.Length > 1.5 * dSheetThickness)
            {
              return null;
            }

            if (!bSkipWarning)
            {
              AddWarning(WarningInfo.INVALID_SHEET_THICKNESS);
            }

            vDepthDirection.Length = dSheetThickness;
          }
        }
      }
      return vDepthDirection;
    }
  }
}
