/*
 * Static geometry helpers for sheet bending and unfolding. They derive K factors from
 * per-thickness bend tables, with an empirical fallback, and build an axis frame for an entry of
 * the shared ProcSurfaceObjectList.ProcSurfObj list. They also reduce generic Eyeshot surfaces to
 * planar, revolved or tabulated ones and provide point, segment and curve utilities. Several
 * methods read the global tolerance UnfoldSettings.UserMode._dTolerance and the static
 * SettingsManager state, so both must be loaded before these methods are called.
 * ContainsOnlyOneContourForCylSurf groups the members of a composite boundary into closed loops,
 * and NormalsAreValid checks that a boundary's winding agrees with its surface normal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Curve = devDept.Eyeshot.Entities.Curve;
using PlanarSurface = devDept.Eyeshot.Entities.PlanarSurface;
using RevolvedSurface = devDept.Eyeshot.Entities.RevolvedSurface;
using Surface = devDept.Eyeshot.Entities.Surface;
using System.Windows.Forms;
using TabulatedSurface = devDept.Eyeshot.Entities.TabulatedSurface;
using UnfoldSettings;

namespace UnfoldFileFormat
{
  public static partial class MathUtils
  {
    /// <summary>
    /// Computes a Y and Z axis for entry iCurrentObject of ProcSurfaceObjectList.ProcSurfObj from
    /// its original edge and a neighbour's Direction; the list must already hold that entry and the
    /// neighbour read below.
    /// </summary>
    public static void GetAxes(int iCurrentObject, out Vector3D vAxisY, out Vector3D vAxisZ)
    {
      Vector3D vX;
      // The reversed Direction of the previous entry is used; entry 0 has no previous entry, so it
      // takes entry 1 when the list has more than two entries and its own Direction otherwise
      // (with exactly two entries, entry 0 uses itself).
      if (iCurrentObject == 0)
        vX = ProcSurfaceObjectList.ProcSurfObj.Count() > 2 ? -1 * ProcSurfaceObjectList.ProcSurfObj[iCurrentObject + 1].Direction : -1 * ProcSurfaceObjectList.ProcSurfObj[0].Direction;
      else
        vX = -1 * ProcSurfaceObjectList.ProcSurfObj[iCurrentObject - 1].Direction;
      Vector3D vEdgeX = new Vector3D(ProcSurfaceObjectList.ProcSurfObj[iCurrentObject].OrigEdgeP1, ProcSurfaceObjectList.ProcSurfObj[iCurrentObject].OrigEdgeP2);
      vEdgeX.Normalize();
      // vEdgeZ is normal to both the edge and the neighbour direction, and it alone decides which
      // world axes are picked below.
      Vector3D vEdgeZ = Vector3D.Cross(vEdgeX, vX);
      // Each candidate is set to the sign of the world axis that CustomLib3D.DistanceTo finds
      // nearer to vEdgeZ.
      vAxisZ = CustomLib3D.DistanceTo(vEdgeZ, Vector3D.AxisZ) < CustomLib3D.DistanceTo(vEdgeZ, -1 * Vector3D.AxisZ) ? Vector3D.AxisZ : -1 * Vector3D.AxisZ;
      vAxisY = CustomLib3D.DistanceTo(vEdgeZ, Vector3D.AxisY) < CustomLib3D.DistanceTo(vEdgeZ, -1 * Vector3D.AxisY) ? Vector3D.AxisY : -1 * Vector3D.AxisY;
      // Only the snapped axis nearer to vEdgeZ is kept; the other is replaced by the cross product
      // of the kept axis and the edge, making it perpendicular to both. Example: an edge along +X
      // with vEdgeZ near +Z keeps Z = +Z and sets Y = Z × X = +Y.
      if (CustomLib3D.DistanceTo(vEdgeZ, vAxisZ) < CustomLib3D.DistanceTo(vEdgeZ, vAxisY))
      {
        vAxisY = Vector3D.Cross(vAxisZ, vEdgeX);
      }
      else
      {
        vAxisZ = Vector3D.Cross(vAxisY, vEdgeX);
      }
    }

    /// <summary>
    /// Returns the K factor for a bend of the given interior radius in a sheet of the given
    /// thickness. The first bend-table entry for that thickness whose _dIR lies within the global
    /// tolerance of dInteriorRadius wins; otherwise an empirical estimate clamped to [1/3, 0.5] is
    /// returned.
    /// </summary>
    public static double ComputeKFactor(int iMaterialType, double dSheetThickness, double dInteriorRadius)
    {
      double dTol = UnfoldSettings.UserMode._dTolerance;
      List<VELineSettings> lSettings = SettingsManager.GetVESettings(false, dSheetThickness, true);
      // -1 marks that no table entry matched; the fallback runs whenever the value is still -1
      // after the scan.
      double dKFactor = -1;
      foreach (VELineSettings setting in lSettings)
      {
        if (Math.Abs(setting._dIR - dInteriorRadius) < dTol)
        {
          dKFactor = setting._dKFactor;
          break;
        }
      }
      
      if (dKFactor == -1)
      {
        dKFactor = 1.0 / 3.0;
        Settings settings = SettingsManager._settings;
        double dMaterialToneCoeff = settings.dMaterialToneCoeff;
        if (dMaterialToneCoeff < 0)
        {
          // A negative coefficient in the settings means none is configured, so it is chosen from
          // iMaterialType: 2 gives 1.05, 3 gives 0.93, any other value 1.0.
          switch (iMaterialType)
          {
            case 2: dMaterialToneCoeff = 1.05; break;
            case 3: dMaterialToneCoeff = 0.93; break;
            default: dMaterialToneCoeff = 1.0; break;
          }
        }

        // Estimate is coeff × (0.65 + 0.5·log10(IR/t)) / 2, with division by Math.Log(10) turning
        // the natural log into log10. Example with coefficient 1, IR = 2, t = 1: log10 2 ≈ 0.301,
        // so (0.65 + 0.151) / 2 ≈ 0.400. A thickness of zero or less keeps 1/3.
        dKFactor = (dSheetThickness <= 0) ? dKFactor : dMaterialToneCoeff * ((0.65 + 0.5 * Math.Log(dInteriorRadius / dSheetThickness) / Math.Log(10)) / 2.0);
        dKFactor = Math.Min(0.50, dKFactor);
        // IR equal to t gives 0.325, which is raised to 1/3. With a positive coefficient, an
        // interior radius of zero gives a negative infinite logarithm, which also ends at 1/3.
        if (dKFactor < 1.0 / 3.0) { dKFactor = 1.0 / 3.0; }
      }
      return dKFactor;
    }

    /// <summary>
    /// Overload that takes the bend data from a ProcSurfaceObject: the table for obj.SheetThickness
    /// is matched against obj.ModifiedRadius, while both formulas below use obj.Radius.
    /// </summary>
    public static double ComputeKFactor(ProcSurfaceObject obj)
    {
      double dTol = UnfoldSettings.UserMode._dTolerance;
      List<VELineSettings> lSettings = SettingsManager.GetVESettings(false, obj.SheetThickness, true);
      double dKFactor = -1;
      VELineSettings foundSetting = null;
      // Unlike the other overload, the scan does not stop, so when several entries match, the last
      // one wins.
      foreach (VELineSettings setting in lSettings)
      {
        if (Math.Abs(setting._dIR - obj.ModifiedRadius) < dTol)
        {
          foundSetting = setting;
        }
      }
      if (foundSetting != null)
      {
        // The table entry supplies a bend loss _dPerte rather than a K factor, so K is solved from
        // loss = 2(R + t) − (π/2)(R + K·t). Example: R = 1, t = 1, loss = 1.7 gives (8 − 3.4)/π −
        // 1 ≈ 0.464. This value is not clamped.
        dKFactor = (4 * (obj.Radius + obj.SheetThickness)
                      - 2 * foundSetting._dPerte)/(Math.PI*obj.SheetThickness) - obj.Radius/obj.SheetThickness;
      }
      
      // Same fallback as the other overload: the material coefficient comes from settings or
      // obj.MaterialType, then the log10 estimate is clamped to [1/3, 0.5].
      if (foundSetting == null)
      {
        dKFactor = 1.0 / 3.0;

        Settings settings = SettingsManager._settings;
        double dMaterialToneCoeff = settings.dMaterialToneCoeff;
        if (dMaterialToneCoeff < 0)
        {
          // if Ss Hs : 1.05 else if Cu Cuni : 0.93 else 1
          dMaterialToneCoeff = (obj.MaterialType == 2) ? 1.05 : (obj.MaterialType == 3) ? 0.93 : 1;
        }

        dKFactor = (obj.SheetThickness <= 0) ? dKFactor : dMaterialToneCoeff * ((0.65 + 0.5 * Math.Log(obj.Radius / obj.SheetThickness) / Math.Log(10)) / 2.0);
        dKFactor = Math.Min(0.50, dKFactor);
        if (dKFactor < 1.0 / 3.0) { dKFactor = 1.0 / 3.0; }
      }
      return dKFactor;
    }

    /// <summary>
    /// Returns the index of the CompositeCurve or Circle in contour with the largest bounding-box
    /// diagonal. Other curve types are skipped, ties keep the earlier index, and an empty list or
    /// one with no such curve gives 0.
    /// </summary>
    public static int GetOuterIndex(List<devDept.Eyeshot.Entities.ICurve> contour, double dTolerance)
    {
      int iresult = 0;
      double dmax = 0;

      for (int i = 0; i < contour.Count(); i++)
      {
        // Type tests compare exact runtime type names, so classes derived from these are not
        // matched.
        if (contour[i].GetType().Name == "CompositeCurve")
        {
          CompositeCurve cc = contour[i] as CompositeCurve;
          // A null BoxMin means the box has not been computed, so the curve is regenerated at
          // dTolerance before BoxSize is read.
          if (cc.BoxMin == null)
          {
            cc.Regen(dTolerance);
          }
          double dDiag = cc.BoxSize.Diagonal;
          if (dDiag > dmax)
          {
            dmax = dDiag;
            iresult = i;
          }
        }
        else
        if (contour[i].GetType().Name == "Circle")
        {
          Circle circ = contour[i] as Circle;
          if (circ.BoxMin == null)
          {
            circ.Regen(dTolerance);
          }
          double dDiag = circ.BoxSize.Diagonal;
          if (dDiag > dmax)
          {
            dmax = dDiag;
            iresult = i;
          }
        }
      }
      return iresult;
    }

    /// <summary>
    /// Reduces an entity to simpler surface types after applying fullTransformation to the entity
    /// itself, so the caller's object is changed unless the transformation is the identity. An
    /// entity that is not a Surface yields an empty list.
    /// </summary>
    public static List<Surface> ConvertSurface(devDept.Eyeshot.Entities.Entity ent, Transformation fullTransformation)
    {
      List<Surface> res = new List<Surface>();
      // Exact name test: only plain Surface instances come here, while derived types other than
      // TabulatedSurface fall through to the last branch.
      if (ent.GetType().Name.Equals("Surface"))
      {
        Surface surf = ent as Surface;
        if (!fullTransformation.IsIdentity())
        {
          surf.TransformBy(fullTransformation);
        }
        PlanarSurface planarSurface;
        // Forms are tried in this order: planar, revolved, tabulated, then Promote, and finally
        // CustomEntity.Simplify, whose list replaces the result.
        if (surf.TryGetPlanar(out planarSurface))
        {
          res.Add(planarSurface);
        }
        else
        {
          RevolvedSurface revolvedSurface;
          if (surf.TryGetRevolved(out revolvedSurface))
          {
            res.Add(revolvedSurface);
          }
          else
          {
            TabulatedSurface tabulatedSurface;
            if (surf.TryGetTabulated(out tabulatedSurface))
            {
              res.Add(tabulatedSurface);
            }
            else
            {
              Surface cylSurface = surf.Promote();
              if (cylSurface != null)
              {
                res.Add(cylSurface);
              }
              else
              {
                double dtolerance = UnfoldSettings.UserMode._dTolerance;
                res = CustomEntity.Simplify(surf, dtolerance);
              }
            }
          }
        }
      }
      else
        if (ent.GetType().Name.Equals("TabulatedSurface"))
      {
        // A TabulatedSurface is only tested for planar and revolved forms and is returned
        // unchanged otherwise.
        TabulatedSurface tabulatedSurface = ent as TabulatedSurface;
        if (!fullTransformation.IsIdentity())
        {
          tabulatedSurface.TransformBy(fullTransformation);
        }
        PlanarSurface planarSurface;
        if (tabulatedSurface.TryGetPlanar(out planarSurface))
        {
          res.Add(planarSurface);
        }
        else
        {
          RevolvedSurface revolvedSurface;
          if (tabulatedSurface.TryGetRevolved(out revolvedSurface))
          {
            res.Add(revolvedSurface);
          }
          else
          {
            res.Add(tabulatedSurface);
          }
        }
      }
      else
      {
        // Any other Surface, such as a PlanarSurface or RevolvedSurface, is transformed and
        // returned as is.
        Surface surf = ent as Surface;
        if (surf != null)
        {
          if (!fullTransformation.IsIdentity())
          {
            surf.TransformBy(fullTransformation);
          }
          res.Add(surf);
        }
      }
      return res;
    }

    /// <summary>
    /// Returns a new list with the points in reverse order; the Point3D objects themselves are
    /// shared, not cloned, and a null input gives an empty list.
    /// </summary>
    public static List<Point3D> InverseOrder(List<Point3D> points)
    {
      List<Point3D> pointsInverse = new List<Point3D>();
      if (points != null)
      {
        for (int i = points.Count() - 1; i >= 0; i--)
        {
          pointsInverse.Add(points[i]);
        }
      }
      return pointsInverse;
    }

    /// <summary>
    /// Builds a polyline that unrolls a bend of angle dTeta and radius dRadius. There are N = 32
    /// steps of dTeta / 32, of which the first 31 can yield points (angles 0 to 30·dTeta/32), and
    /// pEndPoint is always appended last, giving at most 32 points.
    /// </summary>
    public static List<Point3D> GenerateSinFormFromTrapezoidalAdaptation(Point3D pStartPoint, Point3D pEndPoint,
                                                                         Vector3D vX, Vector3D vY, double dTeta, double dRadius,
                                                                         Segment3D axis, Plane planeNgb)
    {
      int N = 32;
      List<Point3D> sinPoints = new List<Point3D>();
      double dLinearPas = dTeta / N;
      double dAlpha = 0;
      Vector3D vectCurrent;
      for (int i = 0; i < N - 1; i++)
      {
        #region Code

        // The start point is rotated by −dAlpha about the axis, then a segment through it along
        // the axis direction is intersected with planeNgb; the offset from the rotated point to
        // that intersection is carried over to the unrolled point.
        Point3D pPrev = pStartPoint.Clone() as Point3D;
        pPrev.TransformBy(new Rotation(-dAlpha, axis.P0, axis.P1));
        Vector3D vectAxis = new Vector3D(axis.P0, axis.P1);
        Segment3D pAxisToPrev = new Segment3D(pPrev - vectAxis, pPrev + vectAxis);
        Point3D pTemp;
        pAxisToPrev.IntersectWith(planeNgb, out pTemp);
        // Steps with no intersection add no point, so the list can be shorter than 32.
        if (pTemp != null)
        {
          Vector3D shiftPtemp =
            new Vector3D(pPrev, pTemp);
          // Along vY the point sits at arc length dAlpha·dRadius; with dTeta = π/2 and dRadius =
          // 2, consecutive points are π/32 ≈ 0.098 apart along vY before the plane offset.
          vectCurrent = vY.Clone() as Vector3D;
          vectCurrent.Length = dAlpha * dRadius;
          sinPoints.Add(pStartPoint + vectCurrent + shiftPtemp);
        }
        dAlpha += dLinearPas;

        #endregion
      }
      sinPoints.Add(pEndPoint);
      return sinPoints;
    }

    /// <summary>
    /// Reports whether an entity is flat: a PlanarSurface always is, a plain Surface is tested by
    /// sampling normals, and null or any other type gives false.
    /// </summary>
    public static bool IsPlanar(Entity entity)
    {
        if (entity == null)
        {
            return false;
        }
        if (entity.GetType().Name == "PlanarSurface")
        {
            return true;
        }
        else
            if (entity.GetType().Name == "Surface")
            {
                // Normals at six fixed parameter pairs are each compared with the normal at (0, 0)
                // using five times the global tolerance, and every comparison must pass.
                double dDoubleTol = 5 * UnfoldSettings.UserMode._dTolerance;
                Surface surface = entity as Surface;
                Vector3D vN1 = surface.Normal(0, 0);
                Vector3D vN2 = surface.Normal(0, 0.5);
                Vector3D vN3 = surface.Normal(0, 1);
                Vector3D vN4 = surface.Normal(0.5, 0);
                Vector3D vN5 = surface.Normal(1, 0);
                Vector3D vN6 = surface.Normal(1, 1);
                if (CustomLib3D.DistanceTo(vN1, vN1) < dDoubleTol &&
                    CustomLib3D.DistanceTo(vN1, vN3) < dDoubleTol &&
                    CustomLib3D.DistanceTo(vN1, vN5) < dDoubleTol &&
                    CustomLib3D.DistanceTo(vN1, vN6) < dDoubleTol &&
                    CustomLib3D.DistanceTo(vN1, vN2) < dDoubleTol &&
                    CustomLib3D.DistanceTo(vN1, vN4) < dDoubleTol)
                {
                    return true;
                }
            }
        return false;
    }

    /// <summary>
    /// Returns segments[0] itself after calling ExtendTo on it with both endpoints of every later
    /// non-null segment, so the first segment in the caller's list is modified. Null or empty input
    /// gives null.
    /// </summary>
    public static Segment3D CreateMaximizedSegment(List<Segment3D> segments)
    {
      if (segments == null || segments.Count() == 0)
      {
        return null;
      }
      Segment3D res = segments[0];
      for (int i = 1; i < segments.Count(); i++)
      {
        if (segments[i] != null)
        {
          res.ExtendTo(segments[i].P0);
          res.ExtendTo(segments[i].P1);
        }
      }
      return res;
    }

    /// <summary>
    /// Finds the two vertices farthest apart by checking every ordered pair, which is O(n²), and
    /// returns a new segment built from copies of them. Fewer than two vertices gives null.
    /// </summary>
    public static Segment3D CreateMaximizedSegment(List<Point3D> vertices)
    {
      if (vertices == null || vertices.Count() < 2)
      {
        return null;
      }
      else
      {
        // compute the furthest vertices;
        Point3D p1 = vertices[0];
        Point3D p2 = vertices[1];

        // The search starts from the first two vertices and replaces the pair only on a strictly
        // larger distance, so among equal maxima the first pair found is kept.
        double dist, maxdist = p1.DistanceTo(p2);
        for (int i = 0; i < vertices.Count(); i++)
        {
          for (int j = 0; j < vertices.Count(); j++)
          {
            if (j != i)
            {
              dist = vertices[i].DistanceTo(vertices[j]);
              if (dist > maxdist)
              {
                maxdist = dist;
                p1 = vertices[i].Clone() as Point3D;
                p2 = vertices[j].Clone() as Point3D;
              }
            }
          }
        }
        return new Segment3D(CustomLib3D.Copy(p1), CustomLib3D.Copy(p2));
      }
    }

    /// <summary>
    /// Same farthest-pair search and null rule as CreateMaximizedSegment(List&lt;Point3D&gt;).
    /// </summary>
    public static Segment3D CreateMaximizedSegmentOLD(List<Point3D> vertices)
    {
      if (vertices == null || vertices.Count() < 2)
      {
        return null;
      }
      else
      {
        // compute the furthest vertices;
        Point3D p1 = vertices[0];
        Point3D p2 = vertices[1];

        double dist, maxdist = p1.DistanceTo(p2);
        for (int i = 0; i < vertices.Count(); i++)
        {
          for (int j = 0; j < vertices.Count(); j++)
          {
            if (j != i)
            {
              dist = vertices[i].DistanceTo(vertices[j]);
              if (dist > maxdist)
              {
                maxdist = dist;
                p1 = vertices[i].Clone() as Point3D;
                p2 = vertices[j].Clone() as Point3D;
              }
            }
          }
        }
        return new Segment3D(CustomLib3D.Copy(p1), CustomLib3D.Copy(p2));
      }
    }

    /// <summary>
    /// Finds the two closest vertices by the same all-pairs scan. Duplicate points give a
    /// zero-length segment, among equal minima the first pair found is kept, and fewer than two
    /// vertices gives null.
    /// </summary>
    public static Segment3D CreateMinimizedSegment(List<Point3D> vertices)
    {
      if (vertices == null || vertices.Count() < 2)
      {
        return null;
      }
      else
      {
        // compute the closest vertices;
        Point3D p1 = vertices[0];
        Point3D p2 = vertices[1];

        double dist, mindist = p1.DistanceTo(p2);
        for (int i = 0; i < vertices.Count(); i++)
        {
          for (int j = 0; j < vertices.Count(); j++)
          {
            if (j != i)
            {
              dist = vertices[i].DistanceTo(vertices[j]);
              if (dist < mindist)
              {
                mindist = dist;
                p1 = vertices[i].Clone() as Point3D;
                p2 = vertices[j].Clone() as Point3D;
              }
            }
          }
        }
        return new Segment3D(CustomLib3D.Copy(p1), CustomLib3D.Copy(p2));
      }
    }

    /// <summary>
    /// Returns a translated copy and leaves the input unchanged: a Line is rebuilt, while Arc,
    /// Circle, Curve and CompositeCurve are cloned and moved. A null curve or null vector gives
    /// null.
    /// </summary>
    public static devDept.Eyeshot.Entities.ICurve Translate(devDept.Eyeshot.Entities.ICurve curve, Vector3D vTrans)
    {
      devDept.Eyeshot.Entities.ICurve result = null;
      if (curve != null && vTrans != null)
      {
        if (curve.GetType().Name == "Line")
        {
          Line lin = curve as Line;
          result = new Line(lin.StartPoint + vTrans, lin.EndPoint + vTrans);
        }
        else
        if (curve.GetType().Name == "Arc")
        {
          Arc arc = (curve as Arc).Clone() as Arc;
          arc.Translate(vTrans);
          result = arc;
        }
        else
          if (curve.GetType().Name == "Circle")
        {
          Circle circ = (curve as Circle).Clone() as Circle;
          circ.Translate(vTrans);
          result = circ;
        }
        else
            if (curve.GetType().Name == "Curve")
        {
          Curve curv = (curve as Curve).Clone() as Curve;
          curv.Translate(vTrans);
          result = curv;
        }
        else
              if (curve.GetType().Name == "CompositeCurve")
        {
          CompositeCurve cc = (curve as CompositeCurve).Clone() as CompositeCurve;
          cc.Translate(vTrans);
          result = cc;
        }
        else
        {
          // Any other curve type becomes a straight Line between its translated start and end
          // points, so its shape in between is not kept.
          result = new Line(curve.StartPoint + vTrans, curve.EndPoint + vTrans);
        }
      }
      return result;
    }

    /// <summary>
    /// Tests whether the outer contour winds the same way as the surface normal. It returns false
    /// for null arguments or when no winding direction can be derived.
    /// </summary>
    public static bool NormalsAreValid(Surface surf, CompositeCurve ccEXT)
    {
      bool bres = false;
      if (surf != null && ccEXT != null)
      {
        double dTolerance = UnfoldSettings.UserMode._dTolerance;
        if (surf.Vertices == null)
        {
          surf.Regen(dTolerance);
        }
        Vector3D vN, vTemp1, vTemp2;
        Point3D p1, p2;

        // The winding is taken from the bounding-box centre of the surface vertices as the cross
        // product of the directions to the start of curve 0 and to the start of curve Count / 2
        // (for example, curve 2 of 4).
        Utility.ComputeBoundingBox(surf.Vertices, out p1, out p2);
        Point3D pCenter = (new Segment3D(p1, p2)).MidPoint;
        vTemp1 = new Vector3D(pCenter, ccEXT.CurveList[0].StartPoint);
        vTemp2 = new Vector3D(pCenter, ccEXT.CurveList[ccEXT.CurveList.Count / 2].StartPoint);
        vTemp1.Normalize();
        vTemp2.Normalize();
        vN = Vector3D.Cross(vTemp1, vTemp2);
        vN.Normalize();
        // A zero cross product means the two directions are parallel, as with a single-curve
        // contour where both use curve 0, and the result then stays false.
        if (!vN.IsZero)
        {
          Point2D pTemp;
          // The centre is projected onto the surface to get parameters for the normal there; the
          // result is true when vN is nearer to that normal than to its opposite.
          surf.Project(pCenter, out pTemp);
          Vector3D vNormal = surf.Normal(pTemp);
          bres = CustomLib3D.DistanceTo(vN, vNormal) <
                 CustomLib3D.DistanceTo(vN, -1 * vNormal);
        }
      }
      return bres;
    }

    /// <summary>
    /// Winding test limited to PlanarSurface: for each curve and the next one, wrapping back to the
    /// first, the cross product at their junction is compared with the plane normal there within
    /// the global tolerance.
    /// </summary>
    public static bool NormalsAreValidOLD(Surface surf, CompositeCurve ccEXT)
    {
      bool bres = false;
      if (surf != null && surf.GetType().Name == "PlanarSurface" && ccEXT != null)
      {
        double dTolerance = UnfoldSettings.UserMode._dTolerance;
        int j;

        Vector3D v1, v2, vN;
        for (int i = 0; i < ccEXT.CurveList.Count; i++)
        {
          j = i == ccEXT.CurveList.Count - 1 ? 0 : i + 1;

          v1 = new Vector3D(ccEXT.CurveList[i].EndPoint, ccEXT.CurveList[i].StartPoint);
          v2 = new Vector3D(ccEXT.CurveList[j].StartPoint, ccEXT.CurveList[j].EndPoint);
          v1.Normalize();
          v2.Normalize();
          vN = Vector3D.Cross(v2, v1);
          if (!vN.IsZero)
          {
            PlanarSurface ps = surf as PlanarSurface;
            Point2D pTemp;
            ps.Project(ccEXT.CurveList[j].StartPoint, out pTemp);
            Vector3D vPlaneN = ps.Normal(pTemp);
            // bres is overwritten on every pass, so only the last junction with non-parallel
            // directions decides the result.
            bres = CustomLib3D.DistanceTo(vN, vPlaneN) <
                   dTolerance;
          }


        }
      }
      return bres;
    }

    /// <summary>
    /// Splits the members of a CompositeCurve into closed loops, sets bIsCylinder when exactly two
    /// loops result, and joins all loop curves into CCEXT; lCCINT is always returned empty. Input
    /// that is not a CompositeCurve, or has only one member, yields no loops.
    /// </summary>
    public static bool ContainsOnlyOneContourForCylSurf(devDept.Eyeshot.Entities.ICurve inputCurve, out CompositeCurve CCEXT, out List<CompositeCurve> lCCINT, double dTolerance, out bool bIsCylinder)
    {
      CCEXT = null;
      lCCINT = new List<CompositeCurve>();
      // need to return the contour at the same time
      List<List<devDept.Eyeshot.Entities.ICurve>> oJointCurves = new List<List<devDept.Eyeshot.Entities.ICurve>>();
      bIsCylinder = false;
      if (inputCurve.GetType().Name == "CompositeCurve")
      {
        CompositeCurve cc = inputCurve as CompositeCurve;
        // on ne va quand même pas faire la meme structure qu'avant.
        // je fais une liste de liste.
        if (cc.CurveList.Count > 1)
        {
          // predicat
          List<int> lChecked = new List<int>();
          
          // go all the loop.         
          for (int i = 0; i < cc.CurveList.Count; i++)
          {
            // depart for a child curve
            if (!lChecked.Contains(i))
            {
              List<devDept.Eyeshot.Entities.ICurve> partialContour = new List<devDept.Eyeshot.Entities.ICurve>();
              devDept.Eyeshot.Entities.ICurve reference = cc.CurveList[i];
              // A member that is closed on its own forms a loop by itself; otherwise a chain is
              // grown from it.
              if (CustomLib2D.IsClosedCurve(reference))
              {
                oJointCurves.Add(new List<devDept.Eyeshot.Entities.ICurve> { reference });
                continue;
              }
              else
              {
                partialContour.Add(reference);
                List<int> lToCheck = new List<int>();
                bool bNotFinished = true;
                while (bNotFinished)
                {
                  // One pass runs over j = 1 to the last index in order, appending each unused
                  // curve whose start meets the chain's current end within dTolerance. Loops are
                  // therefore found only when their members follow the starting curve in chain
                  // order, and curve 0 is never appended to another chain.
                  for (int j = 1; j < cc.CurveList.Count; j++)
                  {
                    if (j != i)
                    {
                      // predicat, jamais passé sur cet arc
                      if (!lChecked.Contains(j))
                      {
                        // predicat
                        if (!lToCheck.Contains(j))
                        {
                          // recup
                          devDept.Eyeshot.Entities.ICurve current = cc.CurveList[j];
                          // predicat
                          if ((current.StartPoint.DistanceTo(partialContour.Last().EndPoint) < dTolerance))
                          {
                            // add
                            partialContour.Add(current);
                            // add to test in this time
                            lToCheck.Add(j);
                            // EXIT
                            if (current.EndPoint.DistanceTo(partialContour.First().StartPoint) < dTolerance)
                            {
                              // very particular instance : two arcs forms a closed circular contour.
                              if (reference.GetType().Name == "Line" && current.GetType().Name == "Line")
                              {
                                // take both, line, line. Exit.
                                lChecked.AddRange(lToCheck);
                                // A closed chain that starts with a Line and ends with a Line is
                                // stored without the arc check.
                                oJointCurves.Add(partialContour);
                                bNotFinished = false;
                                break;
                              }
                              // add to already checked,
                              lChecked.AddRange(lToCheck);
                              // EXIT
                              bNotFinished = false;
                              // test the two arcs are a real circle
                              if (partialContour.First().GetType().Name == "Arc")
                              {
                                // For a closed chain starting with an Arc, isCircle becomes true
                                // as soon as a later member is not an Arc or differs in radius or
                                // centre, and the chain is then kept as is. Otherwise the whole
                                // chain is replaced by one circle from
                                // CustomLib2D.Circle(arcStart).
                                Arc arcStart = partialContour.First() as Arc;
                                bool isCircle = false;
                                for (int iArc = 1; iArc < partialContour.Count; iArc++)
                                {
                                  if (partialContour[iArc].GetType().Name == "Arc")
                                  {
                                    Arc arcCurr = partialContour[iArc] as Arc;
                                    if (Math.Abs(arcCurr.Radius - arcStart.Radius) <= dTolerance &&
                                      arcCurr.Center.DistanceTo(arcStart.Center) <= dTolerance)
                                    {
                                      continue;
                                    }
                                    else
                                    {
                                      isCircle = true;
                                      break;
                                    }
                                  }
                                  else
                                  {
                                    isCircle = true;
                                    break;
                                  }
                                }
                                if (isCircle)
                                {
                                  oJointCurves.Add(partialContour);
                                  break;
                                }
                                else
                                {
                                  oJointCurves.Add(new List<devDept.Eyeshot.Entities.ICurve> { CustomLib2D.Circle(arcStart) as devDept.Eyeshot.Entities.ICurve });
                                  break;
                                }
                              }
                              else
                              {
                                oJointCurves.Add(partialContour);
                                break;
                              }
                            }
                          }
                        }
                      }
                    }
                    // not found
                    if (j == cc.CurveList.Count - 1)
                    {
                      // Reaching the last index ends the search, so a chain that has not closed by
                      // then is dropped and its members stay available to later chains.
                      bNotFinished = false;
                    }
                  }
                }
                // add to already checked,
                lChecked.Add(i);
              }
            }
          }
        }
      }


      // Example: two closed Circle members give two loops, so bIsCylinder is true, while a single
      // closed chain of four lines gives false.
      bIsCylinder = (oJointCurves.Count == 2);

      List<devDept.Eyeshot.Entities.ICurve> EXTContour2 = new List<devDept.Eyeshot.Entities.ICurve>();
      foreach (List<devDept.Eyeshot.Entities.ICurve> joint in oJointCurves)
      {
        EXTContour2.AddRange(joint);
      }
      // All loops are flattened into one list in the order found before
      // CustomLib2D.CreateCompositeCurve builds CCEXT.
      CCEXT = CustomLib2D.CreateCompositeCurve(EXTContour2);
      return bIsCylinder;
    }
  }
}
