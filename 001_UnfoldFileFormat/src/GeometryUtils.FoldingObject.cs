/*
 * Builds bend objects for sheet-metal unfolding from model entities, in two ways.
 * CreateObjectWithoutRadius handles an object whose two planar faces meet a parent along
 * intersection segments. CreateFoldingObject handles folding entities (cylinders or chamfers) and
 * gets its geometry from GetFoldingParameters. Each derives a start segment on the parent side, a
 * direction vector across the bend, a depth vector spanning the sheet thickness, a bend angle and
 * a radius, then passes them to addFoldingObject. The result is registered in the shared
 * ProcSurfaceObjectList and _lliObjSurfaces, where thin invisible sheet objects may also be added
 * as barriers. GetUnfoldedContoursNew reads folded contours and asks GetContoursExtrudedPart for
 * the matching unfolded ones.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using log4net;
using DraleRix;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using UnfoldFileFormat;

namespace UnfoldFileFormat
{
  #region 1. Geometrycal computations


  public partial class GeometryUtils
  {
    #region B - Interior object method

    /// <summary>
    /// Creates one folding object per segment of ciParent.LSegIntersection, using the first and
    /// last entities of the extruded part as the two sheet faces. The angle comes from the parent
    /// depth direction and the radius from the parent border, not from the geometry. Returns the
    /// last created object name, the ErrorDetected result when a check fails, or null when ciParent
    /// is null or a creation step fails.
    /// </summary>
    public string CreateObjectWithoutRadius(out List<int> objectIndexExtrudedPartList, ref int iRefMainEntity, double dSheetThickness,
                                            List<int> exceptedEntities, out double dRadius, ref CustomIntersection ciParent, out Vector3D vDirection,
                                            out Vector3D vDepthDirection, out Point3D pOrigEdgeP1, out Point3D pOrigEdgeP2, out SamplingDetection eSamplingDetection)
    {
      bool bSubObject = false;
      // User tolerance; it is used for the thickness check and for the barrier width below.
      double dTrueTolerance = UnfoldSettings.UserMode._dTolerance;
      double dAngle = 0.0;
      string unfoldedObjectName = null;
      eSamplingDetection = SamplingDetection.None;
      pOrigEdgeP1 = null;
      pOrigEdgeP2 = null;
      dRadius = 0;
      vDirection = null;
      vDepthDirection = null;
      // The first and last indices of this list are used as opposite sheet faces, so the checks
      // below depend on its order.
      objectIndexExtrudedPartList = GetObjectEntitiesFromList(ref iRefMainEntity,
        dSheetThickness, exceptedEntities);

      #region Ajout traitement singularité (plans parallèles à distance variable)

      // Fewer than two entities cannot supply two distinct faces.
      if (objectIndexExtrudedPartList.Count < 2)
      {
        return ErrorDetected(objectIndexExtrudedPartList, Color.Red);
      }

      /// Check if it's side are planar
      if (!_entities[objectIndexExtrudedPartList[0]].IsPlanar ||
        !_entities[objectIndexExtrudedPartList.Last()].IsPlanar)
      {
        return ErrorDetected(objectIndexExtrudedPartList, Color.Red);
      }

      // In batch mode, an earlier high-thickness warning makes this object be skipped with an
      // error instead of unfolded.
      if (UnfoldSettings.UserMode.BatchModeIsRunning && _lsWarnings.Contains(WarningInfo.HIGH_SHEET_THICKNESS))
      {
        AddError(ErrorInfo.SKIP_OBJ_DETECTED);
        return ErrorDetected(objectIndexExtrudedPartList, Color.Red); // tole height suggestion
      }

      Segment3D startSeg = null;
      bool bParentInteriorSurface;
      int iCurrentCotaStartFace;
      ProcSurfaceObject procParent;
      // All out parameters are already assigned above, so returning null here leaves them at their
      // defaults.
      if (ciParent != null)
      {
        procParent = ProcSurfaceObjectList.ProcSurfObj[ciParent.ProcSurfaceObjectIndex];
      }
      else
      { return null; }
      // CheckBottomTopSurfaces may still change this flag and the start face through its ref
      // arguments.
      bParentInteriorSurface = ciParent.InteriorSheetProcSurf;
      iCurrentCotaStartFace = (ciParent.InteriorSheetProcSurf ? 4 : 0);
      iCurrentCotaStartFace = 4;

      #region Create contour parts
      
      dAngle = 0;
      bool first = true;
      Point3D sp0, sp1;

      // All segments after the first are projected onto the first one, so every created object
      // lies on the same bend line.
      for (int jj = 0; jj < ciParent.LSegIntersection.Count; jj++)
      {
        if (jj == 0)
        {
          // Cloned so that the ref adjustments made by CheckBottomTopSurfaces do not alter the
          // parent's own segment.
          startSeg = ciParent.LSegIntersection[jj].Clone() as Segment3D;
          if (CheckBottomTopSurfaces(ref objectIndexExtrudedPartList,
                                      procParent, ref startSeg, ref bParentInteriorSurface,
                                      ref iCurrentCotaStartFace, bSubObject) < 0)
          {
            return null;
          }

          sp0 = CustomLib3D.Copy(startSeg.P0);
          sp1 = CustomLib3D.Copy(startSeg.P1);

          // Get best fit bending line based on entities to be unfolded
          vDirection = GetDirectionFromContour(sp0, sp1,
                                                _entities[objectIndexExtrudedPartList[0]], vDepthDirection);

          if (vDirection == null)
          {
            return ErrorDetected(objectIndexExtrudedPartList, Color.Red);
          }

          // Depth runs from the first face to the last one with no thickness check inside the
          // call. Its length is compared with the sheet thickness just below.
          vDepthDirection = GetDepthDirection(_entities[objectIndexExtrudedPartList[0]],
            _entities[objectIndexExtrudedPartList.Last()], dSheetThickness, false);
          if (vDepthDirection == null)
          {
            return ErrorDetected(objectIndexExtrudedPartList, Color.Red);
          }

          // Example: thickness 2 and tolerance 0.01 with a depth length of 1.98 gives 1.99 < 2, so
          // the object is rejected with an orange error.
          if (vDepthDirection.Length + dTrueTolerance < dSheetThickness)
          {
            AddWarning(WarningInfo.INVALID_SHEET_THICKNESS);
            return ErrorDetected(objectIndexExtrudedPartList, Color.Orange); // folding height suggestion
          }

          Vector3D foldVectorCopy = vDepthDirection.Clone() as Vector3D;
          // The parent vector is reversed on the exterior side. The bend angle is π minus the
          // angle between the two unit vectors. Example: perpendicular vectors give dAngle1 = π/2
          // and dAngle = π/2, which is 90°.
          Vector3D parentVector = bParentInteriorSurface ? 1 * procParent.DepthDirection : -1 * procParent.DepthDirection;
          foldVectorCopy.Normalize();
          parentVector.Normalize();
          double dAngle1 = CustomLib3D.AngleBetween(parentVector, foldVectorCopy);
          dAngle = Math.PI - dAngle1;
        }
        else
        {
          // Here startSeg still holds the previous iteration's segment, rebuilt at the end of that
          // pass on the first segment's line, so the projected endpoints stay on that line.
          startSeg =
            new Segment3D(ciParent.LSegIntersection[jj].P0.ProjectTo(startSeg),
                          ciParent.LSegIntersection[jj].P1.ProjectTo(startSeg));

          sp0 = CustomLib3D.Copy(startSeg.P0);
          sp1 = CustomLib3D.Copy(startSeg.P1);
        }
        // Both endpoints are passed by reference for orientation against the depth and bend
        // directions, and the segment is rebuilt from whatever comes back.
        CheckCounterClockwise(ref sp0, ref sp1, vDepthDirection, vDirection);
        startSeg = new Segment3D(sp0, sp1);
        Vector3D vTangentStart = new Vector3D(startSeg.P0, startSeg.P1);
        Line lStart = new Line(startSeg.P0 - vTangentStart, startSeg.P1 + vTangentStart);
        CompositeCurve extContour;
        extContour = (procParent.ExtContourAdapt.CompositeCurve as CompositeCurve).Clone() as CompositeCurve;
        if (!bParentInteriorSurface)
        {
          extContour.Translate(procParent.DepthDirection);
          extContour.Regen(_dTolerance);
        }

        #region Get border direction

        // Fresh copies are re-oriented so that bordersegSuggested shares no point instances with
        // startSeg.
        sp0 = CustomLib3D.Copy(startSeg.P0);
        sp1 = CustomLib3D.Copy(startSeg.P1);
        CheckCounterClockwise(ref sp0, ref sp1, vDepthDirection, vDirection);
        Segment3D bordersegSuggested = new Segment3D(sp0, sp1);
        // The parent's minimum border next to this segment bounds the suggested radius, together
        // with the sheet thickness.
        double dBorder = MathUtils.GetParentMinBorder(procParent, bordersegSuggested, bParentInteriorSurface);
        #region File toolsTools.txt update for suggested radius
        dRadius = MathUtils.GetSuggestedRadius(dBorder, dSheetThickness);

        #endregion

        #endregion

        // The angle is converted to degrees, so π/2 becomes 90. dAngle is computed only in the
        // first iteration, so every segment receives that same angle.
        unfoldedObjectName = addFoldingObject(ref sp0, ref sp1, vDirection.Clone() as Vector3D, vDepthDirection, dAngle * 180 / Math.PI,
          ProcSurfaceObjectList.ProcSurfObj[ciParent.ProcSurfaceObjectIndex].ObjectName, true, dRadius, first, iCurrentCotaStartFace, 0, null, bordersegSuggested, null, ciParent.Holeintersection);

        if (unfoldedObjectName == null)
        {
          return null;
        }

        ProcSurfaceObjectList.AddObjectToActionsList(unfoldedObjectName, ActionType.Create);
        // This object has no folding entities, so an empty index list keeps _lliObjSurfaces in
        // step with the created objects.
        _lliObjSurfaces.Add(new List<int>());

        pOrigEdgeP1 = sp0.Clone() as Point3D;
        pOrigEdgeP2 = sp1.Clone() as Point3D;
        // Every segment except the last gets an invisible barrier sheet. After the last one, the
        // two faces are trimmed at the final edge instead.
        if (jj < ciParent.LSegIntersection.Count - 1)
        {
          // This object is invisible and is a copy of really unfolded object contour
          // It is useful to have a barrier preventing other surfaces to cross over it

          Vector3D vBarrierDirection = vDirection.Clone() as Vector3D;
          // The barrier is a tenth of the tolerance thick; with a tolerance of 0.01 it is 0.001.
          vBarrierDirection.Length = dTrueTolerance / 10;

          ProcSurfaceObject srf = new ProcSurfaceObject(sp0, sp1, vBarrierDirection, vDepthDirection, 0, unfoldedObjectName, -1, false);
          srf.FoldingObject = false;
          srf.ObjectName = ProcSurfaceObjectList.GetUnusedName();
          srf.CreateContours();
          srf.SNeighbourList = new List<NeighboorDetection>();
          srf.ObjectType = 4; // sheet
          // The barrier becomes the current block, so the objects added next follow it.
          ProcSurfaceObjectList.CurrentBlock = srf.ObjectName;
          ProcSurfaceObjectList.ProcSurfObj.Add(srf);
          _lliObjSurfaces.Add(new List<int>());
        }
        else
        {
          // Trimming is done unless a PREVIEW or TRUE editing process is currently in progress.
          UnfoldSettings.UnfoldProcess procEnCours =
            UnfoldSettings.ProcessingQueue.GetCurrentProcessing() as UnfoldSettings.UnfoldProcess;
          if (procEnCours == null ||
            ((procEnCours._editingType != UnfoldSettings.EditingType.PREVIEW &&
            procEnCours._editingType != UnfoldSettings.EditingType.TRUE) ||
            !procEnCours._bInProgress))
          {
            // Trimming works on copies against a plane through the final edge point with normal
            // -vDirection. The originals in _entities are replaced only when both copies still
            // have exterior edges after trimming, and a NullReferenceException leaves them
            // unchanged.
            CustomEntity ent1 = new CustomEntity(_entities[objectIndexExtrudedPartList[0]]);
            CustomEntity ent2 = new CustomEntity(_entities[objectIndexExtrudedPartList.Last()]);
            try
            {
              Plane planelimit = new Plane(pOrigEdgeP1, -1 * vDirection);
              ent1.Trim(planelimit, true);
              ent2.Trim(planelimit, true);
              if (ent1.ExtEdges != null && ent2.ExtEdges != null)
              {
                _entities[objectIndexExtrudedPartList[0]] = ent1;
                _entities[objectIndexExtrudedPartList.Last()] = ent2;
              }
            }
            catch (NullReferenceException)
            {

            }
          }
        }
        
      #endregion
      }
      // Returns the name created for the last intersection segment.
      eSamplingDetection = SamplingDetection.None;
      return unfoldedObjectName;
    }

    #endregion

    #region A - Folding Object method

    /// <summary>
    /// Creates one folding object from folding entities that lie between a parent and an optional
    /// extruded part. It classifies the contours, gets the segments, vectors, angle and radius from
    /// GetFoldingParameters, and then calls addFoldingObject. Returns the new object name, or null
    /// on failure.
    /// </summary>
    public string CreateFoldingObject(out Vector3D vDepthDirection, out Vector3D vDirection,
                                      ref List<int> objectIndexFoldingPartList, ref List<int> objectIndexExtrudedPartList,
                                      ref List<int> lExtrudedPartDivided, CustomIntersection ciParent,
                                      out SamplingDetection eSamplingDetection, out Point3D pOrigEdgeP1,
                                      out Point3D pOrigEdgeP2, ref int iZeroRadiusFoldingSurface, bool bAnalyse = false)
    {
      double dTrueTolerance = UnfoldSettings.UserMode._dTolerance;
      pOrigEdgeP1 = null;
      pOrigEdgeP2 = null;
      eSamplingDetection = SamplingDetection.None;

      /* contourTypeDetected :
       * -1 = folding contours are chamfers
       * 0 = folding contours are not chamfers
       * 1 = Folding Contour is derivating from External or Internal contour (Circular or CircularArc) Mesh contour
       * 2 = folding contours are circular chamfer cones */

      /* iZeroRadiusFoldingSurface :
       * 0 = Normal case - between two cylindrical cones
       * 1 = Exterior chamfer case to unfold
       * 2 = Interior chamfer case to unfold*/

      CompositeCurve foldedContourDetected; // For CircularArc cases only
      List<CompositeCurve> lIntFoldedContourDetected; // For CircularArc cases only
      // The contour classification decides, in GetFoldingParameters, which folding entity acts as
      // the exterior and which as the interior contour.
      ContourType contourTypeDetected = GetContourType(objectIndexFoldingPartList, out foldedContourDetected,
                                                       out lIntFoldedContourDetected);

      Segment3D startSeg, endSeg;
      bool bParentInteriorSurface;
      double dAngle, dRadius;
      bool bMustModifyParentGeometry;
      int iCurrentCotaStartFace, iWhichParentSurface;
      string sParentObjectName;
      // -1 signals failure; the edge points are cleared so the caller gets no partial edge.
      if (GetFoldingParameters(objectIndexFoldingPartList, objectIndexExtrudedPartList,
                              contourTypeDetected, iZeroRadiusFoldingSurface, ciParent, out vDepthDirection, out vDirection,
                              out startSeg, out endSeg,
                              out bParentInteriorSurface, out dAngle,
                              out dRadius, out bMustModifyParentGeometry,
                              out iCurrentCotaStartFace, out iWhichParentSurface, out sParentObjectName) == -1)
      {
        pOrigEdgeP1 = null;
        pOrigEdgeP2 = null;
        return null;
      }

      // p1 and p2 go to addFoldingObject by ref. Their values after that call define the barrier
      // or the original edge below.
      Point3D p1 = startSeg.P0, p2 = startSeg.P1;
      pOrigEdgeP1 = endSeg.P0;
      pOrigEdgeP2 = endSeg.P1;
      // Angles below π are replaced by their supplement before conversion. Example: π/3 gives
      // 120°, and 4π/3 stays 240°.
      double angleDegre = (dAngle < Math.PI ? Math.PI - dAngle : dAngle) * 180 / Math.PI;
      string unfoldedObjectName = addFoldingObject(ref p1, ref p2, vDirection.Clone() as Vector3D,
        vDepthDirection, angleDegre, sParentObjectName, true,
        dRadius, bMustModifyParentGeometry,
        iCurrentCotaStartFace, iZeroRadiusFoldingSurface,
        objectIndexFoldingPartList, startSeg, endSeg, ciParent.Holeintersection);

      if (unfoldedObjectName == null)
      {
        return null;
      }

      ProcSurfaceObjectList.AddObjectToActionsList(unfoldedObjectName, ActionType.Create);
      // The folding entity indices are stored for this object, unlike the empty list used for
      // objects without a radius.
      _lliObjSurfaces.Add(objectIndexFoldingPartList);
      // With no extruded part after the fold, a thin barrier sheet is added. vDirection is an out
      // parameter, so the caller receives it at the shortened barrier length.
      if (objectIndexExtrudedPartList.Count == 0)
      {
        // This object is invisible and is a copy of really unfolded object contour
        // It is useful to have a barrier preventing other surfaces to cross over it

        vDirection.Length = dTrueTolerance / 10;

        ProcSurfaceObject srf = new ProcSurfaceObject(p1, p2, vDirection.Clone() as Vector3D, vDepthDirection, 0, unfoldedObjectName, -1, false);
        srf.FoldingObject = false;
        srf.ObjectName = ProcSurfaceObjectList.GetUnusedName();
        srf.CreateContours();
        srf.SNeighbourList = new List<NeighboorDetection>();
        srf.ObjectType = 4; // sheet
        ProcSurfaceObjectList.CurrentBlock = srf.ObjectName;
        ProcSurfaceObjectList.ProcSurfObj.Add(srf);
        _lliObjSurfaces.Add(new List<int>());
      }
      else
      {
        // Chamfer cases (a specific parent surface) take the edge directly from the adjusted p1
        // and p2. The normal case lets CheckPoints refine the edge from the end segment and report
        // its sampling result.
        if (iWhichParentSurface > 0)
        {
          pOrigEdgeP1 = p1.Clone() as Point3D;
          pOrigEdgeP2 = p2.Clone() as Point3D;
        }
        else
        {
          // The sampling value returned here is replaced by TrimedFold before the method returns.
          eSamplingDetection = CheckPoints(unfoldedObjectName, p1, p2, ref pOrigEdgeP1, ref pOrigEdgeP2);
        }
        CheckCounterClockwise(ref pOrigEdgeP1, ref pOrigEdgeP2, vDepthDirection, vDirection);

        #region Trim sketch to contours intersection - 2013_07_03


        // Only the two zero-radius chamfer cases trim the extruded faces at the edge, using the
        // same copy-then-replace scheme as the interior object method.
        if (iZeroRadiusFoldingSurface == 1 || iZeroRadiusFoldingSurface == 2)
        {
          CustomEntity ent1 = new CustomEntity(_entities[objectIndexExtrudedPartList[0]]);
          CustomEntity ent2 = new CustomEntity(_entities[objectIndexExtrudedPartList.Last()]);
          try
          {
            Plane planelimit = new Plane(pOrigEdgeP1, -1 * vDirection);
            ent1.Trim(planelimit, true);
            ent2.Trim(planelimit, true);
            if (ent1.ExtEdges != null && ent2.ExtEdges != null)
            {
              _entities[objectIndexExtrudedPartList[0]] = ent1;
              _entities[objectIndexExtrudedPartList.Last()] = ent2;
            }
          }
          catch (NullReferenceException)
          {

          }
        }
        #endregion
      }
      // Every successful path reports TrimedFold.
      eSamplingDetection = SamplingDetection.TrimedFold;
      return unfoldedObjectName;
    }
    #endregion

    /// <summary>
    /// Computes the inputs for addFoldingObject: the depth vector, the bend direction (its length
    /// set to the arc length when derived here), the start segment on the parent side, the end
    /// segment on the extruded side, the angle in radians, the radius and the flags. Returns 0 or
    /// -1. It can also add barrier or planar objects to ProcSurfObj, change
    /// ciParent.ProcSurfaceObjectIndex, and append to the caller's extruded list.
    /// </summary>
    private int GetFoldingParameters(List<int> objectIndexFoldingPartList,
                                      List<int> objectIndexExtrudedPartList,
                                      ContourType contourTypeDetected, int iZeroRadiusFoldingSurface,
                                      CustomIntersection ciParent,
                                      out Vector3D vDepthDirection, out Vector3D vDirection,
                                      out Segment3D startSeg, out Segment3D endSeg,
                                      out bool bParentInteriorSurface,
                                      out double dCylindricalRadAngle, out double dRadius, out bool bMustModifyParentGeometry,
                                      out int iCurrentCotaStartFace, out int iUseSpecificSurface, out string sParentObjectName)
    {
      startSeg = endSeg = null;
      vDirection = null;
      dCylindricalRadAngle = dRadius = 0;
      sParentObjectName = null;

      // A negative index means there is no parent surface object.
      ProcSurfaceObject parentProcObj = (ciParent.ProcSurfaceObjectIndex > -1 ? ProcSurfaceObjectList.ProcSurfObj[ciParent.ProcSurfaceObjectIndex] : null);
      // With at least two extruded entities, depth comes from the extruded faces. Otherwise it
      // comes from the folding entities, with the parent depth given as a hint.
      if (objectIndexExtrudedPartList.Count > 1)
      {
        vDepthDirection = GetDepthDirection(_entities[objectIndexExtrudedPartList[0]],
          _entities[objectIndexExtrudedPartList.Last()], _dSheetThickness);
      }
      else
      {
        vDepthDirection = GetDepthDirection(_entities[objectIndexFoldingPartList[0]],
          _entities[objectIndexFoldingPartList.Last()], _dSheetThickness, false, parentProcObj != null ? parentProcObj.DepthDirection : null);
      }
      // On failure every out parameter still needs a value, so neutral ones are set before
      // returning.
      if (vDepthDirection == null || vDepthDirection.IsZero)
      {
        ErrorDetected(objectIndexFoldingPartList, Color.Red);
        bParentInteriorSurface = true;
        bMustModifyParentGeometry = false;
        iCurrentCotaStartFace = -1;
        iUseSpecificSurface = 0;
        return -1;
      }

      CustomEntity extContour = null, intContour = null;

      #region Contours to use detection - 2013_06_26

      // A normal case is reclassified as exterior chamfer when the outer radius minus the inner
      // one is not the sheet thickness. Example: radii 3 and 6 with thickness 2 differ by 1, so
      // the case becomes 2. The change is local because the parameter is passed by value.
      if (iZeroRadiusFoldingSurface == 0 && (int)contourTypeDetected == 0 &&
          Math.Abs(Entities[objectIndexFoldingPartList.Last()].Radius - Entities[objectIndexFoldingPartList[0]].Radius - _dSheetThickness) > _dTolerance)
      {
        iZeroRadiusFoldingSurface = 2;
      }

      // Only the interior contour (last entity) is used here. Geometry is marked for parent
      // modification only when the zero-radius flag, not the contour type, chose this branch.
      if (iZeroRadiusFoldingSurface == 1 ||
        contourTypeDetected == ContourType.ChamferInterior)
      {
        extContour = null;
        intContour = Entities[objectIndexFoldingPartList.Last()];
        bMustModifyParentGeometry = contourTypeDetected == ContourType.ChamferInterior ? false : true;
        iCurrentCotaStartFace = 0;
        iUseSpecificSurface = 1;
      }
      else if (iZeroRadiusFoldingSurface == 2 ||
        contourTypeDetected == ContourType.ChamferExterior)
      {
        // The interior contour is a copy of the first entity shifted by the depth vector, so the
        // original entity stays untouched.
        intContour = new CustomEntity(Entities[objectIndexFoldingPartList[0]]);
        intContour.TransformBy(new Translation(vDepthDirection));
        extContour = Entities[objectIndexFoldingPartList[0]];
        bMustModifyParentGeometry = contourTypeDetected == ContourType.ChamferExterior ? false : true;
        iCurrentCotaStartFace = -1;
        iUseSpecificSurface = 2;
      }
      else // Normal case - between two cylindrical cones
      {
        extContour = Entities[objectIndexFoldingPartList[0]];
        intContour = Entities[objectIndexFoldingPartList.Last()];
        bMustModifyParentGeometry = false;
        iCurrentCotaStartFace = -1;
        iUseSpecificSurface = 0;
      }
      #endregion

      Vector3D arm;
      Point3D p0, p1;
      bool bIntInside = false;
      Segment3D intersegment, mySeg;
      Vector3D depthDiff;
      // For a non-folding parent, the parent-side segment comes from its first intersection
      // segment in the normal case, and from a contour-parent intersection otherwise.
      if (parentProcObj != null && !parentProcObj.FoldingObject)
      {
        sParentObjectName = parentProcObj.ObjectName;
        if (ciParent.LSegIntersection.Count > 0 && iUseSpecificSurface == 0)
        {
          bParentInteriorSurface = ciParent.InteriorSheetProcSurf;
          arm = bParentInteriorSurface ? (ProcSurfaceObjectList.ProcSurfObj[ciParent.ProcSurfaceObjectIndex].DepthDirection.Clone() as Vector3D) :
                                         (-1 * ProcSurfaceObjectList.ProcSurfObj[ciParent.ProcSurfaceObjectIndex].DepthDirection);
          p0 = CustomLib3D.Copy(ciParent.LSegIntersection[0].P0);
          p1 = CustomLib3D.Copy(ciParent.LSegIntersection[0].P1);
        }
        else
        {
          // The newer intersection is used for chamfer cases or after a bad fold modelization
          // warning.
          if (_lsWarnings.Contains(WarningInfo.BAD_3D_FOLD_MODELIZATION) ||
              iUseSpecificSurface > 0)
            intersegment = Intersection2New(extContour, intContour, parentProcObj, out bParentInteriorSurface, out bIntInside, iUseSpecificSurface, out mySeg, false);
          else
            intersegment = Intersection2(extContour, intContour, parentProcObj, out bParentInteriorSurface, out bIntInside);

          // The folding entities are appended to the caller's extruded list, so the caller then
          // treats them as an extruded part.
          if (intersegment == null)  //Parent profil not designed on model so neither the bending areas (folds)
          {
            objectIndexExtrudedPartList.AddRange(objectIndexFoldingPartList);
            WarningDetected(objectIndexExtrudedPartList, Color.Orange);
            return -1;
          }
          arm = bParentInteriorSurface ? (1 * parentProcObj.DepthDirection) : (-1 * parentProcObj.DepthDirection);
          p0 = CustomLib3D.Copy(intersegment.P0);
          p1 = CustomLib3D.Copy(intersegment.P1);
        }

        depthDiff = (vDepthDirection.Clone() as Vector3D);
        depthDiff.Normalize();
        // For the exterior chamfer on the parent's exterior side, the arm is reversed before the
        // angle is measured.
        Vector3D arm2 = (!parentProcObj.FoldingObject && iZeroRadiusFoldingSurface == 1 && !bParentInteriorSurface) ?
                        (-1 * arm) : (arm.Clone() as Vector3D);
        arm2.Normalize();
        // The angle in radians is measured from the parent arm to the normalized depth direction,
        // over the folding entities.
        dCylindricalRadAngle = ComputeCylindricalAngle(objectIndexFoldingPartList, arm2, depthDiff);
      }
      else
      {
        // With no non-folding parent, the interior side is assumed and the start segment is left
        // for the cylinder analysis below.
        bParentInteriorSurface = true;
        p0 = null;
        p1 = null;
        dCylindricalRadAngle = ComputeCylindricalAngle(objectIndexFoldingPartList, null, null);
      }

      mySeg = null;
      Point3D eP0 = null, eP1 = null;
      // The end segment is where the folding entities meet the extruded part; without an extruded
      // part it stays null.
      if (objectIndexExtrudedPartList.Count > 0)
      {
        mySeg = Intersection(objectIndexFoldingPartList, objectIndexExtrudedPartList,
          vDepthDirection, ciParent.ProcSurfaceObjectIndex, bParentInteriorSurface, iUseSpecificSurface);
      }

      if (mySeg != null)
      {
        eP0 = mySeg.P0;
        eP1 = mySeg.P1;
        // Get best fit bending line based on entities to be unfolded
        vDirection = GetDirectionFromContour(eP0, eP1,
          _entities[objectIndexExtrudedPartList[0]], vDepthDirection);
      }

      CustomEntity cEnt;
      // A missing segment is taken from a cylindrical contour, preferring the exterior one. Its
      // AnalyseAngle gives two edge segments.
      if (p0 == null || eP0 == null)
      {
        cEnt = null;
        if (extContour != null && extContour.IsCylindrical)
        {
          cEnt = extContour;
        }
        else if (intContour != null && intContour.IsCylindrical)
        {
          cEnt = intContour;
        }

        if (cEnt != null)
        {
          // When both segments are missing, seg1 becomes the start and seg2 the end. Otherwise the
          // missing one is whichever of seg1 and seg2 does not overlap the known segment
          // colinearly.
          cEnt.AnalyseAngle(out double dAngle, out Segment3D seg1, out Segment3D seg2, false);
          if (p0 == null && eP0 == null)
          {
            p0 = seg1.P0;
            p1 = seg1.P1;
            eP0 = seg2.P0;
            eP1 = seg2.P1;
          }
          else if (p0 != null)
          {
            startSeg = new Segment3D(p0, p1);
            endSeg = CustomLib2D.AreColinearAndIntersected(startSeg, seg1, out Segment3D dummy, out List<Segment3D> vSegList,
                                                           _dTolerance) ? seg2 : seg1;
            eP0 = endSeg.P0;
            eP1 = endSeg.P1;
          }
          else if (eP0 != null)
          {
            endSeg = new Segment3D(eP0, eP1);
            startSeg = CustomLib2D.AreColinearAndIntersected(endSeg, seg1, out Segment3D dummy, out List<Segment3D> vSegList,
                                                             _dTolerance) ? seg2 : seg1;
            p0 = startSeg.P0;
            p1 = startSeg.P1;
          }
          // The depth is recomputed as the radial vector from the cylinder axis to p0, scaled to
          // the sheet thickness.
          Segment3D cylAxe = new Segment3D(cEnt.Center, cEnt.Center + cEnt.Axis);
          Point3D cylPtProj = p0.ProjectTo(cylAxe);
          vDepthDirection = new Vector3D(cylPtProj, p0);
          vDepthDirection.Length = _dSheetThickness;
        }
        // Neither the intersections nor a cylinder supplied both segments.
        if (p0 == null || eP0 == null)
        {
          objectIndexExtrudedPartList.AddRange(objectIndexFoldingPartList);
          ErrorDetected(objectIndexExtrudedPartList, Color.Red);
          return -1;
        }
      }
      // Radius: the configured minimum for the exterior chamfer, the cylinder radius for a
      // cylindrical fold, or else a value derived from the two segments. It stays 0 when no branch
      // applies.
      if (iZeroRadiusFoldingSurface == 1) // Nouveau test
      {
        dRadius=UnfoldSettings.SettingsManager._dMinRadius;
      }
      else if (_entities[objectIndexFoldingPartList.First()].IsCylindrical) //Normal case - between two cylindrical cones
      {
        dRadius = _entities[objectIndexFoldingPartList.First()].Radius;
      }
      else if (parentProcObj != null)
      {
        // Each plane contains one segment and is perpendicular to its sheet. Their intersection
        // line approximates the bend axis, and the radius is its distance from eP0.
        Plane plane1 = new Plane(eP0, Vector3D.Cross(vDepthDirection, new Vector3D(eP0, eP1)));
        Plane plane2 = new Plane(p0.DistanceTo(eP0) < p1.DistanceTo(eP0) ? (p0.Clone() as Point3D) : (p1.Clone() as Point3D),
                                 Vector3D.Cross(parentProcObj.DepthDirection, new Vector3D(p0, p1)));
        Segment3D smallseg;
        Plane.Intersection(plane1, plane2, out smallseg);
        if (smallseg != null && smallseg.Length > _dTolerance)
        {
          dRadius = eP0.DistanceTo(smallseg);
        }
        else
        {
          // Fallback is half the distance from eP0 to the nearer start point. Example: distances 4
          // and 6 give a radius of 2.
          dRadius = (p0.DistanceTo(eP0) < p1.DistanceTo(eP0) ? p0.DistanceTo(eP0) : p1.DistanceTo(eP0)) / 2;
        }
        
      }

      // Get best fit bending line based on entities to be unfolded
      if (vDirection == null)
      {
        // Without an extruded direction, the bend direction is perpendicular to the end segment
        // and the depth.
        Vector3D dummy = new Vector3D(eP0, eP1);
        vDirection = Vector3D.Cross(dummy, vDepthDirection);
        vDirection.Normalize();
        Vector3D armNorm = new Vector3D(p0, eP0);
        armNorm.Normalize();
        // The direction is flipped to point from the start segment toward the end segment, except
        // for a full 2π turn, where that test is skipped.
        if (Math.Abs(dCylindricalRadAngle - 2 * Math.PI) > _dTolerance &&
            CustomLib3D.DistanceTo(armNorm, vDirection) > CustomLib3D.DistanceTo(armNorm, -1 * vDirection))
        {
          vDirection.Negate();
        }
        // The length becomes the arc length. Example: π/2 times a radius of 2 is about 3.14.
        vDirection.Length = dCylindricalRadAngle * dRadius;
      }

      if (vDirection != null)
      {
        CheckCounterClockwise(ref p0, ref p1, vDepthDirection, vDirection);
      }

      startSeg = new Segment3D(p0, p1);
      endSeg = new Segment3D(eP0, eP1);
      Vector3D dirSeg0 = new Vector3D(p0, p1); dirSeg0.Normalize();
      Vector3D dirSeg1 = new Vector3D(endSeg.P0, endSeg.P1); dirSeg1.Normalize();
      // The end segment is reversed when its direction differs from the start segment's, so that
      // both run the same way.
      if (CustomLib3D.DistanceTo(dirSeg0, dirSeg1) > _dTolerance)
        endSeg = new Segment3D(eP1, eP0);

      // ciParent is a shared reference, so pointing it at the barrier changes it for the caller
      // too.
      if (parentProcObj != null && parentProcObj.FoldingObject)
      {
        //parentProcObj can become invisible, so we need a barrier in case of cross-over surface operation
        CreateUnvisibleObject(parentProcObj.ObjectName, p1, p0, vDepthDirection, _dTolerance, false, out int iIndex);
        if (iIndex > -1)
        {
          ciParent.ProcSurfaceObjectIndex = iIndex;
          sParentObjectName = ProcSurfaceObjectList.ProcSurfObj[iIndex].ObjectName;
        }
      }
      else if (ciParent.ProcSurfaceObjectIndex < 0 && vDepthDirection != (Vector3D)null)
      {
        // With no parent at all, the extruded part's outer faces are searched for a following
        // fold. If none is found a barrier is created; otherwise planar parts are built and become
        // the parent.
        int iNextFoldIndex = -1;
        if (objectIndexExtrudedPartList.Count > 0)
        {
          List<int> xtrdPartIdx = new List<int>();
          xtrdPartIdx.Add(objectIndexExtrudedPartList.First());
          xtrdPartIdx.Add(objectIndexExtrudedPartList.Last());
          iNextFoldIndex = GetExtrudedPartIndex(objectIndexFoldingPartList, true, xtrdPartIdx);
        }
        if (iNextFoldIndex == -1)
        {
          CreateUnvisibleObject(null, p1, p0, vDepthDirection, _dTolerance, false, out int iIndex);
          if (iIndex > -1)
          {
            ciParent.ProcSurfaceObjectIndex = iIndex;
            sParentObjectName = ProcSurfaceObjectList.ProcSurfObj[iIndex].ObjectName;
          }
        }
        else
        {
          sParentObjectName = CreatePlanarParts(new List<int>() { -1, iNextFoldIndex }, p0, p1, vDepthDirection, vDirection,
                                                ciParent, false, iZeroRadiusFoldingSurface, false, null, _dTolerance);
        }
      }

      return 0;
    }

    /// <summary>
    /// Returns the folded exterior and interior contours of the first folding entity. The unfolded
    /// contours are computed by GetContoursExtrudedPart between the first and last folding
    /// entities, oriented by the parent's depth direction.
    /// </summary>
    private void GetUnfoldedContoursNew(List<int> objectIndexFoldingPartList, Segment3D startSeg, Segment3D endSeg, ProcSurfaceObject obj,
                                                int iZeroRadiusFoldingSurface,
                                                out CompositeCurve extFoldedContour, out List<CompositeCurve> lIntFoldedContours,
                                                out CustomContour extUnfoldedContour, out List<CustomContour> lIntUnfoldedContours)
    {
      // A single folding entity lets GetContoursExtrudedPart take its simpler route.
      bool bEasyWay = (objectIndexFoldingPartList.Count < 2);

      extFoldedContour = _entities[objectIndexFoldingPartList.First()].ExtEdges;
      lIntFoldedContours = _entities[objectIndexFoldingPartList.First()].IntLCCEdges;

      string unfoldedObjectName = null;
      // Copies are passed by ref, so adjustments inside the call do not move the endpoints of
      // startSeg.
      Point3D spUnf = (startSeg.P0.Clone() as Point3D),
        epUnf = (startSeg.P1.Clone() as Point3D);
      Vector3D parentDepthDir = obj.GetParentOrientedDepthDirection();

      // The object name is still null at this point and is passed as it stands.
      GetContoursExtrudedPart(_entities[objectIndexFoldingPartList.First()],
        _entities[objectIndexFoldingPartList.Last()], parentDepthDir, ref spUnf, ref epUnf, unfoldedObjectName,
        out extUnfoldedContour, out lIntUnfoldedContours, bEasyWay, obj, startSeg, endSeg);
    }

    #endregion
  }

  #endregion
}
